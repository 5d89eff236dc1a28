using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using Shimadzu.LabSolutions.IO.Generic;
using Shimadzu.LabSolutions.IO.Generic.Param.MS;
using Telrarel.ALROLIA.Common;

/// <summary>The hidden strings of this part, read through the program's decoder.</summary>
internal static class ResourceStrings
{
    internal static string Get(int id) => StringLookup.GetString(id);
    internal static string GetString(int id) => StringLookup.GetString(id);
}

/// <summary>Key of a mass event (segment, event, channel); also read from an ident record (MSParam, QuantSetting and peak ids).</summary>
internal sealed record CeRecord(short Segment, short Event, short Channel)
{
    internal CeRecord(MassEventInfo info) : this(info.Segment, info.Event, info.Channel) { }
    internal CeRecord(IdentTableRecord record) : this(record.GetKind(), record.GetStep(), record.GetGroup()) { }
    public short GetScan() => Segment;
    public short GetMz() => Event;
    public short GetIntensity() => Channel;
    public short GetMcpId() => Event;
}

/// <summary>One chromatogram the builder is asked to write.</summary>
internal interface ChromatogramRequest
{
    MassCompoundTable GetCompoundTable();
}

/// <summary>A plain event chromatogram (no compound).</summary>
internal sealed class ChromatogramItem : ChromatogramRequest
{
    private readonly MassEventInfo eventInfo;
    internal ChromatogramItem(MassEventInfo eventInfo) { this.eventInfo = eventInfo; }
    public MassEventInfo GetEventInfo() => eventInfo;
    public MassCompoundTable GetCompoundTable() => null;
}

/// <summary>What a compound-table chromatogram extracts.</summary>
internal abstract class ChromatogramTarget { }

/// <summary>An ion chromatogram around a mass (1/10000 Da) with its ppm window, optionally of a reference ion (RefMass, from 1).</summary>
internal sealed class IonChromatogramTarget : ChromatogramTarget
{
    internal IonChromatogramTarget(int midMass, short ppmType, short ppm, int? refMass) { MidMass = midMass; PpmType = ppmType; Ppm = ppm; RefMass = refMass; }
    public int MidMass { get; }
    public short PpmType { get; }
    public short Ppm { get; }
    public int? RefMass { get; }
}

/// <summary>A SIM or MRM target: precursor and product m/z (Da), its name and collision energy.</summary>
internal sealed class MassRangeFilter : ChromatogramTarget
{
    internal MassRangeFilter(double precursorIon, double productIon, string uniqueName, double collisionEnergy, int midMass = 0)
    { PrecursorIon = precursorIon; ProductIon = productIon; UniqueName = uniqueName; CollisionEnergy = collisionEnergy; MidMass = midMass; }
    public double PrecursorIon { get; }
    public double ProductIon { get; }
    public string UniqueName { get; }
    public double CollisionEnergy { get; }
    public int MidMass { get; }
}

internal readonly record struct ChromPoint(double Time, double Intensity);
internal sealed record StringPair<T1, T2>(T1 First, T2 Second) { public T1 GetFirst() => First; public T2 GetSecond() => Second; }
internal sealed record ChannelPair<T1, T2>(T1 First, T2 Second) { public T1 GetFirst() => First; public T2 GetSecond() => Second; }
internal sealed record DerivativeKey<T1, T2>(T1 First, T2 Second) { public T1 GetFirst() => First; public T2 GetSecond() => Second; }
internal sealed record IndexedValue<T1, T2>(T1 Index, T2 Value) { public T1 GetIndex() => Index; public T2 GetValue() => Value; }
internal sealed record CompoundBundle<T1, T2, T3>(T1 First, T2 Second, T3 Third) { public T1 GetFirst() => First; public T2 GetSecond() => Second; public T3 GetThird() => Third; }
internal sealed record RetentionWindow(int StartRt, int EndRt);

/// <summary>The instrument class a file comes from.</summary>
internal enum ExportMode { Triple, IT, TOF }

internal static class ChromatogramFactory
{
    internal static ChromatogramBuilder.EventKey CreateEventKey(MassEventInfo info) => new ChromatogramBuilder.MassRangeKey(info);
    internal static CeRecord CreateCeRecord(MassEventInfo info) => new CeRecord(info);
    /// <summary>The unit key events are merged by: start m/z, polarity and segment.</summary>
    internal static ChromatogramBuilder.EventKey CreateMzRangeKey(MassEventInfo info) => new ChromatogramBuilder.MzRange(info);
}

internal static class Attributes
{
    internal static void SetUserParam(AttributeWriter writer, string name, object value) => writer.AddEntry(new Telrarel.Hive.Converter.Base.UserParam(name, value));
}

/// <summary>Names of the compound-table SIM and MRM chromatograms ({0}: precursor m/z).</summary>
internal static class FixedString
{
    internal const string CompundName_SIM = "SIM {0}";
    internal const string CompundName_SIMWithPrecursorIon = "SIM {0} (precursor)";
    internal const string CompundName_SIMWithNeutralLoss = "SIM {0} (neutral loss)";
    internal const string CompundName_MRM = "MRM {0}";
}

/// <summary>Keys of the chromatogram attributes.</summary>
internal static class AlroliaDataTags
{
    internal const string AlroliaPrecursorMZ = "PrecursorMZ";
    internal const string AlroliaProductMZ = "ProductMZ";
    internal const string AlroliaPrecursorName = "PrecursorName";
    internal const string AlroliaCollisionEnergy = "CollisionEnergy";
    internal const string AlroliaCompoundNo = "CompoundNo";
    internal const string AlroliaSegment = "Segment";
    internal const string AlroliaChromPolarityType = "ChromPolarityType";
    internal const string AlroliaRetentionTimeLabel = "RetentionTimeLabel";
}

internal static class AlroliaDataValues
{
    internal const string AlroliaRetentionTimeLabel = "min";
}

internal static class Logger
{
    /// <summary>Reports a branch the code does not expect to reach.</summary>
    internal static void Unreachable() => Trace.TraceWarning("Unreachable branch reached.");
}

internal static class TextExtensions
{
    /// <summary>The text, repaired with the configured encoding when it was read as Latin-1 bytes.</summary>
    internal static string ToUtf16(this string text) => ChromatogramHelper.DecodeUtf8(text);
}

/// <summary>Acquisition-mode, polarity and event helpers of the Shimadzu reader.</summary>
internal static class ChromatogramHelper
{
    private static Encoding repairEncoding;

    internal static void SetQgdEncodingToRepair(Encoding encoding) => repairEncoding = encoding;

    internal static string DecodeUtf8(string text)
    {
        if (text == null || repairEncoding == null || !text.IsLatin1String())
            return text;
        return repairEncoding.GetString(Encoding.Latin1.GetBytes(text));
    }

    /// <summary>Scan, SIM and MRM flavours folded to Scan, Sim and Mrm; the MS/MS scan modes stay as they are.</summary>
    internal static AcqModes NormalizeAcqMode(AcqModes mode, bool strict)
    {
        switch (mode)
        {
            case AcqModes.Sim: case AcqModes.Q1Sim: case AcqModes.Q3Sim: case AcqModes.MS: case AcqModes.MS2Scan: case AcqModes.NLScan:
                return AcqModes.Sim;
            case AcqModes.Mrm: case AcqModes.MrmScan:
                return AcqModes.Mrm;
            case AcqModes.Scan: case AcqModes.Q1Scan: case AcqModes.Q3Scan: case AcqModes.MsScan: case AcqModes.Ms1: case AcqModes.Qgd:
                return AcqModes.Scan;
            default:
                return mode;
        }
    }

    /// <summary>The folded mode, or -1 for a mode the compound matching does not support.</summary>
    internal static AcqModes ResolveAnalysisMode(AcqModes mode, bool strict)
    {
        var normalized = NormalizeAcqMode(mode, strict);
        return normalized == AcqModes.Scan || normalized == AcqModes.Sim || normalized == AcqModes.Mrm ? normalized : (AcqModes)(-1);
    }

    internal static bool IsSupportedV3dCalcUnit(MassEventInfo info) => (int)ResolveAnalysisMode(info.AnalysisMode, false) != -1;
    internal static bool IsSIMCompoundTable(MassEventInfo info) => IsSim(info.AnalysisMode);
    internal static bool IsSim(AcqModes mode) => NormalizeAcqMode(mode, false) == AcqModes.Sim;
    /// <summary>A SIM or MRM event, which carries a compound.</summary>
    internal static bool IsCompoundEvent(MassEventInfo info) => NormalizeAcqMode(info.AnalysisMode, false) is AcqModes.Sim or AcqModes.Mrm;
    /// <summary>Scan events give spectra; SIM and MRM events give chromatograms only.</summary>
    internal static bool IsBasePeakValid(MassEventInfo info) => !IsCompoundEvent(info);
    internal static bool IsOptimizedPeakValid(MassEventInfo info) => IsBasePeakValid(info) && info.StartRt < info.EndRt;

    internal static AlroliaPolarityTypes ToAlroliaPolarity(Polarities polarity)
        => polarity == Polarities.Negative ? AlroliaPolarityTypes.Negative : AlroliaPolarityTypes.Positive;

    /// <summary>The event's transition; the end mass is stored negated.</summary>
    internal static MzTransition ToTransition(MassEventInfo info)
        => new MzTransition { Segment = info.Segment, Event = info.Event, Channel = info.Channel, StartMass = info.StartMz, EndMass = -info.EndMz };

    internal static string FormatEvent(MassEventInfo info) => $"{info.Segment}-{info.Event}-{info.Channel}";
}
