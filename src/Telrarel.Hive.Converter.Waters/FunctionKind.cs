/// <summary>
/// Kind of a MassLynx function as WatersRawDataReader classifies it.
/// </summary>
internal enum FunctionKind
{
    Ms,
    Ms2,
    Daughter,
    Mrm,
    Pda,
    Sim
}

/// <summary>
/// Detector kinds under the names 026 writes into the detector-kind fields of a function (tag 2 of
/// DetectorSettings, tag 10 of AlroliaAnalysisOptions), with the numbers of the Hive reader's own
/// analysis kind: mass spectrometry 10, DAD 20 (Ms marks the channels whose spectra share one
/// axis), analog 30. It stands for Telrarel.ALROLIA.Common's enum of the same name in this
/// plug-in, which holds none of these names.
/// </summary>
internal enum AlroliaDetectorTypes : byte
{
    Not = 0,
    MassSpectrometer = 10,
    Ms = 20,
    PhotoDiode = 20,
    Uv = 30,
    Opti = 30
}
