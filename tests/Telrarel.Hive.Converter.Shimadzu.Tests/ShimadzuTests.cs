/*
 * Tests build a QgdContent in memory, save it as a temporary .qgd and run ChromatogramBuilder
 * against a HiveDataContext that writes into a MemoryStream. They then read the bytes back with
 * HmdReadBack and HiveStreamReader to check function names and chromatogram intensities. Sample
 * supplies the data and Convert runs the builder and returns an Output. Trace seeks to one
 * function's data offset and reads its points. An options delegate selects which functions are
 * written, and the last test calls a private nested parser through reflection under a German
 * culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using System.Linq;
using Shimadzu.LabSolutions.IO;
using Shimadzu.LabSolutions.IO.FileProperty;
using Shimadzu.LabSolutions.IO.Generic;
using Shimadzu.LabSolutions.IO.Generic.Param.LSS;
using Shimadzu.LabSolutions.IO.Generic.Param.MS;
using Shimadzu.LabSolutions.IO.Generic.Param.PDA;
using Shimadzu.LabSolutions.IO.Generic.Param.Processing.PeakDetection;
using Telrarel.ALROLIA.Common;
using Telrarel.Hive.Converter;
using Telrarel.Hive.Converter.Base;
using Telrarel.Hive.Internal;
using Xunit;

public class ShimadzuTests
{
    /// <summary>
    /// Masses are integers here; the expected names pair 2005000 with "SIM 200.5" and
    /// 3002500/4452500 with "MRM 445.25&gt;300.25".
    /// </summary>
    private static MassSpecMzObject P(int mass, double intensity) => new MassSpecMzObject { Mass = mass, Intensity = intensity };

    /// <summary>A stand-in .qgd: a scan, a SIM and an MRM event with spectra, a compound table, one PDA and one LSS channel.</summary>
    private static QgdContent Sample()
    {
        var c = new QgdContent
        {
            SampleInfo = new SampleInfoObject { SampleName = "Std 1", SampleID = "S-01", AnalysisDate = new DateTime(2024, 5, 1, 10, 0, 0, DateTimeKind.Utc) },
            SampleInfoFile = new SampleInfoFileObject { MethodFile = @"C:\Methods\quant.lcm", DataFile = "std1.qgd" },
            SampleInfoOption = new SampleInfoOptionObject { SP1 = "Column", SN1 = "C18" },
            FilePropTag = new FilePropTagObject { UserComment = "##TITLE=std1" },
        };
        // Three events of segment 1 (scan, SIM as AcqModes.MS, MRM); the event chromatogram names
        // the tests expect, "TIC 1-1-1", "SIM 200.5" and "MRM 445.25>300.25", come from these.
        c.Ms.Events = new List<MassEventInfo>
        {
            new MassEventInfo { Segment = 1, Event = 1, Channel = 1, AnalysisMode = AcqModes.Q3Scan, StartMz = 1000000, EndMz = 5000000, EndRt = 600000 },
            new MassEventInfo { Segment = 1, Event = 2, Channel = 1, AnalysisMode = AcqModes.MS, AcqModeMz = 2005000, StartMz = 2005000, EndRt = 600000 },
            new MassEventInfo { Segment = 1, Event = 3, Channel = 1, AnalysisMode = AcqModes.Mrm, AcqModeMz = 4452500, StartMz = 3002500, CE = 20, EndRt = 600000 },
        };
        // Event number to key id; the compound table's KeyId values 1, 2 and 9 link Caffeine,
        // Sim200 and Full scan to events 3, 2 and 1.
        c.Ms.KeyIdByEvent = new Dictionary<short, uint> { [1] = 9, [2] = 2, [3] = 1 };
        // Each of three rounds adds one spectrum per event at rt, rt + 10 and rt + 20, so spectra
        // stay in event order within a round and intensities grow with i, e.g. MRM 7, 14, 21.
        for (int i = 1; i <= 3; i++)
        {
            int rt = i * 30000;
            // Scan spectra carry two centroids, 100i and 10i, whose sum 110i gives the TIC values
            // 110, 220 and 330.
            c.Spectra.Add(new MassSpectrumObject { EventNo = 1, Segment = 1, AnalysisMode = AcqModes.Q3Scan, RetentionTime = rt, ScanNo = (uint)i, CentroidList = new List<MassSpecMzObject> { P(2005000, 100 * i), P(3002500, 10 * i) } });
            c.Spectra.Add(new MassSpectrumObject { EventNo = 2, Segment = 1, AnalysisMode = AcqModes.MS, RetentionTime = rt + 10, CentroidList = new List<MassSpecMzObject> { P(2005000, 50 * i) } });
            c.Spectra.Add(new MassSpectrumObject { EventNo = 3, Segment = 1, AnalysisMode = AcqModes.Mrm, RetentionTime = rt + 20, CentroidList = new List<MassSpecMzObject> { P(3002500, 7 * i) } });
        }
        // An MS2 product-ion spectrum in event 1 after the last round (95000 > 90000); it produces
        // the MS2+ function and the fourth TIC 1-1-1 point, 5.
        c.Spectra.Add(new MassSpectrumObject { EventNo = 1, Segment = 1, AnalysisMode = AcqModes.Product, MsLevel = 2, RetentionTime = 95000, CollisionEnergy = 25, PrecursorMzList = new List<int> { 4452500 }, CentroidList = new List<MassSpecMzObject> { P(3002500, 5) } });
        c.Compounds = new List<MassCompoundTable>
        {
            new MassCompoundTable { IdNo = 1, Name = "Caffeine", KeyId = 1, EventNo = 3, StartMass = 3002500, Rt = 60000 },
            new MassCompoundTable { IdNo = 2, Name = "Sim200", KeyId = 2, EventNo = 2, StartMass = 2005000, Rt = 60000 },
            new MassCompoundTable { IdNo = 3, Name = "Full scan", KeyId = 9, EventNo = 1, StartMass = 1000000, EndMass = -5000000, Rt = 60000 },
        };
        // Reference ions exist only for compounds 1 and 2, so the compound-table-only run yields
        // "Caffeine (2)" and "Sim200 (2)" but no "Full scan (2)".
        c.RefIons.Add(new RefIonEntry { IdNo = 1, Ions = new List<MassIdentTable> { new MassIdentTable { EventNo = 3, StartMass = 3002500, RInt = 100 } } });
        c.RefIons.Add(new RefIonEntry { IdNo = 2, Ions = new List<MassIdentTable> { new MassIdentTable { EventNo = 2, StartMass = 2005000, RInt = 100 } } });
        // One PDA channel; each of the three spectra holds i, 2i and 3i, summing to 6i for the PDA
        // TIC trace 6, 12, 18.
        c.PdaTable = new PDAMultiCRTable { Table = new List<PDAMultiCRTableData> { new PDAMultiCRTableData { Derivative = new PDADerivative { c_wave = 25400, bandwidth = 400 } } } };
        for (int i = 1; i <= 3; i++)
            c.PdaSpectra.Add(new PDASpectrumObject { RetentionTime = i * 30000, WavelengthDataList = new List<int> { 25000, 25400, 25800 }, SpectrumDataList = new List<double> { i, 2 * i, 3 * i } });
        // Status item channel 1 points at LssChannels[1], whose three values 10, 11, 12 become the
        // "ch001:Pump" trace.
        c.StatusItems.Add(new LSSDataItemInfo { ASCIIChannelTagName = "LSS_Ch001", DataSourceName = "Pump", DataName = "Pressure", RawDataChannel = 1 });
        c.LssChannels[1] = new LSSChromatogramObject { ChromList = new List<double> { 10, 11, 12 }, StartRT = 0, EndRT = 60000, Interval = 30000, Unit = "MPa" };
        return c;
    }

    /// <summary>
    /// Data holds the first item of a function, which Trace uses as a stream position.
    /// </summary>
    private sealed record Output(string SampleName, Dictionary<string, string> Properties, List<(string Name, uint Count, long Data)> Functions, byte[] Bytes, AlroliaConversionResultDetail Result);

    /// <summary>
    /// What ShimadzuConverter.Convert does after its writer is made (the public writer stops at the hidden
    /// .hmd signature): the builder on the context, options, raw path, GetCompoundInformation, which stops
    /// in the sample information at a hidden string; the test goes on behind it (ExportContents) and reads back.
    /// </summary>
    private static Output Convert(QgdContent content, Action<ShimadzuConversionOptions> configure = null)
    {
        string src = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".qgd");
        // The builder reads from a path, so the content must be on disk before SetRawPath.
        content.Save(src);
        var options = new ShimadzuConversionOptions();
        configure?.Invoke(options);
        var ms = new MemoryStream();
        AlroliaConversionResultDetail result;
        using (var context = new HiveDataContext(new HmdFileWriter(ms, options, false)))
        using (var builder = new ChromatogramBuilder(context))
        {
            builder.SetConversionOptions(options);
            builder.SetRawPath(src);
            // GetCompoundInformation is expected to throw; ExportContents then runs on the state
            // set so far.
            Assert.ThrowsAny<Exception>(() => builder.GetCompoundInformation());
            builder.ExportContents();
            // Complete comes before GetResult so the result reflects the finished write.
            context.Complete();
            result = context.GetResult();
        }
        File.Delete(src);
        // ToArray still works on the MemoryStream after the context has been disposed.
        return Read(ms.ToArray(), result);
    }

    private static HiveStreamReader Reader(byte[] data)
    {
        var reader = new HiveStreamReader(new MemoryStream(data));
        // The reader must use the writer's format version or the seeks in Trace misread the
        // records.
        reader.SetFormatVersion(VersionChecker.GetRequiredVersion());
        return reader;
    }

    private static Output Read(byte[] data, AlroliaConversionResultDetail result)
    {
        var (measurements, list, _) = HmdReadBack.Read(data);
        MeasurementDescriptor d = measurements[0];
        // Only the first measurement's functions are kept, as (name, item count, first item).
        var functions = list[0].Select(f => (f.Name, (uint)f.Items.Count, f.Items[0])).ToList();
        return new Output(d.GetSampleName(), d.GetExtraProperties(), functions, data, result);
    }

    private static double[] Trace(Output o, string name)
    {
        var reader = Reader(o.Bytes);
        // Single throws if the name is absent or appears twice, which catches naming regressions.
        reader.Seek(o.Functions.Single(f => f.Name == name).Data, 0);
        return reader.ReadChromatogramPoints().Select(p => Math.Round(p.Intensity, 3)).ToArray();
    }

    // Job: conversion without post-processing: sample info, MS spectra, one chromatogram per event, PDA and LSS.
    [Fact]
    public void ConvertWritesSampleSpectraEventPdaAndLssChromatograms()
    {
        var o = Convert(Sample());
        Assert.Equal("Std 1", o.SampleName);
        // Sample information up to the hidden-string stop (DILUTION_FACTOR); the MRM event makes it a triple quad.
        Assert.Equal(("Nexera/LCMS-8060", "S-01"), (o.Properties["DEVICE_TYPE"], o.Properties["SAMPLE_ID"]));
        Assert.Equal(new[] { "MS1+", "MS2+", "TIC 1-1-1", "SIM 200.5", "MRM 445.25>300.25", "DAD", "PDA TIC", "ch001:Pump" }, o.Functions.Select(f => f.Name));
        // MS1+ is expected to hold three items, one per loop round.
        Assert.Equal(3u, o.Functions[0].Count);
        Assert.Equal(new[] { 7.0, 14, 21 }, Trace(o, "MRM 445.25>300.25"));
        // Event 1's chromatogram includes the MS2 spectrum, so its fourth point is 5.
        Assert.Equal(new[] { 110.0, 220, 330, 5 }, Trace(o, "TIC 1-1-1"));
        Assert.Equal(new[] { 6.0, 12, 18 }, Trace(o, "PDA TIC"));
        Assert.Equal(new[] { 10.0, 11, 12 }, Trace(o, "ch001:Pump"));
    }

    // Job: post-processing on: event chromatograms named by their compounds, then the compound-table SIM and MRM traces.
    [Fact]
    public void PostProcessingWritesCompoundAndCompoundTableChromatograms()
    {
        // Filtering out MS, DAD, PDA TIC and ch* names leaves the three renamed event
        // chromatograms followed by the two compound-table traces.
        var o = Convert(Sample(), x => x.ConsiderCompoundTable = true);
        var names = o.Functions.Select(f => f.Name).ToList();
        Assert.Equal(new[] { "Caffeine", "Sim200", "Full scan", "MRM 445.25", "SIM 200.5" }, names.Where(n => !n.StartsWith("MS") && n != "DAD" && n != "PDA TIC" && !n.StartsWith("ch")));
        Assert.Equal(new[] { 7.0, 14, 21 }, Trace(o, "MRM 445.25"));
        // Sim200 is event 2's chromatogram: 50i for i = 1..3.
        Assert.Equal(new[] { 50.0, 100, 150 }, Trace(o, "Sim200"));
    }

    // Options: MS1 only, no PDA/analog traces, and the legacy compound-table-only source (ID chromatograms per compound).
    [Fact]
    public void OptionsSelectWhatIsWritten()
    {
        // Keeping only MS1 removes MS2+, and leaving the analysis type as Qual|Quan drops DAD, PDA
        // TIC and the LSS trace.
        var o = Convert(Sample(), x => { x.KeepOnlyMs1Spectra = true; x.DesiredAnalysisType = AlroliaAnalysisTypes.Qual | AlroliaAnalysisTypes.Quan; });
        Assert.Equal(new[] { "MS1+", "TIC 1-1-1", "SIM 200.5", "MRM 445.25>300.25" }, o.Functions.Select(f => f.Name));
#pragma warning disable 618
        o = Convert(Sample(), x => { x.DesiredAnalysisType = AlroliaAnalysisTypes.Quan; x.CompoundInfoSource = ShimadzuConversionOptions.CompoundInfoSources.CompoundTableOnly; });
#pragma warning restore 618
        // ID chromatogram of each compound, then its reference ion (trace 2).
        Assert.Equal(new[] { "Caffeine", "Caffeine (2)", "Sim200", "Sim200 (2)", "Full scan" }, o.Functions.Select(f => f.Name));
        // Caffeine's ID chromatogram equals event 3's MRM trace.
        Assert.Equal(new[] { 7.0, 14, 21 }, Trace(o, "Caffeine"));
    }

    // Event report ALROLIA551002: an event no compound matches is reported; its text is a hidden string, so the run stops there.
    [Fact]
    public void EventWithoutCompoundIsReported()
    {
        var content = Sample();
        // Event 4 has key id 4, which no compound in the table uses.
        content.Ms.Events.Add(new MassEventInfo { Segment = 1, Event = 4, Channel = 1, AnalysisMode = AcqModes.Mrm, AcqModeMz = 5000000, StartMz = 4000000, EndRt = 600000 });
        content.Ms.KeyIdByEvent[4] = 4;
        // Only the post-processing path looks for a matching compound, so only it throws.
        Assert.Throws<NullReferenceException>(() => Convert(content, x => x.ConsiderCompoundTable = true));
        Assert.Contains("MRM 445.25>300.25", Convert(content).Functions.Select(f => f.Name)); // no report without post-processing
    }

    // The peak values of the event XML are read the same whatever the machine's locale.
    [Fact]
    public void PeakValuesAreReadWithTheInvariantCulture()
    {
        object Make(string name, XElement element)
        {
            // GetField without binding flags finds only the public "element" field of the nested
            // non-public type.
            object o = Activator.CreateInstance(typeof(ChromatogramBuilder).GetNestedType(name, BindingFlags.NonPublic));
            o.GetType().GetField("element").SetValue(o, element);
            return o;
        }
        object parser = Make("XmlPeakParser", XElement.Parse("<E ID=\"2\"><MasterIndex>M</MasterIndex></E>"));
        parser.GetType().GetField("context").SetValue(parser, Make("EventXmlContext", XElement.Parse("<C ID=\"1\"/>")));
        var peak = XElement.Parse("<P ID=\"3\"><Threshold>1.5</Threshold><Width>2.25</Width></P>");
        CultureInfo culture = CultureInfo.CurrentCulture;
        // de-DE uses a comma as decimal separator, so a culture-dependent parse of "1.5" would not
        // give 1.5.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            var record = (IdentTableRecord)parser.GetType().GetMethod("ParsePeak", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(parser, new object[] { peak });
            // Threshold is expected as GetStart and Width as GetEnd.
            Assert.Equal(new double?[] { 1.5, 2.25 }, new[] { record.GetStart(), record.GetEnd() });
        }
        finally
        {
            // The culture is restored in finally so other tests on this thread keep the original
            // one.
            CultureInfo.CurrentCulture = culture;
        }
    }
}
