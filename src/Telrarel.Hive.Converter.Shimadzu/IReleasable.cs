/// <summary>
/// One-method contract that ICursor&lt;T0&gt; inherits, so every typed cursor also exposes Release.
/// </summary>
internal interface IReleasable
{
    void Release();
}
