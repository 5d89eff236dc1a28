/// <summary>
/// Quantitative analysis step that holds its quan analysis type on top of the shared step base.
/// Saving registers the detector index under the Quan analysis type, and a reset returns the type
/// to NA. ApplyCalibration builds a fresh processing state and hands it to a new processor. That
/// processor calibrates the given points in a mode chosen by detector type, and the stored units
/// are then cleared.
/// </summary>
sealed class QuanAnalysis : AnalysisStepBase, IQuantAnalysisSettings, IDetectorSettings, IRecordCollection, IDataLoadable
{
    private global::Telrarel.ALROLIA.Common.AlroliaQuanAnalysisTypes analysisType;

    public QuanAnalysis(AnalysisContext context) : base(context)
    {
    }

    public global::Telrarel.ALROLIA.Common.AlroliaQuanAnalysisTypes GetAnalysisType()
    {
        return analysisType;
    }

    public void SetAnalysisType(global::Telrarel.ALROLIA.Common.AlroliaQuanAnalysisTypes type)
    {
        analysisType = type;
    }

    public override void Load()
    {
        base.Load();
    }

    public override void Save()
    {
        // The base data is saved before the detector index is registered.
        base.Save();

        if (GetDetectorType() == global::Telrarel.ALROLIA.Common.AlroliaDetectorTypes.MS)
        {
            ServiceHub.GetAnalysisRegistry().Register(GetDetectorIndex(), global::Telrarel.ALROLIA.Common.AlroliaAnalysisTypes.Quan);
        }
        else
        {
            ServiceHub.GetAnalysisRegistry().Register(GetDetectorIndex(), global::Telrarel.ALROLIA.Common.AlroliaAnalysisTypes.Quan);
        }
    }

    protected override void OnReset()
    {
        base.OnReset();
        SetAnalysisType(global::Telrarel.ALROLIA.Common.AlroliaQuanAnalysisTypes.NA);
    }

    public override void ClearUnits()
    {
        base.ClearUnits();
    }

    public void ApplyCalibration(double[] xValues, double[] yValues)
    {
        ProcessingState state = CreateState();
        // The point count comes from xValues alone, so a null xValues throws here, and yValues is
        // not length-checked at this point.
        state.GetSettings().GetPointSettings().SetPointCount(xValues.Length);
        SignalProcessor processor = ServiceHub.GetProcessingService().CreateProcessor();
        // The state is added to the processor's states before Calibrate receives it.
        processor.GetStates().Add(state);
        // MS detectors calibrate in the MS mode, and every other detector type uses the non-MS
        // mode.
        if (GetDetectorType() == global::Telrarel.ALROLIA.Common.AlroliaDetectorTypes.MS)
        {
            processor.Calibrate(state, xValues, yValues, ServiceHub.GetProcessingService().GetModes().GetMsMode());
        }
        else
        {
            processor.Calibrate(state, xValues, yValues, ServiceHub.GetProcessingService().GetModes().GetNonMsMode());
        }
        // Units are cleared only after calibration has run.
        GetUnits().Clear();
    }
}
