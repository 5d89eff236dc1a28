using System;
using System.Collections.Generic;
using System.Globalization;
using Telrarel.ALROLIA.Common;

// The writer-session interfaces the mzXML reader writes through (019's SettingsInterfaces.cs holds
// the same family under its own names). HiveFileConverter implements them over the Hive writer.

/// <summary>One conversion's output: scan settings, spectrum channels and quantitation analyses by index.</summary>
internal interface IAlroliaDevice : IDisposable
{
    IAlroliaScanSettings GetScanSettings(int index);

    IAlroliaChannel GetChannel(int index);

    IAlroliaQuanAnalysis GetAnalysis(int index);

    /// <summary>The spectrum channel at index, created on first use.</summary>
    IAlroliaChannel BufferSpect(int index);
}

internal interface IRunnable
{
    void Start();

    void Stop();
}

internal interface INamedItem
{
    string GetName();

    string GetDescription();
}

internal interface IAlroliaValueProvider<T> : INamedItem
{
    T GetValue();
}

internal interface IItemContainer
{
    void AddItem(INamedItem item);

    List<INamedItem> GetItems();
}

/// <summary>Run-wide settings: parameters (items), the settings index, the scan counts per level and the detector count.</summary>
internal interface IAlroliaScanSettings : IRunnable
{
    /// <summary>Writes the items added so far.</summary>
    void ClearItems();

    void SetIndex(int index);

    /// <summary>Count of MS1 scans.</summary>
    void SetMs1Count(int count);

    /// <summary>Count of MS2 scans.</summary>
    void SetMs2Count(int count);

    /// <summary>Count of MS3 scans.</summary>
    void SetMs3Count(int count);

    /// <summary>Count of MS4 scans.</summary>
    void SetMs4Count(int count);

    /// <summary>Adds to the number of detectors (channels) written.</summary>
    void IncrementCounters(int count);
}

/// <summary>A spectrum channel: its type, its spectrum count (channel id) and its spectra by number.</summary>
internal interface IAlroliaChannel : IRunnable
{
    void SetDetectorType(AlroliaDetectorTypes type);

    uint GetChannelId();

    void SetChannelId(uint count);

    void ClearItems();

    IAlroliaChannelParams GetChannelParams(uint number);
}

/// <summary>One spectrum of a channel.</summary>
internal interface IAlroliaChannelParams : IRunnable
{
    /// <summary>Scan number.</summary>
    void SetOffset(uint? scanNumber);

    /// <summary>MS level.</summary>
    void SetStepCount(ushort? msLevel);

    void SetPolarity(AlroliaPolarityTypes polarity);

    /// <summary>Retention time in minutes.</summary>
    void SetScale(double? retentionTime);

    /// <summary>Precursor m/z (the text of the scan's precursor element).</summary>
    void SetThreshold(double? precursorMz);

    /// <summary>Highest m/z.</summary>
    void SetLowerBound(double? highMz);

    /// <summary>Scan window.</summary>
    void SetRange(AlroliaValueRange<double> range);

    /// <summary>
    /// Whether the scan was profile data (then centroided by the reader); null when the file does
    /// not say, and the data is written as read.
    /// </summary>
    void SetEnabled(bool? wasProfile);

    void ClearItems();

    /// <summary>The spectrum's m/z and intensity arrays.</summary>
    void Calibrate(double[] mz, double[] intensity, bool sorted);

    /// <summary>The profile arrays kept beside a centroided spectrum.</summary>
    void SetRawData(double[] mz, double[] intensity);
}

internal interface IAlroliaQuanAnalysis : IRunnable
{
    void SetDetectorType(AlroliaDetectorTypes type);

    void SetAnalysisType(AlroliaQuanAnalysisTypes type);

    void ClearItems();
}

/// <summary>A spectrum or chromatogram waiting to be written to a channel.</summary>
internal interface IAlroliaChannelValues
{
}

/// <summary>A named parameter; its description is the value's invariant text unless one is given.</summary>
internal sealed class ParameterValue<T> : IAlroliaValueProvider<T>
{
    private readonly string name;
    private readonly T value;
    private readonly string description;

    internal ParameterValue(string name, T value, string description)
    {
        this.name = name;
        this.value = value;
        this.description = description;
    }

    public string GetName() => name;

    public T GetValue() => value;

    public string GetDescription() => description ?? Convert.ToString(value, CultureInfo.InvariantCulture);
}
