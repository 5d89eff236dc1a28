using System;
using System.Diagnostics;
using System.IO;
using Telrarel.ALROLIA.Common;
using Telrarel.Hive.Converter;
using Xunit;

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
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "andi.cdl"), Cdl);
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
        using (var dataset = new NetCdfDataset(text, false))
        {
            Assert.True(dataset.GetHasError());
        }
    }

    // Job: NetCDFConverter.Convert(src, dest) as NetCdfConverterFactory makes it; the run stops where its
    // HmdFileWriter writes the .hmd signature (a hidden string).
    [Fact]
    public void ConvertStopsAtTheHiddenHiveHeader()
    {
        string src = MakeCdf();
        var converter = (IRawDataConverter)new NetCDFConverter { ConversionOptions = new RawDataDefaultConversionOptions { FileFormatVersion = 3 } };
        var ex = Assert.Throws<TypeInitializationException>(() => converter.Convert(src, Path.ChangeExtension(src, ".hmd")));
        Assert.Contains("HiveFileHeader", ex.TypeName);
    }
}
