/*
 * Nested holder types gather the data needed to integrate intensity over m/z windows, scan by
 * scan. DataHoldingNeccessaryToGetIntegrationValue ties a scan number and retention time to a list
 * of window accumulators. Each DataPointToRetrieveIntegrationValue takes spectrum peaks one at a
 * time through AddSpectrumPeak and keeps a running intensity sum and the most intense peak inside
 * its window. ScanDataPointToRetrieveIntegrationValue pairs a single accumulator with its scan
 * number and retention time.
 */
using System.Collections.Generic;

namespace Zenronex.Abf.V2
{
    public partial class AbfFunction
    {

        #region " Data holders for integration values "

        internal sealed class DataHoldingNeccessaryToGetIntegrationValue
        {
            internal uint SpectrumScanNumber { get; set; }
            internal float RetentionTime { get; set; }
            internal List<DataPointToRetrieveIntegrationValue> DataPointsList { get; set; }

            /// <summary>
            /// dataPointsList defaults to null, so DataPointsList stays null unless the caller
            /// passes a list.
            /// </summary>
            internal DataHoldingNeccessaryToGetIntegrationValue(uint spectrumScanNumber, float retentionTime, List<DataPointToRetrieveIntegrationValue> dataPointsList = null)
            {
                SpectrumScanNumber = spectrumScanNumber;
                RetentionTime = retentionTime;
                DataPointsList = dataPointsList;
            }
        }

        internal sealed class DataPointToRetrieveIntegrationValue
        {
            internal int XicIndex { get; set; }
            internal double MzLowerBound { get; set; }
            internal double MzUpperBound { get; set; }
            internal double MzOfMaxIntensity { get; set; }
            internal double MaxIntensity { get; set; }
            internal double SumIntensity { get; set; }

            internal DataPointToRetrieveIntegrationValue(int xicIndex, ValueRange<double> mzRange)
            {
                XicIndex = xicIndex;
                MzLowerBound = mzRange.Lo;
                MzUpperBound = mzRange.Hi;
                // Accumulators start at zero, so a window that never receives a matching peak
                // reports 0 for the sum, the maximum and its m/z.
                MzOfMaxIntensity = MaxIntensity = 0;
                SumIntensity = 0;
            }

            internal void AddSpectrumPeak(SpectrumPeak spectrumPeak)
            {
                // Both bounds are inclusive: for a window of 100.0 to 100.5, peaks at 100.0 and
                // 100.5 are counted and a peak at 100.51 is ignored.
                if (MzLowerBound <= spectrumPeak.Mz && spectrumPeak.Mz <= MzUpperBound)
                {
                    // The comparison is strict, so on equal intensities the first peak keeps its
                    // m/z, and a peak of intensity 0 never replaces the initial 0.
                    if (MaxIntensity < spectrumPeak.Intensity)
                    {
                        MzOfMaxIntensity = spectrumPeak.Mz;
                        MaxIntensity = spectrumPeak.Intensity;
                    }
                    SumIntensity += spectrumPeak.Intensity;
                }
            }
        }

        internal sealed class ScanDataPointToRetrieveIntegrationValue
        {
            internal uint SpectrumScanNumber { get; set; }
            internal float RetentionTime { get; set; }
            internal DataPointToRetrieveIntegrationValue DataPoint { get; set; }

            internal ScanDataPointToRetrieveIntegrationValue(uint spectrumScanNumber, float retentionTime, DataPointToRetrieveIntegrationValue dataPoint)
            {
                SpectrumScanNumber = spectrumScanNumber;
                RetentionTime = retentionTime;
                DataPoint = dataPoint;
            }
        }
        #endregion  //  Data holders for integration values
    }
}
