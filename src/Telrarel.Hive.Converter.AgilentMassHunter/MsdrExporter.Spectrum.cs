// The measurement of the report index, named unqualified by MsdrExporter.
global using Measurement = ReportIndex.Measurement;
using System;
using Agilent.MassSpectrometry.DataAnalysis;
using Telrarel.ALROLIA.Common;

/// <summary>
/// The rest of MsdrExporter: reads one full-scan spectrum and writes it.
/// </summary>
internal sealed partial class MsdrExporter
{
    /// <summary>
    /// Writes the scan at scanIndex. With an energy threshold (all-ions data) a scan whose
    /// collision energy is above it is an MS2 scan; a scan outside the acquired time range is
    /// reported as excluded. The profile of a TOF scan is kept as its calibration when the options
    /// keep profiles, otherwise the points are written.
    /// </summary>
    private void WriteScanSpectrum(SpectrumWriter spectrum, int scanIndex, double? energyThreshold, AlroliaValueRange<double> timeRange, ScanRangeKey keyScan, MSScanType scanType)
    {
        IMSScanRecord record = _dataReader.GetScanRecord(scanIndex);
        IBDASpecData data = _dataReader.GetSpectrum(scanIndex);
        if (timeRange != null && !timeRange.ContainsValue(record.RetentionTime))
        {
            _excludedScans.Add(record.ScanID.ToString());
        }
        ushort msLevel = energyThreshold.HasValue
            ? (ushort)(Math.Abs(record.CollisionEnergy) > energyThreshold.Value ? 2 : 1)
            : GetPrepUtilValue(data);

        spectrum.SetRetentionTime(record.RetentionTime);
        AttributeWriter.SetAttribute(spectrum, nameof(MSLevel), msLevel);
        AttributeWriter.SetAttribute(spectrum, nameof(MSScanType), scanType);
        if (msLevel > 1)
        {
            AttributeWriter.SetAttribute(spectrum, nameof(record.CollisionEnergy), record.CollisionEnergy);
            AttributeWriter.SetAttribute(spectrum, nameof(record.MZOfInterest), keyScan?.GetScanValue() ?? record.MZOfInterest);
        }
        spectrum.Commit();

        if (data.XArray == null || data.XArray.Length != data.YArray?.Length)
        {
            _oversizedDataScans.Add(record.ScanID.ToString());
            SpectrumPoints.WriteSpectrumPoints(spectrum, new double[0], new float[0], true);
        }
        else if (!ShouldKeepProfileSpectra() || !TryWriteTofCalibration(spectrum, data))
        {
            SpectrumPoints.WriteSpectrumPoints(spectrum, data.XArray, data.YArray, !ShouldKeepProfileSpectra());
        }
    }
}
