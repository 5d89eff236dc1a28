/*
 * Holds the file header values: format version, writer version, two flag words, a byte-array
 * signature and the content settings. WriteTo writes them between ChunkId 3 and ChunkId 4 in a
 * fixed order. The setters must be called first, because WriteTo reads the format version, writer
 * version and content settings without null checks. WriteFooter goes back to a fixed offset and
 * overwrites one value there after the header has been written.
 */
using System;

internal sealed class HiveHeader
{
    /// <summary>
    /// This key string is written verbatim right after the opening chunk id, before any version
    /// field.
    /// </summary>
    private static readonly string LabBometaKey = "x-Reif-genesis-nuocopia-Reisconversio";
    private static readonly string NativeApplicationIdentifierKey = "x-Reif-converter-software-identifier";
    private static readonly Version BaseVersionImaging = new(3, 2);
    private static readonly Version BaseVersion = new(2, 6);

    private ushort _mExtendIs;
    private ushort _mIsCompress;
    private byte[] _mDataSha1Hash;
    private Version _mDataTocVersion;
    private Version _mConverterVersion;
    private AnalysisSettings _mConverterSoftware;
    private bool _mFeedbackModeLocked = true;

    internal ushort GetMajor() => (ushort)GetFormatVersion().Major;

    internal ushort GetMinor() => (ushort)GetFormatVersion().Minor;

    /// <summary>
    /// Version.Build is -1 when a Version is built from only a major and minor number. For example,
    /// new Version(2, 6).Build is -1, and the ushort cast turns it into 65535.
    /// </summary>
    internal ushort GetBuild() => (ushort)GetFormatVersion().Build;
    internal ushort GetFlags() => _mExtendIs;

    internal void SetFlags(ushort extendIs)
    {
        _mExtendIs = extendIs;
    }

    internal ushort GetExtraFlags() => _mIsCompress;

    internal void SetExtraFlags(ushort isCompress) => _mIsCompress = isCompress;

    internal byte[] GetSignature() => _mDataSha1Hash;

    internal void SetSignature(byte[] dataSha1Hash) => _mDataSha1Hash = dataSha1Hash;

    internal Version GetFormatVersion() => _mDataTocVersion;

    internal void SetFormatVersion(Version dataTocVersion) => _mDataTocVersion = dataTocVersion;

    internal Version GetWriterVersion() => _mConverterVersion;

    internal void SetWriterVersion(Version converterVersion) => _mConverterVersion = converterVersion;

    internal AnalysisSettings GetContentInfo() => _mConverterSoftware;

    internal void SetContentInfo(AnalysisSettings converterSoftware) =>
        _mConverterSoftware = converterSoftware;

    /// <summary>
    /// The order is fixed: chunk 3, key, format major, minor and build, flags, writer major, minor
    /// and build, the length-prefixed extra bytes, content settings, an optional flag-1 block, then
    /// chunk 4.
    /// </summary>
    public void WriteTo(CompressedHiveWriter bos, byte[] extraHeaderBytes)
    {
        bos.Write((ChunkId)3u);
        bos.WriteString(LabBometaKey);
        bos.Write(new BoundedUInt12(GetMajor()));
        bos.Write(new BoundedUInt12(GetMinor()));
        bos.Write(GetBuild());
        bos.Write(GetFlags());
        bos.Write(new BoundedUInt12((uint)GetWriterVersion().Major));
        bos.Write(new BoundedUInt12((uint)GetWriterVersion().Minor));
        bos.Write((ushort)GetWriterVersion().Build);
        // The extra bytes get a ushort length prefix. A null or empty array writes only a zero
        // length, so a reader can always read the prefix.
        if (extraHeaderBytes != null && extraHeaderBytes.Length > 0)
        {
            bos.Write((ushort)extraHeaderBytes.Length);
            bos.Write(extraHeaderBytes);
        }
        else
        {
            bos.Write((ushort)0);
        }

        GetContentInfo().WriteTo(bos);
        // Flags equal to 1 add a fixed block: the ushort 23, a zero BoundedUInt12, a zero uint and
        // 16 zero bytes.
        if (GetFlags() == 1)
        {
            bos.Write((ushort)23);
            bos.Write(new BoundedUInt12(0u));
            bos.Write(0u);
            bos.Write(new byte[16]);
        }

        bos.Write((ChunkId)4u);
    }


    /// <summary>
    /// WriteFooter seeks to absolute offset 18 and overwrites that position with b before flushing.
    /// It must run after WriteTo has put bytes there.
    /// </summary>
    public void WriteFooter(CompressedHiveWriter bos, ushort b)
    {
        bos.SeekTo(18L);
        bos.Write(new BoundedUInt12(b));
        bos.FlushBuffer();
    }
}
