/*
 * Binds an AlroliaMessageCode to an optional IMessageSourceTemplate. RawDataAccessException checks
 * the template for null, and AlroliaConversionResultDetail checks its type, before using it.
 */
namespace Telrarel.ALROLIA.Common
{
    public class AlroliaMessageSourceEntity
	{
		private readonly AlroliaMessageCode _code;
		private readonly IMessageSourceTemplate _messageSource;

		public AlroliaMessageSourceEntity(AlroliaMessageCode code, IMessageSourceTemplate messageSource = null)
		{
			this._code = code;
			this._messageSource = messageSource;
		}

        public AlroliaMessageCode Code
        {
            get
            {
                return this._code;
            }
        }

        public IMessageSourceTemplate MessageSource
        {
            get
            {
                return this._messageSource;
            }
        }
    }
}
