#pragma warning disable TTGENG002, INDE001
using System;
using System.Collections.Generic;
using System.Linq;

using Telrarel.ALROLIA.Common;

/// <summary>
/// Writes one detector record between a File tag and an EndFile tag. Each optional field goes out
/// as its field number followed by its value, and only when set, so a reader must treat an absent
/// field as default.
/// </summary>
internal sealed class DetectorDataPacket
{
    #region Private Fields(Methods)
    /// <summary>
    /// A detector type left at its default value writes nothing, neither field 2 nor its value.
    /// </summary>
    private AlroliaDetectorTypes _DetectorType;
    private float[] _Values;
    /// <summary>
    /// Starts as an empty dictionary, so a fresh packet has properties without any setter call.
    /// SetProperties can replace it with null.
    /// </summary>
    private Dictionary<string, string> _Properties = new Dictionary<string, string>();
    /// <summary>
    /// Sections and blocks stay null until set. Write skips a null or empty list, writing neither
    /// its field number nor its count.
    /// </summary>
    private List<PacketSection> _Sections;
    private List<ClusterOptions> _Blocks;
    #endregion

    #region Property definitions
    /// <summary>
    /// 검출기 유형
    /// </summary>
    public AlroliaDetectorTypes GetDetectorType()
    {
        return _DetectorType;
    }

    public void SetDetectorType(AlroliaDetectorTypes value)
    {
        _DetectorType = value;
    }

    /// <summary>
    /// Returns the live dictionary, so edits made through it appear in the next Write.
    /// </summary>
    public Dictionary<string, string> GetProperties()
    {
        return _Properties;
    }

    public void SetProperties(Dictionary<string, string> value)
    {
        _Properties = value;
    }

    public float[] GetValues()
    {
        return _Values;
    }

    public void SetValues(float[] value)
    {
        _Values = value;
    }

    public List<PacketSection> GetSections()
    {
        return _Sections;
    }

    public void SetSections(List<PacketSection> value)
    {
        _Sections = value;
    }

    public List<ClusterOptions> GetBlocks()
    {
        return _Blocks;
    }

    public void SetBlocks(List<ClusterOptions> value)
    {
        _Blocks = value;
    }
    #endregion

    /// <summary>Public Constructor</summary>
    public DetectorDataPacket()
    {
    }

    /// <summary>
    /// 패킷을 BinaryPacketWriter에 씁니다.
    /// </summary>
    public void Write(BinaryPacketWriter writer)
    {
        // RDF 타입 0x1C (File)
        writer.Write(PacketTag.File);

        // 쓰기 시작
        writer.Write(true);

        // Detector Type != None
        if (GetDetectorType() != default(AlroliaDetectorTypes))
        {
            // 필드 번호
            writer.Write(new FieldTag(2u));

            // Detector Type == 필드 값
            writer.Write(new FieldTag((uint)GetDetectorType()));
        }

        // Values != null && Values != Empty
        if (GetValues() != null && GetValues().Length > 0)
        {
            // 필드 번호
            writer.Write(new FieldTag(1u));

            // Values == 필드 값
            writer.WriteArray(GetValues());
        }

        // Sections != null && Sections.Count > 0
        if (GetSections() != null && GetSections().Count > 0)
        {
            // 필드 번호
            writer.Write(new FieldTag(3u));

            // Sections.Count == 필드 값
            writer.Write(GetSections().Count);

            // Sections == 필드 값
            foreach (var section in GetSections())
            {
                // Each section writes itself into the writer after capacity is reserved. The count
                // written above must equal the number of sections written, so the list must not
                // change during Write.
                writer.EnsureCapacity(1024);
                section.ToBinary(writer);
            }
        }

        // Blocks != null && Blocks.Count > 0
        if (GetBlocks() != null && GetBlocks().Count > 0)
        {
            // 필드 번호
            writer.Write(new FieldTag(4u));

            // Blocks.Count == 필드 값
            writer.Write(GetBlocks().Count);

            // Blocks == 필드 값
            foreach (var block in GetBlocks())
            {
                // As with sections, the block count already written must match the blocks that
                // follow.
                writer.EnsureCapacity(1024);
                block.ToBinary(writer);
            }
        }

        // Properties != null && Properties != Empty
        DictionaryWriter.WriteIfNotEmpty(writer, 55u, GetProperties());

        // 쓰기 종료
        writer.Write(PacketTag.EndFile);
    }

} // DetectorDataPacket
