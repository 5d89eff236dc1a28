/// <summary>
/// The rest of TimsNative: the option value tims_open_v2 takes.
/// </summary>
sealed partial class TimsNative
{
    internal enum OpenOptions : uint
    {
        None = 0,
    }
}
