/// <summary>
/// The lookup name this plug-in calls besides GetString, handed on to it. No string resource
/// is shipped, so a lookup fails at run time.
/// </summary>
internal static partial class StringLookup
{
    internal static string Get(int id) => GetString(id);
}
