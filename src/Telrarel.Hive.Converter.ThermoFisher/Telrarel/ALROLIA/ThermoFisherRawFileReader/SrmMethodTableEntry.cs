/*
 * Holds one method-table transition: precursor mass Q1, product mass Q3, optional Q3 width,
 * collision energy, retention window, time, reference, name and polarity. It is built either from
 * a table row whose values are found by header name or from a regex match with seven capture
 * groups. Row input is strict: the required columns must exist and every numeric column that is
 * present must parse, or construction throws. Match input is lenient and leaves unparsed fields at
 * their defaults. After construction the name can be extended, and Equals, GetHashCode and
 * ToString treat the optional fields loosely.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

using Telrarel.ALROLIA.Common;

using AlroliaPolarityTypes = Telrarel.ALROLIA.Common.AlroliaPolarityTypes;

namespace Telrarel.ALROLIA.ThermoFisherRawFileReader
{
    public class SrmMethodTableEntry
    {
        public double Q1 { get; private set; }
        public double Q3 { get; private set; }
        public double? Q3width { get; private set; }
        public double CE { get; private set; }
        public double? RTstart { get; private set; }
        public double? RTstop { get; private set; }
        public double? Time { get; private set; }
        public string Reference { get; private set; }
        public string Name { get; private set; }
        /// <summary>
        /// Only the Match constructor sets this; the row constructor leaves it at the enum's
        /// default value.
        /// </summary>
        public AlroliaPolarityTypes Polarity { get; private set; }
        /// <summary>
        /// columns and headers are parallel arrays: the header at an index names the value at the
        /// same index in columns. Headers are matched by exact, case-sensitive string equality.
        /// </summary>
        internal SrmMethodTableEntry(string[] columns, string[] headers)
        {
            // First throws when no header matches, so a row without this header fails with
            // InvalidOperationException before any parsing. The product-mass and collision-energy
            // lookups behave the same way.
            var q1Index = Enumerable.Range(0, headers.Length).First(idx => headers[idx] == RawFileUtility.DATA_HEADER_PRECURSOR_MASS);
            double tempDouble;
            // TryParse uses the current culture, so which decimal separator is accepted depends on
            // the machine's settings.
            if (double.TryParse(columns[q1Index], out tempDouble) == false) { throw new RawDataAccessException(MessageStore.ALROLIA561009, null, null, new ArgumentException($"Q1(PrecursorMass) format is wrong !! : {columns[q1Index]}"), RawFileUtility.METHOD_NAME_CONSTRUCTOR, RawFileUtility.CLASS_NAME_SRM_METHOD_TABLEENTRY); }
            this.Q1 = tempDouble;
            // Either of two product-mass header spellings is accepted, and the first header that
            // matches either one is used.
            var q3Index = Enumerable.Range(0, headers.Length).First(idx => headers[idx] == RawFileUtility.DATA_HEADER_PRODUCT_MASS || headers[idx] == RawFileUtility.DATA_HEADER_PRODUCT_MASS2);
            if (double.TryParse(columns[q3Index], out tempDouble) == false) { throw new RawDataAccessException(MessageStore.ALROLIA561010, null, null, new ArgumentException($"Q3(ProductMass) format is wrong !! : {columns[q3Index]}"), RawFileUtility.METHOD_NAME_CONSTRUCTOR, RawFileUtility.CLASS_NAME_SRM_METHOD_TABLEENTRY); }
            this.Q3 = tempDouble;
            // FindIndex gives -1 when no header matches, and -1 is read as an absent column, so
            // the property stays null. The RT start, RT stop, time, reference and name lookups
            // below follow the same rule.
            var q3WidthIndex = Array.FindIndex(headers, h => h == RawFileUtility.DATA_HEADER_Q3_WIDTH);
            if (0 <= q3WidthIndex)
            {
                if (double.TryParse(columns[q3WidthIndex], out tempDouble) == false) { throw new RawDataAccessException(MessageStore.ALROLIA561011, null, null, new ArgumentException($"Q3 width format is wrong !! : {columns[q3WidthIndex]}"), RawFileUtility.METHOD_NAME_CONSTRUCTOR, RawFileUtility.CLASS_NAME_SRM_METHOD_TABLEENTRY); }
                this.Q3width = tempDouble;
            }
            else
            {
                this.Q3width = null;
            }
            var ceIndex = Enumerable.Range(0, headers.Length).First(idx => headers[idx] == RawFileUtility.DATA_HEADER_COLLISION_ENERGY);
            if (double.TryParse(columns[ceIndex], out tempDouble) == false) { throw new RawDataAccessException(MessageStore.ALROLIA561012, null, null, new ArgumentException($"Collision energy format is wrong !! : {columns[ceIndex]}"), RawFileUtility.METHOD_NAME_CONSTRUCTOR, RawFileUtility.CLASS_NAME_SRM_METHOD_TABLEENTRY); }
            this.CE = tempDouble;
            var rtStartIndex = Array.FindIndex(headers, h => h == RawFileUtility.DATA_HEADER_RETENTION_TIME_START);
            if (0 <= rtStartIndex)
            {
                if (double.TryParse(columns[rtStartIndex], out tempDouble) == false) { throw new RawDataAccessException(MessageStore.ALROLIA561013, null, null, new ArgumentException($"Retention start time format is wrong !! : {columns[rtStartIndex]}"), RawFileUtility.METHOD_NAME_CONSTRUCTOR, RawFileUtility.CLASS_NAME_SRM_METHOD_TABLEENTRY); }
                this.RTstart = tempDouble;
            }
            else
            {
                this.RTstart = null;
            }
            var rtStopIndex = Array.FindIndex(headers, h => h == RawFileUtility.DATA_HEADER_RETENTION_TIME_STOP);
            if (0 <= rtStopIndex)
            {
                if (double.TryParse(columns[rtStopIndex], out tempDouble) == false) { throw new RawDataAccessException(MessageStore.ALROLIA561014, null, null, new ArgumentException($"Retention stop time format is wrong !! : {columns[rtStopIndex]}"), RawFileUtility.METHOD_NAME_CONSTRUCTOR, RawFileUtility.CLASS_NAME_SRM_METHOD_TABLEENTRY); }
                this.RTstop = tempDouble;
            }
            else
            {
                this.RTstop = null;
            }
            var timeIndex = Array.FindIndex(headers, h => h == RawFileUtility.DATA_HEADER_TIME);
            if (0 <= timeIndex)
            {
                if (double.TryParse(columns[timeIndex], out tempDouble) == false) { throw new RawDataAccessException(MessageStore.ALROLIA561015, null, null, new ArgumentException($"Time format is wrong !! : {columns[timeIndex]}"), RawFileUtility.METHOD_NAME_CONSTRUCTOR, RawFileUtility.CLASS_NAME_SRM_METHOD_TABLEENTRY); }
                this.Time = tempDouble;
            }
            else
            {
                this.Time = null;
            }
            var refIndex = Array.FindIndex(headers, h => h == RawFileUtility.DATA_HEADER_COMPOUND_ID_TAG);
            // Reference is kept verbatim while Name below is trimmed, so leading or trailing
            // spaces survive only in Reference.
            this.Reference = 0 <= refIndex ? columns[refIndex] : null;
            var nameIndex = Array.FindIndex(headers, h => h == RawFileUtility.DATA_HEADER_COMPOUND_NAME);
            this.Name = 0 <= nameIndex ? columns[nameIndex].Trim() : null;
        }
        /// <summary>
        /// Group 1 is the name, groups 2 and 3 are the retention start and stop, group 4 is the
        /// polarity text, and groups 5 to 7 are Q1, Q3 and collision energy.
        /// </summary>
        internal SrmMethodTableEntry(Match match)
        {
            // Groups.Count includes group 0, the whole match, so eight means exactly seven capture
            // groups; a pattern of any other shape is rejected.
            if (match.Groups.Count != 8) { throw new RawDataAccessException(MessageStore.ALROLIA561016, null, null, new ArgumentException(), RawFileUtility.METHOD_NAME_CONSTRUCTOR, RawFileUtility.CLASS_NAME_SRM_METHOD_TABLEENTRY); }

            this.Name = match.Groups[1].Value; // Compound name

            // Unlike the row constructor, a blank or unparsable group is skipped silently. Q1, Q3
            // and CE then stay 0, the RT values stay null, and Q3width, Time and Reference are
            // never set here.
            double value;
            // Options
            if (!string.IsNullOrWhiteSpace(match.Groups[2].Value) && double.TryParse(match.Groups[2].Value, out value))  // RtMin
                this.RTstart = value;
            if (!string.IsNullOrWhiteSpace(match.Groups[3].Value) && double.TryParse(match.Groups[3].Value, out value))  // RtMax
                this.RTstop = value;
            // The prefix test ignores case: "negative" or "NEG" gives Negative, "Positive" gives
            // Positive, and other non-blank text such as "Both" gives NA. Blank text leaves
            // Polarity unchanged.
            if (!string.IsNullOrWhiteSpace(match.Groups[4].Value))  // Polarity
                this.Polarity = match.Groups[4].Value.StartsWith("Neg", StringComparison.InvariantCultureIgnoreCase) ? AlroliaPolarityTypes.Negative
                          : match.Groups[4].Value.StartsWith("Pos", StringComparison.InvariantCultureIgnoreCase) ? AlroliaPolarityTypes.Positive
                          : AlroliaPolarityTypes.NA;

            // Q1
            if (!string.IsNullOrWhiteSpace(match.Groups[5].Value) && double.TryParse(match.Groups[5].Value, out value)) // MassParent
                this.Q1 = value;

            // Q3
            if (!string.IsNullOrWhiteSpace(match.Groups[6].Value) && double.TryParse(match.Groups[6].Value, out value)) // MassProduct
                this.Q3 = value;

            // CE
            if (!string.IsNullOrWhiteSpace(match.Groups[7].Value) && double.TryParse(match.Groups[7].Value, out value))  // CollisionEnergy
                this.CE = value;
        }
        /// <summary>
        /// Appends to the current name. When Name is null, C# concatenation treats it as empty, so
        /// the result is just the added piece.
        /// </summary>
        public void AddPartialCompoundName(string name)
        {
            this.Name = this.Name + name;
        }
        /// <summary>
        /// Numeric and name fields must match exactly, and a nullable value that is null equals
        /// only null.
        /// </summary>
        public override bool Equals(object obj)
        {
            var entry = obj as SrmMethodTableEntry;
            if (entry == null) { return false; }
            if (this.Q1 != entry.Q1) { return false; }
            if (this.Q3 != entry.Q3) { return false; }
            if (this.Q3width != entry.Q3width) { return false; }
            if (this.RTstart != entry.RTstart) { return false; }
            if (this.RTstop != entry.RTstop) { return false; }
            if (this.Time != entry.Time) { return false; }
            if (this.Name != entry.Name) { return false; }
            if (this.CE != entry.CE) { return false; }
            // Reference counts only when either side has a non-empty value, so null and an empty
            // string are treated as the same.
            if (!string.IsNullOrEmpty(this.Reference) || !string.IsNullOrEmpty(entry.Reference))
            {
                if (this.Reference != entry.Reference) { return false; }
            }
            // Polarity is checked only when this entry's polarity is not NA, so an NA entry
            // accepts any polarity on the other side.
            if (this.Polarity != AlroliaPolarityTypes.NA)
            {
                if (this.Polarity != entry.Polarity) { return false; }
            }
            return true;
        }
        public override int GetHashCode()
        {
            // Polarity is left out of the hash because Equals may ignore it. An empty Reference
            // hashes to 0 just like null, which keeps entries that compare equal on equal hash
            // codes.
            return (this.Name?.GetHashCode() ?? 0)
                ^ this.Q1.GetHashCode()
                ^ this.Q3.GetHashCode()
                ^ (this.Q3width?.GetHashCode() ?? 0)
                ^ (this.RTstart?.GetHashCode() ?? 0)
                ^ (this.RTstop?.GetHashCode() ?? 0)
                ^ (this.Time?.GetHashCode() ?? 0)
                ^ this.CE.GetHashCode()
                ^ (string.IsNullOrEmpty(this.Reference) ? 0 : this.Reference.GetHashCode())
                ;
        }
        public override string ToString()
        {
            // Example: name "A", Q1 195.1, Q3 138.1, RT 1.2 to 2.5 and CE 20 give "A 195.1>138.1
            // (RT 1.2-2.5 CE 20)". Null RT values print as empty, giving "(RT - CE 20)".
            var srmEntry = $"{this.Name} {this.Q1}>{this.Q3} (RT {this.RTstart}-{this.RTstop} CE {this.CE})";
            if (this.Polarity != AlroliaPolarityTypes.NA)
            {
                // Appends " pol=Pos" or " pol=Neg"; any other non-NA value prints as DontCare.
                srmEntry += $" pol={(this.Polarity == AlroliaPolarityTypes.Positive ? "Pos" : (this.Polarity == AlroliaPolarityTypes.Negative ? "Neg" : "DontCare"))}";
            }
            return srmEntry;
        }
    }
}
