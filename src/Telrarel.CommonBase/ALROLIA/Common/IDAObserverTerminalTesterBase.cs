/*
 * Terminal observer with optional callbacks on OnNext and OnCompleted, so a caller can check each
 * delivery. Because the terminal producer sets ChildData or ChildArrays before calling OnNext,
 * ValidateOnNext can read them.
 */
using System;
using System.Runtime.CompilerServices;
using Telrarel.ALROLIA.Common;

namespace Telrarel.ALROLIA.Common
{
    public class IDAObserverTerminalTesterBase<T, U> : IDAObserverTerminalBase<T, U>
    {
        private Action<T> _ValidateOnNext;
        private Action _ValidateOnCompleted;

        public IDAObserverTerminalTesterBase() : base()
        { }

        public Action<T> ValidateOnNext
        {
            get => _ValidateOnNext;
            set => _ValidateOnNext = value;
        }

        public Action ValidateOnCompleted
        {
            get => _ValidateOnCompleted;
            set => _ValidateOnCompleted = value;
        }

        public override void OnNext(T data)
        {
            // The base call runs before the callback; with the shown bases it does nothing.
            base.OnNext(data);
            ValidateOnNext?.Invoke(data);
        }

        public override void OnCompleted()
        {
            base.OnCompleted();
            ValidateOnCompleted?.Invoke();
        }
    }
}
