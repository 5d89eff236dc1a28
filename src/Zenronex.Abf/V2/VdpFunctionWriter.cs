
/*
 * Base class for the function writers. It keeps a reference to the measurement writer that owns
 * the function and exposes the descriptor's optional fields as properties. Each setter casts the
 * inherited descriptor to VdpFunctionDescriptorWriter and stores the value there, and each getter
 * reads back through the base descriptor type. A value set here is written only when a subclass's
 * write method calls WriteDescription. The chromatogram, separate-spectra and whole-spectra
 * writers assign that descriptor in their constructors, which is what makes the casts valid. Q1,
 * Q3 and the other MRM transition and compound properties not listed here are exposed only by the
 * chromatogram writer.
 */
namespace Zenronex.Abf.V2
{
    /// <summary>
    /// This class manages to write a common block of functions.
    /// </summary>

    public class VdpFunctionWriter : VdpFunction
    {
        // members
        protected VdpMeasurementWriter _parentMeasurementWriter;

        /// <summary>
        /// Leaves the descriptor unset. A subclass constructor must assign one before any property
        /// here is used, because both accessors dereference it.
        /// </summary>
        public VdpFunctionWriter() : base()
        {
        }

        // properties

        public string MsScanTypeString
        {
            // Set this before the subclass writes its descriptor. With the separate-spectra writer
            // that means before WriteFuctionForSpectraStart; values set later are stored but never
            // written.
            set { ((VdpFunctionDescriptorWriter)_functionDescriptor).MsScanTypeString = value; }
            get { return _functionDescriptor.MsScanTypeString; }
        }
        public string MsScanModeString
        {
            set { ((VdpFunctionDescriptorWriter)_functionDescriptor).MsScanModeString = value; }
            get { return _functionDescriptor.MsScanModeString; }
        }

        public string MsPolarityString
        {
            set { ((VdpFunctionDescriptorWriter)_functionDescriptor).MsPolarityString = value; }
            get { return _functionDescriptor.MsPolarityString; }
        }

        /// <summary>
        /// 2023/11/26 for multiple Mass Segment
        /// </summary>
        public string MsSegmentString
        {
            // As with the other strings here, null or empty leaves the field out of the descriptor
            // block.
            set { ((VdpFunctionDescriptorWriter)_functionDescriptor).MsSegmentString = value; }
            get { return _functionDescriptor.MsSegmentString; }
        }

        /// <summary>
        /// 2023/11/26 for multiple Mass Event
        /// </summary>
        public string MsEventString
        {
            set { ((VdpFunctionDescriptorWriter)_functionDescriptor).MsEventString = value; }
            get { return _functionDescriptor.MsEventString; }
        }

        /// <summary>
        /// 2023/12/1 for multiple Mass Segment
        /// </summary>
        public int? MsSegmentNo
        {
            // Stored as int here but written as a 16-bit integer, like the event, time-segment,
            // scan-segment and channel numbers.
            set { ((VdpFunctionDescriptorWriter)_functionDescriptor).MsSegmentNo = value; }
            get { return _functionDescriptor.MsSegmentNo; }
        }

        /// <summary>
        /// 2023/12/1 for multiple Mass Event
        /// </summary>
        public int? MsEventNo
        {
            set { ((VdpFunctionDescriptorWriter)_functionDescriptor).MsEventNo = value; }
            get { return _functionDescriptor.MsEventNo; }
        }

        /// <summary>
        /// 2023/12/1 for multiple time segment
        /// </summary>
        public int? TimeSegmentNo
        {
            set { ((VdpFunctionDescriptorWriter)_functionDescriptor).TimeSegmentNo = value; }
            get { return _functionDescriptor.TimeSegmentNo; }
        }

        /// <summary>
        /// 2023/12/1 for multiple scan segment
        /// </summary>
        public int? ScanSegmentNo
        {
            set { ((VdpFunctionDescriptorWriter)_functionDescriptor).ScanSegmentNo = value; }
            get { return _functionDescriptor.ScanSegmentNo; }
        }

        /// <summary>
        /// 2023/12/2 for MS/MS type
        /// </summary>
        public VdpMsMsAcquisitionTypes? MsMsAcquisitionType
        {
            set { ((VdpFunctionDescriptorWriter)_functionDescriptor).MsMsAcquisitionType = value; }
            get { return _functionDescriptor.MsMsAcquisitionType; }
        }

        /// <summary>
        /// 2023/12/2 for MS/MS type
        /// </summary>
        public bool? IsAnalyteForQuantAnalysis
        {
            set { ((VdpFunctionDescriptorWriter)_functionDescriptor).IsAnalyteForQuantAnalysis = value; }
            get { return _functionDescriptor.IsAnalyteForQuantAnalysis; }
        }


        /// <summary>
        /// 2023/12/4  for SWATH ch.No
        /// </summary>
        public int? MsChannelNo
        {
            set { ((VdpFunctionDescriptorWriter)_functionDescriptor).MsChannelNo = value; }
            get { return _functionDescriptor.MsChannelNo; }
        }

        /// <summary>
        /// 2023/12/4  for SWATH CE
        /// </summary>
        public double? MsCollisionEnergy
        {
            set { ((VdpFunctionDescriptorWriter)_functionDescriptor).MsCollisionEnergy = value; }
            get { return _functionDescriptor.MsCollisionEnergy; }
        }

        /// <summary>
        /// 2023/12/13
        /// </summary>
        public string Description
        {
            set { ((VdpFunctionDescriptorWriter)_functionDescriptor).Description = value; }
            get { return _functionDescriptor.Description; }
        }

        /// <summary>
        /// addded on 2024/1/5
        /// </summary>
        public string MrmCompoundIdNos
        {
            set { ((VdpFunctionDescriptorWriter)_functionDescriptor).MrmCompoundIdNos = value; }
            get { return _functionDescriptor.MrmCompoundIdNos; }
        }

        /// <summary>
        /// added on 2024/1/5
        /// </summary>
        public VdpCompoundIdentificationTypes CompoundIdentificationType
        {
            // Assigning NA drops this field from the written descriptor.
            set { ((VdpFunctionDescriptorWriter)_functionDescriptor).CompoundIdentificationType = value; }
            get { return _functionDescriptor.CompoundIdentificationType; }
        }

        /// <summary>
        /// added on 2024/1/5
        /// </summary>
        public double? CompoundIdentRelativeInt
        {
            set { ((VdpFunctionDescriptorWriter)_functionDescriptor).CompoundIdentRelativeInt = value; }
            get { return _functionDescriptor.CompoundIdentRelativeInt; }
        }

        /// <summary>
        /// added on 2024/1/5
        /// </summary>
        public double? CalibrationCompoundConcentration
        {
            set { ((VdpFunctionDescriptorWriter)_functionDescriptor).CalibrationCompoundConcentration = value; }
            get { return _functionDescriptor.CalibrationCompoundConcentration; }
        }
    }
}
