/// <summary>
/// The lookup name this plug-in calls, handed on to the decoder's GetString. No string resource is
/// shipped, so a lookup fails at run time.
/// </summary>
internal static partial class StringLookup
{
    internal static string bhz(int id) => GetString(id);
}
