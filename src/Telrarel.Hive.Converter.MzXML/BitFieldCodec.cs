/*
 * Packs integers into bit fields of a byte array and reads them back, most significant bit first,
 * where field bit p lives in byte p / 8 under mask 0x80 >> (p % 8). A signed codec uses sign and
 * magnitude: one sign bit at the field offset, then numBits - 1 magnitude bits, so -5 and 5 differ
 * only in that bit. The constructor fixes signedness and magnitude width, and then
 * PrepareMaxMinValue derives the limits by decoding an all-ones buffer. The typed Encode overloads
 * split a value into magnitude and sign for one private encoder. The Decode* overloads share two
 * private decoders and re-apply the sign.
 */
using System;
using System.Linq;

internal sealed class BitFieldCodec
{
	#region Static fields

	/// <summary>
	/// Shared by all instances; when true, PrepareMaxMinValue prints each new codec's limits to the
	/// console.
	/// </summary>
	internal static bool VerboseOutput;

	#endregion Static fields

	#region Fields

	/// <summary>
	/// Counts magnitude bits only, without the sign bit, so a signed codec built with numBits 8
	/// stores 7 here.
	/// </summary>
	private int _numBits;

	private bool _signed;

	/// <summary>
	/// The limit fields are filled once by PrepareMaxMinValue. Only the pair that matches the
	/// codec's signedness is set and returned by the accessors.
	/// </summary>
	protected ulong unsignedMax;

	protected ulong unsignedMin;

	protected long signedMax;

	protected long signedMin;

	#endregion Fields

	#region Constructors

	/// <summary>
	/// numBits counts every stored bit, sign included. numBits 4 signed keeps 3 magnitude bits and
	/// gives limits -7..7, while numBits 4 unsigned keeps 4 bits and gives 0..15.
	/// </summary>
	public BitFieldCodec(int numBits, bool signed)
	{
		// Signedness is set first because PrepareMaxMinValue reads IsSigned to size its buffer and
		// to choose which limits to fill.
		SetSigned(signed);
		if (signed)
		{
			if (numBits < 3 || 65 < numBits)
			{
				new ArgumentOutOfRangeException("numBits");
			}

			SetBitWidth(numBits - 1);
		}
		else
		{
			if (numBits < 2 || 64 < numBits)
			{
				new ArgumentOutOfRangeException("numBits");
			}

			SetBitWidth(numBits);
		}

		// Must run after the width is set, because both the buffer length and the decoded
		// magnitude depend on it.
		PrepareMaxMinValue();
	}

	#endregion Constructors

	#region Accessors

	public int GetBitWidth()
	{
		return this._numBits;
	}

	protected void SetBitWidth(int value)
	{
		this._numBits = value;
	}

	public bool IsSigned()
	{
		return this._signed;
	}

	protected void SetSigned(bool value)
	{
		this._signed = value;
	}

	/// <summary>
	/// The Get*Max and Get*Min accessors return null for the pair that does not match the codec's
	/// signedness, so take .Value only on the matching pair.
	/// </summary>
	public Nullable<ulong> GetUnsignedMax()
	{
		if (!IsSigned())
		{
			return this.unsignedMax;
		}

		return null;
	}

	public Nullable<ulong> GetUnsignedMin()
	{
		if (!IsSigned())
		{
			return this.unsignedMin;
		}

		return null;
	}

	public Nullable<long> GetSignedMax()
	{
		if (!IsSigned())
		{
			return null;
		}

		return this.signedMax;
	}

	public Nullable<long> GetSignedMin()
	{
		if (!IsSigned())
		{
			return null;
		}

		return this.signedMin;
	}

	#endregion Accessors

	#region Instance methods

	/// <summary>
	/// Compares against the limits of the codec's own signedness. The argument is reinterpreted
	/// with an unchecked cast, so -1 checked on an unsigned codec is compared as
	/// 18446744073709551615.
	/// </summary>
	public bool IsInRange(long value)
	{
		if (IsSigned())
		{
			return this.signedMin <= value && value <= this.signedMax;
		}

		return this.unsignedMin <= (ulong)value && (ulong)value <= this.unsignedMax;
	}

	public bool IsInRange(ulong value)
	{
		if (IsSigned())
		{
			return this.signedMin <= (long)value && (long)value <= this.signedMax;
		}

		return this.unsignedMin <= value && value <= this.unsignedMax;
	}

	/// <summary>
	/// Fills ceil((sign + width) / 8) bytes with 0xFF and decodes them at offset 0, which yields a
	/// magnitude of 2^width - 1. With the sign bit set, that magnitude is the signed minimum.
	/// Clearing 0x80 of byte 0, where the sign sits at offset 0, and decoding again gives the
	/// maximum. The range is therefore symmetric: width 7 gives -127..127.
	/// </summary>
	private void PrepareMaxMinValue()
	{
		byte[] bytes = Enumerable.Repeat((byte)0xFF, (int)Math.Ceiling(((IsSigned() ? 1 : 0) + GetBitWidth()) / 8.0)).ToArray();

		ulong value;
		bool sign;
		Decode(bytes, 0x0, out value, out sign);
		if (IsSigned())
		{
			this.signedMin = -(long)value;
			bytes[0x0] ^= 0x80;
			Decode(bytes, 0x0, out value, out sign);
			this.signedMax = (long)value;

			if (BitFieldCodec.VerboseOutput)
			{
				Console.WriteLine("max/min {0} / {1}", this.signedMin, this.signedMax);
			}
		}
		else
		{
			this.unsignedMax = value;
			this.unsignedMin = 0;

			if (BitFieldCodec.VerboseOutput)
			{
				Console.WriteLine("max/min {0} / {1}", this.unsignedMin, this.unsignedMax);
			}
		}
	}

	/// <summary>
	/// The shorter overloads default offset and width to 0, and width 0 makes the encoder size the
	/// array itself.
	/// </summary>
	public byte[] Encode(ulong value)
	{
		return Encode(value, 0x0, 0x0);
	}

	public byte[] Encode(ulong value, int offset)
	{
		return Encode(value, offset, 0x0);
	}

	public byte[] Encode(ulong value, int offset, int width)
	{
		return Encode(value, false, offset, width);
	}

	public byte[] Encode(long value)
	{
		return Encode(value, 0x0, 0x0);
	}

	public byte[] Encode(long value, int offset)
	{
		return Encode(value, offset, 0x0);
	}

	/// <summary>
	/// Signed overloads pass the absolute value as the magnitude and the sign as a separate flag.
	/// On an unsigned codec the flag is ignored, so -3 encodes the same as 3.
	/// </summary>
	public byte[] Encode(long value, int offset, int width)
	{
		return Encode((ulong)(value < 0 ? -value : value), (value < 0), offset, width);
	}

	public byte[] Encode(uint value)
	{
		return Encode(value, 0x0, 0x0);
	}

	public byte[] Encode(uint value, int offset)
	{
		return Encode(value, offset, 0x0);
	}

	public byte[] Encode(uint value, int offset, int width)
	{
		return Encode(value, false, offset, width);
	}

	public byte[] Encode(int value)
	{
		return Encode(value, 0x0, 0x0);
	}

	public byte[] Encode(int value, int offset)
	{
		return Encode(value, offset, 0x0);
	}

	public byte[] Encode(int value, int offset, int width)
	{
		return Encode((ulong)(value < 0 ? -value : value), (value < 0), offset, width);
	}

	public byte[] Encode(ushort value)
	{
		return Encode(value, 0x0, 0x0);
	}

	public byte[] Encode(ushort value, int offset)
	{
		return Encode(value, offset, 0x0);
	}

	public byte[] Encode(ushort value, int offset, int width)
	{
		return Encode(value, false, offset, width);
	}

	public byte[] Encode(short value)
	{
		return Encode(value, 0x0, 0x0);
	}

	public byte[] Encode(short value, int offset)
	{
		return Encode(value, offset, 0x0);
	}

	public byte[] Encode(short value, int offset, int width)
	{
		return Encode((ulong)(value < 0 ? -value : value), (value < 0), offset, width);
	}

	/// <summary>
	/// offset is a bit position and width is the byte length of the returned array. With width 0
	/// the length is ceil((offset + sign + magnitude bits) / 8): offset 3, signed, 7 magnitude bits
	/// gives ceil(11 / 8) = 2 bytes. The magnitude is written by greedy subtraction of powers of
	/// two. For example, 10 in an unsigned 4-bit field at offset 0 sets bits 0 and 2, which gives
	/// 0xA0. A value above the maximum leaves every magnitude bit set.
	/// </summary>
	private byte[] Encode(ulong value, bool sign, int offset, int width)
	{
		if (0 > offset || 0 > width)
		{
			throw new ArgumentOutOfRangeException("value < 0", "Need non-negative number");
		}

		// A supplied byte width is checked against (offset + magnitude bits) / 8 with integer
		// division, so offset 0 with 16 bits needs a width of at least 2.
		if (0 < width && width < (offset + GetBitWidth()) / 8)
		{
			throw new ArgumentException("Not enough width " + width.ToString() + EncodedStrings.Resolve(-29551749));
		}

		if (width == 0x0)
		{
			width = (int)Math.Ceiling((offset + (IsSigned() ? 1 : 0) + GetBitWidth()) / 8.0);
		}

		byte[] array = new byte[width];
		if (IsSigned())
		{
			if (sign)
			{
				// The sign takes the field's first bit. Offset then advances by one so that the
				// magnitude starts right after it.
				array[offset / 8] |= (byte)(0x80 >> (offset % 8));
			}
			offset++;
		}

		// devider starts at 2^(width - 1), the weight of the first magnitude bit, and halves each
		// step.
		ulong devider = (ulong)1 << (GetBitWidth() - 1);
		for (int i = 0; i < GetBitWidth(); i++)
		{
			int off = (offset + i) % 8;
			int pos = (offset + i) / 8;

			if (devider <= value)
			{
				byte val = (byte)(0x80 >> (off));
				array[pos] |= val;
				value -= devider;
			}

			devider >>= 1;
		}

		return array;
	}

	public ulong DecodeUnsigned(byte data)
	{
		return DecodeUnsigned(data, 0x0);
	}

	public ulong DecodeUnsigned(byte data, int offset)
	{
		ulong value;
		bool sign;
		Decode(data, offset, out value, out sign);

		return value;
	}

	public long DecodeSigned(byte data)
	{
		return DecodeSigned(data, 0x0);
	}

	public long DecodeSigned(byte data, int offset)
	{
		ulong value;
		bool sign;
		Decode(data, offset, out value, out sign);
		// Re-applies the decoded sign to the magnitude, so a set sign bit with a zero magnitude
		// still returns 0.
		if (sign == false)
		{
			return (long)value;
		}
		else
		{
			return -(long)value;
		}
	}

	public ulong DecodeUnsigned(byte[] data)
	{
		return DecodeUnsigned(data, 0x0);
	}

	public ulong DecodeUnsigned(byte[] data, int offset)
	{
		ulong value;
		bool sign;
		Decode(data, offset, out value, out sign);

		return value;
	}

	public long DecodeSigned(byte[] data)
	{
		return DecodeSigned(data, 0x0);
	}

	public long DecodeSigned(byte[] data, int offset)
	{
		ulong value;
		bool sign;
		Decode(data, offset, out value, out sign);
		if (sign == false)
		{
			return (long)value;
		}
		else
		{
			return -(long)value;
		}
	}

	public uint DecodeUInt32(byte data)
	{
		return DecodeUInt32(data, 0x0);
	}

	/// <summary>
	/// The narrower Decode* overloads truncate the magnitude with an unchecked cast. They return
	/// the exact value only when the codec's width fits the target type; a 20-bit magnitude read as
	/// ushort keeps its low 16 bits.
	/// </summary>
	public uint DecodeUInt32(byte data, int offset)
	{
		ulong value;
		bool sign;
		Decode(data, offset, out value, out sign);

		return (uint)value;
	}

	public int DecodeInt32(byte data)
	{
		return DecodeInt32(data, 0x0);
	}

	public int DecodeInt32(byte data, int offset)
	{
		ulong value;
		bool sign;
		Decode(data, offset, out value, out sign);
		if (sign == false)
		{
			return (int)value;
		}
		else
		{
			return -(int)value;
		}
	}

	public uint DecodeUInt32(byte[] data)
	{
		return DecodeUInt32(data, 0x0);
	}

	public uint DecodeUInt32(byte[] data, int offset)
	{
		ulong value;
		bool sign;
		Decode(data, offset, out value, out sign);

		return (uint)value;
	}

	public int DecodeInt32(byte[] data)
	{
		return DecodeInt32(data, 0x0);
	}

	public int DecodeInt32(byte[] data, int offset)
	{
		ulong value;
		bool sign;
		Decode(data, offset, out value, out sign);
		if (sign == false)
		{
			return (int)value;
		}
		else
		{
			return -(int)value;
		}
	}

	public ushort DecodeUInt16(byte data)
	{
		return DecodeUInt16(data, 0x0);
	}

	public ushort DecodeUInt16(byte data, int offset)
	{
		ulong value;
		bool sign;
		Decode(data, offset, out value, out sign);

		return (ushort)value;
	}

	public short DecodeInt16(byte data)
	{
		return DecodeInt16(data, 0x0);
	}

	public short DecodeInt16(byte data, int offset)
	{
		ulong value;
		bool sign;
		Decode(data, offset, out value, out sign);

		return (short)(sign == false ? (int)value : -(int)value);
	}

	public ushort DecodeUInt16(byte[] data)
	{
		return DecodeUInt16(data, 0x0);
	}

	public ushort DecodeUInt16(byte[] data, int offset)
	{
		ulong value;
		bool sign;
		Decode(data, offset, out value, out sign);

		return (ushort)value;
	}

	public short DecodeInt16(byte[] data)
	{
		return DecodeInt16(data, 0x0);
	}

	public short DecodeInt16(byte[] data, int offset)
	{
		ulong value;
		bool sign;
		Decode(data, offset, out value, out sign);

		return (short)(sign == false ? (int)value : -(int)value);
	}

	/// <summary>
	/// Mirrors the encoder: when signed it reads the sign bit at offset, then reads the magnitude
	/// bits most significant first, adding 2^(width - 1 - i) for each set bit i. Unsigned 4-bit at
	/// offset 0 on 0xA0 adds 8 and 2, giving 10. data must hold ceil((offset + sign + width) / 8)
	/// bytes, or indexing throws IndexOutOfRangeException.
	/// </summary>
	private void Decode(byte[] data, int offset, out ulong value, out bool sign)
	{
		if (0 > offset)
		{
			throw new ArgumentOutOfRangeException("value < 0", "Need non-negative number");
		}

		value = 0x0;
		sign = false;

		if (IsSigned())
		{
			// The sign is read from the first field bit before offset moves past it, matching the
			// layout the encoder writes.
			byte val = (byte)(0x80 >> (offset % 8));
			if (((data[offset / 8] & val) == val))
			{
				sign = true;
			}

			offset++;
		}

		ulong devider = (ulong)1 << (GetBitWidth() - 1);
		for (int i = 0; i < GetBitWidth(); i++)
		{
			int valueid = (offset + i) % 8;
			int valuepos = (offset + i) / 8;

			byte val = (byte)(0x80 >> (valueid));

			if ((data[valuepos] & val) == val)
			{
				value += devider;
			}

			devider >>= 1;
		}
	}

	/// <summary>
	/// In this single-byte variant every bit position is reduced modulo 8 into the same byte. It
	/// matches the array decoder only when offset, sign and magnitude together fit in 8 bits.
	/// </summary>
	private void Decode(byte data, int offset, out ulong value, out bool sign)
	{
		if (0 > offset)
		{
			throw new ArgumentOutOfRangeException("value < 0", "Need non-negative number");
		}

		if (offset + GetBitWidth() > 8)
		{
			new ArgumentOutOfRangeException(EncodedStrings.Resolve(-29551832), "Data is invalid.");
		}
		value = 0x0;
		sign = false;

		if (IsSigned())
		{
			byte devid = (byte)(0x80 >> (offset % 8));
			if ((data & devid) == devid)
			{
				sign = true;
			}

			offset++;
		}

		ulong devider = (ulong)1 << (GetBitWidth() - 1);
		for (int i = 0; i < GetBitWidth(); i++)
		{
			int valueid = (offset + i) % 8;

			byte val = (byte)(0x80 >> (valueid));

			if ((data & val) == val)
			{
				value += devider;
			}

			devider >>= 1;
		}
	}

	#endregion Instance methods
}
