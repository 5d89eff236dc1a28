namespace Telrarel.ALROLIA.PWizXML
{
    /// <summary>
    /// The attributes of one element as the reader hands them to a handler; handlers read them
    /// through AttributeList.GetAttribute.
    /// </summary>
    public interface ISaxAttributes
    {
    }
}
