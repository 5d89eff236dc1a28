/// <summary>
/// The lookup name SampleExporter calls, handed on to the decoder's GetString (004). No string resource
/// is shipped, so a lookup fails at run time.
/// </summary>
internal static partial class StringLookup
{
    internal static string jr(int id) => GetString(id);
}
