/*
 * Time-segment contracts: read-only start and end, a start/end form that makes them settable and
 * reports which are defined, and a center/width form.
 */
namespace Telrarel.ALROLIA.Common
{
    public interface IDATimeSegment
    {
        double? StartTime { get; }
        double? EndTime { get; }
    }
    public interface IDATimeSegmentStartEnd : IDATimeSegment
    {
        new double? StartTime { get; set; }
        new double? EndTime { get; set; }
        IDATimeSegmentValueTypes TimeSegmentType { get; }
    }
    public interface IDATimeSegmentCenterWidth : IDATimeSegment
    {
        double CenterTime { get; set; }
        double TimeWidth { get; set; }
    }
}
