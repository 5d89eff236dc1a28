/*
 * Observable qual function node that accepts single-scan providers through AddNewScan.
 */
namespace Telrarel.ALROLIA.Common
{
    public interface IQualFunctionDataProvider : IDAObservable<IQualFunctionDataProvider>, IFunctionDataProvider, IDAObserveTargetObject
    {
        void AddNewScan(ISingleScanDataProvider scan);
    }
}
