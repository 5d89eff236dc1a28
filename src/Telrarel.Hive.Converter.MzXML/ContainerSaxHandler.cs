using System;
using Telrarel.ALROLIA.Common;
using Telrarel.ALROLIA.PWizXML;

/// <summary>
/// Handler that adds a scan context to a list for each recognised child element.
/// </summary>
internal sealed class ContainerSaxHandler : SaxHandler
{
	/// <summary>
	/// List that receives the created entries.
	/// </summary>
	readonly ItemList list;

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="data">List that receives the created entries</param>
	internal ContainerSaxHandler(ItemList data) => list = data;

	/// <summary>
	/// Creates one CvScanContext per recognised child element, each with the spectrum kind as its
	/// owner, and adds it to the list.
	/// </summary>
	public override bool ShouldCallDelegateStartElementAgain => true;

	public override bool ShouldCallEndElementOnEmpty => true;

	/// <summary>
	/// Invoked when the start tag is found.<br/>
	/// Return a <c>SaxStatus</c> value indicating the next processing.
	/// </summary>
	/// <param name="name">Element name</param>
	/// <param name="attributes">A list of attributes for the element</param>
	/// <returns>
	/// <c>SaxStatus</c> that determines subsequent processing.
	/// </returns>
	/// <exception cref="RawDataAccessException"></exception>
	public override ISaxStatus startElement(string name, ISaxAttributes attributes)
	{
		if (list is null)
			throw new RawDataAccessException(MessageStore.ALROLIA520010, (Exception)null, (string)null, new NullReferenceException(EncodedStrings.Resolve(-29543466)), EncodedStrings.Resolve(-29556115), EncodedStrings.Resolve(-29544332), 201);

		CvScanContext spc = null;

		// This element is the container itself; it produces no entry, and its end tag finishes
		// this handler.
		if (name == EncodedStrings.Resolve(-29543538))
			return SaxStatus.OK;

		if (name == EncodedStrings.Resolve(-29543647))
		{
			spc = new CvScanContext();
			spc.SetOwner(Spectrum.PeakList);
		}
		else if (name == EncodedStrings.Resolve(-29543636))
		{
			spc = new CvScanContext();
			spc.SetOwner(Spectrum.RawData);
		}
		else if (name == EncodedStrings.Resolve(-29543619))
		{
			spc = new CvScanContext();
			spc.SetOwner(Spectrum.PWizSource);
		}
		else if (name != EncodedStrings.Resolve(-29543518))
		{
			throw new RawDataAccessException(MessageStore.ALROLIA520011, (Exception)null, EncodedStrings.Resolve(-29543500) + name, (Exception)null, EncodedStrings.Resolve(-29556115), EncodedStrings.Resolve(-29544332), 219);
		}

		// A recognised element with no spectrum kind produces no entry.
		if (spc is null)
			return SaxStatus.OK;

		// Entries are added in document order, before their values are read by the child handler.
		list.Add(spc);

		return new SaxStatus(new IntegerValueHandler(spc));
	}

	/// <summary>
	/// Invoked when the end tag is found.<br/>
	/// Return a <c>SaxStatus</c> value indicating the next processing.
	/// </summary>
	/// <param name="name">Element name</param>
	/// <param name="attributes">A list of attributes for the element</param>
	/// <returns>
	/// <c>SaxStatus</c> that determines subsequent processing.
	/// </returns>
	public override ISaxStatus endElement(string name, ISaxAttributes attributes)
		=> (name == EncodedStrings.Resolve(-29543538))
		? SaxStatus.Done
		: SaxStatus.OK;
}
