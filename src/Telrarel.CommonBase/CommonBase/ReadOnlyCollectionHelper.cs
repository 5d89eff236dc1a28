/*
 * Extension that gives an IReadOnlyCollection view of an ICollection. A source that already
 * implements the interface, such as List<T>, is returned as is. Otherwise a wrapper forwards Count
 * and enumeration. No copy is made in either case, so later changes to the source show through.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Telrarel.CommonBase
{
    public static class ReadOnlyCollectionHelper
    {
        public static IReadOnlyCollection<T> AsReadOnly<T>(this ICollection<T> source)
        {
            if (source == null)
            {
                // Null input throws before any cast is tried.
                throw new ArgumentNullException("collection");
            }

            var roCollection = source as IReadOnlyCollection<T>;

            if (!(source is IReadOnlyCollection<T>))
            {
                return new ReadOnlyCollectionWrapper<T>(source);
            }
            else
            {
                return roCollection;
            }
        }

        private sealed class ReadOnlyCollectionWrapper<TItem> : IReadOnlyCollection<TItem>
        {
            private readonly ICollection<TItem> _source;

            public ReadOnlyCollectionWrapper(ICollection<TItem> source)
            {
                this._source = source;
            }

            /// <summary>
            /// Count is read from the source each time, so it follows later adds and removes.
            /// </summary>
            public int Count => _source.Count;

            public IEnumerator<TItem> GetEnumerator() => _source.GetEnumerator();

            IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
        }
    }
}
