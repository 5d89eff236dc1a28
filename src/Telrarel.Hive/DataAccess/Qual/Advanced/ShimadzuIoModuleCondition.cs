using System;
using System.Collections.Generic;

namespace Telrarel.Hive.DataAccess.Qual.Advanced
{
    /// <summary>
    /// Conditions representing additional conditions when obtaining mass spectrum with Shimadzu IO Module Reader.
    /// </summary>
    public class ShimadzuIoModuleCondition : IAdditionalCondition, IEquatable<ShimadzuIoModuleCondition>
    {
        /// <summary>
        /// Event number.
        /// </summary>
        private int? eventNo;


        /// <summary>
        /// Initializes a new instance of the ShimadzuIoModuleCondition class.
        /// </summary>
        public ShimadzuIoModuleCondition()
        {
        }


        /// <summary>
        /// Gets event number.
        /// </summary>
        public int? EventNo => this.eventNo;

        /// <summary>
        /// Null means no event number was given. It is distinct from event 0.
        /// </summary>
        internal void SetEventNo(int? value)
        {
            this.eventNo = value;
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current ShimadzuIoModuleCondition</returns>
        public override string? ToString()
        {
            // When the event number is unset, the result is an empty string, not null, despite the
            // nullable return type.
            if (this.EventNo != null)
            {
                return string.Format("EventNo={0}", this.EventNo);
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Determines whether the specified Object is equal to the current Object.
        /// </summary>
        /// <param name="obj">The Object to compare with the current Object</param>
        /// <returns>true if the specified Object is equal to the current Object; otherwise, false</returns>
        public override bool Equals(object? obj)
        {
            // This mirrors the typed Equals. Keep the two in step if fields are added.
            ShimadzuIoModuleCondition? that = obj as ShimadzuIoModuleCondition;
            if (that != null)
            {
                // Lifted comparison: two unset event numbers are equal, and unset never equals a
                // value.
                return this.EventNo == that.EventNo;
            }

            return false;
        }

        /// <summary>
        /// Determines whether the specified ShimadzuIoModuleCondition is equal to the current ShimadzuIoModuleCondition.
        /// </summary>
        /// <param name="other">The ShimadzuIoModuleCondition to compare with the current ShimadzuIoModuleCondition</param>
        /// <returns>true if the specified ShimadzuIoModuleCondition is equal to the current ShimadzuIoModuleCondition; otherwise, false.</returns>
        public bool Equals(ShimadzuIoModuleCondition? other)
        {
            // The same rule as the object overload.
            return other != null && this.EventNo == other.EventNo;
        }

        /// <summary>
        /// Serves as the default ShimadzuIoModuleCondition for hashing algorithms.
        /// </summary>
        /// <returns>Hash code for the current ShimadzuIoModuleCondition</returns>
        public override int GetHashCode()
        {
            // A null event number hashes to 0, so every unset instance has the same hash, which
            // matches Equals treating them as equal.
            return 1186289858 + this.EventNo.GetHashCode();
        }

        /// <summary>
        /// The equality operator compares for equality of the specified two ShimadzuIoModuleCondition objects.
        /// </summary>
        /// <param name="left">One ShimadzuIoModuleCondition object to be compared</param>
        /// <param name="right">Other ShimadzuIoModuleCondition object to be compared</param>
        /// <returns>true if left and right have same values; otherwise, false.</returns>
        public static bool operator ==(ShimadzuIoModuleCondition left, ShimadzuIoModuleCondition right)
        {
            // The default comparer resolves null operands before it calls Equals.
            return EqualityComparer<ShimadzuIoModuleCondition>.Default.Equals(left, right);
        }

        /// <summary>
        /// The inequality operator compares for inequality of the two ShimadzuIoModuleCondition objects.
        /// </summary>
        /// <param name="left">One ShimadzuIoModuleCondition object to be compared</param>
        /// <param name="right">Other ShimadzuIoModuleCondition object to be compared</param>
        /// <returns>true if left and right do not have same values; otherwise, false.</returns>
        public static bool operator !=(ShimadzuIoModuleCondition left, ShimadzuIoModuleCondition right)
        {
            // Always the exact negation of ==.
            return !(left == right);
        }
    }
}
