/*
 * Reads a NetCDF dataset and writes it into a conversion as one device that carries its detector
 * sections. Import opens an update on the conversion's command sink, and OpenReader opens the
 * dataset into the shared dataset field and runs WriteDevice while it is open. WriteDevice writes
 * the device fields from the measurement record, then WriteDetectors counts and writes the
 * detectors. All detectors are numbered through one counter passed by reference. Errors come out
 * as RawDataAccessException, except cancellation, which passes through unchanged.
 */
using Telrarel.ALROLIA.Common;
using Telrarel.Hive.Converter;
using System;

namespace Telrarel.Hive.NetCdfConverter
{
    internal sealed class AlroliaFileImporter : AlroliaWriterBase
    {
        /// <summary>
        /// Assigned in OpenReader and read by the Count and Write methods, which must run inside
        /// OpenReader's using block while the dataset is still open.
        /// </summary>
        private NetCdfDataset dataset;

        // ******************************
        public AlroliaFileImporter( Conversion conversion)
        {
            SetConversion( conversion);
        }

        public override void Import( string path)
        {
            FilePath = path;

            // A path with non-ASCII characters is replaced by its short form, and FilePath then
            // holds that form for opening and for error messages.
            if ( !Extensions.IsAscii( FilePath))
            {
                FilePath = Extensions.ToShortPath( path);
            }

            // File Update start.
            ((ICommandSink)GetConversion()).BeginUpdate();

            // If OpenReader throws, the CommitUpdate below is skipped, so the update begun above
            // is not committed by this method.
            OpenReader();

            // Commit at normal completion.
            ((ICommandSink)GetConversion()).CommitUpdate();
        }

        public void OpenReader()
        {
            try
            {
                NetCdfDataset opened;
                // The dataset is disposed when this block ends, so every read through the field
                // has to happen inside WriteDevice.
                using ( opened = dataset = new NetCdfDataset( FilePath, true))
                {
                    if ( dataset.GetHasError() || !dataset.GetIsOpen())
                    {
                        // A FilePath that is still non-ASCII here gets a message without the path,
                        // and any other open failure gets a message that ends with FilePath.
                        if (!Extensions.IsAscii(FilePath)) throw new RawDataAccessException(MessageStore.ALROLIA025010);
                        else throw new RawDataAccessException(MessageStore.ALROLIA525011, null, ResourceStrings.Get(-465562532) + FilePath);
                    }

                    WriteDevice();
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation and access errors that are already wrapped are rethrown as they
                // are, so the general handler below does not wrap them again.
                throw;
            }
            catch (RawDataAccessException)
            {
                throw;
            }
            catch (System.IO.IOException ioException) when (Extensions.TryGetMissingResource( ioException ,out string missingResource))
            {
                // This handler maps an IOException only when TryGetMissingResource succeeds, and
                // any other IOException falls through to the general handler.
                throw new RawDataAccessException(MessageStore.ALROLIA025013, ioException);
            }
            catch (DllNotFoundException dllNotFound)
            {
                throw new RawDataAccessException(MessageStore.ALROLIA025015, dllNotFound);
            }
            catch (Exception ex)
            {
                throw new RawDataAccessException(MessageStore.ALROLIA025014, ex);
            }
        }

        private void WriteDevice()
        {
            // The device is created as number 1, and its fields and detectors are written between
            // its BeginUpdate and CommitUpdate.
            DeviceComponentBase device = GetConversion().CreateDevice(1);
            device.BeginUpdate();

            WriteDeviceFields( device);
            WriteDetectors( device);

            device.CommitUpdate();
        }

        private void WriteDeviceFields( DeviceComponentBase device)
        {
            MeasurementRecord record = dataset.GetDataSet();

            AlroliaFieldWriter.WriteField( device, ResourceStrings.Get(-465563657), ResourceStrings.Get(-465562573));
            AlroliaFieldWriter.WriteField( device, ResourceStrings.Get(-465565631), AlroliaInstrumentManufacturers.Generic);
            AlroliaFieldWriter.WriteField( device, ResourceStrings.Get(-465563726), record.QuaternaryLabel());
            AlroliaFieldWriter.WriteField( device, ResourceStrings.Get(-465563739), record.TertiaryLabel());
            AlroliaFieldWriter.WriteField( device, ResourceStrings.Get(-465565538), record.SoftwareVersion());
            AlroliaFieldWriter.WriteField( device, ResourceStrings.Get(-465562599), record.OperatorName());
            AlroliaFieldWriter.WriteField( device, ResourceStrings.Get(-465565662), record.Model());
            AlroliaFieldWriter.WriteField( device, ResourceStrings.Get(-465562372), record.SerialNumber());
            AlroliaFieldWriter.WriteField( device, ResourceStrings.Get(-465565517), record.Notes());
            // The operator, model and serial number are stored again as a measurement, in addition
            // to the fields written above.
            device.SetMeasurement( new HmdMeasurement { OperatorName = record.OperatorName(), InstrumentModel = record.Model(), SerialNumber = record.SerialNumber() });

            // The acquisition time is taken from the record's SourceFile value with an exact
            // invariant-culture format and stored as UTC. If parsing fails, the field is left out.
            if ( System.DateTimeOffset.TryParseExact( record.SourceFile(), ResourceStrings.Get(-465562423), System.Globalization.CultureInfo.InvariantCulture
                                                                                       ,System.Globalization.DateTimeStyles.AllowWhiteSpaces
                                                                                       ,out DateTimeOffset acquired))
            {
                AlroliaFieldWriter.WriteField( device, ResourceStrings.Get(-465565690), acquired.UtcDateTime);
            }

            device.FlushFields();
        }

        /// <summary>
        /// The counter "by" holds the last detector number used, and each writer pre-increments it.
        /// Two qual analyses plus a blank detector get numbers 1, 2 and 3, and "by" ends at 3. If
        /// no detector was written, "by" stays 0 and the import fails.
        /// </summary>
        public void WriteDetectors( DeviceComponentBase device)
        {
            CountQualAnalyses();
            CountScans();

            WriteDeviceDetails( device);

            int by = 0;

            if ( IncludeQualAnalyses())
            {
                for (int index = 0; index < dataset.GetDataSet().QualAnalyses().Count; index++)
                {
                    QualAnalysis analysis = dataset.GetDataSet().QualAnalyses()[index];

                    WriteQualAnalysisDetector( analysis, ref by);
                }
            }

            if ( IncludeBlankDetector())
            {
                WriteBlankDetector( ref by);
            }

            if ( !SkipScans())
            {
                WriteSupplementalDetectors( ref by);
            }

            if ( 0 == by)
            {
                throw new RawDataAccessException(MessageStore.ALROLIA025012);
            }
        }

        private void CountQualAnalyses()
        {
            // A null analysis list counts as zero. PrepareScans runs whether or not the analyses
            // were prepared.
            if ( PrepareQualAnalyses())
            {
                SetQualAnalysisCount( dataset.GetDataSet().QualAnalyses()?.Count ?? 0);
            }

            PrepareScans();
        }

        private void CountScans()
        {
            // When scans are skipped, nothing is counted for them, and WriteDetectors skips the
            // supplemental detectors in the same case.
            if (SkipScans())
            {
                return;
            }

            PrepareQualAnalyses();

            if ( PrepareScans())
            {
                // A null scan list counts as zero.
                SetScanCount( dataset.GetDataSet().ScansIfPda()?.Count ?? 0);
            }
        }

        private void WriteQualAnalysisDetector( QualAnalysis analysis, ref int by)
        {
            long pointCount = analysis.GetPointCount();

            // Each analysis becomes one MS detector section whose point count is set before any
            // point is written.
            AlroliaDetectorSection section = GetConversion().CreateDetectorSection( ++by);
            section.BeginUpdate();

            section.SetDetectorType( AlroliaDetectorTypes.MS);
            section.SetPointCount( (uint)pointCount);
            section.FlushFields();

            uint pointIndex = 0;
            // The record supplies one polarity, which is applied to every data point of the
            // section.
            AlroliaPolarityTypes polarity = dataset.GetDataSet().Polarity();

            foreach (AlroliaPeakInfo peak in analysis.GetPeaks())
            {
                // Data points are numbered from 1 by pre-incrementing, so the first peak gets
                // index 1.
                AlroliaDataPointSection point = section.CreateDataPoint(  ++pointIndex);
                point.BeginUpdate();

                point.SetPolarity( polarity);
                WriteDataPoint( point, peak);

                point.CommitUpdate();
            }

            section.CommitUpdate();
        }

        private void WriteDataPoint( AlroliaDataPointSection point, AlroliaPeakInfo peak)
        {
            point.SetRetentionTime( peak.GetRetentionTime());
            // The retention time is flushed before the spectrum, so the point's fields are written
            // ahead of its mass and intensity arrays.
            point.FlushFields();

            point.WriteSpectrum( peak.GetMasses(), peak.GetIntensities(), false);
        }

        private void WriteBlankDetector( ref int by)
        {
            // Creates a detector with no fields or points, so it only takes up a number.
            AlroliaDetectorRecord detector = GetConversion().CreateDetectorRecord( ++by);
            detector.BeginUpdate();

            detector.FlushFields();
            detector.CommitUpdate();
        }

        public void WriteQuantAnalysisDetector( ref int by)
        {
            // Writes an MS detector marked as SRM quantitative analysis, with no data points.
            AlroliaDetectorRecord detector = GetConversion().CreateDetectorRecord( ++by);
            detector.BeginUpdate();

            detector.SetDetectorType( AlroliaDetectorTypes.MS);
            detector.SetQuanAnalysisType( AlroliaQuanAnalysisTypes.SRM);

            detector.FlushFields();
            detector.CommitUpdate();
        }

        public void WriteSupplementalDetectors( ref int by)
        {
            PrepareSupplementalDetectors();

            if ( HasSupplementalDetectors())
            {
                // Each entry becomes an analog detector. Its name, unit and description fields are
                // written only when non-empty, and its points come from the entry's X and Y values
                // after the fields are flushed.
                foreach (AlroliaSupplementalDetectorInfo info in dataset.GetDataSet().ScansIfPda())
                {
                    AlroliaDetectorRecord detector = GetConversion().CreateDetectorRecord( ++by);
                    detector.BeginUpdate();

                    detector.SetDetectorType( AlroliaDetectorTypes.Analog);
                    detector.SetNameAndUnit( info.GetName(), info.GetUnit());

                    if (!string.IsNullOrEmpty( info.GetName()))
                    {
                        AlroliaFieldWriter.WriteField( detector, ResourceStrings.Get(-465562435), info.GetName());
                    }

                    if (!string.IsNullOrEmpty( info.GetUnit()))
                    {
                        AlroliaFieldWriter.WriteField( detector, ResourceStrings.Get(-465562486), info.GetUnit());
                    }

                    if (!string.IsNullOrEmpty( info.GetDescription()))
                    {
                        AlroliaFieldWriter.WriteField( detector, ResourceStrings.Get(-465565280), info.GetDescription());
                    }

                    detector.FlushFields();

                    AlroliaDetectorWriter.WritePoints( detector, info.GetXValues(), info.GetYValues());
                    detector.CommitUpdate();
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Only delegates to the base class, because OpenReader has already disposed the
            // dataset.
            base.Dispose(disposing);
        }
    }
}
