/*
 * Common shape of an acquisition function: its number, time range in float and double, function
 * type, and properties grouped by string key.
 */
using System.Linq;

namespace Telrarel.ALROLIA.Common
{
    public interface IFunctionDataProvider
    {
        int FunctionNumber { get; }
        INumValRange<float> TimeRangeSingle { get; }
        INumValRange<double> TimeRangeDouble { get; }
        IDAFunctionTypes FunctionType { get; }
        ILookup<string, IPropertyDataItem> FunctionPropertiesLookup { get; }
    }
}
