/*
 * Gathers one detector's scan records into a new data block, then on shutdown turns them into
 * DetectorSettings. Initialize clears the owner's mapping, completion flag and samples and opens a
 * fresh block with an empty record list. Shutdown then links parent and child records, groups
 * record options into ordered, de-duplicated channels, attaches the settings to the active block,
 * and reports a hit by detector type. GetSettings stamps each spectrum with its time value and
 * records a progress span, thinning those spans for large indices.
 */
using Telrarel.ALROLIA.Common;
using System;
using System.Collections.Generic;
using System.Linq;
#nullable enable

internal sealed class DetectorAnalysisStep : DetectorBase, IChannel, IDetectorChannel, ILabelHolder, ILifecycle
{
    private uint _spectraNumber;
    private string? _functionType;
    private SpectrumInfo? _spectrumBuilder;
    private uint _intervalMilliseconds = 0;

    public DetectorAnalysisStep(AnalysisSession session) : base(session) { }

    #region プロパティ
    public string? Label() => _functionType;

    public void Label(string? value) => _functionType = value;

    public uint Index() => _spectraNumber;

    /// <summary>
    /// The interval is value / 1000 in integer division, e.g. 5000 gives 5; GetSettings only uses
    /// it for values of 1000 or more, where it is at least 1.
    /// </summary>
    public void Index(uint value)
    {
        _spectraNumber = value;
        _intervalMilliseconds = value / 1000;
    }
    public SpectrumInfo GetRecorder()
    {
        return _spectrumBuilder ??= new SpectrumInfo(owner);
    }
    #endregion プロパティ
    #region プロパティの操作

    /// <summary>
    /// Below index 1000 every call records a span; from 1000 up, only times that are whole
    /// multiples of the interval do, e.g. index 5000 records at 0, 5, 10 and so on.
    /// </summary>
    public IAcquisitionSettings GetSettings(uint timeMilliseconds)
    {
        GetRecorder().SetSpectrumNumber(timeMilliseconds);
        if (Index() < 1000)
        {
            owner.GetProgress().RecordSpan(BufferSize(), Index(),
                timeMilliseconds, DetectorType() == AlroliaDetectorTypes.Uv);
        }
        else
        {
            if (timeMilliseconds % _intervalMilliseconds == 0)
            {
                owner.GetProgress().RecordSpan(BufferSize(), Index(),
                    timeMilliseconds, DetectorType() == AlroliaDetectorTypes.Uv);
            }
        }
        return GetRecorder();
    }
    /// <summary>
    /// The block-records entry pairs the new block's position (Count - 1, taken after the Add) with
    /// the records list just installed, so records added later land in this block's list.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();
        owner.GetMapping().Clear();
        owner.SetIsComplete(false);
        owner.SetSamples(null);
        ChunkWriter writer = owner.GetIndex().GetChunkWriter();
        var block = new SessionState();
        writer.SetActiveBlock(block);
        writer.GetBlocks().Add(block);
        block.GetScanData().SetEnabled(true);
        writer.SetRecords(new List<Session>());
        writer.GetBlockRecords().Add((writer.GetBlocks().Count - 1, writer.GetRecords()));
    }
    protected override void ClearState()
    {
        base.ClearState();
        Label(null);
    }

    /// <summary>
    /// LinkRecords runs before AssignLayout, so the child indices, isolation ranges and target
    /// masses it sets are already in the options that each ChannelInfo is built from.
    /// </summary>
    public override void Shutdown()
    {
        var settings = new DetectorSettings();
        owner.GetIndex().GetChunkWriter().GetActiveBlock().GetScanData().SetDetectorSettings(settings);
        settings.SetDetectorType(DetectorType());
        settings.SetWeights(owner.GetSamples());
        LinkRecords();
        AssignLayout(settings);
        // The label is stored as metadata only when no settings entry carries an extension.
        if (!string.IsNullOrEmpty(Label()))
        {
            if (settings.Entries().All(entry => entry.GetExtension() == null))
            {
                settings.Metadata().Add(ResourceLoader.GetString(1856645596), Label());
            }
        }
        base.Shutdown();
        // Uv detectors report their hit as DAD analysis, every other type as Qual.
        if (DetectorType() == AlroliaDetectorTypes.Uv)
        {
            owner.GetProgress().RecordHit(BufferSize(), AlroliaAnalysisTypes.DAD);
        }
        else
        {
            owner.GetProgress().RecordHit(BufferSize(), AlroliaAnalysisTypes.Qual);
        }
    }
    /// <summary>
    /// A parent index is used as a position in the records list, so record options must hold parent
    /// indices that match list positions.
    /// </summary>
    private void LinkRecords()
    {
        List<Session> records = owner.GetIndex().GetChunkWriter().GetRecords();
        ILookup<int, Session> byParent = records
            .Where(record => record.Options().GetParentIndex().HasValue)
            .ToLookup(record => record.Options().GetParentIndex().Value);
        foreach (IGrouping<int, Session> group in byParent)
        {
            records[group.Key].Options().SetChildIndices(group.Select(record => record.Options().GetIndex()).ToArray());
        }
        // With a label set, children of a parent that has a range and that lack an isolation range
        // take the parent's range, and their target mass becomes its midpoint, e.g. 400 to 600
        // gives 500.
        if (!string.IsNullOrEmpty(Label()))
        {
            foreach (IGrouping<int, Session> group in byParent)
            {
                if (records[group.Key].Options().GetRange() != null)
                {
                    foreach (Session child in group)
                    {
                        if (child.Options().GetIsolationRange() == null)
                        {
                            child.Options().SetIsolationRange(records[group.Key].Options().GetRange());
                            child.Options().SetTargetMass((child.Options().GetIsolationRange().Min + child.Options().GetIsolationRange().Max) / 2d);
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Builds a ChannelInfo from every record's options and de-duplicates them, so how many
    /// channels remain depends on ChannelInfo equality. It orders them by channel id, then
    /// polarity, then threshold, and each record stores its channel's position in that order.
    /// </summary>
    public void AssignLayout(DetectorSettings settings)
    {
        List<Session> records = owner.GetIndex().GetChunkWriter().GetRecords();
        foreach (Session record in records)
        {
            record.Options().SetChannelInfo(new ChannelInfo(record.Options()));
        }
        List<ChannelInfo> channels = records
            .Select(record => record.Options().GetChannelInfo())
            .Distinct()
            .OrderBy(channel => channel.GetSettings().GetChannelId())
            .ThenBy(channel => channel.GetSettings().GetPolarity())
            .ThenBy(channel => channel.GetSettings().GetThreshold())
            .ToList();
        foreach (Session record in records)
        {
            record.Options().SetChannelIndex(channels.IndexOf(record.Options().GetChannelInfo()));
        }
        for (int i = 0; i < channels.Count; i++)
        {
            channels[i].SetIndex(i);
        }
        // IndexOf returns -1 when a channel is not found, so the key >= 0 check keeps such records
        // out of any channel's scan list.
        foreach (IGrouping<int, Session> group in records.ToLookup(record => record.Options().GetChannelIndex()))
        {
            if (group.Key >= 0)
            {
                channels[group.Key].SetScanIndices(group.Select(record => record.Options().GetIndex()).ToArray());
            }
        }
        // Channels whose settings compare equal share one entry, and each channel keeps the
        // position of its entry in that list.
        List<SignalSettings> signals = channels.Select(channel => channel.GetSettings()).Distinct().ToList();
        foreach (ChannelInfo channel in channels)
        {
            channel.SetSettingsIndex(signals.IndexOf(channel.GetSettings()));
        }
        settings.SetEntries(signals);
        settings.SetChannels(channels);
    }
    public override void Refresh()
    {
        if (DetectorType() == AlroliaDetectorTypes.Ms)
        {
            // Only Ms channels (the PDA spectra) mark the session complete: their spectra store
            // intensities on one shared axis.
            owner.SetIsComplete(true);
        }
        base.Refresh();
    }
    #endregion プロパティの操作
}
