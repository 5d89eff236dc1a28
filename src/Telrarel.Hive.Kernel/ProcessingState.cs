/*
 * Holds a long timestamp that starts at 0 and a MeasurementDescriptor that starts as a new
 * instance, so GetState returns non-null unless SetState(null) is called.
 */
using Telrarel.Hive.Converter.Internal;

internal sealed class ProcessingState
{
  private long timestamp;
  private MeasurementDescriptor state = new MeasurementDescriptor();

  public ProcessingState()
  {
  }

  internal long GetTimestamp()
  {
    return timestamp;
  }

  internal void SetTimestamp(long value)
  {
    timestamp = value;
  }

  internal MeasurementDescriptor GetState()
  {
    return state;
  }

  internal void SetState(MeasurementDescriptor value)
  {
    state = value;
  }
}
