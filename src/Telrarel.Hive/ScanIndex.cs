/*
 * Reads a spectrum index block from a DataReader into a list of IndexEntry objects, each holding
 * parsed metadata, a sequential spectrum index and an absolute data offset. ReadIndex first clears
 * the list, then parses one of two layouts chosen by the reader's major format version. Each
 * offset is stored as a relative value plus the base offset. After loading, ApplyConditions can
 * attach acquisition conditions to the entries, and the list is exposed through a count, an
 * indexer and enumeration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Telrarel.Hive.DataAccess.Qual;

internal sealed class ScanIndex : IEnumerable<IndexEntry> {
    // 内部のインデックス群
    private List<IndexEntry> indices = new List<IndexEntry>();
    // インデックスブロックの基準オフセット
    private long baseOffset;

    /// <summary>
    /// Returns the count of spectrum indices.
    /// </summary>
    internal int CountEntries() {
        return this.indicesList().Count;
    }

    // Getter/Setter for indicesList
    private List<IndexEntry> indicesList() {
        return this.indices;
    }

    private void indicesList(List<IndexEntry> value) {
        this.indices = value;
    }

    /// <summary>
    /// Indexer: [index] で個別の IndexEntry を取得できます。
    /// </summary>
    internal IndexEntry this[int index] {
        // An index outside 0 to CountEntries() - 1 throws ArgumentOutOfRangeException from List.
        get { return indicesList()[index]; }
    }

    // Getter/Setter for baseOffset
    internal long GetBaseOffset() {
        return this.baseOffset;
    }

    internal void SetBaseOffset(long value) {
        this.baseOffset = value;
    }

    /// <summary>
    /// 各インデックスの条件番号に対応する AcquisitionCondition を conditions から取得し、設定します。
    /// </summary>
    public void ApplyConditions(List<AcquisitionCondition> conditions) {
        foreach (var si in indicesList()) {
            // The MS level is used directly as a position in conditions, so conditions needs an
            // element for every level present. For example, an entry with level 2 takes
            // conditions[2], and a level at or beyond conditions.Count throws.
            si.GetMetadata().SetAcquisitionMode(conditions[si.GetMetadata().GetMsLevel()]);
        }
    }

    /// <summary>
    /// Load the index into the indices.
    /// </summary>
    internal void ReadIndex(DataReader heapByteBufReader) {
        // 初期化
        indicesList().Clear();

        // バージョン判定
        if (heapByteBufReader.GetFormatVersion().Major == 2) {
            heapByteBufReader.ExpectMarker(BlockMarker.BeginOfScanFunctionIndicesBlock);

            // This value is read only to move past it and is not kept.
            heapByteBufReader.ReadInt32();

            heapByteBufReader.ExpectMarker(BlockMarker.BeginOfScanIndexBlock);

            heapByteBufReader.ReadInt64();

            int idx = 0;

            if (heapByteBufReader.TryReadEndMarker()) {
                while (true) {
                    // ScanIndex の一個分を読み取り
                    if (heapByteBufReader.IsMapHeader()) {
                        // The map header ends the entry list, and the end-of-block marker must
                        // come right after it.
                        heapByteBufReader.ExpectMarker(BlockMarker.EndOfScanIndexBlock);
                        break;
                    }

                    long jumb = heapByteBufReader.ReadInt64();

                    var scanIndex = new IndexEntry();
                    scanIndex.GetMetadata().ReadScanDescription(heapByteBufReader);
                    scanIndex.GetMetadata().SetSpectrumIndex(idx++);
                    // The relative jump plus the held base offset gives the absolute offset. This
                    // path never updates the base, so it stays 0 unless SetBaseOffset was called
                    // earlier.
                    scanIndex.SetOffset(jumb + GetBaseOffset());

                    indicesList().Add(scanIndex);
                }
            } else {
                throw new Exception(StringTable.GetString(-591050949));
            }
        }
        else if (heapByteBufReader.GetFormatVersion().Major == 3) {
            // For a major version other than 2 or 3, neither branch runs and the list stays empty
            // after the clear above.
            heapByteBufReader.ExpectDataKind(HiveBlockKind.BeginOfSpectrumIndexBlock);

            // 基準オフセットをセット
            this.SetBaseOffset(heapByteBufReader.GetAbsolutePosition());

            // SpectrumNumber の取得
            uint spectrumNumber = heapByteBufReader.ReadUInt32();

            // When true, a second offset array follows, indexed by spectrum number, and it
            // supplies each entry's secondary offset.
            bool existsProduct = heapByteBufReader.ReadBool();
            long[] longs = heapByteBufReader.ReadAsArrayInt64();
            long[] offsetForProduct = null;
            if (existsProduct) {
                offsetForProduct = heapByteBufReader.ReadAsArrayInt64();
            }

            // Spectrum descriptions are read inside the compressed block, and ExitCompressedBlock
            // must run before the end kind is checked.
            heapByteBufReader.EnterCompressedBlock();

            for (int i = 0; i < spectrumNumber; i++) {
                var tmp = new IndexEntry();
                tmp.GetMetadata().ReadSpectrumDescription(heapByteBufReader);
                tmp.GetMetadata().SetSpectrumIndex(i);
                // Offsets are relative to the position just after the begin kind. For example,
                // base 1000 and longs[2] = 40 give entry 2 the offset 1040.
                tmp.SetOffset(longs[i] + this.GetBaseOffset());

                if (existsProduct) {
                    tmp.SetSecondaryOffset(offsetForProduct[i] + this.GetBaseOffset());
                }

                indicesList().Add(tmp);
            }

            heapByteBufReader.ExitCompressedBlock();
            heapByteBufReader.ExpectDataKind(HiveBlockKind.EndOfSpectrumIndexBlock);
        }
    }

    /// <summary>
    /// ToString のオーバーライド。
    /// </summary>
    public override string ToString() {
        return $"{StringTable.GetString(-591050991)}{CountEntries()}{StringTable.GetString(-591045819)}";
    }

    // IEnumerable<IndexEntry> の実装
    public IEnumerator<IndexEntry> GetEnumerator() {
        return ((IEnumerable<IndexEntry>)indicesList()).GetEnumerator();
    }

    // IEnumerable の実装
    IEnumerator IEnumerable.GetEnumerator() {
        return ((IEnumerable)indicesList()).GetEnumerator();
    }
}
