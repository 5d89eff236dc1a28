using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Timers;
using Telrarel.Hive.Common;
using Telrarel.Hive.Converter.Core;
using Telrarel.Hive.DataAccess;

namespace Telrarel.Hive.Converter{
	/// <summary>
	/// The <c>ConversionStatus</c> class stores the progress status and conversion result report of a conversion task.<br/>
	/// You can set the <c>ProgressReportCallback</c> property to a callback method to hook the conversion progress.<br/>
	/// <c>ConversionResultMessageDictionary</c> property contains error and warning messages that is likely to indicate
	/// file integrity issue or unsupported file occurred during the conversion.
	/// </summary>
	public class ConversionStatus:INotifyPropertyChanged {

		private readonly string SourceFilePathField;
		
		private readonly string DestinationFilePathField;

		/// <summary>
		/// The full path of original data folder or file
		/// </summary>
		public string SourceFilePath {
			get {
				return SourceFilePathField;
			}
		}

		/// <summary>
		/// The full path of the hive file created
		/// </summary>
		public string DestinationFilePath {
			get {
				return DestinationFilePathField;
			}
		}
		
		internal ConversionStatus(string sourceFilePath, string destinationFilePath) {
			SourceFilePathField = sourceFilePath;
			DestinationFilePathField = destinationFilePath;
		}
		
		/// <summary>
		/// Replaced wholesale by SetResultMessages, never merged. Keys are result types and inner
		/// keys are file paths, so one file holds at most one message per result type.
		/// </summary>
		internal Dictionary<ConversionResultTypes, Dictionary<string, string>> resultMessages = new Dictionary<ConversionResultTypes, Dictionary<string, string>>();
		
		/// <summary>
		///  Set a callback method to this property to hook the conversion progress.
		/// </summary>
		public System.Action<float> ProgressReportCallback {
			get;
			set;
		}

		/// <summary>
		/// Hive file content validation messages.<br/>
		///  ConversionResultMessageDictionary.Key: Validation type<br/>
		///  ConversionResultMessageDictionary.Value.Key: The full path of the file name to which the validation result is assigned.<br/>
		///  ConversionResultMessageDictionary.Value.Value: The validation message of the file description
		/// </summary>
		public IReadOnlyDictionary<ConversionResultTypes, Dictionary<string, string>> ConversionResultMessageDictionary{
			get {
				return this.resultMessages;
			}
		}
		
		/// <summary>
		/// The hive file content validation results converted to human readable text.<br/>
		/// Usually, you do not have to parse <c>ConversionResultMessageDictionary</c> property by yourself.
		/// </summary>
		public string ConversionResultMessageDisplayString {
			get {
				string? result = null;
				if (ConversionResultMessageDictionary.Count > 0) {
					// Each result type becomes a "Type:" header line followed by its messages;
					// groups and messages are separated by a blank line. The inner file-path keys
					// are not shown.
					result = string.Join(Environment.NewLine + Environment.NewLine, ConversionResultMessageDictionary.Select((item) => string.Format("{0}:", item.Key) + Environment.NewLine + string.Join(Environment.NewLine + Environment.NewLine, item.Value.Values)));					
				} 
			
				// Covers the empty-dictionary case, so the property returns an empty string, never
				// null.
				if(result == null) {
					result = string.Empty;
				}
				
				return result;
			}
		}

		/// <summary>
		/// The most severest conversion result type object.<br/>
		/// You can find the sets of conversion results corresponding to this conversion result type in the <c>ConversionResultMessageDictionary</c> property.
		/// </summary>
		public ConversionResultTypes ConversionResultSeverestType {
			get {
				// Checked in fixed order: error, then up-to-date file, then possibly corrupted
				// file. This order, not the enum values, defines severity, so a new result type
				// must be slotted in here.
				if(ConversionResultMessageDictionary.ContainsKey(ConversionResultTypes.ErrorOccurred)) {
					return ConversionResultTypes.ErrorOccurred;
				} else if(ConversionResultMessageDictionary.ContainsKey(ConversionResultTypes.UpToDateFileExists)) {
					return ConversionResultTypes.UpToDateFileExists;
				} else if(ConversionResultMessageDictionary.ContainsKey(ConversionResultTypes.PossiblyCorruptedFileExists)) {
					return ConversionResultTypes.PossiblyCorruptedFileExists;
				} else {
					// Also returned when the dictionary is empty, so no messages reads as success.
					return ConversionResultTypes.ConvertedSuccessfully;
				}
			}
		}

		internal void SetResultMessages(Dictionary<HiveConversionResultTypes, Dictionary<string, string>> conversionResultAwardDictionary) {
			// Maps across enums by numeric value through a byte, so both enums must keep identical
			// underlying numbers; a value with no match yields an unnamed ConversionResultTypes.
			this.resultMessages = conversionResultAwardDictionary.ToDictionary(item => (ConversionResultTypes)(byte)item.Key, item => item.Value);
			// The three derived properties all read resultMessages, so each gets a change notice
			// once the field is swapped.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.ConversionResultSeverestType)));
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.ConversionResultMessageDictionary)));
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.ConversionResultMessageDisplayString)));
		}

		internal void SetResultMessages(Dictionary<ConversionResultTypes, Dictionary<string, string>> conversionResultAwardDictionary) {
			// Keeps the caller's dictionary instance without copying, so later edits by the caller
			// show through ConversionResultMessageDictionary.
			this.resultMessages = conversionResultAwardDictionary;
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.ConversionResultSeverestType)));
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.ConversionResultMessageDictionary)));
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.ConversionResultMessageDisplayString)));
		}

		/// <inheritdoc cref="INotifyPropertyChanged.PropertyChanged"/>
		public event PropertyChangedEventHandler? PropertyChanged;
	}


	/// <summary>
	/// The <c>ConvertOptions</c> class provides access to the configuration settings for exercising
	/// the File Converter API.
	/// </summary>
	public class ConvertOptions:INotifyPropertyChanged {
		
		/// <summary>
		/// Default keeps three analysis types. The setter raises PropertyChanged only on a real
		/// change.
		/// </summary>
		private AnalysisTypes DesiredAnalysisTypeField = Hive.DataAccess.AnalysisTypes.Msu | Hive.DataAccess.AnalysisTypes.Msms | Hive.DataAccess.AnalysisTypes.FullRangeMS;
		
		/// <summary>
		/// The <c>DesiredAnalysisType</c> get and set property. <br/>
		/// Pass combination builder object of <c>AnalysisTypes</c> enum.<br/>
		/// Example)<br/>
		/// Converter.DesiredAnalysisType = AnalysisTypes.Msu | AnalysisTypes.Msms;<br/><br/>
		///
		/// Default: AnalysisTypes.Msu | AnalysisTypes.Msms | AnalysisTypes.FullRangeMS.
		/// </summary>
		public AnalysisTypes DesiredAnalysisType {
			get {
				return DesiredAnalysisTypeField;
			}
			set {
				if (DesiredAnalysisTypeField == value) {
					return;
				}
				this.DesiredAnalysisTypeField = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.DesiredAnalysisType)));
			}
		}
		
		private QualOptions QualOptionsField = new QualOptions();
		
		/// <summary>
		/// The <c>QualOptions</c> get and set property.
		/// </summary>
		public QualOptions QualOptions {
			get {
				return QualOptionsField;
			}
			// No change notice and no null check here, unlike DesiredAnalysisType. The
			// Create*Options methods dereference this, so null fails only there.
			set {
				this.QualOptionsField = value;
			}
		}
		private QuanOptions  QuanOptionsField = new QuanOptions();
		
		/// <summary>
		/// The <c>QuanOptions</c> get and set property.
		/// </summary>
		public QuanOptions QuanOptions {
			get {
				return QuanOptionsField;
			}
			set {
				this.QuanOptionsField = value;
			}
		}

		private Advanced.AdditionalOptions AdditionalOptionsField = new Advanced.AdditionalOptions();

		/// <summary>
		/// The <c>AdditionalOptions</c> get and set property.
		/// </summary>
		public Advanced.AdditionalOptions AdditionalOptions {
			get {
				return AdditionalOptionsField;
			}
			set {
				this.AdditionalOptionsField = value;
			}
		}

		private Advanced.ManufacturerOptions ManufacturerOptionsField = new Advanced.ManufacturerOptions();

		/// <summary>
		/// The <c>ManufacturerOptions</c> get and set property.
		/// </summary>
		public Advanced.ManufacturerOptions ManufacturerOptions {
			get {
				return ManufacturerOptionsField;
			}
			set {
				this.ManufacturerOptionsField = value;
			}
		}

		/// <inheritdoc cref="INotifyPropertyChanged.PropertyChanged"/>
		public event PropertyChangedEventHandler? PropertyChanged;

		/// <summary>
		/// Snapshot of the current options for vendors without a dedicated option set. Later
		/// changes to this object do not reach the returned instance.
		/// </summary>
		internal Telrarel.ALROLIA.Common.RawDataDefaultConversionOptions CreateDefaultRawDataOptions() {
			var result = new ALROLIA.Common.RawDataDefaultConversionOptions() {
				DesiredAnalysisType = (ALROLIA.Common.AlroliaAnalysisTypes)this.DesiredAnalysisType,
				KeepProfileSpectra = this.QualOptions.KeepProfileSpectra,
				KeepOnlyMs1Spectra = this.QualOptions.KeepOnlyMS1Spectra,
				DesiredQuanAnalysisType = (ALROLIA.Common.AlroliaQuanAnalysisTypes)this.QuanOptions.DesiredQuanAnalysisType,
				FileFormatVersion = VersionInfo.GetFormatVersion()
			};

			return result;
		}

		/// <summary>
		/// Same common fields as the default options plus the Waters MSE flag; ManufacturerOptions
		/// and WatersOptions must be non-null.
		/// </summary>
		internal ALROLIA.Common.WatersConversionOptions CreateWatersOptions() {
			var result = new ALROLIA.Common.WatersConversionOptions {
				DesiredAnalysisType = (ALROLIA.Common.AlroliaAnalysisTypes)this.DesiredAnalysisType,
				KeepProfileSpectra = this.QualOptions.KeepProfileSpectra,
				KeepOnlyMs1Spectra = this.QualOptions.KeepOnlyMS1Spectra,
				DesiredQuanAnalysisType = (ALROLIA.Common.AlroliaQuanAnalysisTypes)this.QuanOptions.DesiredQuanAnalysisType,
				FileFormatVersion = VersionInfo.GetFormatVersion(),
				KeepLastMsFunctionInMSE = this.ManufacturerOptions.WatersOptions.KeepLastMSFunctionInMSE,
			};

			return result;
		}

		/// <summary>
		/// UseShimadzuPostProcessing feeds ConsiderCompoundTable; the rest matches the default
		/// options.
		/// </summary>
		internal ALROLIA.Common.ShimadzuConversionOptions CreateShimadzuOptions() {
			var result = new ALROLIA.Common.ShimadzuConversionOptions {
				DesiredAnalysisType = (ALROLIA.Common.AlroliaAnalysisTypes)this.DesiredAnalysisType,
				KeepProfileSpectra = this.QualOptions.KeepProfileSpectra,
				KeepOnlyMs1Spectra = this.QualOptions.KeepOnlyMS1Spectra,
				DesiredQuanAnalysisType = (ALROLIA.Common.AlroliaQuanAnalysisTypes)this.QuanOptions.DesiredQuanAnalysisType,
				FileFormatVersion = VersionInfo.GetFormatVersion(),
				ConsiderCompoundTable = this.ManufacturerOptions.ShimadzuOptions.UseShimadzuPostProcessing,
			};

			return result;
		}
	}
}
