/*
 * Records where the global jump table sits and its shape: the marker offset, an address, the entry
 * count and the entry size. Read depends on the version already set on the reader. Major 2 reads
 * the marker at the current position. Major 3 with minor 3 or above first moves 20 from the
 * stream's end, and lower minors stay in place. Write and WriteLegacy seek back to the recorded
 * offset and rewrite the marker, count and size, using HiveSymbols or FormatSymbols respectively.
 * The offset must therefore come from Read or SetJumpTableOffset before either Write runs.
 */
using Telrarel.Hive.Internal;

internal sealed class JumpTableInfo
{
    #region private member
    private long _jumpTableOffset;
    private long _jumpTableAddress;
    private long _entryCount;
    private long _entrySize;
    #endregion

    #region Constructors
    public JumpTableInfo()
    {

    }
    #endregion

    #region Accessors

    internal long GetJumpTableOffset()
    {
        return _jumpTableOffset;
    }

    internal void SetJumpTableOffset(long offset)
    {
        _jumpTableOffset = offset;
    }

    internal long GetJumpTableAddress()
    {
        return _jumpTableAddress;
    }

    internal void SetJumpTableAddress(long address)
    {
        _jumpTableAddress = address;
    }

    internal long GetEntryCount()
    {
        return _entryCount;
    }

    internal void SetEntryCount(long count)
    {
        _entryCount = count;
    }

    internal long GetEntrySize()
    {
        return _entrySize;
    }

    internal void SetEntrySize(long size)
    {
        _entrySize = size;
    }

    #endregion

    #region public method

    internal void Read(HiveStreamReader stream)
    {
        if (stream.GetFormatVersion().Major == 2)
        {
            // The major 2 path never sets the address, so it stays at its previous value (0 for a
            // new instance).
            SetJumpTableOffset(stream.GetAbsolutePosition());
            stream.ExpectBlockMarker(FormatSymbols.GlobalJumpTable);
            SetEntryCount(stream.ReadInt64());
            SetEntrySize(stream.ReadInt64());

            return;
        }
        else if (stream.GetFormatVersion().Major == 3)
        {
            //Set to global Jmp table 
            if (stream.GetFormatVersion().Minor >= 3)
            {
                // The address keeps the position before the seek, while the offset below records
                // where the table is actually read.
                SetJumpTableAddress(stream.GetAbsolutePosition());
                stream.Seek(stream.GetLength() - 20L, 64);
            }
            else
            {
                // For example, with the reader at 500, the address is 520 and the offset is 500.
                SetJumpTableAddress(stream.GetAbsolutePosition() + 20L);
            }

            SetJumpTableOffset(stream.GetAbsolutePosition());

            stream.ExpectSymbol(HiveSymbols.GlobalJumpTable);

            SetEntryCount(stream.ReadInt64());
            SetEntrySize(stream.ReadInt64());
        }
    }

    internal void Write(HiveWriter writer)
    {
        writer.SeekTo(GetJumpTableOffset());
        writer.WriteSymbol(HiveSymbols.GlobalJumpTable);
        writer.WriteInt64(GetEntryCount());
        writer.WriteInt64(GetEntrySize());
    }

    internal void WriteLegacy(HiveWriter writer)
    {
        writer.SeekTo(GetJumpTableOffset());
        writer.WriteBlockMarker(FormatSymbols.GlobalJumpTable);
        writer.WriteInt64(GetEntryCount());
        writer.WriteInt64(GetEntrySize());
    }

    #endregion

}
