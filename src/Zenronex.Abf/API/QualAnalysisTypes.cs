namespace Zenronex.Abf.API
{
    /// <summary>
    /// type of analysis
    /// </summary>
    public enum QualAnalysisTypes
    {
        /// <summary>
        /// PLACE HOLDER.
        /// </summary>
        NA,
        /// <summary>
        /// for MS analysis.
        /// </summary>
        MS,
        /// <summary>
        /// for PDA analysis.
        /// </summary>
        PDA,
        /// <summary>
        /// Analog takes the next value after PDA, which is 3.
        /// </summary>
        Analog,
        /// <summary>
        /// for MRM spectra (a qualitative MRM analysis); named by the ABF V2 converter plug-in.
        /// </summary>
        MrmQualAnalysis,
    }
}
