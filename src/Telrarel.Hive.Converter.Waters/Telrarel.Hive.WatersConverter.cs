/*
 * Supports writing one converted data file into a compressed hive output. AnalysisSession builds a
 * CompressedHiveWriter and a HiveSaver over that same writer, and carries per-conversion state
 * until it is disposed. ProgressTracker turns weighted counts of finished items, and positions
 * within the current span, into progress values that are capped and never move backward, checking
 * for cancellation first. ChunkWriter writes series payloads and records each one's stream
 * position, then writes tables of those positions as offsets relative to a chunk start, so data
 * writes must come before the index and group writes. MetadataCodec writes optional fields as a
 * SectionTag (0 to 55) followed by the value, and joins or splits key/value text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Telrarel.ALROLIA.Common;

/// <summary>
/// Holds the writer, index and working values for one conversion; the getters and setters add no
/// checks, so every field keeps whatever was last assigned.
/// </summary>
internal sealed class AnalysisSession : IDisposable
{
    private string _filePath;
    private string _sourceText;
    private ProgressTracker _progress;
    private int _entryCount;
    private int _depth;
    private int _flags;
    private bool _isReady;
    private HiveSaver _index;
    private CompressedHiveWriter _writer;
    private float[] _samples;
    private bool _isComplete;
    /// <summary>
    /// Starts as an empty dictionary, so GetMapping is non-null unless SetMapping is given null.
    /// </summary>
    private Dictionary<int, int> _mapping = new Dictionary<int, int>();

    /// <summary>
    /// The output path goes through AddLongPathPrefix before the writer opens it, but the
    /// unconverted outputPath is what is kept as the source text.
    /// </summary>
    public AnalysisSession(string filePath, string outputPath)
    {
        var convertedOutputPath = LongPathHelper.AddLongPathPrefix(outputPath);
        SetWriter(new CompressedHiveWriter(convertedOutputPath));
        // The HiveSaver is built on the writer that was just set, so SetWriter must run first;
        // both objects then write to the same output.
        SetIndex(new HiveSaver(GetWriter()));
        SetFilePath(Path.GetFullPath(filePath));
        SetSourceText(outputPath);
    }

    public AnalysisSession(string filePath, Stream outputStream)
    {
        SetWriter(new CompressedHiveWriter(outputStream));
        SetIndex(new HiveSaver(GetWriter()));
        SetFilePath(Path.GetFullPath(filePath));
        // With a caller-supplied stream there is no output path, so the source text is the empty
        // string.
        SetSourceText(string.Empty);
    }

    public string GetFilePath() { return _filePath; }

    public void SetFilePath(string value) { _filePath = value; }

    public string GetSourceText() { return _sourceText; }

    public void SetSourceText(string value) { _sourceText = value; }

    public ProgressTracker GetProgress() { return _progress; }

    public void SetProgress(ProgressTracker value) { _progress = value; }

    public int GetEntryCount() { return _entryCount; }

    public void SetEntryCount(int value) { _entryCount = value; }

    public int GetDepth() { return _depth; }

    public void SetDepth(int value) { _depth = value; }

    public Dictionary<int, int> GetMapping() { return _mapping; }

    public void SetMapping(Dictionary<int, int> value) { _mapping = value; }

    public int GetFlags() { return _flags; }

    public void SetFlags(int value) { _flags = value; }

    public bool GetIsReady() { return _isReady; }

    public void SetIsReady(bool value) { _isReady = value; }

    public HiveSaver GetIndex() { return _index; }

    public void SetIndex(HiveSaver value) { _index = value; }

    public CompressedHiveWriter GetWriter() { return _writer; }

    public void SetWriter(CompressedHiveWriter value) { _writer = value; }

    public float[] GetSamples() { return _samples; }

    public void SetSamples(float[] value) { _samples = value; }

    public bool GetIsComplete() { return _isComplete; }

    public void SetIsComplete(bool value) { _isComplete = value; }

    /// <summary>
    /// Disposes only the writer; nothing else held here is released.
    /// </summary>
    public void Dispose()
    {
        GetWriter().Dispose();
    }
}

/// <summary>
/// Converts between ordinary full paths and prefixed long-path forms; the prefixes come from
/// resource strings, and the character counts removed below are tied to those strings.
/// </summary>
internal static class LongPathHelper
{
    public static string StripLongPathPrefix(string path)
    {
        // Null, empty or whitespace-only input is returned unchanged, before Path.GetFullPath
        // could reject it.
        if (string.IsNullOrWhiteSpace(path))
        {
            return path;
        }
        path = Path.GetFullPath(path);
        // When the path starts with the first resource prefix, its first eight characters are
        // replaced with a different resource string.
        if (path.StartsWith(ResourceLoader.GetString(1856646888), StringComparison.OrdinalIgnoreCase))
        {
            return ResourceLoader.GetString(1856646905) + path.Substring(8);
        }
        // For the second prefix, the first four characters are dropped, but only if what remains
        // is a drive-rooted path; otherwise the prefixed path is kept.
        if (path.StartsWith(ResourceLoader.GetString(1856646896), StringComparison.OrdinalIgnoreCase))
        {
            string stripped = path.Substring(4);
            if (IsDriveRootedPath(stripped))
            {
                return stripped;
            }
            return path;
        }
        return path;
    }

    /// <summary>
    /// Adds a long-path prefix only when the full path is at least 260 characters (the classic
    /// Windows MAX_PATH); shorter paths come back as plain full paths.
    /// </summary>
    public static string AddLongPathPrefix(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return path;
        }
        path = Path.GetFullPath(path);
        if (path.Length < 260)
        {
            return path;
        }
        // Paths that already begin with any of these three resource prefixes are returned
        // untouched, so calling this twice does not stack prefixes.
        if (path.StartsWith(ResourceLoader.GetString(1856646896), StringComparison.OrdinalIgnoreCase)
            || path.StartsWith(ResourceLoader.GetString(1856646861), StringComparison.OrdinalIgnoreCase)
            || path.StartsWith(ResourceLoader.GetString(1856646874), StringComparison.OrdinalIgnoreCase))
        {
            return path;
        }
        // This check is case-sensitive (Ordinal), unlike the others; a match has its first two
        // characters replaced by another prefix.
        if (path.StartsWith(ResourceLoader.GetString(1856646905), StringComparison.Ordinal))
        {
            return ResourceLoader.GetString(1856646888) + path.Substring(2);
        }
        // A drive-rooted path gets the prefix prepended; anything that matches no case, such as a
        // relative form GetFullPath could not root, is returned as is.
        if (IsDriveRootedPath(path))
        {
            return ResourceLoader.GetString(1856646896) + path;
        }
        return path;
    }

    /// <summary>
    /// True only for a letter, a colon, then either slash: "C:\data" passes, while "C:data" fails
    /// because its third character is 'a'.
    /// </summary>
    private static bool IsDriveRootedPath(string path)
    {
        return path.Length >= 3 && char.IsLetter(path[0]) && path[1] == ':' && (path[2] == '\\' || path[2] == '/');
    }
}

/// <summary>
/// Turns counts of finished items of four analysis types into a progress value between 0 and the
/// numerator, and passes it to an optional callback.
/// </summary>
internal sealed class ProgressTracker
{
    private int _hitsOne;
    private int _hitsTwo;
    private int _hitsFour;
    private int _hitsEight;
    private Action<float> _action;
    private int _totalOne;
    private int _totalTwo;
    private int _totalFour;
    private int _totalEight;
    private int _reportedStep;
    private CancellationToken _cancellationToken;
    private float _lastProgress;
    private bool _hasBaseProgress;
    private float _baseProgress;
    /// <summary>
    /// Per-type weights: each finished Qual item counts 10000, each DAD item 100, and Quan and
    /// Analog items 1 each. The matching totals must be set before hits are recorded, because they
    /// form the divisor.
    /// </summary>
    private int _weightOne = 10000;
    private int _weightTwo = 1;
    private int _weightFour = 100;
    private int _weightEight = 1;
    /// <summary>
    /// With denominator 1 and numerator 100, GetFraction is 100, so a fully weighted run reports
    /// 100.
    /// </summary>
    private int _denominator = 1;
    private int _numerator = 100;

    public ProgressTracker()
    {
    }

    public ProgressTracker(Action<float> action, CancellationToken cancellationToken)
    {
        SetProgressCallback(action);
        SetCancelToken(cancellationToken);
    }

    public Action<float> GetProgressCallback() { return _action; }

    public void SetProgressCallback(Action<float> value) { _action = value; }

    public int GetDenominator() { return _denominator; }

    public void SetDenominator(int value) { _denominator = value; }

    public int ComputeWeightedHits()
    {
        return _hitsOne * _weightOne + _hitsTwo * _weightTwo + _hitsFour * _weightFour + _hitsEight * _weightEight;
    }

    public float ComputeWeightedTotal()
    {
        return GetTotalOne() * _weightOne + GetTotalTwo() * _weightTwo + GetTotalFour() * _weightFour + GetTotalEight() * _weightEight;
    }

    public int GetTotalOne() { return _totalOne; }

    public void SetTotalOne(int value) { _totalOne = value; }

    public int GetTotalTwo() { return _totalTwo; }

    public void SetTotalTwo(int value) { _totalTwo = value; }

    public int GetTotalFour() { return _totalFour; }

    public void SetTotalFour(int value) { _totalFour = value; }

    public int GetTotalEight() { return _totalEight; }

    public void SetTotalEight(int value) { _totalEight = value; }

    public int GetNumerator() { return _numerator; }

    public void SetNumerator(int value) { _numerator = value; }

    /// <summary>
    /// Float division, so for example numerator 100 and denominator 4 give 25 per unit.
    /// </summary>
    public float GetFraction()
    {
        return (float)GetNumerator() / (float)GetDenominator();
    }

    public int GetReportedStep() { return _reportedStep; }

    public void SetReportedStep(int value) { _reportedStep = value; }

    public CancellationToken GetCancelToken() { return _cancellationToken; }

    public void SetCancelToken(CancellationToken value) { _cancellationToken = value; }

    /// <summary>
    /// Checks for cancellation first, so a cancelled token throws OperationCanceledException and
    /// the callback is not called.
    /// </summary>
    public void Report(float nowPoint)
    {
        GetCancelToken().ThrowIfCancellationRequested();
        ActionInvoke(nowPoint);
    }

    private void ActionInvoke(float nowPoint)
    {
        // Caps the value at the numerator, so ReportBatch(3) with fraction 100 reports 100, not
        // 300.
        if (nowPoint > GetNumerator())
        {
            nowPoint = GetNumerator();
        }
        // A smaller positive value than the last one reported is dropped, so progress never goes
        // backward; zero is always passed through and resets the last value to 0.
        if (nowPoint > 0f && nowPoint < _lastProgress)
        {
            return;
        }
        GetProgressCallback()?.Invoke(nowPoint);
        _lastProgress = nowPoint;
    }

    /// <summary>
    /// Reports index times the fraction, then clears all hit counters, so weighting starts over for
    /// the next batch while the totals stay as they were.
    /// </summary>
    public void ReportBatch(int index)
    {
        GetCancelToken().ThrowIfCancellationRequested();
        ActionInvoke(index * GetFraction());
        _hitsOne = 0;
        _hitsTwo = 0;
        _hitsFour = 0;
        _hitsEight = 0;
    }

    /// <summary>
    /// The index argument is not used; only the data type chooses which counter grows, and NA
    /// changes no counter but still triggers a report.
    /// </summary>
    public void RecordHit(int index, AlroliaAnalysisTypes dataType)
    {
        GetCancelToken().ThrowIfCancellationRequested();
        switch (dataType)
        {
            case AlroliaAnalysisTypes.Qual:
                _hitsOne++;
                break;

            case AlroliaAnalysisTypes.Quan:
                _hitsTwo++;
                break;

            case AlroliaAnalysisTypes.DAD:
                _hitsFour++;
                break;

            case AlroliaAnalysisTypes.Analog:
                _hitsEight++;
                break;

            case AlroliaAnalysisTypes.NA:
                break;
        }

        // Example: totals Qual=2 and DAD=4 give a weighted total of 2*10000+4*100=20400; after one
        // Qual hit, 10000/20400*100 ≈ 49.0 is reported. Clearing the base flag makes the next
        // RecordSpan recapture its starting point.
        ActionInvoke(ComputeWeightedHits() / ComputeWeightedTotal() * GetFraction());
        _hasBaseProgress = false;
    }

    /// <summary>
    /// Reports progress inside the current item. The index is unused; isMS picks the Qual weight
    /// (10000), otherwise the DAD weight (100) is the width of the span.
    /// </summary>
    public void RecordSpan(int index, uint length, uint current, bool isMS)
    {
        GetCancelToken().ThrowIfCancellationRequested();
        // The base is captured only on the first span call after a hit, so later spans of the same
        // item add to a fixed starting point instead of compounding.
        if (!_hasBaseProgress)
        {
            _hasBaseProgress = true;
            _baseProgress = ComputeWeightedHits() / ComputeWeightedTotal() * GetFraction();
        }
        int range = isMS ? _weightOne : _weightFour;
        // Example: base 49.0, current 50 of length 100, isMS true, total 20400, fraction 100:
        // 0.5*10000/20400*100 ≈ 24.5, reported as about 73.5.
        ActionInvoke((float)current / length * range / ComputeWeightedTotal() * GetFraction() + _baseProgress);
    }
}

internal sealed partial class ChunkWriter
{
    /// <summary>
    /// Blocks and their record groups are linked by position: the first element of each
    /// BlockRecords tuple is an index into Blocks.
    /// </summary>
    private SessionState _activeBlock;
    private List<Session> _records;
    private bool _isPatchPending;
    internal CompressedHiveWriter writer;
    private long _patchStart;
    private long _patchEnd;
    private byte[] _patchBuffer;
    private Sample _header = new Sample();
    private List<SessionState> _blocks = new List<SessionState>();
    private List<(int, List<Session>)> _blockRecords = new List<(int, List<Session>)>();

    /// <summary>
    /// With a patch buffer, the 27 bytes (2+2+16+5+2) ending just before the current position are
    /// marked for patching, and the range ends 4 bytes before the position. Example: position 1000
    /// gives start 973 and end 996.
    /// </summary>
    internal ChunkWriter(CompressedHiveWriter writer, byte[] patchBuffer = null)
    {
        this.writer = writer;
        if (patchBuffer != null)
        {
            _patchBuffer = patchBuffer;
            SetIsPatchPending(true);
            _patchEnd = writer.GetPosition() - 4;
            _patchStart = writer.GetPosition() - (2 + 2 + 16 + 5 + 2);
        }
    }

    public Sample GetHeader() { return _header; }

    public void SetHeader(Sample value) { _header = value; }

    public List<SessionState> GetBlocks() { return _blocks; }

    public void SetBlocks(List<SessionState> value) { _blocks = value; }

    public SessionState GetActiveBlock() { return _activeBlock; }

    public void SetActiveBlock(SessionState value) { _activeBlock = value; }

    public List<(int, List<Session>)> GetBlockRecords() { return _blockRecords; }

    public void SetBlockRecords(List<(int, List<Session>)> value) { _blockRecords = value; }

    public List<Session> GetRecords() { return _records; }

    public void SetRecords(List<Session> value) { _records = value; }

    public bool GetIsPatchPending() { return _isPatchPending; }

    public void SetIsPatchPending(bool value) { _isPatchPending = value; }

    /// <summary>
    /// Runs once after the first data write: the length is the distance from the patch end to the
    /// current position. Example: end 996 and position 1500 give 504; the pending flag then stops
    /// any repeat.
    /// </summary>
    private void ApplyPendingPatch()
    {
        if (GetIsPatchPending())
        {
            long length = writer.GetPosition() - _patchEnd;
            writer.WriteChecksummedBlock(_patchBuffer, (int)_patchStart, (int)_patchEnd, (int)length);
            SetIsPatchPending(false);
        }
    }

    /// <summary>
    /// Each write method saves the stream position before writing, so the later tables can point at
    /// the payload; WriteBlockData saves it on the block, the others on the session.
    /// </summary>
    public void WriteBlockData(SessionState block, double[] dataA, double[] dataB, ushort decimals)
    {
        block.SetElapsedTicks(writer.GetPosition());
        writer.WriteSeriesPair(dataA, dataB, decimals);
        ApplyPendingPatch();
    }

    /// <summary>
    /// Tagged and small records store their position as the session start time; the flagged,
    /// indexed and simple variants store it as the end time.
    /// </summary>
    public void WriteTaggedRecord(Session session, double[] dataA, double[] dataB, ushort decimals, PeakSummary summary)
    {
        session.SetStartTime(writer.GetPosition());
        writer.WriteSeries(dataA, dataB, decimals, false, false, summary);
        ApplyPendingPatch();
    }

    public void WriteFlaggedRecord(Session session, double[] dataA, double[] dataB, ushort decimals, bool isFloatValues)
    {
        session.SetEndTime(writer.GetPosition());
        writer.WriteSeries(dataA, dataB, decimals, true, isFloatValues, null);
        ApplyPendingPatch();
    }

    public void WriteIndexedRecord(Session session, int[] dataA, double[] dataB, double[] dataC, ushort decimals)
    {
        session.SetEndTime(writer.GetPosition());
        writer.WriteIndexedSeries(dataA, dataB, dataC, decimals);
        ApplyPendingPatch();
    }

    public void WriteSimpleRecord(Session session, double[] dataA, double[] dataB, ushort decimals)
    {
        session.SetEndTime(writer.GetPosition());
        writer.WriteSimpleSeries(dataA, dataB, decimals);
        ApplyPendingPatch();
    }

    public void WriteSmallRecord(Session session, double[] dataA, ushort decimals)
    {
        session.SetStartTime(writer.GetPosition());
        writer.WriteSingleSeries(dataA, decimals);
        ApplyPendingPatch();
    }

    /// <summary>
    /// Writes chunk 26, then the block count, the offsets, and each block's scan data in one
    /// compressed section, closed by chunk 27. The header timestamp holds where this index begins.
    /// </summary>
    public void WriteBlockIndex()
    {
        GetHeader().SetTimestamp(writer.GetPosition());
        writer.Write((ChunkId)26u);
        long baseOffset = writer.GetPosition();
        // The count is written as a ushort up to 65535 and as a uint from 65536 on, so a reader
        // must choose the width from the same rule.
        if (ushort.MaxValue < GetBlocks().Count)
        {
            writer.Write((uint)GetBlocks().Count);
        }
        else
        {
            writer.Write((ushort)GetBlocks().Count);
        }
        // Offsets are measured from the position just after the chunk id, so blocks written
        // earlier get negative values: a block at 100 with base 5000 is stored as -4900.
        writer.WriteInt64Array(GetBlocks().Select(item => item.GetElapsedTicks() - baseOffset).ToArray());
        writer.BeginBlock();
        foreach (var item in GetBlocks())
        {
            // Reserves 10 KB of buffer before each scan-data write.
            writer.EnsureCapacity(10 * 1024);
            item.GetScanData().WriteTo(writer);
        }
        writer.CompressPending();
        writer.FlushBuffer();
        writer.Write((ChunkId)27u);
    }

    public void WriteAllRecords()
    {
        for (int groupIndex = 0; groupIndex < GetBlockRecords().Count; groupIndex++)
        {
            WriteRecordGroup(groupIndex);
        }
    }

    /// <summary>
    /// Writes chunk 32 with the session count, a has-end-times flag, start offsets, optional end
    /// offsets and the compressed session options, closed by chunk 33.
    /// </summary>
    public void WriteRecordGroup(int groupIndex)
    {
        var idx = GetBlockRecords()[groupIndex].Item1;
        var item = GetBlocks()[idx];
        var sessionList = GetBlockRecords()[groupIndex].Item2;
        // Overwrites the block's saved position with the start of this group, so a block index
        // written after this call points at the group and not at the WriteBlockData payload.
        item.SetElapsedTicks(writer.GetPosition());

        writer.Write((ChunkId)32u);
        long baseOffset = writer.GetPosition();
        writer.Write((uint)sessionList.Count);
        // End offsets are written only if at least one session has an end time other than -1; in
        // that case sessions with -1 still get an entry, computed as -1 minus the base.
        bool hasEndTime = sessionList.Any(session => session.EndTime() > -1L);
        writer.Write(hasEndTime);
        writer.WriteInt64Array(sessionList.Select(session => session.StartTime() - baseOffset).ToArray());
        if (hasEndTime)
        {
            writer.WriteInt64Array(sessionList.Select(session => session.EndTime() - baseOffset).ToArray());
        }
        writer.BeginBlock();
        foreach (var session in sessionList)
        {
            writer.EnsureCapacity(10 * 1024);
            session.Options().WriteTo(writer);
        }
        writer.CompressPending();
        writer.FlushBuffer();
        writer.Write((ChunkId)33u);
    }

    /// <summary>
    /// Builds a text fingerprint from header flags, the block count, and per-block fields, with all
    /// chromatogram text placed before all spectrum text. The number format comes from a resource
    /// string.
    /// </summary>
    public string BuildSignature()
    {
        var signatureSb = new StringBuilder();
        signatureSb.Append(GetHeader().GetDetails().IsLocalEpochTime());
        signatureSb.Append(GetHeader().GetDetails().IsUniversalSampleIndex());
        signatureSb.Append(GetHeader().GetDetails().GetInletAnalysisMethod());
        if (GetHeader().GetDetails().GetVendorWriteTimestamp().HasValue)
        {
            signatureSb.Append(GetHeader().GetDetails().GetVendorWriteTimestamp().Value.ToUniversalTime().Ticks);
        }
        signatureSb.Append(GetBlocks().Count);
        int groupIndex = 0;
        var spectrumBuilder = new StringBuilder();
        var chromatogramBuilder = new StringBuilder();
        string format = ResourceLoader.GetString(1856646537);
        foreach (var item in GetBlocks())
        {
            // groupIndex advances only for chromatogram blocks, so the n-th chromatogram block is
            // paired with the n-th entry of BlockRecords, whatever its position in Blocks.
            if (item.GetScanData().IsChromatogram())
            {
                chromatogramBuilder.Append(item.GetScanData().IsChromatogram());
                chromatogramBuilder.Append((int)item.GetScanData().GetChromatogramHeader().GetChromatogramType());
                int sessionCount = 0;
                chromatogramBuilder.Append(GetBlockRecords()[groupIndex].Item2.Count);
                foreach (var session in GetBlockRecords()[groupIndex].Item2)
                {
                    chromatogramBuilder.Append(session.Options().GetPackedDataFormatCode());
                    chromatogramBuilder.Append(session.Options().GetPackedDataAppendix());
                    chromatogramBuilder.Append(session.Options().GetAxisTime1()?.ToString(format));
                    chromatogramBuilder.Append(session.Options().GetAxisTime2().ToString(format));
                    chromatogramBuilder.Append(session.Options().GetAxisTime3().ToString(format));
                    // The counter is tested after a session is appended and increments afterward,
                    // so at most 12 sessions per group contribute (the break comes when the
                    // counter reads 11).
                    if (sessionCount++ > 10)
                    {
                        break;
                    }
                }
                groupIndex++;
            }
            else
            {
                spectrumBuilder.Append(item.GetScanData().IsChromatogram());
                spectrumBuilder.Append((int)item.GetScanData().GetHeader().GetIndex());
                spectrumBuilder.Append(item.GetScanData().GetHeader().GetScanFunction());
                spectrumBuilder.Append(item.GetScanData().GetHeader().GetChannel());
                spectrumBuilder.Append(item.GetScanData().GetHeader().GetRetentionTime()?.ToString(format));
                spectrumBuilder.Append((int)item.GetScanData().GetHeader().GetSet1());
                spectrumBuilder.Append(item.GetScanData().GetHeader().GetSet1Duration()?.ToString(format));
                spectrumBuilder.Append(item.GetScanData().GetHeader().GetObservationStartTime()?.ToString(format));
                // When the metadata contains the resource-named key, Set2 and Set3 are appended
                // with default formatting instead of the shared format.
                if (item.GetScanData().GetHeader().GetMetadata().ContainsKey(ResourceLoader.GetString(1856646528)))
                {
                    spectrumBuilder.Append(item.GetScanData().GetHeader().GetSet2());
                    spectrumBuilder.Append(item.GetScanData().GetHeader().GetSet3());
                }
                else
                {
                    spectrumBuilder.Append(item.GetScanData().GetHeader().GetSet2()?.ToString(format));
                    spectrumBuilder.Append(item.GetScanData().GetHeader().GetSet3()?.ToString(format));
                }
            }
        }
        signatureSb.Append(chromatogramBuilder.ToString());
        signatureSb.Append(spectrumBuilder.ToString());
        return signatureSb.ToString();
    }
}

/// <summary>
/// Writes tagged optional fields and converts string dictionaries to and from delimited text.
/// </summary>
internal static class MetadataCodec
{
    /// <summary>
    /// The raw ASCII record and unit separator controls; the Glyph fields are their Unicode visible
    /// symbols (U+241E, U+241F), which JoinEntries and ParseEntries use.
    /// </summary>
    public static readonly char RecordSeparator = '\u001E';
    public static readonly char UnitSeparator = '\u001F';
    public static readonly char RecordSeparatorGlyph = '\u241E';
    public static readonly char UnitSeparatorGlyph = '\u241F';

    /// <summary>
    /// Each overload writes the tag and then the value, or writes nothing when the value is null or
    /// empty. new SectionTag throws ArgumentOutOfRangeException for tags above 55.
    /// </summary>
    public static void WriteOptionalField(CompressedHiveWriter writer, uint tag, string value)
    {
        if (!string.IsNullOrEmpty(value))
        {
            writer.Write(new SectionTag(tag));
            writer.WriteStringEncoded(value, Encoding.UTF8);
        }
    }

    public static void WriteOptionalField(CompressedHiveWriter writer, uint tag, int? value)
    {
        if (value.HasValue)
        {
            writer.Write(new SectionTag(tag));
            writer.Write(value.Value);
        }
    }

    public static void WriteOptionalField(CompressedHiveWriter writer, uint tag, double? value)
    {
        if (value.HasValue)
        {
            writer.Write(new SectionTag(tag));
            writer.Write(value.Value);
        }
    }

    public static void WriteOptionalField(CompressedHiveWriter writer, uint tag, uint? value)
    {
        if (value.HasValue)
        {
            writer.Write(new SectionTag(tag));
            writer.Write(value.Value);
        }
    }

    public static void WriteOptionalField(CompressedHiveWriter writer, uint tag, ushort? value)
    {
        if (value.HasValue)
        {
            writer.Write(new SectionTag(tag));
            writer.Write(value.Value);
        }
    }

    public static void WriteOptionalField(CompressedHiveWriter writer, uint tag, bool? value)
    {
        if (value.HasValue)
        {
            writer.Write(new SectionTag(tag));
            writer.Write(value.Value);
        }
    }

    /// <summary>
    /// The plain bool and SectionTag overloads have no empty case and always write the tag and the
    /// value.
    /// </summary>
    public static void WriteOptionalField(CompressedHiveWriter writer, uint tag, bool value)
    {
        writer.Write(new SectionTag(tag));
        writer.Write(value);
    }

    public static void WriteOptionalField(CompressedHiveWriter writer, uint tag, SectionTag value)
    {
        writer.Write(new SectionTag(tag));
        writer.Write(value);
    }

    public static void WriteOptionalField(CompressedHiveWriter writer, uint tag, int[] value)
    {
        if (value != null && value.Length != 0)
        {
            writer.Write(new SectionTag(tag));
            writer.Write(value);
        }
    }

    public static void WriteOptionalField(CompressedHiveWriter writer, uint tag, AlroliaValueRange<double> value)
    {
        if (value != null)
        {
            writer.Write(new SectionTag(tag));
            writer.Write(value.Min);
            writer.Write(value.Max);
        }
    }

    /// <summary>
    /// The dictionary is stored as one UTF-8 string built by JoinEntries, so ParseEntries is the
    /// matching reader.
    /// </summary>
    public static void WriteOptionalField(CompressedHiveWriter writer, uint tag, Dictionary<string, string> value)
    {
        if (value != null && value.Count > 0)
        {
            writer.Write(new SectionTag(tag));
            writer.WriteStringEncoded(JoinEntries(value), Encoding.UTF8);
        }
    }

    /// <summary>
    /// Formats each pair with a resource format string that receives the key, the unit glyph and
    /// the value, then joins the pairs with the record glyph.
    /// </summary>
    public static string JoinEntries(Dictionary<string, string> entries)
    {
        return string.Join(RecordSeparatorGlyph.ToString(), entries.Select(entry => string.Format(ResourceLoader.GetString(1856644043), entry.Key, UnitSeparatorGlyph, entry.Value)));
    }

    /// <summary>
    /// Splits on the record glyph, then on the unit glyph. Pieces that are empty or do not split
    /// into exactly two parts are dropped, so a key or value containing a glyph is lost.
    /// </summary>
    public static Dictionary<string, string> ParseEntries(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return new Dictionary<string, string>();
        }
        var pairs = text.Split(new[] { RecordSeparatorGlyph })
            .Select(entry =>
            {
                if (string.IsNullOrEmpty(entry))
                {
                    return null;
                }
                string[] parts = entry.Split(new[] { UnitSeparatorGlyph });
                if (parts.Length != 2)
                {
                    return null;
                }
                return new { First = parts[0], Second = parts[1] };
            })
            .Where(pair => pair != null);
        // ToDictionary throws ArgumentException if two surviving pairs share a key. Count() runs
        // the query once here, and ToDictionary runs it again.
        if (pairs != null && pairs.Count() > 0)
        {
            return pairs.ToDictionary(pair => pair.First, pair => pair.Second);
        }
        return new Dictionary<string, string>();
    }

    /// <summary>
    /// Same rules as ParseEntries but with the raw control separators; null gives an empty
    /// dictionary, and "" gives one empty piece, which is filtered out, so the result is also
    /// empty.
    /// </summary>
    public static Dictionary<string, string> ParseRecords(string text)
    {
        if (text != null)
        {
            var pairs = text.Split(new[] { RecordSeparator })
                .Select(entry =>
                {
                    if (string.IsNullOrEmpty(entry))
                    {
                        return null;
                    }
                    string[] parts = entry.Split(new[] { UnitSeparator });
                    if (parts.Length != 2)
                    {
                        return null;
                    }
                    return new { First = parts[0], Second = parts[1] };
                })
                .Where(pair => pair != null);
            if (pairs != null && pairs.Count() > 0)
            {
                return pairs.ToDictionary(pair => pair.First, pair => pair.Second);
            }
        }
        return new Dictionary<string, string>();
    }

    /// <summary>
    /// Hashes the UTF-8 bytes with MD5 and returns the 16-byte digest as uppercase hex, with every
    /// occurrence of a resource string removed from BitConverter's output.
    /// </summary>
    public static string ComputeMd5Hex(string text)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(text);
        byte[] hash;
        using (var md5 = new MD5CryptoServiceProvider())
        {
            hash = md5.ComputeHash(bytes);
        }
        return BitConverter.ToString(hash).ToUpper().Replace(ResourceLoader.GetString(1856644059), string.Empty);
    }
}

/// <summary>
/// A uint restricted to 0..55; both the constructor and SetValue throw ArgumentOutOfRangeException
/// outside that range, and the default value 0 is within it.
/// </summary>
internal struct SectionTag : IConvertible
{
    private uint _value;

    public SectionTag(uint value)
    {
        if (value < GetMinValue() || GetMaxValue() < value)
        {
            throw new ArgumentOutOfRangeException();
        }
        _value = value;
    }

    public static uint GetMaxValue()
    {
        return 55u;
    }

    public static uint GetMinValue()
    {
        return 0u;
    }

    public uint GetValue()
    {
        return _value;
    }

    public void SetValue(uint value)
    {
        if (value < GetMinValue() || GetMaxValue() < value)
        {
            throw new ArgumentOutOfRangeException();
        }
        _value = value;
    }

    public static bool IsValidValue(uint value)
    {
        if (value < GetMinValue() || GetMaxValue() < value)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Uses the same bounds as IsValidValue but accepts fractional values such as 12.5m, which the
    /// uint constructor cannot take.
    /// </summary>
    public static bool IsValidDecimalValue(decimal value)
    {
        if (value < decimal.Zero || 55m < value)
        {
            return false;
        }
        return true;
    }

    public static explicit operator uint(SectionTag tag)
    {
        return tag.GetValue();
    }

    public static explicit operator SectionTag(uint value)
    {
        return new SectionTag(value);
    }

    /// <summary>
    /// The narrowing casts cannot lose data, because any value that passed the 0..55 check fits in
    /// byte, sbyte, short and char.
    /// </summary>
    ushort IConvertible.ToUInt16(IFormatProvider provider)
    {
        return (ushort)GetValue();
    }

    uint IConvertible.ToUInt32(IFormatProvider provider)
    {
        return GetValue();
    }

    ulong IConvertible.ToUInt64(IFormatProvider provider)
    {
        return GetValue();
    }

    short IConvertible.ToInt16(IFormatProvider provider)
    {
        return (short)GetValue();
    }

    int IConvertible.ToInt32(IFormatProvider provider)
    {
        return (int)GetValue();
    }

    long IConvertible.ToInt64(IFormatProvider provider)
    {
        return GetValue();
    }

    byte IConvertible.ToByte(IFormatProvider provider)
    {
        return (byte)GetValue();
    }

    sbyte IConvertible.ToSByte(IFormatProvider provider)
    {
        return (sbyte)GetValue();
    }

    char IConvertible.ToChar(IFormatProvider provider)
    {
        return (char)GetValue();
    }

    float IConvertible.ToSingle(IFormatProvider provider)
    {
        return GetValue();
    }

    double IConvertible.ToDouble(IFormatProvider provider)
    {
        return GetValue();
    }

    decimal IConvertible.ToDecimal(IFormatProvider provider)
    {
        return GetValue();
    }

    /// <summary>
    /// There is no bool or date form, so these two conversions always throw InvalidCastException.
    /// </summary>
    bool IConvertible.ToBoolean(IFormatProvider provider)
    {
        throw new InvalidCastException();
    }

    DateTime IConvertible.ToDateTime(IFormatProvider provider)
    {
        throw new InvalidCastException();
    }

    string IConvertible.ToString(IFormatProvider provider)
    {
        return string.Format(provider, ResourceLoader.GetString(1856645574), GetValue());
    }

    /// <summary>
    /// Asking for SectionTag returns this value; any other type goes through Convert.ChangeType on
    /// the underlying uint, which throws for types it cannot convert to.
    /// </summary>
    object IConvertible.ToType(Type conversionType, IFormatProvider provider)
    {
        if (conversionType == typeof(SectionTag))
        {
            return this;
        }
        return Convert.ChangeType(GetValue(), conversionType);
    }

    TypeCode IConvertible.GetTypeCode()
    {
        return TypeCode.Object;
    }
}

/// <summary>
/// Holds a channel index, a float range and the x/y series; the setters are private, so the values
/// are fixed after construction.
/// </summary>
internal sealed class CalibrationRange
{
    private int _channelIndex;
    private float _minValue;
    private float _maxValue;
    private PeakData _series;

    internal CalibrationRange(int channelIndex, float minValue, float maxValue, float[] xValues, float[] yValues)
    {
        SetChannelIndex(channelIndex);
        SetMinValue(minValue);
        SetMaxValue(maxValue);
        SetSeries(new PeakData(xValues, yValues));
    }

    internal int GetChannelIndex() { return _channelIndex; }

    private void SetChannelIndex(int value) { _channelIndex = value; }

    internal float GetMinValue() { return _minValue; }

    private void SetMinValue(float value) { _minValue = value; }

    internal float GetMaxValue() { return _maxValue; }

    private void SetMaxValue(float value) { _maxValue = value; }

    internal PeakData GetSeries() { return _series; }

    private void SetSeries(PeakData value) { _series = value; }
}
