/// <summary>
/// An empty sealed class that declares no fields, methods or behavior.
/// </summary>
internal sealed class ConfigDefaults
{
}
