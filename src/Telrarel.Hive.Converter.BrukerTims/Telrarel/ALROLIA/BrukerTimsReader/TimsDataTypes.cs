/*
 * Lists the data types TDF and TSF, with None as the zero value.
 */
namespace Telrarel.ALROLIA.BrukerTimsReader;

public enum TimsDataTypes
{
	None = 0,
	TDF = 1,
	TSF = 2
}
