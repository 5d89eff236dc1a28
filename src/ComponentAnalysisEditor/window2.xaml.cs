/*
 * Mirrors every sample in DataManager.Instance.Samples into named sheets of the wiz2 workbook view
 * and reads the user's edits back. The constructor writes one column per sample, ordered by Name,
 * and one row per entry index under a header row. The update and AutoPick handlers walk the same
 * ordered sequence, so a column is matched to its sample only by position. Both handlers parse the
 * edited cells into each entry, recompute baseline and peak figures with CalculateBaseline and
 * CalculateAll, set the Ja class, recolor the range cells and then refresh through UIManager. Cell
 * access sits between wiz2.GetLock and a ReleaseLock in a finally block.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using Arction.Wpf.Charting;
using Arction.Wpf.Charting.SeriesXY;
using Arction.Wpf.Charting.Titles;
using Arction.Wpf.Charting.Axes;
using System.Linq;

using SpreadsheetGear;
using SpreadsheetGear.Advanced.Cells;
using SpreadsheetGear.Windows.Controls;
using System.Windows.Forms;

using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Media;
using Color = SpreadsheetGear.Color;
using Brushes = System.Windows.Media.Brushes;
using Arction.Wpf.Charting.Views.ViewXY;
using System.Security.Policy;

namespace ComponentAnalysisEditor
{
    /// <summary>
    /// Window2.xaml の相互作用ロジック
    /// </summary>
    public partial class Window2 : System.Windows.Window
    {
        /// <summary>
        /// The workbook loaded by InitializeComponent must already hold sheets named "Compound
        /// name", "comment", "comment2", "Alignment", "Range Start - End", "ISTD", "Area_value" and
        /// "Intensity_threshold", since each one is looked up by name. On "Compound name", the ID
        /// is in column 0 and sample n (counting from 1) is in column n. The two comment sheets
        /// have ID and name, then sample n in column n+1. The other five have ID, name and comment,
        /// then sample n in column n+2. Example: the second sample by name fills column 2, 3 or 4
        /// of those sheets.
        /// </summary>
        public Window2()
        {
            InitializeComponent();

            // The query is deferred and runs when the foreach starts. Each handler builds its own
            // query, so if Samples gains, loses or renames a sample between calls, the columns
            // written here no longer line up with the samples read back.
            var collection = from Sample in DataManager.Instance.Samples
                             orderby Sample.Name
                             select Sample;

            // GetLock takes the workbook set's lock so cells can be changed from this thread. The
            // finally block releases it even if a sheet lookup or a cell write throws.
            wiz2.GetLock();
            try
            {
                IWorkbook workbook = wiz2.ActiveWorkbook;

                IRange cellscompound = workbook.Worksheets["Compound name"].Cells;

                IWorksheet worksheetcomment1 = workbook.Worksheets["comment"];
                IRange cellcomment1 = worksheetcomment1.Cells;
                IWorksheetWindowInfo comment_sheetWindowInfo = worksheetcomment1.WindowInfo;

                IWorksheet worksheetcomment2 = workbook.Worksheets["comment2"];
                IRange cellcomment2 = worksheetcomment2.Cells;
                IWorksheetWindowInfo comment2_sheetWindowInfo = worksheetcomment2.WindowInfo;

                IWorksheet worksheetAlignment = workbook.Worksheets["Alignment"];
                IRange cellAlignment = worksheetAlignment.Cells;
                IWorksheetWindowInfo Alignment_sheetWindowInfo = worksheetAlignment.WindowInfo;

                IWorksheet worksheetRangeStart = workbook.Worksheets["Range Start - End"];
                IRange cellRangeStart = worksheetRangeStart.Cells;
                IWorksheetWindowInfo Range_sheetWindowInfo = worksheetRangeStart.WindowInfo;

                IWorksheet worksheetISTD = workbook.Worksheets["ISTD"];
                IRange cellISTD = worksheetISTD.Cells;
                IWorksheetWindowInfo ISTD_sheetWindowInfo = worksheetISTD.WindowInfo;

                IWorksheet worksheetArea = workbook.Worksheets["Area_value"];
                IRange cellArea = worksheetArea.Cells;
                IWorksheetWindowInfo Area_sheetWindowInfo = worksheetArea.WindowInfo;

                IWorksheet worksheetIntensity = workbook.Worksheets["Intensity_threshold"];
                IRange cellIntensity = worksheetIntensity.Cells;
                IWorksheetWindowInfo Intensity_threshold_sheetWindowInfo = worksheetArea.WindowInfo;

                // Example: a TimeFrom of 1.23456 and a TimeTo of 2.5 become the cell text "1.235 _
                // 2.5".
                int roundValue = System.Convert.ToInt32("3"); // RT position TextBox cuts the value according to this digit.

                // Row 0 holds headers, so entry i2 lands in row i2 + 1. addcolumn1 counts samples
                // from 1 and is the only thing that ties a column to a sample.
                cellscompound[0, 0].Value = "ID";
                int addcolumn1 = 1;
                foreach (var item in collection)
                {
                    // Output the sample name in the heading line
                    cellscompound[0, addcolumn1].Value = item.Name;

                    for (int i2 = 0; i2 < item.Data.Count; i2++)
                    {
                        // Assigning through Formula enters the text as if it were typed, so a
                        // numeric ID becomes a number cell. Each sample in turn overwrites this
                        // column, so the last sample to reach a row decides its ID.
                        cellscompound[i2 + 1, 0].Formula = Convert.ToString(item.Data[i2].Compound.Id);
                        cellscompound[i2 + 1, addcolumn1].Formula = item.Data[i2].Compound.Name;

                        // For the first sample the left neighbour is the ID column, so the tint
                        // appears only if a name equals its ID text. From the second sample on, a
                        // light cyan cell marks an entry whose compound name matches the previous
                        // sample at the same row.
                        if (cellscompound[i2 + 1, addcolumn1].Formula == cellscompound[i2 + 1, addcolumn1 - 1].Formula)
                        {
                            cellscompound[i2 + 1, addcolumn1].Interior.Color = Color.FromArgb(220, 255, 255);
                        }
                    }
                    // These fixed headers are written again on every sample pass. Only the sample
                    // header at addcolumn1 + 2 differs between passes.
                    cellRangeStart[0, 0].Value = "ID";
                    cellRangeStart[0, 1].Value = "Compund name";
                    cellRangeStart[0, 2].Value = "comment";

                    cellRangeStart[0, addcolumn1 + 2].Value = item.Name;

                    // Each range cell holds "from _ to", with both ends rounded to roundValue
                    // digits. The update handler splits this text on '_' to get TimeFrom and
                    // TimeTo back, so the separator has to stay.
                    for (int i2 = 0; i2 < item.Data.Count; i2++)
                    {
                        // Output the Range Start - End
                        cellRangeStart[i2 + 1, addcolumn1 + 2].Value = Convert.ToString(Math.Round(item.Data[i2].TimeFrom, roundValue)) + " _ " + Convert.ToString(Math.Round(item.Data[i2].TimeTo, roundValue));

                        // Compound name corresponds to ID
                        cellRangeStart[i2 + 1, 0].Formula = Convert.ToString(item.Data[i2].Compound.Id);
                        cellRangeStart[i2 + 1, 1].Formula = item.Data[i2].Compound.Name;
                        // Comment is trimmed here and on the comment sheet, but the Alignment,
                        // ISTD, Area_value and Intensity_threshold sheets receive it untrimmed.
                        cellRangeStart[i2 + 1, 2].Formula = item.Data[i2].Comment.Trim();

                        // Output the color corresponding to calc mode
                        switch (item.Data[i2].Ja)
                        {
                            // A Ja value other than "0" to "4" matches no case and leaves the
                            // cell's fill as it was. Both handlers apply the same five colours
                            // after they recompute Ja.
                            case "0":
                                cellRangeStart[i2 + 1, addcolumn1 + 2].Interior.Color = Color.FromArgb(255, 255, 255); // No peak
                                break;
                            case "1":
                                cellRangeStart[i2 + 1, addcolumn1 + 2].Interior.Color = Color.FromArgb(255, 220, 220); // Boundary between peak and noise
                                break;
                            case "2":
                                cellRangeStart[i2 + 1, addcolumn1 + 2].Interior.Color = Color.FromArgb(255, 255, 210); // Only Within Noise
                                break;
                            case "3":
                                cellRangeStart[i2 + 1, addcolumn1 + 2].Interior.Color = Color.FromArgb(230, 255, 230); // normal
                                break;
                            case "4":
                                cellRangeStart[i2 + 1, addcolumn1 + 2].Interior.Color = Color.FromArgb(200, 200, 200); // No area within range
                                break;
                        }
                    }

                    //comment
                    cellcomment1[0, addcolumn1 + 1].Value = item.Name;
                    // The comment sheets have no comment column, so their sample columns sit one
                    // to the left of the other sheets': sample n is in column n+1.
                    cellcomment1[0, 0].Value = "ID";
                    cellcomment1[0, 1].Value = "Compound name";

                    cellcomment2[0, addcolumn1 + 1].Value = item.Name;
                    cellcomment2[0, 0].Value = "ID";
                    cellcomment2[0, 1].Value = "Compound name";

                    for (int i2 = 0; i2 < item.Data.Count; i2++)
                    {
                        // Compound name corresponds to ID
                        cellcomment1[i2 + 1, 0].Formula = Convert.ToString(item.Data[i2].Compound.Id);
                        // Comment goes in through Value, so it is stored as literal text. The
                        // handlers read it back from the cell's Text into Comment.
                        cellcomment1[i2 + 1, addcolumn1 + 1].Value = item.Data[i2].Comment.Trim();
                        cellcomment1[i2 + 1, 1].Formula = item.Data[i2].Compound.Name;

                        cellcomment2[i2 + 1, 0].Formula = Convert.ToString(item.Data[i2].Compound.Id);
                        // Comment2 is copied as stored, without the trimming that Comment gets.
                        cellcomment2[i2 + 1, addcolumn1 + 1].Value = item.Data[i2].Comment2;
                        cellcomment2[i2 + 1, 1].Formula = item.Data[i2].Compound.Name;
                    }

                    //Alignment
                    cellAlignment[0, addcolumn1 + 2].Value = item.Name;
                    cellAlignment[0, 0].Value = "ID";
                    cellAlignment[0, 1].Value = "Compound name";
                    cellAlignment[0, 2].Value = "comment";

                    for (int i2 = 0; i2 < item.Data.Count; i2++)
                    {
                        // The value of item.Alignment is copied to the Alignment sheet
                        // Compound name corresponds to ID
                        cellAlignment[i2 + 1, 0].Formula = Convert.ToString(item.Data[i2].Compound.Id);
                        // Alignment is written as a number through Value. The handlers read it
                        // back from the cell's Text and reset anything they cannot parse to 0.
                        cellAlignment[i2 + 1, addcolumn1 + 2].Value = item.Data[i2].Alignment;
                        cellAlignment[i2 + 1, 1].Formula = item.Data[i2].Compound.Name;
                        cellAlignment[i2 + 1, 2].Formula = item.Data[i2].Comment;
                    }

                    //ISTD
                    cellISTD[0, addcolumn1 + 2].Value = item.Name;
                    cellISTD[0, 0].Value = "ID";
                    cellISTD[0, 1].Value = "Compound name";
                    cellISTD[0, 2].Value = "comment";

                    for (int i2 = 0; i2 < item.Data.Count; i2++)
                    {
                        cellISTD[i2 + 1, 0].Formula = Convert.ToString(item.Data[i2].Compound.Id);
                        // ISTD goes in through Value, but the handlers read it back from Formula.
                        // Whatever the user types, including the text of a formula, becomes the
                        // stored ISTD string.
                        cellISTD[i2 + 1, addcolumn1 + 2].Value = item.Data[i2].ISTD;
                        cellISTD[i2 + 1, 1].Formula = item.Data[i2].Compound.Name;
                        cellISTD[i2 + 1, 2].Formula = item.Data[i2].Comment;
                    }
                    //Area_value
                    cellArea[0, addcolumn1 + 2].Value = item.Name;
                    cellArea[0, 0].Value = "ID";
                    cellArea[0, 1].Value = "Compound name";
                    cellArea[0, 2].Value = "comment";


                    for (int i2 = 0; i2 < item.Data.Count; i2++)
                    {
                        cellArea[i2 + 1, 0].Formula = Convert.ToString(item.Data[i2].Compound.Id);
                        // Area_value is written as stored. The update handler copies the cell text
                        // back without checking it, and the text "above_baseline" changes how the
                        // peak edge heights are set.
                        cellArea[i2 + 1, addcolumn1 + 2].Value = item.Data[i2].Area_value;
                        cellArea[i2 + 1, 1].Formula = item.Data[i2].Compound.Name;
                        cellArea[i2 + 1, 2].Formula = item.Data[i2].Comment;
                    }
                    //Intensity_threshold
                    cellIntensity[0, addcolumn1 + 2].Value = item.Name;
                    cellIntensity[0, 0].Value = "ID";
                    cellIntensity[0, 1].Value = "Compound name";
                    cellIntensity[0, 2].Value = "comment";


                    for (int i2 = 0; i2 < item.Data.Count; i2++)
                    {
                        cellIntensity[i2 + 1, 0].Formula = Convert.ToString(item.Data[i2].Compound.Id);
                        // Intensity_threshold is kept as a string. The update handler keeps a new
                        // value only if double.TryParse accepts the cell text and otherwise sets
                        // "0", because the value is later passed through Double.Parse.
                        cellIntensity[i2 + 1, addcolumn1 + 2].Value = item.Data[i2].Intensity_threshold;
                        cellIntensity[i2 + 1, 1].Formula = item.Data[i2].Compound.Name;
                        cellIntensity[i2 + 1, 2].Formula = item.Data[i2].Comment;
                    }

                    // Set frozen
                    comment_sheetWindowInfo.ScrollRow = 0;
                    // Freezing row 0 keeps the headers in view. Two columns are frozen on the
                    // comment sheets (ID, name) and three on the others (ID, name, comment). The
                    // same values are applied again on every sample pass. The "Compound name" and
                    // "Intensity_threshold" sheets get no frozen panes here.
                    comment_sheetWindowInfo.ScrollColumn = 0;
                    comment_sheetWindowInfo.SplitRows = 1;
                    comment_sheetWindowInfo.SplitColumns = 2;
                    comment_sheetWindowInfo.FreezePanes = true;

                    comment2_sheetWindowInfo.ScrollRow = 0;
                    comment2_sheetWindowInfo.ScrollColumn = 0;
                    comment2_sheetWindowInfo.SplitRows = 1;
                    comment2_sheetWindowInfo.SplitColumns = 2;
                    comment2_sheetWindowInfo.FreezePanes = true;

                    Alignment_sheetWindowInfo.ScrollRow = 0;
                    Alignment_sheetWindowInfo.ScrollColumn = 0;
                    Alignment_sheetWindowInfo.SplitRows = 1;
                    Alignment_sheetWindowInfo.SplitColumns = 3;
                    Alignment_sheetWindowInfo.FreezePanes = true;

                    Range_sheetWindowInfo.ScrollRow = 0;
                    Range_sheetWindowInfo.ScrollColumn = 0;
                    Range_sheetWindowInfo.SplitRows = 1;
                    Range_sheetWindowInfo.SplitColumns = 3;
                    Range_sheetWindowInfo.FreezePanes = true;

                    ISTD_sheetWindowInfo.ScrollRow = 0;
                    ISTD_sheetWindowInfo.ScrollColumn = 0;
                    ISTD_sheetWindowInfo.SplitRows = 1;
                    ISTD_sheetWindowInfo.SplitColumns = 3;
                    ISTD_sheetWindowInfo.FreezePanes = true;

                    Area_sheetWindowInfo.ScrollRow = 0;
                    Area_sheetWindowInfo.ScrollColumn = 0;
                    Area_sheetWindowInfo.SplitRows = 1;
                    Area_sheetWindowInfo.SplitColumns = 3;
                    Area_sheetWindowInfo.FreezePanes = true;

                    // The next sample moves one column to the right on every sheet.
                    addcolumn1++;
                }
            }
            finally
            {
                wiz2.ReleaseLock();
            }
        }
        /// <summary>
        /// Saves the whole workbook as an Open XML workbook to the chosen path, whatever extension
        /// the user typed. Cancelling the dialog returns before the status text or the lock is
        /// touched.
        /// </summary>
        private void Button_save_Click(object sender, RoutedEventArgs e)
        {
            SpreadsheetGear.IWorkbook workbook = wiz2.ActiveWorkbook;

            System.Windows.Forms.SaveFileDialog sfd = new
                System.Windows.Forms.SaveFileDialog();
            //Set File name
            sfd.FileName = "新しいファイル.xlsx";
            //Set initial directory
            sfd.InitialDirectory = @"C:\";
            //Filter specifies the spreadsheet file or all files
            sfd.Filter = "HTMLファイル(*.xlsx;*.htm)|*.html;*.htm|すべてのファイル(*.*)|*.*";
            //When opening the dialog, all files is selected
            sfd.FilterIndex = 2;
            //Dialog title bar title
            sfd.Title = "保存先のファイルを選択してください";
            // RestoreDirectory puts the process's current directory back when the dialog closes,
            // so relative paths used elsewhere keep resolving as before.
            sfd.RestoreDirectory = true;
            //Prompt before overwriting if the selected file already exists
            sfd.OverwritePrompt = true;
            //Prompt if path does not exist when saving file
            sfd.CheckPathExists = true;

            if (sfd.ShowDialog() != System.Windows.Forms.DialogResult.OK) { return; }
            TextboxUpdate.Text = "Save file " + sfd.FileName.ToString();

            // The save runs under the same workbook-set lock as the cell edits. The lock is
            // released in finally even if SaveAs throws, for example on a locked or read-only
            // file.
            wiz2.GetLock();
            try
            {
                workbook.SaveAs(sfd.FileName, SpreadsheetGear.FileFormat.OpenXMLWorkbook);
            }
            finally { wiz2.ReleaseLock(); }
        }
        /// <summary>
        /// Reads every editable sheet back into the entries, recomputes the peak results and the Ja
        /// class, and recolors the range cells. The order of steps matters. Alignment, Area_value
        /// and Intensity_threshold are read before the range cells are parsed, so the recalculation
        /// in the same pass uses the new threshold and area mode. Comments are read only after the
        /// other sheets have already been given each entry's old Comment, so an edited comment
        /// reaches those sheets on the next update.
        /// </summary>
        private void Button1_Click(object sender, RoutedEventArgs e)
        {
            TextboxUpdate.Text = "Update " + System.DateTime.Now.ToString();

            SpreadsheetGear.IWorkbook workbook = wiz2.ActiveWorkbook;//Read back spread by spread and update
            var collection = from Sample in DataManager.Instance.Samples
                             orderby Sample.Name
                             select Sample;

            wiz2.GetLock();
            try
            {
                IRange cell2 = workbook.Worksheets["Range Start - End"].Cells;

                IRange cell3c = workbook.Worksheets["comment"].Cells;

                IRange cell3c2 = workbook.Worksheets["comment2"].Cells;

                IRange cellAlign = workbook.Worksheets["Alignment"].Cells;

                IRange cellscompound = workbook.Worksheets["Compound name"].Cells;

                IRange cellISTD = workbook.Worksheets["ISTD"].Cells;

                IRange cellArea = workbook.Worksheets["Area_value"].Cells;

                IRange cellint_value = workbook.Worksheets["Intensity_threshold"].Cells;

                // Columns are matched to samples by this counter, over the same name order the
                // constructor used.
                int addcolumn1 = 1;

                foreach (var item in collection)
                {
                    // Process the header line
                    cellscompound[0, addcolumn1].Value = item.Name;

                    // Row i2 + 1 must still belong to entry i2, because nothing here checks the ID
                    // column before a row is read.
                    for (int i2 = 0; i2 < item.Data.Count; i2++)
                    {
                        // Update alignment from table cell
                        double vv;
                        // Text is the cell's displayed text, parsed with the current culture. An
                        // empty cell also fails the parse, so a blank Alignment cell is set to 0
                        // and reported as well.
                        if (double.TryParse(cellAlign[i2 + 1, addcolumn1 + 2].Text, out vv))
                        {
                            item.Data[i2].Alignment = vv;
                        }
                        else
                        {
                            item.Data[i2].Alignment = 0.0;
                            cellAlign[i2 + 1, addcolumn1 + 2].Value = 0;
                            // One modal box appears for each bad cell, shown while the workbook
                            // lock is held. The address tells the user which cell was reset.
                            System.Windows.Forms.MessageBox.Show("A non-numeric string is detected, so the value of the corresponding cell is changed to 0." + ">>>" + "tab:alignment," + cellAlign[i2 + 1, addcolumn1 + 2].Address);
                        }
                        // Compound name corresponds to ID
                        cellscompound[i2 + 1, addcolumn1].Formula = item.Data[i2].Compound.Name;
                        // The ID column is rewritten as the constructor wrote it.
                        cellscompound[i2 + 1, 0].Formula = Convert.ToString(item.Data[i2].Compound.Id);
                    }
                    // Process the Area_value sheet
                    cellArea[0, addcolumn1 + 2].Value = item.Name;

                    for (int i2 = 0; i2 < item.Data.Count; i2++)
                    {
                        // Update Area_value from table cell
                        // Compound name corresponds to ID
                        cellArea[i2 + 1, 2].Formula = item.Data[i2].Comment;
                        cellArea[i2 + 1, 1].Formula = item.Data[i2].Compound.Name;
                        // Area_value takes the displayed text as it is, with no check. An empty
                        // cell gives an empty string.
                        item.Data[i2].Area_value = cellArea[i2 + 1, addcolumn1 + 2].Text;
                    }
                    cellint_value[0, addcolumn1 + 2].Value = item.Name;

                    for (int i2 = 0; i2 < item.Data.Count; i2++)
                    {
                        // Update Intensity_threshold from table cell
                        // Compound name corresponds to ID
                        cellint_value[i2 + 1, 2].Formula = item.Data[i2].Comment;
                        cellint_value[i2 + 1, 1].Formula = item.Data[i2].Compound.Name;

                        // An empty cell has a null Value and becomes "0" with no message. A
                        // non-empty cell must parse as a double, or it is reset to "0" with a
                        // message. The text itself is stored, not the parsed number, and the
                        // Double.Parse call below reads it again; that succeeds because the text
                        // already passed the same parse here.
                        if (cellint_value[i2 + 1, addcolumn1 + 2].Value == null)
                        {
                            item.Data[i2].Intensity_threshold = "0";
                        }
                        else
                        {
                            double val;
                            if (double.TryParse(cellint_value[i2 + 1, addcolumn1 + 2].Text, out val))
                            {
                                item.Data[i2].Intensity_threshold = cellint_value[i2 + 1, addcolumn1 + 2].Text;
                            }
                            else
                            {
                                item.Data[i2].Intensity_threshold = "0";
                                cellint_value[i2 + 1, addcolumn1 + 2].Value = "0";
                                System.Windows.Forms.MessageBox.Show("A non-numeric string is detected, so the value of the corresponding cell is changed to 0." + ">>>" + "tab:Intensity_threshold," + cellint_value[i2 + 1, addcolumn1 + 2].Address);
                            }
                        }
                    }

                    // Process the RangeStart~End sheet
                    cell2[0, addcolumn1 + 2].Value = item.Name;

                    // The range text must contain '_' after its first character. "1.2 _ 3.4"
                    // splits into "1.2 " and " 3.4", which double.Parse accepts because spaces
                    // around a number are allowed. Text with no '_', or text that starts with '_',
                    // sets both ends to zero. Any parts after a second '_' are ignored. A parse
                    // failure is swallowed: if only the second part is bad, TimeFrom takes the new
                    // value and TimeTo keeps its old one.
                    for (int i2 = 0; i2 < item.Data.Count; i2++)
                    {
                        // Update RangeSE from table cell
                        if (cell2[i2 + 1, addcolumn1 + 2].Text.IndexOf("_") > 0)
                        {
                            string buf = cell2[i2 + 1, addcolumn1 + 2].Text;

                            string[] s1 = buf.Split('_');
                            try { item.Data[i2].TimeFrom = double.Parse(s1[0]); item.Data[i2].TimeTo = double.Parse(s1[1]); }
                            catch { }
                        }
                        else { item.Data[i2].TimeFrom = 0; item.Data[i2].TimeTo = 0; }


                        // Compound name corresponds to ID
                        cell2[i2 + 1, 1].Formula = item.Data[i2].Compound.Name;
                        cell2[i2 + 1, 2].Formula = item.Data[i2].Comment;
                    }
                    // Calculate the baseline and peak values corresponding to ID
                    for (int i2 = 0; i2 < item.Data.Count; i2++)
                    {
                        // Baseline is computed for the parsed window first, because CalculateAll
                        // receives it as an argument. The res slots read after the call are: 0 for
                        // RT, 1 for Maxvalue, 2 for Integral, 3 and 5 for the peak edges, 7 for
                        // the width, and 8 and 9 for the edge heights.
                        item.Data[i2].Baseline = item.Data[i2].CalculateBaseline(item.Data[i2].TimeFrom, item.Data[i2].TimeTo);
                        double[] res = new double[10];
                        item.Data[i2].CalculateAll(item.Data[i2].TimeFrom, item.Data[i2].TimeTo, Double.Parse(item.Data[i2].Intensity_threshold), res, item.Data[i2].Area_value, item.Data[i2].Baseline);
                        item.Data[i2].RT_From = res[3];
                        item.Data[i2].RT_To = res[5];
                        item.Data[i2].Peak_Width = res[7];
                        item.Data[i2].RT = res[0];
                        item.Data[i2].Maxvalue = res[1];
                        item.Data[i2].Integral = res[2];
                        // In "above_baseline" mode both edge heights are set to the baseline
                        // instead of res[8] and res[9].
                        if (item.Data[i2].Area_value == "above_baseline")
                        {
                            item.Data[i2].RT_From_y = item.Data[i2].Baseline;
                            item.Data[i2].RT_To_y = item.Data[i2].Baseline;
                        }
                        else
                        {
                            item.Data[i2].RT_From_y = res[8];
                            item.Data[i2].RT_To_y = res[9];
                        }

                        // The first test that matches sets Ja. An Integral of 0 gives "4" when a
                        // window was set (TimeTo above 1e-8) and "0" when it was zeroed, as
                        // happens for range text without '_'. Otherwise, "1" means the RT lies
                        // exactly on a peak edge. "2" means a positive maximum whose peak edge
                        // touches the window edge, or a maximum under five times the baseline. "3"
                        // covers the rest. Example: with a baseline of 100, a maximum of 400 gives
                        // "2" and a maximum of 600 gives "3".
                        if (item.Data[i2].Integral == 0)
                        {
                            if (item.Data[i2].TimeTo > 0.00000001)
                            {
                                item.Data[i2].Ja = "4";
                            }
                            else
                            {
                                item.Data[i2].Ja = "0";
                            }
                        }
                        else if (item.Data[i2].RT_From == item.Data[i2].RT || item.Data[i2].RT_To == item.Data[i2].RT)
                        {
                            item.Data[i2].Ja = "1";
                        }
                        else if (item.Data[i2].Maxvalue > 0 && (item.Data[i2].RT_From == item.Data[i2].TimeFrom || item.Data[i2].RT_To == item.Data[i2].TimeTo))
                        {
                            item.Data[i2].Ja = "2";
                        }
                        else if (item.Data[i2].Maxvalue < item.Data[i2].Baseline * 5)
                        {
                            item.Data[i2].Ja = "2";
                        }
                        else { item.Data[i2].Ja = "3"; }
                    }
                    // Process the comment sheet
                    cell3c[0, addcolumn1 + 1].Value = item.Name;
                    // The comment sheets use column addcolumn1 + 1. Their Text replaces Comment
                    // and Comment2 after the other sheets were already filled from the old values.
                    cell3c2[0, addcolumn1 + 1].Value = item.Name;

                    for (int i2 = 0; i2 < item.Data.Count; i2++)
                    {
                        // Compound name corresponds to ID
                        item.Data[i2].Comment = cell3c[i2 + 1, addcolumn1 + 1].Text;
                        cell3c[i2 + 1, 1].Formula = item.Data[i2].Compound.Name;

                        item.Data[i2].Comment2 = cell3c2[i2 + 1, addcolumn1 + 1].Text;
                        cell3c2[i2 + 1, 1].Formula = item.Data[i2].Compound.Name;

                        //peak area Value calculation method coloring
                        switch (item.Data[i2].Ja)
                        {
                            // Coloring happens here, after the loop above has set Ja for every
                            // entry of this sample.
                            case "0":
                                cell2[i2 + 1, addcolumn1 + 2].Interior.Color = Color.FromArgb(255, 255, 255); // No peak
                                break;
                            case "1":
                                cell2[i2 + 1, addcolumn1 + 2].Interior.Color = Color.FromArgb(255, 220, 220); // Boundary between peak and noise
                                break;
                            case "2":
                                cell2[i2 + 1, addcolumn1 + 2].Interior.Color = Color.FromArgb(255, 255, 210); // Only Within Noise
                                break;
                            case "3":
                                cell2[i2 + 1, addcolumn1 + 2].Interior.Color = Color.FromArgb(230, 255, 230); // normal
                                break;
                            case "4":
                                cell2[i2 + 1, addcolumn1 + 2].Interior.Color = Color.FromArgb(200, 200, 200); // No area within range
                                break;
                        }
                    }
                    //ISTD sheet 
                    cellISTD[0, addcolumn1 + 2].Value = item.Name;

                    for (int i2 = 0; i2 < item.Data.Count; i2++)
                    {
                        cellISTD[i2 + 1, 2].Formula = item.Data[i2].Comment;
                        cellISTD[i2 + 1, 1].Formula = item.Data[i2].Compound.Name;
                        // ISTD is read from Formula, so a formula cell stores its formula text
                        // rather than its result, and a constant stores the text as it was
                        // entered.
                        item.Data[i2].ISTD = cellISTD[i2 + 1, addcolumn1 + 2].Formula;
                    }
                    addcolumn1++; // Process column by column to data
                }
            }
            finally
            {
                wiz2.ReleaseLock();
            }
            // The refresh runs after the lock is released. This handler redraws the
            // single-compound chart as well as the compound list.
            UIManager.Instance.UpdateCompoundListParam();
            UIManager.Instance.UpdateChartSingle();
        }

        /// <summary>
        /// Works like the update handler, except that entries whose range ends in 0 get the typed
        /// From–To window, which is then recentred on the RT found there using the typed width.
        /// Example: From 5 and To 2 are swapped to 2 and 5; if an entry's RT is 3.4 and Width is 1,
        /// its window becomes 2.9 to 3.9. Area_value and Intensity_threshold are not read again
        /// from the sheets, so Double.Parse uses the stored strings.
        /// </summary>
        private void Button2_Click(object sender, EventArgs e)
        {
            //It's a process that acts the same as pressing the update button, but it automatically sets the range of compounds that can be seen in the single peak detection.

            string val1 = TextboxAutoFrom.Text;
            // Any box that does not parse, or a Width of zero, stops the handler with an "Input
            // Error" status before the workbook is touched.
            string val2 = TextboxAutoTo.Text;
            string val3 = TextboxAutoWidth.Text;
            double val1_d = 0;
            double val2_d = 0;
            double val3_d = 0;
            double x;
            if (double.TryParse(val1, out x))
            {
                val1_d = x;
            }
            else { TextboxUpdate.Text = "Input Error " + System.DateTime.Now.ToString(); return; }
            if (double.TryParse(val2, out x))
            {
                val2_d = x;
            }
            else { TextboxUpdate.Text = "Input Error " + System.DateTime.Now.ToString(); return; }
            if (double.TryParse(val3, out x))
            {
                val3_d = x;
                if (val3_d == 0) { TextboxUpdate.Text = "Input Error " + System.DateTime.Now.ToString(); return; }
            }
            else { TextboxUpdate.Text = "Input Error " + System.DateTime.Now.ToString(); return; }

            if (val1_d > val2_d)
            {
                x = val1_d;
                val1_d = val2_d;
                val2_d = x;// Swap
            }
            // The confirmation comes after the input checks, so cancelling leaves the entries and
            // the sheets unchanged.
            MessageBoxResult result1 = System.Windows.MessageBox.Show("Once AutoPick, you cannot go back.", "AutoPick", MessageBoxButton.OKCancel);
            if (result1 != MessageBoxResult.OK) { return; }


            TextboxUpdate.Text = "AutoPick " + System.DateTime.Now.ToString();
            SpreadsheetGear.IWorkbook workbook = wiz2.ActiveWorkbook;//Read back spread by spread and update
            var collection = from Sample in DataManager.Instance.Samples
                             orderby Sample.Name
                             select Sample;

            wiz2.GetLock();
            try
            {
                IRange cell2 = workbook.Worksheets["Range Start - End"].Cells;

                IRange cell3c = workbook.Worksheets["comment"].Cells;

                IRange cell3c2 = workbook.Worksheets["comment2"].Cells;

                IRange cellAlign = workbook.Worksheets["Alignment"].Cells;

                IRange cellscompound = workbook.Worksheets["Compound name"].Cells;

                IRange cellISTD = workbook.Worksheets["ISTD"].Cells;

                int addcolumn1 = 1;

                foreach (var item in collection)
                {
                    // Update alignment from table cell
                    cellscompound[0, addcolumn1].Value = item.Name;
                    // Alignment cells are parsed and reset to 0 exactly as in the update handler.
                    for (int i2 = 0; i2 < item.Data.Count; i2++)
                    {
                        double vv;
                        if (double.TryParse(cellAlign[i2 + 1, addcolumn1 + 2].Text, out vv))
                        {
                            item.Data[i2].Alignment = vv;
                        }
                        else
                        {
                            item.Data[i2].Alignment = 0.0;
                            cellAlign[i2 + 1, addcolumn1 + 2].Value = 0;
                            System.Windows.Forms.MessageBox.Show("A non-numeric string is detected, so the value of the corresponding cell is changed to 0." + ">>>" + "tab:alignment," + cellAlign[i2 + 1, addcolumn1 + 2].Address);
                        }

                        // Compound name corresponds to ID
                        cellscompound[i2 + 1, addcolumn1].Formula = item.Data[i2].Compound.Name;
                        cellscompound[i2 + 1, 0].Formula = Convert.ToString(item.Data[i2].Compound.Id);
                    }

                    // Process the RangeStart~End sheet
                    cell2[0, addcolumn1 + 2].Value = item.Name;

                    // Only range text with '_' after its first character, and whose second part
                    // trims to "0", is replaced. "0 _ 0", which the constructor writes for an
                    // empty window, qualifies, and so does "1.5 _ 0". Unlike the update handler,
                    // other range text is not parsed: those entries keep their stored TimeFrom and
                    // TimeTo, and text without '_' is not set to zero.
                    for (int i2 = 0; i2 < item.Data.Count; i2++)
                    {
                        // Update RangeSE from table cell
                        if (cell2[i2 + 1, addcolumn1 + 2].Text.IndexOf("_") > 0)
                        {
                            string buf = cell2[i2 + 1, addcolumn1 + 2].Text;

                            string[] s1 = buf.Split('_');
                            try { if (s1[1].Trim() == "0") { item.Data[i2].TimeFrom = val1_d; item.Data[i2].TimeTo = val2_d; } }
                            catch { }
                        }
                        // Compound name corresponds to ID
                        cell2[i2 + 1, 1].Formula = item.Data[i2].Compound.Name;
                        cell2[i2 + 1, 2].Formula = item.Data[i2].Comment;
                    }
                    // Embed the list values corresponding to the ID
                    for (int i2 = 0; i2 < item.Data.Count; i2++)
                    {
                        // The first pass uses the window as it now stands, whether auto-picked or
                        // stored.
                        item.Data[i2].Baseline = item.Data[i2].CalculateBaseline(item.Data[i2].TimeFrom, item.Data[i2].TimeTo);
                        double[] res = new double[10];
                        item.Data[i2].CalculateAll(item.Data[i2].TimeFrom, item.Data[i2].TimeTo, Double.Parse(item.Data[i2].Intensity_threshold), res, item.Data[i2].Area_value, item.Data[i2].Baseline);

                        // If the range was set by AutoPick, center it on the detected RT and calculate again
                        if (item.Data[i2].TimeFrom == val1_d && item.Data[i2].TimeTo == val2_d)
                        {
                            // The equality test also catches an entry whose stored window happens
                            // to equal From and To exactly. An RT of zero is treated as no peak,
                            // and the window collapses to 0 to 0, which classifies as "0" when the
                            // integral is 0.
                            if (res[0] != 0) // RT
                            {
                                item.Data[i2].TimeFrom = res[0] - val3_d / 2;
                                item.Data[i2].TimeTo = res[0] + val3_d / 2;
                            }
                            else
                            {
                                item.Data[i2].TimeFrom = 0;
                                item.Data[i2].TimeTo = 0;
                            };
                            // This second pass reuses res, with the baseline of the narrowed window.
                            item.Data[i2].Baseline = item.Data[i2].CalculateBaseline(item.Data[i2].TimeFrom, item.Data[i2].TimeTo);
                            item.Data[i2].CalculateAll(item.Data[i2].TimeFrom, item.Data[i2].TimeTo, Double.Parse(item.Data[i2].Intensity_threshold), res, item.Data[i2].Area_value, item.Data[i2].Baseline);
                        }
                        item.Data[i2].RT_From = res[3];
                        item.Data[i2].RT_To = res[5];
                        item.Data[i2].Peak_Width = res[7];
                        item.Data[i2].RT = res[0];
                        item.Data[i2].Maxvalue = res[1];
                        item.Data[i2].Integral = res[2];

                        // Baseline is recomputed for the final window before classification, so
                        // the five-times-baseline test below uses the window that is written back.
                        item.Data[i2].Baseline = item.Data[i2].CalculateBaseline(item.Data[i2].TimeFrom, item.Data[i2].TimeTo);

                        // The classification uses the same order and thresholds as the update
                        // handler.
                        if (item.Data[i2].Integral == 0)
                        {
                            if (item.Data[i2].TimeTo > 0.00000001)
                            {
                                item.Data[i2].Ja = "4";
                            }
                            else
                            {
                                item.Data[i2].Ja = "0";
                            }
                        }
                        else if (item.Data[i2].RT_From == item.Data[i2].RT || item.Data[i2].RT_To == item.Data[i2].RT)
                        {
                            item.Data[i2].Ja = "1";
                        }
                        else if (item.Data[i2].Maxvalue > 0 && (item.Data[i2].RT_From == item.Data[i2].TimeFrom || item.Data[i2].RT_To == item.Data[i2].TimeTo))
                        {
                            item.Data[i2].Ja = "2";
                        }
                        else if (item.Data[i2].Maxvalue < item.Data[i2].Baseline * 5)
                        {
                            item.Data[i2].Ja = "2";
                        }
                        else { item.Data[i2].Ja = "3"; }
                    }
                    // Process the comment sheet
                    cell3c[0, addcolumn1 + 1].Value = item.Name;
                    cell3c2[0, addcolumn1 + 1].Value = item.Name;

                    for (int i2 = 0; i2 < item.Data.Count; i2++)
                    {
                        // Compound name corresponds to ID
                        item.Data[i2].Comment = cell3c[i2 + 1, addcolumn1 + 1].Text;
                        // Besides reading the comments back, this loop writes the final window
                        // back as "from _ to" using plain ToString. It skips the constructor's
                        // roundValue rounding, so recentred ends can show more digits, and the
                        // text stays parseable by the update handler.
                        cell3c[i2 + 1, 1].Formula = item.Data[i2].Compound.Name;
                        item.Data[i2].Comment2 = cell3c2[i2 + 1, addcolumn1 + 1].Text;
                        cell3c2[i2 + 1, 1].Formula = item.Data[i2].Compound.Name;

                        // Write the updated range back to the table cell
                        cell2[i2 + 1, addcolumn1 + 2].Formula = item.Data[i2].TimeFrom.ToString() + " _ " + item.Data[i2].TimeTo.ToString();


                        // Output the color corresponding to calc mode
                        switch (item.Data[i2].Ja)
                        {
                            case "0":
                                cell2[i2 + 1, addcolumn1 + 2].Interior.Color = Color.FromArgb(255, 255, 255); // No peak
                                break;
                            case "1":
                                cell2[i2 + 1, addcolumn1 + 2].Interior.Color = Color.FromArgb(255, 220, 220); // Boundary between peak and noise
                                break;
                            case "2":
                                cell2[i2 + 1, addcolumn1 + 2].Interior.Color = Color.FromArgb(255, 255, 210); // Only Within Noise
                                break;
                            case "3":
                                cell2[i2 + 1, addcolumn1 + 2].Interior.Color = Color.FromArgb(230, 255, 230); // normal
                                break;
                            case "4":
                                cell2[i2 + 1, addcolumn1 + 2].Interior.Color = Color.FromArgb(200, 200, 200); // No area within range
                                break;
                        }
                    }
                    //ISTD sheet
                    cellISTD[0, addcolumn1 + 2].Value = item.Name;

                    for (int i2 = 0; i2 < item.Data.Count; i2++)
                    {
                        cellISTD[i2 + 1, 2].Formula = item.Data[i2].Comment;
                        cellISTD[i2 + 1, 1].Formula = item.Data[i2].Compound.Name;

                        // ISTD is read back from Formula, as in the update handler.
                        item.Data[i2].ISTD = cellISTD[i2 + 1, addcolumn1 + 2].Formula;
                    }
                    addcolumn1++; // Process column by column to data
                }
            }
            finally { wiz2.ReleaseLock(); }
            // Only the compound list is refreshed here, not the single chart.
            UIManager.Instance.UpdateCompoundListParam();
        }
    }
}
