/*
 * Reads and writes the header at the start of a Hive stream. Read takes four prefix bytes and a
 * signature string, then picks one of two layouts. The ABF layout holds markers, a version no
 * newer than 2.6 and optional flags. The Hive layout holds symbols, a version checked against
 * CurrentVersion, flags, and version-gated fields: a software version, a length-prefixed byte
 * block and ConversionSettings. When flag bit 0 is set, it also holds an MD5 comparison over
 * another region of the stream. Read hands the parsed format version to the reader before reading
 * further fields. Write emits only the Hive layout and uses the same 3.2 version test as Read.
 */
using System;

using Telrarel.Hive.Internal;

/// <summary>
/// Hive binary file header.
/// </summary>
internal sealed class HiveFileHeader
{
    #region Fields

    /// <summary>
    /// Bit 0 asks Read for the check block after the settings; Read verifies the hash only when the
    /// whole value equals 1.
    /// </summary>
    private ushort _flags;
    /// <summary>
    /// Length of the byte block that Read loads after the flags, which feeds the hash input.
    /// </summary>
    private ushort _dataLength;
    private byte[] _payload;
    private Version _formatVersion;
    private Version _softwareVersion;
    private ConversionSettings _description;
    /// <summary>
    /// Set to true only after every stored hash byte has matched in Read; nothing here resets it.
    /// </summary>
    private bool _isDecrypted;

    // File signatures
    private static readonly string PrefixHive = StringDecoder.Lookup(-1765058652);
    private static readonly string PrefixAbfAsVdp = StringDecoder.Lookup(-1765058670);

    /// <summary>
    /// The newest format version accepted for files with the ABF signature.
    /// </summary>
    private static readonly Version VERSION_SUPPORTED = new Version(2, 6);

    /// <summary>
    /// The current binary file format version number corresponding to this Converter library.
    /// </summary>
    internal static readonly Version CurrentVersion = VersionChecker.GetRequiredVersion();

    #endregion

    #region Constructors

    public HiveFileHeader()
    {

    }

    #endregion

    #region Accessors

    internal ushort GetMajorVersion()
    {
        return (ushort)GetFormatVersion().Major;
    }

    internal ushort GetMinorVersion()
    {
        return (ushort)GetFormatVersion().Minor;
    }

    /// <summary>
    /// Version.Build is -1 for a two-part Version, so new Version(3, 3) gives (ushort)-1 = 65535
    /// here. Versions built by Read always carry a build. All three getters throw if no format
    /// version has been set.
    /// </summary>
    internal ushort GetBuildVersion()
    {
        return (ushort)GetFormatVersion().Build;
    }

    internal ushort GetFlags()
    {
        return _flags;
    }

    internal void SetFlags(ushort flags)
    {
        _flags = flags;
    }

    internal ushort GetDataLength()
    {
        return _dataLength;
    }

    internal void SetDataLength(ushort dataLength)
    {
        _dataLength = dataLength;
    }

    internal byte[] GetPayload()
    {
        return _payload;
    }

    internal void SetPayload(byte[] payload)
    {
        _payload = payload;
    }

    internal Version GetFormatVersion()
    {
        return _formatVersion;
    }

    internal void SetFormatVersion(Version version)
    {
        _formatVersion = version;
    }

    internal Version GetSoftwareVersion()
    {
        return _softwareVersion;
    }

    internal void SetSoftwareVersion(Version version)
    {
        _softwareVersion = version;
    }

    /// <summary>
    /// Extended header
    /// </summary>
    internal ConversionSettings GetDescription()
    {
        return _description;
    }

    internal void SetDescription(ConversionSettings description)
    {
        _description = description;
    }

    /// <summary>
    /// If true, then the encrypted area of the current file has been verified
    /// </summary>
    internal bool GetIsDecrypted()
    {
        return _isDecrypted;
    }

    internal void SetIsDecrypted(bool isDecrypted)
    {
        _isDecrypted = isDecrypted;
    }

    #endregion

    #region Methods

    public void Read(HiveStreamReader stream)
    {
        // Check signature and version number
        byte[] prefix = stream.ReadBytes(4, true);

        // The prefix bytes are decoded only after this string has picked the layout: as two
        // FormatSymbols for ABF, or as two HiveSymbols for Hive.
        string prefixStr = stream.ReadString();
        if (prefixStr == PrefixAbfAsVdp)
        {
            // One cursor is shared by both TryRead calls, so the second marker is decoded from
            // where the first ended in the prefix.
            int position = 0;

            FormatSymbols hsStartOfAbfAsVDP;
            bool hr = stream.TryReadBlockMarker(prefix, ref position, out hsStartOfAbfAsVDP);
            FormatSymbols hsBeginOfAbfDescriptor;
            bool hr2 = stream.TryReadBlockMarker(prefix, ref position, out hsBeginOfAbfDescriptor);
            if (!hr || !hr2 ||
                hsStartOfAbfAsVDP != FormatSymbols.StartOfAbfAsVDP ||
                hsBeginOfAbfDescriptor != FormatSymbols.BeginOfAbfDescriptor)
            {
                throw new Telrarel.Hive.Exceptions.HiveException(StringDecoder.Lookup(-1765058687));
            }

            // Each ReadFixedUInt result is cast to ushort, so values above 65535 keep only their
            // low 16 bits.
            ushort hMajor = (ushort)stream.ReadFixedUInt();
            ushort hMinor = (ushort)stream.ReadFixedUInt();
            ushort build = stream.ReadUInt16();

            SetFormatVersion(new Version(hMajor, hMinor, build));

            stream.SetFormatVersion(GetFormatVersion());

            // Only major and minor are compared, and the build is ignored. For example, 2.6.9 and
            // 2.5 pass, while 2.7 and 3.0 throw.
            if (GetFormatVersion().Major > VERSION_SUPPORTED.Major ||
                GetFormatVersion().Major == VERSION_SUPPORTED.Major && GetFormatVersion().Minor > VERSION_SUPPORTED.Minor)
            {
                throw new Telrarel.Hive.Exceptions.HiveVersionException(string.Format(StringDecoder.Lookup(-1765060521), GetFormatVersion()));
            }

            // After the version comes either AbfFormatOptions1 plus a UInt16 of flags and then the
            // end marker, or the end marker directly, in which case flags stay 0. Any other marker
            // throws.
            FormatSymbols symbol = stream.ReadBlockMarker();

            if (symbol == FormatSymbols.AbfFormatOptions1)
            {
                SetFlags(stream.ReadUInt16());
                stream.ExpectBlockMarker(FormatSymbols.EndOfAbfDescriptor);
                // The ABF layout returns here or falls out of the if, without setting the software
                // version, data length or description.
                return;
            }
            if (symbol != FormatSymbols.EndOfAbfDescriptor)
            {
                throw new Telrarel.Hive.Exceptions.HiveException(StringDecoder.Lookup(-1765060561));
            }
        }
        else if (prefixStr == PrefixHive)
        {
            int position = 0;

            HiveSymbols hsStartOfHive;
            bool hr = stream.TryReadSymbols(prefix, ref position, out hsStartOfHive);
            HiveSymbols hsBeginOfHiveDescription;
            bool hr2 = stream.TryReadSymbols(prefix, ref position, out hsBeginOfHiveDescription);

            if (!hr || !hr2 || hsStartOfHive != HiveSymbols.StartOfHive || hsBeginOfHiveDescription != HiveSymbols.BeginOfHiveDescription)
            {
                throw new Telrarel.Hive.Exceptions.HiveException(StringDecoder.Lookup(-1765060604));
            }

            ushort hMajor = (ushort)stream.ReadFixedUInt();
            ushort hMinor = (ushort)stream.ReadFixedUInt();
            ushort build = stream.ReadUInt16();

            SetFormatVersion(new Version(hMajor, hMinor, build));
            stream.SetFormatVersion(GetFormatVersion());

            // The file is rejected before its flags are read when its major/minor is newer than
            // the library's CurrentVersion.
            if (VersionChecker.IsNewerMajorMinor(GetFormatVersion(), CurrentVersion))
            {
                throw new Telrarel.Hive.Exceptions.HiveVersionException(string.Format(StringDecoder.Lookup(-1765060521), GetFormatVersion()));
            }

            SetFlags(stream.ReadUInt16());

            // Without the extra version fields, the software version is the format version, so
            // GetSoftwareVersion is never null after the Hive layout is read.
            if (VersionChecker.IsNewerMajorMinor(GetFormatVersion(), new Version(3, 2)))
            {
                uint hMajor2 = stream.ReadFixedUInt();
                uint hMinor2 = stream.ReadFixedUInt();
                ushort build2 = stream.ReadUInt16();
                SetSoftwareVersion(new Version((int)hMajor2, (int)hMinor2, build2));
            }
            else
            {
                SetSoftwareVersion(GetFormatVersion());
            }

            // Extended part of the file header
            byte[] myPassPhrase = null;

            // Any read failure here is swallowed and leaves myPassPhrase null. That matters only
            // if flag bit 0 is set, because the null then leads to the throw below.
            if (VersionChecker.IsNewerMajorMinor(GetFormatVersion(), new Version(3, 0)))
            {
                try
                {
                    SetDataLength(stream.ReadUInt16());
                    myPassPhrase = stream.ReadBytes(GetDataLength(), true);
                }
                catch
                {

                }
            }

            // The settings come after the byte block, and Write emits them in that same order.
            if (VersionChecker.IsNewerMajorMinor(GetFormatVersion(), new Version(3, 2)))
            {
                SetDescription(new ConversionSettings());
                GetDescription().ReadFrom(stream);
            }

            // The flag indicates whether the following area is encrypted.
            if ((GetFlags() & 0x0001) == 0x0001)
            {
                if (myPassPhrase != null)
                {
                    try
                    {
                        // skipLength is always read, but it is used only when flags has bit 0 plus
                        // other bits set.
                        ushort skipLength = stream.ReadUInt16();
                        // This is exact equality. Flags 1 verifies the hash, while flags 3 (bit 0
                        // plus bit 1) skips skipLength bytes without checking and leaves
                        // IsDecrypted false.
                        if (GetFlags() == 1)
                        {
                            uint hiveLength = stream.ReadFixedUInt();
                            int compLength = (int)stream.ReadUInt32();
                            byte[] md5Origin = stream.ReadBytes(16, true);
                            // The position is saved before moving to the region described by
                            // hiveLength and compLength, so parsing can return to just after the
                            // stored hash.
                            long returnPosition = stream.GetAbsolutePosition();
                            stream.Seek(hiveLength, compLength);
                            byte[] inputData = stream.ReadBytes(compLength, true);
                            // The hash input is the header byte block followed by the region
                            // bytes. For example, an 8-byte block and 100 region bytes give a
                            // 108-byte buffer.
                            byte[] md5Input = new byte[compLength + myPassPhrase.Length];
                            Buffer.BlockCopy(myPassPhrase, 0, md5Input, 0, myPassPhrase.Length);
                            Buffer.BlockCopy(inputData, 0, md5Input, myPassPhrase.Length, compLength);
                            byte[] md5 = System.Security.Cryptography.MD5.Create().ComputeHash(md5Input);
                            // The sum wraps modulo 256. For format 3.3.5 it is 10+3+3+5 = 21, so
                            // each stored byte must equal the computed MD5 byte plus 21, wrapped
                            // to a byte.
                            byte zero = (byte)(10 + GetMajorVersion() + GetMinorVersion() + GetBuildVersion());
                            for (int i = 0; i < md5.Length; i++)
                            {
                                if ((byte)(md5[i] + zero) != md5Origin[i])
                                {
                                    // Caught by the catch below and turned into the same
                                    // HiveException as a read error.
                                    throw new Exception();
                                }
                            }
                            // Returning to the saved position lets the EndOfHiveDescription check
                            // read from just after the stored hash.
                            stream.Seek(returnPosition, 0);
                            SetIsDecrypted(true);
                        }
                        else
                        {
                            stream.SkipBytes(skipLength);
                        }
                    }
                    catch
                    {
                        // Read failures, seek failures and a hash mismatch all surface as this
                        // single exception type.
                        throw new Telrarel.Hive.Exceptions.HiveException(StringDecoder.Lookup(-1765060382));
                    }
                }
                else
                {
                    throw new Telrarel.Hive.Exceptions.HiveException(StringDecoder.Lookup(-1765060382));
                }
            }

            // The verify path, the skip path and the unflagged path must all end on this symbol.
            stream.ExpectSymbol(HiveSymbols.EndOfHiveDescription);
            return;
        }
        else
        {
            throw new Telrarel.Hive.Exceptions.HiveException(StringDecoder.Lookup(-1765060604));
        }
    }

    public void Write(HiveWriter stream, byte[] password)
    {
        // Write does not call SetFormatVersion, so the format version must be set before it runs,
        // or the version getters throw.
        stream.WriteSymbol(HiveSymbols.BeginOfHiveDescription);

        stream.WriteString(PrefixHive);
        stream.WriteValueTag(new BoundedUInt12(GetMajorVersion()));
        stream.WriteValueTag(new BoundedUInt12(GetMinorVersion()));
        stream.WriteUInt16(GetBuildVersion());

        // Field order matches Read: major, minor, build, flags, then the version-gated fields.
        stream.WriteUInt16(GetFlags());

        // Read expects the software version and the conversion settings from format 3.3 on.
        bool withSettings = VersionChecker.IsNewerMajorMinor(GetFormatVersion(), new Version(3, 2));
        if (withSettings)
        {
            // A null software version falls back to the format version. Math.Max turns a missing
            // build (-1) into 0 instead of 65535.
            Version software = GetSoftwareVersion() ?? GetFormatVersion();
            stream.WriteValueTag(new BoundedUInt12((ushort)software.Major));
            stream.WriteValueTag(new BoundedUInt12((ushort)software.Minor));
            stream.WriteUInt16((ushort)Math.Max(0, software.Build));
        }

        //Hive v3.x
        if (password != null && password.Length != 0)
        {
            // A UInt16 length followed by the raw bytes, the block Read loads into its local array
            // for the hash input.
            stream.WriteUInt16((ushort)password.Length);
            stream.WriteRawBytes(password);
        }
        else
        {
            stream.WriteUInt16((ushort)0);
        }

        if (withSettings)
        {
            (GetDescription() ?? new ConversionSettings()).WriteTo(stream);
        }

        stream.WriteSymbol(HiveSymbols.EndOfHiveDescription);
    }

    /// <summary>
    /// Moves the writer to position 18, overwrites the value there with hflags as a value tag, and
    /// flushes the buffer.
    /// </summary>
    public void WriteEndMarker(HiveWriter writer, ushort hflags)
    {
        writer.SeekTo(18L);
        writer.WriteValueTag(new BoundedUInt12(hflags));
        writer.FlushBuffer();
    }

    #endregion
}
