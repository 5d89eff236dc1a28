/*
 * Leaf producer that hands its data to the observer in one step. It stores a data collection or an
 * array pair on the observer, sends itself, completes, and reports completion to Progress when one
 * is set. The base send methods are hidden with versions that throw, and adding children always
 * throws.
 */
using Telrarel.ALROLIA.Common;
using System;
using System.Runtime.CompilerServices;

namespace Telrarel.ALROLIA.Common
{
    public class IDAObservableTerminalBase<T, U> : IDAObservableAbs<T> where T:class, IDAObserveTargetObject
    {
        public IDAObservableTerminalBase() : base()
        { }

        /// <summary>
        /// The observer must be an IDAObserverTerminalBase&lt;T, U&gt;, or the cast gives null and
        /// the assignment throws. The data is stored before OnNext, so the observer can already
        /// read ChildData inside OnNext.
        /// </summary>
        public virtual void SetChildDataToSendComplete(IDATerminalDataCollection<U> childData)
        {
            (this.ObserverDedicated as IDAObserverTerminalBase<T, U>).ChildData = childData;
            base.SendData();
            base.Completed();
            if (this.Progress != null)
            {
                this.Progress.ReportOnCompleted();
            }
        }

        /// <summary>
        /// Same sequence as the overload above, but it fills ChildArrays instead, leaving ChildData
        /// as it was.
        /// </summary>
        public virtual void SetChildDataToSendComplete(ITwoDimDataAsArrays childArrays)
        {
            (this.ObserverDedicated as IDAObserverTerminalBase<T, U>).ChildArrays = childArrays;
            base.SendData();
            base.Completed();
            if (this.Progress != null)
            {
                this.Progress.ReportOnCompleted();
            }
        }

        #region Abstract Class Override Section.
        /// <summary>
        /// Using new hides these only when called through this type; a call through an
        /// IDAObservableAbs&lt;T&gt; reference still reaches the base versions.
        /// </summary>
        [Obsolete("Do not use this method. Should use SetChildDataToSendComplete instead.")]
        public new void NextData(T data)
        {
            throw new NotSupportedException();
        }

        [Obsolete("Do not use this method. Should use SetChildDataToSendComplete instead.")]
        public new void SendData()
        {
            throw new NotSupportedException();
        }

        [Obsolete("Do not use this method. Should use SetChildDataToSendComplete instead.")]
        public new void Completed()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This is an override rather than new, so calling NewChild through a base reference also
        /// throws.
        /// </summary>
        public override void NewChild<T0>(IDAObservable<T0> child)
        {
            throw new NotSupportedException();
        }
        #endregion

    }
}
