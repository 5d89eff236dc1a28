/*
 * Supplies one function's number, type, time range and data elements to write.
 */
using System.Collections.Generic;
namespace Zenronex.Abf.V2
{
    public interface IFunctionDataProvider
    {
        int FunctionNumber { get; }
        VdpFunctionTypes FunctionType { get; }
        /// <summary>
        /// Callback that sets optional parameters on the function writer.
        /// </summary>
        System.Action<VdpFunctionWriter> OptionParameterSetter { get; }
        ValueRange<double> TimeRange { get; }
        IEnumerable<IFunctionDataElement> DataElementsProvider { get; }
    }
}
