using System;
using System.Buffers;
using System.IO;
using System.Text;
using ZstdSharp;

/// <summary>
/// Writes values into the open file in the encoding that DataReader reads: header, flag, jump
/// table, annotation index and annotation blocks, and the descriptor blocks' Write methods.
/// </summary>
internal sealed class AnnotationWriter : IDisposable
{
    private static readonly IntegerCodec codec6 = new IntegerCodec(6, false);
    private static readonly IntegerCodec codec12 = new IntegerCodec(12, false);
    private readonly Stream stream;
    private Compressor compressor;

    public AnnotationWriter(Stream stream)
    {
        this.stream = stream;
    }

    internal Stream GetStream() => stream;

    internal long GetLength() => stream.Length;

    internal long GetPosition() => stream.Position;

    internal void Seek(long position) => stream.Seek(position, SeekOrigin.Begin);

    internal void Flush() => stream.Flush();

    private Compressor GetCompressor() => compressor ??= new Compressor();

    /// <summary>Returns the Zstd frame of the data, as IndexEntry2.ReadSegment reads it.</summary>
    internal byte[] Compress(byte[] data) => GetCompressor().Wrap(data).ToArray();

    /// <summary>Writes the compressed data at the position and returns its length.</summary>
    internal int CompressAt(byte[] data, long position)
    {
        byte[] encoded = Compress(data);
        Seek(position);
        stream.Write(encoded, 0, encoded.Length);
        return encoded.Length;
    }

    /// <summary>
    /// Writes a version 2 annotated block header and the raw contents at the position; the file
    /// ends right after them.
    /// </summary>
    internal void WriteAnnotatedBlock(byte[] contents, long position)
    {
        Seek(position);
        Write(BlockMarker.BeginOfAnnotatedBlock);
        Write(string.Empty);
        Write(string.Empty);
        Write((long)contents.Length);
        Write(false);
        Write(BlockMarker.EndOfAnnotatedBlock);
        stream.Write(contents, 0, contents.Length);
        stream.SetLength(stream.Position);
    }

    /// <summary>
    /// Moves everything from begin to the end of the file so that it starts at end; a move
    /// towards the start shortens the file by the distance.
    /// </summary>
    internal void MoveBlock(long begin, long end)
    {
        int count = (int)(stream.Length - begin);
        byte[] tail = new byte[count];
        Seek(begin);
        stream.ReadExactly(tail, 0, count);
        Seek(end);
        stream.Write(tail, 0, count);
        if (end < begin)
        {
            stream.SetLength(end + count);
        }
    }

    public void WriteBlockKind(HiveBlockKind value) => Write(value);

    public void Write(HiveBlockKind value) => WriteCode((uint)value, 0x80);

    public void Write(BlockMarker value) => WriteCode((uint)value, 0x80);

    public void Write(UInt12 value) => WriteCode(value.GetValue(), 0x90);

    private void WriteCode(uint value, byte prefix)
    {
        byte[] bytes = codec12.Encode(value, 4, 2);
        bytes[0] |= prefix;
        stream.Write(bytes, 0, 2);
    }

    public void Write(FixedUInt value) => stream.WriteByte(codec6.Encode(value.GetValue(), 2, 1)[0]);

    public void Write(bool value) => stream.WriteByte(value ? (byte)0x3f : (byte)0x3e);

    public void Write(short value) => WriteTyped(0xc0, BitConverter.GetBytes(value));

    public void Write(ushort value) => WriteTyped(0xc1, BitConverter.GetBytes(value));

    public void Write(int value) => WriteTyped(0xc2, BitConverter.GetBytes(value));

    public void Write(uint value) => WriteTyped(0xc3, BitConverter.GetBytes(value));

    public void Write(long value) => WriteTyped(0xc4, BitConverter.GetBytes(value));

    public void Write(ulong value) => WriteTyped(0xc5, BitConverter.GetBytes(value));

    public void Write(float value) => WriteTyped(0xc6, BitConverter.GetBytes(value));

    public void Write(double value) => WriteTyped(0xc7, BitConverter.GetBytes(value));

    public void Write(DateTime value) => WriteTyped(0xd3, BitConverter.GetBytes(value.ToBinary()));

    /// <summary>Writes the bytes as they are, with no type byte or length.</summary>
    public void Write(byte[] value) => stream.Write(value, 0, value.Length);

    /// <summary>
    /// Short ASCII text takes one header byte; other text is UTF-8 after 0xc9 and a 16-bit
    /// length, or 0xcb and a 32-bit length.
    /// </summary>
    public void Write(string value)
    {
        value ??= string.Empty;
        byte[] bytes = Encoding.UTF8.GetBytes(value);
        if (bytes.Length < 64 && bytes.Length == value.Length)
        {
            stream.WriteByte((byte)(0x40 | bytes.Length));
        }
        else if (bytes.Length <= ushort.MaxValue)
        {
            WriteTyped(0xc9, BitConverter.GetBytes((ushort)bytes.Length));
        }
        else
        {
            WriteTyped(0xcb, BitConverter.GetBytes(bytes.Length));
        }
        Write(bytes);
    }

    public void Write(short[] value) => WriteArray(0xe0, value, 2);

    public void Write(ushort[] value) => WriteArray(0xe1, value, 2);

    public void Write(int[] value) => WriteArray(0xe2, value, 4);

    public void Write(uint[] value) => WriteArray(0xe3, value, 4);

    public void Write(long[] value) => WriteArray(0xe4, value, 8);

    public void Write(ulong[] value) => WriteArray(0xe5, value, 8);

    public void Write(double[] value) => WriteArray(0xe7, value, 8);

    public void WriteSingleArray(float[] value) => WriteArray(0xe6, value, 4);

    /// <summary>A version 3 array: its type byte, one chunk, the chunk's byte length and data.</summary>
    private void WriteArray(byte type, Array value, int size)
    {
        byte[] bytes = new byte[value.Length * size];
        Buffer.BlockCopy(value, 0, bytes, 0, bytes.Length);
        stream.WriteByte(type);
        Write(new FixedUInt(1));
        Write(bytes.Length);
        Write(bytes);
    }

    private void WriteTyped(byte type, byte[] bytes)
    {
        stream.WriteByte(type);
        Write(bytes);
    }

    public void Dispose()
    {
        stream.Flush();
        compressor?.Dispose();
    }
}
