/*
 * Runs the main window: it hands the sample and compound lists and the chromatogram chart to the
 * shared UIManager, registers the file readers and writers with DataFactory, and decides at
 * startup whether editing is allowed. The constructor first looks for a hardware dongle and
 * otherwise checks license.txt against the first active network adapter; the outcome is stored in
 * lisencefile, which gates export, the spreadsheet windows, band selection on the chart and every
 * key edit. A left drag on the chart draws an integration band whose limits go into the selected
 * compounds and through CalculateAll, a right drag pans the X axis, and the middle button toggles
 * a cursor and copies the chart. Key and button handlers change colour, RT alignment and vertical
 * stacking on the selected compounds, then refresh the chart and compound list through UIManager.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Arction.Wpf.Charting;
using Arction.Wpf.Charting.SeriesXY;
using Arction.Wpf.Charting.Views.ViewXY;
using ComponentAnalysisEditor.Properties;
using Microsoft.Win32;

namespace ComponentAnalysisEditor
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Holds the text of the physical address of the first adapter that is up; it is set only
        /// on the licence-file path and is then read one character at a time.
        /// </summary>
        public string str { get; set; }
        /// <summary>
        /// End of the licence period computed from mode[3]; it keeps its default value when no
        /// licence file was parsed, and MenuItemVersion_Click shows its year and month.
        /// </summary>
        public DateTime datetime_limit { get; set; }
        /// <summary>
        /// True only when the dongle opens or the licence file passes every check; the editing
        /// handlers test it first.
        /// </summary>
        public bool lisencefile { get; set; }
        /// <summary>
        /// Read by the S key to choose between setting and clearing vertical offsets.
        /// </summary>
        public bool stack_graph { get; set; }
        public int sample_name_value { get; set; }
        /// <summary>
        /// Set by InitializeChart to 0 or 1 according to the theme read from config.txt.
        /// </summary>
        public int themec { get; set; }
        public MainWindow()
        {
            // InitializeComponent creates the named controls, so it must run before any of them is
            // handed to UIManager.
            InitializeComponent();

            // UIManager keeps these wrappers and drives later list updates through them.
            UIManager.Instance.SampleView = new WpfSampleView(this.listViewSamples);
            UIManager.Instance.CompoundView = new WpfCompoundView(this.listViewCompound);

            //メインチャートの初期化
            InitializeChart();

            // lineSeriesSingle is created inside InitializeChart, so these assignments must follow
            // that call or UIManager would receive null.
            UIManager.Instance.ChartSingle = this.chartSingle;
            UIManager.Instance.LineSeriesSingle = this.lineSeriesSingle;


            // The program starts unlicensed; only the checks below can turn editing on.
            lisencefile = false;
            sample_name_value = 0;
            int uid = -1246884231;
            int hid = 0;
            int result = 0;
            // A positive RY2_Find result is passed to RY2_Open; the licence file is read only when
            // no dongle is found.
            result = RY2_Find();
            if (result > 0)
            {
                // Zero from RY2_Open counts as success; any other value leaves the program
                // unlicensed.
                if (RY2_Open(result, uid, ref hid) == 0)
                {
                    lisencefile = true;
                }
                else
                {
                    // A dongle that is found but cannot be opened ends the check here; license.txt
                    // is not tried.
                    lisencefile = false;
                    MessageBox.Show("Dongle is NG!");
                }
            }
            else
            {
                try

                {
                    // The relative name is resolved against the working directory, not necessarily
                    // the program's folder.
                    StreamReader sr = new StreamReader("license.txt", Encoding.GetEncoding("ASCII"));

                    // license.txt is split on ':' with the passcode in field 1 (first 8
                    // characters) and a '-' separated mode list in field 2; a missing field throws
                    // into the catch below and the program starts read-only.
                    var lines = sr.ReadToEnd().ToString().Split(':');
                    var passcode = lines[1].Substring(0, 8);
                    // mode must have at least four '-' separated fields, since indices 0 to 3 are
                    // read below.
                    var mode = lines[2].Split('-');


                    var filesystem = new List<string>();


                    // Adapters are examined in the order GetAllNetworkInterfaces returns them, and
                    // the loop stops at the first one that is up.
                    NetworkInterface[] nif = NetworkInterface.GetAllNetworkInterfaces();
                    foreach (NetworkInterface f_nif in nif)
                    {
                        // The first network adapter that is up supplies the hardware string; it
                        // needs at least 12 characters or the indexing below throws.
                        if (f_nif.OperationalStatus == OperationalStatus.Up && f_nif.GetPhysicalAddress() != null)
                        {
                            PhysicalAddress pa = f_nif.GetPhysicalAddress();
                            {
                                str = pa.ToString();
                                break;
                            }							//获取字后退出循环
                        }
                    }


                    Int64 strnum;
                    // Convert.ToInt64 on a char gives its character code, not its digit value,
                    // e.g. '0' gives 48 and 'A' gives 65.
                    Int64 strnum0 = System.Convert.ToInt64(str[0]);

                    Int64 strnum1 = System.Convert.ToInt64(str[1]);

                    Int64 strnum2 = System.Convert.ToInt64(str[2]);

                    Int64 strnum3 = System.Convert.ToInt64(str[3]);

                    Int64 strnum4 = System.Convert.ToInt64(str[4]);

                    Int64 strnum5 = System.Convert.ToInt64(str[5]);

                    Int64 strnum6 = System.Convert.ToInt64(str[6]);

                    Int64 strnum7 = System.Convert.ToInt64(str[7]);

                    Int64 strnum8 = System.Convert.ToInt64(str[8]);

                    Int64 strnum9 = System.Convert.ToInt64(str[9]);

                    Int64 strnum10 = System.Convert.ToInt64(str[10]);

                    Int64 strnum11 = System.Convert.ToInt64(str[11]);


                    // Character codes are summed in pairs with fixed offsets; with codes of at
                    // least 48, every sum has two or three digits, e.g. codes 65 and 48 plus 10
                    // give 123, whose second digit '2' is used below.
                    string str0 = (strnum0 + strnum11 + 10).ToString();

                    string str1 = (strnum1 + strnum10 + 90).ToString();
                    string str2 = (strnum2 + strnum9 + 70).ToString();
                    string str3 = (strnum3 + strnum8 + 20).ToString();
                    string str4 = (strnum4 + strnum5).ToString();
                    string str5 = (strnum6 + strnum7 + 80).ToString();
                    string str6 = (strnum3 + strnum6).ToString();
                    string str7 = (strnum3 + strnum8 + 50).ToString();
                    // The expected serial is built from the second digit of each sum, so each sum
                    // must be at least two digits for the indexing to hold.
                    string str8 = (str0[1].ToString() + str1[1].ToString() + str2[1].ToString() + str3[1].ToString() + str4[1].ToString() + str5[1].ToString() + str6[1].ToString() + str7[1].ToString());
                    string str9 = (str8[4].ToString() + str8[5].ToString() + str8[6].ToString() + str8[7].ToString());
                    // The eight collected digits are split into two four-digit numbers, e.g. str8
                    // "12345678" gives str00 1234 and str11 5678.
                    Int64 str00 = Math.Abs(Int64.Parse(str8[0].ToString() + str8[1].ToString() + str8[2].ToString() + str8[3].ToString()));
                    Int64 str11 = Math.Abs(Int64.Parse(str9));

                    // Multiplying the first half by 10000 and adding the second puts the digits
                    // back together, so "12345678" gives 12345678, the number the passcode has to
                    // equal.
                    Int64 str29 = Math.Abs(str00) * 10000 + str11;

                    // A serial mismatch is remembered here and applied after the passcode check,
                    // so both messages can appear but either failure disables the licence.
                    bool serialValid = long.Parse(passcode) == str29;
                    if (!serialValid)
                    {
                        MessageBox.Show("The serial number is wrong.");
                    }

                    // dt_limit is the earliest clock time accepted, and dt_today is read from the
                    // local system clock.
                    DateTime dt_limit = new DateTime(2023, 03, 01, 03, 00, 00);
                    DateTime dt_today = DateTime.Now;

                    // dt_ini is the base that mode[3] counts from, e.g. a mode[3] of 876 adds 8760
                    // hours.
                    DateTime dt_ini = new DateTime(2021, 11, 13, 03, 00, 00);
                    // mode[3] gives the licence length in 10-hour steps from a fixed start, and a
                    // 30-day grace is added on top.
                    datetime_limit = dt_ini.AddHours(long.Parse(mode[3]) * 10);
                    DateTime dt_limit_safe = datetime_limit.AddDays(30);

                    // e.g. str00 1234 and str11 5678 give |1234 − 5678| = 4444, then |4444 − 1972|
                    // = 2472 for str99; with mode[3] 876, |2472 − 876 − 1972| = 376 for str98.
                    Int64 str99 = Math.Abs(Math.Abs(str00 - str11) - 1972);
                    Int64 str98 = Math.Abs(str99 - long.Parse(mode[3]) - 1972);

                    // mode[0] must be 100, and mode[1] and mode[2] must match values derived from
                    // the same hardware digits and mode[3].
                    if (long.Parse(mode[0]) == 100 && long.Parse(mode[1]) == str99 && long.Parse(mode[2]) == str98)
                    {
                        lisencefile = true;
                    }
                    else
                    {
                        MessageBox.Show("The passcode is different.");
                        lisencefile = false;
                    }
                    if (!serialValid)
                    {
                        lisencefile = false;
                    }
                    // The clock must lie between the fixed earliest date and the end of the grace
                    // period, otherwise the licence is off.
                    if ((dt_today > dt_limit_safe) || (dt_today < dt_limit))
                    {
                        MessageBox.Show("Please renew your license.");
                        lisencefile = false;
                    }


                    sr.Close();
                }
                catch
                {
                    // Any exception, including a missing file or short fields, lands here; the
                    // message shows only if the licence was not already granted.
                    if (lisencefile == false)
                    {
                        System.Windows.MessageBox.Show("can't find the license file. Start in read-only mode");
                    }
                }
            }

        }

        private void MenuItemOpenDataFile_Click(object sender, RoutedEventArgs e)
        {
            // The dialog has no filter, so any file can be picked, and DataFactory then chooses
            // the reader by extension.
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            if (dialog.ShowDialog() == true)
            {
                //サンプルデータの読み込み
                Console.WriteLine(dialog.FileName);
                // Null covers both an unregistered extension and a read failure, so both give the
                // same message.
                Sample sample = DataFactory.Instance.ReadSample(dialog.FileName);
                if (sample != null)
                {
                    // The sample is stored before UpdateSampleList runs, so the refreshed list
                    // includes it.
                    DataManager.Instance.AddSample(sample);

                    //ファイル一覧の更新
                    UIManager.Instance.UpdateSampleList();
                }
                else
                {
                    //invalid file
                    MessageBox.Show(Properties.Resources.InvalidData, Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        private void MenuItemExit_Click(object sender, RoutedEventArgs e)
        {
            // The application shuts down only after Yes; No leaves the window open.
            MessageBoxResult result = MessageBox.Show(
                Properties.Resources.ExitApplication, Properties.Resources.Warning, MessageBoxButton.YesNo, MessageBoxImage.Warning);

            if (result == MessageBoxResult.Yes)
            {
                //app exit
                Application.Current.Shutdown();
            }
        }

        private void MenuItemImport_Click(object sender, RoutedEventArgs e)
        {
            //File Select Dialogを表示する
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();

            if (dialog.ShowDialog() == true)
            {
                //エリアデータを取り込む
                Console.WriteLine(dialog.FileName);
                // This is the DataManager's own list, so the area reader updates the loaded
                // samples themselves.
                List<Sample> samples = DataManager.Instance.Samples;
                // A null list skips the import without any message.
                if (samples != null)
                {
                    // ReadArea takes the sample list by ref and fills areas into samples that are
                    // already loaded.
                    if (DataFactory.Instance.ReadArea(ref samples, dialog.FileName))
                    {
                        //データグリッドの更新
                        UIManager.Instance.UpdateCompoundListParam();
                    }
                    else
                    {
                        //invalid file
                        MessageBox.Show(Properties.Resources.InvalidData, Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                    //sample name 表示のリアルタイム修正
                    sample_name_value = 2;
                }
            }
        }

        private void MenuItemExport_Click(object sender, RoutedEventArgs e)
        {
            // Export is silent when unlicensed; no dialog or message appears.
            if (lisencefile)
            {
                // Only the selected samples are exported; with nothing selected an empty list is
                // passed to WriteArea.
                List<Sample> samples = UIManager.Instance.CurrentSelectedSamples;
                if (samples == null)
                {
                    samples = new List<Sample>();
                }

                Microsoft.Win32.SaveFileDialog saveDialog = new Microsoft.Win32.SaveFileDialog();
                // The .xlsx filter comes first, so FilterIndex 1 selects it; a name with another
                // extension under All Files finds no writer in DataFactory and nothing is saved.
                saveDialog.Filter = "Excel File(*.xlsx)|*.xlsx|All Files(*.*)|*.*";
                saveDialog.FilterIndex = 1;

                if (saveDialog.ShowDialog() == true)
                {
                    string addresss = saveDialog.FileName;
                    //エリアデータを出力する
                    DataFactory.Instance.WriteArea(samples, addresss);
                }
            }
        }
        private void MenuItemLoad_Click(object sender, RoutedEventArgs e)
        {
        }

        private void MenuItemSave_Click(object sender, RoutedEventArgs e)
        {
        }

        private void MenuItemScreeningSheet_Click(object sender, RoutedEventArgs e)
        {
        }

        private void MenuItemEditSpreadSheet_Click(object sender, RoutedEventArgs e)
        {
            if (lisencefile)
            {
                // Each licensed click opens another non-modal window alongside the main one;
                // unlicensed clicks do nothing.
                var sh = new Window2();
                sh.Show();
            }
        }
        private void MenuItemResultSpreadSheet_Click(object sender, RoutedEventArgs e)
        {
            if (lisencefile)
            {
                // Same pattern as the edit sheet item: a new non-modal window per licensed click.
                var sh = new Window4();
                sh.Show();
            }
        }

        private void MenuItemOption2_Click(object sender, RoutedEventArgs e)
        {
        }

        private void MenuItemVersion_Click(object sender, RoutedEventArgs e)
        {
            //Version情報の取得
            var ver = Assembly.GetExecutingAssembly().GetName().Version;
            // Without a parsed licence file datetime_limit keeps its default, but the unlicensed
            // text below does not use it.
            var years = datetime_limit.Year;
            var months = datetime_limit.Month;
            //MessageBoxで情報を表示
            string lisecetxt;
            if (lisencefile)
            {
                lisecetxt = "lisence since : " + years.ToString() + "/" + months.ToString();
            }
            else
            {
                lisecetxt = "lisence nothing, read mode";
            }
            lisecetxt += "\nContact information : product@vendor.example";
            // The version shown comes from the executing assembly's version number.
            MessageBox.Show(Properties.Resources.VersionPrefix + ver + System.Environment.NewLine + lisecetxt, "DrateVio,Inc.", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /* InitializeChart           ------------------------ */
        private void InitializeChart()
        {
            try
            {
                // config.txt is read as ASCII from the working directory and split on ':' in the
                // same way as license.txt.
                StreamReader sr = new StreamReader("config.txt", Encoding.GetEncoding("ASCII"));
                var lines = sr.ReadToEnd().ToString().Split(':');
                // config.txt field 1 picks the chart theme; a missing file or field throws and is
                // ignored, keeping the default theme.
                if (lines[1] == null)
                {
                    chartSingle.ColorTheme = ColorTheme.Office;
                    themec = 0;
                }
                else if (lines[1] == "1")
                {
                    // "1" gives DarkGold and "2" Midnight; any value other than "1", "2" or "3"
                    // matches no branch and leaves the chart's default theme with themec at 0.
                    chartSingle.ColorTheme = ColorTheme.DarkGold;
                    themec = 1;
                }
                else if (lines[1] == "2")
                {
                    chartSingle.ColorTheme = ColorTheme.Midnight;
                    themec = 0;
                }
                else if (lines[1] == "3")
                {
                    // Theme 3 starts from Summer and then sets solid white backgrounds and hides
                    // both major grids.
                    this.chartSingle.ColorTheme = ColorTheme.Summer;
                    this.chartSingle.ChartBackground.GradientFill = Arction.Wpf.Charting.GradientFill.Solid;
                    this.chartSingle.ChartBackground.Color = System.Windows.Media.Color.FromRgb(255, 255, 255);
                    this.chartSingle.ViewXY.GraphBackground.GradientFill = Arction.Wpf.Charting.GradientFill.Solid;
                    this.chartSingle.ViewXY.GraphBackground.Color = System.Windows.Media.Colors.White;
                    this.chartSingle.ViewXY.YAxes[0].MajorGrid.Visible = false;
                    this.chartSingle.ViewXY.XAxes[0].MajorGrid.Visible = false;
                    // themec is 1 for the gold and light themes and 0 otherwise.
                    themec = 1;
                }
            }
            catch (Exception)
            {
            }

            //grammarfromtoBox
            UIManager.Instance.TextBox1 = this.TextBox1;
            // threshold is also read directly by OnMouseUpSingle, so UIManager and the mouse
            // handlers share one textbox.
            UIManager.Instance.decimal123 = this.decimal123;
            UIManager.Instance.threshold = this.threshold;

            //Register File Reader
            DataFactory.Instance.RegisterDataReader(".txt", new SimpleDataReader());
            // Readers are registered during window start-up, so files can be opened only after the
            // window is built; .xlsx gets both the area reader and the area writer.
            DataFactory.Instance.RegisterDataReader(".lcd", new LcdDataReader());
            DataFactory.Instance.RegisterDataReader(".hive", new HiveDataReader());
            DataFactory.Instance.RegisterAreaReader(".xlsx", new SimpleAreaReader());
            DataFactory.Instance.RegisterAreaWriter(".xlsx", new SimpleAreaWriter());

            ////ChartUpdate
            chartSingle.ChartRenderOptions.UpdateType = ChartUpdateTypes.Instant;

            //ChartMouseDown
            this.chartSingle.MouseDown += OnMouseDownSingle;
            // The three handlers share the band and pan state held in the fields below.
            this.chartSingle.MouseUp += OnMouseUpSingle;
            this.chartSingle.MouseMove += OnMouseMoveSingle;

            //AxisX Zoom
            this.chartSingle.ViewXY.XAxes[0].AllowScrolling = false;
            // With X scrolling off, the left button zooms and the right pans through the chart,
            // while OnMouseMoveSingle also shifts the X range during a right drag.
            this.chartSingle.ViewXY.ZoomPanOptions.PanDirection = PanDirection.Both;
            this.chartSingle.ViewXY.ZoomPanOptions.DevicePrimaryButtonAction = UserInteractiveDeviceButtonAction.Zoom;
            this.chartSingle.ViewXY.ZoomPanOptions.DeviceSecondaryButtonAction = UserInteractiveDeviceButtonAction.Pan;

            //Legend
            this.chartSingle.ViewXY.LegendBoxes[0].Visible = false;

            /////////////////////////////////////////////////////////////////////////////////////////////////////

            //AxisY settings
            this.chartSingle.ViewXY.YAxes[0].AutoFormatLabels = false;
            // Intensity labels use scientific notation because detector counts span several orders
            // of magnitude.
            this.chartSingle.ViewXY.YAxes[0].LabelsNumberFormat = "0.0E+00";

            // A minimum of 0 keeps the intensity axis starting at zero.
            this.chartSingle.ViewXY.YAxes[0].Minimum = 0;

            /////////////////////////////////////////////////////////////////////////////////////////////////////

            //Chart Legend Setting
            this.chartSingle.ViewXY.LegendBoxes[0].Layout = LegendBoxLayout.Vertical;
            // The legend is hidden at start; ToggleButton_Click_legend shows it with this layout
            // and position.
            this.chartSingle.ViewXY.LegendBoxes[0].Position = LegendBoxPositionXY.TopCenter;
            this.chartSingle.Title.Visible = false;

            this.chartSingle.ViewXY.YAxes[0].LabelTicksGap = 0;
            this.chartSingle.ViewXY.XAxes[0].LabelTicksGap = 0;

            this.chartSingle.ViewXY.YAxes[0].MinorGrid.Visible = false;
            /////////////////////////////////////////////////////////////////////////////////////////////////////
            this.chartSingle.ViewXY.YAxes[0].AutoDivSeparationPercent = 50;
            this.chartSingle.ViewXY.XAxes[0].AutoDivSeparationPercent = 50;
            this.chartSingle.ViewXY.AxisLayout.AutoAdjustMargins = false;

            // The axes are kept in fields so the mouse handlers can convert between pixels and
            // retention time directly.
            axisXSingle = this.chartSingle.ViewXY.XAxes[0];
            axisYSingle = this.chartSingle.ViewXY.YAxes[0];

            axisXSingle.Title.Text = "Retention time (min)";
            axisYSingle.Title.Text = "Intensity";

            // The list starts empty and the constructor passes it to UIManager after this method
            // returns.
            lineSeriesSingle = new List<PointLineSeries>();

            /////////////////////////////////////////////////////////////////////////////////////////////////////

            areaBandSingle = new Band();
            // Tied to the first X axis, so ValueBegin and ValueEnd are retention times in minutes,
            // the same units as the axis title.
            areaBandSingle.AssignXAxisIndex = 0;
            areaBandSingle.ValueBegin = 0;
            areaBandSingle.ValueEnd = 0;
            areaBandSingle.Visible = false;
            this.chartSingle.ViewXY.Bands.Add(areaBandSingle);
            // The area band must be in ViewXY.Bands before it is drawn; it starts hidden with zero
            // width until the first left click.
            areaBandSingle.LegendBoxIndex = 2;
            // UIManager holds the same Band object, so its chart updates see the limits the mouse
            // handlers set.
            UIManager.Instance.BandSingle = areaBandSingle;

            /////////////////////////////////////////////////////////////////////////////////////////////////////

            cursorSingle0 = new LineSeriesCursor(this.chartSingle.ViewXY, axisXSingle);
            this.chartSingle.ViewXY.LineSeriesCursors.Add(cursorSingle0);
            cursorSingle0.LineStyle.Color = System.Windows.Media.Color.FromArgb(150, 255, 0, 0);
            cursorSingle0.SnapToPoints = false;
            cursorSingle0.TrackPoint.Color1 = System.Windows.Media.Color.FromArgb(255, 255, 255, 255);
            cursorSingle0.LineStyle.Width = 10;
            cursorSingle0.Visible = true;

            cursorSingle1 = new LineSeriesCursor(this.chartSingle.ViewXY, axisXSingle);
            this.chartSingle.ViewXY.LineSeriesCursors.Add(cursorSingle1);
            // cursorSingle1 is fully transparent; it is index 1 in LineSeriesCursors and is used
            // as the hover tracker in OnMouseMoveSingle.
            cursorSingle1.LineStyle.Color = System.Windows.Media.Color.FromArgb(0, 255, 0, 0);
            cursorSingle1.SnapToPoints = false;
            cursorSingle1.TrackPoint.Color1 = System.Windows.Media.Color.FromArgb(0, 255, 255, 255);
            cursorSingle1.TrackPoint.Width = 18;
            cursorSingle1.TrackPoint.Height = 18;
            cursorSingle1.TrackPoint.BodyThickness = 4;
            cursorSingle1.TrackPoint.BorderWidth = 2;
            // The very wide transparent line makes the tracker cover the plot without being seen.
            cursorSingle1.LineStyle.Width = 12000;
            // Hidden until the first mouse move over a chart that has at least one series.
            cursorSingle1.Visible = false;

            this.chartSingle.ViewXY.ZoomPanOptions.AutoYFit.Enabled = true;

            /////////////////////////////////////////////////////////////////////////////////////////////////////

        }

        /* InitializeChart           ------------------------ */

        /* MouseEvents               ------------------------ */

        private void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
            // Checking shows the data cursor and copies sample names into the compounds;
            // unchecking only hides the cursor.
            if (toggleButton.IsChecked == true)
            {
                chartSingle.ViewXY.DataCursor.Visible = true;
                chartSingle.ViewXY.DataCursor.Results.TitleFont.Size = 10;
                chartSingle.ViewXY.DataCursor.Results.DataRowFont.Size = 8;
                chartSingle.ViewXY.DataCursor.ShowTag = false;
                // Only selected samples are named; a null selection becomes an empty list and the
                // loop does nothing.
                List<Sample> samples = UIManager.Instance.CurrentSelectedSamples;
                if (samples == null)
                {
                    samples = new List<Sample>();
                }

                foreach (Sample s in samples)
                {
                    // Indices 0 to Count − 1 are passed to GetCompoundData, which relies on ids
                    // being positions as ToCompoundData assigns them.
                    for (int i = 0; i < s.Data.Count; i++)
                    {
                        // Each compound is given its sample's name so the compound list and legend
                        // can show it.
                        s.GetCompoundData(i).Samplename = s.Name; //サンプル名をcompounddataに入れる
                    }
                }
                UIManager.Instance.UpdateCompoundListParam();
                UIManager.Instance.UpdateChartSingle();
            }
            else
            {
                chartSingle.ViewXY.DataCursor.Visible = false;
            }
        }

        private void ToggleButton_Click_legend(object sender, RoutedEventArgs e)
        {
            if (toggleButton_legend.IsChecked == true)
            {
                UIManager.Instance.ChartSingle.ViewXY.LegendBoxes[0].Visible = true;
                // sample_name_value records the last action affecting sample names: 1 after the
                // legend is shown, 2 after an area import.
                sample_name_value = 1;
                List<Sample> samples = UIManager.Instance.CurrentSelectedSamples;
                if (samples == null)
                {
                    samples = new List<Sample>();
                }


                foreach (Sample s in samples)
                {
                    for (int i = 0; i < s.Data.Count; i++)
                    {
                        s.GetCompoundData(i).Samplename = s.Name; //サンプル名をcompounddataに入れる
                    }
                }
                // The list is refreshed before the chart, the same order as in the data cursor
                // toggle.
                UIManager.Instance.UpdateCompoundListParam();
                UIManager.Instance.UpdateChartSingle();
            }
            else
            {
                UIManager.Instance.ChartSingle.ViewXY.LegendBoxes[0].Visible = false;
            }
        }

        /// <summary>
        /// True while the right button is held; OnMouseMoveSingle pans while it is set and
        /// OnMouseUpSingle clears it on right release.
        /// </summary>
        private bool isDragged = false;
        /// <summary>
        /// X value under the pointer when the right button went down, the point that stays under
        /// the pointer during a pan.
        /// </summary>
        private double dragValue;
        private void AxisX_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.RightButton == MouseButtonState.Pressed)
            {
                isDragged = true;
                Point mousePt = e.GetPosition(chartSingle);
                double dragX = chartSingle.ViewXY.XAxes[0].ValueToCoord(dragValue, true);
            }
        }
        /// <summary>
        /// Set by a licensed left press on a chart with series and cleared on left release; while
        /// it is set, moving with the left button held stretches the band.
        /// </summary>
        private bool dragChartSingle = false;
        private bool dragChartMoveSingle = false;

        private Arction.Wpf.Charting.Axes.AxisX axisXSingle;
        private Arction.Wpf.Charting.Axes.AxisY axisYSingle;
        /// <summary>
        /// The shaded integration window: ValueBegin is fixed at the press and ValueEnd follows the
        /// pointer until release.
        /// </summary>
        private Band areaBandSingle;
        private LineSeriesCursor cursorSingle0;
        private LineSeriesCursor cursorSingle1;
        private List<PointLineSeries> lineSeriesSingle;

        private void OnMouseLeftDownSingle(object sender, MouseButtonEventArgs e)
        {
        }

        private void OnMouseDownSingle(object sender, MouseButtonEventArgs e)
        {
            // ピークエリアの選択
            if (e.ChangedButton == MouseButton.Left)
            {
                // Unlicensed left presses do nothing, so no band can be drawn in read-only mode.
                if (lisencefile)
                {
                    // Without at least one series there is no data to snap the band edge to.
                    if (chartSingle.ViewXY.PointLineSeries.Count > 0)
                    {
                        try
                        {
                            double cursorX;
                            Point pos = e.GetPosition(chartSingle);
                            // CoordToValue turns the pointer's X pixel into a retention time.
                            axisXSingle.CoordToValue((int)pos.X, out cursorX, true, true);
                            // Only the first series is used to snap the band edge to a real data
                            // X, whichever traces are selected.
                            var result = chartSingle.ViewXY.PointLineSeries[0].SolveYValueAtXValue(cursorX);
                            // BeginUpdate and EndUpdate group the band changes into one redraw.
                            chartSingle.BeginUpdate();
                            areaBandSingle.Visible = true;
                            // Both edges start at the same snapped X, so the band has zero width
                            // until the pointer moves; a release without movement then takes the
                            // click branch in OnMouseUpSingle.
                            areaBandSingle.ValueBegin = result.NearestX;
                            areaBandSingle.ValueEnd = result.NearestX;
                            chartSingle.EndUpdate();
                        }
                        catch
                        {
                            // If snapping fails the band is hidden, while its previous limits stay
                            // in place.
                            areaBandSingle.Visible = false;
                        };
                        // Set even if snapping failed, so a drag started here still extends the
                        // band in OnMouseMoveSingle.
                        dragChartSingle = true;
                    }
                }
            }
            else if (e.ChangedButton == MouseButton.Right)
            {
                isDragged = true;
                Point mousePt = e.GetPosition(chartSingle);
                // The X value under the pointer is kept so OnMouseMoveSingle can shift the axis by
                // how far the pointer moves.
                chartSingle.ViewXY.XAxes[0].CoordToValue((int)mousePt.X, out dragValue, false, true);
            }
            else if (e.ChangedButton == MouseButton.Middle)
            {
                // change cursor visibility
                if (!cursorSingle0.Visible)
                {
                    this.chartSingle.ViewXY.LineSeriesCursors.Add(cursorSingle0);
                    cursorSingle0.Visible = true;
                }
                else
                {
                    cursorSingle0.Visible = false;
                }
            }
        }

        private void OnMouseUpSingle(object sender, MouseButtonEventArgs e)
        {
            var cc = listbox_area.SelectedItem;
            // Records whether BeginUpdate has run, so the catch below can close the update with
            // EndUpdate.
            bool chartUpdating = false;

            if (e.ChangedButton == MouseButton.Left)
            {
                if (lisencefile)
                {
                    if (chartSingle.ViewXY.PointLineSeries.Count > 0)
                    {
                        try
                        {
                            double cursorX;
                            Point pos = e.GetPosition(chartSingle);
                            axisXSingle.CoordToValue((int)pos.X, out cursorX, true, true);
                            // The snapped X of the release point becomes the band end in the drag
                            // case.
                            var result = chartSingle.ViewXY.PointLineSeries[0].SolveYValueAtXValue(cursorX);
                            chartSingle.BeginUpdate();
                            chartUpdating = true;
                            // valueRange is the width the band reached while the pointer moved,
                            // e.g. 5.1 to 5.4 gives 0.3, squared 0.09, and takes the drag case,
                            // while 5.0 to 5.0 gives 0 and takes the click case.
                            var valueRange = areaBandSingle.ValueEnd - areaBandSingle.ValueBegin;
                            // A band narrower than about 1e-6 in X (squared width under 1e-12)
                            // counts as a plain click rather than a drag, so the selected
                            // compounds are reset to a zero range and recalculated instead of
                            // taking the band's limits.
                            if (valueRange * valueRange < 1e-12)
                            {


                                // With no compounds selected nothing is recalculated, but the
                                // chart and list are still refreshed below.
                                if (UIManager.Instance.CurrentSelectedCompounds != null)
                                {
                                    // An empty textbox would make double.Parse throw below, so it
                                    // is set to 0 first.
                                    if (threshold == null || threshold.Text == "")
                                    {
                                        threshold.Text = (0).ToString();
                                    }

                                    foreach (CompoundData cmp in UIManager.Instance.CurrentSelectedCompounds)
                                    {
                                        // Zero limits clear the compound's window, and
                                        // CalculateBaseline and CalculateAll still run over that
                                        // zero range.
                                        cmp.TimeFrom = 0;
                                        cmp.TimeTo = 0;
                                        // A threshold already stored on the compound is kept; only
                                        // an empty or "0" value takes the textbox value.
                                        if (cmp.Intensity_threshold == "0" || cmp.Intensity_threshold == null)
                                        {
                                            cmp.Intensity_threshold = threshold.Text;
                                        }
                                        cmp.Integral = 0;
                                        cmp.Baseline = cmp.CalculateBaseline(cmp.TimeFrom, cmp.TimeTo);
                                        // CalculateAll fills this array by the same positions as
                                        // in the drag case below.
                                        double[] array = new double[10];
                                        // A click with no drag still recalculates with the stored
                                        // Area_value and threshold, so the previous area mode
                                        // carries over to the zero range.
                                        cmp.CalculateAll(cmp.TimeFrom, cmp.TimeTo, double.Parse(cmp.Intensity_threshold), array, cmp.Area_value, cmp.Baseline);
                                        cmp.RT_From = array[3];
                                        cmp.RT_To = array[5];
                                        cmp.Peak_Width = array[7];
                                        cmp.RT = array[0];
                                        cmp.Maxvalue = array[1];
                                        cmp.Integral = array[2];
                                        // Same status codes as the drag case, minus the
                                        // edge-height check, since no start or end heights are set
                                        // here.
                                        if (cmp.Integral == 0)
                                        {
                                            // TimeTo was just set to 0 here, so a zero area always
                                            // gives "0" in the click case.
                                            if (cmp.TimeTo > 1.0000000000000002e-10)
                                            {
                                                cmp.Ja = "4";
                                            }
                                            else
                                            {
                                                cmp.Ja = "0";
                                            }

                                        }
                                        else if (cmp.Integral < 0)
                                        {
                                            cmp.Ja = "1";
                                        }
                                        else if (cmp.RT_From == cmp.RT || cmp.RT_To == cmp.RT)
                                        {
                                            cmp.Ja = "1";
                                        }
                                        else
                                        {
                                            // continue ends the work for this compound only; the
                                            // loop goes on to the next selected one.
                                            if (cmp.Maxvalue > 0)
                                            {
                                                if (cmp.RT_From == cmp.TimeFrom || cmp.RT_To == cmp.TimeTo)
                                                {
                                                    cmp.Ja = "2";
                                                    continue;
                                                }
                                            }
                                            // e.g. a baseline of 200 needs a maximum of at least
                                            // 1000 for "3"; a maximum of 999 gives "2".
                                            if (cmp.Maxvalue < (cmp.Baseline * 5))
                                            {
                                                cmp.Ja = "2";
                                            }
                                            else
                                            {
                                                cmp.Ja = "3";
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Drag case: the band stays visible and its end moves to the
                                // snapped release point.
                                areaBandSingle.Visible = true;
                                areaBandSingle.ValueEnd = result.NearestX;

                                // Dragging right to left leaves ValueEnd below ValueBegin; the two
                                // are swapped so TimeFrom is never greater than TimeTo when passed
                                // to CalculateAll.
                                if (areaBandSingle.ValueEnd < areaBandSingle.ValueBegin)
                                {
                                    double temp = areaBandSingle.ValueEnd;
                                    areaBandSingle.ValueEnd = areaBandSingle.ValueBegin;
                                    areaBandSingle.ValueBegin = temp;
                                }

                                /////////////////////////////////////////////////////////////////////////////////////////////////////

                                if (UIManager.Instance.CurrentSelectedCompounds != null)
                                {
                                    if (threshold == null || threshold.Text == "")
                                    {
                                        threshold.Text = (0).ToString();
                                    }

                                    foreach (CompoundData cmp in UIManager.Instance.CurrentSelectedCompounds)
                                    {
                                        // Every selected compound gets the same window, whichever
                                        // sample it belongs to.
                                        cmp.TimeFrom = areaBandSingle.ValueBegin;
                                        cmp.TimeTo = areaBandSingle.ValueEnd;
                                        // Unlike the click case, a drag always overwrites the
                                        // stored threshold with the textbox value.
                                        cmp.Intensity_threshold = threshold.Text;
                                        cmp.Integral = 0;
                                        cmp.Baseline = cmp.CalculateBaseline(cmp.TimeFrom, cmp.TimeTo);
                                        // The area list's index picks the mode: 0 none, 1 above
                                        // baseline, 2 shoulder peak, 3 above start point, 4 above
                                        // end point; any other index keeps the compound's previous
                                        // Area_value.
                                        if (listbox_area.SelectedIndex == 4)
                                        {
                                            cmp.Area_value = "above_end_point";
                                        }
                                        else if (listbox_area.SelectedIndex == 3)
                                        {
                                            cmp.Area_value = "above_start_point";
                                        }
                                        else if (listbox_area.SelectedIndex == 2)
                                        {
                                            cmp.Area_value = "shoulder_peak";
                                        }
                                        else if (listbox_area.SelectedIndex == 1)
                                        {
                                            cmp.Area_value = "above_baseline";
                                        }
                                        else if (listbox_area.SelectedIndex == 0)
                                        {
                                            cmp.Area_value = "";
                                        }
                                        // CalculateAll fills this array by position: 0 is RT, 1
                                        // the maximum, 2 the area, 3 and 5 the peak start and end
                                        // times, 7 the peak width, and 8 and 9 the start and end
                                        // heights.
                                        double[] array = new double[10];
                                        cmp.CalculateAll(cmp.TimeFrom, cmp.TimeTo, double.Parse(cmp.Intensity_threshold), array, cmp.Area_value, cmp.Baseline);
                                        cmp.RT_From = array[3];
                                        cmp.RT_To = array[5];
                                        // The drawn edge heights depend on the mode: both at the
                                        // baseline, both at the end-point or start-point height,
                                        // or, for the other modes, the start and end heights
                                        // separately.
                                        if (cmp.Area_value == "above_baseline")
                                        {
                                            cmp.RT_From_y = cmp.Baseline;
                                            cmp.RT_To_y = cmp.Baseline;
                                        }
                                        else if (cmp.Area_value == "above_end_point")
                                        {
                                            cmp.RT_From_y = array[9];
                                            cmp.RT_To_y = array[9];
                                            // For "above end point" the area is computed a second
                                            // time with the end-point height as the threshold, so
                                            // RT_From and RT_To are taken from that second pass
                                            // rather than the first.
                                            cmp.CalculateAll(cmp.TimeFrom, cmp.TimeTo, cmp.RT_From_y, array, cmp.Area_value, cmp.Baseline);
                                            cmp.RT_From = array[3];
                                            cmp.RT_To = array[5];
                                        }
                                        else if (cmp.Area_value == "above_start_point")
                                        {
                                            cmp.RT_From_y = array[8];
                                            cmp.RT_To_y = array[8];
                                            // Same second pass as the end-point case, using the
                                            // start-point height as the threshold.
                                            cmp.CalculateAll(cmp.TimeFrom, cmp.TimeTo, cmp.RT_From_y, array, cmp.Area_value, cmp.Baseline);
                                            cmp.RT_From = array[3];
                                            cmp.RT_To = array[5];
                                        }
                                        else
                                        {
                                            cmp.RT_From_y = array[8];
                                            cmp.RT_To_y = array[9];
                                        }
                                        // These are read after any second pass, so width, RT,
                                        // maximum and area all come from the last CalculateAll
                                        // call.
                                        cmp.Peak_Width = array[7];
                                        cmp.RT = array[0];
                                        cmp.Maxvalue = array[1];
                                        cmp.Integral = array[2];
                                        // Ja is a status code set in this order: "0" no area and
                                        // no range, "4" no area over a range, "1" negative area,
                                        // apex on an edge, or edge heights summing above the apex,
                                        // "2" apex on the band edge or below five times the
                                        // baseline, else "3".
                                        if (cmp.Integral == 0)
                                        {
                                            // In the drag case TimeTo is the band end, so a zero
                                            // area over a band ending after about 1e-10 gives "4".
                                            if (cmp.TimeTo > 1.0000000000000002e-10)
                                            {
                                                cmp.Ja = "4";
                                            }
                                            else
                                            {
                                                cmp.Ja = "0";
                                            }

                                        }
                                        else if (cmp.Integral < 0)
                                        {
                                            cmp.Ja = "1";
                                        }
                                        else if (cmp.RT_From == cmp.RT || cmp.RT_To == cmp.RT)
                                        {
                                            cmp.Ja = "1";
                                        }
                                        else if (cmp.RT_From_y + cmp.RT_To_y > cmp.Maxvalue)
                                        {
                                            cmp.Ja = "1";
                                        }
                                        else
                                        {
                                            if (cmp.Maxvalue > 0)
                                            {
                                                if (cmp.RT_From == cmp.TimeFrom || cmp.RT_To == cmp.TimeTo)
                                                {
                                                    // The continue skips the baseline-ratio test, so a
                                                    // peak touching the band edge stays "2" whatever its
                                                    // height.
                                                    cmp.Ja = "2";
                                                    continue;
                                                }
                                            }
                                            if (cmp.Maxvalue < (cmp.Baseline * 5))
                                            {
                                                cmp.Ja = "2";
                                            }
                                            else
                                            {
                                                cmp.Ja = "3";
                                            }
                                        }
                                    }
                                }

                                /////////////////////////////////////////////////////////////////////////////////////////////////////

                                if (UIManager.Instance.CurrentDisplayedCompound != null)
                                {
                                    // The textbox shows only the first selected sample's name even
                                    // when several are selected.
                                    UIManager.Instance.TextBox1.Text = UIManager.Instance.CurrentSelectedSamples[0].Name;
                                }
                            }

                            /////////////////////////////////////////////////////////////////////////////////////////////////////
                            chartSingle.EndUpdate();
                            /////////////////////////////////////////////////////////////////////////////////////////////////////

                            chartUpdating = false;
                            UIManager.Instance.UpdateChartSingle();
                            // The list is refreshed after the chart so both show the newly
                            // computed RT, area and status.
                            UIManager.Instance.UpdateCompoundListParam();

                            /////////////////////////////////////////////////////////////////////////////////////////////////////

                        }
                        catch
                        {
                            // EndUpdate runs only if BeginUpdate did, keeping the two paired when
                            // the calculation throws.
                            if (chartUpdating)
                            {
                                chartSingle.EndUpdate();
                            }
                            // Any failure hides the band; values already written to earlier
                            // compounds in the loop stay as set.
                            areaBandSingle.Visible = false;
                        };
                        // Cleared on every left release, even after a failure, so later moves no
                        // longer stretch the band.
                        dragChartSingle = false;
                    }

                }
            }
            else if (e.ChangedButton == MouseButton.Right)
            {
                isDragged = false; //右クリックオフ
            }
            else if (e.ChangedButton == MouseButton.Middle) //ミドルで切り替え
            {
                // Middle release copies the chart as a bitmap, while middle press toggles the data
                // cursor.
                chartSingle.CopyToClipboard();
            }
        }


        private void copyclip(object sender, RoutedEventArgs e)
        {
            var copyMenu = listbox_copy.SelectedItem;
            // Index 0 copies a bitmap; any other selection, including none (-1), copies the chart
            // as EMF.
            if (listbox_copy.SelectedIndex == 0)
            {
                chartSingle.CopyToClipboard();
            }
            else
            {
                chartSingle.CopyToClipboardAsEmf();
            }
        }
        /// <summary>
        /// Clicking the sample list header adds every sample to the selection; nothing here
        /// deselects them.
        /// </summary>
        private void listHeader_Click(object sender, RoutedEventArgs e)
        {
            // 全選択させる
            foreach (Sample item in this.listViewSamples.Items)
            {
                this.listViewSamples.SelectedItems.Add(item);
            }
        }

        private void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            // The header's Tag must hold the name of the property to sort by; a header without a
            // Tag throws here.
            string sortTag = ((GridViewColumnHeader)sender).Tag.ToString();

            // With one item or none there is nothing to sort, and the header click is ignored.
            if (this.listViewCompound.Items.Count > 1)
            {
                ListSortDirection dir;
                // The first click on any header sorts descending; later clicks flip the direction
                // of the last sort and replace it, so only one column sorts at a time.
                if (this.listViewCompound.Items.SortDescriptions.Count == 0)
                {
                    dir = ListSortDirection.Descending;
                }
                else
                {
                    // Only the last sort's direction is checked, e.g. after a descending sort on
                    // one column, clicking a different column sorts it ascending.
                    if (this.listViewCompound.Items.SortDescriptions.Last().Direction == ListSortDirection.Descending)
                    {
                        dir = ListSortDirection.Ascending;
                    }
                    else
                    {
                        dir = ListSortDirection.Descending;
                    }
                    this.listViewCompound.Items.SortDescriptions.Clear();
                }

                this.listViewCompound.Items.SortDescriptions.Add(new SortDescription(sortTag, dir));
            }
        }

        private void OnMouseMoveSingle(object sender, MouseEventArgs e)
        {
            if (!dragChartMoveSingle && (chartSingle.ViewXY.PointLineSeries.Count > 0))
            {
                double cursorX;
                Point pos = e.GetPosition(chartSingle);
                axisXSingle.CoordToValue((int)pos.X, out cursorX, true, true);
                // Series 0 again supplies the nearest real X, used both by the hover tracker and
                // by the band end.
                var result = chartSingle.ViewXY.PointLineSeries[0].SolveYValueAtXValue(cursorX);

                try
                {
                    chartSingle.BeginUpdate();
                    // Index 1 is cursorSingle1 added in InitializeChart; if no cursor exists there
                    // the catch hides it instead.
                    var test = chartSingle.ViewXY.LineSeriesCursors[1];
                    test.Visible = true;
                    test.SnapToPoints = true;
                    test.ValueAtXAxis = result.NearestX;
                    chartSingle.EndUpdate();
                }
                catch
                {
                    chartSingle.ViewXY.LineSeriesCursors[1].Visible = false;
                };
                Console.WriteLine(dragChartSingle);

                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    if (chartSingle.ViewXY.PointLineSeries.Count > 0)
                    {
                        try
                        {
                            chartSingle.BeginUpdate();
                            // The band follows the pointer only after a licensed left press
                            // started it in OnMouseDownSingle.
                            if (dragChartSingle)
                            {
                                areaBandSingle.Visible = true;
                                areaBandSingle.ValueEnd = result.NearestX;
                            }
                            chartSingle.EndUpdate();
                        }
                        catch
                        {
                        };
                    }
                }
            }

            // Panning sits outside the series check above, so it also runs on a chart with no
            // series.
            if (isDragged)
            {
                double newValue;
                Point mousePt = e.GetPosition(chartSingle);
                chartSingle.ViewXY.XAxes[0].CoordToValue((int)mousePt.X, out newValue, false, true);
                // Moving the pointer right gives a negative diff, so the axis range slides left
                // and the trace follows the pointer.
                double diff = dragValue - newValue;
                // e.g. dragValue 5.0 with the pointer now at 5.2 gives diff −0.2, so a 4.0 to 8.0
                // range becomes 3.8 to 7.8 and 5.0 is back under the pointer.
                chartSingle.ViewXY.XAxes[0].SetRange(chartSingle.ViewXY.XAxes[0].Minimum + diff, chartSingle.ViewXY.XAxes[0].Maximum + diff);
            }
        }

        /*  MouseEvents               ------------------------ */

        /* scrollbar                 ------------------------ */

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
        }

        /* scrollbar                 ------------------------ */

        /* samplelistcheck           ------------------------ */
        private void ChkSelectAll_Checked(object sender, RoutedEventArgs e)
        {
            // 下の listview
            foreach (Sample book in this.listViewSamples.ItemsSource) // samples
                this.listViewSamples.SelectedItems.Add(book);
        }

        /// <summary>
        /// Removes every sample from the selection; ItemsSource must be set or the foreach throws.
        /// </summary>
        private void ChkSelectAll_Unchecked(object sender, RoutedEventArgs e)
        {
            foreach (Sample book in this.listViewSamples.ItemsSource) // samples
                // 選択解除
                this.listViewSamples.SelectedItems.Remove(book);
        }
        /* samplelistcheck           ------------------------ */

        /* ctrlleftrightcopy         ------------------------ */
        public void CompoudView_KeyDown(object sender, KeyEventArgs e)
        {
            // Without a valid dongle or licence file every key edit is ignored, the read-only mode
            // announced at startup.
            if (!lisencefile)
            {
                return;
            }
            // Only the colour keys set this; an empty value leaves each compound's colour
            // unchanged in the loop below.
            string croma_color = "";

            // Each case sets croma_color, changes the selected compounds, or returns; only a break
            // leads on to the colour loop and refresh below.
            switch (e.Key)
            {
                case Key.A:
                    // alignment RT

                    if (UIManager.Instance.CurrentSelectedCompounds != null)
                    {
                        double refRT = 0;
                        foreach (CompoundData cmp in UIManager.Instance.CurrentSelectedCompounds)
                        {
                            // The first selected compound with a non-zero RT becomes the
                            // reference; later compounds are shifted so their RT matches it.
                            if (refRT == 0)
                            {
                                refRT = cmp.RT;
                            }
                            // A compound already aligned is skipped, so pressing A twice does not
                            // shift it twice; Z must undo it first.
                            if (cmp.Alignment == 0)
                            {
                                if (refRT > 0)
                                {
                                    if (cmp.RT != 0)
                                    {

                                        // Alignment holds the shift added to every time field,
                                        // e.g. reference RT 5.2 and compound RT 5.0 give +0.2, and
                                        // 4.9 to 5.3 becomes 5.1 to 5.5.
                                        cmp.Alignment = refRT - cmp.RT;
                                        cmp.TimeFrom = (cmp.TimeFrom + cmp.Alignment);
                                        cmp.TimeTo = (cmp.TimeTo + cmp.Alignment);
                                        cmp.RT_From = (cmp.RT_From + cmp.Alignment);
                                        cmp.RT_To = (cmp.RT_To + cmp.Alignment);
                                        // The reference compound itself gets an Alignment of 0, so
                                        // it stays unmarked and both A and Z leave it unchanged.
                                        cmp.RT = refRT;
                                    }
                                }
                            }
                        }
                    }
                    break;
                case Key.B:
                    // blue key
                    croma_color = "Blue";
                    break;

                case Key.O:
                    // Orange key
                    croma_color = "Orange";
                    break;

                case Key.Q:

                    // Q and T leave without refreshing the chart or list.
                    return;
                case Key.R:
                    // red
                    croma_color = "Red";

                    break;

                case Key.S:
                    // Stack Graph Key
                    if (stack_graph == false)
                    {
                        // counts rises by one per selected compound, in selection order.
                        int counts = 0;
                        if (UIManager.Instance.CurrentSelectedCompounds != null)
                        {
                            double yyyalignment = 0;
                            foreach (CompoundData cmp in UIManager.Instance.CurrentSelectedCompounds)
                            {
                                if (yyyalignment == 0)
                                {
                                    // yyyalignment is set only while still 0, and counts is 0 on
                                    // the first pass, so every selected compound gets the offset
                                    // fixed by the second one, 10000.
                                    yyyalignment = 10000 * counts; //画面から横軸が1分くらいに出るくらいのスケール
                                }
                                // e.g. three selected compounds get vertical offsets of 0, 10000
                                // and 10000.
                                cmp.Y_Alignment = yyyalignment;
                                counts += 1;
                            }
                        }

                    }
                    else
                    {
                        if (UIManager.Instance.CurrentSelectedCompounds != null)
                        {
                            foreach (CompoundData cmp in UIManager.Instance.CurrentSelectedCompounds)
                            {
                                if (cmp.Y_Alignment != 0)
                                {
                                    cmp.Y_Alignment = -cmp.Y_Alignmentt;
                                    cmp.Y_Alignment = 0;
                                }
                            }
                        }
                    }

                    // stack_graph is reset to false after both branches, so each S press takes the
                    // stacking branch.
                    stack_graph = false;
                    break;

                case Key.T:

                    return;

                case Key.G:
                    croma_color = "Green";
                    break;

                case Key.P:
                    croma_color = "Purple";
                    break;

                case Key.W:
                    croma_color = "White";
                    break;

                case Key.X:
                    // Stack Graph Key
                    if (UIManager.Instance.CurrentSelectedCompounds != null)
                    {
                        // X clears the vertical offset of each selected compound back to 0.
                        foreach (CompoundData cmp in UIManager.Instance.CurrentSelectedCompounds)
                        {
                            if (cmp.Y_Alignment != 0)
                            {
                                cmp.Y_Alignment = -cmp.Y_Alignmentt;
                                cmp.Y_Alignment = 0;
                            }
                        }
                    }

                    stack_graph = false;
                    break;

                case Key.Y:
                    croma_color = "Yellow";

                    break;

                case Key.Z:
                    // alignment RT cancel
                    if (UIManager.Instance.CurrentSelectedCompounds != null)
                    {
                        foreach (CompoundData cmp in UIManager.Instance.CurrentSelectedCompounds)
                        {
                            // Subtracting the stored Alignment from each time field undoes the A
                            // shift, then Alignment returns to 0 so A can be applied again.
                            if (cmp.Alignment != 0)
                            {
                                cmp.TimeFrom = (cmp.TimeFrom - cmp.Alignment);
                                cmp.TimeTo = (cmp.TimeTo - cmp.Alignment);
                                cmp.RT = (cmp.RT - cmp.Alignment);
                                cmp.RT_From = (cmp.RT_From - cmp.Alignment);
                                cmp.RT_To = (cmp.RT_To - cmp.Alignment);
                                cmp.Alignment = 0;
                            }
                        }
                    }
                    break;

                default:
                    // Any other key returns before the refresh, so ordinary keystrokes cost no
                    // redraw.
                    return;
            }
            if (UIManager.Instance.CurrentSelectedCompounds != null)
            {
                foreach (CompoundData cmp in UIManager.Instance.CurrentSelectedCompounds)
                {
                    if (UIManager.Instance.CurrentSelectedCompounds != null)
                    {
                        if (croma_color != "")
                        {
                            cmp.Chromato_color = croma_color;
                        }
                    }

                }
            }
            // The chart and list are refreshed after every handled key, including A, S, X and Z
            // where no colour was chosen.
            UIManager.Instance.UpdateChartSingle();
            UIManager.Instance.UpdateCompoundListParam();
        }
        /* ctrlleftrightcopy         ------------------------ */

        /* MoutEvent number only     ------------------------ */
        private void textBoxPrice_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Each typed character must be a digit, so no decimal point or minus sign can be
            // typed.
            e.Handled = !new Regex("[0-9]").IsMatch(e.Text);
        }

        private void textBoxPrice_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Setting Handled stops only the Paste command; other commands such as Copy go
            // through.
            if (e.Command == ApplicationCommands.Paste)
            {
                // Paste is blocked because pasted text would bypass the digit filter above.
                e.Handled = true; // 文字列の貼り付け不可
            }
        }
        /* MoutEvent number only     ------------------------ */

        /* graph color edit          ------------------------ */
        /* graph color edit          ------------------------ */
        private void Button_Click_Red(object sender, RoutedEventArgs e)
        {
            // Same colour change as the R key but without the licence check, so it also works in
            // read-only mode.
            if (UIManager.Instance.CurrentSelectedCompounds != null)
            {
                foreach (CompoundData cmp in UIManager.Instance.CurrentSelectedCompounds)
                {
                    if (UIManager.Instance.CurrentSelectedCompounds != null)
                    {
                        cmp.Chromato_color = "Red";
                    }
                }
            }
            UIManager.Instance.UpdateChartSingle();
            UIManager.Instance.UpdateCompoundListParam();
        }

        /// <summary>
        /// Like the other colour buttons, it refreshes the chart and list even when no compound is
        /// selected.
        /// </summary>
        private void Button_Click_White(object sender, RoutedEventArgs e)
        {
            if (UIManager.Instance.CurrentSelectedCompounds != null)
            {
                foreach (CompoundData cmp in UIManager.Instance.CurrentSelectedCompounds)
                {
                    if (UIManager.Instance.CurrentSelectedCompounds != null)
                    {
                        cmp.Chromato_color = "White";
                    }
                }
            }
            UIManager.Instance.UpdateChartSingle();
            UIManager.Instance.UpdateCompoundListParam();
        }

        /// <summary>
        /// Green button, same pattern as the red one.
        /// </summary>
        private void Button_Click_Green(object sender, RoutedEventArgs e)
        {
            if (UIManager.Instance.CurrentSelectedCompounds != null)
            {
                foreach (CompoundData cmp in UIManager.Instance.CurrentSelectedCompounds)
                {
                    if (UIManager.Instance.CurrentSelectedCompounds != null)
                    {
                        cmp.Chromato_color = "Green";
                    }
                }
            }
            UIManager.Instance.UpdateChartSingle();
            UIManager.Instance.UpdateCompoundListParam();
        }

        /// <summary>
        /// Blue button, same pattern as the red one.
        /// </summary>
        private void Button_Click_Blue(object sender, RoutedEventArgs e)
        {
            if (UIManager.Instance.CurrentSelectedCompounds != null)
            {
                foreach (CompoundData cmp in UIManager.Instance.CurrentSelectedCompounds)
                {
                    if (UIManager.Instance.CurrentSelectedCompounds != null)
                    {
                        cmp.Chromato_color = "Blue";
                    }
                }
            }
            UIManager.Instance.UpdateChartSingle();
            UIManager.Instance.UpdateCompoundListParam();
        }

        /// <summary>
        /// Purple button, same pattern as the red one.
        /// </summary>
        private void Button_Click_Purple(object sender, RoutedEventArgs e)
        {
            if (UIManager.Instance.CurrentSelectedCompounds != null)
            {
                foreach (CompoundData cmp in UIManager.Instance.CurrentSelectedCompounds)
                {
                    if (UIManager.Instance.CurrentSelectedCompounds != null)
                    {
                        cmp.Chromato_color = "Purple";
                    }
                }
            }
            UIManager.Instance.UpdateChartSingle();
            UIManager.Instance.UpdateCompoundListParam();
        }

        /// <summary>
        /// Yellow button, same pattern as the red one.
        /// </summary>
        private void Button_Click_Yellow(object sender, RoutedEventArgs e)
        {
            if (UIManager.Instance.CurrentSelectedCompounds != null)
            {
                foreach (CompoundData cmp in UIManager.Instance.CurrentSelectedCompounds)
                {
                    if (UIManager.Instance.CurrentSelectedCompounds != null)
                    {
                        cmp.Chromato_color = "Yellow";
                    }
                }
            }
            UIManager.Instance.UpdateChartSingle();
            UIManager.Instance.UpdateCompoundListParam();
        }

        /// <summary>
        /// Orange button, same pattern as the red one.
        /// </summary>
        private void Button_Click_Orange(object sender, RoutedEventArgs e)
        {
            if (UIManager.Instance.CurrentSelectedCompounds != null)
            {
                foreach (CompoundData cmp in UIManager.Instance.CurrentSelectedCompounds)
                {
                    if (UIManager.Instance.CurrentSelectedCompounds != null)
                    {
                        cmp.Chromato_color = "Orange";
                    }
                }
            }
            UIManager.Instance.UpdateChartSingle();
            UIManager.Instance.UpdateCompoundListParam();
        }

        /// <summary>
        /// Button form of the A key, without the licence check that the key handler makes.
        /// </summary>
        private void Button_Click_Alignment(object sender, RoutedEventArgs e)
        {
            if (UIManager.Instance.CurrentSelectedCompounds != null)
            {
                double refRT = 0;
                foreach (CompoundData cmp in UIManager.Instance.CurrentSelectedCompounds)
                {
                    // The reference is the first compound with a non-zero RT; compounds with RT 0
                    // are never shifted.
                    if (refRT == 0)
                    {
                        refRT = cmp.RT;
                    }
                    if (cmp.Alignment == 0)
                    {
                        if (refRT > 0)
                        {
                            if (cmp.RT != 0)
                            {

                                cmp.Alignment = refRT - cmp.RT;
                                cmp.TimeFrom = (cmp.TimeFrom + cmp.Alignment);
                                cmp.TimeTo = (cmp.TimeTo + cmp.Alignment);
                                cmp.RT_From = (cmp.RT_From + cmp.Alignment);
                                cmp.RT_To = (cmp.RT_To + cmp.Alignment);
                                cmp.RT = refRT;
                            }
                        }
                    }
                }
            }
            UIManager.Instance.UpdateChartSingle();
            UIManager.Instance.UpdateCompoundListParam();
        }
        /// <summary>
        /// Button form of the Z key: each aligned compound shifts back by its stored Alignment,
        /// e.g. RT 5.2 with an Alignment of 0.2 returns to 5.0.
        /// </summary>
        private void Button_Click_Cancel(object sender, RoutedEventArgs e)
        {
            if (UIManager.Instance.CurrentSelectedCompounds != null)
            {
                foreach (CompoundData cmp in UIManager.Instance.CurrentSelectedCompounds)
                {
                    if (cmp.Alignment != 0)
                    {
                        cmp.TimeFrom = (cmp.TimeFrom - cmp.Alignment);
                        cmp.TimeTo = (cmp.TimeTo - cmp.Alignment);
                        cmp.RT = (cmp.RT - cmp.Alignment);
                        cmp.RT_From = (cmp.RT_From - cmp.Alignment);
                        cmp.RT_To = (cmp.RT_To - cmp.Alignment);
                        cmp.Alignment = 0;
                    }
                }
            }
            UIManager.Instance.UpdateChartSingle();
            UIManager.Instance.UpdateCompoundListParam();
        }

        /* dongle license            ------------------------ */
        [DllImport("Rockey2.dll")]
        private static extern int RY2_Find();

        /// <summary>
        /// hid is passed by reference, so the library can write a value back into the caller's
        /// variable.
        /// </summary>
        [DllImport("Rockey2.dll")]
        private static extern int RY2_Open(int mode, int uid, ref int hid);

        /* dongle license            ------------------------ */
    }
}
