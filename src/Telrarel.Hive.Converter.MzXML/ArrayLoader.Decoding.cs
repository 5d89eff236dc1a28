using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

/// <summary>
/// The rest of ArrayLoader: the option kinds its callers set and Decode reads, and the two entry
/// points that start a decode (AppendText for the streamed peaks, DecodeBase64 for one whole text node).
/// </summary>
internal sealed partial class ArrayLoader
{
    /// <summary>Width of one value: Single/Bits32 (4 bytes) or Double/Bits64 (8 bytes).</summary>
    public enum Precision
    {
        Bits32,
        Bits64,
        Single = Bits32,
        Double = Bits64,
    }

    /// <summary>Byte order of the raw values; the default is little-endian, Network is big-endian.</summary>
    public enum ByteOrder
    {
        LittleEndian,
        Network,
        BigEndian = Network,
    }

    public enum Compression
    {
        None,
        Zlib,
    }

    /// <summary>Raw (None) fixed-width values, or one of the three MS-Numpress encodings.</summary>
    public enum DataKind
    {
        Raw,
        Delta,
        Simple,
        Exponential,
        None = Raw,
        NumpressLinear = Delta,
        NumpressPic = Simple,
        NumpressSlof = Exponential,
    }

    public enum ValueKind
    {
        Real,
        Integer,
        Float = Real,
    }

    private readonly StringBuilder text = new StringBuilder();

    /// <summary>
    /// Collects the Base64 text, which may come in several chunks, and (re)starts the load on all
    /// text collected so far, so the last load task holds the whole array.
    /// </summary>
    public void AppendText(string chunk, Action<Array> callback)
    {
        this.text.Append(chunk);
        this.BeginLoad(this.text.ToString(), callback);
    }

    /// <summary>Decodes one complete Base64 text at once.</summary>
    public Array DecodeBase64(string b64)
    {
        this.SetResult(this.Decode(b64));
        return this.GetResult();
    }
}

/// <summary>
/// MS-Numpress decoders (linear prediction, positive integer and short logged float), as the
/// public MS-Numpress specification describes them.
/// </summary>
internal static class ArrayDecoders
{
    /// <summary>Linear prediction: an 8-byte big-endian fixed point, two 4-byte values, then half-byte residues.</summary>
    internal static void DecodeDelta(byte[] data, out IList<double> result)
    {
        var values = new List<double>();
        result = values;
        if (data.Length < 8)
            return;
        double fixedPoint = DecodeFixedPoint(data);
        if (data.Length < 12)
            return;
        long[] ints = new long[3];
        ints[1] = BitConverter.ToInt32(data, 8) & 0xffffffffL;
        values.Add(ints[1] / fixedPoint);
        if (data.Length == 12)
            return;
        if (data.Length < 16)
            throw new InvalidDataException("Corrupt MS-Numpress linear data.");
        ints[2] = BitConverter.ToInt32(data, 12) & 0xffffffffL;
        values.Add(ints[2] / fixedPoint);
        int di = 16, half = 0;
        while (di < data.Length)
        {
            if (di == data.Length - 1 && half == 1 && (data[di] & 0xf) == 0)
                break;
            ints[0] = ints[1];
            ints[1] = ints[2];
            int diff = (int)DecodeInt(data, ref di, ref half);
            long y = 2 * ints[1] - ints[0] + diff;
            values.Add(y / fixedPoint);
            ints[2] = y;
        }
    }

    /// <summary>Positive integer compression: half-byte encoded counts, rounded values.</summary>
    internal static void DecodeSimple(byte[] data, out IList<double> result)
    {
        var values = new List<double>();
        result = values;
        int di = 0, half = 0;
        while (di < data.Length)
        {
            if (di == data.Length - 1 && half == 1 && (data[di] & 0xf) == 0)
                break;
            values.Add(DecodeInt(data, ref di, ref half));
        }
    }

    /// <summary>Short logged float: an 8-byte fixed point, then 2-byte values of log(x + 1) * fixed point.</summary>
    internal static void DecodeExponential(byte[] data, out IList<double> result)
    {
        var values = new List<double>();
        result = values;
        if (data.Length < 8)
            return;
        if (data.Length % 2 != 0)
            throw new InvalidDataException("Corrupt MS-Numpress slof data.");
        double fixedPoint = DecodeFixedPoint(data);
        for (int i = 8; i < data.Length; i += 2)
            values.Add(Math.Exp((data[i] | (data[i + 1] << 8)) / fixedPoint) - 1);
    }

    private static double DecodeFixedPoint(byte[] data)
    {
        var bytes = new byte[8];
        for (int i = 0; i < 8; i++)
            bytes[BitConverter.IsLittleEndian ? 7 - i : i] = data[i];
        return BitConverter.ToDouble(bytes, 0);
    }

    private static int NextHalfByte(byte[] data, ref int di, ref int half)
    {
        if (di >= data.Length)
            throw new InvalidDataException("Corrupt MS-Numpress data: truncated integer.");
        int hb = half == 0 ? data[di] >> 4 : data[di++] & 0xf;
        half = 1 - half;
        return hb;
    }

    /// <summary>One integer: a head half-byte n (leading zero, or n - 8 leading 0xf, half-bytes), then the rest, lowest first.</summary>
    private static uint DecodeInt(byte[] data, ref int di, ref int half)
    {
        int head = NextHalfByte(data, ref di, ref half);
        uint res = 0;
        int n = head;
        if (head > 8)
        {
            n = head - 8;
            for (int i = 0; i < n; i++)
                res |= 0xf0000000u >> (4 * i);
        }
        for (int i = n; i < 8; i++)
            res |= (uint)NextHalfByte(data, ref di, ref half) << ((i - n) * 4);
        return res;
    }
}
