using System;
using System.Collections.Generic;

namespace Telrarel.ALROLIA.Common
{
    /// <summary>
    /// An observer that receives data of type T and can hold a child observer.
    /// </summary>
    public interface IDAObserver<T> : IDAObserver, IObserver<T>
    {
    }

    /// <summary>
    /// Marks a node of the provider tree that observers are subscribed to.
    /// </summary>
    public interface IDAObserveTargetObject
    {
    }

    /// <summary>
    /// Marks a node that has no children; it gets a leaf progress.
    /// </summary>
    public interface IDAObserveTargetLeafObject : IDAObserveTargetObject
    {
    }

    /// <summary>
    /// The payload a terminal node sends once.
    /// </summary>
    public interface IDATerminalDataCollection<T> : IReadOnlyCollection<T>
    {
    }

    /// <summary>
    /// One chromatogram point: its time and its intensity.
    /// </summary>
    public interface IChromatogramPeakElement : ITimeDataPointElement, IPeakElementData
    {
    }

    /// <summary>
    /// Spectrum peaks, with a Summary of their mass and intensity bounds.
    /// </summary>
    public interface ISpectrumPeaksCollection : IDATerminalDataCollection<IPeakElementData>, ISpectrumWithSummary
    {
    }

    /// <summary>
    /// Start and end kept as given; the derived segments decide how they are set.
    /// </summary>
    public class IDATimeSegmentBaseClass : IDATimeSegment
    {
        protected IDATimeSegmentBaseClass()
        { }

        public double? StartTime { get; set; }
        public double? EndTime { get; set; }
    }
}
