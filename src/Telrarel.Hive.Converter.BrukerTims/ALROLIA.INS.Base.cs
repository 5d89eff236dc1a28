/*
 * Serializes one target-file description into a BinaryPacketWriter stream. Callers fill the record
 * kind, version, target version and chunk through the setters, and WriteBody then writes them in a
 * fixed order between the TargetFileInfo and EndTargetFileInfo tags. WriteFooter writes one
 * trace-data-kind value inside member-stack frame 18. WriteBody reads the version, target version
 * and chunk without null checks, so SetVersion, SetTargetVersion and SetChunk must run before it.
 */
using System;
using Telrarel.ALROLIA.Common;

internal sealed class DeviceInfo
{
    #region Private Fields(Methods)
    private ushort _RecordKind;
    private ushort _Revision;
    private byte[] _Payload;
    private System.Version _Version;
    private System.Version _TargetVersion;
    private ChunkInfo _Chunk;
    #endregion

    #region Property definitions
    /// <summary>
    /// WriteBody writes this empty string as the first field after the opening tag of every body.
    /// </summary>
    private static readonly string _Empty = string.Intern("");

    internal ushort GetMajor()
    {
        // _Version starts null, so this and the other two component getters throw
        // NullReferenceException until SetVersion has been called.
        return (ushort)GetVersion().Major;
    }

    internal ushort GetMinor()
    {
        return (ushort)GetVersion().Minor;
    }

    internal ushort GetBuild()
    {
        // A Version built from only major and minor, such as new Version(3, 2), has Build -1, and
        // the unchecked ushort cast turns that into 65535.
        return (ushort)GetVersion().Build;
    }

    internal ushort GetRecordKind()
    {
        return _RecordKind;
    }

    internal void SetRecordKind(ushort value)
    {
        _RecordKind = value;
    }

    internal ushort GetRevision()
    {
        return _Revision;
    }

    internal void SetRevision(ushort value)
    {
        _Revision = value;
    }

    internal byte[] GetPayload()
    {
        return _Payload;
    }

    internal void SetPayload(byte[] value)
    {
        _Payload = value;
    }

    internal System.Version GetVersion()
    {
        return _Version;
    }

    internal void SetVersion(System.Version value)
    {
        _Version = value;
    }

    internal System.Version GetTargetVersion()
    {
        return _TargetVersion;
    }

    internal void SetTargetVersion(System.Version value)
    {
        _TargetVersion = value;
    }

    internal ChunkInfo GetChunk()
    {
        return _Chunk;
    }

    internal void SetChunk(ChunkInfo value)
    {
        _Chunk = value;
    }
    #endregion

    private static readonly System.Version _MinusSclVersion = new Version(3, 2);

    private static readonly System.Version _RdfSpecificationVersion = new Version(2, 6);

    /// <summary>Public Constructor</summary>
    public DeviceInfo()
    {
    }

    /// <summary>
    /// BinaryPacketWriter로 출력
    /// </summary>
    public void WriteBody(BinaryPacketWriter writer, byte[] serialCommunicationLibraryBinaryFileData)
    {
        writer.Write(PacketTag.TargetFileInfo);                        // 0x03
        writer.Write(_Empty);
        // Major and minor go out as CompactNumber, but build and record kind go out as fixed
        // ushort values, so a reader must decode the fields with these same mixed widths.
        writer.Write(new CompactNumber(GetMajor()));
        writer.Write(new CompactNumber(GetMinor()));
        writer.Write((ushort)GetBuild());
        writer.Write((ushort)GetRecordKind());
        writer.Write(new CompactNumber((uint)GetTargetVersion().Major));
        writer.Write(new CompactNumber((uint)GetTargetVersion().Minor));
        writer.Write((ushort)GetTargetVersion().Build);
        // The library bytes are preceded by a ushort length, so null and empty input both become a
        // single zero length with no data. A 70000-byte array gets the prefix 4464 (70000 −
        // 65536), and all 70000 bytes still follow it.
        if (serialCommunicationLibraryBinaryFileData != null && serialCommunicationLibraryBinaryFileData.Length > 0)
        {
            writer.Write((ushort)serialCommunicationLibraryBinaryFileData.Length);
            writer.Write(serialCommunicationLibraryBinaryFileData);
        }
        else
        {
            writer.Write((ushort)0);
        }

        // The chunk writes its own bytes into the same writer here, and GetChunk is null unless
        // SetChunk has run.
        GetChunk().ToBinary(writer);
        // Only record kind 1 adds this fixed trailer: the value 23, a zero CompactNumber, a zero
        // uint and 16 zero bytes.
        if (GetRecordKind() == 1)
        {
            writer.Write((ushort)23);                     // 0x17
            writer.Write(new CompactNumber(0u));
            writer.Write((uint)0);
            writer.Write(new byte[16]);
        }

        writer.Write(PacketTag.EndTargetFileInfo);                     // 0x04
    }

    public void WriteFooter(BinaryPacketWriter writer, ushort traceDataKind)
    {
        // 0x12
        writer.PushMemberStack(18L);

        // Trace Data Kind
        writer.Write(new CompactNumber(traceDataKind));

        // Closes the frame opened by PushMemberStack above, so the push and the pop must stay
        // paired.
        writer.PopMemberStack();
    }
} // DeviceInfo
