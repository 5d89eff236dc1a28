/*
 * Writes single BRANOTOR functions into the Hive document: MS scan functions become spectra with
 * one timepoint per scan, MRM functions become a chromatogram of their total ion trace, and the
 * sample gets its function count. Each writer takes the next number from the counter passed by
 * reference, so numbering runs on across all output kinds of one measurement.
 */
using System;
using System.Globalization;
using System.Linq;
using Telrarel.ALROLIA.Common;
using Telrarel.ALROLIA.Common.Hive;
using Telrarel.BRANOTOR;

/// <summary>The function writers of the importer: MS spectra, MRM chromatograms and the general info.</summary>
internal sealed partial class AlroliaFileImporter
{
    private void AddInfoMassSpectrum(BRANOTOR_FunctionElem rfunc, ref int counter)
    {
        var n = ++counter;
        var spectra = Hive.AddSpectrum(n);

        spectra.BeginRecord();

        var data = rfunc.RetrieveRange_Raw(false);

        spectra.RtRange = data.Summary.RTrange.ToValueRange();
        spectra.Detector = AlroliaDetectorTypes.MS;
        spectra.SetIfNotNull(TcChromDataKeys.Description, rfunc.Description);
        spectra.EntrySize = (uint)data.NumScan;
        spectra.Commit();

        for (int i = 0; i < data.NumScan; i++)
        {
            var scan = data.Scan[i];
            var time = spectra.AddTimepoint((uint)(i + 1));

            time.BeginRecord();
            time.Nr = scan.ScanNum;
            time.Rt = scan.RTmin;
            time.MsLevel = (int)scan.MsLevel;
            time.Polarity = scan.Polarity.ParsePolarityChar();
            // The final argument is true here, while the analog spectrum writer passes false for
            // the same call.
            time.SetMzIntensityValues(Array.ConvertAll(scan.Spect, t => t.Mz), Array.ConvertAll(scan.Spect, t => t.SigInt), true);
            time.EndRecord();
        }

        spectra.EndRecord();
    }

    private void AddInfoMultiChromatogram(BRANOTOR_FunctionElem rfunc, ref int counter)
    {
        var n = ++counter;
        var chrom = Hive.AddMs3dData(n);

        chrom.BeginRecord();

        var data = rfunc.RetrieveRange_Raw(false);
        // Detector and quan type come from the function itself, unlike the spectrum writer, which
        // always sets MS.
        var (detectorType, quanType) = rfunc.GetDetectorAndQuanTypes();

        chrom.Detector = detectorType;
        chrom.QuanType = quanType;
        chrom.RtRange = data.Summary.RTrange.ToValueRange();
        chrom.SetIfNotNull(TcChromDataKeys.Description, rfunc.Description);
        chrom.SetIfNotNull(TcChromDataKeys.Q1, rfunc.MRMTransitionQ1);
        chrom.SetIfNotNull(TcChromDataKeys.Q3, rfunc.MRMTransitionQ3);
        chrom.Commit();

        // An MRM function is stored as its total ion trace.
        var points = data.TotalIon.ToChromaPoints().ToArray();
        chrom.AddPeaks(Array.ConvertAll(points, t => t.Time), Array.ConvertAll(points, t => t.Value));

        chrom.EndRecord();
    }

    private void AddGeneralInfo(Sample sample)
    {
        // Sample numbers start at 1, so Number - 1 picks the matching measurement; invariant
        // culture keeps the count text independent of locale.
        sample.SetIfNotNull(SampleDataKeys.FunctionCount, _branotor.Measurements[sample.Number - 1].Functions.Count.ToString(CultureInfo.InvariantCulture));
    }
}
