using System.ComponentModel;
using Telrarel.Hive.DataAccess.Quan;

namespace Telrarel.Hive.Converter
{
    public class QuanOptions : INotifyPropertyChanged
    {
        private PropertyChangedEventHandler PropertyChangedEvent;
        public event PropertyChangedEventHandler PropertyChanged
        {
            add => PropertyChangedEvent += value;
            remove => PropertyChangedEvent -= value;
        }

        private void OnPropertyChanged(string name) => PropertyChangedEvent?.Invoke(this, new PropertyChangedEventArgs(name));

        /// <summary>
        /// Starts with all low eight flag bits set, so every analysis type in that range is
        /// selected until a caller narrows it.
        /// </summary>
        private QuanAnalysisTypes quanAnalysisType = (QuanAnalysisTypes)0xFF;

        /// <summary>
        /// Conversion option for Thermo format and Bruker format
        /// If not set this option, conversion process will select all types of supported analysis type data
        /// </summary>
        public QuanAnalysisTypes DesiredQuanAnalysisType
        {
            get => quanAnalysisType;
            set
            {
                // Unchanged values return early and raise no PropertyChanged.
                if (quanAnalysisType == value)
                    return;
                quanAnalysisType = value;
                OnPropertyChanged(nameof(DesiredQuanAnalysisType));
            }
        }
    }
}
