/*
 * Runs exhaustive encode/decode round trips through BinaryIntegerCodec and prints the results with
 * timings. RunBenchmarks calls TestCompressor for each level from 2 to 26 with six kind strings.
 * TestCompressor compares the kind against the same looked-up strings to pick a signed or unsigned
 * codec and a ushort, short, uint, int, ulong or long value type. Each branch walks the codec's
 * range from its minimum to its maximum, encodes and decodes each value, reports mismatches and
 * counts values, then asks IsInRange about the values just outside that range. The shared
 * stopwatch is reset at the start of each test, so each printed time covers one kind and level.
 */
using System;
using System.Diagnostics;

/// <summary>
/// 整数のバイト変換処理の計測クラス
/// </summary>
internal sealed class ConversionBenchmark
{
    /// <summary>ストップウォッチ</summary>
    private Stopwatch stopwatch = new Stopwatch();

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public ConversionBenchmark()
    {
    }

    /// <summary>
    /// 計測処理
    /// </summary>
    public static void RunBenchmarks()
    {
        // A single instance is reused, so its one stopwatch serves every run.
        var tester = new ConversionBenchmark();

        // 25 levels times six kinds gives 150 tests; expectedConsumed and expectedProduced are
        // always 0 from here.
        for (int level = 2; level <= 26; level++)
        {
            tester.TestCompressor(StringLookup.GetString(-1660142059), level, 0, 0);
            tester.TestCompressor(StringLookup.GetString(-1660142056), level, 0, 0);
            tester.TestCompressor(StringLookup.GetString(-1660141844), level, 0, 0);
            tester.TestCompressor(StringLookup.GetString(-1660141837), level, 0, 0);
            tester.TestCompressor(StringLookup.GetString(-1660141881), level, 0, 0);
            tester.TestCompressor(StringLookup.GetString(-1660141878), level, 0, 0);
        }
    }

    /// <summary>
    /// テスト
    /// </summary>
    /// <param name="kind">種別</param>
    /// <param name="level">レベル</param>
    /// <param name="expectedConsumed">予測する消費文字数</param>
    /// <param name="expectedProduced">予測する書き出し文字数</param>
    private void TestCompressor(string kind, int level, int expectedConsumed, int expectedProduced)
    {
        // The header is printed before the stopwatch starts, so it is not part of the measured
        // time.
        Console.WriteLine(StringLookup.GetString(-1660141858), kind, level, expectedConsumed, expectedProduced);

        // Reset discards the previous test's time; the measurement then runs until Stop and
        // includes console output for any mismatch.
        stopwatch.Reset();
        stopwatch.Start();

        // 処理した件数
        ulong count = 0;

        // If kind matches none of the six strings, no branch runs and the test prints a time with
        // a count of 0.
        BinaryIntegerCodec codec;
        if (kind == StringLookup.GetString(-1660142059))
        {
            codec = new BinaryIntegerCodec(level, false);

            // The break below stops i++ from wrapping to 0 once the maximum or ushort.MaxValue
            // has been tested.
            for (ushort i = (ushort)codec.GetUnsignedMin().Value; i <= codec.GetUnsignedMax().Value; i++)
            {
                // The level is passed both to the constructor and to Encode, and expectedConsumed
                // goes unchanged to both Encode and the decoder.
                var array = codec.Encode(i, expectedConsumed, level);
                ushort ret = codec.DecodeUInt16(array, expectedConsumed);
                if (i != ret)
                {
                    Console.WriteLine(StringLookup.GetString(-1660142228), ret, i, kind);
                }

                count++;
                if (i == codec.GetUnsignedMax().Value || i == ushort.MaxValue)
                {
                    break;
                }
            }

            // One past the maximum is tested to see whether the codec reports it as out of range;
            // a message is printed when IsInRange returns true.
            if (codec.IsInRange(codec.GetUnsignedMax().Value + 1UL))
            {
                Console.WriteLine(StringLookup.GetString(-1660142299), kind);
            }
        }
        else if (kind == StringLookup.GetString(-1660142056))
        {
            // Signed kinds pass true to the constructor and take their range from GetSignedMin and
            // GetSignedMax.
            codec = new BinaryIntegerCodec(level, true);

            // The j == short.MaxValue test below stops j++ from wrapping to short.MinValue.
            for (short j = (short)codec.GetSignedMin().Value; j <= codec.GetSignedMax().Value; j++)
            {
                var array = codec.Encode(j, expectedConsumed, level);
                short ret = codec.DecodeInt16(array, expectedConsumed);
                if (j != ret)
                {
                    Console.WriteLine(StringLookup.GetString(-1660142228), ret, j, kind);
                }

                count++;
                if (j == codec.GetSignedMax().Value || j == short.MaxValue)
                {
                    break;
                }
            }

            // The bound is widened to long before the step and then cast to ulong, so a negative
            // result becomes its two's-complement pattern: a minimum of -128 gives -129, passed as
            // 18446744073709551487.
            if (codec.IsInRange((ulong)(codec.GetSignedMin().Value - 1L)))
            {
                Console.WriteLine(StringLookup.GetString(-1660142299), kind);
            }

            if (codec.IsInRange((ulong)(codec.GetSignedMax().Value + 1L)))
            {
                Console.WriteLine(StringLookup.GetString(-1660142299), kind);
            }
        }
        else if (kind == StringLookup.GetString(-1660141844))
        {
            codec = new BinaryIntegerCodec(level, false);

            // The k < uint.MaxValue bound stops k++ from wrapping to 0, so the loop ends before
            // uint.MaxValue even when that value is the codec's maximum.
            for (uint k = (uint)codec.GetUnsignedMin().Value; k <= codec.GetUnsignedMax().Value && k < uint.MaxValue; k++)
            {
                var array = codec.Encode(k, expectedConsumed, level);
                uint ret = codec.DecodeUInt32(array, expectedConsumed);
                if (k != ret)
                {
                    Console.WriteLine(StringLookup.GetString(-1660142228), ret, k, kind);
                }

                count++;
                if (k == codec.GetUnsignedMax().Value)
                {
                    break;
                }
            }

            // The sum is computed as ulong, so a maximum of uint.MaxValue gives 4294967296 rather
            // than 0.
            if (codec.IsInRange(codec.GetUnsignedMax().Value + 1UL))
            {
                Console.WriteLine(StringLookup.GetString(-1660142299), kind);
            }
        }
        else if (kind == StringLookup.GetString(-1660141837))
        {
            codec = new BinaryIntegerCodec(level, true);

            // The l < int.MaxValue bound keeps l++ from overflowing, so int.MaxValue itself is not
            // encoded.
            for (int l = (int)codec.GetSignedMin().Value; l <= codec.GetSignedMax().Value && l < int.MaxValue; l++)
            {
                var array = codec.Encode(l, expectedConsumed, level);
                int ret = codec.DecodeInt32(array, expectedConsumed);
                if (l != ret)
                {
                    Console.WriteLine(StringLookup.GetString(-1660142228), ret, l, kind);
                }

                count++;
                if (l == codec.GetSignedMax().Value)
                {
                    break;
                }
            }

            if (codec.IsInRange((ulong)(codec.GetSignedMin().Value - 1L)))
            {
                Console.WriteLine(StringLookup.GetString(-1660142299), kind);
            }

            if (codec.IsInRange((ulong)(codec.GetSignedMax().Value + 1L)))
            {
                Console.WriteLine(StringLookup.GetString(-1660142299), kind);
            }
        }
        else if (kind == StringLookup.GetString(-1660141881))
        {
            codec = new BinaryIntegerCodec(level, false);

            // When the maximum is ulong.MaxValue, m <= max is always true, so only the break below
            // ends the loop.
            for (ulong m = codec.GetUnsignedMin().Value; m <= codec.GetUnsignedMax().Value; m++)
            {
                var array = codec.Encode(m, expectedConsumed, level);
                ulong ret = codec.DecodeUnsigned(array, expectedConsumed);
                if (m != ret)
                {
                    Console.WriteLine(StringLookup.GetString(-1660142228), ret, m, kind);
                }

                count++;
                if (m == codec.GetUnsignedMax().Value)
                {
                    break;
                }
            }

            // When GetUnsignedMax is ulong.MaxValue, adding 1UL wraps to 0 in an unchecked context,
            // so 0 is the value tested.
            if (codec.IsInRange(codec.GetUnsignedMax().Value + 1UL))
            {
                Console.WriteLine(StringLookup.GetString(-1660142299), kind);
            }
        }
        else if (kind == StringLookup.GetString(-1660141878))
        {
            codec = new BinaryIntegerCodec(level, true);

            // As with ulong, the break is what ends this loop when the maximum is long.MaxValue.
            for (long n = codec.GetSignedMin().Value; n <= codec.GetSignedMax().Value; n++)
            {
                var array = codec.Encode(n, expectedConsumed, level);
                long ret = codec.DecodeSigned(array, expectedConsumed);
                if (n != ret)
                {
                    Console.WriteLine(StringLookup.GetString(-1660142228), ret, n, kind);
                }

                count++;
                if (n == codec.GetSignedMax().Value)
                {
                    break;
                }
            }

            // If GetSignedMin is long.MinValue, subtracting 1 wraps to long.MaxValue in an
            // unchecked context.
            if (codec.IsInRange((ulong)(codec.GetSignedMin().Value - 1L)))
            {
                Console.WriteLine(StringLookup.GetString(-1660142299), kind);
            }

            // If the maximum is long.MaxValue, adding 1 wraps to long.MinValue in an unchecked
            // context, which becomes 9223372036854775808 as ulong.
            if (codec.IsInRange((ulong)(codec.GetSignedMax().Value + 1L)))
            {
                Console.WriteLine(StringLookup.GetString(-1660142299), kind);
            }
        }

        stopwatch.Stop();
        // Count is the number of values round-tripped, and the time also covers the out-of-range
        // checks.
        Console.WriteLine(StringLookup.GetString(-1660142325), kind, stopwatch.Elapsed, count);
        Console.WriteLine();
    }
}
