/*
 * Holds one process-wide flag, false by default, that code inside the assembly can set.
 */
namespace Telrarel.Hive.Converter.Internal
{
    internal static class InternalOption
    {
        internal static bool EnableAbfCompatibleMode { get; set; } = false;
    }
}
