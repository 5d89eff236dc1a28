using System;
using Telrarel.Hive.Internal;

// Members of HiveWriter that WriteSpectrum / WriteChromatogram call and the first commit lacks. Each frames
// one data block the way HiveStreamReader.ReadSpectrumPoints / ReadChromatogramPoints read it: begin symbol,
// block count 1, the block, end symbol (the empty case in WriteSpectrum/WriteChromatogram writes count 0).
internal sealed partial class HiveWriter
{
    private void WriteSpectrumBody(double[] mzData, double[] intensityData, bool flat, bool compress, bool fitMz, IntensityStatistics statistics)
    {
        WriteFrameBegin(HiveSymbols.BeginOfSpectrum);
        WriteSpectrumData(mzData, intensityData, mzData.Length * 8, flat, compress, fitMz, statistics);
        WriteFrameEnd(HiveSymbols.EndOfSpectrum);
    }

    private void WriteChromatogramViaZstd_unflat(float[] mzData, float[] intensityData)
    {
        WriteFrameBegin(HiveSymbols.BeginOfChromatogram);
        WriteChromatogramViaZstd_unflat(mzData, intensityData, 0);
        WriteFrameEnd(HiveSymbols.EndOfChromatogram);
    }

    /// <summary>
    /// Variant 9 of the efficient chromatogram block (delta times, zig-zag delta intensities with three
    /// decimals), or variant 8 (Int64 delta times and Int64 intensities) when the values leave the Int32 range.
    /// </summary>
    private void WriteChromatogramViaAdzPack(float[] times, float[] intensities)
    {
        WriteFrameBegin(HiveSymbols.BeginOfChromatogram);
        ReserveBytes(2);
        WriteSymbol(HiveSymbols.ChromatogramZstdEfficientCompression);
        const int intensityDigits = 3;
        double timeScale = Math.Pow(10.0, mzDigits), intensityScale = Math.Pow(10.0, intensityDigits);
        long[] timeDeltas = new long[times.Length], intensityDeltas = new long[times.Length];
        long previousTime = 0, previousIntensity = 0;
        bool fitsInt32 = true;
        for (int i = 0; i < times.Length; i++)
        {
            long time = (long)Math.Round(times[i] * timeScale), intensity = (long)Math.Round(intensities[i] * intensityScale);
            timeDeltas[i] = time - previousTime;
            intensityDeltas[i] = intensity - previousIntensity;
            previousTime = time;
            previousIntensity = intensity;
            fitsInt32 &= Math.Abs(timeDeltas[i]) <= int.MaxValue && Math.Abs(intensityDeltas[i]) < int.MaxValue / 2;
        }
        int forwarding = 0;
        byte[] buffer = RentWorkBuffer(32 + times.Length * 16);
        WriteLengthHeaderAt(buffer, ref forwarding, new BoundedValue(fitsInt32 ? 9u : 8u));
        WriteLengthHeaderAt(buffer, ref forwarding, new BoundedValue((uint)mzDigits));
        WriteLengthHeaderAt(buffer, ref forwarding, new BoundedValue((uint)intensityDigits));
        WriteInt32At(buffer, ref forwarding, times.Length);
        if (fitsInt32)
        {
            // Zig-zag as HiveStreamReader.ZigZagDecode reads it: positive d -> 2d-1, other d -> -2d.
            WriteValuesTo(Array.ConvertAll(timeDeltas, d => (int)d), buffer, ref forwarding);
            WriteValuesTo(Array.ConvertAll(intensityDeltas, d => (int)(d > 0 ? 2 * d - 1 : -2 * d)), buffer, ref forwarding);
        }
        else
        {
            long[] values = new long[times.Length];
            long sum = 0;
            for (int i = 0; i < values.Length; i++) values[i] = sum += intensityDeltas[i];
            WriteValuesTo(timeDeltas, buffer, ref forwarding);
            WriteValuesTo(values, buffer, ref forwarding);
        }
        WriteZstd(buffer, forwarding);
        WriteFrameEnd(HiveSymbols.EndOfChromatogram);
    }

    private void WriteFrameBegin(HiveSymbols symbol)
    {
        ReserveBytes(5);
        WriteSymbol(symbol);
        WriteLengthHeader(new BoundedValue(1u));
    }

    private void WriteFrameEnd(HiveSymbols symbol)
    {
        ReserveBytes(2);
        WriteSymbol(symbol);
    }
}
