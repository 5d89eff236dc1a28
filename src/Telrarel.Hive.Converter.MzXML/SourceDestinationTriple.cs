/// <summary>
/// Same shape as the two-string record, with a third output string: all three default to empty and
/// pass through the setters unchanged, so a null argument is stored as null, and the
/// CvParamContainer base supplies the rest.
/// </summary>
internal sealed class SourceDestinationTriple : CvParamContainer
{
    private string source;
    private string destination;
    private string output;

    internal SourceDestinationTriple(string source = "", string destination = "", string output = "")
    {
        SetSource(source);
        SetDestination(destination);
        SetOutput(output);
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

    internal string GetOutput()
    {
        return output;
    }

    internal void SetOutput(string value)
    {
        output = value;
    }
}
