namespace VersatileDataPack
{
    using System;

    /// <summary>
    /// Packs a non-negative real number into a short floating point field: an exponent of
    /// _signBitShift bits followed by a mantissa of _exponentBitShift bits (with an implied leading
    /// one), placed like IntegerToBitConverter places its fields. Exponent 0 stands for zero;
    /// negative numbers and NaN are stored as zero and values beyond MaxValue as MaxValue.
    /// </summary>
    public class RealToBitConverter
    {
        private readonly int mantissaBits, exponentBits, bias;
        private readonly bool presetWithFrequentValue, isBigEndian;
        private readonly IntegerToBitConverter field;

        public RealToBitConverter(int _exponentBitShift, int _signBitShift, bool presetWithFrequentValue, bool isBigEndian)
        {
            if (_exponentBitShift < 1 || _signBitShift < 2 || 52 < _exponentBitShift || 11 < _signBitShift)
                throw new ArgumentOutOfRangeException();
            mantissaBits = _exponentBitShift;
            exponentBits = _signBitShift;
            bias = 1 << (exponentBits - 2);
            this.presetWithFrequentValue = presetWithFrequentValue;
            this.isBigEndian = isBigEndian;
            field = new IntegerToBitConverter(mantissaBits + exponentBits, isBigEndian);
        }

        private int maxExponent => (1 << exponentBits) - 1;

        /// <summary>The smallest positive value that can be stored.</summary>
        public double MinValue => Math.Pow(2, 1 - bias);
        public double MaxValue => (2 - Math.Pow(2, -mantissaBits)) * Math.Pow(2, maxExponent - bias);
        /// <summary>The step between the two smallest positive values.</summary>
        public double FinestValue => Math.Pow(2, 1 - bias - mantissaBits);

        public byte[] ConvertToBytes(double value, int packPosition, int packLength)
        {
            ulong raw = 0;
            if (value > 0)
            {
                if (value >= MaxValue) raw = ((ulong)maxExponent << mantissaBits) | ((1UL << mantissaBits) - 1);
                else
                {
                    int e = (int)Math.Floor(Math.Log(value, 2));
                    double frac = value / Math.Pow(2, e);
                    if (frac >= 2) { frac /= 2; e++; } else if (frac < 1) { frac *= 2; e--; }
                    long m = (long)Math.Round((frac - 1) * (1L << mantissaBits));
                    if (m == (1L << mantissaBits)) { m = 0; e++; }
                    int stored = e + bias;
                    if (stored >= 1)
                        raw = ((ulong)Math.Min(stored, maxExponent) << mantissaBits) | (ulong)m;
                }
            }
            return field.ConvertToBytes(raw, packPosition, packLength);
        }

        public double GetDouble(byte[] bytes, int packPosition)
        {
            ulong raw = field.GetUInt64(bytes, packPosition);
            int stored = (int)(raw >> mantissaBits);
            if (stored == 0) return 0d;
            double frac = 1 + (raw & ((1UL << mantissaBits) - 1)) / (double)(1L << mantissaBits);
            return frac * Math.Pow(2, stored - bias);
        }
    }
}
