using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Telrarel.ALROLIA.Common;
using Telrarel.Hive.Converter;

/// <summary>
/// Hands the finished data set to the Hive writer: the sample as the measurement, each data set's
/// spectra as one function. The reader stores the frame time (minutes) with SetCollisionEnergy,
/// the precursor m/z with SetIsolationWidth and the precursor's collision energy with
/// SetRetentionTime; they are read back here under the same setters.
/// </summary>
internal static class HiveOutput
{
    internal static void Write(TimsDataSet dataSet, HmdFileWriter writer)
    {
        foreach (var sample in dataSet.GetSamples())
        {
            writer.BeginMeasurement(ToMeasurement(sample.GetAttributes()));
            foreach (var frameInfo in dataSet.GetDataSets())
            {
                var function = frameInfo.GetName() ?? "Dataset " + frameInfo.Index;
                foreach (var frame in frameInfo.GetSpectra())
                {
                    var spectrum = new HmdSpectrum
                    {
                        Function = function,
                        MsLevel = (int)frame.GetMsLevel(),
                        Polarity = frame.GetPolarity(),
                        RetentionTime = frame.GetCollisionEnergy() ?? 0d,
                        PrecursorMz = frame.GetIsolationWidth(),
                        CollisionEnergy = frame.GetRetentionTime(),
                        IsCentroid = true,
                        Mz = frame.Mz ?? new double[0],
                        Intensity = frame.Intensities ?? new double[0],
                    };
                    writer.WriteSpectrum(spectrum);
                    if (frame.ProfileMz != null)
                    {
                        writer.WriteSpectrum(new HmdSpectrum
                        {
                            Function = function + " profile", MsLevel = spectrum.MsLevel, Polarity = spectrum.Polarity,
                            RetentionTime = spectrum.RetentionTime, PrecursorMz = spectrum.PrecursorMz, CollisionEnergy = spectrum.CollisionEnergy,
                            Mz = frame.ProfileMz, Intensity = frame.ProfileIntensities,
                        });
                    }
                }
            }
            writer.EndMeasurement();
        }
        writer.Complete();
    }

    /// <summary>The measurement of a sample: its manufacturer and its other values as properties.</summary>
    internal static HmdMeasurement ToMeasurement(Dictionary<string, object> values)
    {
        var measurement = new HmdMeasurement();
        foreach (var pair in values)
        {
            if (pair.Value is AlroliaInstrumentManufacturers manufacturer)
            {
                measurement.Manufacturer = manufacturer;
            }
            else if (pair.Value is DateTime time)
            {
                measurement.StartTime = time;
            }
            else if (pair.Value != null)
            {
                measurement.Properties[pair.Key] = Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
            }
        }
        return measurement;
    }
}
