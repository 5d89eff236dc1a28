/*
 * Pairs a common message code with a fixed text as an IMessageSourceTemplate. The constructor is
 * internal, so only code in this assembly can create one.
 */
namespace Telrarel.ALROLIA.Common
{
	public class AlroliaCommonExceptionMessageSource : IMessageSourceTemplate
	{
		private readonly AlroliaCommonMessageCodes _code;
		private readonly string _message;

		internal AlroliaCommonExceptionMessageSource(AlroliaCommonMessageCodes messageCode, string message)
		{
			this._code = messageCode;
			this._message = message;
		}

		public AlroliaCommonMessageCodes Code
		{
			get
			{
				return this._code;
			}
		}

		public string Message
		{
			get
			{
				return this._message;
			}
		}
	}
}
