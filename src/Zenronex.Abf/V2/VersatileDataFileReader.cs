/*
 * Reads a file through two buffers used in turn: one holds the block being parsed, the other takes
 * the next read. startPrefetchRead reads the first block at construction. ManageBufferAndPrefetch
 * then either hands back the parsing buffer, offset to the current position while that position
 * lies in the last read range, or reads the next block and swaps the buffers.
 * lastReadStartPosition and lastReadEndPosition mark the file range of the last read and tie
 * stream positions to buffer indexes. VdpReader takes structure symbols from a pack and holds one
 * symbol back for look-ahead.
 */
namespace Zenronex.Abf.V2
{
    using System;
    using System.IO;
    using System.Diagnostics;

    public class VersatileDataFileReader
        : VersatileDataFileBase
    {
        protected int lastReadBytes;
        /// <summary>
        /// Half-open file range [start, end) of the last read; both are -1 after
        /// clearBufferAndReadingStatus, so then no position is in range.
        /// </summary>
        protected long lastReadStartPosition, lastReadEndPosition;
        protected VersatileDataCommonBuffer bufferForReading, bufferForParsing;

        public static int DEBUG_VDFlevel = 0;
        /// <summary>
        /// Set by startPrefetchRead. While set, the next ManageBufferAndPrefetch hands out the
        /// first block without reading and clears the flag. A seek out of range also clears it.
        /// </summary>
        private bool onPrefetchReading;
        protected VersatileDataCommonBuffer bufferSubstance1, bufferSubstance2;
        internal Stopwatch SWread_Performance = new Stopwatch();

        #region ■Instance methods
        public VersatileDataFileReader(string filePath)
            : base(filePath, FileMode.Open, true)
        {
            startPrefetchRead();
        }

        public override long Position
        {
            get
            {
                return base.Position;
            }

            set
            {
                // Setting the current value again returns here, so the parsing index keeps its
                // place.
                if (base.Position == value)
                {
                    return;
                }
                base.Position = value;
                if (!isPositionInLastReadRange(value))
                {
                    this.onPrefetchReading = false; // スキップの場合；再度　prefetch read を開始させる必要がある
                }
                this.bufferForParsing.ResetIndex(0);    // SEEK 部分があったら、set されるたびに、「parse 中のバッファ」index を先頭にリセットする
            }
        }

        /// <summary>
        /// With start 1000 and end 5096, position 5095 is in range and 5096 is not.
        /// </summary>
        protected bool isPositionInLastReadRange(long position)
        {
            return position >= this.lastReadStartPosition && position < this.lastReadEndPosition;
        }

        protected bool isCurrentPositionInLastReadRange
        {
            get
            {
                return this.isPositionInLastReadRange(this.Position);
            }
        }

        [Obsolete("Though this method is essential, but it might return inadequate value esp. just after long distance re-locate operation, possibly because the lastReadStartPosition was not updated")]
        protected internal long getActualFilePosition(long offset)
        {
            return lastReadStartPosition + offset;
        }

        protected internal void clearBufferAndReadingStatus()
        {
            this.bufferForParsing.Clear();
            this.bufferForReading.Clear();
            this.lastReadStartPosition = this.lastReadEndPosition = -1;
        }

        /// <summary>
        /// On the first AssignActiveReadBuffers call both fields are null, so substance2 becomes
        /// the read buffer. The first block is read into it and becomes the parsing buffer after
        /// the swap. The other buffer is cleared to take the next read.
        /// </summary>
        protected void startPrefetchRead()
        {
            bufferSubstance1 = new VersatileDataCommonBuffer();
            bufferSubstance2 = new VersatileDataCommonBuffer();
            AssignActiveReadBuffers();
            doPrefetchRead();
            AssignActiveReadBuffers(); // ping-pong
            this.bufferForReading.Clear();
            this.onPrefetchReading = true;
        }
        /// <summary>
        /// Appends to the read buffer after the data it holds, up to its free space, and records
        /// the stream position before and after as the last read range.
        /// </summary>
        private void doPrefetchRead()
        {
            var l = this.bufferForReading.RemainingSpace;
            var currentDataEnd = this.bufferForReading.CurrentDataEnd;
            this.lastReadStartPosition = this.Position;

            if (this.SWread_Performance != null)
            {
                this.SWread_Performance.Start();
            }
            // WriteRange is the target array and currentDataEnd the offset, so new bytes follow
            // those already held.
            var len = base.Read(this.bufferForReading.WriteRange, currentDataEnd, l);

            if (this.SWread_Performance != null)
            {
                this.SWread_Performance.Stop();
            }

            this.bufferForReading.StartByteIndex = 0;

            this.lastReadEndPosition = this.Position;

            // For example, 0 bytes held and 4000 read gives DataLength 4000.
            this.bufferForReading.DataLength = len + currentDataEnd;
            this.bufferForReading.ResetIndex(0);
            this.bufferForReading.PreFetchStatus = VersatileDataCommonBuffer.Statuses.Fetched;
            // A read shorter than the free space marks the buffer as at end of file.
            if (len < l)
            {
                this.bufferForReading.ReachEof = true;
            }
        }

        /// <summary>
        /// Swaps which buffer is parsed and which is read into. When both fields are null,
        /// substance1 is used for parsing.
        /// </summary>
        private void AssignActiveReadBuffers()
        {
            if (bufferForParsing == null && bufferForReading == null)
            {
                bufferForParsing = bufferSubstance1;
                bufferForReading = bufferSubstance2;
            }
            else
            {
                if (object.ReferenceEquals(bufferForParsing, bufferSubstance1))
                {
                    bufferForParsing = bufferSubstance2;
                    bufferForReading = bufferSubstance1;
                }
                else
                {
                    bufferForParsing = bufferSubstance1;
                    bufferForReading = bufferSubstance2;
                }
            }
        }

        /// <summary>
        /// Has three outcomes. Right after startPrefetchRead, the first block is returned with
        /// StartByteIndex at the current offset. When a refill is not forced and the position is
        /// still inside the last range with data left, the same buffer is returned re-indexed.
        /// Otherwise the next block is read, the buffers are swapped and the new block is returned
        /// from index 0.
        /// </summary>
        internal VersatileDataCommonBuffer ManageBufferAndPrefetch(bool refillUpToCapacity)
        {
            /*
             * onPrefetchReading が真：（読みなれたディスクへ、順次アクセスをかけた時）
             * 一回 StartPrefetchRead が呼ばれており、`Read に伴うファイルポインタの Seek`、と `buffer から index を用いた取り出し`は解離している状態
             */
            if (this.onPrefetchReading)
            {
                onPrefetchReading = false;
                this.bufferForParsing.StartByteIndex = 0;
                if (this.Position != this.lastReadStartPosition && this.isCurrentPositionInLastReadRange)
                {
                    // For example, a last read that started at 0 with Position 300 gives
                    // StartByteIndex 300.
                    this.bufferForParsing.StartByteIndex += (int)(this.Position - this.lastReadStartPosition);
                }
                return this.bufferForParsing;
            }
            else
            {
                if ( // buffer キャッシュの中に、まだオフセット来ていないデータが残っているか
                    refillUpToCapacity == false &&
                    this.isCurrentPositionInLastReadRange && bufferForParsing.StartByteIndex - bufferForParsing.DataLength < 0)
                {
                    // currentCurrentPosition の lastReadStartPosition からのオフセットを, activeStreamIndex にセットし,
                    this.bufferForParsing.ResetIndex(this.bufferForParsing.StartByteIndex = (int)(this.Position - this.lastReadStartPosition));
                    // return するまえに、readFillOut 再ロード要件始動に備え、activeStreamPtr は lastByteIndex へ戻す
                    base.Position = this.lastReadEndPosition; // Set the Position backward to where the stream reading went, intentionally

                    return this.bufferForParsing;
                }

                /* ここに到達する条件：
                 * 一回 StartPrefetchRead が呼ばれており、`Read に伴うファイルポインタの Seek`、と `buffer から index を用いた取り出し`は解離している状態
                 *   AND refillUpToCapacity が真、またはバッファに残っていなかった場合
                 */
                doPrefetchRead();
                AssignActiveReadBuffers(); // ping-pong
                this.bufferForReading.Clear();

                // The new block is marked fetched, and the emptied buffer is marked ready for the
                // next read.
                this.bufferForParsing.PreFetchStatus = VersatileDataCommonBuffer.Statuses.Fetched;
                this.bufferForReading.PreFetchStatus = VersatileDataCommonBuffer.Statuses.ReadyToFetch;
                this.bufferForParsing.ResetIndex(0);
                return this.bufferForParsing;
            }
        }

        /// <summary>
        /// Hands out the buffer that holds the data at the current position, reading the next block
        /// when needed. Afterwards the stream stands after the data handed out, so the next call
        /// moves on to the following block.
        /// </summary>
        internal VersatileDataCommonBuffer ReadCommonBuffer(bool refillBuffer = false)
        {
            var buffer = ManageBufferAndPrefetch(refillBuffer);
            base.Position = this.lastReadEndPosition;
            // A buffer of length zero or less is reported as an error, not returned.
            if (buffer.Length <= 0)
            {
                throw new VersatileDataPackDataException("Data read was attempted beyond the end of the file.");
            }
            return buffer;
        }

        /// <summary>
        /// Reads symbols from the pack that was last created on this file.
        /// </summary>
        internal VdpReader VdpReader { get; private set; }

        /// <summary>
        /// Replaces any earlier reader, so a symbol held back by the previous one is dropped.
        /// </summary>
        internal void AttachPack(VersatileDataPack pack)
        {
            this.VdpReader = new VdpReader(pack);
        }
        #endregion
    }

    /// <summary>
    /// Reads the structure symbols of a pack, with one symbol of look-ahead.
    /// </summary>
    internal class VdpReader
    {
        private readonly VersatileDataPack pack;
        /// <summary>
        /// Symbol read ahead by TryReadNextSymbol and not yet consumed; readSymbol hands it out
        /// before reading the pack again.
        /// </summary>
        private VersatileDataPack.SpecialSymbols? pending;

        internal VdpReader(VersatileDataPack pack)
        {
            this.pack = pack;
        }

        private VersatileDataPack.SpecialSymbols readSymbol()
        {
            if (pending.HasValue)
            {
                var symbol = pending.Value;
                pending = null;
                return symbol;
            }
            object value;
            // The value is taken from the pack even when it is not a symbol and the call throws.
            if (pack.UnpackData(out value) != typeof(VersatileDataPack.SpecialSymbols))
                throw new VersatileDataPackDataException("A structure symbol was expected.");
            return (VersatileDataPack.SpecialSymbols)value;
        }

        /// <summary>
        /// Consumes one symbol, held or new, and on a mismatch throws naming both symbols.
        /// </summary>
        internal void ReadExpectedSymbol(VersatileDataPack.SpecialSymbols expected)
        {
            var symbol = readSymbol();
            if (symbol != expected)
                throw new VersatileDataPackDataException(expected + " was expected but " + symbol + " was found.");
        }

        /// <summary>
        /// Reads the next symbol. If it ends a scan series it is consumed and true is returned;
        /// otherwise it is kept for the next read and false is returned.
        /// </summary>
        internal bool TryReadNextSymbol(out VersatileDataPack.SpecialSymbols symbol)
        {
            symbol = readSymbol();
            if (symbol == VersatileDataPack.SpecialSymbols.EndOfScanSeriesBlock) return true;
            // Held so that the next ReadExpectedSymbol or TryReadNextSymbol sees this same symbol.
            pending = symbol;
            return false;
        }
    }
}
