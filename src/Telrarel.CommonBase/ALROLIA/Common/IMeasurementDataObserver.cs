/*
 * Observer of measurement providers that holds settable child observers for qual and quant
 * functions.
 */
namespace Telrarel.ALROLIA.Common
{
    public interface IMeasurementDataObserver : IDAObserver<IMeasurementDataProvider>
    {
        IQualFunctionDataObserver QualFunctionsObserver { get; set; }
        IQuantFunctionDataObserver QuantFunctionsObserver { get; set; }
    }
}
