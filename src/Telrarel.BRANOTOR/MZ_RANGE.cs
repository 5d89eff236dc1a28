/*
 * An m/z range of doubles built on the MinMaxRange base. Its constructors mark the range
 * initialized, and its + operator merges two ranges.
 */
using Telrarel.BRANOTOR;

namespace Telrarel.BRANOTOR
{
  public class MZ_RANGE : MinMaxRange<double>
  {
    public static readonly double MinValue = 0.0;
    public static readonly double MaxValue = 999999999.0;

    public MZ_RANGE()
    {
    }

    public MZ_RANGE(double mz1, double mz2)
    {
      this.min = mz1;
      this.max = mz2;
      this.initialized = true;
    }

    public MZ_RANGE(MZ_RANGE src)
    {
      this.min = src.min;
      this.max = src.max;
      this.initialized = true;
    }

    public override double NullValue => 0.0;

    public static MZ_RANGE operator +(MZ_RANGE a, MZ_RANGE b)
    {
      // When one side is null or has no value, the other operand itself is returned rather than a
      // copy, so the result may share state with an input.
      if (a == null || !a.HasValue)
        return b;
      if (b == null || !b.HasValue)
        return a;
      MZ_RANGE mzRange = new MZ_RANGE()
      {
        initialized = true
      };
      mzRange.Update((MinMaxRange<double>) a);
      mzRange.Update((MinMaxRange<double>) b);
      return mzRange;
    }
  }
}
