/*
 * Wraps a list of gb items and exposes a count, an indexer and Merge. Merge returns a new list
 * with this collection's items first and the other's after, leaving both unchanged. ToString
 * formats the item count into a looked-up format string.
 */
using System.Collections.Generic;
using System.Linq;

internal sealed class GroupCollection
{
private List<gb> groups = new List<gb>();public GroupCollection()
{
}
private List<gb> GetGroups()
{
return groups;

}
private void SetGroups(List<gb> value)
{
groups = value;
}
internal int GetGroupCount()
{
return GetGroups().Count;

}
internal gb this[int index]
{
get
{

// An index outside 0 to count - 1 throws the list's ArgumentOutOfRangeException.
return GetGroups()[index];
}
}
internal List<gb> Merge(GroupCollection other)
{
return GetGroups().Concat(other.GetGroups()).ToList();

}
public override string ToString()
{
string format;
format = StringLookup.GetString(-72661686);

object count;
count = GetGroupCount();
object[] args;
args = new object[1];
args[0] = count;
return string.Format(null, format, args);
}
}
