using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

using Zenronex.Files;

using GCHandle = System.Runtime.InteropServices.GCHandle;
using GCHandleType = System.Runtime.InteropServices.GCHandleType;

namespace Telrarel.BRANOTOR {
	public partial class BRANOTOR_PDS: ALROLIAMfileDataBlock {
		/// <summary>
		///  Get an enumerator for the whole collection of return values
		/// </summary>
		/// <returns></returns>
		public IEnumerable<BRANOTOR_PDS_RETVAL> GetRETVALs() {
			// This passes PDS_VERSION_UNK as the filter to the version-specific walk.
			foreach (var retval in GetRETVALs(BRANOTOR_PDS_VERSION_ID.PDS_VERSION_UNK)) {
				yield return retval;
			}
		}
		/// <summary>
		///  Get an enumerator for the return values of the designated version
		/// </summary>
		/// <returns></returns>
		public IEnumerable<BRANOTOR_PDS_RETVAL> GetRETVALs(BRANOTOR_PDS_VERSION_ID versionId) {
			// Each enumeration rewinds the shared reader first, so two enumerations running at
			// once move the same position.
			Rewind();
			facc.ResetRead();
			VL_Data DAT;
			while (fpos < facc.Length) {
				if ((DAT = facc.Read()) == null)
					yield break;
				// A zero-length record ends the walk.
				if ((DAT.DatLen == 0) || ((DAT.DatLen == 4) && (BitConverter.ToUInt32(DAT.Image, 4) == 0)))
					yield break;
				DAT.UnpackData();
				string strHeadId;
				// The first four characters of the record identify the version head.
				DAT.UnpackData(4, out strHeadId);
				var verId = PdsVersionTable.ToVersionId(strHeadId);
				// An unrecognised head is read as initialization data. It is yielded at most once,
				// and the walk ends there.
				if (verId == BRANOTOR_PDS_VERSION_ID.PDS_VERSION_UNK) {
					// Check if the block has an initialization data
					if (!IsVersionMatched(BRANOTOR_PDS_VERSION_ID.PDS_VERSION_INIT, versionId))
						yield break;
					DAT.UnpackData();
					yield return new BRANOTOR_PDS_RETVAL(BRANOTOR_PDS_VERSION_ID.PDS_VERSION_INIT, ReadEntry(DAT));
					yield break;
				}
				long nEntPos = -1;
				// This is the position of the next entry; -1 means the record carries no link.
				DAT.UnpackData(out nEntPos);
				if (IsVersionMatched(verId, versionId)) {
					switch (verId) {
					case BRANOTOR_PDS_VERSION_ID.PDS_VERSION_SMPLSEL:
						yield return new BRANOTOR_PDS_RETVAL(verId, ReadEntry(null));
						break;
					case BRANOTOR_PDS_VERSION_ID.PDS_VERSION_SPOTDTCT1:
						yield return new BRANOTOR_PDS_RETVAL(verId, ReadSpotDetection());
						break;
					default:
						// A head that is recognised but has no reader here throws during
						// enumeration.
						throw new NotSupportedException();
					}
				}
				// The reader jumps to the next entry even when this one was filtered out, so
				// skipped entries are never parsed.
				if (nEntPos != -1) {
					facc.Seek(nEntPos, SeekOrigin.Begin);
					facc.ResetRead();
				} else {
					throw new Exception("This feature is not supported in this version");
				}
			} 
		}
	}

	#region RAW File Type Definition
	/// <summary>
	///  <para>Core of Zenronex-API for .Net. This enumeration clarifies kinds of file
	///  formats (except BRANOTOR formats) which Zenronex can convert to BRANOTOR.</para>
	/// </summary>
	public enum RawFileType {
		/// <summary>
		///  Undefined. When it is used as a paramater of a function which returns RawFileType,
		///  it may means that it cannot be determined by an exceptional situation.
		/// </summary>
		Undef = 0,
		/// <summary>
		///  MZXML file format which are defined by ISB, http://sashimi.sourceforge.net/software_mzXML.html
		/// </summary>
		MzXml = 1,
		/// <summary>
		///  <para>MZML file format which are defined by PSI, http://psidev.info/index.php?q=node/257</para>
		/// </summary>
		MzML = 2,
		/// <summary>
		///  <para>MZData file format which are defined by PSI, http://psidev.info/index.php?q=node/257 (previous version of mzML)</para>
		/// </summary>
		MzData = 3,
		/// <summary>
		///  <para>NetCDF file format</para>
		/// </summary>
		netCDF = 4,

		// *** Vender specific raw file formats ***
		/// <summary>
		///  RAW file format which is defined by Thermo Finnigan Corp.
		/// </summary>
		ThermoRaw = 11,
		/// <summary>
		///  RAW file format which is defined by Waters Corp (former Micromass limited)
		/// </summary>
		WatersRaw = 12,
		/// <summary>
		///  WIFF file format which is defined by Applied Biosystems
		/// </summary>
		AbWiff = 13,
		/// <summary>
		///  Directory type RAW file format which is defined by Agilent.
		/// </summary>
		AgilentD = 14,
		/// <summary>
		///  Directory type RAW file format which is used for LCMS series by Shimadzu
		/// </summary>
		ShimadzuLCD = 15,
		/// <summary>
		///  Directory type RAW file format which is used for MALDI-TOF series by Shimadzu
		/// </summary>
		ShimadzuMALDI = 16,
		/// <summary>
		///  Directory type RAW file format which is used for LCMS series by Shimadzu,
		///  without MS data file extension (.qgd)
		/// </summary>
		ShimadzuLCMS = 17,
		/// <summary>
		///  Directory type RAW file format which is used for GC-MS series by Shimadzu,
		///  without MS data file extension (.qgd)
		/// </summary>
		ShimadzuGCMS = 18,
		/// <summary>
		///  Directory type RAW file format which is defined by Bruker Daltonics.
		/// </summary>
		BrukerD = 19,
		/// <summary>
		///  SLSNC file format which is defined by Lionex/Innovation
		/// </summary>
		SlsNc = 20,
		/// <summary>
		///  JOL7RW file format which is defined by JEOL
		/// </summary>
		Jol7rw = 21,
		/// <summary>
		///  RAW file format which is defined by Shimadzu (known as IoModule Reader)
		/// </summary>
		ShimadzuIoModule = 22,
		/// <summary>
		///  Directory type RAW file format which is defined by AB-Sciex.
		/// </summary>
		SciexWiff2 = 23,
		/// <summary>
		///  Directory type RAW file format which is defined by Agilent. It is structurally quite different from AgilentD (.D).
		/// </summary>
		ChemStation = 24,
		/// <summary>
		///  Special RAW data file format which Zenronex can convert RAW to BRANOTOR in server (designated
		///  processing engine).
		/// </summary>
		TestConversionServer = 88,
		/// <summary>
		///  It may be used for a function's parement of peak list which doesn't concern the input RAW file format
		///  at all.
		/// </summary>
		Any = 90,
		/// <summary>
		///  This value will be returned when a RAW file format which is not supported to open and read is given.
		/// </summary>
		Unsupported = 98,
		/// <summary>
		///  This value will be returned when the input RAW file format is not available to determine without
		///  opening (reading) although a reader of it has been implemented. When un-implemented file format
		///  is given, Unsupported will be returned.
		/// </summary>
		Unknown = 99,
	}
	#endregion

	#region ShimadzuIoModule adapter support
	namespace ShimadzuIoModule {
		/// <summary>
		///  This enumeration clarifies an order of Chromatograms which is prepared by Zenronex.
		/// </summary>
		public enum QgdChromatogramsOrderOptions {
			Undef = -1,
			/// <summary>
			///  <para>Chromotogragms are prepared ordered by name of compounds.</para>
			/// </summary>
			ByCompoundName = 0,
			/// <summary>
			///  <para>Chromotogragms are prepared in the order as in the Lab file of the measurement.</para>
			/// </summary>
			AsIs = 1,
			/// <summary>
			///  <para>Chromotogragms are prepared ordered by D1ID and D2ID.</para>
			/// </summary>
			ByIdNos = 2
		}
	}
	#endregion

}
