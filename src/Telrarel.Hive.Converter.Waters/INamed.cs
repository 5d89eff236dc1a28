/// <summary>
/// An item that gives a display name and its value rendered as text.
/// </summary>
internal interface INamed
{
    string DisplayName();

    string ValueText();
}
