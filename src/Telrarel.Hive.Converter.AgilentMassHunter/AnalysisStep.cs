/*
 * Runs one analysis step on a WorkbookSession. OnBegin clears the session's index map, ready flag
 * and samples, then opens a fresh ScanContext with an empty peak list on the reader's current
 * stage. AddSample moves a lazily created Cursor forward and sends progress to the host. OnEnd
 * builds an AnalysisResult on the current context, links peak groups, and builds channel groups
 * from the peaks. It then reports the analysis type to the host. OnBegin must run before OnEnd,
 * because OnEnd reads the stage and the peak list that OnBegin set up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telrarel.ALROLIA.Common;

internal sealed class AnalysisStep : AnalysisBase, SectionWriter, IPeakSource, IWriteTarget, RecordWriter
{
private uint milliseconds;

private string label;

private Cursor cursor;

private uint reportStep;
public AnalysisStep(WorkbookSession session) : base(session)
{
}
[global::System.Runtime.CompilerServices.SpecialName]
public string GetLabel()
{
return label;
}
[global::System.Runtime.CompilerServices.SpecialName]
public void SetLabel(string value)
{
label = value;
}
[global::System.Runtime.CompilerServices.SpecialName]
public uint GetMilliseconds()
{
return milliseconds;
}
[global::System.Runtime.CompilerServices.SpecialName]
public void SetMilliseconds(uint value)
{
milliseconds = value;

// reportStep is whole seconds, so integer division truncates: 2500 ms gives 2, so AddSample
// reports samples 0, 2, 4 and so on. Any value under 1000 gives 0.
reportStep = value / 1000u;
}
public Cursor GetCursor()
{
// The cursor is created on first use and then reused for every later sample.
return cursor ?? (cursor = new Cursor(aaf));
}
public SpectrumWriter AddSample(uint sample)
{
GetCursor().abx(sample);

// Under 1000 ms every sample is reported. This branch also keeps the modulo below from running
// with a reportStep of 0.
if (GetMilliseconds() < 1000u)
{
aaf.GetHost().jw(__nf81a1aad39f75766813d9382(), GetMilliseconds(), sample, __n6c2f3bf403f51087fd5ec02d() == AlroliaDetectorTypes.Mrm);
}
else
{

if (sample % reportStep == 0u)
{
aaf.GetHost().jw(__nf81a1aad39f75766813d9382(), GetMilliseconds(), sample, __n6c2f3bf403f51087fd5ec02d() == AlroliaDetectorTypes.Mrm);
}

}

return GetCursor();
}
public override void OnBegin()
{
base.OnBegin();
aaf.GetIndexMap().Clear();
aaf.SetReady(false);
aaf.SetSamples(null);
Stage stage;
stage = aaf.GetReader().awh();
ScanContext context;
context = new ScanContext();
// The context is handed to the stage and then appended to its context list, so it ends up as the
// last entry at index Count - 1.
stage.kz(context);
stage.kw().Add(context);
context.GetCurrentData().SetOpen(true);
stage.ld(new List<Peak>());
// Records the new context's position in kw() together with lc(), so later steps can find which
// context a peak list belongs to.
stage.la().Add((stage.kw().Count - 1, stage.lc()));
}
public override void OnEnd()
{
AnalysisResult result;
result = new AnalysisResult();
// The result is attached to the current context's data before it is filled. ScanData.Write uses it
// only while the data is open, and OnBegin set it open.
aaf.GetReader().awh().ky().GetCurrentData().SetResult(result);
result.avm(__n6c2f3bf403f51087fd5ec02d());
result.avq(aaf.GetSamples());
LinkPeakGroups();
AssignRanges(result);

if (!string.IsNullOrEmpty(GetLabel()))
{

// The label is stored under a fixed key only when no channel in the result has a bae() value.
if (result.avr().All(channel => channel.bae() == null))
{
result.avn().Add(StringLookup.GetString(-72661704), GetLabel());
}

}

base.OnEnd();

// Mrm detectors report Qqq; every other detector type reports PrmMs2.
if (__n6c2f3bf403f51087fd5ec02d() == AlroliaDetectorTypes.Mrm)
{
aaf.GetHost().jv(__nf81a1aad39f75766813d9382(), AlroliaAnalysisTypes.Qqq);
}
else
{
aaf.GetHost().jv(__nf81a1aad39f75766813d9382(), AlroliaAnalysisTypes.PrmMs2);
}

}
protected override void OnReset()
{
base.OnReset();
SetLabel(null);

}
/// <summary>
/// Peaks with a bsm() value are grouped by it, and that value is used as an index into the same
/// peak list. The peak at that index gets the bsk() values of its group. When a label is set, each
/// member without a bti() range copies the leader's bte(). Its bsz() then becomes the midpoint of
/// that range, so Min 10 and Max 20 give 15.
/// </summary>
private void LinkPeakGroups()
{
List<Peak> peaks;
peaks = aaf.GetReader().awh().lc();
ILookup<int, Peak> groups;
groups = peaks.Where(peak => peak.ali().bsm().HasValue).ToLookup(peak => peak.ali().bsm().Value);

foreach (IGrouping<int, Peak> group in groups)
{
peaks[group.Key].ali().bsp(group.Select(peak => peak.ali().bsk()).ToArray());
}

if (string.IsNullOrEmpty(GetLabel()))
{
return;
}

foreach (IGrouping<int, Peak> group in groups)
{

if (peaks[group.Key].ali().bte() == null)
{
continue;
}

foreach (Peak peak in group)
{

if (peak.ali().bti() != null)
{
continue;
}
peak.ali().btj(peaks[group.Key].ali().bte());
peak.ali().bsz((peak.ali().bti().Min + peak.ali().bti().Max) / 2d);
}

}

}
/// <summary>
/// Builds one ChannelGroup per peak, keeps the distinct ones and sorts them by the channel's azs,
/// azu and azw. Each peak gets its group's position, and each group gets its index, its member
/// indices and the rank of its channel. Distinct and IndexOf run while every group still has index
/// 0 and null indices. Setting those first would make groups with the same content compare unequal.
/// </summary>
public void AssignRanges(AnalysisResult result)
{
List<Peak> peaks;
peaks = aaf.GetReader().awh().lc();

foreach (Peak peak in peaks)
{
peak.ali().btp(new ChannelGroup(peak.ali()));
}

List<ChannelGroup> groups;
groups = peaks.Select(peak => peak.ali().bto()).Distinct().OrderBy(group => group.Channel().azs()).ThenBy(group => group.Channel().azu()).ThenBy(group => group.Channel().azw()).ToList();

foreach (Peak peak in peaks)
{
peak.ali().btn(groups.IndexOf(peak.ali().bto()));
}

for (int index = 0; index < groups.Count; index++)
{
groups[index].SetIndex(index);
}

ILookup<int, Peak> byGroup;
byGroup = peaks.ToLookup(peak => peak.ali().btm());

foreach (IGrouping<int, Peak> members in byGroup)
{

// Negative keys are skipped so they are never used as list indexes.
if (members.Key < 0)
{
continue;
}
groups[members.Key].SetIndices(members.Select(peak => peak.ali().bsk()).ToArray());
}

List<ChannelInfo> channels;
// Rank is the group's channel position among distinct channels, so groups sharing a channel get
// the same rank.
channels = groups.Select(group => group.Channel()).Distinct().ToList();

foreach (ChannelGroup group in groups)
{
group.SetRank(channels.IndexOf(group.Channel()));
}
result.avs(channels);
result.avu(groups);
}
public override void Commit()
{

// Only Prm marks the session ready before the base commit.
if (__n6c2f3bf403f51087fd5ec02d() == AlroliaDetectorTypes.Prm)
{
aaf.SetReady(true);
}

base.Commit();
}
}
