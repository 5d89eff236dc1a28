/*
 * Progress reporter over doubles that knows its node type and weight, reports local and completion
 * progress, and can create a sister for a given portion.
 */
using System;

namespace Telrarel.ALROLIA.Common
{
    public interface IDAProgress : IProgress<double>
    {
        IDAProgressTypes ProgressType { get; }
        double ProgressToReport { get; }
        double WeightFactor { get; }
        void ReportLocalProgress(double progress);
        void ReportOnCompleted();
        IDAProgress CreateSister(double ratioOfThisPortion);
        void PortionWeightFactor(double weightFactor);
    }
}
