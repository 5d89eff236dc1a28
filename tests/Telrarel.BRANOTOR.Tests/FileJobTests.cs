using System;
using System.IO;
using System.Linq;
using Telrarel.BRANOTOR;
using Xunit;

namespace Telrarel.BRANOTOR.Tests
{
    public class FileJobTests
    {
        [Fact]
        public void WrittenSingleFileReadsBackThroughTheFunctions()
        {
            string path = Path.Combine(Data.TempDir(), "one.abf");
            Data.Write(path, BRANOTOR_OUTFILE_OPTIONS.Nothing, "S1");

            using (var f = new ALROLIAMfileDataAccess(path, true))
            {
                Assert.False(f.IsMultiMeasure);
                BRANOTOR_Measurement m = f.Measurements[0];
                Assert.Equal("S1", m.DataFileName);
                Assert.Equal("S1", m.SampleName);
                Assert.Equal(2, m.FunctionCount);
                Assert.Equal(3u, m.Header.SmryMS.ScanCount);
                Assert.Equal(1u, m.Header.SmryMSMS.ScanCount);
                BRANOTOR_FunctionElem f1 = m.Functions[0];

                var tic = f1.Get_TIC();
                Assert.Equal(new[] { 65.0, 90, 70 }, tic.Select(p => p[3]));
                Assert.Equal(new[] { 1.0, 2, 3 }, tic.Select(p => p[1]));
                Assert.Equal(new[] { 70.0 }, f1.Get_BPC(1, MsPolarity.Negative).Select(p => p[3]));
                // An MS function's XIC gives the base peak's m/z offset from the target against RT.
                Assert.Equal(new[] { new[] { 0.0, 1 }, new[] { 0.0, 3 } }, f1.Get_XIC(200, 1.0, MsPolarity.Positive));

                var spec = f1.Get_Spectrum(2);
                Assert.Equal(new[] { 250.0, 70 }, spec[0]);
                Assert.Equal(new[] { -1.0, 90 }, spec[1]);
                Assert.Equal(4, spec.Count);
                Assert.Throws<ArgumentException>(() => f1.Get_Spectrum(2, MsPolarity.Positive));

                Assert.Equal(2u, f1.RT2Scan(1.7));
                Assert.Equal(3.0, f1.Scan2RTmin(3));
                // The filtered lookup walks down from the nearest scan first.
                Assert.Equal(1u, f1.RT2Scan(1.7, 1, '+'));

                BRANOTOR_Scan range = f1.RetrieveRange_Raw(new RT_RANGE(1.5, 3.5), new MZ_RANGE(110, 210), 0, 0, (char)0, false);
                Assert.Equal(new uint[] { 2, 3 }, range.Scan.Select(s => s.ScanNum));
                Assert.Equal(new[] { 150f }, range.Scan[0].Spectrum.Select(p => p.Mz));
                Assert.Equal(3, f1.GetScanCount());

                BRANOTOR_FunctionElem f2 = m.Functions[1];
                Assert.True(f2.IsMRM);
                Assert.Equal("200.1000", f2.MRMTransitionQ3);
                Assert.Equal(new[] { 2u }, f2.RetrieveAllScans_Raw().Select(s => s.MsLevel));
            }
        }
    }
}
