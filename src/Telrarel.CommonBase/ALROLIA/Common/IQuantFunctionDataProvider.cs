/*
 * Observable quant function leaf node with a flag marking MRM functions.
 */
namespace Telrarel.ALROLIA.Common
{
    public interface IQuantFunctionDataProvider : IDAObservable<IQuantFunctionDataProvider>, IFunctionDataProvider, IDAObserveTargetLeafObject
    {
        bool IsMRM { get; }
    }
}
