/*
 * Wraps a private list of ho items behind a count, a read-only indexer and Concat, which returns a
 * new List holding this list's items followed by the other's and leaves both sources unchanged.
 */
using System.Collections.Generic;
using System.Linq;

internal sealed class ItemList
{
    private List<ho> items = new List<ho>();
    public ItemList()
    {
    }

    private List<ho> GetItems()
    {
        return this.items;
    }

    internal int GetCount()
    {
        return this.GetItems().Count;
    }

    internal ho this[int index]
    {
        get
        {
            return this.GetItems()[index];
        }
    }

    internal List<ho> Concat(ItemList other)
    {
        return this.GetItems().Concat(other.GetItems()).ToList();
    }

    public override string ToString()
    {
        return string.Format(StringLookup.GetString(-1660145116), this.GetCount());
    }
}
