// ------------------------------
//        BRANOTOR_FUNCTION
// ------------------------------
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections;
using System.Text.RegularExpressions;
using io = System.IO;

namespace Telrarel.BRANOTOR
{
    // ***********************************
    //   RAW Measurement Data Function
    //      Bottom layer of data
    // ***********************************
    public partial class BRANOTOR_FunctionElem : BRANOTOR_Function {
        /// <summary>
        /// Set once by a constructor and exposed through FuncType; ToVLData writes it as a single
        /// byte, so its enum values must fit in 0 to 255.
        /// </summary>
        BRANOTOR_FUNC_TYPE funcType;
        int funcNumber;
        /// <summary>
        /// Passed to rMes.GetTransition and rMes.GetCompound. Only the three-argument loading
        /// constructor sets it; every other construction path leaves it at -1.
        /// </summary>
        int ofsPrev = -1;
        string description;
        internal BRANOTOR_FunctionSet funcSet;
        internal BRANOTOR_Measurement measurement;
        /// <summary>
        /// Filled only by ParseDescription, which resets each of them to an empty string first. A
        /// field stays empty when no recognised pattern supplies it.
        /// </summary>
        string msScanType, msScanMode, msPolarity, mrmTransitionQ1, mrmTransitionQ3, mrmTransitionStartTime, mrmCompoundID, mrmCompoundType, mrmCompoundISTDgroup, mrmCompoundRT, msSegment, msEvent;
        /// <summary>
        /// Set to true only by the description patterns that carry a transition, a
        /// segment-and-event transition or a bare number.
        /// </summary>
        bool isMRM;

        /// <summary>
        /// Builds an element from explicit values. A null description becomes an empty string, so
        /// ParseDescription returns early and leaves every parsed field empty and IsMRM false.
        /// </summary>
        public BRANOTOR_FunctionElem(BRANOTOR_Measurement rMes, int funcNo, BRANOTOR_FUNC_TYPE tp, string desc)
        {
            this.rMes = rMes;
            funcNumber = funcNo;
            funcType = tp;
            // Description is set before ParseDescription runs because the parser reads only this
            // property.
            this.Description = ((desc == null) ? string.Empty : desc);
            ParseDescription();
        }
        /// <summary>
        /// Chains to the public constructor with no measurement, function number -1 and an
        /// undefined type. The empty description leaves all parsed fields blank.
        /// </summary>
        internal BRANOTOR_FunctionElem()
            : this(null, -1, BRANOTOR_FUNC_TYPE.BRANOTOR_FUNC_UNDEF, null)
        {}

        // Loading
        internal BRANOTOR_FunctionElem(BRANOTOR_Measurement rMes, VL_Data vld) : this(rMes, vld, -1) { }
        /// <summary>
        /// Reads the function record back from VL_Data in a fixed order: function number (int),
        /// type (byte), then description (string). That order must stay in step with the packing in
        /// ToVLData. ParseDescription runs last, after the description is known.
        /// </summary>
        internal BRANOTOR_FunctionElem(BRANOTOR_Measurement rMes, VL_Data vld, int OfsPrev)
        {
            vld.UnpackData();

            // FUNCTION_INFO
            int _num; vld.UnpackData(out _num);
            funcNumber = _num;
            // The type is stored as one byte and cast straight to the enum, so no range check is
            // made on the value read.
            byte _t; vld.UnpackData(out _t); funcType = (BRANOTOR_FUNC_TYPE)_t;
            string _d; vld.UnpackData(out _d); this.Description = _d;

            this.rMes = rMes;
            // Used later as the offset argument for GetTransition and GetCompound.
            this.ofsPrev = OfsPrev;

            ParseDescription();
        }
        /// <summary>
        /// Function number used as the key for every VLS lookup and RDS load in this class.
        /// </summary>
        public override int FuncNo
        {
            get { return funcNumber; }
        }
        public override BRANOTOR_FUNC_TYPE FuncType
        {
            get { return funcType; }
        }
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
            }
        }
        /// <summary>
        /// A single element always reports one function.
        /// </summary>
        public override int Count
        {
            get { return 1; }
        }

        /// <summary>
        /// Serialises number, type and description with PackData in the order the loading
        /// constructor reads them back.
        /// </summary>
        internal VL_Data ToVLData()
        {
            // The fixed 7 covers the 4-byte int and the 1-byte type plus the remaining bytes the
            // packing needs; the UTF-8 byte count, not the character count, is added. For example,
            // an 11-byte ASCII description gives cbD = 18, and a non-ASCII character adds more
            // than one byte.
            int cbD = 7 + Encoding.UTF8.GetByteCount(this.Description);
            VL_Data vld = new VL_Data((uint)cbD);
            vld.PackData(FuncNo);
            vld.PackData((byte)FuncType);
            vld.PackData(this.Description);
            return vld;
        }
        /// <summary>
        /// A leaf element returns itself as the current function.
        /// </summary>
        public override BRANOTOR_Function GetCurrent() {
            return this;
        }

        /// <summary>
        /// Each parsed field has a public read-only property and a private setter. ParseDescription
        /// calls these setters; nothing outside the class can change the values.
        /// </summary>
        public string MSScanType { get { return msScanType; } }
        void SetMSScanType(string value) { msScanType = value;	}
        public string MSScanMode { get { return msScanMode; } }
        void SetMSScanMode(string value) { msScanMode = value;	}

        public string MSPolarity { get { return msPolarity; } }
        void SetMSPolarity(string value) { msPolarity = value;	}

        public string MRMTransitionQ1 { get { return mrmTransitionQ1; } }
        void SetMRMTransitionQ1(string value) { mrmTransitionQ1 = value;	}
        public string MRMTransitionQ3 { get { return mrmTransitionQ3; } }
        void SetMRMTransitionQ3(string value) { mrmTransitionQ3 = value;	}
        public string MRMTransitionStartTime { get { return mrmTransitionStartTime; } }
        void SetMRMTransitionStartTime(string value) { mrmTransitionStartTime = value;	}

        public string MRMCompoundID { get { return mrmCompoundID; } }
        void SetMRMCompoundID(string value) { mrmCompoundID = value;	}
        public string MRMCompoundType { get { return mrmCompoundType; } }
        void SetMRMCompoundType(string value) { mrmCompoundType = value;	}
        public string MRMCompoundISTDgroup { get { return mrmCompoundISTDgroup; } }
        void SetMRMCompoundISTDgroup(string value) { mrmCompoundISTDgroup = value; }
        public string MRMCompoundRT { get { return mrmCompoundRT; } }
        void SetMRMCompoundRT(string value) { mrmCompoundRT = value; }

        public string MSSegment { get { return msSegment; } }
        void SetMSSegment(string value) { msSegment = value; }
        public string MSEvent { get { return msEvent; } }
        void SetMSEvent(string value) {	msEvent = value; }

        public bool IsMRM { get { return isMRM; } }
        void SetIsMRM(bool value) { isMRM = value; }


        /// <summary>
        /// Fills the MS and MRM fields by matching the description against a list of anchored
        /// patterns in a fixed order of precedence. Each pattern has to match the whole
        /// description, not a part of it.
        /// </summary>
        void ParseDescription()
        {
            // Clears every field first, so calling the method again leaves no values from an
            // earlier description.
            SetMRMTransitionQ3(string.Empty); SetMRMTransitionQ1(string.Empty); SetMSPolarity(string.Empty); SetMSScanMode(string.Empty); SetMSScanType(string.Empty);
            SetMRMCompoundRT(string.Empty); SetMRMCompoundISTDgroup(string.Empty); SetMRMCompoundType(string.Empty); SetMRMCompoundID(string.Empty);
            SetMSEvent(string.Empty); SetMSSegment(string.Empty);
            SetMRMTransitionStartTime(string.Empty); SetIsMRM(false);
            // With a null or empty description every field stays empty and IsMRM stays false.
            if (this.Description == null || this.Description == string.Empty) {
                return;
            }

            // Matches a scan label such as "1S [100-500] +": group 1 is the single word character
            // before the S, group 2 the bracketed range (optionally prefixed by m and/or z), and
            // group 3 the polarity sign.
            Regex reLUS_SCAN = new Regex(@"^(\w)S\s*\[\s*(m?z?[\d\.\-~]+)\s*\]\s*([+-])\s*$"); // 1S [m/z] polar
            Regex reMRM = new Regex(@"^Q1:\s*Tr:\s*(\d+\.\d+)\s*@\s*Q3:\s*Ex:\s*(\d+\.\d+)\s*$");  // Q1: Tr: 1234.5600 @ Q3: Ex: 987.6500
            // A compound line that holds only a retention time, for example "RT: 1.45" gives group
            // 1 "1.45".
            Regex reMRM_Cmp = new Regex(@"^RT:\s*(\d+\.\d+)\s*$"); // RT: 1.45
            // For example, "Segment 3 - Event 12" gives segment "3" and event "12".
            Regex reQP_SCAN = new Regex(@"^Segment\s*(\d+)\s*-\s*Event\s*(\d+)\s*$");
            // Needs the fixed prefix, then segment, event, Q1 and Q3 in that order. Both masses
            // must have a decimal point.
            Regex reQP_MRM = new Regex(@"^横電\s*Segment\s*(\d+)\s*-\s*Event\s*(\d+)\s*Q1:\s*(\d+\.\d+)\s*@\s*Q3:\s*(\d+\.\d+)\s*$");
            // The unescaped dots after MS1 and MS2 match any single character. The two trailing
            // integers become segment and event.
            Regex reQT_SCAN = new Regex(@"^Q1:\s*MS1.\s*0\s*Q3:\s*MS2.\s*0\s*(\d+)\s*(\d+)\s*$");
            Regex reQT_MRM = new Regex(@"^Q1:\s*Mass.\s*(\d+)\s*Q3:\s*Mass.\s*(\d+)$");
            // The dots after "No" and between the first two numbers match any character.
            // "No.12.3,A,RT4.50" gives ID "12", type "3", ISTD group "A" and RT "4.50".
            Regex reQT_MRM_Cmp = new Regex(@"^No.(\d+).(\d+),(.*),RT(\d+.\d+)$");
            // For example, "X RT: 2.5, Q1: 195.1 Q3: 138.0" gives compound "X " (the greedy group
            // keeps the trailing space), start time "2.5", Q1 "195.1" and Q3 "138.0".
            Regex reQT_MRM_Cmp2 = new Regex(@"^(.*)RT:\s*(.*),\s*Q1:\s*(\d+\.\d+)\s*Q3:\s*(\d+\.\d+)\s*$");
            Regex reMRM_SegEvt = new Regex(@"^MRM_SEGMENT_EVENT_PATTERN$");
            Regex reMRM_Tr = new Regex(@"^MRM_TRANSITION_PATTERN$");
            Regex reMRM_TrCmp = new Regex(@"^MRM_TRANSITION_COMPOUND_PATTERN$");
            // Matches a description that is only a signed decimal number, such as "-12.50".
            // Integers without a point do not match.
            Regex reQT_SIM = new Regex(@"^(-?\d+\.\d+)$");

            {
                Match m1, m31, m4, m5, m61, m62, m7, m8, m9, m10, m11, m12, m13;
                // The scan match is only stored here; whether parsing stops depends on the MRM
                // check below.
                m1 = reLUS_SCAN.Match(this.Description);
                if (m1.Success)
                {
                    // For "1S [100-500] +", mode = "1", type = "100-500" and polarity = "+".
                    SetMSScanMode(m1.Groups[1].Value); SetMSScanType(m1.Groups[2].Value); SetMSPolarity(m1.Groups[3].Value);
                }
                m31 = reMRM.Match(this.Description);
                m4 = reMRM_Cmp.Match(this.Description);
                // A transition match or a bare RT match ends parsing. Otherwise, a scan label that
                // matched above also ends parsing and keeps only its three scan fields.
                if (m31.Success || m4.Success) {
                    if (m31.Success) {
                        SetMRMTransitionQ1(m31.Groups[1].Value); SetMRMTransitionQ3(m31.Groups[2].Value); SetIsMRM(true);
                    }
                    if (m4.Success) {
                        SetMRMCompoundRT(m4.Groups[1].Value);
                    }
                    return;
                } else if (m1.Success) {
                    return;
                }
                // The segment/event form is tried only when none of the forms above matched. On
                // success it stores segment and event and stops.
                m5 = reQP_SCAN.Match(this.Description);
                if (m5.Success)
                {
                    SetMSSegment(m5.Groups[1].Value); SetMSEvent(m5.Groups[2].Value);
                    return;
                }
                m61 = reQP_MRM.Match(this.Description);
                m62 = reQT_MRM_Cmp.Match(this.Description);
                // Either the prefixed segment/transition form or the numbered compound form ends
                // parsing. Each one sets only its own fields.
                if (m61.Success || m62.Success) {
                    if (m61.Success) {
                        SetMSSegment(m61.Groups[1].Value); SetMSEvent(m61.Groups[2].Value);
                        SetMRMTransitionQ1(m61.Groups[3].Value); SetMRMTransitionQ3(m61.Groups[4].Value); SetIsMRM(true);
                    }
                    if (m62.Success) {
                        SetMRMCompoundID(m62.Groups[1].Value); SetMRMCompoundType(m62.Groups[2].Value); SetMRMCompoundISTDgroup(m62.Groups[3].Value); SetMRMCompoundRT(m62.Groups[4].Value);
                    }
                    return;
                }
                // The QT scan form stores segment and event and stops.
                m7 = reQT_SCAN.Match(this.Description);
                if (m7.Success)
                {
                    SetMSSegment(m7.Groups[1].Value); SetMSEvent(m7.Groups[2].Value);
                    return;
                }
                m8 = reQT_MRM.Match(this.Description);
                // Q1 and Q3 come from the pattern's two mass groups, and the description is marked
                // as MRM before returning.
                if (m8.Success)
                {
                    SetMSSegment(m8.Groups[3].Value); SetMSEvent(m8.Groups[4].Value);
                    SetMRMTransitionQ1(m8.Groups[1].Value); SetMRMTransitionQ3(m8.Groups[2].Value); SetIsMRM(true);
                    return;
                }
                // From here on the checks do not return, so every remaining pattern is tried. A
                // later successful match overwrites the fields that an earlier one set.
                m9 = reQT_MRM_Cmp2.Match(this.Description);
                if (m9.Success)
                {
                    // The compound name goes into MRMCompoundID and the RT text into
                    // MRMTransitionStartTime, not MRMCompoundRT.
                    SetIsMRM(true);
                    SetMRMTransitionQ1(m9.Groups[3].Value); SetMRMTransitionQ3(m9.Groups[4].Value); SetMRMTransitionStartTime(m9.Groups[2].Value); SetMRMCompoundID(m9.Groups[1].Value);
                }
                m10 = reMRM_SegEvt.Match(this.Description);
                if (m10.Success)
                {
                    SetIsMRM(true);
                    SetMRMTransitionQ1(m10.Groups[1].Value); SetMRMTransitionQ3(m10.Groups[2].Value);
                    SetMSEvent(m10.Groups[3].Value); SetMSSegment(m10.Groups[4].Value); SetMRMCompoundID(m10.Groups[6].Value);
                }
                m11 = reMRM_Tr.Match(this.Description);
                if (m11.Success)
                {
                    SetIsMRM(true);
                    SetMRMTransitionQ1(m11.Groups[1].Value); SetMRMTransitionQ3(m11.Groups[2].Value);
                }
                m12 = reMRM_TrCmp.Match(this.Description);
                if (m12.Success)
                {
                    SetIsMRM(true);
                    SetMRMTransitionQ1(m12.Groups[1].Value); SetMRMTransitionQ3(m12.Groups[2].Value); SetMRMCompoundID(m12.Groups[3].Value);
                }
                m13 = reQT_SIM.Match(this.Description);
                // A bare number is taken as the Q1 value and marks the description as MRM. Q3
                // stays empty.
                if (m13.Success)
                {
                    SetIsMRM(true);
                    SetMRMTransitionQ1(m13.Groups[1].Value);
                }
            }
        }

        /// <summary>
        /// Get the transition in MRM function.
        /// </summary>
        /// <returns>a two-elements array, which contains Q1 mz and Q3 mz, in MRM function.</returns>
        public double[] GetTransition()
        {
            // Looks up the transition through the measurement at ofsPrev. On elements built
            // without an offset that value is -1.
            return rMes.GetTransition(ofsPrev);
        }
        public string GetCompound()
        {
            // Same lookup at ofsPrev, but for the compound name.
            return rMes.GetCompound(ofsPrev);
        }


        /// <summary>
        /// Get the chrom, which contains the total ion count (TIC). (All MS levels by default, either positive or negative. )
        /// </summary>
        public List<double[]> Get_TIC() { return Get_TIC(0u, (char)0); }
        /// <summary>
        /// Converts the enum polarity to the char form used by the retrieval code. msLevel is
        /// converted to uint.
        /// </summary>
        public List<double[]> Get_TIC(MsPolarity polarity) { return Get_TIC(0, polarity); }   // msLevel = 0 means all MS levels
        public List<double[]> Get_TIC(int msLevel, MsPolarity polarity) { return Get_TIC(msLevel, polarity, false); }   // msLevel = 0 means all MS levels
        public List<double[]> Get_TIC(int msLevel, MsPolarity polarity, bool isFlexibleCheckOfMsLevelPolarity)
        {
            // Positive becomes '+' and Negative becomes '-'. NC becomes (char)0 and also forces
            // the flexible check on, so spectra with an unset level or polarity are accepted. Any
            // other value becomes (char)0 and keeps the caller's flag.
            switch (polarity) {
            case MsPolarity.Positive: return Get_TIC((uint)msLevel, '+', isFlexibleCheckOfMsLevelPolarity);
            case MsPolarity.Negative: return Get_TIC((uint)msLevel, '-', isFlexibleCheckOfMsLevelPolarity);
            case MsPolarity.NC: return Get_TIC((uint)msLevel, (char)0, true);
            default: return Get_TIC((uint)msLevel, (char)0, isFlexibleCheckOfMsLevelPolarity);
            }
        }
        public List<double[]> Get_TIC(uint msLevel, char polarity) { return Get_TIC(msLevel, polarity, false); }   // msLevel = 0 means all MS levels
        public List<double[]> Get_TIC(uint msLevel, char polarity, bool isFlexibleCheckOfMsLevelPolarity)   // msLevel = 0 means all MS levels
        {
            // Runs a full pass over this function with no mz range, a minimum intensity of 0,
            // summaries only, and scans with no peaks included, so every matching scan adds a
            // point. The TIC chromatogram is read from the result's TotalIon.
            return RetrieveRange_Raw(null, 0, msLevel, polarity, true, true, false, isFlexibleCheckOfMsLevelPolarity).TotalIon.MassChro;
        }
        /// <summary>
        /// Get the chrom, which contains the base peak (BPC) of each spectrum. (All MS levels by default, either positive or negative. )
        /// </summary>
        public List<double[]> Get_BPC() { return Get_BPC(0u, (char)0); }
        public List<double[]> Get_BPC(MsPolarity polarity) { return Get_BPC(0, polarity); } // msLevel = 0 means all MS levels
        public List<double[]> Get_BPC(int msLevel, MsPolarity polarity) { return Get_BPC(msLevel, polarity, false); } // msLevel = 0 means all MS levels
        public List<double[]> Get_BPC(int msLevel, MsPolarity polarity, bool isFlexibleCheckOfMsLevelPolarity)
        {
            // Uses the same polarity mapping as Get_TIC, including the forced flexible check for
            // NC.
            switch (polarity) {
            case MsPolarity.Positive: return Get_BPC((uint)msLevel, '+', isFlexibleCheckOfMsLevelPolarity);
            case MsPolarity.Negative: return Get_BPC((uint)msLevel, '-', isFlexibleCheckOfMsLevelPolarity);
            case MsPolarity.NC: return Get_BPC((uint)msLevel, (char)0, true);
            default: return Get_BPC((uint)msLevel, (char)0, isFlexibleCheckOfMsLevelPolarity);
            }
        }
        public List<double[]> Get_BPC(uint msLevel, char polarity) { return Get_BPC(msLevel, polarity, false); }    // msLevel = 0 means all MS levels
        public List<double[]> Get_BPC(uint msLevel, char polarity, bool isFlexibleCheckOfMsLevelPolarity)    // msLevel = 0 means all MS levels
        {
            // The same whole-function pass as Get_TIC, but the base-peak chromatogram is returned
            // instead of the total-ion one.
            return RetrieveRange_Raw(null, 0, msLevel, polarity, true, true, false, isFlexibleCheckOfMsLevelPolarity).BasePeak.MassChro;
        }
        /// <summary>
        /// Get the extracted ion current (XIC) specifed by the mz tolerance. (All MS levels by default, either positive or negative. )
        /// </summary>
        public List<double[]> Get_XIC(double mz, double tolerance) { return Get_XIC(mz, tolerance, 0u, (char)0); }   // msLevel = 0 means all MS levels
        public List<double[]> Get_XIC(double mz, double tolerance, MsPolarity polarity) { return Get_XIC(mz, tolerance, 0, polarity); }    // msLevel = 0 means all MS levels
        public List<double[]> Get_XIC(double mz, double tolerance, int msLevel, MsPolarity polarity) { return Get_XIC(mz, tolerance, msLevel, polarity, false); }    // msLevel = 0 means all MS levels
        public List<double[]> Get_XIC(double mz, double tolerance, int msLevel, MsPolarity polarity, bool isFlexibleCheckOfMsLevelPolarity)
        {
            // Uses the same polarity mapping as Get_TIC and Get_BPC.
            switch (polarity) {
            case MsPolarity.Positive: return Get_XIC(mz, tolerance, (uint)msLevel, '+', isFlexibleCheckOfMsLevelPolarity);
            case MsPolarity.Negative: return Get_XIC(mz, tolerance, (uint)msLevel, '-', isFlexibleCheckOfMsLevelPolarity);
            case MsPolarity.NC: return Get_XIC(mz, tolerance, (uint)msLevel, (char)0, true);
            default: return Get_XIC(mz, tolerance, (uint)msLevel, (char)0, isFlexibleCheckOfMsLevelPolarity);
            }
        }
        public List<double[]> Get_XIC(double mz, double tolerance, uint msLevel, char polarity) { return Get_XIC(mz, tolerance, msLevel, polarity, false); }   // msLevel = 0 means all MS levels
        public List<double[]> Get_XIC(double mz, double tolerance, uint msLevel, char polarity, bool isFlexibleCheckOfMsLevelPolarity)  // msLevel = 0 means all MS levels
        {
            double mz_ = mz;
            // The window is centred on mz and its total width is tolerance. For example, mz 500
            // with tolerance 0.2 gives 499.9 to 500.1.
            MZ_RANGE mzRng = new MZ_RANGE(mz_ - 0.5 * tolerance, mz_ + 0.5 * tolerance);

            // Scans that have no peak inside the window are still kept, because includeZero is
            // true.
            BRANOTOR_Scan raw = RetrieveRange_Raw(mzRng, 0, msLevel, polarity, true, true, false, isFlexibleCheckOfMsLevelPolarity);
            // For MS and MS reference functions, mz is subtracted from the first value of each
            // base-peak point. Select builds new arrays, so the scan's own chromatogram is left
            // unchanged. Other function types get the base-peak chromatogram as it is.
            if (this.FuncType == BRANOTOR_FUNC_TYPE.BRANOTOR_FUNC_MS || this.FuncType == BRANOTOR_FUNC_TYPE.BRANOTOR_FUNC_MS_REFERENCE) {
                return raw.BasePeak.MassChro.Select(ch => new double[] { ch[0] - mz, ch[1] }).ToList();
            } else {
                return raw.BasePeak.MassChro;
            }
        }
        /// <summary>
        /// Get the spectrum at the specified scan number. The 1st element contains the base peak mz and intensity, the 2nd one contains -1 and the total ion count (TIC) of the spectrum.
        /// </summary>
        public List<double[]> Get_Spectrum(uint scanNum)
        {
            return Get_Spectrum(scanNum, MsPolarity.NC);
        }
        /// <summary>
        /// Throws ArgumentException when a found scan has the opposite polarity to Positive or
        /// Negative. NC and other values skip the check.
        /// </summary>
        public List<double[]> Get_Spectrum(uint scanNum, MsPolarity polarity)
        {
            BRANOTOR_Spectrum s = RetrieveScan_Raw(scanNum);
            switch (polarity) {
            case MsPolarity.Positive:
                if (s != null && s.Polarity != '+') throw new ArgumentException("scan no. " + scanNum + " has the polarity that conflicts with the specified polarity.");
                break;
            case MsPolarity.Negative:
                if (s != null && s.Polarity != '-') throw new ArgumentException("scan no. " + scanNum + " has the polarity that conflicts with the specified polarity.");
                break;
            }
            var ret = new List<double[]>();
            // A missing scan, including scan number 0, gives an empty list rather than an
            // exception.
            if (s != null) {
                ret.Add(new double[] { s.BasePeakMz, s.BasePeakInt });
                // -1 in the mz slot marks the TIC row, so callers skip the first two rows to reach
                // the peaks.
                ret.Add(new double[] { -1, s.TIC });
                foreach (BRANOTOR_PEAK_RAW p in s.Spectrum) {
                    ret.Add(new double[] { p.Mz, p.SigInt });
                }
            }
            return ret;
        }



        /// <summary>
        /// Each of these conversions delegates to the VLS index with this function's number. A null
        /// return means the index gave no match.
        /// </summary>
        public uint? RT2Scan(TimeSpan rt) { return rMes.DataStore.VLS.RT2Scan(FuncNo, rt); }
        public uint? RT2Scan(double RTmin) { return rMes.DataStore.VLS.RT2Scan(FuncNo, RTmin); }
        public uint? RT2Scan(TimeSpan rt, uint msLevel, char polarity) { return rMes.DataStore.VLS.RT2Scan(FuncNo, rt, msLevel, polarity); }
        public uint? RT2Scan(double RTmin, uint msLevel, char polarity) { return rMes.DataStore.VLS.RT2Scan(FuncNo, RTmin, msLevel, polarity); }
        public TimeSpan? Scan2RT(uint scanNum) { return rMes.DataStore.VLS.Scan2RT(FuncNo, scanNum); }
        public double? Scan2RTmin(uint scanNum) { return rMes.DataStore.VLS.Scan2RTmin(FuncNo, scanNum); }


        // ***********************************
        //   Get Scan(s) w/o copy
        // ***********************************
        /// <summary>
        /// RetrieveScan the spectrum by 'scan number'
        /// </summary>
        /// <param name="scanNum">scan number (1 .. TotalScans). Notice that the scan number starts from 1</param>
        /// <returns></returns>
        public BRANOTOR_Spectrum RetrieveScan_Raw(uint scanNum)
        {
            // Scan numbers start at 1, so 0 returns null without any lookup.
            if (scanNum == 0) return null;
            var vls = rMes.DataStore.VLS.GetEnt(FuncNo, scanNum);
            BRANOTOR_Spectrum ret = null;
            if (vls != null) {
                ret = rMes.DataStore.RDS.Load(vls.FPos);
            }
            return ret;
        }
        // ***********************************
        //   Extract Scan(s) with copy
        // ***********************************

        /// <summary>
        /// Get BRANOTOR_Scan (class)
        /// </summary>
        /// <param name="tmRng">RT range (null allowed for "Any RT")</param>
        /// <param name="mzRng">MZ range (null allowed for "all MZ")</param>
        /// <param name="minInt">described ealier. Use 0.0 allow any</param>
        /// <param name="msLevel">0 allow any scan</param>
        /// <param name="polarity">
        ///     '+' : only '+' scan(s) are valid
        ///     '-' : only '-' scan(s) are valid
        ///     ' ' : ' ' scan(s) are valid
        ///     (char)0: any</param>
        /// <param name="summaryOnly"> If TRUE, the returned BRANOTOR_Scan dose not have member BRANOTOR_PEAK_RAW[] contains spectrum (summary obly, that is, faster and smaller but less info.) </param>
        /// <returns></returns>
        public BRANOTOR_Scan RetrieveRange_Raw(RT_RANGE tmRng, MZ_RANGE mzRng, double minInt, uint msLevel, char polarity, bool summaryOnly)
        {
            return RetrieveRange_Raw(tmRng, mzRng, minInt, msLevel, polarity, summaryOnly, false);
        }
        public BRANOTOR_Scan RetrieveRange_Raw(RT_RANGE tmRng, MZ_RANGE mzRng, double minInt, uint msLevel, char polarity, bool summaryOnly, bool includeZero)
        {
            return RetrieveRange_Raw(tmRng, mzRng, minInt, msLevel, polarity, summaryOnly, includeZero, false, false);
        }
        /// <summary>
        /// With no RT range, the request goes to the whole-function mz overload. Otherwise, the
        /// matching scans from one or two RT windows are collected into a new BRANOTOR_ScanRaw.
        /// </summary>
        public BRANOTOR_Scan RetrieveRange_Raw(RT_RANGE tmRng, MZ_RANGE mzRng, double minInt, uint msLevel, char polarity, bool summaryOnly, bool includeZero, bool isRangeExcluded, bool isFlexibleCheckOfMsLevelPolarity)
        {
            if (tmRng == null) {
                return RetrieveRange_Raw(mzRng, minInt, msLevel, polarity, summaryOnly);
            } else {
                BRANOTOR_Scan ret = new BRANOTOR_ScanRaw(this, summaryOnly);
                    // Exclusion reads two windows into the same result: from 0 up to Min, and from
                    // Max to infinity. For example, 2 to 5 min reads 0 to 2 and then 5 onwards.
                    // isRangeExcluded also makes the mz range an exclusion.
                    if (isRangeExcluded) {
                        var tmRng1 = new RT_RANGE(0, tmRng.Min.TotalMinutes);
                        ret = RetrieveRange_Raw(ret, tmRng1, mzRng, minInt, msLevel, polarity, summaryOnly, includeZero, isRangeExcluded, isFlexibleCheckOfMsLevelPolarity);
                        var tmRng2 = new RT_RANGE(tmRng.Max.TotalMinutes , double.PositiveInfinity);
                        ret = RetrieveRange_Raw(ret, tmRng2, mzRng, minInt, msLevel, polarity, summaryOnly, includeZero, isRangeExcluded, isFlexibleCheckOfMsLevelPolarity);
                    } else {
                        ret = RetrieveRange_Raw(ret, tmRng, mzRng, minInt, msLevel, polarity, summaryOnly, includeZero, isRangeExcluded, isFlexibleCheckOfMsLevelPolarity);
                    }
                return ret;
            }
        }
        BRANOTOR_Scan RetrieveRange_Raw(BRANOTOR_Scan ret, RT_RANGE tmRng, MZ_RANGE mzRng, double minInt, uint msLevel, char polarity, bool summaryOnly, bool includeZero, bool isRangeExcluded, bool isFlexibleCheckOfMsLevelPolarity)
        {
            // Wraps the single mz range in a series marked as Include or Exclude, then hands it to
            // the series-based overload.
            var mzSeries = new MZ_RANGE_SERIES(mzRng, isRangeExcluded ? BRANOTOR_RangeOpt_InEx.Exclude : BRANOTOR_RangeOpt_InEx.Include);
            return RetrieveRange_Raw(ret, tmRng, mzSeries, minInt, msLevel, polarity, summaryOnly, includeZero, isFlexibleCheckOfMsLevelPolarity);
        }
        /// <summary>
        /// Adds the scans of one RT window to ret and returns the same object, so calls can be
        /// chained to fill one result.
        /// </summary>
        BRANOTOR_Scan RetrieveRange_Raw(BRANOTOR_Scan ret, RT_RANGE tmRng, MZ_RANGE_SERIES mzSeries, double minInt, uint msLevel, char polarity, bool summaryOnly, bool includeZero, bool isFlexibleCheckOfMsLevelPolarity)
        {
            // The index chooses the starting entry from Min, level and polarity. A null entry
            // means the window contributes nothing.
            VLS_Ent vls = rMes.DataStore.VLS.GetFirstEnt(FuncNo, tmRng.Min, msLevel, polarity);
            if (vls != null) {   // some found
                var rdss = rMes.DataStore.RDS.Load(vls.FPos);
                { // retrieve 1st spectrum
                    // Stopping at the first spectrum whose RT is past Max assumes RDS.LoadNext
                    // yields spectra in rising RT order after the one just loaded.
                    if (0 < rdss.RT.CompareTo(tmRng.Max)) {
                        return ret;
                    }
                    RestrictRange_Raw(ret, rdss, mzSeries, minInt, msLevel, polarity, includeZero, isFlexibleCheckOfMsLevelPolarity);
                    // retrieve remains
                    foreach (var rds in rMes.DataStore.RDS.LoadNext(true)) {
                        if (0 < rds.RT.CompareTo(tmRng.Max)) {
                            return ret;
                        }
                        RestrictRange_Raw(ret, rds, mzSeries, minInt, msLevel, polarity, includeZero, isFlexibleCheckOfMsLevelPolarity);
                    }
                }
            }
            return ret;
        }
        public BRANOTOR_Scan RetrieveRange_Raw(RT_RANGE_SERIES rtSeries, double minInt, uint msLevel, char polarity, bool summaryOnly, bool includeZero, bool isFlexibleCheckOfMsLevelPolarity)
        {
            // A null series or a whole selection reads every scan of the function. A series that
            // selects nothing returns an empty result.
            if (rtSeries == null || rtSeries.IsSelectedWhole) {
                return RetrieveRange_Raw(null, minInt, msLevel, polarity, summaryOnly, includeZero, false, isFlexibleCheckOfMsLevelPolarity);
            } else {
                BRANOTOR_Scan ret = new BRANOTOR_ScanRaw(this, summaryOnly);
                if (rtSeries.IsSelectedNone) {
                    return ret;
                ;} else {
                    // Each box has its own RT range and mz series, and all of them add to the same
                    // result.
                    foreach (RT_RANGE_BOX rtRng1 in rtSeries) {
                        ret = RetrieveRange_Raw(ret, rtRng1.RtRange, rtRng1.MzSeries, minInt, msLevel, polarity, summaryOnly, includeZero, isFlexibleCheckOfMsLevelPolarity);
                    }
                    return ret;
                }
            }
        }
        /// <summary>
        /// Filters one spectrum by level and polarity, trims it with RestrictRange, and adds the
        /// trimmed copy to ret. It returns null when the spectrum is rejected.
        /// </summary>
        BRANOTOR_Spectrum RestrictRange_Raw(BRANOTOR_Scan ret, BRANOTOR_Spectrum spec, MZ_RANGE_SERIES mzSeries, double minInt, uint msLevel, char polarity, bool includeZero, bool isFlexibleCheckOfMsLevelPolarity)
        {
            // A requested level or polarity of 0 accepts any spectrum. The flexible check also
            // accepts spectra whose own level or polarity is 0. For example, a request for level 2
            // rejects a level-0 spectrum in strict mode and accepts it in flexible mode.
            if (isFlexibleCheckOfMsLevelPolarity) {
                if (msLevel != 0 && spec.MsLevel != 0 && spec.MsLevel != msLevel) {
                    return null;
                }
                if (polarity != 0 && spec.Polarity != 0 && spec.Polarity != polarity) {
                    return null;
                }
            } else {
                if (msLevel != 0 && spec.MsLevel != msLevel) {
                    return null;
                }
                if (polarity != 0 && spec.Polarity != polarity) {
                    return null;
                }
            }
            BRANOTOR_Spectrum restricted = spec.RestrictRange(mzSeries, minInt);
            if (restricted != null) {
                // A trimmed spectrum with no peaks is added only when includeZero is set.
                if (includeZero || 0 < restricted.NumPeaks) {
                    ret.Add(restricted);
                }
            }
            return restricted;
        }
        
        /// <summary>
        /// RetrieveScan a range of scan within specified RT and MZ range. 
        /// </summary>
        /// <param name="tmRng">null means unlimited time range. Otherwise, time range is restricted by this value.</param>
        /// <param name="mzRng">null means unlimited mz range. Otherwise, mz range is restricted by this value.</param>
        /// <param name="minInt">low num cut. If a peak is less than this value, the peak is not included in the returned peaks.</param>
        /// <param name="summaryOnly">see RetrieveRange_Raw()</param>
        /// <returns>Bottom-layer format of spectras</returns>
        public BRANOTOR_Scan RetrieveRange_Raw(RT_RANGE tmRng, MZ_RANGE mzRng, double minInt, bool summaryOnly)
        {
            // This overload asks for MS level 1, while most other short overloads pass 0 for any
            // level.
            return RetrieveRange_Raw(tmRng, mzRng, minInt, 1, (char)0, summaryOnly);
        }
        public BRANOTOR_Scan RetrieveRange_Raw(MZ_RANGE mzRng, double minInt, uint msLevel, char polarity, bool summaryOnly)
        {
            return RetrieveRange_Raw(mzRng, minInt, msLevel, polarity, summaryOnly, false);
        }
        public BRANOTOR_Scan RetrieveRange_Raw(MZ_RANGE mzRng, double minInt, uint msLevel, char polarity, bool summaryOnly, bool includeZero)
        {
            return RetrieveRange_Raw(mzRng, minInt, msLevel, polarity, summaryOnly, includeZero, false, false);
        }
        public BRANOTOR_Scan RetrieveRange_Raw(MZ_RANGE mzRng, double minInt, uint msLevel, char polarity, bool summaryOnly, bool includeZero, bool isRangeExcluded, bool isFlexibleCheckOfMsLevelPolarity)
        {
            BRANOTOR_Scan ret = new BRANOTOR_ScanRaw(this, summaryOnly);
            // Positions the RDS reader on this function before the enumeration below. The loop
            // depends on that position.
            rMes.DataStore.RDS.LoadNext(FuncNo);
            var mzSeries = new MZ_RANGE_SERIES(mzRng, isRangeExcluded ? BRANOTOR_RangeOpt_InEx.Exclude : BRANOTOR_RangeOpt_InEx.Include);
            foreach (var rds in rMes.DataStore.RDS.LoadNext()) {
                RestrictRange_Raw(ret, rds, mzSeries, minInt, msLevel, polarity, includeZero, isFlexibleCheckOfMsLevelPolarity);    // assumtion that all .VLD sza are the same for same FuncNo
            }
        
            return ret;
        }
        public BRANOTOR_Scan RetrieveRange_Raw(MZ_RANGE mzRng, double minInt, bool summaryOnly)
        {
            // The short overloads from here on fill in defaults: minimum intensity 0, MS level 0
            // and polarity (char)0, all of which accept everything.
            return RetrieveRange_Raw(mzRng, minInt, 0, (char)0, summaryOnly);
        }
        public BRANOTOR_Scan RetrieveRange_Raw(RT_RANGE tmRng, MZ_RANGE mzRng, uint msLevel, char polarity, bool summaryOnly)
        {
            return RetrieveRange_Raw(tmRng, mzRng, 0, msLevel, polarity, summaryOnly);
        }
        public BRANOTOR_Scan RetrieveRange_Raw(RT_RANGE tmRng, double minInt, uint msLevel, char polarity, bool summaryOnly)
        {
            return RetrieveRange_Raw(tmRng, null, minInt, msLevel, polarity, summaryOnly);
        }
        public BRANOTOR_Scan RetrieveRange_Raw(MZ_RANGE mzRng, uint msLevel, char polarity, bool summaryOnly, bool includeZero)
        {
            return RetrieveRange_Raw(mzRng, 0, msLevel, polarity, summaryOnly, includeZero);
        }
        public BRANOTOR_Scan RetrieveRange_Raw(MZ_RANGE mzRng, uint msLevel, char polarity, bool summaryOnly)
        {
            return RetrieveRange_Raw(mzRng, 0, msLevel, polarity, summaryOnly);
        }
        public BRANOTOR_Scan RetrieveRange_Raw(double minInt, uint msLevel, char polarity, bool summaryOnly)
        {
            return RetrieveRange_Raw((MZ_RANGE)null, minInt, msLevel, polarity, summaryOnly);
        }
        public BRANOTOR_Scan RetrieveRange_Raw(uint msLevel, char polarity, bool summaryOnly, bool includeZero)
        {
            return RetrieveRange_Raw(null, 0, msLevel, polarity, summaryOnly, includeZero);
        }
        public BRANOTOR_Scan RetrieveRange_Raw(uint msLevel, char polarity, bool summaryOnly)
        {
            return RetrieveRange_Raw((MZ_RANGE)null, 0, msLevel, polarity, summaryOnly);
        }
        public BRANOTOR_Scan RetrieveRange_Raw(RT_RANGE tmRng, MZ_RANGE mzRng, bool summaryOnly)
        {
            return RetrieveRange_Raw(tmRng, mzRng, 0, 0, (char)0, summaryOnly);
        }
        public BRANOTOR_Scan RetrieveRange_Raw(RT_RANGE tmRng, double minInt, bool summaryOnly)
        {
            return RetrieveRange_Raw(tmRng, null, minInt, 0, (char)0, summaryOnly);
        }
        public BRANOTOR_Scan RetrieveRange_Raw(MZ_RANGE mzRng, bool summaryOnly)
        {
            return RetrieveRange_Raw(mzRng, 0, 0, (char)0, summaryOnly);
        }
        public BRANOTOR_Scan RetrieveRange_Raw(double minInt, bool summaryOnly)
        {
            return RetrieveRange_Raw((MZ_RANGE)null, minInt, 0, (char)0, summaryOnly);
        }
        public BRANOTOR_Scan RetrieveRange_Raw(bool summaryOnly)
        {
            return RetrieveRange_Raw((MZ_RANGE)null, 0, 0, (char)0, summaryOnly);
        }
        public BRANOTOR_Scan RetrieveRange_Raw(RT_RANGE tmRng, MZ_RANGE mzRng)
        {
            return RetrieveRange_Raw(tmRng, mzRng, 0, false);
        }
        public BRANOTOR_Scan RetrieveRange_Raw(RT_RANGE tmRng, double minInt)
        {
            return RetrieveRange_Raw(tmRng, null, minInt, false);
        }
        public BRANOTOR_Scan RetrieveRange_Raw(MZ_RANGE mzRng)
        {
            return RetrieveRange_Raw(mzRng, 0, false);
        }
        public BRANOTOR_Scan RetrieveRange_Raw(double minInt)
        {
            return RetrieveRange_Raw((MZ_RANGE)null, minInt, false);
        }


        public int GetScanCount()
        {
            // Returns the highest scan number among this function's index entries, not a count of
            // entries. Enumerable.Max throws InvalidOperationException when the function has no
            // entries.
            return (int)rMes.DataStore.VLS.GetVLS().Where(Check).Max(_ => _.ScanNum);
        }

        /// <summary>
        /// funcNo is not read; both overloads summarise every scan of this function.
        /// </summary>
        public BRANOTOR_Scan WholeRawSummary(int funcNo)
        {
            return RetrieveRange_Raw(true);
        }
        public BRANOTOR_Scan WholeRawSummary()
        {
            return RetrieveRange_Raw(true);
        }

        /// <summary>
        /// A lazy iterator: nothing is read until enumeration starts. It loads the first entry of
        /// this function by file position and then continues with RDS.LoadNext(), so its order
        /// follows the reader position set by that first Load.
        /// </summary>
        public IEnumerable<BRANOTOR_Spectrum> RetrieveAllScans_Raw()
        {
            VLS_Ent[] vlss = rMes.DataStore.VLS.GetVLS().Where(Check).ToArray();
            // A function with no index entries yields an empty sequence.
            if (vlss.Length == 0) yield break;
            {
                var ss = rMes.DataStore.RDS.Load(vlss[0].FPos);
                yield return ss;
                // retrieve remains
                foreach (var s in rMes.DataStore.RDS.LoadNext()) {
                    yield return s;
                }
            }
        }
        /// <summary>
        /// The filter used to select this function's entries from the shared VLS index.
        /// </summary>
        bool Check(VLS_Ent a)
        {
            return a.FuncNo == funcNumber;
        }
    }
    // *************** end of BRANOTOR_Function ***************
}
