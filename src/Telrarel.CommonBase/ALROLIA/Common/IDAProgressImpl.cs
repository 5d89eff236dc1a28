/*
 * Tracks progress as a tree of weighted nodes that ends in one integer report. A top node owns the
 * IProgress<int> target and the cancellation token. Interim and leaf nodes are built from an
 * IDAObservable whose Progress is their parent; each takes a share of that parent's weight and
 * subscribes the parent to its change event. A leaf's local value (100 meaning done) is scaled by
 * its weight and, when it changes, raises the event. Each parent sums its children and either
 * passes the event up or, at the top, reports the rounded sum. Every report first checks the token
 * found by walking up to the top.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Runtime.CompilerServices;

namespace Telrarel.ALROLIA.Common
{
    public class IDAProgressImpl : IDAProgress, IProgress<double>
    {
        public class FactoryClass
        {
            public IDAProgressImpl CreateTop(IProgress<int> progressReportTarget,
                                            CancellationToken cancelToken = new CancellationToken())
            {
                return new IDAProgressImpl( progressReportTarget, cancelToken);
            }

            public IDAProgressImpl CreateInterim(IDAObservable upperLayerObservable)
            {
                return new IDAProgressImpl( upperLayerObservable, IDAProgressTypes.NonLeafNonTop);
            }

            public IDAProgressImpl CreateLeaf(IDAObservable upperLayerObservable)
            {
                return new IDAProgressImpl( upperLayerObservable, IDAProgressTypes.Leaf);
            }
        }

        private static readonly FactoryClass Datum = new FactoryClass();
        public static FactoryClass Factory { get { return Datum; } }


        readonly IDAProgressTypes _requestedProgressType;
        public IDAProgressTypes ProgressType { get { return _requestedProgressType; } }

        private double _requestedProgressToReport;
        public double ProgressToReport { get { return _requestedProgressToReport; } }
        private void SetProgressToReport(double progress) { _requestedProgressToReport = progress; }

        /// <summary>
        /// Share of the top's 100 that this node contributes: 1 for a top node and divided down per
        /// level, e.g. a leaf under a top with 4 expected children gets 0.25, so its report of 100
        /// adds 25.
        /// </summary>
        private double _div2ProgressWeightFactor = 1;
        public double WeightFactor
        {
            get { return _div2ProgressWeightFactor; }
            protected set { _div2ProgressWeightFactor = value; }
        }

        private CancellationToken? _hhRequestedCancellationToken;

        /// <summary>
        /// Walks up parent by parent through each observable's Progress until a node holding a
        /// token is found; a chain that reaches no such node yields CancellationToken.None.
        /// </summary>
        CancellationToken GetCancellationToken()
        {
            if (_hhRequestedCancellationToken.HasValue) return _hhRequestedCancellationToken.Value;
            else if (_hhRequestedObservable?.Progress is IDAProgressImpl idap) return idap.GetCancellationToken();
            else return CancellationToken.None;
        }

        private EventHandler<IDAProgressChangedEventArgs> _neibProgressChangedEvent;

        /// <summary>
        /// Subscribes without a lock: combines against a snapshot and retries when another thread
        /// swapped the delegate in between, so concurrent adds are not lost.
        /// </summary>
        void AddEvent(EventHandler<IDAProgressChangedEventArgs> value)
        {
            EventHandler<IDAProgressChangedEventArgs> preEvent = this._neibProgressChangedEvent;
            EventHandler<IDAProgressChangedEventArgs> assumedEvent;

            do
            {
                assumedEvent = preEvent;
                EventHandler<IDAProgressChangedEventArgs> newEvent =
                                    (EventHandler<IDAProgressChangedEventArgs>)Delegate.Combine( assumedEvent, value);
                preEvent = Interlocked.CompareExchange( ref this._neibProgressChangedEvent, newEvent, assumedEvent);
            }
            while (preEvent != assumedEvent);
        }

        /// <summary>
        /// Same retry scheme as AddEvent, removing the handler instead.
        /// </summary>
        void RemoveEvent(EventHandler<IDAProgressChangedEventArgs> value)
        {
            EventHandler<IDAProgressChangedEventArgs> preEvent = this._neibProgressChangedEvent;
            EventHandler<IDAProgressChangedEventArgs> assumedEvent;

            do
            {
                assumedEvent = preEvent;
                EventHandler<IDAProgressChangedEventArgs> newEvent =
                                    (EventHandler<IDAProgressChangedEventArgs>)Delegate.Remove( assumedEvent, value);
                preEvent = Interlocked.CompareExchange( ref this._neibProgressChangedEvent, newEvent, assumedEvent);
            }
            while (preEvent != assumedEvent);
        }

        /// <summary>
        /// Children whose change events this node listens to; the list is created on the first
        /// AddSonProgress.
        /// </summary>
        List<IDAProgress> _sonProgresses = null;


        private IDAObservable _hhRequestedObservable = null;
        private readonly IProgress<int> _requestedProgressTarget = null;


        /// <summary>
        /// Last value an event was raised for; starting at -1 makes the first report, even 0, count
        /// as a change.
        /// </summary>
        double _progressValue4Comparison = -1;


        /// <summary>
        /// Last integer passed to the top's target; -1 so the first rounded value is always sent.
        /// </summary>
        int _progressValueToReport = -1;

        private IDAProgressImpl(IProgress<int> valueTarget, CancellationToken cancelToken)
        {
            _requestedProgressType = IDAProgressTypes.Top;

            _requestedProgressTarget = valueTarget;
            // Even a default token sets HasValue, so descendants stop their walk at this node.
            _hhRequestedCancellationToken = cancelToken;
        }

        private IDAProgressImpl(IDAObservable requestedObser, IDAProgressTypes requestedType)
        {
            _requestedProgressType = requestedType;

            _hhRequestedObservable = requestedObser;

            // Number of siblings sharing the parent's weight: AltProgressCountMax when set, else
            // CountChildrenExpected, else 0, meaning no split.
            double parallel
                 = (requestedObser?.AltProgressCountMax ?? requestedObser?.CountChildrenExpected ?? 0);

            if ((requestedObser?.Progress is IDAProgressImpl root))
            {
                // e.g. parent weight 0.5 and parallel 2 give 0.25; when parallel is 0 the weight
                // stays at its initial 1.
                if (0 < parallel) WeightFactor = root.WeightFactor * (1.0 / parallel);

                // Only top and interim parents take children; a leaf parent is skipped, since
                // AddSonProgress would throw for it.
                switch (root.ProgressType)
                {
                    case IDAProgressTypes.NonLeafNonTop:
                    case IDAProgressTypes.Top:
                        root.AddSonProgress(this);
                        break;
                }
                return;
            }
            else if (0 < parallel)
            {
                // Without a node parent the share is taken from 1 alone, e.g. parallel 4 gives
                // 0.25.
                WeightFactor *= (1.0 / parallel);
            }
        }


        /// <summary>
        /// Copies type, weight and observable, and shares the same child list object rather than a
        /// new one; token and report target are not carried over.
        /// </summary>
        private IDAProgressImpl(IDAProgressImpl source)
        {
            _requestedProgressType = source.ProgressType;
            WeightFactor = source.WeightFactor;


            if (source._hhRequestedObservable != null)
            {
                _hhRequestedObservable = source._hhRequestedObservable;
            }
            if (source._sonProgresses != null)
            {
                _sonProgresses = source._sonProgresses;
            }
        }


        public void Report(Double progress)
        {

            ReportLocalProgress(progress);
        }
 




        /// <summary>
        /// Throws OperationCanceledException when the tree's token is cancelled, before any state
        /// is touched.
        /// </summary>
        public void ReportLocalProgress(Double progress)
        {
            if (GetCancellationToken().IsCancellationRequested)
            {
                GetCancellationToken().ThrowIfCancellationRequested();
            }

            // e.g. weight 0.25 and progress 40 store 10.
            SetProgressToReport( WeightFactor * progress);

            // Unchanged values raise nothing, so a parent recomputes its sum only on real
            // movement.
            if (ProgressToReport != _progressValue4Comparison)
            {
                _neibProgressChangedEvent?.Invoke( this, new IDAProgressChangedEventArgs());
            }
            _progressValue4Comparison = ProgressToReport;

        }

        /// <summary>
        /// Counts a completed unit on the observable when it tracks an alternative maximum, then
        /// reports the full 100, which becomes this node's whole weight.
        /// </summary>
        public void ReportOnCompleted()
        {
            if (_hhRequestedObservable?.AltProgressCountMax != null)
            {
                _hhRequestedObservable.AltProgressCountCurrent++;
            }
            ReportLocalProgress( 100);
        }

        /// <summary>
        /// Splits this node's weight: this node keeps 1 - ratio of it and the new sister takes
        /// ratio. E.g. weight 0.5 and ratio 0.2 leave 0.4 here and give 0.1 to the sister, so the
        /// total is unchanged. Ratio must lie strictly between 0 and 1.
        /// </summary>
        public IDAProgress CreateSister(double ratioOfPortion)
        {   
            if (ratioOfPortion <=0 || 1 <= ratioOfPortion) throw new ArgumentException();

            // Read before PortionWeightFactor shrinks it, since the sister's share comes from the
            // old weight.
            double preWeightFactor = WeightFactor;
            this.PortionWeightFactor(1 - ratioOfPortion);

            var sister = new IDAProgressImpl(this) { WeightFactor = preWeightFactor * ratioOfPortion };
            // A top node has no parent to share with, so the sister becomes its child; otherwise
            // it joins this node's parent as a sibling.
            if (this.ProgressType == IDAProgressTypes.Top)
            {
                AddSonProgress(sister);
                return sister;
            }

            var parent = _hhRequestedObservable?.Progress as IDAProgressImpl;
            if (parent != null)
            {
                parent.AddSonProgress( sister);
            }
            return sister;
        }

        /// <summary>
        /// Scales this node and, through each child, the whole subtree by the ratio so proportions
        /// hold; this node's stored ProgressToReport is not recomputed here, only on its next
        /// report.
        /// </summary>
        public void PortionWeightFactor( double ratioOfPortion)
        {
            if (ratioOfPortion <= 0 || 1 <= ratioOfPortion) throw new ArgumentException();
            WeightFactor *= ratioOfPortion;

            if (_sonProgresses != null)
            {
                foreach (var progress in _sonProgresses)
                {
                    progress.PortionWeightFactor( ratioOfPortion);
                }
            }
        }

        void AddSonProgress(IDAProgressImpl sonProgress)
        {
            switch (ProgressType)
            {
                case IDAProgressTypes.NonLeafNonTop:
                case IDAProgressTypes.Top:
                    if (_sonProgresses == null) _sonProgresses = new List<IDAProgress>();
                    _sonProgresses.Add( sonProgress);
                    // Subscribes this node's recompute handler, so each change the child raises
                    // reaches this node synchronously on the reporting thread.
                    sonProgress.AddEvent( ReportSelfProgressBase);
                    return;

                case IDAProgressTypes.Leaf:
                    throw new InvalidOperationException(
                        $"Progress type {ProgressType.ToString()} must not have a progress reporter");

                default:
                    return;
            }
        }

        /// <summary>
        /// Recomputes this node from the sum of its children whenever one of them changes; each
        /// child's ProgressToReport already carries its weight.
        /// </summary>
        void ReportSelfProgressBase(object sender, IDAProgressChangedEventArgs e)
        {
            SetProgressToReport( _sonProgresses?.Sum(son => son.ProgressToReport) ?? 0);

            if (ProgressToReport != _progressValue4Comparison)
            {
                // An interim node passes the change up to its own parent; a top node turns it into
                // the integer target value.
                switch (ProgressType)
                {
                    case IDAProgressTypes.NonLeafNonTop:
                        _neibProgressChangedEvent?.Invoke( this, new IDAProgressChangedEventArgs());
                        break;
                    case IDAProgressTypes.Top:
                        {
                            // Math.Round rounds halves to even, e.g. 33.6 gives 34 and 2.5 gives
                            // 2. The target is called only when this integer differs from the last
                            // one sent, so it hears at most once per whole step.
                            var roundedInt = (int)Math.Round( ProgressToReport);
                            if (_progressValueToReport != roundedInt)
                            {
                                _requestedProgressTarget?.Report( roundedInt);
                                _progressValueToReport = roundedInt;
                            }
                        }
                        break;
                    default: break;
                }
            }
            _progressValue4Comparison = ProgressToReport;
        }
    }
}
