/*
 * Decodes a tagged binary format, in which each item's first byte gives its type and width, from a
 * byte array, stream or file, including chromatogram and spectrum blocks that are often
 * Zstandard-compressed. All reads share one buffer and a position index: streams under 2 MiB are
 * loaded whole, and larger ones are read through a window that EnsureBuffered and Seek reload at
 * the current absolute offset. Most Read methods peek the tag and call a Try method that takes any
 * byte array and a ref offset, so decompressed blocks are parsed the same way as the file.
 * SetFormatVersion must be called before any array, chromatogram or spectrum read.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Telrarel.Hive.Exceptions;
using Telrarel.Hive.Internal;
using ZstdSharp;
using ChromatogramPoint = Telrarel.Hive.DataAccess.Quan.ChromatogramPoint;
using SpectrumPoint = Telrarel.Hive.DataAccess.Qual.SpectrumPoint;

internal sealed partial class HiveStreamReader : IDisposable
{
  /// <summary>
  /// Disposed by DisposeCore only when ownsStream is set. The byte-array and path constructors set
  /// it; the Stream constructor does not.
  /// </summary>
  private Stream stream;
  /// <summary>
  /// The current bytes, rented from ArrayPool.Shared except while a decompressed copy is active.
  /// Rent can return an array longer than requested, and every bound in this class uses
  /// buffer.Length, not bufferSize.
  /// </summary>
  private byte[] buffer;
  /// <summary>
  /// Holds the file buffer while PushDecompressedBuffer has a decompressed array in place, and
  /// PopBuffer puts it back. Only one level is kept, so a second push before a pop replaces what
  /// was saved.
  /// </summary>
  private byte[] savedBuffer;
  private int bufferSize;
  /// <summary>
  /// The size Seek last passed to ArrayPool. It starts at 0, so the first window reload always
  /// rents, and later reloads rent again only when the requested size changes.
  /// </summary>
  private int lastBlockSize;
  /// <summary>
  /// Index of the next byte inside buffer. The absolute stream offset is bufferOffset plus this
  /// value.
  /// </summary>
  private int position;
  /// <summary>
  /// Stream offset that buffer[0] was read from. It stays 0 in whole-file mode and changes only in
  /// Seek and RefillBuffer.
  /// </summary>
  private long bufferOffset;
  /// <summary>
  /// The position to resume at after PopBuffer. It already points past the compressed bytes that
  /// were pushed.
  /// </summary>
  private long savedPosition;
  /// <summary>
  /// While this is true, EnsureBuffered does nothing and ReturnBuffer leaves the buffer alone,
  /// because the decompressed array is a plain allocation and not a pool rental.
  /// </summary>
  private bool isDecompressed;
  private bool ownsStream;
  /// <summary>
  /// True when the whole stream is held in buffer. Positions are then absolute, and EnsureBuffered
  /// never reloads.
  /// </summary>
  private bool inMemory;
  /// <summary>
  /// Null until SetFormatVersion is called. The array, chromatogram and spectrum readers read its
  /// Major number and accept only 2 or 3.
  /// </summary>
  private System.Version formatVersion;
  /// <summary>
  /// Created on first use by GetDecompressor and reused for every block after that.
  /// </summary>
  private Decompressor decompressor;
  private bool isReadOnly;
  private bool disposed;
  /// <summary>
  /// Unsigned 6-bit field starting at bit 2 of one byte, which is the byte's low six bits. Example:
  /// tag 0x25 decodes to 37, and the short-string tag 0x45 decodes to length 5.
  /// </summary>
  protected BitCodec varIntReader = new BitCodec(6, false);
  /// <summary>
  /// Unsigned 11-bit field starting at bit 5 of two bytes: the tag's low three bits, then all of
  /// the second byte. Example: 0xA9 0x05 gives (1 &lt;&lt; 8) + 5 = 261. Bit 0x08 of the tag is
  /// left over for the UTF-8 flag.
  /// </summary>
  protected BitCodec stringPrefixReader = new BitCodec(11, false);
  /// <summary>
  /// Unsigned 12-bit field starting at bit 4 of two bytes: the tag's low nibble, then the next
  /// byte. Example: 0x81 0x23 decodes to 0x123 = 291. Symbols, block markers and fixed unsigned
  /// values all use it.
  /// </summary>
  protected BitCodec fixedReader = new BitCodec(12, false);
  /// <summary>
  /// Unsigned 18-bit field starting at bit 6 of three bytes. The tag's low two bits are the top of
  /// the value, so a chunk length can be at most 262143 bytes. Example: 0x81 0x00 0x10 gives 65536
  /// + 16 = 65552.
  /// </summary>
  protected BitCodec lengthReader = new BitCodec(18, false);
  /// <summary>
  /// Default window size for Seek and RefillBuffer in windowed mode. A positive cacheSize passed to
  /// the path constructor sets only the first window.
  /// </summary>
  private int blockSize = 1024;
  /// <summary>
  /// 2 MiB. A stream shorter than this is read whole into one buffer; a stream of this length or
  /// longer is read in windows.
  /// </summary>
  private int largeFileThreshold = 2097152;

  /// <summary>
  /// Wraps the array in a non-writable MemoryStream that this reader owns, and copies all of it
  /// into a pooled buffer, so reading starts in whole-file mode.
  /// </summary>
  public HiveStreamReader(byte[] data)
  {
    this.inMemory = true;
    this.stream = new MemoryStream(data, false);
    this.ownsStream = true;
    this.bufferSize = data.Length;
    this.buffer = ArrayPool<byte>.Shared.Rent(this.bufferSize);
    // The read asks for the whole rented length, but the stream supplies at most data.Length
    // bytes. Any extra length from Rent keeps whatever the pool array held.
    this.stream.Read(this.buffer, 0, this.buffer.Length);
    this.position = 0;
    this.SetReadOnly(true);
  }

  /// <summary>
  /// Uses the caller's stream without owning it, so Dispose leaves it open. The reader is read-only
  /// exactly when the stream cannot be written.
  /// </summary>
  public HiveStreamReader(Stream source)
  {
    this.stream = source;
    this.SetReadOnly(!source.CanWrite);
    // The length is read once here to choose between whole-file and windowed reading. Only
    // RefillBuffer notices if the stream grows later.
    this.inMemory = source.Length < this.GetLargeFileThreshold();
    if (this.inMemory)
    {
      this.bufferSize = (int) source.Length;
    }
    else
    {
      this.bufferSize = this.GetBlockSize();
    }
    this.buffer = ArrayPool<byte>.Shared.Rent(this.bufferSize);
    source.Read(this.buffer, 0, this.buffer.Length);
    this.position = 0;
  }

  /// <summary>
  /// First tries to open the file for reading and writing while letting other processes read. If
  /// that throws for any reason, it reopens the file read-only while letting others write, and
  /// marks the reader read-only. If the first open succeeds, isReadOnly stays false.
  /// </summary>
  public HiveStreamReader(string path, int cacheSize = 0)
  {
    try
    {
      // A FileStream buffer size of 1 turns off FileStream's own buffering, so reads are served
      // only by this class's buffer.
      this.stream = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.Read, 1);
    }
    catch
    {
      this.SetReadOnly(true);
      this.stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
    }
    this.inMemory = this.stream.Length < this.GetLargeFileThreshold();
    if (this.inMemory)
    {
      this.bufferSize = (int) this.stream.Length;
    }
    else if (cacheSize > 0)
    {
      this.bufferSize = cacheSize;
    }
    else
    {
      this.bufferSize = this.GetBlockSize();
    }
    this.buffer = ArrayPool<byte>.Shared.Rent(this.bufferSize);
    this.stream.Read(this.buffer, 0, this.buffer.Length);
    this.position = 0;
    this.ownsStream = true;
  }

  private int GetBlockSize() => this.blockSize;

  private void StoreBlockSize(int size) => this.blockSize = size;

  private int GetLargeFileThreshold() => this.largeFileThreshold;

  private void SetLargeFileThreshold(int size) => this.largeFileThreshold = size;

  internal Stream GetStream() => this.stream;

  /// <summary>
  /// Offset in the stream of the next byte. While a decompressed buffer is pushed, position counts
  /// inside that array, so this sum does not map to the stream.
  /// </summary>
  internal long GetAbsolutePosition() => this.bufferOffset + this.position;

  internal void SetBlockSize(int size) => this.StoreBlockSize(size);

  public System.Version GetFormatVersion() => this.formatVersion;

  public void SetFormatVersion(System.Version version) => this.formatVersion = version;

  private Decompressor GetDecompressor() => this.decompressor ?? (this.decompressor = new Decompressor());

  /// <summary>
  /// Returns 0 when there is no stream, not an exception.
  /// </summary>
  public long GetLength() => this.stream == null ? 0L : this.stream.Length;

  public bool IsReadOnly() => this.isReadOnly;

  private void SetReadOnly(bool value) => this.isReadOnly = value;

  /// <summary>
  /// Moves the read position to an absolute offset. An offset below 0, or at or past the stream
  /// end, is ignored without an error. With size 0 the current window is reused if more than 20
  /// bytes follow the offset inside it; otherwise blockSize bytes are loaded. A positive size
  /// always reloads a window of that size starting at the offset.
  /// </summary>
  public void Seek(long offset, int size)
  {
    if (offset < 0L || offset >= this.stream.Length)
      return;
    if (this.inMemory)
    {
      // In whole-file mode the offset is used directly as an index into buffer.
      this.position = (int) offset;
    }
    else
    {
      // Example: a 1024-byte window at 4096 serves Seek(5000, 0) with position 904. Seek(5100, 0)
      // reloads, because 5100 + 20 = 5120 is not below the window end of 5120.
      if (size == 0 && this.bufferOffset <= offset && offset + 20L < this.bufferOffset + this.buffer.Length)
      {
        this.position = (int) (offset - this.bufferOffset);
      }
      else
      {
        if (size == 0)
          size = this.GetBlockSize();
        // The old window goes back to the pool before a different size is rented. With an
        // unchanged size, the same array is overwritten in place.
        if (size != this.lastBlockSize)
        {
          this.ReturnBuffer();
          this.buffer = ArrayPool<byte>.Shared.Rent(size);
          this.lastBlockSize = size;
        }
        this.stream.Position = offset;
        this.bufferOffset = offset;
        // Near the end of the file Read can return fewer bytes than the window holds. The rest of
        // the window keeps its earlier contents.
        this.stream.Read(this.buffer, 0, this.buffer.Length);
        this.position = 0;
      }
    }
  }

  /// <summary>
  /// Gives the window back to ArrayPool unless a decompressed array is current, since that array
  /// was not rented.
  /// </summary>
  internal void ReturnBuffer()
  {
    if (this.buffer == null || this.isDecompressed)
      return;
    ArrayPool<byte>.Shared.Return(this.buffer);
  }

  /// <summary>
  /// In windowed mode, makes sure count bytes from position lie inside buffer. If they do not, it
  /// reloads a window that starts at the current absolute offset and is the larger of the current
  /// window size and count. Example: with a 1024-byte window, position 1020 and count 9, it reloads
  /// from bufferOffset + 1020 with size 1024 and resets position to 0. In whole-file or
  /// decompressed mode it checks nothing.
  /// </summary>
  private void EnsureBuffered(int count)
  {
    if (this.inMemory || this.isDecompressed)
      return;
    if (this.buffer.Length < this.position + count)
      this.Seek(this.GetAbsolutePosition(), Math.Max(this.buffer.Length, count));
  }

  /// <summary>
  /// Reloads the buffer from the stream and resets position to 0. In whole-file mode it first
  /// checks whether the stream has outgrown the buffer. If so and the stream is still under the
  /// threshold, a buffer of the new length is rented and the read restarts at 0; otherwise the
  /// reader switches to windowed mode with blockSize. If the buffer is still big enough, the stream
  /// is rewound to 0 and read again.
  /// </summary>
  public void RefillBuffer()
  {
    if (this.inMemory)
    {
      if (this.buffer.Length < this.stream.Length)
      {
        this.inMemory = this.stream.Length < this.GetLargeFileThreshold();
        if (this.inMemory)
        {
          this.bufferSize = (int) this.stream.Length;
          this.stream.Position = 0L;
        }
        else
        {
          this.bufferSize = this.GetBlockSize();
        }
        this.ReturnBuffer();
        this.buffer = ArrayPool<byte>.Shared.Rent(this.bufferSize);
      }
      else
        this.stream.Position = 0L;
    }
    // bufferOffset is taken from the stream before the read so GetAbsolutePosition stays right. In
    // windowed mode the stream sits just after the previous read, so each call loads the next
    // block in order.
    this.bufferOffset = this.stream.Position;
    this.stream.Read(this.buffer, 0, this.buffer.Length);
    this.position = 0;
  }

  /// <summary>
  /// With advance false this only peeks at the byte. The tag checks in this class peek first and
  /// let the matching Read method consume the byte.
  /// </summary>
  internal byte ReadByte(bool advance)
  {
    this.EnsureBuffered(1);
    return advance ? this.buffer[this.position++] : this.buffer[this.position];
  }

  /// <summary>
  /// The same as ReadByte but without EnsureBuffered, so the caller must already know the byte is
  /// inside the window.
  /// </summary>
  internal byte ReadRawByte(bool advance) => advance ? this.buffer[this.position++] : this.buffer[this.position];

  /// <summary>
  /// Checks that count bytes remain before buffering them: in the buffer for whole-file or
  /// decompressed mode, otherwise in the stream. A negative or oversized length from corrupt data
  /// therefore raises a HiveException, not an out-of-range copy.
  /// </summary>
  internal byte[] ReadBytes(int count, bool advance)
  {
    this.EnsureAvailable(count);
    this.EnsureBuffered(count);
    return this.CopyBytes(count, advance);
  }

  /// <summary>
  /// Copies from the window with no bounds or buffering check of its own, so callers run
  /// EnsureBuffered or ReadBytes first. The result is always a new array of length count.
  /// </summary>
  internal byte[] CopyBytes(int count, bool advance)
  {
    byte[] result = new byte[count];
    Buffer.BlockCopy(this.buffer, this.position, result, 0, count);
    if (advance)
      this.position += count;
    return result;
  }

  /// <summary>
  /// Array-and-offset form used by the Try methods. They work the same on the window, by passing
  /// ref position, and on decompressed block arrays.
  /// </summary>
  internal byte[] CopyBytes(byte[] data, ref int offset, int count, bool advance)
  {
    byte[] result = new byte[count];
    Buffer.BlockCopy(data, offset, result, 0, count);
    if (advance)
      offset += count;
    return result;
  }

  /// <summary>
  /// Fills a primitive array with raw bytes through Buffer.BlockCopy, so multi-byte values keep the
  /// platform's byte order, as BitConverter does elsewhere in this class. byteCount counts bytes,
  /// not elements.
  /// </summary>
  private void ReadInto(Array target, int byteCount)
  {
    this.EnsureBuffered(byteCount);
    Buffer.BlockCopy(this.buffer, this.position, target, 0, byteCount);
    this.position += byteCount;
  }

  /// <summary>
  /// Block-array form of ReadInto. It does no bounds check, so the decoders check the length before
  /// calling it.
  /// </summary>
  private void CopyInto(byte[] data, Array target, ref int offset, int byteCount)
  {
    Buffer.BlockCopy(data, offset, target, 0, byteCount);
    offset += byteCount;
  }

  /// <summary>
  /// In whole-file or decompressed mode the limit is the bytes left in the buffer; otherwise it is
  /// the bytes left in the stream, because a window holds only part of the file. Negative counts
  /// are rejected as well, which catches lengths read from corrupt data.
  /// </summary>
  private void EnsureAvailable(long byteCount)
  {
    long available = this.inMemory || this.isDecompressed ? this.buffer.Length - (long) this.position : this.stream.Length - this.GetAbsolutePosition();
    if (byteCount < 0L || byteCount > available)
      throw new HiveException(StringDecoder.Lookup(-1765054644));
  }

  /// <summary>
  /// The product is computed as a long so a huge count cannot wrap around. Example: 600,000,000
  /// values of 8 bytes come to 4.8e9 bytes, which fails here instead of overflowing int to a small
  /// number.
  /// </summary>
  private void CheckCount(byte[] data, int offset, int count, int elementSize)
  {
    if (count < 0 || (long) count * elementSize > data.Length - (long) offset)
      throw new HiveException(StringDecoder.Lookup(-1765054644));
  }

  /// <summary>
  /// Reads a tagged Int32 length and that many compressed bytes, decompresses them into a new
  /// array, and makes that array the buffer at position 0. The file buffer and the position just
  /// past the compressed bytes are saved, so PopBuffer must be called before the file can be read
  /// again.
  /// </summary>
  internal void PushDecompressedBuffer()
  {
    int compressedLength = this.ReadInt32();
    byte[] compressed = this.ReadBytes(compressedLength, true);
    Span<byte> span = this.GetDecompressor().Unwrap((ReadOnlySpan<byte>) compressed);
    this.savedBuffer = this.buffer;
    this.buffer = span.ToArray();
    this.savedPosition = this.position;
    this.position = 0;
    this.isDecompressed = true;
  }

  /// <summary>
  /// Restores the saved buffer and position. bufferOffset was never changed, so absolute positions
  /// are correct again.
  /// </summary>
  internal void PopBuffer()
  {
    this.buffer = this.savedBuffer;
    this.savedBuffer = null;
    this.position = (int) this.savedPosition;
    this.isDecompressed = false;
  }

  /// <summary>
  /// Reads a tagged Int32 length and the compressed bytes, then decompresses them into an array
  /// rented from ArrayPool, sized from the frame header. Ownership passes to the caller, which must
  /// return the array to the pool; the decoders below do this in finally. The array can be longer
  /// than the decompressed data, so data.Length in the callers is the rented length.
  /// </summary>
  private byte[] ReadCompressedBlock()
  {
    int compressedLength = this.ReadInt32();
    this.EnsureAvailable(compressedLength);
    this.EnsureBuffered(compressedLength);
    byte[] decompressed = null;
    // The compressed copy is rented as well and is always returned in finally. Only the exact
    // compressedLength bytes are wrapped in the span.
    byte[] compressed = ArrayPool<byte>.Shared.Rent(compressedLength);
    try
    {
      Buffer.BlockCopy(this.buffer, this.position, compressed, 0, compressedLength);
      this.position += compressedLength;
      ReadOnlySpan<byte> source = new ReadOnlySpan<byte>(compressed, 0, compressedLength);
      // The size comes from the content size recorded in the frame header, before any
      // decompression is done.
      ulong decompressedLength = Decompressor.GetDecompressedSize(source);
      // A size above int.MaxValue cannot be rented as one array, so it is reported as a format
      // error.
      if (decompressedLength > int.MaxValue)
        throw new HiveException(StringDecoder.Lookup(-1765054644));
      decompressed = ArrayPool<byte>.Shared.Rent((int) decompressedLength);
      Span<byte> target = new Span<byte>(decompressed, 0, (int) decompressedLength);
      this.GetDecompressor().Unwrap(source, target);
      return decompressed;
    }
    catch
    {
      // On any failure the output array goes back to the pool before the exception is rethrown, so
      // a caller never receives a returned array.
      if (decompressed != null)
        ArrayPool<byte>.Shared.Return(decompressed);
      throw;
    }
    finally
    {
      ArrayPool<byte>.Shared.Return(compressed);
    }
  }

  /// <summary>
  /// Unlike ReadCompressedBlock, both overloads return a new array that does not go back to the
  /// pool.
  /// </summary>
  internal byte[] DecompressBytes(int count)
  {
    byte[] compressed = this.ReadBytes(count, true);
    return this.GetDecompressor().Unwrap((ReadOnlySpan<byte>) compressed).ToArray();
  }

  internal byte[] DecompressBytes(byte[] data) => this.GetDecompressor().Unwrap((ReadOnlySpan<byte>) data).ToArray();

  /// <summary>
  /// Only peeks. Returns true when the next byte's high nibble is 0x8, the tag range used by
  /// symbols and block markers.
  /// </summary>
  public bool IsMapHeader()
  {
    this.EnsureBuffered(1);
    return (this.ReadByte(false) & 240) == 128;
  }

  public bool HasMapHeader() => this.IsMapHeader();

  /// <summary>
  /// 0x3D is the null tag from the 0x38-0x3F group, which ReadTypedValue also reads as null. The
  /// byte is consumed only when it matches.
  /// </summary>
  public bool TryReadNull()
  {
    this.EnsureBuffered(1);
    if (this.ReadByte(false) == 61)
    {
      ++this.position;
      return true;
    }
    return false;
  }

  /// <summary>
  /// The error position is 2 bytes back, at the start of the two-byte marker just read.
  /// </summary>
  public void ExpectBlockMarker(FormatSymbols expected)
  {
    FormatSymbols actual = this.ReadBlockMarker();
    if (actual != expected)
      throw new HiveException(string.Format(StringDecoder.Lookup(-1765058254), expected, actual, this.GetAbsolutePosition() - 2L));
  }

  public void ExpectSymbol(HiveSymbols expected)
  {
    HiveSymbols actual = this.ReadSymbols();
    if (actual != expected)
      throw new HiveException(string.Format(StringDecoder.Lookup(-1765058050), expected, actual, this.GetAbsolutePosition() - 2L));
  }

  /// <summary>
  /// Scans forward one byte at a time. A byte equal to exactly 0x80 is read as a two-byte marker:
  /// if it is the wanted one, the position stays just after it; otherwise the scan goes on after
  /// those two bytes. Markers whose first byte is 0x81-0x8F, values of 256 and up, are passed over
  /// as data. The loop stops only when the marker is found.
  /// </summary>
  public void SkipUntilBlock(FormatSymbols marker)
  {
    while (true)
    {
      if (this.ReadByte(false) == 128)
      {
        if (this.ReadBlockMarker() != marker)
          continue;
        return;
      }
      this.ReadRawByte(true);
    }
  }

  /// <summary>
  /// Consumes a whole annotated block and drops its contents. The order is begin marker, two
  /// strings, an Int64, a bool, end marker; any other layout throws from the matching Read call.
  /// </summary>
  public void ReadAnnotatedBlock()
  {
    this.ExpectBlockMarker(FormatSymbols.BeginOfAnnotatedBlock);
    this.ReadString();
    this.ReadString();
    this.ReadInt64();
    this.ReadBool();
    this.ExpectBlockMarker(FormatSymbols.EndOfAnnotatedBlock);
  }

  /// <summary>
  /// Moves forward one byte at a time until the next sequence.Length bytes match, then leaves the
  /// position just after the match. In windowed mode EnsureBuffered reloads whenever the compared
  /// bytes would run past the window.
  /// </summary>
  public void SkipUntilSequence(byte[] sequence)
  {
    bool found = false;
    while (!found)
    {
      this.EnsureBuffered(sequence.Length);
      found = true;
      for (int index = 0; index < sequence.Length; ++index)
      {
        if (this.buffer[this.position + index] != sequence[index])
        {
          found = false;
          break;
        }
      }
      if (!found)
        ++this.position;
    }
    this.position += sequence.Length;
  }

  /// <summary>
  /// A count of 0 returns at once. Otherwise the bytes are buffered before the position moves,
  /// which in windowed mode can reload a window of at least count bytes.
  /// </summary>
  public void SkipBytes(int count)
  {
    if (count == 0)
      return;
    this.EnsureBuffered(count);
    this.position += count;
  }

  /// <summary>
  /// True for tags 0x00-0x37, the one-byte unsigned values 0 to 55. The 0x38-0x3F group holds NaN,
  /// null and the booleans. Example: 0x25 gives true, 0x3F gives false.
  /// </summary>
  public bool IsPositiveFixInt()
  {
    byte value = this.ReadByte(false);
    return (value & 192) == 0 && (value & 248) != 56;
  }

  /// <summary>
  /// Writes each byte's decimal value on its own line and moves past it.
  /// </summary>
  public void PrintBytes(int count)
  {
    for (int index = 0; index < count; ++index)
      Console.WriteLine((int) this.ReadByte(true));
  }

  /// <summary>
  /// Both bytes are buffered first because a marker is always two bytes long; the Try method then
  /// decodes its 12-bit value.
  /// </summary>
  public FormatSymbols ReadBlockMarker()
  {
    this.EnsureBuffered(2);
    FormatSymbols result;
    if (this.TryReadBlockMarker(this.buffer, ref this.position, out result))
      return result;
    throw new HiveException(string.Format(StringDecoder.Lookup(-1765058115), this.GetAbsolutePosition()));
  }

  /// <summary>
  /// A marker is any two bytes whose first byte has high nibble 0x8, and its value is the low 12
  /// bits. Example: 0x80 0x2A gives 42. On a mismatch nothing is consumed and None is returned.
  /// </summary>
  public bool TryReadBlockMarker(byte[] data, ref int offset, out FormatSymbols result)
  {
    if ((data[offset] & 240) == 128)
    {
      result = (FormatSymbols) this.fixedReader.DecodeUInt32(this.CopyBytes(data, ref offset, 2, true), 4);
      return true;
    }
    result = FormatSymbols.None;
    return false;
  }

  public HiveSymbols ReadSymbols()
  {
    this.EnsureBuffered(2);
    HiveSymbols result;
    if (this.TryReadSymbols(this.buffer, ref this.position, out result))
      return result;
    throw new HiveException(string.Format(StringDecoder.Lookup(-1765057930), this.GetAbsolutePosition()));
  }

  /// <summary>
  /// Uses the same two-byte layout as block markers but casts to HiveSymbols. Both enums share the
  /// 0x80-0x8F tag range, so the caller's context decides which one is meant.
  /// </summary>
  public bool TryReadSymbols(byte[] data, ref int offset, out HiveSymbols result)
  {
    if ((data[offset] & 240) == 128)
    {
      result = (HiveSymbols) this.fixedReader.DecodeUInt32(this.CopyBytes(data, ref offset, 2, true), 4);
      return true;
    }
    result = HiveSymbols.None;
    return false;
  }

  public bool ReadBool()
  {
    this.EnsureBuffered(1);
    bool result;
    if (this.TryReadBool(this.buffer, ref this.position, out result))
      return result;
    throw new HiveException(string.Format(StringDecoder.Lookup(-1765057982), this.GetAbsolutePosition()));
  }

  /// <summary>
  /// Booleans are 0x3F for true and 0x3E for false. The offset moves past any byte in 0x38-0x3F
  /// before the low bits are checked, so 0x3C or 0x3D is consumed even though false is returned.
  /// </summary>
  public bool TryReadBool(byte[] data, ref int offset, out bool result)
  {
    byte value = data[offset];
    if ((value & 248) == 56)
    {
      ++offset;
      int flag = value & 7;
      if (flag == 7)
      {
        result = true;
        return true;
      }
      if (flag == 6)
      {
        result = false;
        return true;
      }
    }
    result = false;
    return false;
  }

  public uint ReadSmallUInt()
  {
    this.EnsureBuffered(1);
    uint result;
    if (this.TryReadSmallUInt(this.buffer, ref this.position, out result))
      return result;
    throw new HiveException(string.Format(StringDecoder.Lookup(-1765058030), this.GetAbsolutePosition()));
  }

  /// <summary>
  /// Accepts any byte from 0x00 to 0x3F and returns its low six bits, 0 to 63. It does not treat
  /// 0x38-0x3F separately, so 0x3F reads as 63 here. Counts, modes and digit counts in the blocks
  /// use it.
  /// </summary>
  public bool TryReadSmallUInt(byte[] data, ref int offset, out uint result)
  {
    byte value = data[offset];
    if ((value & 192) == 0)
    {
      ++offset;
      result = this.varIntReader.DecodeUInt32(value, 2);
      return true;
    }
    result = 0U;
    return false;
  }

  public uint ReadFixedUInt()
  {
    this.EnsureBuffered(2);
    uint result;
    if (this.TryReadFixedUInt(this.buffer, ref this.position, out result))
      return result;
    throw new HiveException(string.Format(StringDecoder.Lookup(-1765057823), this.GetAbsolutePosition()));
  }

  /// <summary>
  /// Matches any first byte that has both 0x80 and 0x10 set, such as 0x9A, and decodes the 12-bit
  /// value from two bytes. Example: 0x9A 0x10 gives 0xA10 = 2576.
  /// </summary>
  public bool TryReadFixedUInt(byte[] data, ref int offset, out uint result)
  {
    if ((data[offset] & 144) == 144)
    {
      result = this.fixedReader.DecodeUInt32(this.CopyBytes(data, ref offset, 2, true), 4);
      return true;
    }
    result = 0U;
    return false;
  }

  public short ReadInt16()
  {
    this.EnsureBuffered(3);
    short result;
    if (this.TryReadInt16(this.buffer, ref this.position, out result))
      return result;
    throw new HiveException(string.Format(StringDecoder.Lookup(-1765057872), this.GetAbsolutePosition()));
  }

  /// <summary>
  /// Fixed-width tags: 0xC0 Int16, 0xC1 UInt16, 0xC2 Int32, 0xC3 UInt32, 0xC4 Int64, 0xC5 UInt64,
  /// 0xC6 Single, 0xC7 Double, 0xD3 DateTime. Each tag is followed by the value's bytes in
  /// BitConverter order, so the Read methods buffer 3, 5 or 9 bytes.
  /// </summary>
  public bool TryReadInt16(byte[] data, ref int offset, out short result)
  {
    if (data[offset] == 192)
    {
      ++offset;
      result = BitConverter.ToInt16(this.CopyBytes(data, ref offset, 2, true), 0);
      return true;
    }
    result = 0;
    return false;
  }

  public ushort ReadUInt16()
  {
    this.EnsureBuffered(3);
    ushort result;
    if (this.TryReadUInt16(this.buffer, ref this.position, out result))
      return result;
    throw new HiveException(string.Format(StringDecoder.Lookup(-1765057918), this.GetAbsolutePosition()));
  }

  public bool TryReadUInt16(byte[] data, ref int offset, out ushort result)
  {
    if (data[offset] == 193)
    {
      ++offset;
      result = BitConverter.ToUInt16(this.CopyBytes(data, ref offset, 2, true), 0);
      return true;
    }
    result = 0;
    return false;
  }

  /// <summary>
  /// Also reads every length and count prefix in this class, so those prefixes must carry the 0xC2
  /// tag.
  /// </summary>
  public int ReadInt32()
  {
    this.EnsureBuffered(5);
    int result;
    if (this.TryReadInt32(this.buffer, ref this.position, out result))
      return result;
    throw new HiveException(string.Format(StringDecoder.Lookup(-1765057709), this.GetAbsolutePosition()));
  }

  public bool TryReadInt32(byte[] data, ref int offset, out int result)
  {
    if (data[offset] == 194)
    {
      ++offset;
      result = BitConverter.ToInt32(this.CopyBytes(data, ref offset, 4, true), 0);
      return true;
    }
    result = 0;
    return false;
  }

  public uint ReadUInt32()
  {
    this.EnsureBuffered(5);
    uint result;
    if (this.TryReadUInt32(this.buffer, ref this.position, out result))
      return result;
    throw new HiveException(string.Format(StringDecoder.Lookup(-1765057755), this.GetAbsolutePosition()));
  }

  public bool TryReadUInt32(byte[] data, ref int offset, out uint result)
  {
    if (data[offset] == 195)
    {
      ++offset;
      result = BitConverter.ToUInt32(this.CopyBytes(data, ref offset, 4, true), 0);
      return true;
    }
    result = 0U;
    return false;
  }

  /// <summary>
  /// Accepts either a UInt16 body (0xC1) or a UInt32 body (0xC3) and widens both to uint. Five
  /// bytes cover the larger form.
  /// </summary>
  public uint ReadVarUInt32()
  {
    this.EnsureBuffered(5);
    uint result;
    if (this.TryReadVarUInt32(this.buffer, ref this.position, out result))
      return result;
    throw new HiveException(string.Format(StringDecoder.Lookup(-1765057546), this.GetAbsolutePosition()));
  }

  public bool TryReadVarUInt32(byte[] data, ref int offset, out uint result)
  {
    byte value = data[offset];
    if (value == 193)
    {
      ++offset;
      result = BitConverter.ToUInt16(this.CopyBytes(data, ref offset, 2, true), 0);
      return true;
    }
    if (value == 195)
    {
      ++offset;
      // This buffers the window, not data. When called from ReadVarUInt32, the five bytes are
      // already in place.
      this.EnsureBuffered(4);
      result = BitConverter.ToUInt32(this.CopyBytes(data, ref offset, 4, true), 0);
      return true;
    }
    result = 0U;
    return false;
  }

  public long ReadInt64()
  {
    this.EnsureBuffered(9);
    long result;
    if (this.TryReadInt64(this.buffer, ref this.position, out result))
      return result;
    throw new HiveException(string.Format(StringDecoder.Lookup(-1765057600), this.GetAbsolutePosition()));
  }

  public bool TryReadInt64(byte[] data, ref int offset, out long result)
  {
    if (data[offset] == 196)
    {
      ++offset;
      result = BitConverter.ToInt64(this.CopyBytes(data, ref offset, 8, true), 0);
      return true;
    }
    result = 0L;
    return false;
  }

  public ulong ReadUInt64()
  {
    this.EnsureBuffered(9);
    ulong result;
    if (this.TryReadUInt64(this.buffer, ref this.position, out result))
      return result;
    throw new HiveException(string.Format(StringDecoder.Lookup(-1765057646), this.GetAbsolutePosition()));
  }

  public bool TryReadUInt64(byte[] data, ref int offset, out ulong result)
  {
    if (data[offset] == 197)
    {
      ++offset;
      result = BitConverter.ToUInt64(this.CopyBytes(data, ref offset, 8, true), 0);
      return true;
    }
    result = 0UL;
    return false;
  }

  public float ReadSingle()
  {
    this.EnsureBuffered(5);
    float result;
    if (this.TryReadSingle(this.buffer, ref this.position, out result))
      return result;
    throw new HiveException(string.Format(StringDecoder.Lookup(-1765055389), this.GetAbsolutePosition()));
  }

  public bool TryReadSingle(byte[] data, ref int offset, out float result)
  {
    if (data[offset] == 198)
    {
      ++offset;
      result = BitConverter.ToSingle(this.CopyBytes(data, ref offset, 4, true), 0);
      return true;
    }
    result = 0.0f;
    return false;
  }

  public double ReadDouble()
  {
    this.EnsureBuffered(9);
    double result;
    if (this.TryReadDouble(this.buffer, ref this.position, out result))
      return result;
    throw new HiveException(string.Format(StringDecoder.Lookup(-1765055436), this.GetAbsolutePosition()));
  }

  public bool TryReadDouble(byte[] data, ref int offset, out double result)
  {
    if (data[offset] == 199)
    {
      ++offset;
      result = BitConverter.ToDouble(this.CopyBytes(data, ref offset, 8, true), 0);
      return true;
    }
    result = 0.0;
    return false;
  }

  public DateTime ReadDateTime()
  {
    this.EnsureBuffered(9);
    DateTime result;
    if (this.TryReadDateTime(this.buffer, ref this.position, out result))
      return result;
    throw new HiveException(string.Format(StringDecoder.Lookup(-1765055483), this.GetAbsolutePosition()));
  }

  /// <summary>
  /// 0xD3 followed by eight bytes passed to DateTime.FromBinary, which restores both the ticks and
  /// the DateTime kind held in the top bits.
  /// </summary>
  public bool TryReadDateTime(byte[] data, ref int offset, out DateTime result)
  {
    if (data[offset] == 211)
    {
      ++offset;
      result = DateTime.FromBinary(BitConverter.ToInt64(this.CopyBytes(data, ref offset, 8, true), 0));
      return true;
    }
    result = new DateTime();
    return false;
  }

  /// <summary>
  /// Reads one self-describing value, sets value to the decoded object and returns its CLR type.
  /// The first byte picks the branch: 0x00-0x3F small values and specials, 0x40-0x7F short ASCII
  /// strings, 0x80-0x8F symbols, 0x90-0x9F 12-bit values, 0xA0-0xAF strings, 0xC0-0xC7 fixed-width
  /// numbers, 0xC8-0xCF long strings, 0xD0-0xD4 extended types, 0xE0-0xE7 arrays.
  /// </summary>
  public Type ReadTypedValue(out object value)
  {
    value = null;
    // This only peeks. The type byte is consumed here just for 0x00-0x7F; every other branch
    // leaves it for the Read method that parses the whole item.
    byte typeByte = this.ReadByte(false);
    if ((typeByte & 224) != 224)
    {
      if ((typeByte & 128) == 0)
      {
        ++this.position;
        if ((typeByte & 192) == 0)
        {
          // 0x38-0x3F are special values, not numbers: 0x3F is true, 0x3E false, 0x3D null and
          // 0x3C NaN, and 0x38-0x3B throw.
          if ((typeByte & 248) != 56)
          {
            // The type reported is BoundedValue, while the object is a boxed uint from 0 to 55.
            value = this.varIntReader.DecodeUInt32(typeByte, 2);
            return typeof (BoundedValue);
          }
          switch (typeByte & 7)
          {
            case 7:
              value = true;
              return typeof (bool);
            case 6:
              value = false;
              return typeof (bool);
            case 5:
              value = null;
              return typeof (object);
            case 4:
              value = double.NaN;
              return typeof (double);
            default:
              throw new HiveException(string.Format(StringDecoder.Lookup(-1765055276), typeByte));
          }
        }
        else
        {
          // Short string: the low six bits give the byte length, so 0x45 is followed by five ASCII
          // bytes.
          uint length = this.varIntReader.DecodeUInt32(typeByte, 2);
          value = System.Text.Encoding.ASCII.GetString(this.ReadBytes((int) length, true));
          return typeof (string);
        }
      }
      else if ((typeByte & 192) == 128)
      {
        // In 0x80-0x9F, high nibble 0x8 is read as a HiveSymbols value and 0x9 as a 12-bit
        // unsigned value.
        if ((typeByte & 224) == 128)
        {
          if ((typeByte & 240) == 128)
          {
            value = this.ReadSymbols();
            return typeof (HiveSymbols);
          }
          value = this.ReadFixedUInt();
          return typeof (BoundedUInt12);
        }
        if ((typeByte & 240) == 160)
        {
          value = this.ReadString();
          return typeof (string);
        }
        // 0xB0-0xBF report byte[] with a null value and leave the position at the tag.
        value = null;
        return typeof (byte[]);
      }
      else
      {
        // In 0xD0-0xDF only 0xD3 (DateTime) gets a decoded value. 0xD0, 0xD1, 0xD2 and 0xD4 report
        // their type with a null value and leave the position at the tag; the rest throw.
        if ((typeByte & 240) != 192)
        {
          switch (typeByte)
          {
            case 208:
              value = null;
              return typeof (decimal);
            case 209:
              value = null;
              return typeof (BoundedPair);
            case 210:
              value = null;
              return typeof (TimeSpan);
            case 211:
              value = this.ReadDateTime();
              return typeof (DateTime);
            case 212:
              value = null;
              return typeof (FloatPoint);
            default:
              throw new HiveException(string.Format(StringDecoder.Lookup(-1765055333)));
          }
        }
        else
        {
          // 0xC8-0xCF are the long-string tags and go to ReadString.
          if ((typeByte & 248) != 192)
          {
            value = this.ReadString();
            return typeof (string);
          }
          switch (typeByte)
          {
            case 192:
              value = this.ReadInt16();
              return typeof (short);
            case 193:
              value = this.ReadUInt16();
              return typeof (ushort);
            case 194:
              value = this.ReadInt32();
              return typeof (int);
            case 195:
              value = this.ReadUInt32();
              return typeof (uint);
            case 196:
              value = this.ReadInt64();
              return typeof (long);
            case 197:
              value = this.ReadUInt64();
              return typeof (ulong);
            case 198:
              value = this.ReadSingle();
              return typeof (float);
            case 199:
              value = this.ReadDouble();
              return typeof (double);
            default:
              throw new HiveException(StringDecoder.Lookup(-1765055327));
          }
        }
      }
    }
    else
    {
      // 0xE0-0xE7 map in order to short, ushort, int, uint, long, ulong, float and double arrays;
      // 0xE8-0xFF throw.
      if (typeByte == 224)
      {
        value = this.ReadInt16Array();
        return typeof (short[]);
      }
      if (typeByte == 225)
      {
        value = this.ReadUInt16Array();
        return typeof (ushort[]);
      }
      if (typeByte == 226)
      {
        value = this.ReadInt32Array();
        return typeof (int[]);
      }
      if (typeByte == 227)
      {
        value = this.ReadUInt32Array();
        return typeof (uint[]);
      }
      if (typeByte == 228)
      {
        value = this.ReadInt64Array();
        return typeof (long[]);
      }
      if (typeByte == 229)
      {
        value = this.ReadUInt64Array();
        return typeof (ulong[]);
      }
      if (typeByte == 230)
      {
        value = this.ReadSingleArray();
        return typeof (float[]);
      }
      if (typeByte == 231)
      {
        value = this.ReadDoubleArray();
        return typeof (double[]);
      }
      throw new HiveException(StringDecoder.Lookup(-1765055327));
    }
  }

  /// <summary>
  /// Accepts three tag families. 0x40-0x7F have a 6-bit length and ASCII text. 0xA0-0xAF have an
  /// 11-bit length over two bytes and are UTF-8 when bit 0x08 is set. 0xC8-0xCB have a 16-bit or
  /// 32-bit length after the tag and are UTF-8 when bit 0x01 is set. 0xB0-0xBF and 0xCC-0xCF throw.
  /// Six bytes are buffered first, which covers the longest header of five bytes.
  /// </summary>
  public string ReadString()
  {
    this.EnsureBuffered(6);
    byte typeByte = this.buffer[this.position];
    int length = 0;
    if ((typeByte & 192) == 64)
    {
      length = (int) this.varIntReader.DecodeUInt32(typeByte, 2);
      ++this.position;
    }
    else if ((typeByte & 240) == 160)
    {
      // CopyBytes consumes both header bytes, tag included, so no separate increment is needed
      // here.
      length = (int) this.stringPrefixReader.DecodeUInt32(this.CopyBytes(2, true), 5);
    }
    else
    {
      if ((typeByte & 240) == 176)
        throw new HiveException(string.Format(StringDecoder.Lookup(-1765055129), this.GetAbsolutePosition()));
      // Mask 0xCA keeps the top two bits and bits 0x08 and 0x02. 0xC8 and 0xC9 give 0xC8, a 16-bit
      // length; 0xCA and 0xCB give 0xCA, a 32-bit length.
      if ((typeByte & 202) == 200)
      {
        ++this.position;
        length = BitConverter.ToUInt16(this.CopyBytes(2, true), 0);
      }
      else if ((typeByte & 202) == 202)
      {
        ++this.position;
        length = BitConverter.ToInt32(this.CopyBytes(4, true), 0);
      }
    }
    bool isMultibyte = false;
    if ((typeByte & 192) == 64)
    {
      isMultibyte = false;
    }
    else if ((typeByte & 240) == 160)
    {
      isMultibyte = (typeByte & 8) == 8;
    }
    else
    {
      if ((typeByte & 240) == 176)
        throw new HiveException(string.Format(StringDecoder.Lookup(-1765055129), this.GetAbsolutePosition()));
      // Mask 5 keeps bits 0x04 and 0x01. A result of 0 means ASCII, 1 means UTF-8, and any result
      // with 0x04 set (tags 0xCC-0xCF) is rejected.
      switch (typeByte & 5)
      {
        case 0:
          isMultibyte = false;
          break;
        case 1:
          isMultibyte = true;
          break;
        case 4:
          throw new HiveException(string.Format(StringDecoder.Lookup(-1765055129), this.GetAbsolutePosition()));
        case 5:
          throw new HiveException(string.Format(StringDecoder.Lookup(-1765055129), this.GetAbsolutePosition()));
        default:
          throw new HiveException(string.Format(StringDecoder.Lookup(-1765055129), this.GetAbsolutePosition()));
      }
    }
    // ReadBytes checks the length against the remaining data before copying. ASCII decoding turns
    // any byte above 0x7F into '?'.
    return isMultibyte ? System.Text.Encoding.UTF8.GetString(this.ReadBytes(length, true)) : System.Text.Encoding.ASCII.GetString(this.ReadBytes(length, true));
  }

  /// <summary>
  /// Consumes the tag, which must equal typeByte, then peeks at the next byte. A byte in 0x80-0xBF
  /// means the single-piece layout: it returns false with the position on that byte, where the
  /// 18-bit length starts. A byte in 0xC0-0xDF or 0xE0-0xFF means the chunked layout: it skips 5 or
  /// 9 bytes, starting with that byte, without reading them, and returns true. Anything else, or a
  /// wrong tag, throws.
  /// </summary>
  private bool ReadDividedHeader(byte typeByte)
  {
    this.EnsureBuffered(4);
    if (this.ReadByte(true) == typeByte)
    {
      byte next = this.ReadByte(false);
      if ((next & 192) == 128)
        return false;
      if ((next & 224) == 192)
      {
        this.position += 5;
        return true;
      }
      if ((next & 224) == 224)
      {
        this.position += 9;
        return true;
      }
    }
    throw new HiveException(string.Format(StringDecoder.Lookup(-1765055160), typeByte, this.GetAbsolutePosition()));
  }

  /// <summary>
  /// Reads a typed array in either format version. elementSize must match T, because lengths are
  /// byte counts and each chunk holds length / elementSize elements. Version 2 uses the divided
  /// header; version 3 has the tag, a small-uint chunk count and Int32-prefixed chunks. Any other
  /// major version throws.
  /// </summary>
  public T[] ReadArray<T>(byte typeByte, int elementSize) where T : struct
  {
    if (this.GetFormatVersion().Major == 2)
    {
      if (this.ReadDividedHeader(typeByte))
      {
        T[] result = null;
        bool isLast = false;
        while (!isLast)
        {
          // Each chunk starts with one byte that is skipped without being read. The state byte
          // after it must have top bits 10; its 0x04 bit marks the last chunk, and its low two
          // bits are the top of the 18-bit byte length.
          ++this.position;
          byte state = this.ReadByte(false);
          if ((state & 192) == 128)
          {
            isLast = (state & 4) == 4;
            int length = this.lengthReader.DecodeInt32(this.ReadBytes(3, true), 6);
            T[] chunk = new T[length / elementSize];
            this.ReadInto(chunk, length);
            // Chunks are joined with Concat and ToArray, which copies everything read so far once
            // for each chunk.
            result = result == null ? chunk : result.Concat(chunk).ToArray();
          }
          else
            throw new HiveException(string.Format(StringDecoder.Lookup(-1765054982), this.GetAbsolutePosition()));
        }
        return result;
      }
      // Single-piece layout: the 18-bit length starts at the byte that ReadDividedHeader peeked.
      int totalLength = this.lengthReader.DecodeInt32(this.ReadBytes(3, true), 6);
      T[] values = new T[totalLength / elementSize];
      this.ReadInto(values, totalLength);
      return values;
    }
    if (this.GetFormatVersion().Major != 3)
      throw new HiveException(StringDecoder.Lookup(-1765054874));
    byte marker = this.ReadByte(true);
    if (marker != typeByte)
      throw new HiveException(string.Format(StringDecoder.Lookup(-1765055054), marker, typeByte, this.GetAbsolutePosition()));
    // The count is at most 63. With a count of 0 no chunk is read, and null is returned, not an
    // empty array.
    uint count = this.ReadSmallUInt();
    T[] combined = null;
    for (int index = 0; index < count; ++index)
    {
      int length = this.ReadInt32();
      // Each chunk's length is checked against the remaining data before it is copied.
      this.EnsureAvailable(length);
      T[] chunk = new T[length / elementSize];
      this.ReadInto(chunk, length);
      combined = combined == null ? chunk : combined.Concat(chunk).ToArray();
    }
    return combined;
  }

  /// <summary>
  /// Values are stored one byte plane at a time: all most-significant bytes first, then all second
  /// bytes, and so on, each value big-endian across the planes. Example: count 2 with bytes 00 00
  /// 00 00 01 02 2C 03 gives 0x0000012C = 300 and 0x00000203 = 515. CheckCount makes sure the 4 *
  /// count bytes exist before indexing.
  /// </summary>
  private int[] DecodeInt32Planes(byte[] data, ref int offset, int count)
  {
    this.CheckCount(data, offset, count, 4);
    int[] result = new int[count];
    for (int index = 0; index < count; ++index)
      result[index] = data[offset + index] << 24 | data[offset + index + count] << 16 | data[offset + index + count * 2] << 8 | data[offset + index + count * 3];
    offset += count * 4;
    return result;
  }

  /// <summary>
  /// Unlike the integer planes, floats are stored whole, one after another, in platform byte order.
  /// </summary>
  private float[] DecodeSingleArray(byte[] data, ref int offset, int count)
  {
    this.CheckCount(data, offset, count, 4);
    float[] result = new float[count];
    int byteCount = count * 4;
    Buffer.BlockCopy(data, offset, result, 0, byteCount);
    offset += byteCount;
    return result;
  }

  /// <summary>
  /// The same byte-plane layout with eight planes. Each byte is widened to long before shifting, so
  /// shifts of 32 bits and more act on 64 bits.
  /// </summary>
  private long[] DecodeInt64Planes(byte[] data, ref int offset, int count)
  {
    this.CheckCount(data, offset, count, 8);
    long[] result = new long[count];
    for (int index = 0; index < count; ++index)
      result[index] = (data[offset + index] & 255L) << 56 | (data[offset + index + count] & 255L) << 48 | (data[offset + index + count * 2] & 255L) << 40 | (data[offset + index + count * 3] & 255L) << 32 | (data[offset + index + count * 4] & 255L) << 24 | (data[offset + index + count * 5] & 255L) << 16 | (data[offset + index + count * 6] & 255L) << 8 | data[offset + index + count * 7] & 255L;
    offset += count * 8;
    return result;
  }

  /// <summary>
  /// Turns deltas into running totals, kept in a long, and divides each total by divider. Example:
  /// deltas 1000, 5, 5 with divider 100 give 10.00, 10.05, 10.10.
  /// </summary>
  private double[] AccumulateScaled(int[] deltas, double divider)
  {
    double[] result = new double[deltas.Length];
    long sum = 0;
    for (int index = 0; index < deltas.Length; ++index)
    {
      sum += deltas[index];
      result[index] = sum / divider;
    }
    return result;
  }

  /// <summary>
  /// Divides each stored integer by divider without accumulating. It is used when intensities carry
  /// a decimal digit count.
  /// </summary>
  private double[] Scale(int[] values, double divider)
  {
    double[] result = new double[values.Length];
    for (int index = 0; index < values.Length; ++index)
      result[index] = values[index] / divider;
    return result;
  }

  /// <summary>
  /// Works like AccumulateScaled, but each delta is zigzag-decoded first, so deltas can be
  /// negative.
  /// </summary>
  private double[] AccumulateZigZagScaled(int[] deltas, double divider)
  {
    double[] result = new double[deltas.Length];
    long sum = 0;
    for (int index = 0; index < deltas.Length; ++index)
    {
      sum += ZigZagDecode(deltas[index]);
      result[index] = sum / divider;
    }
    return result;
  }

  private double[] AccumulateScaled(long[] deltas, double divider)
  {
    double[] result = new double[deltas.Length];
    long sum = 0;
    for (int index = 0; index < deltas.Length; ++index)
    {
      sum += deltas[index];
      result[index] = sum / divider;
    }
    return result;
  }

  private double[] Scale(long[] values, double divider)
  {
    double[] result = new double[values.Length];
    for (int index = 0; index < values.Length; ++index)
      result[index] = values[index] / divider;
    return result;
  }

  /// <summary>
  /// Odd codes map to positive numbers and even codes to zero or negative numbers: 0 to 0, 1 to 1,
  /// 2 to -1, 3 to 2, 4 to -2. Inputs with the top bit set, which are negative as int, take the
  /// branches that add int.MinValue.
  /// </summary>
  public static int ZigZagDecode(int value)
  {
    if (value >= 0)
    {
      if (value % 2 == 0)
        return value / -2;
      return (value + 1) / 2;
    }
    if (value % 2 == 0)
      return value / 2 + int.MinValue;
    return (value + 1) / -2 + int.MinValue;
  }

  /// <summary>
  /// Version 2 stores pairs of floats, time then intensity, 8 bytes per point, either in one piece
  /// or in chunks after a 0xF4 divided header. Version 3 puts a small-uint block count between
  /// BeginOfChromatogram and EndOfChromatogram and decodes each block by its own status. A count of
  /// 0 gives an empty array and still checks the end symbol.
  /// </summary>
  public ChromatogramPoint[] ReadChromatogramPoints()
  {
    if (this.GetFormatVersion().Major == 2)
    {
      List<ChromatogramPoint> points = new List<ChromatogramPoint>();
      if (this.ReadDividedHeader(244))
      {
        bool isLast = false;
        while (!isLast)
        {
          // As in ReadArray, the one byte before each chunk's state byte is skipped.
          ++this.position;
          byte state = this.ReadByte(false);
          if ((state & 192) == 128)
          {
            isLast = (state & 4) == 4;
            int length = this.lengthReader.DecodeInt32(this.ReadBytes(3, true), 6);
            // The whole chunk is buffered first, because CopyBytes in the loop does no buffering
            // of its own.
            this.EnsureBuffered(length);
            for (int index = 0; index < length; index += 8)
            {
              byte[] pair = this.CopyBytes(8, true);
              points.Add(new ChromatogramPoint(BitConverter.ToSingle(pair, 0), BitConverter.ToSingle(pair, 4)));
            }
          }
          else
            throw new HiveException(string.Format(StringDecoder.Lookup(-1765054887), this.GetAbsolutePosition()));
        }
        return points.ToArray();
      }
      int totalLength = this.lengthReader.DecodeInt32(this.ReadBytes(3, true), 6);
      this.EnsureBuffered(totalLength);
      for (int index = 0; index < totalLength; index += 8)
      {
        byte[] pair = this.CopyBytes(8, true);
        points.Add(new ChromatogramPoint(BitConverter.ToSingle(pair, 0), BitConverter.ToSingle(pair, 4)));
      }
      return points.ToArray();
    }
    if (this.GetFormatVersion().Major != 3)
      throw new HiveException(string.Format(StringDecoder.Lookup(-1765054971), this.GetAbsolutePosition()));
    this.ExpectSymbol(HiveSymbols.BeginOfChromatogram);
    uint count = this.ReadSmallUInt();
    ChromatogramPoint[] result;
    if (count == 0U)
      result = new ChromatogramPoint[0];
    else if (count == 1U)
      result = this.ReadChromatogramBlock();
    else
      result = this.ReadChromatogramBlocks(count);
    this.ExpectSymbol(HiveSymbols.EndOfChromatogram);
    return result;
  }

  /// <summary>
  /// The status symbol picks the decoder: uncompressed floats, Zstandard-compressed floats, or the
  /// mode-based efficient encoding that yields doubles. Any other status throws. Each decoder
  /// returns separate time and intensity arrays of equal length, which are paired into points here.
  /// </summary>
  private ChromatogramPoint[] ReadChromatogramBlock()
  {
    ChromatogramPoint[] result;
    HiveSymbols status = this.ReadSymbols();
    if (status == HiveSymbols.ChromatogramNoCompression)
    {
      float[] times;
      float[] intensities;
      this.DecodeChromatogramRaw(out times, out intensities);
      result = new ChromatogramPoint[times.Length];
      for (int index = 0; index < times.Length; ++index)
        result[index] = new ChromatogramPoint(times[index], intensities[index]);
    }
    else if (status == HiveSymbols.ChromatogramZstdCompression)
    {
      float[] times;
      float[] intensities;
      this.DecodeChromatogramZstd(out times, out intensities);
      result = new ChromatogramPoint[times.Length];
      for (int index = 0; index < times.Length; ++index)
        result[index] = new ChromatogramPoint(times[index], intensities[index]);
    }
    else if (status == HiveSymbols.ChromatogramZstdEfficientCompression)
    {
      double[] times;
      double[] intensities;
      this.DecodeChromatogramEfficient(out times, out intensities);
      result = new ChromatogramPoint[times.Length];
      for (int index = 0; index < times.Length; ++index)
        result[index] = new ChromatogramPoint(times[index], intensities[index]);
    }
    else
      throw new HiveException(string.Format(StringDecoder.Lookup(-1765054887), this.GetAbsolutePosition()));
    return result;
  }

  /// <summary>
  /// Decodes all blocks first so the total is known, then copies them into one array allocated
  /// once.
  /// </summary>
  private ChromatogramPoint[] ReadChromatogramBlocks(uint count)
  {
    List<ChromatogramPoint[]> blocks = new List<ChromatogramPoint[]>();
    int totalLength = 0;
    for (int index = 0; index < count; ++index)
    {
      ChromatogramPoint[] block = this.ReadChromatogramBlock();
      totalLength += block.Length;
      blocks.Add(block);
    }
    ChromatogramPoint[] result = new ChromatogramPoint[totalLength];
    int destinationIndex = 0;
    for (int index = 0; index < count; ++index)
    {
      Array.Copy(blocks[index], 0, result, destinationIndex, blocks[index].Length);
      destinationIndex += blocks[index].Length;
    }
    return result;
  }

  /// <summary>
  /// Layout: a tagged Int32 count, then count times as floats, then count intensities as floats,
  /// not interleaved. The byte total is computed as a long; a negative count gives a negative
  /// total, which EnsureAvailable rejects.
  /// </summary>
  private void DecodeChromatogramRaw(out float[] times, out float[] intensities)
  {
    int count = this.ReadInt32();
    this.EnsureAvailable((long) count * 8L);
    int byteCount = count * 4;
    times = new float[count];
    intensities = new float[count];
    this.ReadInto(times, byteCount);
    this.ReadInto(intensities, byteCount);
  }

  /// <summary>
  /// The same layout as the raw form, but inside a compressed block. The 5-byte minimum is the
  /// tagged Int32 count, a tag plus four bytes. The pooled block array is returned in finally on
  /// every path.
  /// </summary>
  private void DecodeChromatogramZstd(out float[] times, out float[] intensities)
  {
    byte[] data = this.ReadCompressedBlock();
    try
    {
      if (data.Length < 5)
        throw new HiveException(StringDecoder.Lookup(-1765054791));
      int offset = 0;
      int count;
      if (!this.TryReadInt32(data, ref offset, out count))
        throw new HiveException(StringDecoder.Lookup(-1765054605));
      this.CheckCount(data, offset, count, 8);
      int byteCount = count * 4;
      times = new float[count];
      intensities = new float[count];
      if (data.Length < offset + byteCount * 2)
        throw new HiveException(StringDecoder.Lookup(-1765054644));
      this.CopyInto(data, times, ref offset, byteCount);
      this.CopyInto(data, intensities, ref offset, byteCount);
    }
    finally
    {
      ArrayPool<byte>.Shared.Return(data);
    }
  }

  /// <summary>
  /// A small-uint mode picks the layout. Modes 0, 1 and 4 carry digit counts as tagged UInt16
  /// values, modes 5 to 9 as one-byte small uints, and modes 2 and 3 have none and store times as
  /// raw floats. Times are delta-coded and divided by 10^digits. Intensities are raw integers in
  /// modes 0 to 3 and scaled from mode 4 on. Widths are int/int in 0, 4 and 5, int/long in 1 and 6,
  /// long/int in 7, long/long in 8, and int/int with zigzag intensity deltas in 9.
  /// </summary>
  private void DecodeChromatogramEfficient(out double[] times, out double[] intensities)
  {
    byte[] data = this.ReadCompressedBlock();
    try
    {
      if (data.Length < 5)
        throw new HiveException(StringDecoder.Lookup(-1765054791));
      int offset = 0;
      uint mode;
      if (!this.TryReadSmallUInt(data, ref offset, out mode))
        throw new HiveException(StringDecoder.Lookup(-1765054694));
      int count;
      switch (mode)
      {
        case 0:
          ushort timeDigits0;
          if (!this.TryReadUInt16(data, ref offset, out timeDigits0))
            throw new HiveException(StringDecoder.Lookup(-1765054515));
          if (!this.TryReadInt32(data, ref offset, out count))
            throw new HiveException(StringDecoder.Lookup(-1765054587));
          int[] timeDeltas0 = this.DecodeInt32Planes(data, ref offset, count);
          int[] intensityValues0 = this.DecodeInt32Planes(data, ref offset, count);
          // Example: timeDigits 3 with deltas 120500, 250, 250 gives times 120.5, 120.75, 121.0.
          times = this.AccumulateScaled(timeDeltas0, Math.Pow(10.0, timeDigits0));
          intensities = Array.ConvertAll<int, double>(intensityValues0, z => (double) z);
          return;
        case 1:
          ushort timeDigits1;
          if (!this.TryReadUInt16(data, ref offset, out timeDigits1))
            throw new HiveException(StringDecoder.Lookup(-1765054515));
          if (!this.TryReadInt32(data, ref offset, out count))
            throw new HiveException(StringDecoder.Lookup(-1765054587));
          int[] timeDeltas1 = this.DecodeInt32Planes(data, ref offset, count);
          long[] intensityValues1 = this.DecodeInt64Planes(data, ref offset, count);
          times = this.AccumulateScaled(timeDeltas1, Math.Pow(10.0, timeDigits1));
          intensities = Array.ConvertAll<long, double>(intensityValues1, z => (double) z);
          return;
        case 2:
          if (!this.TryReadInt32(data, ref offset, out count))
            throw new HiveException(StringDecoder.Lookup(-1765054587));
          float[] timeValues2 = this.DecodeSingleArray(data, ref offset, count);
          int[] intensityValues2 = this.DecodeInt32Planes(data, ref offset, count);
          times = Array.ConvertAll<float, double>(timeValues2, z => (double) z);
          intensities = Array.ConvertAll<int, double>(intensityValues2, z => (double) z);
          return;
        case 3:
          if (!this.TryReadInt32(data, ref offset, out count))
            throw new HiveException(StringDecoder.Lookup(-1765054587));
          float[] timeValues3 = this.DecodeSingleArray(data, ref offset, count);
          long[] intensityValues3 = this.DecodeInt64Planes(data, ref offset, count);
          times = Array.ConvertAll<float, double>(timeValues3, z => (double) z);
          intensities = Array.ConvertAll<long, double>(intensityValues3, z => (double) z);
          return;
        case 4:
          ushort timeDigits4;
          if (!this.TryReadUInt16(data, ref offset, out timeDigits4))
            throw new HiveException(StringDecoder.Lookup(-1765056418));
          ushort intensityDigits4;
          if (!this.TryReadUInt16(data, ref offset, out intensityDigits4))
            throw new HiveException(StringDecoder.Lookup(-1765056485));
          if (!this.TryReadInt32(data, ref offset, out count))
            throw new HiveException(StringDecoder.Lookup(-1765054587));
          int[] timeDeltas4 = this.DecodeInt32Planes(data, ref offset, count);
          int[] intensityValues4 = this.DecodeInt32Planes(data, ref offset, count);
          times = this.AccumulateScaled(timeDeltas4, Math.Pow(10.0, timeDigits4));
          intensities = this.Scale(intensityValues4, Math.Pow(10.0, intensityDigits4));
          return;
        case 5:
          uint timeDigits5;
          if (!this.TryReadSmallUInt(data, ref offset, out timeDigits5))
            throw new HiveException(StringDecoder.Lookup(-1765056418));
          uint intensityDigits5;
          if (!this.TryReadSmallUInt(data, ref offset, out intensityDigits5))
            throw new HiveException(StringDecoder.Lookup(-1765056485));
          if (!this.TryReadInt32(data, ref offset, out count))
            throw new HiveException(StringDecoder.Lookup(-1765054587));
          int[] timeDeltas5 = this.DecodeInt32Planes(data, ref offset, count);
          int[] intensityValues5 = this.DecodeInt32Planes(data, ref offset, count);
          times = this.AccumulateScaled(timeDeltas5, Math.Pow(10.0, timeDigits5));
          intensities = this.Scale(intensityValues5, Math.Pow(10.0, intensityDigits5));
          return;
        case 6:
          uint timeDigits6;
          if (!this.TryReadSmallUInt(data, ref offset, out timeDigits6))
            throw new HiveException(StringDecoder.Lookup(-1765056319));
          uint intensityDigits6;
          if (!this.TryReadSmallUInt(data, ref offset, out intensityDigits6))
            throw new HiveException(StringDecoder.Lookup(-1765056370));
          if (!this.TryReadInt32(data, ref offset, out count))
            throw new HiveException(StringDecoder.Lookup(-1765054605));
          int[] timeDeltas6 = this.DecodeInt32Planes(data, ref offset, count);
          long[] intensityValues6 = this.DecodeInt64Planes(data, ref offset, count);
          times = this.AccumulateScaled(timeDeltas6, Math.Pow(10.0, timeDigits6));
          intensities = this.Scale(intensityValues6, Math.Pow(10.0, intensityDigits6));
          return;
        case 7:
          uint timeDigits7;
          if (!this.TryReadSmallUInt(data, ref offset, out timeDigits7))
            throw new HiveException(StringDecoder.Lookup(-1765056319));
          uint intensityDigits7;
          if (!this.TryReadSmallUInt(data, ref offset, out intensityDigits7))
            throw new HiveException(StringDecoder.Lookup(-1765056370));
          if (!this.TryReadInt32(data, ref offset, out count))
            throw new HiveException(StringDecoder.Lookup(-1765054605));
          long[] timeDeltas7 = this.DecodeInt64Planes(data, ref offset, count);
          int[] intensityValues7 = this.DecodeInt32Planes(data, ref offset, count);
          times = this.AccumulateScaled(timeDeltas7, Math.Pow(10.0, timeDigits7));
          intensities = this.Scale(intensityValues7, Math.Pow(10.0, intensityDigits7));
          return;
        case 8:
          uint timeDigits8;
          if (!this.TryReadSmallUInt(data, ref offset, out timeDigits8))
            throw new HiveException(StringDecoder.Lookup(-1765056418));
          uint intensityDigits8;
          if (!this.TryReadSmallUInt(data, ref offset, out intensityDigits8))
            throw new HiveException(StringDecoder.Lookup(-1765056485));
          if (!this.TryReadInt32(data, ref offset, out count))
            throw new HiveException(StringDecoder.Lookup(-1765054587));
          long[] timeDeltas8 = this.DecodeInt64Planes(data, ref offset, count);
          long[] intensityValues8 = this.DecodeInt64Planes(data, ref offset, count);
          times = this.AccumulateScaled(timeDeltas8, Math.Pow(10.0, timeDigits8));
          intensities = this.Scale(intensityValues8, Math.Pow(10.0, intensityDigits8));
          return;
        case 9:
          uint timeDigits9;
          if (!this.TryReadSmallUInt(data, ref offset, out timeDigits9))
            throw new HiveException(StringDecoder.Lookup(-1765056418));
          uint intensityDigits9;
          if (!this.TryReadSmallUInt(data, ref offset, out intensityDigits9))
            throw new HiveException(StringDecoder.Lookup(-1765056485));
          if (!this.TryReadInt32(data, ref offset, out count))
            throw new HiveException(StringDecoder.Lookup(-1765054587));
          int[] timeDeltas9 = this.DecodeInt32Planes(data, ref offset, count);
          int[] intensityDeltas9 = this.DecodeInt32Planes(data, ref offset, count);
          times = this.AccumulateScaled(timeDeltas9, Math.Pow(10.0, timeDigits9));
          // Mode 9 accumulates intensities as well. Example: zigzag codes 20, 3, 4 decode to -10,
          // 2, -2, giving running totals -10, -8, -10 before scaling.
          intensities = this.AccumulateZigZagScaled(intensityDeltas9, Math.Pow(10.0, intensityDigits9));
          return;
        default:
          throw new HiveException(string.Format(StringDecoder.Lookup(-1765056204), mode));
      }
    }
    finally
    {
      ArrayPool<byte>.Shared.Return(data);
    }
  }

  /// <summary>
  /// Same framing as chromatogram points, but with mz and intensity pairs and BeginOfSpectrum and
  /// EndOfSpectrum in version 3. A zero block count returns an empty array at once, before
  /// EndOfSpectrum, so that symbol is not read here.
  /// </summary>
  public SpectrumPoint[] ReadSpectrumPoints()
  {
    if (this.GetFormatVersion().Major == 2)
    {
      List<SpectrumPoint> points = new List<SpectrumPoint>();
      if (this.ReadDividedHeader(244))
      {
        bool isLast = false;
        while (!isLast)
        {
          ++this.position;
          byte state = this.ReadByte(false);
          if ((state & 192) == 128)
          {
            isLast = (state & 4) == 4;
            int length = this.lengthReader.DecodeInt32(this.ReadBytes(3, true), 6);
            this.EnsureBuffered(length);
            for (int index = 0; index < length; index += 8)
            {
              byte[] pair = this.CopyBytes(8, true);
              points.Add(new SpectrumPoint(BitConverter.ToSingle(pair, 0), BitConverter.ToSingle(pair, 4)));
            }
          }
          else
            throw new HiveException(string.Format(StringDecoder.Lookup(-1765056014), this.GetAbsolutePosition()));
        }
        return points.ToArray();
      }
      int totalLength = this.lengthReader.DecodeInt32(this.ReadBytes(3, true), 6);
      this.EnsureBuffered(totalLength);
      for (int index = 0; index < totalLength; index += 8)
      {
        byte[] pair = this.CopyBytes(8, true);
        points.Add(new SpectrumPoint(BitConverter.ToSingle(pair, 0), BitConverter.ToSingle(pair, 4)));
      }
      return points.ToArray();
    }
    if (this.GetFormatVersion().Major != 3)
      throw new HiveException(string.Format(StringDecoder.Lookup(-1765056014), this.GetAbsolutePosition()));
    this.ExpectSymbol(HiveSymbols.BeginOfSpectrum);
    uint count = this.ReadSmallUInt();
    if (count != 0U)
    {
      if (count == 1U)
      {
        SpectrumPoint[] single = this.ReadSpectrumBlock();
        this.ExpectSymbol(HiveSymbols.EndOfSpectrum);
        return single;
      }
      SpectrumPoint[] combined = this.ReadSpectrumBlocks(count);
      this.ExpectSymbol(HiveSymbols.EndOfSpectrum);
      return combined;
    }
    return new SpectrumPoint[0];
  }

  /// <summary>
  /// Returns a spectrum's raw integer form instead of points, for one layout only: version 3,
  /// exactly one block, the efficient status, mode 4. The mz values are running sums of the deltas,
  /// still unscaled, and the digit counts are returned for the caller to apply. For a version other
  /// than 3 it returns false with nothing read; for any other block shape it seeks back to its
  /// start and returns false.
  /// </summary>
  public bool TryReadSpectrumDelta(out uint mzDigits, out uint intensityDigits, out int[] mzValues, out int[] intensities)
  {
    mzValues = new int[0];
    intensities = new int[0];
    mzDigits = 0U;
    intensityDigits = 0U;
    long start = this.GetAbsolutePosition();
    if (this.GetFormatVersion().Major != 3)
      return false;
    this.ExpectSymbol(HiveSymbols.BeginOfSpectrum);
    uint count = this.ReadSmallUInt();
    // An empty spectrum counts as success, with empty arrays and zero digit counts; the end symbol
    // is not consumed.
    if (count == 0U)
      return true;
    // ReadSymbols has already moved past the status when this test fails, which is why the reader
    // seeks back to the start offset.
    if (count != 1U || this.ReadSymbols() != HiveSymbols.SpectrumZstdEfficientCompression)
    {
      this.Seek(start, 0);
      return false;
    }
    byte[] data = this.ReadCompressedBlock();
    try
    {
      // The plain exceptions here only send control to the catch below, which rewinds and returns
      // false.
      if (data == null || data.Length < 5)
        throw new Exception();
      int offset = 0;
      uint mode;
      if (!this.TryReadSmallUInt(data, ref offset, out mode))
        throw new HiveException(StringDecoder.Lookup(-1765056078));
      if (mode != 4U)
        throw new Exception();
      if (!this.TryReadSmallUInt(data, ref offset, out mzDigits))
        throw new HiveException(StringDecoder.Lookup(-1765055879));
      if (!this.TryReadSmallUInt(data, ref offset, out intensityDigits))
        throw new HiveException(StringDecoder.Lookup(-1765055942));
      int length;
      if (!this.TryReadInt32(data, ref offset, out length))
        throw new HiveException(StringDecoder.Lookup(-1765055772));
      int[] deltas = this.DecodeInt32Planes(data, ref offset, length);
      intensities = this.DecodeInt32Planes(data, ref offset, length);
      mzValues = new int[deltas.Length];
      int sum = 0;
      for (int index = 0; index < deltas.Length; ++index)
      {
        // Checked addition makes an overflowing running sum throw OverflowException, which the
        // catch turns into a rewind and false. Example: deltas 500000, 25 give mz integers 500000
        // and 500025.
        checked { sum += deltas[index]; }
        mzValues[index] = sum;
      }
    }
    catch
    {
      // Every failure inside the try lands here, HiveException included, and out values assigned
      // before the failure keep those values. Errors from ExpectSymbol or the count read before
      // the try still propagate.
      this.Seek(start, 0);
      return false;
    }
    finally
    {
      // The pooled block goes back to the pool in finally, whether the method succeeds or rewinds.
      ArrayPool<byte>.Shared.Return(data);
    }
    return true;
  }

  private SpectrumPoint[] ReadSpectrumBlocks(uint count)
  {
    List<SpectrumPoint[]> blocks = new List<SpectrumPoint[]>();
    int totalLength = 0;
    for (int index = 0; index < count; ++index)
    {
      SpectrumPoint[] block = this.ReadSpectrumBlock();
      totalLength += block.Length;
      blocks.Add(block);
    }
    SpectrumPoint[] result = new SpectrumPoint[totalLength];
    int destinationIndex = 0;
    for (int index = 0; index < count; ++index)
    {
      Array.Copy(blocks[index], 0, result, destinationIndex, blocks[index].Length);
      destinationIndex += blocks[index].Length;
    }
    return result;
  }

  /// <summary>
  /// Dispatches on the status symbol to one of nine decoders. The older forms yield float arrays,
  /// or integer deltas plus coefficients that are turned into mz here; the efficient forms yield
  /// doubles directly. An unknown status throws with its value and position.
  /// </summary>
  private SpectrumPoint[] ReadSpectrumBlock()
  {
    SpectrumPoint[] result;
    HiveSymbols status = this.ReadSymbols();
    if (status == HiveSymbols.SpectrumZstdCompression)
    {
      float[] mzList;
      float[] intensities;
      this.DecodeSpectrumZstd(out mzList, out intensities);
      result = new SpectrumPoint[mzList.Length];
      for (int index = 0; index < mzList.Length; ++index)
        result[index] = new SpectrumPoint(mzList[index], intensities[index]);
    }
    else if (status == HiveSymbols.SpectrumMzAndZstdCompression)
    {
      int[] deltas;
      float[] intensities;
      double a;
      double b;
      double c;
      // mz = a * s^2 + b * s + c, where s is the running int sum of the deltas. Example: a 0, b
      // 0.001, c 100 with deltas 1000, 10 give 101.0 and 101.01.
      this.DecodeSpectrumMzZstd(out deltas, out intensities, out a, out b, out c);
      int sum = 0;
      result = new SpectrumPoint[deltas.Length];
      for (int index = 0; index < deltas.Length; ++index)
      {
        sum += deltas[index];
        double mz = a * sum * sum + b * sum + c;
        result[index] = new SpectrumPoint(mz, (double) intensities[index]);
      }
    }
    else if (status == HiveSymbols.SpectrumNoCompression)
    {
      float[] mzList;
      float[] intensities;
      this.DecodeSpectrumRaw(out mzList, out intensities);
      result = new SpectrumPoint[mzList.Length];
      for (int index = 0; index < mzList.Length; ++index)
        result[index] = new SpectrumPoint(mzList[index], intensities[index]);
    }
    else if (status == HiveSymbols.SpectrumBySciexFormat)
    {
      int[] deltas;
      float[] intensities;
      double scale;
      double offset;
      double factor;
      // mz = (scale * (s * factor - offset))^2, with s the running sum of the deltas. Example:
      // scale 0.5, factor 1, offset 0 and s = 20 give 10^2 = 100.
      this.DecodeSpectrumSciex(out deltas, out intensities, out scale, out offset, out factor);
      int sum = 0;
      result = new SpectrumPoint[deltas.Length];
      for (int index = 0; index < deltas.Length; ++index)
      {
        sum += deltas[index];
        double mz = this.ConvertTimeOfFlight((double) sum, scale, offset, factor);
        result[index] = new SpectrumPoint(mz, (double) intensities[index]);
      }
    }
    else if (status == HiveSymbols.SpectrumZstdCompressionWithDouble)
    {
      double[] mzList;
      double[] intensities;
      this.DecodeSpectrumZstdDouble(out mzList, out intensities);
      result = new SpectrumPoint[mzList.Length];
      for (int index = 0; index < mzList.Length; ++index)
        result[index] = new SpectrumPoint(mzList[index], intensities[index]);
    }
    else if (status == HiveSymbols.SpectrumZstdEfficientCompression)
    {
      double[] mzList;
      double[] intensities;
      this.DecodeSpectrumEfficient(out mzList, out intensities);
      result = new SpectrumPoint[mzList.Length];
      for (int index = 0; index < mzList.Length; ++index)
        result[index] = new SpectrumPoint(mzList[index], intensities[index]);
    }
    else if (status == HiveSymbols.SpectrumMzAndZstdEfficientCompression)
    {
      double[] mzList;
      double[] intensities;
      this.DecodeSpectrumMzEfficient(out mzList, out intensities);
      result = new SpectrumPoint[mzList.Length];
      for (int index = 0; index < mzList.Length; ++index)
        result[index] = new SpectrumPoint(mzList[index], intensities[index]);
    }
    else if (status == HiveSymbols.SpectrumBySciexFormatEfficientCompression)
    {
      double[] mzList;
      double[] intensities;
      this.DecodeSpectrumSciexEfficient(out mzList, out intensities);
      result = new SpectrumPoint[mzList.Length];
      for (int index = 0; index < mzList.Length; ++index)
        result[index] = new SpectrumPoint(mzList[index], intensities[index]);
    }
    else if (status == HiveSymbols.SpectrumByAgilentFormatEfficientCompression)
    {
      double[] mzList;
      double[] intensities;
      this.DecodeSpectrumAgilentEfficient(out mzList, out intensities);
      result = new SpectrumPoint[mzList.Length];
      for (int index = 0; index < mzList.Length; ++index)
        result[index] = new SpectrumPoint(mzList[index], intensities[index]);
    }
    else
      throw new HiveException(string.Format(StringDecoder.Lookup(-1765055823), status, this.GetAbsolutePosition()));
    return result;
  }

  /// <summary>
  /// Reads a version-3 spectrum block that holds intensities only, with no mz values. Each block
  /// must carry one of the two Dad intensity statuses. As in ReadSpectrumPoints, a zero count
  /// returns an empty array without reading the end symbol.
  /// </summary>
  public double[] ReadSpectrumIntensities()
  {
    if (this.GetFormatVersion().Major != 3)
      throw new HiveException(string.Format(StringDecoder.Lookup(-1765056014), this.GetAbsolutePosition()));
    this.ExpectSymbol(HiveSymbols.BeginOfSpectrum);
    uint count = this.ReadSmallUInt();
    if (count != 0U)
    {
      if (count == 1U)
      {
        double[] single = this.ReadIntensityBlock();
        this.ExpectSymbol(HiveSymbols.EndOfSpectrum);
        return single;
      }
      double[] combined = this.ReadIntensityBlocks(count);
      this.ExpectSymbol(HiveSymbols.EndOfSpectrum);
      return combined;
    }
    return new double[0];
  }

  private double[] ReadIntensityBlocks(uint count)
  {
    List<double[]> blocks = new List<double[]>();
    int totalLength = 0;
    for (int index = 0; index < count; ++index)
    {
      double[] block = this.ReadIntensityBlock();
      totalLength += block.Length;
      blocks.Add(block);
    }
    double[] result = new double[totalLength];
    int destinationIndex = 0;
    for (int index = 0; index < count; ++index)
    {
      Array.Copy(blocks[index], 0, result, destinationIndex, blocks[index].Length);
      destinationIndex += blocks[index].Length;
    }
    return result;
  }

  private double[] ReadIntensityBlock()
  {
    HiveSymbols status = this.ReadSymbols();
    if (status == HiveSymbols.DadIntensitiesInsteadOfSpectrum)
    {
      double[] intensities;
      this.DecodeDadIntensities(out intensities);
      return intensities;
    }
    if (status == HiveSymbols.DadIntensitiesZstdEfficientCompression)
    {
      double[] intensities;
      this.DecodeDadIntensitiesEfficient(out intensities);
      return intensities;
    }
    throw new HiveException(string.Format(StringDecoder.Lookup(-1765055823), status, this.GetAbsolutePosition()));
  }

  /// <summary>
  /// Pairs caller-supplied mz values with the stored intensities by index. An empty intensity list
  /// gives every point zero intensity; if the intensities run out early, the remaining points get
  /// zero; intensities past mzList's length are dropped. Example: 3 mz values with 2 intensities
  /// give a third point with intensity 0.
  /// </summary>
  public SpectrumPoint[] ReadSpectrumWithIntensities(float[] mzList)
  {
    double[] intensities = this.ReadSpectrumIntensities();
    if (intensities.Length == 0)
      return mzList.Select(z => new SpectrumPoint(z, 0.0f)).ToArray();
    int length = mzList.Length;
    SpectrumPoint[] result = new SpectrumPoint[length];
    for (int index = 0; index < length; ++index)
      result[index] = intensities.Length <= index ? new SpectrumPoint(mzList[index], 0.0f) : new SpectrumPoint((double) mzList[index], intensities[index]);
    return result;
  }

  /// <summary>
  /// Decompresses into a plain array with Unwrap rather than through ReadCompressedBlock, so
  /// nothing goes back to the pool here. Layout: a tagged Int32 count, count float mz values, then
  /// count float intensities.
  /// </summary>
  private void DecodeSpectrumZstd(out float[] mzList, out float[] intensities)
  {
    int compressedLength = this.ReadInt32();
    byte[] compressed = this.ReadBytes(compressedLength, true);
    byte[] data = this.GetDecompressor().Unwrap((ReadOnlySpan<byte>) compressed).ToArray();
    if (data.Length < 5)
      throw new HiveException(StringDecoder.Lookup(-1765054644));
    int offset = 0;
    int count;
    if (!this.TryReadInt32(data, ref offset, out count))
      throw new HiveException(StringDecoder.Lookup(-1765055772));
    // 8 bytes per point: a float mz and a float intensity.
    this.CheckCount(data, offset, count, 8);
    int byteCount = count * 4;
    mzList = new float[count];
    intensities = new float[count];
    if (data.Length < offset + byteCount * 2)
      throw new HiveException(StringDecoder.Lookup(-1765054644));
    this.CopyInto(data, mzList, ref offset, byteCount);
    this.CopyInto(data, intensities, ref offset, byteCount);
  }

  private void DecodeSpectrumZstdDouble(out double[] mzList, out double[] intensities)
  {
    int compressedLength = this.ReadInt32();
    byte[] compressed = this.ReadBytes(compressedLength, true);
    byte[] data = this.GetDecompressor().Unwrap((ReadOnlySpan<byte>) compressed).ToArray();
    if (data.Length < 5)
      throw new HiveException(StringDecoder.Lookup(-1765054644));
    int offset = 0;
    int count;
    if (!this.TryReadInt32(data, ref offset, out count))
      throw new HiveException(StringDecoder.Lookup(-1765055772));
    // 16 bytes per point: two doubles.
    this.CheckCount(data, offset, count, 16);
    int byteCount = count * 8;
    mzList = new double[count];
    intensities = new double[count];
    if (data.Length < offset + byteCount * 2)
      throw new HiveException(StringDecoder.Lookup(-1765054644));
    this.CopyInto(data, mzList, ref offset, byteCount);
    this.CopyInto(data, intensities, ref offset, byteCount);
  }

  /// <summary>
  /// Layout: three tagged doubles a, b and c, a tagged Int32 count, count Int32 deltas and count
  /// float intensities. The 32-byte minimum is exactly that header: three 9-byte doubles plus the
  /// 5-byte count.
  /// </summary>
  private void DecodeSpectrumMzZstd(out int[] deltas, out float[] intensities, out double a, out double b, out double c)
  {
    int compressedLength = this.ReadInt32();
    byte[] compressed = this.ReadBytes(compressedLength, true);
    byte[] data = this.GetDecompressor().Unwrap((ReadOnlySpan<byte>) compressed).ToArray();
    if (data.Length < 32)
      throw new HiveException(StringDecoder.Lookup(-1765054644));
    int offset = 0;
    if (!this.TryReadDouble(data, ref offset, out a))
      throw new HiveException(StringDecoder.Lookup(-1765055666));
    if (!this.TryReadDouble(data, ref offset, out b))
      throw new HiveException(StringDecoder.Lookup(-1765055741));
    if (!this.TryReadDouble(data, ref offset, out c))
      throw new HiveException(StringDecoder.Lookup(-1765055528));
    int count;
    if (!this.TryReadInt32(data, ref offset, out count))
      throw new HiveException(StringDecoder.Lookup(-1765055772));
    this.CheckCount(data, offset, count, 8);
    int intensityByteCount = count * 4;
    int deltaByteCount = count * 4;
    deltas = new int[count];
    intensities = new float[count];
    if (data.Length < offset + deltaByteCount + intensityByteCount)
      throw new HiveException(StringDecoder.Lookup(-1765054644));
    this.CopyInto(data, deltas, ref offset, deltaByteCount);
    this.CopyInto(data, intensities, ref offset, intensityByteCount);
  }

  /// <summary>
  /// Buffers both arrays together, so in windowed mode a spectrum bigger than the window gets one
  /// reload sized to fit before the two copies.
  /// </summary>
  private void DecodeSpectrumRaw(out float[] mzList, out float[] intensities)
  {
    int count = this.ReadInt32();
    this.EnsureAvailable((long) count * 8L);
    int byteCount = count * 4;
    mzList = new float[count];
    intensities = new float[count];
    this.EnsureBuffered(byteCount * 2);
    this.ReadInto(mzList, byteCount);
    this.ReadInto(intensities, byteCount);
  }

  /// <summary>
  /// The same layout as DecodeSpectrumMzZstd, with the three doubles read as scale, offset and
  /// factor for the ConvertTimeOfFlight formula.
  /// </summary>
  private void DecodeSpectrumSciex(out int[] deltas, out float[] intensities, out double scale, out double offsetValue, out double factor)
  {
    int compressedLength = this.ReadInt32();
    byte[] compressed = this.ReadBytes(compressedLength, true);
    byte[] data = this.GetDecompressor().Unwrap((ReadOnlySpan<byte>) compressed).ToArray();
    if (data.Length < 32)
      throw new HiveException(StringDecoder.Lookup(-1765054644));
    int offset = 0;
    if (!this.TryReadDouble(data, ref offset, out scale))
      throw new HiveException(StringDecoder.Lookup(-1765055666));
    if (!this.TryReadDouble(data, ref offset, out offsetValue))
      throw new HiveException(StringDecoder.Lookup(-1765055741));
    if (!this.TryReadDouble(data, ref offset, out factor))
      throw new HiveException(StringDecoder.Lookup(-1765055528));
    int count;
    if (!this.TryReadInt32(data, ref offset, out count))
      throw new HiveException(StringDecoder.Lookup(-1765055772));
    this.CheckCount(data, offset, count, 8);
    int intensityByteCount = count * 4;
    int deltaByteCount = count * 4;
    deltas = new int[count];
    intensities = new float[count];
    if (data.Length < offset + deltaByteCount + intensityByteCount)
      throw new HiveException(StringDecoder.Lookup(-1765054644));
    this.CopyInto(data, deltas, ref offset, deltaByteCount);
    this.CopyInto(data, intensities, ref offset, intensityByteCount);
  }

  /// <summary>
  /// Inside the compressed block: a tagged Int32 count, then count raw floats, widened to double.
  /// </summary>
  private void DecodeDadIntensities(out double[] intensities)
  {
    byte[] data = this.ReadCompressedBlock();
    try
    {
      if (data.Length < 5)
        throw new HiveException(StringDecoder.Lookup(-1765054644));
      int offset = 0;
      int count;
      if (!this.TryReadInt32(data, ref offset, out count))
        throw new HiveException(StringDecoder.Lookup(-1765055772));
      int byteCount = count * 4;
      if (data.Length < offset + byteCount)
        throw new HiveException(StringDecoder.Lookup(-1765054644));
      float[] values = this.DecodeSingleArray(data, ref offset, count);
      intensities = Array.ConvertAll<float, double>(values, z => (double) z);
    }
    finally
    {
      ArrayPool<byte>.Shared.Return(data);
    }
  }

  /// <summary>
  /// Works like the chromatogram efficient decoder but with its own mode numbers, so the two tables
  /// must not be mixed: mode 5 here is int deltas with long intensities, which is mode 6 for
  /// chromatograms. Modes 0 and 1 use tagged UInt16 digits and unscaled intensities. Modes 2 and 3
  /// hold raw float mz. Modes 4 to 7 use small-uint digit counts for both arrays, with widths
  /// int/int, int/long, long/int and long/long.
  /// </summary>
  private void DecodeSpectrumEfficient(out double[] mzList, out double[] intensities)
  {
    byte[] data = this.ReadCompressedBlock();
    try
    {
      if (data == null || data.Length < 5)
        throw new HiveException(StringDecoder.Lookup(-1765054644));
      int offset = 0;
      uint mode;
      if (!this.TryReadSmallUInt(data, ref offset, out mode))
        throw new HiveException(StringDecoder.Lookup(-1765056078));
      int count;
      switch (mode)
      {
        case 0:
          ushort mzDigits0;
          if (!this.TryReadUInt16(data, ref offset, out mzDigits0))
            throw new HiveException(StringDecoder.Lookup(-1765055587));
          if (!this.TryReadInt32(data, ref offset, out count))
            throw new HiveException(StringDecoder.Lookup(-1765055772));
          int[] mzDeltas0 = this.DecodeInt32Planes(data, ref offset, count);
          int[] intensityValues0 = this.DecodeInt32Planes(data, ref offset, count);
          mzList = this.AccumulateScaled(mzDeltas0, Math.Pow(10.0, mzDigits0));
          intensities = Array.ConvertAll<int, double>(intensityValues0, z => (double) z);
          return;
        case 1:
          ushort mzDigits1;
          if (!this.TryReadUInt16(data, ref offset, out mzDigits1))
            throw new HiveException(StringDecoder.Lookup(-1765055587));
          if (!this.TryReadInt32(data, ref offset, out count))
            throw new HiveException(StringDecoder.Lookup(-1765055772));
          int[] mzDeltas1 = this.DecodeInt32Planes(data, ref offset, count);
          long[] intensityValues1 = this.DecodeInt64Planes(data, ref offset, count);
          mzList = this.AccumulateScaled(mzDeltas1, Math.Pow(10.0, mzDigits1));
          intensities = Array.ConvertAll<long, double>(intensityValues1, z => (double) z);
          return;
        case 2:
          if (!this.TryReadInt32(data, ref offset, out count))
            throw new HiveException(StringDecoder.Lookup(-1765055772));
          float[] mzValues2 = this.DecodeSingleArray(data, ref offset, count);
          int[] intensityValues2 = this.DecodeInt32Planes(data, ref offset, count);
          mzList = Array.ConvertAll<float, double>(mzValues2, z => (double) z);
          intensities = Array.ConvertAll<int, double>(intensityValues2, z => (double) z);
          return;
        case 3:
          if (!this.TryReadInt32(data, ref offset, out count))
            throw new HiveException(StringDecoder.Lookup(-1765055772));
          float[] mzValues3 = this.DecodeSingleArray(data, ref offset, count);
          long[] intensityValues3 = this.DecodeInt64Planes(data, ref offset, count);
          mzList = Array.ConvertAll<float, double>(mzValues3, z => (double) z);
          intensities = Array.ConvertAll<long, double>(intensityValues3, z => (double) z);
          return;
        case 4:
          uint mzDigits4;
          if (!this.TryReadSmallUInt(data, ref offset, out mzDigits4))
            throw new HiveException(StringDecoder.Lookup(-1765055879));
          uint intensityDigits4;
          if (!this.TryReadSmallUInt(data, ref offset, out intensityDigits4))
            throw new HiveException(StringDecoder.Lookup(-1765055942));
          if (!this.TryReadInt32(data, ref offset, out count))
            throw new HiveException(StringDecoder.Lookup(-1765055772));
          int[] mzDeltas4 = this.DecodeInt32Planes(data, ref offset, count);
          int[] intensityValues4 = this.DecodeInt32Planes(data, ref offset, count);
          mzList = this.AccumulateScaled(mzDeltas4, Math.Pow(10.0, mzDigits4));
          intensities = this.Scale(intensityValues4, Math.Pow(10.0, intensityDigits4));
          return;
        case 5:
          uint mzDigits5;
          if (!this.TryReadSmallUInt(data, ref offset, out mzDigits5))
            throw new HiveException(StringDecoder.Lookup(-1765055879));
          uint intensityDigits5;
          if (!this.TryReadSmallUInt(data, ref offset, out intensityDigits5))
            throw new HiveException(StringDecoder.Lookup(-1765055942));
          if (!this.TryReadInt32(data, ref offset, out count))
            throw new HiveException(StringDecoder.Lookup(-1765055772));
          int[] mzDeltas5 = this.DecodeInt32Planes(data, ref offset, count);
          long[] intensityValues5 = this.DecodeInt64Planes(data, ref offset, count);
          mzList = this.AccumulateScaled(mzDeltas5, Math.Pow(10.0, mzDigits5));
          intensities = this.Scale(intensityValues5, Math.Pow(10.0, intensityDigits5));
          return;
        case 6:
          uint mzDigits6;
          if (!this.TryReadSmallUInt(data, ref offset, out mzDigits6))
            throw new HiveException(StringDecoder.Lookup(-1765055879));
          uint intensityDigits6;
          if (!this.TryReadSmallUInt(data, ref offset, out intensityDigits6))
            throw new HiveException(StringDecoder.Lookup(-1765055942));
          if (!this.TryReadInt32(data, ref offset, out count))
            throw new HiveException(StringDecoder.Lookup(-1765055772));
          long[] mzDeltas6 = this.DecodeInt64Planes(data, ref offset, count);
          int[] intensityValues6 = this.DecodeInt32Planes(data, ref offset, count);
          mzList = this.AccumulateScaled(mzDeltas6, Math.Pow(10.0, mzDigits6));
          intensities = this.Scale(intensityValues6, Math.Pow(10.0, intensityDigits6));
          return;
        case 7:
          uint mzDigits7;
          if (!this.TryReadSmallUInt(data, ref offset, out mzDigits7))
            throw new HiveException(StringDecoder.Lookup(-1765055879));
          uint intensityDigits7;
          if (!this.TryReadSmallUInt(data, ref offset, out intensityDigits7))
            throw new HiveException(StringDecoder.Lookup(-1765055942));
          if (!this.TryReadInt32(data, ref offset, out count))
            throw new HiveException(StringDecoder.Lookup(-1765055772));
          long[] mzDeltas7 = this.DecodeInt64Planes(data, ref offset, count);
          long[] intensityValues7 = this.DecodeInt64Planes(data, ref offset, count);
          mzList = this.AccumulateScaled(mzDeltas7, Math.Pow(10.0, mzDigits7));
          intensities = this.Scale(intensityValues7, Math.Pow(10.0, intensityDigits7));
          return;
        default:
          throw new HiveException(string.Format(StringDecoder.Lookup(-1765053359), mode));
      }
    }
    finally
    {
      ArrayPool<byte>.Shared.Return(data);
    }
  }

  /// <summary>
  /// Combines the quadratic mz form with the efficient intensity encodings. The header is the mode,
  /// then an intensity digit count for modes 2 and 3 only, then the doubles a, b and c and the
  /// count. The int deltas come next, then the intensities in the mode's width; only modes 2 and 3
  /// scale them.
  /// </summary>
  private void DecodeSpectrumMzEfficient(out double[] mzList, out double[] intensities)
  {
    byte[] data = this.ReadCompressedBlock();
    try
    {
      if (data.Length < 32)
        throw new HiveException(StringDecoder.Lookup(-1765054644));
      int offset = 0;
      uint mode;
      if (!this.TryReadSmallUInt(data, ref offset, out mode))
        throw new HiveException(StringDecoder.Lookup(-1765056078));
      double divider = 1.0;
      if (mode > 1U && mode < 4U)
      {
        uint digits;
        if (!this.TryReadSmallUInt(data, ref offset, out digits))
          throw new HiveException(StringDecoder.Lookup(-1765055942));
        divider = Math.Pow(10.0, digits);
      }
      double a;
      if (!this.TryReadDouble(data, ref offset, out a))
        throw new HiveException(StringDecoder.Lookup(-1765055666));
      double b;
      if (!this.TryReadDouble(data, ref offset, out b))
        throw new HiveException(StringDecoder.Lookup(-1765055741));
      double c;
      if (!this.TryReadDouble(data, ref offset, out c))
        throw new HiveException(StringDecoder.Lookup(-1765055528));
      int count;
      if (!this.TryReadInt32(data, ref offset, out count))
        throw new HiveException(StringDecoder.Lookup(-1765055772));
      // This test assumes 4-byte intensities. For the long modes, the larger size is covered by
      // the CheckCount inside DecodeInt64Planes.
      if (data.Length < offset + count * 4 * 2)
        throw new HiveException(StringDecoder.Lookup(-1765054644));
      int[] deltas = this.DecodeInt32Planes(data, ref offset, count);
      switch (mode)
      {
        case 0:
          int[] values0 = this.DecodeInt32Planes(data, ref offset, count);
          intensities = Array.ConvertAll<int, double>(values0, z => (double) z);
          break;
        case 1:
          long[] values1 = this.DecodeInt64Planes(data, ref offset, count);
          intensities = Array.ConvertAll<long, double>(values1, z => (double) z);
          break;
        case 2:
          int[] values2 = this.DecodeInt32Planes(data, ref offset, count);
          intensities = this.Scale(values2, divider);
          break;
        case 3:
          long[] values3 = this.DecodeInt64Planes(data, ref offset, count);
          intensities = this.Scale(values3, divider);
          break;
        default:
          throw new HiveException(string.Format(StringDecoder.Lookup(-1765053359), mode));
      }
      // mz is rebuilt after the intensities are read, from the running int sum of the deltas
      // decoded earlier.
      int sum = 0;
      mzList = new double[count];
      for (int index = 0; index < deltas.Length; ++index)
      {
        sum += deltas[index];
        mzList[index] = a * sum * sum + b * sum + c;
      }
    }
    finally
    {
      ArrayPool<byte>.Shared.Return(data);
    }
  }

  /// <summary>
  /// Modes 4 to 7 read a digit count and scale intensities; modes 0 to 3 leave them unscaled. Even
  /// modes use int intensities, odd modes long. Modes 0, 1, 4 and 5 also hold an expanded count and
  /// a gap width, which InsertZeroPoints uses to add zero-intensity points before mz is computed;
  /// modes 2, 3, 6 and 7 use the stored points as they are.
  /// </summary>
  private void DecodeSpectrumSciexEfficient(out double[] mzList, out double[] intensities)
  {
    byte[] data = this.ReadCompressedBlock();
    try
    {
      if (data.Length < 32)
        throw new HiveException(StringDecoder.Lookup(-1765056078));
      int offset = 0;
      uint mode;
      if (!this.TryReadSmallUInt(data, ref offset, out mode))
        throw new HiveException(StringDecoder.Lookup(-1765053421));
      double divider = 1.0;
      if (mode > 3U && mode < 8U)
      {
        uint digits;
        if (!this.TryReadSmallUInt(data, ref offset, out digits))
          throw new HiveException(StringDecoder.Lookup(-1765055587));
        divider = Math.Pow(10.0, digits);
      }
      double scale;
      if (!this.TryReadDouble(data, ref offset, out scale))
        throw new HiveException(StringDecoder.Lookup(-1765055666));
      double offsetValue;
      if (!this.TryReadDouble(data, ref offset, out offsetValue))
        throw new HiveException(StringDecoder.Lookup(-1765055741));
      double factor;
      if (!this.TryReadDouble(data, ref offset, out factor))
        throw new HiveException(StringDecoder.Lookup(-1765055528));
      int count;
      int expandedCount;
      int gapWidth;
      int[] deltas;
      int[] expandedDeltas;
      int[] intValues;
      int[] expandedIntValues;
      long[] longValues;
      long[] expandedLongValues;
      switch (mode)
      {
        case 0:
          if (!this.TryReadInt32(data, ref offset, out count))
            throw new HiveException(StringDecoder.Lookup(-1765055772));
          if (!this.TryReadInt32(data, ref offset, out expandedCount))
            throw new HiveException(StringDecoder.Lookup(-1765055772));
          if (!this.TryReadInt32(data, ref offset, out gapWidth))
            throw new HiveException(StringDecoder.Lookup(-1765055772));
          deltas = this.DecodeInt32Planes(data, ref offset, count);
          intValues = this.DecodeInt32Planes(data, ref offset, count);
          this.InsertZeroPoints(gapWidth, expandedCount, deltas, intValues, out expandedDeltas, out expandedIntValues);
          mzList = this.ConvertTimeOfFlight(expandedDeltas, scale, offsetValue, factor);
          intensities = Array.ConvertAll<int, double>(expandedIntValues, z => (double) z);
          return;
        case 1:
          if (!this.TryReadInt32(data, ref offset, out count))
            throw new HiveException(StringDecoder.Lookup(-1765055772));
          if (!this.TryReadInt32(data, ref offset, out expandedCount))
            throw new HiveException(StringDecoder.Lookup(-1765055772));
          if (!this.TryReadInt32(data, ref offset, out gapWidth))
            throw new HiveException(StringDecoder.Lookup(-1765055772));
          deltas = this.DecodeInt32Planes(data, ref offset, count);
          longValues = this.DecodeInt64Planes(data, ref offset, count);
          this.InsertZeroPoints(gapWidth, expandedCount, deltas, longValues, out expandedDeltas, out expandedLongValues);
          mzList = this.ConvertTimeOfFlight(expandedDeltas, scale, offsetValue, factor);
          intensities = Array.ConvertAll<long, double>(expandedLongValues, z => (double) z);
          return;
        case 2:
          if (!this.TryReadInt32(data, ref offset, out count))
            throw new HiveException(StringDecoder.Lookup(-1765055772));
          deltas = this.DecodeInt32Planes(data, ref offset, count);
          intValues = this.DecodeInt32Planes(data, ref offset, count);
          mzList = this.ConvertTimeOfFlight(deltas, scale, offsetValue, factor);
          intensities = Array.ConvertAll<int, double>(intValues, z => (double) z);
          return;
        case 3:
          if (!this.TryReadInt32(data, ref offset, out count))
            throw new HiveException(StringDecoder.Lookup(-1765055772));
          deltas = this.DecodeInt32Planes(data, ref offset, count);
          longValues = this.DecodeInt64Planes(data, ref offset, count);
          mzList = this.ConvertTimeOfFlight(deltas, scale, offsetValue, factor);
          intensities = Array.ConvertAll<long, double>(longValues, z => (double) z);
          return;
        case 4:
          if (!this.TryReadInt32(data, ref offset, out count))
            throw new HiveException(StringDecoder.Lookup(-1765055772));
          if (!this.TryReadInt32(data, ref offset, out expandedCount))
            throw new HiveException(StringDecoder.Lookup(-1765055772));
          if (!this.TryReadInt32(data, ref offset, out gapWidth))
            throw new HiveException(StringDecoder.Lookup(-1765055772));
          deltas = this.DecodeInt32Planes(data, ref offset, count);
          intValues = this.DecodeInt32Planes(data, ref offset, count);
          this.InsertZeroPoints(gapWidth, expandedCount, deltas, intValues, out expandedDeltas, out expandedIntValues);
          mzList = this.ConvertTimeOfFlight(expandedDeltas, scale, offsetValue, factor);
          intensities = this.Scale(expandedIntValues, divider);
          return;
        case 5:
          if (!this.TryReadInt32(data, ref offset, out count))
            throw new HiveException(StringDecoder.Lookup(-1765055772));
          if (!this.TryReadInt32(data, ref offset, out expandedCount))
            throw new HiveException(StringDecoder.Lookup(-1765055772));
          if (!this.TryReadInt32(data, ref offset, out gapWidth))
            throw new HiveException(StringDecoder.Lookup(-1765055772));
          deltas = this.DecodeInt32Planes(data, ref offset, count);
          longValues = this.DecodeInt64Planes(data, ref offset, count);
          this.InsertZeroPoints(gapWidth, expandedCount, deltas, longValues, out expandedDeltas, out expandedLongValues);
          mzList = this.ConvertTimeOfFlight(expandedDeltas, scale, offsetValue, factor);
          intensities = this.Scale(expandedLongValues, divider);
          return;
        case 6:
          if (!this.TryReadInt32(data, ref offset, out count))
            throw new HiveException(StringDecoder.Lookup(-1765055772));
          deltas = this.DecodeInt32Planes(data, ref offset, count);
          intValues = this.DecodeInt32Planes(data, ref offset, count);
          mzList = this.ConvertTimeOfFlight(deltas, scale, offsetValue, factor);
          intensities = this.Scale(intValues, divider);
          return;
        case 7:
          if (!this.TryReadInt32(data, ref offset, out count))
            throw new HiveException(StringDecoder.Lookup(-1765055772));
          deltas = this.DecodeInt32Planes(data, ref offset, count);
          longValues = this.DecodeInt64Planes(data, ref offset, count);
          mzList = this.ConvertTimeOfFlight(deltas, scale, offsetValue, factor);
          intensities = this.Scale(longValues, divider);
          return;
        default:
          throw new HiveException(string.Format(StringDecoder.Lookup(-1765053359), mode));
      }
    }
    finally
    {
      ArrayPool<byte>.Shared.Return(data);
    }
  }

  /// <summary>
  /// The header holds the mode, two small-uint digit counts, then start index, step and count as
  /// tagged Int32 values, followed by ten raw doubles used as coefficients. mz comes from an index
  /// built from step-scaled deltas; intensities follow in int or long width and are divided by
  /// 10^intensityDigits.
  /// </summary>
  private void DecodeSpectrumAgilentEfficient(out double[] mzList, out double[] intensities)
  {
    byte[] data = this.ReadCompressedBlock();
    try
    {
      if (data.Length < 32)
        throw new HiveException(StringDecoder.Lookup(-1765056078));
      int offset = 0;
      uint mode;
      if (!this.TryReadSmallUInt(data, ref offset, out mode))
        throw new HiveException(StringDecoder.Lookup(-1765056078));
      uint timeDigits;
      // These reads are not checked. A mismatched tag leaves the value at 0 and the offset where
      // it was.
      this.TryReadSmallUInt(data, ref offset, out timeDigits);
      uint intensityDigits;
      this.TryReadSmallUInt(data, ref offset, out intensityDigits);
      int startIndex;
      this.TryReadInt32(data, ref offset, out startIndex);
      int step;
      this.TryReadInt32(data, ref offset, out step);
      int count;
      this.TryReadInt32(data, ref offset, out count);
      double timeDivider = Math.Pow(10.0, timeDigits);
      double intensityDivider = Math.Pow(10.0, intensityDigits);
      long index = startIndex;
      double[] coefficients = new double[10];
      // The coefficients are 80 untagged bytes in platform byte order, copied directly.
      Buffer.BlockCopy(data, offset, coefficients, 0, 80);
      offset += 80;
      int[] deltas = this.DecodeInt32Planes(data, ref offset, count);
      mzList = new double[count];
      for (int i = 0; i < count; ++i)
      {
        // The first point sits at startIndex, and its delta is not used; each later point adds
        // step * delta. Example: startIndex 1000, step 2 and later deltas 3, 5 give 1000, 1006,
        // 1016.
        index += i == 0 ? 0 : step * deltas[i];
        double time = index / timeDivider;
        // The squared term uses the unclamped time. The clamp to coefficients 8 and 9 below
        // affects only the correction.
        double mass = coefficients[0] * (time - coefficients[1]);
        mass *= mass;
        if (time < coefficients[8])
          time = coefficients[8];
        if (time > coefficients[9])
          time = coefficients[9];
        double correction = 0.0;
        // Each step multiplies by time twice, so the correction is c2*t + c3*t^3 + c4*t^5 + c5*t^7
        // + c6*t^9 + c7*t^11, odd powers only. Example: c2 = 1 with the rest 0 gives a correction
        // of t.
        for (int k = 7; k >= 2; --k)
        {
          correction = correction * time + coefficients[k];
          correction *= time;
        }
        mzList[i] = mass - correction;
      }
      // The intensities follow the deltas in the block, and the offset is already past the deltas.
      switch (mode)
      {
        case 0:
          int[] values0 = this.DecodeInt32Planes(data, ref offset, count);
          intensities = this.Scale(values0, intensityDivider);
          break;
        case 1:
          long[] values1 = this.DecodeInt64Planes(data, ref offset, count);
          intensities = this.Scale(values1, intensityDivider);
          break;
        default:
          throw new HiveException(string.Format(StringDecoder.Lookup(-1765053359), mode));
      }
    }
    finally
    {
      ArrayPool<byte>.Shared.Return(data);
    }
  }

  /// <summary>
  /// Modes 0 and 1 hold unscaled int and long intensities; modes 2 and 3 hold the same widths
  /// divided by 10^digits, with the digit count read right after the mode.
  /// </summary>
  private void DecodeDadIntensitiesEfficient(out double[] intensities)
  {
    byte[] data = this.ReadCompressedBlock();
    try
    {
      if (data.Length < 5)
        throw new HiveException(StringDecoder.Lookup(-1765054644));
      int offset = 0;
      uint mode;
      if (!this.TryReadSmallUInt(data, ref offset, out mode))
        throw new HiveException(StringDecoder.Lookup(-1765053421));
      double divider = 1.0;
      if (mode > 1U && mode < 4U)
      {
        uint digits;
        if (!this.TryReadSmallUInt(data, ref offset, out digits))
          throw new HiveException(StringDecoder.Lookup(-1765055942));
        divider = Math.Pow(10.0, digits);
      }
      int count;
      if (!this.TryReadInt32(data, ref offset, out count))
        throw new HiveException(StringDecoder.Lookup(-1765055772));
      switch (mode)
      {
        case 0:
          int[] values0 = this.DecodeInt32Planes(data, ref offset, count);
          intensities = Array.ConvertAll<int, double>(values0, z => (double) z);
          break;
        case 1:
          long[] values1 = this.DecodeInt64Planes(data, ref offset, count);
          intensities = Array.ConvertAll<long, double>(values1, z => (double) z);
          break;
        case 2:
          int[] values2 = this.DecodeInt32Planes(data, ref offset, count);
          intensities = this.Scale(values2, divider);
          break;
        case 3:
          long[] values3 = this.DecodeInt64Planes(data, ref offset, count);
          intensities = this.Scale(values3, divider);
          break;
        default:
          throw new HiveException(string.Format(StringDecoder.Lookup(-1765053359), mode));
      }
    }
    finally
    {
      ArrayPool<byte>.Shared.Return(data);
    }
  }

  /// <summary>
  /// Rebuilds a delta list with zero-value points around each run of stored points. A zero point
  /// goes gapWidth before the first stored point. Each delta larger than gapWidth becomes three
  /// entries: gapWidth to a zero, the remainder minus 2 * gapWidth to another zero, then gapWidth
  /// to the stored point. A final zero point goes gapWidth after the last. Example: gapWidth 1,
  /// deltas 10, 1, 5 and values 7, 8, 9 give positions 9, 10, 11, 12, 15, 16, 17 with values 0, 7,
  /// 8, 0, 0, 9, 0.
  /// </summary>
  private void InsertZeroPoints<T>(int gapWidth, int expandedCount, int[] deltas, T[] values, out int[] expandedDeltas, out T[] expandedValues)
  {
    // With n stored points the loop fills n + 2 slots plus two per large delta, so between n + 2
    // and 3n. The check allows 3 to 3n, and any slots past the filled ones keep delta 0 and the
    // default value.
    if (deltas.Length == 0 || expandedCount < 3 || expandedCount > (long) deltas.Length * 3L)
      throw new HiveException(StringDecoder.Lookup(-1765054644));
    expandedDeltas = new int[expandedCount];
    expandedValues = new T[expandedCount];
    expandedDeltas[0] = deltas[0] - gapWidth;
    expandedValues[0] = default (T);
    expandedDeltas[1] = gapWidth;
    expandedValues[1] = values[0];
    int target = 2;
    for (int index = 1; index < deltas.Length; ++index)
    {
      if (deltas[index] > gapWidth)
      {
        expandedDeltas[target] = gapWidth;
        expandedValues[target] = default (T);
        ++target;
        expandedDeltas[target] = deltas[index] - gapWidth * 2;
        expandedValues[target] = default (T);
        ++target;
        expandedDeltas[target] = gapWidth;
        expandedValues[target] = values[index];
        ++target;
      }
      else
      {
        expandedDeltas[target] = deltas[index];
        expandedValues[target] = values[index];
        ++target;
      }
    }
    expandedDeltas[target] = gapWidth;
    expandedValues[target] = default (T);
  }

  /// <summary>
  /// Accumulates the deltas into an int sum and maps each sum s to (scale * (s * factor -
  /// offset))^2. The single-value overload below applies the same formula to one given sum.
  /// </summary>
  private double[] ConvertTimeOfFlight(int[] deltas, double scale, double offset, double factor)
  {
    int sum = 0;
    double[] result = new double[deltas.Length];
    for (int index = 0; index < deltas.Length; ++index)
    {
      sum += deltas[index];
      double root = scale * (sum * factor - offset);
      result[index] = root * root;
    }
    return result;
  }

  private double ConvertTimeOfFlight(double value, double scale, double offset, double factor)
  {
    double root = scale * (value * factor - offset);
    return root * root;
  }

  /// <summary>
  /// Routes one point into every SpectralData target whose range contains its mz, and reports
  /// whether all targets are complete. A target is marked loaded the first time a point lies above
  /// its Max, which assumes points arrive in ascending mz order; points below a target's Min are
  /// skipped for that target. Example: ranges 100-200 and 150-300 with a point at 250 mark the
  /// first as loaded, add the point to the second, and return false.
  /// </summary>
  private bool DistributePoint(IReadOnlyList<SpectralData> targets, float mz, float intensity)
  {
    int completed = 0;
    foreach (SpectralData target in targets)
    {
      if (target.GetIsLoaded())
        ++completed;
      else if (!(target.GetRange().Min > mz))
      {
        if (target.GetRange().Max < mz)
        {
          target.SetIsLoaded(true);
          ++completed;
        }
        else
          target.GetSpectrumPoints().Add(new SpectrumPoint(mz, intensity));
      }
    }
    return completed == targets.Count;
  }

  /// <summary>
  /// Double overload with the same rules.
  /// </summary>
  private bool DistributePoint(IReadOnlyList<SpectralData> targets, double mz, double intensity)
  {
    int completed = 0;
    foreach (SpectralData target in targets)
    {
      if (target.GetIsLoaded())
        ++completed;
      else if (!(target.GetRange().Min > mz))
      {
        if (target.GetRange().Max < mz)
        {
          target.SetIsLoaded(true);
          ++completed;
        }
        else
          target.GetSpectrumPoints().Add(new SpectrumPoint(mz, intensity));
      }
    }
    return completed == targets.Count;
  }

  /// <summary>
  /// Runs only once. It closes the stream only when this reader created it, returns the window to
  /// the pool unless a decompressed array is current, and sets disposed so later calls do nothing.
  /// </summary>
  protected void DisposeCore(bool disposing)
  {
    if (this.disposed)
      return;
    if (this.ownsStream)
      this.stream?.Dispose();
    this.ReturnBuffer();
    this.disposed = true;
  }

  public void Dispose()
  {
    this.DisposeCore(true);
    GC.SuppressFinalize(this);
  }

  /// <summary>
  /// The finalizer runs the same cleanup when Dispose was never called.
  /// </summary>
  ~HiveStreamReader() => this.DisposeCore(false);
}
