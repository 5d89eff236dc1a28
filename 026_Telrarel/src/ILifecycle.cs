/// <summary>
/// Initialize before use and Shutdown when done.
/// </summary>
internal interface ILifecycle
{
    void Initialize();

    void Shutdown();
}
