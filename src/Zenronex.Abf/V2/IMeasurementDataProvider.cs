/*
 * Supplies a measurement's number, source file name, whole-measurement option callback and its
 * function providers.
 */
using System.Collections.Generic;
namespace Zenronex.Abf.V2
{
    public interface IMeasurementDataProvider
    {
        int MeasurementNumber { get; }
        System.Action<VdpMeasurementWholeWriter> OptionParameterSetter { get; }
        string OriginalFileName { get; }
        IEnumerable<IFunctionDataProvider> FunctionsDataProvider { get; }
    }
}
