/// <summary>
/// The hidden-string lookups of this part, under the two names its files call; all are read
/// through the program's decoder, StringLookup.
/// </summary>
internal static class ResourceStrings
{
    internal static string GetString(int id) => StringLookup.GetString(id);
    internal static string Get(int id) => StringLookup.GetString(id);
}
