/*
 * A Vdx value giving a scan serial number and an m/z range.
 */
namespace Zenronex.Abf.V2
{
    public interface IVdxSpectrumInfo : IVdxValue
    { 
        uint ScanSerialNumber { get; }
        ValueRange<double> MzRange { get; }
    }
}
