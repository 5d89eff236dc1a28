/// <summary>
/// States of ConfigReader's line reader: between sections, on a section header, in a section body.
/// </summary>
internal sealed partial class ConfigReader
{
    private enum ParseState
    {
        Idle,
        Header,
        Body
    }
}
