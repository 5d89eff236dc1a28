/*
 * Holds the descriptive header of one BRANOTOR_Measurement: file names, creation and modification
 * times, and the raw instrument, separator, analyzer, detector and note text. It also holds MS and
 * MS/MS data-range summaries, a data unit and a function count. Structured properties such as
 * SampleID, PlatePosition, InstrumentMaker or MeasurementOperator are not written to the image.
 * InitMesHeaderMember clears them and rebuilds them from the raw note, instrument and analyzer
 * text, using regular expressions chosen by the text's leading characters. Both constructors and
 * FromVLImage end with that call. ToVLImage and FromVLImage write and read the persisted fields in
 * one fixed order, and the two must stay in step.
 */
using System.Text.RegularExpressions;

namespace Telrarel.BRANOTOR
{
    public partial class BRANOTOR_MesHeader
    {
        /// <summary>
        /// Created by the field initializer for every header, including the copying constructor,
        /// which does not take the previous header's unit. FromVLImage replaces it with one rebuilt
        /// from the image.
        /// </summary>
        public BRANOTOR_DATA_UNIT DataUnit = new BRANOTOR_DATA_UNIT();

        /// <summary>
        /// Starts an empty header: every raw text field is the empty string, both dates are the
        /// same current instant, the summaries are new empty ranges and the function count is zero.
        /// The parsed properties therefore all end up empty.
        /// </summary>
        internal BRANOTOR_MesHeader(BRANOTOR_Measurement parent)
        {
            DataFileName = string.Empty;
            SetCreateDateNow();
            Modified = false;
            OriginalPath = string.Empty;
            _InstrumentName = string.Empty;
            _SeparatorDesc = string.Empty;
            _AnalyzerDesc = string.Empty;
            _DetectorDesc = string.Empty;
            _Note = string.Empty;
            SmryMS = new BRANOTOR_DATA_RANGE();
            SmryMSMS = new BRANOTOR_DATA_RANGE();
            NumFunc = 0;
            owner = parent;
            InitMesHeaderMember();
        }

        /// <summary>
        /// Carries the file names, raw text fields, summary ranges and function count over from
        /// previousHdr. The dates are restamped to now instead of copied, Modified starts false,
        /// and the parsed properties are rebuilt from the copied text.
        /// </summary>
        internal BRANOTOR_MesHeader(BRANOTOR_Measurement parent, BRANOTOR_MesHeader previousHdr)
        {
            DataFileName = previousHdr.DataFileName;
            SetCreateDateNow();
            Modified = false;
            OriginalPath = previousHdr.OriginalPath;
            _InstrumentName = previousHdr._InstrumentName;
            _SeparatorDesc = previousHdr._SeparatorDesc;
            _AnalyzerDesc = previousHdr._AnalyzerDesc;
            _DetectorDesc = previousHdr._DetectorDesc;
            _Note = previousHdr._Note;
            SmryMS = previousHdr.SmryMS;
            SmryMSMS = previousHdr.SmryMSMS;
            NumFunc = previousHdr.NumFunc;
            owner = parent;
            InitMesHeaderMember();
        }

        /// <summary>
        /// Used by UpdateNumFunc to read the function count, so it must be set before that call;
        /// both constructors set it.
        /// </summary>
        internal BRANOTOR_Measurement owner;

        public string DataFileName { get; set; }

        public System.DateTime CreatedDate { get; private set; }
        internal void setCreatedDate(System.DateTime date)
        {
            CreatedDate = date;
        }
        /// <summary>
        /// Reads the clock once and assigns it to both dates, so a freshly stamped header has
        /// CreatedDate equal to ModifiedDate.
        /// </summary>
        protected internal void SetCreateDateNow()
        {
            System.DateTime now = System.DateTime.Now;
            ModifiedDate = now;
            CreatedDate = now;
        }

        public System.DateTime ModifiedDate { get; private set; }
        internal void setModifiedDate(System.DateTime date)
        {
            ModifiedDate = date;
        }
        /// <summary>
        /// Moves only ModifiedDate; CreatedDate keeps its value.
        /// </summary>
        protected internal void SetUpdateDateNow()
        {
            ModifiedDate = System.DateTime.Now;
        }

        /// <summary>
        /// Not part of the image, so a header loaded by FromVLImage keeps whatever value it already
        /// had.
        /// </summary>
        public bool Modified { get; private set; }
        internal void setModified(bool modified)
        {
            Modified = modified;
        }

        public string OriginalPath { get; set; }

        /// <summary>
        /// Recomputed from OriginalPath on every read; an empty path gives an empty name and a null
        /// path gives null.
        /// </summary>
        public string OriginalFile
        {
            get
            {
                return System.IO.Path.GetFileName(OriginalPath);
            }
        }

        /// <summary>
        /// Raw text that the parsers read. Assigning these setters does not re-run the parsing, so
        /// SampleID and the other derived properties stay stale until InitMesHeaderMember runs
        /// again.
        /// </summary>
        public string _InstrumentName { get; set; }
        public string _SeparatorDesc { get; set; }
        public string _AnalyzerDesc { get; set; }
        public string _DetectorDesc { get; set; }

        /*********************************************************
         *                      Note欄の解析
         *********************************************************/
        public string _Note { get; set; }

        /*********************************************************
         *                      測定機能の数
         ********************************************************/
        private int NumFunc { get; set; }
        internal int getNumFunc() { return NumFunc; }
        internal void setNumFunc(int num) { NumFunc = num; }
        /// <summary>
        /// Copies the count from the owning measurement; it is persisted by ToVLImage and restored
        /// by FromVLImage.
        /// </summary>
        protected internal void UpdateNumFunc()
        {
            NumFunc = owner.FunctionCount;
        }

        /*********************************************************
         *                  データ範囲
         ********************************************************/
        public BRANOTOR_DATA_RANGE SmryMS { get; private set; }
        internal void setSmryMS(BRANOTOR_DATA_RANGE range)
        {
            SmryMS = range;
        }
        public BRANOTOR_DATA_RANGE SmryMSMS { get; private set;}
        internal void setSmryMSMS(BRANOTOR_DATA_RANGE range)
        {
            SmryMSMS = range;
        }
        /// <summary>
        /// Built anew on each read with the range + operator, so it is neither stored nor written
        /// to the image.
        /// </summary>
        public BRANOTOR_DATA_RANGE SmryAll
        {
            get
            {
                return SmryMS + SmryMSMS;
            }
        }

        /*********************************************************
         *                   プロパティ
         *********************************************************/
        //Note欄の構文解析
        public string SampleID { get; private set; }
        private void Set_SampleID(string val) { SampleID = val; }
        public string SampleName { get; private set; }
        private void Set_SampleName(string val) { SampleName = val; }
        public string VialPosition { get; private set; }
        private void Set_VialPosition(string val) { VialPosition = val; }
        public string PlatePosition { get; private set; }
        private void Set_PlatePosition(string val) { PlatePosition = val; }
        public string PlateCode { get; private set; }
        private void Set_PlateCode(string val) { PlateCode = val; }
        public string RackPosition { get; private set; }
        private void Set_RackPosition(string val) { RackPosition = val; }
        public string RackCode { get; private set; }
        private void Set_RackCode(string val) { RackCode = val; }
        public string AcquisitionMethod { get; private set; }
        private void Set_AcquisitionMethod(string val) { AcquisitionMethod = val; }
        public string ProcessMethod { get; private set; }
        private void Set_ProcessMethod(string val) { ProcessMethod = val; }
        public string TrayName { get; private set; }
        private void Set_TrayName(string val) { TrayName = val; }

        //Instrument欄の構文解析
        public string InstrumentName { get; private set; }
        private void Set_InstrumentName(string val) { InstrumentName = val; }
        public string InstrumentMaker { get; private set; }
        private void Set_InstrumentMaker(string val) { InstrumentMaker = val; }

        //Analyzer欄の構文解析
        public string MeasurementOperator { get; private set; }
        private void Set_MeasurementOperator(string val) { MeasurementOperator = val; }
        public string MeasurementDate { get; private set; }
        private void Set_MeasurementDate(string val) { MeasurementDate = val; }
        public string MeasurementCreatedOperator { get; private set; }
        private void Set_MeasurementCreatedOperator(string val) { MeasurementCreatedOperator = val; }
        public string MeasurementCreatedDate { get; private set; }
        private void Set_MeasurementCreatedDate(string val) { MeasurementCreatedDate = val; }
        public string MeasurementModifiedOperator { get; private set; }
        private void Set_MeasurementModifiedOperator(string val) { MeasurementModifiedOperator = val; }
        public string MeasurementModifiedDate { get; private set; }
        private void Set_MeasurementModifiedDate(string val) { MeasurementModifiedDate = val; }

        /// <summary>
        /// Every derived property is reset to empty before parsing, so values from an earlier parse
        /// never survive. A field that no pattern matches reads as empty, not null.
        /// </summary>
        private void InitMesHeaderMember()
        {
            string Smpl = string.Empty;
            Set_SampleID(Smpl);
            Set_SampleName(Smpl);
            Set_VialPosition(Smpl);
            Set_TrayName(Smpl);
            Set_PlatePosition(Smpl);
            Set_PlateCode(Smpl);
            Set_RackPosition(Smpl);
            Set_RackCode(Smpl);
            Set_AcquisitionMethod(Smpl);
            Set_ProcessMethod(Smpl);

            //計測器情報取得
            string InstNm = string.Empty;
            Set_InstrumentName(InstNm);
            string InstMkr = string.Empty;
            Set_InstrumentMaker(InstMkr);

            //計測者情報取得

            string MesOpr = string.Empty;
            Set_MeasurementOperator(MesOpr);
            string MesDt = string.Empty;
            Set_MeasurementDate(MesDt);
            string MesCrOpr = string.Empty;
            Set_MeasurementCreatedOperator(MesCrOpr);
            string MesCrDt = string.Empty;
            Set_MeasurementCreatedDate(MesCrDt);
            string MesMdOpr = string.Empty;
            Set_MeasurementModifiedOperator(MesMdOpr);
            string MesMdDt = string.Empty;
            Set_MeasurementModifiedDate(MesMdDt);

            // Note parsing runs first and analyzer parsing runs last. Where two parsers set the
            // same property, as InstrumentName is set by both the instrument and the analyzer
            // parsers, the later one wins.
            Set_Note(_Note);
            Set_InstrumentInformation();
            Set_AnalyzerInformation();
        }
        
        /// <summary>
        /// Chooses a pattern set by the note's first characters and fills the sample, vial, plate,
        /// rack and tray properties from it. If no sample name results, it falls back to keyword
        /// searches at the end.
        /// </summary>
        private void Set_Note(string str_Note)
        {
            if (_Note == null || _Note == string.Empty) return;
            // Padding to six characters keeps the Substring(0, 6) prefix tests from throwing on
            // notes shorter than six characters.
            string head = str_Note.PadRight(6);
            string smpl = null;
            if (head.Substring(0, 4) == "LCM:")
            {
                // Group 1 runs from the prefix up to the first "File:", and group 2 is "File:"
                // itself and everything after it on the line.
                Regex rg = new Regex(@"(LCM:\d*.*?)(File:.*)");
                Match m = rg.Match(str_Note);
                if (m.Success)
                {
                    smpl = m.Groups[1].Value;
                    // SampleName keeps the literal "File:" prefix; for "LCM:12 Vial:5: Plate(2)-7
                    // Rack(3)-9 S01 File:abc" it becomes "File:abc".
                    Set_SampleName(m.Groups[2].Value);

                    if (smpl != null && smpl != string.Empty)
                    {
                        // The vial, plate and rack tokens are each read from their first match.
                        // Replace then removes every match, so only the leftover text becomes the
                        // SampleID.
                        Regex vl = new Regex(@"Vial:.*?(\d+):");
                        Match vlm = vl.Match(smpl);
                        if (vlm.Success)
                        {
                            Set_VialPosition(vlm.Groups[1].Value);
                            smpl = vl.Replace(smpl, string.Empty);
                        }
                        Regex plt = new Regex(@"Plate\((\d+)\)-(\d+)");
                        Match pltm = plt.Match(smpl);
                        if (pltm.Success)
                        {
                            Set_PlatePosition(pltm.Groups[1].Value);
                            Set_PlateCode(pltm.Groups[2].Value);
                            smpl = plt.Replace(smpl, string.Empty);
                        }
                        Regex rck = new Regex(@"Rack\((\d+)\)-(\d+)");
                        Match rckm = rck.Match(smpl);
                        if (rckm.Success)
                        {
                            Set_RackPosition(rckm.Groups[1].Value);
                            Set_RackCode(rckm.Groups[2].Value);
                            smpl = rck.Replace(smpl, string.Empty);
                        }
                        // Continuing the example, the ID is the group 1 text with the vial, plate
                        // and rack tokens cut out. It is "LCM:12" and "S01" with the surrounding
                        // spaces kept, and PlatePosition, PlateCode, RackPosition and RackCode are
                        // 2, 7, 3 and 9.
                        Set_SampleID(smpl);
                    }
                    else
                    {
                        Set_SampleID(string.Empty);
                    }
                }
            }
            else if (head.Substring(0, 6) == "GasTof")
            {
                Regex rg = new Regex(@"(GasTof\d*.*?)(File:.*)");
                Match m = rg.Match(str_Note);
                if (m.Success)
                {
                    smpl = m.Groups[1].Value;
                    Set_SampleName(m.Groups[2].Value);
                    if (smpl != null && smpl != string.Empty)
                    {
                        Regex vl = new Regex(@"Vial:.*?(\d+):");
                        Match vlm = vl.Match(smpl);
                        if (vlm.Success)
                        {
                            Set_VialPosition(vlm.Groups[1].Value);
                            smpl = vl.Replace(smpl, string.Empty);
                        }
                        // The vial token is removed before this runs, so TrayName is everything
                        // after "Method:" to the end of the line with no vial token in it.
                        Regex mth = new Regex(@"Method:(.*)");
                        Match mthm = mth.Match(smpl);
                        if (mthm.Success)
                        {
                            Set_TrayName(mthm.Groups[1].Value);
                            smpl = mth.Replace(smpl, string.Empty);
                        }
                        Set_SampleID(smpl);
                    }
                    else
                    {
                        Set_SampleID(string.Empty);
                    }
                }
            }
            else if (head.Substring(0, 3) == "UV:")
            {
                // Group 1 is always the literal "UV:", and PlateCode takes whatever follows the
                // first ".lcd:".
                Regex rg = new Regex(@"(UV:):*(.*?\.lcd:)(.*)");
                Match m = rg.Match(str_Note);
                if (m.Success)
                {
                    smpl = m.Groups[1].Value;
                    Set_PlateCode(m.Groups[3].Value);
                    if (smpl != null && smpl != string.Empty)
                    {
                        Set_SampleID(smpl);
                        Set_SampleName(smpl);
                    }
                }
            }
            else if (head.Substring(0, 6) == "")
            {
                Regex rg = new Regex("");
                Regex ign = new Regex("");
                Regex rckc = new Regex("");
                Regex rckp = new Regex("");
                Regex pltc = new Regex("");
                Regex pltp = new Regex("");
                Match m = rg.Match(str_Note);
                if (m.Success)
                {
                    smpl = m.Groups[1].Value;
                    string smplName = m.Groups[2].Value;
                    if (smpl != null && smpl != string.Empty)
                    {
                        if (ign.Match(smpl).Success)
                        {
                            smpl = ign.Replace(smpl, string.Empty);
                        }
                        Match rckcm = rckc.Match(smpl);
                        if (rckcm.Success)
                        {
                            Set_RackCode(rckcm.Groups[1].Value);
                            smpl = rckc.Replace(smpl, string.Empty);
                        }
                        Match rckpm = rckp.Match(smpl);
                        if (rckpm.Success)
                        {
                            Set_RackPosition(rckpm.Groups[1].Value);
                            smpl = rckp.Replace(smpl, string.Empty);
                        }
                        Match pltcm = pltc.Match(smpl);
                        if (pltcm.Success)
                        {
                            Set_PlateCode(pltcm.Groups[1].Value);
                            smpl = pltc.Replace(smpl, string.Empty);
                        }
                        Match pltpm = pltp.Match(smpl);
                        if (pltpm.Success)
                        {
                            Set_PlatePosition(pltpm.Groups[1].Value);
                            smpl = pltp.Replace(smpl, string.Empty);
                        }
                        Set_SampleID(smpl);
                    }
                    else
                    {
                        Set_SampleID(string.Empty);
                        Set_RackPosition(string.Empty);
                        Set_RackCode(string.Empty);
                        Set_PlatePosition(string.Empty);
                        Set_PlateCode(string.Empty);
                    }
                    if (smplName != null && smplName != string.Empty)
                    {
                        Set_SampleName(smplName);
                    }
                    else
                    {
                        Set_SampleName(string.Empty);
                    }
                }
            }
            else if (head.Substring(0, 4) == "CTF:")
            {
                // Every token group is optional, so a match succeeds on any note starting with
                // "CTF:" and the groups may be empty. Blank captures are therefore skipped, not
                // stored.
                Regex rg = new Regex(@"CTF:\d*.*?(?:Vial:\d*)*.*?(?:Plate:([^-]*)-)*.*?(?:Rack:(\d+)-([^-]*)-)*.*?(?:Plate:([^-]*)-)*.*?(?:Rack:(\d+)-([^-]*)-)*.*?(?:Acq:([^-]*)-)*.*?");
                Match m = rg.Match(str_Note);
                if (m.Success)
                {
                    string smplName = m.Groups[1].Value;
                    if (!string.IsNullOrWhiteSpace(smplName))
                    {
                        Set_SampleName(smplName);
                    }
                    // Group 3 is the text after the first "Rack:<digits>-", up to the next hyphen.
                    string smplId = m.Groups[3].Value;
                    if (!string.IsNullOrWhiteSpace(smplId))
                    {
                        Set_SampleID(smplId);
                    }
                    string sampleName = m.Groups[4].Value;
                    // SampleName was reset to empty by InitMesHeaderMember, so the second Plate
                    // value is used only when group 1 gave no name.
                    if (string.IsNullOrEmpty(SampleName) && !string.IsNullOrWhiteSpace(sampleName))
                    {
                        Set_SampleName(sampleName);
                    }
                }
            }
            else if (head.Substring(0, 6) == "Status")
            {
                // The prefix test guarantees at least six characters, so Substring(6) is safe. For
                // "Status: run" both ID and name become ": run".
                smpl = str_Note.Substring(6);
                Set_SampleName(smpl);
                Set_SampleID(smpl);
            }
            else if (head.Substring(0, 4) == "MS/M")
            {
                // SampleID is the text inside the quoted "N:" field, and SampleName runs from the
                // next opening quote to the end of the line. PlateCode receives the literal
                // "N/R/M" token that the pattern requires.
                Regex rg = new Regex(@"(?:MS/MS|MS\(TOF\)):\d*\s+""N:([^""]+)""\s+""(.*?(?:ISIS|ACQUITY)\s+.*?(N/R/M)\s\w*$)");
                Match m = rg.Match(str_Note);
                if (m.Success)
                {
                    Set_SampleID(m.Groups[1].Value);
                    Set_SampleName(m.Groups[2].Value);
                    Set_PlateCode(m.Groups[3].Value);

                    Regex rg_2 = new Regex(@"(?:MS/MS|MS\(TOF\)):\d*\s+""N:([^""]+)""\s+""(.*?)""");
                    Match pm = rg_2.Match(PlateCode);
                    if (pm.Success)
                    {
                        Set_PlatePosition(pm.Groups[1].Value);
                        Set_VialPosition(pm.Groups[2].Value);
                    }
                }
            }
            else if (head.Substring(0, 4) == "MS-D")
            {
                // The greedy group 2 leaves exactly two whitespace-separated parts for group 3.
                // "MS-D alpha beta gamma delta" gives SampleName "alpha beta", and SampleID is
                // always the literal "MS-D".
                Regex rg = new Regex(@"(MS-D)\s(.*)\s(.*\s.*)");
                Match m = rg.Match(str_Note);
                if (m.Success)
                {
                    Set_SampleID(m.Groups[1].Value);
                    Set_SampleName(m.Groups[2].Value);
                }
            }
            // Runs after any prefix branch, including notes with no known prefix. A "test:"
            // capture is preferred and stops the search; "CATEGORY:" is tried only if it is
            // absent.
            if (SampleName == string.Empty)
            {
                // "test:([^)]+)"
                Regex rg = new Regex(@"test:([^)]+)");
                Match m = rg.Match(str_Note);
                if (m.Success)
                {
                    Set_SampleName(m.Groups[1].Value);
                    return;
                }
                // "CATEGORY:([^)]+)"
                rg = new Regex(@"CATEGORY:([^)]+)");
                m = rg.Match(str_Note);
                if (m.Success)
                {
                    Set_SampleName(m.Groups[1].Value);
                    return;
                }
            }
        }

        /// <summary>
        /// Splits the raw instrument text into maker and name; InstrumentMaker stays empty unless
        /// one of the two patterns matches.
        /// </summary>
        private void Set_InstrumentInformation()
        {
            if (_InstrumentName == null || _InstrumentName == string.Empty) return;
            // On a match of this "%Device:" pattern, one of the two branches sets maker and name
            // from the groups and returns, so the vendor check below is not tried.
            Regex rg = new Regex(@"(%Device):\s+(\w+)\s((.*)\/(.*))");
            Match m = rg.Match(_InstrumentName);
            if (m.Success)
            {
                if (m.Groups[1].Value == "%Device:" && m.Groups[2].Value == "LC-MS/MS")
                {
                    Set_InstrumentMaker(m.Groups[1].Value);
                    Set_InstrumentName(m.Groups[3].Value);
                    return;
                }
                else
                {
                    Set_InstrumentMaker(m.Groups[1].Value);
                    Set_InstrumentName(m.Groups[2].Value);
                    return;
                }
            }
            // Anchored with ^, so the vendor word must start the text. "AGILEN" and "Agilent" are
            // both accepted, and the match is case-sensitive. The vendor word is the maker and the
            // rest the model.
            Regex RgAgl = new Regex(@"(^AGILEN|^Agilent)\s+(.*)");
            Match MchAgl = RgAgl.Match(_InstrumentName);
            if (MchAgl.Success)
            {
                Set_InstrumentMaker(MchAgl.Groups[1].Value);
                Set_InstrumentName(MchAgl.Groups[2].Value);
                return;
            }
            // Unrecognised text becomes the instrument name unchanged.
            Set_InstrumentName(_InstrumentName);
        }
        /// <summary>
        /// Fills the acquisition, process, operator and date properties from the analyzer text,
        /// again chosen by its padded leading characters. A branch whose pattern does not match
        /// leaves those properties empty.
        /// </summary>
        private void Set_AnalyzerInformation()
        {
            if (_AnalyzerDesc == null || _AnalyzerDesc == string.Empty) return;
            string head = _AnalyzerDesc.PadRight(6);
            Match m;
            if (head.Substring(0, 4) == "LCM:")
            {
                // Group 1 runs through the first ":\" after the LCM number, group 2 is the next
                // path segment and group 3 the one after it; group 4 is the rest.
                Regex rg = new Regex(@"(LCM:\d+\W*:\\)([-\w]*.\w*)\\(\w*)(.*)");
                m = rg.Match(_AnalyzerDesc);
                if (m.Success)
                {
                    Set_AcquisitionMethod(m.Groups[1].Value);
                    Set_ProcessMethod(m.Groups[2].Value);
                    // The remainder is scanned only when the third segment is exactly "Analyzer".
                    if (m.Groups[3].Value == "Analyzer")
                    {
                        string element = m.Groups[4].Value;
                        Regex rg2 = new Regex(@"(User):\s\w+.*?(Tray|Lot)-(\w+)");
                        MatchCollection matches = rg2.Matches(element);
                        // Every match has the key "User", so each one overwrites InstrumentName
                        // and the last match wins. This also replaces the name set by
                        // Set_InstrumentInformation.
                        foreach (Match match in matches)
                        {
                            string key = match.Groups[1].Value;
                            switch (key)
                            {
                                case "User":
                                    Set_InstrumentName(match.Groups[2].Value);
                                    break;
                                case "Tray":
                                    Set_MeasurementDate(match.Groups[2].Value);
                                    break;
                            }
                        }
                    }
                }
            }
            else if (head.Substring(0, 6) == "GasTof")
            {
                // The text must end its recognised part with ",Save Data:". The one operator word
                // fills the created, modified and measurement operators, and the date and time,
                // joined by a space, fill all three dates.
                Regex rg = new Regex(@"(GasTof.*\.lcd)\s(\w+),\s(\d{2}/\d{2}/\d{4})\s(\d{2}:\d{2}:\d{2})\s(.*),(Save\sData:)");
                m = rg.Match(_AnalyzerDesc);
                if (m.Success)
                {
                    Set_AcquisitionMethod(m.Groups[1].Value);
                    Set_MeasurementCreatedOperator(m.Groups[2].Value);
                    Set_MeasurementModifiedOperator(m.Groups[2].Value);
                    Set_MeasurementCreatedDate(m.Groups[3].Value + " " + m.Groups[4].Value);
                    Set_MeasurementModifiedDate(m.Groups[3].Value + " " + m.Groups[4].Value);
                    Set_MeasurementOperator(MeasurementCreatedOperator);
                    Set_MeasurementDate(MeasurementCreatedDate);
                    return;
                }
            }
            else if (head.Substring(0, 6) == "" || head.Substring(0, 4) == "CTF:")
            {
                // For CTF: text, the pattern skips two colon-separated fields, then takes a word,
                // a dd/dd/dddd date and an hh:mm:ss time. These go to AcquisitionMethod,
                // MeasurementOperator and MeasurementDate in that order.
                Regex rg = new Regex(@"^[^:]*:[^:]*:(\w+),\s(\d{2}/\d{2}/\d{4})\s(\d{2}:\d{2}:\d{2})");
                m = rg.Match(_AnalyzerDesc);
                if (m.Success)
                {
                    Set_AcquisitionMethod(m.Groups[1].Value);
                    Set_MeasurementOperator(m.Groups[2].Value);
                    Set_MeasurementDate(m.Groups[3].Value);
                    return;
                }
            }
            else if (head.Substring(0, 6) == "Status")
            {
                // The date and the hh:mm time are joined by a space for both the created date and
                // the measurement date; the rest of the line becomes the operator.
                Regex rg = new Regex(@"Created:\s+(\d{2}/\d{2}/\d{4})\s+(\d{2}:\d{2})\s+(.*)");
                m = rg.Match(_AnalyzerDesc);
                if (m.Success)
                {
                    Set_MeasurementCreatedDate(m.Groups[1].Value + " " + m.Groups[2].Value);
                    Set_MeasurementOperator(m.Groups[3].Value);
                    Set_MeasurementDate(m.Groups[1].Value + " " + m.Groups[2].Value);
                    return;
                }
            }
            else if (head.Substring(0, 4) == "MS/M")
            {
                // Same pattern as the note's MS/M branch: the quoted "N:" value goes to
                // AcquisitionMethod, the rest of the line to MeasurementOperator and the literal
                // "N/R/M" to MeasurementDate.
                Regex rg = new Regex(@"(?:MS/MS|MS\(TOF\)):\d*\s+""N:([^""]+)""\s+""(.*?(?:ISIS|ACQUITY)\s+.*?(N/R/M)\s\w*$)");
                m = rg.Match(_AnalyzerDesc);
                if (m.Success)
                {
                    Set_AcquisitionMethod(m.Groups[1].Value);
                    Set_MeasurementOperator(m.Groups[2].Value);
                    Set_MeasurementDate(m.Groups[3].Value);
                    return;
                }
            }
            else if (head.Substring(0, 4) == "UV:")
            {
                // AcquisitionMethod gets the literal "UV:", MeasurementOperator the text through
                // the first ".lcd:", and MeasurementDate what follows.
                Regex rg = new Regex(@"(UV:):*(.*?\.lcd:)(.*)");
                m = rg.Match(_AnalyzerDesc);
                if (m.Success)
                {
                    Set_AcquisitionMethod(m.Groups[1].Value);
                    Set_MeasurementOperator(m.Groups[2].Value);
                    Set_MeasurementDate(m.Groups[3].Value);
                    return;
                }
            }
        }

        /// <summary>
        /// Serialises the persisted fields in the fixed order FromVLImage reads them back. The
        /// derived properties and Modified are not written.
        /// </summary>
        internal VL_Data ToVLImage()
        {
            System.Text.Encoding enc = System.Text.Encoding.UTF8;
            // Encoding.GetByteCount throws on a null string, so none of these seven fields may be
            // null when this runs.
            int textBytes = enc.GetByteCount(DataFileName)
                + enc.GetByteCount(OriginalPath)
                + enc.GetByteCount(_InstrumentName)
                + enc.GetByteCount(_SeparatorDesc)
                + enc.GetByteCount(_AnalyzerDesc)
                + enc.GetByteCount(_DetectorDesc)
                + enc.GetByteCount(_Note);
            // Seven strings at 2 bytes each plus their UTF-8 bytes, 16 for the two long tick
            // values, 4 plus a header length for each of the three nested images, and 4 for
            // NumFunc. With all strings empty that is 46 + 2 × range header + unit header.
            uint size = (uint)(7 * 2 + textBytes + 16
                + 2 * (4 + BRANOTOR_DATA_RANGE.ImgHdrLen)
                + 4 + BRANOTOR_DATA_UNIT.ImgHdrLen
                + 4);

            VL_Data image = new VL_Data(size);
            image.PackData(DataFileName);
            image.PackData(CreatedDate.Ticks);
            image.PackData(ModifiedDate.Ticks);
            image.PackData(OriginalPath);
            image.PackData(_InstrumentName);
            image.PackData(_SeparatorDesc);
            image.PackData(_AnalyzerDesc);
            image.PackData(_DetectorDesc);
            image.PackData(_Note);
            // Each summary range and the data unit are serialised into their own image and packed
            // as nested parts.
            VL_Data msImage = SmryMS.ToVLImage();
            VL_Data msmsImage = SmryMSMS.ToVLImage();
            image.PackData(msImage);
            image.PackData(msmsImage);
            VL_Data unitImage = DataUnit.ToVLImage();
            image.PackData(unitImage);
            image.PackData(NumFunc);
            return image;
        }

        /// <summary>
        /// Reads in exactly the order ToVLImage writes, and any change to one side must be mirrored
        /// on the other. Unlike the constructors, the stored dates are restored rather than
        /// restamped.
        /// </summary>
        internal void FromVLImage(VL_Data image)
        {
            image.UnpackData();
            string text;
            System.DateTime date;
            image.UnpackData(out text);
            DataFileName = text;
            image.UnpackData(out date);
            CreatedDate = date;
            image.UnpackData(out date);
            ModifiedDate = date;
            image.UnpackData(out text);
            OriginalPath = text;
            image.UnpackData(out text);
            _InstrumentName = text;
            image.UnpackData(out text);
            _SeparatorDesc = text;
            image.UnpackData(out text);
            _AnalyzerDesc = text;
            image.UnpackData(out text);
            _DetectorDesc = text;
            image.UnpackData(out text);
            _Note = text;

            VL_Data part;
            image.UnpackData(out part);
            // The summaries and the data unit are rebuilt from their nested images, replacing the
            // existing objects.
            SmryMS = new BRANOTOR_DATA_RANGE(part);
            image.UnpackData(out part);
            SmryMSMS = new BRANOTOR_DATA_RANGE(part);
            image.UnpackData(out part);
            DataUnit = new BRANOTOR_DATA_UNIT(part);

            int num;
            image.UnpackData(out num);
            NumFunc = num;
            // Runs last because the parsers read the raw text fields just restored; the derived
            // properties are not in the image.
            InitMesHeaderMember();
        }

        /// <summary>
        /// Writes the raw fields, each summary, their SmryAll sum, both dates and the function
        /// count to the console.
        /// </summary>
        public void DumpHeader()
        {
            System.Console.WriteLine("");
            System.Console.WriteLine("", (object)OriginalPath);
            System.Console.WriteLine("", (object)DataFileName);
            System.Console.WriteLine("", (object)_InstrumentName);
            System.Console.WriteLine("", (object)_SeparatorDesc);
            System.Console.WriteLine("", (object)_AnalyzerDesc);
            System.Console.WriteLine("", (object)_DetectorDesc);
            System.Console.WriteLine("", (object)_Note);
            System.Console.WriteLine("");
            SmryMS.Dump();
            System.Console.WriteLine("");
            SmryMSMS.Dump();
            System.Console.WriteLine("");
            SmryAll.Dump();
            System.Console.WriteLine("", (object)CreatedDate);
            System.Console.WriteLine("", (object)ModifiedDate);
            System.Console.WriteLine("", (object)NumFunc);
            System.Console.WriteLine("");
        }
    }
}
