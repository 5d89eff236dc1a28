/// <summary>
/// Gives access to stored message texts by number.
/// </summary>
internal static class TextResources
{
    /// <summary>
    /// Each GetTextNN method returns whatever StringTable.Lookup gives for one fixed integer key.
    /// The text itself is held by StringTable, not here.
    /// </summary>
    public static string GetText01()
    {
        // The keys are negative and do not rise with the method number; for example, GetText02's
        // key is above GetText03's. The method numbering therefore says nothing about key order.
        return StringTable.Lookup(-591046632);
    }

    /// <summary>
    /// These wrappers add no caching or checks, so what a repeated call or an unknown key returns
    /// is decided by StringTable.Lookup alone.
    /// </summary>
    public static string GetText02()
    {
        return StringTable.Lookup(-591046445);
    }

    public static string GetText03()
    {
        return StringTable.Lookup(-591046522);
    }

    public static string GetText04()
    {
        return StringTable.Lookup(-591046352);
    }

    public static string GetText05()
    {
        return StringTable.Lookup(-591046174);
    }

    public static string GetText06()
    {
        return StringTable.Lookup(-591046260);
    }

    public static string GetText07()
    {
        return StringTable.Lookup(-591045057);
    }

    public static string GetText08()
    {
        return StringTable.Lookup(-591044886);
    }

    public static string GetText09()
    {
        return StringTable.Lookup(-591044958);
    }

    public static string GetText10()
    {
        return StringTable.Lookup(-591044773);
    }

    public static string GetText11()
    {
        return StringTable.Lookup(-591044852);
    }

    public static string GetText12()
    {
        return StringTable.Lookup(-591044669);
    }

    public static string GetText13()
    {
        return StringTable.Lookup(-591045517);
    }
}
