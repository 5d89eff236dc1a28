/*
 * Byte-sized acquisition mode code, with NA as zero, then DDA and DIA.
 */
namespace Telrarel.Hive.Reader;

internal enum AcquisitionMode : byte
{
	NA = 0,
	DDA = 1,
	DIA = 2
}
