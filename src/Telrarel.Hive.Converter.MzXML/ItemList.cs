/*
 * A sealed list of CvScanContext items that adds no members of its own.
 */
using System.Collections.Generic;

internal sealed class ItemList : List<CvScanContext>
{
}
