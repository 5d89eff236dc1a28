/*
 * Concrete options with only the base class's defaults, adding nothing.
 */
namespace Telrarel.ALROLIA.Common
{
	public class RawDataDefaultConversionOptions : RawDataConversionOptionsAbs
	{
		public RawDataDefaultConversionOptions() { }
	}
}
