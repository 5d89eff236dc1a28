/*
 * Contract for a list of named entries that can be read, added to and cleared.
 */
using System.Collections.Generic;

internal interface AttributeWriter
{
    List<INamedEntry> GetEntries();
    void AddEntry(INamedEntry entry);
    void ClearEntries();
}
