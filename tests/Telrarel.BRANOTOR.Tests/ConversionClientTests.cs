/*
 * Drives ABFCvtClientProc against the test conversion server. One test converts a first source
 * into a new file, appends a second, and reopens the result to check both measurements. The other
 * checks that a refused append and a cancelled worker each come back as an error result carrying
 * its message.
 */
using System.ComponentModel;
using System.IO;
using System.Linq;
using Telrarel.ABFCvt;
using Telrarel.BRANOTOR;
using Xunit;

namespace Telrarel.BRANOTOR.Tests
{
    /// <summary>
    /// ABFCvtClientProc starts the conversion server stand-in (stubs/ABFCvt_Server4Test) and
    /// drives it over the named pipe.
    /// </summary>
    public class ConversionClientTests
    {
        static string Source(string dir, string name, double mz)
        {
            // Each source holds a sample name, one function line and two scans with peaks written
            // as m/z:intensity; mz sets the peak that both scans share.
            string path = Path.Combine(dir, name + ".tcs");
            File.WriteAllLines(path, new[]
            {
                "sample " + name,
                "function 1 10 1S [100-500] +",
                "1 0.5 1 + 100:10 " + mz + ":20",
                "2 1.0 1 + " + mz + ":30",
            });
            return path;
        }

        [Fact]
        public void ClientConvertsAndAppendsThroughTheServer()
        {
            string dir = Data.TempDir();
            string dest = Path.Combine(dir, "out.abf");
            var bw = new BackgroundWorker { WorkerReportsProgress = true };
            int lastPercent = -1;
            bw.ProgressChanged += (s, e) => lastPercent = e.ProgressPercentage;
            var client = new ABFCvtClientProc(RawFileType.TestConversionServer, bw, new BRANOTOR_CONVERT_PROCESS_STATUS(string.Empty));

            ABFConverterResult result = client.ConvertOneToOne(Source(dir, "R1", 200), dest, false);
            Assert.True(result.IsOK, result.Message);
            // The last progress report the worker raises is 100, once the conversion ends.
            Assert.Equal(100, lastPercent);
            result = new ABFCvtClientProc(RawFileType.TestConversionServer).ConvertOneToAppend(Source(dir, "R2", 300), dest);
            Assert.True(result.IsOK, result.Message);

            using (var f = new ALROLIAMfileDataAccess(dest, true))
            {
                Assert.True(f.HasXmlAnnotA);
                Assert.Equal(2, f.CountMeasurements);
                Assert.Equal("R2", f.Measurements[1].DataFileName);
                // The first value of each point is the base peak mass: scan 1 has 100:10 and
                // 300:20, and scan 2 only 300:30, so both values are 300.
                Assert.Equal(new[] { 300.0, 300 }, f.Measurements[1].Functions[0].Get_BPC().Select(p => p[0]));
            }
        }

        [Fact]
        public void ClientReportsServerErrorsAndCancellation()
        {
            string dir = Data.TempDir();
            string src = Source(dir, "R1", 200);
            string dest = Path.Combine(dir, "out.abf");
            File.WriteAllText(dest, "not a BRANOTOR file");
            // The existing file is neither overwritten nor a multi-measurement file to append to.
            ABFConverterResult result = new ABFCvtClientProc(RawFileType.TestConversionServer).ConvertOneToAppend(src, dest);
            Assert.True(result.IsError);
            Assert.Contains("Cannot append", result.Message);

            var bw = new BackgroundWorker { WorkerSupportsCancellation = true };
            // CancelAsync on a worker that was never started only sets CancellationPending, and
            // the client turns that into a User Cancelled error.
            bw.CancelAsync();
            result = new ABFCvtClientProc(RawFileType.TestConversionServer, bw, new BRANOTOR_CONVERT_PROCESS_STATUS(string.Empty))
                .ConvertOneToOne(src, Path.Combine(dir, "other.abf"), false);
            Assert.True(result.IsError);
            Assert.Contains("User Cancelled", result.Message);
        }
    }
}
