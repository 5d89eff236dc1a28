using System;
using System.Text;

namespace Telrarel.BRANOTOR {
    /// <summary>
    /// Represents a "K" data object within my serialization protocol. Each "VK" object
    /// contains a string "key", a typed object "value" and a 'type identifier'. A "K"
    /// data object can be serialized into a "VL" data object or de-serialized from a
    /// "VL" data object.
    /// </summary>
    /// <remarks>
    /// While, behind the scenes the "value" can be de-serialized to a strong type, it is
    /// exposed ONLY as an "object" type. Therefore the user MUST cast it to its expected
    /// type.
    /// </remarks>
    public class VK_Data
    {
        // Code page 932 (Shift-JIS) comes from the CodePages provider on .NET 8.
        static VK_Data() { Encoding.RegisterProvider(CodePagesEncodingProvider.Instance); }

        /// <summary>
        /// Constructor for my own internal use. Shouldn't be used externally
        /// other than from my own branotor code.
        /// </summary>
        /// <param name="key">string used to identify this packet</param>
        /// <param name="type">a VK_DATA_TYPE value associated with the value</param>
        /// <param name="val">the value to be serialized</param>
        public VK_Data(string key, VK_DATA_TYPE type, object val)
        {
            // No check ties val to type here. A mismatch or a null only surfaces later, in
            // Len_VLdata or PackAppend, as a cast or null exception.
            Key       = key;
            Type      = type;
            // Val is exposed only as object, so readers must cast to the CLR type that matches
            // Type, such as UInt16 for VK_DATA_USHORT.
            Val       = val;
        }

        /// <summary>
        /// Constructor for a string value, for UTF8 formatted data
        /// </summary>
        /// <param name="key">key used to identify this data object</param>
        /// <param name="val">value to be serialized</param>
        public VK_Data(string key, string val)
            : this(key, VK_DATA_TYPE.VK_DATA_STR_UT8, val)
        { }

        /// <summary>
        /// Constructor for a string value, either UTF8 or Shift-JIS encoded
        /// </summary>
        /// <param name="key">key used to identify this data object</param>
        /// <param name="val">value to be serialized</param>
        /// <param name="isShiftJis">value should be encoded as Shift-JIS</param>
        public VK_Data(string key, string val, bool isShiftJis)
            : this(key, isShiftJis ? VK_DATA_TYPE.VK_DATA_STR_SJ : VK_DATA_TYPE.VK_DATA_STR_UT8, val)
        { }

        /// <summary>
        /// Constructor for a boolean value
        /// </summary>
        /// <param name="key">key used to identify this data object</param>
        /// <param name="val">value to be serialized</param>
        public VK_Data(string key, bool val)
            : this(key, VK_DATA_TYPE.VK_DATA_BOOL, val)
        { }

        /// <summary>
        /// Constructor for a char value
        /// </summary>
        /// <param name="key">key used to identify this data object</param>
        /// <param name="val">value to be serialized</param>
        public VK_Data(string key, char val)
            : this(key, VK_DATA_TYPE.VK_DATA_CHAR, val)
        { }

        /// <summary>
        /// Constructor for a signed 16-bit integer value
        /// </summary>
        /// <param name="key">key used to identify this data object</param>
        /// <param name="val">value to be serialized</param>
        public VK_Data(string key, Int16 val)
            : this(key, VK_DATA_TYPE.VK_DATA_SHORT, val)
        { }

        /// <summary>
        /// Constructor for an unsigned 16-bit integer value
        /// </summary>
        /// <param name="key">key used to identify this data object</param>
        /// <param name="val">value to be serialized</param>
        public VK_Data(string key, UInt16 val)
            : this(key, VK_DATA_TYPE.VK_DATA_USHORT, val)
        { }

        /// <summary>
        /// Constructor for a signed 32-bit integer value
        /// </summary>
        /// <param name="key">key used to identify this data object</param>
        /// <param name="val">value to be serialized</param>
        public VK_Data(string key, Int32  val)
            : this(key, VK_DATA_TYPE.VK_DATA_INT, val)
        { }

        /// <summary>
        /// Constructor for an unsigned 32-bit integer value
        /// </summary>
        /// <param name="key">key used to identify this data object</param>
        /// <param name="val">value to be serialized</param>
        public VK_Data(string key, UInt32  val)
            : this(key, VK_DATA_TYPE.VK_DATA_UINT, val)
        { }

        /// <summary>
        /// Constructor for a signed 64-bit integer value
        /// </summary>
        /// <param name="key">key used to identify this data object</param>
        /// <param name="val">value to be serialized</param>
        public VK_Data(string key, Int64 val)
            : this(key, VK_DATA_TYPE.VK_DATA_LONG, val)
        { }

        /// <summary>
        /// Constructor for an unsigned 64-bit integer value
        /// </summary>
        /// <param name="key">key used to identify this data object</param>
        /// <param name="val">value to be serialized</param>
        public VK_Data(string key, UInt64 val)
            : this(key, VK_DATA_TYPE.VK_DATA_ULONG, val)
        { }

        /// <summary>
        /// Constructor for a 32-bit floating-point value
        /// </summary>
        /// <param name="key">key used to identify this data object</param>
        /// <param name="val">value to be serialized</param>
        public VK_Data(string key, float val)
            : this(key, VK_DATA_TYPE.VK_DATA_FLOAT, val)
        { }

        /// <summary>
        /// Constructor for a 64-bit floating-point value
        /// </summary>
        /// <param name="key">key used to identify this data object</param>
        /// <param name="val">value to be serialized</param>
        public VK_Data(string key, double val)
            : this(key, VK_DATA_TYPE.VK_DATA_DOUBLE, val)
        { }

        /// <summary>
        /// Constructor for a time-span value
        /// </summary>
        /// <param name="key">key used to identify this data object</param>
        /// <param name="val">value to be serialized</param>
        public VK_Data(string key, TimeSpan val)
            : this(key, VK_DATA_TYPE.VK_DATA_TIMESPAN, val)
        { }

        /// <summary>
        /// Constructor for a date-time value
        /// </summary>
        /// <param name="key">key used to identify this data object</param>
        /// <param name="val">value to be serialized</param>
        public VK_Data(string key, DateTime  val)
            : this(key, VK_DATA_TYPE.VK_DATA_DATETIME, val)
        { }

        /// <summary>
        /// Constructor for a byte value
        /// </summary>
        /// <param name="key">key used to identify this data object</param>
        /// <param name="val">value to be serialized</param>
        public VK_Data(string key, byte val)
            : this(key, VK_DATA_TYPE.VK_DATA_BYTE, val)
        { }

        /// <summary>
        /// Constructor for a byte array value
        /// </summary>
        /// <param name="key">key used to identify this data object</param>
        /// <param name="val">value to be serialized</param>
        public VK_Data(string key, byte[] val)
            : this(key, VK_DATA_TYPE.VK_DATA_ARRAY, val)
        { }

        /// <summary>
        /// Constructor for a <c>VL_Data</c> value
        /// </summary>
        /// <param name="key">key used to identify this data object</param>
        /// <param name="val">value to be serialized</param>
        public VK_Data(string key, VL_Data val)
            : this(key, VK_DATA_TYPE.VK_DATA_VLDATA, val)
        { }

        /// <summary>
        /// Constructor for a decimal value
        /// </summary>
        /// <param name="key">key used to identify this data object</param>
        /// <param name="val">value to be serialized</param>
        public VK_Data(string key, decimal val)
            : this(key, VK_DATA_TYPE.VK_DATA_DECIMAL, val)
        { }

        /// <summary>
        /// Constructor for a <c>VK_Data</c> converted from a packed BRANOTOR data object
        /// </summary>
        /// <param name="vd">A packed BRANOTOR data object</param>
        /// <param name="readFromBeginning">Read <c>vd</c> from the beginning</param>
        public VK_Data(VL_Data vd, bool readFromBeginning)
        {
            // With true, the parameterless UnpackData runs before the key is read. Pass false to
            // continue from vd's current read position, so several records packed one after
            // another can be read in turn.
            if (readFromBeginning)
            {
                vd.UnpackData();
            }

            // The key string must be read before the type byte, the same order PackAppend writes
            // them. Swapping either side breaks every record.
            vd.UnpackData(out string key);
            vd.UnpackData(out Byte tmp);
            Key  = key;
            // The byte is cast to the enum without a range check. A value that matches no case
            // below reaches the default branch and throws.
            Type = (VK_DATA_TYPE)tmp;

            // Each case must read the same width and encoding that the matching case in PackAppend
            // writes. Otherwise the read position drifts and later fields decode as garbage.
            switch (Type)
            {
            // deliver the 'val' as the appropriate type
            case VK_DATA_TYPE.VK_DATA_STR_ASC: vd.UnpackData(Encoding.ASCII,              out string strVal); Val = strVal; break;
            // Code page 932 is Shift-JIS. It must match the encoding used in PackAppend and
            // Len_VLdata.
            case VK_DATA_TYPE.VK_DATA_STR_SJ:  vd.UnpackData(Encoding.GetEncoding(932),   out        strVal); Val = strVal; break;
            case VK_DATA_TYPE.VK_DATA_STR_UT8: vd.UnpackData(Encoding.UTF8,               out        strVal); Val = strVal; break;
            case VK_DATA_TYPE.VK_DATA_BOOL:    vd.UnpackData(out bool    boolVal); Val = boolVal; break;
            case VK_DATA_TYPE.VK_DATA_CHAR:    vd.UnpackData(out char    charVal); Val = charVal; break;
            case VK_DATA_TYPE.VK_DATA_SHORT:   vd.UnpackData(out Int16   shortVal); Val = shortVal; break;
            case VK_DATA_TYPE.VK_DATA_USHORT:  vd.UnpackData(out UInt16  ushortVal); Val = ushortVal; break;
            case VK_DATA_TYPE.VK_DATA_INT:     vd.UnpackData(out Int32   intVal); Val = intVal; break;
            case VK_DATA_TYPE.VK_DATA_UINT:    vd.UnpackData(out UInt32  uintVal); Val = uintVal; break;
            case VK_DATA_TYPE.VK_DATA_LONG:    vd.UnpackData(out Int64   longVal); Val = longVal; break;
            case VK_DATA_TYPE.VK_DATA_ULONG:   vd.UnpackData(out UInt64  ulongVal); Val = ulongVal; break;
            case VK_DATA_TYPE.VK_DATA_FLOAT:   vd.UnpackData(out float   floatVal); Val = floatVal; break;
            case VK_DATA_TYPE.VK_DATA_DOUBLE:  vd.UnpackData(out double  doubleVal); Val = doubleVal; break;
            case VK_DATA_TYPE.VK_DATA_TIMESPAN: vd.UnpackData(out TimeSpan timeSpanVal); Val = timeSpanVal; break;
            case VK_DATA_TYPE.VK_DATA_DATETIME:vd.UnpackData(out DateTime dateTimeVal); Val = dateTimeVal; break;
            case VK_DATA_TYPE.VK_DATA_BYTE:    vd.UnpackData(out Byte    byteVal); Val = byteVal; break;
            case VK_DATA_TYPE.VK_DATA_ARRAY:   vd.UnpackData(out Byte[]  arrayVal); Val = arrayVal; break;
            case VK_DATA_TYPE.VK_DATA_VLDATA:  vd.UnpackData(out VL_Data vlDataVal); Val = vlDataVal; break;
            case VK_DATA_TYPE.VK_DATA_DECIMAL: vd.UnpackData(out decimal decimalVal); Val = decimalVal; break;
            // This throws a plain Exception, not the ArgumentException that PackAppend throws, so
            // callers must catch Exception to handle a bad type byte here.
            default:
                // if we encounter an unknown data-type, throw an exception
                throw new Exception($"Unknown VK value def: type was {tmp}");
            }
        }

        /// <summary>
        /// Convenience constructor, reads from the beginning of the "VL" data packet.
        /// </summary>
        /// <param name="vd">A packed BRANOTOR data object</param>
        public VK_Data(VL_Data vd)
            : this(vd, true)
        { }

        /// <summary>
        /// Each "key" data object must have an identifying key value, so that it can
        /// be 'remembered' or 'retrieved' from an associative container during data
        /// de-serialization.
        /// </summary>
        public string Key    { get { return _key ; } private set { _key  = value; } }

        /// <summary>
        /// Type accessor
        /// </summary>
        public VK_DATA_TYPE Type { get { return _type; } private set { _type = value; } }

        /// <summary>
        /// Value accessor
        /// </summary>
        public object Val    { get { return _val ; } private set { _val  = value; } }

        /// <summary>
        /// Return the length of the <c>VL_Data</c> object to be created
        /// </summary>
        /// <returns>The expected packet's length</returns>
        public uint Len_VLdata()
        {
            uint extra;

            switch (Type)
            {
            // The array's estimated image size does not cover its length prefix, so 4 bytes are
            // added for the 32-bit length.
            case VK_DATA_TYPE.VK_DATA_ARRAY:
                // include a 32-bit value to hold the length of the array
                extra = (uint)VL_Data.EstimateImageSize(Val) + 4;
                break;

            case VK_DATA_TYPE.VK_DATA_STR_ASC:
                extra = (uint)VL_Data.EstimateImageSize(Val);
                break;

            // VK_DATA_STR_SJ will be encoded in Shift-JIS, which could encode longer than UTF8
            // so we must handle certain types explicitly.
            case VK_DATA_TYPE.VK_DATA_STR_SJ:
                // add 2 for a 16-bit value holding the encoded length
                extra = (uint)(Encoding.GetEncoding(932).GetByteCount((string)Val) + 2);
                // Shift-JIS byte counts differ from UTF-8. "日本" is 4 bytes here, so the value part
                // is 4 + 2 = 6, while in UTF-8 it would be 6 + 2 = 8. A null Val makes
                // GetByteCount throw ArgumentNullException.
                break;

            // VK_DATA_STR_UT8 will be encoded in UTF8, so its encoded length must be
            // determined explicitly.
            case VK_DATA_TYPE.VK_DATA_STR_UT8:
                // add 2 for a 16-bit value holding the encoded length
                extra = (uint)(Encoding.UTF8  .GetByteCount((string)Val) + 2);
                // Characters outside ASCII take 2 to 4 bytes in UTF-8, so the byte count, not the
                // string length, is used.
                break;

            // VK_DATA_VLDATA is basically an image which requires an explicit length given
            case VK_DATA_TYPE.VK_DATA_VLDATA:
                // add 4 for the 32-bit value holding the encoded length
                extra = ((VL_Data)Val).DatLen + 4;
                // DatLen is taken from the nested packet as it stands. Changing that packet after
                // this call makes the estimate stale.
                break;

            // any normal primitive value has its length determined by Val
            default:
                // Fixed-size values rely on EstimateImageSize(Val) giving the same byte count that
                // PackAppend writes for that type.
                extra = (uint)VL_Data.EstimateImageSize(Val);
                break;
            }
            // the 'K' portion of the data object has a variable-length string 'key' which we add here
            extra += (uint)VL_Data.EstimateImageSize(Key);
            // include a single byte for the VK_DATA_TYPE enumeration
            ++extra;

            // The total is the value size, plus the key's estimated size, plus 1 for the type
            // byte. For a UTF-8 value "héllo" the value part is 6 + 2 = 8 bytes, because é takes 2
            // bytes.
            return extra;
        }

        /// <summary>
        /// Serialize the internal contents to a <c>VL_Data</c> object
        /// </summary>
        /// <returns>Serialized data</returns>
        public VL_Data Pack()
        {
            // The buffer is sized from Len_VLdata, so any change to what PackAppend writes needs
            // the same change in Len_VLdata.
            VL_Data vd = new VL_Data(Len_VLdata());
            PackAppend(vd);
            return vd;
        }

        /// <summary>
        /// Serialize the internal contents to the end of the this <c>VL_Data</c> object
        /// </summary>
        /// <param name="vd">The data object to serialize onto</param>
        public void PackAppend(VL_Data vd)
        {
            // the data object should be interpreted in this order, so
            // 1: Create 'k' part of packet:
            //      Tell it the key string
            //      Tell it the data type
            vd.PackData(Key);
            // The type is stored as a single byte, which is why Len_VLdata adds 1 and the
            // constructor reads a Byte. Enum values above 255 would not survive the round trip.
            vd.PackData((byte)Type);

            // 2: create 'v' part of packet
            switch (Type)
            {
            //  depending on the data type, give it the correct value
            case VK_DATA_TYPE.VK_DATA_ARRAY:    vd.DumpImage(); vd.PackData((Byte[])Val, ((Byte[])Val).Length); break;
            // Each cast unboxes Val to exactly the type named. A boxed Int64 stored under
            // VK_DATA_INT through the general constructor throws InvalidCastException here, not at
            // construction.
            case VK_DATA_TYPE.VK_DATA_BOOL:     vd.PackData((bool    )Val);                                     break;
            case VK_DATA_TYPE.VK_DATA_CHAR:     vd.PackData((char    )Val);                                     break;
            case VK_DATA_TYPE.VK_DATA_SHORT:    vd.PackData((Int16   )Val);                                     break;
            case VK_DATA_TYPE.VK_DATA_USHORT:   vd.PackData((UInt16  )Val);                                     break;
            case VK_DATA_TYPE.VK_DATA_INT:      vd.PackData((Int32   )Val);                                     break;
            case VK_DATA_TYPE.VK_DATA_UINT:     vd.PackData((UInt32  )Val);                                     break;
            case VK_DATA_TYPE.VK_DATA_LONG:     vd.PackData((Int64   )Val);                                     break;
            case VK_DATA_TYPE.VK_DATA_ULONG:    vd.PackData((UInt64  )Val);                                     break;
            case VK_DATA_TYPE.VK_DATA_FLOAT:    vd.PackData((float   )Val);                                     break;
            case VK_DATA_TYPE.VK_DATA_DOUBLE:   vd.PackData((double  )Val);                                     break;
            case VK_DATA_TYPE.VK_DATA_TIMESPAN: vd.PackData((TimeSpan)Val);                                     break;
            case VK_DATA_TYPE.VK_DATA_DATETIME: vd.PackData((DateTime)Val);                                     break;
            case VK_DATA_TYPE.VK_DATA_BYTE:     vd.PackData((Byte    )Val);                                     break;
            // ASCII, Shift-JIS and UTF-8 strings each pass their encoding explicitly. The
            // constructor must decode with the same one, or the text comes back wrong.
            case VK_DATA_TYPE.VK_DATA_STR_ASC:  vd.PackData((string  )Val, Encoding.ASCII);                     break;
            case VK_DATA_TYPE.VK_DATA_STR_SJ:   vd.PackData((string  )Val, Encoding.GetEncoding(932));          break;
            case VK_DATA_TYPE.VK_DATA_STR_UT8:  vd.PackData((string  )Val, Encoding.UTF8);                      break;
            // The nested packet is written whole. Len_VLdata counts it as DatLen plus a 4-byte
            // length.
            case VK_DATA_TYPE.VK_DATA_VLDATA:   vd.PackData((VL_Data )Val);                                     break;
            case VK_DATA_TYPE.VK_DATA_DECIMAL:  vd.PackData((decimal )Val);                                     break;

            default: 
                // This is reached only for type values outside the listed members, which can enter
                // through the general constructor or a cast.
                throw new ArgumentException($"Unknown VK value def: type was {Type}");
            }
        }

        /// <summary>
        /// Dump to stdout
        /// </summary>
        public void Dump()
        {
            // Val is printed with its ToString, so a byte array shows as "System.Byte[]" and a
            // nested VL_Data shows whatever its ToString returns.
            Console.WriteLine("Type {0}, Key {1}, Val {2}", Type, Key, Val);
        }
        /// <summary>
        /// The setters are private, so a record never changes after construction. Len_VLdata,
        /// PackAppend and Dump always see the same values.
        /// </summary>
        private string _key;
        private VK_DATA_TYPE _type;
        private object _val;
    }
}
