/*
 * Observer of quant function providers that exposes a chromatogram points collection.
 */
namespace Telrarel.ALROLIA.Common
{
    public interface IQuantFunctionDataObserver : IDAObserver<IQuantFunctionDataProvider>
    {
        IChromatogramPointsCollection ChromatogramPointsData { get; }
    }
}
