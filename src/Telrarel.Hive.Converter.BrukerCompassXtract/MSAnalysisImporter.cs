/*
 * Converts a mass-spectrometry analysis, read through the EDAL analysis object, into the
 * converter's document. Import resolves the path and brackets OpenAnalysis between the writer's
 * start and end. OpenAnalysis opens the file into the analysis field, mapping failures to
 * RawDataAccessException, and WriteAnalysis then writes one section holding the acquisition
 * attributes and a single spectrum group with one scan per kept spectrum. WriteScan records scans
 * whose precursor could not be read in missingPrecursorScans; after the group's scans are written,
 * ReportMissingPrecursors turns them into one message and empties the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using EDAL;
using Telrarel.ALROLIA.Common;

/// <summary>
/// Converterの目標の形に変換するプロセッサのインスタンスのクラス
/// </summary>
internal sealed class MSAnalysisImporter : ImporterBase
{
    /// <summary>
    /// Set by OpenAnalysis and read by every Write method, so those methods must run after a
    /// successful open.
    /// </summary>
    private MSAnalysis analysis;
    private bool disposed;

    private Regex namePattern = new Regex(StringResolver.GetString(-1992071632), RegexOptions.IgnoreCase);
    /// <summary>
    /// Holds one formatted entry per scan whose precursor m/z could not be read, built from that
    /// scan's zero-based output position.
    /// </summary>
    private List<string> missingPrecursorScans = new List<string>();

    public MSAnalysisImporter(ImportContext context)
    {
        Initialize(context);
    }

    public override void Import(string path)
    {

        // When the path does not exist as given, PathUtilities.ResolvePath supplies the path that
        // is actually opened.
        SourcePath = path;
        if (!PathUtilities.PathExists(SourcePath))
        {
            SourcePath = PathUtilities.ResolvePath(path);
        }

        ((DocumentWriter)GetContext()).WriteStart();
        // If OpenAnalysis throws, the document's WriteEnd below is not reached.
        OpenAnalysis();
        ((DocumentWriter)GetContext()).WriteEnd();
    }

    /// <summary>
    /// インターフェイスファイルから入力ファイルを読み込む
    /// </summary>
    public void OpenAnalysis()
    {
        // Readiness is checked before the analysis object is created, so an unready importer fails
        // with its own code.
        if (!IsReady())
        {
            throw new RawDataAccessException(MessageStore.ALROLIA035004);
        }

        // インターフェイスファイルを読み込む
        analysis = new MSAnalysisClass();
        try
        {
            analysis.Open(SourcePath);
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown unchanged, so the caller sees it as cancellation rather
            // than as a read failure.
            throw;
        }
        catch (IOException ex) when (PathUtilities.IsOperationCanceled(ex, out _))
        {
            // An IOException that PathUtilities identifies as a cancellation gets its own error
            // code; other IOExceptions fall through to the general handler below.
            throw new RawDataAccessException(MessageStore.ALROLIA035006, ex);
        }
        catch (DllNotFoundException ex)
        {
            // A native library that cannot be loaded gets its own error code.
            throw new RawDataAccessException(MessageStore.ALROLIA035007, ex);
        }
        catch (Exception ex)
        {
            // A COM failure after which the source path no longer exists is reported as a missing
            // file, without the inner exception.
            if (ex is COMException && !PathUtilities.PathExists(SourcePath))
            {
                throw new RawDataAccessException(MessageStore.ALROLIA035002);
            }

            // Any other failure is wrapped with the original exception kept as the inner
            // exception.
            throw new RawDataAccessException(MessageStore.ALROLIA035003, ex);
        }

        WriteAnalysis();
    }

    /// <summary>
    /// 入力ファイルを読み込む
    /// </summary>
    private void WriteAnalysis()
    {
        // Section 1 encloses both the attributes and the spectra; its WriteEnd runs only if
        // WriteSpectra does not throw.
        var section = GetContext().CreateSection(1);
        section.WriteStart();

        WriteAcquisitionInfo(section);
        WriteSpectra(section);
        section.WriteEnd();
    }

    /// <summary>
    /// 測定条件の入力
    /// </summary>
    /// <param name="section">target writer object.</param>
    private void WriteAcquisitionInfo(SectionWriter section)
    {
        // ファイルタイプ
        AttributeWriter.Write(section, StringResolver.GetString(-1992070777), StringResolver.GetString(-1992071460));
        // 装置タイプ
        AttributeWriter.Write(section, StringResolver.GetString(-1992069583), AlroliaInstrumentManufacturers.Bruker);
        // サンプル名
        AttributeWriter.Write(section, StringResolver.GetString(-1992070699), analysis.SampleName);
        // データタイプ
        AttributeWriter.Write(section, StringResolver.GetString(-1992071426), analysis.InstrumentFamily.ToString());
        // 装置名（製品名）
        AttributeWriter.Write(section, StringResolver.GetString(-1992069550), analysis.InstrumentDescription);
        // オペレータ名
        AttributeWriter.Write(section, StringResolver.GetString(-1992069394), analysis.OperatorName);
        // 分析日時
        if (!string.IsNullOrWhiteSpace(analysis.AnalysisDateTimeIsoString))
        {
            // An unparseable date is skipped silently. A parsed date is stored in UTC, so a time
            // with an offset of +09:00 is stored nine hours earlier.
            if (DateTimeOffset.TryParse(analysis.AnalysisDateTimeIsoString, out DateTimeOffset analysisDate))
            {
                AttributeWriter.Write(section, StringResolver.GetString(-1992069514), analysisDate.UtcDateTime);
            }
        }

        if (!string.IsNullOrEmpty(analysis.MethodName))
        {
            var methodFileName = Path.GetFileName(analysis.MethodName);
            // The full method path is written only when it contains a directory part. A value with
            // a folder and a file name writes both attributes, while a bare file name writes only
            // the second.
            if (methodFileName != analysis.MethodName)
            {
                AttributeWriter.Write(section, StringResolver.GetString(-1992071445), analysis.MethodName);
            }

            AttributeWriter.Write(section, StringResolver.GetString(-1992070667), methodFileName);
        }

        AttributeWriter.Write(section, StringResolver.GetString(-1992071408), analysis.AnalysisName);
        AttributeWriter.Write(section, StringResolver.GetString(-1992071361), analysis.AnalysisDescription);

        // 終
        section.CommitAttributes();
    }

    /// <summary>
    /// 測定データ
    /// </summary>
    public void WriteSpectra(SectionWriter section)
    {
        // HasMSData is set from the collection size before the common information is written.
        CheckSpectrumCollection();
        PrepareSpectra();
        WriteCommonInfo(section);
        var groupCount = 0; // スペクトラムカウント用
        // When spectrum output is disabled, groupCount stays 0 and the exception below is thrown,
        // just as when every spectrum was skipped.
        if (IsSpectrumOutputEnabled())
        {
            WriteSpectrumGroup(ref groupCount);
        }

        if (groupCount == 0)
        {
            throw new RawDataAccessException(MessageStore.ALROLIA035005);
        }

    }

    /// <summary>
    /// スペクトルの有無の設定
    /// </summary>
    private void CheckSpectrumCollection()
    {
        // HasMSData is 1 when the collection has spectra and 0 otherwise.
        SetHasMSData((analysis.MSSpectrumCollection.Count > 0) ? 1 : 0);
    }

    private void PrepareSpectra()
    {

    }

    /// <summary>
    /// スペクトルデータの入力
    /// </summary>
    private void WriteSpectrumGroup(ref int groupNumber)
    {
        SpectrumGroupWriter group;
        int index;
        uint scanNumber;
        ScanWriter scan;

        var count = analysis.MSSpectrumCollection.Count;
        group = GetContext().CreateSpectrumGroup(++groupNumber);
        group.WriteStart();

        group.SetDetectorType(AlroliaDetectorTypes.MS);
        // The count starts at the total and is reduced by one for each fragment spectrum skipped
        // below.
        group.SetSpectrumCount((uint)count);
        group.CommitAttributes();

        scanNumber = 0;
        // The spectrum collection is indexed from 1 to count here.
        for (index = 1; index <= count; index++)
        {
            var spectrum = analysis.MSSpectrumCollection[index];

            // With fragment skipping on, every spectrum whose MS/MS stage is above 1 is dropped.
            if (ShouldSkipFragmentSpectra() && spectrum.MSMSStage > 1)
            {
                group.SetSpectrumCount(group.GetSpectrumCount() - 1);
                continue;
            }

            // scanNumber counts only written scans, while SetScanNumber stores the source index.
            // For example, if spectrum 2 is skipped, spectrum 3 becomes output scan 2 with scan
            // number 3.
            scan = group.CreateScan(++scanNumber);
            scan.WriteStart();
            scan.SetScanNumber((uint)index);
            WriteScan(scan, spectrum, scanNumber);
            scan.WriteEnd();
        }

        // Precursors are reported and the group is closed only when at least one scan was written;
        // otherwise groupNumber is decremented back so the caller sees no group.
        if (scanNumber > 0)
        {
            ReportMissingPrecursors();

            group.WriteEnd();

            return;
        }

        // データがないので、Spectraを出力しない
        groupNumber--;
    }

    /// <summary>
    /// スペクトラム情報の入力
    /// </summary>
    /// <param name="scan"></param>
    /// <param name="spectrum">node of parent document.</param>
    /// <param name="scanNumber">該当スペクトラムNo</param>
    private void WriteScan(ScanWriter scan, IMSSpectrum spectrum, uint scanNumber)
    {
        // 測定出力時間
        var retentionTime = spectrum.RetentionTime;
        // 極性

        scan.SetPolarity(ToAlroliaPolarity(spectrum.Polarity));
        // 測定時間
        scan.SetRetentionTime((double)retentionTime / 60);

        // MSステージ
        scan.SetMSStage((ushort)spectrum.MSMSStage);

        // ターゲットイオンの値
        if (scan.GetMSStage() > 1)
        {
            // For stage 2 and above, the precursor m/z is isolation mass [0,0]. An empty array, or
            // any exception while reading it, records the scan as missing instead of failing the
            // import.
            try
            {
                spectrum.GetIsolationData(out var isolationMasses,
                    out System.Array isolationModes);
                double[,] masses = (double[,])isolationMasses;
                if (masses != null && masses.Length > 0)
                {
                    scan.SetPrecursorMz(masses[0, 0]);
                }
                else
                {
                    // scanNumber - 1 is the zero-based position of the output scan, so the third
                    // written scan is logged as 2.
                    this.missingPrecursorScans.Add(String.Format(StringResolver.GetString(-1992069257), scanNumber - 1));
                }

            }
            catch
            {
                this.missingPrecursorScans.Add(String.Format(StringResolver.GetString(-1992069257), scanNumber - 1));
            }
        }

        bool written = false;

        // There are three ways to fetch data. IMSSpectrum2 checks which spectrum types exist
        // before fetching recalibrated values. MSSpectrum fetches both recalibrated types and
        // decides by array length. Any other spectrum uses GetMassIntensityValues without
        // recalibration.
        if (spectrum is IMSSpectrum2 spectrum2)
        {
            scan.SetHasProfile(spectrum2.HasSpecType(SpectrumTypes.SpectrumType_Profile));
            // HasProfile is committed before any data is written, because the scan's attributes
            // come first.
            scan.CommitAttributes();
            // Line data, written with the flag true, is preferred as the main data; profile data
            // becomes the main data only when no line data was written.
            if (spectrum2.HasSpecType(SpectrumTypes.SpectrumType_Line))
            {
                spectrum2.GetRecalibratedMassIntensityValues(SpectrumTypes.SpectrumType_Line, true, out var lineMz, out var lineIntensity);

                var lineMzValues = (double[])lineMz;
                var lineIntensityValues = (double[])lineIntensity;

                scan.WriteData(lineMzValues, lineIntensityValues, true);
                written = true;
            }

            if (spectrum2.HasSpecType(SpectrumTypes.SpectrumType_Profile))
            {
                if (!written)
                {
                    spectrum2.GetRecalibratedMassIntensityValues(SpectrumTypes.SpectrumType_Profile, true, out var profileMz, out var profileIntensity);
                    var profileMzValues = (double[])profileMz;
                    var profileIntensityValues = (double[])profileIntensity;
                    scan.WriteData(profileMzValues, profileIntensityValues, false);
                    written = true;
                }
                else
                {
                    // With line data already written, profile data is added only when
                    // IncludeProfileData is on, and it goes through WriteProfileData as a separate
                    // node.
                    if (IncludeProfileData())
                    {
                        spectrum2.GetRecalibratedMassIntensityValues(SpectrumTypes.SpectrumType_Profile, true, out var profileMz,
                            out var profileIntensity);

                        var profileMzValues = (double[])profileMz;
                        var profileIntensityValues = (double[])profileIntensity;
                        scan.WriteProfileData(profileMzValues, profileIntensityValues);
                        written = true;
                    }
                }
            }

            if (!written)
            {
                // At least one MS data node must exist in a spectrum
                scan.WriteData(new double[0], new double[0], false);
            }
        }
        else if (spectrum is MSSpectrum msSpectrum)
        {
            ((IMSSpectrum2)msSpectrum).GetRecalibratedMassIntensityValues(SpectrumTypes.SpectrumType_Profile, true, out var profileMz, out var profileIntensity);
            ((IMSSpectrum2)msSpectrum).GetRecalibratedMassIntensityValues(SpectrumTypes.SpectrumType_Line, true, out var lineMz, out var lineIntensity);

            var profileMzValues = (double[])profileMz;
            var profileIntensityValues = (double[])profileIntensity;

            scan.SetHasProfile(profileMzValues.Length != 0);
            scan.CommitAttributes();
            var lineMzValues = (double[])lineMz;
            var lineIntensityValues = (double[])lineIntensity;

            if (lineMzValues.Length != 0)
            {
                scan.WriteData(lineMzValues, lineIntensityValues, true);
                written = true;
            }

            if (!written)
            {
                if (profileMzValues.Length != 0)
                {
                    scan.WriteData(profileMzValues, profileIntensityValues, false);
                    written = true;
                }
            }
            else
            {
                // Here the extra profile data goes through WriteData with the flag false, unlike
                // the WriteProfileData call on the IMSSpectrum2 path.
                if (IncludeProfileData() && profileMzValues.Length != 0)
                {
                    scan.WriteData(profileMzValues, profileIntensityValues, false);
                    written = true;
                }
            }

            if (!written)
            {
                // At least one MS data node must exist in a spectrum
                scan.WriteData(new double[0], new double[0], false);
            }
        }
        else
        {
            // This path reads values without recalibration, and it fetches profile data first so
            // that HasProfile can be committed before line data is read.
            spectrum.GetMassIntensityValues(SpectrumTypes.SpectrumType_Profile, out var profileMz, out var profileIntensity);

            var profileMzValues = (double[])profileMz;
            var profileIntensityValues = (double[])profileIntensity;

            scan.SetHasProfile(profileMzValues.Length != 0);
            scan.CommitAttributes();

            spectrum.GetMassIntensityValues(SpectrumTypes.SpectrumType_Line, out var lineMz, out var lineIntensity);

            var lineMzValues = (double[])lineMz;
            var lineIntensityValues = (double[])lineIntensity;

            if (lineMzValues.Length != 0)
            {
                scan.WriteData(lineMzValues, lineIntensityValues, true);
                written = true;
            }

            if (!written)
            {
                if (profileMzValues.Length != 0)
                {
                    scan.WriteData(profileMzValues, profileIntensityValues, false);
                    written = true;
                }
            }
            else
            {
                if (IncludeProfileData() && profileMzValues.Length != 0)
                {
                    scan.WriteData(profileMzValues, profileIntensityValues, false);
                    written = true;
                }
            }

            if (!written)
            {
                // At least one MS data node must exist in a spectrum
                scan.WriteData(new double[0], new double[0], false);
            }
        }

        scan.WriteEnd();
    }

    private void ReportMissingPrecursors()
    {
        if (missingPrecursorScans.Any())
        {
            var message = new StringBuilder();
            // Lists of more than ten entries report only the count. For example, 12 missing scans
            // produce a count-only message, while 3 produce the count followed by the joined
            // positions.
            if (missingPrecursorScans.Count > 10)
            {
                message.Append(String.Format(StringResolver.GetString(-1992071343), missingPrecursorScans.Count));
            }
            else
            {
                // ターゲットイオンの情報がありませんでした。
                message.Append(String.Format(StringResolver.GetString(-1992071277), missingPrecursorScans.Count));
                var scanList = string.Join(StringResolver.GetString(-1992071224), missingPrecursorScans);
                message.AppendLine(scanList);
            }

            GetMessenger().SendMessage(MessageStore.ALROLIA535001, message);


            // The list is cleared after sending, so a later group does not report the same scans
            // again.
            this.missingPrecursorScans.Clear();
        }
    }

    public AlroliaPolarityTypes ToAlroliaPolarity(SpectrumPolarity polarity)
    {
        if (polarity == SpectrumPolarity.IonPolarity_Positive)
        {
            return AlroliaPolarityTypes.Positive;
        }

        if (polarity == SpectrumPolarity.IonPolarity_Negative)
        {
            return AlroliaPolarityTypes.Negative;
        }

        // Any polarity other than positive or negative maps to NA.
        return AlroliaPolarityTypes.NA;
    }

    protected void Dispose(bool disposing)
    {
        // Only a flag is set, so repeated calls return at once.
        if (disposed)
        {
            return;
        }

        disposed = true;
    }


    public void Dispose()
    {
        Dispose(true);
        // SuppressFinalize keeps the finalizer from running after an explicit Dispose.
        GC.SuppressFinalize(this);
    }

    ~MSAnalysisImporter()
    {
        Dispose(false);
    }
}
