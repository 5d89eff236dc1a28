// The converter files name this namespace in their usings; the contract's types stand in
// Telrarel.Hive.Converter itself, and this marker alone gives the namespace a place.
namespace Telrarel.Hive.Converter.Core
{
    internal static class NamespaceMarker
    {
    }
}
