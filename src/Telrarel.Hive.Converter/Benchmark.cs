/*
 * Checks by brute force that BitCodec gives back what it was given, for every width from 2 to 26
 * bits. Six cases are tried at each width: ushort, uint and ulong use unsigned codecs, and short,
 * int and long use signed ones. Each case walks from the codec's minimum to its maximum, encodes
 * each value, and decodes it with the decoder of the same type. It prints any value that comes
 * back different. It then asks IsInRange about the values just outside the bounds. One Stopwatch
 * is shared by all runs and reset per run, so each printed time covers a single case.
 */
using System;
using Telrarel.Hive.Common;

/// <summary>
/// Exhaustive round-trip test of BitCodec for each width, printing mismatches and elapsed time.
/// </summary>
internal sealed class Benchmark
{
	/// <summary>
	/// Reused for every run; RunBenchmark calls Reset before Start, so the time of an earlier case
	/// is never carried into the next one.
	/// </summary>
	private System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();

	public Benchmark()
	{
	}

	/// <summary>テスト</summary>
	public static void RunAllBenchmarks()
	{
		// A single instance serves all 150 runs: 25 widths with six cases each.
		Benchmark benchmark = new Benchmark();
		// Widths 2–26 keep exhaustive loops bounded; the unsigned case at 26 bits is already 2^26
		// values.
		for (int bits = 2; bits <= 26; bits++)
		{
			benchmark.RunBenchmark("none", bits, 0, 0);
			benchmark.RunBenchmark("high", bits, 0, 0);
			benchmark.RunBenchmark("middle", bits, 0, 0);
			benchmark.RunBenchmark("higher", bits, 0, 0);
			benchmark.RunBenchmark("maximum", bits, 0, 0);
			benchmark.RunBenchmark("extreme", bits, 0, 0);
		}
	}

	/// <summary>
	/// The name picks the value type and whether the codec is signed. The offset is passed to both
	/// Encode and Decode, so a nonzero offset would also test shifted bit positions. The extra
	/// value is only printed.
	/// </summary>
	private void RunBenchmark(string name, int bits, int offset, int extra)
	{
		Console.WriteLine("[{0}, {1}, {2}, {3}]", name, bits, offset, extra);

		stopwatch.Reset();
		stopwatch.Start();

		BitCodec codec;
		// The number of values that were round-tripped, printed next to the elapsed time. For the
		// ushort and short cases at widths above 16 it stops at the type limit, for example 65535
		// for ushort, rather than at the codec maximum.
		ulong count = 0;
		switch (name)
		{
			case "none":
				codec = new BitCodec(bits, false);
				ushort ushortValue = (ushort)codec.GetMinUnsigned();

				// The break below stops the ushort counter before it wraps at 65535 when the
				// codec range is wider than 16 bits.
				while (ushortValue <= codec.GetMaxUnsigned())
				{
					byte[] ushortBytes = codec.Encode(ushortValue, offset, bits);

					ushort ushortDecoded = codec.DecodeUInt16(ushortBytes, offset);
					if (ushortValue != ushortDecoded)
					{
						Console.WriteLine("variation(v4): {0} {1} {2}", ushortDecoded, ushortValue, name);
					}
					count++;

					// Breaking at the max before incrementing avoids overflow when the max equals
					// the type's own limit.
					if (ushortValue == codec.GetMaxUnsigned() || ushortValue == ushort.MaxValue) break;
					ushortValue++;
				}

				// One past the max must be rejected; a true result prints "failed".
				if (codec.IsInRange(codec.GetMaxUnsigned().Value + 1))
				{
					Console.WriteLine("failed(v4): {0}", name);
				}
				break;
			case "high":
				codec = new BitCodec(bits, true);
				// Math.Max keeps the start at -32768 when the codec minimum is lower than short
				// can hold, so the cast does not wrap to an unrelated value.
				short shortValue = (short)Math.Max(codec.GetMinSigned().Value, short.MinValue);

				while (shortValue <= codec.GetMaxSigned())
				{
					byte[] shortBytes = codec.Encode(shortValue, offset, bits);

					short shortDecoded = codec.DecodeInt16(shortBytes, offset);
					if (shortValue != shortDecoded)
					{
						Console.WriteLine("variation(v4): {0} {1} {2}", shortDecoded, shortValue, name);
					}
					count++;

					if (shortValue == codec.GetMaxSigned() || shortValue == short.MaxValue) break;
					shortValue++;
				}

				// The values just outside both signed bounds are cast to ulong before the check,
				// so negatives arrive as their two's-complement bit pattern.
				if (codec.IsInRange((ulong)(codec.GetMinSigned() - 1)))
				{
					Console.WriteLine("failed(v4): {0}", name);
				}
				if (codec.IsInRange((ulong)(codec.GetMaxSigned() + 1)))
				{
					Console.WriteLine("failed(v4): {0}", name);
				}
				break;
			case "middle":
				codec = new BitCodec(bits, false);
				uint uintValue = (uint)codec.GetMinUnsigned();

				// Besides the break at the maximum, the uint.MaxValue test ends the loop before
				// uintValue++ could wrap back to zero.
				while (uintValue <= codec.GetMaxUnsigned() && uintValue < uint.MaxValue)
				{
					byte[] uintBytes = codec.Encode(uintValue, offset, bits);

					uint uintDecoded = codec.DecodeUInt32(uintBytes, offset);
					if (uintValue != uintDecoded)
					{
						Console.WriteLine("variation(v4): {0} {1} {2}", uintDecoded, uintValue, name);
					}
					count++;

					if (uintValue == codec.GetMaxUnsigned()) break;
					uintValue++;
				}

				if (codec.IsInRange(codec.GetMaxUnsigned().Value + 1))
				{
					Console.WriteLine("failed(v4): {0}", name);
				}
				break;
			case "higher":
				codec = new BitCodec(bits, true);
				int intValue = (int)codec.GetMinSigned().Value;

				// The int.MaxValue test plays the same part as the uint.MaxValue test in the
				// middle case: it stops intValue++ from overflowing.
				while (intValue <= codec.GetMaxSigned() && intValue < int.MaxValue)
				{
					byte[] intBytes = codec.Encode(intValue, offset, bits);

					int intDecoded = codec.DecodeInt32(intBytes, offset);
					if (intValue != intDecoded)
					{
						Console.WriteLine("variation(v4): {0} {1} {2}", intDecoded, intValue, name);
					}
					count++;

					if (intValue == codec.GetMaxSigned()) break;
					intValue++;
				}

				if (codec.IsInRange((ulong)(codec.GetMinSigned() - 1)))
				{
					Console.WriteLine("failed(v4): {0}", name);
				}
				if (codec.IsInRange((ulong)(codec.GetMaxSigned() + 1)))
				{
					Console.WriteLine("failed(v4): {0}", name);
				}
				break;
			case "maximum":
				codec = new BitCodec(bits, false);
				ulong ulongValue = codec.GetMinUnsigned().Value;

				// No type-limit guard here; the break at the max is what ends the loop.
				while (ulongValue <= codec.GetMaxUnsigned())
				{
					byte[] ulongBytes = codec.Encode(ulongValue, offset, bits);

					// DecodeUnsigned returns a full ulong, so unlike the ushort and uint cases no
					// narrowing takes place here.
					ulong ulongDecoded = codec.DecodeUnsigned(ulongBytes, offset);
					if (ulongValue != ulongDecoded)
					{
						Console.WriteLine("variation(v4): {0} {1} {2}", ulongDecoded, ulongValue, name);
					}
					count++;

					if (ulongValue == codec.GetMaxUnsigned()) break;
					ulongValue++;
				}

				if (codec.IsInRange(codec.GetMaxUnsigned().Value + 1))
				{
					Console.WriteLine("failed(v4): {0}", name);
				}
				break;
			case "extreme":
				codec = new BitCodec(bits, true);
				long longValue = codec.GetMinSigned().Value;

				while (longValue <= codec.GetMaxSigned())
				{
					byte[] longBytes = codec.Encode(longValue, offset, bits);

					// DecodeSigned must sign-extend the stored bits. For example, with 2 bits the
					// range -2..1 has to come back negative and not as 2 or 3.
					long longDecoded = codec.DecodeSigned(longBytes, offset);
					if (longValue != longDecoded)
					{
						Console.WriteLine("variation(v4): {0} {1} {2}", longDecoded, longValue, name);
					}
					count++;

					if (longValue == codec.GetMaxSigned()) break;
					longValue++;
				}

				if (codec.IsInRange((ulong)(codec.GetMinSigned() - 1)))
				{
					Console.WriteLine("failed(v4): {0}", name);
				}
				if (codec.IsInRange((ulong)(codec.GetMaxSigned() + 1)))
				{
					Console.WriteLine("failed(v4): {0}", name);
				}
				break;
        }

		// The elapsed time also includes the range checks and any mismatch lines printed to the
		// console, not just the encoding and decoding.
		stopwatch.Stop();
		Console.WriteLine("[{0}] {1}, {2}", name, stopwatch.Elapsed, count);
		Console.WriteLine();
	}
}
