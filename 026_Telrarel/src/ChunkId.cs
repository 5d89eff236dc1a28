/// <summary>
/// Block tags of this copy of the Hive writer (CompressedHiveWriter.Write(ChunkId) and the record
/// classes). The first commit holds the names only; the numbers here are this build's own, each
/// tag distinct, End a bit of its own so that Header | End stays distinct.
/// </summary>
internal enum ChunkId : uint
{
    End = 1,
    Header = 2,
    PairBegin = 4, PairEnd, FloatPair, CompressedFloatPair, ScaledPair,
    SeriesBegin = 10, SeriesEnd, FloatSeries, CompressedFloatSeries, ScaledSeries, CompressedDoubleSeries,
    FittedFloatSeries, FittedScaledSeries, IndexedFloatSeries, IndexedScaledSeries, CalibratedSeries, FloatValues, ScaledValues,
    PropertiesStart = 24, PropertiesEnd, OffsetTableStart, OffsetTableEnd, ChannelInfoStart, ChannelInfoEnd,
    NestedRecordStart = 30, NestedRecordEnd, functions, functions_end, array_props, array_props_end,
    ALROLIA_TAG_BEGIN_SPECTRUM_DIADDA = 36, ALROLIA_TAG_END_SPECTRUM_DIADDA
}

/// <summary>
/// Tags of the blob header that CompressedHiveWriter.WriteBlobAt writes.
/// </summary>
internal enum ShortTag : uint
{
    HeaderBegin = 1,
    HeaderEnd = 2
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
