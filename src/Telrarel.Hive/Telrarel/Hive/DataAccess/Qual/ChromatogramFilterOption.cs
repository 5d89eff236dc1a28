/*
 * Bundles the acquisition condition, m/z extraction range and optional retention-time range that
 * select a chromatogram, all settable after construction, and formats them as one comma-separated
 * string.
 */
using Telrarel.Hive.DataAccess.Common;

namespace Telrarel.Hive.DataAccess.Qual
{
    public class ChromatogramFilterOption
    {
        public ChromatogramFilterOption(AcquisitionCondition acquisitionCondition, ValueRange<double> extractMzRange, ValueRange<double>? retentionTimeRange = null)
        {
            AcquisitionCondition = acquisitionCondition;
            ExtractMzRange = extractMzRange;
            RetentionTimeRange = retentionTimeRange;
        }

        public ValueRange<double> ExtractMzRange { get; set; }
        public ValueRange<double>? RetentionTimeRange { get; set; }
        public AcquisitionCondition AcquisitionCondition { get; set; }

        public override string ToString()
        {
            // A null retention-time range is left out of the text, so the output has two parts
            // instead of three.
            if (RetentionTimeRange == null)
            {
                return $"{AcquisitionCondition}, {ExtractMzRange}";
            }
            else return $"{AcquisitionCondition}, {ExtractMzRange}, {RetentionTimeRange}";
        }
    }
}
