/*
 * Observable measurement node that exposes its properties as a lookup by key and accepts new qual
 * and quant function providers.
 */
using System.Linq;

namespace Telrarel.ALROLIA.Common
{
    public interface IMeasurementDataProvider : IDAObservable<IMeasurementDataProvider>, IDAObserveTargetObject
    {
        ILookup<string, IPropertyDataItem> MeasurementPropertiesLookup { get; }

        void AddNewQualFunction(IQualFunctionDataProvider qualFunc);
        void AddNewQuantFunction(IQuantFunctionDataProvider quantFunc);
    }
}
