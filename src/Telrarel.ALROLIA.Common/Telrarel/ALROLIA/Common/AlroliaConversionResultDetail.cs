/*
 * Collects conversion messages for one result, grouped first by result type and then by a category
 * key, and appends each message to one StringBuilder per group. SendMessage resolves the entity
 * through GetCategorizedMsg and picks either the catalog text or the caller's original text, as
 * ShowOriginalDetailMessage says. It then hands that text to AppendNewMessage with a line break.
 * The category key is the message code's text, such as 1-61-3, not the category string.
 * ResultMessageDict turns the builders into strings on each read.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Telrarel.ALROLIA.Common
{
	public class AlroliaConversionResultDetail
	{
		private bool _showOriginal;

		/// <summary>
		/// The outer key is the result type and the inner key is the code text, so repeated
		/// messages with the same code share one builder.
		/// </summary>
		protected Dictionary<AlroliaConversionResultTypes, Dictionary<string, StringBuilder>> _msgDict =
			new Dictionary<AlroliaConversionResultTypes, Dictionary<string, StringBuilder>>();

		public AlroliaConversionResultDetail()
		{
		}

		/// <summary>
		/// Returns the combined result message dictionary. 
		/// </summary>
		/// <remarks>
		/// <para>Item1: Result Type: Error, Warning, Information, and NA. Usually returns Error only after a conversion procedure.</para>
		/// <para>Item2: Category Name</para>
		/// <para>Item3: Message</para>
		/// </remarks>
		public Dictionary<AlroliaConversionResultTypes, Dictionary<string, string>> ResultMessageDict => this._msgDict
			.ToDictionary(dic => dic.Key, dic => dic.Value.ToDictionary(val => val.Key, val => val.Value?.ToString()));

		/// <summary>
		/// Gets or sets a value indicating whether to show the original message. 
		/// The original detail message may include the original error message reported by underlying vendor DLL.
		/// </summary>
		public bool ShowOriginalDetailMessage
		{
			set
			{
				this._showOriginal = value;
			}

			get
			{
				return this._showOriginal;
			}
		}

		public void SendMessage(AlroliaMessageSourceEntity msgSrcEnt, string originalDetailMessage)
		{
			var (resType, catStr, msg, code) = this.GetCategorizedMsg(msgSrcEnt);

			// With ShowOriginalDetailMessage on, the caller's text replaces the catalog text and
			// null becomes empty. When it is off, the original text is ignored.
			string msgToAppend = this.ShowOriginalDetailMessage ? (originalDetailMessage ?? string.Empty) : msg;

			this.AppendNewMessage(resType, code.ToString(), msgToAppend, true);
		}

		public void SendMessage(AlroliaMessageSourceEntity msgSrcEnt, StringBuilder originalDetailMessageBuilder)
		{
			var (resType, catStr, msg, code) = this.GetCategorizedMsg(msgSrcEnt);

			// When the switch is on, the caller's builder is passed as is and may be stored
			// directly, so later writes to it show up in ResultMessageDict.
			StringBuilder msgBulderToAppend =
				this.ShowOriginalDetailMessage ? originalDetailMessageBuilder : new StringBuilder(msg);

			this.AppendNewMessage(resType, code.ToString(), msgBulderToAppend, true);
		}

		/// <summary>
		/// Only an AlroliaConversionResultDetailSourceTemplate supplies the type and category. Its
		/// tag selects a description from ResultDetailCategoryMessages, and a tag missing there
		/// gets a generic text with the code, category and type. Any other template, or none,
		/// yields Error, category Other and a generic text with just the code.
		/// </summary>
		private (AlroliaConversionResultTypes resType, string catStr, string msg, AlroliaMessageCode code) GetCategorizedMsg(AlroliaMessageSourceEntity msgSrcEnt)
		{
			AlroliaConversionResultTypes resType;
			string catStr;
			string msg;
			var code = msgSrcEnt.Code;

			if (msgSrcEnt?.MessageSource is AlroliaConversionResultDetailSourceTemplate alroliaSrc)
			{
				resType = alroliaSrc.ResType;
				catStr = alroliaSrc.CategoryStr;

				if (ResultDetailCategoryMessages.GetDescriptionsByCategory().ContainsKey(alroliaSrc.CategoryTag))
				{
					msg = ResultDetailCategoryMessages.GetDescriptionsByCategory()[alroliaSrc.CategoryTag];
				}
				else
				{
					msg = $"Fail to convert. (Code: {code}, Category: {catStr}, ResultType: {resType}";
				}
			}
			else
			{
				resType = AlroliaConversionResultTypes.Error;
				catStr = "Other";
				msg = $"Fail to convert. (Code: {code}";
			}

			return (resType, catStr, msg, code);
		}

		private void AppendNewMessage(AlroliaConversionResultTypes resType, string category, string message,
			bool appendnewline)
		{
			

			// There are three cases. An existing type and category append to that builder; a known
			// type with a new category gets a new builder; a new type gets a new inner dictionary.
			// Two sends with code 1-61-3 and texts A and B leave A and B on separate lines, each
			// ending in a newline.
			if (this._msgDict.TryGetValue(resType, out var msgDictOfResType))
			{
				if (msgDictOfResType.TryGetValue(category, out var stb))
				{
					if (appendnewline)
					{
						stb.AppendLine(message);
					}
					else
					{
						stb.Append(message);
					}
				}
				else
				{
					StringBuilder stb_new = new StringBuilder();
					if (appendnewline)
					{
						stb_new.AppendLine(message);
					}
					else
					{
						stb_new.Append(message);
					}
					msgDictOfResType.Add(category, stb_new);
				}
			}
			else
			{
				Dictionary<string, StringBuilder> newCatDict = new Dictionary<string, StringBuilder>();
				StringBuilder newStb = new StringBuilder();
				if (appendnewline)
				{
					newStb.AppendLine(message);
				}
				else
				{
					newStb.Append(message);
				}
				newCatDict.Add(category, newStb);

				this._msgDict.Add(resType, newCatDict);
			}
		}

		/// <summary>
		/// Unlike the string overload, a new category stores the given builder itself and adds no
		/// line break. An existing category copies the builder's text instead.
		/// </summary>
		private void AppendNewMessage(AlroliaConversionResultTypes resType, string category, StringBuilder message, bool appendnewline)
		{
			if (this._msgDict.TryGetValue(resType, out var msgDictOfResType))
			{
				if (msgDictOfResType.TryGetValue(category, out var stb))
				{

					if (appendnewline)
					{
						stb.AppendLine(message.ToString());
					}
					else
					{
						stb.Append(message.ToString());
					}
				}
				else
				{
					msgDictOfResType.Add(category, message);
				}
			}
			else
			{
				Dictionary<string, StringBuilder> newCatDict = new Dictionary<string, StringBuilder>();
				newCatDict.Add(category, message);

				this._msgDict.Add(resType, newCatDict);
			}
		}

	}
}
