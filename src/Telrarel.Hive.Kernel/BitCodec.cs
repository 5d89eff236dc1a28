/*
 * Packs integers into and out of byte arrays as fixed-width bit fields in sign-magnitude form,
 * written most significant bit first from an arbitrary bit offset. The constructor fixes the width
 * and signedness. ComputeLimits then derives the representable range by decoding an all-ones
 * pattern through the same DecodeCore the readers use. Every Encode overload funnels into
 * EncodeCore as a magnitude plus a negative flag. Every Decode overload goes through one of two
 * DecodeCore variants and then narrows the result to its return type.
 */
using System;
using System.Linq;

internal sealed class BitCodec
{
    /// <summary>
    /// Number of magnitude bits; for a signed codec this excludes the sign bit, so it is one less
    /// than the width passed to the constructor.
    /// </summary>
    private int _bitWidth;
    private bool _signed;
    /// <summary>
    /// Range limits computed once by ComputeLimits; only the pair matching the signedness is
    /// filled.
    /// </summary>
    protected ulong maxUnsigned;
    protected ulong minUnsigned;
    protected long maxSigned;
    protected long minSigned;
    /// <summary>
    /// When set, ComputeLimits writes the computed limits to the console.
    /// </summary>
    internal static bool verbose;
    public BitCodec(int bitWidth, bool signed)
    {
        SetSigned(signed);
        if (signed)
        {
            // A signed width counts the sign bit, so 3 to 65 bits leave 2 to 64 magnitude bits,
            // the same magnitude range the unsigned branch allows.
            if (bitWidth < 3 || 65 < bitWidth)
            {
                // An out-of-range width is rejected.
                throw new ArgumentOutOfRangeException(StringDecoder.Lookup(-1765057314));
            }
            SetBitWidth(bitWidth - 1);
        }
        else
        {
            if (bitWidth < 2 || 64 < bitWidth)
            {
                throw new ArgumentOutOfRangeException(StringDecoder.Lookup(-1765057314));
            }
            SetBitWidth(bitWidth);
        }
        // ComputeLimits reads the width and signedness, so it has to run after both are set.
        ComputeLimits();
    }
    public int GetBitWidth()
    {
        return _bitWidth;
    }
    protected void SetBitWidth(int value)
    {
        _bitWidth = value;
    }
    public bool IsSigned()
    {
        return _signed;
    }
    protected void SetSigned(bool value)
    {
        _signed = value;
    }
    /// <summary>
    /// Returns null on a signed codec; the signed getters below return null on an unsigned one.
    /// </summary>
    public ulong? GetMaxUnsigned()
    {
        if (!IsSigned())
        {
            return maxUnsigned;
        }
        return null;
    }
    public ulong? GetMinUnsigned()
    {
        if (!IsSigned())
        {
            return minUnsigned;
        }
        return null;
    }
    public long? GetMaxSigned()
    {
        if (!IsSigned())
        {
            return null;
        }
        return maxSigned;
    }
    public long? GetMinSigned()
    {
        if (!IsSigned())
        {
            return null;
        }
        return minSigned;
    }
    public bool IsInRange(long value)
    {
        if (IsSigned())
        {
            return minSigned <= value && value <= maxSigned;
        }
        // For an unsigned codec a negative value is reinterpreted as ulong, so -1 becomes
        // ulong.MaxValue and is in range only when the width is 64 bits.
        return minUnsigned <= (ulong)value && (ulong)value <= maxUnsigned;
    }
    public bool IsInRange(ulong value)
    {
        if (IsSigned())
        {
            // Values above long.MaxValue turn negative in the cast and are then checked against
            // the signed limits.
            return minSigned <= (long)value && (long)value <= maxSigned;
        }
        return minUnsigned <= value && value <= maxUnsigned;
    }
    private void ComputeLimits()
    {
        // The pattern must cover the sign bit as well as the magnitude bits: signed width 8 gives
        // 7 + 1 bits in 1 byte, and unsigned width 12 needs 2 bytes.
        int byteCount = (int)Math.Ceiling(((IsSigned() ? 1 : 0) + GetBitWidth()) / 8d);
        ulong magnitude;
        bool negative;
        byte[] bytes = Enumerable.Repeat((byte)255, byteCount).ToArray();
        // Decoding all ones yields the largest magnitude. 0xFF on a signed 8-bit codec gives
        // magnitude 127 with the sign set, and FF FF on an unsigned 12-bit codec gives 4095.
        DecodeCore(bytes, 0, out magnitude, out negative);
        if (IsSigned())
        {
            // Magnitudes above long.MaxValue, possible with 64 magnitude bits, are clamped so the
            // negation cannot overflow; a signed 8-bit codec gets -127.
            minSigned = -(long)Math.Min(magnitude, (ulong)long.MaxValue);
            // Clears the sign bit, which is the top bit of byte 0 because the pattern starts at
            // offset 0, then decodes again. In the signed 8-bit example this reads 0x7F and gives
            // maxSigned 127.
            bytes[0] ^= 128;
            DecodeCore(bytes, 0, out magnitude, out negative);
            maxSigned = (long)Math.Min(magnitude, (ulong)long.MaxValue);
            if (verbose)
            {
                Console.WriteLine(StringDecoder.Lookup(-1765057353), minSigned, maxSigned);
            }
        }
        else
        {
            maxUnsigned = magnitude;
            minUnsigned = 0UL;
            if (verbose)
            {
                Console.WriteLine(StringDecoder.Lookup(-1765057353), minUnsigned, maxUnsigned);
            }
        }
    }
    public byte[] Encode(ulong value)
    {
        return Encode(value, 0, 0);
    }
    public byte[] Encode(ulong value, int bitOffset)
    {
        return Encode(value, bitOffset, 0);
    }
    public byte[] Encode(ulong value, int bitOffset, int byteLength)
    {
        return EncodeCore(value, false, bitOffset, byteLength);
    }
    public byte[] Encode(long value)
    {
        return Encode(value, 0, 0);
    }
    public byte[] Encode(long value, int bitOffset)
    {
        return Encode(value, bitOffset, 0);
    }
    public byte[] Encode(long value, int bitOffset, int byteLength)
    {
        // Signed overloads split the value into absolute value and sign. An unsigned codec writes
        // no sign bit, so for a negative value only the magnitude is stored.
        return EncodeCore((ulong)(value < 0L ? -value : value), value < 0L, bitOffset, byteLength);
    }
    public byte[] Encode(uint value)
    {
        return Encode(value, 0, 0);
    }
    public byte[] Encode(uint value, int bitOffset)
    {
        return Encode(value, bitOffset, 0);
    }
    public byte[] Encode(uint value, int bitOffset, int byteLength)
    {
        return EncodeCore(value, false, bitOffset, byteLength);
    }
    public byte[] Encode(int value)
    {
        return Encode(value, 0, 0);
    }
    public byte[] Encode(int value, int bitOffset)
    {
        return Encode(value, bitOffset, 0);
    }
    public byte[] Encode(int value, int bitOffset, int byteLength)
    {
        return EncodeCore((ulong)(value < 0 ? -value : value), value < 0, bitOffset, byteLength);
    }
    public byte[] Encode(ushort value)
    {
        return Encode(value, 0, 0);
    }
    public byte[] Encode(ushort value, int bitOffset)
    {
        return Encode(value, bitOffset, 0);
    }
    public byte[] Encode(ushort value, int bitOffset, int byteLength)
    {
        return EncodeCore(value, false, bitOffset, byteLength);
    }
    public byte[] Encode(short value)
    {
        return Encode(value, 0, 0);
    }
    public byte[] Encode(short value, int bitOffset)
    {
        return Encode(value, bitOffset, 0);
    }
    public byte[] Encode(short value, int bitOffset, int byteLength)
    {
        return EncodeCore((ulong)(value < 0 ? -value : value), value < 0, bitOffset, byteLength);
    }
    private byte[] EncodeCore(ulong magnitude, bool negative, int bitOffset, int byteLength)
    {
        if (bitOffset < 0 || byteLength < 0)
        {
            throw new ArgumentOutOfRangeException(StringDecoder.Lookup(-1765057367), StringDecoder.Lookup(-1765057162));
        }
        // An explicit byteLength below (bitOffset + width) / 8, in integer division, is rejected;
        // a byteLength of 0 requests automatic sizing.
        if (0 < byteLength && byteLength < (bitOffset + GetBitWidth()) / 8)
        {
            throw new ArgumentException(StringDecoder.Lookup(-1765057196) + byteLength.ToString() + StringDecoder.Lookup(-1765057205));
        }
        if (byteLength == 0)
        {
            // Minimum bytes for the offset, the sign bit and the magnitude: signed width 7 at
            // bitOffset 3 needs ceil(11 / 8) = 2 bytes.
            byteLength = (int)Math.Ceiling((bitOffset + (IsSigned() ? 1 : 0) + GetBitWidth()) / 8d);
        }
        byte[] result = new byte[byteLength];
        if (IsSigned())
        {
            if (negative)
            {
                // The sign bit takes the first bit at bitOffset, counting from the high bit of
                // each byte, and the magnitude starts one bit later. At offset 3 the sign is mask
                // 0x10 of byte 0.
                result[bitOffset / 8] |= (byte)(128 >> bitOffset % 8);
            }
            bitOffset++;
        }
        // Bits are set greedily from the highest place value down, so unsigned width 12 with 0xABC
        // at offset 0 yields bytes 0xAB and 0xC0.
        ulong bitValue = 1UL << (GetBitWidth() - 1);
        for (int i = 0; i < GetBitWidth(); i++)
        {
            int bit = (bitOffset + i) % 8;
            int index = (bitOffset + i) / 8;
            // A magnitude above the maximum sets every bit it can and so saturates: width 3 with 9
            // sets 4, 2 and 1, and encodes as 7.
            if (bitValue <= magnitude)
            {
                byte mask = (byte)(128 >> bit);
                result[index] |= mask;
                magnitude -= bitValue;
            }
            bitValue >>= 1;
        }
        return result;
    }
    public ulong DecodeUnsigned(byte data)
    {
        return DecodeUnsigned(data, 0);
    }
    /// <summary>
    /// On a signed codec the unsigned readers return the magnitude and drop the sign.
    /// </summary>
    public ulong DecodeUnsigned(byte data, int bitOffset)
    {
        ulong magnitude;
        bool negative;
        DecodeCore(data, bitOffset, out magnitude, out negative);
        return magnitude;
    }
    public long DecodeSigned(byte data)
    {
        return DecodeSigned(data, 0);
    }
    public long DecodeSigned(byte data, int bitOffset)
    {
        ulong magnitude;
        bool negative;
        DecodeCore(data, bitOffset, out magnitude, out negative);
        // A set sign with zero magnitude decodes to 0, so no negative zero reaches the caller.
        if (!negative)
        {
            return (long)magnitude;
        }
        return -(long)magnitude;
    }
    public ulong DecodeUnsigned(byte[] data)
    {
        return DecodeUnsigned(data, 0);
    }
    public ulong DecodeUnsigned(byte[] data, int bitOffset)
    {
        ulong magnitude;
        bool negative;
        DecodeCore(data, bitOffset, out magnitude, out negative);
        return magnitude;
    }
    public long DecodeSigned(byte[] data)
    {
        return DecodeSigned(data, 0);
    }
    public long DecodeSigned(byte[] data, int bitOffset)
    {
        ulong magnitude;
        bool negative;
        DecodeCore(data, bitOffset, out magnitude, out negative);
        if (!negative)
        {
            return (long)magnitude;
        }
        return -(long)magnitude;
    }
    public uint DecodeUInt32(byte data)
    {
        return DecodeUInt32(data, 0);
    }
    public uint DecodeUInt32(byte data, int bitOffset)
    {
        ulong magnitude;
        bool negative;
        DecodeCore(data, bitOffset, out magnitude, out negative);
        // In the default unchecked context, this narrowing keeps only the low bits when the field
        // is wider than the target type.
        return (uint)magnitude;
    }
    public int DecodeInt32(byte data)
    {
        return DecodeInt32(data, 0);
    }
    public int DecodeInt32(byte data, int bitOffset)
    {
        ulong magnitude;
        bool negative;
        DecodeCore(data, bitOffset, out magnitude, out negative);
        if (!negative)
        {
            return (int)magnitude;
        }
        return -(int)magnitude;
    }
    public uint DecodeUInt32(byte[] data)
    {
        return DecodeUInt32(data, 0);
    }
    public uint DecodeUInt32(byte[] data, int bitOffset)
    {
        ulong magnitude;
        bool negative;
        DecodeCore(data, bitOffset, out magnitude, out negative);
        return (uint)magnitude;
    }
    public int DecodeInt32(byte[] data)
    {
        return DecodeInt32(data, 0);
    }
    public int DecodeInt32(byte[] data, int bitOffset)
    {
        ulong magnitude;
        bool negative;
        DecodeCore(data, bitOffset, out magnitude, out negative);
        if (!negative)
        {
            return (int)magnitude;
        }
        return -(int)magnitude;
    }
    public ushort DecodeUInt16(byte data)
    {
        return DecodeUInt16(data, 0);
    }
    public ushort DecodeUInt16(byte data, int bitOffset)
    {
        ulong magnitude;
        bool negative;
        DecodeCore(data, bitOffset, out magnitude, out negative);
        return (ushort)magnitude;
    }
    public short DecodeInt16(byte data)
    {
        return DecodeInt16(data, 0);
    }
    public short DecodeInt16(byte data, int bitOffset)
    {
        ulong magnitude;
        bool negative;
        DecodeCore(data, bitOffset, out magnitude, out negative);
        return (short)(negative ? -(int)magnitude : (int)magnitude);
    }
    public ushort DecodeUInt16(byte[] data)
    {
        return DecodeUInt16(data, 0);
    }
    public ushort DecodeUInt16(byte[] data, int bitOffset)
    {
        ulong magnitude;
        bool negative;
        DecodeCore(data, bitOffset, out magnitude, out negative);
        return (ushort)magnitude;
    }
    public short DecodeInt16(byte[] data)
    {
        return DecodeInt16(data, 0);
    }
    public short DecodeInt16(byte[] data, int bitOffset)
    {
        ulong magnitude;
        bool negative;
        DecodeCore(data, bitOffset, out magnitude, out negative);
        return (short)(negative ? -(int)magnitude : (int)magnitude);
    }
    /// <summary>
    /// Reads the layout EncodeCore writes. The array must hold every bit from bitOffset through the
    /// sign and magnitude bits, or indexing throws.
    /// </summary>
    private void DecodeCore(byte[] data, int bitOffset, out ulong magnitude, out bool negative)
    {
        if (bitOffset < 0)
        {
            throw new ArgumentOutOfRangeException(StringDecoder.Lookup(-1765057246), StringDecoder.Lookup(-1765057162));
        }
        magnitude = 0UL;
        negative = false;
        if (IsSigned())
        {
            byte signMask = (byte)(128 >> bitOffset % 8);
            if ((data[bitOffset / 8] & signMask) == signMask)
            {
                negative = true;
            }
            bitOffset++;
        }
        ulong bitValue = 1UL << (GetBitWidth() - 1);
        for (int i = 0; i < GetBitWidth(); i++)
        {
            int bit = (bitOffset + i) % 8;
            int index = (bitOffset + i) / 8;
            byte mask = (byte)(128 >> bit);
            if ((data[index] & mask) == mask)
            {
                magnitude = magnitude + bitValue;
            }
            bitValue >>= 1;
        }
    }
    private void DecodeCore(byte data, int bitOffset, out ulong magnitude, out bool negative)
    {
        if (bitOffset < 0)
        {
            throw new ArgumentOutOfRangeException(StringDecoder.Lookup(-1765057257), StringDecoder.Lookup(-1765057162));
        }
        // Rejects the call when bitOffset plus the magnitude width exceeds the 8 bits of the
        // single byte.
        if (bitOffset + GetBitWidth() > 8)
        {
            throw new ArgumentOutOfRangeException(StringDecoder.Lookup(-1765057252), StringDecoder.Lookup(-1765057265));
        }
        magnitude = 0UL;
        negative = false;
        if (IsSigned())
        {
            byte signMask = (byte)(128 >> bitOffset % 8);
            if ((data & signMask) == signMask)
            {
                negative = true;
            }
            bitOffset++;
        }
        // Same most-significant-first accumulation as the array variant, with every bit taken from
        // the one byte.
        ulong bitValue = 1UL << (GetBitWidth() - 1);
        for (int i = 0; i < GetBitWidth(); i++)
        {
            int bit = (bitOffset + i) % 8;
            byte mask = (byte)(128 >> bit);
            if ((data & mask) == mask)
            {
                magnitude = magnitude + bitValue;
            }
            bitValue >>= 1;
        }
    }
}
