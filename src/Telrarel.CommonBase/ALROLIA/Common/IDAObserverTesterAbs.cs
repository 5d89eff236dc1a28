/*
 * Non-terminal observer with optional callbacks on OnNext and OnCompleted for checking what a
 * producer sends. Errors get no callback and are ignored.
 */
using System;
using System.Runtime.CompilerServices;
using Telrarel.ALROLIA.Common;

namespace Telrarel.ALROLIA.Common
{
    public abstract class IDAObserverTesterAbs<T> : IDAObserverAbs<T>
    {
        private Action<T> _ValidateOnNext;
        private Action _ValidateOnCompleted;

        protected IDAObserverTesterAbs()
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
            ValidateOnNext?.Invoke(data);
        }

        /// <summary>
        /// Errors are dropped here, with no callback and no rethrow.
        /// </summary>
        public override void OnError(Exception exception)
        {
        }

        public override void OnCompleted()
        {
            ValidateOnCompleted?.Invoke();
        }
    }
}
