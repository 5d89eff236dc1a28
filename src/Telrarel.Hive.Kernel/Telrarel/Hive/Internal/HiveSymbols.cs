namespace Telrarel.Hive.Internal
{
    /// <summary>
    /// HIVE symbol list
    /// </summary>
    enum HiveSymbols : uint
    {
        /// <summary>
        /// Undefined
        /// </summary>
        None = 0,
        /// <summary>
        /// Start of HIVE format symbol for identification.
        /// </summary>
        StartOfHive = 1,
        /// <summary>
        /// Limit value of HIVE symbols
        /// </summary>
        LimitOfHive = 2,
        /// <summary>
        /// Begin of HIVE description
        /// </summary>
        BeginOfHiveDescription = 3,
        /// <summary>
        /// End of HIVE description
        /// </summary>
        EndOfHiveDescription = 4,
        /// <summary>
        /// Global option of HIVE format (deprecated)
        /// </summary>
        GlobalOption = 5,
        /// <summary>
        /// BEGIN of HIVE array option
        /// </summary>
        BeginOfConversionOption = 6,
        /// <summary>
        /// END of HIVE array option block
        /// </summary>
        EndOfConversionOption = 7,

        /// <summary>
        /// Global jump table
        /// </summary>
        GlobalJumpTable = 10,
        /// <summary>
        /// Begin of metadata block
        /// </summary>
        BeginOfMeasurementBlock = 11,
        /// <summary>
        /// End of metadata block
        /// </summary>
        EndOfMeasurementBlock = 12,
        /// <summary>
        /// Begin of spectrum block
        /// </summary>
        BeginOfSpectrum = 13,
        /// <summary>
        /// End of spectrum block
        /// </summary>
        EndOfSpectrum = 14,
        /// <summary>
        /// Begin of chromatogram block
        /// </summary>
        BeginOfChromatogram = 15,
        /// <summary>
        /// End of chromatogram block
        /// </summary>
        EndOfChromatogram = 16,
        /// <summary>
        /// Begin of measurement index block
        /// </summary>
        BeginOfMeasurementIndexBlock = 20,
        /// <summary>
        /// End of measurement index block
        /// </summary>
        EndOfMeasurementIndexBlock = 21,
        /// <summary>
        /// Begin of measurement description block
        /// </summary>
        BeginOfMeasurementDescription = 22,
        /// <summary>
        /// End of measurement description block
        /// </summary>
        EndOfMeasurementDescription = 23,
        /// <summary>
        /// Begin of measurement indexed-property block (deprecated)
        /// </summary>
        BeginOfIndexedPropertyBlock = 24,
        /// <summary>
        /// End of measurement indexed-property block (deprecated)
        /// </summary>
        EndOfIndexedPropertyBlock = 25,
        /// <summary>
        /// Begin of function index block
        /// </summary>
        BeginOfFunctionIndexBlock = 26,
        /// <summary>
        /// End of function index block
        /// </summary>
        EndOfFunctionIndexBlock = 27,
        /// <summary>
        /// Begin of function description block
        /// </summary>
        BeginOfFunctionDescription = 28,
        /// <summary>
        /// End of function description block
        /// </summary>
        EndOfFunctionDescription = 29,
        /// <summary>
        /// Begin of spectrum description block
        /// </summary>
        BeginOfSpectrumDescription = 30,
        /// <summary>
        /// End of spectrum description block
        /// </summary>
        EndOfSpectrumDescription = 31,
        /// <summary>
        /// Begin of spectrum index block
        /// </summary>
        BeginOfSpectrumIndexBlock = 32,
        /// <summary>
        /// End of spectrum index block
        /// </summary>
        EndOfSpectrumIndexBlock = 33,
        /// <summary>
        /// Begin of acquisition condition block
        /// </summary>
        BeginOfAcquisitionCondition = 34,
        /// <summary>
        /// End of acquisition condition block
        /// </summary>
        EndOfAcquisitionCondition = 35,
        /// <summary>
        /// Begin of addional condition block
        /// </summary>
        BeginOfAdditionalCondition = 36,
        /// <summary>
        /// End of addional condition block
        /// </summary>
        EndOfAdditionalCondition = 37,

        /// <summary>
        /// Spectrum is not compression
        /// </summary>
        SpectrumNoCompression = 40,
        /// <summary>
        /// Spectrum is Zstandard compression (deprecated)
        /// </summary>
        SpectrumZstdCompression = 41,
        /// <summary>
        /// Spectrum is algorithmic compression and Zstandard compression (deprecated)
        /// </summary>
        SpectrumMzAndZstdCompression = 42,
        /// <summary>
        /// Spectrum is Sciex format (deprecated)
        /// </summary>
        SpectrumBySciexFormat = 43,
        /// <summary>
        /// Chromatogram is not compression
        /// </summary>
        ChromatogramNoCompression = 45,
        /// <summary>
        /// Chromatogram is Zstandard compression (deprecated)
        /// </summary>
        ChromatogramZstdCompression = 46,
        /// <summary>
        /// Chromatogram is Zstandard and offset-diff compression (deprecated)
        /// </summary>
        ChromatogramZstdEfficientCompression = 47,

        /// <summary>
        /// Spectrum is Zstandard compression for Linear array option (deprecated)
        /// </summary>
        SpectrumZstdCompressionWithDouble = 50,
        /// <summary>
        /// UV data for DAD function has intensities array instead of spectra (deprecated)
        /// </summary>
        DadIntensitiesInsteadOfSpectrum = 51,
        /// <summary>
        /// Spectrum is Zstandard and offset-diff compression
        /// </summary>
        SpectrumZstdEfficientCompression = 52,
        /// <summary>
        /// Spectrum is algorithmic compression and Zstandard and offset-diff compression (deprecated)
        /// </summary>
        SpectrumMzAndZstdEfficientCompression = 53,
        /// <summary>
        /// Spectrum is Sciex format with offset-diff compression (deprecated)
        /// </summary>
        SpectrumBySciexFormatEfficientCompression = 54,
        /// <summary>
        /// UV data for DAD function has intensities array instead of spectra and Zstandard and offset-diff compression (deprecated)
        /// </summary>
        DadIntensitiesZstdEfficientCompression = 55,
        /// <summary>
        /// Spectrum is Agilent flavor format with offset-diff compression (deprecated)
        /// </summary>
        SpectrumByAgilentFormatEfficientCompression = 56,

        /// <summary>
        /// Begin of annotation index block
        /// </summary>
        BeginOfAnnotationIndexBlock = 100,
        /// <summary>
        /// End of annotaion index block
        /// </summary>
        EndOfAnnotationIndexBlock = 101
    }
}
