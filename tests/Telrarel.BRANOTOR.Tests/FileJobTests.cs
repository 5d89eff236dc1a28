/*
 * Round-trips small measurement files built by Data.Write through ALROLIAMfileDataAccess and
 * checks what the reader derives from them: header summaries, chromatograms, spectra, RT-to-scan
 * lookups, RT and m/z range cuts, and MRM transition fields parsed from function descriptions. The
 * later tests run whole-file jobs. BRANOTOR_FilesOperation appends and deletes measurements in
 * multi-measure files, and BRANOTOR_Annotation adds, reads and removes the annotation block. Each
 * test writes into its own fresh temporary directory. The Names helper reopens a file to list its
 * measurements in order, which is how the effect of each file job is observed.
 */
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
                Assert.Equal(("Agilent", "6460"), (m.InstrumentMaker, m.InstrumentName));
                Assert.Equal(2, m.FunctionCount);
                Assert.Equal(3u, m.Header.SmryMS.ScanCount);
                Assert.Equal(1u, m.Header.SmryMSMS.ScanCount);
                // MinIntensity is the smallest peak over the MS scans, here the intensity 5 of the
                // 300 m/z peak in scan 1.
                Assert.Equal(5.0, m.Header.SmryMS.MinIntensity);
                BRANOTOR_FunctionElem f1 = m.Functions[0];

                var tic = f1.Get_TIC();
                // Each TIC point keeps the RT at index 1 and the summed intensity at index 3:
                // 10+50+5=65 for scan 1, 20+70=90 for scan 2 and 30+40=70 for scan 3.
                Assert.Equal(new[] { 65.0, 90, 70 }, tic.Select(p => p[3]));
                Assert.Equal(new[] { 1.0, 2, 3 }, tic.Select(p => p[1]));
                // Only scan 2 was written as negative, so the negative base-peak chromatogram has
                // a single point: its 250 m/z peak of 70.
                Assert.Equal(new[] { 70.0 }, f1.Get_BPC(1, MsPolarity.Negative).Select(p => p[3]));
                // An MS function's XIC gives the base peak's m/z offset from the target against RT.
                Assert.Equal(new[] { new[] { 0.0, 1 }, new[] { 0.0, 3 } }, f1.Get_XIC(200, 1.0, MsPolarity.Positive));

                var spec = f1.Get_Spectrum(2);
                // Scan 2 comes back as four rows: its base peak, then a row with m/z -1 carrying
                // the total 90 (20+70), then two further rows, matching its two peaks in count.
                Assert.Equal(new[] { 250.0, 70 }, spec[0]);
                Assert.Equal(new[] { -1.0, 90 }, spec[1]);
                Assert.Equal(4, spec.Count);
                Assert.Throws<ArgumentException>(() => f1.Get_Spectrum(2, MsPolarity.Positive));

                // RT2Scan picks the nearest scan: 1.7 min lies 0.3 from scan 2 and 0.7 from scan
                // 1. A time past the last scan, such as 9.0, resolves to the last scan, 3.
                Assert.Equal(2u, f1.RT2Scan(1.7));
                Assert.Equal(3u, f1.RT2Scan(9.0));
                Assert.Equal(3.0, f1.Scan2RTmin(3));
                // The filtered lookup walks down from the nearest scan first.
                Assert.Equal(1u, f1.RT2Scan(1.7, 1, '+'));

                // The RT window 1.5–3.5 keeps scans 2 and 3, and the m/z window 110–210 trims scan
                // 2 to its 150 peak, dropping 250.
                BRANOTOR_Scan range = f1.RetrieveRange_Raw(new RT_RANGE(1.5, 3.5), new MZ_RANGE(110, 210), 0, 0, (char)0, false);
                Assert.Equal(new uint[] { 2, 3 }, range.Scan.Select(s => s.ScanNum));
                Assert.Equal(new[] { 150f }, range.Scan[0].Spectrum.Select(p => p.Mz));
                Assert.Equal(3, f1.GetScanCount());

                BRANOTOR_FunctionElem f2 = m.Functions[1];
                Assert.True(f2.IsMRM);
                Assert.Equal("200.1000", f2.MRMTransitionQ3);
                Assert.Equal(new[] { 500.25, 200.1 }, f2.GetTransition());
                Assert.Equal(new[] { 2u }, f2.RetrieveAllScans_Raw().Select(s => s.MsLevel));
            }
        }
    
        [Fact]
        public void CompoundTransitionDescriptionFillsEachFieldOfItsRole()
        {
            var fe = new BRANOTOR_FunctionElem(null, 1, BRANOTOR_FUNC_TYPE.BRANOTOR_FUNC_MS, "C1 RT: 1.45, Q1: 195.1000 Q3: 138.0000");
            Assert.Equal(new[] { "195.1000", "138.0000", "1.45" }, new[] { fe.MRMTransitionQ1, fe.MRMTransitionQ3, fe.MRMTransitionStartTime });
            var rt = new BRANOTOR_FunctionElem(null, 1, BRANOTOR_FUNC_TYPE.BRANOTOR_FUNC_MS, "RT: 1.45");
            Assert.Equal(new[] { "1.45", "" }, new[] { rt.MRMCompoundRT, rt.MRMCompoundID });
            var masses = new BRANOTOR_FunctionElem(null, 1, BRANOTOR_FUNC_TYPE.BRANOTOR_FUNC_MS, "Q1: Mass. 195 Q3: Mass. 138");
            // The "Mass." prefix is skipped, so Q1 and Q3 read as 195 and 138, while the segment
            // and event fields stay empty.
            Assert.Equal(new[] { "195", "138", "", "" }, new[] { masses.MRMTransitionQ1, masses.MRMTransitionQ3, masses.MSSegment, masses.MSEvent });
        }

        static string[] Names(string path)
        {
            using (var f = new ALROLIAMfileDataAccess(path, true))
            {
                return Enumerable.Range(0, f.CountMeasurements).Select(i => f.Measurements[i].DataFileName).ToArray();
            }
        }

        [Fact]
        public void MultiMeasureFilesAppendAndDeleteMeasurements()
        {
            string dir = Data.TempDir();
            string a = Path.Combine(dir, "a.abf"), b = Path.Combine(dir, "b.abf");
            Data.Write(a, BRANOTOR_OUTFILE_OPTIONS.MultiMeasure, "A1", "A2");
            Data.Write(b, BRANOTOR_OUTFILE_OPTIONS.MultiMeasure, "B1");
            Data.Write(b, BRANOTOR_OUTFILE_OPTIONS.MultiMeasure | BRANOTOR_OUTFILE_OPTIONS.Append, "B2");
            Assert.True(ALROLIAMfileDataAccess.IsBRANOTOR_MultiMeasure(a));
            Assert.Equal(new[] { "B1", "B2" }, Names(b));

            BRANOTOR_FilesOperation.AppendFile(b, a);
            Assert.Equal(new[] { "B1", "B2", "A1", "A2" }, Names(b));
            // Indexes are zero-based: from B1, B2, A1, A2, indexes 1 and 2 remove B2 and A1.
            BRANOTOR_FilesOperation.DeleteMeasures(b, new System.Collections.Generic.List<int> { 1, 2 });
            Assert.Equal(new[] { "B1", "A2" }, Names(b));

            using (var f = new ALROLIAMfileDataAccess(b, true))
            {
                var m = f.Measurements[1];
                Assert.Equal(2, m.FunctionCount);
                Assert.Equal(new[] { 65.0, 90, 70 }, m.Functions[0].Get_TIC().Select(p => p[3]));
            }
            Assert.Throws<ArgumentException>(() => BRANOTOR_FilesOperation.DeleteMeasures(b, new System.Collections.Generic.List<int> { 2 }));
            // Writing with MultiMeasure but without Append onto an existing file is refused, while
            // Append alone adds A3 after A1 and A2.
            Assert.Throws<ApplicationException>(() => Data.Write(a, BRANOTOR_OUTFILE_OPTIONS.MultiMeasure, "X"));
            Data.Write(a, BRANOTOR_OUTFILE_OPTIONS.Append, "A3");
            Assert.Equal(new[] { "A1", "A2", "A3" }, Names(a));
            string c = Path.Combine(dir, "c.abf");
            Data.Write(c, BRANOTOR_OUTFILE_OPTIONS.MultiMeasure, "C1");
            // With the index list { 0 }, C1 is not added and b keeps B1, A2.
            BRANOTOR_FilesOperation.AppendFile(b, c, new System.Collections.Generic.List<int> { 0 });
            Assert.Equal(new[] { "B1", "A2" }, Names(b));
        }

        [Fact]
        public void AnnotationIsWrittenReadAddedAndRemoved()
        {
            string dir = Data.TempDir();
            string annotated = Path.Combine(dir, "n.abf"), plain = Path.Combine(dir, "p.abf"), again = Path.Combine(dir, "r.abf");
            Data.Write(annotated, BRANOTOR_OUTFILE_OPTIONS.MultiMeasure | BRANOTOR_OUTFILE_OPTIONS.Annotated, "N1", "N2");
            Assert.True(BRANOTOR_Annotation.HasAnnotation(annotated));
            using (var f = new ALROLIAMfileDataAccess(annotated, true))
            {
                AnnotationImageWithName img = f.ReadAnnotImageWhole();
                Assert.Equal("Test", img.Header);
                // Data.Write calls CompleteWriter after each measurement, and the annotation read
                // back carries the last title, N2.
                Assert.Equal("N2", ((DataTag)new XtraDataSerializer().Read(img.Image, typeof(DataTag))).Title);
            }

            // RemoveAnnotation writes a copy without the annotation to plain and returns true.
            // Both measurements are kept, and a second call on plain returns false.
            Assert.True(BRANOTOR_Annotation.RemoveAnnotation(annotated, plain));
            Assert.False(BRANOTOR_Annotation.HasAnnotation(plain));
            Assert.Equal(new[] { "N1", "N2" }, Names(plain));
            Assert.False(BRANOTOR_Annotation.RemoveAnnotation(plain, again));

            BRANOTOR_Annotation.AppendAnnotation(plain, again, new DataTag { Title = "new" });
            using (var f = new ALROLIAMfileDataAccess(again, true))
            {
                Assert.True(f.HasXmlAnnotA);
                Assert.Equal("new", ((DataTag)new XtraDataSerializer().Read(f.ReadAnnotImageWhole().Image, typeof(DataTag))).Title);
                Assert.Equal(2, f.CountMeasurements);
            }
            string single = Path.Combine(dir, "s.abf");
            Data.Write(single, BRANOTOR_OUTFILE_OPTIONS.Nothing, "S");
            Assert.Throws<NotSupportedException>(() => BRANOTOR_Annotation.AppendAnnotation(single, again, null));
        }
    }
}
