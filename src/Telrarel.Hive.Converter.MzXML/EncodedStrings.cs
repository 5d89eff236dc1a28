/// <summary>
/// The string table this part reads its element names, keys and messages from: the program holds
/// the decoder as StringLookup (src/Telrarel.Hive.Converter.Host/StringLookup.cs), so Resolve hands on to it.
/// </summary>
internal static class EncodedStrings
{
    internal static string Resolve(int id) => StringLookup.GetString(id);
}
