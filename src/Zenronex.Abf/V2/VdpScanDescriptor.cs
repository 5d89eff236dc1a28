/*
 * Holds the metadata of one scan in a VDP file and moves it between memory and the packed item
 * stream. The abstract base keeps all the fields and exposes them read-only. Three subclasses fill
 * those fields in different ways: one from optional constructor arguments for searching, one by
 * parsing items from a VersatileDataPack with a state machine, and one through settable properties
 * before serializing with PackData. The writer's item order (begin symbol, serial number, original
 * number, retention time, tagged optional fields, optional total-ion block, end symbol) is what
 * the reader's state machine accepts, so the two must change together. Retention time is held in
 * minutes only.
 */
using System;

namespace Zenronex.Abf.V2
{
    /// <summary>
    ///   Represents a scan descriptor in a Versatile Data Pack (VDP) file.
    /// </summary>
    public abstract class VdpScanDescriptor : IVdxEntryDescriptor, IVdxValue
    {
        /// <summary>
        /// Left at 0 by the search subclass when no number is given, and by the reader until the
        /// first item after the begin symbol has been parsed.
        /// </summary>
        protected uint _scanSerialNumber;
        /// <summary>
        /// Vendor scan number. It is written and read as the second untagged item of a descriptor,
        /// right after the serial number.
        /// </summary>
        protected uint _scanOriginalNumber;
        /// <summary>
        /// RTinSeconds derives seconds from this value, and the writer constructor converts seconds
        /// to minutes before storing it here.
        /// </summary>
        protected float _retentionTimeInMinutes;

        /// <summary>
        /// The optional fields from here on stay null when absent. The writer emits a tagged item
        /// only for a non-null value, and the reader sets a field only when its tag appears.
        /// </summary>
        protected VdpPolarity? _polarity;
        protected VdpMsLevel? _msLevel;
        protected float? _precursorMz;

        /// <summary>
        /// Guards the four values that follow. Their public getters throw
        /// VersatileDataPackDataException while this is false, so the zeros left in those fields
        /// are never returned.
        /// </summary>
        protected bool _hasTotalIonBasePeak;
        protected float _totalIonCurrent;
        protected float _basePeakIntensity;
        protected float _basePeakMz;
        protected float _minimumIntensity;

        /// <summary>
        /// Values for MS/MS scans only; in the packed stream they are carried under tags 4 to 8.
        /// </summary>
        protected VdpMsMsAcquisitionTypes? _msmsAcquisitionType;
        protected float? _precursorMzRangeLo;
        protected float? _precursorMzRangeHi;
        protected float? _collisionEnergy;
        protected uint? _parentScanNumber;

        /// <summary>
        /// Stored as float even though DefinedSpectrumMzRange exposes ValueRange&lt;double&gt;. A
        /// range counts as present only when both ends are set.
        /// </summary>
        protected float? _definedSpectrumMzRangeLo;
        protected float? _definedSpectrumMzRangeHi;

        /// <summary>
        ///   ScanSerial Number of the current scan.
        ///   It must be a positive integer and must be unique within the VDP file.
        /// </summary>
        public uint ScanSerialNumber => _scanSerialNumber;

        /// <summary>
        ///   ScanSerial Number of the current scan.
        ///   It must be a positive integer and must be unique within the VDP file.
        /// </summary>
        public uint IdNumber => _scanSerialNumber;

        /// <summary>
        ///   Original scan number (from vendor raw data file) associated with the scan.
        /// </summary>
        public uint ScanOriginalNumber => _scanOriginalNumber;

        /// <summary>
        ///   Retention Time (in floating point second) of the current scan.
        /// </summary>
        public float RTinSeconds => (float)(_retentionTimeInMinutes * 60.0);

        /// <summary>
        ///   Retention Time (in floating point minute) of the current scan.
        /// </summary>
        public float RTinMinutes => _retentionTimeInMinutes;

        /// <summary>
        ///   Polarity of the current scan.
        /// </summary>
        public VdpPolarity? Polarity => _polarity;

        /// <summary>
        ///   MS level of the current scan.
        /// </summary>
        public VdpMsLevel? MsLevel => _msLevel;

        /// <summary>
        ///   Precursor m/z value (only applicable to an MS/MS scan).
        /// </summary>
        public float? PrecursorMz => _precursorMz;

        /// <summary>
        ///   Whether total ion current and base peak are recorded or not.
        /// </summary>
        public bool HasTotalIonBasePeak => _hasTotalIonBasePeak;

        /// <summary>
        /// Get total ion current float value.
        /// </summary>
        public float TotalIonCurrent => _hasTotalIonBasePeak ? _totalIonCurrent : throw new VersatileDataPackDataException("No total ion current");

        /// <summary>
        /// Get base peak intensity float value.
        /// </summary>
        public float BasePeakIntensity => _hasTotalIonBasePeak ? _basePeakIntensity : throw new VersatileDataPackDataException("No base peak intensity");

        /// <summary>
        /// Get base peak m/z float value.
        /// </summary>
        public float BasePeakMz => _hasTotalIonBasePeak ? _basePeakMz : throw new VersatileDataPackDataException("No base peak m/z");

        /// <summary>
        /// The smallest intensity recorded with the total-ion block. Like the three getters above,
        /// it throws instead of returning a value when no block was set or read.
        /// </summary>
        public float MinimumIntensity => _hasTotalIonBasePeak ? _minimumIntensity : throw new VersatileDataPackDataException("No minimum intensity");

        /// <summary>
        ///   MS/MS acquisition type (only applicable to an MS/MS scan).
        /// </summary>
        public VdpMsMsAcquisitionTypes? MsMsAcquisitionType => _msmsAcquisitionType;

        /// <summary>
        ///   Lower acquisition m/z value (only applicable to an MS/MS scan).
        /// </summary>
        public float? PrecursorMzRangeLo => _precursorMzRangeLo;

        /// <summary>
        ///   Upper acquisition m/z value (only applicable to an MS/MS scan).
        /// </summary>
        public float? PrecursorMzRangeHi => _precursorMzRangeHi;

        /// <summary>
        ///   Collision energy (only applicable to an MS/MS scan).
        /// </summary>
        public float? CollisionEnergy => _collisionEnergy;

        /// <summary>
        ///   Parent scan number (only applicable to an MS/MS scan when the precursor is well-isolated).
        /// </summary>
        public uint? ParentScanNumber => _parentScanNumber;

        /// <summary>
        ///   Defined target mass range (one range per spectrum).
        /// </summary>
        public ValueRange<double> DefinedSpectrumMzRange
        {
            get
            {
                // Returns null, not an empty range, when either end is missing, for example when
                // only the lower end's tag was read. Otherwise a new ValueRange is built on each
                // call from the two float ends widened to double.
                if (!HasDefinedSpectrumMzRange)
                {
                    return null;
                }

                return new ValueRange<double>(_definedSpectrumMzRangeLo.Value, _definedSpectrumMzRangeHi.Value);
            }
        }

        /// <summary>
        ///   Whether the target m/z range is recorded.
        /// </summary>
        public bool HasDefinedSpectrumMzRange =>
            _definedSpectrumMzRangeLo.HasValue && _definedSpectrumMzRangeHi.HasValue;
    }

    /// <summary>
    ///   Represents a scan descriptor that has been constructed for searching against VDX data (i.e. there is no corresponding VdpScanDescriptor part in the VDP file yet).
    /// </summary>
    public class VdpScanDescriptorForSearch : VdpScanDescriptor
    {
        /// <summary>
        /// Any argument left null keeps the field's default: 0 for the serial number, original
        /// number and retention time, and null for the optional fields. A search descriptor
        /// therefore carries only the criteria supplied.
        /// </summary>
        public VdpScanDescriptorForSearch(
            uint? scanSerialNumber = null,
            uint? scanOriginalNumber = null,
            float? retentionTimeInMinutes = null,
            VdpPolarity? polarity = null,
            VdpMsLevel? msLevel = null,
            float? precursorMz = null,
            VdpMsMsAcquisitionTypes? msmsAcquisitionType = null,
            float? precursorMzRangeLo = null,
            float? precursorMzRangeHi = null,
            float? collisionEnergy = null,
            uint? parentScanNumber = null,
            ValueRange<double> definedSpectrumMzRange = null
        )
        {
            if (scanSerialNumber.HasValue)
            {
                _scanSerialNumber = scanSerialNumber.Value;
            }

            if (scanOriginalNumber.HasValue)
            {
                _scanOriginalNumber = scanOriginalNumber.Value;
            }

            if (retentionTimeInMinutes.HasValue)
            {
                _retentionTimeInMinutes = retentionTimeInMinutes.Value;
            }

            if (polarity.HasValue)
            {
                _polarity = polarity;
            }

            if (msLevel.HasValue)
            {
                _msLevel = msLevel;
            }

            if (precursorMz.HasValue)
            {
                _precursorMz = precursorMz;
            }

            if (msmsAcquisitionType.HasValue)
            {
                _msmsAcquisitionType = msmsAcquisitionType;
            }

            if (precursorMzRangeLo.HasValue)
            {
                _precursorMzRangeLo = precursorMzRangeLo;
            }

            if (precursorMzRangeHi.HasValue)
            {
                _precursorMzRangeHi = precursorMzRangeHi;
            }

            if (collisionEnergy.HasValue)
            {
                _collisionEnergy = collisionEnergy;
            }

            if (parentScanNumber.HasValue)
            {
                _parentScanNumber = parentScanNumber;
            }

            // The range keeps only float precision. For example, a lower end of 400.123456789
            // comes back as about 400.12344 through DefinedSpectrumMzRange.
            if (definedSpectrumMzRange != null)
            {
                _definedSpectrumMzRangeLo = (float)definedSpectrumMzRange.Lo;
                _definedSpectrumMzRangeHi = (float)definedSpectrumMzRange.Hi;
            }
        }
    }

    /// <summary>
    ///   Represents a scan descriptor loaded from a Versatile Data Pack (VDP) file.
    /// </summary>
    public class VdpScanDescriptorReader : VdpScanDescriptor
    {
        /// <summary>
        ///   VersatileDataFileReader instance (representing the VDP file) that holds the current scan descriptor.
        /// </summary>
        protected VersatileDataFileReader fileReader;

        /// <summary>
        /// When the caller supplies this pack (VdpScanReader passes its own), descriptor and
        /// spectrum parsing draw items from the same VersatileDataPack.
        /// </summary>
        protected VersatileDataPack versatileDataPackReader;

        /// <summary>
        ///   Constructor.
        /// </summary>
        public VdpScanDescriptorReader(
            VersatileDataFileReader fileReader,
            VersatileDataPack versatileDataPackReader = null
        )
        {
            this.fileReader = fileReader;

            // With no pack supplied, a new VersatileDataPack is built over the file reader. The
            // parameter is reassigned here before being stored in the field.
            if (versatileDataPackReader == null)
            {
                versatileDataPackReader = new VersatileDataPack(this.fileReader);
            }

            this.versatileDataPackReader = versatileDataPackReader;
        }

        /// <summary>
        /// Parses one descriptor with a state machine over unpacked items. States 0, 1, 3 and 4
        /// require, in that order, the begin symbol, the serial number (uint), the original number
        /// (uint) and the retention time (float). The states grouped in the dispatch case accept a
        /// field tag, the total-ion block symbol or the end symbol. Each state reached from a tag
        /// expects exactly one typed value and then moves on to a dispatch state. Tags may come in
        /// any order, and a repeated tag overwrites the earlier value.
        /// </summary>
        public void ReadScanDescriptor(bool hasAlreadyReadBeginOfDescriptor = false)
        {
            // Passing true starts at state 1, so the first item read must already be the serial
            // number and the begin symbol is not checked.
            var state = hasAlreadyReadBeginOfDescriptor ? 1 : 0;
            VersatileDataPack.SpecialSymbols spSym;
            bool isSpecialSym = false;
            Type dataType;
            object dataValue;

            // All fields are reset first, so reading into a reused instance never keeps values
            // from the previous descriptor.
            _scanSerialNumber = _scanOriginalNumber = 0;
            _retentionTimeInMinutes = 0;

            _polarity = null;
            _msLevel = null;
            _precursorMz = null;

            _hasTotalIonBasePeak = false;
            _totalIonCurrent = _basePeakIntensity = _basePeakMz = _minimumIntensity = 0;

            _msmsAcquisitionType = null;
            _precursorMzRangeLo = _precursorMzRangeHi = _collisionEnergy = null;
            _parentScanNumber = null;
            _definedSpectrumMzRangeLo = _definedSpectrumMzRangeHi = null;


            // If UnpackData returns null before EndOfScanDescriptor, the loop ends and the method
            // returns normally with only the fields read so far.
            while ((dataType = versatileDataPackReader.UnpackData(out dataValue)) != null)
            {
                // the presence of VersatileDataPack.SpecialSymbols type indicates that it is a control symbol in the VDP file.
                if (dataType == typeof(VersatileDataPack.SpecialSymbols))
                {
                    isSpecialSym = true;
                    spSym = (VersatileDataPack.SpecialSymbols)dataValue;
                }
                else
                {
                    isSpecialSym = false;
                    spSym = VersatileDataPack.SpecialSymbols.None;
                }

                // The state numbers are not consecutive. State 2 is set only on the end symbol,
                // and a tag leads to a value state that then hands back to dispatch; for example,
                // tag 1 leads to state 6, and the polarity value then moves to state 7.
                switch (state)
                {
                    case 0:
                        if (!isSpecialSym || spSym != VersatileDataPack.SpecialSymbols.BeginOfScanDescriptor)
                        {
                            throw new VersatileDataPackDataException("Abnormal formata: VDP scan descriptor must start with the BeginOfScanDescriptor symbol!");
                        }

                        state = 1;
                        break;
                    case 1:
                        // This check matches the writer, which packs ScanSerialNumber as uint; an
                        // item of any other type is rejected.
                        if (dataType != typeof(uint))
                        {
                            throw new VersatileDataPackDataException("Abnormal format: the first data in a VDP scan descriptor must be serial scan number!");
                        }

                        _scanSerialNumber = (uint)dataValue;
                        state = 3;
                        break;
                    case 3:
                        if (dataType != typeof(uint))
                        {
                            throw new VersatileDataPackDataException("Abnormal format: the second data in a VDP scan descriptor must be original scan number!");
                        }

                        _scanOriginalNumber = (uint)dataValue;
                        state = 4;
                        break;
                    case 4:
                        // The value is read as minutes, because the writer packs RTinMinutes at
                        // this position.
                        if (dataType != typeof(float))
                        {
                            throw new VersatileDataPackDataException("Abnormal format: the third data in a VDP scan descriptor must be retention time!");
                        }

                        _retentionTimeInMinutes = (float)dataValue;
                        state = 5;
                        break;
                    // A TinyUInt selects the field whose value comes next, the block symbol opens
                    // four floats, and the end symbol finishes the descriptor. Tags 9 and 10 carry
                    // the low and high ends of the defined m/z range; for example, the items 9,
                    // 100.0, 10, 1500.0 set the range 100 to 1500.
                    case 5:
                    case 7:
                    case 9:
                    case 11:
                    case 16:
                    case 18:
                    case 20:
                    case 22:
                    case 24:
                    case 26:
                    case 28:
                    case 30:

                        // analyze individual fields in a scan descriptor
                        if (dataType == typeof(TinyUInt))
                        {
                            // Tag 0 and any tag above 10 are rejected, so an unknown field id
                            // fails the whole descriptor.
                            switch ((uint)(TinyUInt)dataValue)
                            {
                                case 1:
                                    state = 6;
                                    break;
                                case 2:
                                    state = 8;
                                    break;
                                case 3:
                                    state = 10;
                                    break;
                                case 4:
                                    state = 17;
                                    break;
                                case 5:
                                    state = 19;
                                    break;
                                case 6:
                                    state = 21;
                                    break;
                                case 7:
                                    state = 23;
                                    break;
                                case 8:
                                    state = 25;
                                    break;
                                case 9:
                                    state = 27;
                                    break;
                                case 10:
                                    state = 29;
                                    break;
                                default:
                                    throw new VersatileDataPackDataException("Abnormal format: undefined property in the scan descriptor!");
                            }
                        }
                        else if (isSpecialSym && spSym == VersatileDataPack.SpecialSymbols.BlockDescriptorForTotalAndBasePeak)
                        {
                            state = 12;
                            _hasTotalIonBasePeak = true;
                        }
                        else if (isSpecialSym && spSym == VersatileDataPack.SpecialSymbols.EndOfScanDescriptor)
                        {
                            // Returning here is the only way the method consumes the end symbol;
                            // no item after it is read.
                            state = 2;
                            return;
                        }
                        else
                        {
                            // A bare value without a preceding tag, or any other special symbol,
                            // ends up here.
                            throw new VersatileDataPackDataException("Abnormal format: each individual field in the scan descriptor must be a tagged item!");
                        }

                        break;
                    case 6:
                        if (dataType != typeof(TinyUInt))
                        {
                            throw new VersatileDataPackDataException("Abnormal format: polarity must be a tagged item!");
                        }

                        // The TinyUInt is converted to uint and then to byte. In the default
                        // unchecked context, a value above 255 keeps only its low 8 bits before
                        // the enum cast (257 becomes 1), and a value with no enum member is stored
                        // as it is.
                        _polarity = (VdpPolarity)(byte)(uint)(TinyUInt)dataValue;
                        state = 7;
                        break;
                    case 8:
                        if (dataType != typeof(TinyUInt))
                        {
                            throw new VersatileDataPackDataException("Abnormal format: MS level must be a tagged item!");
                        }

                        _msLevel = (VdpMsLevel)(byte)(uint)(TinyUInt)dataValue;
                        state = 9;
                        break;
                    case 10:
                        if (dataType != typeof(float))
                        {
                            throw new VersatileDataPackDataException("Abnormal format: precursor m/z must be a tagged item!");
                        }

                        _precursorMz = (float)dataValue;
                        state = 11;
                        break;
                    // States 12 to 15 read total ion current, base peak intensity, base peak m/z
                    // and minimum intensity in that fixed order, matching WriteDescription. State
                    // 16 then returns to dispatch, so tags may still follow the block.
                    case 12:
                        if (dataType != typeof(float))
                        {
                            throw new VersatileDataPackDataException("Abnormal format: total ion current must be a floating point number!");
                        }

                        _totalIonCurrent = (float)dataValue;
                        state = 13;
                        break;
                    case 13:
                        if (dataType != typeof(float))
                        {
                            throw new VersatileDataPackDataException("Abnormal format: base peak intensity must be a floating point number!");
                        }

                        _basePeakIntensity = (float)dataValue;
                        state = 14;
                        break;
                    case 14:
                        if (dataType != typeof(float))
                        {
                            throw new VersatileDataPackDataException("Abnormal format: base peak m/z must be a floating point number!");
                        }

                        _basePeakMz = (float)dataValue;
                        state = 15;
                        break;
                    case 15:
                        if (dataType != typeof(float))
                        {
                            throw new VersatileDataPackDataException("Abnormal format: minimum intensity must be a floating point number!");
                        }

                        _minimumIntensity = (float)dataValue;
                        state = 16;
                        break;
                    case 17:
                        if (dataType != typeof(TinyUInt))
                        {
                            throw new VersatileDataPackDataException("Abnormal format: acquisition type must be a tagged item!");
                        }

                        _msmsAcquisitionType = (VdpMsMsAcquisitionTypes)(byte)(uint)(TinyUInt)dataValue;
                        state = 18;
                        break;
                    case 19:
                        if (dataType != typeof(float))
                        {
                            throw new VersatileDataPackDataException("Abnormal format: lower acquisition m/z value must be a tagged item");
                        }

                        _precursorMzRangeLo = (float)dataValue;
                        state = 20;
                        break;
                    case 21:
                        if (dataType != typeof(float))
                        {
                            throw new VersatileDataPackDataException("Abnormal format: upper acquisition m/z value must be a tagged item!");
                        }

                        _precursorMzRangeHi = (float)dataValue;
                        state = 22;
                        break;
                    case 23:
                        if (dataType != typeof(float))
                        {
                            throw new VersatileDataPackDataException("Abnormal format: collision energy must be a tagged item!");
                        }

                        _collisionEnergy = (float)dataValue;
                        state = 24;
                        break;
                    // The parent scan number is packed as uint, so it is the only tagged field
                    // checked against typeof(uint).
                    case 25:
                        if (dataType != typeof(uint))
                        {
                            throw new VersatileDataPackDataException("Abnormal format: parent scan number must be present and must be a tagged item!");
                        }

                        _parentScanNumber = (uint)dataValue;
                        state = 26;
                        break;
                    case 27:
                        if (dataType != typeof(float))
                        {
                            throw new VersatileDataPackDataException("Abnormal format: first data in the defined spectrum m/z range must be present and must be a tagged float number");
                        }

                        // Each end is stored on its own. If only one end's tag appears,
                        // HasDefinedSpectrumMzRange stays false and the range reads as null.
                        _definedSpectrumMzRangeLo = (float)dataValue;
                        state = 28;
                        break;

                    case 29:
                        if (dataType != typeof(float))
                        {
                            throw new VersatileDataPackDataException("Abnormal format: second data in the defined spectrum m/z range must be present and must be a tagged float number");
                        }

                        _definedSpectrumMzRangeHi = (float)dataValue;
                        state = 30;
                        break;
                }
            }
        }
    }

    /// <summary>
    ///   Represents a scan descriptor that is saved into a Versatile Data Pack (VDP) file.
    /// </summary>
    public class VdpScanDescriptorWriter : VdpScanDescriptor
    {
        /// <summary>
        /// When the flag is false the retention time is taken as seconds and converted to minutes;
        /// for example, 90 seconds is stored as 1.5. The total-ion flag keeps its default of false
        /// until SetTotalIonBasePeak is called.
        /// </summary>
        public VdpScanDescriptorWriter(uint originalScanNumber, uint scanSerialNumber, float retentionTime, bool isRretentionTimeInMinutes)
        {
            _scanSerialNumber = scanSerialNumber;
            _scanOriginalNumber = originalScanNumber;
            _retentionTimeInMinutes = isRretentionTimeInMinutes ? retentionTime : (float)(retentionTime / 60.0);

            // The optional fields are set to null, so WriteDescription emits only the serial
            // number, original number and retention time until properties are assigned.
            _polarity = null;
            _msLevel = null;
            _precursorMz = null;

            _msmsAcquisitionType = null;
            _precursorMzRangeLo =
            _precursorMzRangeHi =
            _collisionEnergy = null;
            _parentScanNumber = null;

            _definedSpectrumMzRangeLo = _definedSpectrumMzRangeHi = null;
        }

        /// <summary>
        ///   Polarity of the scan (nullable type).
        /// </summary>
        public new VdpPolarity? Polarity
        {
            // These new setters hide the read-only base properties and are reachable only through
            // a VdpScanDescriptorWriter reference, which is why VdpScanWriter casts before
            // assigning. Both the setter and the base getter use the same field, so the base
            // getter sees the value set here.
            get => _polarity;
            set => _polarity = value;
        }

        /// <summary>
        ///   Ms level of the scan (nullable type).
        /// </summary>
        public new VdpMsLevel? MsLevel
        {
            get => _msLevel;
            set => _msLevel = value;
        }

        /// <summary>
        ///   Precursor m/z value (only applicable to an MS/MS scan).
        /// </summary>
        public new float? PrecursorMz
        {
            get => _precursorMz;
            set => _precursorMz = value;
        }

        /// <summary>
        ///   Sets total ion current and base peak values.
        /// </summary>
        public void SetTotalIonBasePeak(float totalIonCurrent, float basePeakIntensity, float basePeakMz, float minimumIntensity)
        {
            // Setting the flag makes the base getters return these values instead of throwing.
            // WriteDescription emits them only when its shouldWriteTotalIonBasePeak argument is
            // also true.
            _hasTotalIonBasePeak = true;
            _totalIonCurrent = totalIonCurrent;
            _basePeakIntensity = basePeakIntensity;
            _basePeakMz = basePeakMz;
            _minimumIntensity = minimumIntensity;
        }

        /// <summary>
        /// Restores the state in which TotalIonCurrent and the other three getters throw, and in
        /// which WriteDescription skips the block.
        /// </summary>
        public void ClearTotalIonBasePeak()
        {
            _hasTotalIonBasePeak = false;
            _totalIonCurrent = _basePeakIntensity = _basePeakMz = _minimumIntensity = 0;
        }

        /// <summary>
        ///   MS/MS acquisition type (only applicable to an MS/MS scan).
        /// </summary>
        public new VdpMsMsAcquisitionTypes? MsMsAcquisitionType
        {
            get => _msmsAcquisitionType;
            set => _msmsAcquisitionType = value;
        }

        /// <summary>
        ///   Lower acquisition m/z value (only applicable to an MS/MS scan).
        /// </summary>
        public new float? PrecursorMzRangeLo
        {
            get => _precursorMzRangeLo;
            set => _precursorMzRangeLo = value;
        }

        /// <summary>
        ///   Upper acquisition m/z value (only applicable to an MS/MS scan).
        /// </summary>
        public new float? PrecursorMzRangeHi
        {
            get => _precursorMzRangeHi;
            set => _precursorMzRangeHi = value;
        }

        /// <summary>
        ///   Collision energy (only applicable to an MS/MS scan).
        /// </summary>
        public new float? CollisionEnergy
        {
            get => _collisionEnergy;
            set => _collisionEnergy = value;
        }

        /// <summary>
        ///   Parent scan number (only applicable to an MS/MS scan when the precursor is well-isolated).
        /// </summary>
        public new uint? ParentScanNumber
        {
            get => _parentScanNumber;
            set => _parentScanNumber = value;
        }

        /// <summary>
        ///   Defined target mass range (one range per spectrum).
        /// </summary>
        public new ValueRange<double> DefinedSpectrumMzRange
        {
            get
            {
                if (!_definedSpectrumMzRangeLo.HasValue || !_definedSpectrumMzRangeHi.HasValue)
                {
                    return null;
                }

                return new ValueRange<double>(_definedSpectrumMzRangeLo.Value, _definedSpectrumMzRangeHi.Value);
            }
            set
            {
                // Null clears both ends. Otherwise both ends are narrowed to float and set
                // together, so a range assigned here is either fully present or absent.
                if (value == null)
                {
                    _definedSpectrumMzRangeLo = _definedSpectrumMzRangeHi = null;
                    return;
                }

                _definedSpectrumMzRangeLo = (float)value.Lo;
                _definedSpectrumMzRangeHi = (float)value.Hi;
            }
        }

        /// <summary>
        ///   Writes the current scan descriptor to the file.
        /// </summary>
        public void WriteDescription(VersatileDataFileWriter fileWriter, bool shouldWriteTotalIonBasePeak = false)
        {
            // Emits items in the order ReadScanDescriptor expects. The begin symbol comes first,
            // then the serial number, original number and retention time untagged. Each non-null
            // optional field follows as a TinyUInt tag (1 to 10) and its value, then the optional
            // total-ion block, then the end symbol. Tags are written in ascending order, although
            // the reader accepts any order.
            fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.BeginOfScanDescriptor);
            fileWriter.VDP.PackData(ScanSerialNumber);
            fileWriter.VDP.PackData(ScanOriginalNumber);
            // The explicit casts keep the packed types in line with the reader's checks: float for
            // the retention time and the float fields, and TinyUInt for tags and enum values.
            fileWriter.VDP.PackData((float)RTinMinutes);
            if (Polarity != null)
            {
                fileWriter.VDP.PackData(new TinyUInt((uint)0x01));
                fileWriter.VDP.PackData(new TinyUInt((byte)Polarity.Value));
            }

            if (MsLevel != null)
            {
                fileWriter.VDP.PackData(new TinyUInt((uint)0x02));
                fileWriter.VDP.PackData(new TinyUInt((byte)MsLevel.Value));
            }

            if (PrecursorMz != null)
            {
                fileWriter.VDP.PackData(new TinyUInt((uint)0x03));
                fileWriter.VDP.PackData((float)PrecursorMz.Value);
            }

            if (MsMsAcquisitionType != null)
            {
                fileWriter.VDP.PackData(new TinyUInt((uint)0x04));
                fileWriter.VDP.PackData(new TinyUInt((byte)MsMsAcquisitionType.Value));
            }

            if (PrecursorMzRangeLo != null)
            {
                fileWriter.VDP.PackData(new TinyUInt((uint)0x05));
                fileWriter.VDP.PackData((float)PrecursorMzRangeLo.Value);
            }

            if (PrecursorMzRangeHi != null)
            {
                fileWriter.VDP.PackData(new TinyUInt((uint)0x06));
                fileWriter.VDP.PackData((float)PrecursorMzRangeHi.Value);
            }

            if (CollisionEnergy != null)
            {
                fileWriter.VDP.PackData(new TinyUInt((uint)0x07));
                fileWriter.VDP.PackData((float)CollisionEnergy.Value);
            }

            if (ParentScanNumber != null)
            {
                fileWriter.VDP.PackData(new TinyUInt((uint)0x08));
                fileWriter.VDP.PackData(ParentScanNumber.Value);
            }

            // The range is written only when both ends exist, as tag 9 with the low end and tag 10
            // with the high end; a half-set range is left out entirely.
            if (_definedSpectrumMzRangeLo.HasValue && _definedSpectrumMzRangeHi.HasValue)
            {
                fileWriter.VDP.PackData(new TinyUInt((uint)0x09));
                fileWriter.VDP.PackData((float)_definedSpectrumMzRangeLo.Value);

                fileWriter.VDP.PackData(new TinyUInt((uint)0x0A));
                fileWriter.VDP.PackData((float)_definedSpectrumMzRangeHi.Value);
            }

            // Both the argument and the flag must be true. With the default false argument, no
            // total-ion block is written even if values were set.
            if (shouldWriteTotalIonBasePeak && _hasTotalIonBasePeak)
            {
                fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.BlockDescriptorForTotalAndBasePeak);
                fileWriter.VDP.PackData(_totalIonCurrent);
                fileWriter.VDP.PackData(_basePeakIntensity);
                fileWriter.VDP.PackData(_basePeakMz);
                fileWriter.VDP.PackData(_minimumIntensity);
            }

            fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.EndOfScanDescriptor);

            // The buffer is written and cleared once per descriptor, after the end symbol has been
            // packed.
            fileWriter.WriteBufferAndClear();
        }
    }
}
