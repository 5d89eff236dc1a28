/*
 * Takes one scan's settings and its peak data and builds a callback that writes them into an
 * ALROLIA channel. StartProcessing launches a background task that awaits the loader, splits its
 * interleaved array into separate mz and intensity arrays, and hands them to the public
 * ProcessArrays overload. That overload either builds the callback at once or, when curve solving
 * is requested, starts a second task that sets the callback only after the solver returns. The
 * callback copies the nullable settings into the channel's parameters and records any exception in
 * the failed flag instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telrarel.ALROLIA.Common;

/// <summary>
/// Holds one scan's settings and turns its peak arrays into a callback that writes them to an ALROLIA
/// channel once the data is ready.
/// </summary>
internal sealed class SpectrumProcessor : IAlroliaChannelValues
{
    /// <summary>
    /// Stays null until ProcessArrays assigns it; with curve solving on, that happens only inside
    /// the conversion task, so callers must let both tasks finish before reading it.
    /// </summary>
    private Action<IAlroliaChannel> completionCallback;
    /// <summary>
    /// Set only on the curve-solving path, from within the background task, so it is null until
    /// that task reaches ProcessArrays, and it stays null on every other path.
    /// </summary>
    private Task conversionTask;
    private Task backgroundTask;
    private uint number;
    private uint? offset;
    private double? scale;
    private ushort? msLevel;
    private AlroliaPolarityTypes polarity;
    private double? lowMz;
    private double? highMz;
    private bool? isCentroided;
    private double? ionMobilityStart;
    private double? ionMobilityEnd;
    private double? scanWindowStart;
    private double? scanWindowEnd;
    /// <summary>
    /// Set by ApplyResult when anything in the channel write throws; nothing in this class resets
    /// it to false.
    /// </summary>
    private bool hasFailed;
    /// <summary>
    /// GetEntries returns this list itself, so callers can add to it directly as well as through
    /// AddEntry.
    /// </summary>
    private readonly List<INamedItem> entries = new List<INamedItem>();

    public SpectrumProcessor()
    {
    }

    internal Action<IAlroliaChannel> GetCompletionCallback()
    {
        return completionCallback;
    }

    private void SetCompletionCallback(Action<IAlroliaChannel> callback)
    {
        completionCallback = callback;
    }

    internal Task GetConversionTask()
    {
        return conversionTask;
    }

    private void SetConversionTask(Task task)
    {
        conversionTask = task;
    }

    internal Task GetBackgroundTask()
    {
        return backgroundTask;
    }

    private void SetBackgroundTask(Task task)
    {
        backgroundTask = task;
    }

    public uint GetNumber()
    {
        return number;
    }

    public void SetNumber(uint value)
    {
        number = value;
    }

    public uint? GetOffset()
    {
        return offset;
    }

    public void SetOffset(uint? value)
    {
        offset = value;
    }

    public double? GetScale()
    {
        return scale;
    }

    public void SetScale(double? value)
    {
        scale = value;
    }

    public ushort? GetMsLevel()
    {
        return msLevel;
    }

    public void SetMsLevel(ushort? value)
    {
        msLevel = value;
    }

    public AlroliaPolarityTypes GetPolarity()
    {
        return polarity;
    }

    public void SetPolarity(AlroliaPolarityTypes value)
    {
        polarity = value;
    }

    public double? GetLowMz()
    {
        return lowMz;
    }

    public void SetLowMz(double? value)
    {
        lowMz = value;
    }

    public double? GetHighMz()
    {
        return highMz;
    }

    public void SetHighMz(double? value)
    {
        highMz = value;
    }

    public bool? GetIsCentroided()
    {
        return isCentroided;
    }

    public void SetIsCentroided(bool? value)
    {
        isCentroided = value;
    }

    public double? GetIonMobilityStart()
    {
        return ionMobilityStart;
    }

    public void SetIonMobilityStart(double? value)
    {
        ionMobilityStart = value;
    }

    public double? GetIonMobilityEnd()
    {
        return ionMobilityEnd;
    }

    public void SetIonMobilityEnd(double? value)
    {
        ionMobilityEnd = value;
    }

    public double? GetScanWindowStart()
    {
        return scanWindowStart;
    }

    public void SetScanWindowStart(double? value)
    {
        scanWindowStart = value;
    }

    public double? GetScanWindowEnd()
    {
        return scanWindowEnd;
    }

    public void SetScanWindowEnd(double? value)
    {
        scanWindowEnd = value;
    }

    public bool GetHasFailed()
    {
        return hasFailed;
    }

    public void SetHasFailed(bool value)
    {
        hasFailed = value;
    }

    public List<INamedItem> GetEntries()
    {
        return entries;
    }

    public void AddEntry(INamedItem entry)
    {
        GetEntries().Add(entry);
    }

    internal void StartProcessing(ArrayLoader loader, bool applyCurve, bool keepOriginal, ICurveSolver solver)
    {
        // Returns immediately; the stored task lets callers await the work, and an exception from
        // the loader's task surfaces through it rather than here.
        SetBackgroundTask(Task.Run(() => RunAsync(loader, applyCurve, keepOriginal, solver)));
    }

    private async Task RunAsync(ArrayLoader loader, bool applyCurve, bool keepOriginal, ICurveSolver solver)
    {
        // Pool threads may carry any culture, so both cultures are pinned to invariant for
        // everything this task runs.
        Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
        // No load task means no data: the scan still gets a callback, one that writes empty
        // arrays, with curve solving and the original copy switched off.
        if (loader.GetLoadTask() == null)
        {
            ProcessArrays(0, null, null, false, false, null);
            return;
        }

        await loader.GetLoadTask();
        ProcessArrays(loader, applyCurve, keepOriginal, solver);
    }

    private void ProcessArrays(ArrayLoader loader, bool applyCurve, bool keepOriginal, ICurveSolver solver)
    {
        // The result holds pairs laid out as mz, intensity, mz, intensity; integer division drops
        // a trailing unpaired value, so a length of 7 gives a count of 3.
        int count = loader.GetResult().Length / 2;
        // A precision of 0 (Bits32) means single-precision data, which is widened to double before
        // splitting.
        double[] interleaved = loader.Options.GetPrecision() == 0
            ? loader.GetResult().Cast<float>().Select(value => (double)value).ToArray()
            : (double[])loader.GetResult();

        var mzValues = new double[count];
        var intensityValues = new double[count];
        // Index i reads slots 2i and 2i+1: for [100, 5, 101, 7] this yields mz [100, 101] and
        // intensity [5, 7].
        CoreExtensions.ForEach(Enumerable.Range(0, count), index =>
        {
            mzValues[index] = interleaved[2 * index];
            intensityValues[index] = interleaved[2 * index + 1];
        });

        ProcessArrays(count, mzValues, intensityValues, applyCurve, keepOriginal, solver);
    }

    internal void ProcessArrays(int count, double[] mzValues, double[] intensityValues, bool applyCurve, bool keepOriginal, ICurveSolver solver)
    {
        // Zero peaks skip the solver entirely, and the callback is built at once with empty
        // arrays.
        if (count == 0)
        {
            // An empty original pair, rather than the default null pair, is used only when both
            // flags are set, so ApplyResult still calls SetRawData, with empty arrays.
            var emptyOriginal = applyCurve && keepOriginal
                ? (new double[0], new double[0])
                : default((double[], double[]));
            SetCompletionCallback(channel => ApplyResult(channel, (new double[0], new double[0]), emptyOriginal));
            return;
        }

        if (applyCurve)
        {
            // The input arrays themselves serve as the original pair; when keepOriginal is false
            // the pair is null and ApplyResult skips SetRawData.
            var original = keepOriginal
                ? (mzValues, intensityValues)
                : default((double[], double[]));
            SetConversionTask(Task.Run(() =>
            {
                Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
                solver.SolveCurve(mzValues, intensityValues, out IList<double> curveMz, out IList<double> curveIntensity);
                // A solver that leaves either output null yields empty arrays, so the later
                // ToArray calls never run on null.
                if (curveMz == null || curveIntensity == null)
                {
                    curveMz = new double[0];
                    curveIntensity = new double[0];
                }

                // Assigning the callback is the last step of the task, so it exists only once the
                // conversion task has completed; if the solver throws, this path assigns none.
                SetCompletionCallback(channel => ApplyResult(channel, (curveMz.ToArray(), curveIntensity.ToArray()), original));
            }));
            return;
        }

        // Without curve solving the input arrays are used as they are, and no original pair is
        // kept.
        SetCompletionCallback(channel => ApplyResult(channel, (mzValues, intensityValues), default((double[], double[]))));
    }

    private void ApplyResult(IAlroliaChannel channel, (double[] Mz, double[] Intensity) data, (double[] Mz, double[] Intensity) original)
    {
        try
        {
            // The scan number selects which parameter block of the channel is written; Start and
            // Stop bracket all the calls below.
            IAlroliaChannelParams parameters = channel.GetChannelParams(GetNumber());
            parameters.Start();
            // Optional values are sent only when present, while polarity, scale and the centroid
            // flag are always passed, scale and the centroid flag even when null.
            if (GetOffset().HasValue)
            {
                parameters.SetOffset(GetOffset());
            }
            if (GetMsLevel().HasValue)
            {
                parameters.SetStepCount(GetMsLevel());
            }
            parameters.SetPolarity(GetPolarity());
            parameters.SetScale(GetScale());
            if (GetLowMz().HasValue)
            {
                parameters.SetThreshold(GetLowMz());
            }
            if (GetHighMz().HasValue)
            {
                parameters.SetLowerBound(GetHighMz());
            }
            // A scan window is sent only when both ends are known; a single known end is dropped.
            if (GetScanWindowStart().HasValue && GetScanWindowEnd().HasValue)
            {
                parameters.SetRange(new AlroliaValueRange<double>(GetScanWindowStart().Value, GetScanWindowEnd().Value));
            }
            parameters.SetEnabled(GetIsCentroided());
            parameters.ClearItems();
            parameters.Calibrate(data.Mz, data.Intensity, false);
            // A null original mz means no original was kept, whereas an empty non-null array, as
            // in the zero-peak case, still reaches SetRawData.
            if (original.Mz != null)
            {
                parameters.SetRawData(original.Mz, original.Intensity);
            }
            parameters.Stop();
        }
        catch
        {
            // Every exception is swallowed and shows only through GetHasFailed, so callers must
            // check the flag after invoking the callback.
            SetHasFailed(true);
        }
    }
}
