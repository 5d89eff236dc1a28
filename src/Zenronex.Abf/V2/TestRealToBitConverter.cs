/*
 * Measures how much precision RealToBitConverter loses. Each bulk run draws random doubles,
 * encodes them into a buffer, decodes them, and records the relative error of each round trip. The
 * constructor opens one CSV writer that every ExecBulkTest call on the instance appends rows to.
 * The static Run methods each build one instance, run a grid of settings, and call Dispose to
 * flush and close the output.
 */
namespace Zenronex.Abf.V2
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Text;

    using global::VersatileDataPack;    

    /// <summary>
    /// Test <c> RealToBitConverter </c> backword compatibility.
    /// </summary>
    public class TestRealToBitConverter : IDisposable
    {
        #region Fields
        private static readonly string fileName = @"c:\tmp\result.csv";

        private Stopwatch stopWatch = new Stopwatch();
        /// <summary>
        /// Seeded from the current time, so each run draws different samples and the results cannot
        /// be repeated exactly.
        /// </summary>
        private Random random = new Random(DateTime.Now.GetHashCode());
        private bool dotest2 = true;
        
        FileStream fs = null;
        StreamWriter sw = null;
        #endregion

        public TestRealToBitConverter()
        {
            // When no file name is given, sw stays null and ExecBulkTest only prints console
            // summaries.
            if (!string.IsNullOrEmpty(TestRealToBitConverter.fileName))
            {
                // FileMode.Create replaces an existing file, so each new instance starts a fresh
                // CSV.
                fs = new FileStream(TestRealToBitConverter.fileName, FileMode.Create, FileAccess.Write);
                sw = new StreamWriter(fs, Encoding.ASCII);
            }
        }

        public static void RunTestNew()
        {
            var nullTarget = new TestRealToBitConverter();
            nullTarget.ExecBulkTest(500000, false, false, 15, 6, 0, 0);
            nullTarget.ExecBulkTest(500000, false, false, 22, 5, 0, 0);
            nullTarget.Dispose();
        }

        /// <summary>
        /// Run test.
        /// </summary>
        public static void RunTest()
        {
            var nullTarget = new TestRealToBitConverter();
            nullTarget.ExecBulkTest(500000, false, false, 12, 6, 0, 0);
            nullTarget.ExecBulkTest(500000, false, false, 17, 5, 0, 0);
            nullTarget.ExecBulkTest(500000, false, false, 25, 5, 0, 0);
            nullTarget.Dispose();
        }

        public static void RunTest_Extensive2()
        {
            var nullTarget = new TestRealToBitConverter();
            // r takes the values 10, 12, 14, 16, 18 and 20, with a fixed size of 6, so there are
            // six runs of 500000 samples each.
            for (var r = 10; r <= 20; r += 2)
            {
                for (var si = 6; si <= 6; si++)
                {
                    nullTarget.ExecBulkTest(500000, false, false, r, si, 0, 0);
                }
            }
            nullTarget.Dispose();
        }
        public static void RunTest_Extensive()
        {
            var nullTarget = new TestRealToBitConverter();
            // Size is 4 or 8 and r runs from 10 to 50 in steps of 10. Each pair tries all four
            // combinations of the two flags, so there are 2 × 5 × 4 = 40 runs.
            for (var si = 4; si <= 8; si += 4)
                for (var r = 10; r <= 50; r += 10)
                {
                    nullTarget.ExecBulkTest(500000, true, true, r, si, 0, 0);
                    nullTarget.ExecBulkTest(500000, false, true, r, si, 0, 0);
                    nullTarget.ExecBulkTest(500000, true, false, r, si, 0, 0);
                    nullTarget.ExecBulkTest(500000, false, false, r, si, 0, 0);
                }
            nullTarget.Dispose();
        }
        
        /// <summary>
        /// Flushes the writer before closing so the last buffered rows reach the file.
        /// </summary>
        public void Dispose()
        {
            if (this.sw != null)
            {
                this.sw.Flush();
                this.sw.Close();
                if (this.fs != null)
                    this.fs.Close();
            }
        }

        /// <summary>
        /// Execute conversion test bulk fashion.
        /// </summary>
        /// <param name="ntimes"></param>
        /// <param name="isPluralDigitOn"></param>
        /// <param name="isLogarithmDomain"></param>
        /// <param name="r"></param>
        /// <param name="sizeInBytes"></param>
        /// <param name="startPos"></param>
        /// <param name="bitOffset"></param>
        void ExecBulkTest(int ntimes, bool isPluralDigitOn, bool isLogarithmDomain, int r, int sizeInBytes, int startPos, int bitOffset)
        {
            Console.WriteLine("BulkTest: Ntimes={0}", ntimes);
            Console.WriteLine("r={0} SizeInBytes={1} StartPos={2} BitOffset={3} OnPluralDigit={4} isLogarithmDomain={5}.", r, sizeInBytes, startPos, bitOffset, isPluralDigitOn, isLogarithmDomain);
            this.stopWatch.Reset();
            this.stopWatch.Start();
            RealToBitConverter converter = new RealToBitConverter(r, sizeInBytes, isPluralDigitOn, isLogarithmDomain);
            Console.WriteLine("MinValue={0}  MaxValue={1}  RichestPrecision={2}", converter.MinValue, converter.MaxValue, converter.FinestValue);

            double minVal, maxVal;
            if (this.dotest2)
            {
                minVal = -1;
                maxVal = Math.Log10(converter.MaxValue);
            }
            else
            {
                minVal = converter.MinValue;
                maxVal = converter.MaxValue;
            }
            double delta = maxVal - minVal;
            // min starts at 99999, a sentinel above any expected error ratio, so the first sample
            // replaces it.
            double min = 99999, max = 0, mean = 0;

            for (int j = 0; j < ntimes; j++)
            {
                var original = minVal + delta * random.NextDouble();
                if (this.dotest2)
                    original = Math.Pow(10, original);

                var buffer = converter.ConvertToBytes(original, startPos, bitOffset);
                var parsedValue = converter.GetDouble(buffer, startPos);

                // Relative error, with absolute error used for 0 to avoid dividing by zero. For
                // example, 200 decoded as 199.9 gives 0.1 / 200 = 0.0005.
                var loss = original == 0 ? Math.Abs(original - parsedValue) : Math.Abs((original - parsedValue) / original);

                mean += loss;
                if (max < loss)
                    max = loss;
                if (loss < min)
                    min = loss;

                if (this.sw  != null)
                {
                    // One CSV row per sample, in this order: r, size, start, offset, both flags,
                    // sample index, original, decoded value and loss.
                    this.sw.WriteLine(string.Join(",", new object[]{ r, sizeInBytes, startPos, bitOffset, isPluralDigitOn, isLogarithmDomain, j, original, parsedValue, loss }));
                }
            }
            stopWatch.Stop();
            Console.WriteLine("Error Ratio: Min={0}, Mean={1}, Max={2}", min, (mean / ntimes), max);
            Console.WriteLine("BulkTest: Elapsed Time={0}", stopWatch.Elapsed);
            Console.WriteLine();
        }
    }
}
