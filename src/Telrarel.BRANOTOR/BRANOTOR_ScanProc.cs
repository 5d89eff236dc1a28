#region Using directives

using System;
using System.Collections.Generic;


#endregion


namespace Telrarel.BRANOTOR
{
	/// <summary>
	/// The processed scan data from a Vardata file.
	/// </summary>
	public class BRANOTOR_ScanProc : BRANOTOR_Scan
	{
		#region Constructors

		/// <summary>
		/// Creates a ScanProc object.
		/// </summary>
		/// <param name="summaryOnly">
		/// Flag to create summary only (true) or full object (false).
		/// </param>
		protected internal BRANOTOR_ScanProc ( bool summaryOnly )
		{
			SummaryOnly  = summaryOnly;
			// In summary-only mode there is no spectrum list, so Scan stays null; callers must
			// check SummaryOnly before iterating it.
			Scan         = summaryOnly ? null : new List<BRANOTOR_Spectrum>();
			Summary      = new BRANOTOR_DATA_RANGE();
			BasePeak     = new BRANOTOR_MassChro ( BRANOTOR_MASSCHRO_TYPE.CHROMATOGRAM );
			TotalIon     = new BRANOTOR_MassChro ( BRANOTOR_MASSCHRO_TYPE.CHROMATOGRAM );
		}

		/// <summary>
		/// Creates a ScanProc object.
		/// </summary>
		protected internal BRANOTOR_ScanProc ( ) : this ( false ) { }

		/// <summary>
		/// Creates a ScanProc object derived from
		/// a Spectrum or Scan (depending upon the summaryOnly flag)
		/// object and a PeakType.
		/// </summary>
		/// <param name="src">
		/// The object from which to derive the ScanProc object.
		/// </param>
		/// <param name="type">
		/// The PeakType to attach to the object.
		/// </param>
		/// <param name="isNoID">
		/// True if there are absolutely no MSn IDs.  False
		/// indicates there are some MSn IDs.  Several different
		/// noise filters can be run on the data, depending
		/// upon the certainty desired.
		/// </param>
		protected internal BRANOTOR_ScanProc
			( BRANOTOR_Scan src, BRANOTOR_PEAK_TYPE type, bool isNoID ) : this ( )
		{
			if ( SummaryOnly )
				throw new Exception ( StringLookup.GetString(-859939076) );

			// src must hold a spectrum list, because a summary-only source has a null Scan and
			// this loop throws. Spectra with no peaks are dropped, so the result can hold fewer
			// spectra than src.
			foreach ( BRANOTOR_Spectrum spec in src.Scan ) {
				if ( spec.NumPeaks == 0 ) continue;
				BRANOTOR_Spectrum proc = new BRANOTOR_SpectrumProc ( spec, type, isNoID );
				Add ( proc );
			}
		}

		/// <summary>
		/// Creates a ScanProc object derived from
		/// a Spectrum or Scan (depending upon the summaryOnly flag)
		/// object and a PeakType.
		/// </summary>
		/// <param name="src">
		/// The object from which to derive the ScanProc object.
		/// </param>
		/// <param name="type">
		/// The PeakType to attach to the object.
		/// </param>
		protected internal BRANOTOR_ScanProc
			( BRANOTOR_Scan src, BRANOTOR_PEAK_TYPE type ) : this ( src, type, false ) { }

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="src">
		/// The ScanProc object to be copied.
		/// </param>
		public BRANOTOR_ScanProc ( BRANOTOR_ScanProc src )
		{
			Scan = new List<BRANOTOR_Spectrum>();

			// This is a deep copy: each spectrum is copied, and the summary, chromatograms and
			// spectrogram are copied from src rather than recomputed. src must not be
			// summary-only.
			foreach ( BRANOTOR_Spectrum sp in src.Scan ) {
				Scan.Add ( new BRANOTOR_Spectrum(sp) );
			}

			SummaryOnly = src.SummaryOnly;
			Summary     = new BRANOTOR_DATA_RANGE(src.Summary);
			BasePeak    = new BRANOTOR_MassChro(src.BasePeak);
			TotalIon    = new BRANOTOR_MassChro(src.TotalIon);
			spectrogram = new BRANOTOR_Spectrogram(src.spectrogram);
		}

		/// <summary>
		/// Copy constructor.  Doesn't copy derived data.
		/// </summary>
		/// <param name="src">
		/// The ScanProc object to be copied.
		/// </param>
		/// <param name="dummy">
		/// A dummy parameter to get a different method signature.
		/// </param>
		public BRANOTOR_ScanProc ( BRANOTOR_ScanProc src, bool dummy )
		{
			Scan = new List<BRANOTOR_Spectrum>();

			foreach ( BRANOTOR_Spectrum sp in src.Scan ) {
				Scan.Add ( new BRANOTOR_Spectrum(sp) );
			}

			SummaryOnly = src.SummaryOnly;
			// Derived data starts empty here; only the spectra and the SummaryOnly flag carry over
			// from src.
			Summary		= new BRANOTOR_DATA_RANGE();
			BasePeak	= new BRANOTOR_MassChro(
						BRANOTOR_MASSCHRO_TYPE.CHROMATOGRAM );
			TotalIon	= new BRANOTOR_MassChro(
						BRANOTOR_MASSCHRO_TYPE.CHROMATOGRAM );
			spectrogram = new BRANOTOR_Spectrogram(0.01);
		}

		#endregion

		protected internal override void Add ( VL_Data vd )
		{
			// Incoming data is always stored as a processed spectrum.
			BRANOTOR_Spectrum spec = new BRANOTOR_SpectrumProc(vd);
			Add ( spec );
		}
	}
}
