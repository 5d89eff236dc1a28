/*
 * Wraps a uint held to the range 0 through 55, which the constructor, the Value setter and every
 * explicit conversion into the struct enforce. It implements IConvertible so the value can be
 * converted to built-in types. Two enum conversions, from VdpMsMsAcquisitionTypes and from
 * VdpCompoundIdentificationTypes, cast the enum to uint and pass it through the range-checking
 * constructor, so a member above 55 throws. Validate checks a candidate ahead of time and returns
 * false instead of throwing.
 */
using System;
namespace Zenronex.Abf.V2 {
    /// <summary>
    /// A default instance holds 0, which lies inside the allowed range.
    /// </summary>
    public struct TinyUInt : IConvertible
    {
        private uint _value;

        /// <summary>
        /// Values 0 through 55 are stored as given, while 56 or anything higher throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public TinyUInt(uint value)
        {
            if (value < 0 || MaxValue < value) {
                throw new ArgumentOutOfRangeException();
            }

            this._value = value;
        }


        public static uint MaxValue => 55;
        public static uint MinValue => 0;

        public uint Value
        {
            get => this._value;
            // Setting Value changes only the struct copy it is called on; a value above 55 throws
            // and keeps the previous value.
            set
            {
                if (value< 0 || TinyUInt.MaxValue < value) {
                    throw new ArgumentOutOfRangeException();
                }

                this._value = value;
            }
        }

        public static bool Validate( uint value)
        {
            if (value < 0 || TinyUInt.MaxValue < value) {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Any decimal from 0 to 55 inclusive passes, fractions included, so 3.7 passes while 55.1
        /// fails.
        /// </summary>
        public static bool Validate( decimal value)
        {
            if (value < 0 || (uint)TinyUInt.MaxValue < value) {
                return false;
            }

            return true;
        }
        public static explicit operator uint( TinyUInt value)
        {
            return value.Value;
        }
        public static explicit operator TinyUInt(VdpMsMsAcquisitionTypes value)
        {
            return new TinyUInt((uint)value);
        }
        public static explicit operator TinyUInt(VdpCompoundIdentificationTypes value)
        {
            return new TinyUInt((uint)value);
        }
        public static explicit operator TinyUInt( uint value)
        {
            return new TinyUInt( value );
        }
        #region IConvertible Members

        ushort IConvertible.ToUInt16( IFormatProvider provider )
        {
            return (ushort)Value;
        }

        uint IConvertible.ToUInt32( IFormatProvider provider )
        {
            return Value;
        }

        ulong IConvertible.ToUInt64( IFormatProvider provider )
        {
            return Value;
        }

        short IConvertible.ToInt16( IFormatProvider provider )
        {
            return (short)Value;
        }

        int IConvertible.ToInt32( IFormatProvider provider )
        {
            return (int)Value;
        }

        long IConvertible.ToInt64( IFormatProvider provider )
        {
            return Value;
        }

        /// <summary>
        /// Value is only ever set through the range checks and so never exceeds 55, which means the
        /// unchecked byte and sbyte casts cannot change it.
        /// </summary>
        byte IConvertible.ToByte( IFormatProvider provider )
        {
            return (byte)Value;
        }

        sbyte IConvertible.ToSByte( IFormatProvider provider )
        {
            return (sbyte)Value;
        }

        char IConvertible.ToChar( IFormatProvider provider )
        {
            return (char)Value;
        }

        float IConvertible.ToSingle( IFormatProvider provider )
        {
            return (float)Value;
        }

        double IConvertible.ToDouble( IFormatProvider provider )
        {
            return Value;
        }

        decimal IConvertible.ToDecimal( IFormatProvider provider )
        {
            return Value;
        }

        bool IConvertible.ToBoolean( IFormatProvider provider )
        {
            throw new InvalidCastException();
        }

        DateTime IConvertible.ToDateTime( IFormatProvider provider )
        {
            throw new InvalidCastException();
        }

        string IConvertible.ToString( IFormatProvider provider )
        {
            return string.Format( provider, "{0}" , Value);
        }

        /// <summary>
        /// Returns this, boxed, for its own type. Any other target goes through Convert.ChangeType
        /// on the underlying uint, and the given provider is not passed on.
        /// </summary>
        object IConvertible.ToType( Type conversionType , IFormatProvider provider )
        {
            if (conversionType == typeof(TinyUInt)) {
                return this;
            }
            return Convert.ChangeType( Value , conversionType );
        }

        /// <summary>
        /// Reports Object because the struct is not one of the built-in type codes.
        /// </summary>
        TypeCode IConvertible.GetTypeCode()
        {
            return TypeCode.Object;
        }
        #endregion
    }
}
