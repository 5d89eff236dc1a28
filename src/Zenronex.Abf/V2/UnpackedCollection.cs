/*
 * Exposes a buffer reader as an IEnumerable<T>. Both GetEnumerator methods return the same stored
 * reader, so every enumeration shares that one reader's position.
 */
namespace Zenronex.Abf.V2
{
    using System.Collections.Generic;

    public class UnpackedCollection<T> : IEnumerable<T>
    {
        VersatileDataPack.IBufferReader<T> unpacker;

        internal UnpackedCollection(VersatileDataPack.IBufferReader<T> fixedBufferReader)
        {
            this.unpacker = fixedBufferReader;
        }

        #region IEnumerable<T> Members

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return this.unpacker;
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.unpacker;
        }

        #endregion
    }
}
