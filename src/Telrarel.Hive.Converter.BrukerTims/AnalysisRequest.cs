/*
 * Holds the settings of one analysis request in private fields behind Get/Set pairs and writes
 * part of them into a binary packet. WriteTo opens the packet with tag 30 and closes it with tag
 * 31. Between them it writes, in a fixed order, the scan limit, GetMinMz, the frame ids, the
 * maximum scan count, the smoothing window, the annotations and the profile block. Annotations are
 * the only value created on demand: GetAnnotations never returns null, while the other reference
 * fields stay null until set.
 */
using System.Collections.Generic;
using Telrarel.ALROLIA.Common;

sealed class AnalysisRequest
{
    /// <summary>
    /// Each field is read and written only through one accessor pair below, so go by the pairing:
    /// for example _precursorCharge backs GetMinMz/SetMinMz and _totalIntensity backs
    /// GetMaxFrames/SetMaxFrames.
    /// </summary>
    private int _id;
    private int? _calibrationID;
    private int[] _statusMasks;
    private ushort? _msMsType;
    private AlroliaPolarityTypes _polarity;
    private double? _precursorCharge;
    private double? _precursorMonoWMz;
    private double? _precursorMz;
    private bool? _ionMobilitySpectrum;
    private uint _totalIntensity;
    private AlroliaValueRange<double> _totalIntensityMz;
    private uint _basePeakIntensity;
    private AlroliaValueRange<double> _basePeakIntensityMz;
    private double? _injectionTime;
    private int _likelyComplete;
    private ClusterOptions _readingCorrectionInfo;
    /// <summary>
    /// Null stands for no annotations: SetAnnotations stores null for an empty dictionary, and
    /// GetAnnotations replaces null with a new empty one.
    /// </summary>
    private Dictionary<string, string> _extra;
    private bool _profileSpecPositive;
    private double _profileSpecFirstIntensity;
    private double _profileSpecLastIntensity;
    private double _profileSpecSecondLastIntensity;
    /// <summary>
    /// Unlike _extra this is not created on demand, so GetNamedValues returns null until a
    /// dictionary is set.
    /// </summary>
    private Dictionary<string, INamed> _compressDatas;
    public AnalysisRequest()
    {
    }
    public int GetMode()
    {
        return this._id;
    }
    public void SetMode(int value)
    {
        this._id = value;
    }
    public int? GetScanLimit()
    {
        return this._calibrationID;
    }
    public void SetScanLimit(int? value)
    {
        this._calibrationID = value;
    }
    public int[] GetFrameIds()
    {
        return this._statusMasks;
    }
    public void SetFrameIds(int[] value)
    {
        this._statusMasks = value;
    }
    public ushort? GetMsLevel()
    {
        return this._msMsType;
    }
    public void SetMsLevel(ushort? value)
    {
        this._msMsType = value;
    }
    public AlroliaPolarityTypes GetPolarity()
    {
        return this._polarity;
    }
    public void SetPolarity(AlroliaPolarityTypes value)
    {
        this._polarity = value;
    }
    public double? GetMinMz()
    {
        return this._precursorCharge;
    }
    public void SetMinMz(double? value)
    {
        this._precursorCharge = value;
    }
    public double? GetMaxMz()
    {
        return this._precursorMonoWMz;
    }
    public void SetMaxMz(double? value)
    {
        this._precursorMonoWMz = value;
    }
    public double? GetResolution()
    {
        return this._precursorMz;
    }
    public void SetResolution(double? value)
    {
        this._precursorMz = value;
    }
    public bool? GetIncludeMs1()
    {
        return this._ionMobilitySpectrum;
    }
    public void SetIncludeMs1(bool? value)
    {
        this._ionMobilitySpectrum = value;
    }
    public uint GetMaxFrames()
    {
        return this._totalIntensity;
    }
    public void SetMaxFrames(uint value)
    {
        this._totalIntensity = value;
    }
    public AlroliaValueRange<double> GetMzRange()
    {
        return this._totalIntensityMz;
    }
    public void SetMzRange(AlroliaValueRange<double> value)
    {
        this._totalIntensityMz = value;
    }
    public uint GetMaxScans()
    {
        return this._basePeakIntensity;
    }
    public void SetMaxScans(uint value)
    {
        this._basePeakIntensity = value;
    }
    public AlroliaValueRange<double> GetMobilityRange()
    {
        return this._basePeakIntensityMz;
    }
    public void SetMobilityRange(AlroliaValueRange<double> value)
    {
        this._basePeakIntensityMz = value;
    }
    public double? GetThreshold()
    {
        return this._injectionTime;
    }
    public void SetThreshold(double? value)
    {
        this._injectionTime = value;
    }
    public int GetSmoothingWindow()
    {
        return this._likelyComplete;
    }
    public void SetSmoothingWindow(int value)
    {
        this._likelyComplete = value;
    }
    internal ClusterOptions GetClusterSettings()
    {
        return this._readingCorrectionInfo;
    }
    internal void SetClusterSettings(ClusterOptions value)
    {
        this._readingCorrectionInfo = value;
    }
    /// <summary>
    /// Returns the stored dictionary itself, so entries the caller adds become part of this
    /// request; the first call on a null field stores a new empty dictionary.
    /// </summary>
    public Dictionary<string, string> GetAnnotations()
    {
        return (this._extra ?? (this._extra = new Dictionary<string, string>()));
    }
    public void SetAnnotations(Dictionary<string, string> value)
    {
        // An empty dictionary is dropped rather than stored: after SetAnnotations(d) with d.Count
        // == 0, later changes to d are not seen, because the next GetAnnotations creates a
        // separate dictionary.
        if ((value == null) || (value.Count == 0))
        {
            this._extra = null;
            return;
        }
        this._extra = value;
    }
    internal bool IsKeepProfile()
    {
        return this._profileSpecPositive;
    }
    internal void SetKeepProfile(bool value)
    {
        this._profileSpecPositive = value;
    }
    internal double GetScaleFactor()
    {
        return this._profileSpecFirstIntensity;
    }
    internal void SetScaleFactor(double value)
    {
        this._profileSpecFirstIntensity = value;
    }
    internal double GetLowerLimit()
    {
        return this._profileSpecLastIntensity;
    }
    internal void SetLowerLimit(double value)
    {
        this._profileSpecLastIntensity = value;
    }
    internal double GetUpperLimit()
    {
        return this._profileSpecSecondLastIntensity;
    }
    internal void SetUpperLimit(double value)
    {
        this._profileSpecSecondLastIntensity = value;
    }
    public Dictionary<string, INamed> GetNamedValues()
    {
        return this._compressDatas;
    }
    public void SetNamedValues(Dictionary<string, INamed> value)
    {
        this._compressDatas = value;
    }
    /// <summary>
    /// Each write below fixes part of the byte layout, so reordering, adding or removing a write
    /// changes the packet produced.
    /// </summary>
    internal void WriteTo(BinaryPacketWriter writer)
    {
        //Header
        writer.Write((PacketTag)30u);
        DictionaryWriter.AppendBinaryObjectData(writer, 2u, this.GetScanLimit());
        DictionaryWriter.AppendBinaryObjectData(writer, 4u, this.GetMinMz());
        // Field 7 is written only for a non-null array with at least one element, so null and
        // empty produce the same bytes.
        if ((this.GetFrameIds() != null) && (0 < this.GetFrameIds().Length))
        {
            writer.Write(new FieldTag(7u));
            writer.Write(this.GetFrameIds());
        }
        // A count of zero leaves field 9 out; a non-zero count is written wrapped in a FieldTag
        // rather than as a plain uint.
        if (0u < this.GetMaxScans())
        {
            writer.Write(new FieldTag(9u));
            writer.Write(new FieldTag(this.GetMaxScans()));
        }
        // Wrapping the int in int? gives key 13 a value on every call, so the smoothing window is
        // passed even when it is 0, unlike the nullable values at keys 2 and 4.
        DictionaryWriter.AppendBinaryObjectData(writer, 13u, new int?(this.GetSmoothingWindow()));
        // GetAnnotations stores an empty dictionary when none is set, so after WriteTo the
        // annotations field is no longer null.
        DictionaryWriter.AppendBinaryObjectData(writer, 55u, this.GetAnnotations());

        // The flag is always written, and the three doubles follow only when it is true, so a
        // reader of this packet has to use the flag to tell whether they are present.
        writer.Write(this.IsKeepProfile());
        if (this.IsKeepProfile())
        {
            writer.Write(this.GetScaleFactor());
            writer.Write(this.GetLowerLimit());
            writer.Write(this.GetUpperLimit());
        }

        //Tail
        writer.Write((PacketTag)31u);
    }
}
