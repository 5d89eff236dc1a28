/*
 * Observer of raw data providers that holds a settable measurement observer beneath it.
 */
namespace Telrarel.ALROLIA.Common
{
    public interface IRawDataObserver : IDAObserver<IRawDataProvider>
    {
        IMeasurementDataObserver MeasurementsObserver { get; set; }
    }
}
