namespace Telrarel.BRANOTOR {
    using System.Collections.Generic;
    using System.Collections;

    using Zenronex.Files;


// ========================================================================================= //
	/// <summary>
	///  <para>A structure (an element of linked list) of BRANOTOR Spectrogram dataset.
	///  Structure: sMSData</para>
	///  <para>A internal class for Zenronex.BRANOTORGenericSpectrogram. You may not use
	///  this class in the feature context of BRANOTOR class. Please refer BRANOTORGenericSpectrogram or BRANOTOR.BRANOTOR_Spectrum.</para>
	/// </summary>
	public partial class BRANOTOR_Spectrogram {
		/// <summary>
		/// Enumerator to get each element.
		/// </summary>
		public IEnumerable<BRANOTOR_SpecElem> Elems {
			get {
				// This walks the linked list from _head. Links changed during enumeration affect
				// what is yielded.
				for (var ent = _head; ent != null; ent = ent.next) {
					yield return ent;
				}
				yield break;
			}
		}

	}
}
