using System.Collections.Generic;

namespace Zenronex.Abf.V2
{
    /// <summary>
    /// Base for measurement writers. Each property forwards to the descriptor, so the descriptor
    /// must be a VdpMeasurementDescriptorWriter, or every setter's cast throws
    /// InvalidCastException.
    /// </summary>
    abstract public class VdpMeasurementWriter : VdpMeasurement
    {
        #region Internal fields

        // internal fields

        /// <summary>
        /// The parent AbfAsVdpWriter object.
        /// </summary>
		protected AbfAsVdpWriter parentAbfWriter;

        #endregion Internal fields


        #region Constructors

        // constructors

        /// <summary>
        /// Constructor.
        /// </summary>
		protected VdpMeasurementWriter()
            : base()
        {
        }

        #endregion Constructors


        #region Public Properties

        // public properties

        /// <summary>
        /// Gets/sets the original file path property of the measurement descriptor.
        /// </summary>
        public string OriginalFilePath
        {
            get
            {
                return MeasurementDescriptor.OriginalFilePath;
            }
            // Setters cast the descriptor to VdpMeasurementDescriptorWriter, because the
            // descriptor type exposed here is read-only.
            set
            {
                ((VdpMeasurementDescriptorWriter)MeasurementDescriptor).OriginalFilePath = value;
            }
        }

        /// <summary>
        /// Gets/sets the instrument name property of the measurement descriptor.
        /// </summary>
        public string InstrumentName
        {
            get
            {
                return MeasurementDescriptor.InstrumentName;
            }
            set
            {
                ((VdpMeasurementDescriptorWriter)MeasurementDescriptor).InstrumentName = value;
            }
        }

        /// <summary>
        /// Gets/sets the instrument maker property of the measurement descriptor.
        /// </summary>
        public string InstrumentMaker
        {
            get
            {
                return MeasurementDescriptor.InstrumentMaker;
            }
            set
            {
                ((VdpMeasurementDescriptorWriter)MeasurementDescriptor).InstrumentMaker = value;
            }
        }

        /// <summary>
        /// Gets/sets the instrument type property of the measurement descriptor.
        /// </summary>
        public string InstrumentType
        {
            get
            {
                return MeasurementDescriptor.InstrumentType;
            }
            set
            {
                ((VdpMeasurementDescriptorWriter)MeasurementDescriptor).InstrumentType = value;
            }
        }

        /// <summary>
        /// Gets/sets the measurement date property of the measurement descriptor.
        /// </summary>
        public string MeasurementDate
        {
            get
            {
                return MeasurementDescriptor.MeasurementDate;
            }
            set
            {
                ((VdpMeasurementDescriptorWriter)MeasurementDescriptor).MeasurementDate = value;
            }
        }

        /// <summary>
        /// Gets/sets the measurement created date property of the measurement descriptor.
        /// </summary>
        public string MeasurementCreatedDate
        {
            get
            {
                return MeasurementDescriptor.MeasurementCreatedDate;
            }
            set
            {
                ((VdpMeasurementDescriptorWriter)MeasurementDescriptor).MeasurementCreatedDate = value;
            }
        }

        /// <summary>
        /// Gets/sets the measurement modified date property of the measurement descriptor.
        /// </summary>
        public string MeasurementModifiedDate
        {
            get
            {
                return MeasurementDescriptor.MeasurementModifiedDate;
            }
            set
            {
                ((VdpMeasurementDescriptorWriter)MeasurementDescriptor).MeasurementModifiedDate = value;
            }
        }

        /// <summary>
        /// Gets/sets the measurement operator property of the measurement descriptor.
        /// </summary>
        public string MeasurementOperator
        {
            get
            {
                return MeasurementDescriptor.MeasurementOperator;
            }
            set
            {
                ((VdpMeasurementDescriptorWriter)MeasurementDescriptor).MeasurementOperator = value;
            }
        }

        /// <summary>
        /// Gets/sets the measurement created operator property of the measurement descriptor.
        /// </summary>
        public string MeasurementCreatedOperator
        {
            get
            {
                return MeasurementDescriptor.MeasurementCreatedOperator;
            }
            set
            {
                ((VdpMeasurementDescriptorWriter)MeasurementDescriptor).MeasurementCreatedOperator = value;
            }
        }

        /// <summary>
        /// Gets/sets the measurement modified operator property of the measurement descriptor.
        /// </summary>
        public string MeasurementModifiedOperator
        {
            get
            {
                return MeasurementDescriptor.MeasurementModifiedOperator;
            }
            set
            {
                ((VdpMeasurementDescriptorWriter)MeasurementDescriptor).MeasurementModifiedOperator = value;
            }
        }

        /// <summary>
        /// Gets/sets the acquisition method property of the measurement descriptor.
        /// </summary>
        public string AcquiredMethod
        {
            // The property name AcquiredMethod differs from the descriptor's AcquisitionMethod,
            // but both refer to the same value.
            get
            {
                return MeasurementDescriptor.AcquisitionMethod;
            }
            set
            {
                ((VdpMeasurementDescriptorWriter)MeasurementDescriptor).AcquisitionMethod = value;
            }
        }

        /// <summary>
        /// Gets/sets the process method property of the measurement descriptor.
        /// </summary>
        public string ProcessMethod
        {
            get
            {
                return MeasurementDescriptor.ProcessMethod;
            }
            set
            {
                ((VdpMeasurementDescriptorWriter)MeasurementDescriptor).ProcessMethod = value;
            }
        }

        /// <summary>
        /// Gets/sets the sample id property of the measurement descriptor.
        /// </summary>
        public string SampleId
        {
            get
            {
                return MeasurementDescriptor.SampleId;
            }
            set
            {
                ((VdpMeasurementDescriptorWriter)MeasurementDescriptor).SampleId = value;
            }
        }

        /// <summary>
        /// Gets/sets the sample name property of the measurement descriptor.
        /// </summary>
        public string SampleName
        {
            get
            {
                return MeasurementDescriptor.SampleName;
            }
            set
            {
                ((VdpMeasurementDescriptorWriter)MeasurementDescriptor).SampleName = value;
            }
        }

        /// <summary>
        /// Gets/sets the plate code property of the measurement descriptor.
        /// </summary>
        public string PlateCode
        {
            get
            {
                return MeasurementDescriptor.PlateCode;
            }
            set
            {
                ((VdpMeasurementDescriptorWriter)MeasurementDescriptor).PlateCode = value;
            }
        }

        /// <summary>
        /// Gets/sets the plate position property of the measurement descriptor.
        /// </summary>
        public string PlatePosition
        {
            get
            {
                return MeasurementDescriptor.PlatePosition;
            }
            set
            {
                ((VdpMeasurementDescriptorWriter)MeasurementDescriptor).PlatePosition = value;
            }
        }

        /// <summary>
        /// Gets/sets the rack code property of the measurement descriptor.
        /// </summary>
        public string RackCode
        {
            get
            {
                return MeasurementDescriptor.RackCode;
            }
            set
            {
                ((VdpMeasurementDescriptorWriter)MeasurementDescriptor).RackCode = value;
            }
        }

        /// <summary>
        /// Gets/sets the rack position property of the measurement descriptor.
        /// </summary>
        public string RackPosition
        {
            get
            {
                return MeasurementDescriptor.RackPosition;
            }
            set
            {
                ((VdpMeasurementDescriptorWriter)MeasurementDescriptor).RackPosition = value;
            }
        }

        /// <summary>
        /// Gets/sets the tray name property of the measurement descriptor.
        /// </summary>
        public string TrayName
        {
            get
            {
                return MeasurementDescriptor.TrayName;
            }
            set
            {
                ((VdpMeasurementDescriptorWriter)MeasurementDescriptor).TrayName = value;
            }
        }

        /// <summary>
        /// Gets/sets the vial position property of the measurement descriptor.
        /// </summary>
        public string VialPosition
        {
            get
            {
                return MeasurementDescriptor.VialPosition;
            }
            set
            {
                ((VdpMeasurementDescriptorWriter)MeasurementDescriptor).VialPosition = value;
            }
        }

        /// <summary>
        /// Gets/sets the dilution factor property of the measurement descriptor.
        /// Note that the numeric value is casted as a string value to the property.
        /// So if you want to obtain a numeric value (ex. double value) , use ParseAsDouble method of VdpMeasurementDescriptor.
        /// </summary>
        public string DilutionFactor
        {
            get
            {
                return MeasurementDescriptor.DilutionFactor;
            }
            set
            {
                ((VdpMeasurementDescriptorWriter)MeasurementDescriptor).DilutionFactor = value;
            }
        }

        /// <summary>
        /// Gets/sets the injection volume property of the measurement descriptor.
        /// Note that the numeric value is casted as a string value to the property.
        /// So if you want to obtain a numeric value (ex. double value) , use ParseAsDouble method of VdpMeasurementDescriptor.
        /// </summary>
        public string InjectionVolume
        {
            get
            {
                return MeasurementDescriptor.InjectionVolume;
            }
            set
            {
                ((VdpMeasurementDescriptorWriter)MeasurementDescriptor).InjectionVolume = value;
            }
        }

        /// <summary>
        /// Gets/sets the sample comment property of the measurement descriptor.
        /// </summary>
        public string SampleComment
        {
            get
            {
                return MeasurementDescriptor.SampleComment;
            }
            set
            {
                ((VdpMeasurementDescriptorWriter)MeasurementDescriptor).SampleComment = value;
            }
        }

        /// <summary>
        /// Gets/sets the sample type property of the measurement descriptor.
        /// </summary>
        public string SampleType
        {
            get
            {
                return MeasurementDescriptor.SampleType;
            }
            set
            {
                ((VdpMeasurementDescriptorWriter)MeasurementDescriptor).SampleType = value;
            }
        }

        /// <summary>
        /// Gets/sets the batch name property of the measurement descriptor.
        /// </summary>
        public string BatchName
        {
            get
            {
                return MeasurementDescriptor.BatchName;
            }
            set
            {
                ((VdpMeasurementDescriptorWriter)MeasurementDescriptor).BatchName = value;
            }
        }

        /// <summary>
        /// Gets/sets the instrument identifier property of the measurement descriptor.
        /// This property is used to determine whether two measurements are acquired by the same instrument.
        /// </summary>
        public string InstrumentIdentifier
        {
            get
            {
                return MeasurementDescriptor.InstrumentIdentifier;
            }
            set
            {
                ((VdpMeasurementDescriptorWriter)MeasurementDescriptor).InstrumentIdentifier = value;
            }
        }

        /// <summary>
        /// Gets/sets the software version property of the instrument.
        /// </summary>
        public string SoftwareVersion
        {
            get
            {
                return MeasurementDescriptor.SoftwareVersion;
            }
            set
            {
                ((VdpMeasurementDescriptorWriter)MeasurementDescriptor).SoftwareVersion = value;
            }
        }

        /// <summary>
        /// Gets/sets the barcode property of the measurement descriptor.
        /// </summary>
        public string BarCode
        {
            get
            {
                return MeasurementDescriptor.BarCode;
            }
            set
            {
                ((VdpMeasurementDescriptorWriter)MeasurementDescriptor).BarCode = value;
            }
        }

        /// <summary>
        /// Gets/sets the custom fields dictionary of the measurement descriptor.
        /// </summary>
        public IDictionary<string, string> CustomFieldsDict
        {
            get
            {
                return MeasurementDescriptor.CustomFieldsDict;
            }
            // The dictionary is serialized when it is set, so later edits to the same instance are
            // not written; set it again after changing it.
            set
            {
                ((VdpMeasurementDescriptorWriter)MeasurementDescriptor).CustomFieldsDict = value;
            }
        }

        /// <summary>
        /// Gets/sets the measurement date and time, in UTC ticks of the measurement descriptor.
        /// (For more about UTC time , please refer to DateTime.ToUniversalTime Method)
        /// </summary>
        public long? MeasurementDateTimeUtcTicks
        {
            get
            {
                return MeasurementDescriptor.MeasurementDateTimeUtcTicks;
            }
            // Null is stored as 0 in the descriptor, which removes the timestamp from the written
            // file.
            set
            {
                ((VdpMeasurementDescriptorWriter)MeasurementDescriptor).MeasurementDateTimeUtcTicks = value;
            }
        }

        #endregion Public Properties

    }
}
