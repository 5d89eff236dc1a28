/*
 * Holds one shared UI state object that links the sample list, the compound list and a single
 * LightningChart. The views write the current selection into it and call its Update methods, which
 * read DataManager's samples and the selection to rebuild both lists and redraw the chart.
 * Selection flows from the sample list to the compound list to the chart. UpdateSampleList also
 * refreshes the compound list, the compound rows come from the first selected sample, and
 * UpdateChartSingle draws a line per selected compound plus its baseline and a band for the
 * displayed compound. SampleView, CompoundView, ChartSingle and BandSingle must be assigned before
 * any Update method runs.
 */
using System.Collections.Generic;
using System.Linq;
using Arction.Wpf.Charting;
using Arction.Wpf;
using Arction.Wpf.Charting.Views.ViewXY;
using Arction.Wpf.Charting.Axes;
using Arction.Wpf.Charting.SeriesXY;
using System.Windows.Media;
using System.Windows.Controls;
using System.Threading.Tasks;
using System.Runtime.ConstrainedExecution;
using Arction.Wpf.Charting.Titles;

namespace ComponentAnalysisEditor
{
    class UIManager
    {
        /// <summary>
        /// Backing field for the lazily created shared instance; it stays null until Instance is
        /// first read.
        /// </summary>
        private static UIManager instance = null;

        /// <summary>
        /// Creates the instance on first access and returns that same object afterwards, so every
        /// view reads and writes one shared selection.
        /// </summary>
        public static UIManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new UIManager();
                }
                return instance;
            }
        }

        // View
        public ISampleView SampleView
        {
            get; set;
        }
        public ICompoundView CompoundView
        {
            get; set;
        }
        /// <summary>
        /// Samples picked in the sample list; null when nothing is selected. Only the first entry
        /// feeds the compound list, but every entry contributes curves to the chart.
        /// </summary>
        public List<Sample> CurrentSelectedSamples
        {
            get; set;
        }
        /// <summary>
        /// Compound data drawn by UpdateChartSingle; when null, that method leaves the existing
        /// curves and band untouched and only reformats the Y axes.
        /// </summary>
        public List<CompoundData> CurrentSelectedCompounds
        {
            get; set;
        }
        /// <summary>
        /// Compound whose TimeFrom to TimeTo range is shown as the band; UpdateChartSingle reads it
        /// whenever CurrentSelectedCompounds is non-null, so it has to be set in that case.
        /// </summary>
        public CompoundData CurrentDisplayedCompound
        {
            get; set;
        }
        public LightningChart ChartSingle
        {
            get; set;
        }
        public List<PointLineSeries> LineSeriesSingle
        {
            get; set;
        }
        public Band BandSingle
        {
            get; set;
        }
        public TextBox XTextBox
        {
            get; set;
        }
        public TextBox YTextBox
        {
            get; set;
        }
        public TextBox IntegralTextBox
        {
            get; set;
        }
        /// <summary>
        /// Shows the name of the first selected sample; WpfCompoundView writes it.
        /// </summary>
        public TextBox TextBox1
        {
            get; set;
        }
        /// <summary>
        /// Read by WpfCompoundView as the number of decimals used when rounding list values.
        /// </summary>
        public TextBox decimal123
        {
            get; set;
        }
        public TextBox threshold
        {
            get; set;
        }
        public TextBox shift_chromato
        {
            get; set;
        }
        public double edit_switch
        {
            get; set;
        }
        public ListBox chartcolor
        {
            get; set;
        }
        public int themec
        {
            get; set;
        }
   
        /// <summary>
        /// The first pass adds samples in DataManager order and is then cleared, so the list ends
        /// up holding every sample sorted by Name: samples named B, A and C are shown as A, B, C.
        /// </summary>
        public void UpdateSampleList()
        {
            SampleView.ClearSampleList();
            for(int i = 0; i < DataManager.Instance.Samples.Count; i++)
            {
                SampleView.AddSampleToList(DataManager.Instance.Samples[i]);
            }
            SampleView.ClearSampleList();

            foreach (var item in DataManager.Instance.Samples.OrderBy(f => f.Name))
            {
                SampleView.AddSampleToList(item);
            }
            // The compound rows depend on the sample selection, so they are rebuilt as well.
            UpdateCompoundList();
        }
        /// <summary>
        /// Fills the compound list from the first selected sample only, one row per entry of its
        /// Data in the same order; with no selection the list stays empty. UpdateCompoundListParam
        /// later copies values into these rows by position, so both must use the same sample.
        /// </summary>
        public void UpdateCompoundList()
        {
            CompoundView.ClearCompoundList();
            if ((CurrentSelectedSamples != null) && (CurrentSelectedSamples.Count > 0))
            {
                Sample sample = CurrentSelectedSamples[0];
                Compound[] compounds = new Compound[sample.Data.Count];
                for (int i = 0; i < sample.Data.Count; i++)
                {
                    compounds[i] = sample.Data[i].Compound;
                }
                CompoundView.AddRangeCompoundToList(compounds);
            }
        }
        /// <summary>
        /// Pushes the first selected sample's Data into the existing compound rows. It does nothing
        /// without a selection and relies on UpdateCompoundList having built the rows from that
        /// same sample.
        /// </summary>
        public void UpdateCompoundListParam()
        {
            if ((CurrentSelectedSamples != null) && (CurrentSelectedSamples.Count > 0))
            {
                Sample sample = CurrentSelectedSamples[0];
                CompoundView.UpdateCompoundListParam(sample.Data);
            }
        }
        /// <summary>
        /// Adds a polygon on the first X and Y axes, filled with the given color. The visible flag
        /// only chooses the fill: true gives a gradient from the color toward black via
        /// ChartTools.CalcGradient, and false gives a solid fill. The series is added either way.
        /// </summary>
        private void AddPolygon(string title, System.Windows.Media.Color color, PointDouble2D[] edgePoints, bool visible)
        {
            PolygonSeries polygonSeries = new PolygonSeries(ChartSingle.ViewXY, ChartSingle.ViewXY.XAxes[0], ChartSingle.ViewXY.YAxes[0]);

            polygonSeries.Fill.Color = color;
            if (visible)
            {
                polygonSeries.Fill.GradientColor = ChartTools.CalcGradient(color, System.Windows.Media.Colors.Black, 50);
            }
            else
            {
                polygonSeries.Fill.GradientFill = GradientFill.Solid;
            }

            polygonSeries.Points = edgePoints;

            ChartSingle.ViewXY.PolygonSeries.Add(polygonSeries);
        }
        public bool stack_graph
        {
            get; set;
        }

        /// <summary>
        /// Redraws the chart from CurrentSelectedCompounds. For each compound it shifts the points
        /// by the change in alignment, adds one colored line and, when a peak start is set, a
        /// baseline segment. It then places the band and formats every Y axis, with all changes
        /// batched between BeginUpdate and EndUpdate.
        /// </summary>
        public void UpdateChartSingle()
        {
            // One-based counter of compounds visited, used to cap how many get series.
            var c = 0;

            // Graphs update according to changes.
            ChartSingle.BeginUpdate();
            if (CurrentSelectedCompounds != null)
            {
                // All line series are cleared only when there is a selection; with a null
                // selection the previous curves stay on the chart.
                ChartSingle.ViewXY.PointLineSeries.Clear();

                int compoundercount = CurrentSelectedCompounds.Count;
                AxisX xaxiser = UIManager.Instance.ChartSingle.ViewXY.XAxes[0];
                AxisY yaxiser = UIManager.Instance.ChartSingle.ViewXY.YAxes[0];

               
                foreach (CompoundData compound in CurrentSelectedCompounds)
                {
                    c++;


                    
                    // c is incremented before this test, so only the first 999 selected compounds
                    // are drawn; later ones are skipped but still counted.
                    if (c < 1000)
                    {
                        // pointLineSeries becomes the baseline segment. The seven others stand for
                        // one color choice each, and only the one matching Chromato_color gets
                        // points and is added.
                        PointLineSeries pointLineSeries = new PointLineSeries(ChartSingle.ViewXY, xaxiser, yaxiser);
                        PointLineSeries pointLineSeries1 = new PointLineSeries(ChartSingle.ViewXY, xaxiser, yaxiser); // Red
                        PointLineSeries pointLineSeries2 = new PointLineSeries(ChartSingle.ViewXY, xaxiser, yaxiser); // White
                        PointLineSeries pointLineSeries3 = new PointLineSeries(ChartSingle.ViewXY, xaxiser, yaxiser); // Blue
                        PointLineSeries pointLineSeries4 = new PointLineSeries(ChartSingle.ViewXY, xaxiser, yaxiser);
                        PointLineSeries pointLineSeries5 = new PointLineSeries(ChartSingle.ViewXY, xaxiser, yaxiser);
                        PointLineSeries pointLineSeries6 = new PointLineSeries(ChartSingle.ViewXY, xaxiser, yaxiser);
                        PointLineSeries pointLineSeries7 = new PointLineSeries(ChartSingle.ViewXY, xaxiser, yaxiser);



                        // One specific ColorTheme value gets darker shades of the same seven
                        // colors, and every other theme gets the brighter set; alpha is 200 in
                        // both.
                        if (ChartSingle.ColorTheme == (ColorTheme)8)
                        {
                            pointLineSeries1.LineStyle.Color = Color.FromArgb(200, 155, 0, 0);
                            pointLineSeries2.LineStyle.Color = Color.FromArgb(200, 200, 200, 200);
                            pointLineSeries3.LineStyle.Color = Color.FromArgb(200, 50, 155, 155);
                            pointLineSeries4.LineStyle.Color = Color.FromArgb(200, 13, 155, 13);
                            pointLineSeries5.LineStyle.Color = Color.FromArgb(200, 128, 00, 67);
                            pointLineSeries6.LineStyle.Color = Color.FromArgb(200, 155, 67, 00);
                            pointLineSeries7.LineStyle.Color = Color.FromArgb(200, 00, 00, 00);
                        }
                        else
                        {
                            pointLineSeries1.LineStyle.Color = Color.FromArgb(200, 255, 0, 0);
                            pointLineSeries2.LineStyle.Color = Color.FromArgb(200, 255, 255, 255);
                            pointLineSeries3.LineStyle.Color = Color.FromArgb(200, 99, 255, 255);
                            pointLineSeries4.LineStyle.Color = Color.FromArgb(200, 33, 255, 33);
                            pointLineSeries5.LineStyle.Color = Color.FromArgb(200, 228, 00, 127);
                            pointLineSeries6.LineStyle.Color = Color.FromArgb(200, 255, 127, 00);
                            pointLineSeries7.LineStyle.Color = Color.FromArgb(200, 255, 255, 00);
                        }

                        // Line width shrinks as more compounds are selected: 3 selected gives
                        // width 3, 50 gives 2 and 500 gives 1. The value is stored on the
                        // compound, and UpdateCompoundListParam copies it into the list row.
                        if (compoundercount < 5) compound.Chromato_line = 3;
                        else if (compoundercount < 200) compound.Chromato_line = 2;
                        else compound.Chromato_line = 1;

                        // Legend title: without a sample name it is just the compound name. With a
                        // sample name it is "sample / compound", or "sample / comment" when a
                        // comment is present.
                        if (compound.Samplename == null || compound.Samplename.Length == 0)
                        {
                            pointLineSeries1.Title.Text = compound.Compound.Name;
                            pointLineSeries2.Title.Text = compound.Compound.Name;
                            pointLineSeries3.Title.Text = compound.Compound.Name;
                            pointLineSeries4.Title.Text = compound.Compound.Name;
                            pointLineSeries5.Title.Text = compound.Compound.Name;
                            pointLineSeries6.Title.Text = compound.Compound.Name;
                            pointLineSeries7.Title.Text = compound.Compound.Name;
                        }
                        else if (compound.Comment == null || compound.Comment.Length == 0)
                        {
                            pointLineSeries1.Title.Text = compound.Samplename + " / " + compound.Compound.Name;
                            pointLineSeries2.Title.Text = compound.Samplename + " / " + compound.Compound.Name;
                            pointLineSeries3.Title.Text = compound.Samplename + " / " + compound.Compound.Name;
                            pointLineSeries4.Title.Text = compound.Samplename + " / " + compound.Compound.Name;
                            pointLineSeries5.Title.Text = compound.Samplename + " / " + compound.Compound.Name;
                            pointLineSeries6.Title.Text = compound.Samplename + " / " + compound.Compound.Name;
                            pointLineSeries7.Title.Text = compound.Samplename + " / " + compound.Compound.Name;
                        }
                        else
                        {
                            pointLineSeries1.Title.Text = compound.Samplename + " / " + compound.Comment;
                            pointLineSeries2.Title.Text = compound.Samplename + " / " + compound.Comment;
                            pointLineSeries3.Title.Text = compound.Samplename + " / " + compound.Comment;
                            pointLineSeries4.Title.Text = compound.Samplename + " / " + compound.Comment;
                            pointLineSeries5.Title.Text = compound.Samplename + " / " + compound.Comment;
                            pointLineSeries6.Title.Text = compound.Samplename + " / " + compound.Comment;
                            pointLineSeries7.Title.Text = compound.Samplename + " / " + compound.Comment;
                        }

                        pointLineSeries1.LineStyle.Width = compound.Chromato_line;//1, 2, 3
                        pointLineSeries2.LineStyle.Width = compound.Chromato_line;//1, 2, 3
                        pointLineSeries3.LineStyle.Width = compound.Chromato_line;//1, 2, 3
                        pointLineSeries4.LineStyle.Width = compound.Chromato_line;//1, 2, 3
                        pointLineSeries5.LineStyle.Width = compound.Chromato_line;//1, 2, 3
                        pointLineSeries6.LineStyle.Width = compound.Chromato_line;//1, 2, 3
                        pointLineSeries7.LineStyle.Width = compound.Chromato_line; //1, 2, 3

                        // Shifts the points in place by the change in alignment. Alignmentt holds
                        // minus the alignment applied last time, so each step is the new value
                        // minus the old one. Starting at Alignmentt 0 with Alignment 2, the points
                        // move by 2 and Alignmentt becomes -2. A later call with Alignment 5 moves
                        // them by 3, for a total shift of 5, and repeated calls at the same value
                        // move them by 0. The Y shift works the same way.
                        System.Threading.Tasks.Parallel.For(0, compound.SeriesPoints.Length, i =>
                        {
                                compound.SeriesPoints[i].X += compound.Alignment + compound.Alignmentt;//x변경
                                compound.SeriesPoints[i].Y += compound.Y_Alignment + compound.Y_Alignmentt;
                        });
                        // Must come after the shift, so the next redraw applies only the
                        // difference.
                        compound.Alignmentt = -compound.Alignment;
                        compound.Y_Alignmentt = -compound.Y_Alignment;

                        // Unmatched or null color names fall to the default case and are drawn
                        // with the same seventh series as "Yellow".
                        switch (compound.Chromato_color)
                        {
                            case "Yellow": pointLineSeries7.Points = compound.SeriesPoints; ChartSingle.ViewXY.PointLineSeries.Add(pointLineSeries7); break;
                            case "Purple": pointLineSeries5.Points = compound.SeriesPoints; ChartSingle.ViewXY.PointLineSeries.Add(pointLineSeries5); break;
                            case "Orange": pointLineSeries6.Points = compound.SeriesPoints; ChartSingle.ViewXY.PointLineSeries.Add(pointLineSeries6); break;
                            case "Red": pointLineSeries1.Points = compound.SeriesPoints; ChartSingle.ViewXY.PointLineSeries.Add(pointLineSeries1); break;
                            case "White": pointLineSeries2.Points = compound.SeriesPoints; ChartSingle.ViewXY.PointLineSeries.Add(pointLineSeries2); break;
                            case "Green": pointLineSeries4.Points = compound.SeriesPoints; ChartSingle.ViewXY.PointLineSeries.Add(pointLineSeries4); break;
                            case "Blue": pointLineSeries3.Points = compound.SeriesPoints; ChartSingle.ViewXY.PointLineSeries.Add(pointLineSeries3); break;
                            default: pointLineSeries7.Points = compound.SeriesPoints; ChartSingle.ViewXY.PointLineSeries.Add(pointLineSeries7); break;
                        }



                        // Base Line
                        SeriesPoint[] series = new SeriesPoint[2];
                        // Two-point segment from (RT_From, RT_From_y) to (RT_To, RT_To_y).
                        series[0].X = compound.RT_From;
                        series[0].Y = compound.RT_From_y;
                        series[1].X = compound.RT_To;
                        series[1].Y = compound.RT_To_y;

                        pointLineSeries.LineStyle.Color = Colors.HotPink;

                        pointLineSeries.LineStyle.Width = 5;
                        // Kept out of cursor tracking and, once added, out of the legend, so each
                        // compound shows a single legend entry.
                        pointLineSeries.CursorTrackEnabled = false;
                        // A peak start at or below 0 means no baseline is drawn for this compound.
                        if (series[0].X > 0)
                        {
                            pointLineSeries.Points = series;
                            ChartSingle.ViewXY.PointLineSeries.Add(pointLineSeries);
                            pointLineSeries.ShowInLegendBox = false;
                        }
                    }
                }
                
                // The band is shown only for a positive range: TimeFrom 1.2 and TimeTo 1.5 give a
                // band from 1.2 to 1.5, while equal or reversed values hide it.
                if (CurrentDisplayedCompound.TimeTo - CurrentDisplayedCompound.TimeFrom > 0.0)
                {
                    BandSingle.Visible = true;
                    BandSingle.ValueBegin = CurrentDisplayedCompound.TimeFrom;
                    BandSingle.ValueEnd = CurrentDisplayedCompound.TimeTo;
                }
                else
                {
                    BandSingle.Visible = false;
                }
            }
            // Graph y-axiser rendering
            for (int yaxiser_count = 0; yaxiser_count < UIManager.Instance.ChartSingle.ViewXY.YAxes.Count; yaxiser_count++)
            {
                // Fixed scientific labels on every Y axis, so 12345 is shown as 1.2E+04; this runs
                // even when no compounds are selected.
                ChartSingle.ViewXY.YAxes[yaxiser_count].AutoFormatLabels = false;
                ChartSingle.ViewXY.YAxes[yaxiser_count].LabelsNumberFormat = "0.0E+00";

                // Deletion grid line
                if (yaxiser_count != 0)
                {
                    // Only the first Y axis keeps its grid lines, and titles are hidden on all of
                    // them.
                    ChartSingle.ViewXY.YAxes[yaxiser_count].MinorGrid.Visible = false;
                    ChartSingle.ViewXY.YAxes[yaxiser_count].MajorGrid.Visible = false;
                }
                ChartSingle.ViewXY.YAxes[yaxiser_count].Title.Visible = false;
            }

            // End the graph update and redraw it
            ChartSingle.EndUpdate();
        }
    }
}
