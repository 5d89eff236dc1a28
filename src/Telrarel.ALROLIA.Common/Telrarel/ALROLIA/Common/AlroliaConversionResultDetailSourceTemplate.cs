/*
 * Carries a result type, a category tag and a category text for AlroliaConversionResultDetail,
 * which picks the message text by tag. Its Message getter throws, so it serves only as a typed
 * carrier of these three values.
 */
namespace Telrarel.ALROLIA.Common
{
	public class AlroliaConversionResultDetailSourceTemplate : IMessageSourceTemplate
	{
		private readonly AlroliaResultDetailCategoryTags _categoryTag;
		private readonly string _categoryStr;
		private readonly AlroliaConversionResultTypes _type;

		public AlroliaConversionResultDetailSourceTemplate(AlroliaConversionResultTypes type, AlroliaResultDetailCategoryTags categoryTag, string catStr)
		{
			this._type = type;
			this._categoryTag = categoryTag;
			this._categoryStr = catStr;
		}

		/// <summary>
		/// Always throws NotSupportedException; readers use CategoryTag, CategoryStr and ResType
		/// instead, as AlroliaConversionResultDetail does.
		/// </summary>
		public string Message
		{
			get
			{
				throw new System.NotSupportedException();
			}
		}

		public AlroliaResultDetailCategoryTags CategoryTag => _categoryTag;

		public string CategoryStr => this._categoryStr;

		public AlroliaConversionResultTypes ResType => this._type;
	}
}
