using System.Collections.Generic;
using System.Linq;
using ThermoFisher.CommonCore.Data.Business;
using Telrarel.ALROLIA.Common;
using Results = Telrarel.ALROLIA.Common.MessageStore;
using RawDataAccessException = Telrarel.ALROLIA.Common.RawDataAccessException;

/// <summary>
/// Holds the settings of the current scan until a write call turns them into a new segment, then is
/// reset for the next scan.
/// </summary>
internal sealed class ScanChannel : ChannelBase, IParameterSink, ICaptureTarget
{

    // 選択したフィルターを順に解析するために、スキャンサービスに渡すデータを保持するフィールド
    protected AcquisitionSession Session;
    private uint _filterIndex;
    private uint? _msLevel;
    private double? _retentionTime;
    private AlroliaPolarityTypes _polarixationMode;
    private ushort? _precursorIonLevel;
    private double? _precursorIoMonoIsotopicMz;
    private AlroliaValueRange<double> _selectedIonMzRange;
    private double? _collisionEnergyDependency;
    private AlroliaValueRange<double> _scanRange;
    private List<IReadable> _compensationVoltages = [];
    private bool? _isContinuous;
    private WriteStats _writerMetaData;


    public ScanChannel(AcquisitionSession scanServiceParam)
    {
        this.Session = scanServiceParam;
    }


    #region Properties
    /// <inheritdoc />
    public uint SegmentNumber()
    {
        return this._filterIndex;
    }

    public void SetSegmentNumber(uint nr)
    {
        this._filterIndex = nr;
    }

    /// <inheritdoc />
    public uint? SampleOffset()
    {
        return this._msLevel;
    }

    /// <inheritdoc />
    public void SetSampleOffset(uint? value)
    {
        this._msLevel = value;
    }

    /// <inheritdoc />
    public double? Interval()
    {
        return this._retentionTime;
    }

    /// <inheritdoc />
    public void SetInterval(double? value)
    {
        this._retentionTime = value;
    }

    /// <inheritdoc />
    public AlroliaPolarityTypes Polarity()
    {
        return this._polarixationMode;
    }

    /// <inheritdoc />
    public void SetPolarity(AlroliaPolarityTypes value)
    {
        this._polarixationMode = value;
    }

    /// <inheritdoc />
    public ushort? TargetIndex()
    {
        return this._precursorIonLevel;
    }

    /// <inheritdoc />
    public void SetTargetIndex(ushort? value)
    {
        this._precursorIonLevel = value;
    }

    /// <inheritdoc />
    public double? Threshold()
    {
        return this._precursorIoMonoIsotopicMz;
    }

    /// <inheritdoc />
    public void SetThreshold(double? value)
    {
        this._precursorIoMonoIsotopicMz = value;
    }

    /// <inheritdoc />
    public AlroliaValueRange<double> AmplitudeRange()
    {
        return this._selectedIonMzRange;
    }

    /// <inheritdoc />
    public void SetAmplitudeRange(AlroliaValueRange<double> value)
    {
        this._selectedIonMzRange = value;
    }

    /// <inheritdoc />
    public double? Duration()
    {
        return this._collisionEnergyDependency;
    }

    /// <inheritdoc />
    public void SetDuration(double? value)
    {
        this._collisionEnergyDependency = value;
    }

    /// <inheritdoc />
    public AlroliaValueRange<double> TimeRange()
    {
        return this._scanRange;
    }

    /// <inheritdoc />
    public void SetTimeRange(AlroliaValueRange<double> value)
    {
        this._scanRange = value;
    }

    /// <inheritdoc />
    public List<IReadable> Parameters()
    {
        return this._compensationVoltages;
    }

    public void SetParameters(List<IReadable> value)
    {
        this._compensationVoltages = value;
    }


    /// <inheritdoc />
    public bool? IsInverted()
    {
        return this._isContinuous;
    }

    /// <inheritdoc />
    public void SetIsInverted(bool? value)
    {
        this._isContinuous = value;
    }

    #endregion


    /// <summary>
    /// フィルター情報からスキャンメタデータオブジェクトを生成する。
    /// </summary>
    private Segment CreateSegment(bool keepProfile)
    {
        var scan = new Segment();

        var scanMetaData = scan.jl();

        // フィルター情報から生成
        var filters = this.Parameters().ToDictionary(_ => _.__n5ed420a72060a80f9f988c44());

        // Segment numbers start at 1, while the stored index starts at 0.
        scanMetaData.lc((int)this.SegmentNumber() - 1);
        scanMetaData.lm(this.Interval());

        if (this.Session.qh() == false) // No Peak Detection
        {
            scanMetaData.lo(this.Duration());
            scanMetaData.li(this.TargetIndex());
            // The parent is looked up before UpdatePrecursorIndex records this scan, so a scan
            // never finds itself as its parent.
            if (TryGetParentIndex(this.TargetIndex(), out var level))
            {
                scanMetaData.le(level);
            }

            this.UpdatePrecursorIndex(this.TargetIndex(), scanMetaData.lb());

            scanMetaData.lk(this.Polarity());
            scanMetaData.lq(this.Threshold());
            scanMetaData.ma(this.AmplitudeRange());
            // A profile write forces 4 in both fields. Otherwise a missing inverted flag also
            // gives 4, true gives 2 and false gives 1.
            scanMetaData.ly((uint)(keepProfile ? 4 : 1));
            scanMetaData.lw(this.TimeRange());
            scanMetaData.lu((uint)(keepProfile ? 4 : this.IsInverted() switch { null => 4, true => 2, false => 1 }));
        }

        scanMetaData.ms(filters);

        this.SetExtraValues(scanMetaData, filters);

        // The segment is added to the session list here, and UpdateData and WriteByMode later find
        // it by SegmentNumber minus 1.
        this.Session.qb().sy().nt().Add(scan);

        return scan;
    }

    private void SetExtraValues(SegmentSettings scanMetaData, Dictionary<string, IReadable> filters)
    {
        // These keys are left out of the extra values. Each remaining one is stored under its key
        // with its converted value.
        scanMetaData.mi(filters.Where(_ =>
                !_.Key.StartsWith("MSX ")
                && !_.Key.Equals("MS ")
                && !_.Key.Equals("Monoisotopic M/Z;")
                && !_.Key.Equals("Monoisotopic M/Z")
                && !_.Key.Equals("Elapsed Scan Time (sec)")
                && !_.Key.Equals("FT Analyzer Temp (C)")
                && !_.Key.Equals("FT Housing Pressure Status")
                && !_.Key.Equals("FT Housing Temperature Status")
                && !_.Key.Equals("Real Time Delta Mass [PPM]")
                && !_.Key.Equals("Supplemental Activation")
                && !_.Key.Equals("HCD Energy eV")
                && !_.Key.Equals("HCD Energy Orbitrap Result"))
            .ToDictionary(_ => _.Key, _ => _.Value.__n959b35249210feedb0b8ddf0()));
    }


    private void UpdatePrecursorIndex(ushort? precursorIonLevel, int scanMetaIndex)
    {
        if (precursorIonLevel is null)
        {
            return;
        }

        // A level lower than the last recorded one starts a new branch, so links at this level and
        // deeper are dropped before the new index is recorded.
        if (this.Session.px() > precursorIonLevel)
        {
            // Level 1 is the root, so no older link can remain valid and the whole table is
            // cleared.
            if (precursorIonLevel == 1)
            {
                this.Session.pv().Clear();
            }
            else
            {
                // Counts down from the last level to this one, inclusive. This leaves the table
                // holding only the ancestors of the new scan.
                for (var i = this.Session.px(); i >= precursorIonLevel; i--)
                {
                    this.Session.pv().Remove(i);
                }
            }

            // Add cannot throw on a duplicate here, because the loop above has just removed this
            // level's key.
            this.Session.pv().Add(precursorIonLevel.Value, scanMetaIndex);
        }
        else
        {
            if (this.Session.pv().ContainsKey(precursorIonLevel.Value))
            {
                this.Session.pv()[precursorIonLevel.Value] = scanMetaIndex;
            }
            else
            {
                this.Session.pv().Add(precursorIonLevel.Value, scanMetaIndex);
            }
        }

        // Records this level as the last seen, so the next call can tell whether it moved back up.
        this.Session.py(precursorIonLevel.Value);
    }

    /// <summary>
    /// 親スキャン番号の取得
    /// </summary>
    private bool TryGetParentIndex(ushort? precursorIonLevel, out int scanMetaIndex)
    {
        // A missing level or level 1 has no parent, and -1 marks "no parent".
        if (precursorIonLevel is null or 1)
        {
            scanMetaIndex = -1;
            return false;
        }

        // The parent is the most recent scan recorded one level up. For example, a level 3 scan
        // looks up key 2.
        var key = precursorIonLevel.Value - 1;

        if (this.Session.pv().TryGetValue(key, out scanMetaIndex))
        {
            // 親スキャン番号
            return scanMetaIndex >= 0;
        }

        scanMetaIndex = -1;
        return false;
    }

    /// <inheritdoc />
    public void WriteWaveform(double[] mzPairs, double[] intensityPairs, bool writeProfileData = false)
    {
        // Null arrays are treated as empty, so a scan with no points still gets a segment.
        mzPairs ??= [];
        intensityPairs ??= [];

        if (mzPairs.Length != intensityPairs.Length)
        {
            throw new RawDataAccessException(Results.ALROLIA502001);
        }

        var scan = this.CreateSegment(writeProfileData);
        var scanMetaData = scan.jl();
        if (this.Session.qh())
        {
            // ピーク検出
            if (mzPairs.Length != 0 && this.Session.qf() == null)
            {
                this.Session.qg(DataConverter.ami(mzPairs));
            }

            this.Session.qb().sy().od(scan, intensityPairs, this.Session.qb().ta().abl());

            return;
        }

        if (this._writerMetaData == null)
        {
            this._writerMetaData = new WriteStats();
        }

        // The stats object is reused between calls, so its fields are reset before each write. Min
        // starts at double.MinValue.
        this._writerMetaData.aca(0.0d);
        this._writerMetaData.acc(double.MinValue);
        this._writerMetaData.aby(0.0d);
        this.Session.qb().sy().nz(scan, mzPairs, intensityPairs, this.Session.qb().ta().abj(), this._writerMetaData);
        // The extra stats are copied to the segment only when the writer reports a value above
        // zero.
        if (this._writerMetaData.abz() > 0.0d)
        {
            scanMetaData.mk(true);
            scanMetaData.mm(this._writerMetaData.abx());
            scanMetaData.mo(this._writerMetaData.abz());
            scanMetaData.mq(this._writerMetaData.acb());
        }
    }

    /// <inheritdoc />
    public void UpdateData(double[] masses, double[] intensities)
    {
        masses ??= [];
        intensities ??= [];

        if (masses.Length != intensities.Length)
        {
            throw new RawDataAccessException(Results.ALROLIA502002);
        }

        // The segment must already exist. A count below SegmentNumber means it was never created.
        if (this.Session.qb().sy().nt().Count < this.SegmentNumber())
        {
            throw new RawDataAccessException(Results.ALROLIA502003);
        }

        var scan = this.Session.qb().sy().nt()[(int)this.SegmentNumber() - 1];
        scan.jl().ly(3u);
        this.Session.qb().sy().oa(scan, masses, intensities, this.Session.qb().ta().abj(), this.Session.pz());
    }

    /// <inheritdoc />
    public void WriteByMode(int[] masses, double[] intensities, double[] noises, int direction)
    {
        // Direction 0 writes masses with intensities, and direction 1 writes intensities only. Any
        // other value writes nothing.
        if (direction == 0)
        {
            masses ??= [];
            intensities ??= [];

            if (masses.Length != intensities.Length)
            {
                throw new RawDataAccessException(Results.ALROLIA502002);
            }

            if (this.Session.qb().sy().nt().Count < this.SegmentNumber())
            {
                throw new RawDataAccessException(Results.ALROLIA502003);
            }

            var scan = this.Session.qb().sy().nt()[(int)this.SegmentNumber() - 1];
            scan.jl().ly(3u);
            this.Session.qb().sy().ob(scan, masses, intensities, noises, this.Session.qb().ta().abj());
        }
        else if (direction == 1)
        {
            intensities ??= [];

            if (this.Session.qb().sy().nt().Count < this.SegmentNumber())
            {
                throw new RawDataAccessException(Results.ALROLIA502003);
            }

            var scan = this.Session.qb().sy().nt()[(int)this.SegmentNumber() - 1];
            scan.jl().ly(3u);
            this.Session.qb().sy().oc(scan, intensities, noises, this.Session.qb().ta().abj());
        }
    }


    /// <inheritdoc />
    public void Reset()
    {
        this.ClearValues();
    }

    /// <inheritdoc />
    public void Close()
    {
        // not supported
    }

    private void ClearValues()
    {
        // Clears the list in place, so a list passed to SetParameters is emptied too.
        // SegmentNumber is kept.
        this.Parameters().Clear();
        this.SetSampleOffset(null);
        this.SetInterval(null);
        this.SetPolarity(default);
        this.SetTargetIndex(null);
        this.SetThreshold(null);
        this.SetAmplitudeRange(null);
        this.SetDuration(null);
        this.SetTimeRange(null);
        this.SetIsInverted(null);
    }

    /// <inheritdoc />
    public void AddParameter(IReadable customProperty)
    {
        this.Parameters().Add(customProperty);
    }

    /// <inheritdoc />
    public void Flush()
    {
        // not supported
    }
}
