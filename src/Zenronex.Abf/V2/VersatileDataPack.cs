using System;
using global::VersatileDataPack;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Serialization;
using System.Xml.Xsl;

namespace Zenronex.Abf.V2
{
    public class VersatileDataPack
    {
        internal static bool debugVerbose;
        internal static bool debugCollectionVerbose;
        internal int reservedCounter;

        // DATA PACKING
        protected IntegerToBitConverter convertUInt6 = new IntegerToBitConverter(_packLength: 6, isBigEndian: false);
        protected IntegerToBitConverter convertUInt11 = new IntegerToBitConverter(_packLength: 11, isBigEndian: false);
        protected IntegerToBitConverter convertUInt12 = new IntegerToBitConverter(_packLength: 12, isBigEndian: false);
        protected IntegerToBitConverter convertUInt18 = new IntegerToBitConverter(_packLength: 18, isBigEndian: false);
        /// <summary>
        /// The X and Y converters define the XYSimpleValue bit layout. Changing their shifts
        /// changes how stored 6-byte values are decoded.
        /// </summary>
        protected RealToBitConverter convertXVal = new RealToBitConverter(_exponentBitShift: 22, _signBitShift: 5, presetWithFrequentValue: false, isBigEndian: false);//range := (2^27 * 2)^2 = 2^56= 72057594037927936: <-decimal digits-> 72,057,594,037,927,936; 31:64 63:128
        protected RealToBitConverter convertYVal = new RealToBitConverter(_exponentBitShift: 15, _signBitShift: 6, presetWithFrequentValue: false, isBigEndian: false);//range := (2^27 * 2)^2 = 2^56= 72057594037927936: <-decimal digits-> 72,057,594,037,927,936; 31:64 63:128

        // Creating object
        /// <summary>
        /// Creates an empty VersatileDataPack instance. To unpack data, a valid label should be followed to each packed object
        /// </summary>
        public VersatileDataPack()
        {
            this._memStream = new MemoryStream();
            IsUnpackCollectionContinued = IsUnpackDataCollection = false;
        }

        /// <summary>
        /// Creates a VersatileDataPack instance of a specified byte array representing the valid byte-image of VersatileDataPack
        /// </summary>
        /// <param name="byteImage"></param>
        public VersatileDataPack(byte[] byteImage)
        {
            this._memStream = new MemoryStream(byteImage, false);
            IsUnpackCollectionContinued = IsUnpackDataCollection = false;
        }

        protected VersatileDataFileWriter fileWriter;
        protected Action<long, int, object> actionBeforeWritingNewCollectionBlock;

        internal VersatileDataPack(byte[] mem, VersatileDataFileWriter fileWriter, Action<long, int, object> actionBeforeWritingNewCollectionBlock)
        {
            // A writable MemoryStream over a caller's array cannot grow. Writes land directly in
            // mem, and writing past its length throws.
            this._memStream = new MemoryStream(mem, true);//it prohibits the array to be resized, and it also reflect changes to the underlying bytearray
            this.fileWriter = fileWriter;
            this.actionBeforeWritingNewCollectionBlock = actionBeforeWritingNewCollectionBlock;
            IsUnpackCollectionContinued = IsUnpackDataCollection = false;
        }

        private bool isUnpackCollectionContinued;
        public bool IsUnpackCollectionContinued
        {
            get { return isUnpackCollectionContinued; }
            protected set { isUnpackCollectionContinued = value; }
        }

        private bool isUnpackDataCollection;
        public bool IsUnpackDataCollection
        {
            get { return isUnpackDataCollection; }
            protected set { isUnpackDataCollection = value; }
        }

        /// <summary>
        /// To improve the performance of VDP-unpacking, a new and reusable buffer-fetching scheme is introduced here. To handle local buffer images, simply VersatileDataCommonBuffer instance is wrapped and internalized as MemoryStream object
        /// </summary>
        /// <param name="buffer"></param>
        public VersatileDataPack(VersatileDataCommonBuffer buffer)
        {
            commonBuffer = buffer;
            // The stream covers only the StartIndex..Length window of the shared array, and the
            // buffer is marked Used to record that this pack owns it.
            this._memStream = new MemoryStream(buffer.ByteArray, buffer.StartIndex, buffer.Length, false);
            buffer.CurrentBufferState = VersatileDataCommonBuffer.Statuses.Used; // to use explicitly
            IsUnpackCollectionContinued = IsUnpackDataCollection = false;
        }

        protected VersatileDataCommonBuffer commonBuffer;
        public VersatileDataCommonBuffer CommonBuffer { get { return commonBuffer; } }
        protected VersatileDataFileReader fileReader;
        public VersatileDataPack(VersatileDataFileReader fileReader)
        {
            this.fileReader = fileReader;
            this.fileReader.AttachPack(this);
            commonBuffer = this.fileReader.ReadCommonBuffer();
            this._memStream = new MemoryStream(commonBuffer.ByteArray, commonBuffer.StartIndex, commonBuffer.Length, false);
            commonBuffer.CurrentBufferState = VersatileDataCommonBuffer.Statuses.Used; // to use explicitly
            IsUnpackCollectionContinued = IsUnpackDataCollection = false;
        }
        public VersatileDataPack(VersatileDataFileReader fileReader, long locateFilePosition)
        {
            this.fileReader = fileReader;
            this.fileReader.AttachPack(this);
            this.fileReader.Position = locateFilePosition;
            // Reading starts from locateFilePosition. The refillBuffer flag is passed to
            // ReadCommonBuffer to load the buffer for that position.
            commonBuffer = this.fileReader.ReadCommonBuffer(refillBuffer: true);
            this._memStream = new MemoryStream(commonBuffer.ByteArray, commonBuffer.StartIndex, commonBuffer.Length, false);
            commonBuffer.CurrentBufferState = VersatileDataCommonBuffer.Statuses.Used; // to use explicitly
            IsUnpackCollectionContinued = IsUnpackDataCollection = false;
        }

        // Setting object
        protected MemoryStream _memStream;
        protected ulong wholeCollectionByteLength;

        /// <summary>
        /// Dumps current byte image of this VersatileDataPack instance
        /// </summary>
        public byte[] ByteImage { get { return _memStream.ToArray(); } }

        /// <summary>
        /// To retrieve total length of this VersatileDataPack byte image in Int32
        /// </summary>
        public uint ByteImageLength { get { return (uint)_memStream.Length; } }

        /// <summary>
        /// To retrieve the current position of 'reading', also will assign the position. Value is within the range of [ 0, ByteImageLength ] inclusive.
        /// </summary>
        public uint PositionInVdpBuffer
        {
            get { return (uint)_memStream.Position; }
            set
            {
                // A uint can never be negative, so in practice only the upper bound is checked.
                // Position equal to ByteImageLength is allowed and means end of data.
                if (value < 0 || ByteImageLength < value) throw new ArgumentOutOfRangeException($"Value of PositionInVdpBuffer is out of permittable range!");
                _memStream.Position = (long)value;
            }
        }

        /// <summary>
        /// 'PositionInReadingFile' property starts to yield valid value only after using 'A Constructor with VersatileDataFileReader'. So, consistency on using constructor is really important to save data properly in random-access mode
        /// </summary>
        [Obsolete("Though this property is essential, but it might return inadequate value esp. just after long distance re-locate operation, e.g. to jump to the MeasurementIndex block")]
        public long PositionInReadingFile
        {
            get
            {
                // For file-backed reading, the in-buffer offset is mapped back to a file offset by
                // the reader.
                if (fileReader != null) return fileReader.getActualFilePosition(commonBuffer.StartIndex + _memStream.Position);
                if (fileWriter != null) return fileWriter.Position; // in writing state, PositioninReadingFile is identical to PositionInVdpBuffer
                throw new VersatileDataPackDataException("PositioninReadingFile property starts to yield valid value only after specifying a VersatileDataFileReader (i.e. in a form of constructor)");
            }
        }

        /// <summary>
        /// To rewind the pack position into the starting point of the pack
        /// </summary>
        public void Rewind()
        {
            if (0 < ByteImageLength) PositionInVdpBuffer = 0;
        }

        /// <summary>
        /// Shrinks the byte length of ByteImage to zero, and reset the position index to zero. Effectively, it is identical to create a new instance of a same kind
        /// </summary>
        public void ShrinkToZero()
        {
            _memStream.SetLength(0);
            _memStream.Position = (long)0;
        }

        /// <summary>
        /// To replace the MemoryStream instance with another one. Useful when re-using this VersatileDataPack with the same object reference
        /// </summary>
        /// <param name="buffer"></param>
        public void SwitchCommonBuffer(VersatileDataCommonBuffer buffer)
        {
            _memStream = new MemoryStream(buffer.ByteArray, buffer.StartIndex, buffer.Length, false);
            commonBuffer = buffer;
            buffer.CurrentBufferState = VersatileDataCommonBuffer.Statuses.Used; // to use explicitly
            PositionInVdpBuffer = 0;
        }

        /// <summary>
        /// To replace the MemoryStream instance (based on 64bit integer position value in VersatileDataFileReader object) with another one. Useful when re-using this VersatileDataPack with the same object reference
        /// </summary>
        /// <param name="position"></param>
        [Obsolete("To improve the performance, Instead of using this, should directly assign VersatileDataFileReader reader.Position, and create a new VDP using the reader")]
        public void LocateFileReader(long position)
        {
            if (fileReader == null) return; // cannot handle on non-file base VDP
            fileReader.Position = position;
            SwitchCommonBuffer(fileReader.ReadCommonBuffer());
        }

        /// <summary>
        /// Label '61' corresponds to NULL data
        /// </summary>
        public void PackDataNull()
        {
            // The null label has no payload. 0x3D falls in the 0x38 to 0x3F constant range decoded
            // by UnpackData.
            byte[] temp = { 0x3d };//0b_00111101
            _memStream.Write(temp, 0, temp.Length);
        }

        /// <summary>
        /// Label '60' corresponds to NA data
        /// </summary>
        public void PackDataNA()
        {
            byte[] temp = { 0x3c };//0b_00111100
            _memStream.Write(temp, 0, temp.Length);
        }

        /// <summary>
        /// Label '62' corresponds to Boolean data 'false', while '63' does to 'true'
        /// </summary>
        public void PackData(bool value)
        {
            // Booleans take only the label byte, 0x3F for true and 0x3E for false.
            byte[] temp = { (byte)(value ? 0x3f : 0x3e) };//0b_0011111f
            _memStream.Write(temp, 0, temp.Length);
        }

        /// <summary>
        /// Label '8, 9, 16, 17, ...' corresponds to unsigned integer data of which bit length is one of [5, 11, 17, 23, 29] + [0, 1, ...] * 6.
        /// </summary>
        /// <param name="value"></param>
        public void PackData(TinyUInt value)
        {
            // TinyUInt is stored within the single label byte, at 6 bits from bit 2, below the
            // 0x40 string range.
            byte[] temp = convertUInt6.ConvertToBytes((uint)value, 2, 1);
            _memStream.Write(temp, 0, temp.Length);
        }

        /// <summary>
        /// Label '144, 145, 146, ...' corresponds to unsigned integer data of which bit length is one of [16, 28, 40, 52] + [0, 1, ...] * 12.
        /// </summary>
        /// <param name="value"></param>
        public void PackData(MiniUInt value)
        {
            byte[] temp = convertUInt12.ConvertToBytes((uint)value, 4, 2);
            // 0x90 sets the top nibble so that UnpackData reads this as MiniUInt rather than a
            // special symbol (0x80).
            temp[0] |= 0x90;
            _memStream.Write(temp, 0, temp.Length);
        }

        /// <summary>
        /// Label '129, 130, 131, 133, 133, ...' corresponds to unsigned integer data of which bit length is one of [4, 8,(should avoid 12), 16, 20, 24, 28, 32] + [0, 1, ...] * 12. Also, some of the label korepondiert with special meanings assigned for DATA-PACKING/COLLECTION-PACKING/PARSING process. Thus, it is advised to primarily read 'Data introduction document about VDP' or WAVE FILE FORMAT SPECIFICATION 1.(Yet be made in 2017) before using this label code
        /// </summary>
        /// <param name="value"></param>
        public void PackData(SpecialSymbols value)
        {
            byte[] temp = convertUInt12.ConvertToBytes((uint)value, 4, 2);
            temp[0] |= 0x80;
            _memStream.Write(temp, 0, temp.Length);
        }

        /// <summary>
        /// Label '192' corresponds to signed 2 byte-length integer data
        /// </summary>
        /// <param name="value"></param>
        public void PackData(Int16 value)
        {
            byte[] temp = new byte[1 + 2];
            temp[0] |= 0b_11000000;
            Buffer.BlockCopy(BitConverter.GetBytes(value), 0, temp, 1, 2);
            _memStream.Write(temp, 0, temp.Length);
        }

        /// <summary>
        /// Label '193' corresponds to unsigned 2 byte-length integer data
        /// </summary>
        /// <param name="value"></param>
        public void PackData(UInt16 value)
        {
            byte[] temp = new byte[1 + 2];
            temp[0] |= 0b_11000001;
            Buffer.BlockCopy(BitConverter.GetBytes(value), 0, temp, 1, 2);
            _memStream.Write(temp, 0, temp.Length);
        }

        /// <summary>
        /// Label '194' corresponds to signed 4 byte-length integer data
        /// </summary>
        /// <param name="value"></param>
        public void PackData(int value)
        {
            byte[] temp = new byte[1 + 4];
            temp[0] |= 0x_C2;//0b_11000010
            Buffer.BlockCopy(BitConverter.GetBytes(value), 0, temp, 1, 4);
            _memStream.Write(temp, 0, temp.Length);
        }

        /// <summary>
        /// Label '195' corresponds to unsigned 4 byte-length integer data
        /// </summary>
        /// <param name="value"></param>
        public void PackData(uint value)
        {
            byte[] temp = new byte[1 + 4];
            temp[0] |= 0b_11000011;
            Buffer.BlockCopy(BitConverter.GetBytes(value), 0, temp, 1, 4);
            _memStream.Write(temp, 0, temp.Length);
        }

        /// <summary>
        /// Label '196' corresponds to signed 8 byte-length integer data
        /// </summary>
        /// <param name="value"></param>
        public void PackData(Int64 value)
        {
            byte[] temp = new byte[1 + 8];
            temp[0] |= 0b_11000100;
            Buffer.BlockCopy(BitConverter.GetBytes(value), 0, temp, 1, 8);
            _memStream.Write(temp, 0, temp.Length);
        }

        /// <summary>
        /// Label '197' corresponds to unsigned 8 byte-length integer data
        /// </summary>
        /// <param name="value"></param>
        public void PackData(UInt64 value)
        {
            byte[] temp = new byte[1 + 8];
            temp[0] |= 0b_11000101;
            Buffer.BlockCopy(BitConverter.GetBytes(value), 0, temp, 1, 8);
            _memStream.Write(temp, 0, temp.Length);
        }

        /// <summary>
        /// Label '198' corresponds to floating point real data typically platform of IEEE 754 single precision type
        /// </summary>
        /// <param name="value"></param>
        public void PackData(Single value)
        {
            byte[] temp = new byte[1 + 4];
            temp[0] |= 0b_11000110;
            Buffer.BlockCopy(BitConverter.GetBytes(value), 0, temp, 1, 4);
            _memStream.Write(temp, 0, temp.Length);
        }

        /// <summary>
        /// Label '199' corresponds to floating point real data typically platform of IEEE 754 double precision type
        /// </summary>
        /// <param name="value"></param>
        public void PackData(Double value)
        {
            byte[] temp = new byte[1 + 8];
            temp[0] |= 0b_11000111;
            Buffer.BlockCopy(BitConverter.GetBytes(value), 0, temp, 1, 8);
            _memStream.Write(temp, 0, temp.Length);
        }

        /// <summary>
        /// Label '208' corresponds to 128 bit length precise decimal floating point number
        /// </summary>
        public void PackData(Decimal value)
        {
            byte[] temp = new byte[1 + 16];
            temp[0] |= 0b_11010000;
            Buffer.BlockCopy(Decimal.GetBits(value), 0, temp, 1, 16);
            _memStream.Write(temp, 0, temp.Length);
        }

        /// <summary>
        /// Label '209' corresponds to integer data calculated from two double-type values of which total length is between 4 bit and 60 bit, not including 16, 28, 40, 52 bit
        /// </summary>
        public void PackData(XYSimpleValue value)
        {
            byte[] bufferX = convertXVal.ConvertToBytes(value.X, 8, 7);
            // X is written from bit 8 so that the label byte comes first. Y starts at bit 35, 27
            // bits after X, and both buffers are 7 bytes long.
            byte[] bufferY = convertYVal.ConvertToBytes(value.Y, 35, 7);
            bufferX[0] |= 0x_D1;//0b_1101_0001
            // Bytes 4 to 6 are shared by the end of X and the start of Y, so Y is ORed in. Bytes 0
            // to 3 contain X and the label only.
            for (int i = 4; i < 7; i++) bufferX[i] |= bufferY[i];
            _memStream.Write(bufferX, 0, bufferX.Length);
        }

        /// <summary>
        /// Label '210' corresponds to time duration/interval measured by 64bit tick count
        /// </summary>
        public void PackData(TimeSpan value)
        {
            byte[] temp = new byte[1 + 8];
            temp[0] |= 0b_11010010;
            // Only TotalSeconds as a double is stored, not the tick count.
            Buffer.BlockCopy(BitConverter.GetBytes(value.TotalSeconds), 0, temp, 1, 8);
            _memStream.Write(temp, 0, temp.Length);
        }

        /// <summary>
        /// Label '211' corresponds to a specified time instance
        /// </summary>
        public void PackData(DateTime value)
        {
            byte[] temp = new byte[1 + 8];
            temp[0] |= 0x_D3;//0b_11010011
            Buffer.BlockCopy(BitConverter.GetBytes(value.ToBinary()), 0, temp, 1, 8);
            _memStream.Write(temp, 0, temp.Length);
        }

        /// <summary>
        /// Label '212' corresponds to a pair of single precision real numbers
        /// </summary>
        public void PackData(XYSinglePrecisionValue value)
        {
            byte[] temp = new byte[1 + 8];
            temp[0] |= 0x_D4;//0b_11010100
            Buffer.BlockCopy(BitConverter.GetBytes(value.X), 0, temp, 1, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(value.Y), 0, temp, 5, 4);
            _memStream.Write(temp, 0, temp.Length);
        }

        protected const int tinyStringMaxLength = 63;
        protected const int miniStringMaxLength = 2047;
        protected const int blockAccessUnitMaxLength = 262139;

        /// <summary>
        /// Label from '200' to '204' corresponds to a block of unstructured data in a form of ASCII-character-code string
        /// </summary>
        public void PackData(String value)
        {
            uint bytelength = (uint)Encoding.ASCII.GetByteCount(value);
            byte[] temp;
            // The choice of tiny, mini or 16-bit form must match byteLengthOfStringPacking
            // exactly, because collections copy that many bytes. For example, a 10-char string
            // takes 11 bytes and a 100-char string takes 102 bytes.
            if (bytelength < tinyStringMaxLength)// 1 6 B(63)->65 OK
            {
                temp = convertUInt6.ConvertToBytes(bytelength, packPosition: 2, packLength: 1);
                // 0x40 marks a tiny ASCII string. The 6-bit length fills the rest of the same
                // byte, so a string shorter than 63 bytes costs one header byte.
                temp[0] |= 0x_40; // assume that 1000 0000 (except for the very first byte by the convention it is 0x00) is omitted in ASCII-code for CR/LF, etc.
                _memStream.Write(temp, 0, temp.Length);
                temp = Encoding.ASCII.GetBytes(value);
                _memStream.Write(temp, 0, temp.Length);
            }
            else if (bytelength < miniStringMaxLength)//A2 5 B(8191)->8197 OK
            {
                temp = convertUInt11.ConvertToBytes(bytelength, packPosition: 5, packLength: 2);
                // 0xA0 with bit 3 clear marks ASCII. The UTF8 form uses 0xA8.
                temp[0] |= 0x_A0;
                _memStream.Write(temp, 0, temp.Length);
                temp = Encoding.ASCII.GetBytes(value);
                _memStream.Write(temp, 0, temp.Length);
            }
            else if (bytelength < UInt16.MaxValue) // 3-byteLongCounter(16bits)-size small block
            {
                temp = new byte[1 + 2];
                temp[0] |= 0b_11001000;
                Buffer.BlockCopy(BitConverter.GetBytes((UInt16)bytelength), 0, temp, 1, 2);
                _memStream.Write(temp, 0, temp.Length);
                temp = Encoding.ASCII.GetBytes(value);
                _memStream.Write(temp, 0, temp.Length);
            }
            else // 5-byteLongCounter(32bits)-size byte-data
            {
                temp = new byte[1 + 4];
                temp[0] |= 0b_11001010;
                Buffer.BlockCopy(BitConverter.GetBytes(bytelength), 0, temp, 1, 4);
                _memStream.Write(temp, 0, temp.Length);
                temp = Encoding.ASCII.GetBytes(value);
                _memStream.Write(temp, 0, temp.Length);
            }
        }

        /// <summary>
        /// Byte length of a packed single string data
        /// </summary>
        protected uint byteLengthOfStringPacking(string value)
        {
            byte notNecessary;
            return this.byteLengthOfStringPacking(value, out notNecessary);
        }
        /// <summary>
        /// Returns the full packed size (header plus bytes) and the header label, using the same
        /// thresholds as PackData(string).
        /// </summary>
        protected uint byteLengthOfStringPacking(string value, out byte header)
        {
            var bytelength = (uint)Encoding.ASCII.GetByteCount(value);
            if (bytelength < tinyStringMaxLength)
            {
                header = 0x_40;
                return bytelength + 1;
            }
            else if (bytelength < miniStringMaxLength)
            {
                header = 0x_A0;
                return bytelength + 2;
            }
            else if (bytelength < UInt16.MaxValue)
            {
                header = 0b_11001000;
                return bytelength + 3;
            }
            else
            {
                header = 0b_11001010;
                return bytelength + 5;
            }
        }

        /// <summary>
        /// Label from '201' to '203' and '232' to '235' corresponds to a block of unstructured data in a form of UTF16-character-code string
        /// </summary>
        /// Taking the strategy of LONG string for UTF8 encoding, of which counter bits is assumed to be 16 or 32 bit..
        /// So MINI string and TINY string (of which length-counter is 11 or 6 bits, respectively) is purely for ASCII
        public void PackData(String value, System.Text.Encoding encoding)
        {
            if (encoding == Encoding.ASCII)
            {
                PackData(value);
            }
            else if (encoding == Encoding.UTF8)
            {
                // UTF8 length is counted in encoded bytes, not chars. A 3-char string that needs 2
                // bytes per char therefore counts as 6.
                uint bytelength = (uint)Encoding.UTF8.GetByteCount(value);
                byte[] temp;
                // UTF8 has no tiny form. Even a short string takes a 2-byte header.
                if (bytelength < miniStringMaxLength)
                {
                    temp = convertUInt11.ConvertToBytes(bytelength, packPosition: 5, packLength: 2);
                    temp[0] |= 0x_A8;
                    _memStream.Write(temp, 0, temp.Length);
                    temp = Encoding.UTF8.GetBytes(value);
                    _memStream.Write(temp, 0, temp.Length);
                }
                else if (bytelength < UInt16.MaxValue)
                {
                    temp = new byte[1 + 2];
                    temp[0] |= 0b_11001001;
                    Buffer.BlockCopy(BitConverter.GetBytes((UInt16)bytelength), 0, temp, 1, 2);
                    _memStream.Write(temp, 0, temp.Length);
                    temp = Encoding.UTF8.GetBytes(value);
                    _memStream.Write(temp, 0, temp.Length);
                }
                else
                {
                    temp = new byte[1 + 4];
                    temp[0] |= 0b_11001011;
                    Buffer.BlockCopy(BitConverter.GetBytes(bytelength), 0, temp, 1, 4);
                    _memStream.Write(temp, 0, temp.Length);
                    temp = Encoding.UTF8.GetBytes(value);
                    _memStream.Write(temp, 0, temp.Length);
                }
            }
            else
                throw new VersatileDataPackDataException("PackData(string data, Encoding coder) only support the Encoding.ASCII and the Encoding.UTF8 at this moment");
        }

        protected uint byteLengthOfStringPacking(string value, System.Text.Encoding encoding)
        {
            byte noResult;
            return this.byteLengthOfStringPacking(value, encoding, out noResult);
        }

        protected uint byteLengthOfStringPacking(string value, System.Text.Encoding encoding, out byte header)
        {
            if (encoding == Encoding.ASCII)
            {
                return this.byteLengthOfStringPacking(value, out header);
            }
            else if (encoding == Encoding.UTF8)
            {
                var bytelength = (uint)Encoding.UTF8.GetByteCount(value);
                if (bytelength < miniStringMaxLength)
                {
                    header = 0x_A8;
                    return bytelength + 2;
                }
                else if (bytelength < UInt16.MaxValue)
                {
                    header = 0b_11001001;
                    return bytelength + 3;
                }
                else
                {
                    header = 0b_11001011;
                    return bytelength + 5;
                }
            }
            else
                throw new VersatileDataPackDataException("PackData(string data, Encoding coder) only support the Encoding.ASCII and the Encoding.UTF8 at this moment");
        }

        /// <summary>
        /// Label '176', '204' or '206' corresponds to a block of native binary data. No additional encoding scheme applied
        /// </summary>
        public void PackData(Byte[] value)
        {
            byte[] temp;
            // Byte arrays have no 1-byte form. They use the 11-bit, 16-bit or 32-bit length
            // header.
            if (value.Length < miniStringMaxLength)
            {
                temp = convertUInt11.ConvertToBytes(value.Length, packPosition: 5, packLength: 2);
                temp[0] |= 0x_B0;
                _memStream.Write(temp, 0, temp.Length);
                _memStream.Write(value, 0, value.Length);
            }
            else if (value.Length < UInt16.MaxValue)
            {
                temp = new byte[1 + 2];
                temp[0] |= 0b_11001100;
                Buffer.BlockCopy(BitConverter.GetBytes((UInt16)value.Length), 0, temp, 1, 2);
                _memStream.Write(temp, 0, temp.Length);
                _memStream.Write(value, 0, value.Length);
            }
            else
            {
                temp = new byte[1 + 4];
                temp[0] |= 0b_11001110;
                Buffer.BlockCopy(BitConverter.GetBytes((UInt32)value.Length), 0, temp, 1, 4);
                _memStream.Write(temp, 0, temp.Length);
                _memStream.Write(value, 0, value.Length);
            }
        }
        protected long byteLengthOfByteArrayPacking(byte[] value)
        {
            byte result;
            return this.byteLengthOfByteArrayPacking(value, out result);
        }
        protected long byteLengthOfByteArrayPacking(byte[] value, out byte header)
        {
            if (value.Length < miniStringMaxLength)
            {
                header = 0b_10110000;
                return value.Length + 2;
            }
            else if (value.Length < UInt16.MaxValue)
            {
                header = 0b_11001100;
                return value.Length + 3;
            }
            else
            {
                header = 0b_11001110;
                return value.Length + 5;
            }
        }

        /// <summary>
        /// By not applying any coding scheme, label '205' or '207' corresponds to a block of native binary data from value[startPos] to value[startPos + length] inclusive. Omitting startPos or length or both should make the full-range of source data be packed, while specifying either or both of them should cause either truncation or both sides of the source
        /// </summary>
        /// <param name="value"></param>
        /// <param name="startPos"></param>
        /// <param name="length"></param>
        public void PackData(VersatileDataPack value, long startPos = -1, long length = -1)
        {
            byte[] temp;
            // The source pack's read position is saved and restored later, so copying does not
            // disturb an ongoing read of that pack.
            var positionBake = value._memStream.Position;
            if (startPos < 0)
            {
                if (length < 0)
                    temp = value._memStream.ToArray();
                else
                {
                    if (value._memStream.Length <= length)
                        throw new VersatileDataPackDataException("PackData<VersatileDataPack>(pack, startPos, length) <= value.Length - startIdx");
                    if (int.MaxValue <= length)
                        throw new VersatileDataPackDataException("PackData<VersatileDataPack>(pack, startPos, length) : startpos, length, or both should be within the range of int data type");
                    temp = new byte[length];
                    value._memStream.Position = 0;
                    value._memStream.Read(temp, 0, (int)length);
                }
            }
            else
            {
                if (value._memStream.Length <= startPos)
                    throw new VersatileDataPackDataException("PackData<VersatileDataPack>(pack, startPos, length) : startpos, length, or both should be within the range of int data type");
                value._memStream.Position = startPos;
                if (length < 0)
                {
                    if (int.MaxValue <= value._memStream.Length - startPos)
                        throw new VersatileDataPackDataException("PackData<VersatileDataPack>(pack, startPos, length) : startpos, length, or both should be within the range of int data type"); // while calling PackData<T>(IList<T> collection), T Type is byte[] and the packing processing may enter the this.packCollectionData<byte[]>(collectoin, 0xF0, temp => temp, true) and practically call PackData<VersatileDataPack>(.. ) while Preparing the valid input value as startIndex=-1, length=-1, and the length of collection T byte-array is done beyond int.MaxValue. In such a case, hence, startPos start loacaiton must be 0 in order to pass the value[0] through value[int.MaxValue] byte-range into PackData<VersatileDataPack>(value, -1,-1).
                    temp = new byte[value._memStream.Length - startPos];
                    value._memStream.Read(temp, 0, (int)(value._memStream.Length - startPos));
                }
                else
                {
                    if (value._memStream.Length <= startPos + length)
                        throw new VersatileDataPackDataException("PackData<VersatileDataPack>(pack, startPos, length) <= value.Length - startIdx");
                    if (int.MaxValue <= length - startPos)
                        throw new VersatileDataPackDataException("PackData<VersatileDataPack>(pack, startPos, length) : startpos, length, or both should be within the range of int data type");
                    temp = new byte[length];
                    value._memStream.Read(temp, 0, (int)length);
                }
            }
            value._memStream.Position = positionBake;
            byte[] label;
            // Up to 65534 bytes use label 0xCD with a 2-byte length. Longer data uses 0xCF with a
            // 4-byte length.
            if (temp.Length < UInt16.MaxValue)
            {
                label = new byte[1 + 2];
                label[0] |= 0x_CD;//11001101
                Buffer.BlockCopy(BitConverter.GetBytes((UInt16)temp.Length), 0, label, 1, 2);
                _memStream.Write(label, 0, label.Length);
                _memStream.Write(temp, 0, temp.Length);
            }
            else
            {
                label = new byte[1 + 4];
                label[0] |= 0x_CF;//11001111
                Buffer.BlockCopy(BitConverter.GetBytes((UInt32)temp.Length), 0, label, 1, 4);
                _memStream.Write(label, 0, label.Length);
                _memStream.Write(temp, 0, temp.Length);
            }
        }

        protected long byteLengthOfVDPPacking(VersatileDataPack value)
        {
            byte result;
            return this.byteLengthOfVDPPacking(value, out result);
        }
        /// <summary>
        /// The size matches PackData(VersatileDataPack) only for a whole-image copy.
        /// </summary>
        protected long byteLengthOfVDPPacking(VersatileDataPack value, out byte header)
        {
            long bytelength = value.ByteImageLength;
            if (bytelength < UInt16.MaxValue)
            {
                header = 0x_CD;
                return bytelength + 3;
            }
            else
            {
                header = 0x_CF;
                return bytelength + 5;
            }
        }

        /// <summary>
        /// This generation 'PackData' method is only available for some primitive and fixed classes. Will throw VersatileDataPackDataException for invalid kind of type T such as classes instance
        /// </summary>
        public void PackData<T>(IList<T> collection)
        {
            // Only the listed element types are supported. Any other T throws rather than being
            // packed in some general way.
            if (typeof(T) == typeof(UInt16)) PackData(collection as IList<ushort>);
            else if (typeof(T) == typeof(Int16)) PackData(collection as IList<Int16>);
            else if (typeof(T) == typeof(UInt32)) PackData(collection as IList<uint>);
            else if (typeof(T) == typeof(Int32)) PackData(collection as IList<int>);
            else if (typeof(T) == typeof(UInt64)) PackData(collection as IList<UInt64>);
            else if (typeof(T) == typeof(Int64)) PackData(collection as IList<Int64>);
            else if (typeof(T) == typeof(Single)) PackData(collection as IList<Single>);
            else if (typeof(T) == typeof(Double)) PackData(collection as IList<Double>);
            else if (typeof(T) == typeof(Decimal)) PackData(collection as IList<Decimal>);
            else if (typeof(T) == typeof(TimeSpan)) PackData(collection as IList<TimeSpan>);
            else if (typeof(T) == typeof(DateTime)) PackData(collection as IList<DateTime>);
            else if (typeof(T) == typeof(XYSinglePrecisionValue)) PackData(collection as IList<XYSinglePrecisionValue>);
            else throw new VersatileDataPackDataException("Should indicate the exact data type of T for generating instances - in the current case = " + typeof(T).ToString() + "#|| It warns genenric method 'PackData<T>(IList<T> collection)' is only available for some primitive and fixed classes. Will throw VersatileDataPackDataException for invalid kind of type T such as classes instance");
        }

        /// <summary>
        /// Label '224' corresponds to collection of Int16
        /// </summary>
        public void PackData(IList<Int16> collection)
        {
            this.packCollectionData<Int16>(collection, 0b_11100000, temp =>
            {
                var tempBuf = new byte[2] {
                        (byte)temp,
                        (byte)(temp >> 8)
                    };
                return tempBuf;
            }, 0);
        }
        /// <summary>
        /// Label '225' corresponds to collection of UInt16
        /// </summary>
        public void PackData(IList<UInt16> collection)
        {
            this.packCollectionData<UInt16>(collection, 0b_11100001, temp =>
            {
                var tempBuf = new byte[2] {
                        (byte)temp,
                        (byte)(temp >> 8)
                    };
                return tempBuf;
            }, 0);
        }
        /// <summary>
        /// Label '226' corresponds to collection of Int32
        /// </summary>
        public void PackData(IList<Int32> collection)
        {
            this.packCollectionData<Int32>(collection, 0b_11100010, temp =>
            {
                var tempBuf = new byte[4] {
                        (byte)temp,
                        (byte)(temp >> 8),
                        (byte)(temp >> 16),
                        (byte)(temp >> 24)
                    };
                return tempBuf;
            }, 0);
        }
        /// <summary>
        /// Label '227' corresponds to collection of UInt32
        /// </summary>
        public void PackData(IList<uint> collection)
        {
            this.packCollectionData<uint>(collection, 0b_11100011, temp =>
            {
                var tempBuf = new byte[4] {
                        (byte)temp,
                        (byte)(temp >> 8),
                        (byte)(temp >> 16),
                        (byte)(temp >> 24)
                    };
                return tempBuf;
            }, 0);
        }
        /// <summary>
        /// Label '228' corresponds to collection of Int64
        /// </summary>
        public void PackData(IList<Int64> collection)
        {
            this.packCollectionData<long>(collection, 0b_11100100, temp =>
            {
                var tempBuf = new byte[8] {
                        (byte)temp,
                        (byte)(temp >> 8),
                        (byte)(temp >> 16),
                        (byte)(temp >> 24),
                        (byte)(temp >> 32),
                        (byte)(temp >> 40),
                        (byte)(temp >> 48),
                        (byte)(temp >> 56)
                    };
                return tempBuf;
            }, 0);
        }
        /// <summary>
        /// Label '229' corresponds to collection of UInt64
        /// </summary>
        public void PackData(IList<UInt64> collection)
        {
            this.packCollectionData<UInt64>(collection, 0b_11100101, temp =>
            {
                var tempBuf = new byte[8] {
                        (byte)temp,
                        (byte)(temp >> 8),
                        (byte)(temp >> 16),
                        (byte)(temp >> 24),
                        (byte)(temp >> 32),
                        (byte)(temp >> 40),
                        (byte)(temp >> 48),
                        (byte)(temp >> 56)
                    };
                return tempBuf;
            }, 0);
        }
        /// <summary>
        /// Label '230' corresponds to collection of Single-type floating-point values
        /// </summary>
        public void PackData(IList<Single> collection)
        {
            this.packCollectionData<Single>(collection, 0b_11100110, temp =>
            {
                var buf = BitConverter.GetBytes(temp);
                var tempBuf = new byte[4] {
                        (byte)buf[0],
                        (byte)buf[1],
                        (byte)buf[2],
                        (byte)buf[3]
                    };
                return tempBuf;
            }, 0);
        }
        /// <summary>
        /// Label '231' corresponds to collection of Double-type floating-point values
        /// </summary>
        public void PackData(IList<Double> collection)
        {
            this.packCollectionData<Double>(collection, 0b_11100111, temp =>
            {
                var buf = BitConverter.GetBytes(temp);
                var tempBuf = new byte[8] {
                        (byte)buf[0],
                        (byte)buf[1],
                        (byte)buf[2],
                        (byte)buf[3],
                        (byte)buf[4],
                        (byte)buf[5],
                        (byte)buf[6],
                        (byte)buf[7]
                    };
                return tempBuf;
            }, 0);
        }
        /// <summary>
        /// Label '241' corresponds to collection of XYSimpleValue
        /// </summary>
        public void PackData(IList<XYSimpleValue> collection)
        {
            const int XYPackLength = 6;
            this.packCollectionData(collection, 0b_11110001,
                        temp => this.packXYSimpleValue(temp), XYPackLength);
        }

        /// <summary>
        /// Label '240' corresponds to collection of Decimal
        /// </summary>
        public void PackData(IList<Decimal> collection)
        {
            this.packCollectionData(collection, 0b_11110000,
                        temp =>
                        {
                            var buf = Decimal.GetBits(temp);
                            var tempBuf = new byte[16] {
                                    (byte)(buf[0]), (byte)(buf[0] >> 8), (byte)(buf[0] >> 16), (byte)(buf[0] >> 24),
                                    (byte)(buf[1]), (byte)(buf[1] >> 8), (byte)(buf[1] >> 16), (byte)(buf[1] >> 24),
                                    (byte)(buf[2]), (byte)(buf[2] >> 8), (byte)(buf[2] >> 16), (byte)(buf[2] >> 24),
                                    (byte)(buf[3]), (byte)(buf[3] >> 8), (byte)(buf[3] >> 16), (byte)(buf[3] >> 24)
                                };
                            return tempBuf;
                        }, 16);
        }

        /// <summary>
        /// Label '242' corresponds to collection of TimeSpan
        /// </summary>
        public void PackData(IList<TimeSpan> collection)
        {
            const int XYPackLength = 8;
            this.packCollectionData(collection, 0b_11110010,
                        temp =>
                        {
                            return BitConverter.GetBytes(temp.TotalSeconds);
                        }, XYPackLength);
        }

        /// <summary>
        /// Label '243' corresponds to collection of DateTime
        /// </summary>
        public void PackData(IList<DateTime> collection)
        {
            const int XYPackLength = 8;
            this.packCollectionData(collection, 0b_11110011,
                        temp =>
                        {
                            return BitConverter.GetBytes(temp.ToBinary());
                        }, XYPackLength);
        }

        /// <summary>
        /// Label '244' corresponds to collection of XYSinglePrecisionValue
        /// </summary>
        public void PackData(IList<XYSinglePrecisionValue> collection)
        {
            const int XYPackLength = 8;
            this.packCollectionData(collection, 0b_11110100,
                        temp =>
                        {
                            var tempBuf = new byte[8] {
                                    (byte)(BitConverter.GetBytes(temp.X)[0]), (byte)(BitConverter.GetBytes(temp.X)[1]), (byte)(BitConverter.GetBytes(temp.X)[2]), (byte)(BitConverter.GetBytes(temp.X)[3]),
                                    (byte)(BitConverter.GetBytes(temp.Y)[0]), (byte)(BitConverter.GetBytes(temp.Y)[1]), (byte)(BitConverter.GetBytes(temp.Y)[2]), (byte)(BitConverter.GetBytes(temp.Y)[3])
                                };
                            return tempBuf;
                        }, XYPackLength);
        }

        /// <summary>
        /// Packs a fixed-size element collection. A collection whose total length plus 4 bytes per
        /// block stays within blockAccessUnitMaxLength is written as one labelled run. Anything
        /// larger is split into blocks, and each block repeats startLabel followed by its own
        /// 3-byte block header.
        /// </summary>
        private void packCollectionData<T>(IList<T> collection, byte startLabel, Func<T, byte[]> getPackedTemp, int suppliedCollementItemByteLength)
        {
            var collectionElementCount = collection.Count;
            // When suppliedCollementItemByteLength is 0, the element size comes from
            // Marshal.SizeOf, so the lambda must return at least that many bytes. For example,
            // Int16 gives 2 and Double gives 8. Types whose packed form differs from their
            // marshalled size (XYSimpleValue 6, Decimal 16, TimeSpan, DateTime and
            // XYSinglePrecisionValue 8) pass an explicit length instead.
            var collectionElementByteLength = suppliedCollementItemByteLength == 0 ? Marshal.SizeOf(typeof(T)) : suppliedCollementItemByteLength;
            long collectionByteLength = collectionElementCount * collectionElementByteLength;
            if (this.writeCollectionTypeToStreamAndReturnIfBlockPacking(collectionByteLength, startLabel))
            {
                // This is the number of whole elements that fit in one block. For 8-byte doubles
                // it is floor(262139 / 8) = 32767, which makes each full block 32767 * 8 = 262136
                // bytes. An element is never split across two blocks.
                var maxElementCountForEachBlock = (int)Math.Floor(VersatileDataPack.blockAccessUnitMaxLength / (double)collectionElementByteLength);
                var maxsizeOfCollectionForEachBlock = maxElementCountForEachBlock * collectionElementByteLength;
                var collectionIndex = 0;
                while (collectionIndex < collectionElementCount)
                {
                    // When writing to a file, the buffered bytes are flushed before the block
                    // label is written. That way fileWriter.Position is the file offset where this
                    // block starts, and the callback can record it together with the index and
                    // first element of the block.
                    if (this.actionBeforeWritingNewCollectionBlock != null && this.fileWriter != null)
                    {
                        this.fileWriter.WriteBufferAndClear();
                        // Given parameter is not restricted to UInt32 but it can be as long as Int64
                        this.actionBeforeWritingNewCollectionBlock(this.fileWriter.Position, collectionIndex, collection[collectionIndex]);
                    }
                    _memStream.WriteByte(startLabel);

                    // The block is the last one when the remaining elements fit. For 100000
                    // doubles the blocks start at indices 0, 32767, 65534 and 98301, and only the
                    // block at 98301 (holding 1699 elements) is marked as the end.
                    bool isTheEndOfBlockPack = collectionElementCount <= (collectionIndex + maxElementCountForEachBlock);
                    // The last block carries only the remaining bytes. In the 100000-double
                    // example that is 800000 - 8 * 98301 = 13592 bytes. Every earlier block
                    // carries maxsizeOfCollectionForEachBlock.
                    int unitSizeInBlock = isTheEndOfBlockPack ? (int)(collectionByteLength - collectionElementByteLength * collectionIndex) : maxsizeOfCollectionForEachBlock;
                    // The block byte length is an 18-bit count spread over 3 bytes starting at bit
                    // 6. 262139 is below 2^18 = 262144, so a full block always fits.
                    var header = convertUInt18.ConvertToBytes((uint)unitSizeInBlock, 6, 3);
                    // Bits 0b101 mark a collection block header. The unpacker's check for labelH &
                    // 0b11000000 == 0b10000000 depends on this pattern.
                    header[0] |= 0b_10100000;
                    // 0x08 marks the first block of a collection.
                    if (collectionIndex == 0) header[0] |= 0b_00001000;
                    // 0x04 marks the last block. UnpackData sets IsUnpackCollectionContinued only
                    // when this bit is clear, which is what stops the block-joining loops.
                    if (isTheEndOfBlockPack) header[0] |= 0b_00000100;
                    _memStream.Write(header, 0, header.Length);
                    for (int i = 0; i < maxElementCountForEachBlock && collectionIndex + i < collectionElementCount; i++)
                    {
                        _memStream.Write(getPackedTemp(collection[collectionIndex + i]), 0, collectionElementByteLength);
                    }
                    // This advances by a full block count even on the last block. Overshooting is
                    // harmless because the while condition then ends the loop.
                    collectionIndex += maxElementCountForEachBlock;
                }
            }
            else
            {
                // In the single-run case the header written by
                // writeCollectionTypeToStreamAndReturnIfBlockPacking already holds the total
                // length, so elements follow with no further labels.
                foreach (var eachValue in collection)
                {
                    _memStream.Write(getPackedTemp(eachValue), 0, collectionElementByteLength);
                }
            }
        }
        /// <summary>
        /// Writes the collection type label, then either the total-length counter for block packing
        /// (returning true) or a single combined header for one run (returning false).
        /// </summary>
        private bool writeCollectionTypeToStreamAndReturnIfBlockPacking(long collectionByteLength, byte startLabel)//Assumed that collection type is supplied as UInt32 or smaller
        {
            // Collection labels always have their top three bits set. UnpackData uses this pattern
            // (label & 0b11100000 == 0b11100000) to tell a collection apart from a single value.
            startLabel |= 0b_11100000;
            _memStream.WriteByte(startLabel);

            // The total includes 4 bytes per block for the repeated startLabel and 3-byte block
            // header. For example, 100000 doubles give 800000 + ceil(800000 / 262139) * 4 = 800000
            // + 4 * 4 = 800016 bytes. Ten Int32 values give 40 + 1 * 4 = 44 bytes.
            var collectionByteLengthToBeInsertedIncludingCommaPositon =
                collectionByteLength + (long)(Math.Ceiling(collectionByteLength / ((double)blockAccessUnitMaxLength))) * 4;
            // Only a total above one block unit switches to block packing. 44 bytes is written as
            // a single run, while 800016 bytes is split into blocks.
            if (blockAccessUnitMaxLength < collectionByteLengthToBeInsertedIncludingCommaPositon)
            {
                if (UInt32.MaxValue < collectionByteLengthToBeInsertedIncludingCommaPositon)
                {
                    // The byte after the type label selects the width of the total counter.
                    // 0b111xxxxx means an 8-byte counter, which is used only when the total
                    // exceeds UInt32.MaxValue.
                    _memStream.WriteByte((byte)(0b_11100000));// label = 224, means 9byteLong counter
                    _memStream.Write(BitConverter.GetBytes((UInt64)collectionByteLengthToBeInsertedIncludingCommaPositon), 0, 8);
                }
                else
                {
                    // 0b110xxxxx means a 4-byte counter. On reading, UnpackData stores this value
                    // in wholeCollectionByteLength and loops back to read the first block label.
                    _memStream.WriteByte((byte)(0b_11000000));// label = 192, means 5byteLong counter
                    _memStream.Write(BitConverter.GetBytes((UInt32)collectionByteLengthToBeInsertedIncludingCommaPositon), 0, 4);
                }
                return true;
            }
            else
            {
                // A single-run collection gets one 18-bit header with flags 0b1000_1100. That is a
                // block header carrying both the first-block and last-block bits, so the unpacker
                // treats it exactly like a one-block collection.
                var header = convertUInt18.ConvertToBytes((uint)(collectionByteLength), 6, 3);
                header[0] |= 0b_10001100;
                _memStream.Write(header, 0, header.Length);
                return false;
            }
        }

        /// <summary>
        /// This method is NOT available right after 'UnpackData' method is called. Only 'VersatileDataPack Object' should be passed into the method in order to read its complete collection. To re-engage the unpacking progress, transect the VersatileDataPack object to the another variable (of which type is just VersatileDataPack)
        /// </summary>
        public void PackData(IList<String> collection)
        {
            // Each string is packed on its own and its full byte image is copied in. This element
            // length must equal byteLengthOfStringPacking, because the writer copies exactly that
            // many bytes.
            this.packCollectionData<String>(collection, 0b_11101000, temp =>
                {
                    var tempPack = new VersatileDataPack();
                    tempPack.PackData(temp);
                    return tempPack.ByteImage;
                },
                temp => this.byteLengthOfStringPacking(temp)
                );
        }

        public void PackData(IList<String> collection, Encoding encoding)
        {
            if (encoding == Encoding.ASCII)
            {
                PackData(collection);
            }
            else if (encoding == Encoding.UTF8)
            {
                // UTF8 strings use label 0b11101001. The unpacker treats labels 0b1000 and 0b1001
                // in the same way and decides the encoding from each element's own header.
                this.packCollectionData<String>(collection, 0b_11101001, temp =>
                {
                    var tempPack = new VersatileDataPack();
                    tempPack.PackData(temp, Encoding.UTF8);
                    return tempPack.ByteImage;
                },
                temp => this.byteLengthOfStringPacking(temp, Encoding.UTF8)
                );
            }
            else
                throw new VersatileDataPackDataException("PackData(IList<string>, Encoding) only support ASCII and UTF8 at this moment");
        }

        public void PackData(IList<byte[]> collection)
        {
            // Each byte array keeps its own length header. byteLengthOfByteArrayPacking has to
            // give the same total as PackData(byte[]) produces for that array.
            this.packCollectionData<byte[]>(collection, 0b_11101100, temp =>
                {
                    var tempPack = new VersatileDataPack();
                    tempPack.PackData(temp);
                    return tempPack.ByteImage;
                },
                temp => this.byteLengthOfByteArrayPacking(temp)
                );
        }

        public void PackData(IList<VersatileDataPack> collection)
        {
            // Each nested pack is stored as the whole byte image of a pack holding label 0xCD or
            // 0xCF. byteLengthOfVDPPacking measures the nested pack's full ByteImageLength, which
            // matches PackData(VersatileDataPack) only when it is called with no start or length.
            this.packCollectionData<VersatileDataPack>(collection, 0b_11101101, temp =>
               {
                   var tempPack = new VersatileDataPack();
                   tempPack.PackData(temp);
                   return tempPack.ByteImage;
               },
                temp => this.byteLengthOfVDPPacking(temp)
                );
        }

        /// <summary>
        /// Use of IEnumerable object is not recommended. According to my experience, it works only inside a single-block of VDP
        /// </summary>
        private void packCollectionData<T>(IList<T> collection, byte startLabel, Func<T, byte[]> getPackedTemp, Func<T, long> getLengthOfPacked)
        {
            var collectionElementCount = collection.Count;
            // getLengthOfPacked is called once here for the total, again while sizing each block,
            // and again for every write. It therefore has to return the same value every time for
            // the same element.
            var collectionByteLength = collection.Sum(elem => getLengthOfPacked(elem));
            if (this.writeCollectionTypeToStreamAndReturnIfBlockPacking(collectionByteLength, startLabel))
            {
                var collectionIndex = 0;
                while (collectionIndex < collectionElementCount)
                {
                    int maxsizeOfCollectionForEachBlock = 0, maxElementCountForEachBlock = 0;
                    for (int i = 0; collectionIndex + i < collectionElementCount; i++)
                    {
                        var nextUnitByteLength = getLengthOfPacked(collection[collectionIndex + i]);
                        if (blockAccessUnitMaxLength <= nextUnitByteLength)
                            throw new VersatileDataPackDataException("Every single unit(item)'s size should be smaller than " + VersatileDataPack.blockAccessUnitMaxLength + "Bytes in a collection of " + typeof(T).ToString() + " as item type");

                        // The check uses <=, so a block's content stays strictly below 262139
                        // bytes. The block length always fits in the 18-bit header.
                        if (blockAccessUnitMaxLength <= maxsizeOfCollectionForEachBlock + nextUnitByteLength)
                            break;
                        maxsizeOfCollectionForEachBlock += (int)nextUnitByteLength;
                        maxElementCountForEachBlock += 1;
                    }
                    if (this.actionBeforeWritingNewCollectionBlock != null && this.fileWriter != null)
                    {
                        this.fileWriter.WriteBufferAndClear();
                        // Given parameter is not restricted to UInt32 but it can be as long as Int64
                        this.actionBeforeWritingNewCollectionBlock(this.fileWriter.Position, collectionIndex, collection[collectionIndex]);
                    }
                    _memStream.WriteByte(startLabel);

                    bool isTheEndOfBlockPack = collectionElementCount <= (collectionIndex + maxElementCountForEachBlock);
                    var header = convertUInt18.ConvertToBytes((uint)maxsizeOfCollectionForEachBlock, 6, 3);
                    header[0] |= 0b_10100000;
                    if (collectionIndex == 0) header[0] |= 0b_00001000;
                    if (isTheEndOfBlockPack) header[0] |= 0b_00000100;
                    _memStream.Write(header, 0, header.Length);
                    for (int i = 0; i < maxElementCountForEachBlock; i++)
                    {
                        // Only the first getLengthOfPacked bytes of the element's image are
                        // written. If that length disagrees with the element's actual packed size,
                        // the output is cut short or padded.
                        _memStream.Write(getPackedTemp(collection[collectionIndex + i]), 0, (int)getLengthOfPacked(collection[collectionIndex + i]));
                    }
                    collectionIndex += maxElementCountForEachBlock;
                }
            }
            else
            {
                foreach (var eachValue in collection)
                {
                    _memStream.Write(getPackedTemp(eachValue), 0, (int)getLengthOfPacked(eachValue));
                }
            }
        }

        /// <summary>
        /// Reading this property consumes the next value from the stream and moves the position,
        /// just like UnpackData does.
        /// </summary>
        [Obsolete("Should not use this property for it only returns the data type, but actual data is internally retrieved and abandoned. Instead, should use UnpackData method.")]
        public Type DataType
        {
            get
            {
                object data;
                return this.UnpackData(out data);
            }
        }

        /// <summary>
        /// This method lets user to choose whether to get collection packs as it stands or get the collection pack restored as a single pack as, practically, List<T> type. Experience guides that the latter option SHOULD go with `shouldReturnAsListForCollection = true` because restoring the whole VDP block into a collection takes much less time than to restore the VDP item one by one.
        /// </summary>
        public Type UnpackData(out object data, bool shouldReturnAsListForCollection)
        {
            if (shouldReturnAsListForCollection)
            {
                System.Collections.IList concatenatedList = null;
                Type type = null;
                data = null;
                Type newType;
                object newData;
                do
                {
                    // Each call clears IsUnpackDataCollection and IsUnpackCollectionContinued
                    // before reading. Together these flags decide whether another block follows.
                    newType = this.UnpackData(out newData);
                    if (IsUnpackDataCollection)
                    {
                        if (concatenatedList == null)
                        {
                            // The element type comes from the returned IEnumerable<T> type. The
                            // List<T> is created once, when the first block is read.
                            var genericType = newType.GetGenericArguments().Single();
                            type = typeof(List<>).MakeGenericType(new Type[] { genericType });
                            concatenatedList = (System.Collections.IList)Activator.CreateInstance(type);
                        }
                        // Enumerating the block reads its bytes from this pack's stream. The block
                        // has to be consumed completely before the next UnpackData call, or the
                        // next label would be read from the middle of the data.
                        foreach (var value in (newData as System.Collections.IEnumerable))
                        {
                            concatenatedList.Add(value);
                        }
                    }
                }
                while (this.IsUnpackDataCollection && this.IsUnpackCollectionContinued);

                // If the first item read was not a collection, the single value is passed through
                // unchanged.
                data = concatenatedList == null ? newData : (object)concatenatedList;
                if (type != null)
                    return type;
                return newType;
            }
            else
                return this.UnpackData(out data);
        }

        /// <summary>
        /// Unpacks the next collection and keeps unpacking the following collection blocks as long as the collection is continued
        /// </summary>
        public System.Collections.Generic.IEnumerable<T> UnpackCollectionData<T>()
        {
            object initialEnumerator;
            do
            {
                var createdType = this.UnpackData(out initialEnumerator);
                if (!this.IsUnpackDataCollection) yield break;
                if (createdType != typeof(System.Collections.Generic.IEnumerable<T>)) yield break;
                var enumerator = (System.Collections.Generic.IEnumerable<T>)initialEnumerator;
                // The block's elements are read lazily from the shared stream. The loop condition
                // is checked only after the block has been fully enumerated, so the stream is
                // already at the next block label by then.
                foreach (var eachElem in enumerator)
                {
                    yield return eachElem;
                }
            }
            while (this.IsUnpackDataCollection && this.IsUnpackCollectionContinued);
        }

        /// <summary>
        /// For large size of collection data, calling of UnpackData method could be risky...
        /// Thus, the first portion of the collection (e.g. the data returned by UnpackData) is passed as a parameter, and
        /// the following collection blocks are unpacked while the collection is continued
        /// This enumerator makes partial reverse-engineering of UnpakData method, but the level of collectio nis restricte into 'one level deep' at this point
        /// </summary>
        /// <param name="enumerator"></param>
        /// <returns></returns>
        public System.Collections.Generic.IEnumerable<T> UnpackCollectionData<T>(System.Collections.Generic.IEnumerable<T> enumerator)
        {
            while (true)
            {
                foreach (var eachElem in enumerator)
                {
                    yield return eachElem;
                }
                if (!this.IsUnpackCollectionContinued) yield break;
                object nextEnumerator;
                var createdType = this.UnpackData(out nextEnumerator);
                if (!this.IsUnpackDataCollection) yield break;
                if (createdType != typeof(System.Collections.Generic.IEnumerable<T>)) yield break;
                enumerator = (System.Collections.Generic.IEnumerable<T>)nextEnumerator;
            }
        }

        /// <summary>
        /// Reads the next label and decodes one value or one collection block. The label's high
        /// bits choose the branch. A collection total-length counter is consumed silently, and the
        /// loop then moves on to the first block.
        /// </summary>
        public Type UnpackData(out object data)
        {
            byte label;
            byte labelH;
            while (true)
            {
                this.IsUnpackDataCollection = false;
                this.IsUnpackCollectionContinued = false;
                data = null;

                label = this.unpackDataLabel();
                // A label below 0b11100000 is a single value. Labels 0b111xxxxx are collection
                // type labels.
                if ((label & 0b_11100000) != 0b_11100000) // i.e. Not corresponding to any collection.
                {
                    if ((label & 0b_10000000) == 0)
                    {
                        if ((label & 0b__11000000) == 0)
                        {
                            // Labels 0x38 to 0x3F are constants that carry no payload. 0x3F is
                            // true, 0x3E false, 0x3D null and 0x3C NaN. 0x38 to 0x3B are not
                            // assigned and throw.
                            if ((label & 0b__11111000) == 0b__00111000)
                            {
                                switch (label & 0b_0111)
                                {
                                    case 7:
                                        data = (bool)true;
                                        return typeof(bool);
                                    case 6:
                                        data = (bool)false;
                                        return typeof(bool);
                                    case 5:
                                        data = null;
                                        return typeof(object);
                                    case 4:
                                        data = double.NaN;
                                        return typeof(double);
                                    default:
                                        throw new VersatileDataPackDataException(String.Format("Error@UnpackData(out object data): Invalid data label of 0b_number: 0b_0{0,7}", label));
                                }
                            }
                            else
                            {
                                // Other labels below 0x40 are TinyUInt values, with the number
                                // held in the label byte itself.
                                uint unpackLength = this.convertUInt6.GetUInt32(new byte[1] { label }, 2);
                                data = new TinyUInt(unpackLength);
                                return typeof(TinyUInt);
                            }
                        }
                        else
                        {
                            // Labels 0x40 to 0x7F are tiny ASCII strings whose 6-bit length is
                            // held in the label byte. The string's bytes follow directly.
                            uint unpackLength = this.convertUInt6.GetUInt32(new byte[1] { label }, 2);
                            data = Encoding.ASCII.GetString(this.unpackData_length(unpackLength));
                            return typeof(string);
                        }
                    }
                    else if ((label & 0b_11000000) == 0b_10000000)
                    {
                        if ((label & 0b_11100000) == 0b_10000000)
                        {
                            // Labels 0x80 to 0x8F are special symbols and 0x90 to 0x9F are
                            // MiniUInt values. Both carry a 12-bit number across the label and the
                            // next byte.
                            if ((label & 0b_11110000) == 0b_10000000)
                            {
                                labelH = this.unpackDataLabel();
                                uint symbolNum = this.convertUInt12.GetUInt32(new byte[2] { label, labelH }, 4);
                                data = (VersatileDataPack.SpecialSymbols)symbolNum;
                                return typeof(SpecialSymbols);
                            }
                            else
                            {
                                labelH = this.unpackDataLabel();
                                uint unpackLength = this.convertUInt12.GetUInt32(new byte[2] { label, labelH }, 4);
                                data = new MiniUInt(unpackLength);
                                return typeof(MiniUInt);
                            }

                        }
                        else if ((label & 0b_11110000) == 0b_10100000)
                        {
                            // Labels 0xA0 to 0xA7 are ASCII strings with an 11-bit length. 0xA8 to
                            // 0xAF are the UTF8 form.
                            if ((label & 0b_11111000) == 0b_10100000)
                            {
                                labelH = this.unpackDataLabel();
                                uint unpackLength = this.convertUInt11.GetUInt32(new byte[2] { label, labelH }, 5);
                                data = Encoding.ASCII.GetString(this.unpackData_length(unpackLength));
                                return typeof(string);
                            }
                            else
                            {
                                labelH = this.unpackDataLabel();
                                uint unpackLength = this.convertUInt11.GetUInt32(new byte[2] { label, labelH }, 5);
                                data = Encoding.UTF8.GetString(this.unpackData_length(unpackLength));
                                return typeof(string);
                            }
                        }
                        else
                        {
                            labelH = this.unpackDataLabel();
                            uint unpackLength = this.convertUInt12.GetUInt32(new byte[2] { label, labelH }, 4);
                            data = this.unpackData_length(unpackLength);
                            return typeof(byte[]);
                        }
                    }
                    else if ((label & 0b_11110000) == 0b_11000000)
                    {
                        // label = '192' ~ '199'
                        if ((label & 0b_11111000) == 0b_11000000)
                        {
                            // 0xC0 to 0xC7 are fixed-width numbers stored little-endian right
                            // after the label, taking 2, 4 or 8 bytes.
                            switch (label)
                            {
                                case 0b_11000000:
                                    {
                                        var bytes = this.unpackData_length(2);
                                        data = BitConverter.ToInt16(bytes, 0);
                                        return typeof(Int16);
                                    }
                                case 0b_11000001:
                                    {
                                        var bytes = this.unpackData_length(2);
                                        data = BitConverter.ToUInt16(bytes, 0);
                                        return typeof(UInt16);
                                    }
                                case 0b_11000010:
                                    {
                                        var bytes = this.unpackData_length(4);
                                        data = BitConverter.ToInt32(bytes, 0);
                                        return typeof(Int32);
                                    }
                                case 0b_11000011:
                                    {
                                        var bytes = this.unpackData_length(4);
                                        data = BitConverter.ToUInt32(bytes, 0);
                                        return typeof(uint);
                                    }
                                case 0b_11000100:
                                    {
                                        var bytes = this.unpackData_length(8);
                                        data = BitConverter.ToInt64(bytes, 0);
                                        return typeof(Int64);
                                    }
                                case 0b_11000101:
                                    {
                                        var bytes = this.unpackData_length(8);
                                        data = BitConverter.ToUInt64(bytes, 0);
                                        return typeof(UInt64);
                                    }
                                case 0b_11000110:
                                    {
                                        var bytes = this.unpackData_length(4);
                                        data = BitConverter.ToSingle(bytes, 0);
                                        return typeof(float);
                                    }
                                case 0b_11000111:
                                    {
                                        var bytes = this.unpackData_length(8);
                                        data = BitConverter.ToDouble(bytes, 0);
                                        return typeof(Double);
                                    }
                                default:
                                    throw new VersatileDataPackDataException("Error@ParseData(): In case of 0b_1100xxxx it should correspod to either ushort or ulong data.. This error raised.");
                            }
                        }
                        else
                        {
                            // 0xC8 to 0xCF are strings, byte arrays or nested packs with a 2-byte
                            // or 4-byte length counter.
                            return this.unpackStringByteArrayOrVDP(label, out data);
                        }
                    }
                    else
                    {
                        switch (label)
                        {
                            case 0b_11010000:
                                {
                                    var bytes = this.unpackData_length(16);
                                    var tempBytes = new int[4];
                                    System.Buffer.BlockCopy(bytes, 0, tempBytes, 0, 16);
                                    data = new decimal(tempBytes);
                                    return typeof(decimal);
                                }
                            case 0b_11010001:
                                {
                                    // XYSimpleValue takes 6 bytes after the label. X is read from
                                    // bit 0 and Y from bit 27, which is the writer's bit 8 and bit
                                    // 35 with the label byte left out.
                                    var bytes = this.unpackData_length(6);
                                    data = new XYSimpleValue(convertXVal.GetDouble(bytes, packPosition: 0), convertYVal.GetDouble(bytes, packPosition: 27));
                                    return typeof(XYSimpleValue);
                                }
                            case 0b_11010010:
                                {
                                    var bytes = this.unpackData_length(8);
                                    // TimeSpan is stored as a double number of seconds, so the
                                    // precision after a round trip is that of the double.
                                    data = TimeSpan.FromSeconds(BitConverter.ToDouble(bytes, 0));
                                    return typeof(TimeSpan);
                                }
                            case 0b_11010011:
                                {
                                    var bytes = this.unpackData_length(8);
                                    // DateTime uses ToBinary and FromBinary, which keep
                                    // DateTimeKind.
                                    data = DateTime.FromBinary(BitConverter.ToInt64(bytes, 0));
                                    return typeof(DateTime);
                                }
                            case 0b_11010100:
                                {
                                    var bytes = this.unpackData_length(8);
                                    data = new XYSinglePrecisionValue()
                                    {
                                        X = BitConverter.ToSingle(bytes, 0),
                                        Y = BitConverter.ToSingle(bytes, 4)
                                    };
                                    return typeof(XYSinglePrecisionValue);
                                }
                            default:
                                throw new VersatileDataPackDataException(String.Format("Error@ParseData(): Invalid data label (data[0] = 0x{0:X2}, data[1] = 0x{1:X2})", label, this.unpackDataLabel()));
                        }
                    }
                }
                else
                {
                    /* starting with label bits 0b_11100xxx*/
                    this.IsUnpackDataCollection = true;
                    int bytelength = 0;
                    labelH = this.unpackDataLabel();
                    if ((labelH & 0b_10000000) == 0)
                    {
                        throw new VersatileDataPackDataException("ParseData(): error in decoding block header for a collection" + label + ":" + labelH);
                    }
                    else if (((labelH & 0b_11000000) == 0b_10000000))
                    {
                        // Bit 0x04 clear means more blocks of the same collection follow.
                        if ((labelH & 0b_00000100) != 0b_00000100) // test the END-OF-COLLECTION flag
                            this.IsUnpackCollectionContinued = true;
                        var tempBytes = new byte[3] { labelH, 0x00, 0x00 };
                        Buffer.BlockCopy(this.unpackData_length(2), 0, tempBytes, 1, 2);
                        // The 3 header bytes hold the 18-bit byte length of this block only, not
                        // the whole collection.
                        bytelength = this.convertUInt18.GetInt32(tempBytes, 6);
                    }
                    else if ((labelH & 0b_11100000) == 0b_11000000)
                    {
                        var tempBytes = this.unpackData_length(4);
                        this.wholeCollectionByteLength = BitConverter.ToUInt32(tempBytes, 0);// Reset wholeByteLength regardless of 5 or 9 byte-counter
                        // This is a 4-byte total-length counter written ahead of block packing.
                        // The loop starts again to read the first block's label and header.
                        continue;
                    }
                    else if ((labelH & 0b_11100000) == 0b_11100000)
                    {
                        var tempBytes = this.unpackData_length(8);
                        this.wholeCollectionByteLength = BitConverter.ToUInt64(tempBytes, 0);// Reset wholeByteLength regardless of 5 or 9 byte-counter
                        continue;
                    }
                    else
                    {
                        break;
                    }

                    if ((label & 0b_11111000) == 0b_11100000) // label == 0b_1110_00xx, i.e ~[baseEnum + 0x00]
                    {
                        switch (label)
                        {
                            case 0b_11100000:
                                {
                                    // The returned collection is lazy. It reads elements from this
                                    // pack's current position when enumerated, so nothing else may
                                    // read from the pack until it has been consumed.
                                    data = new UnpackedCollection<Int16>(new IFEnumerableForUnpackingFixedLengthValues<Int16>(bytelength, _memStream.Position, this, 2,
                                     temp =>
                                     {
                                         return (Int16)(temp[0] | (temp[1] << 8));
                                     }));
                                    return typeof(IEnumerable<Int16>);
                                }
                            case 0b_11100001:
                                {
                                    data = new UnpackedCollection<UInt16>(new IFEnumerableForUnpackingFixedLengthValues<UInt16>(bytelength, _memStream.Position, this, 2,
                                     temp =>
                                     {
                                         return (UInt16)(temp[0] | (temp[1] << 8));
                                     }));
                                    return typeof(IEnumerable<UInt16>);
                                }
                            case 0b_11100010:
                                {
                                    data = new UnpackedCollection<Int32>(new IFEnumerableForUnpackingFixedLengthValues<Int32>(bytelength, _memStream.Position, this, 4,
                                     temp =>
                                     {
                                         return (Int32)(temp[0] | (temp[1] << 8) | (temp[2] << 16) | (temp[3] << 24));
                                     }));
                                    return typeof(IEnumerable<Int32>);
                                }
                            case 0b_11100011:
                                {
                                    data = new UnpackedCollection<UInt32>(new IFEnumerableForUnpackingFixedLengthValues<UInt32>(bytelength, _memStream.Position, this, 4,
                                     temp =>
                                     {
                                         return (UInt32)(temp[0] | (temp[1] << 8) | (temp[2] << 16) | (temp[3] << 24));
                                     }));
                                    return typeof(IEnumerable<UInt32>);
                                }
                            case 0b_11100100:
                                {
                                    data = new UnpackedCollection<Int64>(new IFEnumerableForUnpackingFixedLengthValues<Int64>(bytelength, _memStream.Position, this, 8,
                                     temp =>
                                     {
                                         return BitConverter.ToInt64(temp, 0);
                                     }));
                                    return typeof(IEnumerable<Int64>);
                                }
                            case 0b_11100101:
                                {
                                    data = new UnpackedCollection<UInt64>(new IFEnumerableForUnpackingFixedLengthValues<UInt64>(bytelength, _memStream.Position, this, 8,
                                     temp =>
                                     {
                                         return BitConverter.ToUInt64(temp, 0);
                                     }));
                                    return typeof(IEnumerable<UInt64>);
                                }
                            case 0b_11100110:
                                {
                                    data = new UnpackedCollection<Single>(new IFEnumerableForUnpackingFixedLengthValues<Single>(bytelength, _memStream.Position, this, 4,
                                     temp =>
                                     {
                                         return BitConverter.ToSingle(temp, 0);
                                     }));
                                    return typeof(IEnumerable<Single>);
                                }
                            case 0b_11100111:
                                {
                                    data = new UnpackedCollection<double>(new IFEnumerableForUnpackingFixedLengthValues<Double>(bytelength, _memStream.Position, this, 8,
                                     temp =>
                                     {
                                         return BitConverter.ToDouble(temp, 0);
                                     }));
                                    return typeof(IEnumerable<Double>);
                                }
                            default:
                                throw new VersatileDataPackDataException("ParseData(): Error for specified collection type label " + label);
                        }
                    }
                    else if ((label & 0b_11111000) == 0b_11101000)
                    {
                        // The low bits select the element kind. 0b1000 and 0b1001 are both
                        // strings, with the encoding taken from each element's header. 0b1100 is
                        // byte arrays and 0b1101 is nested packs.
                        switch (label & 0b_1111)
                        {
                            case 0b_1000:
                            case 0b_1001:
                                // Variable-length elements are bounded by the block's end
                                // position. An element that would run past it ends the
                                // enumeration.
                                data = new UnpackedCollection<String>(new IFEnumerableForUnpackingVariableLengthValues<String>(bytelength, PositionInVdpBuffer, this));
                                return typeof(IEnumerable<String>);
                            case 0b_1100:
                                data = new UnpackedCollection<Byte[]>(new IFEnumerableForUnpackingVariableLengthValues<byte[]>(bytelength, PositionInVdpBuffer, this));
                                return typeof(IEnumerable<byte[]>);
                            case 0b_1101:
                                data = new UnpackedCollection<VersatileDataPack>(new IFEnumerableForUnpackingVariableLengthValues<VersatileDataPack>(bytelength, PositionInVdpBuffer, this));
                                return typeof(IEnumerable<VersatileDataPack>);
                            default:
                                throw new VersatileDataPackDataException("ParseData(): Error for specified collection type label " + label);
                        }
                    }
                    else if ((label & 0b_11110000) == 0b_11110000)
                    {
                        switch (label & 0b_1111)
                        {
                            case 0b_0000: //240
                                data = new UnpackedCollection<Decimal>(new IFEnumerableForUnpackingFixedLengthValues<Decimal>(bytelength, _memStream.Position, this, 16,
                                     temp =>
                                     {
                                         var tempBytes = new int[4];
                                         System.Buffer.BlockCopy(temp, 0, tempBytes, 0, 16);
                                         return new decimal(tempBytes);
                                     }));
                                return typeof(IEnumerable<Decimal>);
                            case 0b_0001: //241
                                data = new UnpackedCollection<XYSimpleValue>(new IFEnumerableForUnpackingFixedLengthValues<XYSimpleValue>(bytelength, _memStream.Position, this, 6,
                                     temp =>
                                     {
                                         return new XYSimpleValue(convertXVal.GetDouble(temp, packPosition: 0), convertYVal.GetDouble(temp, packPosition: 27));
                                     }));
                                return typeof(IEnumerable<XYSimpleValue>);
                            case 0b_0010: //242
                                data = new UnpackedCollection<TimeSpan>(new IFEnumerableForUnpackingFixedLengthValues<TimeSpan>(bytelength, _memStream.Position, this, 8,
                                     temp =>
                                     {
                                         return TimeSpan.FromSeconds(BitConverter.ToDouble(temp, 0));
                                     }));
                                return typeof(IEnumerable<TimeSpan>);
                            case 0b_0011: //243
                                data = new UnpackedCollection<DateTime>(new IFEnumerableForUnpackingFixedLengthValues<DateTime>(bytelength, _memStream.Position, this, 8,
                                     temp =>
                                     {
                                         return DateTime.FromBinary(BitConverter.ToInt64(temp, 0));
                                     }));
                                return typeof(IEnumerable<DateTime>);
                            case 0b_0100: //244
                                data = new UnpackedCollection<XYSinglePrecisionValue>(new IFEnumerableForUnpackingFixedLengthValues<XYSinglePrecisionValue>(bytelength, _memStream.Position, this, 8,
                                     temp =>
                                     {
                                         var tempValue = new XYSinglePrecisionValue()
                                         {
                                             X = BitConverter.ToSingle(temp, 0),
                                             Y = BitConverter.ToSingle(temp, 4)
                                         };
                                         return tempValue;
                                     }));
                                return typeof(IEnumerable<XYSinglePrecisionValue>);
                            default:
                                throw new VersatileDataPackDataException("ParseData(): Error for specified collection type label " + label);
                        }
                    }
                    else
                    {
                        throw new VersatileDataPackDataException(String.Format("Error@ParseData(): Invalid data label (data[0] = 0x{0:X2}, data[1] = 0x{1:X2})", label, this.unpackDataLabel()));
                    }
                }

            }
            throw new VersatileDataPackDataException(String.Format("ParseData(): Error for specified collection type data[0] = 0x{0:X2}, data[1] = 0x{1:X2}", label, labelH));
        }

        /// <summary>
        /// Decodes a string, byte array or nested pack from its header byte. When endPointLimitter
        /// is positive and the payload would end past it, the read position is restored and null is
        /// returned without reading the payload.
        /// </summary>
        protected Type unpackStringByteArrayOrVDP(byte firstByte, out object data, long endPointLimitter = 0L)
        {
            uint unpackLength = 0;
            var oldPosition = this.PositionInVdpBuffer;
            // A firstByte of 0 means the header has not been read yet, so it is taken from the
            // stream. Enumerators of variable-length collections call the method this way.
            if (firstByte == 0) firstByte = (byte)this.unpackDataLabel(); // consider the 'raw sequence' that starts with 0b_11111111 omitting '0x00' first preceeding byte

            if ((firstByte & 0b_11_000000U) == 0b_01_000000U)
            {
                // 6bit-counter-ed short ASCII string
                unpackLength = this.convertUInt6.GetUInt32(new byte[1] { firstByte }, 2);
            }
            else if ((firstByte & 0b_11110000) == 0b_10100000)
            {
                // 11bit-counter-ed string
                var secondByte = this.unpackDataLabel();
                unpackLength = this.convertUInt11.GetUInt32(new byte[2] { firstByte, secondByte }, 5);
            }
            else if ((firstByte & 0b_11110000) == 0b_10110000)
            {
                // counter-ed byte-array data
                var secondByte = this.unpackDataLabel();
                unpackLength = this.convertUInt12.GetUInt32(new byte[2] { firstByte, secondByte }, 4);
            }
            else if ((firstByte & 0b_11001010) == 0b_11001000)
            {
                // 16bit counter
                unpackLength = BitConverter.ToUInt16(this.unpackData_length(2), 0);
            }
            else if ((firstByte & 0b_11001010) == 0b_11001010)
            {
                // 32bit counter
                unpackLength = BitConverter.ToUInt32(this.unpackData_length(4), 0);
            }

            if (endPointLimitter > 0 && endPointLimitter < this.PositionInVdpBuffer + unpackLength)
            {
                this.PositionInVdpBuffer = oldPosition;
                data = null;
                return null;
            }

            if ((firstByte & 0b_11_000000) == 0b_01_000000)
            {
                data = Encoding.ASCII.GetString(this.unpackData_length(unpackLength));
                return typeof(string);
            }

            if ((firstByte & 0b_11110000) == 0b_10100000)
            {
                if ((firstByte & 0b__00001000) == 0b_00001000)
                {
                    data = Encoding.UTF8.GetString(this.unpackData_length(unpackLength));
                    return typeof(string);
                }
                else
                {
                    data = Encoding.ASCII.GetString(this.unpackData_length(unpackLength));
                    return typeof(string);
                }
            }

            if ((firstByte & 0b_11110000) == 0b_10110000)
            {
                data = this.unpackData_length(unpackLength);
                return typeof(Byte[]);
            }

            // For the 0xC8 to 0xCF forms, bits 2 and 0 give the kind: ASCII, UTF8, byte array or
            // nested pack.
            switch (firstByte & 0b_0101)
            {
                case 0b_0000:
                    data = Encoding.ASCII.GetString(this.unpackData_length(unpackLength));
                    return typeof(string);
                case 0b_0001:
                    data = Encoding.UTF8.GetString(this.unpackData_length(unpackLength));
                    return typeof(string);
                case 0b_0100:
                    data = this.unpackData_length(unpackLength);
                    return typeof(Byte[]);
                case 0b_0101:
                    data = new VersatileDataPack(this.unpackData_length(unpackLength));
                    return typeof(VersatileDataPack);
                default:
                    throw new VersatileDataPackDataException(String.Format("Error@ParseData(): Invalid data label (data[0] = 0x{0:X2}, data[1] = 0x{1:X2})", firstByte, this.unpackDataLabel()));
            }

        }

        /// <summary>
        /// Reads one byte. With a file reader this may first switch to the next common buffer, and
        /// it moves the buffer's consumed-length marker forward by one.
        /// </summary>
        private byte unpackDataLabel()
        {
            this.verifyMemPositionForUnpacking(1);
            if (this.commonBuffer != null)
            {
                this.commonBuffer.BufferPosition_MustBeLessThanFlag_Length = this.commonBuffer.BufferPosition_LengthFlag + 1;
            }
            return Convert.ToByte(_memStream.ReadByte());
        }
        /// <summary>
        /// Reads numOfBytes bytes, which may cross common-buffer boundaries when a file reader is
        /// attached. Without a file reader, a request past the end throws before anything is read.
        /// </summary>
        private byte[] unpackData_length(uint numOfBytes)
        {
            var accumulatedBytes = 0;
            long available = Math.Max(_memStream.Length - _memStream.Position, 0L);
            if (this.fileReader == null && available < numOfBytes)
                throw new VersatileDataPackDataException("ParseData(): Error! - Data read was attempted across the end of input mem stream!");
            // The array starts at the size available in the current buffer and grows as more
            // chunks arrive, at least doubling each time but never beyond numOfBytes.
            byte[] bytes = new byte[Math.Min((long)numOfBytes, available)];
            uint unpackLengthChanging, ChunkBytes;
            while (accumulatedBytes < (long)numOfBytes)
            {
                unpackLengthChanging = (uint)((long)numOfBytes - accumulatedBytes);
                int vdresult = this.verifyMemPositionForUnpacking(unpackLengthChanging);
                // Each chunk is limited to what is left in the current buffer.
                // verifyMemPositionForUnpacking loads the next buffer only when the current one is
                // exhausted.
                ChunkBytes = (uint)((vdresult < unpackLengthChanging) ? (uint)vdresult : unpackLengthChanging);

                if (this.commonBuffer != null)
                {
                    this.commonBuffer.BufferPosition_MustBeLessThanFlag_Length = this.commonBuffer.BufferPosition_LengthFlag + (int)ChunkBytes;
                }
                if (bytes.Length < (long)accumulatedBytes + ChunkBytes)
                    Array.Resize(ref bytes, (int)Math.Min((long)numOfBytes, Math.Max((long)bytes.Length * 2, (long)accumulatedBytes + ChunkBytes)));
                _memStream.Read(bytes, (int)accumulatedBytes, (int)ChunkBytes);
                accumulatedBytes += (int)ChunkBytes;
            }
            return bytes;
        }
        /// <summary>
        /// Returns how many of the requested bytes can be read from the current buffer. When the
        /// buffer is exhausted and a file reader exists, it first switches to the next buffer and
        /// returns that buffer's whole length.
        /// </summary>
        private int verifyMemPositionForUnpacking(uint bytelengthOfToUnpackData)
        {
            if (_memStream.Length == _memStream.Position)
            {
                if (this.fileReader != null)
                {
                    SwitchCommonBuffer(fileReader.ReadCommonBuffer(false));
                    return this.commonBuffer.Length;
                }
                else
                    throw new VersatileDataPackDataException("ParseData(): Error! - Data read was attempted across the end of input mem stream!");
            }
            else if (_memStream.Length < _memStream.Position + bytelengthOfToUnpackData)//our unit is byte
            {
                return (int)(_memStream.Length - _memStream.Position);
            }
            else
            {
                return (int)bytelengthOfToUnpackData;
            }
        }

        /// <summary>
        /// Writes the remaining byte image from the current position to the console, then restores the position
        /// </summary>
        public void DUMP_IMAGE()
        {
            uint savedPosition = PositionInVdpBuffer;
            Console.WriteLine("VDP image dump: position = {0}, length = {1}", PositionInVdpBuffer, ByteImageLength);
            int count = 0;
            for (uint i = savedPosition; i < ByteImageLength; i++)
            {
                int value = _memStream.ReadByte();
                Console.Write("{0:X2} ", (byte)value);
                if ((count = count + 1) % 20 == 0)
                {
                    Console.WriteLine();
                }
            }
            Console.WriteLine();
            PositionInVdpBuffer = savedPosition;
        }

        /// <summary>
        /// Reads the byte at the current position without moving the position
        /// </summary>
        public byte PEEK_FIRST_BYTE_OF_IMAGE()
        {
            uint savedPosition = PositionInVdpBuffer;
            if (ByteImageLength - 1 == savedPosition)
            {
                return 0;
            }
            byte firstByte = this.unpackDataLabel();
            PositionInVdpBuffer = savedPosition;
            return firstByte;
        }

        /// <summary>
        /// This is the collection form of XYSimpleValue and has no label byte. X fills bits from 0
        /// and Y from bit 27, inside 6 bytes.
        /// </summary>
        private byte[] packXYSimpleValue(XYSimpleValue value)
        {
            byte[] bufferX = convertXVal.ConvertToBytes(value.X, 0, 6);
            byte[] bufferY = convertYVal.ConvertToBytes(value.Y, 27, 6);
            // X and Y share bytes 3 to 5, so Y's bits are ORed in rather than copied. This relies
            // on the converters leaving the unused bits zero.
            for (int i = 3; i < 6; i++) bufferX[i] |= bufferY[i];
            return bufferX;
        }

        /// <summary>
        /// A reader of unpacked elements that UnpackedCollection hands out as its enumerator.
        /// </summary>
        public interface IBufferReader<T> : IEnumerator<T> { }

        internal abstract class UnpackingEnumeratorBase<T> : IEnumerator<T>, IBufferReader<T>
        {
            private T current;

            protected UnpackingEnumeratorBase()
            {
            }

            public T Current { get { return current; } }

            object IEnumerator.Current { get { return Current; } }

            void IDisposable.Dispose()
            {
            }

            bool IEnumerator.MoveNext()
            {
                return false;
            }

            void IEnumerator.Reset()
            {
            }
        }

        /// <summary>
        /// Enumerates variable-length elements straight from the pack's stream up to endPosition.
        /// The pack's read position is the cursor.
        /// </summary>
        internal sealed class IFEnumerableForUnpackingVariableLengthValues<T> : UnpackingEnumeratorBase<T>, IEnumerator<T>
        {
            private int byteLength;
            private long startPosition;
            private long endPosition;
            private T current;
            private VersatileDataPack pack;

            internal IFEnumerableForUnpackingVariableLengthValues(int byteLength, long startPosition, VersatileDataPack pack)
            {
                this.byteLength = byteLength;
                this.startPosition = startPosition;
                this.pack = pack;
                this.endPosition = this.startPosition + this.byteLength;
                // A block that claims to end past the current buffer image is rejected when the
                // enumerator is constructed.
                if (this.pack.ByteImageLength < this.endPosition)
                    throw new VersatileDataPackDataException("Collection data exceeds the end of the VersatileDataPack byte image");
            }

            void IDisposable.Dispose()
            {
            }

            public new T Current { get { return current; } }

            object IEnumerator.Current { get { return Current; } }

            bool IEnumerator.MoveNext()
            {
                if (endPosition <= pack.PositionInVdpBuffer)
                {
                    return false;
                }
                object unpacked;
                if (pack.unpackStringByteArrayOrVDP(0, out unpacked, endPosition) == null)
                {
                    return false;
                }
                current = (T)Convert.ChangeType(unpacked, typeof(T));
                return true;
            }

            void IEnumerator.Reset()
            {
                pack.PositionInVdpBuffer = (uint)startPosition;
            }
        }

        /// <summary>
        /// Enumerates fixed-size elements by reading elementByteLength bytes per step from the
        /// pack's current stream position. The position field is not used for reading.
        /// </summary>
        internal sealed class IFEnumerableForUnpackingFixedLengthValues<T> : UnpackingEnumeratorBase<T>, IEnumerator<T>
        {
            private long startPosition;
            private int byteLength;
            private int elementCount;
            private long position;
            private T current;
            private int index;
            private VersatileDataPack pack;
            private uint elementByteLength;
            private Func<byte[], T> convert;

            internal IFEnumerableForUnpackingFixedLengthValues(int byteLength, long startPosition, VersatileDataPack pack, uint elementByteLength, Func<byte[], T> convert)
            {
                this.byteLength = byteLength;
                this.startPosition = startPosition;
                this.pack = pack;
                this.elementByteLength = elementByteLength;
                this.convert = convert;
                // Integer division, so a block of 262136 bytes with 8-byte elements gives 32767
                // elements.
                this.elementCount = this.byteLength / (int)this.elementByteLength;
                this.position = this.startPosition;
                this.index = -1;
            }

            void IDisposable.Dispose()
            {
            }

            public new T Current { get { return current; } }

            object IEnumerator.Current { get { return Current; } }

            bool IEnumerator.MoveNext()
            {
                if (++index < elementCount)
                {
                    byte[] bytes = pack.unpackData_length(elementByteLength);
                    current = convert(bytes);
                    return true;
                }
                return false;
            }

            void IEnumerator.Reset()
            {
                index = -1;
                position = startPosition;
            }
        }

        /// <summary>
        /// The special symbol numbers are packed as 12-bit values (labels 0x80 to 0x8F), so they
        /// must stay at or below 0x0FFF. StartOfAbfAsVDP and LimitOfAbfAsVDP share one value, so
        /// they cannot be told apart after unpacking.
        /// </summary>
        public enum SpecialSymbols : uint
        {
            None = 0x_0000,
            EndOfData = 0x_0001,
            EndOfDataGrave = 0x_0002,
            EndOfDataLight = 0x_0003,

            BeginOfSimpleBlock = 0x_0004,
            EndOfSimpleBlock = 0x_0005,
            BeginOfAnnotatedBlock = 0x_0006,
            EndOfAnnotatedBlock = 0x_0007,
            BlockAnnotator1 = 0x_0008,
            BlockAnnotator2 = 0x_0009,

            BeginOfSimpleStruct = 0x_000A,
            EndOfSimpleStruct = 0x_000B,
            BeginOfSimpleCollection = 0x_000C,
            EndOfSimpleCollection = 0x_000D,
            BeginOfSimpleLookup = 0x_000E,
            EndOfSimpleLookup = 0x_000F,
            BlockAnnotatorKeyVal = 0x_0010,

            ContinueDataFollows = 0x_0011,
            ContinueDataFromTheAddress = 0x_0012,

            BeginOfJumpAddressTable = 0x_0013,
            EndOfJumpAddressTable = 0x_0014,

            BeginOfSpectrum = 0x_0015,
            EndOfSpectrum = 0x_0016,

            BeginOfChromatogram = 0x_0017,
            EndOfChromatogram = 0x_0018,

            BlockDescriptorOfCounts = 0x_0019,
            BlockDescriptorOfRank = 0x_001A,
            BlockDescriptorForValRange = 0x_001B,
            BlockDescriptorForXRange = 0x_001C,
            BlockDescriptorForYRange = 0x_001D,

            BeginOfScanDataBlock = 0x_001E,
            EndOfScanDataBlock = 0x_001F,
            BeginOfScanDescriptor = 0x_0020,
            EndOfScanDescriptor = 0x_0021,

            BeginOfFunctionBlock = 0x_0022,
            EndOfFunctionBlock = 0x_0023,
            BeginOfFunctionDescriptor = 0x_0024,
            EndOfFunctionDescriptor = 0x_0025,

            BeginOfMeasurementBlock = 0x_0026,
            EndOfMeasurementBlock = 0x_0027,
            BeginOfMeasurementDescriptor = 0x_0028,
            EndOfMeasurementDescriptor = 0x_0029,

            StartOfAbfAsVDP = 0x_002A,
            LimitOfAbfAsVDP = 0x_002A,
            BeginOfAbfDescriptor = 0x_002B,
            EndOfAbfDescriptor = 0x_002C,

            BeginOfSubstantialDataDivision = 0x_002D,
            EndOfSubstantialDataDivision = 0x_002E,

            BeginOfFunctionIndicesSection = 0x_002F,
            EndOfFunctionIndicesSection = 0x_0030,

            BeginOfMeasurementIndexBlock = 0x_0031,
            EndOfMeasurementIndexBlock = 0x_0032,
            BeginOfFunctionIndexBlock = 0x_0033,
            EndOfFunctionIndexBlock = 0x_0034,
            BeginOfScanIndexBlock = 0x_0035,
            EndOfScanIndexBlock = 0x_0036,
            BeginOfSpectrumIndexDescriptor = 0x_0037,
            EndOfSpectrumIndexDescriptor = 0x_0038,

            BlockDescriptorForTotalAndBasePeak = 0x_0039,

            DiscontinueDataBlock = 0x_003a,
            GlobalJumpTable = 0x_003C,

            BeginOfScanSeriesBlock = 0x_003D,
            EndOfScanSeriesBlock = 0x_003E,

            FunctionContainsChromatogramInsteadOfScanSpectra = 0x_003F,

            BeginOfSpectrumIndexBlock = 0x_0040, //=64
            EndOfSpectrumIndexBlock = 0x_0041,

            BeginOfScanFunctionIndicesBlock = 0x_0042,
            EndOfScanFunctionIndicesBlock = 0x_0043,

            BeginOfAnnotationHeaderBlock = 0x_0044,
            EndOfAnnotationHeaderBlock = 0x_0045,

            OriginOfRelativeAddress = 0x_003B,

            CurrentPositionAsRelativeOrigin = 0x_0046,
            AbsolutePositionIndex = 0x_0047,

            AbfFormatOptions1 = 0x_0048,

            // Tags of the optional values of a function descriptor: 0x100 plus the tag index that
            // VdpFunctionDescriptorReader reads.
            MsScanTypeString = 0x_0101,
            MsScanModeString = 0x_0102,
            MsPolarityString = 0x_0103,
            MrmTransitionQ1 = 0x_0104,
            MrmTransitionQ3 = 0x_0105,
            MrmTransitionStartTime = 0x_0106,
            MrmCompoundName = 0x_0107,
            MrmCompoundType = 0x_0108,
            MrmCompoundIstdGroup = 0x_0109,
            MrmCompoundRetentionTime = 0x_010A,
            MsSegmentString = 0x_010B,
            MsEventString = 0x_010C,
            MsSegmentNo = 0x_010D,
            MsEventNo = 0x_010E,
            TimeSegmentNo = 0x_010F,
            ScanSegmentNo = 0x_0110,
            MsMsAcquisitionType = 0x_0111,
            IsAnalyteForQuantAnalysis = 0x_0112,
            MrmTransitionId = 0x_0113,
            MrmExperimentId = 0x_0114,
            MsChannelNo = 0x_0115,
            MsCollisionEnergy = 0x_0116,
            DescriptionString = 0x_0117,
            MrmCompoundIdNos = 0x_0118,
            MrmCompoundRtRangeLo = 0x_0119,
            MrmCompoundRtRangeHi = 0x_011A,
            CompoundIdentificationType = 0x_011B,
            CompoundIdentRelativeInt = 0x_011C,
            CalibrationCompoundConcentration = 0x_011D,

            // Special dummy symbols
            LastDummySymbol = 0x_0FFF // to discriminate static symbols from dynamic variable(pointers) index
        }
    }
}
