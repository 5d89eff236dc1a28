/// <summary>
/// Records where one spectrum's data starts in the file, an optional second start position, and the
/// spectrum's metadata. ScanSpectrum seeks to these offsets to read the spectrum's points.
/// </summary>
internal sealed class IndexEntry
{
    private long offset;

    /// <summary>
    /// -1 marks "no secondary data". ScanSpectrum.ReadSecondaryPoints returns null when it sees
    /// this value.
    /// </summary>
    private long secondaryOffset = -1L;

    private SpectrumDescription metadata = new SpectrumDescription();

    internal long GetOffset()
    {
        return this.offset;
    }

    internal void SetOffset(long value)
    {
        this.offset = value;
    }

    internal long GetSecondaryOffset()
    {
        return this.secondaryOffset;
    }

    internal void SetSecondaryOffset(long value)
    {
        this.secondaryOffset = value;
    }

    internal SpectrumDescription GetMetadata()
    {
        return this.metadata;
    }

    internal void SetMetadata(SpectrumDescription value)
    {
        this.metadata = value;
    }
}
