/*
 * One scan as an observable leaf: a scan number and optional original number, time in float and
 * double minutes, polarity, MS level, MS/MS info, and a predefined Mz range.
 */
namespace Telrarel.ALROLIA.Common
{
    public interface ISingleScanDataProvider : IDAObservable<ISingleScanDataProvider>, IDAObserveTargetLeafObject, IDAObserveTargetObject
    {
        uint ScanNumber { get; }
        uint? OriginalScanNumber { get; }
        float MinutesSingle { get; }
        double MinutesDouble { get; }
        IDAPolarities Polarity { get; }
        IDAMsLevels MsLevel { get; }
        IMsMsScanInfo MsMsScanInfoObs { get; }
        INumValRange<double> PreDefinedSpectrumMzRangeObs { get; }
    }
}
