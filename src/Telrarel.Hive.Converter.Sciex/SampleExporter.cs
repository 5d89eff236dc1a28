/*
 * Reads every sample of a batch file through the Clearcore2 Analyst data provider and writes it to
 * an Alrolia file writer as metadata followed by numbered detectors: MS spectra, SIM and MRM
 * chromatograms, DAD spectra and analog channels. WriteData brackets ExportSamples, which loops
 * over the samples and hands each one to WriteSample; that method first runs PrepareSample to fill
 * the detector counts, then writes the metadata and the data. MS scans from all selected
 * experiments are grouped by start retention time, sorted, and processed in batches of 100 with
 * Parallel.For, and the results are written back in order on the calling thread. The experiments
 * list is shared state: it is cleared for each sample and indexed by every ScanReference. A sample
 * that fails is reported as a message, while a failure in a one-sample batch, or a run with no
 * successful sample, throws RawDataAccessException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Clearcore2.Data;
using Clearcore2.Data.DataAccess.SampleData;
using Clearcore2.Data.AnalystDataProvider;
using Telrarel.Hive.Converter.Core;
using Telrarel.ALROLIA.Common;

/// <summary>
/// Relies on members not declared here, such as GetFileWriter, GetResult, ThrowIfCanceled, the
/// detector and channel count accessors and the option queries like IsTargetExperiment and
/// IsMs1OnlyMode, together with the fields _absolutePathToWiffFile and _disposed.
/// </summary>
internal sealed class SampleExporter : SampleProcessorBase
{
    /// <summary>
    /// Created once in the constructor and passed to CreateBatch on each ExportSamples call;
    /// Dispose closes it.
    /// </summary>
    private Clearcore2.Data.AnalystDataProvider.AnalystWiffDataProvider provider;
    /// <summary>
    /// Assigned in ExportSamples. SpectrumWorker also uses it as the lock object that serializes
    /// GetMassSpectrum calls across the parallel workers.
    /// </summary>
    private Clearcore2.Data.DataAccess.SampleData.Batch batch;
    /// <summary>
    /// Holds the MS experiments of the current sample whose scans are exported. ScanReference
    /// stores a position in this list, so entries must not be reordered or removed while
    /// WriteSpectra runs.
    /// </summary>
    private List<Clearcore2.Data.DataAccess.SampleData.MSExperiment> experiments = new List<Clearcore2.Data.DataAccess.SampleData.MSExperiment>();

    /// <summary>
    /// Sets the process-wide Clearcore2 license keys before the provider is constructed. The key
    /// text comes from StringLookup.
    /// </summary>
    public SampleExporter(AlroliaFileWriter fileWriter)
    {
        Clearcore2.Licensing.LicenseKeys.Keys = new string[]
        {
            StringLookup.GetString(-1457184739)
        };
        this.SetFileWriter(fileWriter);
        this.provider = new Clearcore2.Data.AnalystDataProvider.AnalystWiffDataProvider();
    }

    private List<Clearcore2.Data.DataAccess.SampleData.MSExperiment> GetExperiments()
    {
        return this.experiments;
    }

    private void SetExperiments(List<Clearcore2.Data.DataAccess.SampleData.MSExperiment> value)
    {
        this.experiments = value;
    }

    /// <summary>
    /// Stores the path in the inherited field that ExportSamples reads. If ExportSamples throws,
    /// the exception passes out before EndExperiment is reached.
    /// </summary>
    public override void WriteData(string path)
    {
        this._absolutePathToWiffFile = path;
        this.GetFileWriter().BeginExperiment();
        this.ExportSamples();
        this.GetFileWriter().EndExperiment();
    }

    /// <summary>
    /// Opens the batch, then writes each sample and keeps three outcomes apart: skipped samples (a
    /// RawDataAccessException whose MessageSource is ALROLIA001015), failed samples (any other
    /// non-cancellation exception), and successes. The summary at the end decides whether to throw
    /// or only to send messages.
    /// </summary>
    public void ExportSamples()
    {
        int sampleIndex;
        int sampleCount = 0;
        bool hasFailures;
        bool hasSuccess;
        List<int> failedSamples;
        AlroliaSampleWriter sampleWriter;
        // Any failure while opening the batch or listing the sample names is wrapped as
        // ALROLIA041003, so no sample writer is created in that case.
        try
        {
            this.batch = Clearcore2.Data.AnalystDataProvider.AnalystDataProviderFactory.CreateBatch(this._absolutePathToWiffFile, this.provider);
            string[] sampleNames = this.batch.GetSampleNames();
            // Starts as the full sample count. Each skipped sample lowers it by one, so the
            // progress bar ends at the number of samples actually written.
            this.GetFileWriter().SetProgressBarMaxValue(sampleNames.Length);
            sampleCount = sampleNames.Length;
        }
        catch (Exception ex)
        {
            throw new RawDataAccessException(MessageStore.ALROLIA041003, ex, (string)null, (Exception)null, StringLookup.GetString(-1457184294), StringLookup.GetString(-1457184308), 56);
        }
        hasSuccess = false;
        hasFailures = false;
        int skippedCount = 0;
        failedSamples = new List<int>();
        sampleWriter = null;
        // Cancellation is checked before each sample, so a cancel request stops the loop between
        // samples and not in the middle of one.
        for (sampleIndex = 0; sampleIndex < sampleCount; sampleIndex++)
        {
            this.ThrowIfCanceled();
            // Writer numbers close the gaps left by skipped samples but not by failed ones. With
            // three samples and the second skipped, sample indexes 0, 1 and 2 get writers 1, 2 and
            // 3-1=2, so the third sample takes the skipped one's number.
            sampleWriter = this.GetFileWriter().CreateSampleWriter(sampleIndex + 1 - skippedCount);
            try
            {
                Clearcore2.Data.DataAccess.SampleData.Sample sample = this.batch.GetSample(sampleIndex);
                this.WriteSample(sampleWriter, sample);
                hasSuccess = true;
            }
            catch (RawDataAccessException alroliaException)
            {
                // Only this message source counts as a skip. Any other RawDataAccessException is
                // rethrown unchanged and ends the whole export, because a catch block never passes
                // its exception to the sibling catch blocks below it.
                if (alroliaException.MessageSource == MessageStore.ALROLIA001015)
                {
                    skippedCount++;
                    AlroliaFileWriter fileWriter = this.GetFileWriter();
                    int count = fileWriter.GetProgressBarMaxValue();
                    fileWriter.SetProgressBarMaxValue(count - 1);
                    continue;
                }
                else
                {
                    throw;
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // An exception whose message matches this looked-up text ends the whole export,
                // even when other samples could still be written.
                if (ex.Message == StringLookup.GetString(-1457184429))
                {
                    throw new RawDataAccessException(MessageStore.ALROLIA041004, (Exception)null, (string)null, ex, StringLookup.GetString(-1457184294), StringLookup.GetString(-1457184308), 81);
                }
                // With only one sample there is nothing left to salvage, so its failure becomes
                // fatal and the original exception is kept as the inner exception.
                if (sampleCount == 1)
                {
                    throw new RawDataAccessException(MessageStore.ALROLIA541005, ex, StringLookup.GetString(-1457184490), (Exception)null, StringLookup.GetString(-1457184294), StringLookup.GetString(-1457184308), 84);
                }
                // Failed samples are recorded 1-based, matching the numbers shown to the user.
                failedSamples.Add(sampleIndex + 1);
                hasFailures = true;
                continue;
            }
        }
        // Without any success the method throws: ALROLIA541006 with the sample count when failures
        // occurred, otherwise ALROLIA041007, which covers zero samples and the case where every
        // sample was skipped. In that case the skip message below is never sent.
        if (!hasSuccess)
        {
            if (hasFailures)
            {
                throw new RawDataAccessException(MessageStore.ALROLIA541006, (Exception)null, string.Format(StringLookup.GetString(-1457183005), sampleCount), (Exception)null, StringLookup.GetString(-1457184294), StringLookup.GetString(-1457184308), 94);
            }
            else
            {
                throw new RawDataAccessException(MessageStore.ALROLIA041007, (Exception)null, (string)null, (Exception)null, StringLookup.GetString(-1457184294), StringLookup.GetString(-1457184308), 96);
            }
        }
        else if (hasFailures)
        {
            // Success with some failures becomes a warning that lists the failed numbers, for
            // example "2" and "5" joined by the looked-up separator.
            string message = StringLookup.GetString(-1457183073) + string.Join<int>(StringLookup.GetString(-1457183105), failedSamples) + StringLookup.GetString(-1457183130);
            this.GetResult().SendMessage(MessageStore.ALROLIA541001, message);
        }
        // Sent after the failure warning whenever samples were skipped, whether or not any sample
        // failed.
        if (skippedCount > 0)
        {
            this.GetResult().SendMessage(MessageStore.ALROLIA041013, string.Format(StringLookup.GetString(-1457183189), skippedCount));
        }
    }

    /// <summary>
    /// Fixes the order for one sample: detector counts are prepared, the sample experiment is
    /// opened, metadata is written before the detector data, and the experiment is closed. An
    /// exception leaves the sample writer open and passes to ExportSamples.
    /// </summary>
    public void WriteSample(AlroliaSampleWriter sampleWriter, Clearcore2.Data.DataAccess.SampleData.Sample sample)
    {
        // The experiment list and channel counts must be prepared before the sample writer is
        // opened, since DeclareDetectorCount receives the writer only after they are set.
        List<ValueTuple<Clearcore2.Data.DataAccess.SampleData.MSExperiment, int>> selectedExperiments = this.PrepareSample(sampleWriter, sample);
        sampleWriter.BeginExperiment();
        this.WriteSampleMetadata(sampleWriter, sample);
        this.WriteSampleData(sampleWriter, sample, selectedExperiments);
        sampleWriter.EndExperiment();
    }

    private void WriteSampleMetadata(AlroliaSampleWriter sampleWriter, Clearcore2.Data.DataAccess.SampleData.Sample sample)
    {
        // Writes fixed descriptive properties, then the acquisition method split into name and
        // path, then the acquisition fields and the custom fields, all through MetadataHelper
        // under looked-up property names.
        SampleInfo details = sample.Details;
        MetadataHelper.SetProperty(sampleWriter, StringLookup.GetString(-1457180312), StringLookup.GetString(-1457183224));
        MetadataHelper.SetProperty<AlroliaInstrumentManufacturers>(sampleWriter, StringLookup.GetString(-1457178914), AlroliaInstrumentManufacturers.SCIEX);
        MetadataHelper.SetProperty(sampleWriter, StringLookup.GetString(-1457180358), details.SampleName);
        MetadataHelper.SetProperty(sampleWriter, StringLookup.GetString(-1457180371), details.SampleID);
        string methodName = null;
        string methodPath = null;
        string acquisitionMethod;
        acquisitionMethod = details.AcquisitionMethodName;
        // A method text without a directory separator counts as a bare name. With a separator the
        // whole text is stored as the path, and the file name is stored only if there is an
        // extension. On Windows, "M1" gives only a name, "C:\Methods\M1.dam" gives the path and
        // the name "M1.dam", and "C:\Methods\M1" gives only the path.
        if (!string.IsNullOrEmpty(acquisitionMethod))
        {
            if (0 > acquisitionMethod.IndexOfAny(new char[]
            {
                Path.DirectorySeparatorChar,
                Path.AltDirectorySeparatorChar
            }))
            {
                methodName = acquisitionMethod;
            }
            else
            {
                methodPath = acquisitionMethod;
                if (!string.IsNullOrEmpty(Path.GetExtension(acquisitionMethod)))
                {
                    methodName = Path.GetFileName(acquisitionMethod);
                }
            }
        }
        if (methodName != null)
        {
            MetadataHelper.SetProperty(sampleWriter, StringLookup.GetString(-1457180390), methodName);
        }
        if (methodPath != null)
        {
            MetadataHelper.SetProperty(sampleWriter, StringLookup.GetString(-1457182750), methodPath);
        }
        MetadataHelper.SetProperty(sampleWriter, StringLookup.GetString(-1457178947), details.InstrumentName);
        // A Local time is rebuilt from the same ticks with Unspecified kind, so the clock value
        // stays the same and only the Kind flag changes. Utc and Unspecified values are passed
        // through as they are.
        if (details.AcquisitionDateTime.Kind == DateTimeKind.Local)
        {
            MetadataHelper.SetProperty<DateTime>(sampleWriter, StringLookup.GetString(-1457178983), new DateTime(details.AcquisitionDateTime.Ticks, DateTimeKind.Unspecified));
        }
        else
        {
            MetadataHelper.SetProperty<DateTime>(sampleWriter, StringLookup.GetString(-1457178983), details.AcquisitionDateTime);
        }
        MetadataHelper.SetProperty<double>(sampleWriter, StringLookup.GetString(-1457178901), details.DilutionFactor);
        MetadataHelper.SetProperty<double>(sampleWriter, StringLookup.GetString(-1457178891), details.InjectionVolume);
        MetadataHelper.SetProperty(sampleWriter, StringLookup.GetString(-1457182755), details.SampleType.ToString());
        MetadataHelper.SetProperty(sampleWriter, StringLookup.GetString(-1457182798), details.SampleComment);
        MetadataHelper.SetProperty(sampleWriter, StringLookup.GetString(-1457182810), details.InstrumentSerialNumber);
        MetadataHelper.SetProperty(sampleWriter, StringLookup.GetString(-1457179135), details.UserName);
        MetadataHelper.SetProperty(sampleWriter, StringLookup.GetString(-1457179092), details.Vial);
        MetadataHelper.SetProperty(sampleWriter, StringLookup.GetString(-1457179021), details.Plate);
        MetadataHelper.SetProperty(sampleWriter, StringLookup.GetString(-1457182845), details.Rack);
        MetadataHelper.SetProperty(sampleWriter, StringLookup.GetString(-1457182864), details.SoftwareVersion);
        MetadataHelper.SetProperty(sampleWriter, StringLookup.GetString(-1457182874), details.BatchName);
        // Each custom field becomes a property whose name is a fixed looked-up prefix followed by
        // the field's own name. With zero custom fields the loop adds nothing.
        for (int fieldIndex = 0; fieldIndex < details.NumCustomFields; fieldIndex++)
        {
            MetadataHelper.SetProperty(sampleWriter, StringLookup.GetString(-1457182890) + details.GetCustomFieldName(fieldIndex), details.GetCustomFieldValue(fieldIndex));
        }
        // Flushes the cached properties so that they are written before the detector data that
        // follows.
        sampleWriter.FlushRecordCache();
    }

    /// <summary>
    /// Clears the shared experiments list, which WriteSampleData fills again. CollectExperiments
    /// resets and sets the chromatogram and spectrum detector counts, and CountDetectorChannels
    /// sets the DAD and analog counts, both before DeclareDetectorCount receives the writer.
    /// </summary>
    private List<ValueTuple<Clearcore2.Data.DataAccess.SampleData.MSExperiment, int>> PrepareSample(AlroliaSampleWriter sampleWriter, Clearcore2.Data.DataAccess.SampleData.Sample sample)
    {
        this.GetExperiments().Clear();
        List<ValueTuple<Clearcore2.Data.DataAccess.SampleData.MSExperiment, int>> selectedExperiments;
        this.CollectExperiments(sample, out selectedExperiments);
        this.CountDetectorChannels(sample);
        this.DeclareDetectorCount(sampleWriter);
        return selectedExperiments;
    }

    /// <summary>
    /// Writes the detectors in a fixed order and numbers them through detectorIndex, which each
    /// writer method increments before creating its writer. SIM and MRM chromatograms come first,
    /// in experiment order, then the single MS spectrum detector, then DAD, then analog. Two MRM
    /// ranges and one DAD therefore give chromatograms 1 and 2, spectra 3 and DAD 4.
    /// </summary>
    private void WriteSampleData(AlroliaSampleWriter sampleWriter, Clearcore2.Data.DataAccess.SampleData.Sample sample, List<ValueTuple<Clearcore2.Data.DataAccess.SampleData.MSExperiment, int>> selectedExperiments)
    {
        Clearcore2.Data.DataAccess.SampleData.MSExperiment experiment;
        Dictionary<double, List<SampleExporter.ScanReference>> scansByTime = new Dictionary<double, List<SampleExporter.ScanReference>>();
        uint scanCount = 0u;
        bool singlePrecursor = false;
        int detectorIndex = 0;
        // selectedExperiments holds only the types CollectExperiments accepted. MS-family entries
        // there have already passed its profile and target checks.
        if (sample.HasMassSpectrometerData)
        {
            foreach (ValueTuple<Clearcore2.Data.DataAccess.SampleData.MSExperiment, int> entry in selectedExperiments)
            {
                experiment = entry.Item1;
                switch (experiment.Details.ExperimentType)
                {
                    // The experiment is appended before CollectScans so that its index in the list
                    // is the one stored in each ScanReference.
                    case ExperimentType.MS:
                    case ExperimentType.Product:
                    case ExperimentType.Precursor:
                    case ExperimentType.NeutralGainOrLoss:
                        if (this.IsTargetExperiment())
                        {
                            this.GetExperiments().Add(experiment);
                            // The experiment is added to the list before its scans are collected,
                            // so the index stored in each ScanReference points at it. Its position
                            // in the list is passed, not entry.Item2.
                            this.CollectScans(experiment, this.GetExperiments().Count - 1, scansByTime, ref scanCount, ref singlePrecursor);
                        }
                        break;
                    // WriteChromatograms checks the SIM or SRM option again for each mass range
                    // and chooses by spectrum type.
                    case ExperimentType.SIM:
                    case ExperimentType.MRM:
                        if (this.IsQuanRequested())
                        {
                            this.WriteChromatograms(experiment, ref detectorIndex);
                        }
                        break;
                    // Any experiment type outside the six handled above stops the sample with
                    // ALROLIA541008 and names the type in the message.
                    default:
                        throw new RawDataAccessException(MessageStore.ALROLIA541008, (Exception)null, string.Format(StringLookup.GetString(-1457182898), experiment.Details.ExperimentType), (Exception)null, StringLookup.GetString(-1457182952), StringLookup.GetString(-1457184308), 197);
                }
            }
        }
        // The dictionary is empty when no MS experiment was selected or every scan was dropped by
        // CollectScans, and then no spectrum detector is created.
        if (scansByTime.Count > 0)
        {
            this.WriteSpectra(scansByTime, scanCount, singlePrecursor, ref detectorIndex);
        }
        else if (this.IsTargetExperiment() && this.IsMs1OnlyMode() && this.GetSpectrumDetectorCount() > 0)
        {
            // No spectra were produced, so the declared detector count is lowered by one. This
            // happens when IsTargetExperiment() and IsMs1OnlyMode() both return true and a spectrum detector was counted.
            int count = sampleWriter.GetDetectorCount();
            sampleWriter.SetDetectorCount(count - 1);
        }
        // DAD and analog channels are written after the MS detectors and continue the same
        // numbering.
        if (!this.IsNeitherDadNorAnalogRequested())
        {
            this.WriteDetectorChannels(sample, ref detectorIndex);
        }
        // Zero means that no detector of any kind was written. The ALROLIA041009 exception is not
        // the skip code, so ExportSamples rethrows it and the whole export ends.
        if (detectorIndex == 0)
        {
            throw new RawDataAccessException(MessageStore.ALROLIA041009, (Exception)null, (string)null, (Exception)null, StringLookup.GetString(-1457182952), StringLookup.GetString(-1457184308), 212);
        }
    }

    /// <summary>
    /// Decides which experiments the sample exports and counts the detectors they need.
    /// Profile-type MS-family experiments together add exactly one spectrum detector. Each SIM or
    /// MRM experiment adds one chromatogram detector per mass range when the quantitation option
    /// and its own type option are both set. One MRM with 12 ranges plus two profile MS experiments
    /// gives chromatogram count 12 and spectrum count 1.
    /// </summary>
    private void CollectExperiments(Clearcore2.Data.DataAccess.SampleData.Sample sample, out List<ValueTuple<Clearcore2.Data.DataAccess.SampleData.MSExperiment, int>> selectedExperiments)
    {
        SampleExporter.ExperimentSource source = new SampleExporter.ExperimentSource();
        source.Sample = sample;
        // Both counts are reset for every sample, including samples without MS data, which keep
        // zero.
        this.SetChromatogramDetectorCount(0);
        this.SetSpectrumDetectorCount(0);
        selectedExperiments = new List<ValueTuple<Clearcore2.Data.DataAccess.SampleData.MSExperiment, int>>();
        if (source.Sample.HasMassSpectrometerData)
        {
            // Builds one (experiment, index) pair per experiment with the index taken in sample
            // order. An experiment count of zero gives an empty list.
            List<ValueTuple<Clearcore2.Data.DataAccess.SampleData.MSExperiment, int>> allExperiments = Enumerable.Range(0, source.Sample.MassSpectrometerSample.ExperimentCount).Select(new Func<int, ValueTuple<Clearcore2.Data.DataAccess.SampleData.MSExperiment, int>>(source.GetExperimentEntry)).ToList<ValueTuple<Clearcore2.Data.DataAccess.SampleData.MSExperiment, int>>();
            bool hasSpectra = false;
            int rangeCount;
            foreach (ValueTuple<Clearcore2.Data.DataAccess.SampleData.MSExperiment, int> entry in allExperiments)
            {
                SpectrumType spectrumType = entry.Item1.Details.SpectrumType;
                MassRange[] ranges = entry.Item1.Details.MassRangeInfo;
                // A null MassRangeInfo counts as zero ranges, so such a SIM or MRM experiment is
                // selected but adds no chromatogram detector.
                rangeCount = ((ranges != null) ? ranges.Length : 0);
                switch (entry.Item1.Details.ExperimentType)
                {
                    case ExperimentType.MS:
                    case ExperimentType.Product:
                    case ExperimentType.Precursor:
                    case ExperimentType.NeutralGainOrLoss:
                        // Centroid-type MS-family experiments are left out here, so
                        // WriteSampleData never sees them.
                        if (spectrumType == SpectrumType.Profile && this.IsTargetExperiment())
                        {
                            hasSpectra = true;
                            selectedExperiments.Add(entry);
                        }
                        break;
                    case ExperimentType.SIM:
                        if (this.IsQuanRequested() && this.IsSimRequested())
                        {
                            this.SetChromatogramDetectorCount(this.GetChromatogramDetectorCount() + rangeCount);
                            selectedExperiments.Add(entry);
                        }
                        break;
                    case ExperimentType.MRM:
                        if (this.IsQuanRequested() && this.IsSrmRequested())
                        {
                            this.SetChromatogramDetectorCount(this.GetChromatogramDetectorCount() + rangeCount);
                            selectedExperiments.Add(entry);
                        }
                        break;
                }
            }
            // However many profile experiments match, they share one spectrum detector, so the
            // count goes up by one at most.
            if (hasSpectra)
            {
                int spectrumDetectors = this.GetSpectrumDetectorCount();
                this.SetSpectrumDetectorCount(spectrumDetectors + 1);
            }
        }
    }

    /// <summary>
    /// Returns the first fixed mass of the first mass range when that range is a
    /// FragmentBasedScanMassRange. It returns null when there are no ranges, when the first range
    /// is another type, or when FixedMasses is null or empty.
    /// </summary>
    private double? GetFixedMass(Clearcore2.Data.DataAccess.SampleData.MSExperiment experiment)
    {
        double? fixedMass = default(double?);
        MassRange[] ranges = experiment.Details.MassRangeInfo;
        if (0 < ((ranges != null) ? ranges.Length : 0))
        {
            FragmentBasedScanMassRange fragmentRange = ranges[0] as FragmentBasedScanMassRange;
            if (fragmentRange != null)
            {
                double[] fixedMasses = fragmentRange.FixedMasses;
                if (0 < ((fixedMasses != null) ? fixedMasses.Length : 0))
                {
                    fixedMass = new double?(fragmentRange.FixedMasses[0]);
                }
            }
        }
        return fixedMass;
    }

    /// <summary>
    /// When IsNeitherDadNorAnalogRequested() returns true, nothing here is reset and the existing values remain.
    /// </summary>
    private void CountDetectorChannels(Clearcore2.Data.DataAccess.SampleData.Sample sample)
    {
        if (this.IsNeitherDadNorAnalogRequested())
        {
            return;
        }
        // Only the analog count is reset here. The DAD count is set to 1 when DAD data is present
        // and requested.
        this.SetAnalogChannelCount(0);
        if (sample.HasDADData && this.IsDadRequested())
        {
            this.SetDadChannelCount(1);
        }
        if (sample.HasADCData && this.IsAnalogRequested())
        {
            // Adds every ADC channel of the sample. WriteDetectorChannels then loops up to this
            // count.
            this.SetAnalogChannelCount(this.GetAnalogChannelCount() + sample.ADCSample.ChannelCount);
        }
    }

    /// <summary>
    /// Adds the experiment's scans to the shared time-keyed dictionary and keeps scanCount equal to
    /// the number of scans stored. The count is first raised by all scans, and then lowered once
    /// for each dropped scan. With 10 scans, 3 of them MS2 and one of those with ParentMZ 0,
    /// outside MS1-only mode the count grows by 9.
    /// </summary>
    private void CollectScans(Clearcore2.Data.DataAccess.SampleData.MSExperiment experiment, int experimentIndex, Dictionary<double, List<SampleExporter.ScanReference>> scansByTime, ref uint scanCount, ref bool singlePrecursor)
    {
        // ORed across experiments, so one experiment with a single precursor marks the whole
        // spectrum detector.
        singlePrecursor = (singlePrecursor | this.HasSinglePrecursor(experiment));
        scanCount = scanCount + (uint)experiment.Details.NumberOfScans;
        for (int scanIndex = 0; scanIndex < experiment.Details.NumberOfScans; scanIndex++)
        {
            MassSpectrumInfo info = experiment.GetMassSpectrumInfo(scanIndex);
            if (this.IsMs1OnlyMode() && info.MSLevel > 1)
            {
                // Each decrement matches a scan already counted above, so the unsigned value
                // cannot wrap below its starting value.
                scanCount = scanCount - 1u;
            }
            else if (info.MSLevel > 1 && info.ParentMZ == 0.0)
            {
                scanCount = scanCount - 1u;
            }
            else
            {
                double startRt = info.StartRT;
                SampleExporter.ScanReference scanRef = new SampleExporter.ScanReference();
                scanRef.SetExperimentIndex(experimentIndex);
                scanRef.SetScanIndex(scanIndex);
                scanRef.SetStartRt(startRt);
                List<SampleExporter.ScanReference> scans;
                // Keys are exact StartRT doubles, so scans from different experiments with the
                // same start time share one list and keep their insertion order: experiment order
                // first, then scan order.
                if (scansByTime.TryGetValue(startRt, out scans))
                {
                    scans.Add(scanRef);
                }
                else
                {
                    List<SampleExporter.ScanReference> newScans = new List<SampleExporter.ScanReference>();
                    newScans.Add(scanRef);
                    scansByTime.Add(startRt, newScans);
                }
            }
        }
    }

    /// <summary>
    /// Writes all collected scans as one MS spectrum detector. Scans are put into retention-time
    /// order, centroided or copied in parallel batches, and written one by one with consecutive
    /// spectrum numbers starting at 1.
    /// </summary>
    private void WriteSpectra(Dictionary<double, List<SampleExporter.ScanReference>> scansByTime, uint scanCount, bool singlePrecursor, ref int detectorIndex)
    {
        SampleExporter.ParallelState state = new SampleExporter.ParallelState();
        state.Owner = this;
        AlroliaFileWriter fileWriter = this.GetFileWriter();
        detectorIndex++;
        AlroliaDetectorWriter detectorWriter = fileWriter.CreateSpectrumDetectorWriter(detectorIndex);
        detectorWriter.BeginExperiment();
        detectorWriter.SetDetectorType(AlroliaDetectorTypes.MS);
        // The declared count equals the number of stored ScanReferences, because CollectScans
        // lowered scanCount for each scan it dropped.
        detectorWriter.SetSpectrumCount(scanCount);
        if (singlePrecursor)
        {
            // The looked-up output tag is set only when HasSinglePrecursor was true for at least
            // one experiment.
            detectorWriter.SetOutputTag(StringLookup.GetString(-1457182964));
        }
        detectorWriter.FlushRecordCache();
        uint spectrumNumber = 0u;
        // Rounds up. With 250 scans batchCount is 2 from the division, the remainder 50 makes it
        // 3, and the last batch holds 50 scans.
        int batchSize = 100;
        int batchCount = (int)((long)scanCount / batchSize);
        if (((long)scanCount % batchSize) > 0)
        {
            batchCount++;
        }
        // Orders the buckets by ascending start time and flattens them. Scans with equal times
        // stay in dictionary list order, and the resulting array index is the global spectrum
        // position used by the workers.
        state.ScanRefs = scansByTime
            .OrderBy<KeyValuePair<double, List<SampleExporter.ScanReference>>, double>(SampleExporter.SelectorCache.KeySelector ?? (SampleExporter.SelectorCache.KeySelector = new Func<KeyValuePair<double, List<SampleExporter.ScanReference>>, double>(SampleExporter.SelectorCache.Instance.GetKey)))
            .SelectMany<KeyValuePair<double, List<SampleExporter.ScanReference>>, SampleExporter.ScanReference>(SampleExporter.SelectorCache.ValueSelector ?? (SampleExporter.SelectorCache.ValueSelector = new Func<KeyValuePair<double, List<SampleExporter.ScanReference>>, IEnumerable<SampleExporter.ScanReference>>(SampleExporter.SelectorCache.Instance.GetValues)))
            .ToArray<SampleExporter.ScanReference>();
        // ScanRefs has at least one entry here because the caller only calls this method with a
        // non-empty dictionary. This one spectrum read runs on the calling thread before any
        // parallel read starts.
        this.GetExperiments()[state.ScanRefs[0].GetExperimentIndex()].GetMassSpectrum(state.ScanRefs[0].GetScanIndex());
        // One slot array of batchSize entries is reused for every batch. Parallel.For returns only
        // after all iterations finish, so a batch's slots are fully written before the loop below
        // reads them and before the next batch overwrites them.
        state.Results = new SampleExporter.SpectrumResult[batchSize];
        // Uses the processor count, capped at 4.
        int maxThreads = (Environment.ProcessorCount > 4 ? 4 : Environment.ProcessorCount);
        ParallelOptions options = new ParallelOptions()
        {
            MaxDegreeOfParallelism = maxThreads
        };
        for (int batchIndex = 0; batchIndex < batchCount; batchIndex++)
        {
            SampleExporter.SpectrumWorker worker = new SampleExporter.SpectrumWorker();
            worker.State = state;
            worker.ScanOffset = batchIndex * batchSize;
            // The last batch is shortened to the remaining scans. With 250 scans, batch 2 starts
            // at 200 and takes 50, and slots 50 to 99 still hold the previous batch's results but
            // are not read.
            int count = ((worker.ScanOffset + batchSize > (long)scanCount) ? ((int)scanCount - worker.ScanOffset) : batchSize);
            Parallel.For(0, count, options, new Action<int>(worker.ProcessIndex));
            for (int resultIndex = 0; resultIndex < count; resultIndex++)
            {
                // Spectrum numbers run on across batches in retention-time order, independent of
                // each scan's own index.
                spectrumNumber++;
                AlroliaSpectrumWriter spectrumWriter = detectorWriter.BeginSpectrum(spectrumNumber);
                spectrumWriter.BeginExperiment();
                this.WriteSpectrum(spectrumWriter, worker.State.Results[resultIndex], false);
                spectrumWriter.EndExperiment();
            }
        }
        detectorWriter.EndExperiment();
    }

    /// <summary>
    /// Writes one processed spectrum: scan attributes, description, precursor data for MSn,
    /// fixed-mass range properties by experiment type, experiment parameters, and then the data
    /// arrays. The scan number written is the 0-based scan index within its experiment, not the
    /// spectrum number given by WriteSpectra.
    /// </summary>
    public void WriteSpectrum(AlroliaSpectrumWriter spectrumWriter, SampleExporter.SpectrumResult result, bool skipPrecursor)
    {
        MassSpectrum spectrum = result.GetSpectrum();
        Clearcore2.Data.DataAccess.SampleData.MSExperiment experiment = result.GetExperiment();
        spectrumWriter.SetScanNumber(new uint?((uint)result.GetSpectrumIndex()));
        spectrumWriter.SetCollisionEnergy(new double?(spectrum.Info.CollisionEnergy));
        spectrumWriter.SetRetentionTime(new double?(spectrum.Info.StartRT));
        spectrumWriter.SetMsLevel(new ushort?((ushort)spectrum.Info.MSLevel));
        spectrumWriter.SetPolarity(this.ToAlroliaPolarity(experiment.Details.Polarity));
        spectrumWriter.SetMassRange(new AlroliaValueRange<double>(experiment.Details.StartMass, experiment.Details.EndMass));
        MetadataHelper.SetProperty(spectrumWriter, StringLookup.GetString(-1457183491), spectrum.Info.GetFullDescription());
        FragmentBasedScanMassRange fragmentRange;
        // Precursor data is written only for MS level above 1 with a nonzero parent m/z and when
        // skipPrecursor is false. WriteSpectra always passes false.
        if (!skipPrecursor && spectrum.Info.MSLevel > 1 && spectrum.Info.ParentMZ != 0.0)
        {
            spectrumWriter.SetPrecursorMz(new double?(spectrum.Info.ParentMZ));
            if (experiment.Details.MassRangeInfo.Length != 0)
            {
                fragmentRange = experiment.Details.MassRangeInfo[0] as FragmentBasedScanMassRange;
                if (fragmentRange != null && 0.0 < fragmentRange.IsolationWindow)
                {
                    // The window is centered on the parent m/z: a parent of 500.0 with
                    // IsolationWindow 1.0 gives 499.5 to 500.5. A window of zero or less is not
                    // written.
                    spectrumWriter.SetIsolationWindow(new AlroliaValueRange<double>(spectrum.Info.ParentMZ - fragmentRange.IsolationWindow * 0.5, spectrum.Info.ParentMZ + fragmentRange.IsolationWindow * 0.5));
                }
            }
        }
        spectrumWriter.SetCentroided(new bool?(result.IsCentroid()));
        double? fixedMass = default(double?);
        double mass = 0.0;
        // Product and Precursor store the fixed mass and the scan range as two range properties,
        // with the two positions swapped between them. Product does this only when its
        // ExperimentName matches the looked-up text. With a missing fixed mass the value used is
        // 0.
        switch (experiment.Details.ExperimentType)
        {
            case ExperimentType.Product:
                if (experiment.Details.ExperimentName == StringLookup.GetString(-1457183505))
                {
                    fixedMass = this.GetFixedMass(experiment);
                    mass = fixedMass.GetValueOrDefault();
                    MetadataHelper.SetProperty<double>(spectrumWriter, StringLookup.GetString(-1457179246), fixedMass);
                    MetadataHelper.SetProperty<ValueTuple<double, double>>(spectrumWriter, StringLookup.GetString(-1457179192), new ValueTuple<double, double>(mass, mass));
                    MetadataHelper.SetProperty<ValueTuple<double, double>>(spectrumWriter, StringLookup.GetString(-1457179201), new ValueTuple<double, double>(experiment.Details.StartMass, experiment.Details.EndMass));
                    MetadataHelper.SetProperty(spectrumWriter, StringLookup.GetString(-1457179182), StringLookup.GetString(-1457178319));
                }
                break;
            case ExperimentType.Precursor:
                fixedMass = this.GetFixedMass(experiment);
                mass = fixedMass.GetValueOrDefault();
                MetadataHelper.SetProperty<double>(spectrumWriter, StringLookup.GetString(-1457179246), fixedMass);
                MetadataHelper.SetProperty<ValueTuple<double, double>>(spectrumWriter, StringLookup.GetString(-1457179192), new ValueTuple<double, double>(experiment.Details.StartMass, experiment.Details.EndMass));
                MetadataHelper.SetProperty<ValueTuple<double, double>>(spectrumWriter, StringLookup.GetString(-1457179201), new ValueTuple<double, double>(mass, mass));
                MetadataHelper.SetProperty(spectrumWriter, StringLookup.GetString(-1457179182), StringLookup.GetString(-1457178328));
                break;
            case ExperimentType.NeutralGainOrLoss:
                fixedMass = this.GetFixedMass(experiment);
                mass = fixedMass.GetValueOrDefault();
                MetadataHelper.SetProperty<ValueTuple<double, double>>(spectrumWriter, StringLookup.GetString(-1457179192), new ValueTuple<double, double>(experiment.Details.StartMass, experiment.Details.EndMass));
                // The second range is shifted down by the fixed mass. With start 100, end 600 and
                // fixed mass 50 it is 50 to 550, and with fixed mass -18 it is 118 to 618.
                MetadataHelper.SetProperty<ValueTuple<double, double>>(spectrumWriter, StringLookup.GetString(-1457179201), new ValueTuple<double, double>(experiment.Details.StartMass - mass, experiment.Details.EndMass - mass));
                // A negative fixed mass is stored as its absolute value under a different
                // looked-up tag, so -18 is written as 18. Zero or a missing value goes to the
                // other branch unchanged.
                if (fixedMass.GetValueOrDefault() < 0.0 && fixedMass.HasValue)
                {
                    MetadataHelper.SetProperty<double>(spectrumWriter, StringLookup.GetString(-1457179246), new double?(-fixedMass.GetValueOrDefault()));
                    MetadataHelper.SetProperty(spectrumWriter, StringLookup.GetString(-1457179182), StringLookup.GetString(-1457176864));
                }
                else
                {
                    MetadataHelper.SetProperty<double>(spectrumWriter, StringLookup.GetString(-1457179246), fixedMass);
                    MetadataHelper.SetProperty(spectrumWriter, StringLookup.GetString(-1457179182), StringLookup.GetString(-1457178363));
                }
                break;
        }
        MetadataHelper.SetProperty<int>(spectrumWriter, StringLookup.GetString(-1457179331), spectrum.Info.ExperimentIndex);
        if (0 < ((experiment.Details.Parameters != null) ? experiment.Details.Parameters.Count : 0))
        {
            foreach (KeyValuePair<string, Clearcore2.Data.DataAccess.SampleData.Parameter> parameter in experiment.Details.Parameters)
            {
                // A parameter whose start equals its stop is written as a single float, and
                // otherwise as a (start, stop) pair. Each name is the looked-up prefix followed by
                // the parameter key.
                if (parameter.Value.Start == parameter.Value.Stop)
                {
                    MetadataHelper.SetProperty<float>(spectrumWriter, StringLookup.GetString(-1457183530) + parameter.Key, new float?(parameter.Value.Start));
                }
                else
                {
                    MetadataHelper.SetProperty<ValueTuple<float, float>>(spectrumWriter, StringLookup.GetString(-1457183530) + parameter.Key, new ValueTuple<float, float>(parameter.Value.Start, parameter.Value.Stop));
                }
            }
        }
        spectrumWriter.FlushRecordCache();
        // The centroided arrays are always written. The calibrated data below is added only when
        // IsProfileOutputEnabled() returns true and the result was centroided here.
        spectrumWriter.WriteSpectrumData(result.GetXValues(), result.GetYValues(), false);
        if (this.IsProfileOutputEnabled() && result.IsCentroid())
        {
            // Calibrated results carry sparse TOF indices and weights, written together with CalA,
            // CalT0 and TimeResolution when the spectrum's calibration is a DefaultTofCalibration.
            // Otherwise nothing more is written for them. Uncalibrated results write the profile
            // arrays set by SpectrumWorker.
            if (result.IsCalibrated())
            {
                Clearcore2.Data.AnalystDataProvider.DefaultTofCalibration calibration = spectrum.Info.Calibration as Clearcore2.Data.AnalystDataProvider.DefaultTofCalibration;
                if (calibration != null)
                {
                    spectrumWriter.WriteTofProfileData(result.GetIndices(), result.GetWeights(), new double[] { calibration.CalA, calibration.CalT0, calibration.TimeResolution }, (byte)0);
                }
            }
            else
            {
                spectrumWriter.WriteProfileData(result.GetCalibratedX(), result.GetCalibratedY());
            }
        }
    }

    /// <summary>
    /// Writes one chromatogram detector per mass range of a SIM or MRM experiment. The experiment's
    /// spectrum type chooses between the MRM and SIM branches, and each branch also needs its own
    /// option. The range index selects the extracted ion chromatogram, and the time range spans its
    /// x values.
    /// </summary>
    public void WriteChromatograms(Clearcore2.Data.DataAccess.SampleData.MSExperiment experiment, ref int detectorIndex)
    {
        AlroliaChromatogramWriter mrmWriter;
        AlroliaChromatogramWriter simWriter;
        MSExperimentInfo details = experiment.Details;
        int rangeCount = (details.MassRangeInfo != null) ? details.MassRangeInfo.Length : 0;
        for (int rangeIndex = 0; rangeIndex < rangeCount; rangeIndex++)
        {
            if (details.SpectrumType == SpectrumType.Mrm)
            {
                if (this.IsSrmRequested())
                {
                    AlroliaFileWriter fileWriter = this.GetFileWriter();
                    detectorIndex++;
                    mrmWriter = fileWriter.CreateChromatogramWriter(detectorIndex);
                    mrmWriter.BeginExperiment();
                    mrmWriter.SetDetectorType(AlroliaDetectorTypes.MS);
                    MRMMassRange mrmRange = details.MassRangeInfo[rangeIndex] as MRMMassRange;
                    ExtractedIonChromatogramSettings settings = new ExtractedIonChromatogramSettings(rangeIndex);
                    Clearcore2.Data.ExtractedIonChromatogram chromatogram = experiment.GetExtractedIonChromatogram(settings);
                    double[] xValues = ((Clearcore2.Data.XYData)chromatogram).GetActualXValues();
                    double[] yValues = ((Clearcore2.Data.XYData)chromatogram).GetActualYValues();
                    AlroliaValueRange<double> timeRange = new AlroliaValueRange<double>(xValues);
                    mrmWriter.SetTimeRange(timeRange);
                    mrmWriter.SetQuanAnalysisType(AlroliaQuanAnalysisTypes.SRM);
                    // The range ID is trimmed, and a null ID passes null through. The expected
                    // retention time is written only when it is positive.
                    MetadataHelper.SetProperty(mrmWriter, StringLookup.GetString(-1457178817), mrmRange.ID?.Trim());
                    MetadataHelper.SetProperty(mrmWriter, StringLookup.GetString(-1457183491), ((Clearcore2.Data.XYDataInfo)((Clearcore2.Data.MSExperimentData)chromatogram).Info).GetDescription(false));
                    if (mrmRange.ExpectedRT > 0.0)
                    {
                        MetadataHelper.SetProperty<double>(mrmWriter, StringLookup.GetString(-1457178864), mrmRange.ExpectedRT);
                    }
                    // MRM ranges record the Q1 and Q3 masses, and SIM ranges record their single
                    // mass under a different looked-up name.
                    MetadataHelper.SetProperty<double>(mrmWriter, StringLookup.GetString(-1457179449), mrmRange.Q1Mass);
                    MetadataHelper.SetProperty<double>(mrmWriter, StringLookup.GetString(-1457179464), mrmRange.Q3Mass);
                    MetadataHelper.SetProperty<AlroliaPolarityTypes>(mrmWriter, StringLookup.GetString(-1457179434), this.ToAlroliaPolarity(details.Polarity));
                    mrmWriter.FlushRecordCache();
                    mrmWriter.WriteChromatogramData(xValues, yValues);
                    mrmWriter.EndExperiment();
                }
            }
            else if (details.SpectrumType == SpectrumType.Sim)
            {
                if (this.IsSimRequested())
                {
                    AlroliaFileWriter fileWriter = this.GetFileWriter();
                    detectorIndex++;
                    simWriter = fileWriter.CreateChromatogramWriter(detectorIndex);
                    simWriter.BeginExperiment();
                    simWriter.SetDetectorType(AlroliaDetectorTypes.MS);
                    SIMMassRange simRange = details.MassRangeInfo[rangeIndex] as SIMMassRange;
                    ExtractedIonChromatogramSettings settings = new ExtractedIonChromatogramSettings(rangeIndex);
                    Clearcore2.Data.ExtractedIonChromatogram chromatogram = experiment.GetExtractedIonChromatogram(settings);
                    double[] xValues = ((Clearcore2.Data.XYData)chromatogram).GetActualXValues();
                    double[] yValues = ((Clearcore2.Data.XYData)chromatogram).GetActualYValues();
                    AlroliaValueRange<double> timeRange = new AlroliaValueRange<double>(xValues);
                    simWriter.SetTimeRange(timeRange);
                    simWriter.SetQuanAnalysisType(AlroliaQuanAnalysisTypes.SIM);
                    MetadataHelper.SetProperty(simWriter, StringLookup.GetString(-1457178817), simRange.ID?.Trim());
                    MetadataHelper.SetProperty(simWriter, StringLookup.GetString(-1457183491), ((Clearcore2.Data.XYDataInfo)((Clearcore2.Data.MSExperimentData)chromatogram).Info).GetDescription(false));
                    if (simRange.ExpectedRT > 0.0)
                    {
                        MetadataHelper.SetProperty<double>(simWriter, StringLookup.GetString(-1457178864), simRange.ExpectedRT);
                    }
                    MetadataHelper.SetProperty<double>(simWriter, StringLookup.GetString(-1457178868), simRange.Mass);
                    MetadataHelper.SetProperty<AlroliaPolarityTypes>(simWriter, StringLookup.GetString(-1457179434), this.ToAlroliaPolarity(details.Polarity));
                    simWriter.FlushRecordCache();
                    simWriter.WriteChromatogramData(xValues, yValues);
                    simWriter.EndExperiment();
                }
            }
        }
    }

    /// <summary>
    /// Writes the DAD data as one spectrum detector with consecutive spectrum numbers from 1, then
    /// one chromatogram detector per analog channel. A failure on one analog channel is sent as an
    /// ALROLIA541002 message and the loop continues with the next channel.
    /// </summary>
    public void WriteDetectorChannels(Clearcore2.Data.DataAccess.SampleData.Sample sample, ref int detectorIndex)
    {
        ADCChromatogram adcData;
        AlroliaChromatogramWriter channelWriter;
        AlroliaDetectorWriter dadWriter;
        if (this.HasDadChannels())
        {
            AlroliaFileWriter fileWriter = this.GetFileWriter();
            detectorIndex++;
            dadWriter = fileWriter.CreateSpectrumDetectorWriter(detectorIndex);
            dadWriter.BeginExperiment();
            dadWriter.SetDetectorType(AlroliaDetectorTypes.DAD);
            // The declared count is the sample's spectrum count, and the loop below writes exactly
            // that many spectra.
            dadWriter.SetSpectrumCount((uint)sample.DADSample.NumberOfSpectra);
            dadWriter.FlushRecordCache();
            uint spectrumNumber = 0u;
            for (int spectrumIndex = 0; spectrumIndex < sample.DADSample.NumberOfSpectra; spectrumIndex++)
            {
                WavelengthSpectrum wavelengthSpectrum = sample.DADSample.GetWavelengthSpectrum(spectrumIndex);
                spectrumNumber++;
                AlroliaSpectrumWriter spectrumWriter = dadWriter.BeginSpectrum(spectrumNumber);
                spectrumWriter.BeginExperiment();
                spectrumWriter.SetRetentionTime(new double?(wavelengthSpectrum.Info.StartRT));
                spectrumWriter.FlushRecordCache();
                double[] xValues = ((Clearcore2.Data.XYData)wavelengthSpectrum).GetActualXValues();
                double[] yValues = ((Clearcore2.Data.XYData)wavelengthSpectrum).GetActualYValues();
                spectrumWriter.WriteSpectrumData(xValues, yValues, false);
                spectrumWriter.EndExperiment();
            }
            dadWriter.EndExperiment();
        }
        if (this.HasAnalogChannels())
        {
            // The loop runs up to GetAnalogChannelCount(), not up to the sample's own channel count.
            for (int channelIndex = 0; channelIndex < this.GetAnalogChannelCount(); channelIndex++)
            {
                try
                {
                    adcData = sample.ADCSample.GetADCData(channelIndex);
                    string channelName = sample.ADCSample.GetChannelNameAt(channelIndex);
                    AlroliaFileWriter fileWriter = this.GetFileWriter();
                    // detectorIndex is raised before the channel's writer is created, and it stays
                    // raised even if a later step for this channel throws.
                    detectorIndex++;
                    channelWriter = fileWriter.CreateChromatogramWriter(detectorIndex);
                    channelWriter.BeginExperiment();
                    channelWriter.SetDetectorType(AlroliaDetectorTypes.Analog);
                    string label = string.Empty;
                    string name = channelName;
                    // The label is YName followed by the units between two looked-up strings, or
                    // the units alone when there is no YName, or empty when both are missing. An
                    // empty channel name falls back to this label.
                    if (!string.IsNullOrEmpty(((Clearcore2.Data.XYDataInfo)adcData.Info).YName))
                    {
                        label = ((Clearcore2.Data.XYDataInfo)adcData.Info).YName;
                        if (!string.IsNullOrEmpty(((Clearcore2.Data.XYDataInfo)adcData.Info).YUnits))
                        {
                            label = label + StringLookup.GetString(-1457183561) + ((Clearcore2.Data.XYDataInfo)adcData.Info).YUnits + StringLookup.GetString(-1457183554);
                        }
                    }
                    else if (!string.IsNullOrEmpty(((Clearcore2.Data.XYDataInfo)adcData.Info).YUnits))
                    {
                        label = ((Clearcore2.Data.XYDataInfo)adcData.Info).YUnits;
                    }
                    if (string.IsNullOrEmpty(name))
                    {
                        name = label;
                    }
                    MetadataHelper.SetProperty(channelWriter, StringLookup.GetString(-1457183578), label);
                    MetadataHelper.SetProperty(channelWriter, StringLookup.GetString(-1457178817), name);
                    try
                    {
                        double[] xValues = ((Clearcore2.Data.XYData)adcData).GetActualXValues();
                        double[] yValues = ((Clearcore2.Data.XYData)adcData).GetActualYValues();
                        channelWriter.FlushRecordCache();
                        channelWriter.WriteChromatogramData(xValues, yValues);
                        channelWriter.EndExperiment();
                    }
                    catch (Exception dataException)
                    {
                        // A failure while reading or writing the channel data gives a message with
                        // the channel name. A failure earlier in the channel is caught by the
                        // outer handler, which reports the 1-based channel number instead.
                        string dataMessage = (StringLookup.GetString(-1457183591) + name + StringLookup.GetString(-1457183627)) + dataException.Message + StringLookup.GetString(-1457176865);
                        this.GetResult().SendMessage(MessageStore.ALROLIA541002, dataMessage);
                    }
                }
                catch (Exception channelException)
                {
                    string channelMessage = string.Format(StringLookup.GetString(-1457183703), (channelIndex + 1), channelException.Message);
                    this.GetResult().SendMessage(MessageStore.ALROLIA541002, channelMessage);
                }
            }
        }
    }

    /// <summary>
    /// Returns true only for a MethodBasedPIS experiment whose product spectra all share exactly
    /// one parent m/z, and only counts those spectra when the first mass range is a
    /// FragmentBasedScanMassRange. Values are compared exactly: parents 300.1 and 300.1 give true,
    /// while 300.1 then 452.2 return false as soon as the second value is seen. No product spectra
    /// give false.
    /// </summary>
    private bool HasSinglePrecursor(Clearcore2.Data.DataAccess.SampleData.MSExperiment experiment)
    {
        if (experiment.Details.IDAType != MSExperimentInfo.IDAExperimentType.MethodBasedPIS)
        {
            return false;
        }
        HashSet<double> parentMasses = new HashSet<double>();
        int scanCount = experiment.Details.NumberOfScans;
        MassRange[] ranges = experiment.Details.MassRangeInfo;
        for (int scanIndex = 0; scanIndex < scanCount; scanIndex++)
        {
            MassSpectrumInfo info = experiment.GetMassSpectrumInfo(scanIndex);
            if (info.IsProductSpectrum)
            {
                if (0 < (ranges != null ? ranges.Length : 0) && ranges[0] is FragmentBasedScanMassRange)
                {
                    double parentMz = info.ParentMZ;
                    if (!parentMasses.Contains(parentMz))
                    {
                        parentMasses.Add(parentMz);
                    }
                    if (parentMasses.Count > 1)
                    {
                        return false;
                    }
                }
            }
        }
        if (parentMasses.Count == 0)
        {
            return false;
        }
        else if (parentMasses.Count == 1)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Maps Negative and Positive directly, and any other polarity becomes NA.
    /// </summary>
    private AlroliaPolarityTypes ToAlroliaPolarity(MSExperimentInfo.PolarityEnum polarity)
    {
        if (polarity == MSExperimentInfo.PolarityEnum.Negative)
        {
            return AlroliaPolarityTypes.Negative;
        }
        if (polarity == MSExperimentInfo.PolarityEnum.Positive)
        {
            return AlroliaPolarityTypes.Positive;
        }
        return AlroliaPolarityTypes.NA;
    }

    protected override void Dispose(bool disposing)
    {
        // When _disposed is true, Dispose returns at once, so the provider is not closed a second time
        // and the base class is not disposed again.
        if (this._disposed)
        {
            return;
        }
        ((Clearcore2.Data.DataAccess.DataProvider)this.provider)?.Close();
        // The provider is closed before the base class disposes its own resources.
        base.Dispose(disposing);
    }

    /// <summary>
    /// Locates one stored scan: its position in the experiments list, its scan index within that
    /// experiment, and its start retention time.
    /// </summary>
    internal sealed class ScanReference
    {
        private int experimentIndex;
        private int scanIndex;
        private double startRt;

        public ScanReference()
        {
        }

        internal int GetExperimentIndex()
        {
            return this.experimentIndex;
        }

        internal void SetExperimentIndex(int value)
        {
            this.experimentIndex = value;
        }

        internal int GetScanIndex()
        {
            return this.scanIndex;
        }

        internal void SetScanIndex(int value)
        {
            this.scanIndex = value;
        }

        internal double GetStartRt()
        {
            return this.startRt;
        }

        internal void SetStartRt(double value)
        {
            this.startRt = value;
        }
    }

    /// <summary>
    /// Handles one slot of a batch. Parallel.For gives index 0 to count-1, the scan is read at
    /// ScanOffset plus index, and the result goes into Results[index]. Each index has its own slot,
    /// so the workers never write the same array entry.
    /// </summary>
    private sealed class SpectrumWorker
    {
        public int ScanOffset;
        public SampleExporter.ParallelState State;

        public SpectrumWorker()
        {
        }

        internal void ProcessIndex(int index)
        {
            SampleExporter.SpectrumResult result;
            SampleExporter.ScanReference scanRef = this.State.ScanRefs[this.ScanOffset + index];
            result = new SampleExporter.SpectrumResult();
            result.SetSpectrumIndex(scanRef.GetScanIndex());
            this.State.Results[index] = result;
            CentroidProcessor processor;
            // All workers lock the same batch object, so spectrum reads from the provider happen
            // one at a time, while centroiding runs in parallel.
            Clearcore2.Data.DataAccess.SampleData.Batch batchLock = this.State.Owner.batch;
            lock (batchLock)
            {
                result.SetSpectrum(this.State.Owner.GetExperiments()[scanRef.GetExperimentIndex()].GetMassSpectrum(scanRef.GetScanIndex()));
            }
            result.SetExperiment(this.State.Owner.GetExperiments()[scanRef.GetExperimentIndex()]);
            // An empty spectrum keeps null data arrays. It is marked as centroided here only if
            // the source was profile data.
            if (((Clearcore2.Data.XYData)result.GetSpectrum()).NumDataPoints == 0)
            {
                if (!result.GetSpectrum().Info.CentroidMode)
                {
                    result.SetCentroid(true);
                }
            }
            else
            {
                (double[], double[]) arrays;
                DefaultTofCalibration calibration;
                Clearcore2.Data.DataAccess.SampleData.MSExperiment experiment;
                double[] xValues, yValues;
                // Data that is already centroided is passed through, and the centroid flag stays
                // false so that WriteSpectrum writes no profile block for it.
                if (result.GetSpectrum().Info.CentroidMode)
                {
                    result.SetCentroid(false);
                    xValues = ((Clearcore2.Data.XYData)result.GetSpectrum()).GetActualXValues();
                    yValues = ((Clearcore2.Data.XYData)result.GetSpectrum()).GetActualYValues();
                    result.SetXValues(xValues);
                    result.SetYValues(yValues);
                }
                else
                {
                    // Profile data is centroided here and the centroid arrays become the main
                    // data. With profile output on, continuum data with TOF calibration is stored
                    // as sparse indices and weights, non-continuum data with TOF calibration keeps
                    // its raw arrays, and data without TOF calibration is padded with AddZeros
                    // first.
                    result.SetCentroid(true);
                    processor = new CentroidProcessor(result.GetSpectrum());
                    processor.ProcessSpectrum();
                    arrays = processor.GetResultArrays();
                    result.SetXValues(arrays.Item1);
                    result.SetYValues(arrays.Item2);
                    if (this.State.Owner.IsProfileOutputEnabled())
                    {
                        calibration = result.GetSpectrum().Info.Calibration as DefaultTofCalibration;
                        if (calibration != null)
                        {
                            if (processor.GetContinuumMode())
                            {
                                int[] indices;
                                double[] weights;
                                processor.ToSparseTofArrays(calibration, out indices, out weights);
                                result.SetIndices(indices);
                                result.SetWeights(weights);
                                result.SetCalibrated(true);
                            }
                            else
                            {
                                result.SetCalibratedX(((Clearcore2.Data.XYData)result.GetSpectrum()).GetActualXValues());
                                result.SetCalibratedY(((Clearcore2.Data.XYData)result.GetSpectrum()).GetActualYValues());
                            }
                        }
                        else
                        {
                            experiment = this.State.Owner.GetExperiments()[scanRef.GetExperimentIndex()];
                            // The lock is taken on the experiment object, so AddZeros runs for one
                            // scan at a time per experiment, and scans of different experiments
                            // can run at once.
                            lock (experiment)
                            {
                                this.State.Owner.GetExperiments()[scanRef.GetExperimentIndex()].AddZeros((Clearcore2.Data.XYData)result.GetSpectrum(), 0);
                                result.SetCalibratedX(((Clearcore2.Data.XYData)result.GetSpectrum()).GetActualXValues());
                                result.SetCalibratedY(((Clearcore2.Data.XYData)result.GetSpectrum()).GetActualYValues());
                            }
                        }
                    }
                    else
                    {
                        result.SetCalibratedX(((Clearcore2.Data.XYData)result.GetSpectrum()).GetActualXValues());
                        result.SetCalibratedY(((Clearcore2.Data.XYData)result.GetSpectrum()).GetActualYValues());
                    }
                }
            }
        }
    }

    /// <summary>
    /// Shared by every worker of a WriteSpectra call: the ordered scan array, which is only read,
    /// the reused slot array, and the exporter, which supplies the batch lock, the experiments list
    /// and the options.
    /// </summary>
    private sealed class ParallelState
    {
        public SampleExporter.ScanReference[] ScanRefs;
        public SampleExporter.SpectrumResult[] Results;
        public SampleExporter Owner;

        public ParallelState()
        {
        }
    }

    /// <summary>
    /// Holds the two LINQ selectors in static fields that are created on first use and reused
    /// afterwards. The key selector returns the start time, and the value selector returns that
    /// time's scan list.
    /// </summary>
    [Serializable]
    private sealed class SelectorCache
    {
        public static readonly SampleExporter.SelectorCache Instance = new SampleExporter.SelectorCache();
        public static Func<KeyValuePair<double, List<SampleExporter.ScanReference>>, double> KeySelector;
        public static Func<KeyValuePair<double, List<SampleExporter.ScanReference>>, IEnumerable<SampleExporter.ScanReference>> ValueSelector;

        public SelectorCache()
        {
        }

        internal double GetKey(KeyValuePair<double, List<SampleExporter.ScanReference>> pair)
        {
            return pair.Key;
        }

        internal IEnumerable<SampleExporter.ScanReference> GetValues(KeyValuePair<double, List<SampleExporter.ScanReference>> pair)
        {
            return pair.Value;
        }
    }

    /// <summary>
    /// Result of processing one scan. The x and y arrays are always written as spectrum data.
    /// Indices and weights are used when the result is calibrated, and the calibrated x and y
    /// arrays otherwise. The centroid flag means the data was centroided in ProcessIndex, and the
    /// spectrum index is the scan index within its experiment.
    /// </summary>
    internal sealed class SpectrumResult
    {
        private int[] indices;
        private double[] weights;
        private double[] xValues;
        private double[] yValues;
        private double[] calibratedX;
        private double[] calibratedY;
        private bool calibrated;
        private MassSpectrum spectrum;
        private Clearcore2.Data.DataAccess.SampleData.MSExperiment experiment;
        private int spectrumIndex;
        private bool centroid;

        internal SpectrumResult()
        {
        }

        internal int[] GetIndices()
        {
            return this.indices;
        }

        internal void SetIndices(int[] value)
        {
            this.indices = value;
        }

        internal double[] GetWeights()
        {
            return this.weights;
        }

        internal void SetWeights(double[] value)
        {
            this.weights = value;
        }

        internal double[] GetXValues()
        {
            return this.xValues;
        }

        internal void SetXValues(double[] value)
        {
            this.xValues = value;
        }

        internal double[] GetYValues()
        {
            return this.yValues;
        }

        internal void SetYValues(double[] value)
        {
            this.yValues = value;
        }

        internal double[] GetCalibratedX()
        {
            return this.calibratedX;
        }

        internal void SetCalibratedX(double[] value)
        {
            this.calibratedX = value;
        }

        internal double[] GetCalibratedY()
        {
            return this.calibratedY;
        }

        internal void SetCalibratedY(double[] value)
        {
            this.calibratedY = value;
        }

        internal bool IsCalibrated()
        {
            return this.calibrated;
        }

        internal void SetCalibrated(bool value)
        {
            this.calibrated = value;
        }

        internal MassSpectrum GetSpectrum()
        {
            return this.spectrum;
        }

        internal void SetSpectrum(MassSpectrum value)
        {
            this.spectrum = value;
        }

        internal Clearcore2.Data.DataAccess.SampleData.MSExperiment GetExperiment()
        {
            return this.experiment;
        }

        internal void SetExperiment(Clearcore2.Data.DataAccess.SampleData.MSExperiment value)
        {
            this.experiment = value;
        }

        internal int GetSpectrumIndex()
        {
            return this.spectrumIndex;
        }

        internal void SetSpectrumIndex(int value)
        {
            this.spectrumIndex = value;
        }

        internal bool IsCentroid()
        {
            return this.centroid;
        }

        internal void SetCentroid(bool value)
        {
            this.centroid = value;
        }
    }

    /// <summary>
    /// Keeps the sample so that GetExperimentEntry can serve as the Select delegate, pairing each
    /// experiment with its index in the sample.
    /// </summary>
    private sealed class ExperimentSource
    {
        public Clearcore2.Data.DataAccess.SampleData.Sample Sample;

        public ExperimentSource()
        {
        }

        internal ValueTuple<Clearcore2.Data.DataAccess.SampleData.MSExperiment, int> GetExperimentEntry(int index)
        {
            return new ValueTuple<Clearcore2.Data.DataAccess.SampleData.MSExperiment, int>(this.Sample.MassSpectrometerSample.GetMSExperiment(index), index);
        }
    }
}
