using Telrarel.Hive.DataAccess.Common;
using Telrarel.Hive.DataAccess.Qual.Advanced;

using System;

namespace Telrarel.Hive.DataAccess.Qual
{
    /// <summary>
    /// ChromatogramFilterOption class.
    /// </summary>
    public class ChromatogramFilterOption
    {
        /// <summary>
        /// Initializes a new instance of the ChromatogramFilterOption class.
        /// </summary>
        /// <param name="acquisitionCondition">Acquisition condition.</param>
        /// <param name="extractMzRange">Extraction mass range.</param>
        /// <param name="retentionTimeRange">Retention time range.</param>
        public ChromatogramFilterOption(
            AcquisitionCondition acquisitionCondition,
            ValueRange<double> extractMzRange,
            ValueRange<double>? retentionTimeRange = null)
        {
            // The arguments are stored as given, with no null or range checks. All three
            // properties stay publicly settable afterwards.
            this.AcquisitionCondition = acquisitionCondition;
            this.ExtractMzRange = extractMzRange;
            // Null means no retention-time limit, and ToString then leaves out the RT part.
            this.RetentionTimeRange = retentionTimeRange;
        }

        /// <summary>
        /// Gets or sets extraction mass range.
        /// </summary>
        public ValueRange<double> ExtractMzRange { get; set; }

        /// <summary>
        /// Gets or sets retention time range.
        /// </summary>
        public ValueRange<double>? RetentionTimeRange { get; set; }

        /// <summary>
        /// Gets or sets acquisition condition.
        /// </summary>
        public AcquisitionCondition AcquisitionCondition { get; set; }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>String that represents the current ChromatogramFilterOption</returns>
        public override string ToString()
        {
            // The extraction range is always printed. The RT part is added only when a
            // retention-time range is set.
            if (this.RetentionTimeRange == null)
            {
                // The acquisition condition is printed through its own ToString, so its format
                // leads this text.
                return string.Format("{0}, Range={1}", this.AcquisitionCondition, this.ExtractMzRange);
            }
            else
            {
                return string.Format("{0}, Range={1}, RT={2}", this.AcquisitionCondition, this.ExtractMzRange, this.RetentionTimeRange);
            }
        }
    }
}
