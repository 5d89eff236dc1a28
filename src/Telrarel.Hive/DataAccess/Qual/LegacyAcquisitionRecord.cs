using Telrarel.Hive.DataAccess.Common;

namespace Telrarel.Hive.DataAccess.Qual;

/// <summary>
/// The acquisition settings of one scan as its description holds them, for a function that
/// lists no acquisition conditions of its own. The getters follow the fields that ConditionEntry
/// and ConditionRecord take from a description.
/// </summary>
internal sealed class LegacyAcquisitionRecord
{
    private readonly SpectrumDescription description;

    private LegacyAcquisitionRecord(SpectrumDescription description)
    {
        this.description = description;
    }

    public static implicit operator LegacyAcquisitionRecord(SpectrumDescription description) => new LegacyAcquisitionRecord(description);

    internal ushort? GetMsLevel() => description.GetChargeState();

    internal ValueRange<double> GetMassRange() => description.GetIsolationRange();

    internal PolarityTypes GetPolarity() => description.GetPolarity();

    internal double? GetCollisionEnergy() => description.GetMaximumMz();

    internal double? GetPrecursorValue() => description.GetPrecursorMz();

    internal ValueRange<double> GetPrecursorRange() => description.GetMassRange();

    internal bool? GetIsCentroid() => description.GetIsProfile().HasValue ? !description.GetIsProfile().Value : null;

    internal double? GetSourceVoltage() => description.GetRetentionTime();

    internal Dictionary<string, string> GetProperties() => description.GetAnnotations();
}
