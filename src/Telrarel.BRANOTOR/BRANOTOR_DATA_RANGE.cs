/*
 * Accumulates summary statistics for a set of spectra: retention-time and m/z ranges, minimum,
 * maximum and total intensity, scan and peak counts. Spectra are folded in one at a time through
 * Update, two summaries are merged with the + operator, and ToVLImage and the VL_Data constructor
 * pack and unpack the same fields in the same order for storage. HasValue marks whether any data
 * has been folded in, and both merging and printing check it first.
 */
using System;

namespace Telrarel.BRANOTOR
{
    /// <summary>
    /// Statistical ranges of Function/File <br />
    /// should be VL_DataTarget
    /// </summary>
    public class BRANOTOR_DATA_RANGE
    {
        public RT_RANGE RTrange;
        public MZ_RANGE MZrange;
        /// <summary>
        /// double.MaxValue is a sentinel meaning no minimum seen yet; it lets the first Update
        /// always win the comparison, and the MinIntensity getter reports it as 0.
        /// </summary>
        double _minInt = double.MaxValue;
        double _maxInt;
        double _totalInt;
        uint _ScanCount;
        ulong _peakCount;
        bool _hasValue;

        public BRANOTOR_DATA_RANGE()
        {
            RTrange = new RT_RANGE();
            MZrange = new MZ_RANGE();
            MinIntensity = double.MaxValue;
            MaxIntensity = TotalIntensity = 0;
            ScanCount = 0;
            PeakCount = 0;
            HasValue = false;
        }

        /// <summary>
        /// Copies the ranges into new objects and the numbers by value, but marks the copy as
        /// holding data even when the source's HasValue is false.
        /// </summary>
        public BRANOTOR_DATA_RANGE(BRANOTOR_DATA_RANGE src)
        {
            RTrange = new RT_RANGE(src.RTrange);
            MZrange = new MZ_RANGE(src.MZrange);
            
            MinIntensity = src.MinIntensity;
            MaxIntensity = src.MaxIntensity;
            TotalIntensity = src.TotalIntensity;
            ScanCount = src.ScanCount;
            PeakCount = src.PeakCount;
            HasValue = true;
        }

        /// <summary>
        /// Constructor defined to extract width VL_Data conversion
        /// </summary>
        /// <param name="vd"></param>
        public BRANOTOR_DATA_RANGE(VL_Data vd)
        {
            // Fields are read back in exactly the order ToVLImage packs them; changing either side
            // alone would misalign every later value.
            vd.UnpackData();         // Length

            TimeSpan min, max;
            vd.UnpackData(out min);
            vd.UnpackData(out max);
            RTrange = new RT_RANGE(min, max);

            double d,d2;
            vd.UnpackData(out d);
            vd.UnpackData(out d2);
            MZrange = new MZ_RANGE(d, d2);

            vd.UnpackData(out d);
            vd.UnpackData(out d2);
            double d3;
            vd.UnpackData(out d3);
            MinIntensity = d;
            MaxIntensity = d2;
            TotalIntensity = d3;

            uint u;
            vd.UnpackData(out u);
            ScanCount = u;

            ulong ul;
            vd.UnpackData(out ul);
            PeakCount = ul;

            bool b;
            vd.UnpackData(out b);
            // HasValue comes from the stored flag, unlike the copy constructor which forces it
            // true.
            HasValue = b;
        }

        #region Properties
        public double MinIntensity
        {
            get
            {
                // Returns 0 instead of the sentinel, so callers and the packed image never see
                // double.MaxValue for an empty range.
                if (_minInt != double.MaxValue)
                {
                    return _minInt;
                }
                else
                {
                    return 0;
                }
            }

            set { _minInt = value; }
        }

        public double MaxIntensity
        {
            get { return _maxInt; }
            set { _maxInt = value; }
        }

        public double TotalIntensity
        {
            get { return _totalInt; }
            set { _totalInt = value; }
        }

        public uint ScanCount
        {
            get { return _ScanCount; }
            set { _ScanCount = value; }
        }

        public ulong PeakCount
        {
            get { return _peakCount; }
            set { _peakCount = value; }
        }

        public bool HasValue
        {
            get { return _hasValue; }
            set { _hasValue = value; }
        }

        /// <summary>
        /// Capacity handed to VL_Data in ToVLImage for the packed image.
        /// </summary>
        public static int ImgHdrLen { get { return 69; } }
        #endregion

        #region Functions
        /// <summary>
        /// Construct member VL_data container instance, pack data and ransfers to outside caller<br />
        /// <br />
        /// see <see cref="ImgHdrLen"/> to check packed length
        /// </summary>
        /// <returns></returns>
        public VL_Data ToVLImage()
        {
            VL_Data vd = new VL_Data((uint)ImgHdrLen);        // C#'s implementation can use one VL_Data class
            vd.PackData(RTrange.Min);
            vd.PackData(RTrange.Max);

            vd.PackData(MZrange.Min);
            vd.PackData(MZrange.Max);

            // The getter is used, so a range with no minimum yet is stored as 0 rather than the
            // sentinel.
            vd.PackData(MinIntensity);
            vd.PackData(MaxIntensity);
            vd.PackData(TotalIntensity);

            vd.PackData(ScanCount);
            vd.PackData(PeakCount);
            vd.PackData(HasValue);
            return vd;
        }

        public static BRANOTOR_DATA_RANGE operator +(BRANOTOR_DATA_RANGE a, BRANOTOR_DATA_RANGE b)
        {
            var first = a;
            var second = b;
            // A null or empty side yields the other operand itself, not a copy; if the other one
            // is null the result is null.
            if (first == null || !first.HasValue)
            {
                return second;
            }
            if (second == null || !second.HasValue)
            {
                return first;
            }

            // Starts from an empty range and widens it by both operands' m/z and RT ranges, so the
            // result spans both.
            BRANOTOR_DATA_RANGE ret = new BRANOTOR_DATA_RANGE();
            ret.HasValue = true;
            ret.MZrange.Update(first.MZrange);
            ret.MZrange.Update(second.MZrange);

            ret.RTrange.Update(first.RTrange);
            ret.RTrange.Update(second.RTrange);

            // Keeps the smaller minimum and the larger maximum: minimums 5 and 3 with maximums 80
            // and 120 give 3 and 120. Totals, scan and peak counts are simply added, with no
            // overflow check here.
            ret.MinIntensity = first.MinIntensity;
            if (ret.MinIntensity > second.MinIntensity)
            {
                ret.MinIntensity = second.MinIntensity;
            }
            
            ret.MaxIntensity = first.MaxIntensity;
            if(ret.MaxIntensity < second.MaxIntensity)
            {
                ret.MaxIntensity = second.MaxIntensity;
            }

            ret.TotalIntensity = first.TotalIntensity + second.TotalIntensity;
            ret.ScanCount = first.ScanCount + second.ScanCount;
            ret.PeakCount = first.PeakCount + second.PeakCount;

            return ret;
        }

        /// <summary>
        /// Joins the parts that are present with " : " in the order m/z range, RT range, minimum
        /// intensity; a minimum of 0, including the unset case, is left out.
        /// </summary>
        public string ToString()
        {
            if (!HasValue)
            {
                return string.Empty;
            }

            string ret = string.Empty;

            if (MZrange.HasValue)
            {
                if (ret != string.Empty)
                {
                    ret += " : ";
                }
                ret += MZrange.ToString();
            }

            if(RTrange.HasValue)
            {
                if (ret != string.Empty)
                {
                    ret += " : ";
                }
                ret += RTrange.ToString();
            }

            if (MinIntensity > 0)
            {
                if (ret != string.Empty)
                {
                    ret += " : ";
                }

                ret += string.Format(Properties.strRangeMinIntensity, MinIntensity);
            }

            return ret;
        }

        public void Dump()
        {
            // Without data only an error message is printed, and the numeric lines are skipped.
            if (!HasValue)
            {
                Console.WriteLine(Properties.strErrRDRange);
                return;
            }

            Console.WriteLine(Properties.strTalkRangeNumbersHeader, ScanCount, PeakCount);
            if (MZrange.HasValue)
            {
                Console.WriteLine(Properties.strRangeMz, MZrange.Min, MZrange.Max);
            }
            if (RTrange.HasValue)
            {
                Console.WriteLine(Properties.strRangeRTsec, RTrange.Min.TotalMinutes, RTrange.Max.TotalMinutes);
            }
            Console.WriteLine(Properties.strRangeIntensity, MinIntensity, MaxIntensity, TotalIntensity);
        }

        /// <summary>
        /// BRANOTOR_Spectrum.RetrieveEachInfo return value will be used frequently for range table generation.<br />
        /// So create overload to use to speed it up specially.
        /// </summary>
        /// <param name="numPeaks"></param>
        /// <param name="tic"></param>
        /// <param name="bpi"></param>
        /// <param name="minInt"></param>
        /// <param name="rt"></param>
        /// <param name="mzLo"></param>
        /// <param name="mzHi"></param>
        public void Update(ulong numPeaks, double tic, double bpi, double minInt, TimeSpan rt, double mzLo, double mzHi)
        {
            // Each call counts one scan and adds its peaks and total intensity; two calls with 10
            // and 15 peaks give ScanCount 2 and PeakCount 25.
            ScanCount++;
            this.PeakCount += numPeaks;
            this.TotalIntensity += tic;

            if (MaxIntensity < bpi)
            {
                MaxIntensity = bpi;
            }

            // Comparing against the backing field is safe even before the first update,
            // because the sentinel is larger than any real minimum.
            if (_minInt > minInt)
            {
                MinIntensity = minInt;
            }

            // The RT range grows by a single time point, the m/z range by the spectrum's low and
            // high bounds.
            RTrange.Update(rt);
            MZrange.Update(mzLo, mzHi);

            // Set last, so any call, even one with zero peaks, makes the range count as holding
            // data.
            HasValue = true;
        }
        
        public void Update(BRANOTOR_Spectrum spc)
        {
            // A null spectrum is ignored and leaves HasValue unchanged.
            if(spc != null)
            {
                Update((ulong)spc.NumPeaks, spc.TIC, spc.BasePeakInt, spc.MinInt, spc.RT, spc.MzLow, spc.MzHigh);
            }
        }
        #endregion
    }
}
