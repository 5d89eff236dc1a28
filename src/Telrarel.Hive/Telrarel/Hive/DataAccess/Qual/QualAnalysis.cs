using System;
using System.Collections.Generic;
using System.Linq;
using Telrarel.Hive.DataAccess.Common;

namespace Telrarel.Hive.DataAccess.Qual
{
    /// <summary>
    /// Represents a single run of an LC/MS analysis conducted on one prepared sample.
    /// Provides extracted ion chromatograms and mass spectra for data analysis.
    /// </summary>
    /// <remarks>
    /// This class encapsulates the data generated during a single LC/MS analysis run.
    /// It provides access to various spectra and chromatograms, which can be used
    /// to analyze and interpret the LC/MS results.
    /// </remarks>
    public class QualAnalysis
    {
        private readonly ChromatogramBuilder builder;
        private readonly SpectrumCollection spectrumCollection;
        private List<AcquisitionCondition> uniqueAcquisitionConditions;

        /// <summary>
        /// Acquisition conditions come from one of two sources. When the run context lists none,
        /// they are derived per scan. Otherwise the listed conditions are used and pushed down to
        /// the scan index.
        /// </summary>
        internal QualAnalysis(ChromatogramBuilder dadFile, int index)
        {
            builder = dadFile;
            Index = index;
            spectrumCollection = new SpectrumCollection(builder);
            if (builder.GetRunContext().GetExtendedDescription().GetLinks() is null)
            {
                // Each scan is stamped with its own condition before the distinct pass below, so
                // GetAcquisitionMode has a value to return for every scan.
                foreach (var spectrum in builder.GetScanIndex())
                {
                    spectrum.GetMetadata().SetAcquisitionMode(new AcquisitionCondition(spectrum.GetMetadata()));
                }
                // Distinct relies on AcquisitionCondition equality, so scans with matching
                // settings collapse to one entry. The ordering is by MS level, then polarity, then
                // collision energy. For example, an MS1 entry sorts before any MS2 entry.
                uniqueAcquisitionConditions = builder.GetScanIndex().Select(spectrum => spectrum.GetMetadata().GetAcquisitionMode())
                    .Distinct()
                    .OrderBy(acquisitionCondition => acquisitionCondition.MSLevel)
                    .ThenBy(acquisitionCondition => acquisitionCondition.Polarity)
                    .ThenBy(acquisitionCondition => acquisitionCondition.CollisionEnergy)
                    .ToList();
                // Skipping the rest keeps the derived list from being overwritten by the
                // run-context branch.
                return;
            }
            // In this branch the order is kept as listed in the run context and is not sorted.
            // Duplicates are not removed.
            uniqueAcquisitionConditions = builder.GetRunContext().GetExtendedDescription().GetLinks()
                .Select(acquisitionCondition => new AcquisitionCondition(acquisitionCondition))
                .ToList();
            // The listed conditions are handed to the scan index so that scans resolve against the
            // same instances exposed here.
            builder.GetScanIndex().ApplyConditions(uniqueAcquisitionConditions);
        }
        
        /// <summary>
        /// Gets the index of the <see cref="QualAnalysis" /> instance.
        /// </summary>
        /// <remarks>
        /// Indexing starts at 0.
        /// </remarks>
        /// <value>The analysis index.</value>
        public int Index { get; private set; }

        /// <summary>
        /// Gets the collection of spectra available in the DAD analysis.
        /// </summary>
        /// <value>Spectrum collection</value>
        public SpectrumCollection SpectrumCollection => spectrumCollection;

        /// <summary>
        /// Gets the collection of unique acquisition conditions used in the DAD analysis.
        /// </summary>
        /// <remarks>
        /// MS2 may have more than one unique acquisition condition due to both data-dependent and
        /// data-independent MS/MS scans.
        /// </remarks>
        /// <value>Unique acquisition conditions</value>
        public IReadOnlyList<AcquisitionCondition> UniqueAcquisitionConditions => uniqueAcquisitionConditions;

        /// <summary>
        /// Gets supplemental properties associated with the DAD analysis in form 
        /// of key-value pairs.
        /// </summary>
        /// <remarks><para>In most cases, this data is not used and is provided for user information.</para></remarks>
        /// <value>Key-Value pairs</value>
        public IReadOnlyDictionary<string, string> SupplementalProperties => builder.GetRunContext().GetExtendedDescription().GetAttributes();
        
        /// <summary>
        /// Calculates the base peak chromatogram using
        /// <see cref="AcquisitionCondition" /> and
        /// optional <see cref="ValueRange{double}" />.
        /// </summary>
        /// <param name="acquisitionCondition">The acquisition condition for which to calculate the BPC.</param>
        /// <param name="retentionTimeRange">Optional range for retention times to narrow down the BPC results.</param>
        /// <returns>A collection of base peak chromatogram points.</returns>
        public SpectrumBasedChromatogramPointCollection GetBPC(AcquisitionCondition acquisitionCondition, ValueRange<double> retentionTimeRange = null)
        {
            return builder.GetFilteredChromatogramPoints(acquisitionCondition, retentionTimeRange);
        }
        
        /// <summary>
        /// Calculates the total ion chromatogram using
        /// <see cref="AcquisitionCondition" /> and
        /// optional <see cref="ValueRange{double}" />.
        /// </summary>
        /// <param name="acquisitionCondition">The acquisition condition for which to calculate the TIC.</param>
        /// <param name="retentionTimeRange">Optional range for retention times to narrow down the TIC results.</param>
        /// <returns>A collection of total ion chromatogram points.</returns>
        public SpectrumBasedChromatogramPointCollection GetTIC(AcquisitionCondition acquisitionCondition, ValueRange<double> retentionTimeRange = null)
        {
            return builder.GetMatchingChromatogramPoints(acquisitionCondition, retentionTimeRange);
        }
        
        /// <summary>
        /// Calculates the extracted ion chromatogram using the specified
        /// <see cref="ChromatogramFilterOption" />.
        /// </summary>
        /// <param name="chromatogramFilterOption">Filter options to determine the XIC.</param>
        /// <returns>A collection of extracted ion chromatogram points.</returns>
        public SpectrumBasedChromatogramPointCollection GetXIC(ChromatogramFilterOption chromatogramFilterOption)
        {
            // The single option is wrapped in a one-element array, and the first result is
            // returned.
            return GetMultipleXIC([chromatogramFilterOption])[0];
        }
        
        /// <summary>
        /// Calculates multiple extracted ion chromatograms using the specified
        /// array of <see cref="ChromatogramFilterOption" />.
        /// </summary>
        /// <param name="chromatogramFilterOptions">Array of filter options to determine the XICs.</param>
        /// <returns>An array of collections of extracted ion chromatogram points.</returns>
        public SpectrumBasedChromatogramPointCollection[] GetMultipleXIC(ChromatogramFilterOption[] chromatogramFilterOptions)
        {
            return builder.GetChromatogramsByOptions(chromatogramFilterOptions);
        }
        
        /// <summary>
        /// Find the nearest spectrum to the specified time.
        /// </summary>
        /// <param name="acquisitionCondition">Filter for acquisition condition</param>
        /// <param name="retentionTime">Target retention time</param>
        /// <returns>A spectrum instance</returns>
        public Spectrum FindNearestSpectrum(AcquisitionCondition acquisitionCondition, double retentionTime)
        {
            // The returned number is used directly as a position in SpectrumCollection, so scan
            // numbers and collection indices must match.
            var spectrumIndex = builder.FindNearestScanNumber(retentionTime, acquisitionCondition);
            // This goes through the collection's one-entry cache, so repeated lookups of the same
            // spectrum return the same instance.
            return SpectrumCollection[spectrumIndex];
        }
        
        public override string ToString() =>
            $"{nameof(QualAnalysis)}: QualAnalysisIndex: {Index}, SpectrumCount: {this.SpectrumCollection.Count}, UniqueAcquisitionConditionCount: {this.UniqueAcquisitionConditions.Count}";
    }
}
