/*
 * Mutable holder that pairs a CVID with one string value.
 */
using Telrarel.ALROLIA.PWizXML.PWizCV;


#pragma warning disable CS1591
internal sealed class CvTermInfo
{
    private CVID _cvId;
    private string _value;

    /// <summary>
    /// The accession argument is what Value later returns; both fields can be replaced through
    /// their setters.
    /// </summary>
    internal CvTermInfo(CVID cvID, string accession)
    {
        this.CvId(cvID);
        this.Value(accession);
    }

    internal CVID CvId()
    {
        return _cvId;
    }

    internal void CvId(CVID value)
    {
        _cvId = value;
    }

    internal string Value()
    {
        return _value;
    }

    internal void Value(string value)
    {
        _value = value;
    }
}
#pragma warning restore CS1591
