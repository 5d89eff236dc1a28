/*
 * Packs integers into, and out of, bit fields of a configurable width, most significant bit first,
 * starting at any bit offset in a byte array or single byte. Signed codecs use sign and magnitude:
 * one leading sign bit followed by the magnitude bits, so the constructor stores one fewer
 * magnitude bit than requested. The constructor then derives the representable range by decoding
 * an all-ones pattern, and the IsInRange checks use that range. Every Encode overload funnels into
 * EncodeCore, and every Decode overload goes through one of the two ReadBits variants and then
 * narrows the result to the requested type.
 */
using System;
using System.Linq;

internal sealed class IntegerCodec
{
	private int bitCount;

	private bool isSigned;

	protected ulong maxUnsigned;

	protected ulong minUnsigned;

	protected long maxSigned;

	protected long minSigned;

	/// <summary>
	/// When set, ComputeLimits prints the computed range to the console.
	/// </summary>
	internal static bool debugEnabled;

	public IntegerCodec(int bits, bool signed)
	{
		this.SetSigned(signed);
		if (signed)
		{
			if (bits < 3 || 65 < bits)
			{
				new ArgumentOutOfRangeException(StringTable.Lookup(-591045597));
			}
			// bitCount holds magnitude bits only, so signed 16 bits keeps 15 magnitude bits plus
			// the sign bit.
			this.SetBitCount(bits - 1);
		}
		else
		{
			if (bits < 2 || 64 < bits)
			{
				new ArgumentOutOfRangeException(StringTable.Lookup(-591045597));
			}
			this.SetBitCount(bits);
		}
		// Must run last, because ComputeLimits reads both the sign flag and the bit count set
		// above.
		this.ComputeLimits();
	}

	public int GetBitCount()
	{
		return this.bitCount;
	}

	protected void SetBitCount(int value)
	{
		this.bitCount = value;
	}

	public bool IsSigned()
	{
		return this.isSigned;
	}

	protected void SetSigned(bool value)
	{
		this.isSigned = value;
	}

	/// <summary>
	/// The unsigned limits are exposed only for unsigned codecs. Signed codecs get null here, and
	/// the signed getters below return null for unsigned codecs.
	/// </summary>
	public ulong? GetMaxUnsigned()
	{
		if (!this.IsSigned())
		{
			return new ulong?(this.maxUnsigned);
		}
		return null;
	}

	public ulong? GetMinUnsigned()
	{
		if (!this.IsSigned())
		{
			return new ulong?(this.minUnsigned);
		}
		return null;
	}

	public long? GetMinSigned()
	{
		if (!this.IsSigned())
		{ 
		return null;
		}
		return new long? (this.minSigned);
	}

	public long? GetMaxSigned()
	{
		if (!this.IsSigned())
		{
            return null;
		}
		return new long?(this.maxSigned);
	}

	/// <summary>
	/// For an unsigned codec the long is reinterpreted as ulong, so below 64 bits a negative input
	/// exceeds the maximum and is rejected.
	/// </summary>
	public bool IsInRange(long value)
	{
		if (this.IsSigned())
		{
			return this.minSigned <= value && !(value > this.maxSigned);
		}
		return this.minUnsigned <= (ulong)value && !((ulong)value > this.maxUnsigned);
	}

	/// <summary>
	/// For a signed codec the ulong is reinterpreted as long, so values above long.MaxValue turn
	/// negative before the comparison.
	/// </summary>
	public bool IsInRange(ulong value)
	{
		if (this.IsSigned())
		{
			return this.minSigned <= (long)value && !((long)value > this.maxSigned);
		}
		return this.minUnsigned <= value && !(value > this.maxUnsigned);
	}

	private void ComputeLimits()
	{
		// The byte count covers the sign bit plus the magnitude bits. Signed 16 gives 1 + 15 = 16
		// bits, so 2 bytes; unsigned 12 also gives 2 bytes.
		int byteCount = (int)Math.Ceiling(((double)((this.IsSigned() ? 1 : 0) + this.GetBitCount())) / 8.0);
		ulong magnitude;
		bool negative;
		byte[] allSet = Enumerable.ToArray<byte>(Enumerable.Repeat<byte>((byte)255, byteCount));
		// Decoding all ones yields the largest magnitude, for example 32767 for 15 magnitude bits.
		this.ReadBits(allSet, 0, out magnitude, out negative);
		if (this.IsSigned())
		{
			// Sign and magnitude gives a symmetric range, so the minimum is the negated maximum,
			// for example -32767 to 32767.
			this.minSigned = -(long)magnitude;
			// Clearing the sign bit at offset 0 leaves the magnitude bits unchanged, so the
			// re-read returns the same magnitude as the positive maximum.
			allSet[0] ^= 128;
			this.ReadBits(allSet, 0, out magnitude, out negative);
			this.maxSigned = (long)magnitude;
			if (IntegerCodec.debugEnabled)
			{
				Console.WriteLine(StringTable.Lookup(-591045622), this.minSigned, this.maxSigned);
				return;
			}
		}
		else
		{
			// Unsigned width 12, for example, gives the range 0 to 4095.
			this.maxUnsigned = magnitude;
			this.minUnsigned = 0ul;
			if (IntegerCodec.debugEnabled)
			{
				Console.WriteLine(StringTable.Lookup(-591045622), this.minUnsigned, this.maxUnsigned);
			}
		}
	}

	public byte[] Encode(ulong value)
	{
		return this.Encode(value, 0, 0);
	}

	public byte[] Encode(ulong value, int bitOffset)
	{
		return this.Encode(value, bitOffset, 0);
	}

	public byte[] Encode(ulong value, int bitOffset, int byteCount)
	{
		return this.EncodeCore(value, false, bitOffset, byteCount);
	}

	public byte[] Encode(long value)
	{
		return this.Encode(value, 0, 0);
	}

	public byte[] Encode(long value, int bitOffset)
	{
		return this.Encode(value, bitOffset, 0);
	}

	/// <summary>
	/// Signed overloads split the value into a magnitude and a negative flag. Unsigned overloads
	/// always pass false for the flag.
	/// </summary>
	public byte[] Encode(long value, int bitOffset, int byteCount)
	{
		return this.EncodeCore((ulong)((value < 0L ? -value : value)), (value < 0L), bitOffset, byteCount);
	}

	public byte[] Encode(uint value)
	{
		return this.Encode(value, 0, 0);
	}

	public byte[] Encode(uint value, int bitOffset)
	{
		return this.Encode(value, bitOffset, 0);
	}

	public byte[] Encode(uint value, int bitOffset, int byteCount)
	{
		return this.EncodeCore(value, false, bitOffset, byteCount);
	}

	public byte[] Encode(int value)
	{
		return this.Encode(value, 0, 0);
	}

	public byte[] Encode(int value, int bitOffset)
	{
		return this.Encode(value, bitOffset, 0);
	}

	public byte[] Encode(int value, int bitOffset, int byteCount)
	{
		return this.EncodeCore((ulong)((value < 0 ? -value : value)), (value < 0), bitOffset, byteCount);
	}

	public byte[] Encode(ushort value)
	{
		return this.Encode(value, 0, 0);
	}

	public byte[] Encode(ushort value, int bitOffset)
	{
		return this.Encode(value, bitOffset, 0);
	}

	public byte[] Encode(ushort value, int bitOffset, int byteCount)
	{
		return this.EncodeCore(value, false, bitOffset, byteCount);
	}

	public byte[] Encode(short value)
	{
		return this.Encode(value, 0, 0);
	}

	public byte[] Encode(short value, int bitOffset)
	{
		return this.Encode(value, bitOffset, 0);
	}

	public byte[] Encode(short value, int bitOffset, int byteCount)
	{
		return this.EncodeCore((ulong)((value < 0 ? -value : value)), (value < 0), bitOffset, byteCount);
	}

	/// <summary>
	/// Bit k of the field lands in byte (bitOffset + k) / 8 at mask 128 &gt;&gt; ((bitOffset + k) %
	/// 8), so bits fill each byte from its top bit down.
	/// </summary>
	private byte[] EncodeCore(ulong magnitude, bool negative, int bitOffset, int byteCount)
	{
		if (bitOffset < 0 || byteCount < 0)
		{
			throw new ArgumentOutOfRangeException(StringTable.Lookup(-591045400), StringTable.Lookup(-591045429));
		}
		// An explicit byteCount smaller than (bitOffset + bitCount) / 8, with integer division, is
		// rejected. Zero means "size to fit".
		if (0 < byteCount && byteCount < ((bitOffset + this.GetBitCount()) / 8))
		{
			throw new ArgumentException(StringTable.Lookup(-591045467) + byteCount.ToString() + StringTable.Lookup(-591045490));
		}
		if (byteCount == 0)
		{
			// Size to fit: bitOffset 3 with a signed 16-bit codec needs ceil((3 + 1 + 15) / 8) = 3
			// bytes.
			byteCount = (int)Math.Ceiling((bitOffset + (this.IsSigned() ? 1 : 0) + this.GetBitCount()) / 8.0);
		}
		byte[] result = new byte[byteCount];
		if (this.IsSigned())
		{
			if (negative == true)
			{
				// The sign bit occupies the field's first bit; for unsigned codecs no bit is
				// reserved.
				result[bitOffset / 8] = (byte)(result[bitOffset / 8] | (byte)(128 >> bitOffset % 8));
			}
			// The magnitude starts right after the sign bit.
			bitOffset++;
		}
		// Greedy subtraction from the top bit down. With 5 bits and magnitude 13, the bits 16, 8,
		// 4, 2, 1 give 01101. A magnitude at or above 2^bitCount sets every bit it passes, so 40
		// in 5 bits writes 11111.
		ulong bit = 1ul << (this.GetBitCount() - 1);
		for (int i = 0; i < this.GetBitCount(); i++)
		{
			int shift = (bitOffset + i) % 8;
			int index = (bitOffset + i) / 8;
			if (bit <= magnitude)
			{
				byte mask = (byte)(128 >> shift);
				result[index] = (byte)(result[index] | mask);
				magnitude -= bit;
			}
			bit >>= 1;
		}
		return result;
    }

	/// <summary>
	/// Byte overloads read the field from a single byte rather than an array.
	/// </summary>
	public ulong DecodeUInt64(byte value)
	{
		return this.DecodeUInt64(value, 0);
	}

	public ulong DecodeUInt64(byte value, int bitOffset)
	{
		ulong magnitude;
		bool negative;
		this.ReadBits(value, bitOffset, out magnitude, out negative);
		return magnitude;
	}

	public long DecodeInt64(byte value)
	{
		return this.DecodeInt64(value, 0);
	}

	public long DecodeInt64(byte value, int bitOffset)
	{
		ulong magnitude;
		bool negative;
		this.ReadBits(value, bitOffset, out magnitude, out negative);
		// A set sign bit only negates the magnitude, so a negative flag with zero magnitude
		// decodes as 0.
		if (!negative)
		{
			return (long)magnitude;
		}
		return -(long)magnitude;
	}

	public ulong DecodeUInt64(byte[] data)
	{
		return this.DecodeUInt64(data, 0);
	}

	public ulong DecodeUInt64(byte[] data, int bitOffset)
	{
		ulong magnitude;
		bool negative;
		this.ReadBits(data, bitOffset, out magnitude, out negative);
		return magnitude;
	}

	public long DecodeInt64(byte[] data)
	{
		return this.DecodeInt64(data, 0);
	}

	public long DecodeInt64(byte[] data, int bitOffset)
	{
		ulong magnitude;
		bool negative;
		this.ReadBits(data, bitOffset, out magnitude, out negative);
		if (!negative)
		{
			return (long)magnitude;
		}
		return -(long)magnitude;
    }

	public uint DecodeUInt32(byte value)
	{
		return this.DecodeUInt32(value, 0);
	}

	public uint DecodeUInt32(byte value, int bitOffset)
	{
		ulong magnitude;
		bool negative;
		this.ReadBits(value, bitOffset, out magnitude, out negative);
		// The narrowing cast drops high bits when the field is wider than the target type.
		return (uint)magnitude;
	}

	public int DecodeInt32(byte value)
	{
		return this.DecodeInt32(value, 0);
	}

	public int DecodeInt32(byte value, int bitOffset)
	{
		ulong magnitude;
		bool negative;
		this.ReadBits(value, bitOffset, out magnitude, out negative);
		if (!negative)
		{
			return (int)magnitude;
		}
		return -(int)magnitude;
	}

	public uint DecodeUInt32(byte[] data)
	{
		return this.DecodeUInt32(data, 0);
	}

	public uint DecodeUInt32(byte[] data, int bitOffset)
	{
		ulong magnitude;
		bool negative;
		this.ReadBits(data, bitOffset, out magnitude, out negative);
		return (uint)magnitude;
	}

	public int DecodeInt32(byte[] data)
	{
		return this.DecodeInt32(data, 0);
	}

	public int DecodeInt32(byte[] data, int bitOffset)
	{
		ulong magnitude;
		bool negative;
		this.ReadBits(data, bitOffset, out magnitude, out negative);
		if (!negative)
		{
			return (int)magnitude;
		}
		return -(int)magnitude;
	}

	public ushort DecodeUInt16(byte value)
	{
		return this.DecodeUInt16(value, 0);
	}

	public ushort DecodeUInt16(byte value, int bitOffset)
	{
		ulong magnitude;
		bool negative;
		this.ReadBits(value, bitOffset, out magnitude, out negative);
		return (ushort)magnitude;
	}

	public short DecodeInt16(byte value)
	{
		return this.DecodeInt16(value, 0);
	}

	public short DecodeInt16(byte value, int bitOffset)
	{
		ulong magnitude;
		bool negative;
		this.ReadBits(value, bitOffset, out magnitude, out negative);
		return (short)(negative ? (-(int)magnitude) : (int)magnitude);
	}

	public ushort DecodeUInt16(byte[] data)
	{
		return this.DecodeUInt16(data, 0);
	}

	public ushort DecodeUInt16(byte[] data, int bitOffset)
	{
		ulong magnitude;
		bool negative;
		this.ReadBits(data, bitOffset, out magnitude, out negative);
		return (ushort)magnitude;
	}

	public short DecodeInt16(byte[] data)
	{
		return this.DecodeInt16(data, 0);
	}

	public short DecodeInt16(byte[] data, int bitOffset)
	{
		ulong magnitude;
		bool negative;
		this.ReadBits(data, bitOffset, out magnitude, out negative);
		return (short)(negative ? (-(int)magnitude) : (int)magnitude);
	}

	/// <summary>
	/// Mirrors EncodeCore: it reads the optional sign bit at bitOffset, then bitCount magnitude
	/// bits from the most significant down.
	/// </summary>
	private void ReadBits(byte[] data, int bitOffset, out ulong magnitude, out bool negative)
	{
		if (bitOffset < 0)
		{
			throw new ArgumentOutOfRangeException(StringTable.Lookup(-591045257), StringTable.Lookup(-591045429));
		}
		magnitude = 0ul;
		negative = false;
		int i;
		ulong bit;
		if (this.IsSigned())
		{
			byte signMask = (byte)(128 >> bitOffset % 8);
			// Only the first bit is the sign; it is skipped before the magnitude is accumulated.
			if ((data[bitOffset / 8] & signMask) == signMask)
			{
				negative = true;
			}
			bitOffset++;
		}
		// Accumulates from the top bit down: bits 1, 0, 1 in a 3-bit field give 4 + 0 + 1 = 5.
		bit = (1ul << (this.GetBitCount() - 1));
		for (i = 0; i < this.GetBitCount(); i++)
		{
			int shift = (bitOffset + i) % 8;
			int index = (bitOffset + i) / 8;
			byte mask = (byte)(128 >> shift);
			if ((data[index] & mask) == mask)
			{
				magnitude = magnitude + bit;
			}
			bit >>= 1;
		}
	}

	/// <summary>
	/// Treats value as the only byte available, so no byte index is computed and every bit position
	/// is taken within value.
	/// </summary>
	private void ReadBits(byte value, int bitOffset, out ulong magnitude, out bool negative)
	{
		if (bitOffset < 0)
		{
			throw new ArgumentOutOfRangeException(StringTable.Lookup(-591045270), StringTable.Lookup(-591045429));
		}
		if (bitOffset + GetBitCount() > 8)
		{
			new ArgumentOutOfRangeException(StringTable.Lookup(-591045283), StringTable.Lookup(-591045294));
		}
		magnitude = 0ul;
		negative = false;
		int i;
		ulong bit;
		if (this.IsSigned())
		{
			byte signMask = (byte)(128 >> bitOffset % 8);
			if ((value & signMask) == signMask)
			{
				negative = true;
			}
			bitOffset++;
		}
		bit = (1ul << this.GetBitCount() - 1);
		for (i = 0; i < this.GetBitCount(); i++)
		{
			int shift = (bitOffset + i) % 8;
			byte mask = (byte)(128 >> shift);
			if ((value & mask) == mask)
			{
				magnitude = magnitude + bit;
			}
			bit >>= 1;
		}
	}
}
