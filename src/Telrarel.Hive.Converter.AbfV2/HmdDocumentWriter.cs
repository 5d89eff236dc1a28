/*
 * Turns the ABF V2 reader's calls into Hive output: HmdDocumentWriter keeps data sets by index and
 * serves as its own layout, workspace and record writer. Volume writers collect named items and
 * write straight to HmdFileWriter. A data set's items become a measurement when CommitPage runs,
 * and that measurement closes when a PageEnd record tag is written, so volumes must be written
 * between those two calls. A qualitative volume hands out one SpectrumRecordWriter per spectrum,
 * each written at its EndUpdate; a quantitative volume writes a single chromatogram at its
 * EndUpdate. Item lookups take the last item of a name, which matches how CommitPage lets later
 * items overwrite earlier properties.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Telrarel.ALROLIA.Common;
using Telrarel.Hive.Converter;

/// <summary>
/// The document writer of the ABF V2 plug-in: it joins RawObjectWriter's data sets (SegmentWriter pages)
/// and volumes to the program's Hive writer (HmdFileWriter). A data set becomes one measurement, a
/// qualitative volume one function of spectra, a quantitative volume one chromatogram.
/// </summary>
internal sealed class HmdDocumentWriter : IDocumentWriter, IWorkspace, IRecordWriter
{
    private readonly HmdFileWriter writer;
    /// <summary>
    /// Data sets by measurement index; asking for an index again returns the same SegmentWriter.
    /// </summary>
    private readonly Dictionary<int, SegmentWriter> sets = new Dictionary<int, SegmentWriter>();
    /// <summary>
    /// Record values go into an in-memory stream that this class does not pass to HmdFileWriter; of
    /// these writes, only the PageEnd tag affects the output.
    /// </summary>
    private readonly BinaryWriter records = new BinaryWriter(new MemoryStream());
    /// <summary>
    /// Page width, page height, left margin and top margin, in that order, all starting at 0.
    /// </summary>
    private readonly int[] layout = new int[4];
    private SegmentWriter current;
    /// <summary>
    /// Replaced in CommitPage, so a holder fetched before a measurement is committed is not the one
    /// in use afterwards.
    /// </summary>
    private InstrumentHolder instrument = new InstrumentHolder();
    private int numberOfSets;
    /// <summary>
    /// Counted by OnSegmentClosed and divided by numberOfSets to give progress.
    /// </summary>
    private int closedSets;

    public HmdDocumentWriter(HmdFileWriter writer)
    {
        this.writer = writer;
    }

    public RawDataConversionOptionsAbs Options => this.writer.Options;

    public HmdFileWriter Writer => this.writer;

    public void ThrowIfAborted() => this.writer.ThrowIfCancellationRequested();

    public void BeginUpdate() => this.writer.ReportProgress(0f);

    /// <summary>Ends the document: writes the index of the .hmd file.</summary>
    public void EndUpdate() => this.writer.Complete();

    public void SetNumberOfSets(int count) => this.numberOfSets = count;

    /// <summary>The data set of a measurement index; asking for it makes it the open one.</summary>
    public IMeasurementWriter GetDataSet(int index)
    {
        // Created on the first request and reused afterwards; either way the set becomes current,
        // which GetInstrumentId reads.
        if (!this.sets.TryGetValue(index, out var set))
        {
            this.sets[index] = set = new SegmentWriter(this) { SegmentIndex = index };
        }
        this.current = set;
        return set;
    }

    public QualitativeVolumeWriter GetQualitativeVolume(int number) => new QualitativeVolumeWriter(this.writer, number);

    public QuantitativeVolumeWriter GetQuantitativeVolume(int number) => new QuantitativeVolumeWriter(this.writer, number);

    #region IWorkspace

    /// <summary>
    /// Every view returns this same object, so a layout value set through one view is seen through
    /// all the others.
    /// </summary>
    public IWorkspace Layout() => this;
    public IWorkspace Document() => this;
    public IWorkspace Sample() => this;
    public IRecordWriter Records() => this;
    public int GetPageWidth() => this.layout[0];
    public void SetPageWidth(int value) => this.layout[0] = value;
    public int GetPageHeight() => this.layout[1];
    public void SetPageHeight(int value) => this.layout[1] = value;
    public int GetMarginLeft() => this.layout[2];
    public void SetMarginLeft(int value) => this.layout[2] = value;
    public int GetMarginTop() => this.layout[3];
    public void SetMarginTop(int value) => this.layout[3] = value;
    public void OnSegmentClosed(int segmentIndex) => this.closedSets++;
    /// <summary>
    /// Reports the set after those already closed; for example, 1 closed of 4 gives (1+1)/4 = 0.5,
    /// and with no count set it reports 0.
    /// </summary>
    public void ReportPageProgress() => this.writer.ReportProgress(this.numberOfSets == 0 ? 0f : (float)(this.closedSets + 1) / this.numberOfSets);
    /// <summary>
    /// Prefers the identifier and falls back to the name; with no current set, both lookups give
    /// null.
    /// </summary>
    public string GetInstrumentId() => Text(this.current, AbfV2Names.InstrumentIdentifier) ?? Text(this.current, AbfV2Names.InstrumentName);
    public InstrumentHolder GetInstrument() => this.instrument;

    /// <summary>Begins the measurement of a data set whose properties are committed.</summary>
    public void CommitPage(IPageSource page)
    {
        // A fresh holder for each committed measurement.
        this.instrument = new InstrumentHolder();
        // Named fields take the last item of each name as text; StartTime is set only when that
        // item's value is a DateTime.
        var measurement = new HmdMeasurement
        {
            Name = Text(page, RdID.DefaultSetName),
            SampleName = Text(page, AbfV2Names.SampleName),
            SampleId = Text(page, AbfV2Names.SampleId),
            Comment = Text(page, AbfV2Names.SampleComment),
            OperatorName = Text(page, AbfV2Names.Operator),
            InstrumentModel = Text(page, AbfV2Names.InstrumentName),
            BatchName = Text(page, AbfV2Names.BatchName),
            VialNumber = Text(page, AbfV2Names.VialPosition),
            StartTime = Value(page, AbfV2Names.MeasurementDateTime) as DateTime?,
        };
        // A pattern test, so a missing item or one of another type leaves the manufacturer unset
        // without throwing.
        if (Value(page, AbfV2Names.InstrumentMaker) is AlroliaInstrumentManufacturers manufacturer)
        {
            measurement.Manufacturer = manufacturer;
        }
        foreach (var item in page.Items)
        {
            // Every item is also copied as a property; a repeated name keeps its last value, the
            // same one that Text and Value return.
            measurement.Properties[item.Name] = item.ValueText();
        }
        this.writer.BeginMeasurement(measurement);
    }

    #endregion

    #region IRecordWriter

    /// <summary>The page end tag closes the open measurement.</summary>
    public void Write(RecordTag tag)
    {
        // Tags are written as 2-byte values.
        this.records.Write((ushort)tag);
        if (tag == RecordTag.PageEnd)
        {
            // Pairs with BeginMeasurement in CommitPage, so CommitPage must come first for each
            // data set.
            this.writer.EndMeasurement();
        }
    }

    /// <summary>
    /// A null string is written as empty, because BinaryWriter rejects null.
    /// </summary>
    public void Write(string value) => this.records.Write(value ?? string.Empty);
    /// <summary>
    /// ToBinary packs the ticks and the DateTime kind into one 64-bit value.
    /// </summary>
    public void Write(DateTime value) => this.records.Write(value.ToBinary());
    public void Write(WireValue value) => this.records.Write(value.Value);
    public void Write(double value) => this.records.Write(value);

    #endregion

    /// <summary>
    /// The last item of that name wins; a null page or a missing item gives null.
    /// </summary>
    internal static object Value(IPageSource page, string name) => page?.Items.LastOrDefault(i => i.Name == name)?.Value;

    internal static string Text(IPageSource page, string name) => page?.Items.LastOrDefault(i => i.Name == name)?.ValueText();

    internal static double? Number(IPageSource page, string name)
    {
        var value = Value(page, name);
        // Only non-string convertible values count; for example, an int 5 gives 5.0, while the
        // text "5" gives null.
        return value is IConvertible && !(value is string) ? System.Convert.ToDouble(value, CultureInfo.InvariantCulture) : (double?)null;
    }
}

/// <summary>The items, detector and time range that both kinds of volume hold.</summary>
internal abstract class VolumeWriterBase : IPageSource
{
    protected readonly HmdFileWriter writer;
    protected readonly int number;

    protected VolumeWriterBase(HmdFileWriter writer, int number)
    {
        this.writer = writer;
        this.number = number;
    }

    /// <summary>
    /// Named values added through ValueWriter.Set, read back with HmdDocumentWriter's lookups when
    /// the volume is written.
    /// </summary>
    public List<IPageItem> Items { get; } = new List<IPageItem>();

    public AlroliaDetectorTypes DetectorType { get; private set; }

    public AlroliaValueRange<double> TimeRange { get; private set; }

    public void AddItem(IPageItem item) => this.Items.Add(item);

    /// <summary>
    /// Throws if the conversion has been cancelled, so a cancel stops the work before a new volume
    /// is filled.
    /// </summary>
    public void BeginUpdate() => this.writer.ThrowIfCancellationRequested();

    public void CommitProperties()
    {
    }

    public void SetDetectorType(AlroliaDetectorTypes detectorType) => this.DetectorType = detectorType;

    public void SetTimeRange(AlroliaValueRange<double> range) => this.TimeRange = range;
}

/// <summary>A qualitative volume: one function of spectra, written record by record.</summary>
internal sealed class QualitativeVolumeWriter : VolumeWriterBase
{
    private uint numberOfRecords;
    private string fragmentationType;

    public QualitativeVolumeWriter(HmdFileWriter writer, int number) : base(writer, number)
    {
    }

    /// <summary>The function label: the volume number and its description.</summary>
    public string FunctionName => string.Format(CultureInfo.InvariantCulture, "Qual {0} {1}", this.number, HmdDocumentWriter.Text(this, AbfV2Names.Description)).TrimEnd();

    public void SetNumberOfRecords(uint count) => this.numberOfRecords = count;

    public uint GetNumberOfRecords() => this.numberOfRecords;

    /// <summary>
    /// Becomes the ScanType of every spectrum of this volume that ends after this call.
    /// </summary>
    public void SetFragmentationType(string type) => this.fragmentationType = type;

    public string GetFragmentationType() => this.fragmentationType;

    /// <summary>
    /// Each record reads FunctionName and the fragmentation type from this volume when it ends; for
    /// example, volume 3 with description "TOF MS" gives "Qual 3 TOF MS", and without a description
    /// the trailing space is trimmed, giving "Qual 3".
    /// </summary>
    public SpectrumRecordWriter AddRecord(uint recordNumber) => new SpectrumRecordWriter(this.writer, this);

    public void EndUpdate()
    {
    }
}

/// <summary>One spectrum of a qualitative volume; EndUpdate writes it.</summary>
internal sealed class SpectrumRecordWriter
{
    private readonly HmdFileWriter writer;
    private readonly QualitativeVolumeWriter volume;
    private readonly HmdSpectrum spectrum = new HmdSpectrum();

    public SpectrumRecordWriter(HmdFileWriter writer, QualitativeVolumeWriter volume)
    {
        this.writer = writer;
        this.volume = volume;
    }

    public uint OriginalNumber { get; private set; }

    /// <summary>
    /// Kept on this writer only; EndUpdate does not put it into the spectrum.
    /// </summary>
    public AlroliaValueRange<double> PrecursorRange { get; private set; }

    public void BeginUpdate()
    {
    }

    public void SetOriginalNumber(uint number) => this.OriginalNumber = number;

    /// <summary>
    /// With no stage given, the spectrum gets MS level 1.
    /// </summary>
    public void SetStage(ushort? msLevel) => this.spectrum.MsLevel = msLevel ?? 1;

    public void SetPolarity(AlroliaPolarityTypes polarity) => this.spectrum.Polarity = polarity;

    public void SetRetentionTime(double minutes) => this.spectrum.RetentionTime = minutes;

    public void SetPrecursorOneValue(double mz) => this.spectrum.PrecursorMz = mz;

    public void SetPrecursorRange(AlroliaValueRange<double> range) => this.PrecursorRange = range;

    public void SetCollisionEnergy(float? energy) => this.spectrum.CollisionEnergy = energy;

    public void SetData(double[] x, double[] y, bool isCentroid)
    {
        // The arrays are kept by reference until EndUpdate writes them, so the caller must not
        // change them before then.
        this.spectrum.Mz = x;
        this.spectrum.Intensity = y;
        this.spectrum.IsCentroid = isCentroid;
    }

    public void EndUpdate()
    {
        // Function and ScanType are taken from the volume at this point, not when the record was
        // created.
        this.spectrum.Function = this.volume.FunctionName;
        this.spectrum.ScanType = this.volume.GetFragmentationType();
        this.writer.WriteSpectrum(this.spectrum);
    }
}

/// <summary>A quantitative volume: one chromatogram (an MRM transition or another trace).</summary>
internal sealed class QuantitativeVolumeWriter : VolumeWriterBase
{
    private AlroliaQuanAnalysisTypes quanType;
    /// <summary>
    /// Empty by default, so a volume whose SetData is never called writes an empty chromatogram.
    /// </summary>
    private double[] times = new double[0];
    private double[] intensities = new double[0];

    public QuantitativeVolumeWriter(HmdFileWriter writer, int number) : base(writer, number)
    {
    }

    public void SetQuanAnalysisName(AlroliaQuanAnalysisTypes type) => this.quanType = type;

    public void SetData(double[] x, double[] y)
    {
        this.times = x;
        this.intensities = y;
    }

    public void EndUpdate()
    {
        // The polarity is used only if the MRMPolarity item holds the enum; otherwise the
        // chromatogram gets NA.
        var polarity = HmdDocumentWriter.Value(this, AbfV2Names.MRMPolarity);
        // Named by compound, or "Quant" and the number; Analog detectors give Analog and all
        // others Quan. The product m/z falls back from Q3 to SoftwareSetQ3, values held as strings
        // give null, and times and intensities are narrowed to float.
        this.writer.WriteChromatogram(new HmdChromatogram
        {
            Name = HmdDocumentWriter.Text(this, AbfV2Names.CompoundName) ?? string.Format(CultureInfo.InvariantCulture, "Quant {0}", this.number),
            AnalysisType = this.DetectorType == AlroliaDetectorTypes.Analog ? AlroliaAnalysisTypes.Analog : AlroliaAnalysisTypes.Quan,
            QuanType = this.quanType,
            Polarity = polarity is AlroliaPolarityTypes p ? p : AlroliaPolarityTypes.NA,
            PrecursorMz = HmdDocumentWriter.Number(this, AbfV2Names.Q1),
            ProductMz = HmdDocumentWriter.Number(this, AbfV2Names.Q3) ?? HmdDocumentWriter.Number(this, AbfV2Names.SoftwareSetQ3),
            CollisionEnergy = HmdDocumentWriter.Number(this, AbfV2Names.CollisionEnergy),
            Times = Array.ConvertAll(this.times, t => (float)t),
            Intensities = Array.ConvertAll(this.intensities, i => (float)i),
        });
    }
}
