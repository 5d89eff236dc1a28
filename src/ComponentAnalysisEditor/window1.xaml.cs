/*
 * Loads a text file's contents into the ttextBox control when the window is built, and reports a
 * missing file or a read error in a message box instead of throwing. InitializeComponent must run
 * before LoadFileContent, because the text box exists only once the XAML has been loaded.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using Arction.Wpf.Charting;
using Arction.Wpf.Charting.SeriesXY;
using Arction.Wpf.Charting.Titles;
using Arction.Wpf.Charting.Axes;

using SpreadsheetGear;
using SpreadsheetGear.Advanced.Cells;
using SpreadsheetGear.Windows.Controls;
using System.Windows.Forms;

using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Reflection;
using System.Media;
using Color = System.Windows.Media.Color;
using Brushes = System.Windows.Media.Brushes;

namespace ComponentAnalysisEditor
{
	public partial class Window1 : System.Windows.Window
	{
		public System.DateTime datetime_limit { get; set; }
		public bool lisencefile { get; set; }

		public Window1()
		{
			this.InitializeComponent();

			LoadFileContent();

			var assembly = System.Reflection.Assembly.GetExecutingAssembly();
			var assemblyVersion1 = assembly.GetName().Version;

			var year = datetime_limit.Year;
			var month = datetime_limit.Month;

			if (lisencefile == true)
			{
				string lisenceText = "lisence since : " + year.ToString() + "/" + month.ToString();
			}
		}
		private void WorkbookView_RangeSelectionChanged(object sender, RangeSelectionChangedEventArgs e)
		{
		}

		private void WorkbookView_RangeSelectionChanged_1(object sender, RangeSelectionChangedEventArgs e)
		{
		}
		private void LoadFileContent()
		{
			// The path is relative, so it resolves against the process's current working
			// directory, which a file dialog elsewhere can change unless it restores the
			// directory.
			string filePath = "path/to/your/textfile.txt";

			// Any exception from the existence check or the read, such as an access or encoding
			// error, becomes a message box, so building the window still completes.
			try
			{
				if (File.Exists(filePath))
				{
					ttextBox.Text = File.ReadAllText(filePath);
				}
				else
				{
					System.Windows.MessageBox.Show("ファイルが見つかりません。");
				}
			}
			catch (Exception ex)
			{
				System.Windows.MessageBox.Show("エラー: " + ex.Message);
			}
		}
	}
}
