/// <summary>
/// Assigns uint codes to markers of a serialized data layout, mostly as Begin/End pairs with
/// consecutive values that bracket blocks, structs, collections, lookups, spectra, chromatograms,
/// and scan, function and measurement sections with their index blocks, plus single markers for
/// annotators, continuations, jump tables and addressing modes. Values run from 0 to 72 with one
/// alias, and a final sentinel sits at 4095.
/// </summary>
internal enum FormatSymbols : uint
{
    None = 0,
    EndOfData = 1,
    EndOfDataGrave = 2,
    EndOfDataLight = 3,
    BeginOfSimpleBlock = 4,
    EndOfSimpleBlock = 5,
    BeginOfAnnotatedBlock = 6,
    EndOfAnnotatedBlock = 7,
    BlockAnnotator1 = 8,
    BlockAnnotator2 = 9,
    BeginOfSimpleStruct = 10,
    EndOfSimpleStruct = 11,
    BeginOfSimpleCollection = 12,
    EndOfSimpleCollection = 13,
    BeginOfSimpleLookup = 14,
    EndOfSimpleLookup = 15,
    BlockAnnotatorKeyVal = 16,
    ContinueDataFollows = 17,
    ContinueDataFromTheAddress = 18,
    BeginOfJumpAddressTable = 19,
    EndOfJumpAddressTable = 20,
    BeginOfSpectrum = 21,
    EndOfSpectrum = 22,
    BeginOfChromatogram = 23,
    EndOfChromatogram = 24,
    BlockDescriptorOfCounts = 25,
    BlockDescriptorOfRank = 26,
    BlockDescriptorForValRange = 27,
    BlockDescriptorForXRange = 28,
    BlockDescriptorForYRange = 29,
    BeginOfScanDataBlock = 30,
    EndOfScanDataBlock = 31,
    BeginOfScanDescriptor = 32,
    EndOfScanDescriptor = 33,
    BeginOfFunctionBlock = 34,
    EndOfFunctionBlock = 35,
    BeginOfFunctionDescriptor = 36,
    EndOfFunctionDescriptor = 37,
    BeginOfMeasurementBlock = 38,
    EndOfMeasurementBlock = 39,
    BeginOfMeasurementDescriptor = 40,
    EndOfMeasurementDescriptor = 41,
    /// <summary>
    /// StartOfAbfAsVDP and LimitOfAbfAsVDP both equal 42, so either name matches the same stored
    /// value, and ToString on 42 may report either name.
    /// </summary>
    StartOfAbfAsVDP = 42,
    LimitOfAbfAsVDP = 42,
    BeginOfAbfDescriptor = 43,
    EndOfAbfDescriptor = 44,
    BeginOfSubstantialDataDivision = 45,
    EndOfSubstantialDataDivision = 46,
    BeginOfFunctionIndicesSection = 47,
    EndOfFunctionIndicesSection = 48,
    BeginOfMeasurementIndexBlock = 49,
    EndOfMeasurementIndexBlock = 50,
    BeginOfFunctionIndexBlock = 51,
    EndOfFunctionIndexBlock = 52,
    BeginOfScanIndexBlock = 53,
    EndOfScanIndexBlock = 54,
    BeginOfSpectrumIndexDescriptor = 55,
    EndOfSpectrumIndexDescriptor = 56,
    BlockDescriptorForTotalAndBasePeak = 57,
    DiscontinueDataBlock = 58,
    /// <summary>
    /// Codes 58 and 60 sit next to each other here because 59 is taken by OriginOfRelativeAddress
    /// further down, so the sequence has no gap.
    /// </summary>
    GlobalJumpTable = 60,
    BeginOfScanSeriesBlock = 61,
    EndOfScanSeriesBlock = 62,
    FunctionContainsChromatogramInsteadOfScanSpectra = 63,
    BeginOfSpectrumIndexBlock = 64,
    EndOfSpectrumIndexBlock = 65,
    BeginOfScanFunctionIndicesBlock = 66,
    EndOfScanFunctionIndicesBlock = 67,
    BeginOfAnnotationHeaderBlock = 68,
    EndOfAnnotationHeaderBlock = 69,
    OriginOfRelativeAddress = 59,
    CurrentPositionAsRelativeOrigin = 70,
    AbsolutePositionIndex = 71,
    AbfFormatOptions1 = 72,
    /// <summary>
    /// Sentinel placed well above the last real code, 72, which leaves 73 through 4094 unassigned;
    /// Enum.IsDefined returns false for those values.
    /// </summary>
    LastDummySymbol = 4095
}
