using System;
using System.Collections.Generic;

using Telrarel.Hive.DataAccess.Common;

namespace Telrarel.Hive.DataAccess.Qual.Advanced
{
    /// <summary>
    /// Condition representing an additional condition when obtaining mass spectrum with "Analyst TF(64bit)(SCIEX)".
    /// </summary>
    public class ProductIonScanCondition : IAdditionalCondition, IEquatable<ProductIonScanCondition>
    {
        /// <summary>
        /// Constant mass.
        /// </summary>
        private double precursorIonMz;

        /// <summary>
        /// Q3 mass range.
        /// </summary>
        private ValueRange<double> q3Range;


        /// <summary>
        /// Initializes a new instance of the ProductIonScanCondition class.
        /// </summary>
        public ProductIonScanCondition()
        {
        }


        /// <summary>
        /// Gets constant mass.
        /// </summary>
        public double PrecursorIonMz => this.precursorIonMz;

        /// <summary>
        /// Internal setter, so only this assembly fills in the constant mass.
        /// </summary>
        internal void SetPrecursorIonMz(double value)
        {
            this.precursorIonMz = value;
        }


        /// <summary>
        /// Gets Q3 mass range.
        /// </summary>
        public ValueRange<double> Q3Range => this.q3Range;

        /// <summary>
        /// Internal setter. The range is stored without any check.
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
            // This type has a Q3 range only, with no Q1 range. Numbers are formatted with the
            // current culture.
            return string.Format("PrecursorIon={0}, Q3={1}", this.PrecursorIonMz, this.Q3Range);
        }

        /// <summary>
        /// Determines whether the specified Object is equal to the current Object.
        /// </summary>
        /// <param name="obj">The Object to compare with the current Object</param>
        /// <returns>true if the specified Object is equal to the current Object; otherwise, false</returns>
        public override bool Equals(object? obj)
        {
            // An argument of another type or null becomes null through the cast, which makes the
            // typed overload return false.
            return this.Equals(obj as ProductIonScanCondition);
        }

        /// <summary>
        /// Determines whether the specified ProductIonScanCondition is equal to the current ProductIonScanCondition.
        /// </summary>
        /// <param name="other">The ProductIonScanCondition to compare with the current ProductIonScanCondition</param>
        /// <returns>true if the specified ProductIonScanCondition is equal to the current ProductIonScanCondition; otherwise, false.</returns>
        public bool Equals(ProductIonScanCondition? other)
        {
            // Equality covers the constant mass, compared as an exact double, and the Q3 range.
            return other != null && this.PrecursorIonMz == other.PrecursorIonMz && EqualityComparer<ValueRange<double>>.Default.Equals(this.Q3Range, other.Q3Range);
        }

        /// <summary>
        /// Serves as the default ProductIonScanCondition for hashing algorithms.
        /// </summary>
        /// <returns>Hash code for the current ProductIonScanCondition</returns>
        public override int GetHashCode()
        {
            // Built from the same two fields that Equals compares, so equal objects always hash
            // alike.
            return (-545886961 + this.PrecursorIonMz.GetHashCode()) * -1521134295 + EqualityComparer<ValueRange<double>>.Default.GetHashCode(this.Q3Range);
        }

        /// <summary>
        /// The equality operator compares for equality of the specified two ProductIonScanCondition objects.
        /// </summary>
        /// <param name="left">One ProductIonScanCondition object to be compared</param>
        /// <param name="right">Other ProductIonScanCondition object to be compared</param>
        /// <returns>true if left and right have same values; otherwise, false.</returns>
        public static bool operator ==(ProductIonScanCondition left, ProductIonScanCondition right)
        {
            // The default comparer handles null on either side before it calls Equals.
            return EqualityComparer<ProductIonScanCondition>.Default.Equals(left, right);
        }

        /// <summary>
        /// The inequality operator compares for inequality of the two ProductIonScanCondition objects.
        /// </summary>
        /// <param name="left">One ProductIonScanCondition object to be compared</param>
        /// <param name="right">Other ProductIonScanCondition object to be compared</param>
        /// <returns>true if left and right do not have same values; otherwise, false.</returns>
        public static bool operator !=(ProductIonScanCondition left, ProductIonScanCondition right)
        {
            // Always the exact negation of ==.
            return !(left == right);
        }
    }
}
