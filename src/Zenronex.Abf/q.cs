/// <summary>
/// The hidden-string lookup that VdxWriter.cs calls, handed on to the program's decoder.
/// </summary>
internal static class q
{
    internal static string ii(int id) => StringLookup.GetString(id);
}
