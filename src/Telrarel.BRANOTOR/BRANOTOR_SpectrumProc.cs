using System;
using System.Collections.Generic;

namespace Telrarel.BRANOTOR {
	public class BRANOTOR_SpectrumProc : BRANOTOR_Spectrum {
		internal BRANOTOR_PEAK_PROC[] tg;
		/// <summary>
		/// One counter shared by every instance: NextSpotID hands out 0, 1, 2, … across all
		/// spectra, and ResetSpotID restarts it for all of them.
		/// </summary>
		static long th = -1L;

		internal BRANOTOR_SpectrumProc() {
		}

		internal BRANOTOR_SpectrumProc(int a)
			: this() {
			tg = new BRANOTOR_PEAK_PROC[a];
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

		internal BRANOTOR_SpectrumProc(List<double[]> spc) {
			// The first two entries of spc are not peaks and are skipped, so the list needs at
			// least two entries.
			tg = new BRANOTOR_PEAK_PROC[spc.Count - 2];
			// Starting at MaxValue lets the first peak set MinInt; with no peaks it stays
			// MaxValue.
			MinInt = Double.MaxValue;
			for (int i = 2; i < spc.Count; i++) {
				tg[i - 2].Mz = (float)spc[i][0];
				tg[i - 2].SigInt = (float)spc[i][1];
				tg[i - 2].RTmin = (float)RT.TotalMinutes;
				tg[i - 2].SpotID = NextSpotID;
				tg[i - 2].Type = BRANOTOR_PEAK_TYPE.BRANOTOR_PEAK_UNPROCESSED;

				TIC += spc[i][1];
				// A strict comparison keeps the first of several equal maxima as the base peak.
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
			// RT is only assigned after the list constructor has filled RTmin, so every peak is
			// refreshed here.
			for (int i = 0; i < tg.Length; i++) {
				tg[i].RTmin = (float)RTmin;
			}
		}

		internal BRANOTOR_SpectrumProc(VL_Data dat) {
			int i;
			uint q;
			float f;
			double d;
			// Uses the same 50 header and 21 per peak sizes as pack; for example, DatLen 113 gives
			// (113 - 50) / 21 = 3 peaks.
			int num = (int)(dat.DatLen - 50) / 21;
			tg = new BRANOTOR_PEAK_PROC[num];

			dat.UnpackData();

			// Fields are read in exactly the order pack writes them, so any change must be made in
			// both places.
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
				tg[i].SpotID = s;
				dat.UnpackData(out f);
				tg[i].RTmin = f;
				dat.UnpackData(out f);
				tg[i].Mz = f;
				dat.UnpackData(out f);
				tg[i].SigInt = f;
				byte b;
				dat.UnpackData(out b);
				tg[i].Type = (BRANOTOR_PEAK_TYPE)b;
			}
		}

		// the original spectrum used to make this one is provided as src
		public BRANOTOR_SpectrumProc(BRANOTOR_Spectrum src, BRANOTOR_PEAK_TYPE type,
								 bool isNoID)
			: this((int)src.NumPeaks, (int)src.ScanNum, (int)src.MsLevel,
				   src.Polarity, src.RT) {
			MinInt = Double.MaxValue;
			for (int i = 0; i < NumPeaks; i++) {
				tg[i].Mz = src.sy[i].Mz;
				tg[i].SigInt = src.sy[i].SigInt;
				tg[i].RTmin = (float)RTmin;
				// A -1 ID does not advance the shared counter.
				tg[i].SpotID = isNoID ? -1 : NextSpotID;
				tg[i].Type = type;
				TIC += src.sy[i].SigInt;
				if (BasePeakInt < src.sy[i].SigInt) {
					BasePeakInt = src.sy[i].SigInt;
					BasePeakMz = src.sy[i].Mz;
				}
				if (MinInt > src.sy[i].SigInt) {
					MinInt = src.sy[i].SigInt;
				}
			}
		}

		public BRANOTOR_SpectrumProc(BRANOTOR_Spectrum src, BRANOTOR_PEAK_TYPE type)
			: this(src, type, false) {
		}

		public BRANOTOR_PEAK_PROC[] Spect {
			get {
				return tg;
			}
		}

		public override uint NumPeaks {
			get {
				return (uint)tg.Length;
			}
		}

		public override double MzLow {
			get {
				if (tg == null || tg.Length == 0) {
					return 0;
				}
				// MzLow and MzHigh assume peaks are sorted by ascending m/z.
				return tg[0].Mz;
			}
		}

		public override double MzHigh {
			get {
				if (tg == null || tg.Length == 0) {
					return 0;
				}
				return tg[tg.Length - 1].Mz;
			}
		}

		public long NextSpotID {
			get {
				return ++th;
			}
		}

		public long CurrSpotID {
			get {
				return th;
			}
		}

		public void ResetSpotID() {
			th = -1L;
		}

		internal override VL_Data pack() {
			VL_Data s = new VL_Data((uint)(50 + 21 * tg.Length));
			//50 is a safe size for header, 21: size for per peak

			s.PackData(ScanNum);
			s.PackData(MsLevel);
			s.PackData(Polarity);
			s.PackData(RTsec);
			s.PackData(BasePeakInt);
			s.PackData(BasePeakMz);
			s.PackData(TIC);
			s.PackData(MinInt);

			for (int i = 0; i < tg.Length; i++) {
				s.PackData(tg[i].SpotID);
				s.PackData(tg[i].RTmin);
				s.PackData(tg[i].Mz);
				s.PackData(tg[i].SigInt);
				s.PackData((byte)tg[i].Type);
			}

			return s;
		}

		// minimum intensity is also given
		public override BRANOTOR_Spectrum RestrictRange(MZ_RANGE rng, double minInt) {
			return RestrictRange(rng, minInt, false);
		}

		public override BRANOTOR_Spectrum RestrictRange(MZ_RANGE rng, double minInt,
													bool isRangeExcluded) {
			if (rng != null) {
				// An empty or inverted range gives null.
				if (rng.Max <= rng.Min) {
					return null;
				}

				if (isRangeExcluded) {
					// Excluding a range that covers the whole spectrum leaves nothing, so null is
					// returned.
					if (rng.Min <= MzLow && MzHigh <= rng.Max) {
						return null;
					}
				}
				else {
					// Both bounds are inclusive, and a range with no overlap gives null.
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
			for (int i = 0; i < tg.Length; i++) {
				if (rng != null) {
					if (isRangeExcluded) {
						if (rng.Min <= tg[i].Mz && tg[i].Mz <= rng.Max) {
							continue;
						}
					}
					else {
						if (tg[i].Mz < rng.Min) {
							continue;
						}
						if (rng.Max < tg[i].Mz) {
							// Ascending m/z means no later peak can fall inside the range.
							break;
						}
					}
				}
				// A minInt of zero or less turns off intensity filtering.
				if (minInt > 0 && tg[i].SigInt < minInt) {
					continue;
				}

				lst.Add(tg[i]);
				newSpc.TIC += tg[i].SigInt;
				if (newSpc.BasePeakInt < tg[i].SigInt) {
					newSpc.BasePeakInt = tg[i].SigInt;
					newSpc.BasePeakMz = tg[i].Mz;
				}
				if (newSpc.MinInt > tg[i].SigInt) {
					newSpc.MinInt = tg[i].SigInt;
				}
			}
			newSpc.NumPeaks = (uint)lst.Count;
			newSpc.tg = lst.ToArray();
			return newSpc;
		}

		public override BRANOTOR_Spectrum RestrictRange(MZ_RANGE rng) {
			return RestrictRange(rng, 0);
		}

		public override void AssignRawSpectrum(List<double[]> dat) {
			// Sorts the caller's list in place so MzLow and MzHigh hold.
			dat.Sort(new MzComparer());
			BasePeakMz = BasePeakInt = TIC = 0;
			tg = new BRANOTOR_PEAK_PROC[dat.Count];
			for (int i = 0; i < dat.Count; i++) {
				tg[i].SigInt = (float)dat[i][1];
				tg[i].Mz = (float)dat[i][0];
				tg[i].SpotID = NextSpotID;
				tg[i].Type = BRANOTOR_PEAK_TYPE.BRANOTOR_PEAK_UNPROCESSED;
				TIC += dat[i][1];
				if (BasePeakInt < dat[i][1]) {
					BasePeakInt = dat[i][1];
					BasePeakMz = dat[i][0];
				}
			}
		}

		public override void DumpData() {
			Console.WriteLine(": {0}: {1}: {2}", ScanNum, MsLevel, tg.Length);
			for (int j = 0; j < tg.Length; j++) {
				Console.Write("{0} {1} {2} {3} {4}, ", tg[j].SpotID,
										 tg[j].SigInt, tg[j].Mz, tg[j].RTmin, tg[j].Type);
			}
			Console.WriteLine();
		}

		private sealed class MzComparer : IComparer<double[]> {
			public int Compare(double[] x, double[] y) {
				return x[0].CompareTo(y[0]);
			}
		}
	}
}
