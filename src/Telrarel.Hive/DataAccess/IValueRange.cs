/*
 * Exposes a range's bounds as untyped objects, plus a flag for whether the range holds any value.
 */
namespace Telrarel.Hive.DataAccess
{
    public interface IValueRange
    {
        object MinObj { get; }
        object MaxObj { get; }
        bool HasValue { get; }
    }
}
