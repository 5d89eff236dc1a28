/*
 * Holds a processed spectrum as an array of per-peak records (m/z, intensity, retention time in
 * minutes, spot ID, peak type). These records are built from raw [m/z, intensity] lists, from
 * another spectrum's raw peaks, or by unpacking a VL_Data buffer. Constructors that build from
 * data accumulate TIC, base peak and minimum intensity in the same pass that fills the array. Spot
 * IDs come from one static counter shared by all instances, so each NextSpotID call returns the
 * next number until ResetSpotID sets it back. pack writes the header and peaks in the order the
 * VL_Data constructor reads them, and RestrictRange returns a filtered copy with recomputed
 * totals.
 */
using System;
using System.Collections.Generic;

namespace Telrarel.BRANOTOR {
	public class BRANOTOR_SpectrumProc : BRANOTOR_Spectrum {
		internal BRANOTOR_PEAK_PROC[] procPeaks;
		/// <summary>
		/// Starts at -1 so the first NextSpotID after a reset returns 0.
		/// </summary>
		static long lastSpotId = -1L;

		internal BRANOTOR_SpectrumProc() {
		}

		internal BRANOTOR_SpectrumProc(int a)
			: this() {
			procPeaks = new BRANOTOR_PEAK_PROC[a];
		}

		internal BRANOTOR_SpectrumProc(int a, int b, int d)
			: this(a) {
			ScanNum = (uint)b;
			MsLevel = (uint)d;
		}

		public BRANOTOR_SpectrumProc(int numPeak, int scanNum, int msLevel,
								 char polarity, TimeSpan rt)
			: this(numPeak, scanNum, msLevel) {
			Polarity = polarity;
			RT = rt;
		}

		/// <summary>
		/// The first two entries of spc are skipped and peaks start at index 2; a list of 5 entries
		/// gives 3 peaks. MinInt starts at Double.MaxValue so the first peak lowers it, and it
		/// stays there if no peaks follow.
		/// </summary>
		internal BRANOTOR_SpectrumProc(List<double[]> spc) {
			procPeaks = new BRANOTOR_PEAK_PROC[spc.Count - 2];
			MinInt = Double.MaxValue;
			for (int i = 2; i < spc.Count; i++) {
				procPeaks[i - 2].Mz = (float)spc[i][0];
				procPeaks[i - 2].SigInt = (float)spc[i][1];
				// RT has not been assigned by this constructor yet, so the overload taking
				// polarity and rt stamps RTmin again afterwards.
				procPeaks[i - 2].RTmin = (float)RT.TotalMinutes;
				procPeaks[i - 2].SpotID = NextSpotID;
				procPeaks[i - 2].Type = BRANOTOR_PEAK_TYPE.BRANOTOR_PEAK_UNPROCESSED;

				TIC += spc[i][1];
				if (BasePeakInt < spc[i][1]) {
					BasePeakInt = spc[i][1];
					BasePeakMz = spc[i][0];
				}
				if (MinInt > spc[i][1]) {
					MinInt = spc[i][1];
				}
			}
		}

		internal BRANOTOR_SpectrumProc(List<double[]> spc, int scanNum, int msLevel)
			: this(spc) {
			ScanNum = (uint)scanNum;
			MsLevel = (uint)msLevel;
		}

		public BRANOTOR_SpectrumProc(List<double[]> spec, int scanNum, int msLevel,
								 char polarity, TimeSpan rt)
			: this(spec, scanNum, msLevel) {
			Polarity = polarity;
			RT = rt;
			// Re-stamps every peak because the chained constructor filled RTmin before RT was set.
			for (int i = 0; i < procPeaks.Length; i++) {
				procPeaks[i].RTmin = (float)RTmin;
			}
		}

		internal BRANOTOR_SpectrumProc(VL_Data dat) {
			int i;
			uint q;
			float f;
			double d;
			// The peak count is derived from the buffer length: a 50-byte header plus 21 bytes per
			// peak (long + three floats + byte). For example, DatLen 92 gives (92 - 50) / 21 = 2
			// peaks.
			int num = (int)(dat.DatLen - 50) / 21;
			procPeaks = new BRANOTOR_PEAK_PROC[num];

			dat.UnpackData();

			// Fields are read in the same order pack writes them; changing one side without the
			// other misreads every later value.
			dat.UnpackData(out q);
			ScanNum = q;
			dat.UnpackData(out q);
			MsLevel = q;
			char c;
			dat.UnpackData(out c);
			Polarity = c;
			dat.UnpackData(out d);
			RTsec = d;
			dat.UnpackData(out d);
			BasePeakInt = d;
			dat.UnpackData(out d);
			BasePeakMz = d;
			dat.UnpackData(out d);
			TIC = d;
			dat.UnpackData(out d);
			MinInt = d;

			for (i = 0; i < num; i++) {
				long s;
				dat.UnpackData(out s);
				procPeaks[i].SpotID = s;
				dat.UnpackData(out f);
				procPeaks[i].RTmin = f;
				dat.UnpackData(out f);
				procPeaks[i].Mz = f;
				dat.UnpackData(out f);
				procPeaks[i].SigInt = f;
				byte b;
				dat.UnpackData(out b);
				procPeaks[i].Type = (BRANOTOR_PEAK_TYPE)b;
			}
		}

		// the original spectrum used to make this one is provided as src
		public BRANOTOR_SpectrumProc(BRANOTOR_Spectrum src, BRANOTOR_PEAK_TYPE type,
								 bool isNoID)
			: this((int)src.NumPeaks, (int)src.ScanNum, (int)src.MsLevel,
				   src.Polarity, src.RT) {
			// Reset so the first raw peak sets the minimum.
			MinInt = Double.MaxValue;
			for (int i = 0; i < NumPeaks; i++) {
				procPeaks[i].Mz = src.rawPeaks[i].Mz;
				procPeaks[i].SigInt = src.rawPeaks[i].SigInt;
				procPeaks[i].RTmin = (float)RTmin;
				// With isNoID every peak gets -1 and the shared counter is not advanced.
				procPeaks[i].SpotID = isNoID ? -1 : NextSpotID;
				procPeaks[i].Type = type;
				TIC += src.rawPeaks[i].SigInt;
				if (BasePeakInt < src.rawPeaks[i].SigInt) {
					BasePeakInt = src.rawPeaks[i].SigInt;
					BasePeakMz = src.rawPeaks[i].Mz;
				}
				if (MinInt > src.rawPeaks[i].SigInt) {
					MinInt = src.rawPeaks[i].SigInt;
				}
			}
		}

		public BRANOTOR_SpectrumProc(BRANOTOR_Spectrum src, BRANOTOR_PEAK_TYPE type)
			: this(src, type, false) {
		}

		public BRANOTOR_PEAK_PROC[] Spect {
			get {
				return procPeaks;
			}
		}

		public override uint NumPeaks {
			get {
				return (uint)procPeaks.Length;
			}
		}

		/// <summary>
		/// Takes the first and last array entries, which are the m/z extremes only while peaks are
		/// sorted ascending by m/z; an empty or null array gives 0.
		/// </summary>
		public override double MzLow {
			get {
				if (procPeaks == null || procPeaks.Length == 0) {
					return 0;
				}
				return procPeaks[0].Mz;
			}
		}

		public override double MzHigh {
			get {
				if (procPeaks == null || procPeaks.Length == 0) {
					return 0;
				}
				return procPeaks[procPeaks.Length - 1].Mz;
			}
		}

		public long NextSpotID {
			get {
				return ++lastSpotId;
			}
		}

		public long CurrSpotID {
			get {
				return lastSpotId;
			}
		}

		public void ResetSpotID() {
			lastSpotId = -1L;
		}

		internal override VL_Data pack() {
			// The size matches the per-peak layout the VL_Data constructor divides by.
			VL_Data s = new VL_Data((uint)(50 + 21 * procPeaks.Length));
			//50 is a safe size for header, 21: size for per peak

			s.PackData(ScanNum);
			s.PackData(MsLevel);
			s.PackData(Polarity);
			s.PackData(RTsec);
			s.PackData(BasePeakInt);
			s.PackData(BasePeakMz);
			s.PackData(TIC);
			s.PackData(MinInt);

			for (int i = 0; i < procPeaks.Length; i++) {
				s.PackData(procPeaks[i].SpotID);
				s.PackData(procPeaks[i].RTmin);
				s.PackData(procPeaks[i].Mz);
				s.PackData(procPeaks[i].SigInt);
				s.PackData((byte)procPeaks[i].Type);
			}

			return s;
		}

		// minimum intensity is also given
		public override BRANOTOR_Spectrum RestrictRange(MZ_RANGE rng, double minInt) {
			return RestrictRange(rng, minInt, false);
		}

		/// <summary>
		/// A null rng skips all range checks and only the intensity filter applies. It returns null
		/// when Max &lt;= Min, when an excluded range covers the whole spectrum, or when an
		/// included range lies entirely outside it.
		/// </summary>
		public override BRANOTOR_Spectrum RestrictRange(MZ_RANGE rng, double minInt,
													bool isRangeExcluded) {
			if (rng != null) {
				if (rng.Max <= rng.Min) {
					return null;
				}

				if (isRangeExcluded) {
					if (rng.Min <= MzLow && MzHigh <= rng.Max) {
						return null;
					}
				}
				else {
					if (MzHigh < rng.Min || rng.Max < MzLow) {
						return null;
					}
				}
			}

			BRANOTOR_SpectrumProc newSpc = new BRANOTOR_SpectrumProc();
			List<BRANOTOR_PEAK_PROC> lst = new List<BRANOTOR_PEAK_PROC>();
			newSpc.ScanNum = ScanNum;
			newSpc.MsLevel = MsLevel;
			newSpc.Polarity = Polarity;
			newSpc.RT = RT;
			newSpc.MinInt = Double.MaxValue;
			for (int i = 0; i < procPeaks.Length; i++) {
				if (rng != null) {
					if (isRangeExcluded) {
						if (rng.Min <= procPeaks[i].Mz && procPeaks[i].Mz <= rng.Max) {
							continue;
						}
					}
					else {
						if (procPeaks[i].Mz < rng.Min) {
							continue;
						}
						if (rng.Max < procPeaks[i].Mz) {
							// Relies on ascending m/z: with range 100 to 200 and peaks 90, 150,
							// 250, the 90 peak is skipped, 150 is kept and the loop stops at 250.
							break;
						}
					}
				}
				// A minInt of zero or below turns the intensity filter off.
				if (minInt > 0 && procPeaks[i].SigInt < minInt) {
					continue;
				}

				lst.Add(procPeaks[i]);
				newSpc.TIC += procPeaks[i].SigInt;
				if (newSpc.BasePeakInt < procPeaks[i].SigInt) {
					newSpc.BasePeakInt = procPeaks[i].SigInt;
					newSpc.BasePeakMz = procPeaks[i].Mz;
				}
				if (newSpc.MinInt > procPeaks[i].SigInt) {
					newSpc.MinInt = procPeaks[i].SigInt;
				}
			}
			newSpc.NumPeaks = (uint)lst.Count;
			newSpc.procPeaks = lst.ToArray();
			return newSpc;
		}

		public override BRANOTOR_Spectrum RestrictRange(MZ_RANGE rng) {
			return RestrictRange(rng, 0);
		}

		public override void AssignRawSpectrum(List<double[]> dat) {
			// Sorts the caller's list in place by m/z, which MzLow, MzHigh and the early break in
			// RestrictRange depend on. Unlike the constructors, this leaves RTmin and MinInt
			// untouched.
			dat.Sort(new MzComparer());
			BasePeakMz = BasePeakInt = TIC = 0;
			procPeaks = new BRANOTOR_PEAK_PROC[dat.Count];
			for (int i = 0; i < dat.Count; i++) {
				procPeaks[i].SigInt = (float)dat[i][1];
				procPeaks[i].Mz = (float)dat[i][0];
				procPeaks[i].SpotID = NextSpotID;
				procPeaks[i].Type = BRANOTOR_PEAK_TYPE.BRANOTOR_PEAK_UNPROCESSED;
				TIC += dat[i][1];
				if (BasePeakInt < dat[i][1]) {
					BasePeakInt = dat[i][1];
					BasePeakMz = dat[i][0];
				}
			}
		}

		public override void DumpData() {
			// Writes the scan number, MS level and peak count, then all peaks on one line.
			Console.WriteLine(": {0}: {1}: {2}", ScanNum, MsLevel, procPeaks.Length);
			for (int j = 0; j < procPeaks.Length; j++) {
				Console.Write("{0} {1} {2} {3} {4}, ", procPeaks[j].SpotID,
										 procPeaks[j].SigInt, procPeaks[j].Mz, procPeaks[j].RTmin, procPeaks[j].Type);
			}
			Console.WriteLine();
		}

		private sealed class MzComparer : IComparer<double[]> {
			public int Compare(double[] x, double[] y) {
				// Orders entries by their first element, the m/z value.
				return x[0].CompareTo(y[0]);
			}
		}
	}
}
