/*
 * Uses ncgen to write a small ANDI-MS netCDF file from CDL text into a fresh temporary directory,
 * so these tests need ncgen on the path. NetCdfDataset's open check is checked on that file and on
 * a text file. The importer test fills the dataset's private fields by reflection to match the CDL
 * data, writes detectors into a FileConversion, and reads the .hmd back. The reader extern alias
 * keeps the reader's DataReader and MeasurementCollection apart from any types of the same names
 * in other references.
 */
extern alias reader;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Telrarel.ALROLIA.Common;
using Telrarel.ALROLIA.NetCdfReader;
using Telrarel.Hive.Converter;
using Telrarel.Hive.NetCdfConverter;
using Xunit;
using DataReader = reader::DataReader;
using MeasurementCollection = reader::Telrarel.Hive.DataAccess.MeasurementCollection;

public class NetCdfTests
{
    // A small ANDI-MS file: two scans of two points each.
    private const string Cdl = @"netcdf andi {
dimensions:
    scan_number = 2 ;
    point_number = 4 ;
variables:
    double scan_acquisition_time(scan_number) ;
    double total_intensity(scan_number) ;
    int scan_index(scan_number) ;
    int point_count(scan_number) ;
    double mass_values(point_number) ;
    double intensity_values(point_number) ;
// global attributes:
    :experiment_type = ""Centroided Mass Spectrum"" ;
    :test_ionization_polarity = ""Positive Polarity"" ;
data:
    scan_acquisition_time = 30, 60 ;
    total_intensity = 30, 70 ;
    scan_index = 0, 2 ;
    point_count = 2, 2 ;
    mass_values = 100, 200, 100, 200 ;
    intensity_values = 10, 20, 30, 40 ;
}";

    private static string MakeCdf()
    {
        // A new GUID directory per call keeps runs from overwriting each other's andi.cdl and
        // andi.cdf.
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "andi.cdl"), Cdl);
        // -b writes binary netCDF. The working directory lets the relative file names resolve. The
        // exit code is not checked, so a failed ncgen shows up later as a missing or unreadable
        // file.
        var ncgen = Process.Start(new ProcessStartInfo("ncgen", "-b -o andi.cdf andi.cdl") { WorkingDirectory = dir });
        ncgen.WaitForExit();
        return Path.Combine(dir, "andi.cdf");
    }

    // NetCdfDataset's open check through the native netCDF-C wrapper (the full read stops at the
    // variable names, which are hidden strings).
    [Fact]
    public void OpenCheckAcceptsNetCdfAndFlagsOtherFiles()
    {
        string path = MakeCdf();
        using (var dataset = new NetCdfDataset(path, false))
        {
            Assert.False(dataset.GetHasError());
        }
        string text = Path.ChangeExtension(path, ".txt");
        File.WriteAllText(text, "not netcdf");
        // A non-netCDF file does not throw on open; it sets GetHasError instead.
        using (var dataset = new NetCdfDataset(text, false))
        {
            Assert.True(dataset.GetHasError());
        }
    }

    private static void Set(object target, string field, object value)
        => target.GetType().GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(target, value);

    private static TempDoubleFile Table(params double[] values)
    {
        var table = new TempDoubleFile();
        table.WriteDoubles(values);
        // Rewind puts the read position back at the first value written, so readers start there.
        table.Rewind();
        return table;
    }

    // Job behind the hidden names: the dataset filled as NetCdfDataset's full read fills it from the file above,
    // the importer's WriteDetectors, a chromatogram detector as WriteSupplementalDetectors writes it (its variable
    // names are hidden), then CommitUpdate; read back through the program's reader.
    [Fact]
    public void ImporterWritesMeasurementSpectraAndTrace()
    {
        string src = MakeCdf();
        var output = new MemoryStream();
        var conversion = new FileConversion(src, new HmdFileWriter(output, new RawDataDefaultConversionOptions { DesiredAnalysisType = AlroliaAnalysisTypes.Qual }, false), null, default);
        using var dataset = new NetCdfDataset(src, false);
        // These values match the CDL: the primary ints are scan_index, the secondary ints are
        // point_count, the primary doubles are scan_acquisition_time, and the two tables hold
        // mass_values and intensity_values.
        Set(dataset, "_primaryIntData", new[] { 0, 2 });
        Set(dataset, "_secondaryIntData", new[] { 2, 2 });
        Set(dataset, "_primaryDoubleData", new[] { 30.0, 60 });
        dataset.PrimaryTable = Table(100, 200, 100, 200);
        dataset.SecondaryTable = Table(10, 20, 30, 40);
        // GetUninitializedObject skips every constructor, so only the fields set below have
        // values.
        var record = (MeasurementRecord)RuntimeHelpers.GetUninitializedObject(typeof(MeasurementRecord));
        Set(record, "source", dataset);
        Set(record, "polarity", AlroliaPolarityTypes.Positive);
        Set(record, "qualAnalyses", new List<QualAnalysis> { new QualAnalysis(record, QualAnalysisType.MS) });
        // Links the dataset and the record both ways before the importer reads the dataset.
        dataset.SetDataSet(record);
        var importer = new AlroliaFileImporter(conversion);
        Set(importer, "dataset", dataset);

        conversion.BeginUpdate();
        importer.WriteDetectors(conversion.CreateDevice(1));
        // The chromatogram detector is created as detector 2 on the conversion and given two
        // points with unit mAU and no name.
        AlroliaDetectorRecord trace = conversion.CreateDetectorRecord(2);
        trace.SetDetectorType(AlroliaDetectorTypes.Analog);
        trace.SetNameAndUnit(null, "mAU");
        trace.SetPoints(new[] { 0.5, 1.0 }, new[] { 1.5, 2.5 });
        conversion.CommitUpdate();

        using var file = new DataReader(new MemoryStream(output.ToArray()));
        file.SetFormatVersion(VersionChecker.GetRequiredVersion());
        var measurement = Assert.Single(new MeasurementCollection(file));
        // Both names come from the source file name, andi.
        Assert.Equal(("andi", "andi"), (measurement.SampleName, measurement.AcquisitionMethodFileName));
        var spectrum = measurement.QualAnalysisCollection[0].SpectrumCollection[1];
        // The second scan at 60 s is 60 / 60 = 1.0 minute.
        Assert.Equal(1.0, spectrum.RetentionTime);
        // Intensities 30 and 40 are the second scan's slice, starting at scan_index 2.
        Assert.Equal(new[] { 30.0, 40 }, spectrum.SpectrumPointCollection.Select(p => p.Intensity));
        var analog = Assert.Single(measurement.AnalogAnalysisCollection);
        // The null name becomes the analog description, and the unit is stored as the supplemental
        // property "Unit".
        Assert.Equal((null, "mAU"), (analog.Description, analog.SupplementalProperties["Unit"]));
    }

    // Job: NetCDFConverter.Convert(src, dest) as NetCdfConverterFactory makes it; the run stops where its
    // HmdFileWriter writes the .hmd signature (a hidden string).
    [Fact]
    public void ConvertStopsAtTheHiddenHiveHeader()
    {
        string src = MakeCdf();
        // Version 3 gets past the version check, so the run reaches the .hmd writer.
        var converter = (IRawDataConverter)new NetCDFConverter { ConversionOptions = new RawDataDefaultConversionOptions { FileFormatVersion = 3 } };
        var ex = Assert.Throws<TypeInitializationException>(() => converter.Convert(src, Path.ChangeExtension(src, ".hmd")));
        // The failing type initializer is identified by ex.TypeName rather than by the message.
        Assert.Contains("HiveFileHeader", ex.TypeName);
    }
}
