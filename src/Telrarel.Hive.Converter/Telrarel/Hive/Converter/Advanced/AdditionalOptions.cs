/*
 * Holds one boolean conversion setting, false by default, as a plain read-write property that,
 * unlike the vendor option classes, raises no change notification.
 */
using Telrarel.Hive.DataAccess;
using Telrarel.Hive.DataAccess.Quan;
using Telrarel.Hive.Internal;
using System;

namespace Telrarel.Hive.Converter.Advanced {
    public class AdditionalOptions
    {
        bool forceSplitByMeasurement = false;

        public AdditionalOptions() { }

        public bool ForceSplitByMeasurement
        {
            get { return this.forceSplitByMeasurement; }
            set { this.forceSplitByMeasurement = value; }
        }
    }
}
