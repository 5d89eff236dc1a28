/*
 * Turns the loaded samples' peak data into a multi-sheet workbook, then derives summary,
 * internal-standard ratio and calibration sheets from it. The constructor fills the Area, RT,
 * height and Peak_Width sheets with one compound per row and one sample per column, and the Garuda
 * sheet with one sample per row. The Lipid index handler reads those sheets back to build Summary,
 * folds suffixed rows into the row above them, and writes area-to-ISTD ratio formulas. The
 * calibration handler reads Summary as it stands, so it expects the Lipid index step to have run
 * first. Sorting, saving and data-bar formatting act on the same workbook, and each handler edits
 * or saves it only between wiz4.GetLock and ReleaseLock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;


using System.IO;
using SpreadsheetGear;

using Telrarel.Hive;

namespace ComponentAnalysisEditor
{
    /// <summary>
    /// Window4.xaml の相互作用ロジック
    /// </summary>
    public partial class Window4 : Window
    {
        /// <summary>
        /// Returns the largest argument by CompareTo, or default(T) when none are passed, which is
        /// 0 for double. On a tie the later element is taken, because the current value survives
        /// only when it compares strictly greater. Example: Max(3.0, 7.0) starts at 3, finds 3 is
        /// not greater than 7, and returns 7. The _quanmax merge step calls it with two parsed
        /// areas.
        /// </summary>
        public T Max<T>(params T[] nums) where T : IComparable // 配列渡し
        {
            if (nums.Length == 0) return default(T);

            T max = nums[0];

            for (int i = 1; i < nums.Length; i++)
            {
                max = max.CompareTo(nums[i]) > 0 ? max : nums[i];
            }
            return max;
        }

        /// <summary>
        /// Mirror of Max: returns the smallest argument, or default(T) for an empty call, and takes
        /// the later element on a tie. Example: Min(120.0, 80.0) returns 80. The _quanmin merge
        /// step calls it with two parsed areas.
        /// </summary>
        public T Min<T>(params T[] nums) where T : IComparable // 配列渡し
        {
            if (nums.Length == 0) return default(T);

            T min = nums[0];

            for (int i = 1; i < nums.Length; i++)
            {
                min = min.CompareTo(nums[i]) < 0 ? min : nums[i];
            }
            return min;
        }

        /// <summary>
        /// Fills the result sheets once, when the window opens, from DataManager.Instance.Samples;
        /// later handlers read these sheets back rather than the sample objects.
        /// </summary>
        public Window4()
        {
            InitializeComponent();
            // The update box is read-only and serves as a status line; every handler writes its
            // messages here.
            TextBox_update.IsEnabled = false;
            TextBox_update.Text = "Result " + DateTime.Now.ToString();

            IWorkbook workbook = wiz4.ActiveWorkbook;

            // Ordering by Name fixes the column order, and the counter s follows this order, so
            // the sample columns appear alphabetically.
            var l_Sample = from a in DataManager.Instance.Samples
                           orderby a.Name
                           select a;

            int r;
            // Sheets are fetched by name, so the workbook shown in wiz4 must already contain Area,
            // RT, height, Peak_Width and Garuda.
            IWorksheet result = workbook.Worksheets["Area"];
            // The lock covers the whole fill, and the finally block releases it even when a sheet
            // lookup or a cell write throws.
            wiz4.GetLock();
            try
            {


                IRange result0 = result.Cells;
                IWorksheetWindowInfo info0 = result.WindowInfo;

                IWorksheet result2 = workbook.Worksheets["RT"];
                IRange result1 = result2.Cells;
                IWorksheetWindowInfo info1 = result2.WindowInfo;

                IWorksheet result3 = workbook.Worksheets["height"];
                IRange result2D = result3.Cells;
                IWorksheetWindowInfo info2 = result3.WindowInfo;

                IWorksheet result5 = workbook.Worksheets["Peak_Width"];
                IRange result5D = result5.Cells;
                IWorksheetWindowInfo info5 = result5.WindowInfo;

                IWorksheet result4 = workbook.Worksheets["Garuda"];
                IRange result6 = result4.Cells;
                IWorksheetWindowInfo info4 = result4.WindowInfo;

                // Garuda is laid out the other way round: row 0 holds headers and each sample gets
                // its own row.
                result6[0, 0].Value = "Sample Name";
                result6[0, 1].Value = "Data Name";

                string[] s9 = new string[500];
                // s is the 1-based sample position: the first sample goes to column 2 on Area, RT
                // and height, column 5 on Peak_Width and row 1 on Garuda.
                int s = 1;
                foreach (Sample a in l_Sample)
                {
                    // The headers are rewritten on every pass. With an empty sample list only the
                    // Garuda headers exist, and the freeze and autofit steps below never run.
                    result0[0, 0].Value = "Compound name";
                    result1[0, 0].Value = "Compound name";
                    result2D[0, 0].Value = "Compound name";
                    result5D[0, 0].Value = "Compound name";
                    result0[0, 1].Value = "Comment";
                    result1[0, 1].Value = "Comment";
                    result2D[0, 1].Value = "Comment";
                    result5D[0, 1].Value = "Comment";
                    result5D[0, 2].Value = "ISTD name";
                    result5D[0, 3].Value = "MRM tansition";
                    result5D[0, 4].Value = "Comment2";
                    result0[0, s + 1].Value = a.Name;
                    result1[0, s + 1].Value = a.Name;
                    result2D[0, s + 1].Value = a.Name;
                    result5D[0, s + 4].Value = a.Name;
                    result6[s, 1].Value = a.Name;
                    // Garuda column 0 gets the text before the first underscore: "Plasma_01" gives
                    // "Plasma", and a name with no underscore is kept whole.
                    s9 = a.Name.Split('_');
                    result6[s, 0].Formula = s9[0];
                    // Row r+1 on every sheet holds Data[r]. The compound name and comment in
                    // columns A and B are rewritten by each sample, so rows line up only if every
                    // sample lists its data in the same compound order; the last sample's labels
                    // are the ones left.
                    for (r = 0; r < a.Data.Count; r++)
                    {
                        // A zero integral shows as "ND" on Area but as 0 on Garuda, so the Garuda
                        // sheet stays fully numeric.
                        if (a.Data[r].Integral == 0)
                        {
                            result0[r + 1, s + 1].Value = "ND";
                            result6[s, r + 2].Value = 0;
                        }
                        else
                        {
                            result0[r + 1, s + 1].Value = a.Data[r].Integral;
                            result6[s, r + 2].Value = a.Data[r].Integral;
                        }
                        // The string value "0" to "4" picks the fill of the Area cell. Any other
                        // value leaves the fill unchanged.
                        switch (a.Data[r].Ja)
                        {
                            case ("0"):
                                result0[r + 1, s + 1].Interior.Color = Color.FromArgb(255, 255, 255);
                                break;
                            case ("1"):
                                result0[r + 1, s + 1].Interior.Color = Color.FromArgb(255, 220, 220);
                                break;
                            case ("2"):
                                result0[r + 1, s + 1].Interior.Color = Color.FromArgb(255, 255, 210);

                                break;
                            case ("3"):
                                result0[r + 1, s + 1].Interior.Color = Color.FromArgb(230, 255, 230);

                                break;
                            case ("4"):
                                result0[r + 1, s + 1].Interior.Color = Color.FromArgb(200, 200, 200);

                                break;
                        }
                        // RT is reported after subtracting Alignment, and a difference of zero or
                        // less shows "ND"; RT 5.2 with Alignment 5.2 gives "ND".
                        if (a.Data[r].RT - a.Data[r].Alignment <= 0)
                            result1[r + 1, s + 1].Value = "ND";
                        else
                        result1[r + 1, s + 1].Value = a.Data[r].RT - a.Data[r].Alignment;

                        // Height comes from Maxvalue, and zero becomes "ND". The Lipid index step
                        // later turns "ND" back into 0 before parsing.
                        if (a.Data[r].Maxvalue== 0)
                             result2D[r + 1, s + 1].Value = "ND";
                        else
                            result2D[r + 1, s + 1].Value = a.Data[r].Maxvalue;

                        // Peak width is written four columns further right than on the other
                        // sheets, because columns 2 to 4 hold the ISTD name, the transition and
                        // Comment2.
                        if (a.Data[r].Peak_Width == 0)
                            result5D[r + 1, s + 4].Value = "ND";
                        else
                            result5D[r + 1, s + 4].Value = a.Data[r].Peak_Width;

                        // Comments are trimmed on every sheet, so the later Summary matching
                        // compares the same text whichever sheet it came from.
                        result0[r + 1, 0].Formula = a.Data[r].Compound.Name;
                        result0[r + 1, 1].Formula = a.Data[r].Comment.Trim();
                        result1[r + 1, 0].Formula = a.Data[r].Compound.Name;
                        result1[r + 1, 1].Formula = a.Data[r].Comment.Trim();
                        result2D[r + 1, 0].Formula = a.Data[r].Compound.Name;
                        result2D[r + 1, 1].Formula = a.Data[r].Comment.Trim();
                        result5D[r + 1, 0].Formula = a.Data[r].Compound.Name;
                        result5D[r + 1, 1].Formula = a.Data[r].Comment.Trim();
                        result5D[r + 1, 2].Formula = a.Data[r].ISTD;
                        // The transition is stored as Q1 and Q3 joined by ">", and the Lipid index
                        // step copies it into Summary's MRM(quan) column.
                        result5D[r + 1, 3].Formula = a.Data[r].Q1 + ">" + a.Data[r].Q3;
                        result5D[r + 1, 4].Formula = a.Data[r].Comment2;
                        // Garuda's compound headers use the trimmed comment, not the compound
                        // name.
                        result6[0, r + 2].Formula = a.Data[r].Comment.Trim();
                    }


                    ////Freeze Pane範囲の決定
                    info0.ScrollRow = 0; info0.ScrollColumn = 0; info0.SplitRows = 1; info0.SplitColumns = 2; info0.FreezePanes = true;
                    // Each sheet keeps row 0 and its label columns in view: two columns on Area,
                    // RT and height, and five on Peak_Width, where the ISTD name, transition and
                    // Comment2 sit before the sample columns.
                    info1.ScrollRow = 0; info1.ScrollColumn = 0; info1.SplitRows = 1; info1.SplitColumns = 2; info1.FreezePanes = true;
                    info2.ScrollRow = 0; info2.ScrollColumn = 0; info2.SplitRows = 1; info2.SplitColumns = 2; info2.FreezePanes = true;
                    info5.ScrollRow = 0; info5.ScrollColumn = 0; info5.SplitRows = 1; info5.SplitColumns = 5; info5.FreezePanes = true;
                    //Autofit   
                    result.Cells["A:B"].Columns.AutoFit();
                    // Only the label columns are auto-fitted. This runs inside the sample loop, so
                    // it is repeated for every sample.
                    result2.Cells["A:B"].Columns.AutoFit();
                    result3.Cells["A:B"].Columns.AutoFit();
                    result5.Cells["A:E"].Columns.AutoFit();


                    // Moves to the next sample column on the four compound sheets and to the next
                    // row on Garuda.
                    s = s + 1;
                }
            } finally { wiz4.ReleaseLock(); }


        }

        /// <summary>
        /// Asks for a target path and writes the whole active workbook in Open XML format,
        /// whichever filter the user picks.
        /// </summary>
        private void Button_save_Click(object sender, RoutedEventArgs e)
        {


            IWorkbook workbook = wiz4.ActiveWorkbook;
            System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog();

            // The suggested name already ends in .xlsx, so accepting the default gives an Open XML
            // file name.
            dialog.FileName = "新しいファイル.xlsx";
            dialog.InitialDirectory = Environment.CurrentDirectory;
            dialog.Filter =
                "HTMLファイル(*.xlsx;*.htm)|*.html;*.htm|すべてのファイル(*.*)|*.*";
            // FilterIndex is 1-based, so 2 selects the second entry, all files.
            dialog.FilterIndex = 2;
            dialog.Title = "保存先のファイルを選択してください";
            // RestoreDirectory puts the process's current directory back after the dialog closes,
            // so Environment.CurrentDirectory is the same on the next call.
            dialog.RestoreDirectory = true;
            dialog.OverwritePrompt = true;
            dialog.CheckPathExists = true;

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                //拡張子が省かれていたら.xlsxを追加
                if (Path.GetExtension(dialog.FileName) == "")
                {
                    // GetExtension returns an empty string when the name has no extension, so
                    // "report" becomes "report.xlsx"; a name such as "report.txt" keeps its
                    // extension but is still written in Open XML format.
                    dialog.FileName += ".xlsx";
                }
                // The status line shows the chosen path before the save runs.
                TextBox_update.Text = "Save file " + dialog.FileName.ToString();
                // SaveAs runs under the view lock, and the lock is released even if writing the
                // file throws.
                wiz4.GetLock();
                try { workbook.SaveAs(dialog.FileName, FileFormat.OpenXMLWorkbook); }
                finally { wiz4.ReleaseLock(); }
            }
        }


        /// <summary>
        /// Re-sorts the data rows of Area, RT, height and Peak_Width with the same keys, so a
        /// compound stays on the same row number on all four sheets.
        /// </summary>
        private void Button_sort_Click(object sender, RoutedEventArgs e)
        {
            IWorkbook workbook = wiz4.ActiveWorkbook;
            wiz4.GetLock();
            try
            {
                IWorksheet result = workbook.Worksheets["Area"];
                IRange result0 = result.Cells;
                IWorksheet result2 = workbook.Worksheets["RT"];
                IRange result1 = result2.Cells;
                IWorksheet result3 = workbook.Worksheets["height"];
                IRange result2D = result3.Cells;
                IWorksheet result5 = workbook.Worksheets["Peak_Width"];
                IRange result5D = result5.Cells;
                // A2:ZZ5000 leaves the header row in place. Data below row 5000 or right of column
                // ZZ does not move, so rows beyond those bounds would no longer match the sorted
                // ones.
                IRange range0 = result0["A2:ZZ5000"];
                IRange range1 = result1["A2:ZZ5000"];
                IRange range2 = result2D["A2:ZZ5000"];
                IRange range3 = result5D["A2:ZZ5000"];
                // Key indexes are offsets within the range, which starts at column A: key0 sorts
                // on column B, the comment, and key1 breaks ties on column A, the compound name.
                // TextAsNumbers lets numeric-looking text sort by value.
                SortKey key0 = new SortKey(1, SortOrder.Ascending, SortDataOption.TextAsNumbers);
                SortKey key1 = new SortKey(0, SortOrder.Ascending, SortDataOption.TextAsNumbers);

                // The false argument makes the comparison case-insensitive. Because the
                // constructor wrote identical A and B columns on every sheet, the same keys give
                // the same row order on each of them.
                range0.Sort(SortOrientation.Columns, false, new SortKey[] { key0, key1 });
                range1.Sort(SortOrientation.Columns, false, new SortKey[] { key0, key1 });
                range2.Sort(SortOrientation.Columns, false, new SortKey[] { key0, key1 });
                range3.Sort(SortOrientation.Columns, false, new SortKey[] { key0, key1 });
            }
            finally { wiz4.ReleaseLock(); }
        }

        /// <summary>
        /// Rebuilds the Summary sheet from the Area, RT, Height and Peak_Width sheets. It gathers
        /// per-compound statistics and detection-limited values, merges suffixed rows, and writes
        /// area-to-ISTD ratio formulas.
        /// </summary>
        private void Button_Lipid_Index_Click(object sender, RoutedEventArgs e)
        {
            // TextBox_update3 holds the detection limit. Text that does not parse as a number
            // stops the handler with a status message, before anything is changed.
            String textvalue3 = TextBox_update3.Text;
            double lowvalue = 0;
            double valueTemp = 0;

            if (double.TryParse(textvalue3, out valueTemp))
            {
                lowvalue = valueTemp;
            }
            else
            {
                TextBox_update.Text = "Detection Limit value Error " + DateTime.Now.ToString();
                return;
            }
            object result_i1 = listbox_quan.SelectedItem;
            object result_i2 = listbox_quan2.SelectedItem;
            // Everything below runs under the view lock, which the finally block releases even if
            // a parse throws partway through.
            wiz4.GetLock();
            try
            {

                IWorkbook workbook = wiz4.ActiveWorkbook;
                List<Sample> Sample = DataManager.Instance.Samples;
                IWorksheet result = workbook.Worksheets["Area"];
                IRange result0 = result.Cells;

                IWorksheet result1 = workbook.Worksheets["RT"];
                IRange result1c = result1.Cells;

                IWorksheet result3 = workbook.Worksheets["Height"];
                IRange result3c = result3.Cells;

                IWorksheet result5 = workbook.Worksheets["Peak_Width"];
                IRange result5c = result5.Cells;

                IWorksheet result6 = workbook.Worksheets["Summary"];
                IRange result6c = result6.Cells;

                IWorksheet result7 = workbook.Worksheets["Calibration"];
                IRange result7c = result7.Cells;

                // Summary and Calibration are cleared first, so each run rebuilds them from the
                // source sheets and any edits made on them are lost.
                result6.Cells.Clear();
                result7.Cells.Clear();


                // Only the first sample's Data count is used, because the loop breaks after one
                // pass. It copies Peak_Width columns 3, 2 and 4 (transition, ISTD name, Comment2)
                // into Summary columns 5, 2 and 7. An empty sample list copies nothing.
                foreach (Sample a in Sample)
                {
                    for (int r = 0; r < a.Data.Count; r++)
                    {
                        result6c[r + 1, 5].Formula = result5c[r + 1, 3].Text;
                        result6c[r + 1, 2].Formula = result5c[r + 1, 2].Text;
                        result6c[r + 1, 7].Formula = result5c[r + 1, 4].Text;
                    }
                    break;
                }


                // The scan stops at the first empty header on Area, so the samples occupy columns
                // 2 to p-1. With three samples in columns 2, 3 and 4, p ends at 5, and their names
                // land in Summary columns 9, 10 and 11.
                int q = 1;
                int p = 2;
                while (result0[0, p].Value != null)
                {
                    result6c[0, p + 7].Formula = result0[0, p].Text;
                    p++;
                }
                // q walks the compound rows until column A of Area is empty. Each row gets
                // statistics on the source sheets and one row of values on Summary.
                while (result0[q, 0].Value != null)
                {

                    // These ranges cover the sample cells of row q, columns 2 to p-1, on Area, RT
                    // and Height.
                    IRange subR1 = result.Cells[q, 2, q, p - 1];
                    IRange subR2 = result1.Cells[q, 2, q, p - 1];
                    IRange subR4 = result3.Cells[q, 2, q, p - 1];


                    // Average, SD and RSD go in columns p+1 to p+3, leaving column p empty so the
                    // header scan stops at p again on the next run. FIXED turns each result into
                    // text, and RSD is SD divided by mean times 100: a mean of 5.00 with an SD of
                    // 0.10 gives 2.00. The range's string form is spliced into the formula text.
                    result1c[q, p + 1].Value = "=FIXED(Average(" + subR2 + "))";
                    result1c[q, p + 2].Value = "=FIXED(Stdev.p(" + subR2 + "))";
                    result1c[q, p + 3].Value = "=FIXED(Stdev.p(" + subR2 + ") / Average(" + subR2 + ")*100)";

                    result0[q, p + 1].Value = "=FIXED(Average(" + subR1 + "))";
                    result0[q, p + 2].Value = "=FIXED(Stdev.p(" + subR1 + "))";
                    result0[q, p + 3].Value = "=FIXED(Stdev.p(" + subR1 + ") / Average(" + subR1 + ")*100)";
                    result3c[q, p + 1].Value = "=FIXED(Average(" + subR4 + "))";
                    result3c[q, p + 2].Value = "=FIXED(Stdev.p(" + subR4 + "))";
                    result3c[q, p + 3].Value = "=FIXED(Stdev.p(" + subR4 + ") / Average(" + subR4 + ")*100)";

                    result1c[0, p + 1].Value = "Average";
                    result0[0, p + 1].Value = "Average";
                    result3c[0, p + 1].Value = "Average";
                    result1c[0, p + 2].Value = "SD";
                    result0[0, p + 2].Value = "SD";
                    result3c[0, p + 2].Value = "SD";
                    result1c[0, p + 3].Value = "RSD";
                    result0[0, p + 3].Value = "RSD";
                    result3c[0, p + 3].Value = "RSD";
                    // When every RT cell in the row is "ND", AVERAGE finds no numbers and shows
                    // #DIV/0!, and the RT column on Summary stays blank. Otherwise it receives
                    // "mean±SD", such as "5.20±0.03".
                    if (!result1c[q, p + 1].Text.Contains("#DIV"))
                    {
                        result6c[q, 4].Value = result1c[q, p + 1].Text + "±" + result1c[q, p + 2].Text;
                    }

                    // The compound name and comment come from Area, so Summary follows Area's row
                    // order, including any sort applied to it.
                    result6c[q, 0].Value = result0[q, 0].Text;
                    result6c[q, 1].Value = result0[q, 1].Text;

                    // o walks the sample columns from 2 and stops at the first empty Area cell,
                    // which is column p in a complete row.
                    int o = 2;
                    while (result0[q, o].Value != null)
                    {
                        // "ND" is read as "0" so that Double.Parse succeeds. Any other text that
                        // is not a number would make Parse throw.
                        string Area_text = result0[q, o].Text;
                        if (Area_text == "ND")
                        {
                            Area_text = "0";
                        }
                        string Height_text = result3c[q, o].Text;
                        if (Height_text == "ND")
                        {
                            Height_text = "0";
                        }

                        double area58;
                        double height58;

                        // With listbox_quan at index 0, the value is taken from Area and the check
                        // from Height. At index 1, Height is used for both. Any other index,
                        // including -1 when nothing is selected, gives 0 for both.
                        if (listbox_quan.SelectedIndex == 0)
                        {
                            area58 = Double.Parse(Area_text);
                            height58 = Double.Parse(Height_text);
                        }
                        else if (listbox_quan.SelectedIndex == 1)
                        {
                            area58 = Double.Parse(Height_text);
                            height58 = Double.Parse(Height_text);
                        }
                        else
                        {
                            area58 = 0;
                            height58 = 0;
                        }

                        // The test is inclusive: with a limit of 1000, a height of 800 or exactly
                        // 1000 zeroes an area of 5000.
                        if (height58 <= lowvalue)
                        {
                            area58 = 0;
                        }
                        // Sample o's value lands in Summary column o+7, so the first sample goes
                        // to column 9, under its copied header.
                        result6c[q, o + 7].Value = area58;



                        o = o + 1;
                    }
                    q = q + 1;
                }
                // This pass folds each row whose comment (column 1) carries a suffix into the row
                // above it. The tests are ordered: "_qualplus" must come before "_qual", and
                // "_quanplus", "_quanmin", "_quanmax" and "_quansubt" before "_quan", because
                // Contains("_qual") also matches "_qualplus".
                for (int Zett = 1; Zett <= q; Zett++)
                {
                    string compound = result6c[Zett, 1].Text;

                    if (compound.Contains("_qualplus"))
                    {
                        // The child's transition (column 5) is added to the parent's MRM(qual)
                        // column (6), separated by " , " once that column already has text.
                        if (result6c[Zett - 1, 6].Text == "")
                        {
                            result6c[Zett - 1, 6].Formula = result6c[Zett, 5].Text;
                        }
                        else
                        {
                            result6c[Zett - 1, 6].Formula = result6c[Zett - 1, 6].Text + " , " + result6c[Zett, 5].Text;
                        }
                        // The parent keeps its own value only when both it and the child are
                        // positive; otherwise it becomes 0. A parent of 300 with a child of 0
                        // gives 0. Columns are walked until the child row's first empty value.
                        int o = 2;
                        while (result6c[Zett, o + 7].Value != null)
                        {
                            double area1 = double.Parse(result6c[Zett - 1, o + 7].Text);
                            double area2 = double.Parse(result6c[Zett, o + 7].Text);

                            if (area1 <= 0 || area2 <= 0)
                            {
                                result6c[Zett - 1, o + 7].Value = 0;
                            }
                            else
                            {
                                result6c[Zett - 1, o + 7].Value = area1;
                            }

                            o = o + 1;
                        }
                        // Deleting the child shifts the rows below it up by one, so Zett is
                        // decremented to re-examine the row that now sits at this index. A run of
                        // suffixed rows therefore all fold into the same parent.
                        result6c[Zett, 1].EntireRow.Delete();
                        Zett = Zett - 1;
                    }
                    else if (compound.Contains("_qual"))
                    {
                        // "_qual" rows only add their transition to the parent's MRM(qual) column;
                        // the parent's values are left unchanged.
                        if (result6c[Zett - 1, 6].Text == "")
                        {
                            result6c[Zett - 1, 6].Formula = result6c[Zett, 5].Text;
                        }
                        else
                        {
                            result6c[Zett - 1, 6].Formula = result6c[Zett - 1, 6].Text + " , " + result6c[Zett, 5].Text;
                        }

                        result6c[Zett, 1].EntireRow.Delete();
                        Zett = Zett - 1;
                    }

                    else if (compound.Contains("_quanplus"))
                    {
                        // "_quanplus" adds the child to the parent for each sample without a
                        // positivity check, so 100 and 0 give 100. The child's transition is
                        // appended to the parent's MRM(quan) column.
                        int o = 2;
                        while (result6c[Zett, o + 7].Value != null)
                        {
                            result6c[Zett - 1, o + 7].Value = double.Parse(result6c[Zett - 1, o + 7].Text) + double.Parse(result6c[Zett, o + 7].Text);
                            o = o + 1;
                        }
                        result6c[Zett - 1, 5].Formula = result6c[Zett - 1, 5].Text + " , " + result6c[Zett, 5].Text;
                        result6c[Zett, 1].EntireRow.Delete();
                        Zett = Zett - 1;
                    }
                    else if (compound.Contains("_quanmin"))
                    {
                        // "_quanmin" keeps the smaller value per sample: a parent of 100 and a
                        // child of 40 leave 40.
                        int o = 2;
                        while (result6c[Zett, o + 7].Value != null)
                        {
                            result6c[Zett - 1, o + 7].Value = Min(double.Parse(result6c[Zett - 1, o + 7].Text), double.Parse(result6c[Zett, o + 7].Text));
                            o = o + 1;
                        }
                        result6c[Zett - 1, 5].Formula = result6c[Zett - 1, 5].Text + " , " + result6c[Zett, 5].Text;
                        result6c[Zett, 1].EntireRow.Delete();
                        Zett = Zett - 1;
                    }
                    else if (compound.Contains("_quanmax"))
                    {
                        // "_quanmax" keeps the larger value per sample: a parent of 100 and a
                        // child of 40 leave 100.
                        int o = 2;
                        while (result6c[Zett, o + 7].Value != null)
                        {
                            result6c[Zett - 1, o + 7].Value =Max(double.Parse(result6c[Zett - 1, o + 7].Text), double.Parse(result6c[Zett, o + 7].Text));
                            o = o + 1;
                        }
                        result6c[Zett - 1, 5].Formula = result6c[Zett - 1, 5].Text + " , " + result6c[Zett, 5].Text;
                        result6c[Zett, 1].EntireRow.Delete();
                        Zett = Zett - 1;
                    }
                    else if (compound.Contains("_quansubt"))
                    {
                        // "_quansubt" stores parent minus child, which can go negative: 100 minus
                        // 150 gives -50, and the next pass turns it into "ND".
                        int o = 2;
                        while (result6c[Zett, o + 7].Value != null)
                        {
                            double area1 = double.Parse(result6c[Zett - 1, o + 7].Text);
                            double area2 = double.Parse(result6c[Zett, o + 7].Text);
                            result6c[Zett - 1, o + 7].Value = area1 - area2;
                            o = o + 1;
                        }
                        result6c[Zett - 1, 5].Formula = result6c[Zett - 1, 5].Text + " , " + result6c[Zett, 5].Text;
                        result6c[Zett, 1].EntireRow.Delete();
                        Zett = Zett - 1;
                    }

                    else if (compound.Contains("_quan"))
                    {
                        // Plain "_quan" adds the two values only when both are positive: 100 and
                        // 50 give 150, but 100 and 0 give 0.
                        int o = 2;
                        while (result6c[Zett, o + 7].Value != null)
                        {
                            double area1 = double.Parse(result6c[Zett - 1, o + 7].Text);
                            double area2 = double.Parse(result6c[Zett, o + 7].Text);

                            if (area1 <= 0 || area2 <= 0)
                            {
                                result6c[Zett - 1, o + 7].Value = 0;

                            }
                            else
                            {
                                result6c[Zett - 1, o + 7].Value = area1 + area2;
                            }
                            o = o + 1;

                        }
                        result6c[Zett - 1, 5].Formula = result6c[Zett - 1, 5].Text + " , " + result6c[Zett, 5].Text;
                        result6c[Zett, 1].EntireRow.Delete();
                        Zett = Zett - 1;

                    }



                }


                // Each value of zero or below becomes "ND", so the ratio step that follows treats
                // it as not detected. Each filled cell up to the row's first empty one must parse
                // as a number here.
                for (int Zett = 1; Zett <= q; Zett++)
                {
                    int o = 2;
                    while (result6c[Zett, o + 7].Value != null)
                    {
                        if (double.Parse(result6c[Zett, o + 7].Text) <= 0)
                        {
                            result6c[Zett, o + 7].Formula = "ND";
                        }
                        o = o + 1;


                    }


                }
                // These arrays are indexed by Summary row, starting at 1, so at most 9999 rows
                // fit.
                string[] result3array = new string[10000];
                int[] result1array = new int[10000];
                string[] s11name = new string[10000];
                string[] s11comment = new string[10000];
                q = 1;
                // q walks the Summary rows left after the deletions and ends one past the last
                // one.
                while (result6c[q, 0].Value != null)
                {
                    s11name[q] = result6c[q, 0].Text.Trim(); ;
                    // When listbox_quan2 is not on its first entry, the names and comments are
                    // also copied to Calibration, starting at its row 2.
                    if (listbox_quan2.SelectedIndex != 0)
                    {
                        result7c[q + 1, 0].Formula = result6c[q, 0].Text;
                        result7c[q + 1, 1].Formula = result6c[q, 1].Text;
                    }
                    s11comment[q] = result6c[q, 1].Text.Trim();
                    // Column 2 holds the ISTD spec, a row name optionally followed by "##" and a
                    // factor, such as "IS_1##2".
                    result3array[q] = result6c[q, 2].Text.Trim();
                    q = q + 1;
                }


                // For each Summary row m, every spec whose part before "##" equals that row's name
                // or comment records m+1. m+1 is the 1-based sheet row shown under "ISTD row", and
                // lookups subtract 1 to get back to the row index. Example: "IS_1##2" with IS_1 at
                // row index 4 records 5. When several rows match, the later one wins. A spec that
                // matches nothing keeps 0, and its row gets no ratios.
                int m = 1;

                string[] separator = new string[] { "##" };
                string s4;
                while (result6c[m, 0].Value != null)
                {
                    for (int r = 0; r < q + 1; r++)
                    {
                        //allocate compound row number
                        if (result3array[r] != null && result3array[r] != "")
                        {
                            if (result3array[r].Contains("##"))
                                s4 = result3array[r].Split(separator, StringSplitOptions.None)[0];
                            else
                                s4 = result3array[r];

                            if (s4.Trim() == result6c[m, 0].Text.Trim() || s4.Trim() == result6c[m, 1].Text.Trim())
                            {
                                result1array[r] = m + 1;

                            }
                        }
                    }
                    m = m + 1;
                }

                // The header row is written after the row scans above, which start at row 1 and
                // never read row 0.
                result6c[0, 0].Value = "Compound name";
                result6c[0, 1].Value = "comment";
                result6c[0, 2].Value = "ISTD name";
                result6c[0, 3].Value = "ISTD row";
                result6c[0, 4].Value = "RT";
                result6c[0, 5].Value = "MRM(quan)";
                result6c[0, 6].Value = "MRM(qual)";
                result6c[0, 7].Value = "comment2";


                // For a sample at Summary column 7+k, the ratio goes in column 7+p+k, exactly p
                // columns further right. With p=5, sample column 9 pairs with ratio column 14.
                int m14 = 7;

                // add internal standard name
                for (int qq = 1; qq < p; qq++)
                {
                    // Each non-empty sample header gets a matching "_ISTD" header over its ratio
                    // column.
                    if (result6c[0, 7 + qq].Text != "")
                    {
                        result6c[0, 7 + p + qq].Value = result6c[0, 7 + qq].Value?.ToString() + "_ISTD";
                    }


                }

                q = 1;
                //check internal standard name and calculate Area ratio of compounds
                while (result6c[q, 0].Text != "")
                {
                    // Every row is checked against every spec entry. The "_self_" copy below is
                    // repeated on each of these passes and writes the same values each time.
                    for (int z = 1; z < m; z++)
                    {

                        for (int z2 = 1; z2 < p; z2++)
                        {
                            // An ISTD name containing "_self_" copies the row's own values into
                            // its ratio columns, with no division.
                            if (result6c[q, 2].Text.Contains("_self_"))
                            {
                                result6c[q, m14 + p + z2].Value = result6c[q, 7 + z2].Text;
                            }
                        }


                        // s11name and s11comment come from the same Summary rows, so row q matches
                        // its own entry and any other entry with the same name or the same
                        // non-empty comment.
                        if (result6c[q, 0].Text == s11name[z] || (s11comment[z] != "" && result6c[q, 1].Text == s11comment[z]))
                        {
                            // An empty ISTD spec leaves the row without an ISTD row number and
                            // without ratios.
                            if (result3array[z] != "")
                            {
                                result6c[q, 3].Value = result1array[z];
                                for (int l1 = 1; l1 < p; l1++)
                                {
                                    // Sample cells that are empty, and entries whose ISTD row is
                                    // 0, are skipped.
                                    if ((result6c[q, (7 + l1)].Value != null) && (result1array[z] != 0))
                                    {
                                        double compound, ISTD;
                                        // When both cells parse and neither is zero, the ratio
                                        // cell gets a formula that divides the compound cell by
                                        // the ISTD cell and multiplies by the factor, so it
                                        // follows later edits to either cell. Example: area 500,
                                        // ISTD 1000 and spec "IS_1##2" give 500/1000*2 = 1.
                                        if (double.TryParse(result6c[q, 7 + l1].Text, out compound) &&
                                            double.TryParse(result6c[(result1array[z]) - 1, 7 + l1].Text, out ISTD) &&
                                            ISTD != 0 && compound != 0)
                                        {

                                            double ratio;
                                            ratio = 1;
                                            if ((result3array[z]).Contains("##"))
                                            {
                                                string[] sa;
                                                sa = (result3array[z]).Split(separator, StringSplitOptions.None);
                                                try
                                                {
                                                    // The text after "##" is the factor; a missing or
                                                    // non-numeric factor falls back to 1.
                                                    ratio = Convert.ToDouble(sa[1]);
                                                }
                                                catch
                                                {
                                                    ratio = 1;
                                                }
                                            }

                                            if (ratio > 0)
                                            {
                                                compound = compound * ratio;
                                            }

                                            result6c[q, m14 + p + l1].Value = "=" + result6c[q, 7 + l1].Address + "/" + result6c[(result1array[z]) - 1, 7 + l1].Address + "*" + ratio.ToString();
                                        }
                                        if (double.TryParse(result6c[q, 7 + l1].Text, out compound) &&
                                            !double.TryParse(result6c[(result1array[z]) - 1, 7 + l1].Text, out ISTD))
                                        {
                                            // A numeric compound value with a non-numeric ISTD
                                            // value, such as "ND", is marked "ISTD er".
                                            result6c[q, m14 + p + l1].Value = "ISTD er";


                                        }

                                        if (!double.TryParse(result6c[q, 7 + l1].Text, out compound) &&
                                            double.TryParse(result6c[(result1array[z]) - 1, 7 + l1].Text, out ISTD))
                                        {
                                            // A non-numeric compound value with a numeric ISTD
                                            // gives "ND". When both are non-numeric, nothing is
                                            // written.
                                            result6c[q, m14 + p + l1].Value = "ND";


                                        }





                                    }
                                }
                            }

                        }
                    }

                    q = q + 1;

                }

                //2行目の列幅を自動調整
                result6.Cells["A2:ZZ2"].Columns.AutoFit();

            }
            finally { wiz4.ReleaseLock(); }
        }

        /// <summary>
        /// Rebuilds the Calibration sheet from the current Summary, so the Lipid index step must
        /// have filled Summary first. For each compound it fits a line from ratio to known
        /// concentration, flags outlying points, and computes concentrations for samples marked as
        /// unknown.
        /// </summary>
        private void Calibration_Click(object sender, RoutedEventArgs e)
        {
            // The detection limit text is checked the same way as in the Lipid index step, and
            // invalid text stops the handler before any change.
            string textvalue3 = TextBox_update3.Text;
            double lowvalue = 0;

            if (double.TryParse(textvalue3, out double valueTemp))
            {
                lowvalue = valueTemp;
            }
            else
            {
                TextBox_update.Text = "Detection Limit value Error " + DateTime.Now.ToString();
                return;
            }

            object result_i1 = listbox_quan.SelectedItem;
            object result_i2 = listbox_quan2.SelectedItem;
            wiz4.GetLock();
            try
            {

                IWorkbook workbook = wiz4.ActiveWorkbook;
                List<Sample> Sample = DataManager.Instance.Samples;
                IWorksheet result = workbook.Worksheets["Area"];
                IRange result0 = result.Cells;

                IWorksheet result1 = workbook.Worksheets["RT"];
                IRange result1c = result1.Cells;

                IWorksheet result3 = workbook.Worksheets["Height"];
                IRange result3c = result3.Cells;

                IWorksheet result5 = workbook.Worksheets["Peak_Width"];
                IRange result5c = result5.Cells;

                IWorksheet result6 = workbook.Worksheets["Summary"];
                IRange result6c = result6.Cells;

                IWorksheet result7 = workbook.Worksheets["Calibration"];
                IRange result7c = result7.Cells;
                // Only Calibration is cleared; Summary is kept and its ratio columns are
                // rewritten.
                result7.Cells.Clear();


                string[] result3array = new string[10000];
                int[] result1array = new int[10000];
                string[] s11name = new string[10000];
                string[] s11comment = new string[10000];

                // This repeats the Lipid index scan, so p must still match Summary's sample
                // columns; a change to Area's headers between the two steps would misalign them.
                int q = 1;
                int p = 2;
                while (result0[0, p].Value != null)
                {
                    p++;
                }
                // Summary row q maps to Calibration row q+1, leaving row 1 for the concentrations.
                while (result6c[q, 0].Value != null)
                {
                    result7c[q + 1, 0].Formula = result6c[q, 0].Text;
                    result7c[q + 1, 1].Formula = result6c[q, 1].Text;
                    s11name[q] = result6c[q, 0].Text.Trim();
                    s11comment[q] = result6c[q, 1].Text.Trim();
                    result3array[q] = result6c[q, 2].Text.Trim();
                    q = q + 1;
                }

                int m = 1;

                string[] separator = new string[] { "##" };
                string s4;
                // This allocates ISTD rows exactly as in the Lipid index step: the last matching
                // Summary row's m+1 is recorded for each spec.
                while (result6c[m, 0].Value != null)
                {
                    for (int r = 0; r < q + 1; r++)
                    {
                        //allocate compound row number
                        if (result3array[r] != null && result3array[r] != "")
                        {
                            if (result3array[r].Contains("##"))
                                s4 = result3array[r].Split(separator, StringSplitOptions.None)[0];
                            else
                                s4 = result3array[r];

                            if (s4.Trim() == result6c[m, 0].Text.Trim()|| s4.Trim() == result6c[m, 1].Text.Trim())
                            {
                                result1array[r] = m + 1;

                            }
                        }
                    }
                    m = m + 1;
                }

                result6c[0, 0].Value = "Compound name";
                result6c[0, 1].Value = "comment";
                result6c[0, 2].Value = "ISTD name";
                result6c[0, 3].Value = "ISTD row";
                result6c[0, 4].Value = "RT";
                result6c[0, 5].Value = "MRM(quan)";
                result6c[0, 6].Value = "MRM(qual)";
                result6c[0, 7].Value = "comment2";

                // Calibration layout: row 0 for headers, row 1 for concentrations ("Conc." in
                // column 2), and compounds from row 2. Sample k sits in column 4+k, so the first
                // sample is in column 6.
                result7c[0, 0].Value = "Compound name";
                result7c[0, 1].Value = "comment";
                result7c[1, 2].Value = "Conc.";

                int m14 = 7;

                for (int z2 = 1; z2 < p; z2++)
                {
                    // A sample header carries its concentration after "##": "Std3##50" puts 50 in
                    // row 1. An unparseable value gives 0, and a header without "##" gets "X",
                    // marking an unknown that is moved out of the fitted block below.
                    if (result6c[0, 7 + z2].Text != "")
                    {
                        result6c[0, 7 + p + z2].Value = result6c[0, 7 + z2].Value?.ToString() + "_ISTD";
                        result7c[0, 4 + z2].Value = result6c[0, 7 + z2].Value;
                        if (result6c[0, 7 + z2].Text.Contains("##"))
                        {
                            double conc=0;
                            string[] s6;
                            s6 = result6c[0, 7 + z2].Text.Split(separator, StringSplitOptions.None);
                            try
                            {
                                conc = Convert.ToDouble(s6[1]);
                                result7c[1, 4 + z2].Formula = conc.ToString();
                            }
                            catch
                            {
                                conc = 0;
                                result7c[1, 4 + z2].Formula = conc.ToString();
                            }
                        }
                        else
                        {
                            result7c[1, 4 + z2].Formula = "X";
                        }

                    }

                }
                // The six statistic columns p+6 to p+11 sit after the sample columns 6 to p+3,
                // with p+4 and p+5 left empty.
                result7c[0, p + 6].Value = "Slope (Intercept=0)";
                result7c[0, p + 7].Value = "Slope";
                result7c[0, p + 8].Value = "Intercept";
                result7c[0, p + 9].Value = "R^2 (Intercept=0)";
                result7c[0, p + 10].Value = "R^2";
                result7c[0, p + 11].Value = "Correl";
                q = 1;
                while (result6c[q, 0].Text != "")
                {
                    // range52 is row 1's concentrations and range53 the compound's ratios in the
                    // same columns. The concentrations are the y values, so the slope turns a
                    // ratio into a concentration. LINEST with const FALSE forces the intercept to
                    // zero, and row 3, column 1 of its statistics is R².
                    IRange range52 = result7.Cells[1, 6, 1, 3 + p];
                    IRange range53 = result7.Cells[q + 1, 6, q + 1, 3 + p];
                    result7c[q + 1, p + 6].Value = "=INDEX(LINEST(" + range52 + "," + range53 + ",false), 0)";
                    result7c[q + 1, p + 7].Value = "=SLOPE(" + range52 + "," + range53 + ")";
                    result7c[q + 1, p + 8].Value = "=Intercept(" + range52 + "," + range53 + ")";
                    result7c[q + 1, p + 9].Value = "=INDEX(LINEST(" + range52 + "," + range53 + ",false,true), 3,1)";
                    result7c[q + 1, p + 10].Value = "=INDEX(LINEST(" + range52 + "," + range53 + ",true,true), 3,1)";
                    result7c[q + 1, p + 11].Value = "=correl(" + range52 + "," + range53 + ")";

                    // For each sample column, the Calibration cell takes the raw value when the
                    // ISTD name contains "_self_", and otherwise the text currently in Summary's
                    // ratio column.
                    for (int r = 1; r < m; r++)
                    {
                        for (int z2 = 1; z2 < p; z2++)
                        {
                            if (result6c[q, 2].Text.Contains("_self_"))
                            {
                                result6c[q, m14 + p + z2].Value = result6c[q, 7 + z2].Text;
                                result7c[q + 1, z2 + 4].Value = result6c[q, 7 + z2].Text;

                            }
                            else
                            {
                                result7c[q + 1, z2 + 4].Value = result6c[q, m14 + p + z2].Text;
                            }
                        }

                        // A matching ISTD entry overwrites that copy with a number: the value
                        // times the factor, divided by the ISTD value. Area 500, factor 2 and ISTD
                        // 1000 give 1.
                        if (result6c[q, 0].Text == s11name[r] || (s11comment[r] != "" && result6c[q, 1].Text == s11comment[r]))
                        {
                            if (result3array[r] != "")
                            {
                                result6c[q, 3].Value = result1array[r];

                                for (int l = 1; l < p; l++)
                                {
                                    if ((result6c[q, (7 + l)].Value != null) && (result1array[r] != 0))
                                    {
                                        double compound, ISTD;
                                        if (double.TryParse(result6c[q, 7 + l].Text, out compound) &&
                                            double.TryParse(result6c[(result1array[r]) - 1, 7 + l].Text, out ISTD) &&
                                            ISTD != 0 && compound != 0)
                                        {

                                            double ratio;
                                            ratio = 1;
                                            if ((result3array[r]).Contains("##"))
                                            {
                                                string[] sa;
                                                sa = (result3array[r]).Split(separator, StringSplitOptions.None);
                                                try
                                                {
                                                    ratio = Convert.ToDouble(sa[1]);
                                                }
                                                catch
                                                {
                                                    ratio = 1;
                                                }
                                            }

                                            if (ratio > 0)
                                            {
                                                compound = compound * ratio;
                                            }

                                            // Summary gets the same cell-referencing formula as in
                                            // the Lipid index step, while Calibration gets the
                                            // computed number.
                                            result6c[q, m14 + p + l].Value = "=" + result6c[q, 7 + l].Address + "/" + result6c[(result1array[r]) - 1, 7 + l].Address + "*" + ratio.ToString();
                                            result7c[q + 1, l + 4].Value = compound / ISTD;

                                        }
                                        if (double.TryParse(result6c[q, 7 + l].Text, out compound) &&
                                            !double.TryParse(result6c[(result1array[r]) - 1, 7 + l].Text, out ISTD))
                                        {
                                            // A missing or non-numeric ISTD value is marked "ISTD
                                            // er" on both sheets.
                                            result6c[q, m14 + p + l].Value = "ISTD er";
                                            result7c[q + 1, 4 + l].Value = "ISTD er";

                                        }

                                        if (!double.TryParse(result6c[q, 7 + l].Text, out compound) &&
                                            double.TryParse(result6c[(result1array[r]) - 1, 7 + l].Text, out ISTD))
                                        {
                                            // A non-numeric compound value with a numeric ISTD
                                            // shows "ND" on Summary and the text "0" on
                                            // Calibration.
                                            result6c[q, m14 + p + l].Value = "ND";
                                            result7c[q + 1, 4 + l].Value = "0";

                                        }





                                    }
                                }


                            }

                        }

                    }
                    // Slope and intercept are read back from the formula cells, and a failed
                    // conversion gives 0.
                    double Slope, Intercept, conc, strength;
                    try { Slope = Convert.ToDouble(result7c[q + 1, p + 7].Value); }
                    catch { Slope = 0; }
                    try { Intercept = Convert.ToDouble(result7c[q + 1, p + 8].Value); }
                    catch { Intercept = 0; }

                    // In this loop, conc holds the row's ratio and strength the concentration from
                    // row 1. The prediction Slope*conc + Intercept is compared with strength:
                    // outside 50–150% of the prediction the cell is filled strong red, and outside
                    // 80–120% pale red. With a prediction of 100, a concentration of 130 is pale,
                    // 40 is strong and 110 is left alone. A failed conversion sets both values to
                    // 0.
                    for (int l = 2; l < p; l++)
                    {
                        try { conc = Convert.ToDouble(result7c[q + 1, l + 4].Value); strength = Convert.ToDouble(result7c[1, 4 + l].Value); }
                        catch { conc = 0; strength = 0; }
                        if (((Slope * conc) + Intercept) * 0.5 > strength || ((Slope * conc) + Intercept) * 1.5 < strength)
                        {
                            result7c[q + 1, l + 4].Interior.Color = Color.FromArgb(255, 108, 108);
                        }
                        else if (((Slope * conc) + Intercept) * 0.8 > strength || ((Slope * conc) + Intercept) * 1.2 < strength)
                        {
                            result7c[q + 1, l + 4].Interior.Color = Color.FromArgb(255, 208, 208);
                        }
                    }
                    q = q + 1;
                }
                // y starts at column 6, the first sample column, and walks row 1 until a cell is
                // empty. Each "X" column is copied (header, marker and every compound row) to the
                // block that starts at p+13+yy, and then deleted.
                int y = m14 - 1;
                int yy = 0;
                while (result7c[1, y].Text != "")
                {
                    if (result7c[1, y].Text == "X")
                    {
                        result7c[0, p + 13 + yy].Value = result7c[0, y].Text;
                        result7c[1, p + 13 + yy].Value = result7c[1, y].Text;

                        q = 2;

                        while (result7c[q, 0].Text != "")
                        {
                            result7c[q, p + 13 + yy].Value = result7c[q, y].Text;

                            q = q + 1;
                        }




                        // After the delete, the columns to the right shift left. Decrementing y
                        // re-checks the column that moved into place, and decrementing p keeps p+6
                        // to p+11 on the moved statistics. Example: with p=8, the first X is
                        // written to column 21 and shifts to 20, which is the new p (7) plus 13;
                        // the next X goes to 7+13+1 = 21, right beside it.
                        result7c[1, y].EntireColumn.Delete();
                        y = y - 1;
                        p = p - 1;
                        yy = yy + 1;
                    }
                    y = y + 1;
                }
                
                
                // data5 keeps each row's intercept-zero slope for the unknown-sample calculation
                // below. Rows whose R² is not numeric keep 0.
                double[] data5 = new double[10000];
                double[] data6 = new double[10000];
                double[] data7 = new double[10000];

                q = 2;
                while (result7c[q, 0].Text != "")
                {
                    double data, data2, data3;
                    // The intercept-zero slope is read only when that row's R² parses. The R² cell
                    // is then banded: above 0.99 green, above 0.9 yellow, otherwise red. A
                    // non-numeric R² is gray, and exactly 0.99 counts as yellow.
                    if (double.TryParse(result7c[q, p + 9].Text, out data))
                    {
                        data5[q] = double.Parse(result7c[q, p + 6].Text);
                        try { 
                            // Parse failures on the slope or intercept set both data6 and data7 to
                            // 0.
                            data6[q] = double.Parse(result7c[q, p +7].Text); 
                            data7[q] = double.Parse(result7c[q, p +8].Text); 
                        }
                        catch { 
                        data6[q] = 0; 
                            data7[q] = 0; 
                        }

                        if (data > 0.99)
                        {
                            result7c[q, p + 9].Interior.Color = Color.FromArgb(224, 255, 224);//pale green
                        }
                        else if (data > 0.9)
                        {
                            result7c[q, p + 9].Interior.Color = Color.FromArgb(255, 255, 175);//LightYellow
                        }
                        else
                        {
                            result7c[q, p + 9].Interior.Color = Color.FromArgb(255, 208, 208);//pale red

                        }
                    }
                    else
                    {
                        result7c[q, p + 9].Interior.Color = Color.FromArgb(224, 224, 224);//gray
                    }

                    // The full-fit R² gets the same banding and thresholds.
                    if (double.TryParse(result7c[q, p + 10].Text, out data2))
                    {
                        if (data2 > 0.99)
                        {
                            result7c[q, p + 10].Interior.Color = Color.FromArgb(224, 255, 224);//pale green
                        }
                        else if (data2 > 0.9)
                        {
                            result7c[q, p + 10].Interior.Color = Color.FromArgb(255, 255, 175);//LightYellow
                        }
                        else
                        {
                            result7c[q, p + 10].Interior.Color = Color.FromArgb(255, 208, 208);//pale red

                        }
                    }
                    else
                    {
                        result7c[q, p + 10].Interior.Color = Color.FromArgb(224, 224, 224);//gray
                    }

                    // CORREL gets the same banding and thresholds.
                    if (double.TryParse(result7c[q, p + 11].Text, out data3))
                    {
                        if (data3 > 0.99)
                        {
                            result7c[q, p + 11].Interior.Color = Color.FromArgb(224, 255, 224);//pale green
                        }
                        else if (data3 > 0.9)
                        {
                            result7c[q, p + 11].Interior.Color = Color.FromArgb(255, 255, 175);//LightYellow
                        }
                        else
                        {
                            result7c[q, p + 11].Interior.Color = Color.FromArgb(255, 208, 208);//pale red

                        }
                    }
                    else
                    {
                        result7c[q, p + 11].Interior.Color = Color.FromArgb(224, 224, 224);//gray
                    }

                    q = q + 1;
                }


                // u starts at p+13, the block of moved unknown columns, and walks row 0 until a
                // header is empty. Each "X" column gets a result column at u+yy+2, after the yy
                // moved columns: with yy=2 the block is p+13 and p+14, and the results go to p+17
                // and p+18.
                int u = p + 8 + 5;
                while (result7c[0, u].Text != "")
                {
                    if (result7c[1, u].Text == "X")
                    {
                        result7c[0, u + yy + 2].Value = result7c[0, u].Text + "_calc";
                        result7c[1, u + yy + 2].Value = "calc";
                        q = 2;

                        while (result7c[q, 0].Text != "")
                        {
                            double data;
                            if (double.TryParse(result7c[q, u].Text, out data))
                            {
                                // At listbox_quan2 index 0, the result is a formula of the ratio
                                // times the row's Slope cell plus its Intercept cell. At index 1
                                // it is the ratio times the stored intercept-zero slope. Any other
                                // index leaves the cell empty, and so does a non-numeric ratio.
                                if (listbox_quan2.SelectedIndex == 0)
                                {
                                    result7c[q, u + yy + 2].Value = "=" + data.ToString() + " *" + result7c[q, p + 7].Address + "+" + result7c[q, p + 8].Address;
                                }
                                else if (listbox_quan2.SelectedIndex == 1)
                                {
                                    result7c[q, u + yy + 2].Value = data * data5[q];
                                }
                            }
                            q = q + 1;
                        }
                      
                    }
                    u = u + 1;
                }
                
                //2行目の列幅を自動調整
                result6.Cells["A2:ZZ2"].Columns.AutoFit();
            }
            finally { wiz4.ReleaseLock(); }
        }





        /// <summary>
        /// Reads the data bar's minimum and maximum from two text boxes, and stops with a status
        /// message if either does not parse. Otherwise it replaces every conditional format on the
        /// active worksheet with one data bar scaled between those two fixed numbers.
        /// </summary>
        private void Button_Data_Bar_Click(object sender, RoutedEventArgs e)
        {
            String textvalue = TextBox_update2.Text;
            String textvalue2 = TextBox_update_welrilin.Text;
            double datavalue1 = 0;
            double datavalue2 = 0;
            double valueTemp = 0;

            if (double.TryParse(textvalue, out valueTemp))
            {
                datavalue1 = valueTemp;
            }
            else
            {
                TextBox_update.Text = "Data bar Min value Error " + DateTime.Now.ToString();
                return;
            }

            if (double.TryParse(textvalue2, out valueTemp))
            {
                datavalue2 = valueTemp;
            }
            else
            {
                TextBox_update.Text = "Data bar Max value Error " + DateTime.Now.ToString();
                return;
            }

            wiz4.GetLock();
            try
            {
                // The format goes on whichever sheet is active in the view when the button is
                // pressed, not on a fixed sheet.
                IFormatConditions formatConditions = wiz4.ActiveWorksheet.Cells.FormatConditions;
                // Remove any existing conditional formats from the range.
                formatConditions.Delete();
                IDatabar databar = formatConditions.AddDatabar().Databar;
                IDataBarBorder border = databar.BarBorder;
                border.Type = DataBarBorderType.Solid;
                border.Color.ThemeColor = SpreadsheetGear.Themes.ColorSchemeIndex.Accent1;
                // Both end points are fixed numbers, so the bar lengths do not follow the data's
                // own minimum and maximum.
                databar.MinPoint.Modify(ConditionValueTypes.Number, (object)datavalue1);
                databar.MaxPoint.Modify(ConditionValueTypes.Number, (object)datavalue2);
            }
            finally { wiz4.ReleaseLock(); }
        }
    }
}
