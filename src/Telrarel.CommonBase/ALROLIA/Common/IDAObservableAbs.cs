/*
 * Base for a producer that pushes itself to a single IDAObserver. Producers form a tree. NewChild
 * subscribes a child to the current observer's Child observer. When this producer has a Progress,
 * NewChild also gives the child a leaf or interim progress built from this one. SendData,
 * Completed and Error forward to the observer and do nothing when there is none.
 * CountChildrenActual is raised by NewChild, while CountChildrenExpected is set only from outside.
 */
using System;
using System.Runtime.CompilerServices;
using Telrarel.ALROLIA.Common;

namespace Telrarel.ALROLIA.Common
{
    /// <summary>
    /// ファクトリクラスは、Factoryのネーミングルール（IDA(Observe Target Object)Factory）に従うこと。
    /// </summary>
    public abstract class IDAObservableAbs<T> : IDAObservable<T>, IObservable<T> where T : class, IDAObserveTargetObject
    {
        private IDAObserver<T> _Observer;
        private int _CountChildrenExpected;
        private int _CountChildrenActual;
        private IDAProgress _Progress;
        private int? _AltProgressCountMax;
        private int _AltProgressCountCurrent;

        protected IDAObservableAbs()
        { }

        public IDAObserver<T> ObserverDedicated
        {
            get => _Observer;
            protected set => _Observer = value;
        }

        public IDAObserver Observer => ObserverDedicated;

        /// <summary>
        /// Only one observer is held, and a new subscribe replaces the old one. Disposing the
        /// current observer clears it here, so later sends are dropped.
        /// </summary>
        public void Subscribe(IDAObserver<T> observer)
        {
            ObserverDedicated = observer;
            // The callback is assigned, not added, so it replaces any earlier OnDisposing on that
            // observer. The reference check stops an observer that was already replaced from
            // clearing its successor when it is disposed.
            observer.OnDisposing = () =>
            {
                if (ReferenceEquals(this.ObserverDedicated, observer))
                    this.ObserverDedicated = null;
            };
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            // The standard IObservable subscription is refused, so callers must pass an
            // IDAObserver<T> to the other overload.
            throw new NotSupportedException();
        }

        public int CountChildrenExpected
        {
            get => _CountChildrenExpected;
            set => _CountChildrenExpected = value;
        }

        public int CountChildrenActual
        {
            get => _CountChildrenActual;
            protected set => _CountChildrenActual = value;
        }

        public IDAProgress Progress
        {
            get => _Progress;
            set => _Progress = value;
        }

        /// <summary>
        /// Only Trace. Value is not 0 for using AltProgress.
        /// </summary>
        public int? AltProgressCountMax
        {
            get => _AltProgressCountMax;
            set => _AltProgressCountMax = value;
        }

        /// <summary>
        /// Only Trace.
        /// </summary>
        public int AltProgressCountCurrent
        {
            get => _AltProgressCountCurrent;
            set => _AltProgressCountCurrent = value;
        }

        public virtual void NewChild<U>(IDAObservable<U> child) where U : class, IDAObserveTargetObject
        {
            // The child must derive from IDAObservableAbs<U>; otherwise childObj is null and the
            // member access below throws.
            var childObj = child as IDAObservableAbs<U>;
            if (this.Progress != null)
            {
                // Whether the child gets a leaf or an interim progress depends on whether the
                // child object implements IDAObserveTargetLeafObject.
                childObj.Progress = childObj is IDAObserveTargetLeafObject ?
                    IDAProgressImpl.Factory.CreateLeaf(this) : IDAProgressImpl.Factory.CreateInterim(this);
            }
            // This producer must already have an observer, and that observer's Child must be an
            // IDAObserver<U>. The child then takes that observer as its only observer, so children
            // must be added after subscribing.
            childObj.Subscribe(this.ObserverDedicated.Child as IDAObserver<U>);
            this.CountChildrenActual++;
        }

        [Obsolete("Should use SendData")]
        public void NextData(T data)
        {
            ObserverDedicated?.OnNext(data);
        }

        public void SendData()
        {
            // The producer sends itself as the data. If it is not a T, the cast gives null and
            // null is delivered.
            ObserverDedicated?.OnNext(this as T);
        }

        public void Completed()
        {
            ObserverDedicated?.OnCompleted();
        }

        public void Error(Exception error)
        {
            ObserverDedicated?.OnError(error);
        }

    }
}
