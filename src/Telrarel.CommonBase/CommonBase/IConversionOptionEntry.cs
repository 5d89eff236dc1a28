namespace Telrarel.CommonBase
{
    /// <summary>
    /// One conversion option, handed to IRawDataConversionOptions.SetOption as an object whose
    /// properties carry the option.
    /// </summary>
    public interface IConversionOptionEntry
    {
    }
}
