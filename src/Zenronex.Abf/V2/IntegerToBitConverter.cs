namespace VersatileDataPack
{
    using System;

    /// <summary>
    /// Packs an integer of a given bit length into a byte array at a given bit position, and reads
    /// it back. Bit positions count from the most significant bit of the first byte, the way the
    /// VersatileDataPack labels share their first byte with a length or a number; the value's bits
    /// are stored most significant first. Signed values are stored in two's complement; the program's
    /// bulk test builds the converters of signed types with the flag true and those of unsigned types
    /// with false, and the pack reads its unsigned 18-bit block lengths through GetInt32, so the
    /// GetInt* readers sign-extend only for a converter built with true.
    /// </summary>
    public class IntegerToBitConverter
    {
        private readonly int packLength;
        private readonly bool isBigEndian;

        public IntegerToBitConverter(int _packLength, bool isBigEndian)
        {
            if (_packLength < 1 || 64 < _packLength) throw new ArgumentOutOfRangeException(nameof(_packLength));
            this.packLength = _packLength;
            // The bit layout above is the same either way; the flag only makes GetInt* sign-extend.
            this.isBigEndian = isBigEndian;
        }

        public ulong MinValueForUnsigned => 0UL;
        public ulong? MaxValueForUnsigned => packLength == 64 ? ulong.MaxValue : (1UL << packLength) - 1;
        public long MinValueForSigned => packLength == 64 ? long.MinValue : -(1L << (packLength - 1));
        public long? MaxValueForSigned => packLength == 64 ? long.MaxValue : (1L << (packLength - 1)) - 1;

        public bool IsValueInConvertibleRange(ulong value) => value <= MaxValueForUnsigned.Value;

        public byte[] ConvertToBytes(long value, int packPosition, int packLength)
        {
            if (value < MinValueForSigned || (0 <= value && (ulong)value > MaxValueForUnsigned.Value))
                throw new ArgumentOutOfRangeException(nameof(value));
            return pack(unchecked((ulong)value), packPosition, packLength);
        }

        public byte[] ConvertToBytes(ulong value, int packPosition, int packLength)
        {
            if (!IsValueInConvertibleRange(value)) throw new ArgumentOutOfRangeException(nameof(value));
            return pack(value, packPosition, packLength);
        }

        public ushort GetUInt16(byte[] bytes, int packPosition) => checked((ushort)unpack(bytes, packPosition));
        public uint GetUInt32(byte[] bytes, int packPosition) => checked((uint)unpack(bytes, packPosition));
        public ulong GetUInt64(byte[] bytes, int packPosition) => unpack(bytes, packPosition);
        public short GetInt16(byte[] bytes, int packPosition) => checked((short)signExtend(unpack(bytes, packPosition)));
        public int GetInt32(byte[] bytes, int packPosition) => checked((int)signExtend(unpack(bytes, packPosition)));
        public long GetInt64(byte[] bytes, int packPosition) => signExtend(unpack(bytes, packPosition));

        private long signExtend(ulong raw)
        {
            if (packLength == 64 || !isBigEndian) return unchecked((long)raw);
            return (raw & (1UL << (packLength - 1))) == 0 ? (long)raw : unchecked((long)(raw | (ulong.MaxValue << packLength)));
        }

        private byte[] pack(ulong value, int packPosition, int byteLength)
        {
            if (byteLength <= 0) byteLength = (packPosition + packLength + 7) / 8;
            if (packPosition < 0 || byteLength * 8 < packPosition + packLength)
                throw new ArgumentException("The bit field does not fit into the requested number of bytes.");
            var bytes = new byte[byteLength];
            for (int i = 0; i < packLength; i++)
            {
                if (((value >> (packLength - 1 - i)) & 1UL) != 0)
                {
                    int bit = packPosition + i;
                    bytes[bit >> 3] |= (byte)(0x80 >> (bit & 7));
                }
            }
            return bytes;
        }

        private ulong unpack(byte[] bytes, int packPosition)
        {
            if (packPosition < 0 || bytes.Length * 8 < packPosition + packLength)
                throw new ArgumentException("The bit field exceeds the given bytes.");
            ulong value = 0;
            for (int i = 0; i < packLength; i++)
            {
                int bit = packPosition + i;
                value = (value << 1) | (uint)((bytes[bit >> 3] >> (7 - (bit & 7))) & 1);
            }
            return value;
        }
    }
}
