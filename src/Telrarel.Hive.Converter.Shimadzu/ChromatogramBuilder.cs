/*
 * Turns the LabSolutions mass-spectrometry compound table into ALROLIA chromatograms.
 * LoadCompoundTables reads the table rows and their reference ions into CompoundEntries2.
 * BuildCompoundGroups filters those rows against supported events into CompoundEntries and counts
 * the chromatograms to expect. EmitAllTargets walks CompoundEntries grouped by table, so the three
 * calls must run in that order. For each group it picks a target (SIM, MRM or ion m/z), and
 * WriteChromatogram reads the trace from dataObject and numbers it with a running index shared by
 * reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Telrarel.Hive.Converter.Base;
using Telrarel.ALROLIA.Common;
using Shimadzu.LabSolutions.IO.Data;
using Shimadzu.LabSolutions.IO.Generic;
using Shimadzu.LabSolutions.IO.Generic.Param.MS;
using Shimadzu.LabSolutions.IO.MassDataProc;

internal sealed partial class ChromatogramBuilder : ChromatogramBase
{
    /// <summary>
    /// Filtered entries set by BuildCompoundGroups and read by EmitAllTargets; left unchanged
    /// whenever BuildCompoundGroups exits early.
    /// </summary>
    private List<CompoundEntry2> CompoundEntries;
    /// <summary>
    /// Expected chromatogram count, reset to zero on every BuildCompoundGroups call and made
    /// non-zero only when filtering leaves entries.
    /// </summary>
    private int ChromatogramCount;
    /// <summary>
    /// Raw table rows from LoadCompoundTables, each paired with its reference ion or null; the list
    /// itself is null when the table could not be read.
    /// </summary>
    private List<CompoundEntry> CompoundEntries2;
    private List<CompoundGroup> TimeSegments;
    private List<MassEventInfo> EventInfos;
    private List<IdentTableRecord> IdentRecords;
    private List<ChromGroup> ChromGroups;
    private Dictionary<CeRecord, IdentTableRecord> IdentByKey;
    private short MaxLevel; //標準物質濃度レベル数
    private short MinLevel;
    private Dictionary<short, double[]> ValuesByEvent;
    private bool HasOverride;
    private bool IsBuilt;
    private List<ChromatogramRequest> ChromRequests;
    private List<CompoundHit> ResultList;
    private ExportMode State;
    private DataObject dataObject;
    /// <summary>
    /// Matches "Qgd", one character, "A" and two digits, then "x" and "y" each preceded by any
    /// character and followed by two digits.
    /// </summary>
    private Regex NamePattern = new Regex("Qgd.{1}?A[0-9]{2}.x[0-9]{2}.y[0-9]{2}");
    private IList<(string, string)> NameMappings = new List<(string, string)>();
    private IList<(string, string)> ValueMappings = new List<(string, string)>();
    private IList<string> Names = new List<string>();

    // ────────────────────────────────────────────────────
    // Constructors
    // ────────────────────────────────────────────────────
    public ChromatogramBuilder(DataSourceContext dataSource)
    {
        ConversionOption = new ShimadzuConversionOptions();
        if (ConversionOption?.QgdEncodingToRepair != null)
        {
            ChromatogramHelper.SetQgdEncodingToRepair(ConversionOption.QgdEncodingToRepair);//文字化け修復の有無を設定
        }
        DataSource = dataSource;
    }

    /// <summary>
    /// index holds the last number used: each written chromatogram advances it by one, and a failed
    /// read gives the number back. Groups are visited in ascending IdNo order.
    /// </summary>
    void EmitAllTargets(ref int index)
    {
        // repeatable compound table
        foreach (var compoundTableGroup in CompoundEntries.ToLookup(p => p.CompoundTable).OrderBy(k => k.Key.IdNo))
        {
            var ct = compoundTableGroup.Key;
            MassRangeFilter target = null;
            var representative = compoundTableGroup.First().Compound();

            // The first compound of the group decides the acquisition mode for the whole group.
            if (ChromatogramHelper.IsSIMCompoundTable(representative))
            {
                // SIM
                var precursorIon = ScaleTenThousandths(representative.AcqModeMz);
                // MS passes the acquisition m/z then the start mass, MS2Scan swaps them, and
                // NLScan passes the start mass then start minus acquisition m/z; e.g. scaled
                // values 300 and 18 give 300 and 282. Any other mode leaves target null and the
                // group is skipped.
                switch (representative.AnalysisMode)
                {
                    case AcqModes.MS:
                        target = new MassRangeFilter(precursorIon, ScaleTenThousandths(ct.StartMass), string.Format(FixedString.CompundName_SIM, precursorIon), representative.CE);
                        break;
                    //startmass->mass
                    case AcqModes.MS2Scan:
                        target = new MassRangeFilter(ScaleTenThousandths(ct.StartMass), precursorIon, string.Format(FixedString.CompundName_SIMWithPrecursorIon, precursorIon), representative.CE);
                        break;
                    case AcqModes.NLScan:
                        target = new MassRangeFilter(ScaleTenThousandths(ct.StartMass), ScaleTenThousandths(ct.StartMass) - precursorIon, string.Format(FixedString.CompundName_SIMWithNeutralLoss, precursorIon), representative.CE);
                        break;
                }

                if (target != null)
                {
                    WriteChromatogram(compoundTableGroup, target, ref index);
                }
            }
            else
            {
                // The full-range target is written first. Its RangeFilter then selects ion peaks
                // through IsExcluded, and each distinct one gets its own target and chromatogram.
                var compoundInfos = new RangeFilter();
                compoundInfos.Source = CreateTarget(compoundTableGroup, null, null);

                if (compoundInfos.Source != null)
                {
                    WriteChromatogram(compoundTableGroup, compoundInfos.Source, ref index);
                    var refIons = compoundTableGroup.SelectMany(x => x.IonPeaks()).Where(compoundInfos.IsExcluded).Distinct().ToList();
                    if (0 < refIons.Count)
                    {
                        //リファレンスイオンを検出できない化合物が存在する場合、該当のリファレンスイオンを渡し再評価を行う。
                        for (int i = 0; i < refIons.Count; i++)
                        {
                            var refIon = refIons[i].GetIdentTable();

                            // i+1 numbers the reference-ion targets 1, 2, …, while the base target
                            // was built with a null number.
                            compoundInfos.Source = CreateTarget(compoundTableGroup, refIon, i+1);
                            if (compoundInfos.Source != null)
                            {
                                WriteChromatogram(compoundTableGroup, compoundInfos.Source, ref index);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns null when the table or ion end mass is negative, or for MRM without an acquisition
    /// m/z; the caller then writes nothing. A given ion overrides the table's mass range and ppm
    /// settings.
    /// </summary>
    static ChromatogramTarget CreateTarget(IGrouping<MassCompoundTable, CompoundEntry2> compounds, MassIdentTable ion, int? no)
    {
        var ct = compounds.Key;
        
        if (ct.EndMass < 0 || (ion?.EndMass ?? 0) < 0)
        {
            return null;
        }

        var peak = (ion == null) ? ct.StartMass : ion.StartMass;
        var end = (ion == null) ? ct.EndMass : ion.EndMass;
        // A positive end mass gives the centre of the range, e.g. 100 and 102 give 101; an end of
        // zero falls back to the start mass alone.
        var midMass = 0 < end ? (peak + end) / 2 : peak;
        short ppmType = (ion != null) ? ion.PpmType : ct.PpmType;
        short ppm = (ion != null) ? ion.Ppm : ct.Ppm;
        var representative = compounds.First().Compound();

        // Qgd and every mode other than MRM get the same ion target. MRM passes the scaled
        // acquisition m/z, the scaled mid mass and the unscaled mid mass.
        switch (representative.AnalysisMode)
        {
            case AcqModes.Qgd:
                return new IonChromatogramTarget(midMass, ppmType, ppm, no);

            case AcqModes.MRM:
                if (representative.AcqModeMz == 0)
                {
                    return null;
                }

                var precursorIon = ScaleTenThousandths(representative.AcqModeMz);
                
                return new MassRangeFilter(precursorIon, ScaleTenThousandths(midMass), string.Format(FixedString.CompundName_MRM, precursorIon), representative.CE, midMass);
            default:
                break;
        }

        return new IonChromatogramTarget(midMass, ppmType, ppm, no);
    }

    //所属する化合物情報リストなど、リストが異なる場合はWriteChromatogram()を分けて利用すること。
    void WriteChromatogram(IGrouping<MassCompoundTable, CompoundEntry2> compounds, ChromatogramTarget uniqueCompoundTable, ref int index)
    {
        // The index is incremented before the chromatogram is created and decremented again when
        // the trace cannot be read, so the next call reuses that number.
        var ct = compounds.Key;
        MassChromatogramObject chrom;
        // create chromatogram
        var uniqueChrom = DataSource.CreateChromatogram(++index);
        uniqueChrom.SetMassChromatogramType();
        uniqueChrom.SetDetectorType(AlroliaDetectorTypes.MS);
        IonChromatogramTarget ionTarget = null;
        MassRangeFilter simCompound = null;
        // Ion targets are tagged NA with their scaled mid mass. Mass range filters are tagged SIM
        // with both m/z values and the name, plus a collision energy only when it is non-zero.
        if (uniqueCompoundTable is IonChromatogramTarget)
        {
            ionTarget = (IonChromatogramTarget)uniqueCompoundTable;
            uniqueChrom.SetAlroliaQuanAnalysisType(AlroliaQuanAnalysisTypes.NA);
            uniqueChrom.SetData(ResourceStrings.Get(-1556086722), ScaleTenThousandths(ionTarget.MidMass));
        }
        else if (uniqueCompoundTable is MassRangeFilter)
        {
            simCompound = (MassRangeFilter)uniqueCompoundTable;
            uniqueChrom.SetAlroliaQuanAnalysisType(AlroliaQuanAnalysisTypes.SIM);
            uniqueChrom.SetData(AlroliaDataTags.AlroliaPrecursorMZ, simCompound.PrecursorIon);
            uniqueChrom.SetData(AlroliaDataTags.AlroliaProductMZ, simCompound.ProductIon);
            uniqueChrom.SetData(AlroliaDataTags.AlroliaPrecursorName, simCompound.UniqueName);
            if (simCompound.CollisionEnergy != 0)
            {
                uniqueChrom.SetData(AlroliaDataTags.AlroliaCollisionEnergy, simCompound.CollisionEnergy);
            }
        }

        uniqueChrom.SetData(AlroliaDataTags.AlroliaCompoundNo, ct.EventNo);
        // Segment is written only when the group holds exactly one compound, while polarity always
        // comes from the first compound.
        if (compounds.Count() == 1)
        {
            uniqueChrom.SetData(AlroliaDataTags.AlroliaSegment, compounds.First().Compound().Segment);
        }

        uniqueChrom.SetData(AlroliaDataTags.AlroliaChromPolarityType, ChromatogramHelper.ToAlroliaPolarity(compounds.First().Compound().Polarity));
        AddEventIdmProperty(uniqueChrom, ct);

        // isSet records whether the trace was read. A positive reference mass on an ion target
        // selects the reference-ion chromatogram, with the mass cast to short. Otherwise the
        // chromatogram is read by table IdNo; this includes every mass range filter, because the
        // lifted comparison with null is false.
        bool isSet = true;
        uniqueChrom.SetData(AlroliaDataTags.AlroliaRetentionTimeLabel, AlroliaDataValues.AlroliaRetentionTimeLabel);
        // set chromatogram
        if (0 < ionTarget?.RefMass)
        {
            //リファレンスイオンチェック
            if (dataObject.MS.Chromatogram.GetRefIonChromatogram(out chrom, ct.IdNo, (short)ionTarget.RefMass.Value, false, true) != IoModuleResult.Successful)
            {
                isSet = false;
            }
        }
        else if (dataObject.MS.Chromatogram.GetIDChromatogram(out chrom, ct.IdNo, false) != IoModuleResult.Successful)
        {
            isSet = false;
        }

        if (isSet)
        {
            uniqueChrom.BeginUpdate();
            // Retention times and intensities are converted element by element to double between
            // BeginUpdate and EndUpdate.
            uniqueChrom.SetValues(Array.ConvertAll(chrom.RetTimeList, x => (double)x), Array.ConvertAll(chrom.ChromIntList, x => (double)x));
            uniqueChrom.EndUpdate();
        }
        else
        {
            //取得できなかった場合、カウントアップを元に戻す
            index--;
        }
    }

    /// <summary>
    /// Resets the count, then stops early on a marker, when the option is off or no table was
    /// loaded, for SIM calculation, or when no event passes IsSupportedV3dCalcUnit.
    /// </summary>
    void BuildCompoundGroups()
    {
        var lookup = new CompoundLookup();
        ChromatogramCount = 0;

        if (HasMarker())
        {
            return;
        }

        if (!ConversionOption.ConsiderCompoundTable || CompoundEntries2 == null)
        {
            return;
        }

        if (CalculationMethod == AlroliaQuanAnalysisTypes.SIM)
        {
            return;
        }

        lookup.EventsByNo = EventInfos?.Where(x => ChromatogramHelper.IsSupportedV3dCalcUnit(x)).ToLookup(x => x.EventNo);

        if ((lookup.EventsByNo?.Count ?? 0) == 0)
        {
            return;
        }

        // Keeps rows whose event exists, maps each to its looked-up entries, drops those without
        // ident entries and flattens the rest.
        var uniqueCompounds = CompoundEntries2
            .Where(lookup.HasEvent)
            .Select(lookup.LookupEntries)
            .Where(DelegateCache.Instance.HasIdentEntries)
            .SelectMany(DelegateCache.Instance.ToCompoundEntries).ToList();

        if (uniqueCompounds.Count == 0)
        {
            return;
        }
        CompoundEntries = uniqueCompounds;
        // Each entry counts as many chromatograms as it has virtual ion peaks, but at least one;
        // e.g. entries with 0 and 3 peaks add 1 + 3 = 4.
        ChromatogramCount = uniqueCompounds.GroupBy(cti => cti.CompoundTable, new CompoundTableComparer()).Sum(i => i.Sum(ci => Math.Max(ci.VirtualIonPeaks().Count, 1)));
    }

    void LoadCompoundTables()
    {
        // Continues when there is a marker or the option asks for the compound table.
        if (!HasMarker() && !(ConversionOption.ConsiderCompoundTable))
        {
            return;
        }

        var quantitative = dataObject.Quantitative.MS.GetDataProcObject();

        // A failed read yields null, so CompoundEntries2 becomes null and BuildCompoundGroups
        // later stops early.
        if (quantitative.GetCompoundTable(out var compoundTable, 1, -1, false) !=
            IoModuleResult.Successful)
        {
            compoundTable = null;
        }

        // Each row is paired with the reference ion fetched by its IdNo, or null when that lookup
        // fails.
        CompoundEntries2 = compoundTable?.Select(ci => new CompoundEntry(ci, quantitative.GetCompoundTableRefIon(out var refIon, ci.IdNo) == IoModuleResult.Successful ? refIon : null)).ToList();

        // MaxLevel keeps its previous value when the parameters can't be read or are null.
        if (quantitative.GetQuantitativeParameters(out var quanParam) == IoModuleResult.Successful &&
          quanParam != null)
        {
            MaxLevel = quanParam.LevelMax;
        }
    }
}
