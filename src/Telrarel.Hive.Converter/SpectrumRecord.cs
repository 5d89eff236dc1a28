/// <summary>
/// The kinds of source data the converter tells apart; each picks its plug-in.
/// </summary>
internal enum SpectrumRecord
{
    Unknown,
    AbfV1,
    AbfV2,
    Wiff,
    AgilentMzData,
    AgilentMassHunter,
    AgilentChemStation,
    BrukerCompass,
    BrukerTsf,
    BrukerTdf,
    WatersRaw,
    ThermoFisher,
    NetCdf,
    MzML,
    MzXML,
}
