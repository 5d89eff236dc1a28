using Telrarel.ALROLIA.Common;
using System.Collections.Generic;

/// <summary>
/// 解析のオプション値を保持し、書き出すクラスです。
/// </summary>
internal sealed partial class AnalysisOptions
{
  /// <summary>
  /// Only some fields reach Write; the rest are held for other readers of this object and never
  /// serialized here.
  /// </summary>
  private int trackCount;
  private int? startOffset;
  private int[] channelIndices;
  private ushort? thresholdCode;
  private AlroliaPolarityTypes polarity;
  private double? lowerBound;
  private double? upperBound;
  private double? midpoint;
  private bool? enabled;
  private uint frameSize;
  private AlroliaValueRange<double> amplitudeRange;
  private uint frameCount;
  private AlroliaValueRange<double> frequencyRange;
  private double? ratio;
  private int level;
  private ChannelInfo target;
  private Dictionary<string, string> tags;
  private bool flagged;
  private double weightX;
  private double weightY;
  private double weightZ;
  private Dictionary<string, INamed> namedItems;

  /// <summary>
  /// 新しいインスタンスを初期化する。
  /// </summary>
  public AnalysisOptions()
  {
  }

  /// <summary>
  /// <see cref="trackCount"/> を取得する。
  /// </summary>
  public int TrackCount()
  {
    return trackCount;
  }

  /// <summary>
  /// <see cref="trackCount"/> を設定する。
  /// </summary>
  public void SetTrackCount(int value)
  {
    trackCount = value;
  }

  /// <summary>
  /// <see cref="startOffset"/> を取得する。
  /// </summary>
  public int? StartOffset()
  {
    return startOffset;
  }

  /// <summary>
  /// <see cref="startOffset"/> を設定する。
  /// </summary>
  public void SetStartOffset(int? value)
  {
    startOffset = value;
  }

  /// <summary>
  /// <see cref="channelIndices"/> を取得する。
  /// </summary>
  public int[] ChannelIndices()
  {
    return channelIndices;
  }

  /// <summary>
  /// <see cref="channelIndices"/> を設定する。
  /// </summary>
  public void SetChannelIndices(int[] value)
  {
    channelIndices = value;
  }

  /// <summary>
  /// <see cref="thresholdCode"/> を取得する。
  /// </summary>
  public ushort? ThresholdCode()
  {
    return thresholdCode;
  }

  /// <summary>
  /// <see cref="thresholdCode"/> を設定する。
  /// </summary>
  public void SetThresholdCode(ushort? value)
  {
    thresholdCode = value;
  }

  /// <summary>
  /// 極性を取得する。
  /// </summary>
  public AlroliaPolarityTypes Polarity()
  {
    return polarity;
  }

  /// <summary>
  /// 極性を設定する。
  /// </summary>
  public void SetPolarity(AlroliaPolarityTypes value)
  {
    polarity = value;
  }

  /// <summary>
  /// <see cref="lowerBound"/> を取得する。
  /// </summary>
  public double? LowerBound()
  {
    return lowerBound;
  }

  /// <summary>
  /// <see cref="lowerBound"/> を設定する。
  /// </summary>
  public void SetLowerBound(double? value)
  {
    lowerBound = value;
  }

  /// <summary>
  /// <see cref="upperBound"/> を取得する。
  /// </summary>
  public double? UpperBound()
  {
    return upperBound;
  }

  /// <summary>
  /// <see cref="upperBound"/> を設定する。
  /// </summary>
  public void SetUpperBound(double? value)
  {
    upperBound = value;
  }

  /// <summary>
  /// <see cref="midpoint"/> を取得する。
  /// </summary>
  public double? Midpoint()
  {
    return midpoint;
  }

  /// <summary>
  /// <see cref="midpoint"/> を設定する。
  /// </summary>
  public void SetMidpoint(double? value)
  {
    midpoint = value;
  }

  /// <summary>
  /// <see cref="enabled"/> を取得する。
  /// </summary>
  public bool? Enabled()
  {
    return enabled;
  }

  /// <summary>
  /// <see cref="enabled"/> を設定する。
  /// </summary>
  public void SetEnabled(bool? value)
  {
    enabled = value;
  }

  /// <summary>
  /// <see cref="frameSize"/> を取得する。
  /// </summary>
  public uint FrameSize()
  {
    return frameSize;
  }

  /// <summary>
  /// <see cref="frameSize"/> を設定する。
  /// </summary>
  public void SetFrameSize(uint value)
  {
    frameSize = value;
  }

  /// <summary>
  /// <see cref="amplitudeRange"/> を取得する。
  /// </summary>
  public AlroliaValueRange<double> AmplitudeRange()
  {
    return amplitudeRange;
  }

  /// <summary>
  /// <see cref="amplitudeRange"/> を設定する。
  /// </summary>
  public void SetAmplitudeRange(AlroliaValueRange<double> value)
  {
    amplitudeRange = value;
  }

  /// <summary>
  /// <see cref="frameCount"/> を取得する。
  /// </summary>
  public uint FrameCount()
  {
    return frameCount;
  }

  /// <summary>
  /// <see cref="frameCount"/> を設定する。
  /// </summary>
  public void SetFrameCount(uint value)
  {
    frameCount = value;
  }

  /// <summary>
  /// <see cref="frequencyRange"/> を取得する。
  /// </summary>
  public AlroliaValueRange<double> FrequencyRange()
  {
    return frequencyRange;
  }

  /// <summary>
  /// <see cref="frequencyRange"/> を設定する。
  /// </summary>
  public void SetFrequencyRange(AlroliaValueRange<double> value)
  {
    frequencyRange = value;
  }

  /// <summary>
  /// <see cref="ratio"/> を取得する。
  /// </summary>
  public double? Ratio()
  {
    return ratio;
  }

  /// <summary>
  /// <see cref="ratio"/> を設定する。
  /// </summary>
  public void SetRatio(double? value)
  {
    ratio = value;
  }

  /// <summary>
  /// <see cref="level"/> を取得する。
  /// </summary>
  public int Level()
  {
    return level;
  }

  /// <summary>
  /// <see cref="level"/> を設定する。
  /// </summary>
  public void SetLevel(int value)
  {
    level = value;
  }

  /// <summary>
  /// <see cref="target"/> を取得する。
  /// </summary>
  internal ChannelInfo Target()
  {
    return target;
  }

  /// <summary>
  /// <see cref="target"/> を設定する。
  /// </summary>
  internal void SetTarget(ChannelInfo value)
  {
    target = value;
  }

  /// <summary>
  /// 追加情報を保持する辞書を取得する。
  /// </summary>
  public Dictionary<string, string> Tags()
  {
    // Created lazily, so Tags never returns null and callers can add entries directly; the empty
    // dictionary then reaches Write as an empty field.
    return tags ?? (tags = new Dictionary<string, string>());
  }

  /// <summary>
  /// 追加情報を保持する辞書をセットする。
  /// </summary>
  public void SetTags(Dictionary<string, string> value)
  {
    // Null and empty both clear the field, so a later Tags call hands back a fresh dictionary
    // rather than the caller's instance.
    if (value == null || value.Count == 0)
    {
      tags = null;
      return;
    }
    tags = value;
  }

  /// <summary>
  /// <see cref="flagged"/> を取得する。
  /// </summary>
  internal bool Flagged()
  {
    return flagged;
  }

  /// <summary>
  /// <see cref="flagged"/> を設定する。
  /// </summary>
  internal void SetFlagged(bool value)
  {
    flagged = value;
  }

  /// <summary>
  /// <see cref="weightX"/> を取得する。
  /// </summary>
  internal double WeightX()
  {
    return weightX;
  }

  /// <summary>
  /// <see cref="weightX"/> を設定する。
  /// </summary>
  internal void SetWeightX(double value)
  {
    weightX = value;
  }

  /// <summary>
  /// <see cref="weightY"/> を取得する。
  /// </summary>
  internal double WeightY()
  {
    return weightY;
  }

  /// <summary>
  /// <see cref="weightY"/> を設定する。
  /// </summary>
  internal void SetWeightY(double value)
  {
    weightY = value;
  }

  /// <summary>
  /// <see cref="weightZ"/> を取得する。
  /// </summary>
  internal double WeightZ()
  {
    return weightZ;
  }

  /// <summary>
  /// <see cref="weightZ"/> を設定する。
  /// </summary>
  internal void SetWeightZ(double value)
  {
    weightZ = value;
  }

  /// <summary>
  /// <see cref="namedItems"/> を取得する。
  /// </summary>
  public Dictionary<string, INamed> NamedItems()
  {
    return namedItems;
  }

  /// <summary>
  /// <see cref="namedItems"/> を設定する。
  /// </summary>
  public void SetNamedItems(Dictionary<string, INamed> value)
  {
    namedItems = value;
  }

  /// <summary>
  /// オプション値を書き出す。
  /// </summary>
  internal void Write(CompressedHiveWriter writer)
  {
    // Field order and section numbers form the archive layout, so a reader expects them in exactly
    // this sequence between the start and end chunk ids.
    writer.Write(ChunkId.array_props);

    MetadataCodec.WriteOptionalField(writer, 2, StartOffset());

    MetadataCodec.WriteOptionalField(writer, 4, LowerBound());

    // A null or empty index array writes nothing, not even the section tag.
    if (ChannelIndices() != null && ChannelIndices().Length != 0)
    {
      writer.Write(new SectionTag(7));
      writer.Write(ChannelIndices());
    }

    // Zero frames means the section is omitted, so a reader cannot tell zero from unset.
    if (FrameCount() > 0)
    {
      writer.Write(new SectionTag(9));
      writer.Write(new SectionTag(FrameCount()));
    }

    // Level is wrapped in a non-null value, so this field is always written, even when it is zero.
    MetadataCodec.WriteOptionalField(writer, 13, new int?(Level()));

    MetadataCodec.WriteOptionalField(writer, 55, Tags());

    // The flag is always written and the three weights follow only when it is true, so a reader
    // must read the flag first to know whether 24 more bytes of doubles come next.
    writer.Write(Flagged());
    if (Flagged() == true)
    {
      writer.Write(WeightX());
      writer.Write(WeightY());
      writer.Write(WeightZ());
    }

    writer.Write(ChunkId.array_props_end);
  }
}
