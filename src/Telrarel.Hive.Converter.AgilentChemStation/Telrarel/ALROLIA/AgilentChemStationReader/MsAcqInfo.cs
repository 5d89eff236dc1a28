/*
 * Holds the mass-spectrometer acquisition settings of one scan: mode, polarity, low and high scan
 * mass, and whether it is active. Code outside the assembly can only read these values, while code
 * inside it creates the object with the internal constructor and fills it through the setters.
 * Until they are set, both masses are 0 and IsActive is false. Two objects are equal when all five
 * values match, with masses compared exactly.
 */
using System;
using Telrarel.ALROLIA.Common;
namespace Telrarel.ALROLIA.AgilentChemStationReader
{
    public class MsAcqInfo
    {
        private MsAcqModes _mode;
        private AlroliaPolarityTypes _polarity;
        private double _scanLow;
        private double _scanHigh;
        private bool _isActive;

        internal MsAcqInfo()
        {
        }

        public MsAcqModes Mode
        {
            get { return _mode; }
        }
        internal void SetMode(MsAcqModes value)
        {
            _mode = value;
        }

        public AlroliaPolarityTypes Polarity
        {
            get { return _polarity; }
        }
        internal void SetPolarity(AlroliaPolarityTypes value)
        {
            _polarity = value;
        }

        public double ScanMassLow
        {
            get { return _scanLow; }
        }
        internal void SetScanMassLow(double value)
        {
            _scanLow = value;
        }

        public double ScanMassHigh
        {
            get { return _scanHigh; }
        }
        internal void SetScanMassHigh(double value)
        {
            _scanHigh = value;
        }

        public bool IsActive
        {
            get { return _isActive; }
        }

        internal void SetActive(bool value)
        {
            _isActive = value;
        }

        public override bool Equals(object obj)
        {
            var _other = obj as MsAcqInfo;
            if (_other == null)
                return false;
            // Doubles are compared with ==, so 100 and 100.0000001 differ.
            return Mode.Equals(_other.Mode)
                && Polarity.Equals(_other.Polarity)
                && ScanMassLow == _other.ScanMassLow
                && ScanMassHigh == _other.ScanMassHigh
                && IsActive == _other.IsActive;
        }

        public override int GetHashCode()
        {
            // Combines the same five values that Equals compares, so equal objects hash alike.
            return Mode.GetHashCode()
                ^ Polarity.GetHashCode()
                ^ ScanMassLow.GetHashCode()
                ^ ScanMassHigh.GetHashCode()
                ^ IsActive.GetHashCode();
        }

        public override string ToString()
        {
            // An active scan from 100 to 1000 ends in "Scan Mass:100 to 1000 Active:Yes"; the
            // masses use the current culture.
            return string.Format("Mode:{0} Polarity:{1} Scan Mass:{2} to {3} Active:",
                Mode, Polarity, ScanMassLow, ScanMassHigh)
                + (IsActive ? "Yes" : "No");
        }
    }
}
