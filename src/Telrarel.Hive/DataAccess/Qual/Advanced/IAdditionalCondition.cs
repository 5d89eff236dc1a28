namespace Telrarel.Hive.DataAccess.Qual.Advanced;

/// <summary>
/// Instrument- or scan-mode-specific part of an acquisition condition; the implementations are
/// compared by value.
/// </summary>
public interface IAdditionalCondition
{
}
