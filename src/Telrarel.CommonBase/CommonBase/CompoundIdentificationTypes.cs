/*
 * Flags marking a compound as Target, Reference, or both (value 3).
 */
namespace Telrarel.CommonBase
{
    [System.Flags]
    public enum CompoundIdentificationTypes : byte
    {
        NA = 0,
        Target = 1,
        Reference = 1 << 1
    }
}
