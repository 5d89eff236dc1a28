/*
 * Copies an opened ABF raw object into the document writer. Each measurement becomes one data set
 * page that carries sample, instrument, date and custom properties, followed by qualitative and
 * quantitative volumes built from its analyses. OpenFile and WriteRawObject both store the raw
 * object in a field and then run SetDataModels between BeginUpdate and EndUpdate on the document
 * writer. For each measurement, PrepareForQuantitative first raises per-kind volume counts and
 * SetNumberOfQuantitative applies them. The two SetQuantitative overloads then write the volumes,
 * qualitative ones first, numbered by one shared counter.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using Telrarel.ALROLIA.Common;
using Zenronex.Abf.API;
using Zenronex.Abf.V2;
using Telrarel.Hive.Converter.Core;

/// <summary>
/// Holds at most one RawObject at a time in abfObject, and Dispose2 disposes it together with this
/// writer.
/// </summary>
internal sealed class RawObjectWriter : RawDataWriterBase
{
    #region Class Variables

    /// <summary>
    /// Set by OpenFile or WriteRawObject and read by SetDataModels. It is null until one of them
    /// runs, and Dispose2 allows for that.
    /// </summary>
    private RawObject abfObject;

    #endregion

    #region Constructors

    /// <summary>
    /// Binds the writer to the given document writer through Initialize. No raw object is held
    /// until OpenFile or WriteRawObject is called.
    /// </summary>
    public RawObjectWriter(IDocumentWriter documentWriter)
    {
        this.Initialize(documentWriter);
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Writes an already loaded raw object. Unlike OpenFile it does not call SetNumberOfSets, so
    /// the document writer's set count is left as it was. The object is kept in abfObject and is
    /// therefore disposed by Dispose2 along with this writer.
    /// </summary>
    public void WriteRawObject(RawObject rawObject)
    {
        this.abfObject = rawObject;

        this.GetDocumentWriter().BeginUpdate();
        this.SetDataModels();
        this.GetDocumentWriter().EndUpdate();
    }

    /// <summary>
    /// Records the path in SourceFileFullFilePath and throws RawDataAccessException when
    /// TryOpenRawObject returns false. The set count is sized to the number of measurements before
    /// any page is written.
    /// </summary>
    public override void OpenFile(string sourceFileFullPath)
    {
        this.SourceFileFullFilePath = sourceFileFullPath;
        // TryOpenRawObject writes abfObject directly through its out parameter, so on failure the
        // field holds null.
        if (!RawObjectWriter.TryOpenRawObject(this.SourceFileFullFilePath, out this.abfObject))
        {
            throw new RawDataAccessException(
                MessageStore.ALROLIA512001, null, AnalysisPatternNames.DYAbfRawDataFileOpenFailed, null,
                AnalysisPatternNames.DYRawDataAccessExceptionAbfCurrentPathKey,
                AnalysisPatternNames.AnalysisPatternFolder,
                28);
        }

        this.GetDocumentWriter().BeginUpdate();
        // Sized to the measurement count before the loop in SetDataModels requests data sets by
        // each measurement's IndexNumber.
        this.GetDocumentWriter().SetNumberOfSets(this.abfObject.MeasurementCollection.Count);
        this.SetDataModels();
        this.GetDocumentWriter().EndUpdate();
    }

    /// <summary>
    /// Returns false with a null raw object when IsValidAbf rejects the path, or when validation or
    /// construction throws. Every exception is caught here, so callers learn only success or
    /// failure and not the cause.
    /// </summary>
    public static bool TryOpenRawObject(string filePath, out RawObject rawObject)
    {
        try
        {
            rawObject = null;
            if (!RawObject.IsValidAbf(filePath))
            {
                return false;
            }
            rawObject = new RawObject(filePath);
            return true;
        }
        catch (Exception)
        {
            rawObject = null;
            return false;
        }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Writes one data set page per measurement, in collection order. Within a page, general
    /// properties are set and committed first. The overload taking a Measurement then writes the
    /// volumes, and EndPage closes the page.
    /// </summary>
    private void SetDataModels()
    {
        for (int setIndex = 0; setIndex < this.abfObject.MeasurementCollection.Count; setIndex++)
        {
            // Checked once per measurement, so an abort takes effect between pages rather than
            // inside one.
            this.ThrowIfAborted();
            var measure = this.abfObject.MeasurementCollection[setIndex];
            // The data set is chosen by the measurement's IndexNumber, not by the loop index
            // setIndex.
            var generalInfo = this.GetDocumentWriter().GetDataSet(measure.IndexNumber);
            generalInfo.BeginPage();
            ValueWriter.Set(generalInfo, RdID.DefaultSetName, measure.SampleName);

            var tempAcquisitionMethod = measure.AcquisitionMethod;
            var tempFileName = System.IO.Path.GetFileName(tempAcquisitionMethod);
            // Written only when the method text is non-empty and has a directory part. A value
            // like folder\m.method differs from its file name m.method and is kept, while a bare
            // m.method equals its file name and is skipped.
            if (!string.IsNullOrEmpty(tempAcquisitionMethod) && tempFileName != tempAcquisitionMethod)
            {
                TypedValueWriter.Set(generalInfo, AbfV2Names.AcquisitionMethod, tempAcquisitionMethod);
            }

            // double.TryParse uses the invariant culture here. Text that does not parse leaves the
            // property unwritten rather than writing zero.
            if (double.TryParse(measure.DilutionFactor, NumberStyles.Float, CultureInfo.InvariantCulture, out var dilutionFactor))
            {
                TypedValueWriter.Set<Double>(generalInfo, AbfV2Names.DilutionFactor, dilutionFactor);
            }
            if (double.TryParse(measure.InjectionVolume, NumberStyles.Float, CultureInfo.InvariantCulture, out var injectionVolume))
            {
                TypedValueWriter.Set<Double>(generalInfo, AbfV2Names.InjectionVolume, injectionVolume);
            }

            // A typed MeasurementDateTime takes priority, and the MeasurementDate text is parsed
            // only when it is absent. Values with Utc or Local kind are stored converted to UTC,
            // while an Unspecified value is stored unchanged.
            if (measure.MeasurementDateTime.HasValue)
            {
                var date = measure.MeasurementDateTime.Value;
                if(date.Kind == DateTimeKind.Unspecified)
                {
                    TypedValueWriter.Set(generalInfo, AbfV2Names.MeasurementDateTime, measure.MeasurementDateTime.Value);
                }
                else
                {
                    TypedValueWriter.Set(generalInfo, AbfV2Names.MeasurementDateTime, date.ToUniversalTime());
                }
            }
            else if (!string.IsNullOrWhiteSpace(measure.MeasurementDate))
            {
                var succeed = false;
                // Parsing tries exact invariant ISO-style formats first (with or without
                // fractional seconds and zone), then a space-separated form with a zone, and
                // finally DateTime.TryParse with the current culture; the first success wins. A
                // text carrying an offset or Z parses with Local kind, which is why the branch
                // below converts it back with ToUniversalTime.
                if (DateTime.TryParseExact(measure.MeasurementDate, new string[] {
                    "yyyy-MM-ddTHH:mm:ss.FFFFFFFK",
                    "yyyy-MM-ddTHH:mm:ss.FFFFFFF",
                    "yyyy-MM-ddTHH:mm:ssK" },
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.AllowWhiteSpaces,
                    out var date2))
                {
                    succeed = true;
                }
                else if (DateTime.TryParseExact(measure.MeasurementDate,
                    "yyyy-MM-ddTHH:mm:ssK",
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.AllowWhiteSpaces,
                    out var dt))
                {
                    date2 = dt;
                    succeed = true;
                }
                else if (DateTime.TryParseExact(measure.MeasurementDate,
                    "yyyy-MM-dd HH:mm:ss K",
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.AllowWhiteSpaces,
                    out var dt2))
                {
                    date2 = dt2;
                    succeed = true;
                }
                else if (DateTime.TryParse(measure.MeasurementDate, out var dt3))
                {
                    date2 = dt3;
                    succeed = true;
                }

                if (succeed)
                {
                    // For an Unspecified result, one specific InstrumentMaker string relabels the
                    // same ticks as UTC with no shift, so a parsed 10:00 is stored as 10:00 UTC.
                    // Every other maker gets the Unspecified value written as is.
                    if (date2.Kind == DateTimeKind.Unspecified)
                    {
                        var ins = measure.InstrumentMaker;

                        if(ins == "Bruker Daltonics")
                        {
                            TypedValueWriter.Set(generalInfo, AbfV2Names.MeasurementDateTime, new DateTime(date2.Ticks, DateTimeKind.Utc));
                        }
                        else
                        {
                            TypedValueWriter.Set(generalInfo, AbfV2Names.MeasurementDateTime, date2);
                        }                            
                    }
                    else
                    {
                        TypedValueWriter.Set(generalInfo, AbfV2Names.MeasurementDateTime, date2.ToUniversalTime());

                    }
                }
            }

            // When InstrumentIdentifier is present, the manufacturer enum is derived from the
            // identifier and the InstrumentIdentifier property receives the InstrumentMaker text.
            // Otherwise the enum comes from InstrumentMaker and no identifier property is written.
            if (!string.IsNullOrEmpty(measure.InstrumentIdentifier))  
            {
                TypedValueWriter.Set(generalInfo, AbfV2Names.InstrumentMaker, GetAlroliaManufacturer(measure.InstrumentIdentifier));
                ValueWriter.Set(generalInfo, AbfV2Names.InstrumentIdentifier, measure.InstrumentMaker);
            }
            else
            {
                TypedValueWriter.Set(generalInfo, AbfV2Names.InstrumentMaker, GetAlroliaManufacturer(measure.InstrumentMaker));
            }
            ValueWriter.Set(generalInfo, AbfV2Names.BarCode, measure.BarCode);
            ValueWriter.Set(generalInfo, AbfV2Names.BatchName, measure.BatchName);
            ValueWriter.Set(generalInfo, AbfV2Names.InstrumentName, measure.InstrumentName);
            ValueWriter.Set(generalInfo, AbfV2Names.Operator, measure.MeasurementOperator);
            // The ticks form is written only for a typed MeasurementDateTime, so a date parsed
            // from MeasurementDate text gets no MeasurementDate entry. Here ToUniversalTime treats
            // an Unspecified value as local time, unlike the MeasurementDateTime property above,
            // which keeps it unchanged.
            if (measure.MeasurementDateTime.HasValue)
            {
                ValueWriter.Set(generalInfo, AbfV2Names.MeasurementDate, measure.MeasurementDateTime.Value.ToUniversalTime().Ticks);
            }
            ValueWriter.Set(generalInfo, AbfV2Names.MeasurementPolarity, this.GetAlroliaPolarity(measure.MeasurementPolarity));
            ValueWriter.Set(generalInfo, AbfV2Names.OriginalFileName, measure.OriginalFileName);
            ValueWriter.Set(generalInfo, AbfV2Names.PlateCode, measure.PlateCode);
            ValueWriter.Set(generalInfo, AbfV2Names.PlatePosition, measure.PlatePosition);
            ValueWriter.Set(generalInfo, AbfV2Names.ProcessMethod, measure.ProcessMethod);
            ValueWriter.Set(generalInfo, AbfV2Names.RackCode, measure.RackCode);
            ValueWriter.Set(generalInfo, AbfV2Names.RackPosition, measure.RackPosition);
            ValueWriter.Set(generalInfo, AbfV2Names.SampleComment, measure.SampleComment);
            ValueWriter.Set(generalInfo, AbfV2Names.SampleId, measure.SampleId);
            ValueWriter.Set(generalInfo, AbfV2Names.SampleName, measure.SampleName);
            ValueWriter.Set(generalInfo, AbfV2Names.SampleType, measure.SampleType);
            ValueWriter.Set(generalInfo, AbfV2Names.SoftwareVersion, measure.SoftwareVersion);
            ValueWriter.Set(generalInfo, AbfV2Names.TrayName, measure.TrayName);
            ValueWriter.Set(generalInfo, AbfV2Names.VialPosition, measure.VialPosition);

            // NOTE : ABF V2.3 客製化Attribute
            if (null != measure.CustomFieldsDict)
            {
                // Each custom field becomes a property named ABFCustomAttribute followed by the
                // field's key. Nothing is written when the dictionary is null.
                foreach (var kv in measure.CustomFieldsDict)
                {
                    ValueWriter.Set(generalInfo, AbfV2Names.ABFCustomAttribute + kv.Key, kv.Value);
                }
            }

            generalInfo.CommitProperties();

            // Writes this measurement's volumes. It throws RawDataAccessException when none were
            // written, which ends the whole loop and leaves later measurements unwritten.
            this.SetDataModels(measure, generalInfo);

            generalInfo.EndPage();
        }
    }

    /// <summary>
    /// Maps Negative and Positive to the matching Alrolia value. NA and any other value yield NA.
    /// </summary>
    private AlroliaPolarityTypes GetAlroliaPolarity(PolarityTypes polarityType)
    {
        if (polarityType == PolarityTypes.Negative)
        {
            return AlroliaPolarityTypes.Negative;
        }

        if (polarityType == PolarityTypes.Positive)
        {
            return AlroliaPolarityTypes.Positive;
        }

        if (polarityType == PolarityTypes.NA)
        {
            return AlroliaPolarityTypes.NA;
        }

        return AlroliaPolarityTypes.NA;
    }

    /// <summary>
    /// Returns NA for null or empty text. Otherwise spaces become underscores, and the enum values
    /// after the first two in declaration order are tested in order as case-insensitive substrings
    /// of that text; the first hit wins. For example, Foo Bar Ltd becomes Foo_Bar_Ltd and is
    /// matched by a value named Foo_Bar or Bar, whichever is declared first.
    /// </summary>
    private AlroliaInstrumentManufacturers GetAlroliaManufacturer(string maker)
    {
        if (string.IsNullOrEmpty(maker))
        {
            return AlroliaInstrumentManufacturers.NA;
        }      

        // MEMO 以RdaInstrumentManufacturers中的值盡量符合Manufacturer
        var alrolia = Enum.GetValues(typeof(AlroliaInstrumentManufacturers)).Cast<AlroliaInstrumentManufacturers>().Skip(2).FirstOrDefault(x => maker.Replace(' ', '_').IndexOf(x.ToString(), StringComparison.OrdinalIgnoreCase) >= 0);

        // With no substring hit, FirstOrDefault yields the enum's default value. Only if the
        // result equals NA are three exact full maker names, compared case-insensitively, mapped
        // to specific values; any other text keeps the result as it is.
        if (alrolia == AlroliaInstrumentManufacturers.NA)
        {
            if (maker.Equals("Bruker Daltonics", StringComparison.OrdinalIgnoreCase))
            {
                alrolia = AlroliaInstrumentManufacturers.Bruker;
            }
            else if (maker.Equals("Dionex Corporation", StringComparison.OrdinalIgnoreCase))
            {
                alrolia = AlroliaInstrumentManufacturers.ThermoFisher;
            }
            else if (maker.Equals("Dionex UltiMate Software", StringComparison.OrdinalIgnoreCase))
            {
                alrolia = AlroliaInstrumentManufacturers.ThermoFisher;
            }
        }

        return alrolia;
    }

    /// <summary>
    /// Writes volumes for one measurement in three steps. PrepareForQuantitative raises the counts
    /// per kind, SetNumberOfQuantitative applies them to the measurement writer, and the
    /// qualitative and then quantitative analyses are written under one shared running number. If
    /// no analysis passes its filters, quantVolNo stays 0 and RawDataAccessException is thrown.
    /// </summary>
    private void SetDataModels(Measurement measure, IMeasurementWriter generalInfo)
    {
        this.PrepareForQuantitative(measure);
        
        this.SetNumberOfQuantitative(generalInfo);

        // Incremented before each volume is fetched, so numbers run on across both loops. Two
        // written qualitative volumes get 1 and 2, and the first written quantitative volume gets
        // 3.
        var quantVolNo = 0;
        for (int i = 0; i < measure.QualAnalysisCollection.Count; i++)
        {
            this.SetQuantitative(measure.QualAnalysisCollection[i], ref quantVolNo);
        }

        for (int i = 0; i < measure.QuantAnalysisCollection.Count; i++)
        {
            this.SetQuantitative(measure.QuantAnalysisCollection[i], ref quantVolNo);
        }

        if (quantVolNo == 0)
        {
            throw new RawDataAccessException(
                MessageStore.ALROLIA012002, null, null, null,
                AnalysisPatternNames.DYParentAnalysisFilePath, AnalysisPatternNames.AnalysisPatternFolder,
                178);
        }
    }

    /// <summary>
    /// Raises per-kind counters for each analysis that is expected to produce a volume. MRM
    /// qualitative analyses count when MRM qual is enabled and, in MS-level-one-only mode, only
    /// when they have an MS1 spectrum. MS analyses count when MS/MS qual is enabled, and other
    /// types are not counted, matching the qualitative SetQuantitative overload.
    /// </summary>
    private void PrepareForQuantitative(Measurement measure)
    {
        for (int i = 0; i < measure.QualAnalysisCollection.Count; i++)
        {
            var qualAnalyze = measure.QualAnalysisCollection[i];

            if (this.IsMrmQualEnabled()
                && qualAnalyze.QualAnalysisType == QualAnalysisTypes.MrmQualAnalysis)
            {
                if (this.IsMsLevelOneOnly())
                {
                    if (qualAnalyze.SpectrumCollection.Any(x => x.MsLevel == MsLevelTypes.MS1))
                    {
                        var quantVolNo = this.GetNumberOfMrmQuals();
                        this.SetNumberOfMrmQuals(quantVolNo + 1);
                    }
                }
                else
                {
                    var quantVolNo = this.GetNumberOfMrmQuals();
                    this.SetNumberOfMrmQuals(quantVolNo + 1);
                }
            }
            else if (this.IsMsMsQualEnabled()
                && qualAnalyze.QualAnalysisType == QualAnalysisTypes.MS)
            {
                var quantVolNo = this.GetNumberOfMsMsQuals();
                this.SetNumberOfMsMsQuals(quantVolNo + 1);
            }
        }

        for (int i = 0; i < measure.QuantAnalysisCollection.Count; i++)
        {
            var quantAnalyze = measure.QuantAnalysisCollection[i];

            // MRM quantitative analyses count when MRM quant is enabled and either the
            // IsInvalidQuant flag is set with IStd quant enabled, or the flag is clear with
            // compound quant enabled. Every non-MRM analysis counts as a chromatogram quant when
            // that switch is on.
            if (quantAnalyze.IsMrmQuantAnalysis)
            {
                if (this.IsMrmQuantEnabled())
                {
                    if ((this.IsIStdQuantEnabled() && EnumConversions.IsInvalidQuant(quantAnalyze)))
                    {
                        var quantVolNo = this.GetNumberOfMrmQuants();
                        this.SetNumberOfMrmQuants(quantVolNo + 1);
                    }
                    else if (!EnumConversions.IsInvalidQuant(quantAnalyze) && this.IsCompoundQuantEnabled())
                    {
                        var quantVolNo = this.GetNumberOfMrmQuants();
                        this.SetNumberOfMrmQuants(quantVolNo + 1);
                    }
                }
            }
            else if (this.IsChromatogramQuantEnabled())
            {
                var quantVolNo = this.GetNumberOfChromatogramQuants();
                this.SetNumberOfChromatogramQuants(quantVolNo + 1);
            }
        }
    }

    /// <summary>
    /// Writes one qualitative volume from an MRM or MS analysis. It returns without touching
    /// quantVolNo when the analysis type or the enable switches exclude it, so skipped analyses
    /// take no volume number. Properties are committed before any record is added.
    /// </summary>
    private void SetQuantitative(QualAnalysis analysis, ref int quantVolNo)
    {
        var homogSigFlag = analysis.QualAnalysisType == QualAnalysisTypes.MS;
        var mrmFlag = analysis.QualAnalysisType == QualAnalysisTypes.MrmQualAnalysis;

        // The guards repeat the counting conditions of PrepareForQuantitative. The last guard
        // drops any type other than MS and MrmQualAnalysis.
        if (mrmFlag && !this.IsMrmQualEnabled())
        {
            return;
        }

        if (mrmFlag && this.IsMsLevelOneOnly()
            && !analysis.SpectrumCollection.Any(x => x.MsLevel == MsLevelTypes.MS1))
        {
            return;
        }

        if (homogSigFlag && !this.IsMsMsQualEnabled())
        {
            return;
        }

        if (!homogSigFlag && !mrmFlag)
        {
            return;
        }

        var quantVol = this.GetDocumentWriter().GetQualitativeVolume(++quantVolNo);
        quantVol.BeginUpdate();
        
        quantVol.SetDetectorType(mrmFlag
            ? AlroliaDetectorTypes.MS
            : AlroliaDetectorTypes.MS);
        {
            {
                // The time range spans the retention times of the first and last spectra, looked
                // up by scan number. It is set only when both lookups return a value.
                var rt = analysis.GetRetentionTime(analysis.SpectrumCollection.FirstOrDefault().ScanNumber);
                var trt = analysis.GetRetentionTime(analysis.SpectrumCollection.LastOrDefault().ScanNumber);
                if (rt.HasValue && trt.HasValue)
                {
                    quantVol.SetTimeRange(new AlroliaValueRange<Double>(rt.Value, trt.Value));
                }
            }
        }

        ValueWriter.Set(quantVol, AbfV2Names.Description, analysis.Description);

        // MEMO 欄位補充
        ValueWriter.Set(quantVol, AbfV2Names.MsScanModeString, analysis.MsScanModeString);
        ValueWriter.Set(quantVol, AbfV2Names.MsScanTypeString, analysis.MsScanTypeString);
        ValueWriter.Set(quantVol, AbfV2Names.MessMsAcquisitionTypeString, analysis.MsMsAcquisitionType.ToString());

        quantVol.CommitProperties();

        uint XICNo = 0;
        // The record count starts at the full spectrum count and drops by one for each skipped
        // spectrum, so it ends equal to the number of records added. For example, five spectra
        // with two MS2 ones skipped in MS-level-one-only MRM mode give records numbered 1 to 3 and
        // a count of 3.
        quantVol.SetNumberOfRecords((UInt32)analysis.SpectrumCollection.Count);
        foreach (var spectrum in analysis.SpectrumCollection)
        {
            var msLevelType = EnumConversions.ToMsLevel(spectrum.MsLevel);
            // Only MRM volumes in MS-level-one-only mode filter spectra, and a spectrum whose
            // level converts to null is kept.
            if (mrmFlag && msLevelType != null
                && this.IsMsLevelOneOnly() && msLevelType != 1)
            {
                quantVol.SetNumberOfRecords(quantVol.GetNumberOfRecords() - 1);
                continue;
            }

            var rec = quantVol.AddRecord(++XICNo);
            rec.BeginUpdate();

            rec.SetOriginalNumber((UInt32)spectrum.ScanNumber);
            rec.SetStage(msLevelType);
            rec.SetPolarity(EnumConversions.ToAlroliaPolarity(spectrum.Polarity));
            rec.SetRetentionTime((Double)spectrum.RetentionTime);
            var precursorValue = spectrum.PrecursorValue;
            if (precursorValue != null)
            {
                // Once a spectrum with a precursor has DIA acquisition, the volume's fragmentation
                // type keeps that value, because later non-DIA spectra write back the current
                // value.
                quantVol.SetFragmentationType(
                    spectrum.MsMsAcquisitionType == MsMsAcquisitionTypes.DIA
                        ? AbfV2Names.FragmentationType
                        : quantVol.GetFragmentationType());
                rec.SetPrecursorOneValue((Double)spectrum.PrecursorValue);

                var rangeHigh = spectrum.PrecursorRangeHigh;
                // A precursor range is written only when both bounds are present. Collision energy
                // is written for every spectrum that has a precursor.
                if (rangeHigh != null)
                {
                    var rangeLow = spectrum.PrecursorRangeLow;
                    if (rangeLow != null)
                    {
                        rec.SetPrecursorRange(new AlroliaValueRange<Double>(rangeLow.Value, rangeHigh.Value));
                    }
                }

                rec.SetCollisionEnergy(spectrum.CollisionEnergy);
            }

            // MEMO 讀取 MS 數據陣列
            var pePeaks = spectrum.PeakCollection.Select(x => new PeakPoint(x.X, x.Intensity)).ToArray();

            // Peaks are wrapped as PeakPoint and split into parallel X and intensity arrays in
            // peak order.
            rec.SetData(pePeaks.Select(outer => outer.GetX()).ToArray(), pePeaks.Select(outer => outer.GetY()).ToArray(), true);

            rec.EndUpdate();
        }

        quantVol.EndUpdate();
    }

    /// <summary>
    /// Writes one quantitative volume, either MRM or chromatogram. It returns without using a
    /// volume number when the writability checks, the IsInvalidQuant flag or the compound switches
    /// exclude the analysis. The IsInvalidQuant test is the negation of the condition that counted
    /// it in PrepareForQuantitative.
    /// </summary>
    private void SetQuantitative(QuantAnalysis analysis, ref int quantVolNo)
    {
        var mrmFlag = analysis.IsMrmQuantAnalysis;
        var iStdFlag = EnumConversions.IsInvalidQuant(analysis);
        if (mrmFlag)
        {
            if (!this.CanWriteMrmQuant())
            {
                return;
            }

            if (iStdFlag && !this.IsIStdQuantEnabled()
                || !iStdFlag && !this.IsCompoundQuantEnabled())
            {
                return;
            }
        }
        else if (!this.CanWriteChromatogramQuant())
        {
            return;
        }

        var quantVol = this.GetDocumentWriter().GetQuantitativeVolume(++quantVolNo);
        quantVol.BeginUpdate();

        // The time range always comes from RtRangeLow and RtRangeHigh, for MRM and chromatogram
        // volumes alike.
        quantVol.SetTimeRange(new AlroliaValueRange<Double>(analysis.RtRangeLow, analysis.RtRangeHigh));

        if (mrmFlag)
        {
            quantVol.SetDetectorType(AlroliaDetectorTypes.MS);
            quantVol.SetQuanAnalysisName(iStdFlag ? AlroliaQuanAnalysisTypes.SRM : AlroliaQuanAnalysisTypes.SRM);

            ValueWriter.Set(quantVol, AbfV2Names.CompoundName, analysis.CompoundName);
            ValueWriter.Set(quantVol, AbfV2Names.Description, analysis.Description);
        }
        else
        {
            // For non-MRM volumes, the Description text is stored under CompoundName and the
            // detector is Analog.
            ValueWriter.Set(quantVol, AbfV2Names.CompoundName, analysis.Description);
            quantVol.SetDetectorType(AlroliaDetectorTypes.Analog);
        }

        // When the IsInvalidQuant flag is set, Q1 is stored and the software Q3 comes from
        // TryGetDescriptionValue, otherwise from a nonzero Q3; if neither applies it is omitted.
        // When the flag is clear, only MRM analyses store Q1 and Q3 under their plain names, and
        // chromatogram analyses store neither.
        if (iStdFlag)
        {
            ValueWriter.Set(quantVol, AbfV2Names.Q1, analysis.Q1);
            if (EnumConversions.TryGetDescriptionValue(analysis, out var q3))
            {
                ValueWriter.Set(quantVol, AbfV2Names.SoftwareSetQ3, q3);
            }
            else if (analysis.Q3 != 0)
            {
                ValueWriter.Set(quantVol, AbfV2Names.SoftwareSetQ3, analysis.Q3);
            }
        }
        else if (analysis.IsMrmQuantAnalysis)
        {
            ValueWriter.Set(quantVol, AbfV2Names.Q1, analysis.Q1);
            ValueWriter.Set(quantVol, AbfV2Names.Q3, analysis.Q3);
        }
        ValueWriter.Set(quantVol, AbfV2Names.ChannelNo, analysis.ChannelNo);
        ValueWriter.Set(quantVol, AbfV2Names.CollisionEnergy, analysis.CollisionEnergy);
        ValueWriter.Set(quantVol, AbfV2Names.CompoundIdentRelativeInt, analysis.CompoundIdentRelativeInt);
        ValueWriter.Set(quantVol, AbfV2Names.CompoundIdNos, analysis.CompoundIdNos);
        ValueWriter.Set(quantVol, AbfV2Names.CompoundIStdGroup, analysis.CompoundIStdGroup);
        ValueWriter.Set(quantVol, AbfV2Names.CompoundRetentionTime, analysis.CompoundRetentionTime);
        ValueWriter.Set(quantVol, AbfV2Names.CompoundType, analysis.CompoundType);
        ValueWriter.Set(quantVol, AbfV2Names.EventId, analysis.EventId);
        ValueWriter.Set(quantVol, AbfV2Names.ExtensionCh, analysis.ExperimentId);
        ValueWriter.Set(quantVol, AbfV2Names.MRMPolarity, this.GetAlroliaPolarity(analysis.Polarity));
        if (analysis.CompoundRtRange != null)
        {
            ValueWriter.Set(quantVol, AbfV2Names.CompoundRtRangeLow, analysis.CompoundRtRange.Lo);
            ValueWriter.Set(quantVol, AbfV2Names.CompoundRtRangeHi, analysis.CompoundRtRange.Hi);
        }
        ValueWriter.Set(quantVol, AbfV2Names.SegmentId, analysis.SegmentId);
        ValueWriter.Set(quantVol, AbfV2Names.TransitionId, analysis.TransitionId);
        ValueWriter.Set(quantVol, AbfV2Names.MsScanTypeString, analysis.MsScanTypeString);

        // Descriptions recognised by HasDescriptionPrefix are treated as SIM. The text is split on
        // commas, and every part after the first is checked for a scan window or a center mass.
        if (EnumConversions.HasDescriptionPrefix(analysis))
        {
            ValueWriter.Set(quantVol, AbfV2Names.IsSim, true);
            ValueWriter.Set(quantVol, AbfV2Names.SimBuffer, AbfV2Names.SimTargetIons);

            var simTitles = analysis.Description.Split(',');
            for (int i = 1; i < simTitles.Length; i++)
            {
                if (simTitles[i].Contains(AbfV2Names.ScanWindowsMiddle))
                {
                    var splitTitle = simTitles[i].Substring(simTitles[i].IndexOf(AbfV2Names.ScanWindowsMiddle)).Replace(AbfV2Names.ScanWindowsMiddle, string.Empty).Replace(AbfV2Names.ScanWindowsUnit, string.Empty).Split('-');

                    // A window is accepted only when the remainder splits into exactly two
                    // invariant-culture numbers. A remainder reading 100.5-200.5 after the marker
                    // and unit are removed gives low 100.5 and high 200.5. Text with a further
                    // minus sign yields three pieces and writes nothing.
                    if (splitTitle.Length == 2 && double.TryParse(splitTitle[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lo) && double.TryParse(splitTitle[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var high))
                    {
                        ValueWriter.Set(quantVol, AbfV2Names.SimTargetLowMass, lo);
                        ValueWriter.Set(quantVol, AbfV2Names.SimTargetHighMass, high);
                    }
                }
                else if (simTitles[i].Contains(AbfV2Names.SIMCenter))
                {
                    // The center mass is written as text once DeleteCenter is removed, with no
                    // numeric parsing.
                    ValueWriter.Set(quantVol, AbfV2Names.SimTargetCenterMass, simTitles[i].Replace(AbfV2Names.DeleteCenter, string.Empty));
                }
            }

            // Start and end times are written only when there are chromatogram points and the
            // first or last retention time, cast to Single, is nonzero. Each is written only when
            // RtRangeLow or RtRangeHigh differs from the matching point time.
            if (analysis.ChromatogramPointCollection.Count > 0)
            {
                var sTime = (Single)analysis.ChromatogramPointCollection[0].Rt;
                var eTime = (Single)analysis.ChromatogramPointCollection[analysis.ChromatogramPointCollection.Count - 1].Rt;
                if (sTime != 0 || eTime != 0)
                {
                    if (analysis.RtRangeLow != sTime)
                    {
                        ValueWriter.Set(quantVol, AbfV2Names.AcquisitionStartTime, analysis.RtRangeLow);
                    }
                    if (analysis.RtRangeHigh != eTime)
                    {
                        ValueWriter.Set(quantVol, AbfV2Names.AcquisitionEndTime, analysis.RtRangeHigh);
                    }
                }
            }
        }

        quantVol.CommitProperties();

        // Once properties are committed, the chromatogram points become parallel retention time
        // and intensity arrays in collection order.
        var pePoints = analysis.ChromatogramPointCollection.Select(p => new PeakPoint(p.Rt, p.Intensity)).ToArray();
        var xs = pePoints.Select(outer => outer.GetX()).ToArray();
        var ys = pePoints.Select(outer => outer.GetY()).ToArray();
        quantVol.SetData(xs, ys);

        quantVol.EndUpdate();
    }
    
    /// <summary>
    /// A second call returns at once through IsDisposed. Otherwise the held raw object, if any, is
    /// disposed before base cleanup, including one passed in through WriteRawObject.
    /// </summary>
    protected override void Dispose2(bool nativeDisposing)
    {
        if(this.IsDisposed)
        {
            return;
        }

        this.abfObject?.Dispose();

        base.Dispose2(nativeDisposing);
    }

    #endregion
}
