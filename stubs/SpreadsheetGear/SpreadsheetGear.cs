// Stand-in for SpreadsheetGear 2017 (SpreadsheetGear2017.Windows.WPF and its core): a spreadsheet engine
// and its view control are not rebuilt. Cells hold the values written to them (formulas are kept as
// text, not evaluated); a sheet is made on first use of its name; a workbook is saved to and opened
// from a plain tab-separated text of its own (sheet lines "#name", cell lines "row<TAB>col<TAB>text").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Controls;

namespace SpreadsheetGear
{
    public enum FileFormat { OpenXMLWorkbook, Excel8, CSV }
    public enum SortOrientation { Rows, Columns }
    public enum SortOrder { Ascending, Descending }
    public enum SortDataOption { Normal, TextAsNumbers }
    public enum DataBarBorderType { None, Solid }
    public enum ConditionValueTypes { Number, LowestValue, HighestValue }

    public struct Color
    {
        public byte R, G, B;
        public static Color FromArgb(int r, int g, int b) => new Color { R = (byte)r, G = (byte)g, B = (byte)b };
    }

    public class SortKey
    {
        public SortKey(int key, SortOrder order, SortDataOption option) { Key = key; Order = order; Option = option; }
        public int Key { get; }
        public SortOrder Order { get; }
        public SortDataOption Option { get; }
    }

    public static class Factory
    {
        /// <summary>
        /// The culture argument is ignored here, while SpreadsheetGear uses it for parsing and
        /// formatting in the workbook set.
        /// </summary>
        public static IWorkbookSet GetWorkbookSet(CultureInfo culture) => new WorkbookSet();
        public static IWorkbook GetWorkbook() { var book = new Workbook("Book1"); _ = book.Worksheets["Sheet1"]; return book; }
    }

    public interface IWorkbookSet { IWorkbooks Workbooks { get; } }
    public interface IWorkbooks { IWorkbook Open(string path); IWorkbook Add(); }
    public interface IWorkbook
    {
        string Name { get; }
        IWorksheets Worksheets { get; }
        void SaveAs(string path, FileFormat format);
    }
    public interface IWorksheets
    {
        IWorksheet this[string name] { get; }
        IWorksheet this[int index] { get; }
        int Count { get; }
    }
    public interface IWorksheet
    {
        string Name { get; }
        IRange Cells { get; }
        IWorksheetWindowInfo WindowInfo { get; }
    }
    public interface IWorksheetWindowInfo
    {
        int ScrollRow { get; set; }
        int ScrollColumn { get; set; }
        int SplitRows { get; set; }
        int SplitColumns { get; set; }
        bool FreezePanes { get; set; }
    }
    public interface IInterior { Color Color { get; set; } }
    public interface IRange
    {
        IRange this[int row, int column] { get; }
        IRange this[int row1, int column1, int row2, int column2] { get; }
        IRange this[string address] { get; }
        object Value { get; set; }
        string Text { get; }
        string Formula { get; set; }
        string Address { get; }
        IInterior Interior { get; }
        IRange EntireRow { get; }
        IRange EntireColumn { get; }
        IRange Columns { get; }
        IFormatConditions FormatConditions { get; }
        void AutoFit();
        void Clear();
        void Delete();
        void Sort(SortOrientation orientation, bool matchCase, SortKey[] keys);
    }
    public interface IFormatConditions { void Delete(); IFormatCondition AddDatabar(); }
    public interface IFormatCondition { IDatabar Databar { get; } }
    public interface IDatabar { IDataBarBorder BarBorder { get; } IConditionValue MinPoint { get; } IConditionValue MaxPoint { get; } }
    public interface IDataBarBorder { DataBarBorderType Type { get; set; } IColorFormat Color { get; } }
    public interface IColorFormat { Themes.ColorSchemeIndex ThemeColor { get; set; } }
    public interface IConditionValue { void Modify(ConditionValueTypes type, object value); }

    internal class WorkbookSet : IWorkbookSet, IWorkbooks
    {
        public IWorkbooks Workbooks => this;
        public IWorkbook Add() => Factory.GetWorkbook();
        /// <summary>
        /// Reads only the tab-separated text that SaveAs writes and throws IOException on any other
        /// line, where SpreadsheetGear opens Excel and CSV files.
        /// </summary>
        public IWorkbook Open(string path)
        {
            var book = new Workbook(Path.GetFileName(path));
            Sheet sheet = null;
            foreach (var line in File.ReadAllLines(path))
            {
                if (line.StartsWith("#")) { sheet = (Sheet)book.Worksheets[line.Substring(1)]; continue; }
                var parts = line.Split('\t');
                if (sheet == null || parts.Length != 3) throw new IOException("not a workbook: " + path);
                sheet.Values[(int.Parse(parts[0]), int.Parse(parts[1]))] = parts[2];
            }
            return book;
        }
    }

    internal class Workbook : IWorkbook, IWorksheets
    {
        private readonly List<Sheet> sheets = new List<Sheet>();
        public Workbook(string name) { Name = name; }
        public string Name { get; }
        public IWorksheets Worksheets => this;
        public int Count => sheets.Count;
        public IWorksheet this[int index] => sheets[index];
        /// <summary>
        /// A name with no sheet adds a new empty sheet here, unlike SpreadsheetGear, which returns
        /// null.
        /// </summary>
        public IWorksheet this[string name]
        {
            get
            {
                var sheet = sheets.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
                if (sheet == null) sheets.Add(sheet = new Sheet(name));
                return sheet;
            }
        }
        /// <summary>
        /// The format argument is ignored, so every save writes the tab-separated text, never an
        /// Excel or CSV file.
        /// </summary>
        public void SaveAs(string path, FileFormat format)
        {
            using (var writer = new StreamWriter(path))
            {
                foreach (var sheet in sheets)
                {
                    writer.WriteLine("#" + sheet.Name);
                    foreach (var cell in sheet.Values.Where(v => v.Value != null).OrderBy(v => v.Key))
                        writer.WriteLine($"{cell.Key.Item1}\t{cell.Key.Item2}\t{Convert.ToString(cell.Value, CultureInfo.InvariantCulture)}");
                }
            }
        }
    }

    internal class Sheet : IWorksheet, IWorksheetWindowInfo
    {
        public readonly Dictionary<(int, int), object> Values = new Dictionary<(int, int), object>();
        public readonly Dictionary<(int, int), Color> Colors = new Dictionary<(int, int), Color>();
        public Sheet(string name) { Name = name; }
        public string Name { get; }
        public IRange Cells => new Range(this, 0, 0, int.MaxValue, int.MaxValue);
        public IWorksheetWindowInfo WindowInfo => this;
        public int ScrollRow { get; set; }
        public int ScrollColumn { get; set; }
        public int SplitRows { get; set; }
        public int SplitColumns { get; set; }
        public bool FreezePanes { get; set; }
    }

    /// <summary>Rows and columns from row1/col1 to row2/col2 (inclusive), zero-based as the callers index.</summary>
    internal class Range : IRange, IInterior, IFormatConditions, IFormatCondition, IDatabar, IDataBarBorder, IColorFormat, IConditionValue
    {
        private readonly Sheet sheet;
        private readonly int row1, col1, row2, col2;
        public Range(Sheet sheet, int row1, int col1, int row2, int col2) { this.sheet = sheet; this.row1 = row1; this.col1 = col1; this.row2 = row2; this.col2 = col2; }

        public IRange this[int row, int column] => new Range(sheet, row1 + row, col1 + column, row1 + row, col1 + column);
        public IRange this[int r1, int c1, int r2, int c2] => new Range(sheet, row1 + r1, col1 + c1, row1 + r2, col1 + c2);
        public IRange this[string address]
        {
            get
            {
                var parts = address.Split(':');
                var (ra, ca) = Parse(parts[0]);
                var (rb, cb) = Parse(parts.Length > 1 ? parts[1] : parts[0]);
                return new Range(sheet, ra ?? 0, ca ?? 0, rb ?? int.MaxValue, cb ?? int.MaxValue);
            }
        }

        private static (int?, int?) Parse(string cell)
        {
            int col = 0, i = 0;
            for (; i < cell.Length && char.IsLetter(cell[i]); i++) col = col * 26 + char.ToUpperInvariant(cell[i]) - 'A' + 1;
            int? row = i < cell.Length ? int.Parse(cell.Substring(i)) - 1 : (int?)null;
            return (row, col > 0 ? col - 1 : (int?)null);
        }

        private static string ColumnName(int col) => col < 26 ? ((char)('A' + col)).ToString() : ColumnName(col / 26 - 1) + (char)('A' + col % 26);

        public object Value
        {
            get { sheet.Values.TryGetValue((row1, col1), out var v); return v; }
            // Only the top-left cell of the range is read or written, unlike SpreadsheetGear,
            // where setting Value on a multi-cell range fills every cell.
            set { sheet.Values[(row1, col1)] = value; }
        }
        /// <summary>
        /// Converts the stored value with the current culture instead of applying the cell's number
        /// format.
        /// </summary>
        public string Text => Convert.ToString(Value, CultureInfo.CurrentCulture) ?? "";
        /// <summary>
        /// A formula is stored as a plain text value and is never calculated.
        /// </summary>
        public string Formula { get => Text; set => Value = value; }
        /// <summary>
        /// Names only the top-left cell even for a multi-cell range, where SpreadsheetGear gives
        /// the whole "$A$1:$B$2" form.
        /// </summary>
        public string Address => "$" + ColumnName(col1) + "$" + (row1 + 1);
        public override string ToString() => Address;
        public IInterior Interior => this;
        public Color Color { get { sheet.Colors.TryGetValue((row1, col1), out var c); return c; } set => sheet.Colors[(row1, col1)] = value; }
        public IRange EntireRow => new Range(sheet, row1, 0, row2, int.MaxValue);
        public IRange EntireColumn => new Range(sheet, 0, col1, int.MaxValue, col2);
        public IRange Columns => this;
        public IFormatConditions FormatConditions => this;
        /// <summary>
        /// Column widths are not changed in this stub.
        /// </summary>
        public void AutoFit() { }
        private bool Contains((int, int) key) => key.Item1 >= row1 && key.Item1 <= row2 && key.Item2 >= col1 && key.Item2 <= col2;
        /// <summary>
        /// Removes values only, so cell colors stay, unlike SpreadsheetGear's Clear, which also
        /// drops formatting.
        /// </summary>
        public void Clear() { foreach (var key in sheet.Values.Keys.Where(Contains).ToList()) sheet.Values.Remove(key); }

        /// <summary>Removes the cells and shifts the ones below (a whole row) or to the right (a whole column) into place.</summary>
        public void Delete()
        {
            // Colors are neither removed nor moved with the cells, and a range that is not whole
            // rows always shifts cells left, where SpreadsheetGear picks the direction from the
            // range's shape.
            bool rows = col1 == 0 && col2 == int.MaxValue;
            var moved = sheet.Values.Where(v => !Contains(v.Key)).ToDictionary(
                v => rows && v.Key.Item1 > row2 ? (v.Key.Item1 - (row2 - row1 + 1), v.Key.Item2)
                   : !rows && v.Key.Item2 > col2 ? (v.Key.Item1, v.Key.Item2 - (col2 - col1 + 1)) : v.Key,
                v => v.Value);
            sheet.Values.Clear();
            foreach (var v in moved) sheet.Values[v.Key] = v.Value;
        }

        /// <summary>Sorts the rows of the range by the key columns (relative to the range).</summary>
        public void Sort(SortOrientation orientation, bool matchCase, SortKey[] keys)
        {
            // Orientation and matchCase are ignored, so rows are always sorted, and only values
            // move, not colors.
            var used = sheet.Values.Keys.Where(Contains).ToList();
            if (used.Count == 0) return;
            int lastRow = used.Max(k => k.Item1);
            var rows = Enumerable.Range(row1, lastRow - row1 + 1)
                .Select(r => used.Where(k => k.Item1 == r).ToDictionary(k => k.Item2, k => sheet.Values[k])).ToList();
            IOrderedEnumerable<Dictionary<int, object>> sorted = null;
            foreach (var key in keys)
            {
                Func<Dictionary<int, object>, object> select = row => row.TryGetValue(col1 + key.Key, out var v)
                    ? (key.Option == SortDataOption.TextAsNumbers && double.TryParse(Convert.ToString(v), out var d) ? (object)d : Convert.ToString(v)) : "";
                var comparer = Comparer<object>.Create((a, b) => a is double x && b is double y ? x.CompareTo(y) : a is double ? -1 : b is double ? 1 : string.Compare((string)a, (string)b, StringComparison.Ordinal));
                sorted = sorted == null
                    ? (key.Order == SortOrder.Ascending ? rows.OrderBy(select, comparer) : rows.OrderByDescending(select, comparer))
                    : (key.Order == SortOrder.Ascending ? sorted.ThenBy(select, comparer) : sorted.ThenByDescending(select, comparer));
            }
            var result = sorted.ToList();
            foreach (var k in used) sheet.Values.Remove(k);
            for (int i = 0; i < result.Count; i++)
                foreach (var cell in result[i]) sheet.Values[(row1 + i, cell.Key)] = cell.Value;
        }

        /// <summary>
        /// Conditional formats are neither kept nor removed here, and the data-bar members below
        /// store nothing but Type and ThemeColor.
        /// </summary>
        void IFormatConditions.Delete() { }
        public IFormatCondition AddDatabar() => this;
        public IDatabar Databar => this;
        public IDataBarBorder BarBorder => this;
        public IConditionValue MinPoint => this;
        public IConditionValue MaxPoint => this;
        public DataBarBorderType Type { get; set; }
        IColorFormat IDataBarBorder.Color => this;
        public Themes.ColorSchemeIndex ThemeColor { get; set; }
        public void Modify(ConditionValueTypes type, object value) { }
    }
}

namespace SpreadsheetGear.Themes
{
    public enum ColorSchemeIndex { Accent1, Accent2 }
}

namespace SpreadsheetGear.Advanced.Cells { internal static class CellsNamespace { } }

namespace SpreadsheetGear.Windows.Controls
{
    public class RangeSelectionChangedEventArgs : EventArgs { }

    /// <summary>The view control: it holds one workbook and draws nothing.</summary>
    public class WorkbookView : UserControl
    {
        public IWorkbook ActiveWorkbook { get; set; } = Factory.GetWorkbook();
        /// <summary>
        /// Always the first sheet, not the sheet the user last activated.
        /// </summary>
        public IWorksheet ActiveWorksheet => ActiveWorkbook.Worksheets[0];
        public event EventHandler<RangeSelectionChangedEventArgs> RangeSelectionChanged;
        /// <summary>
        /// No lock is taken, unlike SpreadsheetGear, where GetLock guards the workbook set across
        /// threads until ReleaseLock.
        /// </summary>
        public void GetLock() { }
        public void ReleaseLock() { }
    }
}
