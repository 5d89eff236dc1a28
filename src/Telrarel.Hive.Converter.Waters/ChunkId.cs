/// <summary>
/// Block tags of this copy of the Hive writer under its own names. The copy also writes bare
/// numbers ((ChunkId)1u start of file, 20u/21u measurement index, 26u/27u function index,
/// 32u/33u spectrum index), which are the Hive format symbols; each name here
/// takes the symbol of the block it opens or closes. End is the bit that turns an even begin tag
/// into its end tag (Header | End).
/// </summary>
internal enum ChunkId : uint
{
    End = 1,
    OffsetTableStart = 10, OffsetTableEnd = 9,
    PairBegin = 15, PairEnd = 16,
    SeriesBegin = 13, SeriesEnd = 14,
    PropertiesStart = 22, PropertiesEnd = 23,
    array_props = 30, array_props_end = 31,
    functions = 28, functions_end = 29,
    ChannelInfoStart = 34, ChannelInfoEnd = 35,
    Header = 34,
    NestedRecordStart = 36, NestedRecordEnd = 37,
    FloatSeries = 40, CompressedFloatSeries = 41, ScaledSeries = 52, IndexedFloatSeries = 43,
    FloatPair = 45, CompressedFloatPair = 46, ScaledPair = 47,
    CompressedDoubleSeries = 50, FloatValues = 51, FittedFloatSeries = 42, FittedScaledSeries = 53,
    IndexedScaledSeries = 54, ScaledValues = 55, CalibratedSeries = 56,
    ALROLIA_TAG_BEGIN_SPECTRUM_DIADDA = 36, ALROLIA_TAG_END_SPECTRUM_DIADDA = 37
}

/// <summary>
/// Tags of the blob header that CompressedHiveWriter.WriteBlobAt writes.
/// </summary>
internal enum ShortTag : uint
{
    HeaderBegin = 3,
    HeaderEnd = 4
}

/// <summary>
/// Range kind of a ChildRecord.
/// </summary>
internal enum RangeKind
{
    Full
}

/// <summary>
/// Sensor kind of a NestedRecord.
/// </summary>
internal enum SensorKind
{
}
