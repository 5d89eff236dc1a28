/*
 * Exposes INamed labels as a list, accepts one label at a time through the setter overload, and
 * offers a Refresh call.
 */
using System.Collections.Generic;

internal interface ILabelHolder
{
    List<INamed> Labels();

    void Labels(INamed p0);

    void Refresh();
}
