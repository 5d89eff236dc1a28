/*
 * Wraps one fixed-size byte block with a read position, a data length, a pending-load count and a
 * usage status. The second set of members exposes the same values under other names:
 * StartByteIndex and AbsulutePosition, DataLength and AbsoluteLength, and CurrentBufferState,
 * PreFetchStatus and UsingState each read and write one value.
 */
using System;

namespace Zenronex.Abf.V2
{
	public class VersatileDataCommonBuffer
	{
		protected internal const int blockBufferSize = 262160;

		protected int _absulutePosition;
		protected int _absoluteLength;
		private int bytesToLoad;
		internal Statuses UsingState;
		internal bool useLoadCountingDown;
		protected byte[] _blockBuffer = new byte[blockBufferSize];

		public VersatileDataCommonBuffer()
		{
		}

		internal byte[] BlockBuffer
		{
			get { return _blockBuffer; }
		}

		internal int AbsulutePosition
		{
			get { return _absulutePosition; }

			set
			{
				if (value < 0 || blockBufferSize < value)
				{
					throw new ArgumentOutOfRangeException();
				}

				// The position may not pass the current length, so when moving both forward, set
				// AbsoluteLength first.
				if (AbsoluteLength < value)
				{
					throw new ArgumentOutOfRangeException();
				}
				_absulutePosition = value;
			}
		}

		internal int AbsoluteLength
		{
			get { return _absoluteLength; }

			set
			{
				if (value < 0 || blockBufferSize < value)
				{
					throw new ArgumentOutOfRangeException();
				}
				_absoluteLength = value;
			}
		}

		internal int AbsoluteRemainder
		{
			get { return _absoluteLength - _absulutePosition; }
		}

		internal int BytesToLoad
		{
			get { return bytesToLoad; }

			set { bytesToLoad = value; }
		}

		/// <summary>
		/// Bytes already present; for example, a length of 1000 with 200 still to load leaves 800.
		/// </summary>
		internal int ValidBytes
		{
			get { return AbsoluteLength - BytesToLoad; }
		}

		/// <summary>
		/// Space from the position to the block's end, not to the data length.
		/// </summary>
		internal int BytesForTokenToLoad
		{
			get { return blockBufferSize - AbsulutePosition; }
		}

		internal void ClearForFreshNessWithAll()
		{
			// Also zeroes every byte; ClearForFreshNessGenerally resets the same counters but
			// leaves the bytes.
			Array.Clear(_blockBuffer, 0, blockBufferSize);
			AbsulutePosition = 0;
			AbsoluteLength = 0;
			BytesToLoad = 0;
			useLoadCountingDown = false;
			UsingState = Statuses.NotUsed;
		}

		internal void ClearForFreshNessGenerally()
		{
			AbsulutePosition = 0;
			AbsoluteLength = 0;
			BytesToLoad = 0;
			useLoadCountingDown = false;
			UsingState = Statuses.NotUsed;
		}

		// The members below are the names the file reader and VersatileDataPack use for this buffer:
		// the bytes from StartByteIndex up to DataLength are the data handed out for parsing.
		private int _consumedLength;
		internal byte[] ByteArray => _blockBuffer;
		internal byte[] WriteRange => _blockBuffer;
		internal int StartByteIndex { get => AbsulutePosition; set => AbsulutePosition = value; }
		internal int DataLength { get => AbsoluteLength; set => AbsoluteLength = value; }
		internal int StartIndex => StartByteIndex;
		/// <summary>
		/// Unread bytes; for example, DataLength 1000 and StartByteIndex 300 give 700.
		/// </summary>
		internal int Length => DataLength - StartByteIndex;
		internal int CurrentDataEnd => DataLength;
		internal int RemainingSpace => blockBufferSize - DataLength;
		internal bool ReachEof { get; set; }
		internal Statuses CurrentBufferState { get => UsingState; set => UsingState = value; }
		internal Statuses PreFetchStatus { get => UsingState; set => UsingState = value; }
		/// <summary>How far the pack reading this buffer has got.</summary>
		internal int BufferPosition_LengthFlag => _consumedLength;
		internal int BufferPosition_MustBeLessThanFlag_Length { get => _consumedLength; set => _consumedLength = value; }
		internal void ResetIndex(int index) { _consumedLength = index; }
		/// <summary>
		/// Unlike the two ClearForFreshNess methods, this also resets ReachEof and the consumed
		/// length.
		/// </summary>
		internal void Clear() { ClearForFreshNessGenerally(); ReachEof = false; _consumedLength = 0; }

		public enum Statuses : int
		{
			NotUsed = 0,
			Fetched = 1,
			Used = 2,
			ReadyToFetch = 3,
		}
	}
}
