/*
 * Checks BitFieldCodec by round-tripping every value of each field size from 2 to 26 bits through
 * Encode and a matching Decode overload. It covers unsigned and signed codecs with 16-, 32- and
 * 64-bit counters. Each case prints a header, reports any value that decodes differently, and
 * checks that IsInRange rejects the value just past the limits. It then prints the Stopwatch time
 * and the number of values tried. One instance and its Stopwatch serve all cases, so cases run one
 * after another.
 */
using System;
using System.Diagnostics;

internal sealed class CodecBenchmark
{
	#region Fields

	/// <summary>
	/// Reset and restarted at the start of every case, so each printed time covers one case only,
	/// codec construction included.
	/// </summary>
	private Stopwatch _watch = new Stopwatch();

	#endregion Fields

	#region Constructors

	public CodecBenchmark()
	{ }

	#endregion Constructors

	#region Public static methods

	public static void RunBenchmarks()
	{
		var benchmark = new CodecBenchmark();
		// Sizes stop at 26 bits; the unsigned 64-bit case still visits 2^26 values at the top
		// size.
		for (int i = 2; i <= 26; i++)
		{
			benchmark.DoTestOfEncoding("algorithm 1", i, 0x0, 0x0);
			benchmark.DoTestOfEncoding("algorithm 1a", i, 0x0, 0x0);
			benchmark.DoTestOfEncoding("algorithm 2", i, 0x0, 0x0);
			benchmark.DoTestOfEncoding("algorithm 2a", i, 0x0, 0x0);
			benchmark.DoTestOfEncoding("algorithm 17", i, 0x0, 0x0);
			benchmark.DoTestOfEncoding("algorithm 17a", i, 0x0, 0x0);
		}
	}

	#endregion Public static methods

	#region Instance methods

	/// <summary>
	/// The algorithm string selects the branch, and an unknown name runs no test and prints a count
	/// of 0. numBits is also passed as Encode's byte width, which for every tested size is at least
	/// the bytes the field needs; 26 bits need 4.
	/// </summary>
	private void DoTestOfEncoding(string algorithm, int numBits, int offset, int width)
	{
		Console.WriteLine("# Test (algorithm: {0}, numBits: {1}, offset: {2}, width: {3})", algorithm, numBits, offset, width);

		_watch.Reset();
		_watch.Start();

		BitFieldCodec codec;
		ulong value_u = 0;

		if (algorithm == "algorithm 1")
		{
			codec = new BitFieldCodec(numBits, false);
			ushort value = (ushort)codec.GetUnsignedMin().Value;
			// Besides the codec maximum, the loop is bounded by ushort.MaxValue so that the 16-bit
			// counter cannot wrap. Values from ushort.MaxValue upward are not tried.
			while (value <= codec.GetUnsignedMax().Value && value < ushort.MaxValue)
			{
				var data = codec.Encode(value, offset, numBits);
				var valueU = codec.DecodeUInt16(data, offset);
				if (value != valueU)
				{
					Console.WriteLine("  [ERROR] Encode-Decode / value_u is : {0}, uValue is {1} ({2})", valueU, value, algorithm);
				}
				value_u++;

				// Breaking at the maximum before the increment means the loop condition never has
				// to evaluate max + 1.
				if (value == codec.GetUnsignedMax().Value)
				{
					break;
				}

				value++;
			}

			// A correct codec reports max + 1 as out of range, for example 16 for an unsigned
			// 4-bit field.
			if (codec.IsInRange(codec.GetUnsignedMax().Value + 1))
			{
				Console.WriteLine("  [ERROR] Something is wrong in algorithm :{0}", algorithm);
			}
		}
		else if (algorithm == "algorithm 1a")
		{
			codec = new BitFieldCodec(numBits, true);
			// Starts at the codec minimum clamped to short.MinValue so that wider fields still fit
			// the short counter. A 20-bit field has minimum -524287, which is clamped to -32768.
			short value = (short)Math.Max(codec.GetSignedMin().Value, short.MinValue);
			while (value <= codec.GetSignedMax().Value && value < short.MaxValue)
			{
				var data = codec.Encode(value, offset, numBits);
				var valueU = codec.DecodeInt16(data, offset);
				if (value != valueU)
				{
					Console.WriteLine("  [ERROR] Encode-Decode / value_u is : {0}, uValue is {1} ({2})", valueU, value, algorithm);
				}
				value_u++;

				if (value == codec.GetSignedMax().Value)
				{
					break;
				}

				value++;
			}

			// The ulong cast is undone inside IsInRange(ulong), which casts back to long, so this
			// tests signedMin - 1: -8 for a signed 4-bit field.
			if (codec.IsInRange((ulong)(codec.GetSignedMin().Value - 1)))
			{
				Console.WriteLine("  [ERROR] Something is wrong in algorithm :{0}", algorithm);
			}

			if (codec.IsInRange((ulong)(codec.GetSignedMax().Value + 1)))
			{
				Console.WriteLine("  [ERROR] Something is wrong in algorithm :{0}", algorithm);
			}
		}
		else if (algorithm == "algorithm 2")
		{
			codec = new BitFieldCodec(numBits, false);
			uint value = (uint)codec.GetUnsignedMin().Value;
			while (value <= codec.GetUnsignedMax().Value && value < uint.MaxValue)
			{
				var data = codec.Encode(value, offset, numBits);
				var valueU = codec.DecodeUInt32(data, offset);
				if (value != valueU)
				{
					Console.WriteLine("  [ERROR] Encode-Decode / value_u is : {0}, uValue is {1} ({2})", valueU, value, algorithm);
				}
				value_u++;

				if (value == codec.GetUnsignedMax().Value)
				{
					break;
				}

				value++;
			}

			if (codec.IsInRange(codec.GetUnsignedMax().Value + 1))
			{
				Console.WriteLine("  [ERROR] Something is wrong in algorithm :{0}", algorithm);
			}
		}
		else if (algorithm == "algorithm 2a")
		{
			codec = new BitFieldCodec(numBits, true);
			int value = (int)codec.GetSignedMin().Value;
			while (value <= codec.GetSignedMax().Value && value < int.MaxValue)
			{
				var data = codec.Encode(value, offset, numBits);
				var valueU = codec.DecodeInt32(data, offset);
				if (value != valueU)
				{
					Console.WriteLine("  [ERROR] Encode-Decode / value_u is : {0}, uValue is {1} ({2})", valueU, value, algorithm);
				}
				value_u++;

				if (value == codec.GetSignedMax().Value)
				{
					break;
				}

				value++;
			}

			if (codec.IsInRange((ulong)(codec.GetSignedMin().Value - 1)))
			{
				Console.WriteLine("  [ERROR] Something is wrong in algorithm :{0}", algorithm);
			}

			if (codec.IsInRange((ulong)(codec.GetSignedMax().Value + 1)))
			{
				Console.WriteLine("  [ERROR] Something is wrong in algorithm :{0}", algorithm);
			}
		}
		else if (algorithm == "algorithm 17")
		{
			codec = new BitFieldCodec(numBits, false);
			ulong value = codec.GetUnsignedMin().Value;
			while (value <= codec.GetUnsignedMax().Value)
			{
				var data = codec.Encode(value, offset, numBits);
				var valueU = codec.DecodeUnsigned(data, offset);
				if (value != valueU)
				{
					Console.WriteLine("  [ERROR] Encode-Decode / value_u is : {0}, uValue is {1} ({2})", valueU, value, algorithm);
				}
				value_u++;

				if (value == codec.GetUnsignedMax().Value)
				{
					break;
				}

				value++;
			}

			if (codec.IsInRange(codec.GetUnsignedMax().Value + 1))
			{
				Console.WriteLine("  [ERROR] Something is wrong in algorithm :{0}", algorithm);
			}
		}
		else if (algorithm == "algorithm 17a")
		{
			codec = new BitFieldCodec(numBits, true);
			// The long counter needs no type bound, because every tested field's limits fit well
			// inside long.
			long value = codec.GetSignedMin().Value;
			while (value <= codec.GetSignedMax().Value)
			{
				var data = codec.Encode(value, offset, numBits);
				var valueU = codec.DecodeSigned(data, offset);
				if (value != valueU)
				{
					Console.WriteLine("  [ERROR] Encode-Decode / value_u is : {0}, uValue is {1} ({2})", valueU, value, algorithm);
				}
				value_u++;

				if (value == codec.GetSignedMax().Value)
				{
					break;
				}

				value++;
			}

			if (codec.IsInRange((ulong)(codec.GetSignedMin().Value - 1)))
			{
				Console.WriteLine("  [ERROR] Something is wrong in algorithm :{0}", algorithm);
			}

			if (codec.IsInRange((ulong)(codec.GetSignedMax().Value + 1)))
			{
				Console.WriteLine("  [ERROR] Something is wrong in algorithm :{0}", algorithm);
			}
		}

		_watch.Stop();

		// count is the number of values round-tripped: 16 for an unsigned 4-bit field and 15 for a
		// signed one.
		Console.WriteLine("# Completed (algorithm: {0}, time: {1}, count :{2})", algorithm, _watch.Elapsed, value_u);
		Console.WriteLine();
	}

	#endregion Instance methods
}
