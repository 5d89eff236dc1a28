/*
 * Holds one detector signal's settings, built from a regular-expression match over a signal
 * description. The constructor picks one of two group layouts by group count, reads the signal ID,
 * stored text, wavelength text and bandwidth text by group position, and then parses the two
 * numbers. ParseRange can later add a reference wavelength and bandwidth from a second match. All
 * state is set through private setters, so after construction only ParseRange changes it. Equality
 * and hashing use the four raw texts, while ToString shows the parsed numbers.
 */
using System;
using System.Text.RegularExpressions;
namespace Telrarel.ALROLIA.AgilentChemStationReader
{
    public class DadSignalParam
    {
        private string _signalID;
        /// <summary>
        /// Raw stored text exposed as StoredStr; it is compared with "Ref" to set _isRef.
        /// </summary>
        private string _storedWaveLengthStr;
        private string _wlStr;
        private string _bwStr;
        private bool _isRef;
        /// <summary>
        /// Stays null unless the wavelength text parses as a number.
        /// </summary>
        private double? _wavelength;
        private double? _bandWidth;
        private bool _isResponse;
        private double? _refWaveLength;
        private double? _refBandwidth;

        internal DadSignalParam(Match wlRegMatch)
        {
            // Groups.Count includes group 0, the whole match, so 5 means four capture groups; a
            // match with any other count leaves every text and number null and both flags false.
            if (wlRegMatch.Groups.Count == 5)
            {
                SetSignalID(wlRegMatch.Groups[1].Value);
                SetStoredStr(wlRegMatch.Groups[2].Value);
                SetWavelengthText(wlRegMatch.Groups[3].Value);
                SetBandwidthText(wlRegMatch.Groups[4].Value);

                // The signal is a reference only when its stored text is exactly "Ref" in any
                // letter case: "REF" matches, "Reference" does not.
                SetIsReference(string.Equals(StoredStr, "Ref", StringComparison.InvariantCultureIgnoreCase));

                double _n;
                // TryParse uses the current culture, so "254.5" can fail where the decimal
                // separator is a comma; a failed or empty text leaves the wavelength null rather
                // than zero.
                if (double.TryParse(WavelengthText(), out _n))
                    SetWavelength(_n);

                if (double.TryParse(BandwidthText(), out _n))
                    SetBandwidth((double?)_n);
            }
            else if (wlRegMatch.Groups.Count == 7)
            {
                // In this layout the stored text comes first and the signal ID second. Group 3 is
                // not read, and group 6 decides IsResponse.
                SetStoredStr(wlRegMatch.Groups[1].Value);
                SetSignalID(wlRegMatch.Groups[2].Value);
                SetWavelengthText(wlRegMatch.Groups[4].Value);
                SetBandwidthText(wlRegMatch.Groups[5].Value);

                string _resIndicator = wlRegMatch.Groups[6].Value;
                // A group that took no part in the match yields an empty string, so IsResponse
                // then stays false.
                SetIsResponse(string.Equals(_resIndicator, "Ref", StringComparison.InvariantCultureIgnoreCase));

                SetIsReference(string.Equals(StoredStr, "Ref", StringComparison.InvariantCultureIgnoreCase));

                double _n;
                if (double.TryParse(WavelengthText(), out _n))
                    SetWavelength(_n);

                if (double.TryParse(BandwidthText(), out _n))
                    SetBandwidth((double?)_n);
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

        internal string WavelengthText()
        {
            return _wlStr;
        }
        private void SetWavelengthText(string value)
        {
            _wlStr = value;
        }

        internal string BandwidthText()
        {
            return _bwStr;
        }
        private void SetBandwidthText(string value)
        {
            _bwStr = value;
        }

        internal bool IsReference()
        {
            return _isRef;
        }
        private void SetIsReference(bool value)
        {
            _isRef = value;
        }

        internal double? GetWavelength()
        {
            return _wavelength;
        }
        private void SetWavelength(double? value)
        {
            _wavelength = value;
        }

        internal double? GetBandwidth()
        {
            return _bandWidth;
        }
        private void SetBandwidth(double? value)
        {
            _bandWidth = value;
        }

        internal bool IsResponse()
        {
            return _isResponse;
        }

        private void SetIsResponse(bool value)
        {
            _isResponse = value;
        }

        internal double? GetReferenceWavelength()
        {
            return _refWaveLength;
        }
        private void SetReferenceWavelength(double? value)
        {
            _refWaveLength = value;
        }

        internal double? GetReferenceBandwidth()
        {
            return _refBandwidth;
        }
        private void SetReferenceBandwidth(double? value)
        {
            _refBandwidth = value;
        }

        internal void ParseRange(Match wlRegMatch)
        {
            // Four groups here means three captures, and group 1 is not read; an empty or
            // unparseable group leaves the earlier reference value in place, so a second call with
            // a partial match keeps the old value.
            if (wlRegMatch.Groups.Count == 4)
            {
                string _val = wlRegMatch.Groups[2].Value;
                double _n;
                if (!string.IsNullOrEmpty(_val) && double.TryParse(_val, out _n))
                    SetReferenceWavelength(_n);

                _val = wlRegMatch.Groups[3].Value;
                if (!string.IsNullOrEmpty(_val) && double.TryParse(_val, out _n))
                    SetReferenceBandwidth(_n);
            }
        }

        /// <summary>
        /// Compares the raw text rather than the parsed numbers, so "254" and "254.0" differ.
        /// IsResponse and the reference values take no part.
        /// </summary>
        public override bool Equals(object obj)
        {
            var _other = obj as DadSignalParam;
            return _other != null
                && SignalID == _other.SignalID
                && StoredStr == _other.StoredStr
                && WavelengthText() == _other.WavelengthText()
                && BandwidthText() == _other.BandwidthText();
        }

        public override int GetHashCode()
        {
            // Hashes the same four texts that Equals compares, so equal objects give equal hashes.
            return SignalID.GetHashCode()
                ^ StoredStr.GetHashCode()
                ^ WavelengthText().GetHashCode()
                ^ BandwidthText().GetHashCode();
        }

        /// <summary>
        /// Signals that are not references are shown in square brackets.
        /// </summary>
        public override string ToString()
        {
            if (!IsReference())
                return "[" + ToStringCore() + "]";
            else
                return ToStringCore();
        }

        private string ToStringCore()
        {
            // For wavelength 254, bandwidth 4 and no reference values this gives "WL:254nm,
            // BW:4nm. RefWL:nm. RefBW:nm.", since null arguments format as empty text; the numbers
            // use the current culture.
            return string.Format("WL:{1}nm, BW:{2}nm. RefWL:{3}nm. RefBW:{4}nm.", SignalID, GetWavelength(), GetBandwidth(), GetReferenceWavelength(), GetReferenceBandwidth());
        }
    }
}
