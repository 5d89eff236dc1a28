/*
 * Drives up to two output channels obtained from a parent device. The first phase writes spectrum
 * results from SpectrumProcessor items, and a later phase writes chromatogram results from
 * CalculationTask items. The constructor starts a background task at once, and producers then
 * append work with Add while that task drains the queues on thread-pool threads. In the spectrum
 * phase the channel id also serves as the number of items expected, which WriteCounts and
 * RemoveLastEntry adjust while work arrives. Finish publishes the counts and releases a
 * chromatogram-only session that is waiting for it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Globalization;
using Telrarel.ALROLIA.Common;

internal sealed class DetectorSession
{
    private readonly IAlroliaDevice parent;
    private readonly IAlroliaScanSettings FileAccess;
    /// <summary>
    /// These two flags are true only while their phase runs, and they tell WriteCounts which
    /// queue's count to put into the channel id; outside a phase WriteCounts writes nothing.
    /// </summary>
    private bool SpectrumMetaData;
    private bool ChromatogramMetaData;
    /// <summary>
    /// Index of the last channel taken from the parent; it starts at the file position and goes up
    /// by one for each phase opened.
    /// </summary>
    private int CurrentNumberOfInnerDetectors_BackingField;
    private IAlroliaChannel RetrieveSpectrum_BackingField;
    private readonly Task MyAwaiter_BackingField;
    private bool GetCurrentReturnedStatus_BackingField;
    /// <summary>
    /// Set by Finish; a chromatogram-only session polls it before it checks for chromatogram work.
    /// </summary>
    private bool Finished;
    /// <summary>
    /// Spectrum work items by position; the writer loop reads entry i and nulls it when done, and
    /// access is locked because Add may append while that loop runs on another thread.
    /// </summary>
    private readonly List<SpectrumProcessor> mzPairTaskQueue = new List<SpectrumProcessor>();
    /// <summary>
    /// Chromatogram work items, run in order after the spectrum phase or after the wait for Finish.
    /// </summary>
    private readonly List<CalculationTask> IntensityPairTaskQueue = new List<CalculationTask>();
    internal DetectorSession(IAlroliaDevice parent, IAlroliaScanSettings fileaccess, int filepos, int specID, bool spectrumMetaData, bool chromatogramMetaData)
    {
        Finished = false;
        this.parent = parent;
        FileAccess = fileaccess;
        SetEntryIndex(filepos);
        // Fields are assigned before the task starts because its first synchronous steps already
        // read parent, FileAccess and the entry index.
        MyAwaiter_BackingField = CreateChildWriterTaskAsync(specID, spectrumMetaData, chromatogramMetaData);
    }

    public int GetEntryIndex() => CurrentNumberOfInnerDetectors_BackingField;
    private void SetEntryIndex(int value) => CurrentNumberOfInnerDetectors_BackingField = value;

    public IAlroliaChannel GetWriter() => RetrieveSpectrum_BackingField;
    private void SetWriter(IAlroliaChannel value) => RetrieveSpectrum_BackingField = value;

    public Task GetRunningTask() => MyAwaiter_BackingField;

    public bool GetStopRequested() => GetCurrentReturnedStatus_BackingField;
    public void SetStopRequested(bool value) => GetCurrentReturnedStatus_BackingField = value;

    internal void Add(SpectrumProcessor item)
    {
        lock (mzPairTaskQueue)
            mzPairTaskQueue.Add(item);
    }
    internal void Add(CalculationTask item) => IntensityPairTaskQueue.Add(item);

    /// <summary>
    /// Lowers the expected count by one, so the spectrum loop, which re-reads the channel id on
    /// each pass, stops one item earlier; does nothing before a channel has been opened.
    /// </summary>
    internal void RemoveLastEntry()
    {
        if (GetWriter() is null)
            return;
        IAlroliaChannel spectrum = GetWriter();
        uint bufSize = spectrum.GetChannelId();
        spectrum.SetChannelId(bufSize - 1U);
    }

    /// <summary>
    /// Writes the counts for whichever phase is active, then sets Finished, which ends the polling
    /// in WaitForCountersAsync.
    /// </summary>
    internal void Finish()
    {
        WriteCounts();
        Finished = true;
    }

    /// <summary>
    /// Example: with the spectrum phase active and five processors queued, the channel id becomes
    /// 5, so DoWriteIntensityValuesAsync handles indexes 0 to 4.
    /// </summary>
    internal void WriteCounts()
    {
        if (SpectrumMetaData)
        {
            GetWriter().SetChannelId((uint)mzPairTaskQueue.Count);
        }

        if (ChromatogramMetaData)
        {
            GetWriter().SetChannelId((uint)IntensityPairTaskQueue.Count);
        }
    }

    private async Task CreateChildWriterTaskAsync(int specID, bool spectrumMetaData, bool chromatogramMetaData)
    {
        // Spectrum phase: opens an MS channel whose id is specID, the number of processors
        // expected, and waits until they have been written before stopping it.
        if (specID > 0 && spectrumMetaData)
        {
            AssignCurrentDetectorData(specID, false);
            SpectrumMetaData = true;
            await WriteIntensitySpectrumValuesAsync().ConfigureAwait(false);
            GetWriter().Stop();
            SpectrumMetaData = false;
        }
        else if (specID > 0 && chromatogramMetaData)
        {
            await WaitForFinishedAsync().ConfigureAwait(false);
        }

        // Entered only if chromatogram items are already queued when this check runs; the new
        // Analog channel's id starts as their count.
        if (IntensityPairTaskQueue.Count > 0 && chromatogramMetaData)
        {
            AssignCurrentDetectorData(IntensityPairTaskQueue.Count, true);
            ChromatogramMetaData = true;
            WriteCounts();
            await WriteMzValuesAsync().ConfigureAwait(false);
            GetWriter().Stop();
            ChromatogramMetaData = false;
        }
    }

    /// <summary>
    /// Example: with the entry index at 3, the file counters go up by one, index 4 is used to fetch
    /// a channel from the parent, and that channel is started, typed Analog or MS, given number as
    /// its id and emptied.
    /// </summary>
    private void AssignCurrentDetectorData(int number, bool chromatogram)
    {
        FileAccess.IncrementCounters(1);
        IAlroliaDevice tmpDataEntry = parent;
        var tmp_CurrentNumberOfInnerDetectors = GetEntryIndex() + 1;
        SetEntryIndex(tmp_CurrentNumberOfInnerDetectors);
        SetWriter(tmpDataEntry.BufferSpect(tmp_CurrentNumberOfInnerDetectors));
        GetWriter().Start();
        GetWriter().SetDetectorType(chromatogram ? AlroliaDetectorTypes.Analog : AlroliaDetectorTypes.MS);
        GetWriter().SetChannelId((uint)number);
        GetWriter().ClearItems();
    }

    private async Task WriteIntensitySpectrumValuesAsync()
    {
        await Task.Run(new Func<Task>(DoWriteIntensityValuesAsync));
    }

    private async Task WaitForFinishedAsync()
    {
        await Task.Run(new Func<Task>(WaitForCountersAsync));
    }

    private async Task WriteMzValuesAsync()
    {
        await Task.Run(new Action(DoWriteMzValues));
    }

    private async Task WaitForCountersAsync()
    {
        while (true)
        {
            if (!Finished)
            {
                await Task.Delay(20);
                continue;
            }

            break;
        }
    }

    private async Task DoWriteIntensityValuesAsync()
    {
        // Sets the invariant culture on this thread-pool thread, so culture-dependent number
        // formatting inside the callbacks does not follow the machine locale.
        Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
        int i = 0;
        // i advances only after item i's completion callback has run; the bound is re-read on
        // every pass because WriteCounts and RemoveLastEntry can change it.
        while (i < GetWriter().GetChannelId())
        {
            bool pending;
            lock (mzPairTaskQueue)
                pending = i >= mzPairTaskQueue.Count;
            // Item i has not been added yet, so the loop polls again after 20 ms.
            if (pending)
            {
                await Task.Delay(20);
                continue;
            }

            SpectrumProcessor current;
            lock (mzPairTaskQueue)
                current = mzPairTaskQueue[i];

            if (!(current.GetCompletionCallback() is null))
            {
                current.GetCompletionCallback()?.Invoke(GetWriter());
                // A failed processor sets the stop request and ends the loop; its slot is nulled
                // first so the list drops the reference.
                SetStopRequested(current.GetHasFailed());
                lock (mzPairTaskQueue)
                    mzPairTaskQueue[i] = null;
                if (GetStopRequested())
                    break;
                uint count = GetWriter().GetChannelId();
                i++;
                if (count > i)
                    continue;
                break;
            }

            // No callback yet: the loop waits for the item's background and conversion tasks, then
            // checks the same index again.
            if (!(current.GetBackgroundTask() is null))
            {
                Task tmpTask = current.GetBackgroundTask();
                await tmpTask;
            }

            if (!(current.GetConversionTask() is null))
            {
                Task tmpTask = current.GetConversionTask();
                await tmpTask;
            }
        }
    }

    private void DoWriteMzValues()
    {
        Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
        // Runs each callback in queue order against the chromatogram channel and stops at the
        // first task that reports a fault, after raising the stop request.
        foreach (CalculationTask item in IntensityPairTaskQueue)
        {
            item.GetCallback().Invoke(GetWriter());
            if (!item.IsFaulted)
                continue;
            SetStopRequested(true);
            break;
        }
    }
}
