using System.Collections.Generic;

namespace Telrarel.Hive.DataAccess.Quan
{
    /// <summary>
    /// Represents an analog analysis of an LC/MS analysis,
    /// providing access to analog channel data.
    /// </summary>
    /// <remarks>
    /// The AnalogAnalysis class allows you to retrieve
    /// analog channel data, including descriptions and chromatogram points,
    /// as well as supplemental channel properties.
    /// </remarks>
    public class AnalogAnalysis
    {
        private readonly ChromatogramBuilder builder;
        private ChromatogramPointCollection chromatogramPointCollection;
        
        internal AnalogAnalysis(ChromatogramBuilder dadFile, int index)
        {
            builder = dadFile;
            Index = index;
            // The point collection is fetched once at construction and reused for the life of this
            // object.
            chromatogramPointCollection = dadFile.GetPointCollection();
        }

        /// <summary>
        /// Gets the index of the analog analysis.
        /// </summary>
        /// <remarks>
        /// Indicates the unique identifier for this analog analysis within the collection.
        /// </remarks>
        /// <value>The index of the analog analysis.</value>
        public int Index { get; private set; }

        /// <summary>
        /// Gets the description of the analog analysis.
        /// </summary>
        /// <remarks>
        /// Provides a brief description of the analog analysis, which can be used to identify and differentiate between different analyses.
        /// </remarks>
        /// <value>A string that describes the analog analysis.</value>
        public string Description => builder.GetRunContext().GetDescription().GetTitle();

        /// <summary>
        /// Gets supplemental channel properties.
        /// </summary>
        /// <remarks>
        /// In most cases, this data is not used and is provided for user information.
        /// </remarks>
        /// <value>Channel properties in form of Key-Value pairs.</value>
        public IReadOnlyDictionary<string, string> SupplementalProperties => builder.GetRunContext().GetDescription().GetExtraParameters();

        /// <summary>
        /// Gets chromatogram point collection of the analog analysis.
        /// </summary>
        public ChromatogramPointCollection ChromatogramPointCollection => chromatogramPointCollection;
        
        public override string ToString() => $"{nameof(AnalogAnalysis)}: AnalogAnalysisIndex: {Index}, Description: {Description}";
    }
}
