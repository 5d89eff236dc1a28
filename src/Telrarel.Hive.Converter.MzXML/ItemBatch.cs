/*
 * Groups SpectrumInfo entries under one owning Instrument. The list is created once, and callers
 * change it in place through GetItems.
 */
using System.Collections.Generic;

internal sealed class ItemBatch : ItemBase
{
    private Instrument owner;
    private readonly IList<SpectrumInfo> items = new List<SpectrumInfo>();

    internal IList<SpectrumInfo> GetItems() => this.items;

    internal Instrument GetOwner() => this.owner;
    internal void SetOwner(Instrument value) => this.owner = value;
}
