/*
 * Collects dropped raw-data paths in a list box, converts each one to an .hmd file with
 * HmdConverter, and writes the contents out as text files beside the input. The convert buttons
 * share one pattern. Each resets the progress bar and reads a parameter sheet from Target_c's
 * active workbook under its lock. It then loops over the listed paths, updating the bar through
 * DoEvents and logging to consoleT. The MRM-sheet buttons fill the shared name_mrm, copy_number
 * and copycycle fields and pass them to ReadFile, which writes chromatograms, spectra or both
 * depending on sindex. The XIC button reads per-target m/z, ppm width, time window and polarity
 * rows and extracts chromatograms itself through GetXIC, while Load replaces the active workbook
 * from a file and Save writes it out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using Telrarel.Hive.DataAccess;
using Telrarel.Hive.DataAccess.Qual;
using Telrarel.Hive.DataAccess.Quan;
using Telrarel.Hive.Converter;
using Telrarel.Hive.DataAccess.Common;

using Microsoft.WindowsAPICodePack.Dialogs;

namespace ListBoxSample
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Compound names from column 0 of the MRM sheet, stored from index 1 upward; the readers
        /// here never write index 0. Entries beyond copycycle left over from an earlier, longer
        /// sheet stay in the array but are not searched.
        /// </summary>
        public string[] name_mrm = new string[100];
        /// <summary>
        /// Copy counts parsed from column 1 of the same rows, parallel to name_mrm by index.
        /// </summary>
        public int[] copy_number = new int[100];
        /// <summary>
        /// One past the last MRM row read, i.e. the row that was empty or failed to parse; ReadFile
        /// searches indexes below it. Example: three filled rows end the reading loop with i = 4.
        /// </summary>
        public int copycycle;

        public MainWindow()
        {

            InitializeComponent();

            // Shows the bar's starting value with a percent sign before any conversion runs.
            BTextBlock.Text = BProgressBar.Value.ToString() + "%";

        }

        private void BProgressBar_ValueChanged(object sender, RoutedEventArgs e)
        {
            // Keeps the label in step with every change, including those made inside conversion
            // loops while DoEvents lets the window repaint.
            BTextBlock.Text = BProgressBar.Value.ToString() + "%";
        }

        private void lstSample_DragOver(object sender, DragEventArgs e)
        {
            // Only file drops are accepted; anything else shows the no-drop cursor.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effects = DragDropEffects.All;
            else
                e.Effects = DragDropEffects.None;
            // Marking the event handled keeps the list box's own drag handling from replacing the
            // effect set here.
            e.Handled = true;
        }

        public void lstSample_Drop(object sender, DragEventArgs e)
        {
            // Paths are added to whichever list box raised the event; any other sender is ignored.
            var listbox = sender as ListBox;
            if (listbox == null)
            {
                return;
            }
            // FileDrop yields full paths of files or folders, added as-is, so dropping the same
            // path twice lists it twice and it is then converted twice.
            var files = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (files == null)
            {
                return;
            }
            for (int i = 0; i < files.Length; i++)
            {
                listbox.Items.Add(files[i]);
            }
        }

        // 要素をリストから削除
        private void button2_Click(object sender, EventArgs e)
        {
            if (lstSample.SelectedItems.Count > 0)
            {
                // 後ろから消していく
                for (int i = lstSample.SelectedItems.Count - 1; i >= 0; i--)
                {
                    // Removing an item also drops it from SelectedItems, so the loop counts down;
                    // a forward index would skip entries as that collection shrinks.
                    lstSample.Items.Remove(lstSample.SelectedItems[i]);
                }
            }

        }

        //convert button
        public void convert_file_start(object sender, RoutedEventArgs e)
        {
            // Resetting the bar and pumping the dispatcher once makes 0% visible before the long
            // work that blocks the UI thread starts.
            BProgressBar.Value = 0;
            DoEvents();

            //read MRM copy number
            var wbook = Target_c.ActiveWorkbook;
            // Cell reads happen under the lock; the finally releases it even if reading the sheet
            // throws.
            Target_c.GetLock();
            try
            {
                var wsheet = wbook.Worksheets["MRM"];
                var cells = wsheet.Cells;
                var windowInfo = wsheet.WindowInfo;
                // Row 0 is not read; data rows start at 1 and end at the first row whose column 0
                // is empty.
                int i = 1;

                while (cells[i, 0].Value != null)
                {
                    try
                    {
                        name_mrm[i] = cells[i, 0].Text;
                        // A count that is not an integer stops reading at that row, so later rows
                        // are ignored and copycycle ends at the failing row.
                        copy_number[i] = Int32.Parse(cells[i, 1].Text);
                    }
                    catch
                    {
                        consoleT.AppendText("\nIs there a string in the number part of the table? Please confirm.\n");
                        consoleT.ScrollToEnd();
                        break;
                    }
                    i++;
                }
                // Example: names in rows 1 to 3 and an empty row 4 give copycycle = 4; a bad count
                // in row 2 gives copycycle = 2, so only row 1 is used.
                copycycle = i;

            }
            finally
            {
                Target_c.ReleaseLock();
            }

            //convert raw to hive
            double counter = 0;
            // Progress example with 4 files: the bar shows 25%, 50% and 75% for files one to
            // three, skips the fourth, and is set to 100% after the loop.
            foreach (string sampleFileName in lstSample.Items)
            {

                counter++;
                if (lstSample.Items.Count > counter)
                {
                    BProgressBar.Value = (int)Math.Round(counter / lstSample.Items.Count * 100.0);
                    DoEvents();
                }


                string inputrawdata = Path.GetFullPath(sampleFileName);
                string direcory = Path.GetDirectoryName(inputrawdata);
                // Output goes beside the input with the extension swapped: dir/run01.raw becomes
                // dir/run01.hmd.
                string filename_without_extension = Path.GetFileNameWithoutExtension(sampleFileName) + ".hmd";
                string outfilename = Path.GetFullPath(direcory + "/" + filename_without_extension);

                try
                {
                    // sindex 0 makes ReadFile write only the quantitative chromatograms.
                    ConvertSingleRawDataToSingleHiveFile(inputrawdata, outfilename);
                    ReadFile(outfilename, name_mrm, copy_number, copycycle, 0);
                    consoleT.AppendText("\nDone converted file" + outfilename);
                    consoleT.ScrollToEnd();
                }
                catch
                {
                    consoleT.AppendText("\nCan't convert:" + inputrawdata);
                    // Any failure in conversion or dumping deletes the .hmd so no partial file is
                    // left; File.Delete does nothing when the file does not exist.
                    File.Delete(outfilename);
                    consoleT.ScrollToEnd();
                }

            }
            consoleT.AppendText("\nfinished to convert!\n");
            consoleT.ScrollToEnd();
            BProgressBar.Value = 100;
        }

        private void DoEvents()
        {
            // Queues ExitFrames at Background priority and pushes a nested frame, so all pending
            // higher-priority work such as rendering and input runs before PushFrame returns.
            DispatcherFrame frame = new DispatcherFrame();
            DispatcherOperationCallback callback = new DispatcherOperationCallback(ExitFrames);
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, callback, frame);
            Dispatcher.PushFrame(frame);
        }

        private object ExitFrames(object obj)
        {
            ((DispatcherFrame)obj).Continue = false;
            return null;
        }

        public void ConvertSingleRawDataToSingleHiveFile(string inputRawDataPath, string outputFilePath)
        {


            consoleT.AppendText("\nSource File: " + inputRawDataPath);

            // A path that is neither a file nor a folder is logged and returns without error;
            // callers detect the missing .hmd afterwards.
            if (!File.Exists(inputRawDataPath) && !Directory.Exists(inputRawDataPath))
            {
                return;
            }

            var converter = new HmdConverter();

            // Folders pass the check above as well as files and go straight to the converter.
            converter.SetFiles(inputRawDataPath, outputFilePath, true);
            converter.Convert();
        }

        /// <summary>
        /// Writes one text file per measurement in the .hmd file. sindex picks the sections: 0
        /// writes only chromatograms from QuanAnalysisCollection, 1 only spectra from
        /// QualAnalysisCollection, and any other value writes both.
        /// </summary>
        public static void ReadFile(string hiveFilePath, string[] name_mrm, int[] copy_number, int copycycle ,int sindex)
        {
            var hiveFile = new HiveFile(hiveFilePath);


            // Throws when the .hmd is absent; the convert buttons catch this and log a failed
            // conversion.
            if (!new FileInfo(hiveFilePath).Exists)
            {
                throw new ApplicationException(hiveFilePath + " が見つかりませんでした。");
            }

            string direcory = Path.GetDirectoryName(hiveFilePath);
            string filename_without_extension = Path.GetFileNameWithoutExtension(hiveFilePath.ToString());
            // A single measurement is written to the .hmd's base name plus .txt, e.g.
            // dir/run01.hmd becomes dir/run01.txt.
            string outfilename = Path.GetFullPath(direcory + "/" + filename_without_extension);

            int sampleNumber = hiveFile.MeasurementCollection.Count;

            System.Text.Encoding win_encoding = System.Text.Encoding.GetEncoding("euc-jp");

            for (int s = 0; s < sampleNumber; s++)
            {
                Measurement sample = hiveFile.MeasurementCollection[s];
                string sampleName = sample.SampleName;


                if (sampleNumber > 1)
                {
                    // With more than one measurement, each gets a file named after its sample and
                    // position, e.g. sample QC at index 2 becomes dir/QC_2.txt.
                    outfilename = Path.GetFullPath(direcory + "/" + sampleName + "_" + s.ToString());
                }

                // An existing text file of the same name is overwritten, because append is false.
                var writeFile = new StreamWriter(outfilename + ".txt", false, System.Text.Encoding.GetEncoding("UTF-8"));


                writeFile.WriteLine("chromatogramList:");
                writeFile.WriteLine("cvParam: ");

                if (sindex != 1)
                {
                    int XICindex = 0;

                    for (int i = 0; i < sample.QuanAnalysisCollection.Count; i++)
                    {
                        QuanAnalysis analysis = sample.QuanAnalysisCollection[i];

                        int copy_quan = 0;
                        // Looks the compound up in the MRM table; if a name appears twice, the
                        // later row's count wins because the loop keeps going after a match.
                        for (int i_mrm = 0; i_mrm < copycycle; i_mrm++)
                        {
                            if (analysis.CompoundName == name_mrm[i_mrm])
                            {
                                copy_quan = copy_number[i_mrm];
                            }
                        }

                        // Compounds missing from the table, or listed with count 0, are still
                        // written once.
                        if (copy_quan == 0)
                        {
                            copy_quan = 1;
                        }

                        // Each copy repeats the same chromatogram under a new id. Example: count 3
                        // for compound A writes ids A, A_copy1 and A_copy2 with consecutive
                        // indexes.
                        for (int i_copy = 0; i_copy < copy_quan; i_copy++)
                        {
                            // XICindex runs across all analyses in the measurement, so indexes in
                            // one file are sequential and never repeat.
                            writeFile.WriteLine("   index: " + XICindex.ToString());

                            if (i_copy > 0)
                            {
                                writeFile.WriteLine("   id: " + analysis.CompoundName + "_copy" + i_copy.ToString() + "##Q1=" + analysis.Q1.ToString() + " Q3=" + analysis.Q3.ToString()
                                    + " CE=" + analysis.CollisionEnergy.ToString());
                                XICindex++;
                            }
                            else
                            {
                                writeFile.WriteLine("   id: " + analysis.CompoundName + "##Q1=" + analysis.Q1.ToString() + " Q3=" + analysis.Q3.ToString()
                                    + " CE=" + analysis.CollisionEnergy.ToString());
                                XICindex++;
                            }

                            // Each point adds a leading space and its value. Example: points at
                            // 1.5 and 1.6 minutes with intensities 200 and 250 give " 1.5 1.6" and
                            // " 200 250".
                            string binary_RT = "";
                            string binary_Intensity = "";

                            foreach (ChromatogramPoint data in analysis.ChromatogramPointCollection)
                            {
                                binary_RT = binary_RT + " " + data.RetentionTime.ToString();
                                binary_Intensity = binary_Intensity + " " + data.Intensity.ToString();
                            }

                            writeFile.WriteLine("   binaryDataArray: ");
                            writeFile.WriteLine("   cvParam: time array, minutes");
                            // The bracketed number is the point count, followed by the
                            // space-separated values formatted with the current culture.
                            writeFile.WriteLine("   binary: [" + analysis.ChromatogramPointCollection.Count.ToString() + "]" + binary_RT);
                            writeFile.WriteLine("   binaryDataArray: ");
                            writeFile.WriteLine("   cvParam: intensity array, number of detector counts");
                            writeFile.WriteLine("   binary: [" + analysis.ChromatogramPointCollection.Count.ToString() + "]" + binary_Intensity);

                        }

                    }
                }

                if (sindex != 0)
                {
                    for (int i = 0; i < sample.QualAnalysisCollection.Count; i++)
                    {
                        QualAnalysis analysis = sample.QualAnalysisCollection[i];

                        foreach (var spectrum in analysis.SpectrumCollection)
                        {
                            writeFile.WriteLine("   index: " + spectrum.Index.ToString());
                            // A null AcquisitionCondition adds nothing to the id, because ?.
                            // yields null and concatenating null adds an empty string.
                            writeFile.WriteLine("   id: Scan" + spectrum.SpectrumType.ToString() + spectrum.PrecursorIndex.ToString() + spectrum.AcquisitionCondition?.ToString() + "##" + spectrum.RetentionTime.ToString());

                            string binary_MZ = "";
                            string binary_Intensity = "";

                            foreach (var point in spectrum.SpectrumPointCollection)
                            {
                                binary_MZ = binary_MZ + " " + point.X.ToString();
                                binary_Intensity = binary_Intensity + " " + point.Intensity.ToString();
                            }

                            writeFile.WriteLine("   binaryDataArray: ");
                            writeFile.WriteLine("   cvParam: m/z array, m/z");
                            writeFile.WriteLine("   binary: [" + spectrum.SpectrumPointCollection.Count.ToString() + "]" + binary_MZ);
                            writeFile.WriteLine("   binaryDataArray: ");
                            writeFile.WriteLine("   cvParam: intensity array, number of detector counts");
                            writeFile.WriteLine("   binary: [" + spectrum.SpectrumPointCollection.Count.ToString() + "]" + binary_Intensity);
                        }
                    }
                }

                // Each measurement's writer is closed before the next file is opened.
                writeFile.Close();
            }

            // Released after every measurement has been written.
            hiveFile.Dispose();
        }

        //save
        private void Save_b_Click(object sender, RoutedEventArgs e)
        {

            // The workbook is taken before the dialog, and the lock is held only around SaveAs.
            var wbook = Target_c.ActiveWorkbook;
            CommonSaveFileDialog dlg = new CommonSaveFileDialog();
            dlg.Title = "ファイル保存選択";
            dlg.Filters.Add(new CommonFileDialogFilter("XLSX", "*.xls*"));
            dlg.Filters.Add(new CommonFileDialogFilter("CSV", "*.csv"));
            dlg.ShowDialog();

            if (dlg != null)
            {
                Target_c.GetLock();
                try
                {
                    // Writes to the chosen path in SpreadsheetGear's Excel8 format.
                    wbook.SaveAs(dlg.FileName, SpreadsheetGear.FileFormat.Excel8);
                    consoleT.Text = consoleT.Text + "\n> save complete. -->" + dlg.FileName.ToString();
                    consoleT.ScrollToEnd();
                }
                catch (Exception exp)
                {
                    // Failures are only logged; the exception detail is not shown.
                    consoleT.Text = consoleT.Text + "\n> save failed.....";
                    consoleT.ScrollToEnd();
                }
                finally
                {
                    Target_c.ReleaseLock();
                }
            }
        }

        //load
        private void Load_b_Click(object sender, RoutedEventArgs e)
        {
            CommonOpenFileDialog dlg = new CommonOpenFileDialog();
            dlg.Title = "ファイル選択";
            dlg.Filters.Add(new CommonFileDialogFilter("XLSX", "*.xls*"));
            dlg.Filters.Add(new CommonFileDialogFilter("CSV", "*.csv"));
            //ディレクトリ選択の場合はTrueを指定
            dlg.IsFolderPicker = false;
            // デフォルトフォルダの指定
            dlg.DefaultDirectory = @"C:\Users\TEMP";
            dlg.ShowDialog();

            Target_c.GetLock();
            try
            {
                // A new workbook set with the current culture hosts the opened file.
                SpreadsheetGear.IWorkbookSet workbookSet = SpreadsheetGear.Factory.GetWorkbookSet(System.Globalization.CultureInfo.CurrentCulture);

                if (dlg != null)
                {
                    try
                    {
                        var workbook = workbookSet.Workbooks.Open(dlg.FileName);
                        var cells = workbook.Worksheets[0].Cells;
                        // Later conversions read their MRM or XIC sheet from this newly active
                        // workbook.
                        Target_c.ActiveWorkbook = workbook;

                        consoleT.Text = consoleT.Text + "\n> load complete.<--- " + workbook.Name.ToString();
                        consoleT.ScrollToEnd();
                    }
                    catch (Exception exp)
                    {
                        // A failed open leaves the previous active workbook in place.
                        consoleT.Text = consoleT.Text + "\n> load failed....";
                        consoleT.ScrollToEnd();
                    }
                }
            }
            finally
            {
                Target_c.ReleaseLock();
            }

        }

        //convert button
        private void convert_sim_button_Click(object sender, RoutedEventArgs e)
        {
            // Same progress reset as the MRM buttons, so 0% shows before work begins.
            BProgressBar.Value = 0;
            DoEvents();


            var manager = DropMS.DataManager.Instance.Samples;

            //convert raw to hive
            double counter = 0;


            var wbook = Target_c.ActiveWorkbook;
            // Here the lock stays held for the whole conversion loop, not only while the sheet is
            // read.
            Target_c.GetLock();
            try
            {
                // One target per row from row 1: column 0 id, 1 polarity, 2 m/z, 3 ppm width, 4
                // and 5 start and end time, 6 and 7 the optional mz_range_s and mz_range_e.
                var wsheet = wbook.Worksheets["XIC"];
                var cells = wsheet.Cells;
                var windowInfo = wsheet.WindowInfo;
                int i = 1;

                //parameter
                string[] id = new string[10000];
                // Arrays hold up to 10000 rows, indexed by sheet row starting at 1.
                string[] ESI_POLARITY = new string[10000];
                double[] mz = new double[10000];
                double[] width_ppm = new double[10000];
                double[] time_start = new double[10000];
                double[] time_end = new double[10000];
                double[] mz_range_s = new double[10000];
                double[] mz_range_e = new double[10000];

                while (cells[i, 0].Value != null)
                {
                    try
                    {
                        id[i] = cells[i, 0].Text;
                        ESI_POLARITY[i] = cells[i, 1].Text;


                        // Polarity text maps to codes: "+", "positive" or "Positive" gives "0",
                        // "-", "negative" or "Negative" gives "1", and anything else gives "5",
                        // which later matches MS1 conditions of any polarity.
                        if (ESI_POLARITY[i] == "+" || ESI_POLARITY[i] == "positive" || ESI_POLARITY[i] == "Positive")
                        {
                            ESI_POLARITY[i] = "0";
                        }
                        else if (ESI_POLARITY[i] == "-" || ESI_POLARITY[i] == "negative" || ESI_POLARITY[i] == "Negative")
                        {
                            ESI_POLARITY[i] = "1";
                        }
                        else
                        {
                            ESI_POLARITY[i] = "5";
                        }


                        // A parse failure in any numeric column stops reading at that row, so i
                        // ends at the failing row and later rows are not used.
                        mz[i] = Double.Parse(cells[i, 2].Text);
                        width_ppm[i] = Double.Parse(cells[i, 3].Text);
                        time_start[i] = Double.Parse(cells[i, 4].Text);
                        time_end[i] = Double.Parse(cells[i, 5].Text);

                        // A blank cell stores 0, which the matching code below treats as "not
                        // given".
                        if (cells[i, 6].Text == "")
                        {
                            mz_range_s[i] = 0;
                        }
                        else
                        {
                            mz_range_s[i] = Double.Parse(cells[i, 6].Text);
                        }

                        if (cells[i, 7].Text == "")
                        {
                            mz_range_e[i] = 0;
                        }
                        else
                        {
                            mz_range_e[i] = Double.Parse(cells[i, 7].Text);
                        }

                    }
                    catch
                    {
                        consoleT.AppendText("\nIs there a string in the number part of the table? Please confirm.\n");
                        consoleT.ScrollToEnd();
                        break;
                    }
                    i++;
                }

                foreach (string sampleFileName in lstSample.Items)
                {
                    // counter is incremented at the end of each file, so with 4 files the bar
                    // shows 0%, 25%, 50% and 75%, then 100% after the loop.
                    if (lstSample.Items.Count > counter)
                    {
                        BProgressBar.Value = (int)Math.Round(counter / lstSample.Items.Count * 100.0);
                        DoEvents();
                    }


                    string inputrawdata = Path.GetFullPath(sampleFileName);
                    string direcory = Path.GetDirectoryName(inputrawdata);
                    string filename_without_extension = Path.GetFileNameWithoutExtension(sampleFileName) + ".hmd";
                    string outfilename = Path.GetFullPath(direcory + "/" + filename_without_extension);

                    HiveFile hiveFile;
                    try
                    {
                        ConvertSingleRawDataToSingleHiveFile(inputrawdata, outfilename);
                        // The converter returns silently on a missing input, so the .hmd is
                        // checked here. A missing output or any load error is logged, counter
                        // still advances and the file is skipped.
                        if (!File.Exists(outfilename))
                        {
                            throw new FileNotFoundException(outfilename);
                        }
                        hiveFile = new HiveFile(outfilename);
                    }
                    catch
                    {
                        consoleT.AppendText("\nCan't convert:" + inputrawdata);
                        consoleT.ScrollToEnd();
                        counter++;
                        continue;
                    }

                    // Drops ".hmd" and appends _xic.txt, e.g. dir/run01.hmd becomes
                    // dir/run01_xic.txt; all measurements of this raw file share this one writer.
                    var writeFile = new StreamWriter(outfilename.Replace(".hmd", "") + "_xic.txt", false, System.Text.Encoding.GetEncoding("UTF-8"));
                    writeFile.WriteLine("chromatogramList:");
                    writeFile.WriteLine("cvParam: ");

                    Console.WriteLine("\nReading Hive File: " + outfilename);

                    int sampleNumber = hiveFile.MeasurementCollection.Count;

                    bool range_byuser_flag = false;

                    for (int s = 0; s < sampleNumber; s++)
                    {
                        Measurement sample = hiveFile.MeasurementCollection[s];


                        //check
                        var analysistt = hiveFile.MeasurementCollection[s].QualAnalysisCollection[0];

                        var uniqueAcquisitionConditions = analysistt.UniqueAcquisitionConditions;

                        for (int i_sample = 0; i_sample < sample.QualAnalysisCollection.Count; i_sample++)
                        {
                            QualAnalysis analysis = sample.QualAnalysisCollection[i_sample];

                            // i is one past the last XIC row read, so every parsed target is tried
                            // against every qualitative analysis.
                            for (int xicindex = 1; xicindex < i; xicindex++)
                            {
                                var centerMz = mz[xicindex];

                                // Starts from the analysis's first condition; the branches below
                                // replace it, possibly with null.
                                AcquisitionCondition findAcquisitionCondition =
                                analysis.UniqueAcquisitionConditions.FirstOrDefault();

                                // A positive mz_range_e selects the MS2 path: first the first MS2
                                // condition whose MassRange contains the target m/z, then
                                // refinement by precursor below.
                                if (mz_range_e[xicindex] > 0)
                                {
                                    findAcquisitionCondition = analysis.UniqueAcquisitionConditions.FirstOrDefault(x => x.MSLevel == 2 && x.MassRange != null && x.MassRange.ContainsValue(mz[xicindex]));

                                    var paakono = analysis.UniqueAcquisitionConditions;

                                    int counter_dev = 0;

                                    foreach (var data in paakono)
                                    {



                                        if (data.MSLevel == 2 && data.PrecursorRange != null)
                                        {


                                            

                                            // A strict inside check on PrecursorRange triggers a
                                            // search for the first MS2 condition whose
                                            // PrecursorRange contains the target m/z.
                                            if (data.MSLevel == 2 && data.PrecursorRange.Min < mz[xicindex] && data.PrecursorRange.Max > mz[xicindex])
                                            {
                                                findAcquisitionCondition = analysis.UniqueAcquisitionConditions.FirstOrDefault(x => x.MSLevel == 2 && x.PrecursorRange != null && x.PrecursorRange.ContainsValue(mz[xicindex]));
                                            }
                                        }
                                        else if (data.MSLevel == 2 && data.PrecursorValue != null)
                                        {

                                            if (data.MSLevel == 2)
                                            {
                                                // Precursor within ±width_ppm of the target,
                                                // strictly. Example: m/z 500 and 10 ppm accept
                                                // precursor values between 499.995 and 500.005.
                                                if (data.PrecursorValue < mz[xicindex] *(1 + width_ppm[xicindex]/1000000.0) && data.PrecursorValue> mz[xicindex] * (1 - width_ppm[xicindex] / 1000000.0))
                                                {
                                                    // counter_dev walks this analysis's condition
                                                    // list and indexes the same list.
                                                    findAcquisitionCondition = analysis.UniqueAcquisitionConditions[counter_dev];
                                                }
                                            }
                                        }
                                        // Later matches in the list overwrite earlier ones, so the
                                        // last matching condition wins.
                                        counter_dev++;
                                    }

                                }
                                else
                                {
                                    // Without mz_range_e, an MS1 condition of the row's polarity
                                    // is chosen whose MassRange contains the target m/z, or
                                    // mz_range_s when that is set.
                                    if (ESI_POLARITY[xicindex] == "0")
                                    {
                                        if (mz_range_s[xicindex] == 0)
                                        {
                                            findAcquisitionCondition = analysis.UniqueAcquisitionConditions.FirstOrDefault(x => x.Polarity == PolarityTypes.Positive && x.MSLevel == 1 && x.MassRange != null && x.MassRange.ContainsValue(centerMz));
                                        }
                                        else
                                        {
                                            findAcquisitionCondition = analysis.UniqueAcquisitionConditions.FirstOrDefault(x => x.Polarity == PolarityTypes.Positive && x.MSLevel == 1 && x.MassRange != null && x.MassRange.ContainsValue(mz_range_s[xicindex]));
                                        }
                                    }
                                    else if (ESI_POLARITY[xicindex] == "1")
                                    {
                                        if (mz_range_s[xicindex] == 0)
                                        {
                                            findAcquisitionCondition = analysis.UniqueAcquisitionConditions.FirstOrDefault(x => x.Polarity == PolarityTypes.Negative && x.MSLevel == 1 && x.MassRange != null && x.MassRange.ContainsValue(centerMz));
                                        }
                                        else
                                        {
                                            findAcquisitionCondition = analysis.UniqueAcquisitionConditions.FirstOrDefault(x => x.Polarity == PolarityTypes.Negative && x.MSLevel == 1 && x.MassRange != null && x.MassRange.ContainsValue(mz_range_s[xicindex]));
                                        }
                                    }
                                    else if (mz_range_s[xicindex] == 0)
                                    {
                                        // Polarity code "5" without mz_range_s takes the first MS1
                                        // condition, whatever its mass range.
                                        findAcquisitionCondition = analysis.UniqueAcquisitionConditions.FirstOrDefault(x => x.MSLevel == 1);
                                    }
                                    else
                                    {
                                        findAcquisitionCondition = analysis.UniqueAcquisitionConditions.FirstOrDefault(x => x.MSLevel == 1 && x.MassRange != null && x.MassRange.ContainsValue(mz_range_s[xicindex]));
                                    }
                                }


                                // A target with no matching condition is skipped for this
                                // analysis.
                                if (findAcquisitionCondition == null)
                                {
                                    continue;
                                }

                                // Half-width of the extraction window. Example: m/z 500 at 10 ppm
                                // gives 0.005, so the range is 499.995 to 500.005.
                                double shotmz = mz[xicindex] * width_ppm[xicindex] / 1000000.0;

                                ValueRange<double> massRange = new ValueRange<double>(centerMz - shotmz, centerMz + shotmz);

                                // A given mz_range_e moves the window to that m/z with the same
                                // ppm width and switches the id line to the Q1/Q3 form.
                                if (mz_range_e[xicindex] !=0 )
                                {
                                    shotmz = mz_range_e[xicindex] * width_ppm[xicindex] / 1000000.0;
                                    massRange = new ValueRange<double>(mz_range_e[xicindex] - shotmz, mz_range_e[xicindex] + shotmz);
                                    range_byuser_flag = true;

                                }
                                else
                                {
                                    range_byuser_flag = false;
                                }


                                // Retention time window comes straight from the row's start and
                                // end columns.
                                ValueRange<double> retentionTimeRange = new ValueRange<double>(time_start[xicindex], time_end[xicindex]);


                                var filterOption = new ChromatogramFilterOption(findAcquisitionCondition, massRange, retentionTimeRange);

                                // Extracts the chromatogram limited by condition, mass window and
                                // time window.
                                var sim_Data = analysis.GetXIC(filterOption);


                                // Index is the sheet row minus 1, so row 1 gives index 0; skipped
                                // targets leave gaps, and several analyses can repeat an index.
                                writeFile.WriteLine("   index: " + (xicindex - 1).ToString());
                                if (range_byuser_flag)
                                {
                                    writeFile.WriteLine("   id: " + id[xicindex] + "##Q1=" + mz[xicindex].ToString() + " Q3=" + mz_range_e[xicindex].ToString());
                                }
                                else
                                {
                                    // Without mz_range_e, the id carries the chosen condition's
                                    // text after the target m/z.
                                    writeFile.WriteLine("   id: " + id[xicindex] + "##Q1=" + mz[xicindex].ToString() + " " + findAcquisitionCondition.ToString());
                                }


                                string binary_RT = "";
                                string binary_Intensity = "";
                                int countbin = 0;

                                double[] binaryIntensity = new double[100000];

                                double[] binaryRT = new double[100000];


                                foreach (var data in sim_Data)
                                {
                                    binary_RT = binary_RT + " " + data.RetentionTime.ToString();
                                    binary_Intensity = binary_Intensity + " " + data.Intensity.ToString();
                                    binaryIntensity[countbin] = data.Intensity;
                                    binaryRT[countbin] = data.RetentionTime;
                                    countbin++;
                                }


                                writeFile.WriteLine("   binaryDataArray: ");
                                writeFile.WriteLine("   cvParam: time array, minutes");
                                // countbin counts the points written, which gives the bracketed
                                // length.
                                writeFile.WriteLine("   binary: [" + countbin.ToString() + "]" + binary_RT);

                                writeFile.WriteLine("   binaryDataArray: ");
                                writeFile.WriteLine("   cvParam: intensity array, number of detector counts");
                                writeFile.WriteLine("   binary: [" + countbin.ToString() + "]" + binary_Intensity);

                            }

                        }
                    }

                    // Written once per raw file, after all measurements and analyses.
                    writeFile.Close();

                    hiveFile.Dispose();



                    consoleT.AppendText("\nXIC converted file:" + outfilename + "_sim.txt");

                    // Reports i - 1, the number of XIC rows read, once per raw file.
                    consoleT.AppendText(string.Format("\nNubmer of Measurement Collection Count: {0}", (i - 1)));

                    consoleT.ScrollToEnd();

                    // The fallback message appears when the first XIC row was empty or failed to
                    // parse, so no targets were tried.
                    if (i > 1)
                    {
                        consoleT.AppendText("\nfinished to XIC convert!\n");
                    }
                    else
                    {
                        consoleT.AppendText("\nXIC sheet nothing?\n");
                    }

                    counter++;

                }



            }
            finally
            {
                // Released even if a conversion or extraction throws out of the loop.
                Target_c.ReleaseLock();
            }



            consoleT.AppendText("\nfinished to convert all!\n");
            consoleT.ScrollToEnd();
            BProgressBar.Value = 100;


        }

        private void convert_scan_button_Click(object sender, RoutedEventArgs e)
        {
            // Same flow as convert_file_start, except ReadFile gets sindex 1 and writes only the
            // qualitative spectra.
            BProgressBar.Value = 0;
            DoEvents();

            //read MRM copy number
            var wbook = Target_c.ActiveWorkbook;
            Target_c.GetLock();
            try
            {
                var wsheet = wbook.Worksheets["MRM"];
                var cells = wsheet.Cells;
                var windowInfo = wsheet.WindowInfo;
                int i = 1;

                while (cells[i, 0].Value != null)
                {
                    try
                    {
                        name_mrm[i] = cells[i, 0].Text;
                        copy_number[i] = Int32.Parse(cells[i, 1].Text);
                    }
                    catch
                    {
                        consoleT.AppendText("\nIs there a string in the number part of the table? Please confirm.\n");
                        consoleT.ScrollToEnd();
                        break;
                    }
                    i++;
                }
                // The MRM table is still read and passed on, though with sindex 1 ReadFile only
                // uses it in the chromatogram section it skips.
                copycycle = i;

            }
            finally
            {
                Target_c.ReleaseLock();
            }

            //convert raw to hive
            double counter = 0;
            foreach (string sampleFileName in lstSample.Items)
            {

                counter++;
                if (lstSample.Items.Count > counter)
                {
                    BProgressBar.Value = (int)Math.Round(counter / lstSample.Items.Count * 100.0);
                    DoEvents();
                }


                string inputrawdata = Path.GetFullPath(sampleFileName);
                string direcory = Path.GetDirectoryName(inputrawdata);
                string filename_without_extension = Path.GetFileNameWithoutExtension(sampleFileName) + ".hmd";
                string outfilename = Path.GetFullPath(direcory + "/" + filename_without_extension);

                try
                {
                    ConvertSingleRawDataToSingleHiveFile(inputrawdata, outfilename);
                    // sindex 1 writes only spectra; a failure deletes the .hmd as in the MRM
                    // chromatogram button.
                    ReadFile(outfilename, name_mrm, copy_number, copycycle, 1);
                    consoleT.AppendText("\nDone converted file" + outfilename);
                    consoleT.ScrollToEnd();
                }
                catch
                {
                    consoleT.AppendText("\nCan't convert:" + inputrawdata);
                    File.Delete(outfilename);
                    consoleT.ScrollToEnd();
                }


            }
            consoleT.AppendText("\nfinished to convert!\n");
            consoleT.ScrollToEnd();
            BProgressBar.Value = 100;
        }

    }
}
