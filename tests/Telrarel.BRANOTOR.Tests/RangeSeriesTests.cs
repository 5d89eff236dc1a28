/*
 * Checks how RT_RANGE_SERIES builds a set of retention-time slices from include and exclude steps,
 * and how a function's RetrieveRange_Raw uses such a series to pick scans and cut peaks. Slices
 * prints each slice as min-max so a whole series compares as one string.
 */
using System.IO;
using System.Linq;
using Telrarel.BRANOTOR;
using Xunit;

namespace Telrarel.BRANOTOR.Tests
{
    public class RangeSeriesTests
    {
        static string Slices(RT_RANGE_SERIES s) =>
            string.Join(" ", Enumerable.Range(0, s.Count).Select(i => s[i].RtRange.MinMin + "-" + s[i].RtRange.MaxMin));

        [Fact]
        public void IncludesAndExcludesSplitTheTimeAxis()
        {
            var s = new RT_RANGE_SERIES(new RT_RANGE(1, 2));
            Assert.Equal("1-2", Slices(s));
            Assert.True(s.HasMinBoundary && s.HasMaxBoundary);
            s.AddRange(new RT_RANGE(3, 4), BRANOTOR_RangeOpt_InEx.Include);
            Assert.Equal("1-2 3-4", Slices(s));
            s.AddRange(new RT_RANGE(1.5, 3.5), BRANOTOR_RangeOpt_InEx.Exclude);
            // Excluding 1.5–3.5 cuts the end of the first slice and the start of the second,
            // leaving 1-1.5 and 3.5-4.
            Assert.Equal("1-1.5 3.5-4", Slices(s));

            var whole = new RT_RANGE_SERIES(false);
            Assert.True(whole.IsSelectedWhole);
            whole.AddRange(new RT_RANGE(1, 2), BRANOTOR_RangeOpt_InEx.Include);
            Assert.True(whole.IsSelectedWhole);
            whole.AddRange(new RT_RANGE(1, 2), BRANOTOR_RangeOpt_InEx.Exclude);
            // A series built with false starts as the whole axis, 0 to 999999. Including 1–2
            // changes nothing, while excluding it splits the axis into two slices.
            Assert.Equal("0-1 2-999999", Slices(whole));

            var lower = new RT_RANGE_SERIES(2.5, BRANOTOR_RangeOpt_Direction.LowerSide);
            Assert.Equal("0-2.5", Slices(lower));
            Assert.True(new RT_RANGE_SERIES(true).IsSelectedNone);
        }

        [Fact]
        public void SeriesSelectsScansAndPeaksOfAFunction()
        {
            string path = Path.Combine(Data.TempDir(), "one.abf");
            Data.Write(path, BRANOTOR_OUTFILE_OPTIONS.Nothing, "S1");
            var s = new RT_RANGE_SERIES(new RT_RANGE(0.5, 1.5), new MZ_RANGE(90, 150));
            s.AddRange(new RT_RANGE(2.5, 3.5), BRANOTOR_RangeOpt_InEx.Include);
            using (var f = new ALROLIAMfileDataAccess(path, true))
            {
                var fe = f.Measurements[0].Functions[0];
                var scan = fe.RetrieveRange_Raw(s, 0, 0, (char)0, false, false, false);
                Assert.Equal(new uint[] { 1, 3 }, scan.Scan.Select(x => x.ScanNum));
                Assert.Equal(new[] { 100f }, scan.Scan[0].Spectrum.Select(p => p.Mz));
                // Only the first slice carries the m/z limit 90–150, so scan 1 keeps only its 100
                // peak. Scan 3 lies in the added slice and keeps both 120 and 200.
                Assert.Equal(new[] { 120f, 200 }, scan.Scan[1].Spectrum.Select(p => p.Mz));
                Assert.Empty(fe.RetrieveRange_Raw(new RT_RANGE_SERIES(true), 0, 0, (char)0, false, false, false).Scan);
                Assert.Equal(3, fe.RetrieveRange_Raw(null, 0, 0, (char)0, true, false, false).NumScan);
            }
        }
    }
}
