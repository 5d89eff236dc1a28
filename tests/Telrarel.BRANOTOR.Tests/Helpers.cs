using System;
using System.Collections.Generic;
using System.IO;
using Telrarel.BRANOTOR;

// The library keeps the section positions of the file it works on in static fields.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Telrarel.BRANOTOR.Tests
{
    /// <summary>Test data made with the library's own writer.</summary>
    internal static class Data
    {
        internal static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "branotor-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        internal static BRANOTOR_Spectrum Spectrum(uint scan, double rtMin, uint msLevel, char polarity, params double[] mzInt)
        {
            var s = new BRANOTOR_Spectrum { ScanNum = scan, RTmin = rtMin, MsLevel = msLevel, Polarity = polarity };
            var peaks = new List<double[]>();
            for (int i = 0; i < mzInt.Length; i += 2) peaks.Add(new[] { mzInt[i], mzInt[i + 1] });
            s.AssignRawSpectrum(peaks);
            return s;
        }

        /// <summary>
        /// One measurement per name: function 1 (MS, 3 scans at 1, 2, 3 min; scan 2 negative) and
        /// function 2 (MS, one MS2 scan).
        /// </summary>
        internal static void Write(string path, BRANOTOR_OUTFILE_OPTIONS opt, params string[] names)
        {
            using (var w = new BRANOTORConvert_Writer(path, opt))
            {
                w.StartWriter();
                foreach (string name in names)
                {
                    var h = w.StartMeasurementHeader();
                    h.DataFileName = name;
                    h._Note = "Status" + name;
                    h._InstrumentName = "Agilent 6460";
                    w.StartMeasurementBody();
                    w.StartNewFunction(1, BRANOTOR_FUNC_TYPE.BRANOTOR_FUNC_MS, "1S [100-1000] +");
                    w.AddSpectrumData(Spectrum(1, 1.0, 1, '+', 100, 10, 200, 50, 300, 5));
                    w.AddSpectrumData(Spectrum(2, 2.0, 1, '-', 150, 20, 250, 70));
                    w.AddSpectrumData(Spectrum(3, 3.0, 1, '+', 120, 30, 200, 40));
                    w.StartNewFunction(2, BRANOTOR_FUNC_TYPE.BRANOTOR_FUNC_MS, "Q1: Tr: 500.2500 @ Q3: Ex: 200.1000");
                    w.AddSpectrumData(Spectrum(1, 1.5, 2, '+', 200.1, 99));
                    // CompleteWriter() makes a DummyAnnotation, whose title is a hidden string.
                    w.CompleteWriter("Test", new DataTag { Title = name });
                }
            }
        }
    }

    [System.Runtime.Serialization.DataContract]
    public class DataTag
    {
        [System.Runtime.Serialization.DataMember] public string Title;
    }
}
