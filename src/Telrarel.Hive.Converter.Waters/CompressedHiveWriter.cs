/*
 * Stages tagged binary values in a pooled byte array and writes them to a seekable stream, with
 * Zstandard compression (ZstdSharp `Compressor`) for bulk numeric payloads. Scalar `Write`
 * overloads emit a type byte or bit-packed prefix and then the value. Strings pick a length header
 * by byte count. Typed arrays are split into chunks below `MaxChunkLength`. Paired
 * position/intensity series are turned into scaled integers, deltas, zig-zag deltas or floats,
 * depending on the layout flags and on whether values fit Int32; they are packed into a work
 * buffer as byte planes, compressed, and appended after an Int32 length. Deferred mode
 * (`BeginBlock`, `FlushAndSealAsync`) holds every byte in memory so that `WriteChecksummedBlock`
 * can patch a reserved tag in place, or `CompressPending` can replace the pending bytes with their
 * compressed form. `GetPosition` adds `bufferPosition` to `streamPosition`, so each buffered flush
 * advances `streamPosition` by the bytes it wrote.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Telrarel.Hive.Converter;
using ZstdSharp;

internal sealed partial class CompressedHiveWriter : IDisposable
{
    /// <summary>
    /// When true, `WriteEncodedPair`, `WriteSeriesEncoded`, `WriteIndexedSeries` and `WriteValues`
    /// check this flag first and store plain 4-byte floats, compressed, instead of scaled integers.
    /// </summary>
    private bool compactLayout;

    /// <summary>
    /// Selects the fixed-scale packers, which round intensities to whole numbers and write no
    /// intensity precision. It is consulted only after `compactLayout` is found false.
    /// </summary>
    private bool sparseLayout;

    /// <summary>
    /// In `WriteFixedScalePair` this forces sub-format 4: intensities are scaled by a fixed 10^3
    /// and always stored as Int32 planes, without a fit check.
    /// </summary>
    private bool deltaLayout;

    /// <summary>
    /// For pairs, picks `WriteScaledPairChunk` (absolute scaled intensities) over
    /// `WriteDeltaScaledPair` when neither the compact, sparse nor delta flag is set.
    /// </summary>
    private bool scaledLayout;

    /// <summary>
    /// When false, `WriteDeltaScaledPair` discards the caller's intensity precision and uses the
    /// magnitude-based guess from `EstimatePrecision`.
    /// </summary>
    private bool sharedScale;

    /// <summary>
    /// Encodes `SectionTag` values and the length of ASCII strings shorter than 63 bytes; callers
    /// then OR a marker into the first encoded byte.
    /// </summary>
    protected BitCodec SmallPrefixEncoder = new BitCodec(6, false);

    /// <summary>
    /// Encodes string lengths below 2047 bytes for both ASCII and UTF-8. The first byte gets marker
    /// 160 (ASCII) or 168 (UTF-8) OR-ed in.
    /// </summary>
    protected BitCodec MediumPrefixEncoder = new BitCodec(11, false);

    /// <summary>
    /// Shared by the `ShortTag`, `ChunkId` and `BoundedUInt12` writers. Only the bits OR-ed into
    /// the first byte tell the bounded integer apart from the two tag kinds.
    /// </summary>
    protected BitCodec LargePrefixEncoder = new BitCodec(12, false);

    protected BitCodec HugePrefixEncoder = new BitCodec(18, false);

    /// <summary>
    /// Largest residual from `CurveFitter2.FitCurve` that still lets a series be stored as three
    /// coefficients. Anything above it falls back to storing positions explicitly.
    /// </summary>
    private double tolerance = 0.01;

    /// <summary>
    /// Decimal digits used to scale series positions (scale = 10^precision) in
    /// `PackFixedScaleSeries` and `PackScaledSeries`. For example, 5 gives a scale of 100000.
    /// </summary>
    private ushort primaryPrecision = 5;

    /// <summary>
    /// Decimal digits used to scale pair positions in `WriteFixedScalePair`, `WriteScaledPairChunk`
    /// and `WriteDeltaScaledPair`. The scaled variants may lower it per call through
    /// `ReducePrecision`.
    /// </summary>
    private ushort secondaryPrecision = 5;

    /// <summary>
    /// When false, `WriteSeriesEncoded` writes uncompressed float chunks, and `WriteSeriesPair`
    /// takes the `WritePlainPair` path.
    /// </summary>
    private bool scaledEncodingEnabled = true;

    private Stream stream;

    /// <summary>
    /// Size of the first rental, and the size `EnsureBuffer` and `PreallocateAsync` use when asked
    /// for 0. 262144 bytes is 256 KiB.
    /// </summary>
    private int defaultBufferSize = 262144;

    /// <summary>
    /// The size last asked for, not `buffer.Length`. `ArrayPool` may hand back a larger array, so
    /// growth decisions in `EnsureBuffer` compare against this request.
    /// </summary>
    private int bufferSize = 262144;

    /// <summary>
    /// Pooled staging array. Bytes [0, `bufferPosition`) are written but not yet sent to `stream`;
    /// in deferred mode they stay there until deferred mode ends.
    /// </summary>
    private byte[] buffer;

    private int bufferPosition;

    /// <summary>
    /// Stream offset that `buffer[0]` maps to. Buffered flushes and `WriteBytes` advance it, and
    /// `SeekTo` resets it from the stream.
    /// </summary>
    private long streamPosition;

    /// <summary>
    /// Scratch array reused across calls to pack payloads before compression. It keeps stale bytes,
    /// so callers use only the length their packer returns.
    /// </summary>
    private byte[] workBuffer;

    /// <summary>
    /// Reusable destination for compressor output. It is kept separate from `workBuffer` so a
    /// packed payload can be compressed without overlapping its source.
    /// </summary>
    private byte[] compressBuffer;

    /// <summary>
    /// Created on first use by `GetCompressor` and then shared by every compression call.
    /// </summary>
    private Compressor compressor;

    private int compressionLevel = 3;

    /// <summary>
    /// True only for the path constructor. It decides whether disposal closes `stream`.
    /// </summary>
    private bool ownsStream;

    /// <summary>
    /// While true, `FlushBuffer` and `FlushAsync` do nothing, and `EnsureCapacity` grows `buffer`
    /// instead of flushing. Every byte since the block began therefore stays addressable by its
    /// buffer offset.
    /// </summary>
    private bool deferredMode = false;

    /// <summary>
    /// 2^29 - 1 bytes. `WriteArray` splits an array into several length-prefixed chunks once its
    /// data plus 7 header bytes would exceed this.
    /// </summary>
    public static readonly int MaxChunkLength = 536870911;

    private bool disposed = false;

    public CompressedHiveWriter(string path)
    {
        // Creates or truncates the file. Read access is needed because `MoveBlock` reads back
        // data. A FileStream buffer size of 1 turns off FileStream's own buffering, since this
        // class buffers itself.
        stream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
        // Rented at the default size; the array may be larger than requested.
        buffer = ArrayPool<byte>.Shared.Rent(defaultBufferSize);
        bufferPosition = 0;
        ownsStream = true;
    }

    /// <summary>
    /// The caller keeps ownership, so disposal leaves this stream open. `SeekTo`, `MoveBlock` and
    /// `GetLength` need a seekable stream.
    /// </summary>
    public CompressedHiveWriter(Stream stream)
    {
        this.stream = stream;
        buffer = ArrayPool<byte>.Shared.Rent(defaultBufferSize);
        bufferPosition = 0;
    }

    /// <summary>
    /// Reached only when `Dispose` was not called. `DisposeCore(false)` returns the staging array
    /// without flushing it, so any buffered bytes are dropped.
    /// </summary>
    ~CompressedHiveWriter()
    {
        DisposeCore(false);
    }

    public double GetTolerance()
    {
        return tolerance;
    }

    public void SetTolerance(double value)
    {
        tolerance = value;
    }

    internal ushort GetPrimaryPrecision()
    {
        return primaryPrecision;
    }

    internal void SetPrimaryPrecision(ushort value)
    {
        primaryPrecision = value;
    }

    internal ushort GetSecondaryPrecision()
    {
        return secondaryPrecision;
    }

    internal void SetSecondaryPrecision(ushort value)
    {
        secondaryPrecision = value;
    }

    internal bool IsScaledEncodingEnabled()
    {
        return scaledEncodingEnabled;
    }

    internal void SetScaledEncodingEnabled(bool value)
    {
        scaledEncodingEnabled = value;
    }

    internal bool IsCompactLayout()
    {
        return compactLayout;
    }

    internal void SetCompactLayout(bool value)
    {
        compactLayout = value;
    }

    internal bool IsSparseLayout()
    {
        return sparseLayout;
    }

    internal void SetSparseLayout(bool value)
    {
        sparseLayout = value;
    }

    internal bool IsDeltaLayout()
    {
        return deltaLayout;
    }

    internal void SetDeltaLayout(bool value)
    {
        deltaLayout = value;
    }

    internal bool IsScaledLayout()
    {
        return scaledLayout;
    }

    internal void SetScaledLayout(bool value)
    {
        scaledLayout = value;
    }

    internal bool IsSharedScale()
    {
        return sharedScale;
    }

    internal void SetSharedScale(bool value)
    {
        sharedScale = value;
    }

    internal Stream GetStream()
    {
        return stream;
    }

    internal long GetPosition()
    {
        // Logical write offset, counting bytes still in the staging buffer. In deferred mode it is
        // where the next byte will land once the block is flushed.
        return streamPosition + bufferPosition;
    }

    internal Compressor GetCompressor()
    {
        // Built lazily at `compressionLevel` and cached for every later compression.
        return compressor ?? (compressor = new Compressor(compressionLevel));
    }

    /// <summary>
    /// Reports the stream's current length, which leaves out bytes still buffered; returns 0 when
    /// no stream is set.
    /// </summary>
    public long GetLength()
    {
        if (stream == null)
        {
            return 0L;
        }

        return stream.Length;
    }

    public void SeekTo(long position)
    {
        // Flushing first makes pending bytes land at the old position. In deferred mode the flush
        // does nothing, so those bytes stay buffered and are written later at the new position.
        FlushBuffer();
        stream.Seek(position, SeekOrigin.Begin);
        // Re-read from the stream rather than copied from `position`, so `GetPosition` matches the
        // real offset.
        streamPosition = stream.Position;
    }

    /// <summary>
    /// Flushes, then makes sure a staging buffer of at least `size` bytes was requested; 0 means
    /// the default size. For example, `EnsureBuffer(64)` with the usual 262144-byte buffer only
    /// flushes. A larger request returns the old array and rents a new one; the flush inside
    /// `ReleaseBuffer` has nothing left to write by then.
    /// </summary>
    public void EnsureBuffer(int size)
    {
        FlushBuffer();
        if (size == 0)
        {
            size = defaultBufferSize;
        }

        if (bufferSize < size)
        {
            ReleaseBuffer();
            buffer = ArrayPool<byte>.Shared.Rent(size);
            bufferSize = size;
        }
    }

    /// <summary>
    /// Same as `EnsureBuffer`, but the flush is awaited. `ReleaseBuffer` still calls the
    /// synchronous `FlushBuffer`, which finds nothing to write because `FlushAsync` has just
    /// emptied the buffer.
    /// </summary>
    public async Task PreallocateAsync(int size)
    {
        await FlushAsync();
        if (size == 0)
        {
            size = defaultBufferSize;
        }

        if (bufferSize < size)
        {
            ReleaseBuffer();
            buffer = ArrayPool<byte>.Shared.Rent(size);
            bufferSize = size;
        }
    }

    /// <summary>
    /// Writes `data` straight to the stream, bypassing the staging buffer. The flush beforehand
    /// keeps the earlier buffered bytes ahead of it in the output.
    /// </summary>
    public void WriteBytes(byte[] data)
    {
        FlushBuffer();
        stream.Write(data, 0, data.Length);
        streamPosition += data.Length;
    }

    /// <summary>
    /// Flushes, then returns the array to the pool. The field still points at the returned array,
    /// so `EnsureBuffer` replaces it right away, and after disposal it is not used again.
    /// </summary>
    internal void ReleaseBuffer()
    {
        if (buffer != null)
        {
            FlushBuffer();
            ArrayPool<byte>.Shared.Return(buffer);
        }
    }

    internal void FlushBuffer()
    {
        // Skipped in deferred mode so that buffered offsets stay valid for `WriteChecksummedBlock`
        // or `CompressPending`.
        if (bufferPosition != 0 && !deferredMode)
        {
            stream.Write(buffer, 0, bufferPosition);
            streamPosition += bufferPosition;
            bufferPosition = 0;
        }
    }

    /// <summary>
    /// Async counterpart of `FlushBuffer`, with the same deferred-mode rule; it does not resume on
    /// the captured context.
    /// </summary>
    internal async Task FlushAsync()
    {
        if (bufferPosition != 0 && !deferredMode)
        {
            await stream.WriteAsync(buffer, 0, bufferPosition).ConfigureAwait(continueOnCapturedContext: false);
            streamPosition += bufferPosition;
            bufferPosition = 0;
        }
    }

    /// <summary>
    /// Makes sure `count` more bytes fit after `bufferPosition`. A fit needs strictly more room
    /// than `count`, and a negative sum catches int overflow. Outside deferred mode, a buffer
    /// longer than `count` is simply flushed so writing restarts at 0; otherwise `EnsureBuffer`
    /// rents a bigger array. In deferred mode nothing may be flushed, so the array grows by 1.5x
    /// with its contents copied. Example: length 262144, position 262000 and count 200 triggers a
    /// flush.
    /// </summary>
    internal void EnsureCapacity(int count)
    {
        if (buffer.Length <= bufferPosition + count || bufferPosition + count < 0)
        {
            if (!deferredMode)
            {
                if (buffer.Length > count)
                {
                    FlushBuffer();
                    return;
                }

                EnsureBuffer(count);
                return;
            }

            // Repeats until the pending bytes plus `count` fit. Each pass copies the whole old
            // array, so every offset recorded since `BeginBlock` still points at the same bytes.
            while (buffer.Length <= bufferPosition + count)
            {
                byte[] grown = ArrayPool<byte>.Shared.Rent((int)((double)buffer.Length * 1.5));
                buffer.CopyTo(grown, 0);
                ArrayPool<byte>.Shared.Return(buffer);
                buffer = grown;
            }
        }
    }

    /// <summary>
    /// Async twin of `EnsureCapacity`. Outside deferred mode it awaits the flush or
    /// `PreallocateAsync`; in deferred mode it grows the array the same way.
    /// </summary>
    internal async Task EnsureCapacityAsync(int count)
    {
        if (buffer.Length <= bufferPosition + count || bufferPosition + count < 0)
        {
            if (!deferredMode)
            {
                if (buffer.Length > count)
                {
                    await FlushAsync();
                }
                else
                {
                    await PreallocateAsync(count);
                }
            }
            else while (buffer.Length <= bufferPosition + count)
            {
                byte[] grown = ArrayPool<byte>.Shared.Rent((int)((double)buffer.Length * 1.5));
                buffer.CopyTo(grown, 0);
                ArrayPool<byte>.Shared.Return(buffer);
                buffer = grown;
            }
        }
    }

    /// <summary>
    /// Copies all of `source` to `target` at `offset` and moves `offset` past it. There is no
    /// bounds check beyond the one `Buffer.BlockCopy` makes.
    /// </summary>
    private void CopyBlock(byte[] source, byte[] target, ref int offset)
    {
        Buffer.BlockCopy(source, 0, target, offset, source.Length);
        offset += source.Length;
    }

    /// <summary>
    /// `count` is a byte count, not an element count. This lets float, int or double arrays be
    /// copied as their raw in-memory bytes.
    /// </summary>
    private void CopyBlock(Array source, Array target, ref int offset, int count)
    {
        Buffer.BlockCopy(source, 0, target, offset, count);
        offset += count;
    }

    /// <summary>
    /// Appends to the staging buffer without checking room; callers reserve space with
    /// `EnsureCapacity` first.
    /// </summary>
    private void AppendBlock(Array source, int count)
    {
        Buffer.BlockCopy(source, 0, buffer, bufferPosition, count);
        bufferPosition += count;
    }

    /// <summary>
    /// Called only from `DisposeCore`. The fields keep their references, so the scratch arrays must
    /// not be used afterwards.
    /// </summary>
    private void ReturnWorkBuffers()
    {
        if (workBuffer != null)
        {
            ArrayPool<byte>.Shared.Return(workBuffer);
        }

        if (compressBuffer != null)
        {
            ArrayPool<byte>.Shared.Return(compressBuffer);
        }
    }

    /// <summary>
    /// The first call rents 1.5x `size` so that later, somewhat larger payloads reuse the same
    /// array. A reuse needs strictly more than `size` bytes; otherwise the array is replaced with
    /// one of exactly the requested size. Example: first call 1000 rents at least 1500, a later
    /// 1400 reuses it, and 2000 rents anew.
    /// </summary>
    private byte[] RentWorkBuffer(int size)
    {
        if (workBuffer == null)
        {
            workBuffer = ArrayPool<byte>.Shared.Rent((int)((double)size * 1.5));
            return workBuffer;
        }

        if (workBuffer.Length > size)
        {
            return workBuffer;
        }

        ArrayPool<byte>.Shared.Return(workBuffer);
        workBuffer = ArrayPool<byte>.Shared.Rent(size);
        return workBuffer;
    }

    /// <summary>
    /// Same reuse policy as `RentWorkBuffer`, for compressor output sized from
    /// `Compressor.GetCompressBound`.
    /// </summary>
    private byte[] RentCompressBuffer(int size)
    {
        if (compressBuffer == null)
        {
            compressBuffer = ArrayPool<byte>.Shared.Rent((int)((double)size * 1.5));
            return compressBuffer;
        }

        if (compressBuffer.Length > size)
        {
            return compressBuffer;
        }

        ArrayPool<byte>.Shared.Return(compressBuffer);
        compressBuffer = ArrayPool<byte>.Shared.Rent(size);
        return compressBuffer;
    }

    /// <summary>
    /// Flushing first empties the staging buffer, so outside deferred mode the block starts at
    /// buffer offset 0 and offsets later passed to `WriteChecksummedBlock` are buffer indices.
    /// </summary>
    internal void BeginBlock()
    {
        FlushBuffer();
        deferredMode = true;
    }

    /// <summary>
    /// Hashes `header` followed by `buffer[offset, offset+length)` with MD5, adds a version-based
    /// shift to each hash byte, and overwrites the bytes at `tagPosition` with the offset, the
    /// length and the 16 shifted hash bytes. Then it leaves deferred mode and flushes the whole
    /// block. `header` is hashed but never written. The caller must have reserved enough bytes at
    /// `tagPosition` for the three writes, since they overwrite in place.
    /// </summary>
    internal void WriteChecksummedBlock(byte[] header, int tagPosition, int offset, int length)
    {
        if (!deferredMode)
        {
            throw new Exception("未記録モードでない為、ブロックの登録に失敗しました。");
        }

        int index = 0;
        byte[] data = new byte[length + header.Length];
        Buffer.BlockCopy(buffer, offset, data, header.Length, length);
        Buffer.BlockCopy(header, 0, data, 0, header.Length);
        MD5 md5 = MD5.Create();
        byte[] hash = md5.ComputeHash(data);
        md5.Dispose();
        // The shift is 10 plus the selected format version's major, minor and build numbers,
        // truncated to a byte. For example, version 1.2.3 gives 16, and each hash byte then wraps
        // modulo 256.
        byte shift = (byte)(10 + HiveProperties.SelectedFileFormatVersion.Major + HiveProperties.SelectedFileFormatVersion.Minor + HiveProperties.SelectedFileFormatVersion.Build);
        for (index = 0; index < hash.Length; index++)
        {
            hash[index] += shift;
        }

        // `bufferPosition` is moved temporarily so that the `Write` calls patch the reserved tag;
        // it is restored before the flush so the full block goes out.
        int savedPosition = bufferPosition;
        bufferPosition = tagPosition;
        Write(new BoundedUInt12((uint)offset));
        Write((uint)length);
        Write(hash);
        bufferPosition = savedPosition;
        deferredMode = false;
        FlushBuffer();
    }

    /// <summary>
    /// Leaves deferred mode and replaces the pending bytes with a single length-prefixed compressed
    /// block (an Int32 with its type byte, then the compressed bytes). The result stays buffered
    /// and is not flushed here. An empty buffer writes nothing but still ends deferred mode.
    /// </summary>
    internal void CompressPending()
    {
        deferredMode = false;
        if (bufferPosition != 0)
        {
            byte[] compressedBuffer;
            try
            {
                int bound = Compressor.GetCompressBound(bufferPosition);
                compressedBuffer = RentCompressBuffer(bound);
                int compressedLength = GetCompressor().Wrap(buffer.AsSpan().Slice(0, bufferPosition), compressedBuffer.AsSpan());
                // Reset before `EnsureCapacity`. Deferred mode is already off, so a flush there
                // would otherwise write the uncompressed bytes to the stream.
                bufferPosition = 0;
                // 5 covers the type byte plus the 4-byte Int32 that `Write(int)` emits before the
                // compressed bytes.
                EnsureCapacity(compressedLength + 5);
                Write(compressedLength);
                AppendBlock(compressedBuffer, compressedLength);
            }
            catch (Exception)
            {
                throw;
            }
        }
    }

    /// <summary>
    /// Async counterpart of `BeginBlock`: it empties the buffer before deferring, so the block
    /// starts at buffer offset 0.
    /// </summary>
    internal async Task FlushAndSealAsync()
    {
        await FlushAsync();
        deferredMode = true;
    }

    /// <summary>
    /// Async counterpart of `CompressPending`. Unlike it, an empty buffer returns at once and
    /// leaves `deferredMode` as it was.
    /// </summary>
    internal async Task CompressBlockAsync()
    {
        if (bufferPosition == 0)
        {
            return;
        }

        deferredMode = false;
        byte[] compressedBuffer = RentCompressBuffer(Compressor.GetCompressBound(bufferPosition));
        try
        {
            int compressedLength = GetCompressor().Wrap(buffer.AsSpan().Slice(0, bufferPosition), compressedBuffer.AsSpan());
            bufferPosition = 0;
            await EnsureCapacityAsync(compressedLength + 5);
            Write(compressedLength);
            AppendBlock(compressedBuffer, compressedLength);
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Compresses into a pooled scratch array and copies out exactly the compressed bytes. Neither
    /// the stream nor the staging buffer is touched. The scratch array goes back to the pool on
    /// both success and failure.
    /// </summary>
    internal byte[] CompressToArray(byte[] data)
    {
        int bound = Compressor.GetCompressBound(data.Length);
        byte[] rented = ArrayPool<byte>.Shared.Rent(bound);
        try
        {
            int compressedLength = GetCompressor().Wrap(data, rented.AsSpan());
            byte[] result = new byte[compressedLength];
            Buffer.BlockCopy(rented, 0, result, 0, compressedLength);
            return result;
        }
        catch (Exception)
        {
            throw;
        }
        finally
        {
            ArrayPool<byte>.Shared.Return(rented);
        }
    }

    /// <summary>
    /// Seeks, which flushes pending bytes outside deferred mode, and writes the compressed bytes
    /// directly to the stream. Returns their count. `streamPosition` is not advanced by this write,
    /// so `GetPosition` does not include these bytes until the next `SeekTo`.
    /// </summary>
    internal int CompressToStreamAt(byte[] data, long position)
    {
        int bound = Compressor.GetCompressBound(data.Length);
        byte[] rented = ArrayPool<byte>.Shared.Rent(bound);
        try
        {
            int compressedLength = GetCompressor().Wrap(data, rented.AsSpan());
            SeekTo(position);
            stream.Write(rented, 0, compressedLength);
            return compressedLength;
        }
        catch (Exception)
        {
            throw;
        }
        finally
        {
            ArrayPool<byte>.Shared.Return(rented);
        }
    }

    /// <summary>
    /// Seeks to `position` and writes a small tagged header: begin tag, two ASCII strings, the blob
    /// length as Int64, false, and the end tag. It then writes the raw blob and truncates the
    /// stream so it ends right after the blob. Any older data beyond that point is cut off.
    /// </summary>
    internal void WriteBlobAt(byte[] blob, long position)
    {
        SeekTo(position);
        EnsureBuffer(64);
        Write(ShortTag.HeaderBegin);
        WriteString("header");
        WriteString("WatersManagerFile");
        Write((long)blob.Length);
        Write(false);
        Write(ShortTag.HeaderEnd);
        // Measured before the flush. `SeekTo` emptied the buffer first, so this count is exactly
        // the header's byte length.
        int headerLength = bufferPosition;
        FlushBuffer();
        stream.Write(blob, 0, blob.Length);
        // Sets the stream length to exactly position + header + blob. The header passed through
        // the staging buffer, but the blob went to the stream directly.
        stream.SetLength(blob.Length + position + headerLength);
    }

    /// <summary>
    /// Shifts every byte from `source` to the end of the stream by `destination` - `source`, like
    /// memmove on the stream. Neither `buffer` nor `streamPosition` is touched, so callers
    /// reposition with `SeekTo` afterwards. The span moved is held in an int.
    /// </summary>
    internal void MoveBlock(long source, long destination)
    {
        int chunkSize = defaultBufferSize;
        int remaining = (int)(GetLength() - source);
        long distance = destination - source;
        byte[] block = ArrayPool<byte>.Shared.Rent(chunkSize);
        // Uses the full rented length, which may exceed `defaultBufferSize`, so there are fewer
        // seek/read/write rounds.
        chunkSize = block.Length;
        try
        {
            long position;
            // Moving toward the end copies chunks from the tail backwards, so overlapping source
            // bytes are read before they are overwritten. Example: length 1000, source 400,
            // destination 600 moves [400,1000) to [600,1200), and the stream grows by writing past
            // its end.
            if (distance > 0)
            {
                position = GetLength();
                while (remaining > 0)
                {
                    int count = ((remaining < chunkSize) ? remaining : chunkSize);
                    long readPosition = position - count;
                    stream.Seek(readPosition, SeekOrigin.Begin);
                    stream.Read(block, 0, count);
                    stream.Seek(readPosition + distance, SeekOrigin.Begin);
                    stream.Write(block, 0, count);
                    position = readPosition;
                    remaining -= count;
                }
            }
            else
            {
                // Moving toward the start copies front to back for the same overlap reason. The
                // stream is then shortened by the distance. Example: source 600, destination 400
                // on length 1000 leaves length 800.
                position = source;
                while (remaining > 0)
                {
                    int count = ((remaining < chunkSize) ? remaining : chunkSize);
                    stream.Seek(position, SeekOrigin.Begin);
                    stream.Read(block, 0, count);
                    stream.Seek(position + distance, SeekOrigin.Begin);
                    stream.Write(block, 0, count);
                    position += count;
                    remaining -= count;
                }

                stream.SetLength(GetLength() + distance);
            }
        }
        catch
        {
            throw;
        }
        finally
        {
            ArrayPool<byte>.Shared.Return(block);
        }
    }

    /// <summary>
    /// Each `Write` overload encodes at `bufferPosition` through its matching `...At` writer and
    /// moves it forward. None of them checks capacity, so callers reserve room with
    /// `EnsureCapacity` first.
    /// </summary>
    public void Write(byte[] value)
    {
        WriteBytesAt(buffer, ref bufferPosition, value);
    }

    public void Write(bool value)
    {
        WriteBoolAt(buffer, ref bufferPosition, value);
    }

    public void Write(ShortTag value)
    {
        WriteShortTagAt(buffer, ref bufferPosition, value);
    }

    public void Write(ChunkId value)
    {
        WriteTypeTagAt(buffer, ref bufferPosition, value);
    }

    /// <summary>
    /// Section tags and chunk counts use the small-prefix codec with no marker bits, so they take a
    /// compact prefix form rather than a typed Int32.
    /// </summary>
    public void Write(SectionTag value)
    {
        WriteVarIntAt(buffer, ref bufferPosition, value);
    }

    /// <summary>
    /// Written as a long tag. Its first byte carries 144, which the short and type tags do not, so
    /// a reader can tell them apart.
    /// </summary>
    public void Write(BoundedUInt12 value)
    {
        WriteLongTagAt(buffer, ref bufferPosition, value);
    }

    public void Write(short value)
    {
        WriteInt16At(buffer, ref bufferPosition, value);
    }

    public void Write(ushort value)
    {
        WriteUInt16At(buffer, ref bufferPosition, value);
    }

    public void Write(int value)
    {
        WriteInt32At(buffer, ref bufferPosition, value);
    }

    public void Write(uint value)
    {
        WriteUInt32At(buffer, ref bufferPosition, value);
    }

    public void Write(long value)
    {
        WriteInt64At(buffer, ref bufferPosition, value);
    }

    public void Write(ulong value)
    {
        WriteUInt64At(buffer, ref bufferPosition, value);
    }

    public void Write(float value)
    {
        WriteSingleAt(buffer, ref bufferPosition, value);
    }

    public void Write(double value)
    {
        WriteDoubleAt(buffer, ref bufferPosition, value);
    }

    public void Write(decimal value)
    {
        WriteDecimalAt(buffer, ref bufferPosition, value);
    }

    public void Write(DateTime value)
    {
        WriteDateTimeAt(buffer, ref bufferPosition, value);
    }

    /// <summary>
    /// Copies raw bytes with no type byte or length, so a reader must already know the count, as
    /// with the 16-byte hash in `WriteChecksummedBlock`.
    /// </summary>
    public void WriteBytesAt(byte[] target, ref int offset, byte[] value)
    {
        Buffer.BlockCopy(value, 0, target, offset, value.Length);
        offset += value.Length;
    }

    /// <summary>
    /// A single marker byte with no payload; `WriteEmptyMarker` uses a different single byte.
    /// </summary>
    public void WriteNullMarker(byte[] target, ref int offset)
    {
        target[offset++] = 61;
    }

    public void WriteEmptyMarker(byte[] target, ref int offset)
    {
        target[offset++] = 60;
    }

    /// <summary>
    /// The whole value lives in the type byte: two distinct bytes for true and false, with no
    /// payload.
    /// </summary>
    public void WriteBoolAt(byte[] target, ref int offset, bool value)
    {
        if (value)
        {
            target[offset++] = 63;
        }
        else
        {
            target[offset++] = 62;
        }
    }

    /// <summary>
    /// Output length depends on the codec's encoding of `value`; the result is copied as-is.
    /// </summary>
    public void WriteVarIntAt(byte[] target, ref int offset, SectionTag value)
    {
        byte[] encoded = SmallPrefixEncoder.Encode((uint)value, 2, 1);
        CopyBlock(encoded, target, ref offset);
    }

    /// <summary>
    /// OR-ing 144 sets bit 4 on top of the 128 marker that `ShortTag` and `ChunkId` use, which
    /// separates bounded integers from tags in the first byte.
    /// </summary>
    public void WriteLongTagAt(byte[] target, ref int offset, BoundedUInt12 value)
    {
        byte[] encoded = LargePrefixEncoder.Encode((uint)value, 4, 2);
        encoded[0] |= 144;
        CopyBlock(encoded, target, ref offset);
    }

    /// <summary>
    /// `ShortTag` and `ChunkId` share the same codec call and marker, so their encoded bytes cannot
    /// be told apart by form.
    /// </summary>
    public void WriteShortTagAt(byte[] target, ref int offset, ShortTag value)
    {
        byte[] encoded = LargePrefixEncoder.Encode((uint)value, 4, 2);
        encoded[0] |= 128;
        CopyBlock(encoded, target, ref offset);
    }

    public void WriteTypeTagAt(byte[] target, ref int offset, ChunkId value)
    {
        byte[] encoded = LargePrefixEncoder.Encode((uint)value, 4, 2);
        encoded[0] |= 128;
        CopyBlock(encoded, target, ref offset);
    }

    /// <summary>
    /// Each fixed-width number is one type byte plus `BitConverter` bytes in machine byte order,
    /// for example 3 bytes for Int16 and 5 for Int32. That 5-byte size is why the compression paths
    /// reserve `compressedLength` + 5.
    /// </summary>
    public void WriteInt16At(byte[] target, ref int offset, short value)
    {
        target[offset++] = 192;
        byte[] bytes = BitConverter.GetBytes(value);
        CopyBlock(bytes, target, ref offset);
    }

    public void WriteUInt16At(byte[] target, ref int offset, ushort value)
    {
        target[offset++] = 193;
        byte[] bytes = BitConverter.GetBytes(value);
        CopyBlock(bytes, target, ref offset);
    }

    public void WriteInt32At(byte[] target, ref int offset, int value)
    {
        target[offset++] = 194;
        byte[] bytes = BitConverter.GetBytes(value);
        CopyBlock(bytes, target, ref offset);
    }

    public void WriteUInt32At(byte[] target, ref int offset, uint value)
    {
        target[offset++] = 195;
        byte[] bytes = BitConverter.GetBytes(value);
        CopyBlock(bytes, target, ref offset);
    }

    public void WriteInt64At(byte[] target, ref int offset, long value)
    {
        target[offset++] = 196;
        byte[] bytes = BitConverter.GetBytes(value);
        CopyBlock(bytes, target, ref offset);
    }

    public void WriteUInt64At(byte[] target, ref int offset, ulong value)
    {
        target[offset++] = 197;
        byte[] bytes = BitConverter.GetBytes(value);
        CopyBlock(bytes, target, ref offset);
    }

    public void WriteSingleAt(byte[] target, ref int offset, float value)
    {
        target[offset++] = 198;
        byte[] bytes = BitConverter.GetBytes(value);
        CopyBlock(bytes, target, ref offset);
    }

    public void WriteDoubleAt(byte[] target, ref int offset, double value)
    {
        target[offset++] = 199;
        byte[] bytes = BitConverter.GetBytes(value);
        CopyBlock(bytes, target, ref offset);
    }

    /// <summary>
    /// `decimal.GetBits` yields four Int32s, so this writes 1 + 16 bytes, raw in machine byte
    /// order.
    /// </summary>
    public void WriteDecimalAt(byte[] target, ref int offset, decimal value)
    {
        target[offset++] = 208;
        int[] bits = decimal.GetBits(value);
        Buffer.BlockCopy(bits, 0, target, offset, bits.Length * 4);
        offset += bits.Length * 4;
    }

    /// <summary>
    /// `ToBinary` keeps the DateTime Kind along with the ticks; 1 + 8 bytes.
    /// </summary>
    public void WriteDateTimeAt(byte[] target, ref int offset, DateTime value)
    {
        target[offset++] = 211;
        byte[] bytes = BitConverter.GetBytes(value.ToBinary());
        CopyBlock(bytes, target, ref offset);
    }

    /// <summary>
    /// Uses ASCII, where any non-ASCII character is encoded as a single replacement byte.
    /// </summary>
    public void WriteString(string value)
    {
        WriteStringEncoded(value, Encoding.ASCII);
    }

    /// <summary>
    /// Reserves 5 bytes beyond the text, enough for the largest length header (type byte + Int32).
    /// The encoding is matched by reference against the static `Encoding.ASCII` and `Encoding.UTF8`
    /// instances, so other encoding objects, even UTF-8 ones built separately, throw.
    /// </summary>
    public void WriteStringEncoded(string value, Encoding encoding)
    {
        if (encoding == Encoding.ASCII)
        {
            int byteCount = Encoding.ASCII.GetByteCount(value);
            EnsureCapacity(5 + byteCount);
            WriteAsciiString(buffer, ref bufferPosition, value, byteCount);
        }
        else if (encoding == Encoding.UTF8)
        {
            int byteCount2 = Encoding.UTF8.GetByteCount(value);
            EnsureCapacity(5 + byteCount2);
            WriteUtf8String(buffer, ref bufferPosition, value, byteCount2);
        }
        else
        {
            throw new Exception($"Not supported the Encoding.{encoding}.");
        }
    }

    /// <summary>
    /// Same dispatch as `WriteStringEncoded`, but writes into any target array with no capacity
    /// check.
    /// </summary>
    public void WriteStringAt(byte[] target, ref int offset, string value, Encoding encoding)
    {
        if (encoding == Encoding.ASCII)
        {
            int byteCount = Encoding.ASCII.GetByteCount(value);
            WriteAsciiString(target, ref offset, value, byteCount);
        }
        else if (encoding == Encoding.UTF8)
        {
            int byteCount2 = Encoding.UTF8.GetByteCount(value);
            WriteUtf8String(target, ref offset, value, byteCount2);
        }
        else
        {
            throw new Exception($"Not supported the Encoding.{encoding}.");
        }
    }

    /// <summary>
    /// Picks a length header by byte count, with exclusive bounds. Below 63 bytes, a small-prefix
    /// length with marker 64. Below 2047, a medium-prefix length with marker 160. Below 65535, type
    /// byte 200 and a UInt16. Otherwise type byte 202 and an Int32. Example: a 100-byte string
    /// takes the medium form, and exactly 63 bytes also goes medium.
    /// </summary>
    private void WriteAsciiString(byte[] target, ref int offset, string value, int byteCount)
    {
        byte[] bytes;
        if (byteCount < 63)
        {
            bytes = SmallPrefixEncoder.Encode(byteCount, 2, 1);
            bytes[0] |= 64;
            CopyBlock(bytes, target, ref offset);
            bytes = Encoding.ASCII.GetBytes(value);
            CopyBlock(bytes, target, ref offset);
        }
        else if (byteCount < 2047)
        {
            bytes = MediumPrefixEncoder.Encode(byteCount, 5, 2);
            bytes[0] |= 160;
            CopyBlock(bytes, target, ref offset);
            bytes = Encoding.ASCII.GetBytes(value);
            CopyBlock(bytes, target, ref offset);
        }
        else if (byteCount < 65535)
        {
            target[offset++] = 200;
            bytes = BitConverter.GetBytes((ushort)byteCount);
            CopyBlock(bytes, target, ref offset);
            bytes = Encoding.ASCII.GetBytes(value);
            CopyBlock(bytes, target, ref offset);
        }
        else
        {
            target[offset++] = 202;
            bytes = BitConverter.GetBytes(byteCount);
            CopyBlock(bytes, target, ref offset);
            bytes = Encoding.ASCII.GetBytes(value);
            CopyBlock(bytes, target, ref offset);
        }
    }

    /// <summary>
    /// Like `WriteAsciiString`, but with no short form. Below 2047 bytes it uses a medium prefix
    /// with marker 168, then type byte 201 with a UInt16, or type byte 203 with an Int32.
    /// </summary>
    private void WriteUtf8String(byte[] target, ref int offset, string value, int byteCount)
    {
        byte[] bytes;
        if (byteCount < 2047)
        {
            bytes = MediumPrefixEncoder.Encode(byteCount, 5, 2);
            bytes[0] |= 168;
            CopyBlock(bytes, target, ref offset);
            bytes = Encoding.UTF8.GetBytes(value);
            CopyBlock(bytes, target, ref offset);
        }
        else if (byteCount < 65535)
        {
            target[offset++] = 201;
            bytes = BitConverter.GetBytes((ushort)byteCount);
            CopyBlock(bytes, target, ref offset);
            bytes = Encoding.UTF8.GetBytes(value);
            CopyBlock(bytes, target, ref offset);
        }
        else
        {
            target[offset++] = 203;
            bytes = BitConverter.GetBytes(byteCount);
            CopyBlock(bytes, target, ref offset);
            bytes = Encoding.UTF8.GetBytes(value);
            CopyBlock(bytes, target, ref offset);
        }
    }

    /// <summary>
    /// Writes the type byte, a `SectionTag` chunk count, and then for each chunk an Int32 byte
    /// length followed by raw element bytes. Example: 200,000,000 ints total 800,000,000 bytes, so
    /// chunkCount = ceil(800e6 / 536870911) = 2 and elementsPerChunk = 100,000,000. Each chunk
    /// holds 400,000,000 bytes, and the last takes whatever elements remain.
    /// </summary>
    private void WriteArray<T>(T[] values, byte typeTag, int elementSize)
    {
        int headerSize = 7;
        long totalLength = (long)values.Length * (long)elementSize;
        // 7 bytes cover the type byte and the small count prefix written next.
        EnsureCapacity(headerSize);
        buffer[bufferPosition++] = typeTag;
        if (totalLength + headerSize > MaxChunkLength)
        {
            uint chunkCount = (uint)Math.Ceiling((double)totalLength / (double)MaxChunkLength);
            int elementsPerChunk = (int)Math.Ceiling((double)values.Length / (double)chunkCount);
            int chunkLength = elementsPerChunk * elementSize;
            Span<T> span = values;
            Write(new SectionTag(chunkCount));
            for (int i = 0; i < chunkCount; i++)
            {
                if (i == chunkCount - 1)
                {
                    // Computed from the elements left so a short final chunk is sized exactly; at
                    // this point `span` starts at the first unwritten element.
                    int lastLength = (values.Length - elementsPerChunk * i) * elementSize;
                    EnsureCapacity(5 + lastLength);
                    Write(lastLength);
                    // `ToArray` materialises the elements from the span's start, so `AppendBlock`
                    // copies the leading chunk's bytes from them. The span is then advanced by one
                    // chunk.
                    AppendBlock(span.ToArray(), lastLength);
                    continue;
                }

                EnsureCapacity(5 + chunkLength);
                Write(chunkLength);
                AppendBlock(span.ToArray(), chunkLength);
                span = span.Slice(elementsPerChunk);
            }
        }
        else
        {
            int length = (int)totalLength;
            // Arrays that fit are still framed as a single chunk, so readers use one format for
            // both cases.
            Write(new SectionTag(1u));
            Write(length);
            EnsureCapacity(length);
            AppendBlock(values, length);
        }
    }

    public void Write(short[] values)
    {
        WriteArray(values, 224, 2);
    }

    public void Write(ushort[] values)
    {
        WriteArray(values, 225, 2);
    }

    public void Write(int[] values)
    {
        WriteArray(values, 226, 4);
    }

    public void Write(uint[] values)
    {
        WriteArray(values, 227, 4);
    }

    public void Write(long[] values)
    {
        WriteArray(values, 228, 8);
    }

    public void Write(ulong[] values)
    {
        WriteArray(values, 229, 8);
    }

    /// <summary>
    /// Flushes right after writing so that a large array does not linger in the staging buffer.
    /// Float and double arrays are written only through this path.
    /// </summary>
    private void WriteArrayAndFlush<T>(T[] values, byte typeTag, int elementSize)
    {
        WriteArray(values, typeTag, elementSize);
        FlushBuffer();
    }

    public void WriteInt16Array(short[] values)
    {
        WriteArrayAndFlush(values, 224, 2);
    }

    public void WriteUInt16Array(ushort[] values)
    {
        WriteArrayAndFlush(values, 225, 2);
    }

    public void WriteInt32Array(int[] values)
    {
        WriteArrayAndFlush(values, 226, 4);
    }

    public void WriteUInt32Array(uint[] values)
    {
        WriteArrayAndFlush(values, 227, 4);
    }

    public void WriteInt64Array(long[] values)
    {
        WriteArrayAndFlush(values, 228, 8);
    }

    public void WriteUInt64Array(ulong[] values)
    {
        WriteArrayAndFlush(values, 229, 8);
    }

    public void WriteSingleArray(float[] values)
    {
        WriteArrayAndFlush(values, 230, 4);
    }

    public void WriteDoubleArray(double[] values)
    {
        WriteArrayAndFlush(values, 231, 8);
    }

    /// <summary>
    /// Copies `count` elements starting at `start` into a new array of that size.
    /// </summary>
    private T[] Slice<T>(T[] values, int start, int count)
    {
        T[] result = new T[count];
        Array.Copy(values, start, result, 0, count);
        return result;
    }

    /// <summary>
    /// Compresses the first `length` bytes of `data` (normally `workBuffer`) into `compressBuffer`,
    /// then appends the Int32 compressed length and the compressed bytes to the staging buffer.
    /// Callers write the `ChunkId` first, so it stays uncompressed in front.
    /// </summary>
    private void CompressAndAppend(byte[] data, int length)
    {
        byte[] compressedBuffer;
        try
        {
            int bound = Compressor.GetCompressBound(length);
            compressedBuffer = RentCompressBuffer(bound);
            int compressedLength = GetCompressor().Wrap(data.AsSpan().Slice(0, length), compressedBuffer.AsSpan());
            EnsureCapacity(compressedLength + 5);
            Write(compressedLength);
            AppendBlock(compressedBuffer, compressedLength);
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Async variant of `CompressAndAppend`; only the capacity check is awaited, so a needed flush
    /// is asynchronous.
    /// </summary>
    private async Task CompressDataAsync(byte[] data, int length)
    {
        byte[] compressedBuffer;
        try
        {
            int bound = Compressor.GetCompressBound(length);
            compressedBuffer = RentCompressBuffer(bound);
            int compressedLength = GetCompressor().Wrap(data.AsSpan().Slice(0, length), compressedBuffer.AsSpan());
            await EnsureCapacityAsync(compressedLength + 5);
            Write(compressedLength);
            AppendBlock(compressedBuffer, compressedLength);
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Checks the scaled but not yet rounded values against Int32 limits. A value such as
    /// 2147483647.4 passes and later rounds to 2147483647.
    /// </summary>
    private bool FitsInt32(double[] values, double scale)
    {
        for (int i = 0; i < values.Length; i++)
        {
            if (values[i] * scale > 2147483647.0 || values[i] * scale < -2147483648.0)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Checks the first scaled value and every difference between neighbours, matching the delta
    /// encoders whose first output is the value itself. Example: 1000.0 and 1000.5 at scale 10^5
    /// give 1e8 and a delta of 50000, both in range.
    /// </summary>
    private bool DeltasFitInt32(double[] values, double scale)
    {
        if (values[0] * scale > 2147483647.0 || values[0] * scale < -2147483648.0)
        {
            return false;
        }

        for (int i = 1; i < values.Length; i++)
        {
            double delta = values[i] * scale - values[i - 1] * scale;
            if (delta > 2147483647.0 || delta < -2147483648.0)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Unscaled check, used where intensities are only rounded to whole numbers.
    /// </summary>
    private bool FitsInt32(double[] values)
    {
        for (int i = 0; i < values.Length; i++)
        {
            if (values[i] > 2147483647.0 || values[i] < -2147483648.0)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// The float literal rounds to 2^31, so the bounds differ slightly from the double versions.
    /// </summary>
    private bool FitsInt32(float[] values)
    {
        for (int i = 0; i < values.Length; i++)
        {
            if (values[i] > 2.1474836E+09f || values[i] < -2.1474836E+09f)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Counts the digits after the decimal point in the invariant-culture string form. Zero, whole
    /// numbers and exponent-form strings count as 0. Example: 12.345 gives 3 and 100 gives 0.
    /// </summary>
    private int CountDecimals(double value)
    {
        if (value == 0.0)
        {
            return 0;
        }

        string text = value.ToString(CultureInfo.InvariantCulture);
        if (text.Contains("E"))
        {
            return 0;
        }

        string[] parts = text.Split('.');
        if (parts.Length == 1)
        {
            return 0;
        }

        return parts[1].Length;
    }

    /// <summary>
    /// Lowers `precision` to the most decimals any non-zero value shows. It stops early, leaving
    /// `precision` unchanged, as soon as one value needs as many digits as the current precision.
    /// Example: precision 5 with {1.5, 2.25} becomes 2; all zeros become 0. Values printed in
    /// exponent form count as 0 decimals, so they never block the reduction.
    /// </summary>
    private void ReducePrecision(double[] values, ref ushort precision)
    {
        int maxDecimals = 0;
        for (int i = 0; i < values.Length; i++)
        {
            if (!(values[i] == 0.0))
            {
                int decimals = CountDecimals(values[i]);
                if (decimals >= precision)
                {
                    return;
                }

                if (decimals > maxDecimals)
                {
                    maxDecimals = (ushort)decimals;
                }
            }
        }

        if (maxDecimals < precision)
        {
            precision = (ushort)maxDecimals;
        }
    }

    /// <summary>
    /// Chooses decimal digits from the largest absolute value, with exclusive thresholds. Above
    /// 10000 gives 0, above 1000 gives 1, above 100 gives 2, above 10 gives 3, and 4 otherwise.
    /// Example: a maximum of 523.1 gives 2. `Max` and `Min` throw on an empty array.
    /// </summary>
    private ushort EstimatePrecision(double[] values)
    {
        double max = values.Max();
        double min = values.Min();
        double magnitude = Math.Max(Math.Abs(max), Math.Abs(min));
        if (magnitude > 10000.0)
        {
            return 0;
        }

        if (magnitude > 1000.0)
        {
            return 1;
        }

        if (magnitude > 100.0)
        {
            return 2;
        }

        if (magnitude > 10.0)
        {
            return 3;
        }

        return 4;
    }

    private int[] RoundToInt32Array(double[] values)
    {
        // `Math.Round` without a mode rounds midpoints to even, here and in every conversion
        // below; for example, 2.5 becomes 2 and 3.5 becomes 4.
        return Array.ConvertAll(values, (double value) => (int)Math.Round(value));
    }

    public static float[] ToSingleArray(double[] values)
    {
        // Narrowing to float keeps about 7 significant digits, so large or finely scaled positions
        // lose precision.
        return Array.ConvertAll(values, (double value) => (float)value);
    }

    public static float[] ToSingleArrayRounded(double[] values)
    {
        return Array.ConvertAll(values, (double value) => (float)Math.Round(value));
    }

    public static long[] ToInt64ArrayRounded(double[] values)
    {
        return Array.ConvertAll(values, (double value) => (long)Math.Round(value));
    }

    /// <summary>
    /// Delta encodes rounded scaled values. `previous` starts at 0, so the first output is the
    /// value itself, and it accumulates the rounded values so rounding errors do not drift.
    /// Example: {1.23, 1.25, 1.30} at scale 100 gives {123, 2, 5}. The int cast keeps only the low
    /// 32 bits, so callers check ranges first.
    /// </summary>
    private int[] ToDeltaInt32(double[] values, double scale)
    {
        int[] result = new int[values.Length];
        long previous = 0L;
        for (int i = 0; i < values.Length; i++)
        {
            long delta = (long)Math.Round(values[i] * scale) - previous;
            previous += delta;
            result[i] = (int)delta;
        }

        return result;
    }

    /// <summary>
    /// Same delta scheme as `ToDeltaInt32`, used by the pair writers.
    /// </summary>
    private int[] ToScaledDeltaInt32(double[] values, double scale)
    {
        int[] result = new int[values.Length];
        long previous = 0L;
        for (int i = 0; i < values.Length; i++)
        {
            long delta = (long)Math.Round(values[i] * scale) - previous;
            previous += delta;
            result[i] = (int)delta;
        }

        return result;
    }

    /// <summary>
    /// Int64 form of the same delta scheme, for positions whose deltas fail the Int32 check.
    /// </summary>
    private long[] ToScaledDeltaInt64(double[] values, double scale)
    {
        long[] result = new long[values.Length];
        long previous = 0L;
        for (int i = 0; i < values.Length; i++)
        {
            long delta = (long)Math.Round(values[i] * scale) - previous;
            previous += delta;
            result[i] = delta;
        }

        return result;
    }

    /// <summary>
    /// Absolute, not delta, scaling with midpoint-to-even rounding. Example: 0.125 at scale 100 is
    /// 12.5, which becomes 12.
    /// </summary>
    private int[] ScaleToInt32Array(double[] values, double scale)
    {
        int[] result = new int[values.Length];
        for (int i = 0; i < values.Length; i++)
        {
            int scaled = (int)Math.Round(values[i] * scale);
            result[i] = scaled;
        }

        return result;
    }

    private long[] ScaleToInt64Array(double[] values, double scale)
    {
        long[] result = new long[values.Length];
        for (int i = 0; i < values.Length; i++)
        {
            long scaled = (long)Math.Round(values[i] * scale);
            result[i] = scaled;
        }

        return result;
    }

    /// <summary>
    /// Takes deltas of rounded scaled values and maps each through `ZigZagEncode`, so small
    /// negative steps become small non-negative numbers. Example: {1.0, 0.5} at scale 10 gives
    /// scaled {10, 5}, deltas {10, -5}, and encoded {19, 10}.
    /// </summary>
    private int[] ToZigZagDeltaInt32(double[] values, double scale)
    {
        int[] result = new int[values.Length];
        long previous = 0L;
        for (int i = 0; i < values.Length; i++)
        {
            long scaled = (long)Math.Round(values[i] * scale);
            result[i] = ZigZagEncode((int)(scaled - previous));
            previous = scaled;
        }

        return result;
    }

    /// <summary>
    /// Positive values map to odd 2v - 1 and non-positive values to even -2v. Example: 1 gives 1, 2
    /// gives 3, 0 gives 0, -1 gives 2, -3 gives 6. Magnitudes beyond 1073741823 take separate
    /// branches whose doubled result wraps in unchecked arithmetic.
    /// </summary>
    public static int ZigZagEncode(int value)
    {
        if (value > 0)
        {
            if (value > 1073741823)
            {
                return 2 * value;
            }

            return 2 * value - 1;
        }

        if (value < -1073741823)
        {
            return -2 * value - 1;
        }

        return -2 * value;
    }

    /// <summary>
    /// For non-negative input, odd values decode to (v + 1) / 2 and even values to -v / 2. Example:
    /// 19 gives 10 and 10 gives -5. The negative-input branches handle the wrapped outputs of the
    /// large-magnitude encode branches; for example, int.MinValue decodes back to 1073741824.
    /// </summary>
    public static int ZigZagDecode(int value)
    {
        if (value >= 0)
        {
            if (value % 2 == 0)
            {
                return value / -2;
            }

            return (value + 1) / 2;
        }

        if (value % 2 == 0)
        {
            return value / 2 + int.MinValue;
        }

        return (value + 1) / -2 + int.MinValue;
    }

    /// <summary>
    /// Keeps the first and last points. Inside a run of zero intensities it keeps only the first
    /// zero and the zero just before the next non-zero value, so the run's edges survive. Example:
    /// intensities [5,0,0,0,0,7] keep indices 0, 1, 4 and 5. Empty input returns the original
    /// arrays; a single point is kept once. Both arrays must be the same length.
    /// </summary>
    private (double[], double[]) DropZeroRuns(double[] positions, double[] intensities)
    {
        List<double> keptPositions = new List<double>();
        List<double> keptIntensities = new List<double>();
        if (positions.Length == 0)
        {
            return (positions, intensities);
        }

        keptPositions.Add(positions[0]);
        keptIntensities.Add(intensities[0]);
        bool inZeroRun = false;
        // Index i + 1 is always valid here because the loop stops before the last element.
        for (int i = 1; i < positions.Length - 1; i++)
        {
            if (intensities[i] == 0.0)
            {
                if (inZeroRun)
                {
                    if (intensities[i + 1] == 0.0)
                    {
                        continue;
                    }

                    inZeroRun = false;
                }
                else
                {
                    inZeroRun = true;
                }
            }
            else
            {
                inZeroRun = false;
            }

            keptPositions.Add(positions[i]);
            keptIntensities.Add(intensities[i]);
        }

        if (positions.Length > 1)
        {
            keptPositions.Add(positions[positions.Length - 1]);
            keptIntensities.Add(intensities[intensities.Length - 1]);
        }
        return (keptPositions.ToArray(), keptIntensities.ToArray());
    }

    /// <summary>
    /// Applies the `DropZeroRuns` rule to one array and records, for each kept element, its index
    /// distance from the previously kept one; the first distance is 0. Example: [5,0,0,0,0,7] gives
    /// intervals [0,1,3,1] and values [5,0,0,7]. An empty array throws at `values[0]`.
    /// </summary>
    private void CompressZeroRuns(float[] values, out int[] intervals, out float[] keptValues)
    {
        List<int> intervalList = new List<int>();
        List<float> valueList = new List<float>();
        intervalList.Add(0);
        valueList.Add(values[0]);
        bool inZeroRun = false;
        int lastIndex = 0;
        for (int i = 1; i < values.Length - 1; i++)
        {
            if (values[i] == 0f)
            {
                if (inZeroRun)
                {
                    if (values[i + 1] == 0f)
                    {
                        continue;
                    }

                    inZeroRun = false;
                }
                else
                {
                    inZeroRun = true;
                }
            }
            else
            {
                inZeroRun = false;
            }

            intervalList.Add(i - lastIndex);
            lastIndex = i;
            valueList.Add(values[i]);
        }

        // The last element is always kept, with its gap from the last kept index.
        intervalList.Add(values.Length - 1 - lastIndex);
        valueList.Add(values[values.Length - 1]);
        intervals = intervalList.ToArray();
        keptValues = valueList.ToArray();
    }

    /// <summary>
    /// Int32 form of the zero-run compaction, used after scaling or rounding intensities to
    /// integers.
    /// </summary>
    private void CompressZeroRuns(int[] values, out int[] intervals, out int[] keptValues)
    {
        List<int> intervalList = new List<int>();
        List<int> valueList = new List<int>();
        intervalList.Add(0);
        valueList.Add(values[0]);
        bool inZeroRun = false;
        int lastIndex = 0;
        for (int i = 1; i < values.Length - 1; i++)
        {
            if (values[i] == 0)
            {
                if (inZeroRun)
                {
                    if (values[i + 1] == 0)
                    {
                        continue;
                    }

                    inZeroRun = false;
                }
                else
                {
                    inZeroRun = true;
                }
            }
            else
            {
                inZeroRun = false;
            }

            intervalList.Add(i - lastIndex);
            lastIndex = i;
            valueList.Add(values[i]);
        }

        intervalList.Add(values.Length - 1 - lastIndex);
        valueList.Add(values[values.Length - 1]);
        intervals = intervalList.ToArray();
        keptValues = valueList.ToArray();
    }

    /// <summary>
    /// Int64 form of the zero-run compaction, for intensities that fail the Int32 range check.
    /// </summary>
    private void CompressZeroRuns(long[] values, out int[] intervals, out long[] keptValues)
    {
        List<int> intervalList = new List<int>();
        List<long> valueList = new List<long>();
        intervalList.Add(0);
        valueList.Add(values[0]);
        bool inZeroRun = false;
        int lastIndex = 0;
        for (int i = 1; i < values.Length - 1; i++)
        {
            if (values[i] == 0L)
            {
                if (inZeroRun)
                {
                    if (values[i + 1] == 0L)
                    {
                        continue;
                    }

                    inZeroRun = false;
                }
                else
                {
                    inZeroRun = true;
                }
            }
            else
            {
                inZeroRun = false;
            }

            intervalList.Add(i - lastIndex);
            lastIndex = i;
            valueList.Add(values[i]);
        }

        intervalList.Add(values.Length - 1 - lastIndex);
        valueList.Add(values[values.Length - 1]);
        intervals = intervalList.ToArray();
        keptValues = valueList.ToArray();
    }

    /// <summary>
    /// Rejects arrays of different lengths. An empty pair is written as begin tag, count 0 and end
    /// tag, with no payload. Otherwise `scaledEncodingEnabled` picks `WriteScaledPair` or
    /// `WritePlainPair`.
    /// </summary>
    public void WriteSeriesPair(double[] positions, double[] intensities, ushort precision)
    {
        if (positions.Length != intensities.Length)
        {
            throw new HiveConversionCoreException("點數がマツチしません。");
        }

        if (positions.Length == 0)
        {
            EnsureCapacity(5);
            Write(ChunkId.PairBegin);
            Write(new SectionTag(0u));
            Write(ChunkId.PairEnd);
        }
        else if (IsScaledEncodingEnabled())
        {
            WriteScaledPair(positions, intensities, precision);
        }
        else
        {
            WritePlainPair(positions, intensities);
        }
    }

    /// <summary>
    /// Uncompressed layout: chunk id, Int32 point count, then every position and then every
    /// intensity as 4-byte floats, in planar rather than interleaved order.
    /// </summary>
    private void WriteFloatPair(double[] positions, double[] intensities, int size)
    {
        EnsureCapacity(size + 7);
        Write(ChunkId.FloatPair);
        Write(positions.Length);
        int byteLength = positions.Length * 4;
        float[] floatPositions = ToSingleArray(positions);
        float[] floatIntensities = ToSingleArray(intensities);
        Buffer.BlockCopy(floatPositions, 0, buffer, bufferPosition, byteLength);
        bufferPosition += byteLength;
        Buffer.BlockCopy(floatIntensities, 0, buffer, bufferPosition, byteLength);
        bufferPosition += byteLength;
    }

    /// <summary>
    /// Order matters: compact wins over everything, sparse or delta comes next, then scaled, and
    /// the delta-scaled form is the default.
    /// </summary>
    private void WriteEncodedPair(double[] positions, double[] intensities, int size, ushort intensityPrecision)
    {
        if (IsCompactLayout())
        {
            WriteCompressedFloatPair(positions, intensities, size);
        }
        else if (IsSparseLayout() || IsDeltaLayout())
        {
            WriteFixedScalePair(positions, intensities, size);
        }
        else if (IsScaledLayout())
        {
            WriteScaledPairChunk(positions, intensities, size, intensityPrecision);
        }
        else
        {
            WriteDeltaScaledPair(positions, intensities, size, intensityPrecision);
        }
    }

    /// <summary>
    /// The chunk id goes straight into the staging buffer. The count and both float planes are
    /// packed in the work buffer and compressed together.
    /// </summary>
    private void WriteCompressedFloatPair(double[] positions, double[] intensities, int size)
    {
        int offset = 0;
        EnsureCapacity(2);
        Write(ChunkId.CompressedFloatPair);
        byte[] packed = RentWorkBuffer(size + 5);
        WriteInt32At(packed, ref offset, positions.Length);
        int byteLength = positions.Length * 4;
        float[] floatPositions = ToSingleArray(positions);
        float[] floatIntensities = ToSingleArray(intensities);
        Buffer.BlockCopy(floatPositions, 0, packed, offset, byteLength);
        offset += byteLength;
        Buffer.BlockCopy(floatIntensities, 0, packed, offset, byteLength);
        offset += byteLength;
        CompressAndAppend(packed, offset);
    }

    /// <summary>
    /// Writes a sub-format number (0 to 4) inside the compressed payload. Positions are scaled by
    /// 10^secondaryPrecision and delta encoded when they fit, or stored as floats otherwise.
    /// Intensities are rounded to whole numbers, or scaled by 10^3 in the delta layout, and stored
    /// as Int32 or Int64 planes depending on range. Example: precision 5 turns position 1234.56789
    /// into 123456789.
    /// </summary>
    private void WriteFixedScalePair(double[] positions, double[] intensities, int size)
    {
        int offset = 0;
        EnsureCapacity(2);
        Write(ChunkId.ScaledPair);
        double positionScale = Math.Pow(10.0, GetSecondaryPrecision());
        byte[] packed;
        if (IsDeltaLayout())
        {
            int intensityPrecision = 3;
            double intensityScale = Math.Pow(10.0, intensityPrecision);
            int[] scaledIntensities = ScaleToInt32Array(intensities, intensityScale);
            int[] deltaPositions = ToScaledDeltaInt32(positions, positionScale);
            // The size is recomputed from the actual arrays, overriding the caller's estimate,
            // before renting.
            size = 8 + deltaPositions.Length * 4 * 2;
            packed = RentWorkBuffer(size);
            WriteVarIntAt(packed, ref offset, new SectionTag(4u));
            WriteUInt16At(packed, ref offset, GetSecondaryPrecision());
            WriteUInt16At(packed, ref offset, (ushort)intensityPrecision);
            WriteInt32At(packed, ref offset, deltaPositions.Length);
            WriteInt32Planes(deltaPositions, packed, ref offset);
            WriteInt32Planes(scaledIntensities, packed, ref offset);
            CompressAndAppend(packed, offset);
            return;
        }

        // Positions are range-checked after scaling, while intensities are checked unscaled
        // because this layout only rounds them.
        bool positionsFit = FitsInt32(positions, positionScale);
        bool intensitiesFit = FitsInt32(intensities);
        if (positionsFit && intensitiesFit)
        {
            int[] roundedIntensities = Array.ConvertAll(intensities, (double value) => (int)Math.Round(value));
            int[] deltaPositions = ToScaledDeltaInt32(positions, positionScale);
            size = 8 + deltaPositions.Length * 4 * 2;
            packed = RentWorkBuffer(size);
            WriteVarIntAt(packed, ref offset, new SectionTag(0u));
            WriteUInt16At(packed, ref offset, GetSecondaryPrecision());
            WriteInt32At(packed, ref offset, deltaPositions.Length);
            WriteInt32Planes(deltaPositions, packed, ref offset);
            WriteInt32Planes(roundedIntensities, packed, ref offset);
            CompressAndAppend(packed, offset);
            return;
        }

        if (positionsFit)
        {
            int[] deltaPositions = ToScaledDeltaInt32(positions, positionScale);
            long[] roundedIntensities = Array.ConvertAll(intensities, (double value) => (long)Math.Round(value));
            size = 8 + deltaPositions.Length * 4 + roundedIntensities.Length * 8;
            packed = RentWorkBuffer(size);
            WriteVarIntAt(packed, ref offset, new SectionTag(1u));
            WriteUInt16At(packed, ref offset, GetSecondaryPrecision());
            WriteInt32At(packed, ref offset, deltaPositions.Length);
            WriteInt32Planes(deltaPositions, packed, ref offset);
            WriteInt64Planes(roundedIntensities, packed, ref offset);
            CompressAndAppend(packed, offset);
            return;
        }

        // When positions do not fit, they are stored as floats, so these sub-formats carry no
        // position precision field.
        if (intensitiesFit)
        {
            int[] roundedIntensities = Array.ConvertAll(intensities, (double value) => (int)Math.Round(value));
            float[] floatPositions = ToSingleArray(positions);
            size = 6 + roundedIntensities.Length * 4 * 2;
            packed = RentWorkBuffer(size);
            WriteVarIntAt(packed, ref offset, new SectionTag(2u));
            WriteInt32At(packed, ref offset, roundedIntensities.Length);
            CopyBlock(floatPositions, packed, ref offset, floatPositions.Length * 4);
            WriteInt32Planes(roundedIntensities, packed, ref offset);
            CompressAndAppend(packed, offset);
            return;
        }

        long[] longIntensities = Array.ConvertAll(intensities, (double value) => (long)Math.Round(value));
        float[] singlePositions = ToSingleArray(positions);
        size = 6 + singlePositions.Length * 4 + longIntensities.Length * 8;
        packed = RentWorkBuffer(size);
        WriteVarIntAt(packed, ref offset, new SectionTag(3u));
        WriteInt32At(packed, ref offset, singlePositions.Length);
        CopyBlock(singlePositions, packed, ref offset, singlePositions.Length * 4);
        WriteInt64Planes(longIntensities, packed, ref offset);
        CompressAndAppend(packed, offset);
    }

    /// <summary>
    /// Lowers both precisions to the decimals the data actually uses, scales both arrays, and
    /// writes sub-formats 5 to 8. The choice depends on which side fits Int32. Each sub-format
    /// records both precisions as section tags, so a reader can unscale. Positions are always delta
    /// encoded; intensities are stored as absolute scaled values.
    /// </summary>
    private void WriteScaledPairChunk(double[] positions, double[] intensities, int size, ushort intensityPrecision)
    {
        int offset = 0;
        EnsureCapacity(2);
        Write(ChunkId.ScaledPair);
        ushort positionPrecision = GetSecondaryPrecision();
        ReducePrecision(positions, ref positionPrecision);
        ReducePrecision(intensities, ref intensityPrecision);
        double positionScale = Math.Pow(10.0, positionPrecision);
        double intensityScale = Math.Pow(10.0, intensityPrecision);
        bool positionsFit = FitsInt32(positions, positionScale);
        bool intensitiesFit = FitsInt32(intensities, intensityScale);
        byte[] packed;
        if (positionsFit && intensitiesFit)
        {
            int[] scaledIntensities = ScaleToInt32Array(intensities, intensityScale);
            int[] deltaPositions = ToScaledDeltaInt32(positions, positionScale);
            size = 8 + deltaPositions.Length * 4 * 2;
            packed = RentWorkBuffer(size);
            WriteVarIntAt(packed, ref offset, new SectionTag(5u));
            WriteVarIntAt(packed, ref offset, new SectionTag(positionPrecision));
            WriteVarIntAt(packed, ref offset, new SectionTag(intensityPrecision));
            WriteInt32At(packed, ref offset, deltaPositions.Length);
            WriteInt32Planes(deltaPositions, packed, ref offset);
            WriteInt32Planes(scaledIntensities, packed, ref offset);
            CompressAndAppend(packed, offset);
            return;
        }

        if (positionsFit)
        {
            int[] deltaPositions = ToScaledDeltaInt32(positions, positionScale);
            long[] scaledIntensities = ScaleToInt64Array(intensities, intensityScale);
            size = 8 + deltaPositions.Length * 4 + scaledIntensities.Length * 8;
            packed = RentWorkBuffer(size);
            WriteVarIntAt(packed, ref offset, new SectionTag(6u));
            WriteVarIntAt(packed, ref offset, new SectionTag(positionPrecision));
            WriteVarIntAt(packed, ref offset, new SectionTag(intensityPrecision));
            WriteInt32At(packed, ref offset, deltaPositions.Length);
            WriteInt32Planes(deltaPositions, packed, ref offset);
            WriteInt64Planes(scaledIntensities, packed, ref offset);
            CompressAndAppend(packed, offset);
            return;
        }

        if (intensitiesFit)
        {
            int[] scaledIntensities = ScaleToInt32Array(intensities, intensityScale);
            // Sub-format 7 writes the Int64 position plane before the Int32 intensity plane, so
            // the plane order follows position then intensity in every case.
            long[] deltaPositions = ToScaledDeltaInt64(positions, positionScale);
            size = 7 + scaledIntensities.Length * 4 + deltaPositions.Length * 8;
            packed = RentWorkBuffer(size);
            WriteVarIntAt(packed, ref offset, new SectionTag(7u));
            WriteVarIntAt(packed, ref offset, new SectionTag(positionPrecision));
            WriteVarIntAt(packed, ref offset, new SectionTag(intensityPrecision));
            WriteInt32At(packed, ref offset, scaledIntensities.Length);
            WriteInt64Planes(deltaPositions, packed, ref offset);
            WriteInt32Planes(scaledIntensities, packed, ref offset);
            CompressAndAppend(packed, offset);
            return;
        }

        long[] longIntensities = ScaleToInt64Array(intensities, intensityScale);
        long[] longPositions = ToScaledDeltaInt64(positions, positionScale);
        size = 8 + longIntensities.Length * 8 * 2;
        packed = RentWorkBuffer(size);
        WriteVarIntAt(packed, ref offset, new SectionTag(8u));
        WriteVarIntAt(packed, ref offset, new SectionTag(positionPrecision));
        WriteVarIntAt(packed, ref offset, new SectionTag(intensityPrecision));
        WriteInt32At(packed, ref offset, longPositions.Length);
        WriteInt64Planes(longPositions, packed, ref offset);
        WriteInt64Planes(longIntensities, packed, ref offset);
        CompressAndAppend(packed, offset);
    }

    /// <summary>
    /// Tries sub-format 9, delta-encoded positions with zig-zag delta intensities, and requires
    /// both delta sequences to fit Int32. Otherwise it hands the already reduced intensity
    /// precision to `WriteScaledPairChunk`.
    /// </summary>
    private void WriteDeltaScaledPair(double[] positions, double[] intensities, int size, ushort intensityPrecision)
    {
        int offset = 0;
        ushort positionPrecision = GetSecondaryPrecision();
        if (!IsSharedScale())
        {
            intensityPrecision = EstimatePrecision(intensities);
        }

        ReducePrecision(positions, ref positionPrecision);
        ReducePrecision(intensities, ref intensityPrecision);
        double positionScale = Math.Pow(10.0, positionPrecision);
        double intensityScale = Math.Pow(10.0, intensityPrecision);
        bool positionsFit = DeltasFitInt32(positions, positionScale);
        bool intensitiesFit = DeltasFitInt32(intensities, intensityScale);
        byte[] packed;
        if (positionsFit && intensitiesFit)
        {
            // The chunk id is written only on this branch because the fallback writes its own.
            EnsureCapacity(2);
            Write(ChunkId.ScaledPair);
            int[] zigZagIntensities = ToZigZagDeltaInt32(intensities, intensityScale);
            int[] deltaPositions = ToScaledDeltaInt32(positions, positionScale);
            size = 8 + deltaPositions.Length * 4 * 2;
            packed = RentWorkBuffer(size);
            WriteVarIntAt(packed, ref offset, new SectionTag(9u));
            WriteVarIntAt(packed, ref offset, new SectionTag(positionPrecision));
            WriteVarIntAt(packed, ref offset, new SectionTag(intensityPrecision));
            WriteInt32At(packed, ref offset, deltaPositions.Length);
            WriteInt32Planes(deltaPositions, packed, ref offset);
            WriteInt32Planes(zigZagIntensities, packed, ref offset);
            CompressAndAppend(packed, offset);
        }
        else
        {
            WriteScaledPairChunk(positions, intensities, size, intensityPrecision);
        }
    }

    /// <summary>
    /// Same guard as `WriteSeriesPair`. An empty series is written as begin tag, count 0 and end
    /// tag; other input goes to `WriteSeriesCore`.
    /// </summary>
    public void WriteSeries(double[] positions, double[] intensities, ushort precision, bool dropZeros, bool fitted, PeakSummary summary)
    {
        if (positions.Length != intensities.Length)
        {
            throw new HiveConversionCoreException("點數がマツチしません。");
        }

        if (positions.Length == 0)
        {
            EnsureCapacity(5);
            Write(ChunkId.SeriesBegin);
            Write(new SectionTag(0u));
            Write(ChunkId.SeriesEnd);
        }
        else
        {
            WriteSeriesCore(positions, intensities, precision, dropZeros, fitted, summary);
        }
    }

    /// <summary>
    /// Picks the series encoding. Disabled scaling gives raw floats. Fitted series try a
    /// coefficient form, compact or scaled. Everything else is compressed floats or scaled
    /// integers, depending on `compactLayout`.
    /// </summary>
    private void WriteSeriesEncoded(double[] positions, double[] intensities, int size, bool dropZeros, bool fitted, ushort intensityPrecision, PeakSummary summary)
    {
        if (!IsScaledEncodingEnabled())
        {
            WriteFloatSeries(positions, intensities, size, dropZeros, summary);
            return;
        }

        if (fitted)
        {
            if (IsCompactLayout())
            {
                WriteFittedFloatSeries(positions, intensities, size, summary);
            }
            else
            {
                WriteFittedScaledSeries(positions, intensities, intensityPrecision, size);
            }

            return;
        }

        if (IsCompactLayout())
        {
            WriteCompressedFloatSeries(positions, intensities, size, dropZeros, summary);
        }
        else
        {
            WriteScaledSeries(positions, intensities, size, dropZeros, intensityPrecision, summary);
        }
    }

    private void WriteFloatSeries(double[] positions, double[] intensities, int size, bool dropZeros, PeakSummary summary)
    {
        // Capacity is reserved from the size before zero dropping; dropping only removes points,
        // so the reservation still covers what is written.
        EnsureCapacity(size + 7);
        Write(ChunkId.FloatSeries);
        if (dropZeros)
        {
            var (keptPositions, keptIntensities) = DropZeroRuns(positions, intensities);
            positions = keptPositions;
            intensities = keptIntensities;
        }

        Write(positions.Length);
        float[] floatPositions = ToSingleArray(positions);
        float[] floatIntensities = ToSingleArray(intensities);
        int byteLength = positions.Length * 4;
        AppendBlock(floatPositions, byteLength);
        AppendBlock(floatIntensities, byteLength);
        // The summary sees the float values exactly as written, after zero dropping.
        summary?.Accumulate(floatPositions, floatIntensities);
    }

    private void WriteCompressedFloatSeries(double[] positions, double[] intensities, int size, bool dropZeros, PeakSummary summary)
    {
        EnsureCapacity(2);
        Write(ChunkId.CompressedFloatSeries);
        int length = PackFloatSeries(positions, intensities, dropZeros, size, summary, out var packed);
        CompressAndAppend(packed, length);
    }

    /// <summary>
    /// In the sparse layout intensities are rounded to whole numbers; otherwise both axes are
    /// scaled by their own reduced precision.
    /// </summary>
    private void WriteScaledSeries(double[] positions, double[] intensities, int size, bool dropZeros, ushort intensityPrecision, PeakSummary summary)
    {
        EnsureCapacity(2);
        Write(ChunkId.ScaledSeries);
        if (IsSparseLayout())
        {
            int length = PackFixedScaleSeries(positions, intensities, dropZeros, size, summary, out var packed);
            CompressAndAppend(packed, length);
            return;
        }

        int length2 = PackScaledSeries(positions, intensities, dropZeros, size, intensityPrecision, summary, out var packed2);
        CompressAndAppend(packed2, length2);
    }

    private void WriteCompressedDoubleSeries(double[] positions, double[] intensities, int size, bool dropZeros, PeakSummary summary)
    {
        EnsureCapacity(2);
        Write(ChunkId.CompressedDoubleSeries);
        // The size is doubled because the double packer stores 8-byte values instead of 4-byte
        // floats.
        int length = PackDoubleSeries(positions, intensities, dropZeros, size * 2, summary, out var packed);
        CompressAndAppend(packed, length);
    }

    /// <summary>
    /// Fits the positions with `CurveFitter2.FitCurve`. If the residual is within `tolerance`, only
    /// the three coefficients replace the positions, and the intensities are zero-run compacted.
    /// Otherwise it falls back to a compressed float series with zero dropping forced on.
    /// </summary>
    private void WriteFittedFloatSeries(double[] positions, double[] intensities, int size, PeakSummary summary)
    {
        CurveFitter2.FitCurve(positions, out double residual, out double[] coefficients);
        if (residual > GetTolerance())
        {
            WriteCompressedFloatSeries(positions, intensities, size, true, summary);
            return;
        }

        EnsureCapacity(2);
        Write(ChunkId.FittedFloatSeries);
        int length = PackFittedFloatSeries(intensities, coefficients, size, summary, out var packed);
        CompressAndAppend(packed, length);
    }

    /// <summary>
    /// Scaled counterpart of `WriteFittedFloatSeries`. Its fallback forces zero dropping and passes
    /// a null summary, so nothing is accumulated on that path.
    /// </summary>
    private void WriteFittedScaledSeries(double[] positions, double[] intensities, ushort intensityPrecision, int size)
    {
        CurveFitter2.FitCurve(positions, out double residual, out double[] coefficients);
        if (residual > GetTolerance())
        {
            WriteScaledSeries(positions, intensities, size, true, intensityPrecision, null);
            return;
        }

        EnsureCapacity(2);
        Write(ChunkId.FittedScaledSeries);
        if (IsSparseLayout())
        {
            int length = PackFittedFixedSeries(intensities, coefficients, size, out var packed);
            CompressAndAppend(packed, length);
            return;
        }

        int length2 = PackFittedScaledSeries(intensities, coefficients, size, intensityPrecision, out var packed2);
        CompressAndAppend(packed2, length2);
    }

    /// <summary>
    /// The caller supplies the index intervals and curve coefficients; only the storage form is
    /// chosen here.
    /// </summary>
    private void WriteIndexedSeries(int[] intervals, double[] intensities, int size, double[] coefficients, ushort intensityPrecision)
    {
        if (IsCompactLayout())
        {
            WriteCompressedIndexedSeries(intervals, intensities, size, coefficients);
        }
        else
        {
            WriteScaledIndexedSeries(intervals, intensities, size, coefficients, intensityPrecision);
        }
    }

    /// <summary>
    /// Stored as three coefficients plus an interval plane and float intensities, compressed
    /// together.
    /// </summary>
    private void WriteCompressedIndexedSeries(int[] intervals, double[] intensities, int size, double[] coefficients)
    {
        EnsureCapacity(2);
        Write(ChunkId.IndexedFloatSeries);
        int length = PackIndexedFloatSeries(intervals, intensities, size, coefficients, out var packed);
        CompressAndAppend(packed, length);
    }

    /// <summary>
    /// The sparse layout rounds intensities; the other branch scales them by a reduced precision.
    /// Both may fold repeating interval patterns.
    /// </summary>
    private void WriteScaledIndexedSeries(int[] intervals, double[] intensities, int size, double[] coefficients, ushort intensityPrecision)
    {
        EnsureCapacity(2);
        Write(ChunkId.IndexedScaledSeries);
        if (IsSparseLayout())
        {
            int length = PackIndexedFixedSeries(intervals, intensities, size, coefficients, out var packed);
            CompressAndAppend(packed, length);
            return;
        }

        int length2 = PackIndexedScaledSeries(intervals, intensities, size, coefficients, intensityPrecision, out var packed2);
        CompressAndAppend(packed2, length2);
    }

    /// <summary>
    /// Forwards to the core writer unchanged.
    /// </summary>
    private void WriteCalibratedSeries(double[] values, double[] calibration, ushort precision)
    {
        WriteCalibratedSeriesCore(values, calibration, precision);
    }

    /// <summary>
    /// Writes the chunk id and compresses a payload that carries the calibration table along with
    /// the zero-run-compacted scaled values.
    /// </summary>
    private void WriteCalibratedSeriesCore(double[] values, double[] calibration, ushort precision)
    {
        EnsureCapacity(2);
        Write(ChunkId.CalibratedSeries);
        int length = PackCalibratedSeries(values, calibration, precision, out var packed);
        CompressAndAppend(packed, length);
    }

    /// <summary>
    /// Compact layout stores floats; otherwise values are scaled or rounded to integers.
    /// </summary>
    private void WriteValues(double[] values, int size, ushort precision)
    {
        if (IsCompactLayout())
        {
            WriteCompressedFloatValues(values, size);
        }
        else
        {
            WriteScaledValues(values, size, precision);
        }
    }

    /// <summary>
    /// Payload is an Int32 count followed by 4-byte floats, compressed as one block.
    /// </summary>
    private void WriteCompressedFloatValues(double[] values, int size)
    {
        EnsureCapacity(2);
        Write(ChunkId.FloatValues);
        int length = PackFloatValues(values, size, out var packed);
        CompressAndAppend(packed, length);
    }

    /// <summary>
    /// The sparse layout rounds to whole numbers with no precision field; otherwise values are
    /// scaled by a reduced precision that the payload records.
    /// </summary>
    private void WriteScaledValues(double[] values, int size, ushort precision)
    {
        EnsureCapacity(2);
        Write(ChunkId.ScaledValues);
        if (IsSparseLayout())
        {
            int length = PackFixedValues(values, size, out var packed);
            CompressAndAppend(packed, length);
            return;
        }

        int length2 = PackScaledValues(values, size, precision, out var packed2);
        CompressAndAppend(packed2, length2);
    }

    /// <summary>
    /// Returns the number of packed bytes. The layout is an Int32 count followed by float positions
    /// and then float intensities. The work buffer is sized from the caller's pre-drop estimate,
    /// which covers the possibly shorter arrays.
    /// </summary>
    private int PackFloatSeries(double[] positions, double[] intensities, bool dropZeros, int size, PeakSummary summary, out byte[] packed)
    {
        if (dropZeros)
        {
            var (keptPositions, keptIntensities) = DropZeroRuns(positions, intensities);
            positions = keptPositions;
            intensities = keptIntensities;
        }

        int offset = 0;
        packed = RentWorkBuffer(size + 5);
        WriteInt32At(packed, ref offset, positions.Length);
        float[] floatPositions = ToSingleArray(positions);
        float[] floatIntensities = ToSingleArray(intensities);
        int byteLength = intensities.Length * 4;
        CopyBlock(floatPositions, packed, ref offset, byteLength);
        CopyBlock(floatIntensities, packed, ref offset, byteLength);
        summary?.Accumulate(floatPositions, floatIntensities);
        return offset;
    }

    /// <summary>
    /// Double version of `PackFloatSeries`, copying raw 8-byte values. The summary receives the
    /// double arrays after any zero dropping.
    /// </summary>
    private int PackDoubleSeries(double[] positions, double[] intensities, bool dropZeros, int size, PeakSummary summary, out byte[] packed)
    {
        if (dropZeros)
        {
            var (keptPositions, keptIntensities) = DropZeroRuns(positions, intensities);
            positions = keptPositions;
            intensities = keptIntensities;
        }

        int offset = 0;
        packed = RentWorkBuffer(size + 5);
        WriteInt32At(packed, ref offset, positions.Length);
        int byteLength = positions.Length * 8;
        CopyBlock(positions, packed, ref offset, byteLength);
        CopyBlock(intensities, packed, ref offset, byteLength);
        summary?.Accumulate(positions, intensities);
        return offset;
    }

    /// <summary>
    /// Layout: three tagged doubles (27 bytes, 9 each), the kept count, the interval plane and the
    /// kept float values. Positions are not stored here; the coefficients stand in for them.
    /// </summary>
    private int PackFittedFloatSeries(double[] intensities, double[] coefficients, int size, PeakSummary summary, out byte[] packed)
    {
        packed = RentWorkBuffer(size + 27 + 5);
        int offset = 0;
        WriteDoubleAt(packed, ref offset, coefficients[0]);
        WriteDoubleAt(packed, ref offset, coefficients[1]);
        WriteDoubleAt(packed, ref offset, coefficients[2]);
        CompressZeroRuns(ToSingleArray(intensities), out var intervals, out var keptValues);
        WriteInt32At(packed, ref offset, keptValues.Length);
        int intervalLength = intervals.Length * 4;
        int valueLength = keptValues.Length * 4;
        CopyBlock(intervals, packed, ref offset, intervalLength);
        CopyBlock(keptValues, packed, ref offset, valueLength);
        summary?.Accumulate(intervals, keptValues, coefficients);
        return offset;
    }

    /// <summary>
    /// Intervals and intensities must be the same length, because both byte counts come from
    /// `intervals.Length`.
    /// </summary>
    private int PackIndexedFloatSeries(int[] intervals, double[] intensities, int size, double[] coefficients, out byte[] packed)
    {
        int offset = 0;
        packed = RentWorkBuffer(size + 27 + 5);
        WriteDoubleAt(packed, ref offset, coefficients[0]);
        WriteDoubleAt(packed, ref offset, coefficients[1]);
        WriteDoubleAt(packed, ref offset, coefficients[2]);
        WriteInt32At(packed, ref offset, intervals.Length);
        int byteLength = intervals.Length * 4;
        float[] floatIntensities = ToSingleArray(intensities);
        CopyBlock(intervals, packed, ref offset, byteLength);
        CopyBlock(floatIntensities, packed, ref offset, byteLength);
        return offset;
    }

    /// <summary>
    /// Layout: Int32 count followed by float values; returns the byte count used.
    /// </summary>
    private int PackFloatValues(double[] values, int size, out byte[] packed)
    {
        int offset = 0;
        packed = RentWorkBuffer(size + 5);
        float[] floatValues = ToSingleArray(values);
        WriteInt32At(packed, ref offset, floatValues.Length);
        int byteLength = floatValues.Length * 4;
        CopyBlock(floatValues, packed, ref offset, byteLength);
        return offset;
    }

    /// <summary>
    /// Uses the full `primaryPrecision` without reducing it. Sub-formats 0 to 3 follow the same fit
    /// rules as `WriteFixedScalePair`, with intensities only rounded. The summary is given the
    /// encoded arrays, with the position scale when positions are deltas.
    /// </summary>
    private int PackFixedScaleSeries(double[] positions, double[] intensities, bool dropZeros, int size, PeakSummary summary, out byte[] packed)
    {
        if (dropZeros)
        {
            var (keptPositions, keptIntensities) = DropZeroRuns(positions, intensities);
            positions = keptPositions;
            intensities = keptIntensities;
        }

        int offset = 0;
        ushort precision = GetPrimaryPrecision();
        double scale = Math.Pow(10.0, precision);
        bool positionsFit = FitsInt32(positions, scale);
        bool intensitiesFit = FitsInt32(intensities);
        if (positionsFit && intensitiesFit)
        {
            int[] roundedIntensities = RoundToInt32Array(intensities);
            int[] deltaPositions = ToDeltaInt32(positions, scale);
            // The size is recomputed from the arrays after zero dropping, overriding the passed
            // estimate.
            size = 16 + deltaPositions.Length * 4 + roundedIntensities.Length * 4;
            packed = RentWorkBuffer(size);
            WriteVarIntAt(packed, ref offset, new SectionTag(0u));
            WriteUInt16At(packed, ref offset, precision);
            WriteInt32At(packed, ref offset, deltaPositions.Length);
            WriteInt32Planes(deltaPositions, packed, ref offset);
            WriteInt32Planes(roundedIntensities, packed, ref offset);
            summary?.Accumulate(deltaPositions, roundedIntensities, scale);
            return offset;
        }

        if (positionsFit)
        {
            long[] roundedIntensities = ToInt64ArrayRounded(intensities);
            int[] deltaPositions = ToDeltaInt32(positions, scale);
            size = 16 + deltaPositions.Length * 4 + roundedIntensities.Length * 8;
            packed = RentWorkBuffer(size);
            WriteVarIntAt(packed, ref offset, new SectionTag(1u));
            WriteUInt16At(packed, ref offset, precision);
            WriteInt32At(packed, ref offset, deltaPositions.Length);
            WriteInt32Planes(deltaPositions, packed, ref offset);
            WriteInt64Planes(roundedIntensities, packed, ref offset);
            summary?.Accumulate(deltaPositions, roundedIntensities, scale);
            return offset;
        }

        if (intensitiesFit)
        {
            int[] roundedIntensities = RoundToInt32Array(intensities);
            float[] floatPositions = ToSingleArray(positions);
            size = 16 + floatPositions.Length * 4 + roundedIntensities.Length * 4;
            packed = RentWorkBuffer(size);
            WriteVarIntAt(packed, ref offset, new SectionTag(2u));
            WriteInt32At(packed, ref offset, floatPositions.Length);
            CopyBlock(floatPositions, packed, ref offset, floatPositions.Length * 4);
            WriteInt32Planes(roundedIntensities, packed, ref offset);
            summary?.Accumulate(floatPositions, roundedIntensities);
            return offset;
        }

        long[] longIntensities = ToInt64ArrayRounded(intensities);
        float[] singlePositions = ToSingleArray(positions);
        size = 16 + singlePositions.Length * 4 + longIntensities.Length * 8;
        packed = RentWorkBuffer(size);
        WriteVarIntAt(packed, ref offset, new SectionTag(3u));
        WriteInt32At(packed, ref offset, singlePositions.Length);
        CopyBlock(singlePositions, packed, ref offset, singlePositions.Length * 4);
        WriteInt64Planes(longIntensities, packed, ref offset);
        summary?.Accumulate(singlePositions, longIntensities);
        return offset;
    }

    /// <summary>
    /// Rounds intensities, zero-run compacts them, and stores them after the three coefficients. It
    /// uses Int32 planes when the unscaled values fit, and Int64 value planes otherwise; intervals
    /// are always Int32.
    /// </summary>
    private int PackFittedFixedSeries(double[] intensities, double[] coefficients, int size, out byte[] packed)
    {
        if (FitsInt32(intensities))
        {
            CompressZeroRuns(Array.ConvertAll(intensities, (double value) => (int)Math.Round(value)), out var intervals, out int[] keptValues);
            size = 34 + intervals.Length * 4 * 2;
            packed = RentWorkBuffer(size);
            int offset = 0;
            WriteVarIntAt(packed, ref offset, new SectionTag(0u));
            WriteDoubleAt(packed, ref offset, coefficients[0]);
            WriteDoubleAt(packed, ref offset, coefficients[1]);
            WriteDoubleAt(packed, ref offset, coefficients[2]);
            WriteInt32At(packed, ref offset, intervals.Length);
            WriteInt32Planes(intervals, packed, ref offset);
            WriteInt32Planes(keptValues, packed, ref offset);
            return offset;
        }

        CompressZeroRuns(Array.ConvertAll(intensities, (double value) => (long)Math.Round(value)), out var longIntervals, out long[] longValues);
        size = 34 + longIntervals.Length * 4 + longValues.Length * 8;
        packed = RentWorkBuffer(size);
        int position = 0;
        WriteVarIntAt(packed, ref position, new SectionTag(1u));
        WriteDoubleAt(packed, ref position, coefficients[0]);
        WriteDoubleAt(packed, ref position, coefficients[1]);
        WriteDoubleAt(packed, ref position, coefficients[2]);
        WriteInt32At(packed, ref position, longIntervals.Length);
        WriteInt32Planes(longIntervals, packed, ref position);
        WriteInt64Planes(longValues, packed, ref position);
        return position;
    }

    /// <summary>
    /// Sub-format 0 stores rounded values as Int32 planes and sub-format 1 as Int64 planes, chosen
    /// by the unscaled range.
    /// </summary>
    private int PackFixedValues(double[] values, int size, out byte[] packed)
    {
        int offset = 0;
        if (FitsInt32(values))
        {
            packed = RentWorkBuffer(size + 5 + 2);
            WriteVarIntAt(packed, ref offset, new SectionTag(0u));
            WriteInt32At(packed, ref offset, values.Length);
            WriteInt32Planes(Array.ConvertAll(values, (double value) => (int)Math.Round(value)), packed, ref offset);
            return offset;
        }

        packed = RentWorkBuffer(7 + values.Length * 8);
        WriteVarIntAt(packed, ref offset, new SectionTag(1u));
        WriteInt32At(packed, ref offset, values.Length);
        WriteInt64Planes(Array.ConvertAll(values, (double value) => (long)Math.Round(value)), packed, ref offset);
        return offset;
    }

    /// <summary>
    /// First tries `TryFoldPattern`. A folded result writes the folded count, the original interval
    /// count and the pattern interval, so a reader knows how many points to expand to. Unfolded
    /// data uses sub-formats 2 and 3 with the original intervals. Within each pair the Int32/Int64
    /// choice follows the range of the rounded values.
    /// </summary>
    private int PackIndexedFixedSeries(int[] intervals, double[] intensities, int size, double[] coefficients, out byte[] packed)
    {
        if (TryFoldPattern(intervals, intensities, out var pattern, out var patternIntervals, out var patternValues))
        {
            if (FitsInt32(patternValues))
            {
                int[] roundedValues = Array.ConvertAll(patternValues, (double value) => (int)Math.Round(value));
                int offset = 0;
                size = 2;
                size += 15;
                size += 27;
                size += patternIntervals.Length * 4 * 2;
                packed = RentWorkBuffer(size);
                WriteVarIntAt(packed, ref offset, new SectionTag(0u));
                WriteDoubleAt(packed, ref offset, coefficients[0]);
                WriteDoubleAt(packed, ref offset, coefficients[1]);
                WriteDoubleAt(packed, ref offset, coefficients[2]);
                WriteInt32At(packed, ref offset, patternIntervals.Length);
                WriteInt32At(packed, ref offset, intervals.Length);
                WriteInt32At(packed, ref offset, pattern);
                WriteInt32Planes(patternIntervals, packed, ref offset);
                WriteInt32Planes(roundedValues, packed, ref offset);
                return offset;
            }

            long[] longValues = Array.ConvertAll(patternValues, (double value) => (long)Math.Round(value));
            int offset2 = 0;
            size = 2;
            size += 15;
            size += 27;
            size += patternIntervals.Length * 4 + longValues.Length * 8;
            packed = RentWorkBuffer(size);
            WriteVarIntAt(packed, ref offset2, new SectionTag(1u));
            WriteDoubleAt(packed, ref offset2, coefficients[0]);
            WriteDoubleAt(packed, ref offset2, coefficients[1]);
            WriteDoubleAt(packed, ref offset2, coefficients[2]);
            WriteInt32At(packed, ref offset2, patternIntervals.Length);
            WriteInt32At(packed, ref offset2, intervals.Length);
            WriteInt32At(packed, ref offset2, pattern);
            WriteInt32Planes(patternIntervals, packed, ref offset2);
            WriteInt64Planes(longValues, packed, ref offset2);
            return offset2;
        }

        if (FitsInt32(intensities))
        {
            int[] roundedIntensities = Array.ConvertAll(intensities, (double value) => (int)Math.Round(value));
            int offset3 = 0;
            size = 2;
            size += 5;
            size += 27;
            size += roundedIntensities.Length * 4 * 2;
            packed = RentWorkBuffer(size);
            WriteVarIntAt(packed, ref offset3, new SectionTag(2u));
            WriteDoubleAt(packed, ref offset3, coefficients[0]);
            WriteDoubleAt(packed, ref offset3, coefficients[1]);
            WriteDoubleAt(packed, ref offset3, coefficients[2]);
            WriteInt32At(packed, ref offset3, roundedIntensities.Length);
            WriteInt32Planes(intervals, packed, ref offset3);
            WriteInt32Planes(roundedIntensities, packed, ref offset3);
            return offset3;
        }

        int offset4 = 0;
        size = 2;
        size += 5;
        size += 27;
        size += intensities.Length * 4 + intensities.Length * 8;
        long[] longIntensities = Array.ConvertAll(intensities, (double value) => (long)Math.Round(value));
        packed = RentWorkBuffer(size);
        WriteVarIntAt(packed, ref offset4, new SectionTag(3u));
        WriteDoubleAt(packed, ref offset4, coefficients[0]);
        WriteDoubleAt(packed, ref offset4, coefficients[1]);
        WriteDoubleAt(packed, ref offset4, coefficients[2]);
        WriteInt32At(packed, ref offset4, intensities.Length);
        WriteInt32Planes(intervals, packed, ref offset4);
        WriteInt64Planes(longIntensities, packed, ref offset4);
        return offset4;
    }

    /// <summary>
    /// Reduces both precisions, delta encodes scaled positions and writes absolute scaled
    /// intensities, as sub-formats 4 to 7. Positions are checked with `DeltasFitInt32`, since they
    /// are stored as deltas, while intensities are checked as absolute values. The summary is given
    /// the encoded arrays with both scales.
    /// </summary>
    private int PackScaledSeries(double[] positions, double[] intensities, bool dropZeros, int size, ushort intensityPrecision, PeakSummary summary, out byte[] packed)
    {
        if (dropZeros)
        {
            var (keptPositions, keptIntensities) = DropZeroRuns(positions, intensities);
            positions = keptPositions;
            intensities = keptIntensities;
        }

        int offset = 0;
        ushort positionPrecision = GetPrimaryPrecision();
        ReducePrecision(positions, ref positionPrecision);
        ReducePrecision(intensities, ref intensityPrecision);
        double positionScale = Math.Pow(10.0, positionPrecision);
        double intensityScale = Math.Pow(10.0, intensityPrecision);
        bool positionsFit = DeltasFitInt32(positions, positionScale);
        bool intensitiesFit = FitsInt32(intensities, intensityScale);
        if (positionsFit && intensitiesFit)
        {
            int[] scaledIntensities = ScaleToInt32Array(intensities, intensityScale);
            int[] deltaPositions = ToDeltaInt32(positions, positionScale);
            size = 8 + deltaPositions.Length * 4 + scaledIntensities.Length * 4;
            packed = RentWorkBuffer(size);
            WriteVarIntAt(packed, ref offset, new SectionTag(4u));
            WriteVarIntAt(packed, ref offset, new SectionTag(positionPrecision));
            WriteVarIntAt(packed, ref offset, new SectionTag(intensityPrecision));
            WriteInt32At(packed, ref offset, deltaPositions.Length);
            WriteInt32Planes(deltaPositions, packed, ref offset);
            WriteInt32Planes(scaledIntensities, packed, ref offset);
            summary?.Accumulate(deltaPositions, scaledIntensities, positionScale, intensityScale);
            return offset;
        }

        if (positionsFit)
        {
            long[] scaledIntensities = ScaleToInt64Array(intensities, intensityScale);
            int[] deltaPositions = ToDeltaInt32(positions, positionScale);
            size = 8 + deltaPositions.Length * 4 + scaledIntensities.Length * 8;
            packed = RentWorkBuffer(size);
            WriteVarIntAt(packed, ref offset, new SectionTag(5u));
            WriteVarIntAt(packed, ref offset, new SectionTag(positionPrecision));
            WriteVarIntAt(packed, ref offset, new SectionTag(intensityPrecision));
            WriteInt32At(packed, ref offset, deltaPositions.Length);
            WriteInt32Planes(deltaPositions, packed, ref offset);
            WriteInt64Planes(scaledIntensities, packed, ref offset);
            summary?.Accumulate(deltaPositions, scaledIntensities, positionScale, intensityScale);
            return offset;
        }

        if (intensitiesFit)
        {
            int[] scaledIntensities = ScaleToInt32Array(intensities, intensityScale);
            long[] deltaPositions = ToScaledDeltaInt64(positions, positionScale);
            size = 8 + deltaPositions.Length * 8 + scaledIntensities.Length * 4;
            packed = RentWorkBuffer(size);
            WriteVarIntAt(packed, ref offset, new SectionTag(6u));
            WriteVarIntAt(packed, ref offset, new SectionTag(positionPrecision));
            WriteVarIntAt(packed, ref offset, new SectionTag(intensityPrecision));
            WriteInt32At(packed, ref offset, deltaPositions.Length);
            WriteInt64Planes(deltaPositions, packed, ref offset);
            WriteInt32Planes(scaledIntensities, packed, ref offset);
            summary?.Accumulate(deltaPositions, scaledIntensities, positionScale, intensityScale);
            return offset;
        }

        long[] longIntensities = ScaleToInt64Array(intensities, intensityScale);
        long[] longPositions = ToScaledDeltaInt64(positions, positionScale);
        size = 8 + longPositions.Length * 8 + longIntensities.Length * 8;
        packed = RentWorkBuffer(size);
        WriteVarIntAt(packed, ref offset, new SectionTag(7u));
        WriteVarIntAt(packed, ref offset, new SectionTag(positionPrecision));
        WriteVarIntAt(packed, ref offset, new SectionTag(intensityPrecision));
        WriteInt32At(packed, ref offset, longPositions.Length);
        WriteInt64Planes(longPositions, packed, ref offset);
        WriteInt64Planes(longIntensities, packed, ref offset);
        summary?.Accumulate(longPositions, longIntensities, positionScale, intensityScale);
        return offset;
    }

    /// <summary>
    /// Reduces the precision, scales the intensities, zero-run compacts them, and writes sub-format
    /// 2 (Int32 values) or 3 (Int64 values), with the precision and the three coefficients ahead of
    /// the planes.
    /// </summary>
    private int PackFittedScaledSeries(double[] intensities, double[] coefficients, int size, ushort precision, out byte[] packed)
    {
        ReducePrecision(intensities, ref precision);
        double scale = Math.Pow(10.0, precision);
        if (FitsInt32(intensities, scale))
        {
            CompressZeroRuns(ScaleToInt32Array(intensities, scale), out var intervals, out int[] keptValues);
            size = 34 + intervals.Length * 4 * 2;
            packed = RentWorkBuffer(size);
            int offset = 0;
            WriteVarIntAt(packed, ref offset, new SectionTag(2u));
            WriteVarIntAt(packed, ref offset, new SectionTag(precision));
            WriteDoubleAt(packed, ref offset, coefficients[0]);
            WriteDoubleAt(packed, ref offset, coefficients[1]);
            WriteDoubleAt(packed, ref offset, coefficients[2]);
            WriteInt32At(packed, ref offset, intervals.Length);
            WriteInt32Planes(intervals, packed, ref offset);
            WriteInt32Planes(keptValues, packed, ref offset);
            return offset;
        }

        CompressZeroRuns(ScaleToInt64Array(intensities, scale), out var longIntervals, out long[] longValues);
        size = 34 + longIntervals.Length * 4 + longValues.Length * 8;
        packed = RentWorkBuffer(size);
        int position = 0;
        WriteVarIntAt(packed, ref position, new SectionTag(3u));
        WriteVarIntAt(packed, ref position, new SectionTag(precision));
        WriteDoubleAt(packed, ref position, coefficients[0]);
        WriteDoubleAt(packed, ref position, coefficients[1]);
        WriteDoubleAt(packed, ref position, coefficients[2]);
        WriteInt32At(packed, ref position, longIntervals.Length);
        WriteInt32Planes(longIntervals, packed, ref position);
        WriteInt64Planes(longValues, packed, ref position);
        return position;
    }

    /// <summary>
    /// Sub-formats 2 and 3 carry the reduced precision, so a reader can divide by 10^precision.
    /// </summary>
    private int PackScaledValues(double[] values, int size, ushort precision, out byte[] packed)
    {
        int offset = 0;
        ReducePrecision(values, ref precision);
        double scale = Math.Pow(10.0, precision);
        if (FitsInt32(values, scale))
        {
            packed = RentWorkBuffer(7 + values.Length * 4);
            WriteVarIntAt(packed, ref offset, new SectionTag(2u));
            WriteVarIntAt(packed, ref offset, new SectionTag(precision));
            WriteInt32At(packed, ref offset, values.Length);
            WriteInt32Planes(ScaleToInt32Array(values, scale), packed, ref offset);
            return offset;
        }

        packed = RentWorkBuffer(7 + values.Length * 8);
        WriteVarIntAt(packed, ref offset, new SectionTag(3u));
        WriteVarIntAt(packed, ref offset, new SectionTag(precision));
        WriteInt32At(packed, ref offset, values.Length);
        WriteInt64Planes(ScaleToInt64Array(values, scale), packed, ref offset);
        return offset;
    }

    private int PackIndexedScaledSeries(int[] intervals, double[] intensities, int size, double[] coefficients, ushort precision, out byte[] packed)
    {
        int pattern;
        int[] patternIntervals;
        double[] patternValues;
        bool folded = TryFoldPattern(intervals, intensities, out pattern, out patternIntervals, out patternValues);
        // The precision is reduced over all intensities, not just the folded values, so folding
        // cannot change the scale chosen.
        ReducePrecision(intensities, ref precision);
        double scale = Math.Pow(10.0, precision);
        if (folded)
        {
            if (FitsInt32(patternValues, scale))
            {
                int[] scaledValues = ScaleToInt32Array(patternValues, scale);
                int offset = 0;
                size = 2;
                size += 27;
                size += 15;
                size += patternIntervals.Length * 4 * 2;
                packed = RentWorkBuffer(size);
                WriteVarIntAt(packed, ref offset, new SectionTag(4u));
                WriteVarIntAt(packed, ref offset, new SectionTag(precision));
                WriteDoubleAt(packed, ref offset, coefficients[0]);
                WriteDoubleAt(packed, ref offset, coefficients[1]);
                WriteDoubleAt(packed, ref offset, coefficients[2]);
                WriteInt32At(packed, ref offset, patternIntervals.Length);
                WriteInt32At(packed, ref offset, intervals.Length);
                WriteInt32At(packed, ref offset, pattern);
                WriteInt32Planes(patternIntervals, packed, ref offset);
                WriteInt32Planes(scaledValues, packed, ref offset);
                return offset;
            }

            long[] longValues = ScaleToInt64Array(patternValues, scale);
            int offset2 = 0;
            size = 2;
            size += 15;
            size += 27;
            size += patternIntervals.Length * 4 + longValues.Length * 8;
            packed = RentWorkBuffer(size);
            WriteVarIntAt(packed, ref offset2, new SectionTag(5u));
            WriteVarIntAt(packed, ref offset2, new SectionTag(precision));
            WriteDoubleAt(packed, ref offset2, coefficients[0]);
            WriteDoubleAt(packed, ref offset2, coefficients[1]);
            WriteDoubleAt(packed, ref offset2, coefficients[2]);
            WriteInt32At(packed, ref offset2, patternIntervals.Length);
            WriteInt32At(packed, ref offset2, intervals.Length);
            WriteInt32At(packed, ref offset2, pattern);
            WriteInt32Planes(patternIntervals, packed, ref offset2);
            WriteInt64Planes(longValues, packed, ref offset2);
            return offset2;
        }

        if (FitsInt32(intensities, scale))
        {
            int[] scaledIntensities = ScaleToInt32Array(intensities, scale);
            int offset3 = 0;
            size = 2;
            size += 5;
            size += 27;
            size += scaledIntensities.Length * 4 * 2;
            packed = RentWorkBuffer(size);
            WriteVarIntAt(packed, ref offset3, new SectionTag(6u));
            WriteVarIntAt(packed, ref offset3, new SectionTag(precision));
            WriteDoubleAt(packed, ref offset3, coefficients[0]);
            WriteDoubleAt(packed, ref offset3, coefficients[1]);
            WriteDoubleAt(packed, ref offset3, coefficients[2]);
            WriteInt32At(packed, ref offset3, scaledIntensities.Length);
            WriteInt32Planes(intervals, packed, ref offset3);
            WriteInt32Planes(scaledIntensities, packed, ref offset3);
            return offset3;
        }

        int offset4 = 0;
        size = 2;
        size += 5;
        size += 27;
        size += intensities.Length * 4 + intensities.Length * 8;
        long[] longIntensities = ScaleToInt64Array(intensities, scale);
        packed = RentWorkBuffer(size);
        WriteVarIntAt(packed, ref offset4, new SectionTag(7u));
        WriteVarIntAt(packed, ref offset4, new SectionTag(precision));
        WriteDoubleAt(packed, ref offset4, coefficients[0]);
        WriteDoubleAt(packed, ref offset4, coefficients[1]);
        WriteDoubleAt(packed, ref offset4, coefficients[2]);
        WriteInt32At(packed, ref offset4, intensities.Length);
        WriteInt32Planes(intervals, packed, ref offset4);
        WriteInt64Planes(longIntensities, packed, ref offset4);
        return offset4;
    }

    /// <summary>
    /// Needs at least 13 calibration entries. The first 10 doubles (80 bytes) are copied raw,
    /// entries 10 and 11 are written as Int32, and entry 12 as a section tag; the fractional parts
    /// of those three are truncated. The values are scaled by the reduced precision and zero-run
    /// compacted.
    /// </summary>
    private int PackCalibratedSeries(double[] values, double[] calibration, ushort precision, out byte[] packed)
    {
        ReducePrecision(values, ref precision);
        int size;
        int offset;
        double scale = Math.Pow(10.0, precision);
        if (FitsInt32(values, scale))
        {
            int[] scaledValues = ScaleToInt32Array(values, scale);
            CompressZeroRuns(scaledValues, out var intervals, out int[] keptValues);
            offset = 0;
            size = 3;
            size += 90;
            size += 15;
            size += keptValues.Length * 4 * 2;
            packed = RentWorkBuffer(size);
            WriteVarIntAt(packed, ref offset, new SectionTag(0u));
            WriteVarIntAt(packed, ref offset, new SectionTag((uint)calibration[12]));
            WriteVarIntAt(packed, ref offset, new SectionTag(precision));
            WriteInt32At(packed, ref offset, (int)calibration[10]);
            WriteInt32At(packed, ref offset, (int)calibration[11]);
            WriteInt32At(packed, ref offset, intervals.Length);
            Buffer.BlockCopy(calibration, 0, packed, offset, 80);
            offset += 80;
            WriteInt32Planes(intervals, packed, ref offset);
            WriteInt32Planes(keptValues, packed, ref offset);
            return offset;
        }

        long[] longScaled = ScaleToInt64Array(values, scale);
        CompressZeroRuns(longScaled, out var longIntervals, out long[] longValues);
        offset = 0;
        size = 3;
        size += 100;
        size += 15;
        size += longValues.Length * 4 + longValues.Length * 8;
        packed = RentWorkBuffer(size);
        WriteVarIntAt(packed, ref offset, new SectionTag(1u));
        WriteVarIntAt(packed, ref offset, new SectionTag((uint)calibration[12]));
        WriteVarIntAt(packed, ref offset, new SectionTag(precision));
        WriteInt32At(packed, ref offset, (int)calibration[10]);
        WriteInt32At(packed, ref offset, (int)calibration[11]);
        WriteInt32At(packed, ref offset, longIntervals.Length);
        Buffer.BlockCopy(calibration, 0, packed, offset, 80);
        offset += 80;
        WriteInt32Planes(longIntervals, packed, ref offset);
        WriteInt64Planes(longValues, packed, ref offset);
        return offset;
    }

    /// <summary>
    /// Collapses interval sequences made of a minimum step with occasional longer gaps bracketed by
    /// zeros. Each min, long, min triple whose first two intensities are zero becomes one interval,
    /// keeping the third intensity. Any other shape returns false with the inputs unchanged and
    /// pattern 0. Example: intervals [2,1,1,5,1,1] with intensities [0,3,0,0,4,0] fold to intervals
    /// [3,7] and intensities [3,4], with pattern 1.
    /// </summary>
    private bool TryFoldPattern(int[] intervals, double[] intensities, out int pattern, out int[] foldedIntervals, out double[] foldedIntensities)
    {
        if (intervals.Length < 4)
        {
            foldedIntervals = intervals;
            foldedIntensities = intensities;
            pattern = 0;
            return false;
        }

        List<int> intervalList = new List<int>(intervals.Length);
        List<double> intensityList = new List<double>(intensities.Length);
        int minInterval = intervals.Min();
        // The sequence must end on the minimum step, or it is not the expected shape.
        if (intervals[intervals.Length - 1] > minInterval)
        {
            foldedIntervals = intervals;
            foldedIntensities = intensities;
            pattern = 0;
            return false;
        }

        // The head must be a zero intensity followed by a minimum step; the two leading intervals
        // merge and keep the second intensity.
        if (intervals[1] == minInterval && intensities[0] == 0.0)
        {
            intervalList.Add(intervals[0] + intervals[1]);
            intensityList.Add(intensities[1]);
        }
        else
        {
            foldedIntervals = intervals;
            foldedIntensities = intensities;
            pattern = 0;
            return false;
        }

        for (int i = 2; i < intervals.Length - 2; i++)
        {
            // Two consecutive long gaps cannot come from the expected pattern, so folding is
            // abandoned.
            if (intervals[i] > minInterval && intervals[i + 1] > minInterval)
            {
                foldedIntervals = intervals;
                foldedIntensities = intensities;
                pattern = 0;
                return false;
            }

            if (intervals[i] == minInterval && intervals[i + 1] > minInterval && intervals[i + 2] == minInterval)
            {
                if (intensities[i] == 0.0 && intensities[i + 1] == 0.0)
                {
                    intervalList.Add(intervals[i] + intervals[i + 1] + intervals[i + 2]);
                    intensityList.Add(intensities[i + 2]);
                    // Together with the loop increment this skips the two extra intervals just
                    // merged.
                    i += 2;
                    continue;
                }

                foldedIntervals = intervals;
                foldedIntensities = intensities;
                pattern = 0;
                return false;
            }

            intervalList.Add(intervals[i]);
            intensityList.Add(intensities[i]);
        }

        // The last point must be a zero on the minimum step. The second-to-last point is kept only
        // when the two steps before it are also minimal.
        if (intervals[intervals.Length - 1] == minInterval && intensities[intervals.Length - 1] == 0.0)
        {
            if (intervals[intervals.Length - 2] == minInterval && intervals[intervals.Length - 3] == minInterval)
            {
                intervalList.Add(intervals[intervals.Length - 2]);
                intensityList.Add(intensities[intervals.Length - 2]);
            }
        }
        else
        {
            foldedIntervals = intervals;
            foldedIntensities = intensities;
            pattern = 0;
            return false;
        }

        foldedIntervals = intervalList.ToArray();
        foldedIntensities = intensityList.ToArray();
        pattern = minInterval;
        return true;
    }

    public byte ExtractByte(int value, int index)
    {
        // Returns the byte at position `index`, where 0 is the least significant; higher bits are
        // dropped by the byte cast.
        return (byte)(value >> index * 8);
    }

    public byte ExtractByte(long value, int index)
    {
        return (byte)(value >> index * 8);
    }

    /// <summary>
    /// Splits the values into four byte planes, most significant first: all top bytes, then all
    /// second bytes, and so on. Example: {0x01020304, 0x05060708} becomes 01 05 02 06 03 07 04 08.
    /// For small values the high planes are runs of 0x00 (or 0xFF for negatives). The target needs
    /// 4 * count bytes from `offset`.
    /// </summary>
    private void WriteInt32Planes(int[] values, byte[] target, ref int offset)
    {
        int count = values.Length;
        for (int i = 0; i < values.Length; i++)
        {
            target[offset + i] = ExtractByte(values[i], 3);
            target[offset + i + count] = ExtractByte(values[i], 2);
            target[offset + i + count * 2] = ExtractByte(values[i], 1);
            target[offset + i + count * 3] = ExtractByte(values[i], 0);
        }

        offset += count * 4;
    }

    /// <summary>
    /// Eight-plane form of `WriteInt32Planes`, again most significant byte first; the target needs
    /// 8 * count bytes.
    /// </summary>
    private void WriteInt64Planes(long[] values, byte[] target, ref int offset)
    {
        int count = values.Length;
        for (int i = 0; i < values.Length; i++)
        {
            target[offset + i] = ExtractByte(values[i], 7);
            target[offset + i + count] = ExtractByte(values[i], 6);
            target[offset + i + count * 2] = ExtractByte(values[i], 5);
            target[offset + i + count * 3] = ExtractByte(values[i], 4);
            target[offset + i + count * 4] = ExtractByte(values[i], 3);
            target[offset + i + count * 5] = ExtractByte(values[i], 2);
            target[offset + i + count * 6] = ExtractByte(values[i], 1);
            target[offset + i + count * 7] = ExtractByte(values[i], 0);
        }

        offset += count * 8;
    }

    /// <summary>
    /// The disposing path flushes (through `ReleaseBuffer`) before returning the array; the
    /// finalizer path returns it without writing. In deferred mode even the disposing flush writes
    /// nothing. The scratch arrays go back to the pool, and the stream is closed only when this
    /// writer opened it.
    /// </summary>
    private void DisposeCore(bool disposing)
    {
        if (disposed)
        {
            return;
        }

        if (disposing)
        {
            ReleaseBuffer();
        }
        else if (buffer != null)
        {
            ArrayPool<byte>.Shared.Return(buffer);
        }

        ReturnWorkBuffers();
        if (ownsStream)
        {
            stream?.Dispose();
        }

        disposed = true;
    }

    public void Dispose()
    {
        // Suppressing finalization keeps `DisposeCore` from running a second time.
        DisposeCore(true);
        GC.SuppressFinalize(this);
    }
}
