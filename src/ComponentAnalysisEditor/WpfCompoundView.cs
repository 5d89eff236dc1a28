/*
 * Presents the compound rows of the first selected sample in a WPF ListView and turns row
 * selection into chart content. Rows are CompoundViewData items in an ObservableCollection set as
 * the ListView's DataContext, and UIManager adds, clears and refreshes them. On a selection
 * change, UpdateViews takes, for every selected sample, the Data entry at each selected row's
 * Index. It stores the result in UIManager, then redraws and zooms the chart.
 * UpdateCompoundListParam copies rounded measurements from a sample's Data into the rows by
 * position.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Collections.ObjectModel;

namespace ComponentAnalysisEditor
{
    /// <summary>
    /// ICompoundView implementation used by UIManager, working on the single ListView given at
    /// construction.
    /// </summary>
    class WpfCompoundView : ICompoundView
    {
        // Fields
        private ListView ListView
        {
            get; set;
        }
        /// <summary>
        /// Row collection bound to the ListView; created once in the constructor and never
        /// replaced.
        /// </summary>
        public ObservableCollection<CompoundViewData> Data
        {
            get;
        }

        // Constructors
        public WpfCompoundView(ListView listView)
        {
            // Initialize runs before Data is created and does not touch Data; it only hooks
            // selection and sets the sample name.
            ListView = listView;
            Initialize();

            Data = new ObservableCollection<CompoundViewData>();
            ListView.DataContext = Data;
        }

        // Methods
        private void Initialize()
        {
            ListView.SelectionChanged += ListView_SelectionChanged;

            // A non-null selection is expected to hold at least one sample, since entry 0 is read;
            // WpfSampleView stores null rather than an empty list.
            if (UIManager.Instance.CurrentSelectedSamples != null)
            {
                UIManager.Instance.TextBox1.Text = UIManager.Instance.CurrentSelectedSamples[0].Name;
            }
        }
        public void AddCompoundToList(Compound compound)
        {
            Data.Add(new CompoundViewData(compound));
        }
        /// <summary>
        /// Rows are added in array order, so row positions match positions in the source sample's
        /// Data.
        /// </summary>
        public void AddRangeCompoundToList(Compound[] compounds)
        {
            foreach (var compound in compounds)
            {
                Data.Add(new CompoundViewData(compound));
            }
        }
        public void RemoveCompoundFromList(int index)
        {
            Data.RemoveAt(index);
        }
        public void ClearCompoundList()
        {
            Data.Clear();
        }
        /// <summary>
        /// The zoom runs after the redraw so the axes cover the newly added series.
        /// </summary>
        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateViews();
            UIManager.Instance.ChartSingle.ViewXY.ZoomToFit();
        }
        /// <summary>
        /// Row i gets its values from data[i], so data needs at least as many entries as there are
        /// rows. UIManager passes the Data of the same sample the rows were built from.
        /// </summary>
        public void UpdateCompoundListParam(List<CompoundData> data)
        {
            // Decimals come from the decimal123 text box. Unparsable text leaves 0, negatives
            // become 0 and values over 9 become 9. With "3", a TimeFrom of 1.23456 becomes 1.235.
            // Midpoints round away from zero, so with 1 decimal 2.25 becomes 2.3.
            int precision = 0;
            
            int.TryParse(UIManager.Instance.decimal123.Text, out precision);
            precision = Math.Max(precision, 0);
            // Inserting decimals into the list
            if (precision > 9)
            {
                precision = 9;
            }
            // CompoundViewData raises no change notifications, so the Items.Refresh after this
            // loop is what makes the edited values appear.
            for (int i = 0; i < Data.Count; i++)
            {
                Data[i].From = Math.Round(data[i].TimeFrom, precision, MidpointRounding.AwayFromZero);
                Data[i].To = Math.Round(data[i].TimeTo, precision, MidpointRounding.AwayFromZero);
                // Integral, Height and Baseline are rounded to whole numbers with default
                // Math.Round, which sends midpoints to the even neighbour, so 2.5 becomes 2.
                Data[i].Integral = Math.Round(data[i].Integral);
                Data[i].RT = Math.Round(data[i].RT, precision, MidpointRounding.AwayFromZero);
                Data[i].Height = Math.Round(data[i].Maxvalue);
                Data[i].Peak_Start = Math.Round(data[i].RT_From, precision, MidpointRounding.AwayFromZero);
                Data[i].Peak_End = Math.Round(data[i].RT_To, precision, MidpointRounding.AwayFromZero);
                Data[i].Peak_Width = Math.Round(data[i].Peak_Width, precision, MidpointRounding.AwayFromZero);
                Data[i].Baseline = Math.Round(data[i].Baseline);
                Data[i].Alignment = Math.Round(data[i].Alignment, precision, MidpointRounding.AwayFromZero);
                Data[i].Comment = data[i].Comment;
                Data[i].Comment2 = data[i].Comment2;
                Data[i].Ja = data[i].Ja;
                Data[i].Q1 = data[i].Q1;
                Data[i].Q2 = data[i].Q2;
                Data[i].Q3 = data[i].Q3;
                Data[i].Chromato_color = data[i].Chromato_color;
                Data[i].Chromato_line = data[i].Chromato_line;
                Data[i].Smoothing = data[i].Smoothing;
                Data[i].ISTD = data[i].ISTD;
                Data[i].Samplename = data[i].Samplename;
                Data[i].Area_value = data[i].Area_value;
                Data[i].Intensity_threshold = data[i].Intensity_threshold;
                Data[i].Y_Alignment = data[i].Y_Alignment;
            }

            // this does the work of repainting the information in the list
            ListView.Items.Refresh();
        }
        /// <summary>
        /// Rebuilds the selected compounds from the current sample and row selection, redraws the
        /// chart and then shows the first sample's name.
        /// </summary>
        private void UpdateViews()
        {
            // Cleared first, so it is only set again when at least one compound is found.
            UIManager.Instance.CurrentDisplayedCompound = null;
            if (UIManager.Instance.CurrentSelectedSamples != null)
            {
                if (ListView.SelectedItems.Count > 0)
                {

                    List<CompoundData> list = new List<CompoundData>();
                    // Results are sample-major: samples A and B with rows of Index 0 and 2 give
                    // A[0], A[2], B[0], B[2]. The list is assigned on every pass but is the same
                    // object, so its final content is what counts.
                    for (int j = 0; j < UIManager.Instance.CurrentSelectedSamples.Count; j++)
                    {
                        Sample sample = UIManager.Instance.CurrentSelectedSamples[j];
                        for (int i = 0; i < ListView.SelectedItems.Count; i++)
                        {
                            try
                            {
                                // Index is the compound's Id, used directly as a position in each
                                // sample's Data. An exception here, such as an index past the end
                                // of a shorter sample, skips only that entry.
                                list.Add(sample.Data[((CompoundViewData)ListView.SelectedItems[i]).Index]);
                            }
                            catch
                            {
                                continue;
                            }
                        }
                        UIManager.Instance.CurrentSelectedCompounds = list;
                    }
                    // The first gathered compound becomes the displayed one. If no sample had any
                    // of the selected indices, nothing is selected or displayed.
                    if (list.Count > 0)
                    {
                        UIManager.Instance.CurrentDisplayedCompound = list[0];
                    }
                    else
                    {
                        UIManager.Instance.CurrentSelectedCompounds = null;
                    }
                }
                else
                {
                    // With no rows selected, or no samples selected below, the compounds are
                    // cleared, and UpdateChartSingle then leaves the existing curves in place.
                    UIManager.Instance.CurrentSelectedCompounds = null;
                }
            }
            else
            {
                UIManager.Instance.CurrentSelectedCompounds = null;
            }
            //화합물 선택 시 차트에 측정값 보이게 하는 부분
            UIManager.Instance.UpdateChartSingle();
            if (UIManager.Instance.CurrentSelectedSamples != null)
            {
                UIManager.Instance.TextBox1.Text = UIManager.Instance.CurrentSelectedSamples[0].Name;
            }
        }

        // Inner Class
        public class CompoundViewData
        {
            // Properties
            public int Index
            {
                get; set;
            }
            public string Id
            {
                get; set;
            }
            public double From
            {
                get; set;
            }
            public double To
            {
                get; set;
            }
            public double Integral
            {
                get; set;
            }
            public double RT
            {
                get; set;
            }
            public double Height
            {
                get; set;
            }
            public double Peak_Start
            {
                get; set;
            }
            public double Peak_End
            {
                get; set;
            }
            public double Peak_Width
            {
                get; set;
            }
            public double Baseline
            {
                get; set;
            }
            public double Alignment
            {
                get; set;
            }
            public string Comment
            {
                get; set;
            }
            public string Comment2
            {
                get; set;
            }
            public string Ja
            {
                get; set;
            }
            public string Q1
            {
                get; set;
            }
            public string Q2
            {
                get; set;
            }
            public string Q3
            {
                get; set;
            }
            public string Chromato_color
            {
                get; set;
            }
            public int Chromato_line
            {
                get; set;
            }

            public int Smoothing
            {
                get; set;
            }
            public string ISTD
            {
                get; set;
            }
            public string Samplename
            {
                get; set;
            }
            public string Area_value
            {
                get; set;
            }
            public string Intensity_threshold
            {
                get; set;
            }
            public double Y_Alignment
            {
                get; set;
            }


            // Original Compound
            public Compound Compound
            {
                get; private set;
            }

            // Constructors
            public CompoundViewData(Compound compound)
            {
                // Index takes the compound's Id and Id takes its Name; UpdateViews uses Index to
                // find the matching entry in each sample's Data.
                Compound = compound;
                Index = compound.Id;
                Id = compound.Name;
            }
        }
    }
}
