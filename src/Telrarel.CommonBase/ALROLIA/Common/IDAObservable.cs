/*
 * Defines the observable side of a data tree: each node carries its observer, a progress reporter
 * and expected and actual child counts. The generic form adds subscription, child registration and
 * the signals for new data, sending, completion and errors.
 */
using System;

namespace Telrarel.ALROLIA.Common
{
    public interface IDAObservable
    {
        IDAObserver Observer { get; }
        IDAProgress Progress { get; set; }
        int CountChildrenExpected { get; set; }
        int CountChildrenActual { get; }

        int? AltProgressCountMax { get; set; }
        int AltProgressCountCurrent { get; set; }
    }
    public interface IDAObservable<T> : IObservable<T>, IDAObservable
    {
        IDAObserver<T> ObserverDedicated { get; }
        void Subscribe(IDAObserver<T> observer);

        void NewChild<U>(IDAObservable<U> child) where U : class, IDAObserveTargetObject;
        void NextData(T data);
        void SendData();
        void Completed();
        void Error(Exception ex);
    }
}
