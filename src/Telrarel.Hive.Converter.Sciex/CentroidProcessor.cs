/*
 * Turns a mass spectrum into centroid peaks. ProcessSpectrum first chooses a half window of 1 or
 * 2. ProcessPeaks then pads each gap in the raw profile with zero-intensity points, and SetProfile
 * stores the result in the shared working arrays. SmoothIntensities, searchMaxPoint,
 * getMaxPointOrder and centerLabelMust must run in that order: they smooth the profile, find
 * apexes, give each apex a labelled region, and reduce each region to one intensity-weighted mass
 * in Results. Non-continuum spectra, or those with fewer than 3 points, skip all of this and their
 * raw points are copied to Results. ToSparseTofArrays reads the same arrays and halfWindow, so it
 * belongs after a processing call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Clearcore2.Data;
using Clearcore2.Data.AnalystDataProvider;
using Clearcore2.Data.CommonInterfaces;
using Clearcore2.RawXYProcessing;
using Telrarel.ALROLIA.Common;

/// <summary>
/// 質量分析データのピーク抽出・センタ化アルゴリズム
/// </summary>
internal sealed class CentroidProcessor
{
    #region フィールド
    // アルゴリズムの動作設定フラグ
    private bool recordDetails;                    // 詳細情報記録フラグ
    /// <summary>
    /// Cast to XYData for step sizes and raw values, and used as the IRoundMassCalculator in the
    /// constructor.
    /// </summary>
    private MassSpectrum spectrum;                 // 解析対象の質量スペクトルデータ
    /// <summary>
    /// Set only in the constructor; when true, ProcessPeaks uses the Rounded fill variants.
    /// </summary>
    private bool massRounding;                     // 質量丸めフラグ
    /// <summary>
    /// True only after SetProfile. When false, the processing methods copy the raw points to
    /// Results unchanged.
    /// </summary>
    private bool continuumMode;                    // プロファイル処理済みフラグ
    /// <summary>
    /// Assigned only when the spectrum reports MassRoundingSupported, so it is non-null whenever
    /// massRounding is true.
    /// </summary>
    private IRoundMassCalculator roundMassCalculator;    // 質量丸め計算器

    // 計算結果を格納するフィールド
    private int[] peakIndices;               // 極大点インデックス（強度降順）
    /// <summary>
    /// -1 means unassigned. Any other value is the index of the apex whose region owns the point,
    /// which centerLabelMust reads back as an index into smoothedIntensities.
    /// </summary>
    private int[] regionIds;                 // ピーク領域ラベル
    private double[] xValues;                // 質量/電荷比(m/z)データ
    /// <summary>
    /// The padded profile from SetProfile; inserted padding points hold 0.
    /// </summary>
    private double[] rawIntensities;         // 補間済み強度データ
    private double[] smoothedIntensities;    // 移動平均強度データ
    private int pointCount;                  // 配列長
    /// <summary>
    /// Stored as a fraction from 0 to 1. It sets the centroid baseline, helps choose halfWindow and
    /// picks the ratio in searchNextPoint.
    /// </summary>
    private double threshold = 0.5;          // ピーク高さ閾値 (0.5 = 50%)

    // 処理パラメータ
    private int halfWindow;      // ウィンドウサイズ計算用パラメータ
    /// <summary>
    /// Always halfWindow*2+1, so 3 or 5.
    /// </summary>
    private int windowSize;      // 平滑化ウィンドウサイズ
    #endregion
    #region パブリックプロパティ
    // フラグプロパティ群
    /// <summary>詳細情報記録フラグの取得・設定</summary>
    public bool GetRecordDetails() => recordDetails;
    public void SetRecordDetails(bool value) => recordDetails = value;
    private bool GetMassRounding() => massRounding;
    private void SetMassRounding(bool value) => massRounding = value;
    public bool GetContinuumMode() => continuumMode;
    public void SetContinuumMode(bool value) => continuumMode = value;
    private IRoundMassCalculator GetRoundMassCalculator() => roundMassCalculator;
    private void SetRoundMassCalculator(IRoundMassCalculator value) => roundMassCalculator = value;


    /// <summary>極大点インデックス配列の取得・設定</summary>
    public int[] GetPeakIndices() => peakIndices;
    public void SetPeakIndices(int[] value) => peakIndices = value;

    /// <summary>ピーク領域ラベル配列の取得・設定</summary>
    public int[] GetRegionIds() => regionIds;
    public void SetRegionIds(int[] value) => regionIds = value;

    /// <summary>m/z配列の取得・設定</summary>
    public double[] GetXValues() => xValues;
    public void SetXValues(double[] value) => xValues = value;

    /// <summary>補間済み強度配列の取得・設定</summary>
    public double[] GetRawIntensities() => rawIntensities;
    public void SetRawIntensities(double[] value) => rawIntensities = value;

    /// <summary>移動平均強度配列の取得・設定</summary>
    public double[] GetSmoothedIntensities() => smoothedIntensities;
    public void SetSmoothedIntensities(double[] value) => smoothedIntensities = value;

    /// <summary>配列の有効長の取得・設定</summary>
    public int GetPointCount() => pointCount;
    public void SetPointCount(int value) => pointCount = value;

    // ピーク高さ閾値（0～100%をdouble型で管理）
    public double GetThresholdPercent() => threshold * 100.0;
    public void SetThresholdPercent(double value)
    {
        // Both ends, 0 and 100, are accepted; anything outside throws.
        if (value < 0.0 || value > 100.0)
        {
            throw new RawDataAccessException(MessageStore.ALROLIA541010, null, null, new ArgumentException("percent は 0～100 の範囲で指定してください。"));
        }
        threshold = value / 100.0;
    }
    #endregion

    #region 結果
    /// <summary>各点の情報リスト</summary>
    public List<CentroidPeak> GetPeaks() => peaks;
    public void SetPeaks(List<CentroidPeak> value) { peaks = value; }
    private List<CentroidPeak> peaks;

    /// <summary>ピーク詳細情報リスト</summary>
    public List<PeakDetail> GetPeakDetails() => peakDetails;
    public void SetPeakDetails(List<PeakDetail> value) { peakDetails = value; }
    private List<PeakDetail> peakDetails;

    /// <summary>センタ化結果リスト</summary>
    public List<ProfilePoint> GetResults() => results;
    public void SetResults(List<ProfilePoint> value) { results = value; }
    private List<ProfilePoint> results;

    /// <summary>
    /// Multiplier for the initial capacity of the padded arrays; AppendPoint grows them past this
    /// when needed.
    /// </summary>
    public int Oversampling = 3;

    /// <summary>
    /// Splits Results into parallel mass and intensity arrays, so it needs Results to have been set
    /// by ProcessSpectrum or DetectPeaksOnly.
    /// </summary>
    public (double[], double[]) GetResultArrays()
    {
        var list = GetResults();
        return (list.Select(point => point.GetMass()).ToArray(), list.Select(point => point.GetIntensity()).ToArray());
    }
    #endregion

    #region コンストラクタ

    public CentroidProcessor(MassSpectrum massSpectrum)
    {
        spectrum = massSpectrum;

        // The spectrum is assigned directly to the interface, so rounding is switched on only when
        // the spectrum itself says it supports it.
        IRoundMassCalculator calculator = massSpectrum;
        if (calculator != null && calculator.MassRoundingSupported)
        {
            this.SetRoundMassCalculator(calculator);
            SetMassRounding(true);
        }
    }

    #endregion

    #region 処理

    /// <summary>
    /// Encodes the profile as time-of-flight bin indices stored as differences from the previous
    /// bin. With halfWindow 1, every point is kept. Otherwise only points that are nonzero or next
    /// to a nonzero point are kept, and the first and last points are dropped.
    /// </summary>
    public void ToSparseTofArrays(DefaultTofCalibration calibration, out int[] timeDeltas, out double[] intensities)
    {
        int index, previous, current;
        if (halfWindow == 1)
        {
            timeDeltas = new int[GetXValues().Length];
            intensities = new double[GetRawIntensities().Length];
            Array.Copy(GetRawIntensities(), intensities, GetRawIntensities().Length);
            previous = 0;
            for (index = 0; index < timeDeltas.Length; index++)
            {
                // previous starts at 0, so the first delta is the absolute bin. For bins 100 and
                // 103 the deltas are 100 and 3.
                current = ComputeTofIndex(GetXValues()[index], calibration.CalA, calibration.CalT0, calibration.TimeResolution);
                timeDeltas[index] = current - previous;
                previous = current;
            }
        }
        else
        {
            timeDeltas = new int[GetXValues().Length];
            intensities = new double[GetXValues().Length];
            int lastTime = 0;
            int count = 0;
            // Stops one short of each end so that index-1 and index+1 stay in range.
            for (index = 1; index < GetPointCount() - 1; index++)
            {
                // Long zero runs shrink to their edges. For intensities 0,0,5,0,0,0 only indices
                // 1, 2 and 3 are kept.
                if (GetRawIntensities()[index] != 0.0 || GetRawIntensities()[index - 1] != 0.0 || GetRawIntensities()[index + 1] != 0.0)
                {
                    int time = ComputeTofIndex(GetXValues()[index], calibration.CalA, calibration.CalT0, calibration.TimeResolution);
                    timeDeltas[count] = time - lastTime;
                    // The value is narrowed to single precision before being stored back as
                    // double.
                    intensities[count] = (float)GetRawIntensities()[index];
                    count++;
                    lastTime = time;
                }
            }
            // Arrays were sized for every point; trimming leaves only the kept entries.
            Array.Resize(ref timeDeltas, count);
            Array.Resize(ref intensities, count);
        }
    }

    /// <summary>
    /// width 1 inserts at most one zero point on each side of a gap, and width 2 up to two. Early
    /// returns leave continuumMode false.
    /// </summary>
    public void ProcessPeaks(int width)
    {
        if (width <= 0 || width > 2)
        {
            throw new RawDataAccessException(MessageStore.ALROLIA541011, null, null, new ArgumentException("deleteWidth は 1 か 2 で指定してください。"));
        }

        if (((XYData)spectrum).ContinuumData == false)
        {
            SetContinuumMode(false);
            return;
        }

        double[] masses = ((XYData)spectrum).GetActualXValues();
        double[] intensities = ((XYData)spectrum).GetActualYValues();
        // Fewer than 3 points is treated the same as centroided input.
        if (masses.Length < 3)
        {
            SetContinuumMode(false);
            return;
        }

        if (GetMassRounding())
        {
            if (width == 1)
            {
                FillGapsRounded(masses, intensities);
                return;
            }
            FillWideGapsRounded(masses, intensities);
        }
        else
        {
            if (width == 1)
            {
                FillGaps(masses, intensities);
                return;
            }
            FillWideGaps(masses, intensities);
        }
    }

    /// <summary>
    /// Writes at count and advances it. When full, the arrays grow to 1.5 times count, e.g. from 30
    /// to 45 entries.
    /// </summary>
    private void AppendPoint(ref double[] masses, ref double[] intensities, ref int count, double mass, double intensity)
    {
        if (masses.Length <= count)
        {
            Array.Resize(ref masses, (int)((double)count * 1.5));
            Array.Resize(ref intensities, (int)((double)count * 1.5));
        }
        masses[count] = mass;
        intensities[count] = intensity;
        count++;
    }

    /// <summary>
    /// Same growth rule as AppendPoint, but the stored mass passes through the rounding calculator.
    /// </summary>
    private void AppendRoundedPoint(ref double[] masses, ref double[] intensities, ref int count, double mass, double intensity)
    {
        if (masses.Length <= count)
        {
            Array.Resize(ref masses, (int)((double)count * 1.5));
            Array.Resize(ref intensities, (int)((double)count * 1.5));
        }
        masses[count] = GetRoundMassCalculator().Round(mass);
        intensities[count] = intensity;
        count++;
    }

    private void TrimPoints(ref double[] masses, ref double[] intensities, int count)
    {
        Array.Resize(ref masses, count);
        Array.Resize(ref intensities, count);
    }

    /// <summary>
    /// Installs the padded arrays as the working profile and allocates a zeroed smoothing array.
    /// Every label is reset to -1, which getMaxPointOrder relies on to detect unclaimed points.
    /// </summary>
    private void SetProfile(double[] masses, double[] intensities)
    {
        SetXValues(masses);
        SetRawIntensities(intensities);
        SetPointCount(GetXValues().Length);
        SetSmoothedIntensities(new double[GetPointCount()]);
        SetRegionIds(new int[GetPointCount()]);
        for (int index = 0; index < GetRegionIds().Length; index++)
        {
            GetRegionIds()[index] = -1;
        }
        SetContinuumMode(true);
    }

    /// <summary>
    /// For each raw point, a zero point one step before is inserted if the last emitted mass is
    /// more than half a step away, and one a step after if the next raw mass is further than half a
    /// step beyond it. With step 0.1 and masses 10.0, 10.1, 10.5 the output is 9.9, 10.0, 10.1,
    /// 10.2, 10.4, 10.5, 10.6.
    /// </summary>
    private void FillGaps(double[] masses, double[] intensities)
    {
        double neighbor = 0.0;
        double step = 0.0;
        double mass = 0.0;
        double lastMass = 0.0;
        double[] newMasses = new double[masses.Length * Oversampling];
        double[] newIntensities = new double[masses.Length * Oversampling];
        int count = 0;
        for (int index = 0; index < masses.Length - 1; index++)
        {
            mass = masses[index];
            // The step is queried for the first point and afterwards only when a point has moved
            // at least one step from its predecessor; otherwise the previous step is reused.
            if (index == 0)
            {
                step = ((XYData)spectrum).GetStepSize(mass);
            }
            else if (mass >= masses[index - 1] + step)
            {
                step = ((XYData)spectrum).GetStepSize(mass);
            }
            neighbor = mass - step;
            // lastMass starts at 0, so the first point gets a leading zero whenever its mass
            // exceeds 1.5 steps.
            if (lastMass + step / 2.0 < neighbor)
            {
                AppendPoint(ref newMasses, ref newIntensities, ref count, neighbor, 0.0);
            }
            AppendPoint(ref newMasses, ref newIntensities, ref count, mass, intensities[index]);
            neighbor = mass + step;
            if (masses[index + 1] - step / 2.0 > neighbor)
            {
                AppendPoint(ref newMasses, ref newIntensities, ref count, neighbor, 0.0);
                lastMass = neighbor;
                // Keeps lastMass on the inserted trailing zero, so the next point does not add a
                // second zero right beside it.
                continue;
            }
            lastMass = mass;
        }
        // The last point has no successor to compare with, so it always receives a trailing zero
        // at mass plus one step.
        mass = masses.Last();
        step = ((XYData)spectrum).GetStepSize(mass);
        neighbor = mass - step;
        if (lastMass + step / 2.0 < neighbor)
        {
            AppendPoint(ref newMasses, ref newIntensities, ref count, neighbor, 0.0);
        }
        AppendPoint(ref newMasses, ref newIntensities, ref count, mass, intensities.Last());
        AppendPoint(ref newMasses, ref newIntensities, ref count, mass + step, 0.0);
        TrimPoints(ref newMasses, ref newIntensities, count);
        SetProfile(newMasses, newIntensities);
    }

    /// <summary>
    /// Like FillGaps, but it can add two zero points per side and queries the step at every new
    /// position. With step 0.1, lastMass 10.0 and next mass 10.5, it inserts 10.3 and 10.4 before
    /// 10.5.
    /// </summary>
    private void FillWideGaps(double[] masses, double[] intensities)
    {
        double inner = 0.0;
        double lastMass = 0.0;
        double step = 0.0;
        double mass = 0.0;
        double outer;
        double[] newMasses = new double[masses.Length * Oversampling];
        double[] newIntensities = new double[masses.Length * Oversampling];
        int count = 0;
        for (int index = 0; index < masses.Length - 1; index++)
        {
            mass = masses[index];
            step = ((XYData)spectrum).GetStepSize(mass);
            inner = mass - step;
            if (lastMass + step / 2.0 < inner)
            {
                // The outer point is tested against lastMass; inner is then rebuilt as outer plus
                // the step there, so both sit on that step grid even when outer itself is not
                // added.
                step = ((XYData)spectrum).GetStepSize(inner);
                outer = inner - step;
                if (lastMass + step / 2.0 < outer)
                {
                    AppendPoint(ref newMasses, ref newIntensities, ref count, outer, 0.0);
                    step = ((XYData)spectrum).GetStepSize(outer);
                    inner = outer + step;
                }
                else
                {
                    step = ((XYData)spectrum).GetStepSize(outer);
                    inner = outer + step;
                }
                AppendPoint(ref newMasses, ref newIntensities, ref count, inner, 0.0);
            }
            AppendPoint(ref newMasses, ref newIntensities, ref count, mass, intensities[index]);
            step = ((XYData)spectrum).GetStepSize(mass);
            inner = mass + step;
            // On the trailing side, inner is always added once the gap is wide enough; outer is
            // added only if the next raw mass is still more than half a step beyond it.
            if (masses[index + 1] - step / 2.0 > inner)
            {
                step = ((XYData)spectrum).GetStepSize(inner);
                outer = inner + step;
                AppendPoint(ref newMasses, ref newIntensities, ref count, inner, 0.0);
                if (masses[index + 1] - step / 2.0 > outer)
                {
                    AppendPoint(ref newMasses, ref newIntensities, ref count, outer, 0.0);
                    lastMass = outer;
                }
                else
                {
                    lastMass = inner;
                }
            }
            else
            {
                lastMass = mass;
            }
        }
        // The end uses a separate innerStep so that step still holds the last point's step for the
        // two trailing zeros.
        mass = masses.Last();
        step = ((XYData)spectrum).GetStepSize(mass);
        inner = mass - step;
        if (lastMass + step / 2.0 < inner)
        {
            double innerStep = ((XYData)spectrum).GetStepSize(inner);
            outer = inner - innerStep;
            if (lastMass + innerStep / 2.0 < outer)
            {
                AppendPoint(ref newMasses, ref newIntensities, ref count, outer, 0.0);
                innerStep = ((XYData)spectrum).GetStepSize(outer);
                inner = outer + innerStep;
            }
            else
            {
                innerStep = ((XYData)spectrum).GetStepSize(outer);
                inner = outer + innerStep;
            }
            AppendPoint(ref newMasses, ref newIntensities, ref count, inner, 0.0);
        }
        AppendPoint(ref newMasses, ref newIntensities, ref count, mass, intensities.Last());
        AppendPoint(ref newMasses, ref newIntensities, ref count, mass + step, 0.0);
        // The second trailing zero is spaced by the step measured at the first trailing zero.
        AppendPoint(ref newMasses, ref newIntensities, ref count, mass + step + ((XYData)spectrum).GetStepSize(mass + step), 0.0);
        TrimPoints(ref newMasses, ref newIntensities, count);
        SetProfile(newMasses, newIntensities);
    }

    /// <summary>
    /// Same as FillGaps, but stored masses are rounded; the gap tests still compare unrounded
    /// masses.
    /// </summary>
    private void FillGapsRounded(double[] masses, double[] intensities)
    {
        double neighbor = 0.0;
        double step = 0.0;
        double mass = 0.0;
        double lastMass = 0.0;
        double[] newMasses = new double[masses.Length * Oversampling];
        double[] newIntensities = new double[masses.Length * Oversampling];
        int count = 0;
        for (int index = 0; index < masses.Length - 1; index++)
        {
            mass = masses[index];
            if (index == 0)
            {
                step = ((XYData)spectrum).GetStepSize(mass);
            }
            else if (mass >= masses[index - 1] + step)
            {
                step = ((XYData)spectrum).GetStepSize(mass);
            }
            neighbor = mass - step;
            if (lastMass + step / 2.0 < neighbor)
            {
                AppendRoundedPoint(ref newMasses, ref newIntensities, ref count, neighbor, 0.0);
            }
            AppendRoundedPoint(ref newMasses, ref newIntensities, ref count, mass, intensities[index]);
            neighbor = mass + step;
            if (masses[index + 1] - step / 2.0 > neighbor)
            {
                AppendRoundedPoint(ref newMasses, ref newIntensities, ref count, neighbor, 0.0);
                lastMass = neighbor;
                continue;
            }
            lastMass = mass;
        }
        mass = masses.Last();
        step = ((XYData)spectrum).GetStepSize(mass);
        neighbor = mass - step;
        if (lastMass + step / 2.0 < neighbor)
        {
            AppendRoundedPoint(ref newMasses, ref newIntensities, ref count, neighbor, 0.0);
        }
        AppendRoundedPoint(ref newMasses, ref newIntensities, ref count, mass, intensities.Last());
        AppendRoundedPoint(ref newMasses, ref newIntensities, ref count, mass + step, 0.0);
        TrimPoints(ref newMasses, ref newIntensities, count);
        SetProfile(newMasses, newIntensities);
    }

    /// <summary>
    /// Same as FillWideGaps, but stored masses are rounded; the gap tests still compare unrounded
    /// masses.
    /// </summary>
    private void FillWideGapsRounded(double[] masses, double[] intensities)
    {
        double inner = 0.0;
        double lastMass = 0.0;
        double step = 0.0;
        double mass = 0.0;
        double outer;
        double[] newMasses = new double[masses.Length * Oversampling];
        double[] newIntensities = new double[masses.Length * Oversampling];
        int count = 0;
        for (int index = 0; index < masses.Length - 1; index++)
        {
            mass = masses[index];
            step = ((XYData)spectrum).GetStepSize(mass);
            inner = mass - step;
            if (lastMass + step / 2.0 < inner)
            {
                step = ((XYData)spectrum).GetStepSize(inner);
                outer = inner - step;
                if (lastMass + step / 2.0 < outer)
                {
                    AppendRoundedPoint(ref newMasses, ref newIntensities, ref count, outer, 0.0);
                    step = ((XYData)spectrum).GetStepSize(outer);
                    inner = outer + step;
                }
                else
                {
                    step = ((XYData)spectrum).GetStepSize(outer);
                    inner = outer + step;
                }
                AppendRoundedPoint(ref newMasses, ref newIntensities, ref count, inner, 0.0);
            }
            AppendRoundedPoint(ref newMasses, ref newIntensities, ref count, mass, intensities[index]);
            step = ((XYData)spectrum).GetStepSize(mass);
            inner = mass + step;
            if (masses[index + 1] - step / 2.0 > inner)
            {
                step = ((XYData)spectrum).GetStepSize(inner);
                outer = inner + step;
                AppendRoundedPoint(ref newMasses, ref newIntensities, ref count, inner, 0.0);
                if (masses[index + 1] - step / 2.0 > outer)
                {
                    AppendRoundedPoint(ref newMasses, ref newIntensities, ref count, outer, 0.0);
                    lastMass = outer;
                }
                else
                {
                    lastMass = inner;
                }
            }
            else
            {
                lastMass = mass;
            }
        }
        mass = masses.Last();
        step = ((XYData)spectrum).GetStepSize(mass);
        inner = mass - step;
        if (lastMass + step / 2.0 < inner)
        {
            double innerStep = ((XYData)spectrum).GetStepSize(inner);
            outer = inner - innerStep;
            if (lastMass + innerStep / 2.0 < outer)
            {
                AppendRoundedPoint(ref newMasses, ref newIntensities, ref count, outer, 0.0);
                innerStep = ((XYData)spectrum).GetStepSize(outer);
                inner = outer + innerStep;
            }
            else
            {
                innerStep = ((XYData)spectrum).GetStepSize(outer);
                inner = outer + innerStep;
            }
            AppendRoundedPoint(ref newMasses, ref newIntensities, ref count, inner, 0.0);
        }
        AppendRoundedPoint(ref newMasses, ref newIntensities, ref count, mass, intensities.Last());
        AppendRoundedPoint(ref newMasses, ref newIntensities, ref count, mass + step, 0.0);
        AppendRoundedPoint(ref newMasses, ref newIntensities, ref count, mass + step + ((XYData)spectrum).GetStepSize(mass + step), 0.0);
        TrimPoints(ref newMasses, ref newIntensities, count);
        SetProfile(newMasses, newIntensities);
    }

    private int ComputeTofIndex(double mass, double calA, double calT0, double timeResolution)
    {
        // Flight time is sqrt(mass)/calA + calT0, divided by the time resolution. Adding 0.5
        // before the int cast rounds non-negative values to the nearest bin, e.g. mass 100, calA
        // 0.5, calT0 0 and resolution 1 give 20.5 and bin 20.
        return (int)((Math.Sqrt(mass) / calA + calT0) / timeResolution + 0.5);
    }

    /// <summary>
    /// Centred moving average of width 2*halfWidth+1 kept as a running sum over a ring buffer. Raw
    /// values before halfWidth are never added, and positions past the end count as zero. With
    /// halfWidth 1 and raw 0,3,6,3,0 the result is 1,3,4,3,1.
    /// </summary>
    public void SmoothIntensities(int halfWidth)
    {
        int width = halfWidth * 2 + 1;
        if (halfWidth < 0)
        {
            throw new RawDataAccessException(MessageStore.ALROLIA541012, null, null, new ArgumentException("masterPointNumber は 0 以上で指定してください。"));
        }
        // A half width of 0, or a profile shorter than the window, copies the raw values
        // unchanged.
        if (halfWidth == 0 || GetPointCount() < width)
        {
            for (int index = 0; index < GetPointCount(); index++)
            {
                GetSmoothedIntensities()[index] = GetRawIntensities()[index];
            }
            return;
        }
        double[] buffer = new double[width];
        int position = 0;
        double sum = 0.0;
        for (int index = halfWidth; index < GetRawIntensities().Length; index++)
        {
            if (position >= width)
            {
                position = 0;
            }
            // position always points at the oldest buffered value, so it is removed before the
            // newest is added.
            sum -= buffer[position];
            sum += GetRawIntensities()[index];
            buffer[position] = GetRawIntensities()[index];
            position++;
            GetSmoothedIntensities()[index - halfWidth] = sum / (double)width;
        }
        // The tail removes the oldest values without adding new ones, which fills the last
        // halfWidth outputs.
        for (int remaining = halfWidth; remaining > 0; remaining--)
        {
            if (position >= width)
            {
                position = 0;
            }
            sum -= buffer[position];
            position++;
            GetSmoothedIntensities()[GetRawIntensities().Length - remaining] = sum / (double)width;
        }
    }

    public void ProcessSpectrum()
    {
        // Uses 2 only when the step at m/z 100 is under 0.01 and the threshold is at most 50%;
        // this gives two-point padding and a 5-point average instead of one-point padding and a
        // 3-point average.
        halfWindow = ((((XYData)spectrum).GetStepSize(100.0) < 0.01 && threshold <= 0.5) ? 2 : 1);
        windowSize = halfWindow * 2 + 1;
        ProcessPeaks(halfWindow);
        SetResults(new List<ProfilePoint>());
        if (GetRecordDetails())
        {
            SetPeakDetails(new List<PeakDetail>());
        }

        // Centroided or too-short input yields its raw points as results; no labelling is done.
        if (!GetContinuumMode())
        {
            double[] masses = ((XYData)spectrum).GetActualXValues();
            double[] intensities = ((XYData)spectrum).GetActualYValues();
            for (int index = 0; index < masses.Length; index++)
            {
                GetResults().Add(new ProfilePoint(masses[index], intensities[index]));
            }
            return;
        }

        SmoothIntensities(halfWindow);
        searchMaxPoint();
        getMaxPointOrder();
        centerLabelMust();
        // Records one entry per profile point with its label and smoothed value.
        if (GetRecordDetails())
        {
            SetPeaks(new List<CentroidPeak>());
            for (int index = 0; index < GetPointCount(); index++)
            {
                List<CentroidPeak> peakList = GetPeaks();
                CentroidPeak peak = new CentroidPeak(GetXValues()[index], GetRawIntensities()[index]);
                peak.SetRegionId(GetRegionIds()[index]);
                peak.SetSmoothedIntensity(GetSmoothedIntensities()[index]);
                peakList.Add(peak);
            }
        }
    }

    /// <summary>
    /// Runs the same steps as ProcessSpectrum up to region labelling but never computes centroids,
    /// so for continuum data Results stays empty and the output is read from GetPeakIndices and
    /// GetRegionIds.
    /// </summary>
    public void DetectPeaksOnly()
    {
        halfWindow = ((((XYData)spectrum).GetStepSize(100.0) < 0.01 && threshold <= 0.5) ? 2 : 1);
        windowSize = halfWindow * 2 + 1;
        ProcessPeaks(halfWindow);
        SetResults(new List<ProfilePoint>());
        if (GetRecordDetails())
        {
            SetPeakDetails(new List<PeakDetail>());
        }
        if (!GetContinuumMode())
        {
            double[] masses = ((XYData)spectrum).GetActualXValues();
            double[] intensities = ((XYData)spectrum).GetActualYValues();
            for (int index = 0; index < masses.Length; index++)
            {
                GetResults().Add(new ProfilePoint(masses[index], intensities[index]));
            }
            return;
        }
        SmoothIntensities(halfWindow);
        searchMaxPoint();
        getMaxPointOrder();
    }

    /// <summary>
    /// An apex must be strictly above its left neighbour and at least equal to its right one, so a
    /// flat top reports only its first point; the two end points can never be apexes.
    /// </summary>
    private void searchMaxPoint()
    {
        int[] indices = new int[GetPointCount()];
        double[] heights = new double[GetPointCount()];
        int count = 0;
        for (int index = 1; index < GetPointCount() - 1; index++)
        {
            if (GetSmoothedIntensities()[index] > GetSmoothedIntensities()[index - 1] && GetSmoothedIntensities()[index] >= GetSmoothedIntensities()[index + 1])
            {
                indices[count] = index;
                heights[count] = GetSmoothedIntensities()[index];
                count++;
            }
        }
        // トリミング
        Array.Resize(ref indices, count);
        Array.Resize(ref heights, count);
        // 高強度側から降順ソート
        SortNumberArray.Sort(heights, indices);
        // getMaxPointOrder walks this array from the front, so its order decides which apex claims
        // contested points first.
        Array.Reverse(indices);
        SetPeakIndices(indices);
    }

    /// <summary>
    /// Each apex that is still unlabelled scans both ways down to 85% of its height. If a scan
    /// stops on an existing region, the apex joins it; otherwise it gets a new region bounded by
    /// searchNextPoint and createWorkNewLabel and labelled with its own index. Apexes already
    /// inside a region are skipped.
    /// </summary>
    private void getMaxPointOrder()
    {
        for (int order = 0; order < GetPeakIndices().Length; order++)
        {
            int peak = GetPeakIndices()[order];
            if (GetRegionIds()[peak] == -1)
            {
                int left = searchStopPoint(peak, 0.85);
                int right = searchStopPoint(peak, 0.85, forward: true);
                int leftLabel = GetRegionIds()[left];
                int rightLabel = GetRegionIds()[right];
                if (leftLabel != -1 && rightLabel != -1)
                {
                    // Joins the side whose region is nearer in mass. With the apex at 500.2, left
                    // at 500.0 and right at 500.5, 0.2 < 0.3, so the left label covers left
                    // through right-1.
                    if (GetXValues()[peak] - GetXValues()[left] < GetXValues()[right] - GetXValues()[peak])
                    {
                        sameOrderLabel(left, right - 1, leftLabel);
                    }
                    else
                    {
                        sameOrderLabel(left + 1, right, rightLabel);
                    }
                }
                else if (leftLabel != -1)
                {
                    sameOrderLabel(left, right, leftLabel);
                }
                else if (rightLabel != -1)
                {
                    sameOrderLabel(left, right, rightLabel);
                }
                else
                {
                    left = searchNextPoint(peak);
                    right = searchNextPoint(peak, forward: true);
                    createWorkNewLabel(ref left, ref right);
                    sameOrderLabel(left, right, peak);
                }
            }
        }
    }

    /// <summary>
    /// Walks while points are unlabelled, above ratio times the start height, evenly spaced (under
    /// 1.5 steps) and away from the array ends. If it stops on a labelled point at or below the
    /// limit, it steps back. If that point is above the limit, it steps back only when the
    /// neighbouring region's maximum lies more than 0.75 m/z away, which keeps separate nearby
    /// peaks apart.
    /// </summary>
    private int searchStopPoint(int start, double ratio, bool forward = false)
    {
        double step = ((XYData)spectrum).GetStepSize(GetXValues()[start]);
        int index = start;
        double limit = GetSmoothedIntensities()[start] * ratio;
        int direction = (forward ? 1 : (-1));
        while (index > 0 && index < GetPointCount() - 1 && GetRegionIds()[index] == -1 && GetSmoothedIntensities()[index] > limit && Math.Abs(GetXValues()[index + direction] - GetXValues()[index]) < step * 1.5)
        {
            index += direction;
        }
        if (GetRegionIds()[index] != -1)
        {
            if (GetSmoothedIntensities()[index] <= limit)
            {
                index -= direction;
            }
            else
            {
                int maxIndex = maxPointIn(index, forward);
                if (Math.Abs(GetXValues()[maxIndex] - GetXValues()[start]) > 0.75)
                {
                    index -= direction;
                }
            }
        }
        return index;
    }

    /// <summary>
    /// Scans the contiguous run sharing the start's label in one direction and returns the highest
    /// smoothed point; on ties the one found first is kept.
    /// </summary>
    private int maxPointIn(int start, bool forward)
    {
        int maxIndex = start;
        double maxValue = GetSmoothedIntensities()[start];
        int label = GetRegionIds()[start];
        if (!forward)
        {
            int index;
            for (index = start - 1; index >= 0 && GetRegionIds()[index] == label; index--)
            {
                if (GetSmoothedIntensities()[index] > maxValue)
                {
                    maxIndex = index;
                    maxValue = GetSmoothedIntensities()[index];
                }
            }
        }
        else
        {
            int index;
            for (index = start + 1; index < GetPointCount() && GetRegionIds()[index] == label; index++)
            {
                if (GetSmoothedIntensities()[index] > maxValue)
                {
                    maxIndex = index;
                    maxValue = GetSmoothedIntensities()[index];
                }
            }
        }
        return maxIndex;
    }

    /// <summary>
    /// The ratio is 0.25 for thresholds under about 50%, 0.5 up to 75% and 0.7 above. The walk
    /// continues while values stay above the limit, do not rise above height, are unlabelled, lie
    /// within getAbsValue of the start and are evenly spaced.
    /// </summary>
    private int searchNextPoint(int start, bool forward = false)
    {
        int index;
        int minIndex = -1;
        double ratio = ((!(threshold < 0.4999)) ? ((threshold <= 0.75) ? 0.5 : 0.7) : 0.25);
        double startMass = GetXValues()[start];
        double height = GetSmoothedIntensities()[start];
        double step = ((XYData)spectrum).GetStepSize(startMass);
        double range = getAbsValue(step);
        double limit = ratio * height;
        int direction = forward ? 1 : (-1);
        for (index = start + direction; index > 0 && index < GetPointCount() - 1 && GetSmoothedIntensities()[index] > limit && GetSmoothedIntensities()[index] <= height && GetRegionIds()[index] == -1 && Math.Abs(GetXValues()[index] - startMass) < range && Math.Abs(GetXValues()[index - direction] - GetXValues()[index]) < 1.5 * step; index += direction)
        {
            // Each point under 1.33 times the limit lowers the ceiling by a quarter. For an apex
            // of 1000 and ratio 0.5, the limit is 500; a point at 600 drops height to 750, so
            // later points may not exceed 750.
            if (GetSmoothedIntensities()[index] < limit * 1.33)
            {
                height *= 0.75;
            }
            if (minIndex == -1 || GetSmoothedIntensities()[index] < GetSmoothedIntensities()[minIndex])
            {
                minIndex = index;
            }
        }
        // If the walk ended on a point still above the limit, or at a wide gap, the lowest point
        // seen is returned instead, or the last accepted point if none was seen. A point at or
        // below the limit is returned as the boundary itself.
        if (GetSmoothedIntensities()[index] > limit || Math.Abs(GetXValues()[index - direction] - GetXValues()[index]) > 1.5 * step)
        {
            index = ((minIndex > 0) ? minIndex : (index - direction));
        }
        return index;
    }

    /// <summary>
    /// Maximum search distance in m/z by step size: 0.02 gives 0.2, 0.05 gives 0.3, 0.1 gives 0.8,
    /// 0.3 gives 1.0, and larger steps give four steps (1.0 gives 4.0).
    /// </summary>
    private double getAbsValue(double step)
    {
        if (step < 0.031)
        {
            return 0.2;
        }
        if (step < 0.061)
        {
            return 0.3;
        }
        if (step < 0.21)
        {
            return 0.8;
        }
        if (step < 0.51)
        {
            return 1.0;
        }
        return step * 4.0;
    }

    /// <summary>
    /// Pushes each bound outward while points are unlabelled, do not rise going outward and are
    /// spaced within half a step of one step. It then pulls the bound back past points whose
    /// smoothed value is exactly zero, so a region does not start or end on empty padding.
    /// </summary>
    private void createWorkNewLabel(ref int left, ref int right)
    {
        double step = ((XYData)spectrum).GetStepSize(GetXValues()[left]);
        left--;
        while (left >= 0 && GetRegionIds()[left] == -1 && GetSmoothedIntensities()[left] <= GetSmoothedIntensities()[left + 1] && Math.Abs(GetXValues()[left + 1] - GetXValues()[left] - step) < step / 2.0)
        {
            left--;
        }
        left++;
        while (left < GetPointCount() && GetRegionIds()[left] == -1 && GetSmoothedIntensities()[left] == 0.0)
        {
            left++;
        }
        step = ((XYData)spectrum).GetStepSize(GetXValues()[right]);
        right++;
        while (right < GetPointCount() && GetRegionIds()[right] == -1 && GetSmoothedIntensities()[right] <= GetSmoothedIntensities()[right - 1] && Math.Abs(GetXValues()[right] - GetXValues()[right - 1] - step) < step / 2.0)
        {
            right++;
        }
        right--;
        while (right >= 0 && GetRegionIds()[right] == -1 && GetSmoothedIntensities()[right] == 0.0)
        {
            right--;
        }
    }

    /// <summary>
    /// Inclusive on both ends and overwrites any label already present.
    /// </summary>
    private void sameOrderLabel(int from, int to, int label)
    {
        for (int index = from; index <= to; index++)
        {
            GetRegionIds()[index] = label;
        }
    }

    /// <summary>
    /// Handles each run of identical labels once; the label is the apex index. The run is trimmed
    /// of zero raw intensities at both edges, and its maximum raw intensity becomes the reported
    /// height. The centroid weights every point by its smoothed value minus threshold times the
    /// apex's smoothed value.
    /// </summary>
    private void centerLabelMust()
    {
        for (int index = 0; index < GetPointCount(); index++)
        {
            if (GetRegionIds()[index] == -1)
            {
                continue;
            }
            int start = index;
            int peak = GetRegionIds()[start];
            int end;
            for (end = start + 1; end < GetPointCount() && GetRegionIds()[end] == peak; end++)
            {
            }
            end--;
            index = end;
            // Single-point runs yield no result.
            if (end <= start)
            {
                continue;
            }
            int first;
            int last = end;
            for (first = start; GetRawIntensities()[first] == 0.0; first++)
            {
                if (first >= GetPointCount())
                {
                    break;
                }
            }
            for (; GetRawIntensities()[last] == 0.0 && last > 0; last--)
            {
            }
            // Skips regions that hold at most one nonzero raw point after trimming.
            if (first >= last)
            {
                continue;
            }
            double maxIntensity = 0.0;
            int maxIndex = -1;
            for (int point = first; point <= last; point++)
            {
                if (maxIntensity < GetRawIntensities()[point])
                {
                    maxIntensity = GetRawIntensities()[point];
                    maxIndex = point;
                }
            }
            // Skips the region when no positive raw intensity was found (maxIndex stays -1) or
            // when the maximum sits at index 0.
            if (maxIndex <= 0)
            {
                continue;
            }
            // With threshold 0.5 and an apex smoothed value of 100 the baseline is 50. Points at
            // 10.0, 10.1 and 10.2 with smoothed values 60, 100 and 80 get weights 10, 50 and 30,
            // so the centroid is 911/90, about 10.1222.
            double baseline = GetSmoothedIntensities()[peak] * threshold;
            double weightSum = 0.0;
            double weightedMass = 0.0;
            for (int point = start; point <= end; point++)
            {
                double weight = GetSmoothedIntensities()[point] - baseline;
                if (weight > 0.0)
                {
                    weightSum += weight;
                    weightedMass += GetXValues()[point] * weight;
                }
            }
            if (weightSum > 0.0)
            {
                // The reported intensity is the raw maximum, not a smoothed value.
                GetResults().Add(new ProfilePoint(weightedMass / weightSum, maxIntensity));
                if (GetRecordDetails())
                {
                    List<PeakDetail> details = GetPeakDetails();
                    PeakDetail detail = new PeakDetail();
                    detail.SetStartMass(GetXValues()[first]);
                    detail.SetEndMass(GetXValues()[last]);
                    detail.SetApexMass(GetXValues()[maxIndex]);
                    detail.SetCentroidMass(weightedMass / weightSum);
                    detail.SetIntensity(maxIntensity);
                    details.Add(detail);
                }
            }
            else
            {
                // When no point rises above the baseline, the apex mass is used as the centroid.
                GetResults().Add(new ProfilePoint(GetXValues()[peak], maxIntensity));
                if (GetRecordDetails())
                {
                    List<PeakDetail> details = GetPeakDetails();
                    PeakDetail detail = new PeakDetail();
                    detail.SetStartMass(GetXValues()[first]);
                    detail.SetEndMass(GetXValues()[last]);
                    detail.SetApexMass(GetXValues()[maxIndex]);
                    detail.SetCentroidMass(GetXValues()[peak]);
                    detail.SetIntensity(maxIntensity);
                    details.Add(detail);
                }
            }
        }
    }
    #endregion
}
