/// <summary>
/// Holds no state; it only has a public parameterless constructor.
/// </summary>
internal sealed class EmptyState{public EmptyState() { }}
