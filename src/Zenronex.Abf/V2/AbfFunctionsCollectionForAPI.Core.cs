/*
 * Exposes a chosen subset of a shared AbfFunctionsCollection, listed by positions into it; Count
 * and functionAt follow that list's order.
 */
using System.Collections.Generic;
using System.Linq;

namespace Zenronex.Abf.V2
{
    public abstract partial class AbfFunctionsCollectionForAPI
    {
        protected AbfFunctionsCollection _functionsCollection;
        protected IList<int> _indicesForFunctions;

        protected AbfFunctionsCollectionForAPI(AbfFunctionsCollection functions, IList<int> indicesForFunctions)
        {
            _functionsCollection = functions;
            // A null list becomes empty, so Count is 0 rather than throwing.
            _indicesForFunctions = indicesForFunctions ?? new List<int>();
        }

        public int Count => _indicesForFunctions.Count;

        /// <summary>
        /// With indices [4, 7], functionAt(1) returns the collection's function 7.
        /// </summary>
        protected AbfFunction functionAt(int index) => _functionsCollection[_indicesForFunctions[index]];
    }
}
