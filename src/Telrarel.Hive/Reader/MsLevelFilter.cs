/*
 * Byte codes for selecting data by MS level. The Obsolete attributes warn against using the strict
 * single-level values and the mixed-mode values as filter conditions, though the strict ones may
 * still describe actual data.
 */
using System;


namespace Telrarel.Hive.Reader;

enum MsLevelFilter : byte
{
	/// <summary>
	/// Zero, through Byte.MinValue, means no level is selected.
	/// </summary>
	NoSelection  = Byte.MinValue,
	[Obsolete("Should not use this for filter condition for this condition is too strict. (Okay to use for actual data)")]
	MS1Only      =  1,
	[Obsolete("Should not use this for filter condition for this condition is too strict. (Okay to use for actual data)")]
	MS2Only      =  2,

	/// <summary>
	/// Apart from NoSelection, these two are the only values without an Obsolete warning.
	/// </summary>
	MS1Preferable = 11,
	MS2Preferable = 12,

	[Obsolete("Should not use this for filter condition for currently this is not yet supported")]
	SWATH     = 30,
	[Obsolete("Should not use this for filter condition for currently this is not yet supported")]
	MSE       = 31,
	[Obsolete("Should not use this for filter condition for currently this is not yet supported")]
	OtherMixed  = 32,
}
