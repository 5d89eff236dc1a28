/*
 * Spectrum kind flags; Both combines Centroid and Profile, and NotDefined aliases Unknown.
 */
using System;
namespace Telrarel.Hive.DataAccess.Qual
{
    [Flags]
    public enum SpectrumTypes : byte
    {
        NA = 0,

        Centroid = 1,
        Profile = 2,
        Unknown = 4,

        Both = Centroid | Profile,
        NotDefined = Unknown,
    }
}
