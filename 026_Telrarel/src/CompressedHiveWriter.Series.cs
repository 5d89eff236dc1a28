// The members of CompressedHiveWriter that its callers name and its own file does not hold: each
// hands on to the encoder of the same role in CompressedHiveWriter.cs.
internal sealed partial class CompressedHiveWriter
{
    private void WriteScaledPair(double[] positions, double[] intensities, ushort precision) => WriteEncodedPair(positions, intensities, positions.Length, precision);

    private void WritePlainPair(double[] positions, double[] intensities) => WriteFloatPair(positions, intensities, positions.Length);

    private void WriteSeriesCore(double[] positions, double[] intensities, ushort precision, bool dropZeros, bool fitted, PeakSummary summary) =>
        WriteSeriesEncoded(positions, intensities, positions.Length, dropZeros, fitted, precision, summary);

    internal void WriteIndexedSeries(int[] intervals, double[] intensities, double[] coefficients, ushort precision) =>
        WriteIndexedSeries(intervals, intensities, intensities.Length, coefficients, precision);

    internal void WriteSimpleSeries(double[] values, double[] calibration, ushort precision) => WriteCalibratedSeries(values, calibration, precision);

    internal void WriteSingleSeries(double[] values, ushort precision) => WriteValues(values, values.Length, precision);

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
