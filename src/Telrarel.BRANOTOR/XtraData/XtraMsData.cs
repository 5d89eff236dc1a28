/*
 * Models serializable metadata for a product ion: a scan number, a precursor given either as one
 * value or as a low/high range, and an optional collision energy. LoHiValueRange stores two bounds
 * and turns three input forms into them: lo/hi, center plus full width, or center plus tolerance.
 * The public factories of ProductIonAdditionalInfo pass two raw numbers and a private
 * PrecursorType tag to one private constructor. That constructor either stores the single value or
 * picks the matching range factory. Equality and hashing compare every stored member by value,
 * with a [0,0] range counting as no range.
 */
using System;
using System.Runtime.Serialization;

namespace Telrarel.BRANOTOR.XtraData
{
    [DataContract]
    public class LoHiValueRange : IEquatable<LoHiValueRange>
    {
        /// <summary>
        /// Private, so code outside the class builds ranges only through the three factories below.
        /// </summary>
        LoHiValueRange(double a, double b) { Lo = a; Hi = b; }

        [DataMember]
        public double Lo { get; set; }
        [DataMember]
        public double Hi { get; set; }

        /// <summary>
        /// Bounds are stored as given, with no reordering or check that lo is at most hi.
        /// </summary>
        public static LoHiValueRange FactoryFromLoHiValue(Double lo, Double hi)
        {
            return new LoHiValueRange(lo, hi);
        }

        public static LoHiValueRange FactoryFromCenterWidth(Double center, Double width)
        {
            // Width is the full span, split evenly around the center: center 500 with width 2
            // gives [499,501].
            return new LoHiValueRange(center - (width * 0.5), center + (width * 0.5));
        }

        public static LoHiValueRange FactoryFromCenterTolerance(Double center, Double tolerance)
        {
            // Tolerance is applied on each side, so center 500 with tolerance 2 gives [498,502],
            // twice the span the width factory gives for the same number.
            return new LoHiValueRange(center - tolerance, center + tolerance);
        }


        public bool Equals(LoHiValueRange that)
        {
            // Bounds are compared with exact double equality, so ranges that differ only by
            // rounding are unequal.
            return that != null && Lo == that.Lo && Hi == that.Hi;
        }

        public override bool Equals(Object obj)
        {
            return Equals(obj as LoHiValueRange);
        }
        public override int GetHashCode()
        {
            // Equal ranges give equal hashes; [a,b] and [b,a] also hash alike but do not compare
            // equal.
            return Lo.GetHashCode() ^ Hi.GetHashCode();
        }

        public override string ToString()
        {
            return $"[{Lo},{Hi}]";
        }

        /// <summary>
        /// It's just a nullish range, should be treated like a null
        /// </summary>
        public bool IsSubstantialNullValue { get

            {
                // Both bounds must be exactly zero, so a zero-width range centered at zero
                // qualifies but [0,1] does not.
                return (Lo == 0.0 && Hi == 0.0);
            }
        }
    }


    [DataContract]
    [KnownType(typeof(LoHiValueRange))]
    public class ProductIonAdditionalInfo : IEquatable<ProductIonAdditionalInfo>
    {
        /// <summary>
        /// b holds the single value, the low bound or the center, and d holds the high bound, width
        /// or tolerance, depending on i. Only one of PrecursorValue and PrecursorRange is set; the
        /// other stays null.
        /// </summary>
        ProductIonAdditionalInfo(UInt32 a, Double? b, Double? d, PrecursorType i, Double? j)
        {
            ScanNumber = a;
            switch (i)
            {
                case PrecursorType.For_SingleValue:
                    // d is ignored here, and PrecursorRange stays null.
                    PrecursorValue = b;
                    break;
                case PrecursorType.ForLoHiRange:
                    // The range factories take non-nullable doubles, so b and d always have values
                    // in these branches.
                    PrecursorRange = LoHiValueRange.FactoryFromLoHiValue(b.Value, d.Value);
                    break;
                case PrecursorType.ForCenterWidthRange:
                    PrecursorRange = LoHiValueRange.FactoryFromCenterWidth(b.Value, d.Value);
                    break;
                case PrecursorType.ForCenterToleranceRange:
                    PrecursorRange = LoHiValueRange.FactoryFromCenterTolerance(b.Value, d.Value);
                    break;
            }
            CollisionEnergy = j; // May be null, that's ok
        }

        [DataMember]
        public UInt32 ScanNumber
        {
            get; set;
        }

        [DataMember]
        public Double? PrecursorValue
        {
            get; set;
        }

        [DataMember]
        public LoHiValueRange PrecursorRange
        {
            get; set;
        }

        [DataMember]
        public Double? CollisionEnergy
        {
            get; set;
        }

        /// <summary>
        /// False for single-value instances and for a [0,0] range; callers then use PrecursorValue
        /// instead.
        /// </summary>
        public bool HasPrecursorRangeInsteadOfValue
        {
            get
            {
                return PrecursorRange != null && !PrecursorRange.IsSubstantialNullValue;
            }
        }

        /// <summary>
        /// precursorValue may be null, which gives an instance with neither a value nor a range.
        /// </summary>
        public static ProductIonAdditionalInfo FactoryFromPrecursorValue(UInt32 scanNum,
                                                                         Double? precursorValue,
                                                                         Double? collisionEnergy)
        {
            // The second number is null because the single-value branch never reads it.
            return new ProductIonAdditionalInfo(scanNum,
                                                precursorValue, 
                                                default(Double?), 
                                                PrecursorType.For_SingleValue, collisionEnergy);
        }

        public static ProductIonAdditionalInfo FactoryFromPrecursorLoHiRange(UInt32
                                                                             scanNum,
                                                                              Double precursorRangeLo,
                                                                              Double precursorRangeHi,
                                                                              Double? collisionEnergy)
        {
            return new ProductIonAdditionalInfo(scanNum,
                                                precursorRangeLo,
                                                precursorRangeHi, 
                                                PrecursorType.ForLoHiRange, 
                                                collisionEnergy);
        }
        public static ProductIonAdditionalInfo FactoryFromPrecursorCenterWidthRange(UInt32 scanNum,
                                               Double precursorCenter,
                                               Double precursorWidth,
                                               Double? collisionEnergy)
        {
            return new ProductIonAdditionalInfo(scanNum,
                                                precursorCenter,
                                                precursorWidth,
                                                PrecursorType.ForCenterWidthRange,
                                                collisionEnergy);

        }

        public static ProductIonAdditionalInfo FactoryFromPrecursorCenterToleranceRange(UInt32
                                                                                        scanNum,
                                                                              Double precursorCenter,
                                                                              Double precursorTolerance,
                                                                              Double? collisionEnergy)
        {
            return new ProductIonAdditionalInfo(scanNum,
                                                precursorCenter,
                                                precursorTolerance,
                                                PrecursorType.ForCenterToleranceRange,
                                                collisionEnergy);

        }

        public bool Equals(ProductIonAdditionalInfo that)
        {
            // When this range is null, the other range must also be null. Otherwise
            // LoHiValueRange.Equals decides, and it returns false for a null argument. Lifted ==
            // on the nullable doubles treats two nulls as equal.
            return that != null
                && ScanNumber == that.ScanNumber
                && PrecursorValue == that.PrecursorValue
                && (PrecursorRange?.Equals(that.PrecursorRange) ?? that.PrecursorRange == null)
                && CollisionEnergy == that.CollisionEnergy;
        }

        public override bool Equals(Object obj)
        {
            return Equals(obj as ProductIonAdditionalInfo);
        }
        public override int GetHashCode()
        {
            // Null members add 0, so hashes stay consistent with the null handling in Equals.
            return ScanNumber.GetHashCode() 
                ^ (PrecursorValue?.GetHashCode() ?? 0) 
                ^ (PrecursorRange?.GetHashCode() ?? 0)
                ^ (CollisionEnergy?.GetHashCode() ?? 0);

        }

        public override string ToString()
        {
            // The range is shown in preference to the single value, and an empty string is shown
            // when neither is set.
            return $" [Scan#({ScanNumber}) Precurs.Val({PrecursorRange?.ToString() ?? PrecursorValue?.ToString() ?? String.Empty }) CollEn({CollisionEnergy}] ";
        }

        #region enums

        /// <summary>
        /// Used only to choose the constructor branch; it is not a DataMember, so it is not
        /// serialized.
        /// </summary>
        enum PrecursorType
        {
            For_SingleValue,
            ForLoHiRange,
            ForCenterWidthRange,
            ForCenterToleranceRange
        }
        #endregion enums
    }


}
