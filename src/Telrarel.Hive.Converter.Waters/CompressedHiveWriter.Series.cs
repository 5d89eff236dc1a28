// The members of CompressedHiveWriter that its callers name and its own file does not hold: each
// hands on to the encoder of the same role in CompressedHiveWriter.cs, with the size in bytes that
// the encoder reserves. Each data block is framed as the reader reads it: begin tag, block count 1,
// the block, end tag (the empty case in WriteSeries/WriteSeriesPair writes count 0).
internal sealed partial class CompressedHiveWriter
{
    private void WriteScaledPair(double[] positions, double[] intensities, ushort precision)
    {
        WriteFrameBegin(ChunkId.PairBegin);
        WriteEncodedPair(positions, intensities, positions.Length * 8, precision);
        WriteFrameEnd(ChunkId.PairEnd);
    }

    private void WritePlainPair(double[] positions, double[] intensities)
    {
        WriteFrameBegin(ChunkId.PairBegin);
        WriteFloatPair(positions, intensities, positions.Length * 8);
        WriteFrameEnd(ChunkId.PairEnd);
    }

    private void WriteSeriesCore(double[] positions, double[] intensities, ushort precision, bool dropZeros, bool fitted, PeakSummary summary)
    {
        WriteFrameBegin(ChunkId.SeriesBegin);
        WriteSeriesEncoded(positions, intensities, positions.Length * 8, dropZeros, fitted, precision, summary);
        WriteFrameEnd(ChunkId.SeriesEnd);
    }

    internal void WriteIndexedSeries(int[] intervals, double[] intensities, double[] coefficients, ushort precision)
    {
        WriteFrameBegin(ChunkId.SeriesBegin);
        WriteIndexedSeries(intervals, intensities, intensities.Length * 8, coefficients, precision);
        WriteFrameEnd(ChunkId.SeriesEnd);
    }

    internal void WriteSimpleSeries(double[] values, double[] calibration, ushort precision)
    {
        WriteFrameBegin(ChunkId.SeriesBegin);
        WriteCalibratedSeries(values, calibration, precision);
        WriteFrameEnd(ChunkId.SeriesEnd);
    }

    internal void WriteSingleSeries(double[] values, ushort precision)
    {
        WriteFrameBegin(ChunkId.SeriesBegin);
        WriteValues(values, values.Length * 4, precision);
        WriteFrameEnd(ChunkId.SeriesEnd);
    }

    private void WriteFrameBegin(ChunkId begin)
    {
        EnsureCapacity(5);
        Write(begin);
        Write(new SectionTag(1u));
    }

    private void WriteFrameEnd(ChunkId end)
    {
        EnsureCapacity(2);
        Write(end);
    }

    /// <summary>Writes one block tag straight through to the stream.</summary>
    internal void WriteMarker(ChunkId value)
    {
        EnsureCapacity(4);
        Write(value);
        FlushBuffer();
    }

    internal void SetMzAccuracyPower(ushort value) => SetPrimaryPrecision(value);

    internal void SetRtAccuracyPower(ushort value) => SetSecondaryPrecision(value);

    internal void SetUseSpecifiedChromatogramIntensityPrecision(bool value) => SetScaledEncodingEnabled(value);
}
