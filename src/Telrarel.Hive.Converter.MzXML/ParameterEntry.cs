/*
 * Entry type that adds nothing to CvParamContainer; ParameterGroup uses it as the element type of
 * its children.
 */
using Telrarel.ALROLIA.Common;
using Telrarel.ALROLIA.PWizXML;
using Telrarel.ALROLIA.PWizXML.PWizCV;


#pragma warning disable CS1591
internal sealed class ParameterEntry : CvParamContainer
{
    public ParameterEntry()
    {
    }
}
#pragma warning restore CS1591
