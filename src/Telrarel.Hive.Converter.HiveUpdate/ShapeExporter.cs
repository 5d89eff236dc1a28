/*
 * Converts one Hive file into an ALROLIA data file through the inherited Writer, turning each Hive
 * measurement into a numbered sample. ExportFile records the input path and brackets the work
 * between StartDataFile and EndDataFile, while ExportMeasurements opens the Hive file and hands
 * its measurement collection to the overload that writes the samples. For each measurement,
 * ConvertToMeasurement updates preview counters, writes the measurement section of metadata and
 * supplemental properties, and then adds qual, quan, DAD and analog analyses as the output flags
 * allow. Writer calls follow a strict Start/End nesting, and each section must be ended before the
 * collection after it is started. A measurement that yields no analysis at all raises
 * RawDataAccessException, which ends the whole export.
 */
using System;
using System.Linq;
using Telrarel.Hive.Converter.Core;
using Telrarel.Hive.DataAccess;
using Telrarel.Hive.DataAccess.Qual;
using Telrarel.Hive.DataAccess.Qual.Advanced;
using Telrarel.Hive.DataAccess.Quan;
using Telrarel.ALROLIA.Common;

/// <summary>
/// This class converts Hive file to ALROLIA file.
/// </summary>
internal sealed class ShapeExporter : ExportJobBase
{
    /// <summary>
    /// Set in ExportMeasurements to the same instance that the using declaration disposes when that
    /// method returns, so it refers to an open file only while that call runs.
    /// </summary>
    private HiveFile _hiveFile;

    /// <summary>
    /// Creates an instance of the ShapeExporter class.
    /// </summary>
    /// <param name="settings">User settings</param>
    public ShapeExporter(ExportContext settings)
    {
        // Only the export context is stored here; Writer and InputFilePath are not set by the
        // constructor.
        Settings = settings;
    }


    /// <summary>
    /// Implementation of the abstract export callback
    /// </summary>
    /// <param name="hiveFilePath">The file to be converted</param>
    public override void ExportFile(string hiveFilePath)
    {
        // Must be set before ExportMeasurements, which opens the Hive file from this path.
        InputFilePath = hiveFilePath;
        // The data file is opened before any measurement and closed after all of them; if
        // ExportMeasurements throws, for example when a measurement has no data to output,
        // EndDataFile is not reached.
        _ = Writer.StartDataFile();
        ExportMeasurements();
        _ = Writer.EndDataFile();
    }


    /// <summary>
    /// The main coverter of a hive file to an alrolia file.  This funciton read the hive file
    /// and extract the measurements to a measurements in the alrolia file.
    /// </summary>
    public void ExportMeasurements()
    {
        // The using declaration assigns both the local and the field and disposes the file when
        // this method ends, which is after the overload has read every measurement, so all reads
        // happen while the file is open.
        using var hiveFile = _hiveFile = new HiveFile(InputFilePath);
        ExportMeasurements(hiveFile.MeasurementCollection);
    }

    /// <summary>
    /// Writes the measurements of an open hive file (the part of ExportMeasurements after the file is opened).
    /// </summary>
    internal void ExportMeasurements(MeasurementCollection measurementCollection)
    {
        // The total is declared up front, and the loop then adds exactly that many measurements.
        _ = Writer.StartMeasurementCollection(measurementCollection.Count);
        for (var i = 0; i < measurementCollection.Count; i++)
        {
            // Measurements are numbered from 1: list index 0 becomes measurement 1 and index 4
            // becomes measurement 5.
            var alroliaMeasurement = Writer.AddMeasurement(i + 1);
            _ = alroliaMeasurement.StartAnalysisDataGroup();
            // Everything for one measurement is written inside its analysis data group, so the
            // group is closed only after the conversion returns.
            ConvertToMeasurement(alroliaMeasurement, measurementCollection[i]);
            _ = alroliaMeasurement.EndAnalysisDataGroup();
            // Counted only after a measurement is fully written; if the conversion throws, this
            // measurement is not counted.
            IncrementProcessedMeasurements();
        }
    }

    /// <summary>
    /// The converter of a hive measurement to a alrolia measurement
    /// </summary>
    /// <param name="alroliaMeasurement"></param>
    /// <param name="hiveMeasurement"></param>
    private void ConvertToMeasurement(SampleWriter alroliaMeasurement, Measurement hiveMeasurement)
    {
        // Order matters: counters are updated first, then the collection count is added, then the
        // measurement section is written and closed, and only after that are the analyses added.
        CreatePreviewImages(hiveMeasurement);
        AddCollectionCount(alroliaMeasurement);
        ConvertMeasurementSection(alroliaMeasurement, hiveMeasurement);
        AddDataCollection(hiveMeasurement);
    }

    /// <summary>
    /// Count preview images for qual, quan, dad and analog data
    /// </summary>
    /// <param name="measurement"></param>
    private void CreatePreviewImages(Measurement measurement)
    {
        // Nothing is drawn here; each enabled kind only adds to its preview counter, and the
        // counters accumulate across all measurements of the file.
        if (IsCreateQualPreview)
        {
            // With the MS-level option on, an analysis counts once if any of its unique
            // acquisition conditions has MS level 1, however many match; for example, three
            // analyses of which two contain MS1 conditions add 2.
            if (IsOutQualDataAllFragmentorMSLevelOfSpectrum)
            {
                foreach (var analysis in measurement.QualAnalysisCollection)
                {
                    if (analysis.UniqueAcquisitionConditions.Any(x => x.MSLevel == 1))
                    {
                        // Read-then-write of the counter, equal to adding one.
                        var count = _qualPreviewCount;
                        _qualPreviewCount = count + 1;
                    }
                }
            }
            else
            {
                // Without the MS-level option, every qual analysis counts.
                _qualPreviewCount += measurement.QualAnalysisCollection.Count;
            }
        }

        if (IsCreateQuanPreview)
        {
            // Both SIM and MRM selected, or neither selected, count every quan analysis; one
            // selected counts only analyses of that type. With 2 SIM and 3 MRM analyses, SIM only
            // adds 2, MRM only adds 3, and both or neither add 5.
            if (IsOutputSimData && IsOutputMrmData)
            {
                _quanPreviewCount += measurement.QuanAnalysisCollection.Count;
            }
            else if (IsOutputSimData)
            {
                foreach (var analysis in measurement.QuanAnalysisCollection)
                {
                    if (analysis.QuanAnalysisType == QuanAnalysisTypes.SIM)
                    {
                        var count = _quanPreviewCount;
                        _quanPreviewCount = count + 1;
                    }
                }
            }
            else if (IsOutputMrmData)
            {
                foreach (var analysis in measurement.QuanAnalysisCollection)
                {
                    if (analysis.QuanAnalysisType == QuanAnalysisTypes.MRM)
                    {
                        var count = _quanPreviewCount;
                        _quanPreviewCount = count + 1;
                    }
                }
            }
            else
            {
                _quanPreviewCount += measurement.QuanAnalysisCollection.Count;
            }
        }

        // DAD and analog previews count every analysis of their kind, with no filtering.
        if (IsCreateDADPreview)
        {
            _dadPreviewCount += measurement.DADAnalysisCollection.Count;
        }

        if (IsCreateAnalogPreview)
        {
            _analogPreviewCount += measurement.AnalogAnalysisCollection.Count;
        }
    }

    /// <summary>
    /// Convert measurement section
    /// </summary>
    /// <param name="alroliaMeasurement">Alrolia measurement</param>
    /// <param name="hiveMeasurement">HIVE measurement</param>
    private void ConvertMeasurementSection(SampleWriter alroliaMeasurement, Measurement hiveMeasurement)
    {
        // The source file tag is written in both cases, falling back to the undefined-string value
        // when the measurement has no source file definition.
        _ = hiveMeasurement.SourceFileDefinition != null
            ? alroliaMeasurement.WriteItem(AlroliaFileTags.SOURCE_FILE_AS_ALROLIA, hiveMeasurement.SourceFileDefinition)
            : alroliaMeasurement.WriteItem(AlroliaFileTags.SOURCE_FILE_AS_ALROLIA, AlroliaCommonValues.UndefinedString);

        // These values are passed through as they are, with no null check here.
        _ = alroliaMeasurement.WriteItem(AlroliaFileTags.ORIGINAL_FILE_PATH, hiveMeasurement.OriginalFilePath);
        _ = alroliaMeasurement.WriteItem(AlroliaFileTags.SAMPLE_NAME, hiveMeasurement.SampleName);
        _ = alroliaMeasurement.WriteItem(AlroliaFileTags.SAMPLE_ID, hiveMeasurement.SampleId);
        _ = alroliaMeasurement.WriteItem(AlroliaFileTags.INSTRUMENT_MANUFACTURER, hiveMeasurement.InstrumentManufacturer);
        _ = alroliaMeasurement.WriteItem(AlroliaFileTags.INSTRUMENT_PRODUCT_NAME, hiveMeasurement.InstrumentProductName);

        // The date is written only when present; a Local value is converted to UTC first, for
        // example 09:00 local at UTC+9 becomes 00:00 UTC, while Utc and Unspecified values are
        // written unchanged.
        if (hiveMeasurement.MeasurementDateTime != null)
        {
            if (hiveMeasurement.MeasurementDateTime.Value.Kind == DateTimeKind.Local)
            {
                _ = alroliaMeasurement.WriteItem(AlroliaFileTags.MEASUREMENT_DATE_TIME, hiveMeasurement.MeasurementDateTime.Value.ToUniversalTime());
            }
            else
            {
                _ = alroliaMeasurement.WriteItem(AlroliaFileTags.MEASUREMENT_DATE_TIME, hiveMeasurement.MeasurementDateTime);
            }
        }

        _ = alroliaMeasurement.WriteItem(AlroliaFileTags.ACQUISITION_METHOD_FILE_NAME, hiveMeasurement.AcquisitionMethodFileName);
        _ = alroliaMeasurement.WriteItem(AlroliaFileTags.DILUTION_RATIO, hiveMeasurement.DilutionFactor);
        _ = alroliaMeasurement.WriteItem(AlroliaFileTags.INJECTION_VOLUME, hiveMeasurement.InjectionVolume);
        _ = alroliaMeasurement.WriteItem(AlroliaFileTags.MEASUREMENT_USER_NAME, hiveMeasurement.MeasurementUserName);

        // A supplemental property is written only when its key matches no name in the writer's
        // supplemental property definition collection; that collection is searched again for each
        // property.
        foreach (var kv in hiveMeasurement.SupplementalProperties)
        {
            if (!alroliaMeasurement.SupplementalPropertyDefinitionCollection().Any(x => x.Name() == kv.Key))
            {
                _ = alroliaMeasurement.WriteItem(kv.Key, kv.Value);
            }
        }

        // Closes the metadata section; it has to come after every item above and before
        // AddDataCollection adds analyses.
        alroliaMeasurement.EndMeasurementSection();
    }

    /// <summary>
    /// Add data collection
    /// </summary>
    /// <param name="hiveMeasurement">HIVE measurement</param>
    private void AddDataCollection(Measurement hiveMeasurement)
    {
        // One counter numbers every analysis of the measurement across all four kinds, so numbers
        // run on without gaps: two qual analyses become 1 and 2, and the two quan analyses that
        // pass the filter become 3 and 4.
        var counter = 0;
        // Qual data
        if (0 < hiveMeasurement.QualAnalysisCollection.Count && _isOutQualData)
        {
            for (var q = 0; q < hiveMeasurement.QualAnalysisCollection.Count; q++)
            {
                var hiveQualAnalysis = hiveMeasurement.QualAnalysisCollection[q];
                var alroliaQualAnalysis = Writer.AddQualAnalysis(++counter);
                _ = alroliaQualAnalysis.StartAnalysisDataGroup();
                ConvertQualData(alroliaQualAnalysis, hiveQualAnalysis);
                _ = alroliaQualAnalysis.EndAnalysisDataGroup();
            }
        }

        // Quan data
        if (0 < hiveMeasurement.QuanAnalysisCollection.Count && _isOutQuanData)
        {
            for (var q = 0; q < hiveMeasurement.QuanAnalysisCollection.Count; q++)
            {
                var hiveQuanAnalysis = hiveMeasurement.QuanAnalysisCollection[q];
                // SIM analyses are skipped when SIM output is off and MRM analyses when MRM output
                // is off; any other quan type always passes, and the counter advances only for
                // analyses actually written.
                if (!((hiveQuanAnalysis.QuanAnalysisType == QuanAnalysisTypes.SIM) && !IsOutputSimData))
                {
                    if (!((hiveQuanAnalysis.QuanAnalysisType == QuanAnalysisTypes.MRM) && !IsOutputMrmData))
                    {
                        var alroliaQuanAnalysis = Writer.AddQuanAnalysis(++counter);
                        _ = alroliaQuanAnalysis.StartAnalysisDataGroup();
                        ConvertQuanData(alroliaQuanAnalysis, hiveQuanAnalysis);
                        _ = alroliaQuanAnalysis.EndAnalysisDataGroup();
                    }
                }
            }
        }

        // DAD & Fluo data
        if (0 < hiveMeasurement.DADAnalysisCollection.Count && _isOutDadData)
        {
            for (var d = 0; d < hiveMeasurement.DADAnalysisCollection.Count; d++)
            {
                var hiveDADAnalysis = hiveMeasurement.DADAnalysisCollection[d];
                // DAD analyses are added through AddQualAnalysis, and ConvertDADData sets the DAD
                // detector type on them.
                var alroliaDADAnalysis = Writer.AddQualAnalysis(++counter);
                _ = alroliaDADAnalysis.StartAnalysisDataGroup();
                ConvertDADData(alroliaDADAnalysis, hiveDADAnalysis);
                _ = alroliaDADAnalysis.EndAnalysisDataGroup();
            }
        }

        // Analog data
        if (0 < hiveMeasurement.AnalogAnalysisCollection.Count && _isOutAnalogData)
        {
            for (var a = 0; a < hiveMeasurement.AnalogAnalysisCollection.Count; a++)
            {
                var hiveAnalogAnalysis = hiveMeasurement.AnalogAnalysisCollection[a];
                // Analog analyses are added through AddQuanAnalysis, and ConvertAnalogData sets
                // the Analog detector type on them.
                var alroliaAnalogAnalysis = Writer.AddQuanAnalysis(++counter);
                _ = alroliaAnalogAnalysis.StartAnalysisDataGroup();
                ConvertAnalogData(alroliaAnalogAnalysis, hiveAnalogAnalysis);
                _ = alroliaAnalogAnalysis.EndAnalysisDataGroup();
            }
        }

        // There is no data to output
        if (counter == 0)
        {
            // Reached when every collection is empty, its flag is off, or the SIM/MRM filter
            // removed every quan analysis; the measurement section is already written, and the
            // exception leaves the open analysis data group and data file unclosed while the using
            // declaration still disposes the Hive file.
            throw new RawDataAccessException(MessageStore.ALROLIA013001, null, null);
        }
    }

    /// <summary>
    /// Convert qual data 
    /// </summary>
    /// <param name="alroliaQualAnalysis">Alrolia qual analysis data</param>
    /// <param name="hiveQualAnalysis">Hive qual analysis data</param>
    private void ConvertQualData(AnalysisWriter alroliaQualAnalysis, QualAnalysis hiveQualAnalysis)
    {
        // The data file name is taken only from this supplemental property and written only when
        // the key exists.
        if (hiveQualAnalysis.SupplementalProperties.TryGetValue(AlroliaFileTags.DATA_FILE_NAME, out string fileWithPath))
        {
            _ = alroliaQualAnalysis.WriteDataFileName(fileWithPath);
        }

        _ = alroliaQualAnalysis.WriteDetectorType(AlroliaDetectorTypes.MS);

        // Write first and last retention time
        var firstTime = hiveQualAnalysis.SpectrumCollection.OfType<Spectrum>().FirstOrDefault()?.RetentionTime;
        // Only elements of type Spectrum are considered, and FirstOrDefault or LastOrDefault on an
        // empty result give null through ?., so the range is written only when both ends have a
        // retention time; the ends are taken in collection order, not as minimum and maximum.
        var lastTime = hiveQualAnalysis.SpectrumCollection.OfType<Spectrum>().LastOrDefault()?.RetentionTime;
        if (firstTime != null && lastTime != null)
        {
            alroliaQualAnalysis.WriteAnalysisRetentionTimeRange(new AlroliaValueRange<double>((double)firstTime, (double)lastTime));
        }

        // The analysis section must be closed before the qual data collection is started.
        alroliaQualAnalysis.EndAnalysisDataSection();

        // Qual data
        if (IsOutQualDataAllFragmentorMSLevelOfSpectrum)
        {
            // The declared count must match the number of AddQualData calls below: with the
            // MS-level option on it counts MS level 1 spectra, the same ones the loop keeps.
            alroliaQualAnalysis.StartQualDataCollection((uint)hiveQualAnalysis.SpectrumCollection.Count(x => x.AcquisitionCondition.MSLevel == 1));
        }
        else
        {
            alroliaQualAnalysis.StartQualDataCollection((uint)hiveQualAnalysis.SpectrumCollection.Count);
        }

        // All spectra are iterated so that s keeps its position in the full collection even when
        // spectra are skipped.
        for (var s = 0; s < hiveQualAnalysis.SpectrumCollection.Count; s++)
        {
            var spectrum = hiveQualAnalysis.SpectrumCollection[s];

            if (IsOutQualDataAllFragmentorMSLevelOfSpectrum)
            {
                if (spectrum.AcquisitionCondition.MSLevel != 1)
                {
                    continue;
                }
            }

            // The data number is the spectrum's position in the full collection plus one, so
            // filtering leaves gaps: for spectra at MS levels 1, 2, 1 the written numbers are 1
            // and 3.
            var qualData = alroliaQualAnalysis.AddQualData((uint)(s + 1));
            _ = qualData.StartDataGroup();
            _ = qualData.WriteDataIndex((uint)(s + 1));
            // Retention time is optional per spectrum and is skipped when null.
            if (spectrum.RetentionTime != null)
            {
                qualData.WriteRetentionTime((double)spectrum.RetentionTime);
            }

            qualData.WriteIonSource(spectrum.AcquisitionCondition.Polarity);
            qualData.WriteQualMSLevel(spectrum.AcquisitionCondition.MSLevel);
            // Profile spectra pass false, centroid spectra pass true, and any other type passes
            // null.
            if (spectrum.AcquisitionCondition.OriginalMeasuredSpectrumType == SpectrumTypes.Profile)
            {
                qualData.WriteQualProfile(false);
            }
            else if (spectrum.AcquisitionCondition.OriginalMeasuredSpectrumType == SpectrumTypes.Centroid)
            {
                qualData.WriteQualProfile(true);
            }
            else
            {
                qualData.WriteQualProfile(null);
            }

            qualData.WriteQualPrecursorMz(spectrum.AcquisitionCondition.PrecursorValue);
            qualData.WriteQualCollisionEnergy(spectrum.AcquisitionCondition.CollisionEnergy);

            // Mass and precursor ranges are written only when the acquisition condition provides
            // them.
            if (spectrum.AcquisitionCondition.MassRange != null)
            {
                qualData.WriteQualStartMz(new AlroliaValueRange<double>(spectrum.AcquisitionCondition.MassRange.Min, spectrum.AcquisitionCondition.MassRange.Max));
            }

            if (spectrum.AcquisitionCondition.PrecursorRange != null)
            {
                qualData.WriteQualMs2PrecursorMz(new AlroliaValueRange<double>(spectrum.AcquisitionCondition.PrecursorRange.Min, spectrum.AcquisitionCondition.PrecursorRange.Max));
            }

            // Additional conditions
            if (spectrum.AcquisitionCondition.AdditionalConditions.Count > 0)
            {
                // Each additional condition is matched by its runtime type and writes its own
                // tags; a condition of a type not listed writes nothing, and several conditions on
                // one spectrum each write their items.
                foreach (var ac in spectrum.AcquisitionCondition.AdditionalConditions)
                {
                    switch (ac)
                    {
                        case AgilentMassHunterCondition agilentMassHunterCondition:
                            _ = qualData.WriteItem(AlroliaFileTags.QUAN_ACQUISITION_PARAMETER_TIMS_FRAGMENTOR_VOLTAGE, agilentMassHunterCondition.FragmentorVoltage);
                            break;
                        case SCIEXAnalystCondition sciexAnalystCondition:
                            _ = qualData.WriteItem(AlroliaFileTags.QUAN_ACQUISITION_PARAMETER_EXPERIMENT_STEP_INDEX, sciexAnalystCondition.ExperimentIndex);
                            _ = qualData.WriteItem(AlroliaFileTags.QUAN_ACQUISITION_PARAMETER_TIMS_DP, sciexAnalystCondition.DP);
                            break;
                        case ShimadzuIoModuleCondition shimadzuIoModuleCondition:
                            _ = qualData.WriteItem(AlroliaFileTags.QUAN_ACQUISITION_PARAMETER_EVENT_NO, shimadzuIoModuleCondition.EventNo);
                            break;
                        case ThermoFisherRawFileReaderCondition thermoFisherRawFileReaderCondition:
                            _ = qualData.WriteItem(AlroliaFileTags.QUAN_ACQUISITION_PARAMETER_SID, thermoFisherRawFileReaderCondition.SID);
                            break;
                        case WatersMassLynxCondition watersMassLyncCondition:
                            _ = qualData.WriteItem(AlroliaFileTags.QUAN_ACQUISITION_PARAMETER_FUNCTION_NUMBER, watersMassLyncCondition.FunctionNumber);
                            _ = qualData.WriteItem(AlroliaFileTags.QUAN_ACQUISITION_PARAMETER_TIMS_COLLISION_ENERGY, watersMassLyncCondition.ConeVoltage);
                            break;
                        case PrecursorIonScanCondition precursorIonScanCondition:
                            _ = qualData.WriteItem(AlroliaFileTags.ACQUISITION_TYPE, AlroliaCommonValues.PrecursorIonScan);
                            // The scan ranges here are written as (Min, Max) tuples instead of
                            // AlroliaValueRange values.
                            _ = qualData.WriteItem(AlroliaFileTags.QUAN_ACQUISITION_PARAMETER_Q1_RANGE, (precursorIonScanCondition.Q1Range.Min, precursorIonScanCondition.Q1Range.Max));
                            _ = qualData.WriteItem(AlroliaFileTags.QUAN_ACQUISITION_PARAMETER_PRODUCT_ION_MZ, precursorIonScanCondition.ProductIonMz);
                            break;
                        case ProductIonScanCondition productIonScanCondition:
                            _ = qualData.WriteItem(AlroliaFileTags.ACQUISITION_TYPE, AlroliaCommonValues.ProductIonScan);
                            _ = qualData.WriteItem(AlroliaFileTags.QUAN_ACQUISITION_PARAMETER_Q3_RANGE, (productIonScanCondition.Q3Range.Min, productIonScanCondition.Q3Range.Max));
                            _ = qualData.WriteItem(AlroliaFileTags.QUAN_ACQUISITION_PARAMETER_PRODUCT_ION_MZ, productIonScanCondition.PrecursorIonMz);
                            break;
                        case NeutralLossScanCondition neutralLossScanCondition:
                            _ = qualData.WriteItem(AlroliaFileTags.ACQUISITION_TYPE, AlroliaCommonValues.NeutralLossScan);
                            _ = qualData.WriteItem(AlroliaFileTags.QUAN_ACQUISITION_PARAMETER_Q1_RANGE, (neutralLossScanCondition.Q1Range.Min, neutralLossScanCondition.Q1Range.Max));
                            _ = qualData.WriteItem(AlroliaFileTags.QUAN_ACQUISITION_PARAMETER_Q3_RANGE, (neutralLossScanCondition.Q3Range.Min, neutralLossScanCondition.Q3Range.Max));
                            _ = qualData.WriteItem(AlroliaFileTags.QUAN_ACQUISITION_PARAMETER_PRODUCT_ION_MZ, neutralLossScanCondition.NeutralLossMz);
                            break;
                        case NeutralGainScanCondition neutralGainScanCondition:
                            _ = qualData.WriteItem(AlroliaFileTags.ACQUISITION_TYPE, AlroliaCommonValues.NeutralGainScan);
                            _ = qualData.WriteItem(AlroliaFileTags.QUAN_ACQUISITION_PARAMETER_Q1_RANGE, (neutralGainScanCondition.Q1Range.Min, neutralGainScanCondition.Q1Range.Max));
                            _ = qualData.WriteItem(AlroliaFileTags.QUAN_ACQUISITION_PARAMETER_Q3_RANGE, (neutralGainScanCondition.Q3Range.Min, neutralGainScanCondition.Q3Range.Max));
                            _ = qualData.WriteItem(AlroliaFileTags.QUAN_ACQUISITION_PARAMETER_PRODUCT_ION_MZ, neutralGainScanCondition.NeutralGainMz);
                            break;
                    }
                }
            }

            // Same rule as for the measurement: a key already named in the writer's supplemental
            // property definitions is not written again.
            foreach (var propty in spectrum.SupplementalProperties)
            {
                if (!qualData.SupplementalPropertyDefinitionCollection().Any(x => x.Name() == propty.Key))
                {
                    _ = qualData.WriteItem(propty.Key, propty.Value);
                }
            }

            // The data section must be closed before the point arrays are written.
            qualData.EndDataSection();

            // Data point collection
            var spectrumData = spectrum.SpectrumPointCollection.ToArray();
            // The points are split into two parallel arrays of the same length and order, X values
            // and intensities.
            var mzs = Array.ConvertAll(spectrumData, x => x.X);
            var insts = Array.ConvertAll(spectrumData, x => x.Intensity);
            _ = qualData.WriteDataPointCollection(mzs, insts);
            // The test is bitwise, so any spectrum type that includes the Centroid flag qualifies;
            // when the option is on and profile points exist, they are written as a second, view
            // collection next to the centroid points.
            if (IsQuanCentroid && (spectrum.SpectrumType & SpectrumTypes.Centroid) == SpectrumTypes.Centroid &&
                spectrum.ProfileSpectrumPointCollection != null)
            {
                var spectrumData2 = spectrum.ProfileSpectrumPointCollection.ToArray();
                mzs = Array.ConvertAll(spectrumData2, x => x.X);
                insts = Array.ConvertAll(spectrumData2, x => x.Intensity);
                _ = qualData.WriteDataPointViewCollection(mzs, insts);
            }

            // Closes the data group opened for this spectrum before the next spectrum is added.
            _ = qualData.EndDataGroup();
        }
    }

    /// <summary>
    /// Convert quan data
    /// </summary>
    /// <param name="alroliaQuanAnalysis">Alrolia quan analysis data</param>
    /// <param name="hiveQuanAnalysis">Hive quan analysis data</param>
    private void ConvertQuanData(QuantAnalysisWriter alroliaQuanAnalysis, QuanAnalysis hiveQuanAnalysis)
    {
        _ = alroliaQuanAnalysis.WriteQuanAnalysisType(hiveQuanAnalysis.QuanAnalysisType);
        _ = alroliaQuanAnalysis.WriteDetectorType(AlroliaDetectorTypes.MS);
        // The internal standard flag is stored as a boolean: the value is lower-cased and trimmed
        // and then compared with OneString, so surrounding spaces do not matter and any other
        // value gives false.
        if (hiveQuanAnalysis.SupplementalProperties.TryGetValue(AlroliaFileTags.IS_INTERNAL_STANDARD_COMPOUND, out string value))
        {
            _ = alroliaQuanAnalysis.WriteItem(AlroliaFileTags.IS_INTERNAL_STANDARD_COMPOUND, value.ToLower().Trim() == AlroliaCommonValues.OneString);
        }

        _ = alroliaQuanAnalysis.WriteItem(AlroliaFileTags.COMPOUND_TYPE, hiveQuanAnalysis.CompoundType);
        _ = alroliaQuanAnalysis.WriteItem(AlroliaFileTags.COMPOUND_NAME, hiveQuanAnalysis.CompoundName);
        _ = alroliaQuanAnalysis.WriteItem(AlroliaFileTags.Q1, hiveQuanAnalysis.Q1);
        _ = alroliaQuanAnalysis.WriteItem(AlroliaFileTags.Q3, hiveQuanAnalysis.Q3);
        _ = alroliaQuanAnalysis.WriteItem(AlroliaFileTags.EXTRACT_VALUE, hiveQuanAnalysis.ExtractValue);
        _ = alroliaQuanAnalysis.WriteItem(AlroliaFileTags.EXTRACT_TOLERANCE, hiveQuanAnalysis.ExtractTolerance);
        _ = alroliaQuanAnalysis.WriteItem(AlroliaFileTags.COLLISION_ENERGY, hiveQuanAnalysis.CollisionEnergy);
        _ = alroliaQuanAnalysis.WriteItem(AlroliaFileTags.POLARITY, hiveQuanAnalysis.Polarity);
        _ = alroliaQuanAnalysis.WriteItem(AlroliaFileTags.ESTIMATED_RETENTION_TIME, hiveQuanAnalysis.EstimatedRetentionTime);
        _ = alroliaQuanAnalysis.WriteItem(AlroliaFileTags.CONCENTRATION, hiveQuanAnalysis.Concentration);

        // Write first and last retention time
        var firstTime = hiveQuanAnalysis.ChromatogramPointCollection.FirstOrDefault().RetentionTime;
        var lastTime = hiveQuanAnalysis.ChromatogramPointCollection.LastOrDefault().RetentionTime;
        alroliaQuanAnalysis.WriteAnalysisRetentionTimeRange(new AlroliaValueRange<double>(firstTime, lastTime));
        // Every other supplemental property is written as is; the internal standard key is skipped
        // because it was already written as a boolean above, and no check against the definition
        // collection is made here.
        foreach (var kv in hiveQuanAnalysis.SupplementalProperties)
        {
            if (kv.Key != AlroliaFileTags.IS_INTERNAL_STANDARD_COMPOUND)
            {
                _ = alroliaQuanAnalysis.WriteItem(kv.Key, kv.Value);
            }
        }

        // The analysis section must be closed before the chromatogram points are written.
        alroliaQuanAnalysis.EndAnalysisDataSection();

        // Write data point collection ( Time & Intensity )
        var chroData = hiveQuanAnalysis.ChromatogramPointCollection.ToArray();
        var time = Array.ConvertAll(chroData, x => x.RetentionTime);
        var insts = Array.ConvertAll(chroData, x => x.Intensity);
        alroliaQuanAnalysis.WriteChromatogramPointCollection(time, insts);
    }

    /// <summary>
    /// Convert dad data
    /// </summary>
    /// <param name="alroliaDadAnalysis">Alrolia dad data</param>
    /// <param name="hiveDadAnalysis">Hive dad data</param>
    private void ConvertDADData(AnalysisWriter alroliaDadAnalysis, DADAnalysis hiveDadAnalysis)
    {
        // DAD spectra go through the qual writer but carry only a retention time, supplemental
        // properties and points, with no ion source, MS level or profile items.
        alroliaDadAnalysis.WriteDetectorType(AlroliaDetectorTypes.DAD);

        // Write first and last retention time
        var firstTime = hiveDadAnalysis.SpectrumCollection.FirstOrDefault()?.RetentionTime;
        var lastTime = hiveDadAnalysis.SpectrumCollection.LastOrDefault()?.RetentionTime;
        if (firstTime != null && lastTime != null)
        {
            alroliaDadAnalysis.WriteAnalysisRetentionTimeRange(new AlroliaValueRange<double>((double)firstTime, (double)lastTime));
        }

        alroliaDadAnalysis.EndAnalysisDataSection();
        // No spectrum is filtered out, so the declared count matches the loop and data numbers run
        // from 1 to the spectrum count without gaps.
        alroliaDadAnalysis.StartQualDataCollection((uint)hiveDadAnalysis.SpectrumCollection.Count);
        for (var d = 0; d < hiveDadAnalysis.SpectrumCollection.Count; d++)
        {
            // Qual data
            var dadSpectrum = hiveDadAnalysis.SpectrumCollection[d];
            var dadData = alroliaDadAnalysis.AddQualData((uint)(d + 1));
            _ = dadData.StartDataGroup();
            _ = dadData.WriteDataIndex((uint)(d + 1));
            if (dadSpectrum.RetentionTime != null)
            {
                dadData.WriteRetentionTime((double)dadSpectrum.RetentionTime);
            }

            // Keys already named in the writer's supplemental property definitions are not written
            // again.
            foreach (var kv in dadSpectrum.SupplementalProperties)
            {
                if (!dadData.SupplementalPropertyDefinitionCollection().Any(x => x.Name() == kv.Key))
                {
                    _ = dadData.WriteItem(kv.Key, kv.Value);
                }
            }

            // Data point collection
            var spectrumData = dadSpectrum.SpectrumPointCollection.ToArray();
            var mzs = Array.ConvertAll(spectrumData, x => x.X);
            var insts = Array.ConvertAll(spectrumData, x => x.Intensity);
            _ = dadData.WriteDataPointCollection(mzs, insts);
            _ = dadData.EndDataGroup();
        }
    }

    /// <summary>
    /// Convert analog data
    /// </summary>
    /// <param name="alroliaAnalogAnalysis">Alrolia analog data</param>
    /// <param name="hiveAnalogAnalysis">Hive analog data</param>
    private void ConvertAnalogData(QuantAnalysisWriter alroliaAnalogAnalysis, AnalogAnalysis hiveAnalogAnalysis)
    {
        // Analog traces go through the quan writer, with no analysis type, polarity or compound
        // fields apart from the name below.
        alroliaAnalogAnalysis.WriteDetectorType(AlroliaDetectorTypes.Analog);
        // The analog description is stored under the compound name tag.
        _ = alroliaAnalogAnalysis.WriteItem(AlroliaFileTags.COMPOUND_NAME, hiveAnalogAnalysis.Description);

        // Write first and last retention time
        var firstTime = hiveAnalogAnalysis.ChromatogramPointCollection.FirstOrDefault().RetentionTime;
        var lastTime = hiveAnalogAnalysis.ChromatogramPointCollection.LastOrDefault().RetentionTime;
        alroliaAnalogAnalysis.WriteAnalysisRetentionTimeRange(new AlroliaValueRange<double>(firstTime, lastTime));
        // Every supplemental property is written, with no key excluded and no check against the
        // definition collection.
        foreach (var kv in hiveAnalogAnalysis.SupplementalProperties)
        {
            _ = alroliaAnalogAnalysis.WriteItem(kv.Key, kv.Value);
        }

        // The section must be closed before the chromatogram points are written.
        alroliaAnalogAnalysis.EndAnalysisDataSection();

        // Write data point collection ( Time & Intensity )
        var chroData = hiveAnalogAnalysis.ChromatogramPointCollection.ToArray();
        var time = Array.ConvertAll(chroData, x => x.RetentionTime);
        var insts = Array.ConvertAll(chroData, x => x.Intensity);
        alroliaAnalogAnalysis.WriteChromatogramPointCollection(time, insts);
    }
}
