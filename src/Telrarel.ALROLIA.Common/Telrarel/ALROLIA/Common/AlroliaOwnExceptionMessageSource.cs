/*
 * Supplies a caller-given text as the template message, storing null unchanged.
 */
namespace Telrarel.ALROLIA.Common
{
	public class AlroliaOwnExceptionMessageSource : IMessageSourceTemplate
	{
		private readonly string _message;

		public AlroliaOwnExceptionMessageSource(string message)
		{
			this._message = message;
		}

		public string Message
		{
			get { return this._message; }
		}
	}
}
