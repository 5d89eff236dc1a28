/// <summary>
/// Lifecycle contract with Reset and Prepare steps, inherited by the settings and record
/// interfaces.
/// </summary>
internal interface IResettable
{
    void Reset();
    void Prepare();
}
