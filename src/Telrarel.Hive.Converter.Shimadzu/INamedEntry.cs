/// <summary>
/// Contract for anything that exposes a name and a description.
/// </summary>
internal interface INamedEntry
{
    string GetName();
    string GetDescription();
}
