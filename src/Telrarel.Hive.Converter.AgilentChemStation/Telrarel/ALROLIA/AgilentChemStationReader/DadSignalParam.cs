using System;
using System.Text.RegularExpressions;
namespace Telrarel.ALROLIA.AgilentChemStationReader
{
    public class DadSignalParam
    {
        private string _signalID;
        private string _storedWaveLengthStr;
        private string _wlStr;
        private string _bwStr;
        private bool _isRef;
        private double? _wavelength;
        private double? _bandWidth;
        private bool _isResponse;
        private double? _refWaveLength;
        private double? _refBandwidth;

        /// <summary>
        /// Groups.Count includes group 0, so 5 means four captures and 7 means six. A match of any
        /// other size leaves every field null or false.
        /// </summary>
        internal DadSignalParam(Match wlRegMatch)
        {
            if (wlRegMatch.Groups.Count == 5)
            {
                SetSignalID(wlRegMatch.Groups[1].Value);
                SetStoredStr(wlRegMatch.Groups[2].Value);
                SetLowText(wlRegMatch.Groups[3].Value);
                SetHighText(wlRegMatch.Groups[4].Value);

                // True only when the stored text is "Ref", ignoring case.
                SetIsStored(string.Equals(StoredStr, "Ref", StringComparison.InvariantCultureIgnoreCase));

                double _n;
                // Text that does not parse in the current culture leaves the value null.
                if (double.TryParse(LowText(), out _n))
                    SetLowValue(_n);

                if (double.TryParse(HighText(), out _n))
                    SetHighValue((double?)_n);
            }
            else if (wlRegMatch.Groups.Count == 7)
            {
                // In this layout the stored text comes first and the signal ID second. Group 3 is
                // not read, and group 6 decides IsEnabled.
                SetStoredStr(wlRegMatch.Groups[1].Value);
                SetSignalID(wlRegMatch.Groups[2].Value);
                SetLowText(wlRegMatch.Groups[4].Value);
                SetHighText(wlRegMatch.Groups[5].Value);

                string _resIndicator = wlRegMatch.Groups[6].Value;
                SetIsEnabled(string.Equals(_resIndicator, "Ref", StringComparison.InvariantCultureIgnoreCase));

                SetIsStored(string.Equals(StoredStr, "Ref", StringComparison.InvariantCultureIgnoreCase));

                double _n;
                if (double.TryParse(LowText(), out _n))
                    SetLowValue(_n);

                if (double.TryParse(HighText(), out _n))
                    SetHighValue((double?)_n);
            }
        }

        public string SignalID
        {
            get { return _signalID; }
        }
        private void SetSignalID(string value)
        {
            _signalID = value;
        }

        public string StoredStr
        {
            get { return _storedWaveLengthStr; }
        }
        private void SetStoredStr(string value)
        {
            _storedWaveLengthStr = value;
        }

        internal string LowText()
        {
            return _wlStr;
        }
        private void SetLowText(string value)
        {
            _wlStr = value;
        }

        internal string HighText()
        {
            return _bwStr;
        }
        private void SetHighText(string value)
        {
            _bwStr = value;
        }

        internal bool IsStored()
        {
            return _isRef;
        }
        private void SetIsStored(bool value)
        {
            _isRef = value;
        }

        internal double? LowValue()
        {
            return _wavelength;
        }
        private void SetLowValue(double? value)
        {
            _wavelength = value;
        }

        internal double? HighValue()
        {
            return _bandWidth;
        }
        private void SetHighValue(double? value)
        {
            _bandWidth = value;
        }

        internal bool IsEnabled()
        {
            return _isResponse;
        }

        private void SetIsEnabled(bool value)
        {
            _isResponse = value;
        }

        internal double? RangeLow()
        {
            return _refWaveLength;
        }
        private void SetRangeLow(double? value)
        {
            _refWaveLength = value;
        }

        internal double? RangeHigh()
        {
            return _refBandwidth;
        }
        private void SetRangeHigh(double? value)
        {
            _refBandwidth = value;
        }

        /// <summary>
        /// Applies only a match with three captures, and capture 1 is not read. An empty or
        /// unparsable capture keeps the earlier value.
        /// </summary>
        internal void ParseRange(Match wlRegMatch)
        {
            if (wlRegMatch.Groups.Count == 4)
            {
                string _val = wlRegMatch.Groups[2].Value;
                double _n;
                if (!string.IsNullOrEmpty(_val) && double.TryParse(_val, out _n))
                    SetRangeLow(_n);

                _val = wlRegMatch.Groups[3].Value;
                if (!string.IsNullOrEmpty(_val) && double.TryParse(_val, out _n))
                    SetRangeHigh(_n);
            }
        }

        /// <summary>
        /// Compares the raw text rather than the parsed numbers, so "254" and "254.0" differ.
        /// IsEnabled and the range values take no part.
        /// </summary>
        public override bool Equals(object obj)
        {
            var _other = obj as DadSignalParam;
            return _other != null
                && SignalID == _other.SignalID
                && StoredStr == _other.StoredStr
                && LowText() == _other.LowText()
                && HighText() == _other.HighText();
        }

        /// <summary>
        /// Uses the same four fields as Equals, so equal objects hash alike. All four strings must
        /// be non-null, and only a 5- or 7-group match sets them.
        /// </summary>
        public override int GetHashCode()
        {
            return SignalID.GetHashCode()
                ^ StoredStr.GetHashCode()
                ^ LowText().GetHashCode()
                ^ HighText().GetHashCode();
        }

        /// <summary>
        /// Signals that are not stored are shown in square brackets.
        /// </summary>
        public override string ToString()
        {
            if (!IsStored())
                return "[" + ToStringCore() + "]";
            else
                return ToStringCore();
        }

        private string ToStringCore()
        {
            // Null values format as empty text.
            return string.Format("WL:{1}nm, BW:{2}nm. RefWL:{3}nm. RefBW:{4}nm.", SignalID, LowValue(), HighValue(), RangeLow(), RangeHigh());
        }
    }
}
