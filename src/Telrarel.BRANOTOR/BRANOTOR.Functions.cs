using System;
using System.Collections.Generic;


using Telrarel.BRANOTOR;
using Telrarel;

namespace Telrarel.BRANOTOR {
	/// <summary>
	///  Single Function in an instance of BRANOTOR
	/// </summary>
	public partial class BRANOTOR_FunctionElem: BRANOTOR_Function {
		/// <summary>
		///  Get an enumerator for all spectra in the result data spectra of the measurement
		/// </summary>
		public IEnumerable<BRANOTOR_Spectrum> Spectra {
			// Spectra are read through the measurement-wide RDS reader, so its position is shared
			// with other readers of that block.
			get {
				this.rMes.branotor.RDS.GetAllALROLIASpectra(this.FuncNo);
				foreach (var spec in this.rMes.branotor.RDS.GetAllALROLIASpectra()) {
					yield return spec;
				}
			}
		}
	}

	/// <summary>
	///  Set of Functions in an instance of BRANOTOR
	/// </summary>
	public partial class BRANOTOR_FunctionSet: BRANOTOR_Function {
		/// <summary>
		///  Get an enumerator for all function entries of a certain function type
		/// </summary>
		/// <returns>Enumerator for all function entries</returns>
		public IEnumerable<BRANOTOR_FunctionElem> GetFunctionElems(BRANOTOR_FUNC_TYPE elemFuncType) {
			// Only entries whose FuncType equals elemFuncType are yielded.
			for (int i = 0; i < this.m_qFuncEnts.Count; i++) {
				if (this.m_qFuncEnts[i].FuncType != elemFuncType)
					continue;
				// functionNo follows the caller's iteration. It is reset to -1 only when
				// enumeration runs to the end; breaking early leaves the last index set.
				this.functionNo = i;
				yield return this.m_qFuncEnts[i];
			}
			// Finish
			this.functionNo = -1;
		}

		/// <summary>
		///  A statndard Function enumerator which iterates all the FUNCTIONs in the instance
		///  regardless of the whether it is UNDEF or not.
		/// </summary>
		public IEnumerable<BRANOTOR_Function> Functions {
			get {
				for (int i = 0; i < this.m_qFuncEnts.Count; i++) {
					// Every entry is yielded, UNDEF ones included. functionNo is reset only after
					// a full pass.
					this.functionNo = i;
					yield return this.m_qFuncEnts[i];
				}
				// Finish
				this.functionNo = -1;
			}
		}
	}
}
