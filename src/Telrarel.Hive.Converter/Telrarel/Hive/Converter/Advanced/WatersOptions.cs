/*
 * Holds the Waters switch that CreateWatersOptions copies into KeepLastMsFunctionInMSE; it
 * defaults to false and raises PropertyChanged only when an assignment actually changes it.
 */
using System;
using System.ComponentModel;

namespace Telrarel.Hive.Converter.Advanced {
    public class WatersOptions : INotifyPropertyChanged {

		bool keepLastMSFunctionInMSE = false;

		public WatersOptions() {}

		/// <inheritdoc cref="INotifyPropertyChanged.PropertyChanged"/>
		public event PropertyChangedEventHandler? PropertyChanged;

		public bool KeepLastMSFunctionInMSE {
			get { return this.keepLastMSFunctionInMSE; }
			set {
				if (this.keepLastMSFunctionInMSE == value) {
					return;
				}
				this.keepLastMSFunctionInMSE = value;
				// nameof keeps the event's property name in step with the property if it is
				// renamed.
				this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(KeepLastMSFunctionInMSE)));
			}
		}
    }
}
