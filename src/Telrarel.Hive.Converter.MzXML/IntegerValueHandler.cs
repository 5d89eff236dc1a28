/*
 * SAX handler that reads the msLevel attribute of a chromatogram, spectrum or scan element and
 * passes it to a CvScanContext through SetIndex. Other start elements go to the ElementSaxHandler
 * base. The end tag of any of the three element names returns SaxStatus.Done, which ends this
 * handler's span, and every other end tag returns OK.
 */
using Telrarel.ALROLIA.Common;
using Telrarel.ALROLIA.PWizXML;


#pragma warning disable CS1591
/// <summary>
/// chromatogram/spectrum/scan要素のmsLevelを読み取るハンドラ
/// </summary>
internal sealed class IntegerValueHandler : ElementSaxHandler
{
    private CvScanContext _context;

    internal IntegerValueHandler(CvScanContext translationMaker) : base(translationMaker)
    {
        this._context = translationMaker;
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
        // The context is checked on each start element, so a handler built with a null context
        // fails on its first element with RawDataAccessException.
        if (this._context == null)
        {
            throw new RawDataAccessException(MessageStore.ALROLIA520012, null, null, new System.NullReferenceException("GetChromatogramHandler._getm"), "errMsgId", "cause");
        }
        AttributeList xmlAttributes = saxAttributes as AttributeList;
        if (elemName == "chromatogram" || elemName == "spectrum" || elemName == "scan")
        {
            // A missing attribute, or attributes that are not an AttributeList, give null here,
            // and non-numeric text such as "2a" fails TryParse. In either case SetIndex is skipped
            // and the element still returns OK.
            string value = xmlAttributes?.GetAttribute("msLevel")?.Value;
            if (!string.IsNullOrEmpty(value) && int.TryParse(value, out var result))
            {
                _context.SetIndex(result);
            }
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
        // Any of the three names ends the span, so the end tag of a nested element with one of
        // these names also returns Done.
        if (elemName == "chromatogram" || elemName == "spectrum" || elemName == "scan")
        {
            return SaxStatus.Done;
        }
        return SaxStatus.OK;
    }
}
#pragma warning restore CS1591
