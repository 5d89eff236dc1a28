using System.ComponentModel;

namespace Telrarel.Hive.Converter
{
    /// <summary>
    /// Holds the spectra conversion switches; both start false and raise PropertyChanged only when
    /// a value really changes.
    /// </summary>
    public class QualOptions : INotifyPropertyChanged
    {
        private bool keepProfileSpectra = default;
        private bool keepOnlyMS1Spectra = default;

        /// <summary>
        /// Explicit backing delegate so the event accessors and OnPropertyChanged share one handler
        /// list; null when nobody subscribed.
        /// </summary>
        private PropertyChangedEventHandler PropertyChangedEvent;
        public event PropertyChangedEventHandler PropertyChanged
        {
            add => PropertyChangedEvent += value;
            remove => PropertyChangedEvent -= value;
        }

        private void OnPropertyChanged(string name) => PropertyChangedEvent?.Invoke(this, new PropertyChangedEventArgs(name));

        /// <summary>
        /// Conversion option for all formats
        /// Default is false
        /// If true, profile spectra will be converted for further centroiding
        /// If false, profile spectra will be ignored
        /// </summary>
        public bool KeepProfileSpectra
        {
            get => keepProfileSpectra;
            set
            {
                // Assigning the same value is a no-op, so listeners never see an event without a
                // change.
                if (keepProfileSpectra == value)
                    return;
                keepProfileSpectra = value;
                OnPropertyChanged(nameof(KeepProfileSpectra));
            }
        }

        /// <summary>
        /// Conversion option for all formats
        /// Default is false
        /// If true, only MS1 spectra will be converted
        /// If false, both MS1 and MS2 spectra will be converted
        /// </summary>
        public bool KeepOnlyMS1Spectra
        {
            get => keepOnlyMS1Spectra;
            set
            {
                if (keepOnlyMS1Spectra == value)
                    return;
                // Store before notifying so handlers reading the property get the new value.
                keepOnlyMS1Spectra = value;
                OnPropertyChanged(nameof(KeepOnlyMS1Spectra));
            }
        }
    }
}
