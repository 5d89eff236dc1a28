/*
 * Holds the settings for one acquisition function and writes them as one chunk opened by
 * ChunkId.functions and closed by ChunkId.functions_end. The values are nullable numbers, a name,
 * four enum types, a nullable flag, a channel count and a string-to-string property map. The
 * getters and setters only read and assign fields. The two FromName helpers turn text labels into
 * enum values and fall back to a neutral member. WriteTo passes each nullable value to
 * MetadataCodec.WriteOptionalField under a fixed numeric tag. It writes each enum as a tag/value
 * SectionTag pair, but only when the enum is not at its neutral value.
 */
using System.Collections.Generic;
using ALROLIA = Telrarel.ALROLIA.Common;

internal sealed partial class AlroliaAnalysisOptions
{
    public bool? GetSampleFlag() => _mAutoExported;

    public void SetSampleFlag(bool? autoExported) => _mAutoExported = autoExported;

    public ALROLIA.AlroliaQuanAnalysisTypes GetQuanAnalysisType() => _mQuanAnalysis;

    public void SetQuanAnalysisType(ALROLIA.AlroliaQuanAnalysisTypes quanAnalysis) => _mQuanAnalysis = quanAnalysis;

    public ALROLIA.AlroliaCompoundTypes GetCompoundType() => _mChemistryType;

    public void SetCompoundType(ALROLIA.AlroliaCompoundTypes chemistryType) => _mChemistryType = chemistryType;

    public ALROLIA.AlroliaDetectorTypes GetDetectorType() => _mDetectorType;

    public void SetDetectorType(ALROLIA.AlroliaDetectorTypes detectorType) => _mDetectorType = detectorType;

    public ALROLIA.AlroliaPolarityTypes GetPolarityType() => _mPolarityType;

    public void SetPolarityType(ALROLIA.AlroliaPolarityTypes polarityType) => _mPolarityType = polarityType;

    public double? GetPrimaryValue() => _mMassStepSize;

    public void SetPrimaryValue(double? massStepSize) => _mMassStepSize = massStepSize;

    public string GetSampleName() => _mFunctionText;

    public void SetSampleName(string functionText) => _mFunctionText = functionText;

    public double? GetSecondaryValue() => _mTheoryResolution;

    public void SetSecondaryValue(double? theoryResolution) => _mTheoryResolution = theoryResolution;

    public double? GetTertiaryValue() => _mAcquiredResolution;

    public void SetTertiaryValue(double? acquiredResolution) => _mAcquiredResolution = acquiredResolution;

    public double? GetQuaternaryValue() => _mMassDefect;

    public void SetQuaternaryValue(double? massDefect) => _mMassDefect = massDefect;

    public double? GetQuinaryValue() => _mMultiplierVoltage;

    public void SetQuinaryValue(double? multiplierVoltage) => _mMultiplierVoltage = multiplierVoltage;

    public double? GetSenaryValue() => _mCollisionEnergyValue;

    public void SetSenaryValue(double? collisionEnergyValue) =>
        _mCollisionEnergyValue = collisionEnergyValue;

    public double? GetSeptenaryValue() => _mScanTime;

    public void SetSeptenaryValue(double? scanTime) => _mScanTime = scanTime;

    public int GetChannelCount() => _mStep;

    public void SetChannelCount(int step) => _mStep = step;

    public Dictionary<string, string> GetProperties() => _mScanProperties;

    public void SetProperties(Dictionary<string, string> scanProperties) => _mScanProperties = scanProperties;

    /// <summary>
    /// Matching uses string.Equals, which is ordinal and case-sensitive. "Mass" maps to ISTD and
    /// "Protein" maps to Reference. Any other text, such as "mass", maps to Unknown, and WriteTo
    /// then leaves out tag 9. A null value throws NullReferenceException, because Equals is called
    /// on it.
    /// </summary>
    public void SetCompoundTypeFromName(string value)
    {
        if (value.Equals("Mass"))
        {
            SetCompoundType(ALROLIA.AlroliaCompoundTypes.ISTD);
            return;
        }

        if (value.Equals("Protein"))
        {
            SetCompoundType(ALROLIA.AlroliaCompoundTypes.Reference);
            return;
        }

        SetCompoundType(ALROLIA.AlroliaCompoundTypes.Unknown);
    }

    /// <summary>
    /// Only the exact labels "ES+" and "ES-" are recognised. Anything else, including "es+", stores
    /// NA, so WriteTo then writes no tag 11.
    /// </summary>
    public void SetPolarityTypeFromName(string value)
    {
        if (value.Equals("ES+"))
        {
            SetPolarityType(ALROLIA.AlroliaPolarityTypes.Positive);
            return;
        }

        if (value.Equals("ES-"))
        {
            SetPolarityType(ALROLIA.AlroliaPolarityTypes.Negative);
            return;
        }

        SetPolarityType(ALROLIA.AlroliaPolarityTypes.NA);
    }

    public void WriteTo(CompressedHiveWriter writer)
    {
        // The chunk id and the fixed false value always come first; a reader expects them before
        // any tagged field.
        writer.Write(ChunkId.functions);
        writer.Write(false);
        // The tag numbers do not follow the getter names in order. Primary is 1, name is 2,
        // tertiary is 3, quaternary is 4, secondary is 5, quinary is 6 and senary is 7. Keep these
        // pairings if fields are added.
        MetadataCodec.WriteOptionalField(writer, 1u, GetPrimaryValue());
        MetadataCodec.WriteOptionalField(writer, 2u, GetSampleName());
        MetadataCodec.WriteOptionalField(writer, 3u, GetTertiaryValue());
        MetadataCodec.WriteOptionalField(writer, 4u, GetQuaternaryValue());
        MetadataCodec.WriteOptionalField(writer, 5u, GetSecondaryValue());
        MetadataCodec.WriteOptionalField(writer, 6u, GetQuinaryValue());
        MetadataCodec.WriteOptionalField(writer, 7u, GetSenaryValue());
        // The enum is written only when it differs from default(T), the member whose value is 0.
        // Tag 8 is followed by the enum's numeric value cast to uint, and both are written as
        // SectionTag.
        if (GetQuanAnalysisType() != default(ALROLIA.AlroliaQuanAnalysisTypes))
        {
            writer.Write(new SectionTag(8u));
            writer.Write(new SectionTag((uint)GetQuanAnalysisType()));
        }

        // The test here is against Unknown, not against default. Unknown is what
        // SetCompoundTypeFromName stores for any name it does not recognise.
        if (GetCompoundType() != ALROLIA.AlroliaCompoundTypes.Unknown)
        {
            writer.Write(new SectionTag(9u));
            writer.Write(new SectionTag((uint)GetCompoundType()));
        }

        if (GetDetectorType() != default(ALROLIA.AlroliaDetectorTypes))
        {
            writer.Write(new SectionTag(10u));
            writer.Write(new SectionTag((uint)GetDetectorType()));
        }

        // The test here is against NA, the same fallback that SetPolarityTypeFromName stores.
        if (GetPolarityType() != ALROLIA.AlroliaPolarityTypes.NA)
        {
            writer.Write(new SectionTag(11u));
            writer.Write(new SectionTag((uint)GetPolarityType()));
        }

        MetadataCodec.WriteOptionalField(writer, 12u, GetSeptenaryValue());
        MetadataCodec.WriteOptionalField(writer, 13u, GetSampleFlag());
        // Tag 55 carries the property map. The field starts as an empty dictionary, but
        // SetProperties can replace it with any reference, including null.
        MetadataCodec.WriteOptionalField(writer, 55u, GetProperties());
        writer.Write(ChunkId.functions_end);
    }

    private bool? _mAutoExported;
    private ALROLIA.AlroliaQuanAnalysisTypes _mQuanAnalysis;
    private ALROLIA.AlroliaCompoundTypes _mChemistryType;
    private ALROLIA.AlroliaDetectorTypes _mDetectorType;
    private ALROLIA.AlroliaPolarityTypes _mPolarityType;
    private double? _mMassStepSize;
    private string _mFunctionText;
    private double? _mTheoryResolution;
    private double? _mAcquiredResolution;
    private double? _mMassDefect;
    private double? _mMultiplierVoltage;
    private double? _mCollisionEnergyValue;
    private double? _mScanTime;
    /// <summary>
    /// The channel count is stored here but is not passed to WriteTo, so it does not reach the
    /// chunk.
    /// </summary>
    private int _mStep;
    private Dictionary<string, string> _mScanProperties = new Dictionary<string, string>();
}
