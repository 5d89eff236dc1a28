/// <summary>
/// Typed array reads: each array starts with its type byte (0xe0 to 0xe7).
/// </summary>
internal sealed partial class DataReader
{
    public short[] ReadAsArrayInt16() => ReadArray<short>(0xe0, 2);

    public ushort[] ReadAsArrayUint16() => ReadArray<ushort>(0xe1, 2);

    public int[] ReadAsArrayInt32() => ReadArray<int>(0xe2, 4);

    public uint[] ReadAsArrayUint32() => ReadArray<uint>(0xe3, 4);

    public long[] ReadAsArrayInt64() => ReadArray<long>(0xe4, 8);

    public ulong[] ReadAsArrayUint64() => ReadArray<ulong>(0xe5, 8);

    public float[] ReadAsArrayFloat() => ReadArray<float>(0xe6, 4);

    public double[] ReadAsArrayDouble() => ReadArray<double>(0xe7, 8);
}
