// Type names that the writers and VdxWriter.cs use for the packed forms of the V2 enums and for
// the entries of an index.
global using VdpFunctionTypeBaseType = Zenronex.Abf.V2.MiniUInt;
global using VdpMsMsAcquisitionTypesBaseType = Zenronex.Abf.V2.TinyUInt;
global using VdpCompoundIdentificationTypesBaseType = Zenronex.Abf.V2.TinyUInt;
global using VdxEntryDescriptor = Zenronex.Abf.V2.IVdxValue;

namespace Zenronex.Abf.V2
{
    /// <summary>
    /// A value stored with a position in a VersatileDataIndex.
    /// </summary>
    public interface IVdxValue { }

    /// <summary>
    /// An element of a function: a scan or a chromatogram point provider.
    /// </summary>
    public interface IFunctionDataElement { }

    /// <summary>
    /// Marks a member of the API that the ABF V2 format does not support.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.All)]
    public class NotSupportedAttribute : System.Attribute { }
}
