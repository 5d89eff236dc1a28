using System;
using System.Collections.Generic;

namespace Telrarel.Hive.DataAccess.Quan
{
    /// <summary>
    /// Represents a quantitative analysis of an LC/MS analysis,
    /// providing access to quantitative continuous data acquired using MRM, SIM, and DAD analyses.
    /// </summary>
    /// <remarks>
    /// The QuanAnalysis class allows you to retrieve quantitative data,
    /// including compound details, Q1 and Q3 masses, extract values, and chromatogram points,
    /// as well as supplemental channel properties.
    /// </remarks>
    public class QuanAnalysis
    {
        private readonly ChromatogramBuilder builder;
        private ChromatogramPointCollection chromatogramPointCollection;

        internal QuanAnalysis(ChromatogramBuilder dadFile, int index)
        {
            builder = dadFile;
            Index = index;
            // Points are fetched once here. The metadata properties below query the run context
            // each time they are read.
            chromatogramPointCollection = dadFile.GetPointCollection();
        }

        /// <summary>
        /// Gets the index of the quantitative analysis.
        /// </summary>
        /// <remarks>
        /// Indicates the unique identifier for this analysis within the Quan file.
        /// </remarks>
        /// <value>The index of the quantitative analysis.</value>
        public int Index { get; private set; }

        /// <summary>
        /// Gets the name of the compound.
        /// </summary>
        /// <remarks>
        /// Represents the name of the compound analyzed in this quantitative analysis.
        /// </remarks>
        /// <value>The name of the compound.</value>
        public string CompoundName => builder.GetRunContext().GetDescription().GetTitle();

        /// <summary>
        /// Gets the collision energy for compound-dependent MS/MS analysis.
        /// </summary>
        /// <remarks>
        /// Represents the collision energy used for fragmentation in compound-dependent MS/MS analysis.
        /// Unit is eV. -1 is set when no CE is applied.
        /// </remarks>
        /// <value>The collision energy value or null if this is not applicable.</value>
        public double? CollisionEnergy => builder.GetRunContext().GetDescription().GetStartMz();

        /// <summary>
        /// Gets the type of compound being analyzed.
        /// </summary>
        /// <remarks>
        /// Indicates whether the compound is a standard or an analyte.
        /// </remarks>
        /// <value>The compound type.</value>
        public CompoundTypes CompoundType => builder.GetRunContext().GetDescription().GetCompoundType();

        /// <summary>
        /// Gets the estimated retention time of the compound.
        /// </summary>
        /// <remarks>
        /// Represents the estimated time at which the compound will elute during chromatographic analysis.
        /// Unit is min.
        /// </remarks>
        /// <value>The estimated retention time value or null if this is not applicable.</value>
        public double? EstimatedRetentionTime => builder.GetRunContext().GetDescription().GetEndTime();

        /// <summary>
        /// Gets the type of quantitative analysis channel being performed.
        /// </summary>
        /// <remarks>
        /// Indicates the type of analysis being performed, such as SIM, MRM, or XIC.
        /// </remarks>
        /// <value>The type of analysis.</value>
        public QuanAnalysisTypes QuanAnalysisType => builder.GetRunContext().GetDescription().GetQuanAnalysisType();

        /// <summary>
        /// Gets the polarity of the ionization mode used in this MRM analysis.
        /// </summary>
        /// <remarks>
        /// Represents whether the analysis is performed in positive or negative ionization mode.
        /// </remarks>
        /// <value>The polarity mode.</value>
        public PolarityTypes Polarity => builder.GetRunContext().GetDescription().GetPolarity();

        /// <summary>
        /// Gets the m/z value of the precursor ion in MRM analysis.
        /// </summary>
        /// <remarks>
        /// Represents the mass-to-charge ratio of the precursor ion selected for fragmentation in MRM analysis.
        /// This could be null if this is not applicable.
        /// </remarks>
        /// <value>Precursor ion m/z value or null if this is not applicable.</value>
        public double? Q1 => builder.GetRunContext().GetDescription().GetUpperLimit();

        /// <summary>
        /// Gets the m/z value of the product ion in MRM analysis.
        /// </summary>
        /// <remarks>
        /// Represents the m/z value of the product ion generated after fragmentation in MRM analysis.
        /// This could be null if this is not applicable.
        /// </remarks>
        /// <value>Product ion m/z value or null if this is not applicable.</value>
        public double? Q3 => builder.GetRunContext().GetDescription().GetScaleFactor();

        /// <summary>
        /// Gets the extract value for XIC (Extracted Ion Chromatogram).
        /// </summary>
        /// <remarks>
        /// Represents the extract value used in XIC analysis to filter ion intensities.
        /// The value represents mass or wavelength. This could be null if this is not applicable.
        /// </remarks>
        /// <value>Extract value or null if this is not applicable.</value>
        public double? ExtractValue => builder.GetRunContext().GetDescription().GetOffset();

        /// <summary>
        /// Gets the extract tolerance for XIC (Extracted Ion Chromatogram).
        /// </summary>
        /// <remarks>
        /// Represents the extract tolerance used in XIC analysis to define the range around the extract value.
        /// The value represents a mass summery value in amu, resolution, or wavelength summery value in nm.
        /// This could be null if this is not applicable.
        /// </remarks>
        /// <value>Extract tolerance or null if this is not applicable.</value>
        public double? ExtractTolerance => builder.GetRunContext().GetDescription().GetThreshold();
        
        /// <summary>
        /// Gets the content of the analyte in the specific unit described in supplemental properties.
        /// </summary>
        /// <remarks>
        /// Represents the content of compounds determined from external calibration curve. Only standard compounds have this value. Others return null.
        /// </remarks>
        /// <value>Content in specific unit or null if this is not applicable.</value>
        public double? Concentration => builder.GetRunContext().GetDescription()?.GetTolerance();
                
        /// <summary>
        /// Gets supplemental channel properties.
        /// </summary>
        /// <remarks>
        /// In most cases, this data is not used and is provided for user information.
        /// </remarks>
        /// <value>Channel properties in form of Key-Value pairs.</value>
        public IReadOnlyDictionary<string, string> SupplementalProperties => builder.GetRunContext().GetDescription().GetExtraParameters();

        /// <summary>
        /// Gets the collection of chromatogram points extracted from the quantitative analysis.
        /// </summary>
        /// <remarks>
        /// Contains the data points used for creating a chromatogram, which represents the time-course of
        /// ion intensities observed in the mass spectrometer.
        /// </remarks>
        /// <value>The chromatogram point collection extracted from the quantitative analysis.</value>
        public ChromatogramPointCollection ChromatogramPointCollection => chromatogramPointCollection;

        public override string ToString()
        {
            // Case order matters. The XIC arms run from most to least specific, so a tolerance
            // without an extract value falls through to the name-only form.
            return QuanAnalysisType switch
            {
                QuanAnalysisTypes.MRM =>
                    $"{nameof(QuanAnalysis)}: QuanAnalysisIndex: {Index}, CompoundName: {CompoundName}, Q1: {Q1}, Q3: {Q3}",

                QuanAnalysisTypes.XIC when ExtractValue.HasValue && ExtractTolerance.HasValue =>
                    $"{nameof(QuanAnalysis)}: QuanAnalysisIndex: {Index}, CompoundName: {CompoundName}, ExtractValue: {ExtractValue}, ExtractTolerance: {ExtractTolerance}",

                QuanAnalysisTypes.XIC when ExtractValue.HasValue => 
                    $"{nameof(QuanAnalysis)}: QuanAnalysisIndex: {Index}, CompoundName: {CompoundName}, ExtractValue: {ExtractValue}",
                
                QuanAnalysisTypes.XIC => 
                    $"{nameof(QuanAnalysis)}: QuanAnalysisIndex: {Index}, CompoundName: {CompoundName}",

                _ => $"{nameof(QuanAnalysis)}: QuanAnalysisIndex: {Index}, CompoundName: {CompoundName}"
            };
        }
    }
}
