/*
 * SAX handler that expects a single msRun start element and copies four of its attributes into a
 * CvParam2. It returns SaxStatus.Done from that first start element, so it reads nothing further.
 */
using System;
using Telrarel.ALROLIA.Common;
using Telrarel.ALROLIA.PWizXML;

#pragma warning disable CS1591
/// <summary>
/// msRun要素の属性を読み取るハンドラ
/// </summary>
internal sealed class SettingsSaxHandler : SaxHandler
{
    private CvParam2 _writer;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="writer">ライター</param>
    internal SettingsSaxHandler(CvParam2 writer)
    {
        this._writer = writer;
    }

    /// <summary>
    /// デリゲートにてstartElement()の再コールを許可するか
    /// </summary>
    public override bool ShouldCallDelegateStartElementAgain
    {
        get
        {
            return true;
        }
    }


    /// <summary>
    /// 開タグ処理
    /// </summary>
    /// <param name="elemName">要素名</param>
    /// <param name="attributes">属性のリスト</param>
    /// <returns>処理ステータス</returns>
    public override ISaxStatus startElement(string elemName, ISaxAttributes attributes)
    {
        if (this._writer == null)
        {
            throw new RawDataAccessException(MessageStore.ALROLIA520005, null, null, new NullReferenceException("TranslationEndHandler._writer"), "errMsgId", "cause");
        }
        // Any other first element name throws, with that name appended to the message.
        if (elemName != "msRun")
        {
            throw new RawDataAccessException(MessageStore.ALROLIA520006, null, "TranslationEndHandler.startElement elemName is wrong: " + elemName, null, "errMsgId", "cause");
        }

        AttributeList xmlAttributes = attributes as AttributeList;
        // rawType goes to SetName, injection to SetText and scanType to SetTypeName; an absent
        // attribute passes null to its setter.
        this._writer.SetName(xmlAttributes?.GetAttribute("rawType")?.Value);
        this._writer.SetText(xmlAttributes?.GetAttribute("injection")?.Value);
        this._writer.SetTypeName(xmlAttributes?.GetAttribute("scanType")?.Value);
        string value = xmlAttributes?.GetAttribute("samplingPeriod")?.Value;
        // samplingPeriod is resolved through CvRegistry.Resolve only when it is present and
        // non-empty; otherwise SetCvid is not called.
        if (!string.IsNullOrEmpty(value))
        {
            _writer.SetCvid(CvRegistry.Resolve(value).aew());
        }
        return SaxStatus.Done;
    }

}
#pragma warning restore CS1591
