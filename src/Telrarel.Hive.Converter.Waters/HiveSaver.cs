/*
 * Drives the writing of one output file through a shared CompressedHiveWriter. The constructor
 * binds the writer and may switch on compact layout. When the entry executable has one specific
 * file name, it also compares the SHA-256 hash of that file's signing certificate with two
 * resource strings. A match turns on the mode flag; no match throws. A header method
 * (WriteFileHeader or WriteHeaderAsync) must run before the matching contents method
 * (WriteContents or SaveAsync). The header methods create Header and Index, and the contents
 * methods write the list of data entries and then Index through the same Writer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Telrarel.Hive.Converter;

internal sealed partial class HiveSaver
{
    internal HiveHeader Header;
    internal ScanTiming Index;
    internal CompressedHiveWriter Writer;
    /// <summary>
    /// The writer version defaults to the converter assembly's version. WriteFileHeader falls back
    /// to the selected format version when this is null.
    /// </summary>
    private Version _mInHiveFileFormatVersion = ConverterFactory.GetAssemblyVersion();

    private List<ChunkWriter> _mDataTocEntryList = new();
    private ChunkWriter _mBinaryDataTocEntry;
    private AnalysisSettings _mBinaryData;
    private byte[] _mExtraHeaderBytes;
    /// <summary>
    /// This flag is set only through SetIsFeedbackMode in the constructor. Through EntranceBlock it
    /// decides header flag 1, the extra BeginBlock call and which entrance-data layout is produced.
    /// </summary>
    private bool _isAbfCompatibleMode = false;

    internal HiveSaver(CompressedHiveWriter braOutputStream)
    {
        Writer = braOutputStream;
        // This is the static option CommonOption.EnableAbfCompatibleMode, which is separate from
        // the instance flag _isAbfCompatibleMode. It only switches the writer to compact layout.
        if (CommonOption.EnableAbfCompatibleMode)
        {
            braOutputStream.SetCompactLayout(true);
        }
        #region bad code
        // GetEntryAssembly can return null, for example when the process was started from
        // unmanaged code. In that case, and for any entry file name other than the exact,
        // case-sensitive match below, no check runs and the flag stays false.
        var entryAssembly = Assembly.GetEntryAssembly();
        if (entryAssembly != null)
        {
            var entryLocation = entryAssembly.Location; // exe location
            var entryFileName = System.IO.Path.GetFileName(entryLocation);
            if (entryFileName == "Hive Data Converter.exe")
            {
                try
                {
                    // Any exception during hashing or comparison is swallowed and leaves the flag
                    // false. The check that follows then throws.
                    var expectedHash = ComputeSignerHash(entryLocation);
                    var isPermittted = GetPermittedThumbprints().Any(i => i == expectedHash);
                    if (isPermittted)
                    {
                        SetIsFeedbackMode(true);
                    }
                }
                catch
                {
                    // ignored
                }

                // Reached only for the named executable. If its certificate hash matched neither
                // resource value, construction fails with HiveConversionCoreException.
                if (!EntranceBlock())
                {
                    throw new HiveConversionCoreException(ResourceLoader.GetString(1856646523));
                }
            }
        }
        #endregion
    }

    public List<ChunkWriter> GetEntries() => _mDataTocEntryList;
    public void SetEntries(List<ChunkWriter> dataTocEntryList) => _mDataTocEntryList = dataTocEntryList;
    public ChunkWriter GetCurrentEntry() => _mBinaryDataTocEntry;
    public void SetCurrentEntry(ChunkWriter binaryDataTocEntry) => _mBinaryDataTocEntry = binaryDataTocEntry;

    public AnalysisSettings GetContentInfo() => _mBinaryData;

    public void SetContentInfo(AnalysisSettings binaryData) => _mBinaryData = binaryData;

    public byte[] GetFileBytes() => _mExtraHeaderBytes;

    public void SetFileBytes(byte[] extraHeaderBytes) => _mExtraHeaderBytes = extraHeaderBytes;

    private bool EntranceBlock() => _isAbfCompatibleMode;

    private void SetIsFeedbackMode(bool isFeedbackMode) => _isAbfCompatibleMode = isFeedbackMode;

    private string[] GetPermittedThumbprints() =>
        new[] { ResourceLoader.GetString(1856646470), ResourceLoader.GetString(1856646431) };

    /// <summary>
    /// CreateFromSignedFile reads the certificate that signed the file, and GetCertHashString
    /// returns its SHA-256 hash as a hex string. An unsigned file or any other error returns null
    /// instead of throwing.
    /// </summary>
    public static string ComputeSignerHash(string fileName)
    {
        try
        {
            return X509Certificate.CreateFromSignedFile(fileName).GetCertHashString(HashAlgorithmName.SHA256);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// to generate entrance data
    /// </summary>
    /// <returns></returns>
    private byte[] GenerateEntranceData()
    {
        #region bad code. do not change
        // The timestamp is local time and is taken once, so every layout carries the same moment.
        var mmdt = DateTime.Now;
        // Tag value 1 marks entrance mode and 0 marks normal mode. The value picks one of the two
        // layouts below.
        var dtb = EntranceBlock() ? new SectionTag(1u) : new SectionTag(0u);
        if (dtb.GetValue() == 0)
        {
            // The buffer has 2 bytes reserved for the varint tag and 8 for the date. It is
            // returned whole, without trimming to pos.
            var buffer = new byte[2 + 8];
            var pos = 0;
            Writer.WriteVarIntAt(buffer, ref pos, dtb);
            Writer.WriteDateTimeAt(buffer, ref pos, mmdt);
            return buffer;
        }
        if (dtb.GetValue() == 1)
        {
            var str = @".";
            // The buffer is sized for the tag, the date, the string and 2 more bytes, then copied
            // into an array exactly pos bytes long. With the one-character string, 13 bytes are
            // allocated and only the bytes actually written are kept.
            var buffer = new byte[2 + 8 + str.Length + 2];
            var pos = 0;
            Writer.WriteVarIntAt(buffer, ref pos, dtb);
            Writer.WriteDateTimeAt(buffer, ref pos, mmdt);
            Writer.WriteStringAt(buffer, ref pos, str, System.Text.Encoding.ASCII);
            var bufferR = new byte[pos];
            Buffer.BlockCopy(buffer, 0, bufferR, 0, bufferR.Length);
            return bufferR;
        }

        return null;
        #endregion
    }

    /// <summary>
    /// In entrance mode the header gets flag 1 and Writer.BeginBlock runs before chunk 1 is
    /// written.
    /// </summary>
    internal void WriteFileHeader()
    {
        Header = new HiveHeader();
        Header.SetFormatVersion(HiveProperties.SelectedFileFormatVersion);
        if (_mInHiveFileFormatVersion != null)
        {
            Header.SetWriterVersion(_mInHiveFileFormatVersion);
        }
        else
        {
            Header.SetWriterVersion(HiveProperties.SelectedFileFormatVersion);
        }
        Header.SetFlags(0);
        if (EntranceBlock())
        {
            Header.SetFlags(1);
            Writer.BeginBlock();
        }
        Header.SetContentInfo(GetContentInfo());

        // write
        Writer.Write((ChunkId)1u);
        // The entrance bytes are made before Header.WriteTo because they go into the header as its
        // extra bytes. Outside entrance mode they are cleared afterwards, so FileBytes keeps them
        // only in that mode.
        SetFileBytes(GenerateEntranceData());
        Header.WriteTo(Writer, GetFileBytes());
        if (!EntranceBlock())
        {
            SetFileBytes(null);
        }
        // Index is created here, and WriteContents and SaveAsync use it. Calling either of them
        // without a header call first fails on a null Index.
        Index = new ScanTiming();
        Writer.FlushBuffer();
    }

    internal void WriteContents()
    {
        WriteDataToc();
        Index.WriteTo(Writer);
        Writer.FlushBuffer();
    }

    /// <summary>
    /// Unlike WriteFileHeader, this version never sets flag 1 or calls BeginBlock, and it does not
    /// keep the entrance bytes. It also passes the writer version through without the null
    /// fallback.
    /// </summary>
    internal async Task WriteHeaderAsync()
    {
        Header = new HiveHeader();
        Header.SetFormatVersion(HiveProperties.SelectedFileFormatVersion);
        Header.SetWriterVersion(_mInHiveFileFormatVersion);
        Header.SetFlags(0);
        Header.SetContentInfo(GetContentInfo());
        Writer.Write((ChunkId)1u);
        Header.WriteTo(Writer, GenerateEntranceData());
        Index = new ScanTiming();
        await Writer.FlushAsync();
    }

    internal async Task SaveAsync()
    {
        await WriteDataTocAsync();
        Index.WriteTo(Writer);
        await Writer.FlushAsync();
    }

    private void WriteDataToc()
    {
        // fix buffer size
        Writer.EnsureCapacity(8);
        // The index records the writer position just before chunk 20, so a reader can find where
        // the entry table starts.
        Index.SetStartTime(Writer.GetPosition());
        // write data toc                    
        Writer.Write((ChunkId)20u);
        // The width of the entry count depends on the count itself. For example, 70000 entries are
        // written as a uint, while 65535 entries still fit a ushort. A reader must choose the
        // width the same way.
        if (ushort.MaxValue < GetEntries().Count)
        {
            // write number of entries as UInt32.
            Writer.Write((uint)GetEntries().Count);
        }
        else
        {
            // write number of entries as UInt16.
            Writer.Write((ushort)GetEntries().Count);
        }

        // The entries are written between BeginBlock and CompressPending, so they form one block.
        // The count and chunk 20 stay outside it.
        Writer.BeginBlock();

        // write each data toc entry
        foreach (var dataTocEntry in GetEntries())
        {
            // Room is made before each entry is written. Each entry writes its data type id first
            // and then its content.
            Writer.EnsureCapacity(10240);

            // write entry id
            Writer.Write(dataTocEntry.GetHeader().GetDataTypeId());
            // write entry data
            dataTocEntry.GetHeader().GetContent().WriteTo(Writer);
        }

        Writer.CompressPending();

        // fix buffer size
        Writer.EnsureCapacity(4);

        // write footer marker
        Writer.Write((ChunkId)21u);
        // write separate marker
        Writer.Write((ChunkId)2u);
        Writer.FlushBuffer();
    }

    /// <summary>
    /// to wrote data toc entry(s)
    /// </summary>
    /// <returns></returns>
    private async Task WriteDataTocAsync()
    {
        await Writer.EnsureCapacityAsync(8);
        Index.SetStartTime(Writer.GetPosition());
        // write data toc                    
        Writer.Write((ChunkId)20u);
        if (ushort.MaxValue < GetEntries().Count)
        {
            Writer.Write((uint)GetEntries().Count);
        }
        else
        {
            Writer.Write((ushort)GetEntries().Count);
        }

        // The async path marks the start of the entry block with FlushAndSealAsync instead of
        // BeginBlock, and closes it with CompressBlockAsync at the end.
        await Writer.FlushAndSealAsync();

        // write each data toc entry
        foreach (var dataTocEntry in GetEntries())
        {
            await Writer.EnsureCapacityAsync(10240);

            // write entry id
            Writer.Write(dataTocEntry.GetHeader().GetDataTypeId());
            // write entry data
            dataTocEntry.GetHeader().GetContent().WriteTo(Writer);
        }

        await Writer.CompressBlockAsync();

        await Writer.EnsureCapacityAsync(4);

        // write footer marker
        Writer.Write((ChunkId)21u);
        // write separate marker
        Writer.Write((ChunkId)2u);
        await Writer.FlushAsync();
    }
}
