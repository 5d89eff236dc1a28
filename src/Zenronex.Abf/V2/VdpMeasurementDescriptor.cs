/*
 * Describes a measurement (sample, instrument, operators, dates and custom fields) and reads that
 * description from a VersatileDataPack stream. In the stream, the descriptor is a begin symbol,
 * the measurement number, the original file name, then any number of pairs of a TinyUInt property
 * index and a value, then an end symbol. The reader feeds each pair to SetProperty, which stores
 * the value in the field that the index names. Derived properties pick the first present of
 * several dates or operators, turn ticks into local time and split the custom-field text into a
 * dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenronex.Abf.V2
{
    /// <summary>
    /// The index that precedes each optional property of a measurement descriptor in the file.
    /// </summary>
    public enum VdpMeasurementDescriptorPropertyIndex : uint
    {
        /// <summary>
        /// Values count up from OriginalFilePath = 1 to MeasurementDateTimeUtcTicks = 30 and are
        /// the numbers stored in files, so members must not be reordered or inserted, only
        /// appended.
        /// </summary>
        OriginalFilePath = 1, InstrumentName, InstrumentMaker, InstrumentType,
        MeasurementOperator, MeasurementCreatedOperator, MeasurementModifiedOperator,
        MeasurementDate, MeasurementCreatedDate, MeasurementModifiedDate,
        SampleId, SampleName, VialPosition, TrayName, PlatePosition, PlateCode, RackPosition, RackCode,
        AcquisitionMethod, ProcessMethod, DilutionFactor, InjectionVolume, SampleComment, SampleType,
        BatchName, InstrumentIdentifier, SoftwareVersion, BarCode, CustomFields, MeasurementDateTimeUtcTicks
    }

    /// <summary>
    /// The descriptive values of a measurement (sample, instrument, dates, ...).
    /// </summary>
    public abstract class VdpMeasurementDescriptor : IVdxEntryDescriptor, IVdxValue
    {
        /// <summary>
        /// The measurement number and the original file name have no property index: the reader
        /// reads them at fixed places before the indexed pairs.
        /// </summary>
        protected int _measurementNumber;
        /// <summary>
        /// All of these are text, including values such as DilutionFactor and InjectionVolume;
        /// ParseAsDouble turns such text into a number.
        /// </summary>
        protected string _originalFileName, _originalFilePath, _instrumentName, _instrumentMaker, _instrumentType,
            _measurementOperator, _measurementCreatedOperator, _measurementModifiedOperator,
            _measurementDate, _measurementCreatedDate, _measurementModifiedDate,
            _sampleId, _sampleName, _vialPosition, _trayName, _platePosition, _plateCode, _rackPosition, _rackCode,
            _acquisitionMethod, _processMethod, _dilutionFactor, _injectionVolume, _sampleComment, _sampleType,
            _batchName, _instrumentIdentifier, _softwareVersion, _barCode, _customFields;
        /// <summary>
        /// Zero stands for no timestamp, making MeasurementDateTimeUtcTicks and
        /// MeasurementDateTimeLocal give null, so a stored value of 0 cannot be told apart from an
        /// absent one.
        /// </summary>
        protected long _measurementDateTimeUtcTicks;

        protected VdpMeasurementDescriptor() { }

        public uint IdNumber => (uint)_measurementNumber;
        public int MeasurementNumber => _measurementNumber;
        public string OriginalFileName => _originalFileName;
        public string OriginalFilePath => _originalFilePath;
        public string InstrumentName => _instrumentName;
        public string InstrumentMaker => _instrumentMaker;
        public string InstrumentType => _instrumentType;
        public string MeasurementOperator => _measurementOperator;
        public string MeasurementCreatedOperator => _measurementCreatedOperator;
        public string MeasurementModifiedOperator => _measurementModifiedOperator;
        public string MeasurementDate => _measurementDate;
        public string MeasurementCreatedDate => _measurementCreatedDate;
        public string MeasurementModifiedDate => _measurementModifiedDate;
        public string SampleId => _sampleId;
        public string SampleName => _sampleName;
        public string VialPosition => _vialPosition;
        public string TrayName => _trayName;
        public string PlatePosition => _platePosition;
        public string PlateCode => _plateCode;
        public string RackPosition => _rackPosition;
        public string RackCode => _rackCode;
        public string AcquisitionMethod => _acquisitionMethod;
        public string ProcessMethod => _processMethod;
        public string DilutionFactor => _dilutionFactor;
        public string InjectionVolume => _injectionVolume;
        public string SampleComment => _sampleComment;
        public string SampleType => _sampleType;
        public string BatchName => _batchName;
        public string InstrumentIdentifier => _instrumentIdentifier;
        public string SoftwareVersion => _softwareVersion;
        public string BarCode => _barCode;
        public string CustomFields => _customFields;
        public long? MeasurementDateTimeUtcTicks => _measurementDateTimeUtcTicks != 0 ? _measurementDateTimeUtcTicks : (long?)null;

        /// <summary>The measurement date, else the created date, else the modified date.</summary>
        public string MeasurementAnyDate => _measurementDate ?? _measurementCreatedDate ?? _measurementModifiedDate;

        /// <summary>The measurement operator, else the creating operator, else the modifying one.</summary>
        public string MeasurementAnyOperator => _measurementOperator ?? _measurementCreatedOperator ?? _measurementModifiedOperator;

        /// <summary>
        /// The ticks are taken as UTC and converted to the time zone of the machine running the
        /// code, so the same file can show different local times on different machines.
        /// </summary>
        public DateTime? MeasurementDateTimeLocal => MeasurementDateTimeUtcTicks is long ticks ? new DateTime(ticks, DateTimeKind.Utc).ToLocalTime() : (DateTime?)null;

        /// <summary>
        /// The custom fields: pairs separated by char 30, key and value by char 12336 (see the
        /// setter of VdpMeasurementDescriptorWriter).
        /// </summary>
        public virtual IDictionary<string, string> CustomFieldsDict
        {
            get
            {
                // A new dictionary is built on each get, so changes made to it never reach
                // _customFields.
                var dict = new Dictionary<string, string>();
                if (string.IsNullOrEmpty(_customFields)) return dict;
                // Each pair is split at its first key/value separator only, so a value may itself
                // contain that separator. A pair without one becomes a key with a null value, and
                // a later pair with the same key overwrites an earlier one. For example, writing
                // the separators as [30] and [12336], "a[12336]1[30]b" gives a = "1" and b = null.
                foreach (var pair in _customFields.Split((char)30))
                {
                    int i = pair.IndexOf((char)12336);
                    if (i < 0) dict[pair] = null; else dict[pair.Substring(0, i)] = pair.Substring(i + 1);
                }
                return dict;
            }
            // The property is virtual, so a subclass can replace this throwing setter.
            set => throw new NotSupportedException("The descriptor is read-only.");
        }

        /// <summary>
        /// Parsed with the invariant culture and Float style, so "2.5" gives 2.5 on every machine,
        /// while "2,5", null or empty text give null.
        /// </summary>
        public double? ParseAsDouble(string value) => double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : (double?)null;

        /// <summary>
        /// Copies every field, including the number, file name and ticks; a new field must be added
        /// here as well, or copies lose it.
        /// </summary>
        protected void CopyAllValuesFrom(VdpMeasurementDescriptor c)
        {
            _measurementNumber = c._measurementNumber; _originalFileName = c._originalFileName; _originalFilePath = c._originalFilePath;
            _instrumentName = c._instrumentName; _instrumentMaker = c._instrumentMaker; _instrumentType = c._instrumentType;
            _measurementOperator = c._measurementOperator; _measurementCreatedOperator = c._measurementCreatedOperator; _measurementModifiedOperator = c._measurementModifiedOperator;
            _measurementDate = c._measurementDate; _measurementCreatedDate = c._measurementCreatedDate; _measurementModifiedDate = c._measurementModifiedDate;
            _sampleId = c._sampleId; _sampleName = c._sampleName; _vialPosition = c._vialPosition; _trayName = c._trayName;
            _platePosition = c._platePosition; _plateCode = c._plateCode; _rackPosition = c._rackPosition; _rackCode = c._rackCode;
            _acquisitionMethod = c._acquisitionMethod; _processMethod = c._processMethod; _dilutionFactor = c._dilutionFactor;
            _injectionVolume = c._injectionVolume; _sampleComment = c._sampleComment; _sampleType = c._sampleType; _batchName = c._batchName;
            _instrumentIdentifier = c._instrumentIdentifier; _softwareVersion = c._softwareVersion; _barCode = c._barCode;
            _customFields = c._customFields; _measurementDateTimeUtcTicks = c._measurementDateTimeUtcTicks;
        }

        /// <summary>Sets the property that an index in the file names.</summary>
        protected void SetProperty(VdpMeasurementDescriptorPropertyIndex index, object value)
        {
            // Any value that is not a string becomes null for the text properties instead of
            // throwing; only the ticks case uses the value itself.
            var s = value as string;
            switch (index)
            {
                case VdpMeasurementDescriptorPropertyIndex.OriginalFilePath: _originalFilePath = s; break;
                case VdpMeasurementDescriptorPropertyIndex.InstrumentName: _instrumentName = s; break;
                case VdpMeasurementDescriptorPropertyIndex.InstrumentMaker: _instrumentMaker = s; break;
                case VdpMeasurementDescriptorPropertyIndex.InstrumentType: _instrumentType = s; break;
                case VdpMeasurementDescriptorPropertyIndex.MeasurementOperator: _measurementOperator = s; break;
                case VdpMeasurementDescriptorPropertyIndex.MeasurementCreatedOperator: _measurementCreatedOperator = s; break;
                case VdpMeasurementDescriptorPropertyIndex.MeasurementModifiedOperator: _measurementModifiedOperator = s; break;
                case VdpMeasurementDescriptorPropertyIndex.MeasurementDate: _measurementDate = s; break;
                case VdpMeasurementDescriptorPropertyIndex.MeasurementCreatedDate: _measurementCreatedDate = s; break;
                case VdpMeasurementDescriptorPropertyIndex.MeasurementModifiedDate: _measurementModifiedDate = s; break;
                case VdpMeasurementDescriptorPropertyIndex.SampleId: _sampleId = s; break;
                case VdpMeasurementDescriptorPropertyIndex.SampleName: _sampleName = s; break;
                case VdpMeasurementDescriptorPropertyIndex.VialPosition: _vialPosition = s; break;
                case VdpMeasurementDescriptorPropertyIndex.TrayName: _trayName = s; break;
                case VdpMeasurementDescriptorPropertyIndex.PlatePosition: _platePosition = s; break;
                case VdpMeasurementDescriptorPropertyIndex.PlateCode: _plateCode = s; break;
                case VdpMeasurementDescriptorPropertyIndex.RackPosition: _rackPosition = s; break;
                case VdpMeasurementDescriptorPropertyIndex.RackCode: _rackCode = s; break;
                case VdpMeasurementDescriptorPropertyIndex.AcquisitionMethod: _acquisitionMethod = s; break;
                case VdpMeasurementDescriptorPropertyIndex.ProcessMethod: _processMethod = s; break;
                case VdpMeasurementDescriptorPropertyIndex.DilutionFactor: _dilutionFactor = s; break;
                case VdpMeasurementDescriptorPropertyIndex.InjectionVolume: _injectionVolume = s; break;
                case VdpMeasurementDescriptorPropertyIndex.SampleComment: _sampleComment = s; break;
                case VdpMeasurementDescriptorPropertyIndex.SampleType: _sampleType = s; break;
                case VdpMeasurementDescriptorPropertyIndex.BatchName: _batchName = s; break;
                case VdpMeasurementDescriptorPropertyIndex.InstrumentIdentifier: _instrumentIdentifier = s; break;
                case VdpMeasurementDescriptorPropertyIndex.SoftwareVersion: _softwareVersion = s; break;
                case VdpMeasurementDescriptorPropertyIndex.BarCode: _barCode = s; break;
                case VdpMeasurementDescriptorPropertyIndex.CustomFields: _customFields = s; break;
                // Unboxing to long needs a boxed long: a boxed int or any other type throws
                // InvalidCastException, and null throws NullReferenceException.
                case VdpMeasurementDescriptorPropertyIndex.MeasurementDateTimeUtcTicks: _measurementDateTimeUtcTicks = (long)value; break;
                // An index outside the 30 known values stops the read, so a file holding a
                // property this enum does not list cannot be read.
                default: throw new VersatileDataPackDataException("Unknown measurement property index " + index);
            }
        }
    }

    /// <summary>
    /// Reads a measurement descriptor as VdpMeasurementDescriptorWriter.WriteDescription writes it.
    /// </summary>
    /// <remarks>
    /// It is a VdpMeasurementDescriptorWriter, so that a measurement index that was read can be
    /// written again (VersatileDataIndexWriter writes its entries through that type).
    /// </remarks>
    public class VdpMeasurementDescriptorReader : VdpMeasurementDescriptorWriter
    {
        protected VersatileDataFileReader fileReader;
        protected VersatileDataPack versatileDataPackReader;

        /// <summary>
        /// The writer part is built with 0 and null, and ReadMeasurementDescriptor then fills the
        /// fields from the stream. A pack reader from the caller is used as given; otherwise, a new
        /// one is made over fileReader.
        /// </summary>
        public VdpMeasurementDescriptorReader(VersatileDataFileReader fileReader, VersatileDataPack versatileDataPackReader = null)
            : base(0, null)
        {
            this.fileReader = fileReader;
            this.versatileDataPackReader = versatileDataPackReader ?? new VersatileDataPack(fileReader);
        }

        public void ReadMeasurementDescriptor(bool hasAlreadyReadBeginOfDescriptor = false)
        {
            object value;
            // Pass true when the caller has already consumed the BeginOfMeasurementDescriptor
            // symbol; otherwise it must be the next item. The && stops before the cast when the
            // item is not a special symbol.
            if (!hasAlreadyReadBeginOfDescriptor)
                expect(versatileDataPackReader.UnpackData(out value) == typeof(VersatileDataPack.SpecialSymbols)
                    && (VersatileDataPack.SpecialSymbols)value == VersatileDataPack.SpecialSymbols.BeginOfMeasurementDescriptor);
            // The number must come as an int and the file name as a string, in this order.
            expect(versatileDataPackReader.UnpackData(out value) == typeof(int));
            _measurementNumber = (int)value;
            expect(versatileDataPackReader.UnpackData(out value) == typeof(string));
            _originalFileName = (string)value;
            // Each pass reads one item: the end symbol returns; otherwise the item must be a
            // TinyUInt index followed by one value. For example, an index of 12 then the string
            // "S1" sets SampleName to "S1".
            while (true)
            {
                var type = versatileDataPackReader.UnpackData(out value);
                if (type == typeof(VersatileDataPack.SpecialSymbols)
                    && (VersatileDataPack.SpecialSymbols)value == VersatileDataPack.SpecialSymbols.EndOfMeasurementDescriptor)
                    return;
                // Any other item here, including a special symbol other than the end one, throws.
                expect(type == typeof(TinyUInt));
                var index = (VdpMeasurementDescriptorPropertyIndex)(uint)(TinyUInt)value;
                // The type that UnpackData reports is not checked here; SetProperty decides what
                // the value becomes.
                versatileDataPackReader.UnpackData(out value);
                SetProperty(index, value);
            }
        }

        /// <summary>
        /// Every failed check throws the same message, so the message does not tell which item was
        /// wrong.
        /// </summary>
        private static void expect(bool condition)
        {
            if (!condition) throw new VersatileDataPackDataException("Invalid measurement descriptor.");
        }
    }
}
