using System;
using Telrarel.ALROLIA.Common;
using Telrarel.ALROLIA.Common.BasicMath;
using Telrarel.ALROLIA.AbfV2Converter;

namespace Telrarel.Hive.Converter.Internal
{
	/// <summary>
	/// Utilities class to get a converter of AbfV2.
	/// </summary>
	public static class AbfV2ConverterUtils
	{
		/// <summary>
		/// Returns an instance of <see cref="IRawDataConverter"/> initialized with default option.
		/// </summary>
		/// <param name="options"></param>
		/// <returns></returns>
		public static IRawDataConverter GetConverter(HiveConverterOptions options)
		{
			// This converter gets only the default options. No manufacturer-specific options are
			// passed.
			var ret = new AbfV2Converter
			{
				ConversionOptions = options.GetRawDataDefaultConversionOptions()
			};
			return ret;
		}
	}
}
