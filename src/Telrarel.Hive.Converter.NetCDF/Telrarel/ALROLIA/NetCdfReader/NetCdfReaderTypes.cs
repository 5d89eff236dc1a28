namespace Telrarel.ALROLIA.NetCdfReader
{
    /// <summary>
    /// Kind of measurement a netCDF file holds (GetMeasurementType); SCAN is ANDI-MS scan data.
    /// MeasurementRecord stores a PDA chromatogram as value 4 (MS_Chrom).
    /// </summary>
    public enum MeasurementType
    {
        SCAN,
        PDA,
        Analog,
        MRM,
        MS_Chrom,
        NA
    }

    /// <summary>
    /// Spectrum processing stated by the file's global attribute.
    /// </summary>
    public enum ProcessMethod
    {
        unknown,
        centroid,
        profile
    }

    /// <summary>
    /// Kind of qualitative analysis built from the scan arrays.
    /// </summary>
    public enum QualAnalysisType
    {
        MS
    }
}
