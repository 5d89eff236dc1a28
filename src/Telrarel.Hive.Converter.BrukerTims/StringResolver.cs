/// <summary>
/// The hidden-string lookup of this plug-in, handed on to the decoder the program holds
/// (004's StringLookup). No string resource is shipped, so a lookup fails at run time.
/// </summary>
internal static class StringResolver
{
    internal static string GetString(int id) => StringLookup.GetString(id);
}
