using Zenronex.Abf.CvtV2;
using Zenronex.Abf.V2;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenronex.Abf.API
{
    /// <summary>
    /// Raw data object equivalent with ZenronexDataAccess DataObjectRaw
    /// </summary>
    public class RawObject : IDisposable
    {
        protected string _fileName;
        protected bool _isOpened;

        protected AbfAsVdpReader _abfReader;
        protected MeasurementCollection _measurementCollection;

        protected AbfAnnotationReader _annotationReader;

        /// <summary>
        /// Opens the file through the reader at once; the object starts in the opened state and the
        /// measurement list is built from the reader's current measurements.
        /// </summary>
        public RawObject(string filePath)
        {
            _fileName = filePath;
            // The second argument is passed as false; its meaning lies in the reader.
            _abfReader = new AbfAsVdpReader(filePath, false);
            _isOpened = true;

            _measurementCollection = new MeasurementCollection(_abfReader.Measurements);
        }


        /// <summary>
        /// Currently not supported
        /// </summary>
        [NotSupported()]
        public RawObjectTypes RawObjectType
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// File name
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
        }

        /// <summary>
        /// Always return true
        /// </summary>
        public bool IsReadOnly
        {
            get { return true; }
        }

        /// <summary>
        /// Represents whether the file is opened or not
        /// </summary>
        public bool IsOpened
        {
            get { return _isOpened; }
        }

        /// <summary>
        /// A method to retrieve measurement collection
        /// </summary>
        public MeasurementCollection MeasurementCollection
        {
            get { return _measurementCollection; }
        }

        /// <summary>
        /// ABF(GCD) version string
        /// </summary>
        public string AbfVersionString
        {
            get { return String.Format("{0}.{1}.{2}", _abfReader.AbfDescriptor.MajorVersion, _abfReader.AbfDescriptor.MinorVersion, _abfReader.AbfDescriptor.Revision); }
        }

        #region V2-specific

        /// <summary>
        /// AbfFormatOption
        /// </summary>
        public AbfFormatOption AbfFormatOptionObj
        {
            get
            {
                return _abfReader.AbfDescriptor.FormatOption;
            }
        }

        #endregion

        #region Destructor

        /// <summary>
        /// discard the abf reader object which disposed the internal file stream object simultaneously
        /// </summary>
        public void Dispose()
        {
            if (_isOpened)
            {
                _abfReader.Dispose();
                _isOpened = false;
                // Clearing the cached annotation reader makes ReadAnnotation and GetAnnotationType
                // return null once the file is closed, instead of handing back data from the
                // disposed reader.
                _annotationReader = null;
                _measurementCollection = null;
            }
        }

        #endregion

        #region Create ABF File

        /// <summary>
        /// FileMode.CreateNew makes this throw if the path already exists, so an existing file is
        /// never overwritten. The file holds only a start and a completion block, and it is then
        /// reopened as a RawObject.
        /// </summary>
        public static RawObject CreateEmptyRawObject(string filePath)
        {
            using (VersatileDataFileWriter fileWriter = new VersatileDataFileWriter(filePath, System.IO.FileMode.CreateNew))
            {
                var abfWriter = new AbfAsVdpWriter();
                abfWriter.WriteAbfStart(fileWriter);
                abfWriter.WriteAbfComplete(fileWriter);
            }

            return new RawObject(filePath);
        }

        /// <summary>
        /// create an abf(gcd) file
        /// in this API, the file will contain one measurement with one function for qual data and one for quant data
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="qualQuant"></param>
        /// <param name="measurementPropertiesDict">key is one of the measurement property strings, their corresponding values are string type. Not compatible with operator annotations. </param>
        public static void CreateEmptyAbfFile(string filePath, QualQuantData qualQuant, IDictionary<string, object> measurementPropertiesDict)
        {
            using (VersatileDataFileWriter fileWriter = new VersatileDataFileWriter(filePath, System.IO.FileMode.CreateNew))
            {
                var abfWriter = new AbfAsVdpWriter();
                abfWriter.WriteAbfStart(fileWriter);

                // write a measurement
                var measurementWriter = new VdpMeasurementSeparateWriter(1, "", abfWriter);
                #region copy properties
                if (measurementPropertiesDict != null)
                {
                    foreach (var pair in measurementPropertiesDict)
                    {
                        switch (pair.Key)
                        {
                            case "Name":
                                measurementWriter.SampleName = (string)pair.Value;
                                break;
                            case "ID":
                                measurementWriter.SampleId = (string)pair.Value;
                                break;
                            case "Type":
                                measurementWriter.SampleType = (string)pair.Value;
                                break;
                            case "AcquiredMethod":
                                measurementWriter.AcquiredMethod = (string)pair.Value;
                                break;
                            case "BarCode":
                                measurementWriter.BarCode = (string)pair.Value;
                                break;
                            case "InstrumentMaker":
                                measurementWriter.InstrumentMaker = (string)pair.Value;
                                break;
                            case "InstrumentName":
                                measurementWriter.InstrumentName = (string)pair.Value;
                                break;
                            case "MeasurementDate":
                                measurementWriter.MeasurementDate = (string)pair.Value;
                                break;
                            case "MeasurementOperator":
                                measurementWriter.MeasurementOperator = (string)pair.Value;
                                break;
                            case "OriginalFilePath":
                                measurementWriter.OriginalFilePath = (string)pair.Value;
                                break;
                            case "PlateCode":
                                measurementWriter.PlateCode = (string)pair.Value;
                                break;
                            case "PlatePosition":
                                measurementWriter.PlatePosition = (string)pair.Value;
                                break;
                            case "VialPosition":
                                measurementWriter.VialPosition = (string)pair.Value;
                                break;
                        }
                    }
                }
                #endregion
                // Function serial numbers start at 1 and count up in writing order. With both qual
                // and quant data, the spectrum function gets 1 and the chromatogram function gets
                // 2. With only quant data, the chromatogram function gets 1.
                int functionSerialNumber = 0;

                #region Spectrum
                if (QualQuantDataHelper.HasQualData(qualQuant))
                {
                    // data to be written

                    functionSerialNumber++;
                    // The spectrum function is written as a start, one scan and a completion, in
                    // that order. The measurement is appended only after its functions have been
                    // written.
                    VdpFunctionForSpectraSeparateWriter qualFunction = new VdpFunctionForSpectraSeparateWriter(functionSerialNumber, VdpFunctionTypes.MS_Spectra, new ValueRange<double>(0d), measurementWriter);

                    qualFunction.WriteFuctionForSpectraStart(fileWriter);

                    ScanDataProvider qualData = new ScanDataProvider(1, 0f);
                    // The single placeholder scan holds exactly one peak at mz 1 with intensity 1.
                    qualData.SpectrumPeaksCollection = Enumerable.Range(0,1).Select(_ => new SpectrumPeak { Mz = 1, Intensity = 1, });

                    qualFunction.WriteFunctionForSpectraEach(fileWriter, qualData);

                    qualFunction.WriteFunctionForSpectraComplete(fileWriter);
                }
                #endregion

                #region Chromatogram
                if (QualQuantDataHelper.HasQuantData(qualQuant))
                {
                    functionSerialNumber++;
                    // The chromatogram has an empty peak array, an empty compound name and Q1 and
                    // Q3 transitions of 0.
                    VdpFunctionForChromatogramWriter quantFunction = new VdpFunctionForChromatogramWriter(functionSerialNumber, VdpFunctionTypes.Quant_MRM, new ValueRange<double>(0d), true, new ChromatogramPeak[] { }, measurementWriter)
                    {
                        MrmCompoundName = "",
                        MrmTransitionQ1 = 0.0,
                        MrmTransitionQ3 = 0.0,
                    };

                    quantFunction.WriteFunctionForChromatogram(fileWriter);
                }
                #endregion

                // The measurement is appended after all of its functions and before
                // WriteAbfComplete. Moving this call after the completion step would leave the
                // measurement outside the finished file.
                abfWriter.AppendWriteMeasurement(measurementWriter, fileWriter);

                abfWriter.WriteAbfComplete(fileWriter);
            }
        }

        #endregion

        #region Annotation

        /// <summary>
        /// save annotation instance to AbfAnnotation class
        /// blocks by adding the appropriate header
        /// </summary>
        public void WriteAnnotation(string header, object annotationObject, bool isBinary = true)
        {
            // After a write, the measurement collection is rebuilt and the cached annotation
            // reader is dropped. The next ReadAnnotation or GetAnnotationType call then reads the
            // new annotation instead of the old cached one.
            _abfReader.WriteAnnotation(header, annotationObject, null, isBinary, false);

            // re-generate measurement collection, in order to use AnnotationReader property again
            _measurementCollection = new MeasurementCollection(_abfReader.Measurements);
            _annotationReader = null;
        }

        public void WriteAnnotationByteStream(byte[] annotationByteStream, string header)
        {
            _abfReader.WriteAnnotation(annotationByteStream, header, (VersatileDataFileWriter)null);

            // re-generate measurement collection, in order to use AnnotationReader property again
            _measurementCollection = new MeasurementCollection(_abfReader.Measurements);
            _annotationReader = null;
        }

        /// <summary>
        /// this method access Abf's AnnotationReader once, and convert it to object.
        /// buffer data gathered from AnnotationReader.
        /// </summary>
        /// <returns></returns>
        public object ReadAnnotation(bool applyMaxBufferForBinaryReader = false, Type annotationObjectType = null)
        {
            if (_annotationReader == null && _isOpened)
                _annotationReader = _abfReader.ReadAnnotationAsAbfAnnotationReader();

            if (_annotationReader == null)
                return null;

            return _annotationReader.GetAnnotationObject(annotationObjectType, applyMaxBufferForBinaryReader);
        }

        /// <summary>
        /// Returns the header of the current annotation, using the same lazy cache as
        /// ReadAnnotation. Returns null after the file is closed.
        /// </summary>
        public string GetAnnotationType()
        {
            if (_annotationReader == null && _isOpened)
                _annotationReader = _abfReader.ReadAnnotationAsAbfAnnotationReader();

            if (_annotationReader == null)
                return null;

            return _annotationReader.Header;
        }

        /// <summary>
        /// remove annotation
        /// </summary>
        public void RemoveAnnotation()
        {
            // The measurement collection is rebuilt here and the cached annotation reader is
            // cleared, so ReadAnnotation reads the current state after the removal.
            _abfReader.RemoveAnnotation(null);
            _measurementCollection = new MeasurementCollection(_abfReader.Measurements);
            _annotationReader = null;
        }

        #endregion

        /// <summary>
        /// In this class, Close() method merely call Dispose() method
        /// </summary>
        public void Close()
        {
            Dispose();
        }

        #region Measurement ActionStrategy(Append, Replace)

        /// <summary>
        /// Append the specified measurement to the file described by its RawObject instance
        /// measurement must be the one you loaded from another abfFile.(by abfRawObj)
        /// </summary>
        /// <param name="measurement"></param>
        /// <param name="preserveAnnotation"></param>
        public void AppendMeasurement(Measurement measurement, bool preserveAnnotation = false)
        {
            // Only the underlying measurement is passed on. Afterwards the collection is rebuilt,
            // so any Measurement objects taken from the old collection belong to a stale list.
            _abfReader.AppendMeasurement(measurement.abfMeasurement, preserveAnnotation);
            _measurementCollection = new MeasurementCollection(_abfReader.Measurements);
        }

        public void ExtractMeasurementToFile(string outputFilePath, int measurementIndex, bool doCopyAnnotation = false)
        {
            _abfReader.ExtractMeasurementAbf(outputFilePath, measurementIndex, doCopyAnnotation, false);
        }

        #endregion

        public static void ConcatenateAbfFiles(string appendTargetFilePath, string appendSourceFilePath, bool preserveAnnotationInTarget = false, Func<IAnnotationWithTypeHeader, IAnnotationWithTypeHeader, IAnnotationWithTypeHeader> annotationIntegratorFunc = null)
        {
            // When preserveAnnotationInTarget is true and no integrator is given, the function (_,
            // a) => a is used, which keeps whichever annotation arrives as the second argument. A
            // supplied integrator always takes priority over the flag.
            AbfFastConcat.AppendFromFile(appendTargetFilePath, appendSourceFilePath, (annotationIntegratorFunc == null && preserveAnnotationInTarget) ? (_, a) => a : annotationIntegratorFunc);
        }

        public static bool IsValidAbf(string path, out string message)
        {
            return AbfAsVdpReader.IsValidAbfFile(path, out message);
        }

        /// <summary>
        /// Same check as the overload above, with the message thrown away.
        /// </summary>
        public static bool IsValidAbf(string path)
        {
            string message;
            return AbfAsVdpReader.IsValidAbfFile(path, out message);
        }
    }
}
