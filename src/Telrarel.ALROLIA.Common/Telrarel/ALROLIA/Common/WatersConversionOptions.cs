/*
 * Adds one Waters-specific switch, off by default, to the shared conversion options, with no
 * validation.
 */
namespace Telrarel.ALROLIA.Common
{
	public class WatersConversionOptions : RawDataConversionOptionsAbs
	{
		private bool _keepLastMsFuncStepInMSe;

		public WatersConversionOptions()
		{
		}

		public bool KeepLastMsFunctionInMSE
		{
			get
			{
				return this._keepLastMsFuncStepInMSe;
			}

			set
			{
				this._keepLastMsFuncStepInMSe = value;
			}
		}
	}
}
