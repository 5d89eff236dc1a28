namespace Zenronex.Abf
{
    /// <summary>
    /// The string resources of the library (resx-style accessor). No resource is shipped, so a
    /// lookup throws MissingManifestResourceException at run time.
    /// </summary>
    internal static class RS
    {
        private static readonly System.Resources.ResourceManager resourceManager =
            new System.Resources.ResourceManager("Zenronex.Abf.RS", typeof(RS).Assembly);

        internal static string ThermoVariableDiaScanInfo_FormatString => resourceManager.GetString(nameof(ThermoVariableDiaScanInfo_FormatString));
    }
}
