using Telrarel.ALROLIA.Common;
using System.Collections.Generic;

/// <summary>
/// 検出器の設定を保持し、書き出すクラスです。
/// </summary>
internal sealed partial class DetectorSettings
{
  /// <summary>
  /// メタデータ。 
  /// </summary>  
  private Dictionary<string, string> metadata = new Dictionary<string, string>();
  /// <summary>
  /// 検出器の種類。
  /// </summary>
  private AlroliaDetectorTypes detectorType;

  /// <summary>
  /// 重み。
  /// </summary>
  private float[] weights;

  /// <summary>
  /// エントリー。
  /// </summary>
  private List<SignalSettings> entries;

  /// <summary>
  /// チャネル情報。
  /// </summary>
  private List<ChannelInfo> channels;

  public DetectorSettings()
  {
  }

  /// <summary>
  /// <see cref="detectorType"/> を取得する。
  /// </summary>
  public AlroliaDetectorTypes DetectorType()
  {
    return detectorType;
  }

  /// <summary>
  /// <see cref="detectorType"/> を設定する。
  /// </summary>
  public void SetDetectorType(AlroliaDetectorTypes value)
  {
    detectorType = value;
  }

  /// <summary>
  /// <see cref="metadata"/> を取得します。
  /// </summary>
  public Dictionary<string, string> Metadata()
  {
    return metadata;
  }

  /// <summary>
  /// <see cref="metadata"/> を設定します。
  /// </summary>
  public void SetMetadata(Dictionary<string, string> value)
  {
    metadata = value;
  }

  /// <summary>
  /// <see cref="weights"/> を取得します。
  /// </summary>
  public float[] Weights()
  {
    return weights;
  }

  /// <summary>
  /// <see cref="weights"/> を設定します。
  /// </summary>
  public void SetWeights(float[] value)
  {
    weights = value;
  }

  /// <summary>
  /// <see cref="entries"/> を取得します。
  /// </summary>
  public List<SignalSettings> Entries()
  {
    return entries;
  }

  /// <summary>
  /// <see cref="entries"/> を設定します。
  /// </summary>
  public void SetEntries(List<SignalSettings> value)
  {
    entries = value;
  }

  /// <summary>
  /// <see cref="channels"/> を取得します。
  /// </summary>
  public List<ChannelInfo> Channels()
  {
    return channels;
  }

  /// <summary>
  /// <see cref="channels"/> を設定します。
  /// </summary>
  public void SetChannels(List<ChannelInfo> value)
  {
    channels = value;
  }

  /// <summary>
  /// 設定を書き出す。
  /// </summary>
  public void Write(CompressedHiveWriter writer)
  {
    writer.Write(ChunkId.functions);
    // This true is always written right after the start chunk id, before any optional section.
    writer.Write(true);
    // The Not type means unset, and its section is omitted entirely.
    if (DetectorType() != AlroliaDetectorTypes.Not)
    {
      writer.Write(new SectionTag(2));
      writer.Write(new SectionTag((uint)DetectorType()));
    }
    if (Weights() != null && Weights().Length != 0)
    {
      writer.Write(new SectionTag(1));
      writer.WriteSingleArray(Weights());
    }
    if (Entries() != null && Entries().Count > 0)
    {
      writer.Write(new SectionTag(3));
      // A count is written before the entries so a reader knows how many to read; empty or null
      // lists omit the section, count included.
      writer.Write(Entries().Count);
      foreach (SignalSettings entry in Entries())
      {
        // Room is reserved before each entry, presumably sized to hold one entry's output.
        writer.EnsureCapacity(1024);
        entry.WriteTo(writer);
      }
    }
    if (Channels() != null && Channels().Count > 0)
    {
      writer.Write(new SectionTag(4));
      writer.Write(Channels().Count);
      foreach (ChannelInfo channel in Channels())
      {
        writer.EnsureCapacity(1024);
        channel.WriteTo(writer);
      }
    }
    // Metadata is initialized empty, so it is passed here even when nothing was added, unless set
    // to null.
    MetadataCodec.WriteOptionalField(writer, 55, Metadata());
    writer.Write(ChunkId.functions_end);
  }
}
