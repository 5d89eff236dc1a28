/*
 * Byte flags marking a compound as target, reference, or both (value 3).
 */
using Zenronex.Abf.API;

namespace Zenronex.Abf.V2
{
    /// <summary>
    /// PlaceHolder
    /// </summary>
    [System.Flags]
    public enum VdpCompoundIdentificationTypes : byte
    {
        NA = 0,
        Target = 1,
        Reference = 2
    }
}
