/*
 * Holds one raw spectrum's scan header and peak array and converts it to and from its record in
 * the RDS. The reading constructor checks the record length and a few header values before it
 * accepts the data. pack writes the fields in the same order the constructor reads them.
 * AssignRawSpectrum and RestrictRange both pass through SetPeaks, which recomputes TIC, base peak
 * and minimum intensity from the peaks, so those values always match the peak array. MzLow and
 * MzHigh take the first and last peak, so they expect the peaks in ascending m/z order.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Telrarel.BRANOTOR
{
    /// <summary>
    /// A raw spectrum: scan header and peak list (m/z, intensity). Stored in the RDS as one record:
    /// ScanNum, MsLevel, Polarity, RT (s), base peak intensity and m/z, TIC, minimum intensity
    /// (50 bytes), then 8 bytes per peak.
    /// </summary>
    public class BRANOTOR_Spectrum
    {
        /// <summary>
        /// Starts as an empty array rather than null, so NumPeaks, MzLow, MzHigh and pack all work
        /// on a new spectrum.
        /// </summary>
        internal BRANOTOR_PEAK_RAW[] rawPeaks = new BRANOTOR_PEAK_RAW[0];

        public BRANOTOR_Spectrum() { }

        public BRANOTOR_Spectrum(BRANOTOR_Spectrum src)
        {
            ScanNum = src.ScanNum;
            MsLevel = src.MsLevel;
            Polarity = src.Polarity;
            RT = src.RT;
            BasePeakInt = src.BasePeakInt;
            BasePeakMz = src.BasePeakMz;
            TIC = src.TIC;
            MinInt = src.MinInt;
            rawPeaks = (BRANOTOR_PEAK_RAW[])src.rawPeaks.Clone();
        }

        /// <summary>
        /// Reads a spectrum record; a record of another kind (a function record) throws.
        /// </summary>
        internal BRANOTOR_Spectrum(VL_Data dat)
        {
            // The header takes 50 bytes and each peak 8. A DatLen of 74 is accepted as 3 peaks,
            // but 70 is rejected, and so is a null record.
            if (dat == null || dat.DatLen < 50 || (dat.DatLen - 50) % 8 != 0)
                throw new InvalidDataException("Not a spectrum record");
            dat.UnpackData();
            uint u;
            char c;
            double d;
            dat.UnpackData(out u); ScanNum = u;
            dat.UnpackData(out u); MsLevel = u;
            dat.UnpackData(out c); Polarity = c;
            // These checks reject a record whose length fits but whose header values could not
            // belong to a spectrum.
            if (MsLevel > 255 || (c != '+' && c != '-' && c != ' ' && c != '\0'))
                throw new InvalidDataException("Not a spectrum record");
            // The record stores RT in seconds, and RTsec turns it into the TimeSpan.
            dat.UnpackData(out d); RTsec = d;
            dat.UnpackData(out d); BasePeakInt = d;
            dat.UnpackData(out d); BasePeakMz = d;
            dat.UnpackData(out d); TIC = d;
            dat.UnpackData(out d); MinInt = d;
            // The peak count comes from the remaining length, for example (74 - 50) / 8 = 3.
            rawPeaks = new BRANOTOR_PEAK_RAW[(dat.DatLen - 50) / 8];
            for (int i = 0; i < rawPeaks.Length; i++)
            {
                dat.UnpackData(out rawPeaks[i].Mz);
                dat.UnpackData(out rawPeaks[i].SigInt);
            }
        }

        public uint ScanNum { get; set; }
        public uint MsLevel { get; set; }
        /// <summary>'+', '-', ' ' or (char)0 when not known.</summary>
        public char Polarity { get; set; }
        public TimeSpan RT { get; set; }
        /// <summary>
        /// RT is the only stored time. RTsec and RTmin are views of it, so setting either one
        /// replaces RT.
        /// </summary>
        public double RTsec { get => RT.TotalSeconds; set => RT = TimeSpan.FromSeconds(value); }
        public double RTmin { get => RT.TotalMinutes; set => RT = TimeSpan.FromMinutes(value); }
        public double BasePeakInt { get; set; }
        public double BasePeakMz { get; set; }
        public double TIC { get; set; }
        public double MinInt { get; set; }

        /// <summary>
        /// Number of peaks; it follows the peak array, so setting it changes nothing.
        /// </summary>
        public virtual uint NumPeaks { get => (uint)rawPeaks.Length; set { } }
        public virtual double MzLow => rawPeaks.Length == 0 ? 0 : rawPeaks[0].Mz;
        public virtual double MzHigh => rawPeaks.Length == 0 ? 0 : rawPeaks[rawPeaks.Length - 1].Mz;
        public BRANOTOR_PEAK_RAW[] Spectrum => rawPeaks;
        public BRANOTOR_PEAK_RAW[] Spect => rawPeaks;

        internal virtual VL_Data pack()
        {
            // The size must equal the 50-byte header plus 8 bytes per peak, or the reading
            // constructor will reject the record.
            VL_Data s = new VL_Data((uint)(50 + 8 * rawPeaks.Length));
            s.PackData(ScanNum);
            s.PackData(MsLevel);
            s.PackData(Polarity);
            s.PackData(RTsec);
            s.PackData(BasePeakInt);
            s.PackData(BasePeakMz);
            s.PackData(TIC);
            s.PackData(MinInt);
            foreach (var p in rawPeaks)
            {
                s.PackData(p.Mz);
                s.PackData(p.SigInt);
            }
            return s;
        }

        /// <summary>
        /// Sets the peaks from {m/z, intensity} pairs (sorted by m/z here) and the summary values.
        /// </summary>
        public virtual void AssignRawSpectrum(List<double[]> dat)
        {
            // This sorts the caller's list in place. The cast to float below drops any precision
            // beyond single precision.
            dat.Sort((a, b) => a[0].CompareTo(b[0]));
            var peaks = new BRANOTOR_PEAK_RAW[dat.Count];
            for (int i = 0; i < dat.Count; i++)
            {
                peaks[i].Mz = (float)dat[i][0];
                peaks[i].SigInt = (float)dat[i][1];
            }
            SetPeaks(peaks);
        }

        void SetPeaks(BRANOTOR_PEAK_RAW[] peaks)
        {
            rawPeaks = peaks;
            TIC = BasePeakInt = BasePeakMz = 0;
            // MinInt starts at MaxValue so the first peak replaces it. With intensities 5, 9 and 2
            // the result is TIC 16, base peak 9 at its m/z, and MinInt 2. An empty array sets all
            // of them to 0.
            MinInt = peaks.Length == 0 ? 0 : double.MaxValue;
            foreach (var p in peaks)
            {
                TIC += p.SigInt;
                // The comparison is strict, so when intensities tie, the peak with the lowest m/z
                // stays the base peak.
                if (BasePeakInt < p.SigInt) { BasePeakInt = p.SigInt; BasePeakMz = p.Mz; }
                if (MinInt > p.SigInt) MinInt = p.SigInt;
            }
        }

        /// <summary>
        /// A copy holding the peaks selected by the m/z series with at least minInt intensity
        /// (minInt 0 or less keeps every intensity).
        /// </summary>
        public virtual BRANOTOR_Spectrum RestrictRange(MZ_RANGE_SERIES mzSeries, double minInt)
        {
            var kept = new List<BRANOTOR_PEAK_RAW>();
            foreach (var p in rawPeaks)
            {
                // A null series keeps every m/z.
                if ((mzSeries == null || mzSeries.IsSelected(p.Mz)) && (minInt <= 0 || minInt <= p.SigInt)) kept.Add(p);
            }
            // The header is copied first, and SetPeaks then recomputes TIC, base peak and MinInt
            // from the kept peaks only.
            var ret = new BRANOTOR_Spectrum(this);
            ret.SetPeaks(kept.ToArray());
            return ret;
        }

        public virtual BRANOTOR_Spectrum RestrictRange(MZ_RANGE rng, double minInt, bool isRangeExcluded)
        {
            // When isRangeExcluded is true, the peaks outside rng are the ones kept.
            return RestrictRange(new MZ_RANGE_SERIES(rng, isRangeExcluded ? BRANOTOR_RangeOpt_InEx.Exclude : BRANOTOR_RangeOpt_InEx.Include), minInt);
        }

        public virtual BRANOTOR_Spectrum RestrictRange(MZ_RANGE rng, double minInt) => RestrictRange(rng, minInt, false);

        public virtual BRANOTOR_Spectrum RestrictRange(MZ_RANGE rng) => RestrictRange(rng, 0);

        public virtual void DumpData()
        {
            Console.WriteLine(": {0}: {1}: {2}", ScanNum, MsLevel, rawPeaks.Length);
            foreach (var p in rawPeaks) Console.Write("{0} {1}, ", p.Mz, p.SigInt);
            Console.WriteLine();
        }
    }
}
