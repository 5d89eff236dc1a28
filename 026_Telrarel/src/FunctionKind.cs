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
