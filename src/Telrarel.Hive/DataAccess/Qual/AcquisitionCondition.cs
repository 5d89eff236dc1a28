/*
 * Holds the measurement settings of one mass spectrum acquisition, built by one of two internal
 * constructors from either a current or a legacy acquisition record. Each constructor copies the
 * common scalar values, sets the spectrum type, and then turns vendor and scan details into a list
 * of additional condition objects. Of its own fields, only the spectrum type and an internal
 * source index are set after construction, through internal setters. Equality, hashing and
 * ToString all use the same fields, and they take the additional conditions in list order.
 */
using Telrarel.Hive.DataAccess.Common;
using Telrarel.Hive.DataAccess.Qual.Advanced;

namespace Telrarel.Hive.DataAccess.Qual;

/// <summary>
/// A class to store acquisition condition
/// </summary>
public class AcquisitionCondition : IEquatable<AcquisitionCondition>
{
    /// <summary>
    /// Starts at 1, and both constructors also fall back to 1 when the record gives no MS level, so
    /// a missing level reads as stage 1.
    /// </summary>
    private readonly ushort MSLevel_ = 1;
    private readonly PolarityTypes polarity_;
    private readonly double? collisionEnergy_;
    private readonly ValueRange<double> massRange_;
    private readonly double? precursorValue_;
    private readonly ValueRange<double>? precursorRange_;
    /// <summary>
    /// Not readonly because it is assigned through SetMeasuredSpectrumType. It takes part in Equals
    /// and GetHashCode, so changing it on an instance already used as a set member or dictionary
    /// key changes that instance's hash.
    /// </summary>
    private SpectrumTypes spectrumType_;
    /// <summary>
    /// Filled only by the constructors: the vendor-specific entry first, if there is one, then the
    /// scan-kind entry, if there is one. This order matters because equality and hashing compare
    /// the list element by element.
    /// </summary>
    private List<IAdditionalCondition> additionalConditions_ = [];
    /// <summary>
    /// Not part of Equals or GetHashCode, so two conditions that differ only in source index
    /// compare equal.
    /// </summary>
    private int sourceIndex_;

    /// <summary>
    /// Copies the common values from the record, then adds at most one vendor condition chosen by
    /// vendor type and at most one scan condition chosen by scan kind. Vendor types and scan kinds
    /// not listed fall through to default and add nothing, as does a null vendor info or scan info.
    /// </summary>
    internal AcquisitionCondition(AcquisitionRecord acquisitionCondition)
    {
        MSLevel_ = acquisitionCondition.GetMsLevel() ?? 1;
        massRange_ = acquisitionCondition.GetMassRange();
        polarity_ = acquisitionCondition.GetPolarity();
        collisionEnergy_ = acquisitionCondition.GetCollisionEnergy();
        precursorValue_ = acquisitionCondition.GetPrecursorValue();
        precursorRange_ = acquisitionCondition.GetPrecursorRange();
        SetMeasuredSpectrumType(acquisitionCondition.GetSpectrumType());
        if (acquisitionCondition.GetVendorInfo() is not null)
        {
            // Each vendor stores the record's single voltage value under its own setting:
            // fragmentor voltage for Agilent, Dp for Sciex, Sid for ThermoFisher and cone voltage
            // for Waters. Shimadzu takes only the event number.
            switch (acquisitionCondition.GetVendorInfo().GetVendorType())
            {
                case VendorType.Agilent:
                    {
                        var agilentCondition = new AgilentMassHunterCondition();
                        agilentCondition.SetFragmentorVoltage(acquisitionCondition.GetVendorInfo().GetVoltage());
                        additionalConditions_.Add(agilentCondition);
                    }
                    break;

                case VendorType.Sciex:
                    {
                        var sciexCondition = new SCIEXAnalystCondition();
                        // The record's event number serves as the Sciex experiment index, the
                        // Shimadzu event number and the Waters function number.
                        sciexCondition.SetExperimentIndex(acquisitionCondition.GetVendorInfo().GetEventNumber());
                        sciexCondition.SetDp(acquisitionCondition.GetVendorInfo().GetVoltage());
                        additionalConditions_.Add(sciexCondition);
                    }
                    break;

                case VendorType.Shimadzu:
                    {
                        var shimadzuCondition = new ShimadzuIoModuleCondition();
                        shimadzuCondition.SetEventNo(acquisitionCondition.GetVendorInfo().GetEventNumber());
                        additionalConditions_.Add(shimadzuCondition);
                    }
                    break;

                case VendorType.ThermoFisher:
                    {
                        var thermoCondition = new ThermoFisherRawFileReaderCondition();
                        thermoCondition.SetSid(acquisitionCondition.GetVendorInfo().GetVoltage());
                        thermoCondition.SetScanFilter(acquisitionCondition.GetVendorInfo().GetScanFilter());
                        additionalConditions_.Add(thermoCondition);
                    }
                    break;

                case VendorType.Waters:
                    {
                        var watersCondition = new WatersMassLynxCondition();
                        watersCondition.SetFunctionNumber(acquisitionCondition.GetVendorInfo().GetEventNumber());
                        watersCondition.SetConeVoltage(acquisitionCondition.GetVendorInfo().GetVoltage());
                        additionalConditions_.Add(watersCondition);
                    }
                    break;

                default:
                    break;
            }
        }
        if (acquisitionCondition.GetScanInfo() is not null)
        {
            // The target m/z stands for a different quantity in each scan kind: the product ion
            // m/z for precursor ion scans, the precursor ion m/z for product ion scans, and the
            // loss or gain for the two neutral scans. Only the quadrupole ranges each kind uses
            // are copied: Q1 for precursor ion scans, Q3 for product ion scans, and both for
            // neutral loss and gain scans.
            switch (acquisitionCondition.GetScanInfo().GetScanKind())
            {
                case ScanKind.PrecursorIonScan:
                    {
                        var precursorIonScanCondition = new PrecursorIonScanCondition();
                        precursorIonScanCondition.SetProductIonMz(acquisitionCondition.GetScanInfo().GetTargetMz().Value);
                        precursorIonScanCondition.SetQ1Range(acquisitionCondition.GetScanInfo().GetQ1Range());
                        additionalConditions_.Add(precursorIonScanCondition);
                    }
                    break;

                case ScanKind.ProductIonScan:
                    {
                        var productIonScanCondition = new ProductIonScanCondition();
                        productIonScanCondition.SetPrecursorIonMz(acquisitionCondition.GetScanInfo().GetTargetMz().Value);
                        productIonScanCondition.SetQ3Range(acquisitionCondition.GetScanInfo().GetQ3Range());
                        additionalConditions_.Add(productIonScanCondition);
                    }
                    break;

                case ScanKind.NeutralLossScan:
                    {
                        var neutralLossScanCondition = new NeutralLossScanCondition();
                        neutralLossScanCondition.SetNeutralLossMz(acquisitionCondition.GetScanInfo().GetTargetMz().Value);
                        neutralLossScanCondition.SetQ1Range(acquisitionCondition.GetScanInfo().GetQ1Range());
                        neutralLossScanCondition.SetQ3Range(acquisitionCondition.GetScanInfo().GetQ3Range());
                        additionalConditions_.Add(neutralLossScanCondition);
                    }
                    break;

                case ScanKind.NeutralGainScan:
                    {
                        var neutralGainScanCondition = new NeutralGainScanCondition();
                        neutralGainScanCondition.SetNeutralGainMz(acquisitionCondition.GetScanInfo().GetTargetMz().Value);
                        neutralGainScanCondition.SetQ1Range(acquisitionCondition.GetScanInfo().GetQ1Range());
                        neutralGainScanCondition.SetQ3Range(acquisitionCondition.GetScanInfo().GetQ3Range());
                        additionalConditions_.Add(neutralGainScanCondition);
                    }
                    break;

                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Unlike the other constructor, this one never adds a scan-kind condition, and its vendor
    /// condition can only be Agilent, ThermoFisher or Waters.
    /// </summary>
    internal AcquisitionCondition(LegacyAcquisitionRecord businessAcquisitionCondition)
    {
        MSLevel_ = businessAcquisitionCondition.GetMsLevel() ?? (ushort)1;
        massRange_ = businessAcquisitionCondition.GetMassRange();
        polarity_ = businessAcquisitionCondition.GetPolarity();
        collisionEnergy_ = businessAcquisitionCondition.GetCollisionEnergy();
        precursorValue_ = businessAcquisitionCondition.GetPrecursorValue();
        precursorRange_ = businessAcquisitionCondition.GetPrecursorRange();
        // The nullable centroid flag maps three ways: null gives Unknown, true gives Centroid and
        // false gives Profile.
        SetMeasuredSpectrumType(businessAcquisitionCondition.GetIsCentroid() is null
            ? SpectrumTypes.Unknown
            : businessAcquisitionCondition.GetIsCentroid() is true
                ? SpectrumTypes.Centroid
                : SpectrumTypes.Profile);
        // A vendor condition is added only when a source voltage exists. The vendor is recognised
        // by which format key appears in the record's properties, and the stored value is
        // discarded. Keys are tested in the order Agilent, ThermoFisher, Waters, so a record
        // carrying several of them gets only the first match.
        if (businessAcquisitionCondition.GetSourceVoltage() is not null)
        {
            if (businessAcquisitionCondition.GetProperties().TryGetValue(Telrarel.Hive.Common.DefinedData.Format_AgilentDotD, out _))
            {
                var agilentCondition = new AgilentMassHunterCondition();
                agilentCondition.SetFragmentorVoltage(businessAcquisitionCondition.GetSourceVoltage());
                additionalConditions_.Add(agilentCondition);
            }
            else if (businessAcquisitionCondition.GetProperties().TryGetValue(Telrarel.Hive.Common.DefinedData.Format_ThermoFisherRaw, out _))
            {
                var thermoCondition = new ThermoFisherRawFileReaderCondition();
                thermoCondition.SetSid(businessAcquisitionCondition.GetSourceVoltage());
                additionalConditions_.Add(thermoCondition);
            }
            else if (businessAcquisitionCondition.GetProperties().TryGetValue(Telrarel.Hive.Common.DefinedData.Format_WatersRaw, out _))
            {
                var watersCondition = new WatersMassLynxCondition();
                watersCondition.SetConeVoltage(businessAcquisitionCondition.GetSourceVoltage());
                additionalConditions_.Add(watersCondition);
            }
        }
    }

    /// <summary>
    /// Stage of ms/ms analyses (1..n)
    /// </summary>
    public ushort MSLevel => MSLevel_;

    /// <summary>
    /// Electric polarity
    /// </summary>
    public PolarityTypes Polarity => polarity_;

    /// <summary>
    /// Product-side Nominal Collision energy for Reusult Ions in CID, in eV, or, Product-side Additional Energy for Product Ions in ETD.
    /// </summary>
    public double? CollisionEnergy => collisionEnergy_;

    /// <summary>
    /// Mass range for spectra measurement
    /// </summary>
    public ValueRange<double> MassRange => massRange_;

    /// <summary>
    /// Precursor-side Nominal m/z or the quasi-molecule in SIM, for Precursor Ions in MS/MS analysis, or first precursor ion, for Product Ions in ETD
    /// </summary>
    public double? PrecursorValue => precursorValue_;

    /// <summary>
    /// Precursor-side mass range for SIM, for measurement of Precursor Ions in MS/MS analysis or first precursor ion, for Product Ions in ETD.
    /// </summary>
    public ValueRange<double>? PrecursorRange => precursorRange_;

    /// <summary>
    /// Experimentally applied spectrum type for mass spectrum collectin.
    /// </summary>
    public SpectrumTypes OriginalMeasuredSpectrumType => spectrumType_;

    internal void SetMeasuredSpectrumType(SpectrumTypes spectrumType) => spectrumType_ = spectrumType;

    /// <summary>
    /// Instrumntation-specifying acquisition conditions
    /// </summary>
    public IReadOnlyList<IAdditionalCondition> AdditionalConditions => additionalConditions_;

    internal int GetSourceIndex() => sourceIndex_;

    internal void SetSourceIndex(int sourceIndex) => sourceIndex_ = sourceIndex;

    /// <inheritdoc/>
    public override string ToString()
    {
        // Builds a slash-separated summary and leaves out each part that is null. Polarities other
        // than Positive and Negative, and spectrum types other than Centroid and Profile, add
        // nothing. For example, MS level 2, positive, collision energy 30, centroid and nothing
        // else gives MSLevel: 2/Positive/CollisionEnergy: 30/Centroid.
        string level = $"MSLevel: {MSLevel}";
        string polar = Polarity is PolarityTypes.Positive ? "/Positive" : Polarity is PolarityTypes.Negative ? "/Negative" : string.Empty;
        string mass = MassRange is not null ? $"/MassRange: {MassRange}" : string.Empty;
        string eng = CollisionEnergy is not null ? $"/CollisionEnergy: {CollisionEnergy}" : string.Empty;
        string pre = PrecursorValue is not null ? $"/PrecursorValue: {PrecursorValue}" : string.Empty;
        string pres = PrecursorRange is not null ? $"/PrecursorRange: {PrecursorRange}" : string.Empty;
        string stype = OriginalMeasuredSpectrumType is SpectrumTypes.Centroid ? "/Centroid"
            : OriginalMeasuredSpectrumType is SpectrumTypes.Profile ? "/Profile"
            : string.Empty;
        // Each additional condition contributes its own ToString text, so an Agilent entry with
        // 175 V appends /AgilentMassHunterFragmentorVoltage=175.
        string adi = AdditionalConditions is not null && AdditionalConditions.Count > 0
            ? "/" + string.Join("/", AdditionalConditions)
            : string.Empty;
        return $"{level}{polar}{mass}{eng}{pre}{pres}{stype}{adi}";
    }

    /// <inheritdoc/>
    public override bool Equals(object obj)
    {
        return Equals(obj as AcquisitionCondition);
    }

    /// <inheritdoc/>
    public bool Equals(AcquisitionCondition other)
    {
        // Compares every field except the source index. Nullable values match when both are null,
        // and the additional conditions must match element by element in the same order, using
        // each element's own Equals.
        return other is not null
            && MSLevel == other.MSLevel
            && EqualityComparer<ValueRange<double>>.Default.Equals(MassRange, other.MassRange)
            && Polarity == other.Polarity
            && CollisionEnergy == other.CollisionEnergy
            && PrecursorValue == other.PrecursorValue
            && EqualityComparer<ValueRange<double>?>.Default.Equals(PrecursorRange, other.PrecursorRange)
            && OriginalMeasuredSpectrumType == other.OriginalMeasuredSpectrumType
            && AdditionalConditions.SequenceEqual(other.AdditionalConditions);
    }

    /// <inheritdoc/>
    public override int GetHashCode()
    {
        // Combines the same fields as Equals by multiply-and-add, and folds in the additional
        // conditions in list order to agree with the order-sensitive SequenceEqual. Under C#'s
        // default unchecked arithmetic the products wrap around rather than throw.
        int hashCode = -1275912320;
        hashCode = (hashCode * -1521134295) + MSLevel.GetHashCode();
        hashCode = (hashCode * -1521134295) + EqualityComparer<ValueRange<double>>.Default.GetHashCode(MassRange);
        hashCode = (hashCode * -1521134295) + Polarity.GetHashCode();
        hashCode = (hashCode * -1521134295) + CollisionEnergy.GetHashCode();
        hashCode = (hashCode * -1521134295) + PrecursorValue.GetHashCode();
        hashCode = (hashCode * -1521134295) + EqualityComparer<ValueRange<double>?>.Default.GetHashCode(PrecursorRange);
        hashCode = (hashCode * -1521134295) + OriginalMeasuredSpectrumType.GetHashCode();
        foreach (var item in AdditionalConditions)
        {
            hashCode = (hashCode * -1521134295) + item.GetHashCode();
        }
        return hashCode;
    }

    /// <inheritdoc/>
    public static bool operator ==(AcquisitionCondition left, AcquisitionCondition right)
    {
        // The default comparer treats two nulls as equal and a single null as unequal before it
        // calls Equals, so both operators accept null operands.
        return EqualityComparer<AcquisitionCondition>.Default.Equals(left, right);
    }

    /// <inheritdoc/>
    public static bool operator !=(AcquisitionCondition left, AcquisitionCondition right)
    {
        return !(left == right);
    }
}
