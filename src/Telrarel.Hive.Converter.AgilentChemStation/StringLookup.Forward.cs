/// <summary>
/// The lookup names this plug-in calls, handed on to the decoder's GetString. No string resource
/// is shipped, so a lookup fails at run time.
/// </summary>
internal static partial class StringLookup
{
    internal static string nu(int id) => GetString(id);

    internal static string Get(int id) => GetString(id);
}
