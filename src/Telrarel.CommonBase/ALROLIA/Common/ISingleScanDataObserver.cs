/*
 * Observer of single scans that exposes their peaks both as a collection and as X/Y arrays.
 */
namespace Telrarel.ALROLIA.Common
{
    public interface ISingleScanDataObserver : IDAObserver<ISingleScanDataProvider>
    {
        ISpectrumPeaksCollection SpectrumPeakElementsCollection { get; }
        ITwoDimDataAsArrays ChildArrays { get; }
    }
}
