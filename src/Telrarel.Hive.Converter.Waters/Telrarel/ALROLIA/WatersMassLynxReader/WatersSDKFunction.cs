/*
 * Reads one function (acquisition segment) of a Waters raw file through a MassLynxRawInfoReader
 * that the caller passes in. The constructor reads the function's metadata: type, ion mode, MRM
 * and scan counts, time range and mass range. It then builds a scan reader, a chromatogram reader
 * and a scan processor on that same info reader. For MRM functions it caches precursor/product
 * pairs from scan 0, and for SIM functions it collects the distinct m/z values across all scans.
 * The internal getters use these readers with the stored function number, and Dispose releases
 * only the three readers created here.
 */
using MassLynxRawSDK;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telrarel.ALROLIA.WatersMassLynxReader
{
	public partial class WatersSDKFunction : IDisposable
	{
		/// <summary>
		/// Supplied by the caller and shared with the readers built in the constructor; Dispose
		/// leaves it open.
		/// </summary>
		private MassLynxRawInfoReader infoReader;

		private MassLynxRawScanReader massLynxRawScanReader;

		private MassLynxScanProcessor massLynxScanProcessor;

		private MassLynxRawChromatogramReader massLynxRawChromatogramReader;

		/// <summary>
		/// One [precursor, product] pair per MRM transition, indexed by transition number; it is
		/// filled only when MrmChromatogramsCount is positive.
		/// </summary>
		private float[][] chromatogramMzPairs;

		/// <summary>
		/// ファンクション番号
		/// </summary>
		public int CurrentFunctionNumber { get; private set; }


		/// <summary>
		/// ファンクションタイプ
		/// </summary>
		public MassLynxFunctionType MassLynxFunctionType { get; private set; }

		/// <summary>
		/// イオンモード
		/// </summary>
		public MassLynxIonMode MassLynxIonMode { get; private set; }

		/// <summary>
		/// ファンクションタイプ文字列
		/// </summary>
		public string FunctionTypeString { get; private set; }

		/// <summary>
		/// イオンモード文字列
		/// </summary>
		public string IonModeString { get; private set; }

		/// <summary>
		/// 開始質量数
		/// </summary>
		public float AcquisitionMassRangeLow { get; private set; }

		/// <summary>
		/// 終了質量数
		/// </summary>
		public float AcquisitionMassRangeHigh { get; private set; }

		/// <summary>
		/// 開始時間
		/// </summary>
		public float AcquistionStartTime { get; private set; }

		/// <summary>
		/// 終了時間
		/// </summary>
		public float AcquistionEndTime { get; private set; }

		/// <summary>
		/// Mrmクロマトグラムの数
		/// </summary>
		public int MrmChromatogramsCount { get; private set; }

		/// <summary>
		/// スキャンの数
		/// </summary>
		public int ScansCount { get; private set; }

		/// <summary>
		/// SIMの数
		/// </summary>
		public int SIMCount { get; private set; }

		/// <summary>
		/// プロファイルモードか
		/// </summary>
		public bool IsContinuum { get; private set; }

		/// <summary>
		/// Singnle Ion Monitoringの場合のm/zの数
		/// </summary>
		public List<float> SIMMzList { get; set; } = new List<float>();


		internal WatersSDKFunction(int number, MassLynxRawInfoReader infoReader)
		{
			this.CurrentFunctionNumber = number;

			this.infoReader = infoReader;

			this.MassLynxFunctionType = this.infoReader.GetFunctionType(this.CurrentFunctionNumber);
			this.MassLynxIonMode = this.infoReader.GetIonMode(this.CurrentFunctionNumber);

			this.FunctionTypeString = this.infoReader.GetFunctionTypeString(this.MassLynxFunctionType);

			this.IonModeString = this.infoReader.GetIonModeString(this.MassLynxIonMode);

			this.MrmChromatogramsCount = this.infoReader.GetMRMCount(this.CurrentFunctionNumber);

			this.ScansCount = this.infoReader.GetScansInFunction(this.CurrentFunctionNumber);

			// IsContinuum is queried only when the function has scans; otherwise it stays false.
			if (this.ScansCount > 0)
			{
				this.IsContinuum = this.infoReader.IsContinuum(this.CurrentFunctionNumber);
			}

			// The time range is read only when the function has MRM or scan data; otherwise both
			// times stay 0.
			bool hasChromatogramIfSafe = 0 < this.MrmChromatogramsCount || 0 < this.ScansCount;
			float start = 0, end = 0;

			if (hasChromatogramIfSafe)
			{
			this.infoReader.GetAcquisitionTimeRange(this.CurrentFunctionNumber, ref start, ref end);
			}
			this.AcquistionStartTime = start;
			this.AcquistionEndTime = end;

			float lowMass = 0f, highMass = 0f;
			this.infoReader.GetAcquisitionMassRange(this.CurrentFunctionNumber, ref lowMass, ref highMass);
			this.AcquisitionMassRangeLow = lowMass;
			this.AcquisitionMassRangeHigh = highMass;


			// All three readers work on the same info reader, so they address the same raw file.
			// The scan reader must exist before SetRawData makes it the processor's data source.
			this.massLynxRawScanReader = new MassLynxRawScanReader(this.infoReader);
			this.massLynxRawChromatogramReader = new MassLynxRawChromatogramReader(this.infoReader);
			this.massLynxScanProcessor = new MassLynxScanProcessor();
			this.massLynxScanProcessor.SetRawData(this.massLynxRawScanReader);
			
			// MRM Chromatogram m/ z pairs
			if (0 < this.MrmChromatogramsCount)
			{
				// In an MRM function, scan 0 holds each transition's precursor in the first array
				// and its product in the third; the middle array is discarded.
				this.massLynxRawScanReader.ReadScan(this.CurrentFunctionNumber, 0, out float[] precursors, out float[] _, out float[] products);
				// The pair count follows products.Length. For example, precursors {500.2, 612.3}
				// and products {184.1, 397.2} give the pairs [500.2, 184.1] and [612.3, 397.2].
				this.chromatogramMzPairs = Enumerable.Range(0, products.Length).Select(index => new[] { precursors[index], products[index] }).ToArray();
			}
			// Read scan by scan to get a list of m/z
			else if(this.MassLynxFunctionType==MassLynxFunctionType.SIM && this.ScansCount > 0)
			{
				// The set drops m/z values repeated across scans. For example, scans {100.5,
				// 200.1} and {100.5, 300.2} yield three entries, so SIMCount becomes 3.
				var mzSet = new HashSet<float>();
				for(int i = 0; i < this.ScansCount; i++)
				{
					this.massLynxRawScanReader.ReadScan(this.CurrentFunctionNumber, i, out var mz, out _);
					for(int j = 0; j < mz.Length; j++)
					{
						mzSet.Add(mz[j]);
					}
				}
				// The list takes the set's enumeration order, and simIndex in GetSimChromatogram
				// indexes into it.
				this.SIMMzList = mzSet.ToList();
				this.SIMCount = this.SIMMzList.Count;
			}

		}

		public void Dispose()
		{
			// Each field is nulled after disposal, so a second Dispose call skips it.
			if (this.massLynxRawScanReader != null)
			{
				this.massLynxRawScanReader.Dispose();
				this.massLynxRawScanReader = null;
			}
			if (this.massLynxRawChromatogramReader != null)
			{
				this.massLynxRawChromatogramReader.Dispose();
				this.massLynxRawChromatogramReader = null;
			}
			if (this.massLynxScanProcessor != null)
			{
				this.massLynxScanProcessor.Dispose();
				this.massLynxScanProcessor = null;
			}
		}

		internal PeakData GetSpectrum(int scanIndex)
		{
			// Returns the scan as stored, without centroiding; the byte array output is discarded.
			this.massLynxRawScanReader.ReadScan(this.CurrentFunctionNumber, scanIndex, out var mzs, out var intensity, out byte[] _);

			return new PeakData(mzs, intensity);
		}

		internal PeakData GetCentroidSpectrum(int scanIndex)
		{
			try
			{
				// Load must come before Centroid, and Centroid before GetScan, because the
				// processor works on the scan it last loaded.
				this.massLynxScanProcessor.Load(this.CurrentFunctionNumber, scanIndex);
				this.massLynxScanProcessor.Centroid();
				float[] mzs = null;
				float[] intensity = null;
				this.massLynxScanProcessor.GetScan(ref mzs, ref intensity);
				return new PeakData(mzs, intensity);
			}
			catch
			{
				// Any exception during processing falls back to the raw spectrum from GetSpectrum,
				// so the caller still gets data.
				return this.GetSpectrum(scanIndex);
			}
		}

		internal CalibrationRange GetMrmTransition(int mrmIndex)
		{
			float[] mzs = null;
			float[] intensity = null;
			this.massLynxRawChromatogramReader.ReadMRMChromatogram(this.CurrentFunctionNumber, mrmIndex, ref mzs, ref intensity);
			// The m/z pair comes from the constructor's cache, so mrmIndex must be below the
			// number of cached pairs.
			var item = this.chromatogramMzPairs[mrmIndex];
			return new CalibrationRange(mrmIndex, item[0], item[1], mzs, intensity);
		}

		internal PeakData GetSimChromatogram(int simIndex)
		{
			float[] mzs = null;
			float[] intensity = null;
			// The target m/z is the SIM value at simIndex, so simIndex must be below SIMCount.
			this.massLynxRawChromatogramReader.ReadMassChromatogram(this.CurrentFunctionNumber, this.SIMMzList[simIndex], ref mzs, ref intensity, 0, false);
			return new PeakData(mzs, intensity);
		}

	}
}
