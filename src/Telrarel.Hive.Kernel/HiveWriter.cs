/*
 * Encodes values in the HIVE binary layout and writes them to a stream through a pooled byte
 * array. Each Write* call tags its value with one marker byte or a bit-packed code, copies it into
 * bufferArray at bufferPosition, and FlushBuffer moves those bytes to the stream while
 * streamPosition tracks where they landed. The buffer-backed writers do not check for room
 * themselves, so ReserveBytes has to make space before them. Spectra, chromatograms and intensity
 * arrays are first packed into a pooled work buffer, often scaled to integers, delta-coded and
 * split into byte planes, then Zstd-compressed into a third pooled array and appended after an
 * Int32 size. Deferred mode holds every byte in memory from BeginDeferredWrites until
 * EndDeferredWrites (or their async pair) and emits them as one compressed block, while SeekTo,
 * WriteAnnotatedBlock and MoveBlock rewrite earlier parts of the stream in place.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Text;
using System.Collections.Generic;
using System.Buffers;

using Telrarel.Hive.Exceptions;
using Telrarel.Hive.Internal;

using ZstdSharp;

/// <summary>
/// Classe de gestion d'ecriture d'un fichier HIVE.
/// Cette classe est à usage privé.
/// </summary>
internal sealed partial class HiveWriter : IDisposable
{
    #region

    /// <summary>
    /// Attribut gérant le flux de sortie pour l'écriture des données HIVE.
    /// </summary>
    Stream dataWriter;

    /// <summary>
    /// Shared by every instance because it is static. WriteSpectrumMzFittedZstd and
    /// WriteSpectrumMzFittedZstdEfficient compare the polynomial fit error of the m/z values
    /// against it, 0.01 by default, and above it they fall back to a layout that stores m/z
    /// explicitly.
    /// </summary>
    private static double intensityCutoff = 0.01;

    /// <summary>
    /// Buffer
    /// </summary>
    private byte[] bufferArray;

    /// <summary>
    /// Staging array for payloads that are packed before compression. RentWorkBuffer hands out this
    /// same array while it is big enough, so a packed payload is only valid until the next pack
    /// call; ReleaseWorkBuffers returns it to the pool.
    /// </summary>
    private byte[] workBuffer;

    /// <summary>
    /// Receives Zstd output before it is copied into bufferArray behind its Int32 size prefix. It
    /// is kept apart from workBuffer so that a payload sitting in workBuffer can be compressed
    /// without being overwritten.
    /// </summary>
    private byte[] compressedBuffer;

    /// <summary>
    /// Used by WriteLengthHeaderAt and for ASCII strings shorter than 63 bytes; InternalWriteAscii
    /// ORs 0x40 into the first output byte to mark the short-string form.
    /// </summary>
    protected BitCodec tagEncoder = new BitCodec(6, false);

    /// <summary>
    /// Encodes two-byte string lengths from 63 up to 2046; the first output byte then gets 0xA0 for
    /// ASCII or 0xA8 for UTF-8.
    /// </summary>
    protected BitCodec stringLengthEncoder = new BitCodec(11, false);

    /// <summary>
    /// Shared by WriteValueTagAt, which ORs 0x90 into the first byte, and by WriteBlockMarkerAt and
    /// WriteSymbolAt, which both OR in 0x80.
    /// </summary>
    protected BitCodec valueEncoder = new BitCodec(12, false);

    protected BitCodec wideEncoder = new BitCodec(18, false);

    /// <summary>
    /// Default size requested from the pool for bufferArray, the fallback when EnsureBufferCapacity
    /// gets 0, and the chunk size MoveBlock copies with: 256 * 1024 = 262144 bytes.
    /// SetDefaultBufferSize changes it for later rents only; the array already held keeps its size.
    /// </summary>
    private int bufferSize = 256 * 1024;

    /// <summary>
    /// Size last requested for bufferArray, compared against requests in EnsureBufferCapacity.
    /// ArrayPool may hand out a larger array than asked for, so bufferArray.Length can exceed this
    /// value, and ReserveBytes checks Length instead.
    /// </summary>
    int currentBufferSize = 256 * 1024;

    /// <summary>
    /// Count of bytes in bufferArray not yet written to the stream, and the offset where the next
    /// buffer-backed Write* call puts its first byte. Each of those writers advances it through a
    /// ref parameter.
    /// </summary>
    private int bufferPosition = 0;

    /// <summary>
    /// Decimal digits kept when m/z values are scaled to integers: they are multiplied by 10^5 and
    /// rounded, so 123.456789 becomes 12345679. The digit count is written into the payload next to
    /// the scaled values.
    /// </summary>
    int mzDigits = 5;

    /// <summary>
    /// Stream offset that byte 0 of bufferArray will be written to. Flushes, SeekTo and WriteBytes
    /// advance or reset it; added to bufferPosition it gives GetLogicalPosition.
    /// </summary>
    private long streamPosition;

    /// <summary>
    /// ストリームを破棄するかどうか。
    /// </summary>
    bool ownsStream;

    /// <summary>
    /// Passed to the Compressor when GetCompressor first creates it; changing it afterwards would
    /// not affect the instance already created.
    /// </summary>
    private int compressionLevel = 3;

    /// <summary>
    /// 圧縮機能。
    /// </summary>
    Compressor compressor = null;

    /// <summary>
    /// While true, FlushBuffer and FlushBufferAsync return without writing and ReserveBytes grows
    /// bufferArray instead of flushing, so everything written stays in memory until
    /// EndDeferredWrites or FlushCompressedAsync compresses it as one block.
    /// </summary>
    bool deferWrites = false;

    /// <summary>
    /// Disposed状態に移行したかどうかを判定する。
    /// </summary>
    private bool disposed = false;

    /// <summary>
    /// InternalWrite splits an array into chunks once its byte size plus 7 framing bytes passes
    /// this limit, which equals 2^29 − 1; each chunk's size is then written as an Int32.
    /// </summary>
    public static readonly int MaxChunkBytes = 536870911;

    #endregion

    /// <summary>
    /// Creates or truncates outputFile. ReadWrite access lets MoveBlock read bytes back through the
    /// same stream, and FileShare.ReadWrite lets other handles open the file while it is written.
    /// The tiny FileStream buffer size leaves the batching of small writes to bufferArray.
    /// </summary>
    public HiveWriter(string outputFile)
    {
        // 出力ストリームを作成
        dataWriter = new System.IO.FileStream(outputFile, System.IO.FileMode.Create,
            System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite, 1);

        // バッファを確保する
        bufferArray = ArrayPool<byte>.Shared.Rent(bufferSize);

        // The new file is empty, so nothing is buffered and streamPosition rightly starts at 0.
        bufferPosition = 0;
        // Marks the stream as opened here, so DisposeCore closes it.
        ownsStream = true;
    }

    /// <summary>
    /// Writes into a stream the caller owns: ownsStream stays false, so disposal leaves the stream
    /// open. streamPosition starts at 0 whatever the stream's Position is, until SeekTo reads the
    /// real position.
    /// </summary>
    public HiveWriter(Stream outputFile)
    {
        // 出力ストリームを作成
        dataWriter = outputFile;

        // バッファを確保する
        bufferArray = ArrayPool<byte>.Shared.Rent(bufferSize);

        bufferPosition = 0;
    }

    #region セッターゲッター系

    public static double GetIntensityCutoff() => intensityCutoff;

    /// <summary>
    /// Replaces the cutoff for every HiveWriter at once, since the field is static; the argument is
    /// stored unchanged as the fit-error threshold.
    /// </summary>
    public static void SetIntensityCutoff(double recoverableDigits) => intensityCutoff = recoverableDigits;

    /// <summary>
    /// Exposes the underlying stream. Writes made through it bypass bufferArray and are not counted
    /// in streamPosition.
    /// </summary>
    internal Stream GetStream()
    {
        return dataWriter;
    }

    /// <summary>
    /// Offset the next written byte will take in the stream: with streamPosition 1000 and 24 bytes
    /// buffered it returns 1024. In deferred mode the buffered bytes are later replaced by their
    /// compressed form, so the value does not match their final offset.
    /// </summary>
    internal long GetLogicalPosition()
    {
        return streamPosition + bufferPosition;
    }

    internal int GetDefaultBufferSize()
    {
        return bufferSize;
    }

    /// <summary>
    /// Affects only arrays rented later; bufferArray keeps its current size until something
    /// replaces it.
    /// </summary>
    internal void SetDefaultBufferSize(int bufferSize)
    {
        this.bufferSize = bufferSize;
    }

    #endregion

    #region 圧縮機能

    /// <summary>
    /// Zstd圧縮機能を取得する。
    /// </summary>
    /// <returns></returns>
    internal Compressor GetCompressor()
    {
        // The compressor is created on first use and reused for every later compression by this
        // instance.
        if (compressor == null)
        {
            compressor = new Compressor(compressionLevel);
        }

        return compressor;
    }

    #endregion

    /// <summary>
    /// Reports the stream's length, which excludes bytes still waiting in bufferArray; 0 when no
    /// stream is set.
    /// </summary>
    public long GetLength()
    {
        if (dataWriter == null)
        {
            return 0;
        }

        return dataWriter.Length;
    }

    /// <summary>
    /// Flushes first so buffered bytes land at the old position, then moves the stream and takes
    /// its actual Position as the new streamPosition, keeping GetLogicalPosition consistent with
    /// the stream.
    /// </summary>
    public void SeekTo(long position)
    {
        FlushBuffer();
        dataWriter.Seek(position, System.IO.SeekOrigin.Begin);
        this.streamPosition = dataWriter.Position;
    }

    /// <summary>
    /// Makes bufferArray hold at least expandedLength bytes, with 0 meaning the default bufferSize.
    /// The flush comes first so replacing the array loses no bytes. With currentBufferSize 262144,
    /// a request for 300000 rents a new array of at least 300000, while a request for 100000 keeps
    /// the current one.
    /// </summary>
    public void EnsureBufferCapacity(int expandedLength)
    {
        FlushBuffer();
        if (expandedLength == 0)
        {
            expandedLength = bufferSize;
        }

        if (currentBufferSize < expandedLength)
        {
            // Returns the old array to the pool before renting the larger one; its contents were
            // already flushed above.
            ReleaseBuffer();
            bufferArray = ArrayPool<byte>.Shared.Rent(expandedLength);
            currentBufferSize = expandedLength;
        }
    }

    /// <summary>
    /// Async twin of EnsureBufferCapacity: awaits the flush, then swaps the array by the same rule.
    /// </summary>
    public async Task GrowBufferAsync(int expandedLength)
    {
        await FlushBufferAsync();
        if (expandedLength == 0)
        {
            expandedLength = bufferSize;
        }

        if (currentBufferSize < expandedLength)
        {
            ReleaseBuffer();
            bufferArray = ArrayPool<byte>.Shared.Rent(expandedLength);
            currentBufferSize = expandedLength;
        }
    }

    /// <summary>
    /// Writes the bytes straight to the stream, bypassing bufferArray. Flushing first keeps them
    /// behind anything already buffered, and streamPosition advances by the byte count so the
    /// logical position stays right.
    /// </summary>
    public void WriteBytes(byte[] buffer)
    {
        FlushBuffer();
        dataWriter.Write(buffer, 0, buffer.Length);
        streamPosition += buffer.Length;
    }

    /// <summary>
    /// Flushes pending bytes, then returns bufferArray to the pool. The field still refers to the
    /// returned array, so it has to be replaced by a new rent before anything is written again.
    /// </summary>
    internal void ReleaseBuffer()
    {
        if (bufferArray != null)
        {
            FlushBuffer();
            ArrayPool<byte>.Shared.Return(this.bufferArray, false);
        }
    }

    /// <summary>
    /// Flush the current data held in the buffer
    /// This method will flush data to disk only when the buffer is not empty
    /// </summary>
    internal void FlushBuffer()
    {
        // Nothing buffered means there is no write to make.
        if (this.bufferPosition == 0)
            return;

        // In deferred mode the bytes must stay in memory until they are compressed as one block.
        if (this.deferWrites)
            return;

        dataWriter.Write(bufferArray, 0, bufferPosition);

        // streamPosition grows by exactly what was written and bufferPosition returns to 0, so
        // their sum, the logical position, is the same before and after the flush.
        streamPosition = streamPosition + bufferPosition;
        this.bufferPosition = 0;
    }

    /// <summary>
    /// Async twin of FlushBuffer with the same early exits for an empty buffer and for deferred
    /// mode.
    /// </summary>
    internal async Task FlushBufferAsync()
    {
        if (bufferPosition == 0)
            return;
        if (deferWrites)
            return;

        // ConfigureAwait(false) lets the continuation run without returning to the caller's
        // synchronization context.
        await dataWriter.WriteAsync(bufferArray, 0, bufferPosition).ConfigureAwait(false);
        streamPosition = streamPosition + bufferPosition;

        bufferPosition = 0;
    }

    /// <summary>
    /// 指定したバイト数を書き込めるようにバッファを準備する。
    /// </summary>
    /// <param name="appendingBufferSize"></param>
    internal void ReserveBytes(int appendingBufferSize)
    {
        // Makes room for appendingBufferSize more bytes at bufferPosition. The second test catches
        // an int sum that overflowed to a negative number. Outside deferred mode, a request larger
        // than the whole array gets a bigger array, while a smaller one just flushes, which resets
        // bufferPosition to 0 so the request fits.
        if (bufferArray.Length <= bufferPosition + appendingBufferSize || bufferPosition + appendingBufferSize < 0)
        {
            // In deferred mode the contents cannot be flushed, so the array grows by half, as often
            // as the request needs, and the bytes are copied. From 256 KiB it grows to at least
            // 384 KiB.
            if (deferWrites)
            {
                // Repeats until the array fits the pending bytes plus the request. With 204800
                // bytes pending and 409600 requested, a 262144-byte array grows to 393216, then
                // 589824, then 884736 before the loop stops; a pool that returns larger arrays
                // shortens this.
                while (bufferArray.Length <= bufferPosition + appendingBufferSize)
                {
                    byte[] expanded = ArrayPool<byte>.Shared.Rent((int)(bufferArray.Length * 1.5));
                    // Copies the whole old array, not just the first bufferPosition bytes, so the
                    // pending data keeps its offsets.
                    bufferArray.CopyTo(expanded, 0);
                    ArrayPool<byte>.Shared.Return(bufferArray, false);
                    bufferArray = expanded;
                }
            }
            else if (bufferArray.Length <= appendingBufferSize)
            {
                // The request alone exceeds the array, so flushing cannot help;
                // EnsureBufferCapacity flushes and rents an array of the requested size.
                EnsureBufferCapacity(appendingBufferSize);
            }
            else
            {
                // After the flush bufferPosition is 0 and the request is smaller than the array,
                // so it fits.
                FlushBuffer();
            }
        }
    }

    /// <summary>
    /// Async twin of ReserveBytes: same tests and growth rule, with awaited flushes and rents.
    /// </summary>
    internal async Task EnsureCapacityAsync(int appendingBufferSize)
    {
        if (bufferArray.Length <= bufferPosition + appendingBufferSize || bufferPosition + appendingBufferSize < 0)
        {
            if (deferWrites)
            {
                while (bufferArray.Length <= bufferPosition + appendingBufferSize)
                {
                    byte[] expanded = ArrayPool<byte>.Shared.Rent((int)(bufferArray.Length * 1.5));
                    bufferArray.CopyTo(expanded, 0);
                    ArrayPool<byte>.Shared.Return(bufferArray, false);
                    bufferArray = expanded;
                }
            }
            else if (bufferArray.Length <= appendingBufferSize)
            {
                await GrowBufferAsync(appendingBufferSize);
            }
            else
            {
                await FlushBufferAsync();
            }
        }
    }

    /// <summary>
    /// Copies a whole byte array into destination and moves offset past it; destination must have
    /// source.Length bytes free at offset.
    /// </summary>
    private void Write(byte[] source, byte[] destination, ref int offset)
    {
        System.Buffer.BlockCopy(source, 0, destination, offset, source.Length);
        offset = offset + source.Length;
    }

    /// <summary>
    /// count is in bytes, not elements, as Buffer.BlockCopy requires, so a float[] of n items
    /// passes 4n; only arrays of primitive types are accepted.
    /// </summary>
    private void Write(Array source, Array destination, ref int offset, int count)
    {
        System.Buffer.BlockCopy(source, 0, destination, offset, count);
        offset = offset + count;
    }

    /// <summary>
    /// Same copy into bufferArray at bufferPosition; the caller must have reserved count bytes with
    /// ReserveBytes first.
    /// </summary>
    private void Write(Array source, int count)
    {
        System.Buffer.BlockCopy(source, 0, bufferArray, bufferPosition, count);
        bufferPosition += count;
    }

    /// <summary>
    /// Returns the packing and compression staging arrays to the pool; DisposeCore calls it once.
    /// </summary>
    private void ReleaseWorkBuffers()
    {
        if (workBuffer != null)
        {
            ArrayPool<byte>.Shared.Return(workBuffer, false);
        }

        if (compressedBuffer != null)
        {
            ArrayPool<byte>.Shared.Return(compressedBuffer, false);
        }
    }

    /// <summary>
    /// Hands out workBuffer with more than size bytes. The first rent adds 50% so slightly larger
    /// later requests reuse it: a first request for 1000 rents at least 1500, a later request for
    /// 1400 gets the same array, and one for 2000 replaces it. Contents are not kept across a
    /// replacement, so callers write from offset 0.
    /// </summary>
    private byte[] RentWorkBuffer(int size)
    {
        if (workBuffer == null)
        {
            workBuffer = ArrayPool<byte>.Shared.Rent((int)(size * 1.5));
            return workBuffer;
        }

        if (workBuffer.Length > size)
        {
            return workBuffer;
        }

        ArrayPool<byte>.Shared.Return(workBuffer, false);
        workBuffer = ArrayPool<byte>.Shared.Rent(size);
        return workBuffer;
    }

    /// <summary>
    /// Same renting rule as RentWorkBuffer, for the array that receives Zstd output.
    /// </summary>
    private byte[] RentCompressionBuffer(int size)
    {
        if (compressedBuffer == null)
        {
            compressedBuffer = ArrayPool<byte>.Shared.Rent((int)(size * 1.5));
            return compressedBuffer;
        }

        if (compressedBuffer.Length > size)
        {
            return compressedBuffer;
        }

        ArrayPool<byte>.Shared.Return(compressedBuffer, false);
        compressedBuffer = ArrayPool<byte>.Shared.Rent(size);
        return compressedBuffer;
    }

    /// <summary>
    /// Flushes what is already buffered so only bytes written after this call end up in the
    /// compressed block, then stops FlushBuffer from writing.
    /// </summary>
    internal void BeginDeferredWrites()
    {
        FlushBuffer();
        deferWrites = true;
    }

    /// <summary>
    /// Ends deferred mode and replaces everything buffered since BeginDeferredWrites with one
    /// block: a 0xC2 tag, the compressed size in 4 bytes, then the Zstd data. The flag is cleared
    /// first so ReserveBytes can flush or grow normally again; with nothing buffered only the flag
    /// changes.
    /// </summary>
    internal void EndDeferredWrites()
    {
        deferWrites = false;
        if (bufferPosition == 0)
            return;

        // Sized by the compressor's worst-case bound for this input, so compression of the
        // buffered bytes has enough room.
        byte[] compressedResult = RentCompressionBuffer(Compressor.GetCompressBound(bufferPosition));
        try
        {
            int encodedSize = GetCompressor().Wrap(bufferArray.AsSpan().Slice(0, bufferPosition), compressedResult.AsSpan());
            // Resetting the position before reserving discards the raw bytes; otherwise
            // ReserveBytes could flush them to the stream uncompressed.
            bufferPosition = 0;
            // 5 bytes cover the Int32 tag and its 4-byte value in front of the compressed data.
            ReserveBytes(encodedSize + 5);
            WriteInt32(encodedSize); // 圧縮されたサイズ
            Write(compressedResult, encodedSize);
        }
        catch (Exception e)
        {
            throw;
        }
    }

    /// <summary>
    /// Async counterpart of BeginDeferredWrites.
    /// </summary>
    internal async Task FlushAndDeferAsync()
    {
        await FlushBufferAsync();
        deferWrites = true;
    }

    /// <summary>
    /// Async counterpart of EndDeferredWrites. Here the empty check comes before the flag is
    /// cleared, so with nothing buffered deferred mode stays on.
    /// </summary>
    internal async Task FlushCompressedAsync()
    {
        if (bufferPosition == 0)
            return;

        deferWrites = false;

        byte[] compressedResult = RentCompressionBuffer(Compressor.GetCompressBound(bufferPosition));
        try
        {
            int encodedSize = GetCompressor().Wrap(bufferArray.AsSpan().Slice(0, bufferPosition), compressedResult.AsSpan());
            bufferPosition = 0;
            await EnsureCapacityAsync(encodedSize + 5);
            WriteInt32(encodedSize); // 圧縮されたサイズ
            Write(compressedResult, encodedSize);
        }
        catch (Exception e)
        {
            throw;
        }
    }

    /// <summary>
    /// Compresses a whole array and returns an exact-length copy of the result; neither bufferArray
    /// nor the stream is touched, and the pooled scratch array goes back in the finally block.
    /// </summary>
    internal byte[] CompressToBytes(byte[] value)
    {
        int encBounds = Compressor.GetCompressBound(value.Length);
        byte[] compressedResult = ArrayPool<byte>.Shared.Rent(encBounds);
        try
        {
            int encodedSize = GetCompressor().Wrap(value, compressedResult.AsSpan());
            byte[] encBytes = new byte[encodedSize];
            System.Buffer.BlockCopy(compressedResult, 0, encBytes, 0, encodedSize);

            return encBytes;
        }
        catch (Exception e)
        {
            throw;
        }
        finally
        {
            ArrayPool<byte>.Shared.Return(compressedResult, false);
        }
    }

    /// <summary>
    /// Compresses contents and writes the result straight to the stream at beginPosition, returning
    /// the compressed size. SeekTo flushes pending bytes to their old position first. The direct
    /// write does not advance streamPosition, so GetLogicalPosition still reports beginPosition
    /// afterwards.
    /// </summary>
    internal int CompressAt(byte[] contents, long beginPosition)
    {
        int encBounds = Compressor.GetCompressBound(contents.Length);
        byte[] compressedResult = ArrayPool<byte>.Shared.Rent(encBounds);
        try
        {
            int encodedSize = GetCompressor().Wrap(contents, compressedResult.AsSpan());
            SeekTo(beginPosition);
            dataWriter.Write(compressedResult, 0, encodedSize);
            return encodedSize;
        }
        catch (Exception e)
        {
            throw;
        }
        finally
        {
            ArrayPool<byte>.Shared.Return(compressedResult, false);
        }
    }

    /// <summary>
    /// Rewrites the file from beginPosition as a header followed by the raw contents, then sets the
    /// file length to end right after them. The header is built in bufferArray: begin marker, two
    /// strings, the content length as Int64, false for not compressed, and the end marker.
    /// </summary>
    internal void WriteAnnotatedBlock(byte[] contents, long beginPosition)
    {
        SeekTo(beginPosition);
        // Flushes and makes sure the header fits; afterwards bufferPosition is 0, so it counts
        // exactly the header bytes written below.
        EnsureBufferCapacity(64);

        WriteBlockMarker(FormatSymbols.BeginOfAnnotatedBlock);
        WriteString(StringDecoder.Lookup(-1765053215));
        WriteString(StringDecoder.Lookup(-1765053219));

        WriteInt64((long)contents.Length);

        // 圧縮していない。
        WriteBool(false);
        WriteBlockMarker(FormatSymbols.EndOfAnnotatedBlock);
        // Read before FlushBuffer resets bufferPosition to 0; it holds the header length.
        int lastLocation = bufferPosition;

        FlushBuffer();
        // The contents bypass bufferArray, so a large array is not copied into it.
        dataWriter.Write(contents, 0, contents.Length);

        // Cuts off older bytes past the new block or extends the file to it: with beginPosition
        // 100, a 40-byte header and 1000 bytes of contents the length becomes 1140.
        dataWriter.SetLength(contents.Length + beginPosition + lastLocation);
    }

    /// <summary>
    /// ファイルの一部に書き込んだけど、本体よりファイルが短いので、終了位置を明確にしたかったらこれを呼ぶ。
    /// </summary>
    /// <param name="beginPosition"></param>
    /// <param name="endPosition"></param>
    internal void MoveBlock(long beginPosition, long endPosition)
    {
        // Shifts everything from beginPosition to the end of the file so it starts at endPosition,
        // copying through a pooled chunk of at least bufferSize bytes. It works on the stream
        // directly and neither flushes bufferArray nor updates streamPosition.
        long expandedLength = this.bufferSize;
        // Bytes from beginPosition to the end of the file; the int cast limits the moved tail to
        // under 2 GiB.
        int copyLeftSize = (int)(this.GetLength() - beginPosition);
        // Positive to open a gap, negative to close one, zero to leave the data where it is.
        long expandedLoc = endPosition - beginPosition;

        byte[] buffer = ArrayPool<byte>.Shared.Rent((int)expandedLength);
        int maxLength = buffer.Length;
        try
        {
            // Growing copies from the end backwards so each chunk is read before an overlapping
            // write can reach it. File length 1000, beginPosition 600, endPosition 650: one read
            // of bytes 600 to 999 and one write at 650, giving length 1050.
            if (expandedLoc > 0) // データを拡張する場合
            {
                long readLocation = this.GetLength();
                while (copyLeftSize > 0)
                {
                    int needPunching = copyLeftSize < maxLength ? copyLeftSize : maxLength;

                    // Start of the next chunk to move, counted back from the part already moved.
                    long expandedReadLocation = readLocation - needPunching;
                    dataWriter.Seek(expandedReadLocation, System.IO.SeekOrigin.Begin);
                    dataWriter.Read(buffer, 0, needPunching);
                    dataWriter.Seek(expandedReadLocation + expandedLoc, System.IO.SeekOrigin.Begin);
                    dataWriter.Write(buffer, 0, needPunching);
                    readLocation = expandedReadLocation;
                    copyLeftSize -= needPunching;
                }
            }
            else // データを縮める場合
            {
                // Shrinking copies forward from beginPosition; each chunk lands before its own
                // read position, so bytes not yet read are never overwritten.
                long readLocation = beginPosition;
                while (copyLeftSize > 0)
                {
                    int needReading = copyLeftSize < maxLength ? copyLeftSize : maxLength;

                    dataWriter.Seek(readLocation, System.IO.SeekOrigin.Begin);
                    dataWriter.Read(buffer, 0, needReading);
                    dataWriter.Seek(readLocation + expandedLoc, System.IO.SeekOrigin.Begin);
                    dataWriter.Write(buffer, 0, needReading);
                    readLocation += needReading;
                    copyLeftSize -= needReading;
                }

                // expandedLoc is negative here, so this trims the tail: length 1000, beginPosition
                // 600, endPosition 550 moves 400 bytes to 550 and leaves length 950.
                dataWriter.SetLength(GetLength() + expandedLoc);
            }
        }
        catch
        {
            throw;
        }
        finally
        {
            // The chunk returns to the pool whether the copy succeeded or threw.
            ArrayPool<byte>.Shared.Return(buffer);
        }
    }

    /// <summary>
    /// These instance writers encode into bufferArray at bufferPosition and advance it without
    /// reserving room, so callers reserve first. Sizes with their tag: bool 1 byte, Int16 3, Int32
    /// and Single 5, Int64, Double and DateTime 9, decimal 17.
    /// </summary>
    public void WriteRawBytes(byte[] value)
    {
        WriteRawBytesAt(this.bufferArray, ref this.bufferPosition, value);
    }

    /// <summary>
    /// ブール値を書きこむ。
    /// </summary>
    /// <param name="value">書きこむ値</param>
    public void WriteBool(bool value)
    {
        WriteBoolAt(this.bufferArray, ref this.bufferPosition, value);
    }

    public void WriteBlockMarker(FormatSymbols value)
    {
        WriteBlockMarkerAt(this.bufferArray, ref this.bufferPosition, value);
    }

    /// <summary>
    /// HMDシンボルを出力する。
    /// </summary>
    /// <param name="value"></param>
    public void WriteSymbol(HiveSymbols value)
    {
        WriteSymbolAt(this.bufferArray, ref this.bufferPosition, value);
    }

    public void WriteLengthHeader(BoundedValue value)
    {
        WriteLengthHeaderAt(this.bufferArray, ref this.bufferPosition, value);
    }

    public void WriteValueTag(BoundedUInt12 value)
    {
        WriteValueTagAt(this.bufferArray, ref this.bufferPosition, value);
    }

    /// <summary>
    /// 符号付き16ビット整数を出力する。
    /// </summary>
    /// <param name="value">16 ビット符号付き整数</param>
    public void WriteInt16(short value)
    {
        WriteInt16At(this.bufferArray, ref this.bufferPosition, value);
    }

    /// <summary>
    /// 符号なし16ビット整数を出力する。
    /// </summary>
    /// <param name="value">16 ビット符号無整数</param>
    public void WriteUInt16(ushort value)
    {
        WriteUInt16At(this.bufferArray, ref this.bufferPosition, value);
    }

    /// <summary>
    /// 符号付き32ビット整数を出力する。
    /// </summary>
    /// <param name="value">32 ビット符号付き整数</param>
    public void WriteInt32(int value)
    {
        WriteInt32At(this.bufferArray, ref this.bufferPosition, value);
    }

    public void WriteUInt32(uint value)
    {
        WriteUInt32At(this.bufferArray, ref this.bufferPosition, value);
    }

    /// <summary>
    /// 符号付き64ビット整数を出力する。
    /// </summary>
    /// <param name="value">64 ビット符号付き整数</param>
    public void WriteInt64(long value)
    {
        WriteInt64At(this.bufferArray, ref this.bufferPosition, value);
    }

    /// <summary>
    /// 符号無し64ビット整数を出力する。
    /// </summary>
    /// <param name="value">64 ビット符号無し整数</param>
    public void WriteUInt64(ulong value)
    {
        WriteUInt64At(this.bufferArray, ref this.bufferPosition, value);
    }

    public void WriteSingle(float value)
    {
        WriteSingleAt(this.bufferArray, ref this.bufferPosition, value);
    }

    public void WriteDouble(double value)
    {
        WriteDoubleAt(this.bufferArray, ref this.bufferPosition, value);
    }

    public void WriteDecimal(decimal value)
    {
        WriteDecimalAt(this.bufferArray, ref this.bufferPosition, value);
    }

    public void WriteDateTime(DateTime value)
    {
        WriteDateTimeAt(this.bufferArray, ref this.bufferPosition, value);
    }

    /// <summary>
    /// Copies value with no tag or length in front of it.
    /// </summary>
    public void WriteRawBytesAt(byte[] content, ref int offset, byte[] value)
    {
        System.Buffer.BlockCopy(value, 0, content, offset, value.Length);
        offset += value.Length;
    }

    /// <summary>
    /// One fixed byte with no payload.
    /// </summary>
    public void WriteTerminatorAt(byte[] content, ref int offset)
    {
        content[offset++] = (byte)'=';
    }

    public void WriteSeparatorAt(byte[] content, ref int offset)
    {
        content[offset++] = (byte)'<';
    }

    /// <summary>
    /// ブール値を出力する。
    /// </summary>
    /// <param name="content"></param>
    /// <param name="offset"></param>
    /// <param name="value"></param>
    public void WriteBoolAt(byte[] content, ref int offset, bool value)
    {
        // A bool is a single byte whose code alone carries the value; no payload byte follows.
        if (value)
        {
            content[offset++] = (byte)'?';
        }
        else
        {
            content[offset++] = (byte)'>';
        }
    }

    public void WriteLengthHeaderAt(byte[] content, ref int offset, BoundedValue value)
    {
        // The header value goes through tagEncoder with no marker bits added, unlike the value
        // tags and symbols below.
        byte[] buffer = tagEncoder.Encode((uint)value, 2, 1);
        Write(buffer, content, ref offset);
    }

    public void WriteValueTagAt(byte[] content, ref int offset, BoundedUInt12 value)
    {
        // 0x90 in the first byte separates value tags from symbols and block markers, which get
        // 0x80 from the same encoder.
        byte[] buffer = valueEncoder.Encode((uint)value, 4, 2);
        buffer[0] |= 0x90;
        Write(buffer, content, ref offset);
    }

    public void WriteBlockMarkerAt(byte[] content, ref int offset, FormatSymbols value)
    {
        byte[] buffer = valueEncoder.Encode((uint)value, 4, 2);
        // FormatSymbols and HiveSymbols go through the same encoder with the same 0x80 mark, so
        // equal numeric values produce identical bytes.
        buffer[0] |= 0x80;
        Write(buffer, content, ref offset);
    }

    /// <summary>
    /// HMDシンボルを出力する。
    /// </summary>
    /// <param name="content"></param>
    /// <param name="offset"></param>
    /// <param name="value"></param>
    public void WriteSymbolAt(byte[] content, ref int offset, HiveSymbols value)
    {
        byte[] buffer = valueEncoder.Encode((uint)value, 4, 2);
        buffer[0] |= 0x80;
        Write(buffer, content, ref offset);
    }

    /// <summary>
    /// 符号付き16ビット整数を出力する。
    /// </summary>
    /// <param name="content"></param>
    /// <param name="offset"></param>
    /// <param name="value">16 ビット符号付き整数</param>
    public void WriteInt16At(byte[] content, ref int offset, short value)
    {
        // Fixed-width numbers are one tag byte, 0xC0 to 0xC7 by type, followed by BitConverter's
        // bytes in the platform's byte order; an Int16 takes 3 bytes in total.
        content[offset++] = 0xC0;

        byte[] buffer;
        buffer = BitConverter.GetBytes(value);
        Write(buffer, content, ref offset);
    }

    /// <summary>
    /// 符号無し16ビット整数を出力する。
    /// </summary>
    /// <param name="content"></param>
    /// <param name="offset"></param>
    /// <param name="value">16 ビット符号無し整数</param>
    public void WriteUInt16At(byte[] content, ref int offset, ushort value)
    {
        content[offset++] = 0xC1;

        byte[] buffer;
        buffer = BitConverter.GetBytes(value);
        Write(buffer, content, ref offset);
    }

    /// <summary>
    /// 符号付き32ビット整数を出力する。
    /// </summary>
    /// <param name="content"></param>
    /// <param name="offset"></param>
    /// <param name="value">32 ビット符号付き整数</param>
    public void WriteInt32At(byte[] content, ref int offset, int value)
    {
        // Tag 0xC2 plus 4 bytes; the same 5-byte form carries every compressed block size written
        // by WriteZstd and EndDeferredWrites.
        content[offset++] = 0xC2;

        byte[] buffer;
        buffer = BitConverter.GetBytes(value);
        Write(buffer, content, ref offset);
    }

    /// <summary>
    /// 符号無し32ビット整数を出力する。
    /// </summary>
    /// <param name="content"></param>
    /// <param name="offset"></param>
    /// <param name="value">32 ビット符号無し整数</param>
    public void WriteUInt32At(byte[] content, ref int offset, uint value)
    {
        content[offset++] = 0xC3;

        byte[] buffer;
        buffer = BitConverter.GetBytes(value);
        Write(buffer, content, ref offset);
    }

    /// <summary>
    /// 符号付き64ビット整数を出力する。
    /// </summary>
    /// <param name="content"></param>
    /// <param name="offset"></param>
    /// <param name="value">64 ビット符号付き整数</param>
    public void WriteInt64At(byte[] content, ref int offset, long value)
    {
        // 0xC4 plus 8 bytes, 9 in all; WriteAnnotatedBlock uses it for the content length.
        content[offset++] = 0xC4;

        byte[] buffer;
        buffer = BitConverter.GetBytes(value);
        Write(buffer, content, ref offset);
    }

    /// <summary>
    /// 符号無し64ビット整数を出力する。
    /// </summary>
    /// <param name="content"></param>
    /// <param name="offset"></param>
    /// <param name="value">64 ビット符号無し整数</param>
    public void WriteUInt64At(byte[] content, ref int offset, ulong value)
    {
        content[offset++] = 0xC5;

        byte[] buffer;
        buffer = BitConverter.GetBytes(value);
        Write(buffer, content, ref offset);
    }

    /// <summary>
    /// 32 ビット単精度浮動点数を出力する。
    /// </summary>
    /// <param name="content"></param>
    /// <param name="offset"></param>
    /// <param name="value"></param>
    public void WriteSingleAt(byte[] content, ref int offset, float value)
    {
        content[offset++] = 0xC6;

        byte[] buffer;
        buffer = BitConverter.GetBytes(value);
        Write(buffer, content, ref offset);
    }

    /// <summary>
    /// 64 ビット倍精度浮動点数を出力する。
    /// </summary>
    /// <param name="content"></param>
    /// <param name="offset"></param>
    /// <param name="value"></param>
    public void WriteDoubleAt(byte[] content, ref int offset, double value)
    {
        // 0xC7 plus 8 bytes; the fitted-spectrum packers write three of these, 27 bytes, for the
        // polynomial coefficients.
        content[offset++] = 0xC7;

        byte[] buffer;
        buffer = BitConverter.GetBytes(value);
        Write(buffer, content, ref offset);
    }

    public void WriteDecimalAt(byte[] content, ref int offset, decimal value)
    {
        // decimal.GetBits gives four Int32 values, so the value takes 0xD0 plus 16 bytes.
        content[offset++] = 0xD0;

        int[] buffer = decimal.GetBits(value);
        System.Buffer.BlockCopy(buffer, 0, content, offset, buffer.Length * 4);
        offset += buffer.Length * 4;
    }

    public void WriteDateTimeAt(byte[] content, ref int offset, DateTime value)
    {
        // ToBinary keeps the Kind along with the ticks, so local, UTC and unspecified times stay
        // distinct in the 8 bytes after 0xD3.
        content[offset++] = 0xD3;

        byte[] buffer;
        buffer = BitConverter.GetBytes(value.ToBinary());
        Write(buffer, content, ref offset);
    }

    /// <summary>
    /// Plain strings are written as ASCII.
    /// </summary>
    public void WriteString(string value)
    {
        WriteEncodedString(value, Encoding.ASCII);
    }

    /// <summary>
    /// 文字列を指定のエンコーディングで出力する。
    /// </summary>
    /// <param name="value">書きこむ文字列</param>
    public void WriteEncodedString(string value, Encoding encoding)
    {
        // Encodings are compared by reference with the two static instances, so only
        // Encoding.ASCII and Encoding.UTF8 themselves are accepted; any other UTF8Encoding object
        // falls through to the exception. The 5 extra bytes reserved cover the largest length
        // header, a tag plus an Int32.
        if (encoding == Encoding.ASCII)
        {
            // ASCII文字列を登録する
            int characterCount = Encoding.ASCII.GetByteCount(value);

            this.ReserveBytes(5 + characterCount);
            InternalWriteAscii(this.bufferArray, ref this.bufferPosition, value, characterCount);
            return;
        }
        else if (encoding == Encoding.UTF8)
        {
            // UTF8文字列を登録する
            int valueByteLength = Encoding.UTF8.GetByteCount(value);

            this.ReserveBytes(5 + valueByteLength);
            InternalWriteUtf8(this.bufferArray, ref this.bufferPosition, value, valueByteLength);
            return;
        }

        throw new Exception(string.Format(StringDecoder.Lookup(-1765053261), encoding));
    }

    /// <summary>
    /// Same encoding choice, written into the caller's array with no reservation: contents must
    /// have room for the header and the encoded bytes.
    /// </summary>
    public void WriteEncodedStringAt(byte[] contents, ref int offset, string value, Encoding encoding)
    {
        if (encoding == Encoding.ASCII)
        {
            // ASCII文字列を登録する
            int characterCount = Encoding.ASCII.GetByteCount(value);

            InternalWriteAscii(contents, ref offset, value, characterCount);
            return;
        }
        else if (encoding == Encoding.UTF8)
        {
            // UTF8文字列を登録する
            int valueByteLength = Encoding.UTF8.GetByteCount(value);

            InternalWriteUtf8(contents, ref offset, value, valueByteLength);
            return;
        }

        throw new Exception(string.Format(StringDecoder.Lookup(-1765053261), encoding));
    }

    /// <summary>
    /// The length form depends on the byte count valueLocation: under 63 one byte marked 0x40,
    /// under 2047 two bytes marked 0xA0, under 65535 tag 0xC8 plus a UInt16, otherwise 0xCA plus an
    /// Int32. A 10-character string takes 11 bytes, 100 take 102, 3000 take 3003, 70000 take 70005;
    /// counts of exactly 63, 2047 or 65535 move to the next larger form.
    /// </summary>
    private void InternalWriteAscii(byte[] contents, ref int offset, string value, int valueLocation)
    {
        byte[] buffer;
        if (valueLocation < 63)
        {
            buffer = tagEncoder.Encode(valueLocation, 2, 1);
            buffer[0] |= 0x40;   // そんなに長くない文字列を１バイトであらわす
            Write(buffer, contents, ref offset);
            // Encoding.ASCII turns each character into one byte, so the byte count written in the
            // header matches what follows.
            buffer = Encoding.ASCII.GetBytes(value);
            Write(buffer, contents, ref offset);
        }
        else if (valueLocation < 2047)
        {
            buffer = stringLengthEncoder.Encode(valueLocation, 5, 2);
            buffer[0] |= 0xA0;  // ちょっと長めの文字列を2バイトであらわす
            Write(buffer, contents, ref offset);
            buffer = Encoding.ASCII.GetBytes(value);
            Write(buffer, contents, ref offset);
        }
        else if (valueLocation < 65535)
        {
            contents[offset++] = 0xC8; // そんなに長くない文字列を２バイトであらわす
            buffer = BitConverter.GetBytes((ushort)valueLocation);
            Write(buffer, contents, ref offset);
            buffer = Encoding.ASCII.GetBytes(value);
            Write(buffer, contents, ref offset);
        }
        else
        {
            contents[offset++] = 0xCA; // とても長い文字列を１バイト＋４バイトであらわす
            buffer = BitConverter.GetBytes(valueLocation);
            Write(buffer, contents, ref offset);
            buffer = Encoding.ASCII.GetBytes(value);
            Write(buffer, contents, ref offset);
        }
    }

    /// <summary>
    /// UTF8文字列をバッファに書き込む
    /// </summary>
    /// <param name="content"></param>
    /// <param name="offset"></param>
    /// <param name="value"></param>
    /// <param name="valueLocation"></param>
    private void InternalWriteUtf8(byte[] content, ref int offset, string value, int valueLocation)
    {
        // UTF-8 has no one-byte length form: under 2047 bytes two bytes marked 0xA8, under 65535
        // tag 0xC9 plus a UInt16, otherwise 0xCB plus an Int32. The limits apply to encoded bytes,
        // so 1500 two-byte characters, 3000 bytes, take the 0xC9 form.
        byte[] buffer;
        if (valueLocation < 2047)
        {
            buffer = stringLengthEncoder.Encode(valueLocation, 5, 2);
            buffer[0] |= 0xA8; // ちょっと長めの文字列を2バイトであらわす
            Write(buffer, content, ref offset);
            buffer = Encoding.UTF8.GetBytes(value);
            Write(buffer, content, ref offset);
        }
        else if (valueLocation < 65535)
        {
            content[offset++] = 0xC9; // そんなに長くない文字列を２バイトであらわす
            buffer = BitConverter.GetBytes((ushort)valueLocation);
            Write(buffer, content, ref offset);
            buffer = Encoding.UTF8.GetBytes(value);
            Write(buffer, content, ref offset);
        }
        else
        {
            content[offset++] = 0xCB; // とても長い文字列を１バイト＋４バイトであらわす
            buffer = BitConverter.GetBytes(valueLocation);
            Write(buffer, content, ref offset);
            buffer = Encoding.UTF8.GetBytes(value);
            Write(buffer, content, ref offset);
        }
    }

    /// <summary>
    /// Writes a primitive array as its tag byte, a length header holding the chunk count, then for
    /// each chunk an Int32 byte size followed by the raw element bytes. Ten Int32 values give the
    /// tag, a count of 1, an Int32 of 40 and 40 data bytes.
    /// </summary>
    private void InternalWrite<T>(T[] value, byte tag, int itemLength)
    {
        long written = (long)value.Length * itemLength;
        int lengthSize = 7;

        // 7 bytes cover the tag and the framing written before the data; the data itself is
        // reserved separately.
        this.ReserveBytes(lengthSize);
        this.bufferArray[this.bufferPosition++] = tag;

        // 規定のバイトサイズを超えているかどうか
        if (written + lengthSize > MaxChunkBytes)
        {
            // Example: 200,000,000 Int32 values are 800,000,000 bytes, over MaxChunkBytes, so c =
            // ceil(800000000 / 536870911) = 2, maxItemCount = 100,000,000 and blockSize =
            // 400,000,000.
            double d1 = (double)written;
            double d2 = (double)MaxChunkBytes;
            uint c = (uint)Math.Ceiling(d1 / d2); // いくつに分割したらいいだろう？
            // Rounding up makes c chunks of maxItemCount items cover the whole array; the last
            // chunk takes whatever is left.
            int maxItemCount = (int)Math.Ceiling((double)value.Length / (double)c);
            int blockSize = maxItemCount * itemLength;

            Span<T> work = value.AsSpan<T>();
            WriteLengthHeader(new BoundedValue(c));
            for (int i = 0; i < c; i++)
            {
                if (i == (c - 1))
                {
                    // Remaining items times item size: in the example (200,000,000 − 100,000,000)
                    // × 4 = 400,000,000 bytes.
                    int writeSize = (value.Length - (maxItemCount * i)) * itemLength;
                    // For a chunk this big ReserveBytes may swap in a larger array; bytes already
                    // buffered are flushed first, so the order in the stream holds.
                    this.ReserveBytes(5 + writeSize);
                    // 4byteが限度
                    WriteInt32(writeSize); // trueの長さを示す
                    // ToArray copies the span left after the earlier slices, so the copy starts at
                    // this chunk's first item.
                    Write(work.ToArray(), writeSize);
                }
                else
                {
                    this.ReserveBytes(5 + blockSize);
                    // 4byteが限度
                    WriteInt32(blockSize); // trueの長さを示す
                    Write(work.ToArray(), blockSize);

                    // Slicing counts items of T, not bytes.
                    work = work.Slice(maxItemCount);
                }
            }
        }
        else
        {
            // A single chunk: count 1, then the byte size and the data. ReserveBytes for the data
            // may flush the framing first, which keeps it ahead of the data in the stream.
            int writeSize = (int)written;
            WriteLengthHeader(new BoundedValue(1u));
            WriteInt32(writeSize); // trueの長さを示す
            this.ReserveBytes(writeSize);
            Write(value, writeSize);
        }
    }

    /// <summary>
    /// Tags 0xE0 to 0xE5 mark Int16, UInt16, Int32, UInt32, Int64 and UInt64 arrays; the last
    /// argument is the element size in bytes.
    /// </summary>
    public void WriteInt16Array(Int16[] value)
    {
        InternalWrite<Int16>(value, ((0xE0)), 2);
    }

    public void WriteUInt16Array(UInt16[] value)
    {
        InternalWrite<UInt16>(value, ((0xE1)), 2);
    }

    public void WriteInt32Array(Int32[] value)
    {
        InternalWrite<Int32>(value, 0xE2, 4);
    }

    public void WriteUInt32Array(UInt32[] value)
    {
        InternalWrite<UInt32>(value, ((0xE3)), 4);
    }

    public void WriteInt64Array(Int64[] value)
    {
        InternalWrite<Int64>(value, ((0xE4)), 8);
    }

    public void WriteUInt64Array(UInt64[] value)
    {
        InternalWrite<UInt64>(value, ((0xE5)), 8);
    }

    /// <summary>
    /// Writes the array like InternalWrite, then flushes so the array leaves bufferArray at once;
    /// in deferred mode the flush does nothing.
    /// </summary>
    private void InternalWriteAndFlush<T>(T[] value, byte tag, int itemLength)
    {
        InternalWrite<T>(value, tag, itemLength);
        FlushBuffer();
    }

    public void WriteInt16ArrayFlushed(Int16[] value)
    {
        InternalWriteAndFlush<Int16>(value, ((0xE0)), 2);
    }

    public void WriteUInt16ArrayFlushed(UInt16[] value)
    {
        InternalWriteAndFlush<UInt16>(value, ((0xE1)), 2);
    }

    public void WriteInt32ArrayFlushed(Int32[] value)
    {
        InternalWriteAndFlush<Int32>(value, ((0xE2)), 4);
    }

    public void WriteUInt32ArrayFlushed(UInt32[] value)
    {
        InternalWriteAndFlush<UInt32>(value, ((0xE3)), 4);
    }

    public void WriteInt64ArrayFlushed(Int64[] value)
    {
        InternalWriteAndFlush<Int64>(value, ((0xE4)), 8);
    }

    public void WriteUInt64ArrayFlushed(UInt64[] value)
    {
        InternalWriteAndFlush<UInt64>(value, ((0xE5)), 8);
    }

    /// <summary>
    /// 0xE6 marks float arrays and 0xE7 double arrays, with element sizes 4 and 8.
    /// </summary>
    public void WriteSingleArrayFlushed(float[] value)
    {
        InternalWriteAndFlush<float>(value, ((0xE6)), 4);
    }

    public void WriteDoubleArrayFlushed(double[] value)
    {
        InternalWriteAndFlush<double>(value, ((0xE7)), 8);
    }

    /// <summary>
    /// 配列をコピーするツール
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="target"></param>
    /// <param name="offset"></param>
    /// <param name="length"></param>
    /// <returns></returns>
    private T[] GetCopied<T>(T[] target, int offset, int length)
    {
        // Returns a new array holding length elements of target starting at offset.
        T[] buf = new T[length];
        Array.Copy(target, offset, buf, 0, length);
        return buf;
    }

    /// <summary>
    /// Compresses the first writable bytes of value, normally the workBuffer, into
    /// compressedBuffer, then appends the Int32 compressed size and the data to bufferArray. A
    /// 10000-byte payload that compresses to 2500 reserves 2505 bytes: 0xC2, the 4-byte size, then
    /// 2500 bytes.
    /// </summary>
    private void WriteZstd(byte[] value, int writable)
    {
        byte[] compressedResult = RentCompressionBuffer(Compressor.GetCompressBound(writable));
        try
        {
            int encodedSize = GetCompressor().Wrap(value.AsSpan().Slice(0, writable), compressedResult.AsSpan());
            ReserveBytes(encodedSize + 5);
            WriteInt32(encodedSize); // 圧縮されたサイズ
            Write(compressedResult, encodedSize);
        }
        catch (Exception e)
        {
            throw;
        }
    }

    /// <summary>
    /// Async twin of WriteZstd; only the reservation is awaited.
    /// </summary>
    private async Task WriteZstdAsync(byte[] value, int writable)
    {
        byte[] compressedResult = RentCompressionBuffer(Compressor.GetCompressBound(writable));
        try
        {
            int encodedSize = GetCompressor().Wrap(value.AsSpan().Slice(0, writable), compressedResult.AsSpan());
            await EnsureCapacityAsync(encodedSize + 5);
            WriteInt32(encodedSize); // 圧縮されたサイズ
            Write(compressedResult, encodedSize);
        }
        catch (Exception e)
        {
            throw;
        }
    }

    /// <summary>
    /// Reports whether both arrays fit in int: for digit above 0 intensities are multiplied by
    /// 10^digit, while results are checked unscaled. With digit 2 an intensity of 30,000,000
    /// becomes 3,000,000,000 and fails. results must be at least as long as intensities.
    /// </summary>
    private bool TryRecoverableConversion(float[] intensities, float[] results, int digit)
    {
        // 切り捨てを実行する場合
        if (digit > 0)
        {
            double diffrencer = Math.Pow(10.0, (double)digit);
            for (int i = 0; i < intensities.Length; i++)
            {
                var MNT_A = intensities[i] * diffrencer;
                if ((MNT_A > int.MaxValue) || (MNT_A < int.MinValue))
                {
                    return false;
                }
                if ((results[i] > int.MaxValue) || (results[i] < int.MinValue))
                {
                    return false;
                }
            }
        }
        else
        {
            for (int i = 0; i < intensities.Length; i++)
            {
                if ((intensities[i] > int.MaxValue) || (intensities[i] < int.MinValue))
                {
                    return false;
                }
                if ((results[i] > int.MaxValue) || (results[i] < int.MinValue))
                {
                    return false;
                }
            }

        }

        return true;
    }

    /// <summary>
    /// Double version of the same two-array check.
    /// </summary>
    private bool TryRecoverableConversion(double[] intensities, double[] results, int digit)
    {
        // 切り捨てを実行する場合
        if (digit > 0)
        {
            double diffrencer = Math.Pow(10.0, (double)digit);
            for (int i = 0; i < intensities.Length; i++)
            {
                var MNT_A = intensities[i] * diffrencer;
                if ((MNT_A > int.MaxValue) || (MNT_A < int.MinValue))
                {
                    return false;
                }
                if ((results[i] > int.MaxValue) || (results[i] < int.MinValue))
                {
                    return false;
                }
            }
        }
        else
        {
            for (int i = 0; i < intensities.Length; i++)
            {
                if ((intensities[i] > int.MaxValue) || (intensities[i] < int.MinValue))
                {
                    return false;
                }
                if ((results[i] > int.MaxValue) || (results[i] < int.MinValue))
                {
                    return false;
                }
            }

        }

        return true;
    }

    /// <summary>
    /// True when every value times digit fits in int. With digit 10^5, as for m/z, anything above
    /// 21474.83647 fails, since 21474.83647 × 100000 equals int.MaxValue.
    /// </summary>
    private bool TryRecoverableConversion(float[] value, double digit)
    {
        for (int i = 0; i < value.Length; i++)
        {
            if ((value[i] * digit > int.MaxValue) || (value[i] * digit < int.MinValue))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Double version of the scaled range check.
    /// </summary>
    private bool TryRecoverableConversion(double[] value, double digit)
    {
        for (int i = 0; i < value.Length; i++)
        {
            if ((value[i] * digit > int.MaxValue) || (value[i] * digit < int.MinValue))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Unscaled range check: values within int's range pass, and callers then round them to int.
    /// </summary>
    private bool TryRecoverableConversion(double[] mzData)
    {
        for (int i = 0; i < mzData.Length; i++)
        {
            if ((mzData[i] > int.MaxValue) || (mzData[i] < int.MinValue))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Float version of the unscaled range check, used for intensities.
    /// </summary>
    private bool TryRecoverableConversion(float[] intensityData)
    {
        for (int i = 0; i < intensityData.Length; i++)
        {
            if ((intensityData[i] > int.MaxValue) || (intensityData[i] < int.MinValue))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Math.Round without a mode rounds halves to even: 2.5 becomes 2, 3.5 becomes 4, 2.6 becomes
    /// 3. Callers check the range first, since the cast has no overflow check.
    /// </summary>
    private int[] ConvertToInt(double[] value)
    {
        return Array.ConvertAll(value, x => (int)Math.Round(x));
    }

    /// <summary>
    /// Narrows to float, which keeps about 7 significant digits: 1234.56789 is stored as about
    /// 1234.5679.
    /// </summary>
    public static float[] ToSingleArray(double[] value)
    {
        return Array.ConvertAll(value, x => (float)x);
    }

    /// <summary>
    /// Rounds halves to even like ConvertToInt, into the wider long range.
    /// </summary>
    public static long[] ToInt64Array(double[] value)
    {
        return Array.ConvertAll(value, x => (long)Math.Round(x));
    }

    /// <summary>
    /// Delta-codes scaled values: each entry is the rounded value minus the previous rounded value,
    /// the first measured from 0. With digit 10^5, 100.00001 and 100.00003 become 10000001 and 2.
    /// previousValue equals the previous rounded value, so prefix sums give back the rounded values
    /// exactly, with no drift.
    /// </summary>
    private int[] ToDeltaInt32(double[] value, double digit)
    {
        int[] results = new int[value.Length];
        int previousValue = 0;
        for (int i = 0; i < value.Length; i++)
        {
            int result = (int)Math.Round(value[i] * digit) - previousValue;
            previousValue = previousValue + result;
            results[i] = result;
        }

        return results;
    }

    /// <summary>
    /// Same delta coding for float input; value[i] * digit is computed in double.
    /// </summary>
    private int[] ToDeltaInt32(float[] value, double digit)
    {
        int[] results = new int[value.Length];
        int previousValue = 0;
        for (int i = 0; i < value.Length; i++)
        {
            int result = (int)Math.Round(value[i] * digit) - previousValue;
            previousValue = previousValue + result;
            results[i] = result;
        }

        return results;
    }

    /// <summary>
    /// Scales and rounds without delta coding: with digit 10^3 an intensity of 12.3456 becomes
    /// 12346.
    /// </summary>
    private int[] ToScaledInt32(float[] value, double digit)
    {
        int[] results = new int[value.Length];
        for (int i = 0; i < value.Length; i++)
        {
            int result = (int)System.Math.Round((double)(value[i] * digit));
            results[i] = result;
        }

        return results;
    }

    /// <summary>
    /// long version for values that failed the int range check.
    /// </summary>
    private long[] ToScaledInt64(float[] value, double digit)
    {
        long[] results = new long[value.Length];
        for (int i = 0; i < value.Length; i++)
        {
            long result = (long)System.Math.Round((double)(value[i] * digit));
            results[i] = result;
        }

        return results;
    }

    /// <summary>
    /// Drops interior zero-intensity points but keeps the first and last point. From each run of
    /// zeros it keeps the first zero and the zero just before the next nonzero value, so every peak
    /// still has zero edges. Intensities 5,0,0,0,7 become 5,0,0,7. Empty or one-point input is
    /// returned unchanged.
    /// </summary>
    private (double[], double[]) GetFlattedData(double[] value, double[] intensity)
    {
        List<double> mzData = new List<double>();
        List<double> intensityData = new List<double>();
        if (value.Length <= 1)
        {
            return (value, intensity);
        }

        mzData.Add(value[0]);
        intensityData.Add(intensity[0]);

        bool previousWasZero = false;
        // The first and last points are added outside this loop, so with two or more points both
        // are kept. That is also why i+1 is always a valid index here.
        for (int i = 1; i < value.Length - 1; i++)
        {
            if (intensity[i] == 0)
            {
                if (previousWasZero)
                {
                    // Skipped zeros leave previousWasZero true, so the run stays open until the
                    // zero just before a nonzero value, which is kept and closes it.
                    if (intensity[i + 1] == 0)
                    {
                        continue;
                    }

                    previousWasZero = false;
                }
                else
                {
                    previousWasZero = true;
                }
            }
            else
            {
                previousWasZero = false;
            }

            mzData.Add(value[i]);
            intensityData.Add(intensity[i]);
        }

        mzData.Add(value[value.Length - 1]);
        intensityData.Add(intensity[intensity.Length - 1]);

        return (mzData.ToArray(), intensityData.ToArray());
    }

    /// <summary>
    /// Flattens like the double overload but records, for each kept point, its index distance from
    /// the previous kept point, with 0 for the first. Intensities 5,0,0,0,7 give values 5,0,0,7 and
    /// offsets 0,1,2,1, and summing the offsets gives indices 0,1,3,4. value must hold at least one
    /// element, since value[0] is read unchecked.
    /// </summary>
    private void GetFlattedData(float[] value, out int[] offsetValue, out float[] floatValue)
    {
        List<int> offset = new List<int>();
        List<float> data = new List<float>();

        offset.Add(0);
        data.Add(value[0]);

        bool previousWasZero = false;
        int lastKeptIndex = 0;
        for (int i = 1; i < value.Length - 1; i++)
        {
            if (value[i] == 0)
            {
                if (previousWasZero)
                {
                    if (value[i + 1] == 0)
                    {
                        continue;
                    }

                    previousWasZero = false;
                }
                else
                {
                    previousWasZero = true;
                }
            }
            else
            {
                previousWasZero = false;
            }

            // lastKeptIndex is the index of the previous kept point, so these offsets add up to the
            // original index.
            offset.Add(i - lastKeptIndex);
            lastKeptIndex = i;
            data.Add(value[i]);
        }

        // The last point is added after the loop with its own distance, as in the double overload.
        offset.Add((value.Length - 1) - lastKeptIndex);
        data.Add(value[value.Length - 1]);

        offsetValue = offset.ToArray();
        floatValue = data.ToArray();
    }

    /// <summary>
    /// int version of the offset flattening, for intensities already rounded to int.
    /// </summary>
    private void GetFlattedData(int[] value, out int[] offsetValue, out int[] intValue)
    {
        List<int> offset = new List<int>();
        List<int> data = new List<int>();

        offset.Add(0);
        data.Add(value[0]);

        bool previousWasZero = false;
        int lastKeptIndex = 0;
        for (int i = 1; i < value.Length - 1; i++)
        {
            if (value[i] == 0)
            {
                if (previousWasZero)
                {
                    if (value[i + 1] == 0)
                    {
                        continue;
                    }

                    previousWasZero = false;
                }
                else
                {
                    previousWasZero = true;
                }
            }
            else
            {
                previousWasZero = false;
            }

            offset.Add(i - lastKeptIndex);
            lastKeptIndex = i;
            data.Add(value[i]);
        }

        offset.Add((value.Length - 1) - lastKeptIndex);
        data.Add(value[value.Length - 1]);

        offsetValue = offset.ToArray();
        intValue = data.ToArray();
    }

    /// <summary>
    /// long version of the offset flattening, for intensities rounded to long.
    /// </summary>
    private void GetFlattedData(long[] value, out int[] offsetValue, out long[] longValue)
    {
        List<int> offset = new List<int>();
        List<long> data = new List<long>();

        offset.Add(0);
        data.Add(value[0]);

        bool previousWasZero = false;
        int lastKeptIndex = 0;
        for (int i = 1; i < value.Length - 1; i++)
        {
            if (value[i] == 0)
            {
                if (previousWasZero)
                {
                    if (value[i + 1] == 0)
                    {
                        continue;
                    }

                    previousWasZero = false;
                }
                else
                {
                    previousWasZero = true;
                }
            }
            else
            {
                previousWasZero = false;
            }

            offset.Add(i - lastKeptIndex);
            lastKeptIndex = i;
            data.Add(value[i]);
        }

        offset.Add((value.Length - 1) - lastKeptIndex);
        data.Add(value[value.Length - 1]);

        offsetValue = offset.ToArray();
        longValue = data.ToArray();
    }

    /// <summary>
    /// An empty chromatogram is a begin symbol, a length header of 0 and an end symbol, with 5
    /// bytes reserved for them. Otherwise flat chooses between the two packers.
    /// </summary>
    public void WriteChromatogram(float[] mzOnly, float[] intensity, bool flat)
    {
        if (mzOnly.Length == 0)
        {
            ReserveBytes(5);
            WriteSymbol(HiveSymbols.BeginOfChromatogram);
            WriteLengthHeader(new BoundedValue(0u));
            WriteSymbol(HiveSymbols.EndOfChromatogram);
            return;
        }

        if (flat)
        {
            WriteChromatogramViaAdzPack(mzOnly, intensity);
        }
        else
        {
            WriteChromatogramViaZstd_unflat(mzOnly, intensity);
        }
    }

    /// <summary>
    /// Writes the points uncompressed: symbol, Int32 count, then every m/z float followed by every
    /// intensity float. writable must cover 8 bytes per point, and intensity must be at least as
    /// long as mzOnly, since both copies use its byte size.
    /// </summary>
    private void WriteChromatogramViaZstd(float[] mzOnly, float[] intensity, int writable)
    {
        ReserveBytes(writable + 7);
        WriteSymbol(HiveSymbols.ChromatogramNoCompression);
        WriteInt32(mzOnly.Length);

        int size = mzOnly.Length * 4;
        Buffer.BlockCopy(mzOnly, 0, this.bufferArray, bufferPosition, size);
        bufferPosition += size;

        Buffer.BlockCopy(intensity, 0, this.bufferArray, bufferPosition, size);
        bufferPosition += size;
    }

    /// <summary>
    /// Delegates to the variant that scales intensities by 10^3.
    /// </summary>
    private void WriteChromatogramViaZstd2(float[] mzOnly, float[] intensity, int writable)
    {
        WriteChromatogramViaZstd_unflat2(mzOnly, intensity, writable);
    }

    /// <summary>
    /// Packs the count and both float arrays into workBuffer, then compresses them as one block
    /// after the symbol; writable + 5 leaves room for the tagged count.
    /// </summary>
    private void WriteChromatogramZstdWith(float[] mzOnly, float[] intensity, int writable)
    {
        int forwarding = 0;
        ReserveBytes(2);
        WriteSymbol(HiveSymbols.ChromatogramZstdCompression);
        byte[] buffer = RentWorkBuffer(writable + 5);
        WriteInt32At(buffer, ref forwarding, mzOnly.Length);
        int size = mzOnly.Length * 4;
        Buffer.BlockCopy(mzOnly, 0, buffer, forwarding, size);
        forwarding += size;

        Buffer.BlockCopy(intensity, 0, buffer, forwarding, size);
        forwarding += size;

        WriteZstd(buffer, forwarding);
    }

    /// <summary>
    /// Picks one of four layouts by whether m/z scaled by 10^mzDigits and the intensities fit in
    /// int. Header 0: delta-coded int m/z and int intensities; 1: int m/z and long intensities; 2:
    /// raw float m/z and int intensities; 3: float m/z and long intensities. Headers 0 and 1 also
    /// store mzDigits, and the integers go in as byte planes before compression.
    /// </summary>
    private void WriteChromatogramViaZstd_unflat(float[] mzData, float[] intensityData, int writable)
    {
        int forwarding = 0;
        ReserveBytes(2);
        WriteSymbol(HiveSymbols.ChromatogramZstdEfficientCompression);

        var diffrencer = Math.Pow(10.0, (double)this.mzDigits);

        int[] mzResult;
        bool s1 = TryRecoverableConversion(mzData, diffrencer);
        bool s2 = TryRecoverableConversion(intensityData);
        if (s1 && s2)
        {
            // Intensities are rounded to whole numbers here: 12.6 becomes 13.
            int[] intensityResult2 = Array.ConvertAll(intensityData, x => (int)Math.Round((double)x));

            mzResult = ToDeltaInt32(mzData, diffrencer);
            // 16 bytes leave room for the header, the tagged UInt16 and the tagged Int32 count;
            // each of the two arrays takes 4 bytes per point.
            writable = 16 + (mzResult.Length * 4) * 2;
            byte[] buffer = RentWorkBuffer(writable);
            WriteLengthHeaderAt(buffer, ref forwarding, new BoundedValue(0u));
            WriteUInt16At(buffer, ref forwarding, (UInt16)mzDigits);
            WriteInt32At(buffer, ref forwarding, mzResult.Length);

            WriteValuesTo(mzResult, buffer, ref forwarding);
            WriteValuesTo(intensityResult2, buffer, ref forwarding);

            WriteZstd(buffer, forwarding);
        }
        else if (s1)
        {
            mzResult = ToDeltaInt32(mzData, diffrencer);
            var intensityResult2 = Array.ConvertAll(intensityData, x => (long)Math.Round((double)x));

            writable = 16 + (mzResult.Length * 4) + (intensityResult2.Length * 8);
            byte[] buffer = RentWorkBuffer(writable);
            WriteLengthHeaderAt(buffer, ref forwarding, new BoundedValue(1u));
            WriteUInt16At(buffer, ref forwarding, (UInt16)mzDigits);
            WriteInt32At(buffer, ref forwarding, mzResult.Length);

            WriteValuesTo(mzResult, buffer, ref forwarding);
            WriteValuesTo(intensityResult2, buffer, ref forwarding);

            WriteZstd(buffer, forwarding);
        }
        else if (s2)
        {
            int[] intensityResult2 = Array.ConvertAll(intensityData, x => (int)Math.Round((double)x));
            // The fixed part shrinks to 7 bytes because no digit count is stored in this branch.
            writable = 7 + (intensityResult2.Length * 4) * 2;
            byte[] buffer = RentWorkBuffer(writable);
            WriteLengthHeaderAt(buffer, ref forwarding, new BoundedValue(2u));
            WriteInt32At(buffer, ref forwarding, intensityResult2.Length);
            // m/z did not fit in int after scaling, so it stays as raw floats, followed by the
            // intensity planes.
            Buffer.BlockCopy(mzData, 0, buffer, forwarding, mzData.Length * 4);
            forwarding += mzData.Length * 4;

            WriteValuesTo(intensityResult2, buffer, ref forwarding);

            WriteZstd(buffer, forwarding);
        }
        else
        {
            var intensityResult2 = Array.ConvertAll(intensityData, x => (long)Math.Round((double)x));

            writable = 7 + (mzData.Length * 4) + (intensityResult2.Length * 8);
            byte[] buffer = RentWorkBuffer(writable);
            WriteLengthHeaderAt(buffer, ref forwarding, new BoundedValue(3u));
            WriteInt32At(buffer, ref forwarding, mzData.Length);
            Buffer.BlockCopy(mzData, 0, buffer, forwarding, mzData.Length * 4);
            forwarding += mzData.Length * 4;

            WriteValuesTo(intensityResult2, buffer, ref forwarding);

            WriteZstd(buffer, forwarding);
        }
    }

    /// <summary>
    /// Same four-way choice as WriteChromatogramViaZstd_unflat, but intensities are scaled by 10^3
    /// before rounding, keeping three decimals, and headers 4 to 7 mark it. The intensity digit
    /// count is stored as a UInt16 in every branch, the m/z one only where m/z is scaled.
    /// </summary>
    private void WriteChromatogramViaZstd_unflat2(float[] mzData, float[] intensityData, int writable)
    {
        int forwarding = 0;
        ReserveBytes(2);
        WriteSymbol(HiveSymbols.ChromatogramZstdEfficientCompression);

        var diffrencer = Math.Pow(10.0, (double)this.mzDigits);
        int digit2 = 3;
        var diffrencer2 = Math.Pow(10.0, (double)digit2);

        int[] mzResult;
        bool s1 = TryRecoverableConversion(mzData, diffrencer);
        bool s2 = TryRecoverableConversion(intensityData, diffrencer2);
        if (s1 && s2)
        {
            // With the 10^3 scale, 12.3456 becomes 12346.
            var intensityResult2 = ToScaledInt32(intensityData, diffrencer2);

            mzResult = ToDeltaInt32(mzData, diffrencer);
            writable = 16 + (mzResult.Length * 4) * 2;
            byte[] buffer = RentWorkBuffer(writable);
            WriteLengthHeaderAt(buffer, ref forwarding, new BoundedValue(4u));
            WriteUInt16At(buffer, ref forwarding, (UInt16)mzDigits);
            WriteUInt16At(buffer, ref forwarding, (UInt16)digit2);
            WriteInt32At(buffer, ref forwarding, mzResult.Length);

            WriteValuesTo(mzResult, buffer, ref forwarding);
            WriteValuesTo(intensityResult2, buffer, ref forwarding);

            WriteZstd(buffer, forwarding);
        }
        else if (s1)
        {
            var intensityResult2 = ToScaledInt64(intensityData, diffrencer2);

            mzResult = ToDeltaInt32(mzData, diffrencer);
            writable = 16 + (mzResult.Length * 4) + (intensityResult2.Length * 8);
            byte[] buffer = RentWorkBuffer(writable);
            WriteLengthHeaderAt(buffer, ref forwarding, new BoundedValue(5u));
            WriteUInt16At(buffer, ref forwarding, (UInt16)mzDigits);
            WriteUInt16At(buffer, ref forwarding, (UInt16)digit2);
            WriteInt32At(buffer, ref forwarding, mzResult.Length);

            WriteValuesTo(mzResult, buffer, ref forwarding);
            WriteValuesTo(intensityResult2, buffer, ref forwarding);

            WriteZstd(buffer, forwarding);
        }
        else if (s2)
        {
            int[] intensityResult2 = ToScaledInt32(intensityData, diffrencer2);

            writable = 7 + (intensityResult2.Length * 4) * 2;
            byte[] buffer = RentWorkBuffer(writable);
            WriteLengthHeaderAt(buffer, ref forwarding, new BoundedValue(6u));
            WriteUInt16At(buffer, ref forwarding, (UInt16)digit2);
            WriteInt32At(buffer, ref forwarding, intensityResult2.Length);
            Buffer.BlockCopy(mzData, 0, buffer, forwarding, mzData.Length * 4);
            forwarding += mzData.Length * 4;

            WriteValuesTo(intensityResult2, buffer, ref forwarding);

            WriteZstd(buffer, forwarding);
        }
        else
        {
            var intensityResult2 = ToScaledInt64(intensityData, diffrencer2);

            writable = 7 + (mzData.Length * 4) + (intensityResult2.Length * 8);
            byte[] buffer = RentWorkBuffer(writable);
            WriteLengthHeaderAt(buffer, ref forwarding, new BoundedValue(7u));
            WriteUInt16At(buffer, ref forwarding, (UInt16)digit2);
            WriteInt32At(buffer, ref forwarding, mzData.Length);
            Buffer.BlockCopy(mzData, 0, buffer, forwarding, mzData.Length * 4);
            forwarding += mzData.Length * 4;

            WriteValuesTo(intensityResult2, buffer, ref forwarding);

            WriteZstd(buffer, forwarding);
        }
    }

    /// <summary>
    /// Arrays of different length raise an exception. An empty spectrum is written as begin symbol,
    /// length header 0 and end symbol; anything else goes to WriteSpectrumBody with all the flags.
    /// </summary>
    public void WriteSpectrum(double[] mzData, double[] intensityData, bool flat, bool compress, bool fitMz, IntensityStatistics statistics)
    {
        if (mzData.Length != intensityData.Length)
        {
            throw new HmdConverterException("m/z and intensity sizes can not match.");
        }

        if (mzData.Length == 0)
        {
            ReserveBytes(5);
            WriteSymbol(HiveSymbols.BeginOfSpectrum);
            WriteLengthHeader(new BoundedValue(0u));
            WriteSymbol(HiveSymbols.EndOfSpectrum);
            return;
        }

        WriteSpectrumBody(mzData, intensityData, flat, compress, fitMz, statistics);
    }

    /// <summary>
    /// Chooses the layout: raw floats when compress is false; the fitted m/z path when fitMz is
    /// set, which is given neither flat nor statistics; otherwise the efficient integer packing.
    /// </summary>
    private void WriteSpectrumData(double[] mzData, double[] intensityData, int writable, bool flat, bool compress, bool fitMz, IntensityStatistics statistics)
    {
        if (!compress)
        {
            WriteSpectrumNoCompression(mzData, intensityData, writable, flat, statistics);
            return;
        }

        if (fitMz)
        {
            WriteSpectrumMzFittedZstdEfficient(mzData, intensityData, writable);
            return;
        }

        WriteSpectrumZstdEfficient(mzData, intensityData, writable, flat, statistics);
    }

    private void WriteSpectrumNoCompression(double[] mzData, double[] intensityData, int writable, bool flat, IntensityStatistics statistics)
    {
        // Reserving before flattening uses the unflattened size, which flattening can only shrink.
        ReserveBytes(writable + 7);
        WriteSymbol(HiveSymbols.SpectrumNoCompression);
        if (flat)
        {
            var flatted = GetFlattedData(mzData, intensityData);
            mzData = flatted.Item1;
            intensityData = flatted.Item2;
        }

        WriteInt32(mzData.Length);
        float[] mzValues = ToSingleArray(mzData);
        float[] intensityValues = ToSingleArray(intensityData);
        int size = mzData.Length * 4;
        Write(mzValues, size);
        Write(intensityValues, size);
        // Statistics see the float values actually written.
        statistics?.Accumulate(mzValues, intensityValues);
    }

    /// <summary>
    /// Symbol, then the count and float arrays packed by PackSpectrum, compressed as one block.
    /// </summary>
    private void WriteSpectrumZstd(double[] mzData, double[] intensityData, int writable, bool flat, IntensityStatistics statistics)
    {
        ReserveBytes(2);
        WriteSymbol(HiveSymbols.SpectrumZstdCompression);
        int length = PackSpectrum(mzData, intensityData, flat, writable, statistics, out byte[] buffer);
        WriteZstd(buffer, length);
    }

    private void WriteSpectrumZstdEfficient(double[] mzData, double[] intensityData, int writable, bool flat, IntensityStatistics statistics)
    {
        ReserveBytes(2);
        WriteSymbol(HiveSymbols.SpectrumZstdEfficientCompression);
        int length = PackSpectrumEfficient(mzData, intensityData, flat, writable, statistics, out byte[] buffer);
        WriteZstd(buffer, length);
    }

    private void WriteSpectrumZstdDouble(double[] mzData, double[] intensityData, int writable, bool flat, IntensityStatistics statistics)
    {
        ReserveBytes(2);
        WriteSymbol(HiveSymbols.SpectrumZstdCompressionWithDouble);
        // writable * 2 because each value takes 8 bytes here instead of the 4 of the float
        // layouts.
        int length = PackSpectrumDouble(mzData, intensityData, flat, writable * 2, statistics, out byte[] buffer);
        WriteZstd(buffer, length);
    }

    /// <summary>
    /// Fits a polynomial to the m/z values. When the fit error exceeds the static cutoff, m/z is
    /// stored explicitly through WriteSpectrumZstd with flattening on; otherwise only the
    /// coefficients and intensity offsets are stored.
    /// </summary>
    private void WriteSpectrumMzFittedZstd(double[] mzData, double[] intensityData, int writable, IntensityStatistics statistics)
    {
        PolynomialFitter.GetMaxOffsetPoint(mzData, out double fitError, out double[] coefficients);
        if (fitError > GetIntensityCutoff())
        {
            WriteSpectrumZstd(mzData, intensityData, writable, true, statistics);
            return;
        }

        ReserveBytes(2);
        WriteSymbol(HiveSymbols.SpectrumMzAndZstdCompression);
        int length = PackMzFittedSpectrum(intensityData, coefficients, writable, statistics, out byte[] buffer);
        WriteZstd(buffer, length);
    }

    /// <summary>
    /// Fitted path with integer packing; its fallback passes flat as true and no statistics.
    /// </summary>
    private void WriteSpectrumMzFittedZstdEfficient(double[] mzData, double[] intensityData, int writable)
    {
        PolynomialFitter.GetMaxOffsetPoint(mzData, out double fitError, out double[] coefficients);
        if (fitError > GetIntensityCutoff())
        {
            WriteSpectrumZstdEfficient(mzData, intensityData, writable, true, null);
            return;
        }

        ReserveBytes(2);
        WriteSymbol(HiveSymbols.SpectrumMzAndZstdEfficientCompression);
        int length = PackMzFittedSpectrumEfficient(intensityData, coefficients, writable, out byte[] buffer);
        WriteZstd(buffer, length);
    }

    /// <summary>
    /// Sciex input holds m/z as integer steps; this entry point uses the efficient packing.
    /// </summary>
    private void WriteSciexSpectrum(int[] mzIndices, float[] intensities, int writable, double[] coefficients)
    {
        WriteSciexSpectrumZstdEfficient(mzIndices, intensities, writable, coefficients);
    }

    /// <summary>
    /// Plain form: coefficients, count, step array and float intensities, compressed after the
    /// symbol.
    /// </summary>
    private void WriteSciexSpectrumZstd(int[] mzIndices, float[] intensities, int writable, double[] coefficients)
    {
        ReserveBytes(2);
        WriteSymbol(HiveSymbols.SpectrumBySciexFormat);
        int length = PackSciexSpectrum(mzIndices, intensities, writable, coefficients, out byte[] buffer);
        WriteZstd(buffer, length);
    }

    private void WriteSciexSpectrumZstdEfficient(int[] mzIndices, float[] intensities, int writable, double[] coefficients)
    {
        ReserveBytes(2);
        WriteSymbol(HiveSymbols.SpectrumBySciexFormatEfficientCompression);
        int length = PackSciexSpectrumEfficient(mzIndices, intensities, writable, coefficients, out byte[] buffer);
        WriteZstd(buffer, length);
    }

    /// <summary>
    /// Intensity-only data; this entry point uses the efficient packing.
    /// </summary>
    private void WriteDadIntensities(float[] intensities, int writable)
    {
        WriteDadIntensitiesZstdEfficient(intensities, writable);
    }

    private void WriteDadIntensitiesZstd(float[] intensities, int writable)
    {
        ReserveBytes(2);
        WriteSymbol(HiveSymbols.DadIntensitiesInsteadOfSpectrum);
        int length = PackDadIntensities(intensities, writable, out byte[] buffer);
        WriteZstd(buffer, length);
    }

    private void WriteDadIntensitiesZstdEfficient(float[] intensities, int writable)
    {
        ReserveBytes(2);
        WriteSymbol(HiveSymbols.DadIntensitiesZstdEfficientCompression);
        int length = PackDadIntensitiesEfficient(intensities, writable, out byte[] buffer);
        WriteZstd(buffer, length);
    }

    /// <summary>
    /// Layout: tagged Int32 count, then the m/z floats and the intensity floats. The buffer is
    /// writable + 5 for the count, so writable must cover 8 bytes per point. Returns the byte count
    /// to compress.
    /// </summary>
    private int PackSpectrum(double[] mzData, double[] intensityData, bool flat, int writable, IntensityStatistics statistics, out byte[] buffer)
    {
        if (flat)
        {
            var flatted = GetFlattedData(mzData, intensityData);
            mzData = flatted.Item1;
            intensityData = flatted.Item2;
        }

        int forwarding = 0;
        buffer = RentWorkBuffer(writable + 5);
        WriteInt32At(buffer, ref forwarding, mzData.Length);
        float[] mzValues = ToSingleArray(mzData);
        float[] intensityValues = ToSingleArray(intensityData);
        int size = intensityData.Length * 4;
        Write(mzValues, buffer, ref forwarding, size);
        Write(intensityValues, buffer, ref forwarding, size);
        statistics?.Accumulate(mzValues, intensityValues);
        return forwarding;
    }

    /// <summary>
    /// Same layout with 8-byte doubles, so no precision is lost.
    /// </summary>
    private int PackSpectrumDouble(double[] mzData, double[] intensityData, bool flat, int writable, IntensityStatistics statistics, out byte[] buffer)
    {
        if (flat)
        {
            var flatted = GetFlattedData(mzData, intensityData);
            mzData = flatted.Item1;
            intensityData = flatted.Item2;
        }

        int forwarding = 0;
        buffer = RentWorkBuffer(writable + 5);
        WriteInt32At(buffer, ref forwarding, mzData.Length);
        int size = mzData.Length * 8;
        Write(mzData, buffer, ref forwarding, size);
        Write(intensityData, buffer, ref forwarding, size);
        statistics?.Accumulate(mzData, intensityData);
        return forwarding;
    }

    /// <summary>
    /// Stores three tagged coefficient doubles (27 bytes), the count, then offsets and float
    /// intensities from the flattening. The m/z values themselves are not stored, only the
    /// coefficients and each kept point's index distance.
    /// </summary>
    private int PackMzFittedSpectrum(double[] intensityData, double[] coefficients, int writable, IntensityStatistics statistics, out byte[] buffer)
    {
        buffer = RentWorkBuffer(writable + 27 + 5);
        int forwarding = 0;
        WriteDoubleAt(buffer, ref forwarding, coefficients[0]);
        WriteDoubleAt(buffer, ref forwarding, coefficients[1]);
        WriteDoubleAt(buffer, ref forwarding, coefficients[2]);

        GetFlattedData(ToSingleArray(intensityData), out int[] offsets, out float[] values);
        WriteInt32At(buffer, ref forwarding, values.Length);
        int offsetSize = offsets.Length * 4;
        int valueSize = values.Length * 4;
        Write(offsets, buffer, ref forwarding, offsetSize);
        Write(values, buffer, ref forwarding, valueSize);
        statistics?.Accumulate(offsets, values, coefficients);
        return forwarding;
    }

    /// <summary>
    /// Coefficients, count, then the step array and float intensities; both copies take size bytes,
    /// so intensities must be as long as mzIndices.
    /// </summary>
    private int PackSciexSpectrum(int[] mzIndices, float[] intensities, int writable, double[] coefficients, out byte[] buffer)
    {
        int forwarding = 0;
        buffer = RentWorkBuffer(writable + 27 + 5);
        WriteDoubleAt(buffer, ref forwarding, coefficients[0]);
        WriteDoubleAt(buffer, ref forwarding, coefficients[1]);
        WriteDoubleAt(buffer, ref forwarding, coefficients[2]);
        WriteInt32At(buffer, ref forwarding, mzIndices.Length);
        int size = mzIndices.Length * 4;
        Write(mzIndices, buffer, ref forwarding, size);
        Write(intensities, buffer, ref forwarding, size);
        return forwarding;
    }

    /// <summary>
    /// Tagged count followed by the raw floats.
    /// </summary>
    private int PackDadIntensities(float[] intensities, int writable, out byte[] buffer)
    {
        int forwarding = 0;
        buffer = RentWorkBuffer(writable + 5);
        WriteInt32At(buffer, ref forwarding, intensities.Length);
        Write(intensities, buffer, ref forwarding, intensities.Length * 4);
        return forwarding;
    }

    /// <summary>
    /// Flattens if asked, then picks one of four layouts as the chromatogram packer does: header 0
    /// int m/z deltas with int intensities, 1 with long intensities, 2 float m/z with int
    /// intensities, 3 float m/z with long intensities. writable is recomputed from the final
    /// arrays, and statistics receives the encoded arrays of the chosen branch.
    /// </summary>
    private int PackSpectrumEfficient(double[] mzData, double[] intensityData, bool flat, int writable, IntensityStatistics statistics, out byte[] buffer)
    {
        if (flat)
        {
            var flatted = GetFlattedData(mzData, intensityData);
            mzData = flatted.Item1;
            intensityData = flatted.Item2;
        }

        int forwarding = 0;
        int digit = mzDigits;
        double diffrencer = Math.Pow(10.0, (double)digit);
        // With mzDigits 5, m/z 500.12345 scales to 50012345 and fits; anything above 21474.83647
        // sends m/z to the float branches.
        bool s1 = TryRecoverableConversion(mzData, diffrencer);
        bool s2 = TryRecoverableConversion(intensityData);
        if (s1 && s2)
        {
            int[] intensityResult = ConvertToInt(intensityData);
            int[] mzResult = ToDeltaInt32(mzData, diffrencer);
            writable = 16 + mzResult.Length * 4 + intensityResult.Length * 4;
            buffer = RentWorkBuffer(writable);
            WriteLengthHeaderAt(buffer, ref forwarding, new BoundedValue(0u));
            WriteUInt16At(buffer, ref forwarding, (UInt16)digit);
            WriteInt32At(buffer, ref forwarding, mzResult.Length);
            WriteValuesTo(mzResult, buffer, ref forwarding);
            WriteValuesTo(intensityResult, buffer, ref forwarding);
            statistics?.Accumulate(mzResult, intensityResult, diffrencer);
            return forwarding;
        }

        if (s1)
        {
            long[] intensityResult = ToInt64Array(intensityData);
            int[] mzResult = ToDeltaInt32(mzData, diffrencer);
            writable = 16 + mzResult.Length * 4 + intensityResult.Length * 8;
            buffer = RentWorkBuffer(writable);
            WriteLengthHeaderAt(buffer, ref forwarding, new BoundedValue(1u));
            WriteUInt16At(buffer, ref forwarding, (UInt16)digit);
            WriteInt32At(buffer, ref forwarding, mzResult.Length);
            WriteValuesTo(mzResult, buffer, ref forwarding);
            WriteValuesTo(intensityResult, buffer, ref forwarding);
            statistics?.Accumulate(mzResult, intensityResult, diffrencer);
            return forwarding;
        }

        if (s2)
        {
            int[] intensityResult = ConvertToInt(intensityData);
            float[] mzValues = ToSingleArray(mzData);
            writable = 16 + mzValues.Length * 4 + intensityResult.Length * 4;
            buffer = RentWorkBuffer(writable);
            WriteLengthHeaderAt(buffer, ref forwarding, new BoundedValue(2u));
            WriteInt32At(buffer, ref forwarding, mzValues.Length);
            Write(mzValues, buffer, ref forwarding, mzValues.Length * 4);
            WriteValuesTo(intensityResult, buffer, ref forwarding);
            statistics?.Accumulate(mzValues, intensityResult);
            return forwarding;
        }

        long[] longIntensities = ToInt64Array(intensityData);
        float[] singleMz = ToSingleArray(mzData);
        writable = 16 + singleMz.Length * 4 + longIntensities.Length * 8;
        buffer = RentWorkBuffer(writable);
        WriteLengthHeaderAt(buffer, ref forwarding, new BoundedValue(3u));
        WriteInt32At(buffer, ref forwarding, singleMz.Length);
        Write(singleMz, buffer, ref forwarding, singleMz.Length * 4);
        WriteValuesTo(longIntensities, buffer, ref forwarding);
        statistics?.Accumulate(singleMz, longIntensities);
        return forwarding;
    }

    /// <summary>
    /// Header 0 stores int intensities, header 1 long ones, both flattened with index offsets after
    /// the three coefficients. 34 bytes cover the header, the 27 bytes of tagged doubles and the
    /// 5-byte count.
    /// </summary>
    private int PackMzFittedSpectrumEfficient(double[] intensityData, double[] coefficients, int writable, out byte[] buffer)
    {
        int forwarding = 0;
        if (TryRecoverableConversion(intensityData))
        {
            GetFlattedData(ConvertToInt(intensityData), out int[] offsets, out int[] values);
            writable = 34 + offsets.Length * 4 * 2;
            buffer = RentWorkBuffer(writable);
            WriteLengthHeaderAt(buffer, ref forwarding, new BoundedValue(0u));
            WriteDoubleAt(buffer, ref forwarding, coefficients[0]);
            WriteDoubleAt(buffer, ref forwarding, coefficients[1]);
            WriteDoubleAt(buffer, ref forwarding, coefficients[2]);
            WriteInt32At(buffer, ref forwarding, offsets.Length);
            WriteValuesTo(offsets, buffer, ref forwarding);
            WriteValuesTo(values, buffer, ref forwarding);
            return forwarding;
        }

        GetFlattedData(ToInt64Array(intensityData), out int[] longOffsets, out long[] longValues);
        writable = 34 + longOffsets.Length * 4 + longValues.Length * 8;
        buffer = RentWorkBuffer(writable);
        WriteLengthHeaderAt(buffer, ref forwarding, new BoundedValue(1u));
        WriteDoubleAt(buffer, ref forwarding, coefficients[0]);
        WriteDoubleAt(buffer, ref forwarding, coefficients[1]);
        WriteDoubleAt(buffer, ref forwarding, coefficients[2]);
        WriteInt32At(buffer, ref forwarding, longOffsets.Length);
        WriteValuesTo(longOffsets, buffer, ref forwarding);
        WriteValuesTo(longValues, buffer, ref forwarding);
        return forwarding;
    }

    /// <summary>
    /// Header 0 for int intensities, 1 for long; the long buffer is sized from the element count,
    /// as writable covers only 4 bytes per value.
    /// </summary>
    private int PackDadIntensitiesEfficient(float[] intensities, int writable, out byte[] buffer)
    {
        int forwarding = 0;
        if (TryRecoverableConversion(intensities))
        {
            buffer = RentWorkBuffer(writable + 5 + 2);
            WriteLengthHeaderAt(buffer, ref forwarding, new BoundedValue(0u));
            WriteInt32At(buffer, ref forwarding, intensities.Length);
            WriteValuesTo(Array.ConvertAll(intensities, x => (int)Math.Round((double)x)), buffer, ref forwarding);
            return forwarding;
        }

        buffer = RentWorkBuffer(7 + intensities.Length * 8);
        WriteLengthHeaderAt(buffer, ref forwarding, new BoundedValue(1u));
        WriteInt32At(buffer, ref forwarding, intensities.Length);
        WriteValuesTo(Array.ConvertAll(intensities, x => (long)Math.Round((double)x)), buffer, ref forwarding);
        return forwarding;
    }

    /// <summary>
    /// Four layouts: 0 and 1 when the zero gaps collapse, storing the collapsed count, the original
    /// count and the base step as three tagged Int32 values (15 bytes); 2 and 3 store the steps
    /// unchanged with a single count. Headers 0 and 2 hold int intensities, 1 and 3 long ones.
    /// </summary>
    private int PackSciexSpectrumEfficient(int[] mzIndices, float[] intensities, int writable, double[] coefficients, out byte[] buffer)
    {
        int forwarding = 0;
        if (TryCollapseSciexGaps(mzIndices, intensities, out int minimum, out int[] indices, out float[] values))
        {
            if (TryRecoverableConversion(values))
            {
                int[] intValues = Array.ConvertAll(values, x => (int)Math.Round((double)x));
                writable = 2 + 15 + 27 + indices.Length * 4 * 2;
                buffer = RentWorkBuffer(writable);
                WriteLengthHeaderAt(buffer, ref forwarding, new BoundedValue(0u));
                WriteDoubleAt(buffer, ref forwarding, coefficients[0]);
                WriteDoubleAt(buffer, ref forwarding, coefficients[1]);
                WriteDoubleAt(buffer, ref forwarding, coefficients[2]);
                WriteInt32At(buffer, ref forwarding, indices.Length);
                WriteInt32At(buffer, ref forwarding, mzIndices.Length);
                WriteInt32At(buffer, ref forwarding, minimum);
                WriteValuesTo(indices, buffer, ref forwarding);
                WriteValuesTo(intValues, buffer, ref forwarding);
                return forwarding;
            }

            long[] longValues = Array.ConvertAll(values, x => (long)Math.Round((double)x));
            writable = 2 + 15 + 27 + indices.Length * 4 + longValues.Length * 8;
            buffer = RentWorkBuffer(writable);
            WriteLengthHeaderAt(buffer, ref forwarding, new BoundedValue(1u));
            WriteDoubleAt(buffer, ref forwarding, coefficients[0]);
            WriteDoubleAt(buffer, ref forwarding, coefficients[1]);
            WriteDoubleAt(buffer, ref forwarding, coefficients[2]);
            WriteInt32At(buffer, ref forwarding, indices.Length);
            WriteInt32At(buffer, ref forwarding, mzIndices.Length);
            WriteInt32At(buffer, ref forwarding, minimum);
            WriteValuesTo(indices, buffer, ref forwarding);
            WriteValuesTo(longValues, buffer, ref forwarding);
            return forwarding;
        }

        if (TryRecoverableConversion(intensities))
        {
            int[] intIntensities = Array.ConvertAll(intensities, x => (int)Math.Round((double)x));
            writable = 2 + 5 + 27 + intIntensities.Length * 4 * 2;
            buffer = RentWorkBuffer(writable);
            WriteLengthHeaderAt(buffer, ref forwarding, new BoundedValue(2u));
            WriteDoubleAt(buffer, ref forwarding, coefficients[0]);
            WriteDoubleAt(buffer, ref forwarding, coefficients[1]);
            WriteDoubleAt(buffer, ref forwarding, coefficients[2]);
            WriteInt32At(buffer, ref forwarding, intIntensities.Length);
            WriteValuesTo(mzIndices, buffer, ref forwarding);
            WriteValuesTo(intIntensities, buffer, ref forwarding);
            return forwarding;
        }

        writable = 2 + 5 + 27 + intensities.Length * 4 + intensities.Length * 8;
        long[] longIntensities = Array.ConvertAll(intensities, x => (long)Math.Round((double)x));
        buffer = RentWorkBuffer(writable);
        WriteLengthHeaderAt(buffer, ref forwarding, new BoundedValue(3u));
        WriteDoubleAt(buffer, ref forwarding, coefficients[0]);
        WriteDoubleAt(buffer, ref forwarding, coefficients[1]);
        WriteDoubleAt(buffer, ref forwarding, coefficients[2]);
        WriteInt32At(buffer, ref forwarding, intensities.Length);
        WriteValuesTo(mzIndices, buffer, ref forwarding);
        WriteValuesTo(longIntensities, buffer, ref forwarding);
        return forwarding;
    }

    /// <summary>
    /// Succeeds only for at least 4 entries where mzIndices holds step sizes whose smallest value
    /// is the base step and the last entry equals it with zero intensity; that entry is not
    /// stored, as the reader restores it. The leading pair has to be a zero-intensity
    /// point followed by a base step. Each base step, larger gap, base step triple with two zero
    /// intensities merges into one entry whose step is the sum. For example, steps 1,5,1 with
    /// intensities 0,0,9 become one step of 7 with intensity 9.
    /// </summary>
    private bool TryCollapseSciexGaps(int[] mzIndices, float[] intensities, out int minimum, out int[] indices, out float[] values)
    {
        indices = mzIndices;
        values = intensities;
        minimum = 0;

        if (mzIndices.Length < 4)
        {
            return false;
        }

        List<int> indexList = new List<int>(mzIndices.Length);
        List<float> valueList = new List<float>(intensities.Length);
        // The base step is the smallest step in the whole array.
        int minimumStep = mzIndices.Min();
        // The final entry must be a base step with zero intensity, since it is left out of the
        // result.
        if (mzIndices[mzIndices.Length - 1] > minimumStep || intensities[intensities.Length - 1] != 0f)
        {
            return false;
        }

        // The first two entries merge into one whose step is their sum and whose intensity is the
        // second one's.
        if (mzIndices[1] == minimumStep && intensities[0] == 0f)
        {
            indexList.Add(mzIndices[0] + mzIndices[1]);
            valueList.Add(intensities[1]);
        }
        else
        {
            return false;
        }

        // Example: steps 3,1,1,6,1,1 with intensities 0,4,0,0,9,0 give indices 4 and 8, values 4
        // and 9, minimum 1. The loop stops before the last entry, which is dropped.
        for (int i = 2; i < mzIndices.Length - 1; i++)
        {
            // Two large steps in a row cannot form a triple, so the data stays uncollapsed.
            if (mzIndices[i] > minimumStep && mzIndices[i + 1] > minimumStep)
            {
                return false;
            }

            // When i+1 is the last entry its step equals the minimum, as checked above, so the &&
            // stops before i+2 is read.
            if (mzIndices[i] == minimumStep && mzIndices[i + 1] > minimumStep && mzIndices[i + 2] == minimumStep)
            {
                if (intensities[i] == 0f && intensities[i + 1] == 0f)
                {
                    indexList.Add(mzIndices[i] + mzIndices[i + 1] + mzIndices[i + 2]);
                    valueList.Add(intensities[i + 2]);
                    // Together with the loop's own i++ this skips the two entries merged into the
                    // triple.
                    i += 2;
                }
                else
                {
                    // A gap whose edges carry intensity is not collapsed; the caller then uses the
                    // plain layout.
                    return false;
                }
            }
            else
            {
                indexList.Add(mzIndices[i]);
                valueList.Add(intensities[i]);
            }
        }

        indices = indexList.ToArray();
        values = valueList.ToArray();
        minimum = minimumStep;
        return true;
    }

    /// <summary>
    /// Shifts by index × 8 and keeps the low byte: for 0x12345678, index 3 gives 0x12 and index 0
    /// gives 0x78.
    /// </summary>
    public byte ExtractByte(int value, int index)
    {
        return (byte)(value >> index * 8);
    }

    /// <summary>
    /// For negative longs the shift fills with sign bits, but only the low 8 bits are kept, so the
    /// byte matches an unsigned shift.
    /// </summary>
    public byte ExtractByte(long value, int index)
    {
        return (byte)(value >> index * 8);
    }

    /// <summary>
    /// 各値を上位バイトから順にバイト面ごとに並べて書き込む。
    /// </summary>
    /// <param name="value"></param>
    /// <param name="buffer"></param>
    /// <param name="offset"></param>
    private void WriteValuesTo(int[] value, byte[] buffer, ref int offset)
    {
        // Byte planes: all top bytes first, then each lower byte in turn. Values 1 and 258 give 00
        // 00, 00 00, 00 01, 01 02. Small values such as m/z deltas leave the upper planes zero,
        // long runs that Zstd compresses well. The buffer needs 4 × length bytes from offset.
        int length = value.Length;
        for (int i = 0; i < value.Length; i++)
        {
            buffer[offset + i] = ExtractByte(value[i], 3);
            buffer[offset + i + length] = ExtractByte(value[i], 2);
            buffer[offset + i + length * 2] = ExtractByte(value[i], 1);
            buffer[offset + i + length * 3] = ExtractByte(value[i], 0);
        }

        offset = offset + length * 4;
    }

    /// <summary>
    /// 各値を上位バイトから順にバイト面ごとに並べて書き込む。
    /// </summary>
    /// <param name="value"></param>
    /// <param name="buffer"></param>
    /// <param name="offset"></param>
    private void WriteValuesTo(long[] value, byte[] buffer, ref int offset)
    {
        // Eight planes of length bytes each, most significant first; the buffer needs 8 × length
        // bytes from offset.
        int length = value.Length;
        for (int i = 0; i < value.Length; i++)
        {
            buffer[offset + i] = ExtractByte(value[i], 7);
            buffer[offset + i + length] = ExtractByte(value[i], 6);
            buffer[offset + i + length * 2] = ExtractByte(value[i], 5);
            buffer[offset + i + length * 3] = ExtractByte(value[i], 4);
            buffer[offset + i + length * 4] = ExtractByte(value[i], 3);
            buffer[offset + i + length * 5] = ExtractByte(value[i], 2);
            buffer[offset + i + length * 6] = ExtractByte(value[i], 1);
            buffer[offset + i + length * 7] = ExtractByte(value[i], 0);
        }

        offset = offset + length * 8;
    }

    #region IDisposableの実装。

    /// <summary>
    /// Returns the pooled arrays and closes the stream only when this instance opened it. Runs
    /// once; later calls return at once. From the finalizer, pending bytes are dropped rather than
    /// flushed into a stream that may already be finalized.
    /// </summary>
    protected void DisposeCore(Boolean disposing)
    {
        if (disposed)
        {
            return;
        }

        if (disposing)
        {
            // Disposing from code flushes pending bytes before returning the array. Bytes held in
            // deferred mode stay unwritten, since FlushBuffer returns while deferWrites is set, so
            // EndDeferredWrites has to run first.
            ReleaseBuffer();
        }
        else if (bufferArray != null)
        {
            ArrayPool<byte>.Shared.Return(this.bufferArray, false);
        }
        ReleaseWorkBuffers();

        // A stream passed in by the caller is left open.
        if (this.ownsStream)
        {
            this.dataWriter?.Dispose();
        }

        disposed = true;
    }

    /// <summary>
    /// GC.SuppressFinalize drops the finalizer run, whose work DisposeCore has just done.
    /// </summary>
    public void Dispose()
    {
        DisposeCore(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Runs only when Dispose was not called; it returns the pooled arrays without flushing.
    /// </summary>
    ~HiveWriter()
    {
        DisposeCore(false);
    }

    #endregion
}
