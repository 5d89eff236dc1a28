/*
 * Writes a file body to a temporary path through AnnotationWriter and returns that path, for tests
 * that read it back through DataReader and MeasurementCollection. Build writes the data blocks
 * first: three spectra, a DAD spectrum and two chromatograms. It then writes the scan indexes that
 * point back at them, then the function index that points at those, then the measurement index,
 * and last the global jump table that points at the measurement index. Each block is therefore
 * written before anything that refers to its position. Open pairs the path with Version, since the
 * body has no header to supply it.
 */
using Telrarel.Hive.DataAccess;
using Telrarel.Hive.DataAccess.Quan;

/// <summary>
/// Builds a small version 3.6 file body with the library's own writer: one measurement holding a
/// Qual, a Quan, a DAD and an Analog function. The file header is left out, because reading it
/// needs the hidden signature strings; tests open the body from the jump table on.
/// </summary>
internal static class HiveFileBuilder
{
    /// <summary>
    /// The format version Open sets on the reader, since no header is read.
    /// </summary>
    internal static readonly Version Version = new(3, 6, 0);

    /// <summary>Three scans: MS1 at 1.0 min, MS2 at 1.5 min, MS1 at 2.0 min.</summary>
    internal static readonly (double Rt, ushort Level, float[] Mz, float[] Int)[] Scans =
    [
        (1.0, 1, [100f, 200f, 300f], [10f, 50f, 20f]),
        (1.5, 2, [150f, 250f], [5f, 7f]),
        (2.0, 1, [100f, 200f, 300f], [30f, 5f, 40f]),
    ];

    internal static string Build()
    {
        string path = Path.GetTempFileName();
        using var stream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite);
        var w = new AnnotationWriter(stream);
        w.Write(HiveBlockKind.StartOfHive);

        // Each offset is taken just before its spectrum's begin marker. ToArray runs the Select at
        // once, so the spectra are written in Scans order and the offsets line up with scan
        // indexes 0, 1 and 2.
        var spectrumOffsets = Scans.Select(s => { long at = w.GetPosition(); WriteSpectrum(w, s.Mz, s.Int); return at; }).ToArray();
        long dadSpectrum = w.GetPosition();
        w.Write(HiveBlockKind.BeginOfSpectrum);
        w.Write(new FixedUInt(1));
        // The DAD block holds only a count and the intensities 0.5 and 0.25. The tests read the
        // wavelengths 254 and 280 they pair with from the coefficients given to the function
        // descriptions below.
        w.Write(HiveBlockKind.DadIntensitiesInsteadOfSpectrum);
        WriteCompressed(w, x => { x.Write(2); x.Write(Floats(0.5f, 0.25f)); });
        w.Write(HiveBlockKind.EndOfSpectrum);
        long quanChromatogram = WriteChromatogram(w, [1f, 2f, 3f], [100f, 400f, 200f]);
        long analogChromatogram = WriteChromatogram(w, [1f, 2f], [0.1f, 0.2f]);

        // The descriptions come from a deferred Select and are only enumerated inside
        // WriteScanIndex's compressed block, after the offsets are written.
        long qualIndex = WriteScanIndex(w, spectrumOffsets, Scans.Select((s, i) => Description(i, s.Rt, s.Level, s.Mz, s.Int)));
        long dadIndex = WriteScanIndex(w, [dadSpectrum], [Description(0, 1.2, 1, [], [])]);

        long functionIndex = w.GetPosition();
        w.Write(HiveBlockKind.BeginOfFunctionIndexBlock);
        // The function offsets are stored relative to this position, just after the begin marker,
        // while the measurement index below stores functionIndex as an absolute position.
        long section = w.GetPosition();
        w.Write((ushort)4);
        // Four offsets in the order qual index, quan chromatogram, DAD index, analog chromatogram;
        // the count written just above has to match this array's length.
        w.Write(new[] { qualIndex, quanChromatogram, dadIndex, analogChromatogram }.Select(o => o - section).ToArray());
        // Extended and Settings calls alternate. The tests read back no coefficients for MS, an
        // MRM channel named Caffeine with Q1 195.1 and Q3 138.1, wavelengths 254 and 280 for DAD,
        // and an analog channel named Pressure with no masses.
        WriteCompressed(w, x =>
        {
            Extended(x, AnalysisKind.MassSpectrometry, null);
            Settings(x, "Caffeine", QuanAnalysisTypes.MRM, AnalysisKind.MassSpectrometry, 195.1, 138.1);
            Extended(x, AnalysisKind.Text, [254f, 280f]);
            Settings(x, "Pressure", QuanAnalysisTypes.NA, AnalysisKind.DateTime, null, null);
        });
        w.Write(HiveBlockKind.EndOfFunctionIndexBlock);

        long measurementIndex = w.GetPosition();
        w.Write(HiveBlockKind.BeginOfMeasurementIndexBlock);
        w.Write((ushort)1);
        WriteCompressed(w, x =>
        {
            // The measurement refers to its function index by absolute file position.
            x.Write(functionIndex);
            // The tests read these setters back as Hash, SampleName, SampleId, DilutionFactor,
            // InstrumentManufacturer and SupplementalProperties, in that order.
            var description = new MeasurementDescription();
            description.SetHeader("hash-1");
            description.SetSerialNumber("Sample A");
            description.SetOperatorName("ID-7");
            description.SetMinimumValue(2.5);
            description.SetManufacturer(InstrumentManufacturers.Waters);
            description.SetAttributes(new Dictionary<string, string> { ["Column"] = "C18" });
            description.Write(x);
        });
        w.Write(HiveBlockKind.EndOfMeasurementIndexBlock);

        w.Write(HiveBlockKind.GlobalJumpTable);
        // The jump table's first entry is the measurement index's position, where reading of the
        // body starts; the second entry is written as 0.
        w.Write(measurementIndex);
        w.Write(0L);
        w.Dispose();
        return path;
    }

    /// <summary>Opens the body as HiveFile does after reading the header.</summary>
    internal static (DataReader Reader, MeasurementCollection Measurements) Open(string path)
    {
        // The 64 is passed as it stands. The version is set on the reader before
        // MeasurementCollection is built from it.
        var reader = new DataReader(path, 64);
        reader.SetFormatVersion(Version);
        return (reader, new MeasurementCollection(reader));
    }

    internal static byte[] Floats(params float[] values)
    {
        // Four bytes per float, copied raw in the machine's byte order; an empty array gives an
        // empty byte array.
        var bytes = new byte[values.Length * 4];
        Buffer.BlockCopy(values, 0, bytes, 0, bytes.Length);
        return bytes;
    }

    internal static void WriteSpectrum(AnnotationWriter w, float[] mz, float[] intensity)
    {
        w.Write(HiveBlockKind.BeginOfSpectrum);
        w.Write(new FixedUInt(1));
        w.Write(HiveBlockKind.SpectrumNoCompression);
        // One count covers both arrays and is taken from mz, so intensity must have the same
        // length for the block to match its count.
        w.Write(mz.Length);
        w.Write(Floats(mz));
        w.Write(Floats(intensity));
        w.Write(HiveBlockKind.EndOfSpectrum);
    }

    /// <summary>
    /// Uses the same layout as WriteSpectrum with chromatogram markers: a count taken from times,
    /// then all the times, then all the values. It returns the block's start, which the function
    /// index points at.
    /// </summary>
    private static long WriteChromatogram(AnnotationWriter w, float[] times, float[] values)
    {
        long at = w.GetPosition();
        w.Write(HiveBlockKind.BeginOfChromatogram);
        w.Write(new FixedUInt(1));
        w.Write(HiveBlockKind.ChromatogramNoCompression);
        w.Write(times.Length);
        w.Write(Floats(times));
        w.Write(Floats(values));
        w.Write(HiveBlockKind.EndOfChromatogram);
        return at;
    }

    private static SpectrumDescription Description(int index, double rt, ushort level, float[] mz, float[] intensity)
    {
        var description = new SpectrumDescription();
        // The description keeps the retention time under MinimumMz and the MS level under
        // ChargeState, as the reader's getters take them.
        description.SetMinimumMz(rt);
        description.SetChargeState(level);
        description.SetPolarity(PolarityTypes.Positive);
        description.SetIsProfile(false);
        // The summary that TIC and BPC are built from, in the fields the chromatogram builder
        // reads: the base peak's intensity under BasePeakMz and its m/z under BasePeakIntensity.
        if (mz.Length > 0)
        {
            // For the first scan, intensities 10, 50 and 20 give top 1, a total of 80, a base peak
            // intensity of 50 and an m/z of 200. IndexOf keeps the first index on a tie. The DAD
            // description passes empty arrays and so gets no base peak.
            int top = Array.IndexOf(intensity, intensity.Max());
            description.SetHasBasePeak(true);
            description.SetTotalIonCurrent(intensity.Sum());
            description.SetBasePeakMz(intensity[top]);
            description.SetBasePeakIntensity(mz[top]);
        }
        return description;
    }

    private static long WriteScanIndex(AnnotationWriter w, long[] offsets, IEnumerable<SpectrumDescription> descriptions)
    {
        long at = w.GetPosition();
        w.Write(HiveBlockKind.BeginOfSpectrumIndexBlock);
        // Offsets are made relative to this position, just after the begin marker, not to the
        // block start returned as at.
        long baseOffset = w.GetPosition();
        w.Write((uint)offsets.Length);
        w.Write(false);
        w.Write(offsets.Select(o => o - baseOffset).ToArray());
        // The descriptions are written back to back in one compressed block, one for each offset
        // and in the same order.
        WriteCompressed(w, x => { foreach (var d in descriptions) d.WriteSpectrumDescription(x); });
        w.Write(HiveBlockKind.EndOfSpectrumIndexBlock);
        return at;
    }

    private static void Extended(AnnotationWriter x, AnalysisKind kind, float[] coefficients)
    {
        var description = new FunctionDescription();
        description.SetFunctionType(kind);
        // null for the mass spectrometry function; the DAD function's coefficients are the
        // wavelengths its spectra are read against.
        description.SetCoefficients(coefficients);
        description.WriteFunctionDescription(x);
    }

    private static void Settings(AnnotationWriter x, string title, QuanAnalysisTypes type, AnalysisKind kind, double? q1, double? q3)
    {
        x.Write(HiveBlockKind.BeginOfFunctionDescription);
        x.Write(false);
        // Fields are tagged by number: 2 is the title, 3 and 4 are Q1 and Q3 (passed as null when
        // absent), 8 is the analysis type and 10 the kind, each enum written as a FixedUInt.
        MeasurementHelpers.WriteField(x, 2, title);
        MeasurementHelpers.WriteField(x, 3, q1);
        MeasurementHelpers.WriteField(x, 4, q3);
        MeasurementHelpers.WriteField(x, 8, new FixedUInt((uint)type));
        MeasurementHelpers.WriteField(x, 10, new FixedUInt((uint)kind));
        x.Write(HiveBlockKind.EndOfFunctionDescription);
    }

    /// <summary>A compressed block: its Int32 length and the Zstd frame of what body writes.</summary>
    internal static void WriteCompressed(AnnotationWriter w, Action<AnnotationWriter> body)
    {
        using var inner = new MemoryStream();
        // The body writes to its own writer over a memory stream, so the frame's length is known
        // before the frame is written; ToArray returns the whole stream whatever its position.
        body(new AnnotationWriter(inner));
        byte[] frame = w.Compress(inner.ToArray());
        w.Write(frame.Length);
        w.Write(frame);
    }
}
