/*
 * Groups the vendor-specific option objects; both start as default instances, so the getters
 * return a usable object without setup. ConvertOptions reads the Waters and Shimadzu settings from
 * here when it builds each vendor's conversion options.
 */
using Telrarel.Hive.DataAccess;
using Telrarel.Hive.DataAccess.Quan;
using Telrarel.Hive.Internal;
using System;

namespace Telrarel.Hive.Converter.Advanced {
    public class ManufacturerOptions
    {
        WatersOptions watersOptions = new WatersOptions();
        ShimadzuOptions shimadzuOptions = new ShimadzuOptions();

        public ManufacturerOptions() { }

        public WatersOptions WatersOptions
        {
            get { return this.watersOptions; }
            set { this.watersOptions = value; }
        }

        public ShimadzuOptions ShimadzuOptions
        {
            get { return this.shimadzuOptions; }
            set { this.shimadzuOptions = value; }
        }

    }
}
