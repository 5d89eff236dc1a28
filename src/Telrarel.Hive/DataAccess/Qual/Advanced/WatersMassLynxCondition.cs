using System;
using System.Collections.Generic;

namespace Telrarel.Hive.DataAccess.Qual.Advanced
{
    /// <summary>
    /// Conditions representing additional conditions when obtaining mass spectrum with "Waters Corp. MassLynx Reader".
    /// </summary>
    public class WatersMassLynxCondition : IAdditionalCondition, IEquatable<WatersMassLynxCondition>
    {
        /// <summary>
        /// Function number.
        /// </summary>
        private int? functionNumber;

        /// <summary>
        /// Cone voltage.
        /// </summary>
        private double? coneVoltage;


        /// <summary>
        /// Initializes a new instance of the WatersMassLynxCondition class.
        /// </summary>
        public WatersMassLynxCondition()
        {
        }


        /// <summary>
        /// Gets function number.
        /// </summary>
        public int? FunctionNumber => this.functionNumber;

        /// <summary>
        /// Null means no function number. It is distinct from any numbered function.
        /// </summary>
        internal void SetFunctionNumber(int? value)
        {
            this.functionNumber = value;
        }


        /// <summary>
        /// Gets cone voltage.
        /// </summary>
        public double? ConeVoltage => this.coneVoltage;

        /// <summary>
        /// Null means no cone voltage was given. This is not the same as 0.
        /// </summary>
        internal void SetConeVoltage(double? value)
        {
            this.coneVoltage = value;
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current WatersMassLynxReaderCondition.</returns>
        public override string? ToString()
        {
            // Each set/unset combination produces its own text. When neither value is set, the
            // result is an empty string.
            if (this.FunctionNumber == null && this.ConeVoltage == null)
            {
                return "";
            }
            else if (this.FunctionNumber != null && this.ConeVoltage == null)
            {
                return string.Format("FunctionNumber={0}", this.FunctionNumber);
            }
            else if (this.FunctionNumber != null && this.ConeVoltage != null)
            {
                // Example: function 1 with cone voltage 30 gives "FunctionNumber=1,
                // ConeVoltage=30". The voltage uses the current culture's format.
                return string.Format("FunctionNumber={0}, ConeVoltage={1}", this.FunctionNumber, this.ConeVoltage);
            }
            else // if this.FunctionNumber == null && this.ConeVoltage != null)
            {
                return string.Format("ConeVoltage={0}", this.ConeVoltage);
            }
        }

        /// <summary>
        /// Determines whether the specified Object is equal to the current Object.
        /// </summary>
        /// <param name="obj">The Object to compare with the current Object</param>
        /// <returns>true if the specified Object is equal to the current Object; otherwise, false</returns>
        public override bool Equals(object? obj)
        {
            // This duplicates the typed Equals. Any change to the compared fields must be made in
            // both places.
            WatersMassLynxCondition? that = obj as WatersMassLynxCondition;
            if (that != null)
            {
                // Lifted nullable comparison: unset matches only unset. The voltage is compared as
                // an exact double.
                return this.FunctionNumber == that.FunctionNumber && this.ConeVoltage == that.ConeVoltage;
            }

            return false;
        }

        /// <summary>
        /// Determines whether the specified WatersMassLynxCondition is equal to the current WatersMassLynxCondition.
        /// </summary>
        /// <param name="other">The WatersMassLynxCondition to compare with the current WatersMassLynxCondition</param>
        /// <returns>true if the specified WatersMassLynxCondition is equal to the current WatersMassLynxCondition; otherwise, false.</returns>
        public bool Equals(WatersMassLynxCondition? other)
        {
            // The same rule as the object overload: both fields must match.
            return other != null && this.FunctionNumber == other.FunctionNumber && this.ConeVoltage == other.ConeVoltage;
        }

        /// <summary>
        /// Serves as the default WatersMassLynxCondition for hashing algorithms.
        /// </summary>
        /// <returns>Hash code for the current WatersMassLynxCondition</returns>
        public override int GetHashCode()
        {
            // Null fields hash to 0. The same two fields as Equals are combined, so equal
            // instances always hash alike.
            return (293905716 + this.FunctionNumber.GetHashCode()) * -1521134295 + this.ConeVoltage.GetHashCode();
        }

        /// <summary>
        /// The equality operator compares for equality of the specified two WatersMassLynxCondition objects.
        /// </summary>
        /// <param name="left">One WatersMassLynxReaderCondition object to be compared</param>
        /// <param name="right">Other WatersMassLynxReaderCondition object to be compared</param>
        /// <returns>true if left and right have same values; otherwise, false.</returns>
        public static bool operator ==(WatersMassLynxCondition left, WatersMassLynxCondition right)
        {
            // The default comparer handles null operands before it calls Equals.
            return EqualityComparer<WatersMassLynxCondition>.Default.Equals(left, right);
        }

        /// <summary>
        /// The inequality operator compares for inequality of the two WatersMassLynxCondition objects.
        /// </summary>
        /// <param name="left">One WatersMassLynxReaderCondition object to be compared</param>
        /// <param name="right">Other WatersMassLynxReaderCondition object to be compared</param>
        /// <returns>true if left and right do not have same values; otherwise, false.</returns>
        public static bool operator !=(WatersMassLynxCondition left, WatersMassLynxCondition right)
        {
            // Always the exact negation of ==.
            return !(left == right);
        }
    }
}
