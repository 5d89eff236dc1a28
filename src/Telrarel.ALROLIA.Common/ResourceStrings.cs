/// <summary>
/// The hidden-string lookups of this part; they are read through the program's decoder, StringLookup.
/// </summary>
internal static class ResourceStrings
{
    internal static string GetString(int id) => StringLookup.GetString(id);
}
