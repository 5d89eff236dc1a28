/// <summary> バイナリブロックのヘッダー</summary>
internal sealed class BinaryBlockHeader
{
    #region フィールド

    /// <summary> ブロックの開始位置</summary>
    private long _baseOffset;

    /// <summary> サンプル数</summary>
    private long _sampleCount;

    /// <summary> エントリ数</summary>
    private long _entryCount;

    #endregion

    #region メソッド

    internal long GetBaseOffset()
    {
        return _baseOffset;
    }

    internal void SetBaseOffset(long value)
    {
        _baseOffset = value;
    }

    /// <summary>ヘッダーの終了位置</summary>
    internal long GetEndOffset()
    {
        // The header end is the base offset plus a fixed 20, so a block whose base offset is 100
        // has its header end at 120; if the base is not set first, the default 0 yields 20.
        return GetBaseOffset() + 20L;
    }

    internal long GetSampleCount()
    {
        return _sampleCount;
    }

    internal void SetSampleCount(long value)
    {
        _sampleCount = value;
    }

    internal long GetEntryCount()
    {
        return _entryCount;
    }

    internal void SetEntryCount(long value)
    {
        _entryCount = value;
    }

    /// <summary>ヘッダーを書き込む</summary>
    internal void WriteHeader(IBinaryWriter writer)
    {
        // Fields go out as tag, sample count and entry count, in that order; the base offset
        // itself is not written.
        writer.Write(BlockTag.SampleHeader);
        writer.Write(GetSampleCount());
        writer.Write(GetEntryCount());
    }

    #endregion
}
