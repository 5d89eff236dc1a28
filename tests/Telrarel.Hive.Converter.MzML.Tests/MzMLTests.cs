/*
 * Builds mzML model objects by hand, passes them to MzMLparser's private steps through reflection,
 * and checks what MzMLSession keeps per spectrum and what HmdFileWriter writes into a
 * MemoryStream. Every binary array is encoded in the test and then decoded through
 * BinaryDataHandler.Decode, so each fixture also exercises decoding. The counts given to
 * SetUpRawData and FinalizeChromatogram match the number of spectra and chromatograms parsed after
 * them. The conversion options decide what survives: a profile spectrum is kept beside its
 * centroid only with KeepProfileSpectra, and MSn spectra are dropped but still counted under
 * KeepOnlyMs1Spectra.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Telrarel.ALROLIA.Common;
using Telrarel.ALROLIA.MzMLReader;
using Telrarel.Hive.Converter;
using Xunit;
using CVID = Telrarel.ALROLIA.PWizXML.PWizCV.CVID;
using MeasurementCollection = Telrarel.Hive.DataAccess.MeasurementCollection;
using SpectrumTypes = Telrarel.Hive.DataAccess.Qual.SpectrumTypes;

// The mzML element and attribute names are hidden strings (StringResources), so a whole file cannot be
// parsed here: these tests begin behind the names, with the model the handlers fill and the parser
// steps they call (spectrum list set-up, each spectrum, list end, each chromatogram), then Commit.
public class MzMLTests
{
    private static string Base64(double[] values, bool bits64, bool zlib)
    {
        // Values use BitConverter's byte order, which is little-endian on common hosts, as mzML
        // arrays are. The 32-bit path narrows each value to float, so fixtures use values that a
        // float holds exactly, such as 250.5 or 44.125.
        byte[] bytes = values.SelectMany(v => bits64 ? BitConverter.GetBytes(v) : BitConverter.GetBytes((float)v)).ToArray();
        if (zlib)
        {
            var packed = new MemoryStream();
            // ZLibStream writes the zlib header and checksum that the zlib compression term calls
            // for. The using block must close before ToArray, or the compressed tail would not yet
            // be in packed.
            using (var z = new ZLibStream(packed, CompressionLevel.Optimal))
                z.Write(bytes, 0, bytes.Length);
            bytes = packed.ToArray();
        }
        return Convert.ToBase64String(bytes);
    }

    // As BinaryDataHandler reads one binaryDataArray: its params, then its text.
    private static BinaryDataArray Array(CVID kind, double[] values, bool bits64, bool zlib)
    {
        var array = new BinaryDataArray();
        // Decode picks the element type and decompression from these params, so the kind,
        // precision and compression terms must be on the array before Decode runs.
        array.AddCVParam(kind, string.Empty, CVID.CVID_Unknown);
        array.AddCVParam(bits64 ? CVID.MS_64_bit_float : CVID.MS_32_bit_float, string.Empty, CVID.CVID_Unknown);
        array.AddCVParam(zlib ? CVID.MS_zlib_compression : CVID.MS_no_compression, string.Empty, CVID.CVID_Unknown);
        // The expected element count is the source length, so the decoded array matches the values
        // passed in.
        array.SetData(BinaryDataHandler.Decode(array, Base64(values, bits64, zlib), values.Length));
        return array;
    }

    /// <summary>
    /// Builds a spectrum with its id, an MS1 or MSn term, the ms level as text, a profile term or
    /// the raw term number, and a polarity tied to level (MS1 positive, MSn negative). It also adds
    /// one scan with a start time in minutes, then the m/z array followed by the intensity array.
    /// </summary>
    private static Spectrum Spectrum(string id, int msLevel, bool profile, double startMinutes, double[] mz, double[] intensity, bool bits64, bool zlib)
    {
        var spectrum = new Spectrum();
        spectrum.SetId(id);
        spectrum.AddCVParam(msLevel == 1 ? CVID.MS_MS1_spectrum : CVID.MS_MSn_spectrum, string.Empty, CVID.CVID_Unknown);
        spectrum.AddCVParam(CVID.MS_ms_level, msLevel.ToString(), CVID.CVID_Unknown);
        spectrum.AddCVParam(profile ? CVID.MS_profile_spectrum : (CVID)1000127, string.Empty, CVID.CVID_Unknown);
        spectrum.AddCVParam(msLevel == 1 ? CVID.MS_positive_scan : CVID.MS_negative_scan, string.Empty, CVID.CVID_Unknown);
        var scan = new Scan();
        // The time is formatted with the invariant culture so that 1.5 is written as "1.5" under
        // any test culture. The unit param is minutes.
        scan.AddCVParam(CVID.MS_scan_start_time, startMinutes.ToString(System.Globalization.CultureInfo.InvariantCulture), CVID.UO_minute);
        spectrum.SetScanList(new ScanList());
        spectrum.GetScanList().GetScans().Add(scan);
        spectrum.GetBinaryDataArrays().Add(Array(CVID.MS_m_z_array, mz, bits64, zlib));
        spectrum.GetBinaryDataArrays().Add(Array(CVID.MS_intensity_array, intensity, bits64, zlib));
        return spectrum;
    }

    private static object Call(MzMLparser parser, string step, object argument)
        => typeof(MzMLparser).GetMethod(step, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(parser, argument == null ? null : new[] { argument });

    private static (MzMLSession, MzMLparser, MemoryStream) Parser(RawDataConversionOptionsAbs options)
    {
        var output = new MemoryStream();
        // The session and the parser share one writer over output, and the stream is returned so
        // the test can read the written file back.
        var session = new MzMLSession("run.mzML", new HmdFileWriter(output, options, false), CancellationToken.None);
        return (session, new MzMLparser(session, new RawCommonData(options)), output);
    }

    /// <summary>
    /// Requests both Qual and Quan output. Both spectrum filters are off unless a test turns them
    /// on.
    /// </summary>
    private static RawDataConversionOptionsAbs Options(bool keepOnlyMs1 = false, bool keepProfile = false) => new RawDataDefaultConversionOptions
    {
        DesiredAnalysisType = AlroliaAnalysisTypes.Qual | AlroliaAnalysisTypes.Quan,
        KeepOnlyMs1Spectra = keepOnlyMs1,
        KeepProfileSpectra = keepProfile,
    };

    [Fact]
    public void SpectraAndChromatogramOfARunAreWrittenThroughTheSession()
    {
        // keepProfile keeps the MS1 profile points written beside its centroid, which gives the
        // three qual analyses checked below.
        var (session, parser, output) = Parser(Options(keepProfile: true));
        // The id text carries scanId=12, and spectra[2].GetOptionalIndex() is expected to be 12,
        // so the index comes from that token. The MS1's plain id "11" gives 11 in the same way.
        var ms2 = Spectrum("controllerType=0 scanId=12", 2, false, 1.2, new[] { 150.0, 250.5 }, new[] { 4.0, 8.0 }, true, true);
        // As real files do, the m/z array names its kind and encoding through a referenceable param group.
        var group = new ReferenceableParamGroup("mzArray");
        foreach (CVID term in new[] { CVID.MS_m_z_array, CVID.MS_64_bit_float, CVID.MS_zlib_compression })
            group.AddCVParam(term, string.Empty, CVID.CVID_Unknown);
        // The replacement array below has no params of its own, so its kind and encoding can only
        // come from this group, stored in _cvParams under the id "mzArray".
        parser._cvParams[group.GetId()] = new[] { group };
        // Replaces the inline m/z array at index 0 and keeps the intensity array at index 1.
        var mzArray = ms2.GetBinaryDataArrays()[0] = new BinaryDataArray();
        mzArray.SetParamGroupRef(new ParamGroup("mzArray", string.Empty, string.Empty));
        mzArray.SetData(BinaryDataHandler.Decode(mzArray, Base64(new[] { 150.0, 250.5 }, true, true), 2));
        var precursor = new Precursor();
        precursor.SetIsolationWindow(new IsolationWindow());
        // Target 445 with lower offset 1 and upper offset 1.5 gives the gain range asserted below:
        // 445 − 1 = 444 and 445 + 1.5 = 446.5.
        precursor.GetIsolationWindow().AddCVParam(CVID.MS_isolation_window_target_m_z, "445", CVID.CVID_Unknown);
        precursor.GetIsolationWindow().AddCVParam(CVID.MS_isolation_window_lower_offset, "1", CVID.CVID_Unknown);
        precursor.GetIsolationWindow().AddCVParam(CVID.MS_isolation_window_upper_offset, "1.5", CVID.CVID_Unknown);
        precursor.SetSelectedIons(new[] { new SelectedIon() }.ToList<SelectedIon>());
        // The selected ion m/z of 445.12 is what GetOptionalOffset reports for this spectrum.
        precursor.GetSelectedIons()[0].AddCVParam(CVID.MS_selected_ion_m_z, "445.12", CVID.CVID_Unknown);
        precursor.SetActivation(new Activation());
        // This activation term comes back as the ScanType text "MS:1000133". The MS1 spectrum has
        // no precursor, so its ScanType is null.
        precursor.GetActivation().AddCVParam((CVID)1000133, string.Empty, CVID.CVID_Unknown);
        ms2.SetPrecursors(new[] { precursor }.ToList<Precursor>());
        var chromatogram = new Chromatogram();
        chromatogram.GetBinaryDataArrays().Add(Array(CVID.MS_time_array, new[] { 0.5, 1.0, 1.5 }, false, false));
        chromatogram.GetBinaryDataArrays().Add(Array(CVID.MS_intensity_array, new[] { 3.25, 17.5, 44.125 }, true, true));

        Call(parser, "SetUpRawData", 2);
        // Nine points 0.01 apart, with intensities rising to 16 at 500.04 and falling
        // symmetrically, centroid to a single peak at 500.04.
        Call(parser, "parseSpectrum", Spectrum("11", 1, true, 1.5, Enumerable.Range(0, 9).Select(i => 500 + i * 0.01).ToArray(), new double[] { 0, 1, 4, 9, 16, 9, 4, 1, 0 }, true, false));
        Call(parser, "parseSpectrum", ms2);
        Call(parser, "FinalizeRawData", null);
        Call(parser, "FinalizeChromatogram", 1);
        Call(parser, "parseChromatogram", chromatogram);
        session.Commit();

        // Details is keyed by spectrum number in parse order: 1 for the MS1 and 2 for the MS2.
        var spectra = ((MzMLSession.ChannelRecord)session.GetChannelSettings(RawMSData.MsChannel)).Details;
        Assert.Equal(new[] { 1u, 2u }, spectra.Keys);
        Assert.Equal(500.04, Assert.Single(spectra[1].X), 6);
        Assert.Equal(11u, spectra[1].GetOptionalIndex());
        // A start time of 1.5 minutes becomes 1.5 × 60 = 90 seconds.
        Assert.Equal(90.0, spectra[1].GetOptionalLevel());
        Assert.Equal(AlroliaPolarityTypes.Positive, spectra[1].GetPolarity());
        Assert.Equal(new[] { 150.0, 250.5 }, spectra[2].X);
        Assert.Equal(new[] { 4.0, 8.0 }, spectra[2].Y);
        Assert.Equal(12u, spectra[2].GetOptionalIndex());
        // The small index carries the ms level, which is 2 here.
        Assert.Equal((ushort)2, spectra[2].GetSmallIndex());
        Assert.Equal(AlroliaPolarityTypes.Negative, spectra[2].GetPolarity());
        Assert.Equal(445.12, spectra[2].GetOptionalOffset());
        Assert.Equal(444.0, spectra[2].GetGainRange().Min);
        Assert.Equal(446.5, spectra[2].GetGainRange().Max);
        Assert.Equal("MS:1000133", spectra[2].ToSpectrum(AlroliaDetectorTypes.MS).ScanType);
        Assert.Null(spectra[1].ToSpectrum(AlroliaDetectorTypes.MS).ScanType);
        Assert.Equal(1, session.GetScanSettings(1).GetStep());
        // Read back through the program's reader: the centroid beside its kept profile, the plain chromatogram as an analog trace.
        using var file = new DataReader(new MemoryStream(output.ToArray()));
        // The reader needs the required format version set before MeasurementCollection parses the
        // stream.
        file.SetFormatVersion(VersionChecker.GetRequiredVersion());
        var measurement = Assert.Single(new MeasurementCollection(file));
        // The order is the MS1 centroid, the profile kept beside it, then the MS2 centroid.
        Assert.Equal(new[] { SpectrumTypes.Centroid, SpectrumTypes.Profile, SpectrumTypes.Centroid }, measurement.QualAnalysisCollection.Select(q => q.SpectrumCollection[0].SpectrumType));
        // The profile analysis keeps all nine raw points of the MS1 input.
        Assert.Equal(9, measurement.QualAnalysisCollection[1].SpectrumCollection[0].SpectrumPointCollection.Count);
        // The time array was 32-bit uncompressed and the intensity array 64-bit zlib, so the two
        // arrays of one chromatogram decode independently.
        Assert.Equal(new[] { 3.25, 17.5, 44.125 }, Assert.Single(measurement.AnalogAnalysisCollection).ChromatogramPointCollection.Select(p => p.Intensity));
    }

    [Fact]
    public void ChromatogramOnlyRunFinalizesWithoutSpectrumStore()
    {
        // No SetUpRawData call and no spectra; the test passes as long as finalizing, parsing the
        // chromatogram and Commit do not throw.
        var (session, parser, _) = Parser(Options());
        var chromatogram = new Chromatogram();
        chromatogram.GetBinaryDataArrays().Add(Array(CVID.MS_time_array, new[] { 0.5, 1.0 }, false, false));
        chromatogram.GetBinaryDataArrays().Add(Array(CVID.MS_intensity_array, new[] { 3.25, 17.5 }, false, false));
        Call(parser, "FinalizeRawData", null);
        Call(parser, "FinalizeChromatogram", 1);
        Call(parser, "parseChromatogram", chromatogram);
        session.Commit();
    }

    [Fact]
    public void PrecursorWithoutIsolationWindowKeepsSelectedIon()
    {
        var (session, parser, _) = Parser(Options());
        // The precursor gets no isolation window, so only the selected ion and an empty activation
        // describe it.
        var ms2 = Spectrum("2", 2, false, 0.2, new[] { 150.0 }, new[] { 4.0 }, false, false);
        var precursor = new Precursor();
        precursor.SetSelectedIons(new[] { new SelectedIon() }.ToList<SelectedIon>());
        precursor.GetSelectedIons()[0].AddCVParam(CVID.MS_selected_ion_m_z, "445.12", CVID.CVID_Unknown);
        precursor.SetActivation(new Activation());
        ms2.SetPrecursors(new[] { precursor }.ToList<Precursor>());
        Call(parser, "SetUpRawData", 1);
        Call(parser, "parseSpectrum", ms2);
        Call(parser, "FinalizeRawData", null);
        var spectra = ((MzMLSession.ChannelRecord)session.GetChannelSettings(RawMSData.MsChannel)).Details;
        Assert.Equal(445.12, spectra[1].GetOptionalOffset());
    }

    [Fact]
    public void ProfileIsCentroidedAndMsnIsOnlyCountedWhenOnlyMs1IsKept()
    {
        double[] mz = Enumerable.Range(0, 9).Select(i => 500 + i * 0.01).ToArray();
        double[] intensity = { 0, 1, 4, 9, 16, 9, 4, 1, 0 };
        // Spectrum 1 is MSn and is dropped under KeepOnlyMs1Spectra. Spectrum 2 is a profile MS1
        // that is centroided.
        var (session, parser, _) = Parser(Options(keepOnlyMs1: true));
        Call(parser, "SetUpRawData", 2);
        Call(parser, "parseSpectrum", Spectrum("1", 2, false, 0.1, new[] { 1.0 }, new[] { 1.0 }, false, false));
        Call(parser, "parseSpectrum", Spectrum("2", 1, true, 0.2, mz, intensity, true, false));
        Call(parser, "FinalizeRawData", null);

        var spectrum = Assert.Single(((MzMLSession.ChannelRecord)session.GetChannelSettings(RawMSData.MsChannel)).Details);
        // Only the kept MS1 remains, and its key is 1 even though it was the second spectrum
        // parsed.
        Assert.Equal(1u, spectrum.Key);
        // The dropped MSn spectrum is still counted: the count is 2.
        Assert.Equal(2, session.GetScanSettings(1).GetCount());
        var written = spectrum.Value.ToSpectrum(AlroliaDetectorTypes.MS);
        Assert.True(written.IsCentroid);
        Assert.Equal(500.04, Assert.Single(written.Mz), 6);
        // KeepProfileSpectra is off, so no profile points are kept.
        Assert.Null(spectrum.Value.ProfileX);
    }

    [Fact]
    public void DecodingReadsIntegersAndRejectsBadArrays()
    {
        var ints = new BinaryDataArray();
        ints.AddCVParam(CVID.MS_32_bit_integer, string.Empty, CVID.CVID_Unknown);
        // With a 32-bit integer term and no float term, eight bytes decode to the ints 7 and −2.
        Assert.Equal(new[] { 7, -2 }, BinaryDataHandler.Decode(ints, Convert.ToBase64String(BitConverter.GetBytes(7).Concat(BitConverter.GetBytes(-2)).ToArray()), 2));

        var floats = Array(CVID.MS_m_z_array, new[] { 1.0, 2.0 }, true, false);
        // Invalid base64 text raises FormatException.
        Assert.Throws<FormatException>(() => BinaryDataHandler.Decode(floats, "not base64!", 0));
        var numpress = new BinaryDataArray();
        numpress.AddCVParam(CVID.MS_64_bit_float, string.Empty, CVID.CVID_Unknown);
        numpress.AddCVParam(CVID.MS_MS_Numpress_linear_prediction_compression, string.Empty, CVID.CVID_Unknown);
        // Fourteen zero bytes under the Numpress linear term are rejected with
        // InvalidDataException.
        Assert.Throws<InvalidDataException>(() => BinaryDataHandler.Decode(numpress, Convert.ToBase64String(new byte[14]), 0));
    }
}
