/*
 * Writes one experiment of an acquisition record through the shared _context. BeginExperiment
 * resets the per-experiment context state and adds a summary chromatogram whose empty spectrum
 * entry list is registered as a group. BeginCycle reports progress and hands back one shared
 * ProgressReporter for every cycle. EndExperiment attaches a RunRecord, links child spectra to
 * their parents, builds the channel lists and reports completion by detector type.
 * SetSpectrumCount has to be called before BeginCycle, since it sets the interval that BeginCycle
 * uses as a modulus.
 */
using Telrarel.ALROLIA.Common;
using System.Collections.Generic;
using System.Linq;

/// <summary> Experimentのデータを書き込むクラス</summary>
internal sealed class SampleWriter : SpectrumWriterBase, IExperimentWriter, IRecordWriter, IMetadataWriter, IWriteSession
{
    #region フィールド

    /// <summary> Spectrumの総数</summary>
    private uint _spectrumCount;

    /// <summary> 出力に付けるタグ</summary>
    private string _outputTag;

    /// <summary> 進捗の通知先</summary>
    private ProgressReporter _progressReporter;

    /// <summary> 進捗を通知する間隔</summary>
    private uint _reportInterval;

    #endregion

    #region メソッド

    public SampleWriter(WriterConfig config) : base(config)
    {
    }

    public string GetOutputTag()
    {
        return _outputTag;
    }

    public void SetOutputTag(string value)
    {
        _outputTag = value;
    }

    public uint GetSpectrumCount()
    {
        return _spectrumCount;
    }

    public void SetSpectrumCount(uint value)
    {
        _spectrumCount = value;
        // The interval is a thousandth of the count, rounded down: 25,000 spectra report every
        // 25th cycle, while below 1,000 it is 0 and BeginCycle reports every cycle instead.
        _reportInterval = value / 1000u;
    }

    public ProgressReporter GetProgressReporter()
    {
        // The reporter is created on first use and then reused, so every cycle of this writer
        // returns the same reporter object.
        return _progressReporter ?? (_progressReporter = new ProgressReporter(_context));
    }

    /// <summary>Cycleの書き込みを開始する</summary>
    public ISpectrumWriter BeginCycle(uint cycleIndex)
    {
        GetProgressReporter().SetCycleIndex(cycleIndex);
        // Under 1,000 spectra every cycle is reported, which also keeps the modulo below from
        // running with an interval of 0.
        if (GetSpectrumCount() < 1000u)
        {
            _context.GetProgress().ReportCycle(GetExperimentNumber(), GetSpectrumCount(), cycleIndex, GetDetectorType() == AlroliaDetectorTypes.MS);
        }
        else if (cycleIndex % _reportInterval == 0u)
        {
            _context.GetProgress().ReportCycle(GetExperimentNumber(), GetSpectrumCount(), cycleIndex, GetDetectorType() == AlroliaDetectorTypes.MS);
        }
        return GetProgressReporter();
    }

    public override void BeginExperiment()
    {
        base.BeginExperiment();
        // The cycle cache, the detector-data flag and the run info are reset so that nothing from
        // the previous experiment carries over.
        _context.GetCycleCache().Clear();
        _context.SetHasDetectorData(false);
        _context.SetRunInfo(null);
        IAcquisitionRecord record = _context.GetAcquisitions().GetCurrent();
        ChromatogramRecord chromatogram = new ChromatogramRecord();
        record.SetChromatogram(chromatogram);
        record.GetChromatograms().Add(chromatogram);
        chromatogram.GetInfo().SetIsSummary(true);
        record.SetSpectrumEntries(new List<SpectrumEntry>());
        // The group key is the position of the chromatogram just added: if the record held two
        // chromatograms before, the key is 2.
        record.GetSpectrumGroups().Add((record.GetChromatograms().Count - 1, record.GetSpectrumEntries()));
    }

    public override void EndExperiment()
    {
        RunRecord run = new RunRecord();
        _context.GetAcquisitions().GetCurrent().GetChromatogram().GetInfo().SetRunRecord(run);
        run.SetDetectorType(GetDetectorType());
        run.SetRunInfo(_context.GetRunInfo());
        LinkParentSpectra();
        BuildChannelLists(run);
        if (!string.IsNullOrEmpty(GetOutputTag()))
        {
            // The tag is added as an attribute only when no detector channel carries detector
            // info; with no channels at all, All is true and the tag is added.
            if (run.GetDetectorChannels().All(channel => channel.GetDetectorInfo() == null))
            {
                run.GetAttributes().Add("OutputTag", GetOutputTag());
            }
        }
        base.EndExperiment();
        if (GetDetectorType() == AlroliaDetectorTypes.MS)
        {
            _context.GetProgress().ReportCompleted(GetExperimentNumber(), AlroliaAnalysisTypes.Qual);
            return;
        }
        _context.GetProgress().ReportCompleted(GetExperimentNumber(), AlroliaAnalysisTypes.DAD);
    }

    protected override void Reset()
    {
        base.Reset();
        SetOutputTag(null);
    }

    /// <summary>親Spectrumに子Spectrumのインデックスを設定する</summary>
    private void LinkParentSpectra()
    {
        List<SpectrumEntry> entries = _context.GetAcquisitions().GetCurrent().GetSpectrumEntries();
        // Parent indexes are used directly as positions in the entries list, so an entry's parent
        // index must equal the parent's position there.
        ILookup<int, SpectrumEntry> groups = entries
            .Where(entry => entry.GetInfo().GetParentIndex().HasValue)
            .ToLookup(entry => entry.GetInfo().GetParentIndex().Value);
        foreach (IGrouping<int, SpectrumEntry> group in groups)
        {
            // Each parent gets the indexes of all its children; for example, parent 0 with
            // children 1 and 2 gets [1, 2].
            entries[group.Key].GetInfo().SetChildIndices(group.Select(entry => entry.GetInfo().GetIndex()).ToArray());
        }
        // With an output tag set, a child without an isolation window takes its parent's mass
        // range, and the target is the midpoint: a range of 100 to 200 gives 150.
        if (!string.IsNullOrEmpty(GetOutputTag()))
        {
            foreach (IGrouping<int, SpectrumEntry> group in groups)
            {
                if (entries[group.Key].GetInfo().GetMassRange() != null)
                {
                    foreach (SpectrumEntry entry in group)
                    {
                        if (entry.GetInfo().GetIsolationWindow() == null)
                        {
                            entry.GetInfo().SetIsolationWindow(entries[group.Key].GetInfo().GetMassRange());
                            entry.GetInfo().SetIsolationTarget((entry.GetInfo().GetIsolationWindow().Min + entry.GetInfo().GetIsolationWindow().Max) / 2d);
                        }
                    }
                }
            }
        }
    }

    /// <summary>チャンネルと検出器チャンネルの一覧を作る</summary>
    public void BuildChannelLists(RunRecord run)
    {
        List<SpectrumEntry> entries = _context.GetAcquisitions().GetCurrent().GetSpectrumEntries();
        foreach (SpectrumEntry entry in entries)
        {
            entry.GetInfo().SetChannel(new ChannelEntry(entry.GetInfo()));
        }
        // Distinct merges channel entries by their own equality, and the result is ordered by MS
        // level, polarity and time.
        List<ChannelEntry> channels = entries
            .Select(entry => entry.GetInfo().GetChannel())
            .Distinct()
            .OrderBy(channel => channel.GetDetectorChannel().GetMsLevel())
            .ThenBy(channel => channel.GetDetectorChannel().GetPolarity())
            .ThenBy(channel => channel.GetDetectorChannel().GetTime())
            .ToList();
        foreach (SpectrumEntry entry in entries)
        {
            // IndexOf uses the same equality, so entries with equal channels share one channel
            // index.
            entry.GetInfo().SetChannelIndex(channels.IndexOf(entry.GetInfo().GetChannel()));
        }
        for (int index = 0; index < channels.Count; index++)
        {
            channels[index].SetIndex(index);
        }
        foreach (IGrouping<int, SpectrumEntry> group in entries.ToLookup(entry => entry.GetInfo().GetChannelIndex()))
        {
            // A key below 0, which IndexOf returns when no match is found, is skipped.
            if (group.Key >= 0)
            {
                channels[group.Key].SetSpectrumIndices(group.Select(entry => entry.GetInfo().GetIndex()).ToArray());
            }
        }
        List<DetectorChannel> detectorChannels = channels
            .Select(channel => channel.GetDetectorChannel())
            .Distinct()
            .ToList();
        foreach (ChannelEntry channel in channels)
        {
            channel.SetDetectorChannelIndex(detectorChannels.IndexOf(channel.GetDetectorChannel()));
        }
        run.SetDetectorChannels(detectorChannels);
        run.SetChannels(channels);
    }

    public override void FlushRecordCache()
    {
        // A DAD detector marks the context as holding detector data before the base flush.
        if (GetDetectorType() == AlroliaDetectorTypes.DAD)
        {
            _context.SetHasDetectorData(true);
        }
        base.FlushRecordCache();
    }

    #endregion
}
