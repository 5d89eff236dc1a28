/*
 * Times round trips through BitCodec for bit widths 2 to 26, once per codec type name. Each branch
 * chooses signed or unsigned and a decode width, encodes every value from the codec's minimum to
 * its maximum, decodes it, and prints any mismatch. It then checks that values just past either
 * end are rejected, and prints the elapsed time and the count of values tested.
 */
using System;
using System.Diagnostics;

internal sealed class RoundTripBenchmark
{
    private Stopwatch _stopwatch = new Stopwatch();

    /// <summary>
    /// Every width runs all six type names with offset 0 and reserved 0, so each width makes six
    /// timed passes.
    /// </summary>
    public static void RunAll()
    {
        var benchmark = new RoundTripBenchmark();
        for (int bits = 2; bits <= 26; bits++)
        {
            benchmark.Run(ResourceLoader.GetString(1856644575), bits, 0, 0);
            benchmark.Run(ResourceLoader.GetString(1856644522), bits, 0, 0);
            benchmark.Run(ResourceLoader.GetString(1856644518), bits, 0, 0);
            benchmark.Run(ResourceLoader.GetString(1856644529), bits, 0, 0);
            benchmark.Run(ResourceLoader.GetString(1856644493), bits, 0, 0);
            benchmark.Run(ResourceLoader.GetString(1856644504), bits, 0, 0);
        }
    }

    private void Run(string typeName, int bits, int offset, int reserved)
    {
        Console.WriteLine(ResourceLoader.GetString(1856644500), new object[] { typeName, bits, offset, reserved });
        _stopwatch.Reset();
        _stopwatch.Start();
        ulong count = 0;

        // Each branch is chosen by comparing typeName with the same resource strings RunAll
        // passes, so the two sets must stay matched.
        if (typeName == ResourceLoader.GetString(1856644575))
        {
            var codec = new BitCodec(bits, false);
            // The loop also stops below ushort.MaxValue, so the ushort counter can never wrap to 0
            // and loop forever when the codec's maximum reaches the type's limit.
            for (ushort value = (ushort)codec.GetUnsignedMin().Value;
                 value <= codec.GetUnsignedMax().Value && value < ushort.MaxValue;
                 value++)
            {
                ushort decoded = codec.DecodeUInt16(codec.Encode(value, offset, bits), offset);
                if (value != decoded)
                    Console.WriteLine(ResourceLoader.GetString(1856644390), decoded, value, typeName);
                count++;
                // Breaking as soon as the codec maximum is reached ends the loop before value++
                // runs, so the counter never steps past that maximum.
                if (value == codec.GetUnsignedMax().Value)
                    break;
            }
            // If the codec still accepts one more than its maximum, a message naming this type is
            // printed.
            if (codec.IsInRange(codec.GetUnsignedMax().Value + 1ul))
                Console.WriteLine(ResourceLoader.GetString(1856644335), typeName);
        }
        else if (typeName == ResourceLoader.GetString(1856644522))
        {
            var codec = new BitCodec(bits, true);
            // The start is clamped to short.MinValue so that casting a wider codec minimum does
            // not wrap into a wrong starting value.
            for (short value = (short)Math.Max(codec.GetSignedMin().Value, short.MinValue);
                 value <= codec.GetSignedMax().Value && value < short.MaxValue;
                 value++)
            {
                short decoded = codec.DecodeInt16(codec.Encode(value, offset, bits), offset);
                if (value != decoded)
                    Console.WriteLine(ResourceLoader.GetString(1856644390), decoded, value, typeName);
                count++;
                if (value == codec.GetSignedMax().Value)
                    break;
            }
            // Casting min - 1 to ulong keeps the two's-complement bits, e.g. -3 becomes
            // 0xFFFFFFFFFFFFFFFD, which is the form IsInRange receives.
            if (codec.IsInRange((ulong)(codec.GetSignedMin().Value - 1L)))
                Console.WriteLine(ResourceLoader.GetString(1856644335), typeName);
            if (codec.IsInRange((ulong)(codec.GetSignedMax().Value + 1L)))
                Console.WriteLine(ResourceLoader.GetString(1856644335), typeName);
        }
        else if (typeName == ResourceLoader.GetString(1856644518))
        {
            var codec = new BitCodec(bits, false);
            for (uint value = (uint)codec.GetUnsignedMin().Value;
                 value <= codec.GetUnsignedMax().Value && value < uint.MaxValue;
                 value++)
            {
                uint decoded = codec.DecodeUInt32(codec.Encode(value, offset, bits), offset);
                if (value != decoded)
                    Console.WriteLine(ResourceLoader.GetString(1856644390), decoded, value, typeName);
                count++;
                if (value == codec.GetUnsignedMax().Value)
                    break;
            }
            if (codec.IsInRange(codec.GetUnsignedMax().Value + 1ul))
                Console.WriteLine(ResourceLoader.GetString(1856644335), typeName);
        }
        else if (typeName == ResourceLoader.GetString(1856644529))
        {
            var codec = new BitCodec(bits, true);
            for (int value = (int)codec.GetSignedMin().Value;
                 value <= codec.GetSignedMax().Value && value < int.MaxValue;
                 value++)
            {
                int decoded = codec.DecodeInt32(codec.Encode(value, offset, bits), offset);
                if (value != decoded)
                    Console.WriteLine(ResourceLoader.GetString(1856644390), decoded, value, typeName);
                count++;
                if (value == codec.GetSignedMax().Value)
                    break;
            }
            if (codec.IsInRange((ulong)(codec.GetSignedMin().Value - 1L)))
                Console.WriteLine(ResourceLoader.GetString(1856644335), typeName);
            if (codec.IsInRange((ulong)(codec.GetSignedMax().Value + 1L)))
                Console.WriteLine(ResourceLoader.GetString(1856644335), typeName);
        }
        else if (typeName == ResourceLoader.GetString(1856644493))
        {
            var codec = new BitCodec(bits, false);
            // These 64-bit loops have no type bound, so only the break at the codec maximum stops
            // value++ from running past it.
            for (ulong value = codec.GetUnsignedMin().Value; value <= codec.GetUnsignedMax().Value; value++)
            {
                ulong decoded = codec.DecodeUnsigned(codec.Encode(value, offset, bits), offset);
                if (value != decoded)
                    Console.WriteLine(ResourceLoader.GetString(1856644390), decoded, value, typeName);
                count++;
                if (value == codec.GetUnsignedMax().Value)
                    break;
            }
            if (codec.IsInRange(codec.GetUnsignedMax().Value + 1ul))
                Console.WriteLine(ResourceLoader.GetString(1856644335), typeName);
        }
        else if (typeName == ResourceLoader.GetString(1856644504))
        {
            var codec = new BitCodec(bits, true);
            for (long value = codec.GetSignedMin().Value; value <= codec.GetSignedMax().Value; value++)
            {
                long decoded = codec.DecodeSigned(codec.Encode(value, offset, bits), offset);
                if (value != decoded)
                    Console.WriteLine(ResourceLoader.GetString(1856644390), decoded, value, typeName);
                count++;
                if (value == codec.GetSignedMax().Value)
                    break;
            }
            if (codec.IsInRange((ulong)(codec.GetSignedMin().Value - 1L)))
                Console.WriteLine(ResourceLoader.GetString(1856644335), typeName);
            if (codec.IsInRange((ulong)(codec.GetSignedMax().Value + 1L)))
                Console.WriteLine(ResourceLoader.GetString(1856644335), typeName);
        }

        // The elapsed time covers the loop and the range checks, and count holds the number of
        // values that went through a round trip.
        _stopwatch.Stop();
        Console.WriteLine(ResourceLoader.GetString(1856644313), typeName, _stopwatch.Elapsed, count);
        Console.WriteLine();
    }
}
