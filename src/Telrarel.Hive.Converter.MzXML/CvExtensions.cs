/*
 * Helpers over controlled-vocabulary ids: exact and ancestor checks against a CVID, and conversion
 * of a time value to minutes by its unit id.
 */
using System.Collections.Generic;
using System.Linq;
using Telrarel.ALROLIA.Common;
using Telrarel.ALROLIA.PWizXML;
using Telrarel.ALROLIA.PWizXML.PWizCV;

internal static class CvExtensions
{
    internal static bool IsCvId(this CvParam param, CVID cvId)
    {
        return param.GetCvId() == cvId;
    }

    internal static bool IsOrDescendsFrom(this CvParam param, CVID cvId)
    {
        return IsDescendantOf(param.GetCvId(), cvId);
    }

    /// <summary>
    /// Recursive walk that is true when cvId equals target or when any id in the list afg() returns
    /// for CvRegistry.Resolve(cvId) leads to target. A null or empty list ends that branch as
    /// false.
    /// </summary>
    internal static bool IsDescendantOf(this CVID cvId, CVID target)
    {
        if (cvId == target)
        {
            return true;
        }
        IList<CVID> list = CvRegistry.Resolve(cvId).afg();
        return list != null && list.Any((CVID parent) => IsDescendantOf(parent, target));
    }

    /// <summary>
    /// Units not listed give 0.0, not the input. For example, 90 seconds gives 1.5 and 2 hours
    /// gives 120.
    /// </summary>
    internal static double ToMinutes(this double value, CVID unit)
    {
        switch (unit)
        {
            case CVID.MS_minute_OBSOLETE:
            case CVID.UO_minute:
                return value;
            case CVID.MS_second_OBSOLETE:
            case CVID.UO_second:
                return value / 60.0;
            case CVID.UO_hour:
                return value * 60.0;
            case CVID.UO_millisecond:
                return value / 60000.0;
            case CVID.UO_microsecond:
                return value / 60000000.0;
            case CVID.UO_nanosecond:
                return value / 60000000000.0;
            case CVID.UO_picosecond:
                return value / 60000000000000.0;
            default:
                return 0.0;
        }
    }
}
