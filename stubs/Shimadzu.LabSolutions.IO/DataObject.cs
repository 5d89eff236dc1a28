// Stand-in for the Shimadzu LabSolutions IO data object (no vendor code). It reads the stand-in's own
// plain JSON file (QgdContent, written by the tests) and computes chromatograms from the stored spectra
// (each point's background ratio and peak-width point are those its spectrum's record carries).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Shimadzu.LabSolutions.IO.FileProperty;
using Shimadzu.LabSolutions.IO.Generic;
using Shimadzu.LabSolutions.IO.Generic.Param;
using Shimadzu.LabSolutions.IO.Generic.Param.Condition;
using Shimadzu.LabSolutions.IO.Generic.Param.LSS;
using Shimadzu.LabSolutions.IO.Generic.Param.MS;
using Shimadzu.LabSolutions.IO.Generic.Param.PDA;
using Shimadzu.LabSolutions.IO.Generic.Param.Processing;
using Shimadzu.LabSolutions.IO.Generic.Param.Processing.PeakDetection;
using Shimadzu.LabSolutions.IO.MassDataProc;

namespace Shimadzu.LabSolutions.IO
{
    /// <summary>The stand-in's file: one JSON document holding every section the converter reads.</summary>
    public sealed class QgdContent
    {
        public SampleInfoObject SampleInfo { get; set; } = new SampleInfoObject();
        public SampleInfoFileObject SampleInfoFile { get; set; } = new SampleInfoFileObject();
        public SampleInfoOptionObject SampleInfoOption { get; set; }
        public FilePropTagObject FilePropTag { get; set; }
        public MsCondition Ms { get; set; } = new MsCondition();
        public List<MassSpectrumObject> Spectra { get; set; } = new List<MassSpectrumObject>();
        public List<MassCompoundTable> Compounds { get; set; }
        public List<RefIonEntry> RefIons { get; set; } = new List<RefIonEntry>();
        public QuantitativeParameters Quantitative { get; set; }
        public PDAMultiCRTable PdaTable { get; set; }
        public List<PDASpectrumObject> PdaSpectra { get; set; } = new List<PDASpectrumObject>();
        public List<LSSDataItemInfo> StatusItems { get; set; } = new List<LSSDataItemInfo>();
        public List<ChromatogramParameterId> ParameterIds { get; set; } = new List<ChromatogramParameterId>();
        /// <summary>LSS traces by channel number (status items by RawDataChannel, parameters by ChNum).</summary>
        public Dictionary<int, LSSChromatogramObject> LssChannels { get; set; } = new Dictionary<int, LSSChromatogramObject>();

        public void Save(string path) => File.WriteAllText(path, JsonSerializer.Serialize(this));
        public static QgdContent Load(string path) => JsonSerializer.Deserialize<QgdContent>(File.ReadAllText(path));
    }
}

namespace Shimadzu.LabSolutions.IO.Data
{
    public sealed class DataObject
    {
        internal readonly QgdContent Content;

        public DataObject(string path)
        {
            Content = QgdContent.Load(path);
            MS = new MsAccess(Content);
            LSSData = new LssAccess(Content);
            Quantitative = new QuantitativeAccess(Content);
        }

        public SampleInfoObject SampleInfo => Content.SampleInfo;
        public SampleInfoFileObject SampleInfoFile => Content.SampleInfoFile;
        public SampleInfoOptionObject SampleInfoOption => Content.SampleInfoOption;
        public FilePropTagObject FilePropTag => Content.FilePropTag;
        public MsAccess MS { get; }
        public LssAccess LSSData { get; }
        public QuantitativeAccess Quantitative { get; }

        public IoModuleResult GetCalculatedDelaytime(out int delay, DetectorNumber detector)
        {
            delay = Content.Ms.DelayTime;
            return IoModuleResult.Success;
        }
    }

    public sealed class QuantitativeAccess
    {
        internal QuantitativeAccess(QgdContent c) { MS = new MassQuantitative(c); }
        public MassQuantitative MS { get; }
    }

    public sealed class MassQuantitative
    {
        private readonly QgdContent content;
        internal MassQuantitative(QgdContent c) { content = c; }
        public DataProcObject GetDataProcObject() => new DataProcObject(content);
    }

    public sealed class MsAccess
    {
        internal MsAccess(QgdContent c) { Chromatogram = new MsChromatogram(c); Spectrum = new MsSpectrum(c); Parameters = new MsParameters(c); }
        public MsChromatogram Chromatogram { get; }
        public MsSpectrum Spectrum { get; }
        public MsParameters Parameters { get; }
    }

    public sealed class MsParameters
    {
        private readonly QgdContent content;
        internal MsParameters(QgdContent c) { content = c; }

        public IoModuleResult GetEventInfo(out List<MassEventInfo> events)
        {
            events = content.Ms.Events;
            return events == null ? IoModuleResult.Failure : IoModuleResult.Success;
        }

        public IoModuleResult GetParameters(out string xml, MassParams kind)
        {
            xml = content.Ms.AcqParamXml;
            return xml == null ? IoModuleResult.Failure : IoModuleResult.Success;
        }

        public IoModuleResult GetCompoundKeyIdFromEventNo(out uint keyId, short eventNo)
        {
            bool found = content.Ms.KeyIdByEvent.TryGetValue(eventNo, out keyId);
            return found ? IoModuleResult.Success : IoModuleResult.Failure;
        }
    }

    public sealed class MsSpectrum
    {
        private readonly QgdContent content;
        internal MsSpectrum(QgdContent c) { content = c; }

        /// <summary>Index is 1-based; fails past the last spectrum.</summary>
        public IoModuleResult GetMSSpectrumInfo(uint index, out int rt, out int msLevel, out int scanType, out uint scanNo, out Polarities polarity, out int eventId, out int eventNo)
        {
            rt = msLevel = scanType = eventId = eventNo = 0; scanNo = 0; polarity = Polarities.Positive;
            if (index < 1 || index > content.Spectra.Count)
                return IoModuleResult.Failure;
            var s = content.Spectra[(int)index - 1];
            rt = s.RetentionTime; msLevel = s.MsLevel; scanType = (int)s.AnalysisMode; scanNo = s.ScanNo; polarity = s.Polarity;
            eventId = s.Segment; eventNo = s.EventNo;
            return IoModuleResult.Success;
        }

        public IoModuleResult GetMSSpectrumByScan(out MassSpectrumObject spectrum, uint index, bool withProfile)
        {
            spectrum = index >= 1 && index <= content.Spectra.Count ? content.Spectra[(int)index - 1] : null;
            return spectrum == null ? IoModuleResult.Failure : IoModuleResult.Success;
        }

        /// <summary>The 1-based index of the last spectrum of the event at or before the time.</summary>
        public IoModuleResult RetTimeToScan(out uint index, int rt, short eventNo)
        {
            index = 0;
            for (int i = 0; i < content.Spectra.Count; i++)
                if (content.Spectra[i].EventNo == eventNo && content.Spectra[i].RetentionTime <= rt)
                    index = (uint)(i + 1);
            return index == 0 ? IoModuleResult.Failure : IoModuleResult.Success;
        }
    }

    public sealed class MsChromatogram
    {
        private readonly QgdContent content;
        internal MsChromatogram(QgdContent c) { content = c; }

        public IoModuleResult GetIDChromatogram(out MassChromatogramObject chrom, short idNo, bool advanced)
        {
            var ct = content.Compounds?.FirstOrDefault(c => c.IdNo == idNo);
            chrom = ct == null ? null : Extract(ct.EventNo, ct.StartMass, ct.EndMass);
            return chrom == null ? IoModuleResult.Failure : IoModuleResult.Success;
        }

        /// <summary>refNo counts the compound's reference ions from 1.</summary>
        public IoModuleResult GetRefIonChromatogram(out MassChromatogramObject chrom, short idNo, short refNo, bool advanced, bool smooth)
        {
            chrom = null;
            var ct = content.Compounds?.FirstOrDefault(c => c.IdNo == idNo);
            var ions = content.RefIons.FirstOrDefault(r => r.IdNo == idNo)?.Ions;
            if (ct == null || ions == null || refNo < 1 || refNo > ions.Count)
                return IoModuleResult.Failure;
            chrom = Extract(ct.EventNo, ions[refNo - 1].StartMass, ions[refNo - 1].EndMass);
            return chrom == null ? IoModuleResult.Failure : IoModuleResult.Success;
        }

        public IoModuleResult GetChromatogrambyEventAdvanced(out MassChromatogramObject chrom, MzTransition transition, bool a, bool b, bool c, bool d)
        {
            chrom = Extract(transition.Event, transition.StartMass, transition.EndMass, transition.Segment);
            return chrom == null ? IoModuleResult.Failure : IoModuleResult.Success;
        }

        public IoModuleResult GetChromatogrambyPpmAdvanced(out MassChromatogramObject chrom, short precursorEventId, short precursorEventNo, int startRt, short channel, short timeNo, short eventNo, bool a, bool b)
        {
            chrom = Extract(eventNo, 0, 0);
            return chrom == null ? IoModuleResult.Failure : IoModuleResult.Success;
        }

        /// <summary>
        /// Sums, per spectrum of the event, the centroid intensities whose mass lies in [start, |end|]
        /// (end 0: the whole spectrum when start is 0, else start +- 0.5 Da). Masses in 1/10000 Da. The
        /// spectrum's background ratio and peak-width point go with its point.
        /// </summary>
        private MassChromatogramObject Extract(short eventNo, int start, int end, short? segment = null)
        {
            var spectra = content.Spectra.Where(s => s.EventNo == eventNo && (segment == null || segment == 0 || s.Segment == segment)).ToList();
            if (spectra.Count == 0)
                return null;
            int lo = start, hi = Math.Abs(end);
            if (hi == 0) { if (start == 0) { lo = int.MinValue; hi = int.MaxValue; } else { lo = start - 5000; hi = start + 5000; } }
            var ints = spectra.Select(s => (int)(s.CentroidList ?? new List<MassSpecMzObject>()).Where(p => p.Mass >= lo && p.Mass <= hi).Sum(p => p.Intensity)).ToArray();
            return new MassChromatogramObject
            {
                RetTimeList = spectra.Select(s => s.RetentionTime).ToArray(),
                ChromIntList = ints,
                AbsBgndRatioList = spectra.Select(s => s.AbsBgndRatio).ToArray(),
                PeakWidthPointList = spectra.Select(s => s.PeakWidthPoint).ToArray(),
                Polarity = spectra[0].Polarity,
                AnalysisMode = spectra[0].AnalysisMode,
                Transition = new MzTransition { Segment = spectra[0].Segment, Event = eventNo, Channel = spectra[0].Channel, StartMass = start, EndMass = end },
            };
        }
    }

    public sealed class LssAccess
    {
        internal LssAccess(QgdContent c)
        {
            LSSChromatogram = new LssChromatogramAccess(c); LSSDetChInfo = new LssDetChInfo(c);
            PDAChromatogram = new PdaChromatogramAccess(c); PDAParam = new PdaParamAccess(c); PDASpectrum = new PdaSpectrumAccess(c);
        }
        public LssChromatogramAccess LSSChromatogram { get; }
        public LssDetChInfo LSSDetChInfo { get; }
        public PdaChromatogramAccess PDAChromatogram { get; }
        public PdaParamAccess PDAParam { get; }
        public PdaSpectrumAccess PDASpectrum { get; }
    }

    public sealed class LssChromatogramAccess
    {
        private readonly QgdContent content;
        internal LssChromatogramAccess(QgdContent c) { content = c; }
        public int GetChromatogramCount() => content.ParameterIds.Count;

        public IoModuleResult GetLSSStatusChromatogram(out LSSChromatogramObject chrom, int channel)
        {
            content.LssChannels.TryGetValue(channel, out chrom);
            return chrom == null ? IoModuleResult.Failure : IoModuleResult.Success;
        }

        public IoModuleResult GetLSSChromatogramFromParameterIDAdvanced(out LSSChromatogramObject chrom, ChromatogramParameterId id, bool advanced)
            => GetLSSStatusChromatogram(out chrom, id.ChNum);
    }

    public sealed class LssDetChInfo
    {
        private readonly QgdContent content;
        internal LssDetChInfo(QgdContent c) { content = c; }

        public IoModuleResult GetLSSStatusItemInfo(out List<LSSDataItemInfo> items)
        {
            items = content.StatusItems;
            return items == null ? IoModuleResult.Failure : IoModuleResult.Success;
        }

        public IoModuleResult GetChromatogramParameterIDList(out List<ChromatogramParameterId> ids)
        {
            ids = content.ParameterIds;
            return ids == null ? IoModuleResult.Failure : IoModuleResult.Success;
        }
    }

    public sealed class PdaChromatogramAccess
    {
        private readonly QgdContent content;
        internal PdaChromatogramAccess(QgdContent c) { content = c; }
        public int GetChromatogramCount() => content.PdaSpectra.Count == 0 ? 0 : content.PdaTable?.Table?.Count ?? 0;

        /// <summary>Mean absorbance over [cWave - bw/2, cWave + bw/2] (hundredths of nm) per PDA scan.</summary>
        public IoModuleResult GetPDAChromatogramAdvanced(out LSSChromatogramObject chrom, int cWave, short bandwidth, bool advanced)
        {
            chrom = null;
            var scans = content.PdaSpectra;
            if (scans.Count == 0)
                return IoModuleResult.Failure;
            double half = Math.Max(bandwidth, (short)1) / 2.0;
            chrom = new LSSChromatogramObject
            {
                StartRT = scans[0].RetentionTime,
                EndRT = scans[scans.Count - 1].RetentionTime,
                Interval = scans.Count > 1 ? (scans[scans.Count - 1].RetentionTime - scans[0].RetentionTime) / (scans.Count - 1) : 0,
                Unit = "mAU",
                ChromList = scans.Select(s => s.WavelengthDataList.Zip(s.SpectrumDataList, (w, v) => (w, v))
                    .Where(p => Math.Abs(p.w - cWave) <= half).Select(p => p.v).DefaultIfEmpty(0).Average()).ToList(),
            };
            return IoModuleResult.Success;
        }
    }

    public sealed class PdaParamAccess
    {
        private readonly QgdContent content;
        internal PdaParamAccess(QgdContent c) { content = c; }
        public IoModuleResult GetWholeMultiCRTable(out PDAMultiCRTable table)
        {
            table = content.PdaTable;
            return table == null ? IoModuleResult.Failure : IoModuleResult.Success;
        }
    }

    public sealed class PdaSpectrumAccess
    {
        private readonly QgdContent content;
        internal PdaSpectrumAccess(QgdContent c) { content = c; }
        /// <summary>The PDA scan nearest to the time (ms).</summary>
        public IoModuleResult GetPDASpectrum(out PDASpectrumObject spectrum, int rt, int option)
        {
            spectrum = content.PdaSpectra.OrderBy(s => Math.Abs(s.RetentionTime - rt)).FirstOrDefault();
            return spectrum == null ? IoModuleResult.Failure : IoModuleResult.Success;
        }
    }
}

namespace Shimadzu.LabSolutions.IO.MassDataProc
{
    public sealed class DataProcObject
    {
        private readonly QgdContent content;
        internal DataProcObject(QgdContent c) { content = c; }

        public IoModuleResult GetCompoundTable(out List<MassCompoundTable> table, int from, int to, bool advanced)
        {
            table = content.Compounds;
            return table == null ? IoModuleResult.Failure : IoModuleResult.Success;
        }

        /// <summary>The compound's reference (identification) ions.</summary>
        public IoModuleResult GetCompoundTableRefIon(out List<MassIdentTable> ions, short idNo)
        {
            ions = content.RefIons.FirstOrDefault(r => r.IdNo == idNo)?.Ions;
            return ions == null ? IoModuleResult.Failure : IoModuleResult.Success;
        }

        public IoModuleResult GetQuantitativeParameters(out QuantitativeParameters parameters)
        {
            parameters = content.Quantitative;
            return parameters == null ? IoModuleResult.Failure : IoModuleResult.Success;
        }
    }
}
