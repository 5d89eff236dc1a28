using Telrarel.Hive.DataAccess;
using System.ComponentModel;
using Telrarel.ALROLIA.Common;

namespace Telrarel.Hive.Converter
{
	/// <summary>
	/// HiveConverter options.
	/// </summary>
	public class HiveConverterOptions : INotifyPropertyChanged
	{
		/// <summary>
		/// The default is All. Setting None is allowed here but makes Convert throw.
		/// </summary>
		private AnalysisTypes _desiredAnalysisType = AnalysisTypes.All;

		/// <summary>
		/// The type of analysis data that converted file will include.
		/// If <c>AnalysisTypes.None</c> is specified, <see cref="Exceptions.HiveException"/> occurs.
		/// </summary>
		public AnalysisTypes DesiredAnalysisType
		{
			get => _desiredAnalysisType;
			set
			{
				if (_desiredAnalysisType == value)
					return;

				_desiredAnalysisType = value;
				RaisePropertyChanged(nameof(DesiredAnalysisType));
			}
		}

		private bool _keepProfileSpectra;

		/// <summary>
		/// Whether converts profile spectrum to converted file or not.
		/// </summary>
		public bool KeepProfileSpectra
		{
			get => _keepProfileSpectra;
			set
			{
				if (_keepProfileSpectra == value)
					return;

				_keepProfileSpectra = value;
				RaisePropertyChanged(nameof(KeepProfileSpectra));
			}
		}

		private bool _keepOnlyMS1Spectra;

		/// <summary>
		/// Whether converts only MS1 spectrum to converted file or not.
		/// </summary>
		public bool KeepOnlyMS1Spectra
		{
			get => _keepOnlyMS1Spectra;
			set
			{
				if (_keepOnlyMS1Spectra == value)
					return;

				_keepOnlyMS1Spectra = value;
				RaisePropertyChanged(nameof(KeepOnlyMS1Spectra));
			}
		}

		private ManufacturerOptions _manufacturerOptions = new ManufacturerOptions();

		/// <summary>
		/// Gets or sets manufacturer options.
		/// </summary>
		public ManufacturerOptions ManufacturerOptions
		{
			get => _manufacturerOptions;
			// The setter accepts any value and raises no PropertyChanged event, unlike the other
			// options.
			set => _manufacturerOptions = value;
		}


		/// <summary>
		/// The result is a fresh snapshot of the current values, so later option changes do not
		/// reach a converter already built.
		/// </summary>
		internal RawDataDefaultConversionOptions GetRawDataDefaultConversionOptions()
		{
			var ret = new RawDataDefaultConversionOptions
			{
				DesiredAnalysisType = DesiredAnalysisType,
				KeepProfileSpectra = _keepProfileSpectra,
				KeepOnlyMs1Spectra = KeepOnlyMS1Spectra
			};
			return ret;
		}

		internal WatersConversionOptions GetWatersConversionOptions()
		{
			var ret = new WatersConversionOptions
			{
				DesiredAnalysisType = DesiredAnalysisType,
				KeepProfileSpectra = _keepProfileSpectra,
				KeepOnlyMs1Spectra = KeepOnlyMS1Spectra,
				KeepLastMsFunctionInMSE = ManufacturerOptions.WatersOptions.KeepLastMSFunctionInMSE
			};
			return ret;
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
