using System;
using System.Collections.Generic;

using Telrarel.Hive.DataAccess.Common;

namespace Telrarel.Hive.DataAccess.Qual.Advanced
{
    /// <summary>
    /// Condition representing an additional condition when obtaining mass spectrum with "Analyst TF(64bit)(SCIEX)".
    /// </summary>
    public class PrecursorIonScanCondition : IAdditionalCondition, IEquatable<PrecursorIonScanCondition>
    {
        /// <summary>
        /// Constant mass.
        /// </summary>
        private double productIonMz;

        /// <summary>
        /// Q1 mass range.
        /// </summary>
        private ValueRange<double> q1Range;


        /// <summary>
        /// Initializes a new instance of the PrecursorIonScanCondition class.
        /// </summary>
        public PrecursorIonScanCondition()
        {
        }


        /// <summary>
        /// Gets constant mass.
        /// </summary>
        public double ProductIonMz => this.productIonMz;

        /// <summary>
        /// Internal setter, so only this assembly fills in the constant mass.
        /// </summary>
        internal void SetProductIonMz(double value)
        {
            this.productIonMz = value;
        }


        /// <summary>
        /// Gets Q1 mass range.
        /// </summary>
        public ValueRange<double> Q1Range => this.q1Range;

        /// <summary>
        /// Internal setter. No validation is done, and the range is kept exactly as passed.
        /// </summary>
        internal void SetQ1Range(ValueRange<double> value)
        {
            this.q1Range = value;
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>String that represents the current object</returns>
        public override string? ToString()
        {
            // This type has a Q1 range only, with no Q3 range, so the text has two parts. Numbers
            // are formatted with the current culture.
            return string.Format("ProductIon={0}, Q1={1}", this.ProductIonMz, this.Q1Range);
        }

        /// <summary>
        /// Determines whether the specified Object is equal to the current Object.
        /// </summary>
        /// <param name="obj">The Object to compare with the current Object</param>
        /// <returns>true if the specified Object is equal to the current Object; otherwise, false</returns>
        public override bool Equals(object? obj)
        {
            // A non-matching type or null is passed on as null, and the typed overload returns
            // false for it.
            return this.Equals(obj as PrecursorIonScanCondition);
        }

        /// <summary>
        /// Determines whether the specified PrecursorIonScanCondition is equal to the current PrecursorIonScanCondition.
        /// </summary>
        /// <param name="other">The PrecursorIonScanCondition to compare with the current PrecursorIonScanCondition</param>
        /// <returns>true if the specified PrecursorIonScanCondition is equal to the current PrecursorIonScanCondition; otherwise, false.</returns>
        public bool Equals(PrecursorIonScanCondition? other)
        {
            // Equality covers the constant mass, compared as an exact double, and the Q1 range.
            return other != null && this.ProductIonMz == other.ProductIonMz && EqualityComparer<ValueRange<double>>.Default.Equals(this.Q1Range, other.Q1Range);
        }

        /// <summary>
        /// Serves as the default PrecursorIonScanCondition for hashing algorithms.
        /// </summary>
        /// <returns>Hash code for the current PrecursorIonScanCondition</returns>
        public override int GetHashCode()
        {
            // Built from the same two fields that Equals compares, so equal objects always hash
            // alike.
            return (195738809 + this.ProductIonMz.GetHashCode()) * -1521134295 + EqualityComparer<ValueRange<double>>.Default.GetHashCode(this.Q1Range);
        }

        /// <summary>
        /// The equality operator compares for equality of the specified two PrecursorIonScanCondition objects.
        /// </summary>
        /// <param name="left">One PrecursorIonScanCondition object to be compared</param>
        /// <param name="right">Other PrecursorIonScanCondition object to be compared</param>
        /// <returns>true if left and right have same values; otherwise, false.</returns>
        public static bool operator ==(PrecursorIonScanCondition left, PrecursorIonScanCondition right)
        {
            // The default comparer handles null on either side before it calls Equals.
            return EqualityComparer<PrecursorIonScanCondition>.Default.Equals(left, right);
        }

        /// <summary>
        /// The inequality operator compares for inequality of the two PrecursorIonScanCondition objects.
        /// </summary>
        /// <param name="left">One PrecursorIonScanCondition object to be compared</param>
        /// <param name="right">Other PrecursorIonScanCondition object to be compared</param>
        /// <returns>true if left and right do not have same values; otherwise, false.</returns>
        public static bool operator !=(PrecursorIonScanCondition left, PrecursorIonScanCondition right)
        {
            // Always the exact negation of ==.
            return !(left == right);
        }
    }
}
