/*
 * Peak element whose position and intensity can be read as float or double; the generic form adds
 * typed, settable X and Intensity over comparable convertible structs.
 */
using System;

namespace Telrarel.ALROLIA.Common
{
    public interface IPeakElementData
    {
        float XSingle { get; }
        float IntensitySingle { get; }
        double XDouble { get; }
        double IntensityDouble { get; }
    }

    public interface IPeakElementData<TX, TInt> : IPeakElementData
        where TX : struct, IComparable<TX>, IConvertible
        where TInt : struct, IComparable<TInt>, IConvertible
    {
        TX X { get; set; }
        TInt Intensity { get; set; }
    }
}
