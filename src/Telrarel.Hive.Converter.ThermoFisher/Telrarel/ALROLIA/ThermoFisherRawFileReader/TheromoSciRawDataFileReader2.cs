/*
 * Defines a precursor/product mass pair with value equality, and a subclass that adds Q3 low and
 * high bounds and a scan number; values are set through internal setters after construction.
 */
using System;
using Telrarel.ALROLIA.Common;
using ThermoFisher.CommonCore.RawFileReader;
using ThermoFisher.CommonCore.Data.FilterEnums;

using AlroliaPolarityTypes = Telrarel.ALROLIA.Common.AlroliaPolarityTypes;
using ThermoFisher.CommonCore.Data.Business;
using ZstdSharp;
using System.Buffers;

namespace Telrarel.ALROLIA.ThermoFisherRawFileReader
{
    public class Q1Q3Pair
    {
        public double Q1 { get; private set; }
        internal void SetQ1(double q1)
        {
            this.Q1 = q1;
        }
        public double Q3 { get; private set; }
        internal void SetQ3(double q3)
        {
            this.Q3 = q3;
        }
        public override bool Equals(object obj)
        {
            var pair = obj as Q1Q3Pair;
            if (pair == null) { return false; }
            // Uses exact double comparison, so masses that differ in the last digit make different
            // pairs.
            if (this.Q1 == pair.Q1 && this.Q3 == pair.Q3) { return true; }
            return false;
        }
        public override int GetHashCode()
        {
            return this.Q1.GetHashCode() ^ this.Q3.GetHashCode();
        }
        public override string ToString()
        {
            return $"{Q1} {Q3}";
        }
    }

    /// <summary>
    /// Q3Lo and Q3Hi are carried along but take no part in equality or hashing.
    /// </summary>
    public class Q1Q3FromScanEventTextInfo : Q1Q3Pair
    {
        public double Q3Lo { get; private set; }
        internal void SetQ3Low(double q3Lo)
        {
            this.Q3Lo = q3Lo;
        }
        public double Q3Hi { get; private set; }
        internal void SetQ3High(double q3Hi)
        {
            this.Q3Hi = q3Hi;
        }
        public int No { get; private set; }
        internal void SetScanNumber(int no)
        {
            this.No = no;
        }
        public override bool Equals(object obj)
        {
            var q1Q3 = obj as Q1Q3FromScanEventTextInfo;
            if (q1Q3 == null) { return false; }
            // base.Equals compares the masses through the Q1Q3Pair logic. The scan number must
            // also match, so the same pair taken from two scans is unequal.
            if (base.Equals(q1Q3) == true)
            {
                if (this.No == q1Q3.No) { return true; }
            }
            return false;
        }
        public override int GetHashCode()
        {
            // Mixing in No keeps the hash consistent with Equals, which also requires the scan
            // number to match.
            return base.GetHashCode() ^ this.No.GetHashCode();
        }
    }
}
