/*
 * Routes each child element of a parameter container to its place in the container. One recognised
 * name adds a new CvParam and hands its parsing to a CvSaxHandler. A second adds an empty CvParam2
 * unit that a SettingsSaxHandler fills. A third adds an unescaped attribute text as a
 * TextParameter. Any other name raises RawDataAccessException, and endElement returns Done for the
 * same three names.
 */
using System;
using Telrarel.ALROLIA.Common;
using Telrarel.ALROLIA.PWizXML;

/// <summary>
/// Handler that fills a parameter container from its child elements.
/// </summary>
internal class ElementSaxHandler : SaxHandler
{
	/// <summary>
	/// Container that receives the values.
	/// </summary>
	protected CvParamContainer container;

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="data">Container that receives the values</param>
	internal ElementSaxHandler(CvParamContainer data) => container = data;

	public override bool ShouldCallDelegateStartElementAgain => true;

	public override bool ShouldCallEndElementOnEmpty => true;

	public override ISaxStatus startElement(string name, ISaxAttributes attributes)
	{
		if (container == null)
			throw new RawDataAccessException(MessageStore.ALROLIA520007, (Exception)null, (string)null, new NullReferenceException(EncodedStrings.Resolve(-29543423)), EncodedStrings.Resolve(-29556115), EncodedStrings.Resolve(-29544332), 101);

		// If attributes is not an AttributeList, the cast gives null, so the text branch below
		// adds nothing.
		var attribute = attributes as AttributeList;

		if (name == EncodedStrings.Resolve(-29544235))
		{
			var cvParam = new CvParam(PWizCV.CVID.CVID_Unknown);
			container.GetParams().Add(cvParam);
			return new SaxStatus(new CvSaxHandler(cvParam));
		}
		else if (name == EncodedStrings.Resolve(-29543365))
		{
			var up = new CvParam2(string.Empty, string.Empty, PWizCV.CVID.CVID_Unknown);
			container.GetUnits().Add(up);
			return new SaxStatus(new SettingsSaxHandler(up));
		}
		else if (name == EncodedStrings.Resolve(-29543221))
		{
			// A missing attribute or a null value is skipped here without an error. An empty
			// unescaped text is also dropped, so the children only gain non-empty text entries.
			var raw = attribute?.GetAttribute(EncodedStrings.Resolve(-29543190))?.Value;
			var text = raw == null ? null : StringUnescaper.Unescape(raw);
			if (!string.IsNullOrEmpty(text))
				container.GetChildren().Add(new TextParameter(text));
			return SaxStatus.OK;
		}
		else
			throw new RawDataAccessException(MessageStore.ALROLIA520008, (Exception)null, EncodedStrings.Resolve(-29543180) + name, (Exception)null, EncodedStrings.Resolve(-29556115), EncodedStrings.Resolve(-29544332), 117);
	}

	/// <summary>
	/// Done is returned only for the three names that startElement accepts; any other end tag gives
	/// OK.
	/// </summary>
	public override ISaxStatus endElement(string name, ISaxAttributes attributes)
		=> (name == EncodedStrings.Resolve(-29544235)) || (name == EncodedStrings.Resolve(-29543365)) || (name == EncodedStrings.Resolve(-29543221))
			? SaxStatus.Done
			: SaxStatus.OK;
}
