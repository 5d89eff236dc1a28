namespace Telrarel.BRANOTOR {
    using System;
    using System.Collections.Generic;

	using System.Linq;
	using System.Dynamic;

// ========================================================================================= //
	/// <summary>
	///  Resultant spectra from a BRANOTOR function.
	///  RDS (Result (set of all) Data Spectra)
	/// </summary>
	public partial class BRANOTOR_RDS: ALROLIAMfileDataBlock {
		/// <summary>
		///  Get all the spectra following its order in the container.
		/// </summary>
		/// <returns></returns>
		public IEnumerable<BRANOTOR_Spectrum> GetAllALROLIASpectra() {
			foreach (var block in GetAllALROLIASpectra(false)) {
				yield return block;
			}
			yield break;
		}
		/// <summary>
		///  Get all the spectra following its order in the container.
		///  If bStayAtError is true, the current position is not checked
		///  against the end of the previously read block.
		/// </summary>
		/// <returns></returns>
		public IEnumerable<BRANOTOR_Spectrum> GetAllALROLIASpectra(bool bStayAtError) {
			VL_Data DAT;
			// Unless bStayAtError is true, the reader must sit exactly where the last read block
			// ended; otherwise this throws before anything is read.
			if ((!bStayAtError) && (facc.Position != _betweenALROLIADataPos))
				throw new Exception(string.Format("RDS container seems to have an error. Current pos = '{0}', last expected pos = '{1}'. {2}", facc.Position, _betweenALROLIADataPos, "It is going to stay at behind."));
			while ((DAT = facc.Read()) != null) {
				// Records where this block ends, for the position check on the next call.
				_betweenALROLIADataPos = facc.Position;
    			BRANOTOR_Spectrum spec;
                // After an error stop, the next block is first tried as a function block, which is
                // skipped if it parses.
                if (_bReadNextSpecError) {
				    _bReadNextSpecError = false;
				    try {
					    new BRANOTOR_FunctionElem(null, DAT);
				        continue;
				    } catch (Exception){
				        // Not a function block: read it as a spectrum
				    };
				}
                try {
					spec = new BRANOTOR_Spectrum(DAT);
				} catch (Exception){
					// Stop in case of error:
					// The stream pointer is now behind the header of error block
					_bReadNextSpecError = true;
					yield break;
				};
                yield return spec;
			}
			// Also set after a normal end, so the next call first tests for a function block.
			_bReadNextSpecError = true;
		}
	}
}
