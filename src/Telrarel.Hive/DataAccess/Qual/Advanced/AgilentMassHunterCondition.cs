/*
 * Carries one Agilent-specific setting, a nullable fragmentor voltage set internally after
 * construction. It gives that setting value equality, hashing and a text form, so it can be
 * compared and printed inside an acquisition condition's list of additional conditions.
 */
namespace Telrarel.Hive.DataAccess.Qual.Advanced;

/// <summary>
/// Agilent MassHunter-specific information
/// </summary>
public class AgilentMassHunterCondition : IAdditionalCondition, IEquatable<AgilentMassHunterCondition>
{
    private double? fragmentorVoltage_;

    /// <summary>
    /// Value of Fragmentor voltage (V)
    /// </summary>
    public double? FragmentorVoltage => fragmentorVoltage_;

    internal void SetFragmentorVoltage(double? fragmentorVoltage) => fragmentorVoltage_ = fragmentorVoltage;

    /// <inheritdoc/>
    public override string ToString()
    {
        // A null voltage yields a fixed marker text instead of a number, while 175 gives
        // AgilentMassHunterFragmentorVoltage=175.
        return FragmentorVoltage is null ? "AgilentMassHunterFragmentorVoltageNull/" : $"AgilentMassHunterFragmentorVoltage={FragmentorVoltage}";
    }

    /// <inheritdoc/>
    public override bool Equals(object obj)
    {
        return Equals(obj as AgilentMassHunterCondition);
    }

    /// <inheritdoc/>
    public bool Equals(AgilentMassHunterCondition other)
    {
        // Two instances are equal when both voltages are null or both hold the same number.
        return other is not null
            && FragmentorVoltage == other.FragmentorVoltage;
    }

    /// <inheritdoc/>
    public override int GetHashCode()
    {
        return -1190375462
            + EqualityComparer<double?>.Default.GetHashCode(FragmentorVoltage);
    }

    /// <inheritdoc/>
    public static bool operator ==(AgilentMassHunterCondition left, AgilentMassHunterCondition right)
    {
        return EqualityComparer<AgilentMassHunterCondition>.Default.Equals(left, right);
    }

    /// <inheritdoc/>
    public static bool operator !=(AgilentMassHunterCondition left, AgilentMassHunterCondition right)
    {
        return !(left == right);
    }
}
