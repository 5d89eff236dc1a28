using System;
using System.Collections.Generic;

using Telrarel.Hive.DataAccess.Common;

namespace Telrarel.Hive.DataAccess.Qual.Advanced
{
    /// <summary>
    /// Conditions representing additional conditions when obtaining mass spectrum with "Thermo Fisher Scientific RAWFileReader".
    /// </summary>
    public class ThermoFisherRawFileReaderCondition : IAdditionalCondition, IEquatable<ThermoFisherRawFileReaderCondition>
    {
        /// <summary>
        /// Spectrum ID.
        /// </summary>
        private double? sid;

        /// <summary>
        /// Scan Fileter.
        /// </summary>
        private string? scanFilter;


        /// <summary>
        /// Initializes a new instance of the ThermoFisherRawFileCondition class.
        /// </summary>
        public ThermoFisherRawFileReaderCondition()
        {
        }


        /// <summary>
        /// Gets spectrum ID.
        /// </summary>
        public double? SID => this.sid;

        /// <summary>
        /// Null means no spectrum ID. Because it is a double, Equals compares it exactly.
        /// </summary>
        internal void SetSid(double? value)
        {
            this.sid = value;
        }


        /// <summary>
        /// Gets scan filter.
        /// </summary>
        public string? ScanFilter => this.scanFilter;

        /// <summary>
        /// Internal setter. Null and empty are both accepted, and ToString treats them the same.
        /// </summary>
        internal void SetScanFilter(string? value)
        {
            this.scanFilter = value;
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object</returns>
        public override string? ToString()
        {
            // ToString treats an empty scan filter like a missing one, so "" never appears as
            // "ScanFilter=".
            if (this.SID != null && !string.IsNullOrEmpty(this.ScanFilter))
            {
                return string.Format("SID={0}, ScanFilter={1}", this.SID, this.ScanFilter);
            }
            else if (this.SID != null)
            {
                return string.Format("SID={0}", this.SID);
            }
            else if (!string.IsNullOrEmpty(this.ScanFilter))
            {
                // The filter text is appended as it stands, so any commas or equals signs inside
                // it are not escaped.
                return "ScanFilter=" + this.ScanFilter;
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
            // A null or an object of another type becomes null through the cast, and the typed
            // overload then returns false.
            return this.Equals(obj as ThermoFisherRawFileReaderCondition);
        }

        /// <summary>
        /// Determines whether the specified ThermoFisherRawFileCondition is equal to the current ThermoFisherRawFileCondition.
        /// </summary>
        /// <param name="other">The ThermoFisherRawFileCondition to compare with the current ThermoFisherRawFileCondition</param>
        /// <returns>true if the specified ThermoFisherRawFileCondition is equal to the current ThermoFisherRawFileCondition; otherwise, false.</returns>
        public bool Equals(ThermoFisherRawFileReaderCondition? other)
        {
            // Both the spectrum ID and the scan filter decide equality.
            return other != null && this.SID == other.SID && this.ScanFilter == other.ScanFilter;
        }

        /// <summary>
        /// Serves as the default ThermoFisherRawFileCondition for hashing algorithms.
        /// </summary>
        /// <returns>Hash code for the current ThermoFisherRawFileCondition</returns>
        public override int GetHashCode()
        {
            // Hashes the SID and the scan filter, matching Equals. A null SID or scan filter
            // contributes 0.
            return unchecked((398796821 + this.SID.GetHashCode()) * -1521134295 + (this.ScanFilter?.GetHashCode() ?? 0));
        }

        /// <summary>
        /// The equality operator compares for equality of the specified two ThermoFisherRawFileCondition objects.
        /// </summary>
        /// <param name="left">One ThermoFisherRawFileCondition object to be compared</param>
        /// <param name="right">Other ThermoFisherRawFileCondition object to be compared</param>
        /// <returns>true if left and right have same values; otherwise, false.</returns>
        public static bool operator ==(ThermoFisherRawFileReaderCondition left, ThermoFisherRawFileReaderCondition right)
        {
            // The default comparer handles null operands before it calls Equals.
            return EqualityComparer<ThermoFisherRawFileReaderCondition>.Default.Equals(left, right);
        }

        /// <summary>
        /// The inequality operator compares for inequality of the two ThermoFisherRawFileCondition objects.
        /// </summary>
        /// <param name="left">One ThermoFisherRawFileCondition object to be compared</param>
        /// <param name="right">Other ThermoFisherRawFileCondition object to be compared</param>
        /// <returns>true if left and right do not have same values; otherwise, false.</returns>
        public static bool operator !=(ThermoFisherRawFileReaderCondition left, ThermoFisherRawFileReaderCondition right)
        {
            // Always the exact negation of ==.
            return !(left == right);
        }
    }
}
