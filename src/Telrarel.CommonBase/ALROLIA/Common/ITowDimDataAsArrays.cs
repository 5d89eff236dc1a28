/*
 * Generic X/Y data as two read-only lists, each typed by its own comparable, convertible struct.
 */
using System;
using System.Collections.Generic;

namespace Telrarel.ALROLIA.Common
{
    public interface ITowDimDataAsArrays<U, V>
        where U : struct, IComparable<U>, IConvertible
        where V : struct, IComparable<V>, IConvertible
    {
        IReadOnlyList<U> XArray { get; }
        IReadOnlyList<V> YArray { get; }
    }
}
