/// <summary>
/// Supplies thirteen interface texts, each fetched by passing one fixed integer key to
/// StringDecoder.Lookup. Nothing is stored here, so every call goes to the decoder. The decoder
/// returns its cached string when that key was decoded and cached before. Otherwise it reads and
/// decodes the entry from its embedded resource.
/// </summary>
internal static class UiTexts {
    public static string GetResourceText01() {
        return StringDecoder.Lookup(-1765060391);
    }
    public static string GetResourceText02() {
        return StringDecoder.Lookup(-1765060466);
    }
    public static string GetResourceText03() {
        return StringDecoder.Lookup(-1765060301);
    }
    public static string GetResourceText04() {
        return StringDecoder.Lookup(-1765060127);
    }
    public static string GetResourceText05() {
        return StringDecoder.Lookup(-1765060193);
    }
    public static string GetResourceText06() {
        return StringDecoder.Lookup(-1765060019);
    }
    public static string GetResourceText07() {
        return StringDecoder.Lookup(-1765059846);
    }
    public static string GetResourceText08() {
        return StringDecoder.Lookup(-1765059945);
    }
    public static string GetResourceText09() {
        return StringDecoder.Lookup(-1765059745);
    }
    public static string GetResourceText10() {
        return StringDecoder.Lookup(-1765059834);
    }
    public static string GetResourceText11() {
        return StringDecoder.Lookup(-1765059635);
    }
    public static string GetResourceText12() {
        return StringDecoder.Lookup(-1765057410);
    }
    public static string GetResourceText13() {
        return StringDecoder.Lookup(-1765057490);
    }
}
