/*
 * Observer of qual function providers with a settable child observer for their scans.
 */
namespace Telrarel.ALROLIA.Common
{
    public interface IQualFunctionDataObserver : IDAObserver<IQualFunctionDataProvider>
    {
        ISingleScanDataObserver ScansDataObserver { get; set; }
    }
}
