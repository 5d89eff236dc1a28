/*
 * Numeric helpers over lists of doubles: a kernel builder, bound searches for a sorted
 * List<double>, and an interpolated percentile and median that read values in the order given.
 */
using System;
using System.Collections.Generic;

internal static class Statistics
{
  internal static void BuildGaussianKernel( IList< double > values, int center, int before, int after, double scale, double variance, double mean, out IList< double > kernel )
  {
    kernel = new double[after + before + 1];
    var num = center - before;
    var num2 = center + after;
    var num3 = 0;
    while (num <= num2)
    {
      var num4 = values[num] - mean;
      var num5 = num4*num4;
      // Each weight is scale*(1 - d²/variance)*exp(-d²/(2*variance)) with d = value - mean: d = 0
      // gives scale, d² = variance gives 0, and larger d gives a negative weight.
      var num6 = 1.0 - num5/variance;
      var num7 = Math.Exp( -1.0*num5/( 2.0*variance ) );
      kernel[num3] = scale*num6*num7;
      num++;
      num3++;
    }
  }

  internal static int LowerBoundIndex( List< double > values, double value )
  {
    var num = values.BinarySearch( value );
    if (num < 0)
    {
      return ~num;
    }

    while ( num > 0 && values[ num - 1 ].CompareTo( value ) == 0 )
    {
      num--;
    }
    return num;
  }

  internal static int UpperBoundIndex( List< double > values, double value )
  {
    var num = values.BinarySearch( value );
    if (num < 0)
    {
      // A miss returns the index of the last element below value, e.g. 2.5 in [1,2,3] gives 1; a
      // hit returns the index before the match BinarySearch found.
      return ~num - 1;
    }

    return num - 1;
  }

  internal static double Percentile( double percent, IList< double > values, int count )
  {
    // Interpolates linearly at position (count-1)*percent/100: count 5 and percent 30 give 1.2, so
    // the result is values[1] + 0.2*(values[2]-values[1]).
    var num = ( count - 1 )*percent/100.0;
    if (Math.Ceiling( num ) == num)
    {
      return values[( int )num];
    }

    var num2 = Math.Floor( num );
    double num3;
    var num4 = Math.Ceiling( num );
    var num5 = num - num2;
    num3 = values[( int )num2];
    var num6 = values[( int )num4];
    return num3 + ( num6 - num3 )*num5;
  }

  internal static double Median( IList< double > values, int count )
  {
    // Odd counts return item count/2. Even counts average items count/2-1 and count/2.
    var num = count/2;
    if (count%2 == 0)
    {
      return ( values[num - 1] + values[num] )/2.0;
    }

    return values[num];
  }
}
