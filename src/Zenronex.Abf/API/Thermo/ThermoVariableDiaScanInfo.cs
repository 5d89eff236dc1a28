/*
 * Holds a serializable description of one scan from a variable-window DIA acquisition. The
 * constructor copies each value from an IThermoVariableDiaScanInfo source and pairs it with a
 * number supplied by the caller. After that, only the private setters or a serializer can change
 * the object. Equality and hashing both use the same seven values, so instances are consistent as
 * dictionary keys or set members.
 */
namespace Zenronex.Abf.API.Thermo
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using Zenronex.Abf.V2;

    [DataContract]
    /// <summary>
    /// describes scan event type and precursor mass window of variable swaths
    /// </summary>
    public class ThermoVariableDiaScanInfo : IEquatable<ThermoVariableDiaScanInfo>
    {
        /// <summary>
        /// DataMember sits on the fields, not the properties, so a DataContract serializer reads
        /// and writes these fields directly and skips the constructor when restoring.
        /// </summary>
        [DataMember] int id;
        [DataMember] string scanFilterStr;
        [DataMember] string scanEventStr;
        [DataMember] bool isProductScan;
        [DataMember] float? precursorMz;
        [DataMember] ValueRange<double> precursorRange;
        [DataMember] float? collisionEnergy;

        public ThermoVariableDiaScanInfo(IThermoVariableDiaScanInfo scanInfo, int id)
        {
            // The number comes from the caller, not from the source, so two objects copied from
            // one source are unequal if their numbers differ.
            ID = id;
            ScanFilterStr = scanInfo.ScanFilterStr;
            ScanEventStr = scanInfo.ScanEventStr;
            // The product-scan flag is taken from the source's IsVariableDIA value.
            IsProductScan = scanInfo.IsVariableDIA;
            // The single m/z, the range and the collision energy are copied as given, so null
            // nullables stay null.
            PrecursorMz = scanInfo.PrecursorMz;
            PrecursorRange = scanInfo.VariableDiaPrecursorRange;
            CollisionEnergy = scanInfo.CollisionEnergy;
        }

        /// <summary>
        /// scan number
        /// </summary>
        public int ID
        {
            get
            {
                return id;
            }
            private set
            {
                id = value;
            }
        }
        /// <summary>
        /// Scan filter string, MRM
        /// </summary>
        public string ScanFilterStr
        {
            get
            {
                return scanFilterStr;
            }
            private set
            {
                scanFilterStr = value;
            }
        }
        /// <summary>
        /// Scan event string, defining variable swaths window
        /// </summary>
        public string ScanEventStr
        {
            get
            {
                return scanEventStr;
            }
            private set
            {
                scanEventStr = value;
            }
        }
        /// <summary>
        /// Product Scan or Survey scan
        /// </summary>
        public bool IsProductScan
        {
            get
            {
                return isProductScan;
            }
            private set
            {
                isProductScan = value;
            }
        }
        /// <summary>
        /// Single Precursor m/z value
        /// </summary>
        public float? PrecursorMz
        {
            get
            {
                return precursorMz;
            }
            private set
            {
                precursorMz = value;
            }
        }
        /// <summary>
        /// Precursor m/z range
        /// </summary>
        public ValueRange<double> PrecursorRange
        {
            get
            {
                return precursorRange;
            }
            private set
            {
                precursorRange = value;
            }
        }
        /// <summary>
        /// Collision Energy of fragmentation
        /// </summary>
        public float? CollisionEnergy
        {
            get
            {
                return collisionEnergy;
            }
            private set
            {
                collisionEnergy = value;
            }
        }

        public override bool Equals(object obj)
        {
            // The as cast turns a null or a different type into null, which the typed overload
            // rejects, so the result is false.
            return this.Equals(obj as ThermoVariableDiaScanInfo);
        }

        public bool Equals(ThermoVariableDiaScanInfo other)
        {
            // String == compares ordinally and case-sensitively. For the float? fields, two nulls
            // are equal and a null never equals a value. The range is compared through its own
            // Equals via the default comparer.
            return other != null &&
                   this.ID == other.ID &&
                   this.ScanFilterStr == other.ScanFilterStr &&
                   this.ScanEventStr == other.ScanEventStr &&
                   this.IsProductScan == other.IsProductScan &&
                   this.PrecursorMz == other.PrecursorMz &&
                   EqualityComparer<ValueRange<double>>.Default.Equals(this.PrecursorRange, other.PrecursorRange) &&
                   this.CollisionEnergy == other.CollisionEnergy;
        }

        public override int GetHashCode()
        {
            // Uses the same fields as Equals, so equal objects always hash alike. A null string or
            // an empty nullable adds zero. The multiply-add steps rely on integer wraparound in
            // the default unchecked context.
            var hashCode = 1805988520;
            hashCode = hashCode + this.ID.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.ScanFilterStr);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.ScanEventStr);
            hashCode = hashCode * -1521134295 + this.IsProductScan.GetHashCode();
            hashCode = hashCode * -1521134295 + this.PrecursorMz.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<ValueRange<double>>.Default.GetHashCode(this.PrecursorRange);
            hashCode = hashCode * -1521134295 + this.CollisionEnergy.GetHashCode();
            return hashCode;
        }

        public override string ToString()
        {
            // Fills resource placeholders 0 to 5 in this order: number, product flag, m/z, range,
            // energy, event string. The filter string is not passed.
            return String.Format(RS.ThermoVariableDiaScanInfo_FormatString, this.ID, this.IsProductScan, this.PrecursorMz, this.PrecursorRange, this.CollisionEnergy, this.ScanEventStr);
        }
    }
}
