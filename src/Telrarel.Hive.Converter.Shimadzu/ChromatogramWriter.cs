/*
 * Chromatogram writer that adds an analysis type and recalculates quantities from x and y arrays.
 */
using Telrarel.ALROLIA.Common;

internal interface ChromatogramWriter : IDetectorSettings, AttributeWriter, IResettable, ChannelWriter
{
    AlroliaQuanAnalysisTypes GetAnalysisType();
    void SetAnalysisType(AlroliaQuanAnalysisTypes analysisType);
    void RecalculateQuantities(double[] xValues, double[] yValues);
}
