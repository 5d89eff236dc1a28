/*
 * Holds the function index plus the scan and spectrum indices of the currently selected function.
 * Derived readers and writers fill the protected fields; this class only exposes them.
 */
namespace Zenronex.Abf.V2
{
	public abstract class VdxFunctionIndicesSection
	{
		protected VersatileDataIndex _functionIndex;
		protected VersatileDataIndex _scanIndex;
		protected VersatileDataIndex _spectrumIndex;

		protected VdxFunctionIndicesSection()
		{
		}

		public VersatileDataIndex FunctionIndex
		{
			get { return _functionIndex; }
		}

		public VersatileDataIndex ScanIndex
		{
			get { return _scanIndex; }
		}

		public VersatileDataIndex SpectrumIndex
		{
			get { return _spectrumIndex; }
		}
	}
}
