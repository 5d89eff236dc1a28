/*
 * Reads one function descriptor from a pack reader into the fields inherited from
 * VdpFunctionDescriptor, using a single loop that pulls one typed item at a time. Each item is
 * checked against the current State, stored in a field, and used to pick the next state. Special
 * symbols in a fixed numeric range are first turned into TinyUInt tag numbers, so the tag branch
 * handles symbols and plain TinyUInt items the same way. The method returns when it consumes the
 * end marker, or when the pack reader reports no more data. ReadFunctionDescriptor reads only
 * through the pack reader stored by the constructor.
 */
using System;

namespace Zenronex.Abf.V2
{
    /// <summary>
    /// Parses one function descriptor from a packed stream into the inherited descriptor fields.
    /// Parsing is a state machine: a fixed header first, then tag and value pairs, then an end
    /// marker.
    /// </summary>
    public class VdpFunctionDescriptorReader : VdpFunctionDescriptor
    {
        /// <summary>
        /// Each member names what the next unpacked item must be. ExpectsEndOfFuncDesc is assigned
        /// only just before the method returns, so no case in the switch needs to handle it.
        /// </summary>
        enum State
        {
            /// <summary>
            /// Starting state when the caller has not consumed the begin marker; that marker is the
            /// only item it accepts.
            /// </summary>
            Undo,
            /// <summary>
            /// ExpectsNumber through ExpectsIsMrmQuant form the fixed header, and each is visited
            /// once, in declaration order.
            /// </summary>
            ExpectsNumber,
            ExpectsFunctionType,
            ExpectsStartTime,
            ExpectsEndTime,
            ExpectsIsScannedSpecrta,
            ExpectsIsMrmQuant,
            /// <summary>
            /// From here the members come in pairs: the plain name waits for a tag number, and the
            /// matching Value name waits for the datum that tag announces.
            /// </summary>
            ExpectsScanType,
            ExpectsScanTypeValue,
            ExpectsScanMode,
            ExpectsScanModeValue,
            ExpectsPolarity,
            ExpectsPolarityValue,
            ExpectsQ1,
            ExpectsQ1Value,
            ExpectsQ3,
            ExpectsQ3Value,
            ExpectsTransStartTime,
            ExpectsTransStartTimeValue,
            ExpectsCompName,
            ExpectsCompNameValue,
            ExpectsCompType,
            ExpectsCompTypeValue,
            ExpectsCompIstdGroup,
            ExpectsCompIstdGroupValue,
            ExpectsCompRetTime,
            ExpectsCompRetTimeValue,
            ExpectsSegment,
            ExpectsSegmentValue,
            ExpectsEvent,
            ExpectsEventValue,
            ExpectsSegNo,
            ExpectsSegNoValue,
            ExpectsEventNo,
            ExpectsEventNoValue,
            ExpectsTimeSegNo,
            ExpectsTimeSegNoValue,
            ExpectsScanSegNo,
            ExpectsScanSegNoValue,
            ExpectsAcquisitionType,
            ExpectsAcquisitionTypeValue,
            ExpectsAnaForQuant,
            ExpectsAnaForQuantValue,
            ExpectsTransId,
            ExpectsTransIdValue,
            ExpectsExpId,
            ExpectsExpIdValue,
            ExpectsChannelNo,
            ExpectsChannelNoValue,
            ExpectsCollEnergy,
            ExpectsCollEnergyValue,
            ExpectsDescription,
            ExpectsDescriptionValue,
            ExpectsIdentNos,
            ExpectsIdentNosValue,
            ExpectsMandLvl,
            ExpectsMandLvlValue,
            ExpectsEndMandLvl,
            ExpectsEndMandLvlValue,
            ExpectsIdentType,
            ExpectsIdentTypeValue,
            ExpectsIdentRelativeInt,
            ExpectsIdentRelativeIntValue,
            ExpectsConcRatio,
            ExpectsConcRatioValue,
            /// <summary>
            /// Reached after the concentration value, the last tag in the numbered sequence, but it
            /// still accepts any tag or the end marker like every other tag state.
            /// </summary>
            ExpectsLastTag,
            /// <summary>
            /// Set only on the path that returns, so the loop never runs with this state.
            /// </summary>
            ExpectsEndOfFuncDesc
        }

        /// <summary>
        /// The file reader is supplied by the caller, and this class does not open or close it.
        /// </summary>
        protected VersatileDataFileReader fileReader; // take from outside
        /// <summary>
        /// ReadFunctionDescriptor reads every item through this object's UnpackData, which hands
        /// back the item's type and its value, and the loop stops when the type is null.
        /// </summary>
        protected VersatileDataPack versatileDataPackReader; // take from outside or generate

        /// <summary>
        /// The file reader is used here only to build a default pack reader. When a pack reader is
        /// passed in, it is stored as given, and it alone decides which stream is read.
        /// </summary>
        public VdpFunctionDescriptorReader(VersatileDataFileReader fileReader, VersatileDataPack versatileDataPackReader = null)
        {
            // Stored before the null test because the default pack reader is built from this
            // field.
            this.fileReader = fileReader;
            // When no pack reader is given, one is created over the same file reader, so both
            // share one read position in the stream.
            if (versatileDataPackReader == null)
                versatileDataPackReader = new VersatileDataPack(this.fileReader);
            // The parameter may have been replaced just above, so this stores either the caller's
            // pack reader or the one built from the file reader.
            this.versatileDataPackReader = versatileDataPackReader;
        }

        /// <summary>
        /// Any value whose type does not match its state throws VersatileDataPackDataException.
        /// Fields assigned before the exception keep their values.
        /// </summary>
        public void ReadFunctionDescriptor(bool hasAlreadyReadBeginOfDescriptor=false)
        {
            // Holds the current position in the descriptor grammar across loop iterations.
            State state;
            // The runtime type reported by UnpackData for the current item. It is compared by
            // identity with typeof, so a value of a different numeric type fails even if it could
            // be converted.
            Type type;
            // Reassigned at the top of every iteration, so its starting value matters only to the
            // compiler.
            bool isSpecialSymbol = false;
            // Assigned on both branches of the type test before any use, which satisfies definite
            // assignment without an initial value.
            VersatileDataPack.SpecialSymbols specialSymbol;
            // The boxed value from UnpackData. Every unboxing cast below follows a type check on
            // the matching type, because unboxing to any other type would throw
            // InvalidCastException.
            object valueObject;

            // Every field is reset before parsing, so a reused reader never carries values over
            // from a previous descriptor. Optional tagged fields left absent stay null or at their
            // undefined default.
            _functionNumber = 0;
            // An enum field cannot be null, so Undef is the reset value. A stream that ends before
            // the type item leaves it at Undef.
            _functionType = VdpFunctionTypes.Undef;
            // Stays null until the start time is read. A caller must not assume a range exists
            // after a read that ended early.
            _timeRange = null;
            // Header flag reset to false, unlike the optional bool later, which resets to null so
            // that absent can be told apart from false.
            _isScannedSpectraFunction = false;
            _msScanModeString = null;
            _msScanTypeString = null;
            _msPolarityString = null;
            _mrmTransitionQ1 = null;
            _mrmTransitionQ3 = null;
            _mrmTransitionStartTime = null;
            _mrmCompoundName = null;
            _mrmCompoundTypeString = null;
            _mrmCompoundIStdGroupString = null;
            _mrmCompoundRetentionTime = null;
            _msSegmentString = null;
            _msEventString = null;
            _msSegmentNo = null;
            _msEventNo = null;
            _timeSegmentNo = null;
            _scanSegmentNo = null;
            _msmsAcquisitionType = null;
            // Nullable, so a descriptor without tag 18 leaves null rather than false.
            _isAnalyteForQuantAnalysis = null;
            _mrmTransitionId = null;
            _mrmExperimentId = null;
            _msChannelNo = null;
            _msCollisionEnergy = null;
            _description = null;
            _mrmCompoundIdNos = null;
            // Set only when tag 26 arrives, so it stays null if only tag 25 is present.
            _mrmCompoundRtRange = null;
            // NA plays the role of null for this enum, since the field is not nullable.
            _compoundIdentificationType = VdpCompoundIdentificationTypes.NA;
            _compoundIdentRelativeInt = null;
            // Tag 29 is the only way this field gets a value.
            _calibrationCompoundConcentration = null;

            // The identification retention-time range arrives as two separate tagged values, so
            // the start is held here until the end value is read.
            double? idRtFrom = null;
            // Read only in the case that assigns it, so it does not carry anything between tags.
            double? idRtTo = null;

            // A caller that has already consumed the begin marker passes true so the first item
            // read is taken as the function number, not as the marker.
            state = hasAlreadyReadBeginOfDescriptor ? State.ExpectsNumber : State.Undo;
	        // A null type ends the loop. If the data runs out before the end marker, the method
	        // returns normally and leaves whatever fields were read so far.
	        while ((type = versatileDataPackReader.UnpackData(out valueObject)) != null)
	        {
                // Special symbols are told apart from data values by their reported type. A normal
                // value always clears the symbol to None, so a marker from an earlier iteration
                // cannot affect the current test.
                if (type == typeof(VersatileDataPack.SpecialSymbols))
                {
                    // Kept as a flag so later tests can check it first and ignore specialSymbol
                    // when the item is ordinary data.
                    isSpecialSymbol = true;
                    // The unboxing is valid because the type test above confirmed the item is a
                    // SpecialSymbols value.
                    specialSymbol = (VersatileDataPack.SpecialSymbols)valueObject;
                }
                else
                {
                    isSpecialSymbol = false;
                    // None is a neutral value, so comparisons against real markers fail for
                    // ordinary data.
                    specialSymbol = VersatileDataPack.SpecialSymbols.None;
                }

                // The writer tags each optional value with the symbol numbered 0x100 plus its tag index.
                if (isSpecialSymbol && VersatileDataPack.SpecialSymbols.MsScanTypeString <= specialSymbol && specialSymbol <= VersatileDataPack.SpecialSymbols.CalibrationCompoundConcentration)
                {
                    // Example: a symbol numbered 0x104 becomes TinyUInt 4, which the tag branch
                    // maps to the Q1 value state, exactly as if a plain TinyUInt 4 had been read.
                    type = typeof(TinyUInt);
                    // The enum is cast to uint before 0x100 is subtracted. The range test above
                    // keeps this to symbols between the scan-type and concentration tags.
                    valueObject = new TinyUInt((uint)specialSymbol - 0x100);
                    // Clearing the flag sends the item down the TinyUInt path. specialSymbol still
                    // holds the symbol, but every later test checks isSpecialSymbol first, so the
                    // stale value is never used.
                    isSpecialSymbol = false;
                }

                // Each case checks the item's type, stores the value and sets the next state.
                // Leaving the switch goes back to the loop for the next item.
                switch (state)
                {
                    // A remapped tag symbol arrives here with the flag cleared, so it also fails
                    // this test and throws.
                    case State.Undo:
                        // The descriptor must open with the begin marker. Any other first item is
                        // treated as corrupt data.
                        if (!isSpecialSymbol || specialSymbol != VersatileDataPack.SpecialSymbols.BeginOfFunctionDescriptor)
                            throw new VersatileDataPackDataException("State.Undo: No BeginOfFunctionDescirptor found");
                        // The marker carries no data, so it only advances to the number.
                        state = State.ExpectsNumber;
                        break;
                    // The fixed header is strictly ordered: number, function type, start time, end
                    // time, scanned-spectra flag, MRM-quant flag. Only after these do tagged
                    // fields begin.
                    case State.ExpectsNumber:
                        // Exactly int is required here, while later identifier fields use short. A
                        // short here fails the check.
                        if (type != typeof(int))
                            throw new VersatileDataPackDataException("State.ExpectsNumber: No int found");
                        // Stores the function number as an int.
                        _functionNumber = (int)valueObject;
                        state = State.ExpectsFunctionType;
                        break;
                    case State.ExpectsFunctionType:
                        // MiniUInt is a distinct type from TinyUInt, so a remapped tag symbol
                        // arriving here fails the check and throws.
                        if (type != typeof(MiniUInt))
                            throw new VersatileDataPackDataException("State.ExpectsFunctionType: No MiniUInt found");
                        // The packed unsigned value is cast straight to the enum without a range
                        // check, so an unknown number becomes an unnamed enum value rather than an
                        // error.
                        _functionType = (VdpFunctionTypes)(uint)(MiniUInt)valueObject;
                        // The start time must come next.
                        state = State.ExpectsStartTime;
                        break;
                    case State.ExpectsStartTime:
                        // Both times must be doubles. A special symbol at any header position also
                        // throws, because its reported type matches none of the header checks.
                        if (type != typeof(double))
                            throw new VersatileDataPackDataException("State.ExpectsStartTime: No double found");
                        // The range is created from the start time alone and completed by the end
                        // time in the next state, so these two values must come in this order.
                        _timeRange = new ValueRange<double>((double)valueObject);
                        // The end time follows.
                        state = State.ExpectsEndTime;
                        break;
                    case State.ExpectsEndTime:
                        if (type != typeof(double))
                            throw new VersatileDataPackDataException("State.ExpectsEndTime: No double found");
                        // The end time is passed to Update on the range created in the previous
                        // state.
                        _timeRange.Update((double)valueObject);
                        // Next come the two bool flags.
                        state = State.ExpectsIsScannedSpecrta;
                        break;
                    case State.ExpectsIsScannedSpecrta:
                        if (type != typeof(bool))
                            throw new VersatileDataPackDataException("State.ExpectsIsScannedSpecrta: No bool found");
                        // Stored as a plain bool, since every descriptor carries this flag.
                        _isScannedSpectraFunction = ((bool)valueObject);
                        state = State.ExpectsIsMrmQuant;
                        break;
                    case State.ExpectsIsMrmQuant:
                        if (type != typeof(bool))
                            throw new VersatileDataPackDataException("State.ExpectsIsMrmQuant: No bool found");
                        // Like the previous flag, this is a required header bool.
                        _isMrmQuantAnalysis = ((bool)valueObject);
                        // Enters the first tag state. From here the end marker is accepted, so a
                        // descriptor with no tagged fields is simply the six header items followed
                        // by the end marker.
                        state = State.ExpectsScanType;
                        break;
                    // Every tag-expecting state is handled by this one branch, so the state a
                    // value case moves to only records its position in the usual sequence. Any tag
                    // may follow any value, which is why tagged fields can arrive in any order. A
                    // tag that repeats overwrites the earlier value.
                    case State.ExpectsScanType:
                    case State.ExpectsScanMode:
                    case State.ExpectsPolarity:
                    case State.ExpectsQ1:
                    case State.ExpectsQ3:
                    case State.ExpectsTransStartTime:
                    case State.ExpectsCompName:
                    case State.ExpectsCompType:
                    case State.ExpectsCompIstdGroup:
                    case State.ExpectsCompRetTime:
                    case State.ExpectsSegment:
                    case State.ExpectsEvent:
                    case State.ExpectsSegNo:
                    case State.ExpectsEventNo:
                    case State.ExpectsTimeSegNo:
                    case State.ExpectsScanSegNo:
                    case State.ExpectsAcquisitionType:
                    case State.ExpectsAnaForQuant:
                    case State.ExpectsTransId:
                    case State.ExpectsExpId:
                    case State.ExpectsChannelNo:
                    case State.ExpectsCollEnergy:
                    case State.ExpectsDescription:
                    case State.ExpectsIdentNos:
                    case State.ExpectsMandLvl:
                    case State.ExpectsEndMandLvl:
                    case State.ExpectsIdentType:
                    case State.ExpectsIdentRelativeInt:
                    case State.ExpectsConcRatio:
                    case State.ExpectsLastTag:
                        // Both remapped tag symbols and ordinary TinyUInt items pass this test,
                        // because the remapping above has already turned symbols into TinyUInt.
                        if ((type == typeof(TinyUInt)))
                        {
                            // The tag number selects which value state comes next. For example,
                            // tag 4 followed by the double 150.2 sets the Q1 mass to 150.2, and
                            // tag 29 followed by a double sets the calibration concentration.
                            // Numbers outside 1 to 29 end the read with an exception.
                            switch ((uint)(TinyUInt)valueObject)
                            {
                                // The numbers follow the field order of the value cases below,
                                // from scan type at 1 to concentration at 29.
                                case 1:
                                    state = State.ExpectsScanTypeValue;
                                    break;
                                case 2:
                                    state = State.ExpectsScanModeValue;
                                    break;
                                case 3:
                                    state = State.ExpectsPolarityValue;
                                    break;
                                case 4:
                                    state = State.ExpectsQ1Value;
                                    break;
                                case 5:
                                    state = State.ExpectsQ3Value;
                                    break;
                                case 6:
                                    state = State.ExpectsTransStartTimeValue;
                                    break;
                                case 7:
                                    state = State.ExpectsCompNameValue;
                                    break;
                                case 8:
                                    state = State.ExpectsCompTypeValue;
                                    break;
                                case 9:
                                    state = State.ExpectsCompIstdGroupValue;
                                    break;
                                case 10:
                                    state = State.ExpectsCompRetTimeValue;
                                    break;
                                case 11:
                                    state = State.ExpectsSegmentValue;
                                    break;
                                case 12:
                                    state = State.ExpectsEventValue;
                                    break;
                                case 13:
                                    state = State.ExpectsSegNoValue;
                                    break;
                                case 14:
                                    state = State.ExpectsEventNoValue;
                                    break;
                                case 15:
                                    state = State.ExpectsTimeSegNoValue;
                                    break;
                                case 16:
                                    state = State.ExpectsScanSegNoValue;
                                    break;
                                case 17:
                                    state = State.ExpectsAcquisitionTypeValue;
                                    break;
                                case 18:
                                    state = State.ExpectsAnaForQuantValue;
                                    break;
                                case 19:
                                    state = State.ExpectsTransIdValue;
                                    break;
                                case 20:
                                    state = State.ExpectsExpIdValue;
                                    break;
                                case 21:
                                    state = State.ExpectsChannelNoValue;
                                    break;
                                case 22:
                                    state = State.ExpectsCollEnergyValue;
                                    break;
                                case 23:
                                    state = State.ExpectsDescriptionValue;
                                    break;
                                case 24:
                                    state = State.ExpectsIdentNosValue;
                                    break;
                                case 25:
                                    state = State.ExpectsMandLvlValue;
                                    break;
                                case 26:
                                    state = State.ExpectsEndMandLvlValue;
                                    break;
                                case 27:
                                    state = State.ExpectsIdentTypeValue;
                                    break;
                                case 28:
                                    state = State.ExpectsIdentRelativeIntValue;
                                    break;
                                case 29:
                                    state = State.ExpectsConcRatioValue;
                                    break;

                                // For example, a tag of 0 or 30 arrives here. Any fields already
                                // stored keep their values when the exception propagates.
                                default:
                                    throw new VersatileDataPackDataException("State.ExpectsXXX: MiniUInt value is not in the allowed range");
                            }
                        }
                        else if (isSpecialSymbol && specialSymbol == VersatileDataPack.SpecialSymbols.EndOfFunctionDescriptor)
                        {
                            // The end marker is honoured only in a tag state. Between a tag and
                            // its value it fails that value's type check and throws.
                            state = State.ExpectsEndOfFuncDesc;
                            // Returning here stops consuming the stream right after the end
                            // marker, so the next data pack is left for the caller to read.
                            return;
                        }
                        else
                            throw new VersatileDataPackDataException("State.ExpectsXXX: no MiniUInt of EndOfFunctionDescriptor not found.");
                        // Reached only after a valid tag number, since the other two paths either
                        // return or throw.
                        break;
                    // Every value case requires exactly one type and then returns to a tag state,
                    // so two values in a row without a tag between them throw.
                    case State.ExpectsScanTypeValue:
                        if (type != typeof(string))
                            throw new VersatileDataPackDataException("State.ExpectsScanTypeValue: No string found");
                        // The scan type is kept as a string as read, with no parsing or
                        // validation.
                        _msScanTypeString = (string)valueObject;
                        // Moving to a tag state means the next item must be a tag or the end
                        // marker.
                        state = State.ExpectsScanMode;
                        break;
                    case State.ExpectsScanModeValue:
                        if (type != typeof(string))
                            throw new VersatileDataPackDataException("State.ExpectsScanModeValue: No string found");
                        _msScanModeString = (string)valueObject;
                        state = State.ExpectsPolarity;
                        break;
                    case State.ExpectsPolarityValue:
                        if (type != typeof(string))
                            throw new VersatileDataPackDataException("State.ExpectsPolarityValue: No string found");
                        // Polarity is stored as the raw string and is not mapped to an enum.
                        _msPolarityString = (string)valueObject;
                        state = State.ExpectsQ1;
                        break;
                    case State.ExpectsQ1Value:
                        if (type != typeof(double))
                            throw new VersatileDataPackDataException("State.ExpectsQ1Value: No double found");
                        // Exactly double is required, so a float or integer item for a mass throws
                        // rather than being widened.
                        _mrmTransitionQ1 = (double)valueObject;
                        // Any tag may follow, not only tag 5.
                        state = State.ExpectsQ3;
                        break;
                    case State.ExpectsQ3Value:
                        if (type != typeof(double))
                            throw new VersatileDataPackDataException("State.ExpectsQ3Value: No double found");
                        _mrmTransitionQ3 = (double)valueObject;
                        state = State.ExpectsTransStartTime;
                        break;
                    case State.ExpectsTransStartTimeValue:
                        if (type != typeof(double))
                            throw new VersatileDataPackDataException("State.ExpectsTransStartTimeValue: No double found");
                        // Stored in the nullable field. A descriptor without tag 6 keeps the null
                        // set by the reset.
                        _mrmTransitionStartTime = (double)valueObject;
                        state = State.ExpectsCompName;
                        break;
                    case State.ExpectsCompNameValue:
                        if (type != typeof(string))
                            throw new VersatileDataPackDataException("State.ExpectsCompNameValue: No string found");
                        // The compound name is taken as the string read, with no trimming.
                        _mrmCompoundName = (string)valueObject;
                        state = State.ExpectsCompType;
                        break;
                    case State.ExpectsCompTypeValue:
                        if (type != typeof(string))
                            throw new VersatileDataPackDataException("State.ExpectsCompTypeValue: No string found");
                        _mrmCompoundTypeString = (string)valueObject;
                        state = State.ExpectsCompIstdGroup;
                        break;
                    case State.ExpectsCompIstdGroupValue:
                        if (type != typeof(string))
                            throw new VersatileDataPackDataException("State.ExpectsCompIstdGroupValue: No string found");
                        _mrmCompoundIStdGroupString = (string)valueObject;
                        state = State.ExpectsCompRetTime;
                        break;
                    case State.ExpectsCompRetTimeValue:
                        if (type != typeof(double))
                            throw new VersatileDataPackDataException("State.ExpectsCompRetTimeValue: No double found");
                        // The retention time must be a double, like the other time values.
                        _mrmCompoundRetentionTime = (double)valueObject;
                        state = State.ExpectsSegment;
                        break;
                    case State.ExpectsSegmentValue:
                        if (type != typeof(string))
                            throw new VersatileDataPackDataException("State.ExpectsSegmentValue: No string found");
                        // Segment and event labels are strings, separate from the numeric segment
                        // and event numbers set by tags 13 and 14.
                        _msSegmentString = ((string)valueObject);
                        state = State.ExpectsEvent;
                        break;
                    case State.ExpectsEventValue:
                        if (type != typeof(string))
                            throw new VersatileDataPackDataException("State.ExpectsEventValue: No string found");
                        _msEventString = ((string)valueObject);
                        state = State.ExpectsSegNo;
                        break;
                    case State.ExpectsSegNoValue:
                        // Exactly short is required here. An int item throws even though the field
                        // could hold it.
                        if (type != typeof(short))
                            throw new VersatileDataPackDataException("State.ExpectsSegNoValue: No integer found");
                        // Segment, event, identifier and channel numbers are stored as shorts and
                        // widened to nullable ints. A stored -1 stays -1.
                        _msSegmentNo = ((short)valueObject);
                        state = State.ExpectsEventNo;
                        break;
                    case State.ExpectsEventNoValue:
                        if (type != typeof(short))
                            throw new VersatileDataPackDataException("State.ExpectsEventNoValue: No integer found");
                        _msEventNo = ((short)valueObject);
                        state = State.ExpectsTimeSegNo;
                        break;
                    case State.ExpectsTimeSegNoValue:
                        if (type != typeof(short))
                            throw new VersatileDataPackDataException("State.ExpectsTimeSegNoValue: No integer found");
                        _timeSegmentNo = ((short)valueObject);
                        state = State.ExpectsScanSegNo;
                        break;
                    case State.ExpectsScanSegNoValue:
                        if (type != typeof(short))
                            throw new VersatileDataPackDataException("State.ExpectsScanSegNoValue: No integer found");
                        // The last of the four short-valued numbers carried by tags 13 to 16.
                        _scanSegmentNo = ((short)valueObject);
                        state = State.ExpectsAcquisitionType;
                        break;
                    case State.ExpectsAcquisitionTypeValue:
                        // A remapped tag symbol also reports TinyUInt, so it would pass this check
                        // and be taken as the acquisition type.
                        if (type != typeof(TinyUInt))
                            throw new VersatileDataPackDataException("State.ExpectsAcquisitionTypeValue: No MiniUInt found");
                        // The acquisition type is cast without a range check, the same as the
                        // function type.
                        _msmsAcquisitionType = (VdpMsMsAcquisitionTypes)(uint)(TinyUInt)valueObject;
                        // The next expected item is a tag.
                        state = State.ExpectsAnaForQuant;
                        break;
                    case State.ExpectsAnaForQuantValue:
                        if (type != typeof(bool))
                            throw new VersatileDataPackDataException("State.ExpectsAnaForQuantValue: No bool found");
                        // Stored into a nullable bool, so true, false and absent (null) stay
                        // distinct.
                        _isAnalyteForQuantAnalysis = (bool)valueObject;
                        state = State.ExpectsTransId;
                        break;
                    case State.ExpectsTransIdValue:
                        if (type != typeof(short))
                            throw new VersatileDataPackDataException("State.ExpectsTransIdValue: No integer found");
                        // Stored from a short like the segment numbers; the experiment id and
                        // channel number that follow use the same type.
                        _mrmTransitionId = ((short)valueObject);
                        state = State.ExpectsExpId;
                        break;
                    case State.ExpectsExpIdValue:
                        if (type != typeof(short))
                            throw new VersatileDataPackDataException("State.ExpectsExpIdValue: No integer found");
                        _mrmExperimentId = ((short)valueObject);
                        state = State.ExpectsChannelNo;
                        break;
                    case State.ExpectsChannelNoValue:
                        if (type != typeof(short))
                            throw new VersatileDataPackDataException("State.ExpectsChannelNoValue: No integer found");
                        _msChannelNo = ((short)valueObject);
                        state = State.ExpectsCollEnergy;
                        break;
                    case State.ExpectsCollEnergyValue:
                        if (type != typeof(double))
                            throw new VersatileDataPackDataException("State.ExpectsCollEnergyValue: No double found");
                        // Collision energy must be a double and is stored without a range check.
                        _msCollisionEnergy = ((double)valueObject);
                        state = State.ExpectsDescription;
                        break;
                    case State.ExpectsDescriptionValue:
                        if (type != typeof(string))
                            throw new VersatileDataPackDataException("State.ExpectsDescriptionValue: No string found");
                        // The description is stored as given, overwriting any earlier description
                        // in this read.
                        _description = ((string)valueObject);
                        state = State.ExpectsIdentNos;
                        break;
                    case State.ExpectsIdentNosValue:
                        if (type != typeof(string))
                            throw new VersatileDataPackDataException("State.ExpectsIdentNosValue: No string found");
                        // Kept as one string, with no splitting of its contents.
                        _mrmCompoundIdNos = ((string)valueObject);
                        state = State.ExpectsMandLvl;
                        break;
                    case State.ExpectsMandLvlValue:
                        if (type != typeof(double))
                            throw new VersatileDataPackDataException("State.ExpectsMandLvlValue: No double found");
                        // Held only in the local. The stored range is unchanged until tag 26
                        // arrives, so a descriptor with tag 25 alone leaves the range null.
                        idRtFrom = (double)valueObject;
                        state = State.ExpectsEndMandLvl;
                        break;
                    case State.ExpectsEndMandLvlValue:
                        if (type != typeof(double))
                            throw new VersatileDataPackDataException("State.ExpectsEndMandLvlValue: No double found");
                        // Example: tag 25 with 1.2 and then tag 26 with 1.8 builds the range from
                        // 1.2 and 1.8.
                        idRtTo = (double)valueObject;
                        // The range is built only when the end value arrives, and it uses the
                        // start value stored from the earlier tag.
                        _mrmCompoundRtRange = new ValueRange<double>(idRtFrom.Value, idRtTo.Value);
                        state = State.ExpectsIdentType;
                        break;
                    case State.ExpectsIdentTypeValue:
                        // As with the acquisition type, a remapped tag symbol also reports
                        // TinyUInt and passes this check.
                        if (type != typeof(TinyUInt))
                            throw new VersatileDataPackDataException("State.ExpectsIdentTypeValue: No byte found");
                        // The identification type is cast from the packed number in the same
                        // unchecked way.
                        _compoundIdentificationType = (VdpCompoundIdentificationTypes)(uint)(TinyUInt)valueObject;
                        // The next expected item is a tag.
                        state = State.ExpectsIdentRelativeInt;
                        break;
                    case State.ExpectsIdentRelativeIntValue:
                        if (type != typeof(double))
                            throw new VersatileDataPackDataException("State.ExpectsIdentRelativeIntValue: No double found");
                        // The relative intensity must be a double, with no range check.
                        _compoundIdentRelativeInt = ((double)valueObject);
                        state = State.ExpectsConcRatio;
                        break;
                    case State.ExpectsConcRatioValue:
                        if (type != typeof(double))
                            throw new VersatileDataPackDataException("State.ExpectsConcRatioValue: No double found");
                        // The last numbered field. Tag 29 can still arrive at any point after the
                        // header.
                        _calibrationCompoundConcentration = ((double)valueObject);
                        // Moves to the last tag state, which still accepts more tags as well as
                        // the end marker that ends the read.
                        state = State.ExpectsLastTag;
                        break;
                }
	        }
        }

    }

}
