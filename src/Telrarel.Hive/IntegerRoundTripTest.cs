/*
 * Runs IntegerCodec through exhaustive encode and decode round trips, one type name and bit width
 * per call, then checks that IsInRange rejects values just past the codec's bounds.
 * RunAllRoundTrips builds one instance and calls RunRoundTrip once per name and width, so every
 * run shares the single Stopwatch field and runs must not overlap. Each branch walks from the
 * codec's minimum to its maximum, prints any value whose decoded form differs, and counts the
 * values tried. The elapsed time and the count are printed at the end of each run.
 */
using System;
using System.Diagnostics;

/// <summary>
/// A console harness that encodes and decodes every value of each configured width, and reports
/// mismatches and the time taken.
/// </summary>
internal sealed class IntegerRoundTripTest
{
    /// <summary>
    /// Reset and started at the beginning of each run and stopped at its end, so it times only one
    /// run at a time.
    /// </summary>
    private Stopwatch stopwatch = new Stopwatch();

    public IntegerRoundTripTest()
    {
    }

    /// <summary>
    /// Each of the six type names is run for every width from 2 to 26 bits, with offset and
    /// reserved both zero.
    /// </summary>
    public static void RunAllRoundTrips()
    {
        // One instance serves every run below, so its stopwatch is reused rather than recreated.
        IntegerRoundTripTest test = new IntegerRoundTripTest();
        // Widths 2 through 26 inclusive give 25 widths, and six names at each width make 150 runs
        // in all; all six names are done at one width before the next width starts.
        for (int i = 2; i <= 26; i++)
        {
            // Each name selects one branch in RunRoundTrip by matching the same lookup there.
            test.RunRoundTrip(StringTable.Lookup(-591050766), i, 0, 0);
            test.RunRoundTrip(StringTable.Lookup(-591050777), i, 0, 0);
            test.RunRoundTrip(StringTable.Lookup(-591050789), i, 0, 0);
            test.RunRoundTrip(StringTable.Lookup(-591050808), i, 0, 0);
            test.RunRoundTrip(StringTable.Lookup(-591050820), i, 0, 0);
            test.RunRoundTrip(StringTable.Lookup(-591050831), i, 0, 0);
        }
    }

    /// <summary>
    /// A name that matches none of the six branches runs no codec, but it still prints a timing
    /// line with a count of zero.
    /// </summary>
    private void RunRoundTrip(string typeName, int bits, int offset, int reserved)
    {
        Console.WriteLine(StringTable.Lookup(-591050843), typeName, bits, offset, reserved);
        // Reset clears the previous run's time, without which Elapsed would add up across runs.
        // The header line above is printed before the timer starts, so it is not timed.
        stopwatch.Reset();
        stopwatch.Start();
        // Counts every value tried, mismatches included.
        ulong count = 0uL;
        if (typeName == StringTable.Lookup(-591050766))
        {
            // The false flag pairs with the unsigned bounds read below, while the signed branches
            // pass true.
            IntegerCodec codec = new IntegerCodec(bits, false);
            // If the codec's maximum is 65535 or more, the guard ends the loop once value reaches
            // 65535, so 65534 is the last value encoded in this branch.
            ushort value = (ushort)codec.GetMinUnsigned().Value;
            // The upper guard stops the loop before the ushort would wrap from its maximum back to
            // zero.
            while (value <= codec.GetMaxUnsigned().Value && value < ushort.MaxValue)
            {
                // The value is encoded at the bit offset and decoded from that same offset, so the
                // two sides use matching positions.
                byte[] encoded = codec.Encode(value, offset, bits);
                ushort decoded = codec.DecodeUInt16(encoded, offset);
                if (value != decoded)
                {
                    // The decoded value is passed as the first argument, ahead of the original
                    // value.
                    Console.WriteLine(StringTable.Lookup(-591051685), decoded, value, typeName);
                }
                count++;
                // The loop breaks on the maximum before incrementing. Incrementing first could
                // overflow the loop variable and cause an endless loop for full-width types.
                if (value == codec.GetMaxUnsigned().Value)
                {
                    break;
                }
                value++;
            }
            // A value one past the maximum should be rejected. If IsInRange accepts it, that is reported
            // as a failure.
            if (codec.IsInRange(codec.GetMaxUnsigned().Value + 1))
            {
                Console.WriteLine(StringTable.Lookup(-591051742), typeName);
            }
        }
        else if (typeName == StringTable.Lookup(-591050777))
        {
            // The signed branches mirror the unsigned ones, using the signed bounds and decoders.
            IntegerCodec codec = new IntegerCodec(bits, true);
            short value = (short)codec.GetMinSigned().Value;
            // If the signed maximum is 32767 or more, this guard makes 32766 the last value
            // encoded, just as in the ushort branch.
            while (value <= codec.GetMaxSigned().Value && value < short.MaxValue)
            {
                byte[] encoded = codec.Encode(value, offset, bits);
                short decoded = codec.DecodeInt16(encoded, offset);
                if (value != decoded)
                {
                    Console.WriteLine(StringTable.Lookup(-591051685), decoded, value, typeName);
                }
                count++;
                if (value == codec.GetMaxSigned().Value)
                {
                    break;
                }
                value++;
            }
            // For signed codecs, the values one below the minimum and one above the maximum are
            // both checked. Both are cast to ulong, so a negative value is passed in its
            // two's-complement form.
            if (codec.IsInRange((ulong)(codec.GetMinSigned().Value - 1)))
            {
                // Both probes print the same message, so a report does not say which bound was
                // accepted.
                Console.WriteLine(StringTable.Lookup(-591051742), typeName);
            }
            if (codec.IsInRange((ulong)(codec.GetMaxSigned().Value + 1)))
            {
                Console.WriteLine(StringTable.Lookup(-591051742), typeName);
            }
        }
        else if (typeName == StringTable.Lookup(-591050789))
        {
            IntegerCodec codec = new IntegerCodec(bits, false);
            uint value = (uint)codec.GetMinUnsigned().Value;
            // The uint.MaxValue guard works the same way as the ushort guard.
            while (value <= codec.GetMaxUnsigned().Value && value < uint.MaxValue)
            {
                byte[] encoded = codec.Encode(value, offset, bits);
                uint decoded = codec.DecodeUInt32(encoded, offset);
                if (value != decoded)
                {
                    Console.WriteLine(StringTable.Lookup(-591051685), decoded, value, typeName);
                }
                count++;
                if (value == codec.GetMaxUnsigned().Value)
                {
                    break;
                }
                value++;
            }
            // The unsigned branches probe only the value above the maximum.
            if (codec.IsInRange(codec.GetMaxUnsigned().Value + 1))
            {
                Console.WriteLine(StringTable.Lookup(-591051742), typeName);
            }
        }
        else if (typeName == StringTable.Lookup(-591050808))
        {
            IntegerCodec codec = new IntegerCodec(bits, true);
            int value = (int)codec.GetMinSigned().Value;
            while (value <= codec.GetMaxSigned().Value && value < int.MaxValue)
            {
                byte[] encoded = codec.Encode(value, offset, bits);
                int decoded = codec.DecodeInt32(encoded, offset);
                if (value != decoded)
                {
                    Console.WriteLine(StringTable.Lookup(-591051685), decoded, value, typeName);
                }
                count++;
                if (value == codec.GetMaxSigned().Value)
                {
                    break;
                }
                value++;
            }
            if (codec.IsInRange((ulong)(codec.GetMinSigned().Value - 1)))
            {
                Console.WriteLine(StringTable.Lookup(-591051742), typeName);
            }
            if (codec.IsInRange((ulong)(codec.GetMaxSigned().Value + 1)))
            {
                Console.WriteLine(StringTable.Lookup(-591051742), typeName);
            }
        }
        else if (typeName == StringTable.Lookup(-591050820))
        {
            IntegerCodec codec = new IntegerCodec(bits, false);
            // The bounds are read into a ulong without any cast here.
            ulong value = codec.GetMinUnsigned().Value;
            // The ulong and long branches have no type-maximum guard, so they rely only on the
            // break above to stop.
            while (value <= codec.GetMaxUnsigned().Value)
            {
                byte[] encoded = codec.Encode(value, offset, bits);
                ulong decoded = codec.DecodeUInt64(encoded, offset);
                if (value != decoded)
                {
                    Console.WriteLine(StringTable.Lookup(-591051685), decoded, value, typeName);
                }
                count++;
                if (value == codec.GetMaxUnsigned().Value)
                {
                    break;
                }
                value++;
            }
            if (codec.IsInRange(codec.GetMaxUnsigned().Value + 1))
            {
                Console.WriteLine(StringTable.Lookup(-591051742), typeName);
            }
        }
        else if (typeName == StringTable.Lookup(-591050831))
        {
            IntegerCodec codec = new IntegerCodec(bits, true);
            // As in the ulong branch, the signed bounds are read straight into a long.
            long value = codec.GetMinSigned().Value;
            while (value <= codec.GetMaxSigned().Value)
            {
                byte[] encoded = codec.Encode(value, offset, bits);
                long decoded = codec.DecodeInt64(encoded, offset);
                if (value != decoded)
                {
                    Console.WriteLine(StringTable.Lookup(-591051685), decoded, value, typeName);
                }
                count++;
                if (value == codec.GetMaxSigned().Value)
                {
                    break;
                }
                value++;
            }
            if (codec.IsInRange((ulong)(codec.GetMinSigned().Value - 1)))
            {
                Console.WriteLine(StringTable.Lookup(-591051742), typeName);
            }
            if (codec.IsInRange((ulong)(codec.GetMaxSigned().Value + 1)))
            {
                Console.WriteLine(StringTable.Lookup(-591051742), typeName);
            }
        }

        // Stopping only after the range probes means that the probes are included in the time.
        stopwatch.Stop();
        // Reports the name, the elapsed TimeSpan and the number of values tried.
        Console.WriteLine(StringTable.Lookup(-591051536), typeName, stopwatch.Elapsed, count);
        // A blank line separates each run's output from the next.
        Console.WriteLine();
    }
}
