/*
 * A detector channel for quantitation, with a settable analysis type and a Quantify call that
 * takes two double arrays.
 */
using Telrarel.ALROLIA.Common;

internal interface IQuantChannel : IDetectorChannel, ILabelHolder, ILifecycle
{
    AlroliaQuanAnalysisTypes QuanAnalysisType();

    void QuanAnalysisType(AlroliaQuanAnalysisTypes p0);

    void Quantify(double[] p0, double[] p1);
}
