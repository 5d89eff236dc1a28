/*
 * Exposes the functions picked by _indicesForFunctions as two lazy sequences that line up by
 * position: descriptors for public use and the function objects themselves for internal use. Both
 * walk only the first Count entries of the index list.
 */
using Telrarel.CommonBase;
using System.Collections.Generic;
namespace Zenronex.Abf.V2 {
    public abstract partial class AbfFunctionsCollectionForAPI
    {
        public IEnumerable<VdpFunctionDescriptor> AllFunctionInformation
        {
            get
            {
                // Position i maps through _indicesForFunctions[i] into _functionsCollection, so
                // index entries {3, 0} yield the descriptor of function 3 and then that of
                // function 0.
                for (int functionIndex = 0; functionIndex < Count; functionIndex++) {
                    // same order as this.__Functions
                    yield return this._functionsCollection.GetDescription( this._indicesForFunctions[functionIndex] );
                }
                yield break;
            }
        }

        internal IEnumerable<AbfFunction> __Functions
        {
            get
            {
                for (int functionIndex = 0; functionIndex < Count; functionIndex++) {
                    // same order as this.AllFunctionInformation
                    yield return this._functionsCollection[this._indicesForFunctions[functionIndex]];
                }
                yield break;
            }
        }
    }
}
