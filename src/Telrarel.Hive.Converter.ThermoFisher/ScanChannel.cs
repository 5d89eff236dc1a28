/*
 * Collects one scan's values through setters and AddParameter, then turns them into a Segment when
 * WriteWaveform runs. CreateSegment appends that segment to the writer's session list and records
 * its index in the session's level-to-index mapping, which later scans use to find their parent.
 * The session's completion flag picks the path. When it is set, only intensities are written per
 * segment and the m/z axis is stored once on the session. Otherwise a full spectrum is written
 * along with precursor and range details. UpdateData and WriteByMode later reach the same segment
 * at SegmentNumber - 1, so WriteWaveform must run first. Reset clears the per-scan values between
 * scans.
 */
using System.Collections.Generic;
using System.Linq;
using ThermoFisher.CommonCore.Data.Business;
using Telrarel.ALROLIA.Common;
using Results = Telrarel.ALROLIA.Common.MessageStore;
using RawDataAccessException = Telrarel.ALROLIA.Common.RawDataAccessException;

internal sealed class ScanChannel : ChannelBase, IParameterSink, ICaptureTarget
{

    // 選択したフィルターを順に解析するために、スキャンサービスに渡すデータを保持するフィールド
    protected AcquisitionSession Session;
    /// <summary>
    /// One-based. CreateSegment stores it minus one as the track count, and UpdateData and
    /// WriteByMode index the writer's session list with it minus one.
    /// </summary>
    private uint _filterIndex;
    private uint? _msLevel;
    private double? _retentionTime;
    private AlroliaPolarityTypes _polarixationMode;
    private ushort? _precursorIonLevel;
    private double? _precursorIoMonoIsotopicMz;
    private AlroliaValueRange<double> _selectedIonMzRange;
    private double? _collisionEnergyDependency;
    private AlroliaValueRange<double> _scanRange;
    /// <summary>
    /// Starts empty. Reset clears whichever list is current in place, but SetParameters replaces
    /// the list object, so a caller holding the old list no longer sees later additions.
    /// </summary>
    private List<IReadable> _compensationVoltages = [];
    private bool? _isContinuous;
    /// <summary>
    /// Created on first use and reused across WriteWaveform calls; its three values are reset
    /// before each spectrum write.
    /// </summary>
    private WriteStats _writerMetaData;


    /// <summary>
    /// The session supplies the writer, the format settings, the completion flag and the level
    /// mapping that this channel reads and updates.
    /// </summary>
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
    public double? RetentionTime()
    {
        return this._retentionTime;
    }

    /// <inheritdoc />
    public void SetRetentionTime(double? value)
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
    public ushort? PrecursorLevel()
    {
        return this._precursorIonLevel;
    }

    /// <inheritdoc />
    public void SetPrecursorLevel(ushort? value)
    {
        this._precursorIonLevel = value;
    }

    /// <inheritdoc />
    public double? PrecursorMz()
    {
        return this._precursorIoMonoIsotopicMz;
    }

    /// <inheritdoc />
    public void SetPrecursorMz(double? value)
    {
        this._precursorIoMonoIsotopicMz = value;
    }

    /// <inheritdoc />
    public AlroliaValueRange<double> IsolationRange()
    {
        return this._selectedIonMzRange;
    }

    /// <inheritdoc />
    public void SetIsolationRange(AlroliaValueRange<double> value)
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
    public AlroliaValueRange<double> ScanRange()
    {
        return this._scanRange;
    }

    /// <inheritdoc />
    public void SetScanRange(AlroliaValueRange<double> value)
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
    public bool? IsContinuous()
    {
        return this._isContinuous;
    }

    /// <inheritdoc />
    public void SetIsContinuous(bool? value)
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

        // The parameters are keyed by name just below, so two parameters with the same name make
        // ToDictionary throw before any value is set.
        var scanMetaData = scan.Options();

        // フィルター情報から生成
        var filters = this.Parameters().ToDictionary(_ => _.GetName());

        // For example, segment 1 gets track count 0, which matches its position in the writer's
        // session list when segments are added in order.
        scanMetaData.SetTrackCount((int)this.SegmentNumber() - 1);
        scanMetaData.SetLowerBound(this.RetentionTime());

        // When the session is complete, only retention time, named items and tags are set, and the
        // level mapping is left unchanged.
        if (this.Session.GetIsComplete() == false) // No Peak Detection
        {
            scanMetaData.SetUpperBound(this.Duration());
            scanMetaData.SetThresholdCode(this.PrecursorLevel());
            // The parent lookup runs before UpdatePrecursorIndex records this segment, so a
            // level-2 scan finds the latest level-1 segment rather than itself.
            if (TryGetParentIndex(this.PrecursorLevel(), out var level))
            {
                scanMetaData.SetStartOffset(level);
            }

            this.UpdatePrecursorIndex(this.PrecursorLevel(), scanMetaData.TrackCount());

            scanMetaData.SetPolarity(this.Polarity());
            scanMetaData.SetMidpoint(this.PrecursorMz());
            scanMetaData.SetFrequencyRange(this.IsolationRange());
            // A profile write forces 4 in both fields. Otherwise a missing continuous flag also
            // gives 4, true gives 2 and false gives 1.
            scanMetaData.SetFrameCount((uint)(keepProfile ? 4 : 1));
            scanMetaData.SetAmplitudeRange(this.ScanRange());
            scanMetaData.SetFrameSize((uint)(keepProfile ? 4 : this.IsContinuous() switch { null => 4, true => 2, false => 1 }));
        }

        // The same dictionary feeds both the named items and, after filtering, the tags.
        scanMetaData.SetNamedItems(filters);

        this.SetExtraValues(scanMetaData, filters);

        // UpdateData and WriteByMode later look the segment up in this same list at SegmentNumber
        // - 1.
        this.Session.GetIndex().GetWriter().GetSessions().Add(scan);

        return scan;
    }

    private void SetExtraValues(SegmentSettings scanMetaData, Dictionary<string, IReadable> filters)
    {
        // Keys that start with "MSX " and the exact names listed are left out of the tags. Note
        // that "MS " is matched exactly, not as a prefix. Every remaining value is converted to
        // text through ValueText.
        scanMetaData.SetTags(filters.Where(_ =>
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
            .ToDictionary(_ => _.Key, _ => _.Value.ValueText()));
    }


    /// <summary>
    /// Keeps the mapping so that each level up to the current one points at its latest segment
    /// index. Example: with a stored level of 3, a level-2 scan at index 7 removes keys 3 and 2,
    /// adds 2 → 7 and stores level 2. A level-1 scan instead clears the whole mapping first.
    /// </summary>
    private void UpdatePrecursorIndex(ushort? precursorIonLevel, int scanMetaIndex)
    {
        // A scan with no level leaves both the mapping and the stored level untouched.
        if (precursorIonLevel is null)
        {
            return;
        }

        // Moving to a shallower level drops the entries for this level and every deeper one, so
        // they cannot be found as parents for later scans.
        if (this.Session.GetFlags() > precursorIonLevel)
        {
            if (precursorIonLevel == 1)
            {
                this.Session.GetMapping().Clear();
            }
            else
            {
                for (var i = this.Session.GetFlags(); i >= precursorIonLevel; i--)
                {
                    this.Session.GetMapping().Remove(i);
                }
            }

            this.Session.GetMapping().Add(precursorIonLevel.Value, scanMetaIndex);
        }
        else
        {
            // At the same or a deeper level, only this level's entry is overwritten or added, and
            // the shallower entries stay available as parents.
            if (this.Session.GetMapping().ContainsKey(precursorIonLevel.Value))
            {
                this.Session.GetMapping()[precursorIonLevel.Value] = scanMetaIndex;
            }
            else
            {
                this.Session.GetMapping().Add(precursorIonLevel.Value, scanMetaIndex);
            }
        }

        this.Session.SetFlags(precursorIonLevel.Value);
    }

    /// <summary>
    /// 親スキャン番号の取得
    /// </summary>
    private bool TryGetParentIndex(ushort? precursorIonLevel, out int scanMetaIndex)
    {
        // Level 1 and an unknown level have no parent; -1 marks that case.
        if (precursorIonLevel is null or 1)
        {
            scanMetaIndex = -1;
            return false;
        }

        // The parent is the latest segment recorded one level down; for example, a level-3 scan
        // looks up key 2.
        var key = precursorIonLevel.Value - 1;

        // An entry that is found but negative still counts as no parent.
        if (this.Session.GetMapping().TryGetValue(key, out scanMetaIndex))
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
        // Null arrays become empty, so a null input is treated as zero peaks and passes the length
        // check when both sides are null.
        mzPairs ??= [];
        intensityPairs ??= [];

        if (mzPairs.Length != intensityPairs.Length)
        {
            throw new RawDataAccessException(Results.ALROLIA502001);
        }

        // The segment is created and appended to the writer's list here, before any data write.
        var scan = this.CreateSegment(writeProfileData);
        var scanMetaData = scan.Options();
        if (this.Session.GetIsComplete())
        {
            // ピーク検出
            if (mzPairs.Length != 0 && this.Session.GetSamples() == null)
            {
                // The m/z axis is stored once, from the first non-empty array; later m/z arrays
                // are not kept, and only intensities are written per segment.
                this.Session.SetSamples(DataConverter.ToSingleArray(mzPairs));
            }

            this.Session.GetIndex().GetWriter().WriteSamples(scan, intensityPairs, this.Session.GetIndex().GetSettings().GetSampleFormat());

            return;
        }

        if (this._writerMetaData == null)
        {
            this._writerMetaData = new WriteStats();
        }

        // The stats are reset before each write. If the peak m/z read back afterwards is not above
        // 0, the segment stays unflagged and its weights stay unset.
        this._writerMetaData.SetPeakMz(0.0d);
        this._writerMetaData.SetPeakIntensity(double.MinValue);
        this._writerMetaData.SetTotalIntensity(0.0d);
        this.Session.GetIndex().GetWriter().WriteSpectrum(scan, mzPairs, intensityPairs, this.Session.GetIndex().GetSettings().GetSpectrumFormat(), this._writerMetaData);
        if (this._writerMetaData.GetPeakMz() > 0.0d)
        {
            // The weights map as follows: X is the total intensity, Y is the peak m/z and Z is the
            // peak intensity.
            scanMetaData.SetFlagged(true);
            scanMetaData.SetWeightX(this._writerMetaData.GetTotalIntensity());
            scanMetaData.SetWeightY(this._writerMetaData.GetPeakMz());
            scanMetaData.SetWeightZ(this._writerMetaData.GetPeakIntensity());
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

        // Only the list length is checked here, so the segment at SegmentNumber - 1 must already
        // have been created by WriteWaveform.
        if (this.Session.GetIndex().GetWriter().GetSessions().Count < this.SegmentNumber())
        {
            throw new RawDataAccessException(Results.ALROLIA502003);
        }

        var scan = this.Session.GetIndex().GetWriter().GetSessions()[(int)this.SegmentNumber() - 1];
        // A frame count of 3 replaces any value that CreateSegment set.
        scan.Options().SetFrameCount(3u);
        this.Session.GetIndex().GetWriter().WriteCalibration(scan, masses, intensities, this.Session.GetIndex().GetSettings().GetSpectrumFormat(), this.Session.GetIsReady());
    }

    /// <inheritdoc />
    public void WriteByMode(int[] masses, double[] intensities, double[] noises, int direction)
    {
        // Direction 0 writes masses, intensities and noises, and requires masses and intensities
        // to have equal length. Direction 1 writes intensities and noises only. Any other value
        // writes nothing.
        if (direction == 0)
        {
            masses ??= [];
            intensities ??= [];

            if (masses.Length != intensities.Length)
            {
                throw new RawDataAccessException(Results.ALROLIA502002);
            }

            if (this.Session.GetIndex().GetWriter().GetSessions().Count < this.SegmentNumber())
            {
                throw new RawDataAccessException(Results.ALROLIA502003);
            }

            var scan = this.Session.GetIndex().GetWriter().GetSessions()[(int)this.SegmentNumber() - 1];
            scan.Options().SetFrameCount(3u);
            this.Session.GetIndex().GetWriter().WriteIndexedSegments(scan, masses, intensities, noises, this.Session.GetIndex().GetSettings().GetSpectrumFormat());
        }
        else if (direction == 1)
        {
            // Only intensities get a default here; noises are passed on as given, null included.
            intensities ??= [];

            if (this.Session.GetIndex().GetWriter().GetSessions().Count < this.SegmentNumber())
            {
                throw new RawDataAccessException(Results.ALROLIA502003);
            }

            var scan = this.Session.GetIndex().GetWriter().GetSessions()[(int)this.SegmentNumber() - 1];
            scan.Options().SetFrameCount(3u);
            this.Session.GetIndex().GetWriter().WriteSegments(scan, intensities, noises, this.Session.GetIndex().GetSettings().GetSpectrumFormat());
        }
    }


    /// <inheritdoc />
    public void Reset()
    {
        // Clears every per-scan value except the segment number.
        this.ClearValues();
    }

    /// <inheritdoc />
    public void Close()
    {
        // not supported
    }

    private void ClearValues()
    {
        this.Parameters().Clear();
        this.SetSampleOffset(null);
        this.SetRetentionTime(null);
        // Polarity goes back to the enum's default value instead of null, because the field is not
        // nullable.
        this.SetPolarity(default);
        this.SetPrecursorLevel(null);
        this.SetPrecursorMz(null);
        this.SetIsolationRange(null);
        this.SetDuration(null);
        this.SetScanRange(null);
        this.SetIsContinuous(null);
    }

    /// <inheritdoc />
    public void AddParameter(IReadable customProperty)
    {
        // Parameters accumulate until Reset and are read when the next segment is created.
        this.Parameters().Add(customProperty);
    }

    /// <inheritdoc />
    public void Flush()
    {
        // not supported
    }
}
