using System;
using System.Collections.Generic;

using Telrarel.Hive.DataAccess.Common;

namespace Telrarel.Hive.DataAccess.Qual.Advanced
{
    /// <summary>
    /// Condition representing an additional condition when obtaining mass spectrum with "Analyst TF(64bit)(SCIEX)".
    /// </summary>
    public class NeutralGainScanCondition : IAdditionalCondition, IEquatable<NeutralGainScanCondition>
    {
        /// <summary>
        /// Constant mass.
        /// </summary>
        private double neutralGainMz;

        /// <summary>
        /// Q1 mass range.
        /// </summary>
        private ValueRange<double> q1Range;

        /// <summary>
        /// Q3 mass range.
        /// </summary>
        private ValueRange<double> q3Range;


        /// <summary>
        /// Initializes a new instance of the NeutralGainScanCondition class.
        /// </summary>
        public NeutralGainScanCondition()
        {
        }


        /// <summary>
        /// Gets constant mass.
        /// </summary>
        public double NeutralGainMz => this.neutralGainMz;

        /// <summary>
        /// Only code in this assembly can set the mass, so callers outside it see the condition as
        /// read-only once it has been built.
        /// </summary>
        internal void SetNeutralGainMz(double value)
        {
            this.neutralGainMz = value;
        }


        /// <summary>
        /// Gets Q1 mass range.
        /// </summary>
        public ValueRange<double> Q1Range => this.q1Range;

        /// <summary>
        /// Internal like the other setters. The range is stored as given, with no check that its
        /// bounds are ordered.
        /// </summary>
        internal void SetQ1Range(ValueRange<double> value)
        {
            this.q1Range = value;
        }

        /// <summary>
        /// Gets Q3 mass range.
        /// </summary>
        public ValueRange<double> Q3Range => this.q3Range;

        /// <summary>
        /// Internal setter. Equality and the hash code read this range, so changing it after the
        /// object is used as a dictionary key or set member strands that entry.
        /// </summary>
        internal void SetQ3Range(ValueRange<double> value)
        {
            this.q3Range = value;
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>String that represents the current object</returns>
        public override string? ToString()
        {
            // The mass is formatted with the current culture, so the decimal separator in this
            // text can differ between machines. Do not parse this string back into a condition.
            return string.Format("NeutralGain={0}, Q1={1}, Q3={2}", this.NeutralGainMz, this.Q1Range, this.Q3Range);
        }

        /// <summary>
        /// Determines whether the specified Object is equal to the current Object.
        /// </summary>
        /// <param name="obj">The Object to compare with the current Object</param>
        /// <returns>true if the specified Object is equal to the current Object; otherwise, false</returns>
        public override bool Equals(object? obj)
        {
            // A null or an object of another type fails the cast and reaches the typed overload as
            // null, which returns false.
            return this.Equals(obj as NeutralGainScanCondition);
        }

        /// <summary>
        /// Determines whether the specified NeutralGainScanCondition is equal to the current NeutralGainScanCondition.
        /// </summary>
        /// <param name="other">The NeutralGainScanCondition to compare with the current NeutralGainScanCondition</param>
        /// <returns>true if the specified NeutralGainScanCondition is equal to the current NeutralGainScanCondition; otherwise, false.</returns>
        public bool Equals(NeutralGainScanCondition? other)
        {
            // All three fields take part. The mass is compared with exact double equality, so two
            // masses that differ only by rounding are not equal. The ranges are compared through
            // the default comparer of ValueRange<double>.
            return other != null && this.NeutralGainMz == other.NeutralGainMz && EqualityComparer<ValueRange<double>>.Default.Equals(this.Q1Range, other.Q1Range) && EqualityComparer<ValueRange<double>>.Default.Equals(this.Q3Range, other.Q3Range);
        }

        /// <summary>
        /// Serves as the default NeutralGainScanCondition for hashing algorithms.
        /// </summary>
        /// <returns>Hash code for the current NeutralGainScanCondition</returns>
        public override int GetHashCode()
        {
            // The hash must stay in step with Equals: every field compared there is folded in
            // here, seeded with a per-class constant and combined by repeated multiply-and-add.
            // Example: equal mass and equal ranges give the same hash, as dictionaries and sets
            // require.
            return ((122908686 + this.NeutralGainMz.GetHashCode()) * -1521134295 + EqualityComparer<ValueRange<double>>.Default.GetHashCode(this.Q1Range)) * -1521134295 + EqualityComparer<ValueRange<double>>.Default.GetHashCode(this.Q3Range);
        }

        /// <summary>
        /// The equality operator compares for equality of the specified two NeutralGainScanCondition objects.
        /// </summary>
        /// <param name="left">One NeutralGainScanCondition object to be compared</param>
        /// <param name="right">Other NeutralGainScanCondition object to be compared</param>
        /// <returns>true if left and right have same values; otherwise, false.</returns>
        public static bool operator ==(NeutralGainScanCondition left, NeutralGainScanCondition right)
        {
            // The default comparer treats two nulls as equal and one null as unequal before it
            // calls Equals. That lets == accept null operands without throwing.
            return EqualityComparer<NeutralGainScanCondition>.Default.Equals(left, right);
        }

        /// <summary>
        /// The inequality operator compares for inequality of the two NeutralGainScanCondition objects.
        /// </summary>
        /// <param name="left">One NeutralGainScanCondition object to be compared</param>
        /// <param name="right">Other NeutralGainScanCondition object to be compared</param>
        /// <returns>true if left and right do not have same values; otherwise, false.</returns>
        public static bool operator !=(NeutralGainScanCondition left, NeutralGainScanCondition right)
        {
            // Defined as the negation of == so the two operators can never disagree.
            return !(left == right);
        }
    }
}
