/*
 * Presents DataManager's samples in a WPF ListView bound to an ObservableCollection and feeds the
 * selection into UIManager. Selecting samples rebuilds the compound list and the chart. A context
 * menu deletes the selected samples, and dropping files onto the list reads each one into a new
 * sample. Every change to the sample set is followed by UIManager.UpdateSampleList, which rebuilds
 * the list sorted by name.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Collections.ObjectModel;

namespace ComponentAnalysisEditor
{
    class WpfSampleView : ISampleView
    {
        // Fields
        private ListView ListView
        {
            get; set;
        }
        public ObservableCollection<Sample> Data
        {
            get;
        }
        private ContextMenu contextMenu = new ContextMenu();
    
        // Constructors
        public WpfSampleView(ListView listView)
        {
            ListView = listView;
            Initialize();

            Data = new ObservableCollection<Sample>();
            ListView.DataContext = Data;
        }

        // Methods
        private void Initialize()
        {
            ListView.SelectionChanged += ListView_SelectionChanged; //이거는 listview에서 selectionchanged 하면 실행되는거고
            ListView.DragEnter += DragEnter; //마우스 커서가 리스트뷰에 들어오면 실행되는거고
            ListView.Drop += DragDrop; // 리스트 뷰에 파일을 떨구면 발생하는거임
            
            MenuItem menuItem = new MenuItem();
            menuItem.Header = Properties.Resources.Delete;
            menuItem.Click += ToolStripMenuItemDelete_Click;
            contextMenu.Items.Add(menuItem);

            ListView.ContextMenu = contextMenu;
        }
        public void AddSampleToList(Sample sample)
        {
            Data.Add(sample);
        }
        public void RemoveSmapleFromList(int index)
        {
            Data.RemoveAt(index);
        }
        public void ClearSampleList()
        {
            Data.Clear();
        }
        /// <summary>
        /// The selected samples are first gathered into a separate list and then removed from
        /// DataManager, after which the list is rebuilt from DataManager.
        /// </summary>
        private void ToolStripMenuItemDelete_Click(object sender, EventArgs e)
        {
            List<Sample> deleteSamples = new List<Sample>();
            for (int i = 0; i < ListView.SelectedItems.Count; i++)
            {
                deleteSamples.Add((Sample)ListView.SelectedItems[i]);
            }
            foreach (var item in deleteSamples)
            {
                DataManager.Instance.RemoveSample(item);
            }
            UIManager.Instance.UpdateSampleList();
        }
        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateViews();
            UIManager.Instance.UpdateChartSingle();
        }
        /// <summary>
        /// The order matters. The new sample selection is stored first and the compound selection
        /// is cleared. The compound rows are then rebuilt and filled from the first selected sample
        /// before the chart is redrawn. An empty selection is stored as null, never as an empty
        /// list.
        /// </summary>
        private void UpdateViews()
        {
            if (ListView.SelectedItems.Count > 0)
            {
                List<Sample> samples = new List<Sample>();
                for (int i = 0; i < ListView.SelectedItems.Count; i++)
                {
                    samples.Add((Sample)ListView.SelectedItems[i]);
                }
                UIManager.Instance.CurrentSelectedSamples = samples;
            }
            else
            {
                UIManager.Instance.CurrentSelectedSamples = null;
            }
            UIManager.Instance.CurrentSelectedCompounds = null;
            UIManager.Instance.CurrentDisplayedCompound = null;
            UIManager.Instance.UpdateCompoundList();
            UIManager.Instance.UpdateCompoundListParam();
            UIManager.Instance.UpdateChartSingle();
            
        }
        /// <summary>
        /// Only file drops show a drop cursor; any other data is refused.
        /// </summary>
        private void DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effects = DragDropEffects.All;
            else
                e.Effects = DragDropEffects.None;
        }
        private void DragDrop(object sender, DragEventArgs e)
        {
            Console.WriteLine("DragDrop");

            // Each path is read on its own. A file that yields no sample shows an error box, the
            // remaining files are still processed, and the list is rebuilt after every file.
            string[] paths = (string[])e.Data.GetData(DataFormats.FileDrop, false);

            foreach (var path in paths)
            {
                Console.WriteLine(path);
                Sample sample = DataFactory.Instance.ReadSample(path);
                                

                if (sample != null)
                {
                    DataManager.Instance.AddSample(sample);
                }
                else
                {
                    MessageBox.Show(Properties.Resources.InvalidData, Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                }
                UIManager.Instance.UpdateSampleList();
               
            }
        }
    }
}
