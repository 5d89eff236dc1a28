/*
 * Checks what the reader returns for the body HiveFileBuilder writes; each expected value traces
 * back to that builder's data. xUnit creates a new instance for each test. Every test therefore
 * builds its own temporary file in the field initializer and opens it in the constructor, and
 * Dispose disposes the reader before deleting the file.
 */
using Telrarel.Hive.DataAccess;
using Telrarel.Hive.DataAccess.Common;
using Telrarel.Hive.DataAccess.Qual;
using Telrarel.Hive.DataAccess.Quan;
using Xunit;

/// <summary>
/// The public reading jobs, on a file body built by HiveFileBuilder and opened behind the header.
/// </summary>
public class ReaderJobTests : IDisposable
{
    private readonly string path = HiveFileBuilder.Build();
    private readonly DataReader reader;
    private readonly MeasurementCollection measurements;

    public ReaderJobTests()
    {
        (reader, measurements) = HiveFileBuilder.Open(path);
    }

    public void Dispose()
    {
        reader.Dispose();
        File.Delete(path);
    }

    /// <summary>
    /// The single Qual analysis, whose spectra are the three Scans.
    /// </summary>
    private QualAnalysis Qual => measurements[0].QualAnalysisCollection[0];

    [Fact]
    public void MeasurementMetadataAndAnalysesAreSorted()
    {
        Assert.Single(measurements);
        Measurement m = measurements[0];
        Assert.Equal("hash-1", m.Hash);
        Assert.Equal("Sample A", m.SampleName);
        Assert.Equal("ID-7", m.SampleId);
        Assert.Equal(2.5, m.DilutionFactor);
        Assert.Equal(InstrumentManufacturers.Waters, m.InstrumentManufacturer);
        Assert.Equal("C18", m.SupplementalProperties["Column"]);
        Assert.Equal((1, 1, 1, 1), (m.QualAnalysisCollection.Count, m.QuanAnalysisCollection.Count, m.DADAnalysisCollection.Count, m.AnalogAnalysisCollection.Count));
    }

    [Fact]
    public void QualSpectraCarryTheirConditions()
    {
        Assert.Equal(3, Qual.SpectrumCollection.Count);
        Spectrum second = Qual.SpectrumCollection[1];
        Assert.Equal(1.5, second.RetentionTime);
        Assert.Equal(new[] { 150.0, 250.0 }, second.SpectrumPointCollection.Select(p => p.X));
        Assert.Equal(2, second.AcquisitionCondition.MSLevel);
        // Centroid follows from SetIsProfile(false) in the builder's Description.
        Assert.Equal(SpectrumTypes.Centroid, second.AcquisitionCondition.OriginalMeasuredSpectrumType);
        // Distinct conditions, MS1 before MS2.
        Assert.Equal(new ushort[] { 1, 2 }, Qual.UniqueAcquisitionConditions.Select(c => c.MSLevel));
    }

    [Fact]
    public void ChromatogramsFromScans()
    {
        AcquisitionCondition ms1 = Qual.UniqueAcquisitionConditions[0];
        // Only the MS1 scans at 1.0 and 2.0 count: 10+50+20 = 80 and 30+5+40 = 75, and the MS2
        // scan is excluded by the condition. Their base peaks are 50 at m/z 200 and 40 at m/z 300.
        Assert.Equal(new[] { 80.0, 75.0 }, Qual.GetTIC(ms1).Select(p => p.Intensity));
        Assert.Equal(new[] { 50.0, 40.0 }, Qual.GetBPC(ms1).Select(p => p.Intensity));
        Assert.Equal(new[] { 200.0, 300.0 }, Qual.GetBPC(ms1).Select(p => p.BaseXValue));
        // Only the 300 peak lies in 250 to 350, with intensity 20 in the first MS1 scan and 40 in
        // the second.
        var xic = Qual.GetXIC(new ChromatogramFilterOption(ms1, new ValueRange<double>(250, 350)));
        Assert.Equal(new[] { 1.0, 2.0 }, xic.Select(p => p.RetentionTime));
        Assert.Equal(new[] { 20.0, 40.0 }, xic.Select(p => p.Intensity));
    }

    [Fact]
    public void NearestSpectrumByRetentionTime()
    {
        // Among the MS1 scans at 1.0 and 2.0, 1.8 is nearest 2.0, which is index 2. With no
        // condition all three scans qualify, and 1.6 is nearest 1.5, which is index 1.
        Assert.Equal(2, Qual.FindNearestSpectrum(Qual.UniqueAcquisitionConditions[0], 1.8).Index);
        Assert.Equal(1, Qual.FindNearestSpectrum(null, 1.6).Index);
    }

    [Fact]
    public void QuanChannel()
    {
        QuanAnalysis quan = measurements[0].QuanAnalysisCollection[0];
        Assert.Equal("Caffeine", quan.CompoundName);
        Assert.Equal(QuanAnalysisTypes.MRM, quan.QuanAnalysisType);
        Assert.Equal((195.1, 138.1), (quan.Q1.Value, quan.Q3.Value));
        // The intensities are the values WriteChromatogram stored for the quan chromatogram.
        Assert.Equal(new[] { 100.0, 400.0, 200.0 }, quan.ChromatogramPointCollection.Select(p => p.Intensity));
    }

    [Fact]
    public void DadSpectraUseTheFunctionsWavelengths()
    {
        DADAnalysis dad = measurements[0].DADAnalysisCollection[0];
        var points = dad.SpectrumCollection[0].SpectrumPointCollection;
        Assert.Equal(new[] { 254.0, 280.0 }, points.Select(p => p.X));
        Assert.Equal(new[] { 0.5, 0.25 }, points.Select(p => p.Intensity));
        // The mean absorbance over the range: the trapezoid area from 254 to 280 over its width.
        Assert.Equal(0.375, Assert.Single(dad.GetChromatogram(new ValueRange<double>(254, 280))).Intensity);
    }

    [Fact]
    public void AnalogChannel()
    {
        AnalogAnalysis analog = measurements[0].AnalogAnalysisCollection[0];
        Assert.Equal("Pressure", analog.Description);
        // Compared as floats because 0.1f widened to double is not exactly 0.1.
        Assert.Equal(new[] { 0.1f, 0.2f }, analog.ChromatogramPointCollection.Select(p => (float)p.Intensity));
    }
}
