/*
 * Reads the Hive binary format from a byte array, a stream or a file. The format is a tagged
 * encoding: each value starts with a header byte whose bit pattern gives its type and size. Inputs
 * shorter than the 2 MiB read limit are loaded whole into _all. Larger ones are read through a
 * window that ConfirmBufferSize and Seek refill from the stream, with _start plus _readover giving
 * the absolute position. Each Read method makes room for its header and then passes _all and
 * _readover to a TryRead method, which works on decompressed Zstandard buffers in the same way.
 * The array, chromatogram, spectrum and intensity readers pick a layout from a block kind and from
 * the format version, so SetFormatVersion must be called before them.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Telrarel.Hive.DataAccess.Quan;
using Telrarel.Hive.DataAccess.Qual;
using Telrarel.Hive.Exceptions;
using ZstdSharp;
#pragma warning disable CA1416

internal sealed partial class DataReader : IDisposable
{
    /// <summary>
    /// Source stream. It is null only for the byte-array constructor, whose reader reports a length
    /// of zero; Seek and Refill dereference it and so need a stream-backed reader.
    /// </summary>
    private Stream? _stream;
    /// <summary>
    /// Current data: the whole input in whole-file mode, otherwise a window of the stream that
    /// starts at absolute offset _start, and the decompressed block between EnterCompressedBlock
    /// and ExitCompressedBlock. Arrays rented from ArrayPool can be longer than requested, so its
    /// length is not the data length.
    /// </summary>
    private byte[] _all = null!;
    /// <summary>
    /// Holds the outer buffer while _all points at a decompressed block. There is one slot, so a
    /// second EnterCompressedBlock before ExitCompressedBlock overwrites it.
    /// </summary>
    private byte[]? _old_buf;
    /// <summary>
    /// Size requested from the pool by the constructors and Refill: the stream length when the
    /// input fits in memory, else the window size.
    /// </summary>
    private int _allocSize;
    /// <summary>
    /// Size last rented by Seek. It starts at zero, so the first re-read always rents a new array;
    /// later re-reads of the same size reuse _all and overwrite it.
    /// </summary>
    private int _readbufferSize;
    /// <summary>
    /// Read position inside _all. Every reader advances it past the bytes it consumed.
    /// </summary>
    private int _readover;
    /// <summary>
    /// Absolute stream offset of _all[0]; it stays zero while the whole input is in memory.
    /// </summary>
    private long _start;
    /// <summary>
    /// Outer _readover saved by EnterCompressedBlock and restored by ExitCompressedBlock.
    /// </summary>
    private long _pushUp;
    /// <summary>
    /// True inside a compressed block. It stops window refills in ConfirmBufferSize and keeps
    /// ReturnBuffer from handing the decompressed array, which was not rented, to the pool.
    /// </summary>
    private bool _isReadMemoryMode;
    /// <summary>
    /// Set only by the path constructor. Dispose closes files this class opened and leaves
    /// caller-provided streams open.
    /// </summary>
    private bool _ownsStream;
    /// <summary>
    /// True when _all holds the entire input, so any offset is a direct index into it.
    /// </summary>
    private bool _isAllInMemory;
    /// <summary>
    /// Version whose Major number selects the layouts in ReadArray, ReadChromatogram, ReadSpectrum,
    /// ReadIntensities and TryReadSpectrumHeader.
    /// </summary>
    private Version? _version;
    /// <summary>
    /// Zstandard decompressor created on first use by GetDecompressor and reused for every block.
    /// </summary>
    private Decompressor? _z;
    private bool _isStreamReadOnly;
    private bool _disposedValue;
    /// <summary>
    /// Decoders for integers packed into header bytes, built with bit widths 6, 11, 12 and 18.
    /// Width 6 decodes one-byte values, 11 two-byte string lengths, 12 two-byte markers, data kinds
    /// and medium integers, and 18 three-byte block sizes.
    /// </summary>
    protected IntegerCodec compactDecoder6 = new(6, false);
    protected IntegerCodec compactDecoder11 = new(11, false);
    protected IntegerCodec compactDecoder12 = new(12, false);
    protected IntegerCodec compactDecoder18 = new(18, false);
    /// <summary>
    /// Default window size in bytes for inputs too large to hold whole. ApplyChunkSize changes it
    /// for later re-reads.
    /// </summary>
    private int _readbuffer = 1024;
    /// <summary>
    /// Inputs shorter than this, 2 MiB, are read into memory in one piece.
    /// </summary>
    private int _readlimit = 1024 * 1024 * 2;

    /// <summary>
    /// Uses the given array as _all without copying. The reader is read-only, has no stream, and
    /// every position is an index into data.
    /// </summary>
    public DataReader(byte[] data)
    {
        _all = data;
        _isAllInMemory = true;
        _readover = 0;
        SetIsReadOnly(true);
    }

    /// <summary>
    /// Fills _all from the stream's current position. A stream shorter than the read limit is
    /// loaded whole; a longer one fills only the first window. Example: a 500 KB stream is held
    /// entirely, and a 10 MB stream gets a 1024-byte window. The stream is not owned and stays open
    /// after Dispose.
    /// </summary>
    public DataReader(Stream stream)
    {
        _stream = stream;
        SetIsReadOnly(!stream.CanWrite);
        // The test is strict: a stream of exactly the limit is read through a window.
        _isAllInMemory = stream.Length < GetReadLimit();
        if (_isAllInMemory)
        {
            // The cast cannot overflow because the length is below the 2 MiB limit here.
            _allocSize = (int)stream.Length;
        }
        else
        {
            _allocSize = GetDefaultReadBuffer();
        }
        // Rent returns an array of at least _allocSize bytes and may return a larger one, so the
        // read below asks for that larger size.
        _all = ArrayPool<byte>.Shared.Rent(_allocSize);
        stream.Read(_all, 0, _all.Length);
        _readover = 0;
    }

    /// <summary>
    /// Opens the file for read-write with other processes allowed only to read. On any failure it
    /// reopens the file read-only with others allowed to write, and marks the reader read-only.
    /// bufferSize sets the window size only for files at or above the read limit; zero keeps the
    /// default.
    /// </summary>
    public DataReader(string path, int bufferSize = 0)
    {
        try
        {
            // A one-byte FileStream buffer leaves all buffering to _all.
            _stream = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.Read, 1);
        }
        catch
        {
            SetIsReadOnly(true);
            _stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
        }
        // Same size rule as the stream constructor: strictly under the limit means whole-file
        // mode.
        _isAllInMemory = _stream.Length < GetReadLimit();
        if (_isAllInMemory)
        {
            _allocSize = (int)_stream.Length;
        }
        else if (bufferSize > 0)
        {
            _allocSize = bufferSize;
        }
        else
        {
            _allocSize = GetDefaultReadBuffer();
        }
        _all = ArrayPool<byte>.Shared.Rent(_allocSize);
        // Initial fill: the whole file, or the first window starting at offset zero.
        _stream.Read(_all, 0, _all.Length);
        _readover = 0;
        // This reader opened the stream, so ReleaseResources disposes it.
        _ownsStream = true;
    }

    /// <summary>
    /// Window size used when a re-read does not ask for a particular size.
    /// </summary>
    private int GetDefaultReadBuffer() => _readbuffer;
    private void SetDefaultReadBuffer(int size) => _readbuffer = size;
    private int GetReadLimit() => _readlimit;
    private void SetReadLimit(int size) => _readlimit = size;

    internal Stream? GetStream() => _stream;
    /// <summary>
    /// Offset of the next byte in the input. Inside a compressed block _readover indexes the
    /// decompressed data, so the sum there is not a file offset.
    /// </summary>
    internal long GetAbsolutePosition() => _start + _readover;
    /// <summary>
    /// Affects only later re-reads that fall back to the default size; the current window keeps its
    /// size.
    /// </summary>
    internal void ApplyChunkSize(int size) => SetDefaultReadBuffer(size);

    /// <summary>
    /// Returns null if SetFormatVersion was never called, so callers that read Major then throw.
    /// </summary>
    public Version GetFormatVersion() => _version!;
    public void SetFormatVersion(Version version) => _version = version;
    private Decompressor GetDecompressor() => _z ??= new Decompressor();

    /// <summary>
    /// Length of the underlying stream, or zero for a reader built on a byte array.
    /// </summary>
    public long GetLength()
    {
        if (_stream == null) { return 0; }
        return _stream.Length;
    }

    /// <summary>
    /// True for byte-array readers, for streams that cannot be written and for files that fell back
    /// to read-only opening.
    /// </summary>
    public bool IsReadOnly() => _isStreamReadOnly;
    private void SetIsReadOnly(bool isReadOnly) => _isStreamReadOnly = isReadOnly;

    /// <summary>
    /// Moves the read position to absolute offset pos; offsets outside 0 to length minus one are
    /// ignored without error. In whole-file mode only _readover changes. With bufferSizeAsNeeded
    /// zero, a target inside the window with more than 20 bytes after it just moves _readover;
    /// every other case re-reads from pos. Example: with a 1024-byte window at 4096, pos 4500 gives
    /// _readover 404, while pos 5110 misses the 20-byte margin and re-reads from 5110.
    /// </summary>
    public void Seek(long pos, int bufferSizeAsNeeded)
    {
        if (pos < 0 || pos >= _stream!.Length)
        {
            return;
        }

        //すべて読み出しているなら、そのまま移動可能
        if (_isAllInMemory)
        {
            // In whole-file mode _start is zero, so the absolute offset is the index.
            _readover = (int)pos;
            return;
        }

        //要求位置でのデータが、現在のメモリの読み出し範囲内なら、位置を変更するだけで処理を終了。
        if (bufferSizeAsNeeded == 0 && _start <= pos && pos + 20 < _start + _all.Length)
        {
            // A nonzero bufferSizeAsNeeded skips this shortcut and always re-reads, which is how
            // ConfirmBufferSize moves the window forward.
            _readover = (int)(pos - _start);
            return;
        }

        //範囲外なら読み直し...

        //読み直すサイズを決定し、あらたに領域を確保。
        if (bufferSizeAsNeeded == 0)
        {
            bufferSizeAsNeeded = GetDefaultReadBuffer();
        }
        if (bufferSizeAsNeeded != _readbufferSize)
        {
            // The old array goes back to the pool before the new one is rented. A request of the
            // same size keeps the current array and overwrites it.
            this.ReturnBuffer();
            _all = ArrayPool<byte>.Shared.Rent(bufferSizeAsNeeded);
            _readbufferSize = bufferSizeAsNeeded;
        }

        //読み込み開始
        _stream.Position = pos;
        // _start must follow the stream position so that GetAbsolutePosition stays correct after
        // the re-read.
        _start = pos;
        _stream.Read(_all, 0, _all.Length);
        _readover = 0;
    }

    /// <summary>
    /// Gives _all back to the shared pool, except for a decompressed block array. After this call
    /// _all must not be read until it is replaced.
    /// </summary>
    internal void ReturnBuffer()
    {
        if (_all != null && !_isReadMemoryMode)
        {
            ArrayPool<byte>.Shared.Return(_all);
        }
    }

    /// <summary>
    /// Makes sure plus bytes from _readover lie inside the window, re-reading from the current
    /// absolute position when they do not. It returns at once in whole-file mode and inside
    /// compressed blocks. Example: with a 1024-byte window and _readover 1020, an Int64 needs 9
    /// bytes; 1029 &gt; 1024, so Seek re-reads from the same offset with max(1024, 9) = 1024 bytes
    /// and _readover becomes 0. It does not check the end of input; EnsureReadable does that.
    /// </summary>
    private void ConfirmBufferSize(int plus)
    {
        if (_isAllInMemory || _isReadMemoryMode)
        {
            return;
        }

        if (_all.Length < _readover + plus)
        {
            Seek(GetAbsolutePosition(), Math.Max(_all.Length, plus));
        }
    }

    /// <summary>
    /// Starts reading again after the stream may have changed. In whole-file mode, if the stream
    /// grew past the buffer, the mode is decided again against the read limit and a new array is
    /// rented. Whole-file reading then rewinds to offset zero. In window mode, including after a
    /// switch to it, reading continues from the stream's current position, which becomes _start.
    /// </summary>
    public void Refill()
    {
        if (_isAllInMemory)
        {
            if (_all.Length < _stream!.Length)
            {
                _isAllInMemory = _stream.Length < GetReadLimit();
                if (_isAllInMemory)
                {
                    _allocSize = (int)_stream.Length;
                    _stream.Position = 0;
                }
                else
                {
                    _allocSize = GetDefaultReadBuffer();
                }
                ReturnBuffer();
                _all = ArrayPool<byte>.Shared.Rent(_allocSize);
            }
            else
            {
                _stream.Position = 0;
            }
        }

        _start = _stream!.Position;

        _stream.Read(_all, 0, _all.Length);

        _readover = 0;
    }

    /// <summary>
    /// Returns the byte at the read position after making sure it is in the window. With push the
    /// position moves past it; otherwise the byte is only inspected.
    /// </summary>
    internal byte ReadRawByte(bool push)
    {
        ConfirmBufferSize(1);

        //見るだけならポインタは移動しない。
        if (push == true)
        {
            return _all[_readover++];
        }
        else
        {
            return _all[_readover];
        }
    }

    /// <summary>
    /// Same as ReadRawByte without ConfirmBufferSize, so the caller must already know the byte lies
    /// inside _all.
    /// </summary>
    internal byte PeekByte(bool push)
    {
        //見るだけならポインタは移動しない。
        if (push == true)
        {
            return _all[_readover++];
        }
        else
        {
            return _all[_readover];
        }
    }

    /// <summary>
    /// Copies count bytes into a new array. EnsureReadable first throws HiveException if fewer than
    /// count bytes remain in the input, then ConfirmBufferSize brings them into the window.
    /// </summary>
    internal byte[] ReadBytes(int count, bool push)
    {
        EnsureReadable(count);
        ConfirmBufferSize(count);
        return ReadBytes2(count, push);
    }

    /// <summary>
    /// Bytes left after the read position. They are counted against _all inside a compressed block
    /// or without a stream, and against the stream length otherwise.
    /// </summary>
    private long GetRemainingLength()
    {
        if (_isReadMemoryMode || _stream == null)
        {
            return _all.Length - _readover;
        }
        return _stream.Length - GetAbsolutePosition();
    }

    /// <summary>
    /// Rejects a negative count, or one larger than the remaining input, before any array sized by
    /// count is allocated.
    /// </summary>
    private void EnsureReadable(long count)
    {
        if (count < 0 || count > GetRemainingLength())
        {
            throw new HiveException($"データサイズが閾値を下回りました。{GetAbsolutePosition()}");
        }
    }

    /// <summary>
    /// Bounds check for reads from a separate buffer. byteCount is a long, so callers can pass
    /// count times the element size without int overflow.
    /// </summary>
    private static void EnsureAvailable(byte[] buff, int pointer, long byteCount)
    {
        if (pointer < 0 || byteCount < 0 || pointer + byteCount > buff.Length)
        {
            throw new HiveException("データサイズが閾値を下回りました。");
        }
    }

    /// <summary>
    /// Copies with no bounds or window check; callers run ConfirmBufferSize first.
    /// </summary>
    internal byte[] ReadBytes2(int count, bool push)
    {
        var bin = new byte[count];
        System.Buffer.BlockCopy(_all, _readover, bin, 0, count);

        if (push == true)
        {
            _readover = _readover + count;
        }
        return bin;
    }

    /// <summary>
    /// Checked copy from any buffer at pointer. The TryRead methods use it both on _all and on
    /// decompressed buffers.
    /// </summary>
    internal byte[] ReadBytesFrom(byte[] buff, ref int pointer, int count, bool doPointerMove)
    {
        EnsureAvailable(buff, pointer, count);
        var bin = new byte[count];
        System.Buffer.BlockCopy(buff, pointer, bin, 0, count);

        if (doPointerMove == true)
        {
            pointer = pointer + count;
        }
        return bin;
    }

    /// <summary>
    /// Fills a typed array from raw bytes. count is a byte count, not an element count, and
    /// Buffer.BlockCopy keeps the machine's byte order.
    /// </summary>
    private void ReadInto(Array arr, int count)
    {
        EnsureReadable(count);
        ConfirmBufferSize(count);

        System.Buffer.BlockCopy(_all, _readover, arr, 0, count);
        _readover = _readover + count;
    }

    /// <summary>
    /// Unchecked counterpart of ReadInto for a separate buffer; callers check the range with
    /// EnsureAvailable first.
    /// </summary>
    private void CopyFrom(byte[] buff, Array arr, ref int pointer, int count)
    {
        System.Buffer.BlockCopy(buff, pointer, arr, 0, count);
        pointer = pointer + count;
    }

    /// <summary>
    /// Reads an Int32 length and that many compressed bytes, then swaps _all for the decompressed
    /// data and starts reading at its first byte. The outer position, already past the compressed
    /// bytes, is saved for ExitCompressedBlock, and memory mode stops window refills. Each call
    /// must be matched by ExitCompressedBlock before outer data is read again.
    /// </summary>
    internal void EnterCompressedBlock()
    {
        var count = this.ReadInt32();
        var buf = this.ReadBytes(count, true);

        var decompressed = GetDecompressor().Unwrap(buf, int.MaxValue);
        _old_buf = _all;
        _all = decompressed.ToArray();
        _pushUp = _readover;
        _readover = 0;
        _isReadMemoryMode = true;
    }

    /// <summary>
    /// Restores the outer buffer and the position just after the compressed bytes. The decompressed
    /// array is dropped, not pooled.
    /// </summary>
    internal void ExitCompressedBlock()
    {
        _all = _old_buf!;
        _old_buf = null;
        _readover = (int)_pushUp;
        _isReadMemoryMode = false;
    }

    /// <summary>
    /// Reads an Int32 length and that many compressed bytes, and decompresses them into an array
    /// rented from the shared pool. The result can be longer than the data. The tail is zeroed, so
    /// size checks by callers see the rented length and the padding reads as zeros. The caller owns
    /// the array and must return it to the pool; every caller here does so in a finally block.
    /// </summary>
    private byte[] ReadPooledDecompressed()
    {
        int readsize = ReadInt32();
        EnsureReadable(readsize);
        ConfirmBufferSize(readsize);

        byte[]? ret_buff = null;
        var buff = ArrayPool<byte>.Shared.Rent(readsize);

        try
        {
            System.Buffer.BlockCopy(_all, _readover, buff, 0, readsize);
            _readover = _readover + readsize;
            ReadOnlySpan<byte> buff_ros = new ReadOnlySpan<byte>(buff, 0, readsize);

            //短縮する前に必要な容量をチェック。
            var size = Decompressor.GetDecompressedSize(buff_ros);
            // The size read from the frame header must fit an int before an output array can be
            // rented for it.
            if (size > int.MaxValue)
            {
                throw new HiveException("配列長に問題が発生しています。");
            }
            ret_buff = ArrayPool<byte>.Shared.Rent((int)size);
            Span<byte> ret_buff_span = new Span<byte>(ret_buff, 0, (int)size);

            var written = GetDecompressor().Unwrap(buff_ros, ret_buff_span);
            // Zeroes the rest of the rented array, which can still hold bytes from an earlier user
            // of the pool.
            Array.Clear(ret_buff, written, ret_buff.Length - written);

            return ret_buff;
        }
        catch
        {
            // On failure the output array is returned here because the caller never receives it.
            // The input copy is returned in the finally block in every case.
            if (ret_buff != null)
            {
                ArrayPool<byte>.Shared.Return(ret_buff);
            }
            throw;
        }
        finally
        {
            ArrayPool<byte>.Shared.Return(buff);
        }
    }

    /// <summary>
    /// Reads readsize compressed bytes from the input and returns a new array with the decompressed
    /// data, limited only by int.MaxValue.
    /// </summary>
    internal byte[] Decompress(int readsize)
    {
        var buff = this.ReadBytes(readsize, true);
        return GetDecompressor().Unwrap(buff, int.MaxValue).ToArray();
    }

    internal byte[] Decompress(byte[] buff)
    {
        return GetDecompressor().Unwrap(buff, int.MaxValue).ToArray();
    }

    /// <summary>
    /// True when the next byte's high nibble is 0x8, the same test TryReadMarker and
    /// TryReadDataKind use; nothing is consumed.
    /// </summary>
    public bool IsMapHeader()
    {
        ConfirmBufferSize(1);
        if ((ReadRawByte(false) & 0xf0) == 0x80)
        {
            return true;
        }
        return false;
    }

    public bool IsMapStart() => IsMapHeader();

    /// <summary>
    /// Consumes the next byte only when it is 0x3d. ReadTypedValue decodes that byte as a null
    /// value, so its meaning depends on where the caller is reading.
    /// </summary>
    public bool TryReadEndMarker()
    {
        ConfirmBufferSize(1);
        if (ReadRawByte(false) == 0x3d)
        {
            _readover++;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Reads a two-byte marker and throws if it differs. The position in the message is moved back
    /// two bytes so that it points at the marker.
    /// </summary>
    public void ExpectMarker(BlockMarker expected)
    {
        var actual = ReadMarker();
        if (actual != expected)
        {
            throw new HiveException($"マーカーが一致しません。期待値:{expected} 実際:{actual} 位置:{GetAbsolutePosition() - 2}");
        }
    }

    /// <summary>
    /// Same check as ExpectMarker for a data kind, which has the same two-byte encoding.
    /// </summary>
    public void ExpectDataKind(HiveBlockKind expected)
    {
        var actual = ReadDataKind();
        if (actual != expected)
        {
            throw new HiveException($"データ種別が一致しません。期待値:{expected} 実際:{actual} 位置:{GetAbsolutePosition() - 2}");
        }
    }

    /// <summary>
    /// Scans forward one byte at a time. Only a byte exactly equal to 0x80 starts a candidate; the
    /// two bytes there are read as a marker, and if it is a different marker the scan resumes after
    /// them. The method returns with the position just past the matching marker.
    /// </summary>
    public void SkipUntilMarker(BlockMarker marker)
    {
        while (true)
        {
            if (ReadRawByte(false) == 0x80)
            {
                if (this.ReadMarker() != marker)
                {
                    continue;
                }
                return;
            }
            // Advances one byte; ReadRawByte(false) above has already brought it into the window.
            this.PeekByte(true);
        }
    }

    /// <summary>
    /// Consumes and discards an annotated block: the begin marker, two strings, an Int64, a bool
    /// and the end marker. Any other layout throws at the first value that does not match.
    /// </summary>
    public void ReadAnnotatedBlock()
    {
        ExpectMarker(BlockMarker.BeginOfAnnotatedBlock);
        ReadString();
        ReadString();
        ReadInt64();
        ReadBool();
        ExpectMarker(BlockMarker.EndOfAnnotatedBlock);
    }

    /// <summary>
    /// Moves the read position one byte at a time until the next data.Length bytes equal data, then
    /// moves past them. Example: pattern 1, 2 over input 5, 1, 2, 7 fails at 5, matches on the
    /// second try and ends positioned at 7.
    /// </summary>
    public void SeekPattern(byte[] data)
    {
        var match = false;

        while (match == false)
        {
            this.ConfirmBufferSize(data.Length);
            match = true;

            for (var j = 0; j < data.Length; j++)
            {
                if (_all[_readover + j] != data[j])
                {
                    match = false;

                    break;
                }
            }
            if (match == false)
            {
                _readover = _readover + 1;
            }
        }
        _readover = _readover + data.Length;
    }

    /// <summary>
    /// Advances joinEnd bytes after bringing them into the window. Zero returns without touching
    /// the buffer.
    /// </summary>
    public void SkipBytes(int joinEnd)
    {
        if (joinEnd == 0)
        {
            return;
        }

        ConfirmBufferSize(joinEnd);
        _readover = _readover + joinEnd;
    }

    /// <summary>
    /// True for header bytes 0x00 to 0x37. The high two bits are zero and the byte lies outside
    /// 0x38 to 0x3f, which ReadTypedValue uses for bool, null and NaN.
    /// </summary>
    public bool IsPositiveFixInt()
    {
        var m = ReadRawByte(false);
        return (m & 0xc0) == 0 && !((m & 0xf8) == 0x38);
    }

    /// <summary>
    /// Writes the next line bytes to the console as decimal numbers and consumes them.
    /// </summary>
    public void DumpBytes(int line)
    {
        for (var i = 0; i < line; i++)
        {
            System.Console.WriteLine((int)this.ReadRawByte(true));
        }
    }

    /// <summary>
    /// Reads a two-byte marker from the window; throws when the first byte's high nibble is not
    /// 0x8.
    /// </summary>
    public BlockMarker ReadMarker()
    {
        ConfirmBufferSize(2);

        if (TryReadMarker(_all, ref _readover, out BlockMarker ret) == true)
        {
            return ret;
        }

        throw new HiveException($"型が一致しません(6)。{GetAbsolutePosition()}");
    }

    /// <summary>
    /// Decodes a marker from any buffer: the two bytes go to the 12-bit codec with an offset of 4,
    /// and pointer advances two bytes only on success.
    /// </summary>
    public bool TryReadMarker(byte[] buff, ref int pointer, out BlockMarker value)
    {
        if ((buff[pointer] & 0b11110000) == 0b10000000)
        {
            var idc = compactDecoder12.DecodeUInt32(ReadBytesFrom(buff, ref pointer, 2, true), 4);
            value = (BlockMarker)idc;
            return true;
        }

        value = BlockMarker.None;
        return false;
    }

    /// <summary>
    /// Reads a data kind from the window with the marker encoding.
    /// </summary>
    public HiveBlockKind ReadDataKind()
    {
        ConfirmBufferSize(2);

        if (TryReadDataKind(_all, ref _readover, out HiveBlockKind ret) == true)
        {
            return ret;
        }

        throw new HiveException($"型が一致しません(6)。{GetAbsolutePosition()}");
    }

    /// <summary>
    /// Same encoding as TryReadMarker; only the enum the value is cast to differs, so markers and
    /// data kinds are told apart only by where they occur.
    /// </summary>
    public bool TryReadDataKind(byte[] buff, ref int pointer, out HiveBlockKind value)
    {
        if ((buff[pointer] & 0b11110000) == 0b10000000)
        {
            var idc = compactDecoder12.DecodeUInt32(ReadBytesFrom(buff, ref pointer, 2, true), 4);
            value = (HiveBlockKind)idc;
            return true;
        }

        value = HiveBlockKind.None;
        return false;
    }

    /// <summary>
    /// One-byte bool; any other byte throws HiveException.
    /// </summary>
    public bool ReadBool()
    {
        ConfirmBufferSize(1);

        if (TryReadBool(_all, ref _readover, out bool ret) == true)
        {
            return ret;
        }

        throw new HiveException($"型が一致しません(7)。{GetAbsolutePosition()}");
    }

    /// <summary>
    /// 0x3f decodes to true and 0x3e to false.
    /// </summary>
    public bool TryReadBool(byte[] buff, ref int pointer, out bool value)
    {
        var m = buff[pointer];
        if ((m & 0b11111000) == 0b00111000)
        {
            pointer = pointer + 1;

            int tmp = (m & 0x07);
            if (tmp == 7)
            {
                value = true;
                return true;
            }
            else if (tmp == 6)
            {
                value = false;
                return true;
            }
        }

        value = default;
        return false;
    }

    /// <summary>
    /// Single-byte unsigned integer in header range 0x00 to 0x3f. The block readers use it for
    /// block counts, type numbers and digit counts.
    /// </summary>
    public uint ReadUInt()
    {
        ConfirmBufferSize(1);

        if (TryReadUInt(_all, ref _readover, out uint ret) == true)
        {
            return ret;
        }

        throw new HiveException($"型が一致しません(8)。{GetAbsolutePosition()}");
    }

    /// <summary>
    /// Accepts any byte whose top two bits are zero, including 0x38 to 0x3f, which ReadTypedValue
    /// treats as bool, null or NaN.
    /// </summary>
    public bool TryReadUInt(byte[] buff, ref int pointer, out uint value)
    {
        var header = buff[pointer];

        if ((header & 0b11000000) == 0b00000000)
        {
            pointer = pointer + 1;

            value = compactDecoder6.DecodeUInt32(header, 2);
            return true;
        }

        value = 0U;
        return false;
    }

    /// <summary>
    /// Reads a two-byte unsigned integer from the window.
    /// </summary>
    public uint ReadMediumUInt()
    {
        ConfirmBufferSize(2);

        if (TryReadMediumUInt(_all, ref _readover, out uint ret) == true)
        {
            return ret;
        }

        throw new HiveException($"型が一致しません(8)。{GetAbsolutePosition()}");
    }

    /// <summary>
    /// The first byte must have bits 0x80 and 0x10 set. Both bytes go to the 12-bit codec with an
    /// offset of 4, as for markers.
    /// </summary>
    public bool TryReadMediumUInt(byte[] buff, ref int pointer, out uint value)
    {
        if ((buff[pointer] & 0b10010000) == 0b10010000)
        {
            value = compactDecoder12.DecodeUInt32(ReadBytesFrom(buff, ref pointer, 2, true), 4);
            return true;
        }

        value = 0u;
        return false;
    }

    /// <summary>
    /// Header 0xc0 plus two payload bytes, so three bytes must be in the window.
    /// </summary>
    public short ReadInt16()
    {
        ConfirmBufferSize(3);

        if (TryReadInt16(_all, ref _readover, out short ret) == true)
        {
            return ret;
        }

        throw new HiveException($"型が一致しません(11)。{GetAbsolutePosition()}");
    }

    /// <summary>
    /// The payload follows the header and is decoded by BitConverter in the machine's byte order.
    /// </summary>
    public bool TryReadInt16(byte[] buff, ref int pointer, out short value)
    {
        if (buff[pointer] == 0xc0)
        {
            pointer = pointer + 1;
            value = BitConverter.ToInt16(ReadBytesFrom(buff, ref pointer, 2, true), 0);
            return true;
        }

        value = 0;
        return false;
    }

    /// <summary>
    /// Header 0xc1 plus two payload bytes.
    /// </summary>
    public ushort ReadUInt16()
    {
        ConfirmBufferSize(3);

        if (TryReadUInt16(_all, ref _readover, out ushort ret) == true)
        {
            return ret;
        }

        throw new HiveException($"型が一致しません(12)。{GetAbsolutePosition()}");
    }

    public bool TryReadUInt16(byte[] buff, ref int pointer, out ushort value)
    {
        if (buff[pointer] == 0xc1)
        {
            pointer = pointer + 1;
            value = BitConverter.ToUInt16(ReadBytesFrom(buff, ref pointer, 2, true), 0);
            return true;
        }

        value = 0;
        return false;
    }

    /// <summary>
    /// Header 0xc2 plus four payload bytes; the block readers use this form for counts and byte
    /// lengths.
    /// </summary>
    public int ReadInt32()
    {
        ConfirmBufferSize(5);

        if (TryReadInt32(_all, ref _readover, out int ret) == true)
        {
            return ret;
        }

        throw new HiveException($"型が一致しません(13)。{GetAbsolutePosition()}");
    }

    public bool TryReadInt32(byte[] buff, ref int pointer, out int value)
    {
        if (buff[pointer] == 0xc2)
        {
            pointer = pointer + 1;
            value = BitConverter.ToInt32(ReadBytesFrom(buff, ref pointer, 4, true), 0);
            return true;
        }

        value = 0;
        return false;
    }

    /// <summary>
    /// Header 0xc3 plus four payload bytes.
    /// </summary>
    public uint ReadUInt32()
    {
        ConfirmBufferSize(5);

        if (TryReadUInt32(_all, ref _readover, out uint ret) == true)
        {
            return ret;
        }

        throw new HiveException($"型が一致しません(14)。{GetAbsolutePosition()}");
    }

    public bool TryReadUInt32(byte[] buff, ref int pointer, out uint value)
    {
        if (buff[pointer] == 0xc3)
        {
            pointer = pointer + 1;
            value = BitConverter.ToUInt32(ReadBytesFrom(buff, ref pointer, 4, true), 0);
            return true;
        }

        value = 0u;
        return false;
    }

    /// <summary>
    /// Accepts the uint16 form (0xc1) or the uint32 form (0xc3) and widens either to uint; five
    /// bytes cover the larger one.
    /// </summary>
    public uint ReadCompactUInt32()
    {
        ConfirmBufferSize(5);

        if (TryReadCompactUInt32(_all, ref _readover, out uint ret) == true)
        {
            return ret;
        }

        throw new HiveException($"型が一致しません(14)。{GetAbsolutePosition()}");
    }

    public bool TryReadCompactUInt32(byte[] buff, ref int pointer, out uint value)
    {
        var head = buff[pointer];

        if (head == 0xc1)
        {
            pointer = pointer + 1;
            value = BitConverter.ToUInt16(ReadBytesFrom(buff, ref pointer, 2, true), 0);
            return true;
        }
        else if (head == 0xc3)
        {
            pointer = pointer + 1;
            ConfirmBufferSize(4);
            value = BitConverter.ToUInt32(ReadBytesFrom(buff, ref pointer, 4, true), 0);
            return true;
        }

        value = 0;
        return false;
    }

    /// <summary>
    /// Header 0xc4 plus eight payload bytes.
    /// </summary>
    public long ReadInt64()
    {
        ConfirmBufferSize(9);

        if (TryReadInt64(_all, ref _readover, out long ret) == true)
        {
            return ret;
        }

        throw new HiveException($"型が一致しません(15)。{GetAbsolutePosition()}");
    }

    public bool TryReadInt64(byte[] buff, ref int pointer, out long value)
    {
        if (buff[pointer] == 0xc4)
        {
            pointer = pointer + 1;
            value = BitConverter.ToInt64(ReadBytesFrom(buff, ref pointer, 8, true), 0);
            return true;
        }

        value = 0L;
        return false;
    }

    /// <summary>
    /// Header 0xc5 plus eight payload bytes.
    /// </summary>
    public ulong ReadUInt64()
    {
        ConfirmBufferSize(9);

        if (TryReadUInt64(_all, ref _readover, out ulong ret) == true)
        {
            return ret;
        }

        throw new HiveException($"型が一致しません(16)。{GetAbsolutePosition()}");
    }

    public bool TryReadUInt64(byte[] buff, ref int pointer, out ulong value)
    {
        if (buff[pointer] == 0xc5)
        {
            pointer = pointer + 1;
            value = BitConverter.ToUInt64(ReadBytesFrom(buff, ref pointer, 8, true), 0);
            return true;
        }

        value = 0UL;
        return false;
    }

    /// <summary>
    /// Header 0xc6 plus a four-byte float.
    /// </summary>
    public float ReadSingle()
    {
        ConfirmBufferSize(5);

        if (TryReadSingle(_all, ref _readover, out float ret) == true)
        {
            return ret;
        }

        throw new HiveException($"型が一致しません(17)。{GetAbsolutePosition()}");
    }

    public bool TryReadSingle(byte[] buff, ref int pointer, out float value)
    {
        if (buff[pointer] == 0xc6)
        {
            pointer = pointer + 1;
            value = BitConverter.ToSingle(ReadBytesFrom(buff, ref pointer, 4, true), 0);
            return true;
        }

        value = 0F;
        return false;
    }

    /// <summary>
    /// Header 0xc7 plus an eight-byte double; the quadratic and TOF layouts store their
    /// coefficients this way.
    /// </summary>
    public double ReadDouble()
    {
        ConfirmBufferSize(9);

        if (TryReadDouble(_all, ref _readover, out double ret) == true)
        {
            return ret;
        }

        throw new HiveException($"型が一致しません(18)。{GetAbsolutePosition()}");
    }

    public bool TryReadDouble(byte[] buff, ref int pointer, out double value)
    {
        if (buff[pointer] == 0xc7)
        {
            pointer = pointer + 1;
            value = BitConverter.ToDouble(ReadBytesFrom(buff, ref pointer, 8, true), 0);
            return true;
        }

        value = 0.0;
        return false;
    }

    /// <summary>
    /// Header 0xd3 plus eight payload bytes.
    /// </summary>
    public DateTime ReadDateTime()
    {
        ConfirmBufferSize(9);

        if (TryReadDateTime(_all, ref _readover, out DateTime ret) == true)
        {
            return ret;
        }

        throw new HiveException($"型が一致しません(4)。{GetAbsolutePosition()}");
    }

    /// <summary>
    /// The eight-byte payload is converted with DateTime.FromBinary, which keeps the encoded Kind.
    /// </summary>
    public bool TryReadDateTime(byte[] buff, ref int pointer, out DateTime value)
    {
        if (buff[pointer] == 0xd3)
        {
            pointer = pointer + 1;
            value = DateTime.FromBinary(BitConverter.ToInt64(ReadBytesFrom(buff, ref pointer, 8, true), 0));
            return true;
        }

        value = default;
        return false;
    }

    /// <summary>
    /// Reads one value of any type, puts it in item and returns its .NET type. The header byte
    /// selects the form: 0x00-0x37 small integer, 0x38-0x3f special values, 0x40-0x7f short ASCII
    /// string, 0x80-0x8f data kind, 0x90-0x9f medium integer, 0xa0-0xaf and 0xc8-0xcf strings,
    /// 0xb0-0xbf byte[], 0xc0-0xc7 numbers, 0xd0-0xd4 type markers and DateTime, 0xe0-0xe7 arrays.
    /// Other bytes throw HiveException.
    /// </summary>
    public Type ReadTypedValue(out object? item)
    {
        item = null;

        var m = ReadRawByte(false);

        if ((m & 0b11100000) != 0b11100000)
        {
            if ((m & 0x80) == 0)
            {
                // Only headers below 0x80 are consumed here. The other branches leave the header
                // for the called reader, which checks it again.
                _readover++;
                if ((m & 0xc0) == 0) //Int or Bool
                {
                    if ((m & 0xf8) == 0b00111000)
                    {
                        // 0x3f is true, 0x3e false, 0x3d null (reported as typeof(object)) and
                        // 0x3c NaN; 0x38 to 0x3b throw.
                        switch (m & 0X07)
                        {
                            case 7:
                                item = true;
                                return typeof(bool);
                            case 6:
                                item = false;
                                return typeof(bool);
                            case 5:
                                item = null;
                                return typeof(object);
                            case 4:
                                item = double.NaN;
                                return typeof(double);
                            default:
                                throw new HiveException(string.Format("未対応の型を発見しました(1)。{0}", m));
                        }
                    }

                    // 0x00 to 0x37 hold the value in the header byte itself; the type reported is
                    // FixedUInt, not uint.
                    var ret = compactDecoder6.DecodeUInt32(m, 2);
                    item = ret;
                    return typeof(FixedUInt);
                }
                else //AsciiString
                {
                    // For 0x40 to 0x7f the length is decoded from the header, so no length bytes
                    // follow and the text is read as ASCII.
                    var length = compactDecoder6.DecodeUInt32(m, 2);
                    item = Encoding.ASCII.GetString(ReadBytes((int)length, true));
                    return typeof(string);
                }
            }
            else if ((m & 0xc0) == 0x80)
            {
                if ((m & 0xe0) == 0x80)
                {
                    if ((m & 0xf0) == 0x80)
                    {
                        // 0x80 to 0x8f: a data kind. ReadDataKind starts at the header, which is
                        // still unread.
                        item = ReadDataKind();
                        return typeof(HiveBlockKind);
                    }

                    // 0x90 to 0x9f: a two-byte integer, reported as UInt12.
                    item = ReadMediumUInt();
                    return typeof(UInt12);
                }
                else if ((m & 0xf0) == 0xa0)
                {
                    // 0xa0 to 0xaf: a string with a two-byte header, read by ReadString.
                    item = ReadString();
                    return typeof(string);
                }
                else
                {
                    // 0xb0 to 0xbf: only the type is reported. item stays null and no bytes are
                    // consumed.
                    item = null;
                    return typeof(byte[]);
                }
            }
            else if ((m & 0xf0) == 0xc0)
            {
                if ((m & 0b11111000) == 0b11000000)
                {
                    switch (m)
                    {
                        case 0xc0:
                            // Each numeric reader checks the header again and reads its fixed-size
                            // payload.
                            item = ReadInt16();
                            return typeof(short);
                        case 0xc1:
                            item = ReadUInt16();
                            return typeof(ushort);
                        case 0xc2:
                            item = ReadInt32();
                            return typeof(int);
                        case 0xc3:
                            item = ReadUInt32();
                            return typeof(uint);
                        case 0xc4:
                            item = ReadInt64();
                            return typeof(long);
                        case 0xc5:
                            item = ReadUInt64();
                            return typeof(ulong);
                        case 0xc6:
                            item = ReadSingle();
                            return typeof(float);
                        case 0xc7:
                            item = ReadDouble();
                            return typeof(double);
                        default:
                            throw new HiveException("未対応の型を発見しました(2)");
                    }
                }

                // 0xc8 to 0xcf are string headers with a uint16 or int32 length, handled by
                // ReadString.
                item = ReadString();
                return typeof(string);
            }
            else
            {
                // Apart from DateTime these return only a type, with a null item, and consume
                // nothing.
                switch (m)
                {
                    case 0xd0:
                        item = null;
                        return typeof(decimal);
                    case 0xd1:
                        item = null;
                        return typeof(DecimalMarker);
                    case 0xd2:
                        item = null;
                        return typeof(TimeSpan);
                    case 0xd3:
                        item = ReadDateTime();
                        return typeof(DateTime);
                    case 0xd4:
                        item = null;
                        return typeof(ExtensionMarker);
                    default:
                        throw new HiveException("未対応の型を発見しました(3)。");
                }
            }
        }

        // Array headers: the typed array readers check the same byte again through ReadArray and
        // consume it.
        if (m == 0xe0)
        {
            item = ReadAsArrayInt16();
            return typeof(short[]);
        }
        if (m == 0xe1)
        {
            item = ReadAsArrayUint16();
            return typeof(ushort[]);
        }
        if (m == 0xe2)
        {
            item = ReadAsArrayInt32();
            return typeof(int[]);
        }
        if (m == 0xe3)
        {
            item = ReadAsArrayUint32();
            return typeof(uint[]);
        }
        if (m == 0xe4)
        {
            item = ReadAsArrayInt64();
            return typeof(long[]);
        }
        if (m == 0xe5)
        {
            item = ReadAsArrayUint64();
            return typeof(ulong[]);
        }
        if (m == 0xe6)
        {
            item = ReadAsArrayFloat();
            return typeof(float[]);
        }
        if (m == 0xe7)
        {
            item = ReadAsArrayDouble();
            return typeof(double[]);
        }

        throw new HiveException("未対応の型を発見しました(2)");
    }

    /// <summary>
    /// Decodes a string in one of three header forms. 0x40 to 0x7f is one byte holding the length,
    /// ASCII. 0xa0 to 0xaf is two bytes decoded with the 11-bit codec, UTF-8 when bit 0x08 is set.
    /// Otherwise a header byte is followed by its length in machine byte order: 0xc8 ASCII and 0xc9
    /// UTF-8 with a uint16 length, 0xca ASCII and 0xcb UTF-8 with an int32 length. 0xb0 to 0xbf and
    /// headers with bit 0x04 set throw.
    /// </summary>
    public string ReadString()
    {
        // Six bytes cover every header form, the largest being a type byte plus an int32 length;
        // ReadBytes later brings the text itself into the window.
        ConfirmBufferSize(6);

        var first = _all[_readover];

        var c = 0;
        if ((first & 0xc0) == 0x40)
        {
            c = (int)compactDecoder6.DecodeUInt32(first, 2);
            _readover++;
        }
        else if ((first & 0xf0) == 0xa0)
        {
            // ReadBytes2 consumes both header bytes here.
            c = (int)compactDecoder11.DecodeUInt32(ReadBytes2(2, true), 5);
        }
        else
        {
            if ((first & 0xf0) == 0xb0)
            {
                throw new HiveException($"固定長文字列はバージョン3以上では使用できません。{GetAbsolutePosition()}");
            }
            if ((first & 0xca) == 0xc8)
            {
                // The type byte is consumed before the length that follows it.
                this._readover = _readover + 1;
                c = BitConverter.ToUInt16(ReadBytes2(2, true), 0);
            }
            else if ((first & 0xca) == 0xca)
            {
                this._readover = _readover + 1;
                c = BitConverter.ToInt32(ReadBytes2(4, true), 0);
            }
        }

        var isUTF8 = false;

        if ((first & 0xc0) == 0x40)
        {
            isUTF8 = false;
        }
        else if ((first & 0xf0) == 0xa0)
        {
            if ((first & 0x08) == 0x08)
            {
                isUTF8 = true;
            }
            else
            {
                isUTF8 = false;
            }
        }
        else
        {
            if ((first & 0xf0) == 0xb0)
            {
                throw new HiveException($"固定長文字列はバージョン3以上では使用できません。{GetAbsolutePosition()}");
            }
            // Bits 0x04 and 0x01 pick the encoding: 0 is ASCII, 1 is UTF-8, and any value with
            // 0x04 set is rejected. Example: 0xcb gives 1, so UTF-8 with an int32 length.
            var type = first & 0b0101;
            switch (type)
            {
                case 0:
                    isUTF8 = false;
                    break;
                case 1:
                    isUTF8 = true;
                    break;
                case 0b0100:
                    throw new HiveException($"固定長文字列はバージョン3以上では使用できません。{GetAbsolutePosition()}");
                case 0b0101:
                    throw new HiveException($"固定長文字列はバージョン3以上では使用できません。{GetAbsolutePosition()}");
                default:
                    throw new HiveException($"固定長文字列はバージョン3以上では使用できません。{GetAbsolutePosition()}");
            }
        }

        // ReadBytes checks that c bytes remain before decoding; a length of zero gives an empty
        // string.
        if (isUTF8)
        {
            return Encoding.UTF8.GetString(ReadBytes(c, true));
        }
        else
        {
            return Encoding.ASCII.GetString(ReadBytes(c, true));
        }
    }

    /// <summary>
    /// Header of a version-2 array or point list. The type byte, which must equal data, is
    /// consumed, and the next byte is inspected. High bits 10 mean a single block follows and the
    /// result is false; 110 skips five bytes and 111 skips nine, and the result is true for a
    /// chunked list. Any other byte, or a different type byte, throws after the type byte has been
    /// consumed.
    /// </summary>
    private bool IsChunkedBlock(byte data)
    {
        ConfirmBufferSize(4);

        if (ReadRawByte(true) == data)
        {
            var tmp = ReadRawByte(false);
            if ((tmp & 0xc0) == 0x80)
            {
                return false;
            }
            if ((tmp & 0xe0) == 0xc0)
            {
                _readover = _readover + 5;
                return true;
            }
            if ((tmp & 0xe0) == 0xe0)
            {
                _readover = _readover + 9;
                return true;
            }
        }
        throw new HiveException($"指定された列挙型がありません。{data},{GetAbsolutePosition()}");
    }

    /// <summary>
    /// Reads an array of T whose element size in bytes is count, after checking the leading type
    /// byte against preType. Version 2 stores one block or a series of chunks, each with a
    /// three-byte size. Version 3 stores a chunk count and then chunks that each start with an
    /// Int32 byte length. Chunks are joined in order. Example: version 3, preType 0xe2 and one
    /// chunk of 12 bytes give three ints. Other major versions throw.
    /// </summary>
    public T[] ReadArray<T>(byte preType, int count)
        where T : struct
    {
        if (GetFormatVersion().Major == 2)
        {
            if (IsChunkedBlock(preType) == true)
            {
                T[]? data = null;

                var isEnd = false;
                while (isEnd == false)
                {
                    // One byte before each chunk header is skipped. The header that follows must
                    // have high bits 10, and its bit 0x04 marks the last chunk.
                    _readover = _readover + 1;

                    byte cp = ReadRawByte(false);
                    if ((cp & 0xc0) == 0x80)
                    {
                        isEnd = (cp & 0b00000100) == 0b00000100;
                        // The header and the next two bytes go to the 18-bit codec and give the
                        // chunk's size in bytes. The element count is that size divided by count;
                        // for example, 16 bytes of double give 2 elements.
                        var abcount = compactDecoder18.DecodeInt32(ReadBytes(3, true), 6);

                        var tmp = new T[abcount / count];
                        this.ReadInto(tmp, abcount);
                        if (data == null)
                        {
                            data = tmp;
                        }
                        else
                        {
                            // Each later chunk is appended by copying both parts into a new array.
                            data = data.Concat(tmp).ToArray();
                        }
                    }
                    else
                    {
                        throw new HiveException($"型が一致しません(19)。{GetAbsolutePosition()}");
                    }
                }

                return data!;
            }

            // Single-block form: the three size bytes follow the type byte directly.
            var size = compactDecoder18.DecodeInt32(ReadBytes(3, true), 6);
            var ret = new T[size / count];
            this.ReadInto(ret, size);
            return ret;
        }

        if (GetFormatVersion().Major == 3)
        {
            byte type = ReadRawByte(true);
            if (type == preType)
            {
                // Number of chunks. With zero chunks ret_value is never assigned and null is
                // returned.
                var ret_size = this.ReadUInt();

                T[]? ret_value = null;
                for (int i = 0; i < ret_size; i++)
                {
                    var read = ReadInt32();
                    // Checks each chunk length against the remaining input before allocating the
                    // chunk array.
                    EnsureReadable(read);
                    var tmp = new T[read / count];
                    ReadInto(tmp, read);
                    if (ret_value == null)
                    {
                        ret_value = tmp;
                    }
                    else
                    {
                        ret_value = ret_value.Concat(tmp).ToArray();
                    }
                }
                return ret_value!;
            }

            throw new HiveException($"型が一致しません。{type},{preType} 位置:{GetAbsolutePosition()}");
        }

        throw new HiveException("この形式は Version 3 以降では使用できません。");
    }

    /// <summary>
    /// Reads count big-endian ints stored one byte plane at a time: first the high byte of every
    /// value, then the second byte of every value, and so on. Example: count 2 with bytes 00 00 00
    /// 00 01 00 2C 05 gives 0x0000012C = 300 and 0x00000005 = 5. The pointer moves past all count
    /// times 4 bytes.
    /// </summary>
    private int[] ReadTransposedInt32(byte[] buff, ref int pointer, int count)
    {
        // The bound is computed as a long, so a huge count from the data fails the check instead
        // of overflowing.
        EnsureAvailable(buff, pointer, (long)count * 4);
        var ret = new int[count];
        for (var i = 0; i < count; i++)
        {
            ret[i] = ((buff[pointer + i]) << 24) |
                   ((buff[pointer + i + count]) << 16) |
                   ((buff[pointer + i + count * 2]) << 8) |
                   ((buff[pointer + i + count * 3]));
        }
        pointer = pointer + (count * 4);
        return ret;
    }

    /// <summary>
    /// Unlike the byte-plane readers, the floats are stored one after another and are copied in
    /// machine byte order.
    /// </summary>
    private float[] ReadSingles(byte[] buff, ref int pointer, int count)
    {
        EnsureAvailable(buff, pointer, (long)count * 4);
        float[] ret = new float[count];
        int flen = count * 4;
        Buffer.BlockCopy(buff, pointer, ret, 0, flen);
        pointer = pointer + flen;
        return ret;
    }

    /// <summary>
    /// Same byte-plane layout as ReadTransposedInt32 with eight planes, highest byte first,
    /// assembled into a long.
    /// </summary>
    private long[] ReadTransposedInt64(byte[] buff, ref int pointer, int count)
    {
        EnsureAvailable(buff, pointer, (long)count * 8);
        long[] xs = new long[count];
        for (var i = 0; i < count; i++)
        {
            xs[i] = ((((long)buff[pointer + i]) & 0xff) << 56) |
                   ((((long)buff[pointer + i + count]) & 0xff) << 48) |
                   ((((long)buff[pointer + i + count * 2]) & 0xff) << 40) |
                   ((((long)buff[pointer + i + count * 3]) & 0xff) << 32) |
                   ((((long)buff[pointer + i + count * 4]) & 0xff) << 24) |
                   ((((long)buff[pointer + i + count * 5]) & 0xff) << 16) |
                   ((((long)buff[pointer + i + count * 6]) & 0xff) << 8) |
                   (((long)buff[pointer + i + count * 7]) & 0xff);
        }
        pointer = pointer + (count * 8);
        return xs;
    }

    /// <summary>
    /// Turns stored differences into absolute values: each delta is added to a running long sum,
    /// and the sum is divided by timescale. Example: deltas 1000, 250, 250 with timescale 10^3 give
    /// 1.0, 1.25 and 1.5.
    /// </summary>
    private double[] AccumulateAndScale(int[] ints, double timescale)
    {
        var timebase = new double[ints.Length];
        long time = 0;
        for (var i = 0; i < ints.Length; i++)
        {
            time = time + ints[i];
            timebase[i] = time / timescale;
        }
        return timebase;
    }

    /// <summary>
    /// Divides each stored integer by scale with no accumulation; every caller here passes a power
    /// of ten. Example: 12345 with scale 10^2 gives 123.45.
    /// </summary>
    private double[] Scale(int[] values, double scale)
    {
        var ret = new double[values.Length];
        for (var i = 0; i < values.Length; i++)
        {
            ret[i] = values[i] / scale;
        }
        return ret;
    }

    /// <summary>
    /// Like AccumulateAndScale, except that each delta is first turned back into a signed value by
    /// DecodeZigZag, so the result can go down. Example: codes 4, 1, 3 decode to -2, 1, 2 and
    /// accumulate to -2, -1, 1 before the division.
    /// </summary>
    private double[] AccumulateZigZagAndScale(int[] ints, double scale)
    {
        var ret = new double[ints.Length];
        long total = 0;
        for (var i = 0; i < ints.Length; i++)
        {
            total = total + DecodeZigZag(ints[i]);
            ret[i] = total / scale;
        }
        return ret;
    }

    /// <summary>
    /// 64-bit version of AccumulateAndScale for delta columns stored as longs.
    /// </summary>
    private double[] AccumulateAndScale(long[] longs, double timescale)
    {
        var timebase = new double[longs.Length];
        long time = 0;
        for (var i = 0; i < longs.Length; i++)
        {
            time = time + longs[i];
            timebase[i] = time / timescale;
        }
        return timebase;
    }

    /// <summary>
    /// 64-bit version of Scale for value columns stored as longs.
    /// </summary>
    private double[] Scale(long[] values, double scale)
    {
        var ret = new double[values.Length];
        for (var i = 0; i < values.Length; i++)
        {
            ret[i] = values[i] / scale;
        }
        return ret;
    }

    /// <summary>
    /// Maps codes to signed values: even codes to zero or negatives and odd codes to positives, so
    /// 0, 1, 2, 3, 4 become 0, 1, -1, 2, -2. Codes with the sign bit set are shifted by adding
    /// int.MinValue.
    /// </summary>
    public static int DecodeZigZag(int value)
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
    /// Reads a chromatogram as time and value pairs. Version 2 uses the chunked or single-block
    /// layout of ReadArray with type byte 0xf4, each point being two floats, time first. Version 3
    /// expects BeginOfChromatogram, a block count, that many blocks each with its own encoding, and
    /// then EndOfChromatogram. The end kind is read even when there are no blocks.
    /// </summary>
    public ChromatogramPoint[] ReadChromatogram()
    {
        if (GetFormatVersion().Major == 2)
        {
            var ret_values_r2 = new List<ChromatogramPoint>();
            if (IsChunkedBlock(0xf4) == true)
            {
                var isEnd = false;
                while (isEnd == false)
                {
                    // As in ReadArray, the byte before each chunk header is skipped.
                    _readover = _readover + 1;
                    var tmp = ReadRawByte(false);
                    if ((tmp & 0xc0) == 0x80)
                    {
                        isEnd = (tmp & 0b00000100) == 0b00000100;
                        var count = compactDecoder18.DecodeInt32(ReadBytes(3, true), 6);

                        this.ConfirmBufferSize(count);

                        // count is a byte count, so the loop steps eight bytes per point.
                        // ConfirmBufferSize above has brought the whole chunk within reach of
                        // ReadBytes2.
                        for (var i = 0; i < count; i = i + 8)
                        {
                            var read_buff = ReadBytes2(8, true);

                            ret_values_r2.Add(
                                new ChromatogramPoint(
                                    BitConverter.ToSingle(read_buff, 0),
                                    BitConverter.ToSingle(read_buff, 4)
                                )
                            );
                        }
                    }
                    else
                    {
                        throw new HiveException($"未対応のデータ形式です。{GetAbsolutePosition()}");
                    }
                }
                return ret_values_r2.ToArray();
            }
            else
            {
                var count = compactDecoder18.DecodeInt32(ReadBytes(3, true), 6);

                this.ConfirmBufferSize(count);

                for (var i = 0; i < count; i = i + 8)
                {
                    var read_buff = ReadBytes2(8, true);
                    ret_values_r2.Add(
                        new ChromatogramPoint(
                            BitConverter.ToSingle(read_buff, 0),
                            BitConverter.ToSingle(read_buff, 4)
                        )
                    );
                }
                return ret_values_r2.ToArray();
            }
        }
        else if (GetFormatVersion().Major == 3)
        {
            // Version 3 wraps the blocks in begin and end data kinds; a mismatch throws
            // HiveException.
            this.ExpectDataKind(HiveBlockKind.BeginOfChromatogram);
            var uintChromatogramsCount = this.ReadUInt();
            ChromatogramPoint[] ret;
            if (uintChromatogramsCount == 0)
            {
                ret = new ChromatogramPoint[0];
            }
            else if (uintChromatogramsCount == 1)
            {
                ret = ReadChromatogramBlock();
            }
            else
            {
                ret = ReadChromatogramBlocks(uintChromatogramsCount);
            }
            this.ExpectDataKind(HiveBlockKind.EndOfChromatogram);
            return ret;
        }
        else
        {
            throw new HiveException($"未対応のバージョンです。{GetAbsolutePosition()}");
        }
    }

    /// <summary>
    /// Reads one block's data kind and decodes it. The block holds uncompressed float pairs,
    /// Zstandard-compressed float pairs, or one of the compact integer layouts of
    /// ReadEfficientChromatogram.
    /// </summary>
    private ChromatogramPoint[] ReadChromatogramBlock()
    {
        var dataType = ReadDataKind();
        ChromatogramPoint[] ret;
        if (dataType == HiveBlockKind.ChromatogramNoCompression)
        {
            this.ReadRawChromatogram(out float[] times, out float[] values);
            ret = new ChromatogramPoint[times.Length];

            for (var i = 0; i < times.Length; i++)
            {
                ret[i] = new ChromatogramPoint(times[i], values[i]);
            }
        }
        else if (dataType == HiveBlockKind.ChromatogramZstdCompression)
        {
            this.ReadCompressedChromatogram(out float[] times, out float[] values);
            ret = new ChromatogramPoint[times.Length];

            for (var i = 0; i < times.Length; i++)
            {
                ret[i] = new ChromatogramPoint(times[i], values[i]);
            }
        }
        else if (dataType == HiveBlockKind.ChromatogramZstdEfficientCompression)
        {
            this.ReadEfficientChromatogram(out double[] times, out double[] values);
            ret = new ChromatogramPoint[times.Length];

            for (var i = 0; i < times.Length; i++)
            {
                ret[i] = new ChromatogramPoint(times[i], values[i]);
            }
        }
        else
        {
            throw new HiveException($"未対応のデータ形式です。{GetAbsolutePosition()}");
        }
        return ret;
    }

    /// <summary>
    /// Reads every block first to learn the total count, then copies the blocks into one array in
    /// order. Example: blocks of 3 and 5 points give 8 points, with the second block starting at
    /// index 3.
    /// </summary>
    private ChromatogramPoint[] ReadChromatogramBlocks(uint chromatogramCount)
    {
        var list = new List<ChromatogramPoint[]>();
        var size = 0;
        for (int i = 0; i < chromatogramCount; i++)
        {
            var tmp = ReadChromatogramBlock();
            size = size + tmp.Length;
            list.Add(tmp);
        }
        var ret = new ChromatogramPoint[size];
        var pos = 0;
        for (int i = 0; i < chromatogramCount; i++)
        {
            Array.Copy(list[i], 0, ret, pos, list[i].Length);
            pos = pos + list[i].Length;
        }
        return ret;
    }

    /// <summary>
    /// Uncompressed block: an Int32 point count, then all times as floats, then all values as
    /// floats. The total of 8 bytes per point is checked before either array is allocated.
    /// </summary>
    private void ReadRawChromatogram(out float[] times, out float[] values)
    {
        var count = ReadInt32();
        EnsureReadable((long)count * 8);
        var byteCount = count * 4;
        times = new float[count];
        values = new float[count];
        ReadInto(times, byteCount);
        ReadInto(values, byteCount);
    }

    /// <summary>
    /// Decompresses into a pooled array and reads the ReadRawChromatogram layout from it. The array
    /// is returned to the pool on every path.
    /// </summary>
    private void ReadCompressedChromatogram(out float[] times, out float[] values)
    {
        var buff = this.ReadPooledDecompressed();
        try
        {
            // Five bytes is the smallest valid content, since an Int32 takes a header byte plus
            // four payload bytes.
            if (buff.Length < 5)
            {
                throw new HiveException("配列長に問題が発生しています。");
            }
            var pos = 0;
            if (this.TryReadInt32(buff, ref pos, out var count) == false)
            {
                throw new HiveException("型が一致しません(整数)。");
            }
            EnsureAvailable(buff, pos, (long)count * 8);
            var byteLength = count * 4;
            times = new float[count];
            values = new float[count];
            CopyFrom(buff, times, ref pos, byteLength);
            CopyFrom(buff, values, ref pos, byteLength);
        }
        finally
        {
            ArrayPool<byte>.Shared.Return(buff);
        }
    }

    /// <summary>
    /// Decodes a compact chromatogram whose first byte, read with TryReadUInt, picks one of ten
    /// layouts. Times are either floats or integer deltas that are summed and divided by a power of
    /// ten. Values are plain, divided or zig-zag-summed integers. Integer columns use the
    /// byte-plane layout of ReadTransposedInt32 or ReadTransposedInt64, and any other type number
    /// throws.
    /// </summary>
    private void ReadEfficientChromatogram(out double[] times, out double[] values)
    {
        var buff = this.ReadPooledDecompressed();
        try
        {
            if (buff.Length < 5)
            {
                throw new HiveException("配列長に問題が発生しています。");
            }
            var pointer = 0;
            if (TryReadUInt(buff, ref pointer, out uint innerType) == false)
            {
                throw new HiveException("未対応の型を発見しました(4)");
            }

            int count;
            ushort scale;
            uint timeDigits, areaDigits;
            switch (innerType)
            {
                // Type 0: a uint16 power of ten for the times, Int32 time deltas, and Int32 values
                // used as stored.
                case 0:
                    {
                        if (TryReadUInt16(buff, ref pointer, out scale) == false)
                        {
                            throw new HiveException("型が一致しません(スケール)。");
                        }
                        if (TryReadInt32(buff, ref pointer, out count) == false)
                        {
                            throw new HiveException("型が一致しません(データ数)。");
                        }
                        var resTime = ReadTransposedInt32(buff, ref pointer, count);
                        var resArea = ReadTransposedInt32(buff, ref pointer, count);
                        times = AccumulateAndScale(resTime, Math.Pow(10, scale));
                        values = Array.ConvertAll(resArea, p => (double)p);
                        return;
                    }
                // Type 1: as type 0, but the values are 64-bit.
                case 1:
                    {
                        if (TryReadUInt16(buff, ref pointer, out scale) == false)
                        {
                            throw new HiveException("型が一致しません(スケール)。");
                        }
                        if (TryReadInt32(buff, ref pointer, out count) == false)
                        {
                            throw new HiveException("型が一致しません(データ数)。");
                        }
                        var resTime = ReadTransposedInt32(buff, ref pointer, count);
                        var resArea = ReadTransposedInt64(buff, ref pointer, count);
                        times = AccumulateAndScale(resTime, Math.Pow(10, scale));
                        values = Array.ConvertAll(resArea, p => (double)p);
                        return;
                    }
                // Type 2: times stored directly as floats and Int32 values, with no scaling at
                // all.
                case 2:
                    {
                        if (TryReadInt32(buff, ref pointer, out count) == false)
                        {
                            throw new HiveException("型が一致しません(データ数)。");
                        }
                        var resTime = ReadSingles(buff, ref pointer, count);
                        var resArea = ReadTransposedInt32(buff, ref pointer, count);
                        times = Array.ConvertAll(resTime, p => (double)p);
                        values = Array.ConvertAll(resArea, p => (double)p);
                        return;
                    }
                // Type 3: float times and 64-bit values.
                case 3:
                    {
                        if (TryReadInt32(buff, ref pointer, out count) == false)
                        {
                            throw new HiveException("型が一致しません(データ数)。");
                        }
                        var resTime = ReadSingles(buff, ref pointer, count);
                        var resArea = ReadTransposedInt64(buff, ref pointer, count);
                        times = Array.ConvertAll(resTime, p => (double)p);
                        values = Array.ConvertAll(resArea, p => (double)p);
                        return;
                    }
                // Type 4: uint16 powers of ten for times and values, both Int32; values are
                // divided, not summed. Example: timeBase 2 and deltas 50, 50 give times 0.5 and
                // 1.0.
                case 4:
                    {
                        if (TryReadUInt16(buff, ref pointer, out ushort timeBase) == false)
                        {
                            throw new HiveException("型が一致しません(時間スケール)。");
                        }
                        if (TryReadUInt16(buff, ref pointer, out ushort areaBase) == false)
                        {
                            throw new HiveException("型が一致しません(強度スケール)。");
                        }
                        if (TryReadInt32(buff, ref pointer, out count) == false)
                        {
                            throw new HiveException("型が一致しません(データ数)。");
                        }
                        var resTime = ReadTransposedInt32(buff, ref pointer, count);
                        var resArea = ReadTransposedInt32(buff, ref pointer, count);
                        times = AccumulateAndScale(resTime, Math.Pow(10, timeBase));
                        values = Scale(resArea, Math.Pow(10, areaBase));
                        return;
                    }
                // Type 5: as type 4, but the two digit counts are one-byte integers read with
                // TryReadUInt.
                case 5:
                    {
                        if (TryReadUInt(buff, ref pointer, out timeDigits) == false)
                        {
                            throw new HiveException("型が一致しません(時間スケール)。");
                        }
                        if (TryReadUInt(buff, ref pointer, out areaDigits) == false)
                        {
                            throw new HiveException("型が一致しません(強度スケール)。");
                        }
                        if (TryReadInt32(buff, ref pointer, out count) == false)
                        {
                            throw new HiveException("型が一致しません(データ数)。");
                        }
                        var resTime = ReadTransposedInt32(buff, ref pointer, count);
                        var resArea = ReadTransposedInt32(buff, ref pointer, count);
                        times = AccumulateAndScale(resTime, Math.Pow(10, timeDigits));
                        values = Scale(resArea, Math.Pow(10, areaDigits));
                        return;
                    }
                // Type 6: one-byte digit counts, Int32 time deltas and 64-bit values.
                case 6:
                    {
                        if (TryReadUInt(buff, ref pointer, out timeDigits) == false)
                        {
                            throw new HiveException("型が一致しません(時間スケール 2)。");
                        }
                        if (TryReadUInt(buff, ref pointer, out areaDigits) == false)
                        {
                            throw new HiveException("型が一致しません(強度スケール 2)。");
                        }
                        if (TryReadInt32(buff, ref pointer, out count) == false)
                        {
                            throw new HiveException("型が一致しません(整数)。");
                        }
                        var resTime = ReadTransposedInt32(buff, ref pointer, count);
                        var resArea = ReadTransposedInt64(buff, ref pointer, count);
                        times = AccumulateAndScale(resTime, Math.Pow(10, timeDigits));
                        values = Scale(resArea, Math.Pow(10, areaDigits));
                        return;
                    }
                // Type 7: 64-bit time deltas and Int32 values.
                case 7:
                    {
                        if (TryReadUInt(buff, ref pointer, out timeDigits) == false)
                        {
                            throw new HiveException("型が一致しません(時間スケール 2)。");
                        }
                        if (TryReadUInt(buff, ref pointer, out areaDigits) == false)
                        {
                            throw new HiveException("型が一致しません(強度スケール 2)。");
                        }
                        if (TryReadInt32(buff, ref pointer, out count) == false)
                        {
                            throw new HiveException("型が一致しません(整数)。");
                        }
                        var resTime = ReadTransposedInt64(buff, ref pointer, count);
                        var resArea = ReadTransposedInt32(buff, ref pointer, count);
                        times = AccumulateAndScale(resTime, Math.Pow(10, timeDigits));
                        values = Scale(resArea, Math.Pow(10, areaDigits));
                        return;
                    }
                // Type 8: both columns 64-bit.
                case 8:
                    {
                        if (TryReadUInt(buff, ref pointer, out timeDigits) == false)
                        {
                            throw new HiveException("型が一致しません(時間スケール)。");
                        }
                        if (TryReadUInt(buff, ref pointer, out areaDigits) == false)
                        {
                            throw new HiveException("型が一致しません(強度スケール)。");
                        }
                        if (TryReadInt32(buff, ref pointer, out count) == false)
                        {
                            throw new HiveException("型が一致しません(データ数)。");
                        }
                        var resTime = ReadTransposedInt64(buff, ref pointer, count);
                        var resArea = ReadTransposedInt64(buff, ref pointer, count);
                        times = AccumulateAndScale(resTime, Math.Pow(10, timeDigits));
                        values = Scale(resArea, Math.Pow(10, areaDigits));
                        return;
                    }
                // Type 9: Int32 columns with values stored as zig-zag deltas, rebuilt by
                // AccumulateZigZagAndScale. Example: areaDigits 1 and codes 20, 1 decode to -10,
                // 1, sum to -10, -9 and give -1.0, -0.9.
                case 9:
                    {
                        if (TryReadUInt(buff, ref pointer, out timeDigits) == false)
                        {
                            throw new HiveException("型が一致しません(時間スケール)。");
                        }
                        if (TryReadUInt(buff, ref pointer, out areaDigits) == false)
                        {
                            throw new HiveException("型が一致しません(強度スケール)。");
                        }
                        if (TryReadInt32(buff, ref pointer, out count) == false)
                        {
                            throw new HiveException("型が一致しません(データ数)。");
                        }
                        var resTime = ReadTransposedInt32(buff, ref pointer, count);
                        var resArea = ReadTransposedInt32(buff, ref pointer, count);
                        times = AccumulateAndScale(resTime, Math.Pow(10, timeDigits));
                        values = AccumulateZigZagAndScale(resArea, Math.Pow(10, areaDigits));
                        return;
                    }
                default:
                    throw new HiveException($"未対応の格納記録タイプです。{innerType}");
            }
        }
        finally
        {
            ArrayPool<byte>.Shared.Return(buff);
        }
    }

    /// <summary>
    /// Reads a spectrum as m/z and intensity points with the same version split as
    /// ReadChromatogram. Version 2 uses float pairs under type byte 0xf4; version 3 has a block
    /// count between BeginOfSpectrum and EndOfSpectrum. With a block count of zero it returns an
    /// empty array before EndOfSpectrum is read, unlike ReadChromatogram.
    /// </summary>
    public SpectrumPoint[] ReadSpectrum()
    {
        if (GetFormatVersion().Major == 2)
        {
            var ret_values_r2 = new List<SpectrumPoint>();
            if (IsChunkedBlock(0xf4) == true)
            {
                var isEnd = false;
                while (isEnd == false)
                {
                    _readover = _readover + 1;

                    var tmp = ReadRawByte(false);
                    if ((tmp & 0xc0) == 0x80)
                    {
                        isEnd = (tmp & 0b00000100) == 0b00000100;

                        var count = compactDecoder18.DecodeInt32(ReadBytes(3, true), 6);
                        this.ConfirmBufferSize(count);
                        for (var i = 0; i < count; i = i + 8)
                        {
                            var readBuff = ReadBytes2(8, true);

                            ret_values_r2.Add(
                                new SpectrumPoint(
                                    BitConverter.ToSingle(readBuff, 0),
                                    BitConverter.ToSingle(readBuff, 4)
                                )
                            );
                        }
                    }
                    else
                    {
                        throw new HiveException($"未対応のバージョンです。{GetAbsolutePosition()}");
                    }
                }
                return ret_values_r2.ToArray();
            }
            else
            {
                var count = compactDecoder18.DecodeInt32(ReadBytes(3, true), 6);

                this.ConfirmBufferSize(count);

                for (var i = 0; i < count; i = i + 8)
                {
                    var readBuff = ReadBytes2(8, true);
                    ret_values_r2.Add(
                        new SpectrumPoint(
                            BitConverter.ToSingle(readBuff, 0),
                            BitConverter.ToSingle(readBuff, 4)
                        )
                    );
                }

                return ret_values_r2.ToArray();
            }
        }
        else if (GetFormatVersion().Major == 3)
        {
            this.ExpectDataKind(HiveBlockKind.BeginOfSpectrum);
            var uintSpectrumCount = this.ReadUInt();
            if (uintSpectrumCount == 0)
            {
                return new SpectrumPoint[0];
            }
            else if (uintSpectrumCount == 1)
            {
                var ret = ReadSpectrumBlock();
                this.ExpectDataKind(HiveBlockKind.EndOfSpectrum);
                return ret;
            }
            else
            {
                var ret = ReadSpectrumBlocks(uintSpectrumCount);
                this.ExpectDataKind(HiveBlockKind.EndOfSpectrum);
                return ret;
            }
        }
        else
        {
            throw new HiveException($"未対応のバージョンです。{GetAbsolutePosition()}");
        }
    }

    /// <summary>
    /// Tries to read a version-3 spectrum that is a single efficient block of type 4 without
    /// turning it into points. On success returnUint and version hold the two digit counts, its
    /// holds the raw Int32 intensities and ind the running sums of the index deltas. Other layouts
    /// and failures inside the block seek back to the start and return false; zero blocks return
    /// true with empty arrays.
    /// </summary>
    public bool TryReadSpectrumHeader(out uint returnUint, out uint version, out int[] ind, out int[] its)
    {
        ind = new int[0];
        its = new int[0];
        returnUint = 0U;
        version = 0U;

        // Starting position, used to roll back so the same data can be read again from its start.
        var before = this.GetAbsolutePosition();

        if (this.GetFormatVersion().Major == 3)
        {
            this.ExpectDataKind(HiveBlockKind.BeginOfSpectrum);
            var uintSpectrumCount = this.ReadUInt();
            if (uintSpectrumCount == 0)
            {
                return true;
            }
            else if (uintSpectrumCount == 1)
            {
                if (this.ReadDataKind() == HiveBlockKind.SpectrumZstdEfficientCompression)
                {
                    var buff = this.ReadPooledDecompressed();
                    try
                    {
                        if (buff == null || buff.Length < 5)
                        {
                            // Throwing here reaches the catch below, which turns any problem
                            // inside the block into a false result.
                            throw new Exception();
                        }
                        var pointer = 0;
                        if (this.TryReadUInt(buff, ref pointer, out uint aType) == false)
                        {
                            throw new HiveException("未対応の型を発見しました(5)");
                        }
                        if (aType == 4)
                        {
                            if (this.TryReadUInt(buff, ref pointer, out returnUint) == false)
                            {
                                throw new HiveException("未対応の型を発見しました(6)");
                            }
                            if (this.TryReadUInt(buff, ref pointer, out version) == false)
                            {
                                throw new HiveException("未対応の型を発見しました(7)");
                            }
                            if (this.TryReadInt32(buff, ref pointer, out int size) == false)
                            {
                                throw new HiveException("未対応の型を発見しました(9)");
                            }

                            var innerIndice = this.ReadTransposedInt32(buff, ref pointer, size);
                            its = this.ReadTransposedInt32(buff, ref pointer, size);

                            ind = new int[innerIndice.Length];
                            var count = 0;
                            // Checked arithmetic makes an int overflow throw, and the catch below
                            // turns that into a false result as well.
                            for (var i = 0; i < innerIndice.Length; i = checked(i + 1))
                            {
                                count = checked(count + innerIndice[i]);
                                ind[i] = count;
                            }
                        }
                        else
                        {
                            throw new Exception();
                        }
                    }
                    catch
                    {
                        this.Seek(before, 0);
                        return false;
                    }
                    finally
                    {
                        // The pooled block is returned on success and on failure alike.
                        ArrayPool<byte>.Shared.Return(buff!);
                    }
                    // On success the position is just past the block; EndOfSpectrum has not been
                    // read.
                    return true;
                }
                else
                {
                    this.Seek(before, 0);
                    return false;
                }
            }
            else
            {
                this.Seek(before, 0);
                return false;
            }
        }
        else
        {
            // Version 2 data has no such header; nothing is consumed.
            return false;
        }
    }

    /// <summary>
    /// Reads every block, then copies them into one array in order, as ReadChromatogramBlocks does.
    /// </summary>
    private SpectrumPoint[] ReadSpectrumBlocks(uint spectrumCount)
    {
        var list = new List<SpectrumPoint[]>();
        var size = 0;
        for (int i = 0; i < spectrumCount; i++)
        {
            var tmp = ReadSpectrumBlock();
            size = size + tmp.Length;
            list.Add(tmp);
        }
        var ret = new SpectrumPoint[size];
        var pos = 0;
        for (int i = 0; i < spectrumCount; i++)
        {
            Array.Copy(list[i], 0, ret, pos, list[i].Length);
            pos = pos + list[i].Length;
        }
        return ret;
    }

    /// <summary>
    /// Reads one block's data kind and passes it to the matching decoder. The quadratic and TOF
    /// kinds return index deltas plus coefficients, which are turned into m/z here; the other kinds
    /// return m/z directly.
    /// </summary>
    private SpectrumPoint[] ReadSpectrumBlock()
    {
        var dataType = ReadDataKind();
        SpectrumPoint[] ret;

        if (dataType == HiveBlockKind.SpectrumZstdCompression)
        {
            this.ReadCompressedSpectrum(out float[] mz, out float[] ints);
            ret = new SpectrumPoint[mz.Length];

            for (var i = 0; i < mz.Length; i++)
            {
                ret[i] = new SpectrumPoint(mz[i], ints[i]);
            }
        }
        else if (dataType == HiveBlockKind.SpectrumMzAndZstdCompression)
        {
            this.ReadQuadraticSpectrum(out int[] inds, out float[] ints, out var a, out var b, out var c);
            var ind = 0;
            ret = new SpectrumPoint[inds.Length];
            for (var i = 0; i < inds.Length; i++)
            {
                // Indices are stored as deltas. Example: a 0.001, b 0.1, c 50 and deltas 10, 10
                // give indices 10 and 20 and m/z 0.1 + 1 + 50 = 51.1 and 0.4 + 2 + 50 = 52.4.
                ind = ind + inds[i];
                var mz = a * ind * ind + b * ind + c;
                ret[i] = new SpectrumPoint(mz, (double)ints[i]);
            }
        }
        else if (dataType == HiveBlockKind.SpectrumNoCompression)
        {
            this.ReadRawSpectrum(out float[] mz, out float[] ints);
            ret = new SpectrumPoint[mz.Length];
            for (var i = 0; i < mz.Length; i++)
            {
                ret[i] = new SpectrumPoint(mz[i], ints[i]);
            }
        }
        else if (dataType == HiveBlockKind.SpectrumBySciexFormat)
        {
            this.ReadTofSpectrum(
                    out int[] inds,
                    out float[] ints,
                    out var a,
                    out var b,
                    out var c);

            var ind = 0;
            ret = new SpectrumPoint[inds.Length];

            for (var i = 0; i < inds.Length; i++)
            {
                ind = ind + inds[i];
                // Example: a 0.5, b 10 and c 1 at index 30 give (0.5 × (30 − 10))² = 100.
                var mz = ToTofMass((double)ind, a, b, c);
                ret[i] = new SpectrumPoint(mz, (double)ints[i]);
            }
        }
        else if (dataType == HiveBlockKind.SpectrumZstdCompressionWithDouble)
        {
            this.ReadCompressedDoubleSpectrum(out double[] mz, out double[] ints);
            ret = new SpectrumPoint[mz.Length];

            for (var i = 0; i < mz.Length; i++)
            {
                ret[i] = new SpectrumPoint(mz[i], ints[i]);
            }
        }
        else if (dataType == HiveBlockKind.SpectrumZstdEfficientCompression)
        {
            this.ReadEfficientSpectrum(out double[] mz, out double[] ints);
            ret = new SpectrumPoint[mz.Length];
            for (var i = 0; i < mz.Length; i++)
            {
                ret[i] = new SpectrumPoint(mz[i], ints[i]);
            }
        }
        else if (dataType == HiveBlockKind.SpectrumMzAndZstdEfficientCompression)
        {
            this.ReadEfficientQuadraticSpectrum(out double[] mz, out double[] ints);
            ret = new SpectrumPoint[mz.Length];
            for (var i = 0; i < mz.Length; i++)
            {
                ret[i] = new SpectrumPoint(mz[i], ints[i]);
            }
        }
        else if (dataType == HiveBlockKind.SpectrumBySciexFormatEfficientCompression)
        {
            this.ReadEfficientTofSpectrum(out double[] mz, out double[] ints);
            ret = new SpectrumPoint[mz.Length];
            for (var i = 0; i < mz.Length; i++)
            {
                ret[i] = new SpectrumPoint(mz[i], ints[i]);
            }
        }
        else if (dataType == HiveBlockKind.SpectrumByAgilentFormatEfficientCompression)
        {
            this.ReadEfficientPolynomialSpectrum(out double[] mz, out double[] ints);
            ret = new SpectrumPoint[mz.Length];
            for (var i = 0; i < mz.Length; i++)
            {
                ret[i] = new SpectrumPoint(mz[i], ints[i]);
            }
        }
        else
        {
            throw new HiveException($"未対応のバージョンです。{dataType},{GetAbsolutePosition()}");
        }
        return ret;
    }

    /// <summary>
    /// Reads a version-3 list of intensity-only blocks between BeginOfSpectrum and EndOfSpectrum.
    /// Each block is either a plain float list or a compact integer list. An empty list returns
    /// before EndOfSpectrum is read, as in ReadSpectrum, and version 2 throws.
    /// </summary>
    public double[] ReadIntensities()
    {
        if (GetFormatVersion().Major == 3)
        {
            this.ExpectDataKind(HiveBlockKind.BeginOfSpectrum);
            var uintSpectrumCount = this.ReadUInt();
            if (uintSpectrumCount == 0)
            {
                return new double[0];
            }
            else if (uintSpectrumCount == 1)
            {
                var ret = this.ReadIntensityBlock();
                this.ExpectDataKind(HiveBlockKind.EndOfSpectrum);
                return ret;
            }
            else
            {
                var ret = this.ReadIntensityBlocks(uintSpectrumCount);
                this.ExpectDataKind(HiveBlockKind.EndOfSpectrum);
                return ret;
            }
        }
        else
        {
            throw new HiveException($"未対応のバージョンです。{GetAbsolutePosition()}");
        }
    }

    /// <summary>
    /// Concatenates the intensity blocks in order after reading them all.
    /// </summary>
    private double[] ReadIntensityBlocks(uint spectrumCount)
    {
        var list = new List<double[]>();
        var size = 0;
        for (int i = 0; i < spectrumCount; i++)
        {
            var tmp = ReadIntensityBlock();
            size = size + tmp.Length;
            list.Add(tmp);
        }
        var ret = new double[size];
        var pos = 0;
        for (int i = 0; i < spectrumCount; i++)
        {
            Array.Copy(list[i], 0, ret, pos, list[i].Length);
            pos = pos + list[i].Length;
        }
        return ret;
    }

    /// <summary>
    /// Only the two intensity block kinds are accepted; a spectrum block kind here throws.
    /// </summary>
    private double[] ReadIntensityBlock()
    {
        var dataType = ReadDataKind();

        if (dataType == HiveBlockKind.DadIntensitiesInsteadOfSpectrum)
        {
            ReadRawIntensities(out var ret);
            return ret;
        }
        else if (dataType == HiveBlockKind.DadIntensitiesZstdEfficientCompression)
        {
            this.ReadEfficientIntensities(out var ret);
            return ret;
        }
        else
        {
            throw new HiveException($"未対応のバージョンです。{dataType},{GetAbsolutePosition()}");
        }
    }

    /// <summary>
    /// Pairs caller-supplied masses with the intensities read from the input. The result always has
    /// one point per mass: missing intensities become zero and extra ones are dropped. Example:
    /// three masses and two intensities give a third point with intensity 0.
    /// </summary>
    public SpectrumPoint[] ZipWithIntensities(float[] masses)
    {
        var ints = this.ReadIntensities();
        if (ints.Length == 0)
        {
            return masses.Select(p => new SpectrumPoint(p, 0f)).ToArray();
        }

        SpectrumPoint[] sps = new SpectrumPoint[masses.Length];
        for (var i = 0; i < masses.Length; i++)
        {
            if (ints.Length > i)
            {
                sps[i] = new SpectrumPoint((double)masses[i], ints[i]);
            }
            else
            {
                sps[i] = new SpectrumPoint(masses[i], 0f);
            }
        }
        return sps;
    }

    /// <summary>
    /// An Int32 byte length and Zstandard data. Inside is an Int32 point count, then all m/z
    /// floats, then all intensity floats. The decompressed array here is a new one, not pooled, so
    /// its length is exact.
    /// </summary>
    private void ReadCompressedSpectrum(out float[] mz, out float[] ints)
    {
        var size = ReadInt32();
        var buff_full = ReadBytes(size, true);
        var decompressed = GetDecompressor().Unwrap(buff_full, int.MaxValue).ToArray();
        // Five bytes is the smallest valid content, the Int32 count alone.
        if (decompressed.Length < 5)
        {
            throw new HiveException("データサイズが閾値を下回りました。");
        }

        var after = 0;
        if (TryReadInt32(decompressed, ref after, out var count) == false)
        {
            throw new HiveException("未対応の型を発見しました(9)");
        }

        EnsureAvailable(decompressed, after, (long)count * 8);
        var byteCount = count * 4;
        mz = new float[count];
        ints = new float[count];
        CopyFrom(decompressed, mz, ref after, byteCount);
        CopyFrom(decompressed, ints, ref after, byteCount);
    }

    /// <summary>
    /// Same as ReadCompressedSpectrum with doubles, so count times 16 bytes must follow the count.
    /// </summary>
    private void ReadCompressedDoubleSpectrum(out double[] mz, out double[] ints)
    {
        var size = ReadInt32();
        var buff_full = ReadBytes(size, true);
        var decompressed = GetDecompressor().Unwrap(buff_full, int.MaxValue).ToArray();
        if (decompressed.Length < 5)
        {
            throw new HiveException("データサイズが閾値を下回りました。");
        }

        var after = 0;
        if (TryReadInt32(decompressed, ref after, out var count) == false)
        {
            throw new HiveException("未対応の型を発見しました(9)");
        }

        EnsureAvailable(decompressed, after, (long)count * 16);
        var byteCount = count * 8;
        mz = new double[count];
        ints = new double[count];
        CopyFrom(decompressed, mz, ref after, byteCount);
        CopyFrom(decompressed, ints, ref after, byteCount);
    }

    /// <summary>
    /// Compressed layout of three doubles a, b and c, an Int32 count, Int32 index deltas and then
    /// float intensities. The 32-byte minimum is three 9-byte doubles plus the 5-byte count.
    /// </summary>
    private void ReadQuadraticSpectrum(out int[] inds, out float[] ints, out double a, out double b, out double c)
    {
        var size = ReadInt32();
        var buff_full = ReadBytes(size, true);
        var decompressed = GetDecompressor().Unwrap(buff_full, int.MaxValue).ToArray();

        if (decompressed.Length < 32)
        {
            throw new HiveException("データサイズが閾値を下回りました。");
        }

        var after = 0;
        if (TryReadDouble(decompressed, ref after, out a) == false)
        {
            throw new HiveException("関数の型情報を検出できません(D-1)。");
        }
        if (TryReadDouble(decompressed, ref after, out b) == false)
        {
            throw new HiveException("関数の型情報を検出できません(D-2)。");
        }
        if (TryReadDouble(decompressed, ref after, out c) == false)
        {
            throw new HiveException("関数の型情報を検出できません(D-3)。");
        }
        if (TryReadInt32(decompressed, ref after, out var size2) == false)
        {
            throw new HiveException("未対応の型を発見しました(9)");
        }

        EnsureAvailable(decompressed, after, (long)size2 * 8);
        var intensityBytes = size2 * 4;
        var intBytes = size2 * 4;
        inds = new int[size2];
        ints = new float[size2];
        CopyFrom(decompressed, inds, ref after, intBytes);
        CopyFrom(decompressed, ints, ref after, intensityBytes);
    }

    /// <summary>
    /// Uncompressed layout read directly from the input: an Int32 count, the m/z floats, then the
    /// intensity floats. Both columns are brought into the window together before copying.
    /// </summary>
    private void ReadRawSpectrum(out float[] mz, out float[] ints)
    {
        var spectrumCount = this.ReadInt32();
        this.EnsureReadable((long)spectrumCount * 8);
        var byteCount = spectrumCount * 4;
        mz = new float[spectrumCount];
        ints = new float[spectrumCount];

        this.ConfirmBufferSize(byteCount * 2);
        this.ReadInto(mz, byteCount);
        this.ReadInto(ints, byteCount);
    }

    /// <summary>
    /// Same layout and checks as ReadQuadraticSpectrum; only the formula that ReadSpectrumBlock
    /// applies to the indices differs.
    /// </summary>
    private void ReadTofSpectrum(
        out int[] inds,
        out float[] ints,
        out double a,
        out double b,
        out double c
        )
    {
        var size = this.ReadInt32();
        var buff_full = this.ReadBytes(size, true);
        var decompressed = GetDecompressor().Unwrap(buff_full, int.MaxValue).ToArray();

        if (decompressed.Length < 32)
        {
            throw new HiveException("データサイズが閾値を下回りました。");
        }

        var after = 0;
        if (TryReadDouble(decompressed, ref after, out a) == false)
        {
            throw new HiveException("関数の型情報を検出できません(D-1)。");
        }
        if (TryReadDouble(decompressed, ref after, out b) == false)
        {
            throw new HiveException("関数の型情報を検出できません(D-2)。");
        }
        if (TryReadDouble(decompressed, ref after, out c) == false)
        {
            throw new HiveException("関数の型情報を検出できません(D-3)。");
        }
        if (TryReadInt32(decompressed, ref after, out var size2) == false)
        {
            throw new HiveException("未対応の型を発見しました(9)");
        }

        EnsureAvailable(decompressed, after, (long)size2 * 8);
        var intensityBytes = size2 * 4;
        var intBytes = size2 * 4;
        inds = new int[size2];
        ints = new float[size2];
        CopyFrom(decompressed, inds, ref after, intBytes);
        CopyFrom(decompressed, ints, ref after, intensityBytes);
    }

    /// <summary>
    /// Reads a pooled decompressed block holding an Int32 count and that many floats, widened to
    /// double.
    /// </summary>
    private void ReadRawIntensities(out double[] ints)
    {
        var buff = this.ReadPooledDecompressed();
        try
        {
            if (buff.Length < 5)
            {
                throw new HiveException("データサイズが閾値を下回りました。");
            }
            var pos = 0;

            if (this.TryReadInt32(buff, ref pos, out var count) == false)
            {
                throw new HiveException("未対応の型を発見しました(9)");
            }
            var byteLength = count * 4;
            // Checks that the floats fit in the buffer before reading them, in addition to the
            // check inside ReadSingles.
            if (buff.Length < pos + byteLength)
            {
                throw new HiveException("データサイズが閾値を下回りました。");
            }
            var ret = this.ReadSingles(buff, ref pos, count);
            ints = Array.ConvertAll(ret, p => (double)p);
        }
        finally
        {
            ArrayPool<byte>.Shared.Return(buff);
        }
    }

    /// <summary>
    /// Decodes a compact spectrum with a type number from 0 to 7. Types 0 and 1 take a uint16 power
    /// of ten for the m/z deltas and leave intensities unscaled. Types 2 and 3 store m/z as floats.
    /// Types 4 to 7 take one-byte digit counts for both columns. Odd types widen intensities to 64
    /// bits, and 6 and 7 widen m/z deltas. Example, type 4: mzDigits 4 and deltas 1000000, 5 give
    /// m/z 100.0 and 100.0005.
    /// </summary>
    private void ReadEfficientSpectrum(out double[] mz, out double[] ints)
    {
        var buff = this.ReadPooledDecompressed();
        try
        {
            if (buff == null || buff.Length < 5)
            {
                throw new HiveException("データサイズが閾値を下回りました。");
            }

            var after = 0;
            if (TryReadUInt(buff, ref after, out uint type) == false)
            {
                throw new HiveException("未対応の型を発見しました(5)");
            }

            int size2;
            ushort pow;
            uint mzDigits, intensityDigits;
            switch (type)
            {
                // Type 0: uint16 power, Int32 m/z deltas and Int32 intensities used as stored.
                case 0:
                    {
                        if (TryReadUInt16(buff, ref after, out pow) == false)
                        {
                            throw new HiveException("型が一致しません(物理変換サイズ 1)。");
                        }
                        if (TryReadInt32(buff, ref after, out size2) == false)
                        {
                            throw new HiveException("未対応の型を発見しました(9)");
                        }
                        var inds = ReadTransposedInt32(buff, ref after, size2);
                        var values = ReadTransposedInt32(buff, ref after, size2);
                        mz = AccumulateAndScale(inds, Math.Pow(10, pow));
                        ints = Array.ConvertAll(values, p => (double)p);
                        return;
                    }
                case 1:
                    {
                        if (TryReadUInt16(buff, ref after, out pow) == false)
                        {
                            throw new HiveException("型が一致しません(物理変換サイズ 1)。");
                        }
                        if (TryReadInt32(buff, ref after, out size2) == false)
                        {
                            throw new HiveException("未対応の型を発見しました(9)");
                        }
                        var inds = ReadTransposedInt32(buff, ref after, size2);
                        var values = ReadTransposedInt64(buff, ref after, size2);
                        mz = AccumulateAndScale(inds, Math.Pow(10, pow));
                        ints = Array.ConvertAll(values, p => (double)p);
                        return;
                    }
                // Types 2 and 3: m/z floats are used as stored, so no power of ten is read.
                case 2:
                    {
                        if (TryReadInt32(buff, ref after, out size2) == false)
                        {
                            throw new HiveException("未対応の型を発見しました(9)");
                        }
                        var masses = ReadSingles(buff, ref after, size2);
                        var values = ReadTransposedInt32(buff, ref after, size2);
                        mz = Array.ConvertAll(masses, p => (double)p);
                        ints = Array.ConvertAll(values, p => (double)p);
                        return;
                    }
                case 3:
                    {
                        if (TryReadInt32(buff, ref after, out size2) == false)
                        {
                            throw new HiveException("未対応の型を発見しました(9)");
                        }
                        var masses = ReadSingles(buff, ref after, size2);
                        var values = ReadTransposedInt64(buff, ref after, size2);
                        mz = Array.ConvertAll(masses, p => (double)p);
                        ints = Array.ConvertAll(values, p => (double)p);
                        return;
                    }
                // Type 4: both digit counts, Int32 m/z deltas and Int32 intensities divided by
                // 10^intensityDigits.
                case 4:
                    {
                        if (TryReadUInt(buff, ref after, out mzDigits) == false)
                        {
                            throw new HiveException("未対応の型を発見しました(6)");
                        }
                        if (TryReadUInt(buff, ref after, out intensityDigits) == false)
                        {
                            throw new HiveException("未対応の型を発見しました(7)");
                        }
                        if (TryReadInt32(buff, ref after, out size2) == false)
                        {
                            throw new HiveException("未対応の型を発見しました(9)");
                        }
                        var inds = ReadTransposedInt32(buff, ref after, size2);
                        var values = ReadTransposedInt32(buff, ref after, size2);
                        mz = AccumulateAndScale(inds, Math.Pow(10, mzDigits));
                        ints = Scale(values, Math.Pow(10, intensityDigits));
                        return;
                    }
                case 5:
                    {
                        if (TryReadUInt(buff, ref after, out mzDigits) == false)
                        {
                            throw new HiveException("未対応の型を発見しました(6)");
                        }
                        if (TryReadUInt(buff, ref after, out intensityDigits) == false)
                        {
                            throw new HiveException("未対応の型を発見しました(7)");
                        }
                        if (TryReadInt32(buff, ref after, out size2) == false)
                        {
                            throw new HiveException("未対応の型を発見しました(9)");
                        }
                        var inds = ReadTransposedInt32(buff, ref after, size2);
                        var values = ReadTransposedInt64(buff, ref after, size2);
                        mz = AccumulateAndScale(inds, Math.Pow(10, mzDigits));
                        ints = Scale(values, Math.Pow(10, intensityDigits));
                        return;
                    }
                // Type 6: 64-bit m/z deltas with Int32 intensities; type 7 widens both.
                case 6:
                    {
                        if (TryReadUInt(buff, ref after, out mzDigits) == false)
                        {
                            throw new HiveException("未対応の型を発見しました(6)");
                        }
                        if (TryReadUInt(buff, ref after, out intensityDigits) == false)
                        {
                            throw new HiveException("未対応の型を発見しました(7)");
                        }
                        if (TryReadInt32(buff, ref after, out size2) == false)
                        {
                            throw new HiveException("未対応の型を発見しました(9)");
                        }
                        var inds = ReadTransposedInt64(buff, ref after, size2);
                        var values = ReadTransposedInt32(buff, ref after, size2);
                        mz = AccumulateAndScale(inds, Math.Pow(10, mzDigits));
                        ints = Scale(values, Math.Pow(10, intensityDigits));
                        return;
                    }
                case 7:
                    {
                        if (TryReadUInt(buff, ref after, out mzDigits) == false)
                        {
                            throw new HiveException("未対応の型を発見しました(6)");
                        }
                        if (TryReadUInt(buff, ref after, out intensityDigits) == false)
                        {
                            throw new HiveException("未対応の型を発見しました(7)");
                        }
                        if (TryReadInt32(buff, ref after, out size2) == false)
                        {
                            throw new HiveException("未対応の型を発見しました(9)");
                        }
                        var inds = ReadTransposedInt64(buff, ref after, size2);
                        var values = ReadTransposedInt64(buff, ref after, size2);
                        mz = AccumulateAndScale(inds, Math.Pow(10, mzDigits));
                        ints = Scale(values, Math.Pow(10, intensityDigits));
                        return;
                    }
                default:
                    throw new HiveException($"型が一致しません(dataType{type})。");
            }
        }
        finally
        {
            ArrayPool<byte>.Shared.Return(buff);
        }
    }

    /// <summary>
    /// Compact form of the quadratic layout. Types 0 and 1 keep Int32 or Int64 intensities as
    /// stored. Types 2 and 3 first read a one-byte power of ten and divide the intensities by it.
    /// Then come the doubles a, b2 and c, an Int32 count, the index deltas and the intensities. m/z
    /// is a·n² + b2·n + c, where n is the running sum of the deltas.
    /// </summary>
    private void ReadEfficientQuadraticSpectrum(out double[] mz, out double[] ints)
    {
        var buff = this.ReadPooledDecompressed();
        try
        {
            if (buff.Length < 32)
            {
                throw new HiveException("データサイズが閾値を下回りました。");
            }

            var after = 0;
            if (TryReadUInt(buff, ref after, out var type) == false)
            {
                throw new HiveException("未対応の型を発見しました(5)");
            }

            // b is the intensity divisor, not the linear coefficient, which is b2. It stays 1 for
            // types 0 and 1.
            double b = 1;
            if (type > 1 && type < 4)
            {
                if (TryReadUInt(buff, ref after, out var pow) == false)
                {
                    throw new HiveException("未対応の型を発見しました(7)");
                }

                b = Math.Pow(10, pow);
            }

            if (TryReadDouble(buff, ref after, out var a) == false)
            {
                throw new HiveException("関数の型情報を検出できません(D-1)。");
            }
            if (TryReadDouble(buff, ref after, out var b2) == false)
            {
                throw new HiveException("関数の型情報を検出できません(D-2)。");
            }
            if (TryReadDouble(buff, ref after, out var c) == false)
            {
                throw new HiveException("関数の型情報を検出できません(D-3)。");
            }
            if (TryReadInt32(buff, ref after, out var size2) == false)
            {
                throw new HiveException("未対応の型を発見しました(9)");
            }
            // Checks room for the index deltas and 32-bit intensities; the 64-bit reader checks
            // its larger size itself.
            if (buff.Length < after + size2 * 4 * 2)
            {
                throw new HiveException("データサイズが閾値を下回りました。");
            }

            var inds = ReadTransposedInt32(buff, ref after, size2);

            switch (type)
            {
                // The intensity width and scaling follow the type number read at the start.
                case 0:
                    var ints32 = ReadTransposedInt32(buff, ref after, size2);
                    ints = Array.ConvertAll(ints32, p => (double)p);
                    break;
                case 1:
                    var ints64 = ReadTransposedInt64(buff, ref after, size2);
                    ints = Array.ConvertAll(ints64, p => (double)p);
                    break;
                case 2:
                    var scaled32 = ReadTransposedInt32(buff, ref after, size2);
                    ints = Scale(scaled32, b);
                    break;
                case 3:
                    var scaled64 = ReadTransposedInt64(buff, ref after, size2);
                    ints = Scale(scaled64, b);
                    break;
                default:
                    throw new HiveException($"型が一致しません(dataType{type})。");
            }

            int count = 0;
            mz = new double[size2];
            for (var i = 0; i < inds.Length; i++)
            {
                count = count + inds[i];
                mz[i] = a * count * count + b2 * count + c;
            }
        }
        finally
        {
            ArrayPool<byte>.Shared.Return(buff);
        }
    }

    /// <summary>
    /// Compact form of the TOF layout with types 0 to 7. Types 4 to 7 read a one-byte power of ten
    /// that divides the intensities. Even types store Int32 intensities and odd types Int64. Types
    /// 0, 1, 4 and 5 also carry a total length and a width and go through InsertZeroPoints; types
    /// 2, 3, 6 and 7 are used as stored. m/z comes from ToTofMass on the running index.
    /// </summary>
    private void ReadEfficientTofSpectrum(out double[] mz, out double[] ints)
    {
        var buff = this.ReadPooledDecompressed();
        try
        {
            if (buff.Length < 32)
            {
                throw new HiveException("未対応の型を発見しました(5)");
            }

            var after = 0;
            if (TryReadUInt(buff, ref after, out var type) == false)
            {
                throw new HiveException("型が一致しません(型識別)。");
            }

            double b = 1;
            if (type > 3 && type < 8)
            {
                if (TryReadUInt(buff, ref after, out var pow) == false)
                {
                    throw new HiveException("型が一致しません(物理変換サイズ 1)。");
                }
                b = Math.Pow(10, pow);
            }

            if (TryReadDouble(buff, ref after, out var coefA) == false)
            {
                throw new HiveException("関数の型情報を検出できません(D-1)。");
            }
            if (TryReadDouble(buff, ref after, out var coefB) == false)
            {
                throw new HiveException("関数の型情報を検出できません(D-2)。");
            }
            if (TryReadDouble(buff, ref after, out var coefC) == false)
            {
                throw new HiveException("関数の型情報を検出できません(D-3)。");
            }

            int size2, total, width;
            int[] inds;
            switch (type)
            {
                case 0:
                    {
                        if (TryReadInt32(buff, ref after, out size2) == false)
                        {
                            throw new HiveException("未対応の型を発見しました(9)");
                        }
                        if (TryReadInt32(buff, ref after, out total) == false)
                        {
                            throw new HiveException("未対応の型を発見しました(9)");
                        }
                        if (TryReadInt32(buff, ref after, out width) == false)
                        {
                            throw new HiveException("未対応の型を発見しました(9)");
                        }
                        var intervals = ReadTransposedInt32(buff, ref after, size2);
                        var values = ReadTransposedInt32(buff, ref after, size2);
                        // Example: width 2, intervals 10, 1, 7 and values 5, 6, 7 become intervals
                        // 8, 2, 1, 2, 3, 2, 2 with values 0, 5, 6, 0, 0, 7, 0, so total must be 7
                        // here.
                        this.InsertZeroPoints(width, total, intervals, values, out inds, out int[] filled);
                        mz = ToTofMass(inds, coefA, coefB, coefC);
                        ints = Array.ConvertAll(filled, p => (double)p);
                        return;
                    }
                case 1:
                    {
                        if (TryReadInt32(buff, ref after, out size2) == false)
                        {
                            throw new HiveException("未対応の型を発見しました(9)");
                        }
                        if (TryReadInt32(buff, ref after, out total) == false)
                        {
                            throw new HiveException("未対応の型を発見しました(9)");
                        }
                        if (TryReadInt32(buff, ref after, out width) == false)
                        {
                            throw new HiveException("未対応の型を発見しました(9)");
                        }
                        var intervals = ReadTransposedInt32(buff, ref after, size2);
                        var values = ReadTransposedInt64(buff, ref after, size2);
                        this.InsertZeroPoints(width, total, intervals, values, out inds, out long[] filled);
                        mz = ToTofMass(inds, coefA, coefB, coefC);
                        ints = Array.ConvertAll(filled, p => (double)p);
                        return;
                    }
                case 2:
                    {
                        if (TryReadInt32(buff, ref after, out size2) == false)
                        {
                            throw new HiveException("未対応の型を発見しました(9)");
                        }
                        // Types 2 and 3 store an interval for every point, so no zero points are
                        // inserted.
                        inds = ReadTransposedInt32(buff, ref after, size2);
                        var values = ReadTransposedInt32(buff, ref after, size2);
                        mz = ToTofMass(inds, coefA, coefB, coefC);
                        ints = Array.ConvertAll(values, p => (double)p);
                        return;
                    }
                case 3:
                    {
                        if (TryReadInt32(buff, ref after, out size2) == false)
                        {
                            throw new HiveException("未対応の型を発見しました(9)");
                        }
                        inds = ReadTransposedInt32(buff, ref after, size2);
                        var values = ReadTransposedInt64(buff, ref after, size2);
                        mz = ToTofMass(inds, coefA, coefB, coefC);
                        ints = Array.ConvertAll(values, p => (double)p);
                        return;
                    }
                case 4:
                    {
                        if (TryReadInt32(buff, ref after, out size2) == false)
                        {
                            throw new HiveException("未対応の型を発見しました(9)");
                        }
                        if (TryReadInt32(buff, ref after, out total) == false)
                        {
                            throw new HiveException("未対応の型を発見しました(9)");
                        }
                        if (TryReadInt32(buff, ref after, out width) == false)
                        {
                            throw new HiveException("未対応の型を発見しました(9)");
                        }
                        var intervals = ReadTransposedInt32(buff, ref after, size2);
                        var values = ReadTransposedInt32(buff, ref after, size2);
                        this.InsertZeroPoints(width, total, intervals, values, out inds, out int[] filled);
                        mz = ToTofMass(inds, coefA, coefB, coefC);
                        // Same expansion as type 0, then the intensities are divided by the power
                        // of ten read above.
                        ints = Scale(filled, b);
                        return;
                    }
                case 5:
                    {
                        if (TryReadInt32(buff, ref after, out size2) == false)
                        {
                            throw new HiveException("未対応の型を発見しました(9)");
                        }
                        if (TryReadInt32(buff, ref after, out total) == false)
                        {
                            throw new HiveException("未対応の型を発見しました(9)");
                        }
                        if (TryReadInt32(buff, ref after, out width) == false)
                        {
                            throw new HiveException("未対応の型を発見しました(9)");
                        }
                        var intervals = ReadTransposedInt32(buff, ref after, size2);
                        var values = ReadTransposedInt64(buff, ref after, size2);
                        this.InsertZeroPoints(width, total, intervals, values, out inds, out long[] filled);
                        mz = ToTofMass(inds, coefA, coefB, coefC);
                        ints = Scale(filled, b);
                        return;
                    }
                case 6:
                    {
                        if (TryReadInt32(buff, ref after, out size2) == false)
                        {
                            throw new HiveException("未対応の型を発見しました(9)");
                        }
                        inds = ReadTransposedInt32(buff, ref after, size2);
                        var values = ReadTransposedInt32(buff, ref after, size2);
                        mz = ToTofMass(inds, coefA, coefB, coefC);
                        ints = Scale(values, b);
                        return;
                    }
                case 7:
                    {
                        if (TryReadInt32(buff, ref after, out size2) == false)
                        {
                            throw new HiveException("未対応の型を発見しました(9)");
                        }
                        inds = ReadTransposedInt32(buff, ref after, size2);
                        var values = ReadTransposedInt64(buff, ref after, size2);
                        mz = ToTofMass(inds, coefA, coefB, coefC);
                        ints = Scale(values, b);
                        return;
                    }
                default:
                    throw new HiveException($"型が一致しません(dataType{type})。");
            }
        }
        finally
        {
            ArrayPool<byte>.Shared.Return(buff);
        }
    }

    /// <summary>
    /// Decodes a compact spectrum whose m/z is computed from a time axis. After the type come digit
    /// counts for time and intensity, a start position, a step and a count. Then come ten raw
    /// doubles of coefficients (80 bytes with no headers), the Int32 index values, and the
    /// intensities, Int32 for type 0 and Int64 for type 1.
    /// </summary>
    private void ReadEfficientPolynomialSpectrum(out double[] mz, out double[] ints)
    {
        var buff = this.ReadPooledDecompressed();
        try
        {
            if (buff.Length < 32)
            {
                throw new HiveException("未対応の型を発見しました(5)");
            }

            var after = 0;
            if (TryReadUInt(buff, ref after, out var type) == false)
            {
                throw new HiveException("未対応の型を発見しました(5)");
            }

            TryReadUInt(buff, ref after, out var timeDigits);
            TryReadUInt(buff, ref after, out var intensityDigits);
            TryReadInt32(buff, ref after, out var start);
            TryReadInt32(buff, ref after, out var step);
            TryReadInt32(buff, ref after, out var count);

            var timeScale = Math.Pow(10, timeDigits);
            var intensityScale = Math.Pow(10, intensityDigits);
            long position = start;

            var coefficients = new double[10];
            // The coefficients are copied in machine byte order and are not preceded by type
            // bytes, unlike the other doubles in these layouts.
            Buffer.BlockCopy(buff, after, coefficients, 0, 80);
            after = after + 80;

            var inds = ReadTransposedInt32(buff, ref after, count);
            mz = new double[count];
            for (var i = 0; i < count; i++)
            {
                // The first index value is not used: the position starts at start, and each later
                // point adds step times its index value. Example: start 1000, step 2 and index
                // values x, 5, 3 give positions 1000, 1010 and 1016.
                position = position + (i == 0 ? 0 : step * inds[i]);
                var time = position / timeScale;
                // The squared term uses the time before clamping; only the correction below uses
                // the time clamped to coefficients[8] through coefficients[9].
                var root = coefficients[0] * (time - coefficients[1]);
                root = root * root;
                if (time < coefficients[8])
                {
                    time = coefficients[8];
                }
                if (time > coefficients[9])
                {
                    time = coefficients[9];
                }
                var correction = 0d;
                // Nested multiplication that yields an odd polynomial: c2·t + c3·t³ + c4·t⁵ +
                // c5·t⁷ + c6·t⁹ + c7·t¹¹, where cK is coefficients[K]. Example: only
                // coefficients[2] = 0.5 with t = 4 gives a correction of 2.
                for (var k = 7; k >= 2; k--)
                {
                    correction = correction * time + coefficients[k];
                    correction = correction * time;
                }
                // Example: coefficients[0] 1, coefficients[1] 0, time 10 and no correction give (1
                // × 10)² = 100.
                mz[i] = root - correction;
            }

            // Intensities follow the index values in the buffer and are always divided by
            // 10^intensityDigits.
            switch (type)
            {
                case 0:
                    var ints32 = ReadTransposedInt32(buff, ref after, count);
                    ints = Scale(ints32, intensityScale);
                    return;
                case 1:
                    var ints64 = ReadTransposedInt64(buff, ref after, count);
                    ints = Scale(ints64, intensityScale);
                    return;
                default:
                    throw new HiveException($"型が一致しません(dataType{type})。");
            }
        }
        finally
        {
            ArrayPool<byte>.Shared.Return(buff);
        }
    }

    /// <summary>
    /// Intensity-only form of the compact layouts. Types 0 and 1 give Int32 or Int64 values as
    /// stored; types 2 and 3 first read a one-byte power of ten and divide by it. The Int32 count
    /// follows the optional power.
    /// </summary>
    private void ReadEfficientIntensities(out double[] ints)
    {
        var buff = this.ReadPooledDecompressed();
        try
        {
            if (buff.Length < 5)
            {
                throw new HiveException("データサイズが閾値を下回りました。");
            }

            var pointer = 0;
            if (TryReadUInt(buff, ref pointer, out var type) == false)
            {
                throw new HiveException("型が一致しません(型識別)。");
            }

            double b = 1;
            if (type > 1 && type < 4)
            {
                if (TryReadUInt(buff, ref pointer, out var pow) == false)
                {
                    throw new HiveException("未対応の型を発見しました(7)");
                }
                b = Math.Pow(10, pow);
            }

            if (TryReadInt32(buff, ref pointer, out var count) == false)
            {
                throw new HiveException("未対応の型を発見しました(9)");
            }

            switch (type)
            {
                case 0:
                    var ints32 = ReadTransposedInt32(buff, ref pointer, count);
                    ints = Array.ConvertAll(ints32, p => (double)p);
                    return;
                case 1:
                    var ints64 = ReadTransposedInt64(buff, ref pointer, count);
                    ints = Array.ConvertAll(ints64, p => (double)p);
                    return;
                case 2:
                    var scaled32 = ReadTransposedInt32(buff, ref pointer, count);
                    ints = Scale(scaled32, b);
                    return;
                case 3:
                    var scaled64 = ReadTransposedInt64(buff, ref pointer, count);
                    ints = Scale(scaled64, b);
                    return;
                default:
                    throw new HiveException($"型が一致しません(dataType{type})。");
            }
        }
        finally
        {
            ArrayPool<byte>.Shared.Return(buff);
        }
    }

    /// <summary>
    /// Rebuilds a profile from stored peaks by adding zero points width away from each peak. The
    /// first interval is cut by width and starts with a zero point. Any later interval larger than
    /// width becomes width, interval minus twice width and width, with zeros on the first two. A
    /// final zero point width after the last peak closes the list. length sizes the output; extra
    /// entries keep interval 0 and the default value.
    /// </summary>
    private void InsertZeroPoints<T>(int width, int length, int[] intervals, T[] values, out int[] newIntervals, out T[] newValues)
    {
        if (length < 0 || length > (long)intervals.Length * 3)
        {
            throw new HiveException("配列長に問題が発生しています。");
        }
        newIntervals = new int[length];
        newValues = new T[length];
        newIntervals[0] = intervals[0] - width;
        newValues[0] = default!;
        newIntervals[1] = width;
        newValues[1] = values[0];
        var index = 2;
        for (var i = 1; i < intervals.Length; i++)
        {
            if (intervals[i] > width)
            {
                newIntervals[index] = width;
                newValues[index] = default!;
                index++;
                newIntervals[index] = intervals[i] - width * 2;
                newValues[index] = default!;
                index++;
                newIntervals[index] = width;
                newValues[index] = values[i];
                index++;
            }
            else
            {
                newIntervals[index] = intervals[i];
                newValues[index] = values[i];
                index++;
            }
        }
        newIntervals[index] = width;
        newValues[index] = default!;
    }

    /// <summary>
    /// Adds the interval deltas into an index x and returns (a·(x·c − b))² for each. Example: a
    /// 0.5, b 10, c 1 and deltas 25, 5 give x values 25 and 30 and m/z 56.25 and 100.
    /// </summary>
    private double[] ToTofMass(int[] intervals, double a, double b, double c)
    {
        var x = 0;
        var ret = new double[intervals.Length];
        for (var i = 0; i < intervals.Length; i++)
        {
            x = x + intervals[i];
            var root = a * (x * c - b);
            ret[i] = root * root;
        }
        return ret;
    }

    /// <summary>
    /// Same formula for a single index that the caller has already accumulated.
    /// </summary>
    private double ToTofMass(double x, double a, double b, double c)
    {
        var root = a * (x * c - b);
        return root * root;
    }

    /// <summary>
    /// Offers one point to each range and returns true once every range is finished. A range with
    /// its centroided flag set counts as finished; a point below the minimum is ignored; a point
    /// above the maximum sets the flag and finishes the range; any other point is added. Points fed
    /// in rising m/z keep a range open until all its points arrive. Example: range 100 to 200 takes
    /// a point at 150, and a point at 201 closes it.
    /// </summary>
    private bool AddPointToRanges(IReadOnlyList<ChromatogramData> ranges, float mz, float intensity)
    {
        var done = 0;
        foreach (var range in ranges)
        {
            if (range.GetIsCentroided())
            {
                done++;
            }
            else if (!(range.GetMzRange().Min > mz))
            {
                if (range.GetMzRange().Max < mz)
                {
                    range.SetIsCentroided(true);
                    done++;
                }
                else
                {
                    range.GetSpectrumPoints().Add(new SpectrumPoint(mz, intensity));
                }
            }
        }
        return done == ranges.Count;
    }

    /// <summary>
    /// Double-precision version of the float overload above, with the same rules.
    /// </summary>
    private bool AddPointToRanges(IReadOnlyList<ChromatogramData> ranges, double mz, double intensity)
    {
        var done = 0;
        foreach (var range in ranges)
        {
            if (range.GetIsCentroided())
            {
                done++;
            }
            else if (!(range.GetMzRange().Min > mz))
            {
                if (range.GetMzRange().Max < mz)
                {
                    range.SetIsCentroided(true);
                    done++;
                }
                else
                {
                    range.GetSpectrumPoints().Add(new SpectrumPoint(mz, intensity));
                }
            }
        }
        return done == ranges.Count;
    }

    /// <summary>
    /// Runs only once, since later calls stop at _disposedValue. It disposes the stream only when
    /// this reader opened it, then returns _all to the pool unless _all is a decompressed block.
    /// </summary>
    protected void ReleaseResources(bool disposing)
    {
        if (_disposedValue)
        {
            return;
        }

        if (_ownsStream)
        {
            _stream?.Dispose();
        }

        ReturnBuffer();

        _disposedValue = true;
    }

    /// <summary>
    /// Releases resources now and suppresses the finalizer, which would otherwise run the same
    /// release.
    /// </summary>
    public void Dispose()
    {
        ReleaseResources(disposing: true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Fallback for readers that were never disposed; it goes through the same release path.
    /// </summary>
    ~DataReader()
    {
        ReleaseResources(disposing: false);
    }
}
