using System;
using Telrarel.ALROLIA.AbfV1Converter;
using Telrarel.ALROLIA.Common;
using Telrarel.ALROLIA.Common.BasicMath;

namespace Telrarel.Hive.Converter.Internal
{
	/// <summary>
	/// Utilities class to get a converter of AbfV1.
	/// </summary>
	public static class AbfV1ConverterUtils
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
			var ret = new AbfV1Converter
			{
				ConversionOptions = options.GetRawDataDefaultConversionOptions()
			};
			return ret;
		}
	}
}
