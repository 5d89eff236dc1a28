/*
 * Turns a filled DocumentWriter into calls on the HmdFileWriter: a BeginMeasurement and
 * EndMeasurement pair for each ended section, then Complete once. Within each measurement it
 * writes the ended scans that hold data, each as one main spectrum plus extra "Profile" spectra.
 */
using System;
using System.Globalization;
using System.Linq;
using Telrarel.ALROLIA.Common;
using Telrarel.Hive.Converter;

/// <summary>
/// Hands a finished document to the Hive writer: each section as a measurement, with the scans of
/// the spectrum groups as its spectra (a separate profile as a second function).
/// </summary>
internal static class HiveOutput
{
    internal static void Write(DocumentWriter document, HmdFileWriter writer)
    {
        // Sections follow creation order; a section without WriteEnd writes nothing.
        foreach (var section in document.Sections.Where(x => x.Ended))
        {
            var measurement = new HmdMeasurement();
            foreach (var pair in section.Attributes)
            {
                // A manufacturer or DateTime value fills its field, the last one winning if
                // several; any other value becomes an invariant-culture string property, e.g. int
                // 1 becomes "1".
                if (pair.Value is AlroliaInstrumentManufacturers manufacturer)
                {
                    measurement.Manufacturer = manufacturer;
                }
                else if (pair.Value is DateTime time)
                {
                    measurement.StartTime = time;
                }
                else
                {
                    measurement.Properties[pair.Key] = Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
                }
            }
            writer.BeginMeasurement(measurement);
            // Groups are not tied to a section, so with two ended sections each measurement
            // receives the scans of every ended group.
            foreach (var group in document.Groups.Where(x => x.Ended))
            {
                // A scan with no data entry is dropped.
                foreach (var scan in group.Scans.Where(x => x.Ended && x.Data.Count > 0))
                {
                    var spectrum = new HmdSpectrum
                    {
                        MsLevel = scan.GetMSStage(),
                        Polarity = scan.Polarity,
                        RetentionTime = scan.RetentionTime,
                        PrecursorMz = scan.PrecursorMz,
                        IsCentroid = scan.Data[0].Line,
                        Mz = scan.Data[0].Mz,
                        Intensity = scan.Data[0].Intensity,
                    };
                    writer.WriteSpectrum(spectrum);
                    // The profile node, or the further data sets the importer wrote, beside the spectrum.
                    foreach (var profile in scan.Profile.HasValue ? new[] { scan.Profile.Value } : scan.Data.Skip(1).Select(x => (x.Mz, x.Intensity)))
                    {
                        // Extra spectra copy level, polarity, time and precursor from the main
                        // spectrum; e.g. a scan with line data and a Profile gives two spectra.
                        writer.WriteSpectrum(new HmdSpectrum
                        {
                            Function = "Profile", MsLevel = spectrum.MsLevel, Polarity = spectrum.Polarity, RetentionTime = spectrum.RetentionTime,
                            PrecursorMz = spectrum.PrecursorMz, Mz = profile.Mz, Intensity = profile.Intensity,
                        });
                    }
                }
            }
            writer.EndMeasurement();
        }
        // Reached also when no section ended, so Complete follows zero measurements.
        writer.Complete();
    }
}
