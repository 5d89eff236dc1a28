using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Telrarel.Hive.Converter{
	/// <summary>
	///  Compares strings in natural order ("item7.d" before "item10.d") and sorts them in descending order.
	/// </summary>
	sealed class LogicalStringComparer:System.Collections.Generic.IComparer<string> {
		/// <summary>
		/// Windows-only shell API, so this comparer needs shlwapi.dll at run time.
		/// </summary>
		[DllImport("shlwapi.dll", EntryPoint = "StrCmpLogicalW", ExactSpelling = true, CharSet = CharSet.Auto)]
		public static extern int StrCmpLogicalW(string x, string y);

		public int Compare(string x, string y) {
			// Arguments are swapped to get descending order, e.g. "item10.d" sorts before
			// "item7.d".
			return LogicalStringComparer.StrCmpLogicalW(y, x);
		}
	}
}
