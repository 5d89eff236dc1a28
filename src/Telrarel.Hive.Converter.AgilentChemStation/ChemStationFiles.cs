using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telrarel.ALROLIA.AgilentChemStationReader;
using Telrarel.ALROLIA.Common;

/// <summary>One point of a chromatogram: retention time (minutes) and value.</summary>
internal sealed class ChromatogramDataPoint
{
    private readonly double retentionTime;
    private readonly double value;

    internal ChromatogramDataPoint(double retentionTime, double value)
    {
        this.retentionTime = retentionTime;
        this.value = value;
    }

    internal double GetRetentionTime() => retentionTime;

    internal double GetValue() => value;
}

/// <summary>
/// The header every ChemStation binary file of this reader starts with: six text fields of 32
/// UTF-16 characters (data file name, sample name, operator, start time, instrument, software
/// version) and the number of records that follow.
/// </summary>
internal sealed class ChemStationHeader
{
    internal const int FieldBytes = 64;

    internal string DataFileName { get; private set; }
    internal string SampleName { get; private set; }
    internal string OperatorName { get; private set; }
    internal string StartTime { get; private set; }
    internal string InstrumentName { get; private set; }
    internal string SoftwareVersion { get; private set; }
    internal int RecordCount { get; private set; }

    internal int GetPointCount() => RecordCount;

    internal static ChemStationHeader Read(BinaryReader reader)
    {
        string Text() => reader.ReadBytes(FieldBytes).ReadUnicodeString();
        return new ChemStationHeader
        {
            DataFileName = Text(),
            SampleName = Text(),
            OperatorName = Text(),
            StartTime = Text(),
            InstrumentName = Text(),
            SoftwareVersion = Text(),
            RecordCount = reader.ReadInt32(),
        };
    }

    // The metadata accessors MsWindData's callers use under their other names.
    internal string getStartTime() => StartTime;
    internal string getOperatorName() => OperatorName;
    internal string getSampleName() => SampleName;
    internal string getInstType() => InstrumentName;
    internal string getDataFileName() => DataFileName;
    internal string getDaSoftwareVersion() => SoftwareVersion;
}

/// <summary>
/// An MS data file: per scan the retention time (double, minutes) and a count (ushort) of points,
/// each an m/z in twentieths (ushort) and a scaled intensity (ushort, BinaryTextExtensions).
/// </summary>
internal sealed class MassChromatogram
{
    internal sealed class ScanPoint
    {
        private readonly double mass;
        private readonly double intensity;

        internal ScanPoint(double mass, double intensity)
        {
            this.mass = mass;
            this.intensity = intensity;
        }

        internal double GetMass() => mass;

        internal double GetIntensity() => intensity;
    }

    internal sealed class fragmentProcessInfo
    {
        private readonly double retentionTime;
        private readonly ScanPoint[] points;

        internal fragmentProcessInfo(double retentionTime, ScanPoint[] points)
        {
            this.retentionTime = retentionTime;
            this.points = points;
        }

        internal double GetRetentionTime() => retentionTime;

        internal ScanPoint[] GetScanPoints() => points;
    }

    private ChemStationHeader header;
    private string path;
    private MsAcqInfo acqInfo;
    private fragmentProcessInfo[] scans = new fragmentProcessInfo[0];

    internal void applyMsAcqInfo(MsAcqInfo value) => acqInfo = value;

    /// <summary>
    /// Reads the header at once and, unless headerOnly, the scans in a task.
    /// </summary>
    internal Task parseDataFileAsync(string filePath, bool headerOnly, int index)
    {
        path = filePath;
        var stream = File.OpenRead(filePath);
        var reader = new BinaryReader(stream);
        header = ChemStationHeader.Read(reader);
        if (headerOnly)
        {
            reader.Dispose();
            return Task.CompletedTask;
        }
        return Task.Run(() =>
        {
            using (reader)
            {
                scans = new fragmentProcessInfo[header.RecordCount];
                for (int i = 0; i < scans.Length; i++)
                {
                    var time = reader.ReadDouble();
                    var points = new ScanPoint[reader.ReadUInt16()];
                    for (int j = 0; j < points.Length; j++)
                    {
                        points[j] = new ScanPoint(reader.ReadUInt16() / 20d, reader.ReadUInt16().DecodeScaledValue());
                    }
                    scans[i] = new fragmentProcessInfo(time, points);
                }
            }
        });
    }

    internal string getDataFileName() => header?.DataFileName;
    internal string getOperatorName() => header?.OperatorName;
    internal string getStartTimeString() => header?.StartTime;
    internal string getInstModel() => header?.InstrumentName;
    internal string getDataFilePath() => path;

    /// <summary>
    /// True when the file holds selected-ion (target) data, false for scans, null when the
    /// acquisition mode is not known.
    /// </summary>
    internal bool? getTargetFragmentStatus()
        => acqInfo == null || acqInfo.Mode == MsAcqModes.None ? (bool?)null : acqInfo.Mode == MsAcqModes.SIM;

    internal fragmentProcessInfo[] getFragmentProcessInfoList() => scans;

    internal int getChromatogramPointCount() => scans.Length;

    internal MsAcqInfo getChromatogramInfo() => acqInfo;

    /// <summary>The total ion chromatogram.</summary>
    internal List<ChromatogramDataPoint> getChromatogramPoints()
        => scans.Select(x => new ChromatogramDataPoint(x.GetRetentionTime(), x.GetScanPoints().Sum(p => p.GetIntensity()))).ToList();

    /// <summary>One chromatogram per monitored m/z.</summary>
    internal IEnumerable<(double target, List<ChromatogramDataPoint> points)> GetExtractedChromatograms()
        => scans.SelectMany(x => x.GetScanPoints().Select(p => (mass: p.GetMass(), point: new ChromatogramDataPoint(x.GetRetentionTime(), p.GetIntensity()))))
            .GroupBy(x => x.mass)
            .OrderBy(x => x.Key)
            .Select(x => (x.Key, x.Select(y => y.point).ToList()));

    internal int GetLcChromatogramModelCount() => GetExtractedChromatograms().Count();
}

/// <summary>
/// A DAD spectra file: per spectrum the retention time, the first wavelength and the step (double)
/// and a count (ushort) of scaled absorbances (ushort, BinaryTextExtensions, in thousandths).
/// </summary>
internal sealed class MsWindData
{
    private ChemStationHeader header;
    private readonly List<(double time, double[] wavelengths, double[] values)> spectra = new List<(double, double[], double[])>();
    private ChannelInfo[] channels;

    /// <summary>
    /// Reads the header at once. Unless headerOnly, a task reads the spectra and, once the
    /// semaphore is released (after the caller has set up the channel set), writes each spectrum
    /// to the channel set.
    /// </summary>
    internal Task initMSWindData(string filePath, bool headerOnly, SemaphoreSlim semaphore, IChannelSet builder, bool collectChromatogram, ChannelInfo[] channelInfos)
    {
        channels = channelInfos;
        var reader = new BinaryReader(File.OpenRead(filePath));
        header = ChemStationHeader.Read(reader);
        if (headerOnly)
        {
            reader.Dispose();
            return Task.CompletedTask;
        }
        return Task.Run(() =>
        {
            using (reader)
            {
                for (int i = 0; i < header.RecordCount; i++)
                {
                    var time = reader.ReadDouble();
                    var start = reader.ReadDouble();
                    var step = reader.ReadDouble();
                    var count = reader.ReadUInt16();
                    var values = Enumerable.Range(0, count).Select(_ => reader.ReadUInt16().DecodeScaledValue() / 1000d).ToArray();
                    spectra.Add((time, Enumerable.Range(0, count).Select(x => start + x * step).ToArray(), values));
                }
            }
            semaphore?.Wait();
            if (builder == null)
            {
                return;
            }
            uint index = 0;
            foreach (var (time, wavelengths, values) in spectra)
            {
                var parameters = builder.GetParameters(++index);
                parameters.Load();
                parameters.SetTimeOffset(time);
                parameters.ClearUnits();
                parameters.Integrate(wavelengths, values, false);
                parameters.Save();
            }
        });
    }

    internal ChemStationHeader getMSDataMetaInfo() => header;

    internal ChemStationHeader GetHeader() => header;

    /// <summary>The summed absorbance of each spectrum.</summary>
    internal List<ChromatogramDataPoint> GetChromatogramPoints()
        => spectra.Select(x => new ChromatogramDataPoint(x.time, x.values.Sum())).ToList();

    /// <summary>
    /// Per channel, the mean absorbance over wavelength ± bandwidth / 2 of each spectrum.
    /// </summary>
    internal Dictionary<ChannelInfo, List<ChromatogramDataPoint>> GetChannelChromatograms()
    {
        if (channels == null)
        {
            return null;
        }
        return channels.ToDictionary(c => c, c => spectra.Select(s =>
        {
            var inBand = Enumerable.Range(0, s.values.Length).Where(i => Math.Abs(s.wavelengths[i] - c.GetWavelength()) <= c.GetBandwidth() / 2).ToArray();
            return new ChromatogramDataPoint(s.time, inBand.Length == 0 ? 0d : inBand.Average(i => s.values[i]));
        }).ToList());
    }
}

/// <summary>
/// A signal file: per point the retention time and the value (two doubles).
/// </summary>
internal sealed class DadDataInfo
{
    private ChemStationHeader header;
    private List<ChromatogramDataPoint> points = new List<ChromatogramDataPoint>();

    internal void init(string filePath, bool headerOnly)
    {
        using (var reader = new BinaryReader(File.OpenRead(filePath)))
        {
            header = ChemStationHeader.Read(reader);
            if (!headerOnly)
            {
                points = Enumerable.Range(0, header.RecordCount).Select(_ => new ChromatogramDataPoint(reader.ReadDouble(), reader.ReadDouble())).ToList();
            }
        }
    }

    internal ChemStationHeader getHeader() => header;

    internal List<ChromatogramDataPoint> getChromatogramPoints() => points;
}

/// <summary>
/// Sample information of the acquisition method text (sample name, method, id, description).
/// </summary>
internal sealed class TimsTofAcqMethodInfo
{
    private readonly Dictionary<string, string> values;

    internal TimsTofAcqMethodInfo(Dictionary<string, string> values) => this.values = values;

    private string Get(string key) => values.TryGetValue(key, out var value) ? value : null;

    internal string GetSampleName() => Get("SampleName");
    internal string GetMethodName() => Get("MethodName");
    internal string GetSampleId() => Get("SampleId");
    internal string GetSampleDescription() => Get("SampleDescription");
}

/// <summary>The DAD reader field of the exporter (the spectra are read by MsWindData).</summary>
internal sealed class PdaDataReader
{
}

/// <summary>The read-only file container field of the exporter (files are read from the folder).</summary>
internal sealed class ArchiveFileContainer
{
}
