// Typed array readers that ReadTypedValue and HiveFileSplitter call; the first commit declares only the
// generic ReadArray<T>(tag, size). Tags 0xE0..0xE7 are the ones HiveWriter's Write*Array methods write.
internal sealed partial class HiveStreamReader
{
  public short[] ReadInt16Array() => this.ReadArray<short>(0xE0, 2);
  public ushort[] ReadUInt16Array() => this.ReadArray<ushort>(0xE1, 2);
  public int[] ReadInt32Array() => this.ReadArray<int>(0xE2, 4);
  public uint[] ReadUInt32Array() => this.ReadArray<uint>(0xE3, 4);
  public long[] ReadInt64Array() => this.ReadArray<long>(0xE4, 8);
  public ulong[] ReadUInt64Array() => this.ReadArray<ulong>(0xE5, 8);
  public float[] ReadSingleArray() => this.ReadArray<float>(0xE6, 4);
  public double[] ReadDoubleArray() => this.ReadArray<double>(0xE7, 8);
}
