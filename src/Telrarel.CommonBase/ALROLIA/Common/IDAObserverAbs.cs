/*
 * Base observer whose OnNext, OnCompleted and OnError do nothing until overridden. It has a Child
 * observer that producers hand to their children. Dispose runs the OnDisposing callback set by the
 * producer's Subscribe and then disposes Child, so disposing a root walks down the chain.
 */
using System;
using System.Runtime.CompilerServices;
using Telrarel.ALROLIA.Common;

namespace Telrarel.ALROLIA.Common
{
    public abstract class IDAObserverAbs<T> : IDAObserver<T>, IObserver<T>
    {
        private IDAObserver _Child;
        private Action _OnDisposing;

        protected IDAObserverAbs()
        { }

        public virtual IDAObserver Child
        {
            get => _Child;
            set => _Child = value;
        }

        public Action OnDisposing
        {
            get => _OnDisposing;
            set => _OnDisposing = value;
        }

        #region I/F Implement Section 
        public virtual void OnNext(T data)
        { }

        public virtual void OnCompleted()
        { }

        public virtual void OnError(Exception error)
        { }

        public void Dispose()
        {
            // The callback runs first, so the producer unlinks this observer before the child
            // chain is torn down.
            this.OnDisposing?.Invoke();
            this.Child?.Dispose();
        }
        #endregion
    }
}
