using System;
using System.ComponentModel;
using Telrarel.ALROLIA.WatersConverter;

namespace Telrarel.Hive.Converter
{
	/// <summary>
	/// Manufacturer options.
	/// </summary>
	public class ManufacturerOptions
	{
		private WatersOptions _watersOptions = new WatersOptions();

		/// <summary>
		/// Waters options.
		/// </summary>
		public WatersOptions WatersOptions
		{
			get => _watersOptions;
			// This setter raises no change notification, and it accepts null.
			set => _watersOptions = value;
		}
	}

	/// <summary>
	/// Waters options.
	/// </summary>
	public class WatersOptions : INotifyPropertyChanged
	{
		private bool _keepLastMSFunctionInMSE;

		/// <summary>
		/// Whether retains last MS function in MSE or not, which affects only when data type is MSE.
		/// </summary>
		public bool KeepLastMSFunctionInMSE
		{
			get => _keepLastMSFunctionInMSE;
			set
			{
				if (_keepLastMSFunctionInMSE == value)
					return;

				_keepLastMSFunctionInMSE = value;
				RaisePropertyChanged(nameof(KeepLastMSFunctionInMSE));
			}
		}


		/// <summary>
		/// Occurs when a property value changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Invokes <seealso cref="PropertyChanged"/> event when a property value is changed.
		/// </summary>
		/// <param name="propertyName"></param>
		private void RaisePropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
