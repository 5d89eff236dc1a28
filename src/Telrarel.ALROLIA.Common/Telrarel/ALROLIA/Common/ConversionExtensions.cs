namespace Telrarel.ALROLIA.Common
{
    public static class ConversionExtensions
    {
        /// <summary>
        /// Returns the more severe of the two results (Error &gt; Warning &gt; Information &gt;
        /// NA), so folding a batch with Combine yields its worst outcome.
        /// </summary>
        public static AlroliaConversionResultTypes Combine(this AlroliaConversionResultTypes res1, AlroliaConversionResultTypes res2)
        {
            switch (res1)
            {
                case AlroliaConversionResultTypes.Error:
                    return AlroliaConversionResultTypes.Error;

                case AlroliaConversionResultTypes.Warning:
                    return res2 == AlroliaConversionResultTypes.Error
                        ? AlroliaConversionResultTypes.Error
                        : AlroliaConversionResultTypes.Warning;

                case AlroliaConversionResultTypes.Information:
                    return res2 != AlroliaConversionResultTypes.NA
                        ? res2
                        : AlroliaConversionResultTypes.Information;
            }

            // NA, or any value not listed above, defers entirely to res2.
            return res2;
        }
    }
}
