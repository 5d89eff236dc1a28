/*
 * Groups one Instrument header with the ScanRecord list read for it.
 */
using System.Collections.Generic;
using Telrarel.ALROLIA.Common;
using Telrarel.ALROLIA.PWizXML;


#pragma warning disable CS1591
internal sealed class RawDataContainer : Placeholder
{
	private Instrument _header;
	/// <summary>
	/// The list is readonly and created empty, so Items() never returns null and records are added
	/// to it in place; only Header can be replaced.
	/// </summary>
	private readonly IList<ScanRecord> _items = new List<ScanRecord>();

	public RawDataContainer()
    {
    }
    
    /// <summary>
    /// Gets collection of records.
    /// </summary>
    internal IList<ScanRecord> Items()
    {
        return _items;
    }

    internal Instrument Header()
    {
        return _header;
    }

    internal void Header(Instrument value)
    {
        _header = value;
    }
}
#pragma warning restore CS1591
