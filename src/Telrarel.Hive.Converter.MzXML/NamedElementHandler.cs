/*
 * SAX handler scoped to one element name given at construction. Its own start tag is accepted with
 * OK, and every other start tag is passed to the ElementSaxHandler base along with the
 * CvParamContainer. Its matching end tag returns Done, and all other end tags return OK.
 */
using Telrarel.ALROLIA.PWizXML;


#pragma warning disable CS1591
/// <summary>
/// 指定された要素名の開始から終了までを処理するハンドラ
/// </summary>
internal sealed class NamedElementHandler : ElementSaxHandler
{
    private string _startElem;

    internal NamedElementHandler(string startElem, CvParamContainer handler) : base(handler)
    {
        this._startElem = startElem;
    }

    /// <summary>
    /// デリゲートにてstartElement()の再コール
    /// </summary>
    public override bool ShouldCallDelegateStartElementAgain
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Emptyにて呼ばれたendElement()を許可するか
    /// </summary>
    public override bool ShouldCallEndElementOnEmpty
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// 開タグ
    /// </summary>
    /// <param name="elemName">要素名</param>
    /// <param name="saxAttributes">属性のリスト</param>
    /// <returns>処理ステータス</returns>
    public override ISaxStatus startElement(string elemName, ISaxAttributes saxAttributes)
    {
        // Names are compared with ordinal, case-sensitive string equality, so "Scan" does not
        // match "scan".
        if (elemName == this._startElem)
        {
            return SaxStatus.OK;
        }
        return base.startElement(elemName, saxAttributes);
    }
    /// <summary>
    /// 閉タグ
    /// </summary>
    /// <param name="elemName">要素名</param>
    /// <param name="saxAttributes">属性のリスト</param>
    /// <returns>処理ステータス</returns>
    public override ISaxStatus endElement(string elemName, ISaxAttributes saxAttributes)
    {
        // The first end tag with this name returns Done, even when elements of the same name are
        // nested inside.
        if (elemName == _startElem)
        {
            return SaxStatus.Done;
        }
        return SaxStatus.OK;
    }
}
#pragma warning restore CS1591
