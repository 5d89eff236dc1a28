/*
 * Point with a time in minutes as float or double; the generic form adds a typed Time.
 */
namespace Telrarel.ALROLIA.Common
{
    public interface ITimeDataPointElement
    {
        float MinutesSingle { get; }
        double MinutesDouble { get; }
    }

    public interface ITimeDataPointElement<TTime> : ITimeDataPointElement
    {
        TTime Time { get; }
    }
}
