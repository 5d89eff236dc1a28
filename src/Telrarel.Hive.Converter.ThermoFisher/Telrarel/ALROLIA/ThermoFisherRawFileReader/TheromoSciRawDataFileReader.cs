/*
 * Reads a Thermo raw file and writes its contents to the Hive writer in four steps. Import opens
 * the file and selects MS device 1. It then parses the SRM table out of the first instrument
 * method with ReadSrmTable and starts a measurement. Next it walks every scan from first to last.
 * SRM scans are split by ReadTransitions into per-transition traces that pile up in memory, and
 * all other scans are written at once as spectra. The traces are written as chromatograms only
 * after the loop, and EndMeasurement closes the measurement last, so spectra always come before
 * chromatograms.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Telrarel.ALROLIA.Common;
using Telrarel.Hive.Converter;
using ThermoFisher.CommonCore.Data.Business;
using ThermoFisher.CommonCore.Data.FilterEnums;
using ThermoFisher.CommonCore.Data.Interfaces;
using ThermoFisher.CommonCore.RawFileReader;

namespace Telrarel.ALROLIA.ThermoFisherRawFileReader
{
    /// <summary>
    /// Reads a Thermo raw file through RawFileReader into the Hive writer: one measurement with the
    /// full-scan and MSn spectra, and one SRM chromatogram per Q1/Q3 transition of the SRM scans,
    /// named from the SRM table of the instrument method.
    /// </summary>
    internal sealed class TheromoSciRawDataFileReader : IDisposable
    {
        /// <summary>
        /// m/z tolerance when a measured transition is matched to a method-table row.
        /// </summary>
        private const double TransitionTolerance = 0.01;

        /// <summary>
        /// Supplies the options, cancellation, progress and message result. The writer is not
        /// disposed here; its caller owns it.
        /// </summary>
        private readonly HmdFileWriter _writer;

        internal TheromoSciRawDataFileReader(HmdFileWriter writer)
        {
            _writer = writer;
        }

        internal void Import(string path)
        {
            // The using block releases the raw file even when cancellation or a
            // RawDataAccessException leaves Import early.
            using (IRawDataPlus raw = RawFileReaderAdapter.FileFactory(path))
            {
                if (raw.IsError)
                {
                    throw new RawDataAccessException(MessageStore.ALROLIA061003);
                }

                // Scan queries below read from the selected device, so this must come before the
                // loop.
                raw.SelectInstrument(Device.MS, 1);
                RawDataConversionOptionsAbs options = _writer.Options;
                // Flags are tested as bit masks. For example, Qual|Quan with the SRM quan flag set
                // turns on both spectra and SRM traces.
                bool wantSpectra = (options.DesiredAnalysisType & AlroliaAnalysisTypes.Qual) != 0;
                bool wantSrm = (options.DesiredAnalysisType & AlroliaAnalysisTypes.Quan) != 0
                               && (options.DesiredQuanAnalysisType & AlroliaQuanAnalysisTypes.SRM) != 0;
                // With no instrument method the table is empty, so every chromatogram falls back
                // to its key's text as its name.
                List<SrmMethodTableEntry> srmTable = raw.InstrumentMethodsCount > 0 ? ReadSrmTable(raw.GetInstrumentMethod(0)) : new List<SrmMethodTableEntry>();

                _writer.BeginMeasurement(new HmdMeasurement
                {
                    Name = Path.GetFileNameWithoutExtension(path),
                    SampleName = raw.SampleInformation.SampleName,
                    StartTime = raw.CreationDate,
                    Manufacturer = AlroliaInstrumentManufacturers.ThermoFisher,
                });

                // The tuple is a copy when fetched, but its lists are shared references, so the
                // Adds below update the stored trace. The polarity comes from the scan that first
                // created the trace.
                var traces = new Dictionary<Q1Q3Pair, (AlroliaPolarityTypes Polarity, List<float> Times, List<float> Intensities)>();
                int first = raw.RunHeaderEx.FirstSpectrum, last = raw.RunHeaderEx.LastSpectrum;
                int written = 0, lastMs1 = -1;
                // If the first scan number is below 1 the condition fails at once and no scans are
                // read.
                for (int scan = first; scan >= 1 && scan <= last; scan++)
                {
                    _writer.ThrowIfCancellationRequested();
                    IScanEvent scanEvent = raw.GetScanEventForScanNumber(scan);
                    double time = raw.RetentionTimeFromScanNumber(scan);
                    AlroliaPolarityTypes polarity = scanEvent.Polarity == PolarityType.Positive ? AlroliaPolarityTypes.Positive
                        : scanEvent.Polarity == PolarityType.Negative ? AlroliaPolarityTypes.Negative : AlroliaPolarityTypes.NA;
                    ScanStatistics stats = raw.GetScanStatsForScanNumber(scan);

                    // SRM scans never become spectra, even when SRM traces are not wanted.
                    if (scanEvent.ScanMode == ScanModeType.Srm)
                    {
                        if (wantSrm)
                        {
                            SegmentedScan points = raw.GetSegmentedScanFromScanNumber(scan, stats);
                            foreach (Q1Q3FromScanEventTextInfo transition in ReadTransitions(scanEvent.ToString(), scan))
                            {
                                var key = new Q1Q3Pair();
                                key.SetQ1(transition.Q1);
                                key.SetQ3(transition.Q3);
                                if (!traces.TryGetValue(key, out var trace))
                                {
                                    traces[key] = trace = (polarity, new List<float>(), new List<float>());
                                }
                                trace.Times.Add((float)time);
                                // Sums the intensities of points whose position lies inside the
                                // inclusive Q3 range. For a range 300.15–300.25 with points at
                                // 300.10 (5), 300.20 (7) and 300.25 (3), the sum is 10. If no
                                // point falls in the range, the value is 0.
                                trace.Intensities.Add((float)Enumerable.Range(0, points.Positions.Length)
                                    .Where(i => points.Positions[i] >= transition.Q3Lo && points.Positions[i] <= transition.Q3Hi)
                                    .Sum(i => points.Intensities[i]));
                            }
                        }
                        continue;
                    }

                    // MSOrder is used directly as the MS level. With KeepOnlyMs1Spectra set, every
                    // level above 1 is skipped.
                    int level = (int)scanEvent.MSOrder;
                    if (!wantSpectra || (options.KeepOnlyMs1Spectra && level > 1))
                    {
                        continue;
                    }

                    bool centroid = stats.IsCentroidScan;
                    double[] masses, intensities;
                    // The centroid stream is fetched only for a profile scan whose profile is not
                    // being kept. If the stream is empty, the profile points are written and
                    // centroid stays false.
                    CentroidStream centroids = centroid || options.KeepProfileSpectra ? null : raw.GetCentroidStream(scan, false);
                    if (centroids != null && centroids.Length > 0)
                    {
                        // A profile scan with a centroid stream is written centroided unless profiles are kept.
                        masses = centroids.Masses;
                        intensities = centroids.Intensities;
                        centroid = true;
                    }
                    else
                    {
                        SegmentedScan points = raw.GetSegmentedScanFromScanNumber(scan, stats);
                        masses = points.Positions;
                        intensities = points.Intensities;
                    }

                    // Only the first reaction of an MSn scan supplies its precursor m/z and
                    // collision energy.
                    IReaction reaction = level > 1 && scanEvent.MassCount > 0 ? scanEvent.GetReaction(0) : null;
                    _writer.WriteSpectrum(new HmdSpectrum
                    {
                        MsLevel = level,
                        Polarity = polarity,
                        RetentionTime = time,
                        IsCentroid = centroid,
                        Mz = masses,
                        Intensity = intensities,
                        PrecursorMz = reaction?.PrecursorMass,
                        CollisionEnergy = reaction?.CollisionEnergy,
                        ParentScanIndex = level > 1 && lastMs1 >= 0 ? lastMs1 : null,
                        ScanType = scanEvent.ToString(),
                    });
                    // The parent index counts written spectra, not scan numbers. With written
                    // spectra MS1, MS2, MS2, MS1, MS2, the MS2s at 1 and 2 point to 0 and the one
                    // at 4 points to 3. An MSn spectrum written before any MS1 gets null.
                    if (level == 1)
                    {
                        lastMs1 = written;
                    }
                    // Incremented after lastMs1 is assigned, so lastMs1 holds the index of the
                    // spectrum just written.
                    written++;
                    // Progress is the fraction of the scan range passed. For first=1, last=200 and
                    // scan=50 it is 0.25. It is reported only after a written spectrum, never for
                    // SRM or skipped scans.
                    _writer.ReportProgress((float)(scan - first + 1) / (last - first + 1));
                }

                foreach (var trace in traces)
                {
                    // Takes the first table row whose Q1 and Q3 are both within 0.01 of the trace.
                    // Without a match, the collision energy stays null.
                    SrmMethodTableEntry entry = srmTable.FirstOrDefault(e => Math.Abs(e.Q1 - trace.Key.Q1) <= TransitionTolerance && Math.Abs(e.Q3 - trace.Key.Q3) <= TransitionTolerance);
                    _writer.WriteChromatogram(new HmdChromatogram
                    {
                        Name = entry?.Name ?? trace.Key.ToString(),
                        QuanType = AlroliaQuanAnalysisTypes.SRM,
                        Polarity = trace.Value.Polarity,
                        PrecursorMz = trace.Key.Q1,
                        ProductMz = trace.Key.Q3,
                        CollisionEnergy = entry?.CE,
                        Times = trace.Value.Times.ToArray(),
                        Intensities = trace.Value.Intensities.ToArray(),
                    });
                }

                // This check runs after the chromatograms are written. When it throws,
                // EndMeasurement is not reached.
                if (written == 0 && traces.Count == 0)
                {
                    throw new RawDataAccessException(MessageStore.ALROLIA061007);
                }

                _writer.EndMeasurement();
            }
        }

        /// <summary>
        /// The SRM table of the method text: a tab-separated header row holding the precursor column,
        /// then one row a transition up to the first blank line. A malformed row is reported in the
        /// result (its own message code) and left out.
        /// </summary>
        internal List<SrmMethodTableEntry> ReadSrmTable(string methodText)
        {
            var entries = new List<SrmMethodTableEntry>();
            // Splits on LF and strips a trailing CR, so both line-ending styles parse. A null text
            // gives no rows.
            string[] lines = (methodText ?? string.Empty).Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
            // The header row is the first line with one tab-separated cell exactly equal to the
            // precursor column name.
            int headerRow = Array.FindIndex(lines, l => l.Split('\t').Contains(RawFileUtility.DATA_HEADER_PRECURSOR_MASS));
            if (headerRow < 0)
            {
                return entries;
            }

            string[] headers = lines[headerRow].Split('\t');
            // Data rows stop at the first empty or whitespace-only line.
            foreach (string line in lines.Skip(headerRow + 1).TakeWhile(l => !string.IsNullOrWhiteSpace(l)))
            {
                string[] columns = line.Split('\t');
                try
                {
                    // A row with fewer cells than the header is reported rather than parsed. A
                    // RawDataAccessException from the entry constructor is handled the same way;
                    // other exceptions propagate.
                    if (columns.Length < headers.Length)
                    {
                        throw new RawDataAccessException(MessageStore.ALROLIA561016);
                    }
                    entries.Add(new SrmMethodTableEntry(columns, headers));
                }
                catch (RawDataAccessException ex)
                {
                    // Reports the problem and keeps parsing the remaining rows.
                    _writer.Result.SendMessage(ex.MessageSource, ex.Message);
                }
            }
            return entries;
        }

        /// <summary>
        /// The transitions of an SRM scan filter such as "TSQ + c ESI SRM ms2 445.100 [300.150-300.250, 310.100-310.200]":
        /// the precursor before the brackets, one Q3 range each.
        /// </summary>
        internal static IEnumerable<Q1Q3FromScanEventTextInfo> ReadTransitions(string filter, int scanNumber)
        {
            // Finds the first number that is directly followed by a bracketed list, which is the
            // precursor.
            Match match = Regex.Match(filter ?? string.Empty, @"(\d+(?:\.\d+)?)\s*\[([^\]]*)\]");
            if (!match.Success)
            {
                // A filter without that pattern yields no transitions. The method is an iterator,
                // so it parses only when enumerated.
                yield break;
            }

            // Invariant culture keeps '.' as the decimal point whatever the machine's locale.
            double q1 = double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
            foreach (Match range in Regex.Matches(match.Groups[2].Value, @"(\d+(?:\.\d+)?)\s*-\s*(\d+(?:\.\d+)?)"))
            {
                var transition = new Q1Q3FromScanEventTextInfo();
                double lo = double.Parse(range.Groups[1].Value, CultureInfo.InvariantCulture);
                double hi = double.Parse(range.Groups[2].Value, CultureInfo.InvariantCulture);
                transition.SetQ1(q1);
                // Q3 is the range midpoint rounded to 6 places, so 300.150–300.250 gives 300.2.
                transition.SetQ3(Math.Round((lo + hi) / 2, 6));
                transition.SetQ3Low(lo);
                transition.SetQ3High(hi);
                transition.SetScanNumber(scanNumber);
                yield return transition;
            }
        }

        /// <summary>
        /// Holds nothing to release, since the raw file is disposed inside Import.
        /// </summary>
        public void Dispose() { }
    }
}
