/*
 * Disposable observer node that links to a child observer and holds a settable callback named for
 * disposal.
 */
using System;

namespace Telrarel.ALROLIA.Common
{
    public interface IDAObserver : IDisposable
    {
        IDAObserver Child { get; }
        Action OnDisposing { get; set; }
    }
}
