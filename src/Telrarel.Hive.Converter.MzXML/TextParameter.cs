/*
 * CvParamContainer that carries one string, exposed through Text() and Text(string).
 */
using Telrarel.ALROLIA.Common;
using Telrarel.ALROLIA.PWizXML.PWizCV;


#pragma warning disable CS1591
internal sealed class TextParameter : CvParamContainer
{
    private string _tagName;

    /// <summary>
    /// Omitting the argument stores an empty string, not null.
    /// </summary>
    internal TextParameter(string tagName = "")
    {
        Text(tagName);
    }

    /// <summary>
    /// 要素名
    /// </summary>
    protected internal string Text()
    {
        return _tagName;
    }
    /// <summary>
    /// 要素名の設定
    /// </summary>
    protected internal void Text(string value)
    {
        _tagName = value;
    }
}
#pragma warning restore CS1591
