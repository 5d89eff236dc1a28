/*
 * Builds the chromatogram's time segments by pairing mass-event records with compound entries, and
 * reports what could not be paired. Events whose analysis mode resolves to -1 are dropped, and the
 * rest go through an EventKeyResolver. The resulting tuples are joined to compound entries by one
 * of three strategies, chosen from the resolver's HasUnresolvedKey flag and a check on the
 * compound tables. The resolver then receives a set of known keys built from that join and filters
 * each joined tuple before it is grouped into a CompoundGroup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Shimadzu.LabSolutions.IO.Generic.Param.MS;
using Telrarel.ALROLIA.Common;

internal sealed partial class ChromatogramBuilder : ChromatogramBase
{
    private void SendEventReports() {
        var resolver = new EventKeyResolver();
        resolver.Owner = this;
        // The flag is cleared before resolving, because ResolveEvent may set it. ToList forces
        // every ResolveEvent call to run, so the flag is final before the branch test below reads
        // it.
        resolver.HasUnresolvedKey = false;
        var result = EventInfos?
            .Where(am => !((int)ChromatogramHelper.ResolveAnalysisMode(am.AnalysisMode, false) == -1))
            .Select(am => resolver.ResolveEvent(am))
            .ToList();
        // A null EventInfos becomes an empty list, so every later join runs on an empty sequence
        // instead of failing.
        if (result == null)
            result = new List<ValueTuple<MassEventInfo, uint?, bool>>();
        var list1 = result;
        // Only the joins use this fallback; CompoundEntries2 itself is null-checked again further
        // down.
        var compounds = CompoundEntries2 ?? new List<CompoundEntry>();
        var list2 = compounds
            .GroupBy(entry => entry.GetCompoundTable().KeyId)
            .Where(DelegateCache.Instance.KeepKeyGroup)
            .ToList();
        // flag becomes true only when some KeyId group passes KeepKeyGroup and, after joining
        // those tables with the events and grouping by the table, at least one group passes
        // HasMultipleEntries.
        var flag = false;
        if (0 < list2.Count) {
            var list3 = list2
                .SelectMany(DelegateCache.Instance.ToKeyedTables)
                .GroupJoin(
                    list1.Select(DelegateCache.Instance.ToCompoundIdPair),
                    DelegateCache.Instance.TableJoinKey,
                    DelegateCache.Instance.EventJoinKey,
                    DelegateCache.Instance.CombineTableEvents
                )
                .Where(DelegateCache.Instance.HasEvents)
                .GroupBy(tuple => tuple.Item1)
                .Where(DelegateCache.Instance.HasMultipleEntries)
                .ToList();
            flag = 0 < list3.Count;
        }
        // Exactly one branch assigns result2, and HasUnresolvedKey takes precedence over flag.
        IEnumerable<ValueTuple<MassEventInfo, uint?, List<CompoundEntry>, bool, bool>> result2 = null;
        if (resolver.HasUnresolvedKey) {
            result2 = list1
                .GroupBy(tuple => new ValueTuple<short, short>(tuple.Item1.Segment, tuple.Item1.Event))
                .Select(group => {
                    // Events are grouped by (Segment, Event), and the channel-1 record supplies
                    // the mass and time range. First throws InvalidOperationException if a group
                    // has no channel-1 record.
                    var first = group.First(tuple => tuple.Item1.Channel == 1);
                    var info = first.Item1;
                    // The join key (event, StartMz, EndMz) is compared with (EventNo, StartMass,
                    // -EndMass). An event with EndMz -500 therefore matches a table whose EndMass
                    // is 500.
                    return new ValueTuple<short, short, bool, int, int, int, int, ValueTuple<IEnumerable<MassEventInfo>>>(
                        group.Key.Item1,
                        group.Key.Item2,
                        first.Item3,
                        info.StartMz,
                        info.EndMz,
                        info.StartRt,
                        info.EndRt,
                        new ValueTuple<IEnumerable<MassEventInfo>>(group.Select(DelegateCache.Instance.EventInfoOf))
                    );
                })
                .GroupJoin(
                    compounds,
                    tuple => new ValueTuple<short, int, int>(tuple.Item2, tuple.Item4, tuple.Item5),
                    entry => new ValueTuple<short, int, int>(
                        entry.GetCompoundTable().EventNo,
                        entry.GetCompoundTable().StartMass,
                        -entry.GetCompoundTable().EndMass
                    ),
                    DelegateCache.Instance.CombineEventCompounds
                )
                .SelectMany(DelegateCache.Instance.AsSequence)
                .Where(tuple => 0 < tuple.Item3?.Count)
                .ToList();
        } else if (flag) {
            // This branch and the next are not materialised, so the GroupJoin runs again each time
            // result2 is enumerated below.
            result2 = list1
                .GroupJoin(
                    compounds,
                    DelegateCache.Instance.ToKeyRange,
                    entry => new ValueTuple<uint?, int, int>(
                        entry.GetCompoundTable().KeyId,
                        entry.GetCompoundTable().StartMass,
                        -entry.GetCompoundTable().EndMass
                    ),
                    DelegateCache.Instance.WithCompounds
                );
        } else {
            result2 = list1
                .GroupJoin(
                    compounds,
                    DelegateCache.Instance.GetKeyId,
                    DelegateCache.Instance.KeyIdOf,
                    (tuple, enumerable) => new ValueTuple<MassEventInfo, uint?, List<CompoundEntry>, bool, bool>(
                        tuple.Item1,
                        tuple.Item2,
                        enumerable.ToList(),
                        tuple.Item3,
                        false
                    )
                );
        }
        // KnownKeys has to be assigned before FilterKnown runs in the selection below. A group
        // contributes its key only if one of its tuples satisfies GroupFilter.MatchesKey, and a
        // fresh filter is made for each group.
        resolver.KnownKeys = new HashSet<ValueTuple<short, uint>>(
            result2
                .SelectMany(tuple => tuple.Item3.DefaultIfEmpty(), DelegateCache.Instance.WithCompound)
                .Where(DelegateCache.Instance.HasCompound)
                .GroupBy(tuple => tuple.Item3)
                .Where(group => {
                    var filter = new GroupFilter();
                    filter.Group = group;
                    return filter.Group.Any(filter.MatchesKey);
                })
                .Select(DelegateCache.Instance.ToIdNoKeyId)
        );
        // If CompoundEntries2 is null or empty, each joined tuple becomes its own CompoundGroup
        // with no identities and a false last flag. Otherwise the tuples are filtered, grouped by
        // ToUnitKey, and one group is built per key.
        var result3 = (CompoundEntries2?.Count ?? 0) == 0
            ? result2
                .Select(tuple => {
                    var key = ChromatogramFactory.CreateEventKey(tuple.Item1);
                    var infos = new List<MassEventInfo>();
                    infos.Add(tuple.Item1);
                    return new CompoundGroup(key, infos, new List<CompoundIdentity>(), tuple.Item2.GetValueOrDefault(), tuple.Item4, false);
                })
                .ToList()
            : result2
                .Select(tuple => resolver.FilterKnown(tuple))
                .GroupBy(DelegateCache.Instance.ToUnitKey)
                .Select(group => {
                    var bucket = new EventBucket();
                    bucket.massInfo = group.Key.Item1;
                    bucket.eventList = group.Select(tuple => tuple.Item1).ToList();
                    // Identities, the value and both flags come from the group's first tuple only;
                    // the other tuples contribute only their events.
                    var first = group.First();
                    var identities = 0 < first.Item3.Count
                        ? first.Item3.Select(bucket.FindMatch).ToList()
                        : new List<CompoundIdentity>();
                    return new CompoundGroup(bucket.massInfo, bucket.eventList, identities, first.Item2.GetValueOrDefault(), first.Item4, first.Item5);
                })
                .ToList();
        // Tuples that matched no compound are listed in message ALROLIA551002, one formatted range
        // per element.
        var list4 = result2.Where(tuple => tuple.Item3.Count == 0).ToList();
        string s2;
        if (0 < list4.Count) {
            s2 = ResourceStrings.Get(-1556080369) + Environment.NewLine + string.Join(ResourceStrings.Get(-1556076834),
                    list4.Select(DelegateCache.Instance.FormatRange));
            LoggerFetchers().SendMessage(MessageStore.ALROLIA551002, s2);
        }
        string s3;
        if (0 < CompoundEntries2?.Count) {
            // Compound entries are paired with the distinct IdNos found in result2. Entries
            // flagged by PairWithEmptyFlag are reported with message ALROLIA551001.
            var unmatched = CompoundEntries2
                .GroupJoin(
                    result2.SelectMany(DelegateCache.Instance.SelectIdNos).Distinct(),
                    DelegateCache.Instance.IdNoOfCompound,
                    DelegateCache.Instance.PassThroughIdNo,
                    DelegateCache.Instance.PairWithEmptyFlag
                )
                .Where(tuple => tuple.Item2)
                .Select(tuple => tuple.Item1)
                .ToList();
            if (0 < unmatched.Count) {
                s3 = ResourceStrings.Get(-1556076887) + Environment.NewLine + string.Join(ResourceStrings.Get(-1556076834),
                        unmatched.Select(DelegateCache.Instance.FormatCompoundLine));
                LoggerFetchers().SendMessage(MessageStore.ALROLIA551001, s3);
            }
        }
        // TimeSegments is assigned only after both reports have been sent.
        TimeSegments = result3;
    }
}
