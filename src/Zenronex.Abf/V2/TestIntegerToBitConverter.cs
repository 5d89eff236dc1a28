/*
 * Round-trip test for IntegerToBitConverter. For each integer type and each width, it encodes
 * every value in the converter's range, decodes it, and prints any value that does not come back
 * unchanged. It then checks that the values just outside the range are rejected. One Stopwatch is
 * reset at the start of each ExecBulkTest call, and each call prints its elapsed time and how many
 * values it tested.
 */
namespace Zenronex.Abf.V2
{
    using System;
    using System.Diagnostics;

    using global::VersatileDataPack;

    /// <summary>
    /// Test <c> IntegerToBitConverter </c> 
    /// </summary>
    public class TestIntegerToBitConverter
    {
        #region Fields
        /// <summary>
        /// Shared by every ExecBulkTest call; each call resets it first, so the printed times never
        /// add up across calls.
        /// </summary>
        private Stopwatch stopWatch = new Stopwatch();
        #endregion

        public static void RunTest()
        {
            var nullTarget = new TestIntegerToBitConverter();
            // Sizes run from 2 to 26 inclusive, which is 25 sizes for each of the six types, or
            // 150 bulk tests. Start position and bit offset are always 0.
            for (var i = 2; i <= 26; i++)
            {
                nullTarget.ExecBulkTest("UInt16", i, 0, 0);
                nullTarget.ExecBulkTest("Int16", i, 0, 0);
                nullTarget.ExecBulkTest("UInt32", i, 0, 0);
                nullTarget.ExecBulkTest("Int32", i, 0, 0);
                nullTarget.ExecBulkTest("UInt64", i, 0, 0);
                nullTarget.ExecBulkTest("Int64", i, 0, 0);
            }
        }

        /// <summary>
        /// Execute conversion test bulk fashion.
        /// </summary>
        /// <param name="typeName"></param>
        /// <param name="sizeInBytes"></param>
        /// <param name="startPos"></param>
        /// <param name="bitOffset"></param>
        private void ExecBulkTest(string typeName, int sizeInBytes, int startPos, int bitOffset)
        {
            Console.WriteLine("{0}: Size={1}, StartPos={2}, BitOffset={3}.", typeName, sizeInBytes, startPos, bitOffset);
            this.stopWatch.Reset();
            this.stopWatch.Start();
            // Counts the values round-tripped in one call. It is a ulong because the 64-bit cases
            // can pass the int range.
            var testCounter = 0ul;
            // A type name that matches no case does nothing here, and the method still prints its
            // timing line with a count of 0.
            switch (typeName)
            {
                #region UINT16
                case "UInt16":
                    {
                        var test = new IntegerToBitConverter(sizeInBytes, false);
                        // Starts at the converter's unsigned minimum. The bound t <
                        // ushort.MaxValue stops t++ from wrapping a ushort back to 0, which would
                        // loop forever, so 65535 itself is never tested.
                        for (var t = (ushort)test.MinValueForUnsigned; t <= test.MaxValueForUnsigned.Value && t < ushort.MaxValue; t++)
                        {
                            var buffer = test.ConvertToBytes(t, startPos, sizeInBytes);
                            var parsedValue = test.GetUInt16(buffer, startPos);
                            if (t != parsedValue)
                            {
                                Console.WriteLine("FATAL ERROR: Expected={0}, Actual={1}, Type={2}", parsedValue, t, typeName);
                            }
                            testCounter++;
                            // Ends the loop right after the converter's maximum has been tested,
                            // even when the bound in the for header would still allow one more
                            // step.
                            if (t == test.MaxValueForUnsigned)
                            {
                                break;
                            }
                        }
                        // Asks whether the first value above the unsigned maximum is convertible.
                        // The converter is expected to refuse it, so a true result prints FATAL.
                        if (test.IsValueInConvertibleRange(test.MaxValueForUnsigned.Value + 1))
                        {
                            Console.WriteLine("FATAL: Size is not enough for the type {0}.", typeName);
                        }
                    }
                    break;
                #endregion

                #region INT16
                case "Int16":
                    {
                        var test = new IntegerToBitConverter(sizeInBytes, true);
                        // Math.Max clamps the converter's signed minimum to short.MinValue before
                        // the cast. For example, a minimum of -2147483648 becomes -32768, so the
                        // cast cannot wrap. The bound t < short.MaxValue keeps t++ from wrapping
                        // to -32768.
                        for (var t = (short)Math.Max((long)test.MinValueForSigned, short.MinValue); t <= test.MaxValueForSigned.Value && t < short.MaxValue; t++)
                        {
                            var buffer = test.ConvertToBytes(t, startPos, sizeInBytes);
                            var parsedValue = test.GetInt16(buffer, startPos);
                            if (t != parsedValue)
                            {
                                Console.WriteLine("FATAL ERROR: Expected={0}, Actual={1}, Type={2}", parsedValue, t, typeName);
                            }
                            testCounter++;
                            if (t == test.MaxValueForSigned)
                            {
                                break;
                            }
                        }
                        // The value just below the signed minimum is negative and is passed as a
                        // ulong bit pattern. For example, if the minimum were -32768, then -32769
                        // would become 18446744073709518847.
                        if (test.IsValueInConvertibleRange((ulong)(test.MinValueForSigned - 1)))
                        {
                            Console.WriteLine("FATAL: Size is not enough for the type {0}.", typeName);
                        }
                        // Checks the other side of the signed range: the value one above the
                        // maximum must also be reported as not convertible.
                        if (test.IsValueInConvertibleRange((ulong)(test.MaxValueForSigned + 1)))
                        {
                            Console.WriteLine("FATAL: Size is not enough for the type {0}.", typeName);
                        }
                    }
                    break;
                #endregion

                #region UINT32
                case "UInt32":
                    {
                        var test = new IntegerToBitConverter(sizeInBytes, false);
                        // Same scheme as the 16-bit case. The bound u < uint.MaxValue stops uint
                        // wrap-around, so the range is capped below 4294967295.
                        for (var u = (uint)test.MinValueForUnsigned; u <= test.MaxValueForUnsigned.Value && u < uint.MaxValue; u++)
                        {
                            var buffer = test.ConvertToBytes(u, startPos, sizeInBytes);
                            var parsedValue = test.GetUInt32(buffer, startPos);
                            if (u != parsedValue)
                            {
                                Console.WriteLine("FATAL ERROR: Expected={0}, Actual={1}, Type={2}", parsedValue, u, typeName);
                            }
                            testCounter++;
                            if (u == test.MaxValueForUnsigned)
                            {
                                break;
                            }
                        }
                        if (test.IsValueInConvertibleRange(test.MaxValueForUnsigned.Value + 1))
                        {
                            Console.WriteLine("FATAL: Size is not enough for the type {0}.", typeName);
                        }
                    }
                    break;
                #endregion

                #region INT32
                case "Int32":
                    {
                        var test = new IntegerToBitConverter(sizeInBytes, true);
                        // The signed minimum is clamped to int.MinValue through long so the cast
                        // to int keeps its value, and i < int.MaxValue keeps i++ from overflowing.
                        for (var i = (int)Math.Max((long)test.MinValueForSigned, int.MinValue); i <= test.MaxValueForSigned.Value && i < int.MaxValue; i++)
                        {
                            var buffer = test.ConvertToBytes(i, startPos, sizeInBytes);
                            var parsedValue = test.GetInt32(buffer, startPos);
                            if (i != parsedValue)
                            {
                                Console.WriteLine("FATAL ERROR: Expected={0}, Actual={1}, Type={2}", parsedValue, i, typeName);
                            }
                            testCounter++;
                            if (i == test.MaxValueForSigned)
                            {
                                break;
                            }
                        }
                        if (test.IsValueInConvertibleRange((ulong)(test.MinValueForSigned - 1)))
                        {
                            Console.WriteLine("FATAL: Size is not enough for the type {0}.", typeName);
                        }
                        if (test.IsValueInConvertibleRange((ulong)(test.MaxValueForSigned + 1)))
                        {
                            Console.WriteLine("FATAL: Size is not enough for the type {0}.", typeName);
                        }
                    }
                    break;
                #endregion

                #region UINT64
                case "UInt64":
                    {
                        var test = new IntegerToBitConverter(sizeInBytes, false);
                        // There is no type-width bound here because ulong covers any converter
                        // range. If MaxValueForUnsigned is ulong.MaxValue, the loop condition
                        // stays true after u64++ wraps to 0, so only the break below ends the
                        // loop.
                        for (var u64 = (ulong)test.MinValueForUnsigned; u64 <= test.MaxValueForUnsigned.Value; u64++)
                        {
                            var buffer = test.ConvertToBytes(u64, startPos, sizeInBytes);
                            var parsedValue = test.GetUInt64(buffer, startPos);
                            if (u64 != parsedValue)
                            {
                                Console.WriteLine("FATAL ERROR: Expected={0}, Actual={1}, Type={2}", parsedValue, u64, typeName);
                            }
                            testCounter++;
                            // Without this break, a range that reaches ulong.MaxValue would wrap
                            // and never end. Every value up to the maximum is visited, so wide
                            // sizes take very long.
                            if (u64 == test.MaxValueForUnsigned)
                            {
                                break;
                            }
                        }
                        if (test.IsValueInConvertibleRange(test.MaxValueForUnsigned.Value + 1))
                        {
                            Console.WriteLine("FATAL: Size is not enough for the type {0}.", typeName);
                        }
                    }
                    break;
                #endregion

                #region INT64
                case "Int64":
                    {
                        var test = new IntegerToBitConverter(sizeInBytes, true);
                        // No clamp is needed because long holds any signed range the converter
                        // reports. The break on MaxValueForSigned stops the loop in the same way
                        // as in the unsigned 64-bit case.
                        for (var i64 = (long)test.MinValueForSigned; i64 <= test.MaxValueForSigned.Value; i64++)
                        {
                            var buffer = test.ConvertToBytes(i64, startPos, sizeInBytes);
                            var parsedValue = test.GetInt64(buffer, startPos);
                            if (i64 != parsedValue)
                            {
                                Console.WriteLine("FATAL ERROR: Expected={0}, Actual={1}, Type={2}", parsedValue, i64, typeName);
                            }
                            testCounter++;
                            if (i64 == test.MaxValueForSigned)
                            {
                                break;
                            }
                        }
                        if (test.IsValueInConvertibleRange((ulong)(test.MinValueForSigned - 1)))
                        {
                            Console.WriteLine("FATAL: Size is not enough for the type {0}.", typeName);
                        }
                        if (test.IsValueInConvertibleRange((ulong)(test.MaxValueForSigned + 1)))
                        {
                            Console.WriteLine("FATAL: Size is not enough for the type {0}.", typeName);
                        }
                    }
                    break;
                #endregion
            }
            // Stops timing before the summary line, so console output inside the switch is
            // included in the time but the summary is not.
            this.stopWatch.Stop();
            Console.WriteLine("{0}: Elapsed Time={1}, TestCount={2}.", typeName, this.stopWatch.Elapsed, testCounter);
            Console.WriteLine();
        }
    }
}
