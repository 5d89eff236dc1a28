/*
 * Converts a raw file to a path or a stream: each Convert overload opens a context, wraps it in a
 * ChromatogramBuilder and lets SetConversionResult configure the builder and store its result.
 */
using System;
using System.IO;
using Telrarel.ALROLIA.Common;

namespace Telrarel.Hive.Converter
{
    public class ShimadzuConverter : RawDataConverterBase
    {
        public ShimadzuConverter() : base()
        {
            
        }

        public override void Convert(string src, string dest)
        {
            // The nested using blocks dispose the builder before the context it was built on.
            using (var sm = ConversionFactory.CreateContext(src, dest, this, false))
            using (var analytical = new ChromatogramBuilder(sm))
            {
                SetConversionResult(src, analytical);
            }
        }
        public override void Convert(String src, Stream destStream)
        {
            using (var sm = ConversionFactory.CreateContext(src, destStream, this, false))
            using (var analytical = new ChromatogramBuilder(sm))
            {
                SetConversionResult(src, analytical);
            }
        }

        /// <summary>
        /// Options and the raw path are set first, and the compound information is read only after
        /// both.
        /// </summary>
        private void SetConversionResult(string src, ChromatogramBase analytical)
        {
            analytical.SetConversionOptions(this.ConversionOptions);
            analytical.SetRawPath(src);
            ConversionResult = new HiveConversionResult(analytical.GetCompoundInformation());            
        }
    }
}
