/*
 * Round-trip tests for the ABF writer and the RawObject reading API, plus checks of chromatogram
 * processing, number summaries, range merging and two helper parsers. Files are written by passing
 * IFunctionDataProvider objects to AbfAsVdpWriter between WriteAbfStart and WriteAbfComplete, and
 * are then opened with RawObject. Each test instance gets a new directory under the temp path,
 * which Dispose deletes along with its contents. File names inside it are fixed, which works with
 * FileMode.CreateNew because no test writes the same name twice.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using Zenronex.Abf.API;
using Zenronex.Abf.V2;

namespace Zenronex.Abf.Tests
{
    public class AbfJobsTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps tests that reuse names such as a.abf apart.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "abf-tests-" + Guid.NewGuid().ToString("N"));

        public AbfJobsTests() => Directory.CreateDirectory(dir);
        public void Dispose() => Directory.Delete(dir, true);

        private string path(string name) => Path.Combine(dir, name);

        /// <summary>
        /// A spectrum function whose data elements are the scans themselves, so ScanSeriesProvider
        /// has to be set before the function is written.
        /// </summary>
        private class Scans : IFunctionOfSpectraDataProvider
        {
            public int FunctionNumber { get; set; }
            public VdpFunctionTypes FunctionType => VdpFunctionTypes.MS_Spectra;
            public ValueRange<double> TimeRange => new ValueRange<double>(0.0, 1.0);
            public Action<VdpFunctionWriter> OptionParameterSetter => null;
            public IEnumerable<IScanDataProvider> ScanSeriesProvider { get; set; }
            public IEnumerable<IFunctionDataElement> DataElementsProvider => ScanSeriesProvider;
        }

        /// <summary>
        /// A fixed MRM chromatogram function numbered 3, after the two spectrum functions. Its
        /// option setter supplies the Q1 of 500.5 and the compound name C1 that the quant analysis
        /// reads back.
        /// </summary>
        private class Mrm : IFunctionOfChromatogramDataProvider
        {
            public int FunctionNumber => 3;
            public VdpFunctionTypes FunctionType => VdpFunctionTypes.Quant_MRM;
            public ValueRange<double> TimeRange => new ValueRange<double>(0.0, 1.0);
            public Action<VdpFunctionWriter> OptionParameterSetter => null;
            public Action<VdpFunctionForChromatogramWriter> OptionChromatogramParameterSetter => w => { w.MrmTransitionQ1 = 500.5; w.MrmCompoundName = "C1"; };
            /// <summary>
            /// The second argument of each peak is the intensity the test reads back as 0, 30 and
            /// 10.
            /// </summary>
            public IEnumerable<ChromatogramPeak> ChromatogramData => new[] { new ChromatogramPeak(0.1f, 0f), new ChromatogramPeak(0.2f, 30f), new ChromatogramPeak(0.3f, 10f) };
            public bool IsMRM => true;
            public IEnumerable<IFunctionDataElement> DataElementsProvider => null;
        }

        /// <summary>
        /// Takes m/z and intensity in pairs, so an odd count throws on the last index. Passing no
        /// values gives a scan with no peaks, and every scan is MS1.
        /// </summary>
        private static ScanDataProvider scan(uint n, float rt, VdpPolarity polarity, params float[] mzIntensity)
        {
            var s = new ScanDataProvider(n, rt) { Polarity = polarity, MsLevel = VdpMsLevel.MS1Only };
            for (int i = 0; i < mzIntensity.Length; i += 2) s.AddSpectrumPeak(new SpectrumPeak(mzIntensity[i], mzIntensity[i + 1]));
            return s;
        }

        /// <summary>Two spectrum functions and one MRM chromatogram written from providers.</summary>
        internal static void WriteSample(string file)
        {
            // CreateNew throws if the file already exists, so each path can be written only once.
            using (var fileWriter = new VersatileDataFileWriter(file, FileMode.CreateNew))
            {
                var abfWriter = new AbfAsVdpWriter();
                abfWriter.WriteAbfStart(fileWriter);
                // Scans 1 and 3 are positive and scan 2 is negative, so polarity filters split
                // them. In function 2, even indices give m/z 400+i and odd ones give intensity 1,
                // so 80000 values make 40000 peaks, and the last m/z is 400 + 79998 = 80398.
                var providers = new List<IFunctionDataProvider>
                {
                    new Scans { FunctionNumber = 1, ScanSeriesProvider = new[] {
                        scan(1, 0.1f, VdpPolarity.Positive, 100f, 10f, 200f, 50f),
                        scan(2, 0.2f, VdpPolarity.Negative, 100f, 20f, 300f, 5f),
                        scan(3, 0.3f, VdpPolarity.Positive, 150f, 7f) } },
                    // More than 32767 peaks: the peak collection is split into blocks.
                    new Scans { FunctionNumber = 2, ScanSeriesProvider = new[] { scan(1, 0.5f, VdpPolarity.Positive,
                        Enumerable.Range(0, 80000).Select(i => i % 2 == 0 ? 400f + i : 1f).ToArray()) } },
                    new Mrm(),
                };
                // The maker is given as a string and read back as an InstrumentMakers value.
                var measurement = new VdpMeasurementWholeWriter(1, "orig.raw", providers, abfWriter) { SampleName = "S1", InstrumentMaker = "Thermo" };
                abfWriter.AppendWriteMeasurement(measurement, fileWriter);
                abfWriter.WriteAbfComplete(fileWriter);
            }
        }

        [Fact]
        public void WrittenFileIsReadBackThroughTheApi()
        {
            var file = path("a.abf");
            WriteSample(file);
            using (var raw = new RawObject(file))
            {
                var m = raw.MeasurementCollection[0];
                Assert.Equal("S1", m.SampleName);
                Assert.Equal(InstrumentMakers.Thermo, m.InstrumentMakerRegulated);
                Assert.Equal(2, m.QualAnalysisCollection.Count);
                var qual = m.QualAnalysisCollection[0];
                Assert.Equal(3, qual.SpectrumCollection.Count);
                var spectrum = qual.SpectrumCollection[1];
                Assert.Equal(new[] { 100f, 300f }, spectrum.PeakCollection.Select(p => p.X));
                var tic = qual.GetChromatogram(ChromatogramTypes.TIC);
                // With no filter all three scans count: 10+50 = 60, 20+5 = 25 and 7. Their base
                // peaks are 50, 20 and 7.
                Assert.Equal(new[] { 60f, 25f, 7f }, tic.ChromatogramPointCollection.Select(p => p.Intensity));
                Assert.Equal(new[] { 50f, 20f, 7f }, qual.GetChromatogram(ChromatogramTypes.BPC).ChromatogramPointCollection.Select(p => p.Intensity));
                var large = m.QualAnalysisCollection[1].SpectrumCollection[0].PeakCollection;
                // All 40000 peaks come back across the split blocks, still in order.
                Assert.Equal(40000, large.Count());
                Assert.Equal(80398f, large.Last().X);
                var quant = m.QuantAnalysisCollection[0];
                Assert.Equal(500.5, quant.Q1);
                Assert.Equal("C1", quant.CompoundName);
                Assert.Equal(new[] { 0f, 30f, 10f }, quant.ChromatogramPointCollection.Select(p => p.Intensity));
                var xic = qual.GetChromatogram(ChromatogramTypes.XIC, 100, 0.5);
                // Only scans 1 and 2 have a peak at 100, so scan 3 still yields a point, with
                // intensity 0.
                Assert.Equal(new[] { 10f, 20f, 0f }, xic.ChromatogramPointCollection.Select(p => p.Intensity));
            }
        }
    
        [Fact]
        public void EmptyFileIsCreatedAndValidated()
        {
            var empty = path("empty.abf");
            // A newly created empty file has no measurements.
            using (var raw = RawObject.CreateEmptyRawObject(empty)) Assert.Equal(0, raw.MeasurementCollection.Count);
            var placeholder = path("placeholder.abf");
            // Both gives the placeholder measurement one qual and one quant analysis, and the Name
            // entry is read back as its sample name.
            RawObject.CreateEmptyAbfFile(placeholder, QualQuantData.Both, new Dictionary<string, object> { ["Name"] = "N" });
            using (var raw = new RawObject(placeholder))
            {
                Assert.Equal("N", raw.MeasurementCollection[0].SampleName);
                Assert.Equal(1, raw.MeasurementCollection[0].QualAnalysisCollection.Count);
                Assert.Equal(1, raw.MeasurementCollection[0].QuantAnalysisCollection.Count);
            }
            Assert.True(RawObject.IsValidAbf(placeholder));
            var text = path("x.txt");
            File.WriteAllText(text, "not an abf file");
            // The failing overload also reports the reason through message.
            Assert.False(RawObject.IsValidAbf(text, out var message));
            Assert.NotNull(message);
        }

        [Fact]
        public void AnnotationIsWrittenReadTypedAndRemoved()
        {
            var file = path("a.abf");
            WriteSample(file);
            using (var raw = new RawObject(file))
            {
                // A newly written file has no annotation, so both the read and the type are null.
                Assert.Null(raw.ReadAnnotation());
                raw.WriteAnnotation("notes", new List<string> { "a", "b" }, isBinary: false);
                Assert.Equal("notes", raw.GetAnnotationType());
                Assert.Equal(new List<string> { "a", "b" }, raw.ReadAnnotation());
                // Writing the annotation leaves the measurement count unchanged.
                Assert.Equal(1, raw.MeasurementCollection.Count);
                raw.RemoveAnnotation();
                Assert.Null(raw.GetAnnotationType());
            }
            // Reopening the file shows that the removal was saved.
            using (var raw = new RawObject(file)) Assert.Null(raw.GetAnnotationType());
        }

        [Fact]
        public void MeasurementsAreAppendedExtractedAndConcatenated()
        {
            var a = path("a.abf"); var b = path("b.abf"); var x = path("x.abf");
            WriteSample(a); WriteSample(b);
            using (var source = new RawObject(b))
            using (var target = new RawObject(a))
            {
                // Appending b's measurement gives a two measurements. Measurement 1 is then
                // extracted into x, which holds it alone with its three spectra.
                target.AppendMeasurement(source.MeasurementCollection[0]);
                Assert.Equal(2, target.MeasurementCollection.Count);
                target.ExtractMeasurementToFile(x, 1);
            }
            using (var raw = new RawObject(x))
                Assert.Equal(3, raw.MeasurementCollection[0].QualAnalysisCollection[0].SpectrumCollection.Count);
            // x's single measurement is added to a, giving 3. Its first spectrum is scan 1 of
            // WriteSample, with intensities 10 and 50.
            RawObject.ConcatenateAbfFiles(a, x);
            using (var raw = new RawObject(a))
            {
                Assert.Equal(3, raw.MeasurementCollection.Count);
                var spectrum = raw.MeasurementCollection[2].QualAnalysisCollection[0].SpectrumCollection[0];
                Assert.Equal(new[] { 10f, 50f }, spectrum.PeakCollection.Select(p => p.Intensity));
            }
        }

        [Fact]
        public void FilterConditionsSelectScans()
        {
            var file = path("a.abf");
            WriteSample(file);
            using (var raw = new RawObject(file))
            {
                var qual = raw.MeasurementCollection[0].QualAnalysisCollection[0];
                var positive = FilterConditions.Factory(polarity: PolarityTypes.Positive);
                // Positive keeps scans 1 and 3, giving 60 and 7. Negative keeps only scan 2, whose
                // base peak is 20.
                Assert.Equal(new[] { 60f, 7f }, qual.GetChromatogram(ChromatogramTypes.TIC, filterConditions: positive).ChromatogramPointCollection.Select(p => p.Intensity));
                var bpc = qual.GetChromatogram(ChromatogramTypes.BPC, filterConditions: FilterConditions.Factory(polarity: PolarityTypes.Negative));
                Assert.Equal(new[] { 20f }, bpc.ChromatogramPointCollection.Select(p => p.Intensity));
                // The XIC for 200 comes first, then the TIC over all three scans.
                var chromatograms = qual.GetMultipleChromatogramsEnumerator(new List<double> { 200 }, VariousDataProcessingType.TIC).ToList();
                Assert.Equal(ChromatogramTypes.XIC, chromatograms[0].ChromatogramType);
                Assert.Equal(new[] { 60f, 25f, 7f }, chromatograms[1].ChromatogramPointCollection.Select(p => p.Intensity));
            }
        }

        [Fact]
        public void ChromatogramsArePostProcessed()
        {
            var points = new ChromatogramPointCollection { new ChromatogramPoint(1, 0), new ChromatogramPoint(2, 6), new ChromatogramPoint(3, 0), new ChromatogramPoint(4, 3) };
            var chromatogram = new Chromatogram(points.Select(p => (ChromatogramPeakFromScan)p), ChromatogramTypes.TIC);
            Assert.Equal(new[] { 6f, 3f }, chromatogram.SuppressZeroIntensity().ChromatogramPointCollection.Select(p => p.Intensity));
            // With the window centred, each edge averages what it has. Point 1 averages 0 and 6 to
            // 3 at RT 1.5, point 2 averages 0, 6 and 0 to 2, and point 4 averages 0 and 3 to 1.5
            // at RT 3.5.
            var averaged = chromatogram.SlidingWindowAverage(3, SlidingWindowAverageOptions.PeakPositionAtWindowCenter).ChromatogramPointCollection;
            Assert.Equal(new[] { 3f, 2f, 3f, 1.5f }, averaged.Select(p => p.Intensity));
            Assert.Equal(new[] { 1.5f, 2f, 3f, 3.5f }, averaged.Select(p => p.Rt));
            Assert.Equal(123.5f, new ChromatogramPoint(1, 2) { BaseXvalue = 123.5f }.BaseXvalue.Value);
            var peaks = new IPeakData[] { new ChromatogramPeak(1, 0), new ChromatogramPeak(2, 6), new ChromatogramPeak(3, 0), new ChromatogramPeak(4, 3), new ChromatogramPeak(5, 9) };
            // With missing segment edges only full windows are kept: 0, 6, 0 gives 2; 6, 0, 3
            // gives 3; and 0, 3, 9 gives 4. Five peaks thus give three.
            var smoothed = peaks.SmoothenBySlidingWindowAverager(3, SlidingWindowAverageOptions.PeakPositionAtWindowCenterWithMissingSegmentEdges).ToList();
            Assert.Equal(new[] { 2f, 3f, 4f }, smoothed.Select(p => p.Intensity));
        }

        [Fact]
        public void RelativeIntensityCutoffPassesScansWithoutPeaks()
        {
            var file = path("e.abf");
            using (var fileWriter = new VersatileDataFileWriter(file, FileMode.CreateNew))
            {
                var abfWriter = new AbfAsVdpWriter();
                abfWriter.WriteAbfStart(fileWriter);
                var providers = new List<IFunctionDataProvider> { new Scans { FunctionNumber = 1, ScanSeriesProvider = new[] {
                    scan(1, 0.1f, VdpPolarity.Positive, 100f, 10f, 200f, 50f), scan(2, 0.2f, VdpPolarity.Positive) } } };
                abfWriter.AppendWriteMeasurement(new VdpMeasurementWholeWriter(1, "e.raw", providers, abfWriter), fileWriter);
                abfWriter.WriteAbfComplete(fileWriter);
            }
            using (var raw = new RawObject(file))
            {
                // Scan 1's largest peak is 50, so a ratio of 0.5 cuts at 25 and drops the 10. Scan
                // 2 has no peaks and still yields a point, with intensity 0.
                var tic = raw.MeasurementCollection[0].QualAnalysisCollection[0].GetChromatogram(ChromatogramTypes.TIC, filterConditions: FilterConditions.Factory(relativeIntensityCutoffRatio: 0.5));
                Assert.Equal(new[] { 50f, 0f }, tic.ChromatogramPointCollection.Select(p => p.Intensity));
            }
        }

        [Fact]
        public void SummarizedNumbersAreReadBack()
        {
            var numbers = new[] { 1, 2, 3, 5, 7, 8 };
            // Runs of consecutive integers become a-b, even a run of two; lone values stay single.
            Assert.Equal("1-3,5,7-8", numbers.IntegerSeriesToSummarizedString());
            Assert.Equal(numbers, "1-3,5,7-8".SummarizedStringToIntegerSeries());
        }

        [Fact]
        public void RangesOverlappingBeyondASeparateOneAreMerged()
        {
            // 10–12, 11–13 and 10–11 merge into 10–13, so the Hi values are 2 and 13.
            var a = new ValueRangesCollection<double>(new ValueRange<double>(1.0, 2.0), new ValueRange<double>(10.0, 12.0), new ValueRange<double>(11.0, 13.0), new ValueRange<double>(10.0, 11.0));
            Assert.Equal(new[] { 2.0, 13.0 }, a.Select(r => r.Hi));
            // 11–21 overlaps both 10–12 and 20–22 and joins all three into 10–22, even though
            // 10–12 and 20–22 do not overlap each other.
            var b = new ValueRangesCollection<double>(new ValueRange<double>(1.0, 2.0), new ValueRange<double>(10.0, 12.0), new ValueRange<double>(20.0, 22.0), new ValueRange<double>(11.0, 21.0));
            Assert.Equal(new[] { 2.0, 22.0 }, b.Select(r => r.Hi));
        }

        [Fact]
        public void ThermoFilterStringsAndBrukerLocationsAreRead()
        {
            var info = new API.Thermo.ThermoScanInfoEx();
            // The bracketed range and the + sign are read out. The filter with no bracketed range
            // fails to parse, and ms2 in the filter sets the last out value to true.
            Assert.True(info.TryToParseFilterStr("FTMS + p NSI Full ms [350.0000-1800.0000]", out var range, out var polarity, out _));
            Assert.Equal(350.0, range.Min);
            Assert.Equal(1800.0, range.Max);
            Assert.Equal(VdpPolarity.Positive, polarity);
            Assert.False(info.TryToParseFilterStr("ITMS - c ESI Full ms", out _, out _, out _));
            Assert.True(info.TryToParseFilterStr("FTMS + c NSI Full ms2 500.00@hcd30.00 [100.0000-1000.0000]", out _, out _, out var ms2));
            Assert.True(ms2);

            var abf = path("img.abf");
            // The file is created empty before the locations are saved against its path.
            File.WriteAllText(abf, "");
            var dict = new API.Bruker.BrukerImageLocationByScanDict { [5] = new API.Bruker.BrukerImageLocation { X = 3, Y = 4 } };
            API.Bruker.BrukerImageHelper.SaveBrukerImageLocationByScanDict(dict, abf);
            Assert.Equal(4, API.Bruker.BrukerImageHelper.LoadBrukerImageLocationByScanDict(abf)[5].Y);
            File.Delete(abf);
            // Once the file is deleted, loading returns null.
            Assert.Null(API.Bruker.BrukerImageHelper.LoadBrukerImageLocationByScanDict(abf));
        }
    }
}
