using System;
using System.Collections.Generic;

namespace Telrarel.Hive.DataAccess.Qual.Advanced
{
    /// <summary>
    /// Conditions representing additional conditions when obtaining mass spectrum with "SCIEX API Reader".
    /// </summary>
    public class SCIEXAnalystCondition : IAdditionalCondition, IEquatable<SCIEXAnalystCondition>
    {
        /// <summary>
        /// Experiment index number.
        /// </summary>
        private int? experimentIndex;

        /// <summary>
        /// Declustering potential.
        /// </summary>
        private double? dp;


        /// <summary>
        /// Initializes a new instance of the SCIEXAnalystCondition class.
        /// </summary>
        public SCIEXAnalystCondition()
        {
        }


        /// <summary>
        /// Gets experiment index number.
        /// </summary>
        public int? ExperimentIndex => this.experimentIndex;

        /// <summary>
        /// Null means the experiment index is not set. It is kept distinct from any number,
        /// including zero.
        /// </summary>
        internal void SetExperimentIndex(int? value)
        {
            this.experimentIndex = value;
        }


        /// <summary>
        /// Gets declustering potential.
        /// </summary>
        public double? DP => this.dp;

        /// <summary>
        /// Null means no declustering potential was given. This is not the same as a value of 0.
        /// </summary>
        internal void SetDp(double? value)
        {
            this.dp = value;
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current SCIEXAnalystCondition</returns>
        public override string ToString()
        {
            // Each of the four set/unset combinations produces its own text. When neither value is
            // set, the result is an empty string, not null.
            if (this.ExperimentIndex == null && this.DP == null)
            {
                return "";
            }
            else if (this.ExperimentIndex != null && this.DP == null)
            {
                return string.Format("ExpIndex={0}", this.ExperimentIndex);
            }
            else if (this.ExperimentIndex != null && this.DP != null)
            {
                // Example: index 2 with DP 80 gives "ExpIndex=2, DP=80". The DP part follows the
                // current culture's number format.
                return string.Format("ExpIndex={0}, DP={1}", this.ExperimentIndex, this.DP);
            }
            else // if Experiment == null && DP != null
            {
                return string.Format("DP={0}", this.DP);
            }
        }

        /// <summary>
        /// Determines whether the specified Object is equal to the current Object.
        /// </summary>
        /// <param name="obj">The Object to compare with the current Object</param>
        /// <returns>true if the specified Object is equal to the current Object; otherwise, false</returns>
        public override bool Equals(object? obj)
        {
            // This repeats the typed Equals by hand. Any change to the fields compared must be
            // made in both places.
            SCIEXAnalystCondition? that = obj as SCIEXAnalystCondition;
            if (that != null)
            {
                // Lifted comparison on nullables: null equals null, and null never equals a value.
                // An unset index therefore matches only another unset index.
                return this.ExperimentIndex == that.ExperimentIndex && this.DP == that.DP;
            }

            return false;
        }

        /// <summary>
        /// Determines whether the specified SCIEXAnalystCondition is equal to the current SCIEXAnalystCondition.
        /// </summary>
        /// <param name="other">The SCIEXAnalystCondition to compare with the current SCIEXAnalystCondition</param>
        /// <returns>true if the specified SCIEXAnalystCondition is equal to the current SCIEXAnalystCondition; otherwise, false.</returns>
        public bool Equals(SCIEXAnalystCondition? other)
        {
            // The same rule as the object overload: both fields must match, with null treated as
            // its own value.
            return other != null && this.ExperimentIndex == other.ExperimentIndex && this.DP == other.DP;
        }

        /// <summary>
        /// Serves as the default SCIEXAnalystCondition for hashing algorithms.
        /// </summary>
        /// <returns>Hash code for the current SCIEXAnalystCondition</returns>
        public override int GetHashCode()
        {
            // A null nullable hashes to 0, so an unset field adds nothing beyond the seed. Equal
            // objects still hash alike because Equals treats null the same way.
            return (-98654502 + this.ExperimentIndex.GetHashCode()) * -1521134295 + this.DP.GetHashCode();
        }

        /// <summary>
        /// The equality operator compares for equality of the specified two SCIEXAnalystCondition objects.
        /// </summary>
        /// <param name="left">One SCIEXAnalystCondition object to be compared</param>
        /// <param name="right">Other SCIEXAnalystCondition object to be compared</param>
        /// <returns>true if left and right have same values; otherwise, false.</returns>
        public static bool operator ==(SCIEXAnalystCondition left, SCIEXAnalystCondition right)
        {
            // The default comparer handles null operands before it calls Equals.
            return EqualityComparer<SCIEXAnalystCondition>.Default.Equals(left, right);
        }

        /// <summary>
        /// The inequality operator compares for inequality of the two SCIEXAnalystCondition objects.
        /// </summary>
        /// <param name="left">One SCIEXAnalystCondition object to be compared</param>
        /// <param name="right">Other SCIEXAnalystCondition object to be compared</param>
        /// <returns>true if left and right do not have same values; otherwise, false.</returns>
        public static bool operator !=(SCIEXAnalystCondition left, SCIEXAnalystCondition right)
        {
            // Always the exact negation of ==.
            return !(left == right);
        }
    }
}
