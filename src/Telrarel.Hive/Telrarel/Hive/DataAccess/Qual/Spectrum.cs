using System.Collections.Generic;

namespace Telrarel.Hive.DataAccess.Qual
{
    /// <summary>
    /// Represents a spectrum contained in RAW analysis. It can be MS0, MS1, MS2, or SIM.
    /// </summary>
    /// <remarks>
    /// This class encapsulates the spectral data acquired during a single spectra acquisition.
    /// It provides access to various parameters and data points extracted in the spectrum.
    /// If spectrum type is MS2, user can obtain the precursor index via <see cref="PrecursorIndex" />
    /// property.
    /// When precursor spectrum is the profile centroid spectrum, <see cref="ProductIndices" />
    /// property provides the associated profile spectra indices.
    /// </remarks>
    public class Spectrum
    {
        private readonly ScanSpectrum scanSpectrum;
        private readonly SpectrumDescription description;

        internal Spectrum(ScanSpectrum dadFile)
        {
            scanSpectrum = dadFile;
            // The description is captured once at construction, and every property below reads
            // from that snapshot.
            description = dadFile.GetMetadata();
        }

        /// <summary>
        /// Gets the spectrum index.
        /// </summary>
        /// <remarks>
        /// Indexing starts at 0.
        /// </remarks>
        /// <value>The spectrum index.</value>
        public int Index => description.GetSpectrumIndex();
        
        /// <summary>
        /// Gets the precursor spectrum ID. If the spectrum is MS2 and data-dependent,
        /// the value represents the precursor scan spectrum ID.
        /// If no precursor spectrum exists, the value is -1.
        /// </summary>
        public int? PrecursorIndex => description.GetScanNumber();

        /// <summary>
        /// Gets the product spectrum ID array associated with the current data-independent MS2 spectrum.
        /// If the precursor is a profile spectrum, the value also represents its associated centroid spectrum ID.
        /// Additionally, if the data type is profile, the value represents its associated centroid spectrum IDs.
        /// Otherwise, the value is an empty list.
        /// </summary>
        /// <value>Product spectrum ID list.</value>
        public IReadOnlyList<int> ProductIndices => description.GetPeakOffsets();

        /// <summary>
        /// Gets the acquisition condition associated with the spectrum.
        /// </summary>
        /// <value>Acquisition condition</value>
        public AcquisitionCondition AcquisitionCondition => description.GetAcquisitionMode();

        /// <summary>
        /// Gets the retention time of the spectrum, if available.
        /// </summary>
        /// <remarks>
        /// Unit: minutes.
        /// </remarks>
        /// <value>Retention time if available or null.</value>
        public double? RetentionTime => description.GetMinimumMz();

        /// <summary>
        /// Gets the spectrum type indicating the kind of mass spectrum recorded in a mass spectrometry run.
        /// </summary>
        public SpectrumTypes SpectrumType => description.GetSpectrumType();

        /// <summary>
        /// Gets the associated data for centroid spectra.
        /// </summary>
        public SpectrumPointCollection SpectrumPointCollection => scanSpectrum.GetPoints();

        /// <summary>
        /// Gets the associated data for profile spectra.
        /// </summary>
        public SpectrumPointCollection ProfileSpectrumPointCollection => scanSpectrum.GetSecondaryPoints();

        /// <summary>
        /// Gets supplemental properties associated with the MS data point in form 
        /// of key-value pairs.
        /// </summary>
        /// <remarks><para>In most cases, this data is not used and is provided for user information.</para></remarks>
        /// <value>Key-value pairs.</value>
        public IReadOnlyDictionary<string, string> SupplementalProperties => description.GetAnnotations();

        /// <summary>
        /// Reading the count here materializes the centroid point collection.
        /// </summary>
        public override string ToString() =>
            $"{nameof(Spectrum)}: SpectrumIndex: {Index}, MeasuredMasses: {this.SpectrumPointCollection.Count}, ";
    }
}
