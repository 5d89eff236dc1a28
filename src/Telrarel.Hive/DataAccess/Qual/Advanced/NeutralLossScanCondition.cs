using System;
using System.Collections.Generic;

using Telrarel.Hive.DataAccess.Common;

namespace Telrarel.Hive.DataAccess.Qual.Advanced
{
    /// <summary>
    /// Condition representing an additional condition when obtaining mass spectrum with "Analyst TF(64bit)(SCIEX)".
    /// </summary>
    public class NeutralLossScanCondition : IAdditionalCondition, IEquatable<NeutralLossScanCondition>
    {
        /// <summary>
        /// Constant mass.
        /// </summary>
        private double neutralLossMz;

        /// <summary>
        /// Q1 mass range.
        /// </summary>
        private ValueRange<double> q1Range;

        /// <summary>
        /// Q3 mass range.
        /// </summary>
        private ValueRange<double> q3Range;


        /// <summary>
        /// Initializes a new instance of the NeutralLossScanCondition class.
        /// </summary>
        public NeutralLossScanCondition()
        {
        }


        /// <summary>
        /// Gets constant mass.
        /// </summary>
        public double NeutralLossMz => this.neutralLossMz;

        /// <summary>
        /// Only code in this assembly can set the mass, so callers outside it see the condition as
        /// read-only once it has been built.
        /// </summary>
        internal void SetNeutralLossMz(double value)
        {
            this.neutralLossMz = value;
        }


        /// <summary>
        /// Gets Q1 mass range.
        /// </summary>
        public ValueRange<double> Q1Range => this.q1Range;

        /// <summary>
        /// Internal setter. The range is stored as given, with no check that its bounds are
        /// ordered.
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
        /// object has been stored in a hashed collection strands that entry.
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
            // The mass is formatted with the current culture, so the output can vary by machine.
            // This text is for display only.
            return string.Format("NeutralLoss={0}, Q1={1}, Q3={2}", this.NeutralLossMz, this.Q1Range, this.Q3Range);
        }

        /// <summary>
        /// Determines whether the specified Object is equal to the current Object.
        /// </summary>
        /// <param name="obj">The Object to compare with the current Object</param>
        /// <returns>true if the specified Object is equal to the current Object; otherwise, false</returns>
        public override bool Equals(object? obj)
        {
            // A null or an object of another type becomes null through the cast, and the typed
            // overload then returns false.
            return this.Equals(obj as NeutralLossScanCondition);
        }

        /// <summary>
        /// Determines whether the specified NeutralLossScanCondition is equal to the current NeutralLossScanCondition.
        /// </summary>
        /// <param name="other">The NeutralLossScanCondition to compare with the current NeutralLossScanCondition</param>
        /// <returns>true if the specified NeutralLossScanCondition is equal to the current NeutralLossScanCondition; otherwise, false.</returns>
        public bool Equals(NeutralLossScanCondition? other)
        {
            // The mass and both ranges must all match. The mass uses exact double equality, so
            // values that differ only by rounding count as different.
            return other != null && this.NeutralLossMz == other.NeutralLossMz && EqualityComparer<ValueRange<double>>.Default.Equals(this.Q1Range, other.Q1Range) && EqualityComparer<ValueRange<double>>.Default.Equals(this.Q3Range, other.Q3Range);
        }

        /// <summary>
        /// Serves as the default NeutralLossScanCondition for hashing algorithms.
        /// </summary>
        /// <returns>Hash code for the current NeutralLossScanCondition</returns>
        public override int GetHashCode()
        {
            // The hash is kept consistent with Equals by folding in the same three fields, seeded
            // with a constant specific to this class. Two conditions that are equal always produce
            // the same hash.
            return ((218071666 + this.NeutralLossMz.GetHashCode()) * -1521134295 + EqualityComparer<ValueRange<double>>.Default.GetHashCode(this.Q1Range)) * -1521134295 + EqualityComparer<ValueRange<double>>.Default.GetHashCode(this.Q3Range);
        }

        /// <summary>
        /// The equality operator compares for equality of the specified two NeutralLossScanCondition objects.
        /// </summary>
        /// <param name="left">One NeutralLossScanCondition object to be compared</param>
        /// <param name="right">Other NeutralLossScanCondition object to be compared</param>
        /// <returns>true if left and right have same values; otherwise, false.</returns>
        public static bool operator ==(NeutralLossScanCondition left, NeutralLossScanCondition right)
        {
            // The default comparer resolves null operands first: null == null is true, and null
            // against an instance is false. Only then does it call Equals.
            return EqualityComparer<NeutralLossScanCondition>.Default.Equals(left, right);
        }

        /// <summary>
        /// The inequality operator compares for inequality of the two NeutralLossScanCondition objects.
        /// </summary>
        /// <param name="left">One NeutralLossScanCondition object to be compared</param>
        /// <param name="right">Other NeutralLossScanCondition object to be compared</param>
        /// <returns>true if left and right do not have same values; otherwise, false.</returns>
        public static bool operator !=(NeutralLossScanCondition left, NeutralLossScanCondition right)
        {
            // Always the exact negation of ==.
            return !(left == right);
        }
    }
}
