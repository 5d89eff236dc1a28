using System.Collections.Generic;
using System.Linq;

namespace Zenronex.Abf.V2.Collections
{
    public static class Extensions
    {
        /// <summary>
        /// Apply some action for each item in the collection.
        /// The result is not returned, because this function doesn't create a new collection.
        /// This function simply calls "foreach (T x in collection) {action(x);}".
        /// </summary>
        public static void ApplyForEach<T>(this IEnumerable<T> collection, System.Action<T> action)
        {
            // A null action makes this a no-op, and the collection is then never enumerated, so a
            // null collection does not throw here.
            if (action == null) { return; }
            foreach (T item in collection)
            {
                action(item);
            }
        }

        /// <summary>
        /// Overload of ApplyForEach function.
        /// (Index value is passed to the specified function based on the order of elements.)
        /// </summary>
        public static void ApplyForEach<T>(this IEnumerable<T> collection, System.Action<T, int> action)
        {
            if (action == null) { return; }
            int index = 0;
            foreach (T item in collection)
            {
                // The index counts enumeration order from zero, not any position stored in the
                // items.
                action(item, index++);
            }
        }

        /// <summary>
        /// Removes an element when it equals the element just before it.
        /// The returned IEnumerable instance is a generator realised by the compiler from the following iterator function.
        /// </summary>
        public static IEnumerable<T> RemoveSameAdjacentElems<T>(this IEnumerable<T> collection) where T : struct
        {
            // Nullable wrapper lets the first element always pass, because there is no previous
            // value to compare with.
            T? prev = null;
            foreach (var current in collection)
            {
                // Only runs of equal neighbours collapse; for 1,1,2,1 the output is 1,2,1 because
                // the later 1 is not adjacent to the first.
                if (prev.HasValue && current.Equals(prev.Value)) { continue; }
                prev = current;
                yield return current;
            }
        }
    }
}
