/// <summary>
/// Initialize before use and Shutdown when done.
/// </summary>
internal interface ILifecycle
{
    void Initialize();

    /// <summary>The readers call Initialize under this name.</summary>
    void Start() => Initialize();

    void Shutdown();
}
