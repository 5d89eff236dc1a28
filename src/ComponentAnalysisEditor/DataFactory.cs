/*
 * Maps file extensions to readers that turn chromatogram files into Sample objects, and to a
 * reader and a writer that move integration results between loaded samples and a spreadsheet.
 * Callers register implementations on the shared DataFactory instance. ReadSample, ReadArea and
 * WriteArea then look up the implementation by the path's extension, ignoring case. Each
 * chromatogram reader builds (name, Q1, Q3, points) tuples and hands them to ToCompoundData, which
 * numbers the compounds by position. Registration must come before any read or write: an
 * unregistered extension gives null, gives false, or writes nothing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Arction.Wpf.Charting;
using Shimadzu.LabSolutions.IO.Data;
using Shimadzu.LabSolutions.IO.Generic;
using SpreadsheetGear;
using Telrarel.Hive;
using Telrarel.Hive.DataAccess;
using Telrarel.Hive.DataAccess.Quan;

namespace ComponentAnalysisEditor
{
    /// <summary>
    /// DataFactory.ReadSample catches everything a Read call throws, so an implementation may throw
    /// on a bad file as well as return null.
    /// </summary>
    interface IDataReader
    {
        /// <summary>
        /// Returns null when the file cannot be read.
        /// </summary>
        Sample Read(string path);
    }

    /// <summary>
    /// Implementations update the samples they are given in place rather than creating new ones;
    /// DataFactory.ReadArea returns their result unchanged.
    /// </summary>
    interface IAreaReader
    {
        bool Read(List<Sample> samples, string path);
    }

    /// <summary>
    /// DataFactory does not catch exceptions from Write, so a failing writer's error reaches the
    /// caller, unlike ReadSample.
    /// </summary>
    interface IAreaWriter
    {
        void Write(List<Sample> samples, string path);
    }

    /// <summary>
    /// Picks the reader or writer registered for a file's extension.
    /// </summary>
    class DataFactory
    {
        /// <summary>
        /// Created on the first access to Instance and reused after that, so every registration
        /// made through it is seen by all later reads and writes.
        /// </summary>
        private static DataFactory instance;
        public static DataFactory Instance => instance ?? (instance = new DataFactory());

        /// <summary>
        /// Keys are extensions as Path.GetExtension returns them, with the leading dot, e.g.
        /// ".txt"; the ordinal ignore-case comparer makes "DATA.TXT" find the same reader as
        /// "data.txt".
        /// </summary>
        private readonly Dictionary<string, IDataReader> dataReaders = new Dictionary<string, IDataReader>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, IAreaReader> areaReaders = new Dictionary<string, IAreaReader>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, IAreaWriter> areaWriters = new Dictionary<string, IAreaWriter>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Private, so Instance is the only way to reach the factory and its registrations.
        /// </summary>
        private DataFactory()
        {
        }

        /// <summary>
        /// The indexer assigns, so registering an extension a second time replaces the earlier
        /// entry instead of throwing.
        /// </summary>
        public void RegisterDataReader(string extension, IDataReader reader) => dataReaders[extension] = reader;
        public void RegisterAreaReader(string extension, IAreaReader reader) => areaReaders[extension] = reader;
        public void RegisterAreaWriter(string extension, IAreaWriter writer) => areaWriters[extension] = writer;

        /// <summary>
        /// The sample's compound map is built, so GetCompoundData works at once. A file of no
        /// registered kind, or one its reader cannot read, gives null.
        /// </summary>
        public Sample ReadSample(string path)
        {
            // An extension with no registered reader returns null before the file is touched.
            if (!dataReaders.TryGetValue(Path.GetExtension(path), out var reader))
            {
                return null;
            }
            Sample sample;
            // Any exception from the reader, such as a parse or I/O failure, becomes null, so the
            // caller sees one failure signal for an unreadable file and a rejected one.
            try
            {
                sample = reader.Read(path);
            }
            catch (Exception)
            {
                return null;
            }
            // A null sample skips the map build and is returned as null.
            sample?.UpdateMap();
            return sample;
        }

        public bool ReadArea(ref List<Sample> samples, string path)
        {
            // The && short-circuits, so the reader runs only when one is registered; the list
            // reference is passed on unchanged and its samples are updated in place, and reader
            // exceptions are not caught.
            return areaReaders.TryGetValue(Path.GetExtension(path), out var reader) && reader.Read(samples, path);
        }

        public void WriteArea(List<Sample> samples, string path)
        {
            // An unregistered extension writes nothing and gives the caller no sign of it.
            if (areaWriters.TryGetValue(Path.GetExtension(path), out var writer))
            {
                writer.Write(samples, path);
            }
        }

        /// <summary>
        /// The compounds in their order: each id is its position.
        /// </summary>
        internal static List<CompoundData> ToCompoundData(IEnumerable<(string name, string q1, string q3, SeriesPoint[] points)> series)
        {
            // A null Q1 or Q3 becomes an empty string; e.g. tuples for A, B and C give compounds
            // with ids 0, 1 and 2, matching the positions GetCompoundData is later called with.
            return series.Select((s, i) => new CompoundData(new Compound(s.name, i)) { Q1 = s.q1 ?? "", Q3 = s.q3 ?? "", SeriesPoints = s.points }).ToList();
        }
    }

    /// <summary>
    /// Reads the chromatogram text that DropMS writes: an "id: NAME##Q1=.. Q3=.." line per
    /// compound, followed by a time and an intensity "binary: [n] v1 v2 ..." line.
    /// </summary>
    class SimpleDataReader : IDataReader
    {
        public Sample Read(string path)
        {
            // One tuple is added per compound once both its time and intensity lines have been
            // read.
            var series = new List<(string, string, string, SeriesPoint[])>();
            // State carried from line to line: the current compound's header fields and, after its
            // first binary line, its time values.
            string name = null, q1 = null, q3 = null;
            double[] times = null;
            // Lines are read one at a time, so the whole file is not held in memory.
            foreach (var raw in File.ReadLines(path))
            {
                var line = raw.Trim();
                if (line.StartsWith("id:"))
                {
                    // e.g. "id: ABC##Q1=100.1 Q3=50.2" gives name "ABC", q1 "100.1" and q3 "50.2";
                    // a header without "##" leaves q1 and q3 null.
                    var id = line.Substring(3).Trim();
                    // The count of 2 splits at the first "##" only, so any later "##" stays in the
                    // field text.
                    var parts = id.Split(new[] { "##" }, 2, StringSplitOptions.None);
                    name = parts[0];
                    var fields = parts.Length > 1 ? parts[1].Split(' ') : new string[0];
                    q1 = fields.FirstOrDefault(f => f.StartsWith("Q1="))?.Substring(3);
                    q3 = fields.FirstOrDefault(f => f.StartsWith("Q3="))?.Substring(3);
                    // Clearing times makes the next binary line count as this compound's time
                    // axis.
                    times = null;
                }
                else if (line.StartsWith("binary:") && name != null)
                {
                    // Values start after the ']' that closes the count; the numbers are parsed
                    // with the current culture, so the file's decimal separator has to match the
                    // user's locale.
                    var values = line.Substring(line.IndexOf(']') + 1).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(v => double.Parse(v, CultureInfo.CurrentCulture)).ToArray();
                    // The first binary line after a header is the time axis and the second the
                    // intensities.
                    if (times == null)
                    {
                        times = values;
                        continue;
                    }
                    // Zip stops at the shorter array, e.g. 100 times and 98 intensities give 98
                    // points.
                    series.Add((name, q1, q3, times.Zip(values, (x, y) => new SeriesPoint(x, y)).ToArray()));
                    // Clearing name makes every further binary line be ignored until the next id
                    // line.
                    name = null;
                }
            }
            // The sample takes the file name without its extension; a file with no complete
            // compound gives null, which ReadSample passes on.
            return series.Count == 0 ? null : new Sample(Path.GetFileNameWithoutExtension(path), DataFactory.ToCompoundData(series));
        }
    }

    /// <summary>
    /// Reads the MRM (quan) chromatograms of the first measurement of a Hive file.
    /// </summary>
    class HiveDataReader : IDataReader
    {
        public Sample Read(string path)
        {
            // ToCompoundData turns the lazy query below into a list with ToList while the file is
            // still open inside this using block.
            using (var hiveFile = new HiveFile(path))
            {
                if (hiveFile.MeasurementCollection.Count == 0)
                {
                    return null;
                }
                var measurement = hiveFile.MeasurementCollection[0];
                var series = measurement.QuanAnalysisCollection.Select(a => (a.CompoundName, a.Q1.ToString(), a.Q3.ToString(),
                    a.ChromatogramPointCollection.Select(p => new SeriesPoint(p.RetentionTime, p.Intensity)).ToArray()));
                // Falls back to the file name when the measurement has no sample name; unlike the
                // other two readers, an empty analysis list still gives a Sample, one with no
                // compounds.
                return new Sample(measurement.SampleName ?? Path.GetFileNameWithoutExtension(path), DataFactory.ToCompoundData(series));
            }
        }
    }

    /// <summary>
    /// Reads the detector chromatograms of a LabSolutions data file: each PDA extraction
    /// wavelength, then each LSS parameter channel (times in ms, shown in minutes).
    /// </summary>
    class LcdDataReader : IDataReader
    {
        public Sample Read(string path)
        {
            var lss = new DataObject(path).LSSData;
            var series = new List<(string, string, string, SeriesPoint[])>();
            // A failed call or a missing table skips the PDA part without failing the read, so a
            // file with only LSS channels still loads.
            if (lss.PDAParam.GetWholeMultiCRTable(out var table) == IoModuleResult.Success && table?.Table != null)
            {
                foreach (var row in table.Table)
                {
                    // Each table row supplies the wavelength and bandwidth of one extraction; rows
                    // whose chromatogram cannot be extracted are skipped.
                    if (lss.PDAChromatogram.GetPDAChromatogramAdvanced(out var chromatogram, row.Derivative.c_wave, row.Derivative.bandwidth, false) == IoModuleResult.Success)
                    {
                        // The label divides c_wave by 100, e.g. 25400 gives "PDA 254 nm"; PDA and
                        // LSS traces have empty Q1 and Q3.
                        series.Add(($"PDA {row.Derivative.c_wave / 100.0} nm", "", "", ToPoints(chromatogram)));
                    }
                }
            }
            if (lss.LSSDetChInfo.GetChromatogramParameterIDList(out var ids) == IoModuleResult.Success)
            {
                foreach (var id in ids)
                {
                    if (lss.LSSChromatogram.GetLSSChromatogramFromParameterIDAdvanced(out var chromatogram, id, false) == IoModuleResult.Success)
                    {
                        // LSS channels are named by their DataName and come after every PDA trace,
                        // so their ids follow the PDA ids.
                        series.Add((id.DataName, "", "", ToPoints(chromatogram)));
                    }
                }
            }
            return series.Count == 0 ? null : new Sample(Path.GetFileNameWithoutExtension(path), DataFactory.ToCompoundData(series));
        }

        private static SeriesPoint[] ToPoints(Shimadzu.LabSolutions.IO.Generic.LSSChromatogramObject chromatogram)
        {
            // Point i lies at (StartRT + i × Interval) / 60000, e.g. StartRT 0, Interval 500 and i
            // 120 give 60000 / 60000 = 1.0; its intensity is the raw value times
            // IntensityMultiplier.
            return chromatogram.ChromList.Select((y, i) => new SeriesPoint((chromatogram.StartRT + i * chromatogram.Interval) / 60000.0, y * chromatogram.IntensityMultiplier)).ToArray();
        }
    }

    /// <summary>
    /// The area sheet: a header row, then one row per sample and compound with the sample name,
    /// compound id and name, integration window and area.
    /// </summary>
    class SimpleAreaWriter : IAreaWriter
    {
        public void Write(List<Sample> samples, string path)
        {
            // A new workbook is built for each export, so the file holds only the samples passed
            // in this call.
            var workbook = Factory.GetWorkbook();
            var cells = workbook.Worksheets["Area"].Cells;
            var header = new[] { "Sample", "Id", "Compound", "From", "To", "Area" };
            for (int c = 0; c < header.Length; c++) cells[0, c].Value = header[c];
            // Row 0 holds the header, so data starts at row 1, the same row SimpleAreaReader
            // starts from.
            int row = 1;
            foreach (var sample in samples)
            {
                foreach (var data in sample.Data)
                {
                    cells[row, 0].Value = sample.Name;
                    // The id is the compound's position from ToCompoundData, which
                    // SimpleAreaReader uses to find the compound again.
                    cells[row, 1].Value = data.Compound.Id;
                    cells[row, 2].Value = data.Compound.Name;
                    cells[row, 3].Value = data.TimeFrom;
                    cells[row, 4].Value = data.TimeTo;
                    cells[row, 5].Value = data.Integral;
                    row++;
                }
            }
            // Saved in the xlsx format whatever extension the chosen path has.
            workbook.SaveAs(path, FileFormat.OpenXMLWorkbook);
        }
    }

    /// <summary>
    /// Reads the area sheet back into the loaded samples of the same name; false when the file
    /// holds no row for any of them.
    /// </summary>
    class SimpleAreaReader : IAreaReader
    {
        public bool Read(List<Sample> samples, string path)
        {
            // The workbook set uses the current culture, and the cell texts below are parsed under
            // it as well.
            var cells = Factory.GetWorkbookSet(CultureInfo.CurrentCulture).Workbooks.Open(path).Worksheets["Area"].Cells;
            bool found = false;
            // Reading stops at the first row whose sample-name cell is empty, so a blank row ends
            // the import even if rows follow it.
            for (int row = 1; cells[row, 0].Value != null; row++)
            {
                // A row is matched by an exact, case-sensitive sample name and then by compound
                // id; a row for a sample that is not loaded is skipped.
                var data = samples.FirstOrDefault(s => s.Name == cells[row, 0].Text)?.GetCompoundData(int.Parse(cells[row, 1].Text));
                if (data == null) continue;
                // Only the window and the area are restored; RT, baseline, status and the other
                // computed fields keep their current values.
                data.TimeFrom = double.Parse(cells[row, 3].Text);
                data.TimeTo = double.Parse(cells[row, 4].Text);
                data.Integral = double.Parse(cells[row, 5].Text);
                // One matched row is enough for true, even when other rows were skipped.
                found = true;
            }
            return found;
        }
    }
}
