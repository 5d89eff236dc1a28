/*
 * Tests round-trip BitCodec values at both ends and the middle of its range, and check that
 * CurveFitter2 recovers an exact quadratic.
 */
using System;
using System.Linq;
using Xunit;

public class CodecTests
{
    [Theory]
    [InlineData(12, false)]
    [InlineData(12, true)]
    public void BitCodecRoundTripsItsRange(int width, bool signed)
    {
        var codec = new BitCodec(width, signed);
        // Range limits are nullable and read with Value.
        long max = signed ? codec.GetSignedMax().Value : (long)codec.GetUnsignedMax().Value;
        long min = signed ? codec.GetSignedMin().Value : (long)codec.GetUnsignedMin().Value;
        // (min + max) / 3 adds a value strictly inside the range.
        foreach (long value in new[] { min, max, (min + max) / 3 })
        {
            byte[] bytes = codec.Encode(value);
            Assert.Equal(value, signed ? codec.DecodeSigned(bytes) : (long)codec.DecodeUnsigned(bytes));
        }
        // One past the maximum must be out of range.
        Assert.False(codec.IsInRange(max + 1));
    }

    [Fact]
    public void CurveFitterRecoversAQuadratic()
    {
        // 200 points from 0 to 99.5 on an exact quadratic, so the fit has no error.
        double[] x = Enumerable.Range(0, 200).Select(i => i * 0.5).ToArray();
        double[] y = x.Select(v => 0.25 * v * v - 3 * v + 7).ToArray();
        CurveFitter2.FitCurve(x, y, out double maxAbs, out double[] m, true);
        // Coefficients come highest power first: 0.25, -3, 7.
        Assert.Equal(new[] { 0.25, -3, 7 }, m.Select(c => Math.Round(c, 6)));
        Assert.True(maxAbs < 1e-6);
        CurveFitter2.FitCurve(x.Take(50).ToArray(), y.Take(50).ToArray(), out maxAbs, out m, true);
        Assert.Null(m);   // fewer than 100 points are not fitted when slicing by index
    }
}
