/*
 * Exposes one read-only text, which RawDataAccessException appends below the message code.
 */
namespace Telrarel.ALROLIA.Common
{
	public interface IMessageSourceTemplate
	{
		string Message
		{
			get;
		}
	}
}
