/*
 * Parses a file's header description from a DataReader in one of two layouts, chosen by the
 * signature string that follows four leading tag bytes. The legacy layout uses block markers and
 * accepts versions up to 2.6. The current layout uses data-kind tags and can carry a converter
 * version, a length-prefixed secondary block, extended conversion options and an optional hash
 * check. ReadHeader passes the parsed format version to the reader as soon as it is known, so
 * later reads can branch on it. WriteHeader emits the current layout, and WriteFlags overwrites
 * one value in place in an existing file.
 */
using Telrarel.Hive.Exceptions;
using System;
using System.Security.Cryptography;

internal sealed class FileHeader
{
    private ushort flags;
    
    private ushort secondaryLength;

    private byte[] headerBlock;

    private System.Version? formatVersion;
    
    private System.Version? converterVersion;

    private QuanConversionOptions? extendedHeader;

    private bool isChecksumValid;

    private static readonly string HiveSignature = StringTable.Lookup(-591045668);
    private static readonly string LegacySignature = StringTable.Lookup(-591045682);
    /// <summary>
    /// Legacy headers are compared against this by major and minor only, so any build number of 2.6
    /// is accepted.
    /// </summary>
    private static readonly System.Version LastLegacyVersion = new System.Version(2, 6);
    /// <summary>
    /// In the current layout, ReadHeader throws HiveVersionException for a version that
    /// VersionHelper.IsNewerVersion reports as newer than this one.
    /// </summary>
    internal static readonly System.Version FirstUnsupportedVersion = VersionHelper.GetMinimumVersion();

    /// <summary>
    /// These three accessors dereference the format version, so they throw NullReferenceException
    /// until ReadHeader or SetFormatVersion has stored one. Both header layouts build a three-part
    /// version, so Build is defined after a read.
    /// </summary>
    internal ushort GetMajorVersion()
    {
        return (ushort)GetFormatVersion().Major;
    }

    internal ushort GetMinorVersion()
    {
        return (ushort)GetFormatVersion().Minor;
    }

    internal ushort GetBuildNumber()
    {
        return (ushort)GetFormatVersion().Build;
    }

    internal ushort GetFlags()
    {
        return flags;
    }

    internal void SetFlags(ushort value)
    {
        flags = value;
    }

    internal ushort GetSecondaryLength()
    {
        return secondaryLength;
    }

    internal void SetSecondaryLength(ushort value)
    {
        secondaryLength = value;
    }

    internal byte[] GetHeaderBlock()
    {
        return headerBlock;
    }

    internal void SetHeaderBlock(byte[] value)
    {
        headerBlock = value;
    }

    internal System.Version? GetFormatVersion()
    {
        return formatVersion;
    }

    internal void SetFormatVersion(System.Version? value)
    {
        formatVersion = value;
    }

    internal System.Version? GetConverterVersion()
    {
        return converterVersion;
    }

    internal void SetConverterVersion(System.Version? value)
    {
        converterVersion = value;
    }

    internal QuanConversionOptions? GetExtendedHeader()
    {
        return extendedHeader;
    }

    private void SetExtendedHeader(QuanConversionOptions? value)
    {
        extendedHeader = value;
    }

    internal bool GetIsChecksumValid()
    {
        return isChecksumValid;
    }

    internal void SetIsChecksumValid(bool value)
    {
        isChecksumValid = value;
    }

    /// <summary>A file whose checksum verified is read-only for annotations.</summary>
    internal bool IsReadOnly() => GetIsChecksumValid();

    public void ReadHeader(DataReader reader)
    {
        // The first four bytes are held back and decoded only after the signature, because the
        // signature decides whether they hold block markers or data-kind tags.
        byte[] leadingBytes = reader.ReadBytes(4, true);
        string signature = reader.ReadString();
        if (signature == LegacySignature)
        {
            int position = 0;
            bool hasStartMarker = reader.TryReadMarker(leadingBytes, ref position, out BlockMarker startMarker);
            bool hasBeginMarker = reader.TryReadMarker(leadingBytes, ref position, out BlockMarker beginMarker);
            // A legacy header must open with exactly the start marker followed by the
            // descriptor-begin marker; any other pair, or a failed decode, throws.
            if (!hasStartMarker || !hasBeginMarker || startMarker != BlockMarker.StartOfAbfAsVDP || beginMarker != BlockMarker.BeginOfAbfDescriptor)
            {
                throw new HiveException(StringTable.Lookup(-591045697));
            }
            // Major and minor are stored as medium unsigned integers and narrowed to ushort; the
            // build is a plain ushort.
            ushort legacyMajor = (ushort)reader.ReadMediumUInt();
            ushort legacyMinor = (ushort)reader.ReadMediumUInt();
            ushort legacyBuild = reader.ReadUInt16();
            SetFormatVersion(new System.Version(legacyMajor, legacyMinor, legacyBuild));
            // The reader receives the version before anything else is read, because its later
            // decoding depends on the version.
            reader.SetFormatVersion(GetFormatVersion());
            // The check passes 1.9 and 2.6.5 but rejects 2.7 and 3.0, because a higher major wins
            // and minor is compared only when the majors are equal.
            if (GetFormatVersion().Major > LastLegacyVersion.Major || (GetFormatVersion().Major == LastLegacyVersion.Major && GetFormatVersion().Minor > LastLegacyVersion.Minor))
            {
                throw new HiveVersionException($"{StringTable.Lookup(-591045743)}{GetFormatVersion()}{StringTable.Lookup(-591046539)}");
            }
            // A legacy header may hold one options block carrying the flags before its end marker;
            // without that block the flags stay 0.
            BlockMarker marker = reader.ReadMarker();
            if (marker == BlockMarker.AbfFormatOptions1)
            {
                SetFlags(reader.ReadUInt16());
                reader.ExpectMarker(BlockMarker.EndOfAbfDescriptor);
                return;
            }
            if (marker != BlockMarker.EndOfAbfDescriptor)
            {
                throw new HiveException(StringTable.Lookup(-591045945));
            }
            return;
        }
        if (signature != HiveSignature)
        {
            throw new HiveException(StringTable.Lookup(-591046571));
        }
        int offset = 0;
        // The same four leading bytes are decoded again here, this time as data-kind tags, and
        // they must be the hive-start tag followed by the description-begin tag.
        bool hasStartKind = reader.TryReadDataKind(leadingBytes, ref offset, out HiveBlockKind startKind);
        bool hasBeginKind = reader.TryReadDataKind(leadingBytes, ref offset, out HiveBlockKind beginKind);
        if (!hasStartKind || !hasBeginKind || startKind != HiveBlockKind.StartOfHive || beginKind != HiveBlockKind.BeginOfHiveDescription)
        {
            throw new HiveException(StringTable.Lookup(-591046571));
        }
        ushort major = (ushort)reader.ReadMediumUInt();
        ushort minor = (ushort)reader.ReadMediumUInt();
        ushort build = reader.ReadUInt16();
        SetFormatVersion(new System.Version(major, minor, build));
        reader.SetFormatVersion(GetFormatVersion());
        if (VersionHelper.IsNewerVersion(GetFormatVersion(), FirstUnsupportedVersion))
        {
            throw new HiveVersionException($"{StringTable.Lookup(-591045743)}{GetFormatVersion()}{StringTable.Lookup(-591046539)}");
        }
        // The current layout always stores flags directly after the version.
        SetFlags(reader.ReadUInt16());
        // Only versions that VersionHelper reports as newer than 3.2 carry a separate converter
        // version; older files report their own format version as the converter version.
        if (VersionHelper.IsNewerVersion(GetFormatVersion(), new System.Version(3, 2)))
        {
            uint converterMajor = reader.ReadMediumUInt();
            uint converterMinor = reader.ReadMediumUInt();
            ushort converterBuild = reader.ReadUInt16();
            SetConverterVersion(new System.Version((int)converterMajor, (int)converterMinor, converterBuild));
        }
        else
        {
            SetConverterVersion(GetFormatVersion());
        }
        // The secondary block is read only for versions newer than 3.0. If reading the length or
        // the bytes throws, the exception is discarded and the block stays null, which matters
        // only when flag bit 0 later requires it.
        byte[]? secondaryBlock = null;
        if (VersionHelper.IsNewerVersion(GetFormatVersion(), new System.Version(3, 0)))
        {
            try
            {
                SetSecondaryLength(reader.ReadUInt16());
                secondaryBlock = reader.ReadBytes(GetSecondaryLength(), true);
            }
            catch
            {
            }
        }
        if (VersionHelper.IsNewerVersion(GetFormatVersion(), new System.Version(3, 2)))
        {
            // The extended header reads its own fields from the reader's current position.
            SetExtendedHeader(new QuanConversionOptions());
            GetExtendedHeader()!.ReadConversionOption(reader);
        }
        // Flag bit 0 marks a hash block, and that block cannot be checked without the secondary
        // block, so the read throws here if the secondary block is missing.
        if ((GetFlags() & 1) == 1)
        {
            if (secondaryBlock == null)
            {
                throw new HiveException(StringTable.Lookup(-591046601));
            }
            try
            {
                // The block length is used only to skip the block. When the flags equal exactly 1,
                // the block's fields are parsed instead: data offset, data length and a 16-byte
                // stored hash.
                ushort blockLength = reader.ReadUInt16();
                if (GetFlags() == 1)
                {
                    uint dataOffset = reader.ReadMediumUInt();
                    int dataLength = (int)reader.ReadUInt32();
                    byte[] storedHash = reader.ReadBytes(16, true);
                    // The current position is saved so the header can be read on from the same
                    // place after the data region elsewhere in the file has been read.
                    long returnPosition = reader.GetAbsolutePosition();
                    reader.Seek(dataOffset, dataLength);
                    byte[] data = reader.ReadBytes(dataLength, true);
                    // The MD5 input is the secondary block followed by the data region; a 4-byte
                    // block and 100 data bytes give a 104-byte buffer.
                    byte[] combined = new byte[dataLength + secondaryBlock.Length];
                    Buffer.BlockCopy(secondaryBlock, 0, combined, 0, secondaryBlock.Length);
                    Buffer.BlockCopy(data, 0, combined, secondaryBlock.Length, dataLength);
                    byte[] hash = MD5.Create().ComputeHash(combined);
                    // Each stored byte must equal the computed byte plus this shift, modulo 256.
                    // For version 3.3.0 the shift is 10+3+3+0 = 16, so a computed 0xF5 must be
                    // stored as 0x05.
                    byte hashShift = (byte)(10 + GetMajorVersion() + GetMinorVersion() + GetBuildNumber());
                    for (int i = 0; i < hash.Length; i++)
                    {
                        if ((byte)(hash[i] + hashShift) != storedHash[i])
                        {
                            // This exception is caught just below and turned into the same
                            // HiveException as any seek or read failure in this block.
                            throw new Exception();
                        }
                    }
                    reader.Seek(returnPosition, 0);
                    // A verified hash makes the header report a valid checksum, and HiveFile then
                    // refuses to read or change annotations.
                    SetIsChecksumValid(true);
                }
                else
                {
                    // When other flag bits are set beside bit 0, the block is skipped without a
                    // check and the checksum stays invalid.
                    reader.SkipBytes(blockLength);
                }
            }
            catch
            {
                throw new HiveException(StringTable.Lookup(-591046601));
            }
        }
        reader.ExpectDataKind(HiveBlockKind.EndOfHiveDescription);
    }

    /// <summary>
    /// Writes the version, flags and block in the current layout. A null or empty block is written
    /// as a zero length with no bytes after it.
    /// </summary>
    public void WriteHeader(AnnotationWriter writer, byte[]? block)
    {
        writer.Write(HiveBlockKind.BeginOfHiveDescription);
        writer.Write(HiveSignature);
        writer.Write(new UInt12(GetMajorVersion()));
        writer.Write(new UInt12(GetMinorVersion()));
        writer.Write(GetBuildNumber());
        writer.Write(GetFlags());
        if (block?.Length > 0)
        {
            writer.Write((ushort)block!.Length);
            writer.Write(block);
        }
        else
        {
            writer.Write((ushort)0);
        }
        writer.Write(HiveBlockKind.EndOfHiveDescription);
    }

    public void WriteFlags(AnnotationWriter writer, ushort value)
    {
        // The offset is absolute, so this call relies on the flag field sitting 18 bytes from the
        // start of the stream. The value is written with UInt12 encoding, and Flush pushes the
        // change to the stream straight away.
        writer.Seek(18L);
        writer.Write(new UInt12(value));
        writer.Flush();
    }
}
