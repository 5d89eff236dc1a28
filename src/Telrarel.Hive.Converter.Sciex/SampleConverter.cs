/*
 * Converts one WIFF file into records of the data writer through the SCIEX Data API. WriteData
 * wraps the run in a writer session and calls ConvertFile, which creates the API object and, in a
 * finally block, closes whichever sample source is still open. WriteAnalysisBatch reads the
 * samples twice: once to count them for the progress bar, and once to write each sample as a
 * numbered record holding its properties and experiments. For each sample, the cycles of the kept
 * experiments are gathered by retention time, and SpectrumMerger then writes the spectra of those
 * experiments as one sequence ordered by scan start time. The fields _sampleDataApi, _sample,
 * _sourceFile and _experiments carry state between these steps, so ConvertFile must run before the
 * other methods.
 */
using Telrarel.ALROLIA.Common;
using SCIEX.Apis.Data.v1;
using SCIEX.Apis.Data.v1.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// WIFFファイルの読み取り制御
/// </summary>
internal sealed class SampleConverter : DataWriterBase
{
    #region フィールド

    /// <summary> Sampleを取得するAPI</summary>
    private ISampleDataApi _sampleDataApi;

    /// <summary> Wiffファイル内の一つのSample</summary>
    private ISample _sample;
    /// <summary> WiffファイルにおけるSource情報</summary>
    private ISourceFile _sourceFile;

    /// <summary> _sample中でのExperimentのコレクション</summary>
    private List<IExperiment> _experiments;
    #endregion

    #region メソッド

    /// <summary> コンストラクタ</summary>
    /// <param name="dataWriter"> 変換結果の書込み先</param>
    public SampleConverter(IRawDataWriter dataWriter)
    {
        // Every later write goes through GetDataWriter, so the writer is stored in the base class
        // before anything else runs.
        SetDataWriter(dataWriter);
    }

    /// <summary>データ変換を実施する</summary>
    /// <param name="sampleName">Wiffファイルのパス</param>
    public override void WriteData(string sampleName)
    {
        // The path is kept in the inherited field that WriteAnalysisBatch copies into the samples
        // read request.
        _absolutePathToWiffFile = sampleName;

        ((IWriteSession)GetDataWriter()).BeginExperiment();

        // The whole conversion runs inside one session of the data writer, between its
        // BeginExperiment and EndExperiment.
        this.ConvertFile();

        ((IWriteSession)GetDataWriter()).EndExperiment();
    }

    /// <summary>WIFFファイルを変換する</summary>
    public void ConvertFile()
    {
        #region WiffFileのSpectrumやChromatogramを保持
        // A new list is made per conversion; WriteSampleExperiments clears and refills it for each
        // sample, and SpectrumMerger reads it.
        _experiments = new List<IExperiment>();
        #endregion

        #region WiffFileを操作するSampleDataApiを取得
        IDataApiFactory factory = new DataApiFactory();
        // The API object is held in a field because every read request in this class goes through
        // it, and so does the close in the finally block.
        _sampleDataApi = factory.CreateSampleDataApi();
        #endregion
        // The try/finally keeps the last open sample source from staying open when writing throws,
        // for example the RawDataAccessException for a sample without chromatograms.
        try
        {
            this.WriteAnalysisBatch();
        }
        finally
        {
            // オープンしているファイルを解放
            if (_sourceFile != null)
            {
                _sampleDataApi.CloseFile(_sourceFile);
                // Clearing the field stops a later run on this instance from closing the same
                // source again, since WriteAnalysisBatch closes any non-null source before taking
                // the next.
                _sourceFile = null;
            }
        }
    }

    /// <summary>AnalysisBatchを書き込む</summary>
    private void WriteAnalysisBatch()
    {
        #region Sampleの読み込み要求の作成
        ISamplesReadRequest request = _sampleDataApi.RequestFactory.CreateSamplesReadRequest();
        request.AbsolutePathToWiffFile = _absolutePathToWiffFile;
        request.SkipCorrupted = true;          // 破損したSampleを省く
        #endregion
        // WiffファイルからSampleデータを読み込み、件数を数える
        ISamplesReader reader = _sampleDataApi.GetSamples(request);
        // The first reader is only counted, so that the progress bar maximum is known before
        // writing; a file with three readable samples sets the maximum to 3.
        int sampleCount = 0;
        while (reader.MoveNext())
        {
            sampleCount += 1;
        }
        //サンプル件数が取得できたとき
        #region AnalysisBatch→AnalysisUnit(Sample)の読み込み
        ISampleWriter sampleSpotInfo = null;
        // The counting pass consumed the first reader, so the same request is sent again to get a
        // fresh one for the writing pass.
        reader = _sampleDataApi.GetSamples(request);
        // Sample records are numbered from 1: with three samples, the records get 1, 2 and 3.
        int analysisUnitIndex = 1;
        #endregion
        //プログレスバーの最大値を設定
        GetDataWriter().SetProgressBarMaxValue(sampleCount);
        while (reader.MoveNext())
        {
            #region WiffFileのSampleの読み込み処理が行われる間に対して、処理を実施する
            //キャンセルされたら終了
            this.ThrowIfCanceled();
            #region 一つのWiffFile中のSampleをExperimentの情報に関連付ける
            // _sample is shared state that WriteAnalysisSetting and WriteSampleExperiments read,
            // so it has to be set before either is called.
            _sample = reader.GetCurrent();
            // Only the first source of each sample is kept; the previous sample's source is closed
            // here and ConvertFile closes the source of the last sample read.
            if (_sourceFile != null)
            {
                _sampleDataApi.CloseFile(_sourceFile);
            }
            _sourceFile = _sample.Sources[0];
            #endregion
            sampleSpotInfo = GetDataWriter().CreateAppendSampleSpotInformationRecord(analysisUnitIndex);
            // Begin and End bracket both the settings and the experiments, so each sample's record
            // is complete before the next sample is read.
            sampleSpotInfo.BeginExperiment();
            // 設定の書き込み
            this.WriteAnalysisSetting(sampleSpotInfo);
            // 分析結果の書き込み
            this.WriteSampleExperiments(sampleSpotInfo);
            sampleSpotInfo.EndExperiment();
            #endregion
            // The number advances only after the sample has been fully written; a thrown exception
            // leaves later samples unwritten.
            analysisUnitIndex += 1;

        }

    }

    /// <summary>分析設定を書き込む</summary>
    private void WriteAnalysisSetting(ISampleWriter sampleSpotInfo)
    {

        #region HmtSampleSpotFilePropertyGroupの書き込み
        KnownPropertyWriter.SetProperty(sampleSpotInfo, MessageStore.CoreManufacturerPname, MessageStore.Core);
        KnownPropertyWriter.SetProperty(sampleSpotInfo, MessageStore.InstrumentManufacturer, AlroliaInstrumentManufacturers.SCIEX);
        KnownPropertyWriter.SetProperty(sampleSpotInfo, MessageStore.SampleId, _sample.UserSampleId);
        KnownPropertyWriter.SetProperty(sampleSpotInfo, MessageStore.SampleName, _sample.SampleName);
        KnownPropertyWriter.SetProperty(sampleSpotInfo, MessageStore.Comment, _sample.SampleComment);
        KnownPropertyWriter.SetProperty(sampleSpotInfo, MessageStore.AcquisitionMethodFile, _sample.AcquisitionMethodName);
        KnownPropertyWriter.SetProperty(sampleSpotInfo, MessageStore.Operator, _sample.UserName);
        KnownPropertyWriter.SetProperty(sampleSpotInfo, MessageStore.SampleType, _sample.QuantSampleType.ToString());

        #region DateTime.Parseで例外が起きる可能性があるためTryParseによるUTCDateTime取得に変更
        // A timestamp that does not parse leaves the analysis date property unset rather than
        // failing the sample; one that parses is stored in UTC, so 10:00 at offset +09:00 becomes
        // 01:00.
        if (DateTimeOffset.TryParse(_sample.StartTimestamp, out var dateTimeOffset))
        {
            KnownPropertyWriter.SetProperty(sampleSpotInfo, MessageStore.AnalysisDateTime, dateTimeOffset.UtcDateTime);
        }
        #endregion

        //AutoSamplerInformationの取得
        if (_sample.AutoSamplerInformation != null)
        {
            // The four autosampler properties are written together, and all of them are left out
            // when the sample carries no autosampler information.
            KnownPropertyWriter.SetProperty(sampleSpotInfo, MessageStore.PlatePosition, _sample.AutoSamplerInformation.Plate);
            KnownPropertyWriter.SetProperty(sampleSpotInfo, MessageStore.RackPosition, _sample.AutoSamplerInformation.Rack);
            KnownPropertyWriter.SetProperty(sampleSpotInfo, MessageStore.VialPosition, _sample.AutoSamplerInformation.Vial);
            KnownPropertyWriter.SetProperty(sampleSpotInfo, MessageStore.InjectionVolume, _sample.AutoSamplerInformation.InjectionVolume);

        }
        #endregion
        sampleSpotInfo.FlushRecordCache();
    }

    /// <summary>Sample中のExperimentを書き込む</summary>
    /// <param name="sampleSpotInfo">Sampleの書込み先</param>
    public void WriteSampleExperiments(ISampleWriter sampleSpotInfo)
    {
        // MSモードのChromatogramがなければ生成する
        this.AddMs1ChromatogramIfSampleHasNoMsModeChromatogram();

        this.WriteAnalysisResultChromatogram();

        // TotalChromatogramを生成する
        this.AddTicChromatogramModeChromatogram(sampleSpotInfo);

        #region WiffFileからExperimentを一つずつ読み込みデータを追記する

        //スペクトル情報を書込む際のKeyと経過時間を保持するDictionary
        Dictionary<double, List<CycleEntry>> experimentsSettingCollection;
        // WriteSpectrumDataToHspdata increments this counter by reference before creating its
        // record, so it still reads 0 at the end only when no MS spectrum record was created.
        int chromatogramIndex = 0;

        {
            IExperimentsReadRequest request = _sampleDataApi.RequestFactory.CreateExperimentsReadRequest();
            request.SampleId = _sample.Id;
            IExperimentsReader reader = _sampleDataApi.GetExperiments(request);
            // Keys are retention times; each value lists the cycles, across all kept experiments,
            // that share that exact time.
            experimentsSettingCollection = new Dictionary<double, List<CycleEntry>>();

            //Spectrumの個数
            uint spectrumCount = 0;
            //TotalIonChromatogramが重複して登録された場合に、一つのchromatogramとしてマージするか否かを表す
            bool mergeTotalIonChromatogram = false;

            // experimentIndex counts the experiments that pass IsTargetExperiment, starting at 0,
            // and is stored in each CycleEntry.
            int experimentIndex = 0;
            // The list is shared with SpectrumMerger, so it is emptied here to make sure only this
            // sample's experiments are merged.
            _experiments.Clear();
            while (reader.MoveNext())
            {
                IExperiment experiment = reader.GetCurrent();
                if (!this.IsTargetExperiment())
                {
                    continue;
                }
                this.WriteSpectrumDataToExperimentsSettingCollection(experiment, experimentIndex, experimentsSettingCollection, ref spectrumCount, ref mergeTotalIonChromatogram);
                experimentIndex += 1;
            }
            // With no collected cycles, for example when no experiment passes the filters, no MS
            // spectrum record is created and chromatogramIndex stays unchanged.
            if (experimentsSettingCollection.Count > 0)
            {
                // 保持時間順に並べ替える
                experimentsSettingCollection = experimentsSettingCollection
                    .OrderBy(pair => pair.Key)
                    .ToDictionary(pair => pair.Key, pair => pair.Value);
                // spectrumCount is the total number of cycles across the kept experiments.
                this.WriteSpectrumDataToHspdata(experimentsSettingCollection, spectrumCount, mergeTotalIonChromatogram, ref chromatogramIndex);
            }
        }

        #endregion

        //追記したChromatogramを書く
        if (!this.IsIdaToFtFlag())
        {
            FinishChromatograms(ref chromatogramIndex);
        }


        // 保存するChromatogramのデータが無い場合
        if (chromatogramIndex == 0)
        {
            // Chromatogramのない不正なファイル
            throw new RawDataAccessException(MessageStore.ALROLIA042001);
        }
    }

    /// <summary>Sample.SpectrumModeがWavelengthの場合で、かつTIC/BPCがない場合に、MSのデータからMs1Chromatogramを作る</summary>
    private void AddMs1ChromatogramIfSampleHasNoMsModeChromatogram()
    {
        #region MSモードのChromatogramがなかったら生成
        // When the sample reports a wavelength-mode chromatogram, the experiments are not scanned
        // at all.
        if (_sample.HasSpectrumModeWavelengthChromatogram)
        {
            // TIC/BPCがあれば何もしない
            return;
        }

        // TIC/BPCがない場合、かつMSである場合

        // Sampleに含まれる個々のExperimentが読み込まれる間に対して処理実施
        var request = _sampleDataApi.RequestFactory.CreateExperimentsReadRequest();
        request.SampleId = _sample.Id;
        IExperimentsReader reader = _sampleDataApi.GetExperiments(request);
        // The flag becomes true as soon as IsMs1Mode holds for an experiment whose ScanType is not
        // MRM; one experiment with ScanType MRM and another with any other scan type still set it.
        bool hasTicOrBpcData = false;
        while (reader.MoveNext())
        {
            IExperiment experiment = reader.GetCurrent();
            // ScanTypeがMS系
            if (this.IsMs1Mode() && experiment.ScanType != "MRM")
            {
                hasTicOrBpcData = true;
            }

            // ReleaseExperiment is called for every experiment read, whether or not that
            // experiment set the flag.
            this.ReleaseExperiment();
        }
        #endregion

        // リストにChromatogramデータを追加
        if (hasTicOrBpcData)
        {
            // However many experiments match, at most one entry is added, and only after the loop.
            this.AddChromatogramDataList(1);
        }
    }

    /// <summary>分析結果のChromatogramを書き込む</summary>
    private int WriteAnalysisResultChromatogram()
    {
        this.IsIdaToFtFlag();
        return 0;
    }

    /// <summary>ExperimentのCycleごとの保持時間をコレクションに追加する</summary>
    private void WriteSpectrumDataToExperimentsSettingCollection(IExperiment experiment, int experimentIndex, Dictionary<double, List<CycleEntry>> experimentsSettingCollection, ref uint spectrumCount, ref bool mergeTotalIonChromatogram)
    {
        // In MS1-only mode, an experiment with MsLevel 2 or higher returns here, so it contributes
        // no cycles, adds nothing to spectrumCount and is not merged.
        if (this.IsMs1OnlyMode() && experiment.MsLevel > 1)
        {
            return;
        }
        _experiments.Add(experiment);

        IExperimentCyclesReadRequest request = _sampleDataApi.RequestFactory.CreateExperimentCyclesReadRequest();
        request.SampleId = experiment.SampleId;
        request.ExperimentId = experiment.Id;
        IExperimentCycles cycles = _sampleDataApi.GetExperimentCycles(request);
        // The total grows by the cycle count of each kept experiment: experiments with 120 and 80
        // cycles give 200.
        spectrumCount += (uint)cycles.Cycles.Length;
        for (int cycleIndex = 0; cycleIndex < cycles.Cycles.Length; cycleIndex++)
        {
            // RetentionTimes is read at the same index as Cycles, so it must hold at least as many
            // entries.
            double retentionTime = cycles.RetentionTimes[cycleIndex];
            CycleEntry entry = new CycleEntry();
            entry.SetExperimentIndex(experimentIndex);
            entry.SetCycleIndex(cycleIndex);
            entry.SetRetentionTime(retentionTime);
            // Keys match by exact double equality: two experiments with a cycle at 1.25 share one
            // list with two entries, while 1.25 and 1.2500001 make two keys.
            if (experimentsSettingCollection.TryGetValue(retentionTime, out List<CycleEntry> entries))
            {
                entries.Add(entry);
            }
            else
            {
                experimentsSettingCollection.Add(retentionTime, new List<CycleEntry> { entry });
            }
        }
    }

    /// <summary>Spectrumを書き込む</summary>
    private void WriteSpectrumDataToHspdata(Dictionary<double, List<CycleEntry>> experimentsSettingCollection, uint spectrumCount, bool mergeTotalIonChromatogram, ref int chromatogramIndex)
    {
        IRawDataWriter dataWriter = GetDataWriter();
        // The index is incremented before the writer is created, so the first record of a sample
        // is numbered 1.
        chromatogramIndex += 1;
        IExperimentWriter experimentWriter = dataWriter.CreateExperimentWriter(chromatogramIndex);
        experimentWriter.BeginExperiment();
        experimentWriter.SetDetectorType(AlroliaDetectorTypes.MS);
        // The spectrum count is passed on; the writer derives its progress
        // interval from it.
        experimentWriter.SetSpectrumCount(spectrumCount);
        if (mergeTotalIonChromatogram)
        {
            experimentWriter.SetOutputTag("MergedTic");
        }
        experimentWriter.FlushRecordCache();

        // The merger reads the same _experiments list that the collection loop filled, so its
        // experiment indexes are positions in that list.
        SpectrumMerger merger = new SpectrumMerger(_experiments);
        merger.Initialize(_sampleDataApi);
        // IsProfileOutputEnabled decides whether profile spectra are written next to the centroid
        // ones.
        merger.SetEnabled(this.IsProfileOutputEnabled());
        merger.WriteSpectra(experimentWriter);
        experimentWriter.EndExperiment();
    }

    /// <summary>UV検出器の情報を書き込む</summary>
    public void WriteUvDetector(ref int chromatogramIndex)
    {
        IRawDataWriter dataWriter = GetDataWriter();
        chromatogramIndex += 1;
        // The counter is advanced before the writer is created, so a detector record takes the
        // next number after any earlier record.
        IDetectorWriter detectorWriter = dataWriter.CreateDetectorWriter(chromatogramIndex);
        detectorWriter.BeginExperiment();
        // Even though this is the UV detector, the detector type is MS and the quan analysis type
        // is none.
        detectorWriter.SetDetectorType(AlroliaDetectorTypes.MS);
        detectorWriter.SetQuanAnalysisType(AlroliaQuanAnalysisTypes.NA);
        detectorWriter.FlushRecordCache();
        detectorWriter.EndExperiment();
    }

    /// <summary>追記したChromatogramを書く</summary>
    public void FinishChromatograms(ref int chromatogramIndex)
    {
        this.WriteChromatogramFile();
        this.WriteSpectrumFile();
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
    }

    #endregion

    /// <summary>複数のExperimentのSpectrumを保持時間順に書き込むクラス</summary>
    private sealed class SpectrumMerger
    {
        #region フィールド

        /// <summary> プロファイルSpectrumも書き込むか</summary>
        private bool _enabled;

        /// <summary> 対象のExperiment</summary>
        private List<IExperiment> _experiments;

        /// <summary> ExperimentごとのセントロイドSpectrumの読み込み</summary>
        private Dictionary<int, ISpectraReader> _centroidReaders;

        /// <summary> ExperimentごとのプロファイルSpectrumの読み込み</summary>
        private Dictionary<int, ISpectraReader> _profileReaders;

        /// <summary> 次に書き込むSpectrumの候補</summary>
        private List<SpectrumCursor> _cursors;

        #endregion

        #region メソッド

        public SpectrumMerger(List<IExperiment> experiments)
        {
            // The list is held by reference, so it must not change between Initialize and
            // WriteSpectra; positions in it key the readers and cursors.
            _experiments = experiments;
        }

        public bool IsEnabled()
        {
            return _enabled;
        }

        public void SetEnabled(bool enabled)
        {
            _enabled = enabled;
        }

        /// <summary>プロファイルSpectrumを一つ読み込む</summary>
        private ISpectrum ReadProfileSpectrum(int experimentIndex)
        {
            // When profile output is off, the profile reader is not advanced and null is returned.
            if (!IsEnabled())
            {
                return null;
            }
            // An exhausted profile reader yields null, and the centroid spectrum is then written
            // alone.
            if (!_profileReaders[experimentIndex].MoveNext())
            {
                return null;
            }
            return _profileReaders[experimentIndex].GetCurrent();
        }

        /// <summary>保持時間が最も早いSpectrumを取り出し、同じExperimentの次のSpectrumを候補に加える</summary>
        private SpectrumCursor NextCursor()
        {
            // An empty cursor list returns null, which ends the loop in WriteSpectra.
            if (_cursors.Count == 0)
            {
                return null;
            }
            // The list is kept sorted by scan start time and then by experiment index, so its head
            // is always the earliest pending spectrum.
            SpectrumCursor current = _cursors[0];
            _cursors.RemoveAt(0);
            // Once an experiment's centroid reader is exhausted, no new cursor is queued for it
            // and the experiment drops out of the merge, but its last spectrum is still returned.
            if (!_centroidReaders[current.GetIndex()].MoveNext())
            {
                return current;
            }
            ISpectrum spectrum = _centroidReaders[current.GetIndex()].GetCurrent();
            // While profile output is enabled, the profile reader advances in step with the
            // centroid reader, so the n-th profile spectrum pairs with the n-th centroid spectrum
            // of the same experiment.
            ISpectrum profileSpectrum = ReadProfileSpectrum(current.GetIndex());
            SpectrumCursor next = new SpectrumCursor();
            next.SetIndex(current.GetIndex());
            next.SetScanStartTime(spectrum.ScanStartTime);
            next.SetSpectrum(spectrum);
            next.SetProfileSpectrum(profileSpectrum);
            // Fast paths avoid a full sort: an empty list, a time before the head or a time after
            // the tail need only an insert or an append.
            if (_cursors.Count == 0)
            {
                _cursors.Add(next);
            }
            else if (next.GetScanStartTime() < _cursors[0].GetScanStartTime())
            {
                _cursors.Insert(0, next);
            }
            else if (next.GetScanStartTime() > _cursors[_cursors.Count - 1].GetScanStartTime())
            {
                _cursors.Add(next);
            }
            else
            {
                // Otherwise the new cursor is appended and the list is re-sorted; with pending
                // times 1.0 and 3.0, a new 2.0 ends up between them, and a tie is ordered by
                // experiment index.
                _cursors.Add(next);
                _cursors = _cursors
                    .OrderBy(cursor => cursor.GetScanStartTime())
                    .ThenBy(cursor => cursor.GetIndex())
                    .ToList();
            }
            return current;
        }

        /// <summary>ExperimentごとにSpectrumの読み込みを開始する</summary>
        public void Initialize(ISampleDataApi sampleDataApi)
        {
            _centroidReaders = new Dictionary<int, ISpectraReader>();
            _profileReaders = new Dictionary<int, ISpectraReader>();
            _cursors = new List<SpectrumCursor>();
            for (int experimentIndex = 0; experimentIndex < _experiments.Count; experimentIndex++)
            {
                IExperiment experiment = _experiments[experimentIndex];
                ISpectraReadRequest request = sampleDataApi.RequestFactory.CreateSpectraReadRequest();
                request.ExperimentId = experiment.Id;
                request.SampleId = experiment.SampleId;
                // Each experiment gets two readers over the same spectra, one converted to
                // centroid and one without conversion, both stored under the experiment's position
                // in the list.
                request.ConvertToCentroid = true;
                ISpectraReader centroidReader = sampleDataApi.GetSpectra(request);
                _centroidReaders.Add(experimentIndex, centroidReader);

                request = sampleDataApi.RequestFactory.CreateSpectraReadRequest();
                request.ExperimentId = experiment.Id;
                request.SampleId = experiment.SampleId;
                request.ConvertToCentroid = false;
                ISpectraReader profileReader = sampleDataApi.GetSpectra(request);
                _profileReaders.Add(experimentIndex, profileReader);

                // An experiment without spectra gets no cursor and is left out of the merge.
                if (!centroidReader.MoveNext())
                {
                    continue;
                }
                ISpectrum spectrum = centroidReader.GetCurrent();
                ISpectrum profileSpectrum = ReadProfileSpectrum(experimentIndex);
                SpectrumCursor cursor = new SpectrumCursor();
                cursor.SetIndex(experimentIndex);
                cursor.SetScanStartTime(spectrum.ScanStartTime);
                cursor.SetSpectrum(spectrum);
                cursor.SetProfileSpectrum(profileSpectrum);
                _cursors.Add(cursor);
            }
            // The initial sort orders by scan start time, with ties broken by experiment index, so
            // an experiment starting at 0.2 is written before one starting at 0.5 regardless of
            // list order.
            _cursors = _cursors
                .OrderBy(cursor => cursor.GetScanStartTime())
                .ThenBy(cursor => cursor.GetIndex())
                .ToList();
        }

        /// <summary>全てのSpectrumを保持時間順に書き込む</summary>
        public void WriteSpectra(IExperimentWriter experimentWriter)
        {
            // Cycle numbers start at 1 through the pre-increment: three merged spectra become
            // cycles 1, 2 and 3.
            uint cycleIndex = 0u;
            for (SpectrumCursor cursor = NextCursor(); cursor != null; cursor = NextCursor())
            {
                ISpectrumWriter spectrumWriter = experimentWriter.BeginCycle(++cycleIndex);
                spectrumWriter.BeginExperiment();
                IExperiment experiment = _experiments[cursor.GetIndex()];
                // MS level and polarity come from the experiment, not the spectrum, so every
                // spectrum of one experiment gets the same values.
                spectrumWriter.SetMsLevel((ushort)experiment.MsLevel);
                spectrumWriter.SetPolarity(experiment.IsPositivePolarityScan ? AlroliaPolarityTypes.Positive : AlroliaPolarityTypes.Negative);
                // Whether the written spectrum is marked as profile comes from the experiment's
                // IsDataInCentroidFormat.
                WriteSpectrum(spectrumWriter, cursor.GetSpectrum(), cursor.GetProfileSpectrum(), experiment.IsDataInCentroidFormat);
                spectrumWriter.EndExperiment();
            }
        }

        /// <summary>一つのSpectrumを書き込む</summary>
        private void WriteSpectrum(ISpectrumWriter spectrumWriter, ISpectrum spectrum, ISpectrum profileSpectrum, bool isCentroid)
        {
            double scanStartTime = spectrum.ScanStartTime;
            IPrecursor precursor = spectrum.Precursor;
            double[] xValues = spectrum.XValues;
            double[] yValues = spectrum.YValues;
            spectrumWriter.SetRetentionTime(scanStartTime);
            if (precursor != null)
            {
                if (precursor.CollisionEnergy != null)
                {
                    spectrumWriter.SetCollisionEnergy(precursor.CollisionEnergy.CollisionEnergyRampStart);
                }
                if (precursor.IsolationWindow != null)
                {
                    spectrumWriter.SetPrecursorMz(precursor.IsolationWindow.IsolationWindowTarget);
                    // The window is written only when an offset is positive: offsets 0 and 0 write
                    // nothing, while offsets 0.5 and 0.5 write the range 0.5 to 0.5 as given, not
                    // the target minus and plus the offset.
                    if (0d < precursor.IsolationWindow.LowerOffset || 0d < precursor.IsolationWindow.UpperOffset)
                    {
                        spectrumWriter.SetIsolationWindow(new AlroliaValueRange<double>(precursor.IsolationWindow.LowerOffset, precursor.IsolationWindow.UpperOffset));
                    }
                }
            }
            if (isCentroid)
            {
                spectrumWriter.SetIsProfile(false);
            }
            else
            {
                spectrumWriter.SetIsProfile(true);
            }
            spectrumWriter.FlushRecordCache();
            spectrumWriter.WriteSpectrumData(xValues, yValues, false);
            // Profile points are written only when profile output is enabled, a profile spectrum
            // is present and its point count differs from the centroid data: 50 centroid points
            // against 400 profile points are written, but equal counts are not.
            if (IsEnabled() && profileSpectrum != null && profileSpectrum.XValues.Length != xValues.Length)
            {
                spectrumWriter.WriteProfileData(profileSpectrum.XValues, profileSpectrum.YValues);
            }
        }

        #endregion

        /// <summary> 読み込み中のSpectrumとそのExperimentを保持するクラス</summary>
        internal sealed class SpectrumCursor
        {
            #region フィールド

            /// <summary> Experimentのインデックス値</summary>
            private int _index;

            /// <summary> スキャン開始時間</summary>
            private double _scanStartTime;

            /// <summary> セントロイドSpectrum</summary>
            private ISpectrum _spectrum;

            /// <summary> プロファイルSpectrum</summary>
            private ISpectrum _profileSpectrum;

            #endregion

            #region メソッド

            public int GetIndex()
            {
                return _index;
            }

            public void SetIndex(int index)
            {
                _index = index;
            }

            public double GetScanStartTime()
            {
                return _scanStartTime;
            }

            public void SetScanStartTime(double scanStartTime)
            {
                _scanStartTime = scanStartTime;
            }

            public ISpectrum GetSpectrum()
            {
                return _spectrum;
            }

            public void SetSpectrum(ISpectrum spectrum)
            {
                _spectrum = spectrum;
            }

            public ISpectrum GetProfileSpectrum()
            {
                return _profileSpectrum;
            }

            public void SetProfileSpectrum(ISpectrum profileSpectrum)
            {
                _profileSpectrum = profileSpectrum;
            }

            #endregion
        }
    }

    /// <summary> 取得したデータを格納するクラス</summary>
    internal sealed class CycleEntry
    {
        #region フィールド
        /// <summary> Experimentのインデックス値</summary>
        private int experimentIndex;

        /// <summary> データ点セットのインデックス値</summary>
        private int cycleIndex;

        /// <summary> 保持時間</summary>
        private double retentionTime;


        #endregion

        #region メソッド

        internal int GetExperimentIndex()
        {
            return experimentIndex;
        }

        internal void SetExperimentIndex(int value)
        {
            experimentIndex = value;
        }

        internal int GetCycleIndex()
        {
            return cycleIndex;
        }

        internal void SetCycleIndex(int value)
        {
            cycleIndex = value;
        }

        internal double GetRetentionTime()
        {
            return retentionTime;
        }

        internal void SetRetentionTime(double value)
        {
            retentionTime = value;
        }
        #endregion
    }
}
