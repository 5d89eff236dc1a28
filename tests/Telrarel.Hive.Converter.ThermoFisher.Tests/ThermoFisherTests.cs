/*
 * Tests write a text-form .raw file with an SRM method table and four scans, convert it with
 * ThermoFisherConverter into a MemoryStream and read back the function names. SRM transitions that
 * match a method row take the compound name, and the others are named by their masses.
 * SrmMethodTableEntry is also tested alone, from header-mapped columns and from a regex match.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Telrarel.ALROLIA.Common;
using Telrarel.ALROLIA.ThermoFisherRawFileReader;
using Telrarel.Hive.Converter;
using Telrarel.Hive.Internal;
using Xunit;

public class ThermoFisherTests
{
    /// <summary>
    /// Entries find columns by these header names, not by position.
    /// </summary>
    private const string Header = "Precursor (m/z)\tProduct (m/z)\tCompound\tCollision Energy (V)\tStart Time (min)";

    /// <summary>
    /// Four scans: full MS1, MS2 with precursor and two SRM scans, each with transitions 300.2 and
    /// 310.15 of precursor 445.1.
    /// </summary>
    private static string WriteRaw(string methodRows)
    {
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".raw");
        File.WriteAllText(path, string.Join("\n",
            "#TFRAW 1", "METHOD", "SRM table", Header, methodRows, "", "END", "SAMPLE Sample A",
            "SCAN 0.5 FTMS + c ESI Full ms [100.00-1000.00]", "445.12 1000", "446.12 300", "END",
            "SCAN 0.51 ITMS + c ESI d Full ms2 445.12@cid35.00 [100.00-500.00]", "PRECURSOR 445.12 35", "300.1 50", "END",
            "SCAN 0.6 TSQ + c ESI SRM ms2 445.100 [300.150-300.250, 310.100-310.200]", "PRECURSOR 445.1 20", "300.2 70", "310.15 5", "END",
            "SCAN 0.7 TSQ + c ESI SRM ms2 445.100 [300.150-300.250, 310.100-310.200]", "PRECURSOR 445.1 20", "300.2 90", "310.15 8", "END"));
        return path;
    }

    /// <summary>Function names of the first measurement of a header-less .hmd stream.</summary>
    private static List<string> FunctionNames(byte[] data) => HmdReadBack.Read(data).Functions[0].Select(f => f.Name).ToList();

    // Job: ThermoFisherConverter.Convert on a raw file (MS1, MS2 with precursor, SRM transitions named from the method table).
    [Fact]
    public void ConvertWritesSpectraAndNamedSrmTraces()
    {
        // The row matches precursor 445.1 and product 300.2, so that trace is named "Caffeine",
        // and the unmatched 310.15 transition keeps "445.1 310.15".
        string src = WriteRaw("445.1\t300.2\tCaffeine\t20\t0.1");
        var ms = new MemoryStream();
        var converter = new ThermoFisherConverter { ConversionOptions = new RawDataDefaultConversionOptions() };
        using (var writer = new HmdFileWriter(ms, converter.ConversionOptions, false))
        {
            converter.Convert(src, writer);
            // The count is read before disposal, while the writer is still open.
            Assert.Equal(1, writer.MeasurementCount);
        }
        Assert.Equal(new[] { "MS1+", "MS2+", "Caffeine", "445.1 310.15" }, FunctionNames(ms.ToArray()));
        Assert.Empty(converter.ConversionResult.ResultMessageDict);
        File.Delete(src);
    }

    // Error paths (missing file, malformed method row) stop at MessageStore, whose static fields read hidden strings.
    [Fact]
    public void SrmRowParserReadsColumnsByHeader()
    {
        string[] headers = Header.Split('\t');
        var entry = new SrmMethodTableEntry("195.1\t138\t Caffeine \t20\t1.5".Split('\t'), headers);
        // The name " Caffeine " is trimmed, and RTstop is null because the header has no stop
        // column.
        Assert.Equal(("Caffeine", 195.1, 138.0, 20.0, (double?)1.5, (double?)null), (entry.Name, entry.Q1, entry.Q3, entry.CE, entry.RTstart, entry.RTstop));
        // A column named at index 0 is read too.
        Assert.Equal("Caffeine", new SrmMethodTableEntry("Caffeine\t195.1\t138\t20".Split('\t'), "Compound\tPrecursor (m/z)\tProduct (m/z)\tCollision Energy (V)".Split('\t')).Name);

        var match = Regex.Match("Caf|1|2|Neg|195.1|138|x", @"(.*)\|(.*)\|(.*)\|(.*)\|(.*)\|(.*)\|(.*)");
        var fromText = new SrmMethodTableEntry(match);
        // With seven groups, the assertion expects "Neg" as Negative polarity, 195.1 as Q1, 2 as
        // RTstop and CE left at 0.
        Assert.Equal((AlroliaPolarityTypes.Negative, 195.1, 0.0, (double?)2), (fromText.Polarity, fromText.Q1, fromText.CE, fromText.RTstop));
    }
}
