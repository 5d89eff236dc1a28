/*
 * Holds a scan's unprocessed spectra together with the function they belong to. Add turns each raw
 * data record into a plain BRANOTOR_Spectrum and passes it to the base class's spectrum overload.
 * The two copy constructors deep-copy the spectra; one keeps the derived data and one resets it.
 */
#region Using directives

using System.Collections.Generic;

#endregion


namespace Telrarel.BRANOTOR
{
	public class BRANOTOR_ScanRaw : BRANOTOR_Scan
	{
		internal BRANOTOR_Function function;


		#region Constructors
protected internal BRANOTOR_ScanRaw(BRANOTOR_Function fnc,bool summaryOnly)
	{
		function = fnc;

		SummaryOnly = summaryOnly;
		// In summary-only mode no spectrum list is kept, so Scan stays null.
		Scan        = summaryOnly ? null : new System.Collections.Generic.List<BRANOTOR_Spectrum>();
		Summary     = new BRANOTOR_DATA_RANGE();
		BasePeak    = new BRANOTOR_MassChro ( BRANOTOR_MASSCHRO_TYPE.CHROMATOGRAM );
		TotalIon    = new BRANOTOR_MassChro ( BRANOTOR_MASSCHRO_TYPE.CHROMATOGRAM );
	}




		public BRANOTOR_ScanRaw ( BRANOTOR_ScanRaw src )
		{
			// function is taken from src, not copied, so both objects refer to the same function.
			function = src.function;

			// A null list in src stays null here, and the ?? below makes the loop iterate an empty
			// list instead of throwing.
			Scan = src.Scan == null ? null : new List<BRANOTOR_Spectrum>();

			foreach ( BRANOTOR_Spectrum sp in src.Scan ?? new List<BRANOTOR_Spectrum>() ) {
				Scan.Add ( new BRANOTOR_Spectrum(sp) );
			}

			SummaryOnly = src.SummaryOnly;
			Summary     = new BRANOTOR_DATA_RANGE(src.Summary);
			BasePeak    = new BRANOTOR_MassChro(src.BasePeak);
			TotalIon    = new BRANOTOR_MassChro(src.TotalIon);
			spectrogram = new BRANOTOR_Spectrogram(src.spectrogram);
		}

		public BRANOTOR_ScanRaw ( BRANOTOR_ScanRaw src,  bool dummy )
		{
			function = src.function;

			Scan = src.Scan == null ? null : new List<BRANOTOR_Spectrum>();

			foreach ( BRANOTOR_Spectrum sp in src.Scan ?? new List<BRANOTOR_Spectrum>() ) {
				Scan.Add ( new BRANOTOR_Spectrum(sp) );
			}

			SummaryOnly = src.SummaryOnly;
			// Derived data is reset to empty; only the spectra, function and SummaryOnly carry over.
			Summary     = new BRANOTOR_DATA_RANGE();
			BasePeak    = new BRANOTOR_MassChro(
						  BRANOTOR_MASSCHRO_TYPE.CHROMATOGRAM );
			TotalIon    = new BRANOTOR_MassChro(
						  BRANOTOR_MASSCHRO_TYPE.CHROMATOGRAM );
			spectrogram = new BRANOTOR_Spectrogram(0.01);
		}

		/// <summary>
		/// A bare null would match both two-argument constructors, so the cast selects the function
		/// overload.
		/// </summary>
		public BRANOTOR_ScanRaw () : this((BRANOTOR_Function)null,false) { }
		#endregion

protected internal override  void Add(VL_Data vd)
{
	BRANOTOR_Spectrum spec = new BRANOTOR_Spectrum(vd);
	Add ( spec );

}
}
}
