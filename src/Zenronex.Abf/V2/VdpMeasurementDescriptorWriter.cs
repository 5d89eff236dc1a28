using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Zenronex.Abf.V2
{
    /// <summary>
    /// Contains all information about a measurement.
    /// </summary>
    public class VdpMeasurementDescriptorWriter : VdpMeasurementDescriptor
    {
        #region Constructors

        // constructors

        /// <summary>
        /// Creates new VdpMeasurementDescriptorWriter instance.
        /// </summary>
        /// <param name="measurementNumber">Measurement number.</param>
        /// <param name="originalFileName">Original file name.</param>
        public VdpMeasurementDescriptorWriter(int measurementNumber,
            string originalFileName)
            : base()
        {
            // Only the measurement number and original file name are required; every optional
            // descriptor field starts out null so that WriteDescription skips it until a caller
            // sets it.
            _measurementNumber = measurementNumber;
            _originalFileName = originalFileName;

            // These resets matter because a null or empty string is the "absent" state that
            // WriteDescription checks with IsNullOrEmpty; a property left null never reaches the
            // file.
            _originalFilePath = null;
            _instrumentName = null;
            _instrumentMaker = null;
            _instrumentType = null;
            _measurementOperator = null;
            _measurementCreatedOperator = null;
            _measurementModifiedOperator = null;
            _measurementDate = null;
            _measurementCreatedDate = null;
            _measurementModifiedDate = null;
            _sampleId = null;
            _sampleName = null;
            _vialPosition = null;
            _trayName = null;
            _platePosition = null;
            _plateCode = null;
            _rackPosition = null;
            _rackCode = null;
            _acquisitionMethod = null;
            _processMethod = null;
            _dilutionFactor = null;
            _injectionVolume = null;
            _sampleComment = null;
            _sampleType = null;
            _batchName = null;
            _instrumentIdentifier = null;
            _softwareVersion = null;
            _barCode = null;
            _customFields = null;
            // Zero stands for "no timestamp": the MeasurementDateTimeUtcTicks getter maps 0 to
            // null, so an actual tick value of 0 cannot be stored.
            _measurementDateTimeUtcTicks = 0;
        }

        /// <summary>
        /// Creates new VdpMeasurementDescriptorWriter instance by copying values from the specified VdpMeasurementDescriptor instance.
        /// </summary>
        /// <param name="copyBase">Copy source instance.</param>
        public VdpMeasurementDescriptorWriter(VdpMeasurementDescriptor copyBase)
            : base()
        {
            // The base constructor runs first, then every value is taken from copyBase, so this
            // writer starts with the same fields as the source descriptor.
            CopyAllValuesFrom(copyBase);
        }

        #endregion Constructors


        #region Public Properties

        // public properties

        /// <summary>
        /// Gets/sets the original file path property.
        /// </summary>
        public string OriginalFilePath
        {
            get
            {
                return _originalFilePath;
            }
            set
            {
                _originalFilePath = value;
            }
        }

        /// <summary>
        /// Gets/sets the instrument name property.
        /// </summary>
        public string InstrumentName
        {
            get
            {
                return _instrumentName;
            }
            set
            {
                _instrumentName = value;
            }
        }

        /// <summary>
        /// Gets/sets the instrument maker property.
        /// </summary>
        public string InstrumentMaker
        {
            get
            {
                return _instrumentMaker;
            }
            set
            {
                _instrumentMaker = value;
            }
        }

        /// <summary>
        /// Gets/sets the instrument type name property.
        /// </summary>
        public string InstrumentType
        {
            get
            {
                return _instrumentType;
            }
            set
            {
                _instrumentType = value;
            }
        }

        /// <summary>
        /// Gets/sets the measurement operator property.
        /// </summary>
        public string MeasurementOperator
        {
            get
            {
                return _measurementOperator;
            }
            set
            {
                _measurementOperator = value;
            }
        }

        /// <summary>
        /// Gets/sets the measurement created operator property.
        /// </summary>
        public string MeasurementCreatedOperator
        {
            get
            {
                return _measurementCreatedOperator;
            }
            set
            {
                _measurementCreatedOperator = value;
            }
        }

        /// <summary>
        /// Gets/sets the measurement Modified operator property.
        /// </summary>
        public string MeasurementModifiedOperator
        {
            get
            {
                return _measurementModifiedOperator;
            }
            set
            {
                _measurementModifiedOperator = value;
            }
        }

        /// <summary>
        /// Gets/sets the measurement date property.
        /// </summary>
        public string MeasurementDate
        {
            get
            {
                return _measurementDate;
            }
            set
            {
                _measurementDate = value;
            }
        }

        /// <summary>
        /// Gets/sets the measurement created date property.
        /// </summary>
        public string MeasurementCreatedDate
        {
            get
            {
                return _measurementCreatedDate;
            }
            set
            {
                _measurementCreatedDate = value;
            }
        }

        /// <summary>
        /// Gets/sets the measurement modified date property.
        /// </summary>
        public string MeasurementModifiedDate
        {
            get
            {
                return _measurementModifiedDate;
            }
            set
            {
                _measurementModifiedDate = value;
            }
        }

        /// <summary>
        /// Gets/sets the sample id property.
        /// </summary>
        public string SampleId
        {
            get
            {
                return _sampleId;
            }
            set
            {
                _sampleId = value;
            }
        }

        /// <summary>
        /// Gets/sets the sample name property.
        /// </summary>
        public string SampleName
        {
            get
            {
                return _sampleName;
            }
            set
            {
                _sampleName = value;
            }
        }

        /// <summary>
        /// Gets/sets the vial position property.
        /// </summary>
        public string VialPosition
        {
            get
            {
                return _vialPosition;
            }
            set
            {
                _vialPosition = value;
            }
        }

        /// <summary>
        /// Gets/sets the tray name property.
        /// </summary>
        public string TrayName
        {
            get
            {
                return _trayName;
            }
            set
            {
                _trayName = value;
            }
        }

        /// <summary>
        /// Gets/sets the plate position property.
        /// </summary>
        public string PlatePosition
        {
            get
            {
                return _platePosition;
            }
            set
            {
                _platePosition = value;
            }
        }

        /// <summary>
        /// Gets/sets the plate code property.
        /// </summary>
        public string PlateCode
        {
            get
            {
                return _plateCode;
            }
            set
            {
                _plateCode = value;
            }
        }

        /// <summary>
        /// Gets/sets the rack position property.
        /// </summary>
        public string RackPosition
        {
            get
            {
                return _rackPosition;
            }
            set
            {
                _rackPosition = value;
            }
        }

        /// <summary>
        /// Gets/sets the rack code property.
        /// </summary>
        public string RackCode
        {
            get
            {
                return _rackCode;
            }
            set
            {
                _rackCode = value;
            }
        }

        /// <summary>
        /// Gets/sets the acquisition method property.
        /// </summary>
        public string AcquisitionMethod
        {
            get
            {
                return _acquisitionMethod;
            }
            set
            {
                _acquisitionMethod = value;
            }
        }

        /// <summary>
        /// Gets/sets the process method property.
        /// </summary>
        public string ProcessMethod
        {
            get
            {
                return _processMethod;
            }
            set
            {
                _processMethod = value;
            }
        }

        /// <summary>
        /// Gets/sets the dilution factor property.
        /// Note that the numeric value is casted as a string value to the property.
        /// So if you want to obtain a numeric value (ex. double value) , use ParseAsDouble method of VdpMeasurementDescriptor.
        /// </summary>
        public string DilutionFactor
        {
            get
            {
                return _dilutionFactor;
            }
            set
            {
                _dilutionFactor = value;
            }
        }

        /// <summary>
        /// Gets/sets the injection volume property.
        /// Note that the numeric value is casted as a string value to the property.
        /// So if you want to obtain a numeric value (ex. double value) , use ParseAsDouble method of VdpMeasurementDescriptor.
        /// </summary>
        public string InjectionVolume
        {
            get
            {
                return _injectionVolume;
            }
            set
            {
                _injectionVolume = value;
            }
        }

        /// <summary>
        /// Gets/sets the sample comment property.
        /// </summary>
        public string SampleComment
        {
            get
            {
                return _sampleComment;
            }
            set
            {
                _sampleComment = value;
            }
        }

        /// <summary>
        /// Gets/sets the sample type property.
        /// </summary>
        public string SampleType
        {
            get
            {
                return _sampleType;
            }
            set
            {
                _sampleType = value;
            }
        }

        /// <summary>
        /// Gets/sets the batch name property.
        /// </summary>
        public string BatchName
        {
            get
            {
                return _batchName;
            }
            set
            {
                _batchName = value;
            }
        }

        /// <summary>
        /// Gets/sets the instrument identifier property.
        /// This property is used to determine whether two measurements are acquired by the same instrument.
        /// </summary>
        public string InstrumentIdentifier
        {
            get
            {
                return _instrumentIdentifier;
            }
            set
            {
                _instrumentIdentifier = value;
            }
        }

        /// <summary>
        /// Gets/sets the software version property of the instrument.
        /// </summary>
        public string SoftwareVersion
        {
            get
            {
                return _softwareVersion;
            }
            set
            {
                _softwareVersion = value;
            }
        }

        /// <summary>
        /// Gets/sets the barcode property.
        /// </summary>
        public string BarCode
        {
            get
            {
                return _barCode;
            }
            set
            {
                _barCode = value;
            }
        }

        /// <summary>
        /// Gets/sets the encoded custom fields dictionary.
        /// </summary>
        public string CustomFields
        {
            get
            {
                return _customFields;
            }
            set
            {
                _customFields = value;
            }
        }

        /// <summary>
        /// Gets/sets the measurement date and time, in UTC ticks.
        /// (For more about UTC time , please refer to DateTime.ToUniversalTime Method)
        /// </summary>
        public long? MeasurementDateTimeUtcTicks
        {
            get
            {
                // The 0 sentinel comes back as null, so callers never see 0. A stored value of 0
                // and "never set" look the same.
                return (_measurementDateTimeUtcTicks != 0) ? _measurementDateTimeUtcTicks : new long?();
            }
            set
            {
                // Assigning null stores 0, and WriteDescription then leaves the timestamp entry
                // out of the file.
                _measurementDateTimeUtcTicks = value ?? 0;
            }
        }


        #endregion Public Properties


        #region Public Methods
        
        /// <summary>
        /// Gets/sets the custom fields dict object.
        /// Note that the data of the custom field dict are serialized and stored 
        /// when this custom field dict object is set.
        /// If you change the values of the custom field dict instance after you set it,
        /// the changes will not be reflected to the custom fields output.
        /// </summary>
        public override IDictionary<string, string> CustomFieldsDict
        {
            get
            {
                return base.CustomFieldsDict;
            }

            set
            {
                // A null or empty dictionary clears the stored string. This keeps CustomFields
                // null, so the custom fields entry is not written at all.
                if (value == null || value.Count == 0)
                {
                    _customFields = null;
                    return;
                }
                // The pairs are flattened into one string right now. Each key and value are joined
                // by char 12336, and the pairs are separated by char 30 (record separator). For
                // example, {a:1, b:2} becomes "a" + c12336 + "1" + c30 + "b" + c12336 + "2". Keys
                // or values that contain either separator char cannot be split back apart
                // reliably. Changing the dictionary after this assignment is not reflected.
                _customFields = string.Join(((char)(30)).ToString(), value.Select(x => x.Key + ((char)(12336)).ToString() + x.Value));
            }
        }

        /// <summary>
        /// Writes the description property to VersatileDataFileWriter stream.
        /// </summary>
        /// <param name="fileWriter">The writer stream to be used to write vesatile data.</param>
        public void WriteDescription(VersatileDataFileWriter fileWriter)
        {
            // P1 = 0 : the number which identifies this measurement in the ABF file.		
            fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.BeginOfMeasurementDescriptor);

            // The measurement number and original file name are always written, in fixed order,
            // right after the begin marker and with no property index. Readers can expect them in
            // these positions.
            fileWriter.VDP.PackData(MeasurementNumber); //index
            // The file name is written even when it is null or empty. Only the optional properties
            // after it are guarded.
            fileWriter.VDP.PackData(OriginalFileName, Encoding.UTF8);

            // index = 1 : original file full qualified path name of the measurement.
            if (!string.IsNullOrEmpty(OriginalFilePath))
            {
                // Each optional property is written as a TinyUInt property index followed by its
                // UTF-8 value. A reader can tell which property follows from the index, so absent
                // properties can simply be skipped.
                fileWriter.VDP.PackData(new TinyUInt((uint)VdpMeasurementDescriptorPropertyIndex.OriginalFilePath));
                fileWriter.VDP.PackData(OriginalFilePath, Encoding.UTF8);
            }

            // index = 2 : instrument name of the measurement  
            if (!string.IsNullOrEmpty(InstrumentName))
            {
                fileWriter.VDP.PackData(new TinyUInt((uint)VdpMeasurementDescriptorPropertyIndex.InstrumentName));
                fileWriter.VDP.PackData(InstrumentName, Encoding.UTF8);
            }

            // index = 3 : instrument maker of the measurement  
            if (!string.IsNullOrEmpty(InstrumentMaker))
            {
                fileWriter.VDP.PackData(new TinyUInt((uint)VdpMeasurementDescriptorPropertyIndex.InstrumentMaker));
                fileWriter.VDP.PackData(InstrumentMaker, Encoding.UTF8);
            }

            // index = 4 : instrument type of the measurement  
            if (!string.IsNullOrEmpty(InstrumentType))
            {
                fileWriter.VDP.PackData(new TinyUInt((uint)VdpMeasurementDescriptorPropertyIndex.InstrumentType));
                fileWriter.VDP.PackData(InstrumentType, Encoding.UTF8);
            }

            // index = 5 : measurement operator of the measurement  
            if (!string.IsNullOrEmpty(MeasurementOperator))
            {
                fileWriter.VDP.PackData(new TinyUInt((uint)VdpMeasurementDescriptorPropertyIndex.MeasurementOperator));
                fileWriter.VDP.PackData(MeasurementOperator, Encoding.UTF8);
            }

            // index = 6 : measurement created operator of the measurement  
            if (!string.IsNullOrEmpty(MeasurementCreatedOperator))
            {
                fileWriter.VDP.PackData(new TinyUInt((uint)VdpMeasurementDescriptorPropertyIndex.MeasurementCreatedOperator));
                fileWriter.VDP.PackData(MeasurementCreatedOperator, Encoding.UTF8);
            }

            // index = 7 : measurement modified operator of the measurement  
            if (!string.IsNullOrEmpty(MeasurementModifiedOperator))
            {
                fileWriter.VDP.PackData(new TinyUInt((uint)VdpMeasurementDescriptorPropertyIndex.MeasurementModifiedOperator));
                fileWriter.VDP.PackData(MeasurementModifiedOperator, Encoding.UTF8);
            }

            // index = 8 : measurement date of the measurement  
            if (!string.IsNullOrEmpty(MeasurementDate))
            {
                // Dates here are plain strings and are written as given; nothing parses or checks
                // them.
                fileWriter.VDP.PackData(new TinyUInt((uint)VdpMeasurementDescriptorPropertyIndex.MeasurementDate));
                fileWriter.VDP.PackData(MeasurementDate, Encoding.UTF8);
            }

            // index = 9 : measurement created date of the measurement  
            if (!string.IsNullOrEmpty(MeasurementCreatedDate))
            {
                fileWriter.VDP.PackData(new TinyUInt((uint)VdpMeasurementDescriptorPropertyIndex.MeasurementCreatedDate));
                fileWriter.VDP.PackData(MeasurementCreatedDate, Encoding.UTF8);
            }

            // index = 10 : measurement modified date of the measurement  
            if (!string.IsNullOrEmpty(MeasurementModifiedDate))
            {
                fileWriter.VDP.PackData(new TinyUInt((uint)VdpMeasurementDescriptorPropertyIndex.MeasurementModifiedDate));
                fileWriter.VDP.PackData(MeasurementModifiedDate, Encoding.UTF8);
            }

            // index = 11 : sample id of the measurement  
            if (!string.IsNullOrEmpty(SampleId))
            {
                fileWriter.VDP.PackData(new TinyUInt((uint)VdpMeasurementDescriptorPropertyIndex.SampleId));
                fileWriter.VDP.PackData(SampleId, Encoding.UTF8);
            }

            // index = 12 : sample name of the measurement  
            if (!string.IsNullOrEmpty(SampleName))
            {
                fileWriter.VDP.PackData(new TinyUInt((uint)VdpMeasurementDescriptorPropertyIndex.SampleName));
                fileWriter.VDP.PackData(SampleName, Encoding.UTF8);
            }

            // index = 13 : vial position of the measurement  
            if (!string.IsNullOrEmpty(VialPosition))
            {
                fileWriter.VDP.PackData(new TinyUInt((uint)VdpMeasurementDescriptorPropertyIndex.VialPosition));
                fileWriter.VDP.PackData(VialPosition, Encoding.UTF8);
            }

            // index = 14 : tray name of the measurement  
            if (!string.IsNullOrEmpty(TrayName))
            {
                fileWriter.VDP.PackData(new TinyUInt((uint)VdpMeasurementDescriptorPropertyIndex.TrayName));
                fileWriter.VDP.PackData(TrayName, Encoding.UTF8);
            }

            // index = 15 : plate position of the measurement  
            if (!string.IsNullOrEmpty(PlatePosition))
            {
                fileWriter.VDP.PackData(new TinyUInt((uint)VdpMeasurementDescriptorPropertyIndex.PlatePosition));
                fileWriter.VDP.PackData(PlatePosition, Encoding.UTF8);
            }

            // index = 16 :  plate code of the measurement  
            if (!string.IsNullOrEmpty(PlateCode))
            {
                fileWriter.VDP.PackData(new TinyUInt((uint)VdpMeasurementDescriptorPropertyIndex.PlateCode));
                fileWriter.VDP.PackData(PlateCode, Encoding.UTF8);
            }

            //17 : rack position of the measurement  
            if (!string.IsNullOrEmpty(RackPosition))
            {
                fileWriter.VDP.PackData(new TinyUInt((uint)VdpMeasurementDescriptorPropertyIndex.RackPosition));
                fileWriter.VDP.PackData(RackPosition, Encoding.UTF8);
            }

            // index = 18 : rack code of the measurement  
            if (!string.IsNullOrEmpty(RackCode))
            {
                fileWriter.VDP.PackData(new TinyUInt((uint)VdpMeasurementDescriptorPropertyIndex.RackCode));
                fileWriter.VDP.PackData(RackCode, Encoding.UTF8);
            }

            // index = 19 : acquisition method of the measurement  
            if (!string.IsNullOrEmpty(AcquisitionMethod))
            {
                fileWriter.VDP.PackData(new TinyUInt((uint)VdpMeasurementDescriptorPropertyIndex.AcquisitionMethod));
                fileWriter.VDP.PackData(AcquisitionMethod, Encoding.UTF8);
            }

            // index = 20 : process method of the measurement  
            if (!string.IsNullOrEmpty(ProcessMethod))
            {
                fileWriter.VDP.PackData(new TinyUInt((uint)VdpMeasurementDescriptorPropertyIndex.ProcessMethod));
                fileWriter.VDP.PackData(ProcessMethod, Encoding.UTF8);
            }

            // index = 21 : dilution factor of the measurement  
            if (!string.IsNullOrEmpty(DilutionFactor))
            {
                // Numeric fields such as dilution factor are stored as text, so the exact string
                // form the caller supplied is what ends up in the file.
                fileWriter.VDP.PackData(new TinyUInt((uint)VdpMeasurementDescriptorPropertyIndex.DilutionFactor));
                fileWriter.VDP.PackData(DilutionFactor, Encoding.UTF8);
            }

            // index = 22 : injection volume of the measurement  
            if (!string.IsNullOrEmpty(InjectionVolume))
            {
                fileWriter.VDP.PackData(new TinyUInt((uint)VdpMeasurementDescriptorPropertyIndex.InjectionVolume));
                fileWriter.VDP.PackData(InjectionVolume, Encoding.UTF8);
            }

            // index = 23 : sample comment of the measurement  
            if (!string.IsNullOrEmpty(SampleComment))
            {
                fileWriter.VDP.PackData(new TinyUInt((uint)VdpMeasurementDescriptorPropertyIndex.SampleComment));
                fileWriter.VDP.PackData(SampleComment, Encoding.UTF8);
            }

            // index = 24 : samaple type of the measurement  
            if (!string.IsNullOrEmpty(SampleType))
            {
                fileWriter.VDP.PackData(new TinyUInt((uint)VdpMeasurementDescriptorPropertyIndex.SampleType));
                fileWriter.VDP.PackData(SampleType, Encoding.UTF8);
            }

            // index = 25 : batch name of the measurement  
            if (!string.IsNullOrEmpty(BatchName))
            {
                fileWriter.VDP.PackData(new TinyUInt((uint)VdpMeasurementDescriptorPropertyIndex.BatchName));
                fileWriter.VDP.PackData(BatchName, Encoding.UTF8);
            }

            // index = 26 : instrument identifier of the measurement  
            if (!string.IsNullOrEmpty(InstrumentIdentifier))
            {
                fileWriter.VDP.PackData(new TinyUInt((uint)VdpMeasurementDescriptorPropertyIndex.InstrumentIdentifier));
                fileWriter.VDP.PackData(InstrumentIdentifier, Encoding.UTF8);
            }

            // index = 27 : software version of the instrument  
            if (!string.IsNullOrEmpty(SoftwareVersion))
            {
                fileWriter.VDP.PackData(new TinyUInt((uint)VdpMeasurementDescriptorPropertyIndex.SoftwareVersion));
                fileWriter.VDP.PackData(SoftwareVersion, Encoding.UTF8);
            }

            // index = 28 : bar code of the measurement  
            if (!string.IsNullOrEmpty(BarCode))
            {
                fileWriter.VDP.PackData(new TinyUInt((uint)VdpMeasurementDescriptorPropertyIndex.BarCode));
                fileWriter.VDP.PackData(BarCode, Encoding.UTF8);
            }

            // index = 29 : custom fields of the measurement  
            if (!string.IsNullOrEmpty(CustomFields))
            {
                // CustomFields holds the already-encoded string produced by the CustomFieldsDict
                // setter, so it is written as one UTF-8 value.
                fileWriter.VDP.PackData(new TinyUInt((uint)VdpMeasurementDescriptorPropertyIndex.CustomFields));
                fileWriter.VDP.PackData(CustomFields, Encoding.UTF8);
            }

            // index = 30 : measurement date and time (utc ticks) of the measurement
            if (MeasurementDateTimeUtcTicks != null)
            {
                // The timestamp is the only optional entry written as a long rather than a UTF-8
                // string. The getter returns null for the 0 sentinel, so a tick value of 0 is
                // never written.
                fileWriter.VDP.PackData(new TinyUInt((uint)VdpMeasurementDescriptorPropertyIndex.MeasurementDateTimeUtcTicks));
                fileWriter.VDP.PackData((long)MeasurementDateTimeUtcTicks);
            }

            // The end marker closes the property list; a reader keeps consuming index/value pairs
            // until it meets this marker.
            fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.EndOfMeasurementDescriptor);

            // write buffer to file
            fileWriter.WriteBufferAndClear();
        }

        #endregion Public Methods
    }
}
