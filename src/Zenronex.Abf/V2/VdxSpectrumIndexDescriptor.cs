/*
 * Base for a spectrum's index entry: a scan serial number and an m/z range, filled by the reader
 * or writer subclass.
 */
namespace Zenronex.Abf.V2
{
	public abstract class VdxSpectrumIndexDescriptor : IVdxSpectrumInfo, IVdxValue
	{
		protected uint _scanSerialNumber;
		protected ValueRange<double> _mzRange;

		protected VdxSpectrumIndexDescriptor()
		{
		}

		public uint ScanSerialNumber
		{
			get { return _scanSerialNumber; }
		}

		public ValueRange<double> MzRange
		{
			get { return _mzRange; }
		}
	}
}
