/// <summary>
/// Holds a source and a destination string, both empty by default, on top of what the
/// CvParamContainer base carries; the constructor passes both through the setters, which store the
/// values unchanged.
/// </summary>
internal sealed class SourceDestinationRecord : CvParamContainer
{
    private string source;
    private string destination;

    internal SourceDestinationRecord(string source = "", string destination = "")
    {
        SetSource(source);
        SetDestination(destination);
    }

    internal string GetSource()
    {
        return source;
    }

    internal void SetSource(string value)
    {
        source = value;
    }

    internal string GetDestination()
    {
        return destination;
    }

    internal void SetDestination(string value)
    {
        destination = value;
    }
}
