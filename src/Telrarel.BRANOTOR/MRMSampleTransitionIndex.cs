/*
 * Collects MRM transition entries, each built from a note and a description string by regular
 * expressions, and answers lookups over them. Internal code fills the list through AddTransition
 * and then calls SetReady(true); until then checkReady makes every public query throw, so that
 * order must be kept. Each query walks the list in insertion order, filters on name, masses,
 * compound or numbers, and drops repeats by recording seen keys in a dictionary, so results keep
 * first-seen order. A pair of masses that are both 0.0 marks an entry with no transition, and such
 * entries are left out of transition-based lists.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Telrarel.BRANOTOR;

namespace Telrarel.BRANOTOR
{
    public class MRMSampleTransitionIndex
    {
        /// <summary>
        /// Stays false until the filling code calls SetReady(true); every query checks it through
        /// checkReady.
        /// </summary>
        private bool ready;
        /// <summary>
        /// Entries kept in insertion order; subclasses index this list by position to pair extra
        /// per-entry data with each entry.
        /// </summary>
        protected List<MRMSampleTransitionElem> list = new List<MRMSampleTransitionElem>();
        /// <summary>
        /// The patterns come from StringLookup. transitionRegex must capture Q1 in group 1 and Q3
        /// in group 2, and the name and compound patterns capture their value in group 1.
        /// </summary>
        private Regex transitionRegex = new Regex(StringLookup.GetString(-859932498));
        private Regex sampleNameRegex = new Regex(StringLookup.GetString(-859932475));
        private Regex sampleNameAltRegex = new Regex(StringLookup.GetString(-859932432));
        private Regex compoundRegex = new Regex(StringLookup.GetString(-859932641));
        private Regex compoundAltRegex = new Regex(StringLookup.GetString(-859932665));

        /// <summary>
        /// A new index starts not ready, so queries throw until the filling code marks it ready.
        /// </summary>
        public MRMSampleTransitionIndex() => this.SetReady(false);

        public bool isReady => this.ready;
        internal void SetReady(bool value) => this.ready = value;

        /// <summary>
        /// Returns the live internal list, not a copy, so changes made by the caller alter what
        /// every later query sees.
        /// </summary>
        public List<MRMSampleTransitionElem> ListAll
        {
            get
            {
                this.checkReady();
                return this.list;
            }
        }

        /// <summary>
        /// Always appends one entry, even when nothing parses: any unmatched field keeps the
        /// empty-string or 0.0 default set here. It neither checks nor changes the ready flag.
        /// </summary>
        internal void AddTransition(int mesNo, int funcNo, string note, string desc)
        {
            string sampleName = string.Empty;
            double q1 = 0.0;
            double q3 = 0.0;
            string compound = string.Empty;
            // Passing the defaults by ref lets parseTransitionInfo overwrite only the fields whose
            // patterns match.
            this.parseTransitionInfo(note, desc, ref sampleName, ref q1, ref q3, ref compound);
            this.list.Add(new MRMSampleTransitionElem(mesNo, funcNo, sampleName, q1, q3, compound));
        }

        protected void parseTransitionInfo(
          string note,
          string desc,
          ref string name,
          ref double q1,
          ref double q3,
          ref string compound)
        {
            // The sample name is read from the note. The main pattern is tried first and the
            // alternate only when the main one fails; when neither matches, name keeps its
            // incoming value.
            Match match = this.sampleNameRegex.Match(note);
            if (match.Success)
            {
                name = match.Groups[1].Value;
            }
            else
            {
                match = this.sampleNameAltRegex.Match(note);
                if (match.Success)
                    name = match.Groups[1].Value;
            }
            // The masses come from the description. double.Parse uses the current culture, and a
            // parse failure is swallowed, so values set before the failure stay. If group 1 parses
            // to 500.3 and group 2 fails, the entry gets Q1 500.3 and Q3 0.0, and it still counts
            // as a transition because one mass is nonzero.
            match = this.transitionRegex.Match(desc);
            if (match.Success)
            {
                try
                {
                    q1 = double.Parse(match.Groups[1].Value);
                    q3 = double.Parse(match.Groups[2].Value);
                }
                catch (Exception)
                {
                }
            }
            // The compound ID also comes from the description, main pattern first and then the
            // alternate. The early return only skips the assignment and leaves the incoming value
            // in place.
            match = this.compoundRegex.Match(desc);
            if (match.Success)
            {
                compound = match.Groups[1].Value;
            }
            else
            {
                match = this.compoundAltRegex.Match(desc);
                if (!match.Success)
                    return;
                compound = match.Groups[1].Value;
            }
        }

        /// <summary>
        /// Guard used by every query; it throws a plain Exception with a looked-up message while
        /// the index is not ready.
        /// </summary>
        protected void checkReady()
        {
            if (!this.isReady)
                throw new Exception(StringLookup.GetString(-859932618));
        }

        /// <summary>
        /// Returns distinct non-empty sample names in first-seen order; the dictionary serves only
        /// as a seen-set. For example, names A, empty, B, A give [A, B].
        /// </summary>
        public List<string> ListSampleNames()
        {
            this.checkReady();
            List<string> stringList = new List<string>();
            Dictionary<string, bool> dictionary = new Dictionary<string, bool>();
            foreach (MRMSampleTransitionElem mrmSampleTransitionElem in this.list)
            {
                // The empty check runs before the seen-set lookup, so unnamed entries never enter
                // either the result or the dictionary.
                if (!(mrmSampleTransitionElem.SampleName == string.Empty) && !dictionary.ContainsKey(mrmSampleTransitionElem.SampleName))
                {
                    stringList.Add(mrmSampleTransitionElem.SampleName);
                    dictionary.Add(mrmSampleTransitionElem.SampleName, true);
                }
            }
            return stringList;
        }

        /// <summary>
        /// Masses are compared with exact double equality, so q1 and q3 must equal the parsed
        /// values exactly; 500.3 will not match an entry parsed as 500.30001.
        /// </summary>
        public List<string> ListSampleNames(double q1, double q3)
        {
            this.checkReady();
            List<string> stringList = new List<string>();
            Dictionary<string, bool> dictionary = new Dictionary<string, bool>();
            foreach (MRMSampleTransitionElem mrmSampleTransitionElem in this.list)
            {
                if (!(mrmSampleTransitionElem.SampleName == string.Empty) && mrmSampleTransitionElem.Q1mass == q1 && (mrmSampleTransitionElem.Q3mass == q3 && !dictionary.ContainsKey(mrmSampleTransitionElem.SampleName)))
                {
                    stringList.Add(mrmSampleTransitionElem.SampleName);
                    dictionary.Add(mrmSampleTransitionElem.SampleName, true);
                }
            }
            return stringList;
        }

        /// <summary>
        /// Keeps entries whose compound ID equals the argument; empty names are still skipped.
        /// </summary>
        public List<string> ListSampleNames(string compound)
        {
            this.checkReady();
            List<string> stringList = new List<string>();
            Dictionary<string, bool> dictionary = new Dictionary<string, bool>();
            foreach (MRMSampleTransitionElem mrmSampleTransitionElem in this.list)
            {
                // The doubled negation means CompoundID == compound. A parsed or default ID is
                // never null, so a null argument matches nothing.
                if (!(mrmSampleTransitionElem.SampleName == string.Empty) && !(mrmSampleTransitionElem.CompoundID != compound) && !dictionary.ContainsKey(mrmSampleTransitionElem.SampleName))
                {
                    stringList.Add(mrmSampleTransitionElem.SampleName);
                    dictionary.Add(mrmSampleTransitionElem.SampleName, true);
                }
            }
            return stringList;
        }

        /// <summary>
        /// Returns distinct (Q1, Q3) pairs in first-seen order, each as a new two-element array.
        /// TransitionQ1Q3 serves as the dictionary key that detects repeats.
        /// </summary>
        public List<double[]> ListTransitions()
        {
            this.checkReady();
            List<double[]> doubleArrayList = new List<double[]>();
            Dictionary<TransitionQ1Q3, bool> dictionary = new Dictionary<TransitionQ1Q3, bool>();
            foreach (MRMSampleTransitionElem mrmSampleTransitionElem in this.list)
            {
                // A (0, 0) pair is the default left by a missing or failed parse, so it serves as
                // the marker for no transition; an entry whose two masses really are zero is
                // skipped as well.
                if (mrmSampleTransitionElem.Q1mass != 0.0 || mrmSampleTransitionElem.Q3mass != 0.0)
                {
                    TransitionQ1Q3 transitionQ1Q3 = new TransitionQ1Q3(mrmSampleTransitionElem.Q1mass, mrmSampleTransitionElem.Q3mass);
                    // Checking before adding keeps the first occurrence and its position, and
                    // later equal pairs are ignored.
                    if (!dictionary.ContainsKey(transitionQ1Q3))
                    {
                        doubleArrayList.Add(new double[2]
                        {
              mrmSampleTransitionElem.Q1mass,
              mrmSampleTransitionElem.Q3mass
                        });
                        dictionary.Add(transitionQ1Q3, true);
                    }
                }
            }
            return doubleArrayList;
        }

        /// <summary>
        /// Same as the unfiltered form but limited to one sample name; an empty string selects
        /// entries whose name did not parse.
        /// </summary>
        public List<double[]> ListTransitions(string sampleName)
        {
            this.checkReady();
            List<double[]> doubleArrayList = new List<double[]>();
            Dictionary<TransitionQ1Q3, bool> dictionary = new Dictionary<TransitionQ1Q3, bool>();
            foreach (MRMSampleTransitionElem mrmSampleTransitionElem in this.list)
            {
                if ((mrmSampleTransitionElem.Q1mass != 0.0 || mrmSampleTransitionElem.Q3mass != 0.0) && !(mrmSampleTransitionElem.SampleName != sampleName))
                {
                    TransitionQ1Q3 transitionQ1Q3 = new TransitionQ1Q3(mrmSampleTransitionElem.Q1mass, mrmSampleTransitionElem.Q3mass);
                    if (!dictionary.ContainsKey(transitionQ1Q3))
                    {
                        doubleArrayList.Add(new double[2]
                        {
              mrmSampleTransitionElem.Q1mass,
              mrmSampleTransitionElem.Q3mass
                        });
                        dictionary.Add(transitionQ1Q3, true);
                    }
                }
            }
            return doubleArrayList;
        }

        /// <summary>
        /// Same as the unfiltered form but limited to entries with the given measure number.
        /// </summary>
        public List<double[]> ListTransitions(int measureNo)
        {
            this.checkReady();
            List<double[]> doubleArrayList = new List<double[]>();
            Dictionary<TransitionQ1Q3, bool> dictionary = new Dictionary<TransitionQ1Q3, bool>();
            foreach (MRMSampleTransitionElem mrmSampleTransitionElem in this.list)
            {
                if ((mrmSampleTransitionElem.Q1mass != 0.0 || mrmSampleTransitionElem.Q3mass != 0.0) && mrmSampleTransitionElem.MesNo == measureNo)
                {
                    TransitionQ1Q3 transitionQ1Q3 = new TransitionQ1Q3(mrmSampleTransitionElem.Q1mass, mrmSampleTransitionElem.Q3mass);
                    if (!dictionary.ContainsKey(transitionQ1Q3))
                    {
                        doubleArrayList.Add(new double[2]
                        {
              mrmSampleTransitionElem.Q1mass,
              mrmSampleTransitionElem.Q3mass
                        });
                        dictionary.Add(transitionQ1Q3, true);
                    }
                }
            }
            return doubleArrayList;
        }

        /// <summary>
        /// Returns distinct compound IDs of entries that have a transition. Unlike the sample-name
        /// lists, an empty compound ID is not skipped, so an entry with masses but no parsed
        /// compound adds an empty string.
        /// </summary>
        public List<string> ListCompounds()
        {
            this.checkReady();
            List<string> stringList = new List<string>();
            Dictionary<string, bool> dictionary = new Dictionary<string, bool>();
            foreach (MRMSampleTransitionElem mrmSampleTransitionElem in this.list)
            {
                if ((mrmSampleTransitionElem.Q1mass != 0.0 || mrmSampleTransitionElem.Q3mass != 0.0) && !dictionary.ContainsKey(mrmSampleTransitionElem.CompoundID))
                {
                    stringList.Add(mrmSampleTransitionElem.CompoundID);
                    dictionary.Add(mrmSampleTransitionElem.CompoundID, true);
                }
            }
            return stringList;
        }

        /// <summary>
        /// Compound IDs limited to one sample name, with the same transition and duplicate rules.
        /// </summary>
        public List<string> ListCompounds(string sampleName)
        {
            this.checkReady();
            List<string> stringList = new List<string>();
            Dictionary<string, bool> dictionary = new Dictionary<string, bool>();
            foreach (MRMSampleTransitionElem mrmSampleTransitionElem in this.list)
            {
                if ((mrmSampleTransitionElem.Q1mass != 0.0 || mrmSampleTransitionElem.Q3mass != 0.0) && !(mrmSampleTransitionElem.SampleName != sampleName) && !dictionary.ContainsKey(mrmSampleTransitionElem.CompoundID))
                {
                    stringList.Add(mrmSampleTransitionElem.CompoundID);
                    dictionary.Add(mrmSampleTransitionElem.CompoundID, true);
                }
            }
            return stringList;
        }

        /// <summary>
        /// Compound IDs limited to one measure number; a measure number with no entries gives an
        /// empty list.
        /// </summary>
        public List<string> ListCompounds(int measureNo)
        {
            this.checkReady();
            List<string> stringList = new List<string>();
            Dictionary<string, bool> dictionary = new Dictionary<string, bool>();
            foreach (MRMSampleTransitionElem mrmSampleTransitionElem in this.list)
            {
                if ((mrmSampleTransitionElem.Q1mass != 0.0 || mrmSampleTransitionElem.Q3mass != 0.0) && mrmSampleTransitionElem.MesNo == measureNo && !dictionary.ContainsKey(mrmSampleTransitionElem.CompoundID))
                {
                    stringList.Add(mrmSampleTransitionElem.CompoundID);
                    dictionary.Add(mrmSampleTransitionElem.CompoundID, true);
                }
            }
            return stringList;
        }

        /// <summary>
        /// Returns distinct TransitionInfo values built from Q1, Q3 and compound ID, so one mass
        /// pair listed under two compounds appears twice. TransitionInfo serves as the dictionary
        /// key that detects repeats.
        /// </summary>
        public List<TransitionInfo> ListTransitionInfo()
        {
            this.checkReady();
            List<TransitionInfo> transitionInfoList = new List<TransitionInfo>();
            Dictionary<TransitionInfo, bool> dictionary = new Dictionary<TransitionInfo, bool>();
            foreach (MRMSampleTransitionElem mrmSampleTransitionElem in this.list)
            {
                if (mrmSampleTransitionElem.Q1mass != 0.0 || mrmSampleTransitionElem.Q3mass != 0.0)
                {
                    TransitionInfo transitionInfo = new TransitionInfo(mrmSampleTransitionElem.Q1mass, mrmSampleTransitionElem.Q3mass, mrmSampleTransitionElem.CompoundID);
                    if (!dictionary.ContainsKey(transitionInfo))
                    {
                        transitionInfoList.Add(transitionInfo);
                        dictionary.Add(transitionInfo, true);
                    }
                }
            }
            return transitionInfoList;
        }

        /// <summary>
        /// Limited to one sample name, and the dedup on the three values still applies within that
        /// sample.
        /// </summary>
        public List<TransitionInfo> ListTransitionInfo(string sampleName)
        {
            this.checkReady();
            List<TransitionInfo> transitionInfoList = new List<TransitionInfo>();
            Dictionary<TransitionInfo, bool> dictionary = new Dictionary<TransitionInfo, bool>();
            foreach (MRMSampleTransitionElem mrmSampleTransitionElem in this.list)
            {
                if ((mrmSampleTransitionElem.Q1mass != 0.0 || mrmSampleTransitionElem.Q3mass != 0.0) && !(mrmSampleTransitionElem.SampleName != sampleName))
                {
                    TransitionInfo transitionInfo = new TransitionInfo(mrmSampleTransitionElem.Q1mass, mrmSampleTransitionElem.Q3mass, mrmSampleTransitionElem.CompoundID);
                    if (!dictionary.ContainsKey(transitionInfo))
                    {
                        transitionInfoList.Add(transitionInfo);
                        dictionary.Add(transitionInfo, true);
                    }
                }
            }
            return transitionInfoList;
        }

        /// <summary>
        /// Limited to one measure number, with the same three-value duplicate rule.
        /// </summary>
        public List<TransitionInfo> ListTransitionInfo(int measureNo)
        {
            this.checkReady();
            List<TransitionInfo> transitionInfoList = new List<TransitionInfo>();
            Dictionary<TransitionInfo, bool> dictionary = new Dictionary<TransitionInfo, bool>();
            foreach (MRMSampleTransitionElem mrmSampleTransitionElem in this.list)
            {
                if ((mrmSampleTransitionElem.Q1mass != 0.0 || mrmSampleTransitionElem.Q3mass != 0.0) && mrmSampleTransitionElem.MesNo == measureNo)
                {
                    TransitionInfo transitionInfo = new TransitionInfo(mrmSampleTransitionElem.Q1mass, mrmSampleTransitionElem.Q3mass, mrmSampleTransitionElem.CompoundID);
                    if (!dictionary.ContainsKey(transitionInfo))
                    {
                        transitionInfoList.Add(transitionInfo);
                        dictionary.Add(transitionInfo, true);
                    }
                }
            }
            return transitionInfoList;
        }

        /// <summary>
        /// Returns the name of the first entry with this measure number. An empty result means
        /// either that no such entry exists or that the entry's name did not parse.
        /// </summary>
        public string SampleName(int measureNo)
        {
            this.checkReady();
            foreach (MRMSampleTransitionElem mrmSampleTransitionElem in this.list)
            {
                if (mrmSampleTransitionElem.MesNo == measureNo)
                    return mrmSampleTransitionElem.SampleName;
            }
            return string.Empty;
        }

        /// <summary>
        /// The first entry matching both numbers gives a new [Q1, Q3] array. No match returns [0,
        /// 0], the same result as a match whose masses did not parse.
        /// </summary>
        public double[] Transition(int measureNo, int functionNo)
        {
            this.checkReady();
            foreach (MRMSampleTransitionElem mrmSampleTransitionElem in this.list)
            {
                if (mrmSampleTransitionElem.MesNo == measureNo && mrmSampleTransitionElem.FuncNo == functionNo)
                    return new double[2]
                    {
            mrmSampleTransitionElem.Q1mass,
            mrmSampleTransitionElem.Q3mass
                    };
            }
            return new double[2];
        }

        /// <summary>
        /// Returns the first matching entry's compound ID, or an empty string when no entry
        /// matches.
        /// </summary>
        public string CompoundID(int measureNo, int functionNo)
        {
            this.checkReady();
            foreach (MRMSampleTransitionElem mrmSampleTransitionElem in this.list)
            {
                if (mrmSampleTransitionElem.MesNo == measureNo && mrmSampleTransitionElem.FuncNo == functionNo)
                    return mrmSampleTransitionElem.CompoundID;
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns distinct measure numbers for a sample name in first-seen order. No empty-name
        /// filter applies here, so passing an empty string lists the measures of unnamed entries.
        /// </summary>
        public List<int> GetMesNos(string name)
        {
            this.checkReady();
            List<int> intList = new List<int>();
            Dictionary<int, bool> dictionary = new Dictionary<int, bool>();
            foreach (MRMSampleTransitionElem mrmSampleTransitionElem in this.list)
            {
                if (mrmSampleTransitionElem.SampleName == name && !dictionary.ContainsKey(mrmSampleTransitionElem.MesNo))
                {
                    intList.Add(mrmSampleTransitionElem.MesNo);
                    dictionary.Add(mrmSampleTransitionElem.MesNo, true);
                }
            }
            return intList;
        }

        /// <summary>
        /// Returns distinct [measure, function] pairs matching the name and the exact masses, with
        /// MesFuncNo keys detecting repeats. No zero-mass filter applies, so q1 = q3 = 0 finds
        /// entries whose masses did not parse.
        /// </summary>
        public List<int[]> GetMesFuncNos(string name, double q1, double q3)
        {
            this.checkReady();
            List<int[]> intArrayList = new List<int[]>();
            Dictionary<MesFuncNo, bool> dictionary = new Dictionary<MesFuncNo, bool>();
            foreach (MRMSampleTransitionElem mrmSampleTransitionElem in this.list)
            {
                if (mrmSampleTransitionElem.SampleName == name && mrmSampleTransitionElem.Q1mass == q1 && mrmSampleTransitionElem.Q3mass == q3)
                {
                    MesFuncNo mesFuncNo = new MesFuncNo(mrmSampleTransitionElem.MesNo, mrmSampleTransitionElem.FuncNo);
                    if (!dictionary.ContainsKey(mesFuncNo))
                    {
                        intArrayList.Add(new int[2]
                        {
              mrmSampleTransitionElem.MesNo,
              mrmSampleTransitionElem.FuncNo
                        });
                        dictionary.Add(mesFuncNo, true);
                    }
                }
            }
            return intArrayList;
        }

        /// <summary>
        /// Pairs for a name and a compound ID, with the same ordering and duplicate rules.
        /// </summary>
        public List<int[]> GetMesFuncNos(string name, string compound)
        {
            this.checkReady();
            List<int[]> intArrayList = new List<int[]>();
            Dictionary<MesFuncNo, bool> dictionary = new Dictionary<MesFuncNo, bool>();
            foreach (MRMSampleTransitionElem mrmSampleTransitionElem in this.list)
            {
                if (mrmSampleTransitionElem.SampleName == name && mrmSampleTransitionElem.CompoundID == compound)
                {
                    MesFuncNo mesFuncNo = new MesFuncNo(mrmSampleTransitionElem.MesNo, mrmSampleTransitionElem.FuncNo);
                    if (!dictionary.ContainsKey(mesFuncNo))
                    {
                        intArrayList.Add(new int[2]
                        {
              mrmSampleTransitionElem.MesNo,
              mrmSampleTransitionElem.FuncNo
                        });
                        dictionary.Add(mesFuncNo, true);
                    }
                }
            }
            return intArrayList;
        }

        /// <summary>
        /// Pairs for exact masses across all sample names.
        /// </summary>
        public List<int[]> GetMesFuncNos(double q1, double q3)
        {
            this.checkReady();
            List<int[]> intArrayList = new List<int[]>();
            Dictionary<MesFuncNo, bool> dictionary = new Dictionary<MesFuncNo, bool>();
            foreach (MRMSampleTransitionElem mrmSampleTransitionElem in this.list)
            {
                if (mrmSampleTransitionElem.Q1mass == q1 && mrmSampleTransitionElem.Q3mass == q3)
                {
                    MesFuncNo mesFuncNo = new MesFuncNo(mrmSampleTransitionElem.MesNo, mrmSampleTransitionElem.FuncNo);
                    if (!dictionary.ContainsKey(mesFuncNo))
                    {
                        intArrayList.Add(new int[2]
                        {
              mrmSampleTransitionElem.MesNo,
              mrmSampleTransitionElem.FuncNo
                        });
                        dictionary.Add(mesFuncNo, true);
                    }
                }
            }
            return intArrayList;
        }

        /// <summary>
        /// Pairs for a compound ID across all sample names; an empty string matches entries with no
        /// parsed compound.
        /// </summary>
        public List<int[]> GetMesFuncNos(string compound)
        {
            this.checkReady();
            List<int[]> intArrayList = new List<int[]>();
            Dictionary<MesFuncNo, bool> dictionary = new Dictionary<MesFuncNo, bool>();
            foreach (MRMSampleTransitionElem mrmSampleTransitionElem in this.list)
            {
                if (mrmSampleTransitionElem.CompoundID == compound)
                {
                    MesFuncNo mesFuncNo = new MesFuncNo(mrmSampleTransitionElem.MesNo, mrmSampleTransitionElem.FuncNo);
                    if (!dictionary.ContainsKey(mesFuncNo))
                    {
                        intArrayList.Add(new int[2]
                        {
              mrmSampleTransitionElem.MesNo,
              mrmSampleTransitionElem.FuncNo
                        });
                        dictionary.Add(mesFuncNo, true);
                    }
                }
            }
            return intArrayList;
        }

        /// <summary>
        /// Distinct function numbers within one measure for exact masses, in first-seen order.
        /// </summary>
        public List<int> GetFuncNos(int measureNo, double q1, double q3)
        {
            this.checkReady();
            List<int> intList = new List<int>();
            Dictionary<int, bool> dictionary = new Dictionary<int, bool>();
            foreach (MRMSampleTransitionElem mrmSampleTransitionElem in this.list)
            {
                if (mrmSampleTransitionElem.Q1mass == q1 && mrmSampleTransitionElem.Q3mass == q3 && (mrmSampleTransitionElem.MesNo == measureNo && !dictionary.ContainsKey(mrmSampleTransitionElem.FuncNo)))
                {
                    intList.Add(mrmSampleTransitionElem.FuncNo);
                    dictionary.Add(mrmSampleTransitionElem.FuncNo, true);
                }
            }
            return intList;
        }

        /// <summary>
        /// Distinct function numbers within one measure for a compound ID.
        /// </summary>
        public List<int> GetFuncNos(int measureNo, string compound)
        {
            this.checkReady();
            List<int> intList = new List<int>();
            Dictionary<int, bool> dictionary = new Dictionary<int, bool>();
            foreach (MRMSampleTransitionElem mrmSampleTransitionElem in this.list)
            {
                if (mrmSampleTransitionElem.CompoundID == compound && mrmSampleTransitionElem.MesNo == measureNo && !dictionary.ContainsKey(mrmSampleTransitionElem.FuncNo))
                {
                    intList.Add(mrmSampleTransitionElem.FuncNo);
                    dictionary.Add(mrmSampleTransitionElem.FuncNo, true);
                }
            }
            return intList;
        }
    }
}
