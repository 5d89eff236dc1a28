/*
 * Observable raw-file node that reports its file path and accepts measurement providers.
 */
namespace Telrarel.ALROLIA.Common
{
    public interface IRawDataProvider : IDAObservable<IRawDataProvider>, IDAObserveTargetObject
    {
        string RawFilePath { get; }
        void AddNewMeasurement(IMeasurementDataProvider measurement);
    }
}
