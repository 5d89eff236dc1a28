// Stand-in for ThermoFisher.CommonCore (RawFileReader): a small replacement with only the members the
// ThermoFisher plug-in calls. It reads a plain text format of its own, not Thermo's binary .raw:
//
//   #TFRAW 1
//   METHOD                      instrument method text, up to END (tab-separated SRM table allowed)
//   ...
//   END
//   SAMPLE <name>               optional
//   SCAN <rt minutes> <filter string>        e.g. "FTMS + p ESI Full ms [100.00-1000.00]"
//   PRECURSOR <m/z> <collision energy>       optional (MSn)
//   <m/z> <intensity>                        one point a line
//   END
//
// The scan filter text decides MS order (" ms", " ms2", ...), polarity (" + " / " - "), centroid/profile
// (" c " / " p ") and scan mode ("Full" / "SRM" / "SIM").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ThermoFisher.CommonCore.Data.Business;
using ThermoFisher.CommonCore.Data.FilterEnums;
using ThermoFisher.CommonCore.Data.Interfaces;

namespace ThermoFisher.CommonCore.Data.FilterEnums
{
    /// <summary>
    /// The library's MSOrderType and ScanModeType have more members than these, for example the
    /// neutral gain and neutral loss orders, Ms5 and higher, and Zoom scans. This stub defines only
    /// the values shown.
    /// </summary>
    public enum MSOrderType { Any = 0, Ms = 1, Ms2 = 2, Ms3 = 3, Ms4 = 4 }
    public enum PolarityType { Negative = 0, Positive = 1, Any = 2 }
    public enum ScanModeType { Full = 0, Sim = 2, Srm = 3 }
}

namespace ThermoFisher.CommonCore.Data.Business
{
    public enum Device { MS = 0 }

    public sealed class RunHeaderEx
    {
        public int FirstSpectrum { get; internal set; }
        public int LastSpectrum { get; internal set; }
    }

    public sealed class SampleInformation
    {
        public string SampleName { get; internal set; }
    }

    public sealed class ScanStatistics
    {
        public bool IsCentroidScan { get; internal set; }
    }

    public sealed class SegmentedScan
    {
        public double[] Positions { get; internal set; }
        public double[] Intensities { get; internal set; }
    }

    public sealed class CentroidStream
    {
        public double[] Masses { get; internal set; }
        public double[] Intensities { get; internal set; }
        public int Length => Masses.Length;
    }
}

namespace ThermoFisher.CommonCore.Data.Interfaces
{
    public interface IReaction
    {
        double PrecursorMass { get; }
        double CollisionEnergy { get; }
    }

    public interface IScanFilter
    {
        MSOrderType MSOrder { get; }
        PolarityType Polarity { get; }
        ScanModeType ScanMode { get; }
    }

    public interface IScanEvent : IScanFilter
    {
        int MassCount { get; }
        IReaction GetReaction(int index);
    }

    public interface IRawDataPlus : IDisposable
    {
        bool IsError { get; }
        RunHeaderEx RunHeaderEx { get; }
        SampleInformation SampleInformation { get; }
        DateTime CreationDate { get; }
        int InstrumentMethodsCount { get; }
        void SelectInstrument(Device instrumentType, int instrumentIndex);
        string GetInstrumentMethod(int index);
        double RetentionTimeFromScanNumber(int scanNumber);
        IScanEvent GetScanEventForScanNumber(int scanNumber);
        ScanStatistics GetScanStatsForScanNumber(int scanNumber);
        SegmentedScan GetSegmentedScanFromScanNumber(int scanNumber, ScanStatistics stats);
        CentroidStream GetCentroidStream(int scanNumber, bool includeReferenceAndExceptionPeaks);
    }
}

namespace ThermoFisher.CommonCore.RawFileReader
{
    public static class RawFileReaderAdapter
    {
        /// <summary>
        /// Opens a file of the stand-in format; an unreadable file gives a reader whose IsError is set.
        /// </summary>
        public static IRawDataPlus FileFactory(string fileName) => new TextRawFile(fileName);
    }

    internal sealed class TextRawFile : IRawDataPlus
    {
        private sealed class ScanRecord : IScanEvent, IReaction
        {
            public double Time;
            public string Filter;
            public List<double> Mz = new List<double>();
            public List<double> Intensity = new List<double>();

            public MSOrderType MSOrder
            {
                get
                {
                    Match m = Regex.Match(Filter, @"\bms(\d?)\b");
                    return m.Success && m.Groups[1].Value.Length > 0 ? (MSOrderType)int.Parse(m.Groups[1].Value) : MSOrderType.Ms;
                }
            }

            public PolarityType Polarity => Filter.Contains(" - ") ? PolarityType.Negative : Filter.Contains(" + ") ? PolarityType.Positive : PolarityType.Any;
            public ScanModeType ScanMode => Filter.Contains("SRM") ? ScanModeType.Srm : Filter.Contains("SIM") ? ScanModeType.Sim : ScanModeType.Full;
            public bool IsCentroid => Regex.IsMatch(Filter, @"\sc\s");
            public int MassCount { get; set; }
            public double PrecursorMass { get; set; }
            public double CollisionEnergy { get; set; }
            public IReaction GetReaction(int index) => index < MassCount ? this : throw new ArgumentOutOfRangeException(nameof(index));
            public override string ToString() => Filter;
        }

        private readonly List<ScanRecord> _scans = new List<ScanRecord>();
        private readonly string _method;

        internal TextRawFile(string fileName)
        {
            if (!File.Exists(fileName)) { IsError = true; return; }
            string[] lines = File.ReadAllLines(fileName);
            if (lines.Length == 0 || lines[0].Trim() != "#TFRAW 1") { IsError = true; return; }
            // Here CreationDate is the file's last write time in UTC, whereas the real reader
            // reports the creation date stored inside the raw file.
            CreationDate = File.GetLastWriteTimeUtc(fileName);
            var method = new List<string>();
            ScanRecord scan = null;
            bool inMethod = false;
            foreach (string line in lines.Skip(1))
            {
                if (inMethod)
                {
                    if (line.Trim() == "END") inMethod = false; else method.Add(line);
                    continue;
                }
                string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                switch (words[0])
                {
                    case "METHOD": inMethod = true; break;
                    case "SAMPLE": SampleInformation.SampleName = line.Trim().Substring(6).Trim(); break;
                    case "SCAN": _scans.Add(scan = new ScanRecord { Time = Number(words[1]), Filter = words[2] }); break;
                    case "PRECURSOR": scan.MassCount = 1; scan.PrecursorMass = Number(words[1]); scan.CollisionEnergy = Number(words[2]); break;
                    case "END": scan = null; break;
                    default:
                        scan.Mz.Add(Number(words[0]));
                        scan.Intensity.Add(Number(words[1]));
                        break;
                }
            }
            _method = string.Join(Environment.NewLine, method);
            RunHeaderEx.FirstSpectrum = _scans.Count == 0 ? 0 : 1;
            RunHeaderEx.LastSpectrum = _scans.Count;
        }

        private static double Number(string text) => double.Parse(text, CultureInfo.InvariantCulture);

        private ScanRecord Get(int scanNumber) => scanNumber >= 1 && scanNumber <= _scans.Count ? _scans[scanNumber - 1] : throw new ArgumentOutOfRangeException(nameof(scanNumber));

        public bool IsError { get; }
        public RunHeaderEx RunHeaderEx { get; } = new RunHeaderEx();
        public SampleInformation SampleInformation { get; } = new SampleInformation();
        public DateTime CreationDate { get; }
        public int InstrumentMethodsCount => string.IsNullOrEmpty(_method) ? 0 : 1;
        public void SelectInstrument(Device instrumentType, int instrumentIndex)
        {
            if (instrumentType != Device.MS || instrumentIndex != 1) throw new ArgumentException("The stand-in holds one MS device.");
        }
        public string GetInstrumentMethod(int index) => index < InstrumentMethodsCount ? _method : throw new ArgumentOutOfRangeException(nameof(index));
        public double RetentionTimeFromScanNumber(int scanNumber) => Get(scanNumber).Time;
        public IScanEvent GetScanEventForScanNumber(int scanNumber) => Get(scanNumber);
        public ScanStatistics GetScanStatsForScanNumber(int scanNumber) =>
            new ScanStatistics { IsCentroidScan = Get(scanNumber).IsCentroid };
        public SegmentedScan GetSegmentedScanFromScanNumber(int scanNumber, ScanStatistics stats) =>
            new SegmentedScan { Positions = Get(scanNumber).Mz.ToArray(), Intensities = Get(scanNumber).Intensity.ToArray() };
        /// <summary>
        /// This stub ignores includeReferenceAndExceptionPeaks, while the real reader uses it to
        /// decide whether reference and exception peaks appear in the stream.
        /// </summary>
        public CentroidStream GetCentroidStream(int scanNumber, bool includeReferenceAndExceptionPeaks) =>
            Get(scanNumber).IsCentroid ? new CentroidStream { Masses = Get(scanNumber).Mz.ToArray(), Intensities = Get(scanNumber).Intensity.ToArray() }
                                       : new CentroidStream { Masses = new double[0], Intensities = new double[0] };
        /// <summary>
        /// This Dispose does nothing, whereas the real reader closes the raw file it holds open.
        /// </summary>
        public void Dispose() { }
    }
}
