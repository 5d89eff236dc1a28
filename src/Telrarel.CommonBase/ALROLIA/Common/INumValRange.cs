/*
 * Numeric range contracts: the non-generic form reports HasValue and boxed bounds. The generic
 * form, over comparable convertible structs, adds typed bounds, width and center, double views of
 * these, and conversions to double or float ranges, including ones named for Mz, minutes and
 * intensity.
 */
using System;

namespace Telrarel.ALROLIA.Common
{
    public interface INumValRange
    {
        bool HasValue { get; }
        object MinObj { get; }
        object MaxObj { get; }
    }
    public interface INumValRange<T> : INumValRange
    where T : struct, IComparable<T>, IConvertible
    {
        T Min { get; }
        T Max { get; }
        T  Lo { get; }
        T  Hi { get; }
        double MinAsDouble { get; }
        double MaxAsDouble { get; }
        double WidthAsDouble { get; }
        double CenterAsDouble { get; }
        T Width { get; }
        T Center { get; }

        INumValRange<double> AsDouble { get; }
        INumValRange<float> AsSingle { get; }

        INumValRange<double> MzConvertDouble { get; }
        INumValRange<double> MinutesConvertDouble { get; }
        INumValRange<double> IntensityConvertDouble { get; }

        INumValRange<float> MzConvertSingle { get; }
        INumValRange<float> MinutesConvertSingle { get; }
        INumValRange<float> IntensityConvertSingle { get; }
    }
}
