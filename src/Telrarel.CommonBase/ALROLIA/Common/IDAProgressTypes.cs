/*
 * Role of a progress reporter within the tree: top, leaf, or neither.
 */
namespace Telrarel.ALROLIA.Common
{
    public enum IDAProgressTypes
    {
        NonLeafNonTop,
        Leaf,
        Top
    }
}
