/*
 * End-of-chain observer that holds the data a terminal producer places on it before sending: a
 * collection of U or a set of two-dimensional arrays.
 */
using Telrarel.ALROLIA.Common;

namespace Telrarel.ALROLIA.Common
{
    public class IDAObserverTerminalBase<T, U> : IDAObserverAbs<T>
    {
        private IDATerminalDataCollection<U> _ChildData;
        private ITwoDimDataAsArrays _ChildArrays;

        public IDAObserverTerminalBase() : base()
        { }

        public IDATerminalDataCollection<U> ChildData
        {
            get => _ChildData;
            set => _ChildData = value;
        }

        public ITwoDimDataAsArrays ChildArrays
        {
            get => _ChildArrays;
            set => _ChildArrays = value;
        }
    }
}
