/*
 * Holds the Shimadzu post-processing switch, false by default, which CreateShimadzuOptions copies
 * into ConsiderCompoundTable; listeners learn of changes through PropertyChanged.
 */
using System;
using System.ComponentModel;

namespace Telrarel.Hive.Converter.Advanced
{
    public class ShimadzuOptions : INotifyPropertyChanged
    {
        bool useShimadzuPostProcessing = false;

        public ShimadzuOptions() { }
        public event PropertyChangedEventHandler? PropertyChanged;

        public bool UseShimadzuPostProcessing
        {
            get { return this.useShimadzuPostProcessing; }
            set
            {
                // Returning early on an equal value means assigning the current value raises no
                // event, so bound listeners react only to real changes.
                if (this.useShimadzuPostProcessing == value)
                {
                    return;
                }
                this.useShimadzuPostProcessing = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UseShimadzuPostProcessing)));
            }
        }
    }

}
