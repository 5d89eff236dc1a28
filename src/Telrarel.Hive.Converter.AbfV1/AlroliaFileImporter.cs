/*
 * Reads a measurement file through ALROLIAMfileDataAccess and writes its contents to the Hive
 * inside one record. The access object comes either from OpenFile, which opens it, or from Attach,
 * which is handed one. Hive_AddInfo then writes one sample for each measurement, numbered from 1.
 * For each sample it sets the metadata fields and commits them, tallies the enabled kinds of
 * function into the inherited counters, calls AddGeneralInfo, and writes one numbered output for
 * each enabled function. The access object stays in _branotor until Dispose releases it.
 */
using System;
using System.Linq;
using Telrarel.Hive.Converter;
using Telrarel.ALROLIA.Common;
using Telrarel.ALROLIA.Common.Hive;
using Telrarel.BRANOTOR;

internal sealed partial class AlroliaFileImporter : AlroliaBaseWriter
{
    #region Field

    /// <summary>
    /// Set by Attach or OpenFile, read by Hive_AddInfo and the methods it calls, and disposed in
    /// Dispose.
    /// </summary>
    private ALROLIAMfileDataAccess _branotor;

    #endregion

    #region Constructor

    /// <summary>
    /// Initialize Converter.
    /// </summary>
    /// <param name="writer">Hive writer.</param>
    public AlroliaFileImporter(AlroliaWriter writer)
    {
        Init(writer);
    }

    #endregion

    #region Method

    /// <summary>
    /// トレーサビリティ機能向けデータ変換
    /// </summary>
    /// <param name="branotor">入力RDAMファイル情報</param>
    public void Attach(ALROLIAMfileDataAccess branotor)
    {
        // The caller's object is stored in the same field that Dispose releases, so after Attach
        // this importer disposes it.
        _branotor = branotor;

        ((IRecordScope)Hive).BeginRecord();

        Hive_AddInfo();

        ((IRecordScope)Hive).EndRecord();
    }

    /// <inheritdoc/>
    public override void OpenFile(string originalData)
    {
        // A file that cannot be opened raises ALROLIA511001 before any record is begun, so the Hive
        // receives nothing.
        if (!TryOpen(originalData, out _branotor))
        {
            throw new RawDataAccessException(MessageStore.ALROLIA511001);
        }

        ((IRecordScope)Hive).BeginRecord();

        Hive_AddInfo();

        ((IRecordScope)Hive).EndRecord();
    }

    /// <summary>
    /// Any exception from the constructor is swallowed; the caller gets false and a null access
    /// object instead.
    /// </summary>
    public static bool TryOpen(string originalData, out ALROLIAMfileDataAccess rdamfileData)
    {
        try
        {
            rdamfileData = new ALROLIAMfileDataAccess(originalData, true);
            return true;
        }
        catch
        {
            // ignored
        }

        rdamfileData = null;
        return false;
    }

    private void Hive_AddInfo()
    {
        // The sample count is announced before the loop, and each sample is numbered i + 1, so
        // three measurements give samples 1, 2 and 3.
        Hive.BeginSamples(_branotor.Measurements.Count);

        for (int i = 0; i < _branotor.Measurements.Count; i++)
        {
            // The cancel check runs once at the start of each measurement, so cancellation takes
            // effect between samples.
            CancelCheck();

            var measurement = _branotor.Measurements[i];

            var sample = Hive.BeginSample(i + 1);

            sample.BeginRecord();

            sample.SetIfNotNull(SampleDataKeys.FileNameWithoutPath, AlroliaPath.GetFileName(measurement.DataFileName));

            try
            {
                var path = measurement.AcquisitionMethod;
                var fileName = System.IO.Path.GetFileName(path);

                // A path that has a directory part, for example "dir\\a.mth", is stored whole. A
                // bare name such as "a.mth", or an empty or null path, goes to the else branch and
                // is stored as its file name. An exception from this block leaves the field unset.
                if (!string.IsNullOrEmpty(path) && path != fileName)
                {
                    sample.SetIfNotNull(SampleDataKeys.AcquisitionMethod, path);
                }
                else
                {
                    sample.SetIfNotNull(SampleDataKeys.AcquisitionMethod, fileName);
                }
            }
            catch
            {
                // ignored
            }

            // The manufacturer enum derived from the maker text is stored, and the raw text is
            // kept under its own key on the next line.
            sample.SetIfNotNull(SampleDataKeys.InstrumentManufacturers, ConvertInstrumentMaker(measurement.InstrumentMaker));

            sample.SetIfNotNull(SampleDataKeys.InstrumentMaker, measurement.InstrumentMaker);

            sample.SetIfNotNull(SampleDataKeys.InstrumentName, measurement.InstrumentName);

            // The first value that is not null after NoneToNull is used. For example, if
            // MeasurementDate is "None", MeasurementCreatedDate is tried next. Text that
            // DateTime.TryParse rejects becomes a null date.
            sample.SetIfNotNull(SampleDataKeys.MeasurementDate,
                measurement.MeasurementDate?.NoneToNull() ??
                measurement.MeasurementCreatedDate?.NoneToNull() ??
                measurement.MeasurementModifiedDate?.NoneToNull(),
                value => DateTime.TryParse(value, out var date) ? date : (DateTime?)null);


            // Same fallback order as the date: main value, then created, then modified, each with
            // "None" or blank treated as missing.
            sample.SetIfNotNull(SampleDataKeys.MeasurementOperator,
                measurement.MeasurementOperator?.NoneToNull() ??
                measurement.MeasurementCreatedOperator?.NoneToNull() ??
                measurement.MeasurementModifiedOperator?.NoneToNull());

            sample.SetIfNotNull(SampleDataKeys.OriginalPath, measurement.Header.OriginalPath);

            sample.SetIfNotNull(SampleDataKeys.PlateCode, measurement.PlateCode);

            sample.SetIfNotNull(SampleDataKeys.PlatePosition, measurement.PlatePosition);

            sample.SetIfNotNull(SampleDataKeys.ProcessMethod, measurement.ProcessMethod);

            sample.SetIfNotNull(SampleDataKeys.RackCode, measurement.RackCode);

            sample.SetIfNotNull(SampleDataKeys.RackPosition, measurement.RackPosition);

            sample.SetIfNotNull(SampleDataKeys.SampleID, measurement.SampleID);

            sample.SetIfNotNull(SampleDataKeys.SampleName, measurement.SampleName);

            sample.SetIfNotNull(SampleDataKeys.TrayName, measurement.TrayName);

            sample.SetIfNotNull(SampleDataKeys.VialPosition, measurement.VialPosition);

            // The metadata fields are committed before the counting and output steps below run on
            // the same measurement.
            sample.Commit();

            // AddInfoMS updates the inherited counters before AddGeneralInfo is called for this
            // sample.
            AddInfoMS(measurement);

            AddGeneralInfo(sample);

            AddInfoMassChromatogram(measurement);

            sample.EndRecord();
        }
    }

    /// <summary>
    /// Returns NA for null or empty text; otherwise it looks for an enum member name inside the
    /// text.
    /// </summary>
    private AlroliaInstrumentManufacturers ConvertInstrumentMaker(string value)
    {
        string manufactory = value;

        if (string.IsNullOrEmpty(manufactory))
        {
            return AlroliaInstrumentManufacturers.NA;
        }

        // 大文字 小文字 区別しないように String.Compare する
        AlroliaInstrumentManufacturers mMaker = Enum.GetValues(typeof(AlroliaInstrumentManufacturers)).Cast<AlroliaInstrumentManufacturers>()
            .Skip(2).FirstOrDefault(mm => manufactory.Replace(' ', '_').IndexOf(mm.ToString(), StringComparison.OrdinalIgnoreCase) >= 0);

        if (mMaker == AlroliaInstrumentManufacturers.NA)
        {
            // When no member name was found, text equal to this name in any case maps to its
            // member.
            if (manufactory.Equals("SHIMADZU", StringComparison.OrdinalIgnoreCase))
            {
                mMaker = AlroliaInstrumentManufacturers.Shimadzu;
            }
            else if (manufactory.Equals("shimadzu", StringComparison.OrdinalIgnoreCase))
            {
                mMaker = AlroliaInstrumentManufacturers.NA;
            }
            else if (manufactory.Equals("Shimadzu", StringComparison.OrdinalIgnoreCase))
            {
                mMaker = AlroliaInstrumentManufacturers.NA;
            }
        }

        return mMaker;
    }

    /// <summary>
    /// Tallies the functions of one measurement into the inherited counters. Nothing here resets
    /// those counters, so they add up across all measurements of the file.
    /// </summary>
    private void AddInfoMS(BRANOTOR_Measurement rmeas)
    {
        // 測定数の数え上げ
        for (int i = 0; i < rmeas.Functions.Count; i++)
        {
            var rfunc = rmeas.Functions[i];

            AlroliaAnalysisTypes analysisType = rfunc.GetAnalysisType();

            (AlroliaDetectorTypes detType, AlroliaQuanAnalysisTypes quanType) = rfunc.GetDetectorAndQuanTypes();

            // The "is true" tests treat a null option as off. Only MS functions classified as Qual
            // are counted here.
            if (Controller.Option.AlroliaMsExtract is true && detType == AlroliaDetectorTypes.MS &&
                analysisType == AlroliaAnalysisTypes.Qual)
            {
                if (Controller.Option.ConvertPosNegWavelengthData)
                {
                    // Both polarities are read, but the function is counted only once, and only if
                    // either polarity has at least one scan.
                    var dataP = rfunc.RetrieveRange_Raw(1u, '+', true);
                    var dataN = rfunc.RetrieveRange_Raw(1u, '-', true);

                    if (dataP.Summary.ScanCount > 0 || dataN.Summary.ScanCount > 0)
                    {
                        var countMsData = WavelengthDataCount;
                        WavelengthDataCount = countMsData + 1;
                    }
                }
                else
                {
                    //測定数(マススペクトル)の数をかぞえている
                    var countMsData = WavelengthDataCount;
                    WavelengthDataCount = countMsData + 1;
                }
            }

            if (Controller.Option.Tc_AlroliaMsExtract is true && detType == AlroliaDetectorTypes.MS && analysisType == AlroliaAnalysisTypes.Quan)
            {
                // An MRM function is counted if it is SIM with Tc_GetMrmQual on, or if it is SRM
                // with Tc_GetMrmQuan on; a function whose type's option is off is not counted.
                if (Controller.Option.Tc_GetMrmQual is true && quanType == AlroliaQuanAnalysisTypes.SIM)
                {
                    var countMRM = ChromatogramCount;
                    ChromatogramCount = countMRM + 1;
                }
                //TCに関してはGetMrmQuanAndQualを無視する
                else if (Controller.Option.Tc_GetMrmQuan is true && quanType == AlroliaQuanAnalysisTypes.SRM)
                {
                    var countMRM = ChromatogramCount;
                    ChromatogramCount = countMRM + 1;
                }
            }

            // Analog-detector functions count as spectra, and DAD-detector functions below count
            // as 3D data.
            if(Controller.Option.Tc_AlroliaRecScanExtract is true && detType == AlroliaDetectorTypes.Analog)
            {
                var countUVData = SpectrumCount;
                SpectrumCount = countUVData + 1;
            }

            if (Controller.Option.Tc_AlroliaStaExtract is true && detType == AlroliaDetectorTypes.DAD)
            {
                var countMsData = Ms3dCount;
                Ms3dCount = countMsData + 1;
            }
        }
    }

    /// <summary>
    /// counter is local to one measurement and is passed by ref to each writer, so the outputs of a
    /// measurement are numbered in function order. A function whose kind has its option off, or
    /// whose kind is NA, is skipped.
    /// </summary>
    private void AddInfoMassChromatogram(BRANOTOR_Measurement rmeas)
    {
        int counter = 0;

        for (int i = 0; i < rmeas.Functions.Count; i++)
        {
            var rfunc = rmeas.Functions[i];

            switch (rfunc.GetAnalysisType())
            {
                case AlroliaAnalysisTypes.Qual when Controller.Option.AlroliaMsExtract is true:
                    AddInfoMassSpectrum(rfunc, ref counter);
                    break;
                case AlroliaAnalysisTypes.Quan when Controller.Option.Tc_AlroliaMsExtract is true:
                    AddInfoMultiChromatogram(rfunc, ref counter);
                    break;
                case AlroliaAnalysisTypes.Analog when Controller.Option.Tc_AlroliaRecScanExtract is true:
                    AddInfoSpectrum(rfunc, ref counter);
                    break;
                case AlroliaAnalysisTypes.DAD when Controller.Option.Tc_AlroliaStaExtract is true:
                    AddInfoMass3dSpectrum(rfunc, ref counter);
                    break;
            }
        }

        // If no enabled kind produced any output for this measurement, the whole conversion fails
        // with ALROLIA011002.
        if (counter == 0)
        {
            throw new RawDataAccessException(MessageStore.ALROLIA011002);
        }
    }

    private void AddInfoSpectrum(BRANOTOR_FunctionElem rfunc, ref int counter)
    {
        // Pre-increment makes the first output of a measurement number 1.
        var n2 = ++counter;
        var chromN2 = Hive.AddSpectrum(n2);

        chromN2.BeginRecord();

        var data = rfunc.RetrieveRange_Raw(false);

        chromN2.RtRange = data.Summary.RTrange.ToValueRange();
        chromN2.Detector = AlroliaDetectorTypes.Analog;
        chromN2.SetIfNotNull(TcChromDataKeys.Description, rfunc.Description);

        // EntrySize is set from NumScan before Commit. The time points that follow are numbered
        // from 1, so three scans give time points 1, 2 and 3.
        chromN2.EntrySize = (uint)data.NumScan;
        chromN2.Commit();

        for (int i = 0; i < data.NumScan; i++)
        {
            var scan = data.Scan[i];
            var time = chromN2.AddTimepoint((uint)(i + 1));

            time.BeginRecord();

            time.Nr = scan.ScanNum;

            time.Rt = scan.RTmin;

            // Both arrays are built from scan.Spect, so they have equal length and are paired by
            // index.
            var mz = Array.ConvertAll(scan.Spect, (t) => t.Mz);

            var intensity = Array.ConvertAll(scan.Spect, (t) => t.SigInt);

            time.SetMzIntensityValues(mz, intensity, false);

            time.EndRecord();
        }

        chromN2.EndRecord();
    }

    private void AddInfoMass3dSpectrum(BRANOTOR_FunctionElem rfunc, ref int counter)
    {
        var n = ++counter;
        var chromN = Hive.AddMs3dData(n);

        chromN.BeginRecord();

        var data = rfunc.RetrieveRange_Raw(false);

        // For a PDA function this gives the DAD detector with quan type NA.
        var (detectorType, quanType) = rfunc.GetDetectorAndQuanTypes();

        chromN.Detector = detectorType;
        chromN.QuanType = quanType;
        chromN.RtRange = data.Summary.RTrange.ToValueRange();

        chromN.SetIfNotNull(TcChromDataKeys.Description, rfunc.Description);

        chromN.Commit();

        // ToArray enumerates the lazy base-peak projection once, and the two arrays built from it
        // have equal length.
        var basePeaks = data.BasePeak.ToChromaPoints().ToArray();

        var x = Array.ConvertAll(basePeaks, t => t.Time);
        var y = Array.ConvertAll(basePeaks, t => t.Value);
        chromN.AddPeaks(x, y);

        chromN.EndRecord();
    }

    #endregion

    #region Dispose

    /// <inheritdoc/>
    protected override void Dispose(bool disposing)
    {
        // The second and later calls return at once, so _branotor is disposed only once.
        if (_disposed)
        {
            return;
        }

        // _branotor is null if no file was opened or OpenFile failed. It is set to null after
        // disposal.
        if (_branotor != null)
        {
            _branotor.Dispose();
            _branotor = null;
        }

        // The access object is released before the base class disposes its own resources.
        base.Dispose(disposing);
    }

    #endregion
}
