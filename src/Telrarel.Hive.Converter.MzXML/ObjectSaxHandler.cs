/*
 * SAX element handler that copies the value attribute of a sha1 element into a TextParameter and
 * passes every other start element to ElementSaxHandler.
 */
using Telrarel.ALROLIA.Common;
using Telrarel.ALROLIA.PWizXML;
using System;

internal sealed class ObjectSaxHandler : ElementSaxHandler
{
    protected TextParameter target;

    protected Action<TextParameter> endAction;

    internal ObjectSaxHandler(TextParameter target) : base(target)
    {
        this.target = target;
    }

    internal ObjectSaxHandler(TextParameter target, Action<TextParameter> endAction) : base(target)
    {
        this.target = target;
        this.endAction = endAction;
    }

    public override bool ShouldCallDelegateStartElementAgain
    {
        get
        {
            return true;
        }
    }

    public override bool ShouldCallEndElementOnEmpty
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// A null target throws before any element is looked at. For sha1, the value attribute is
    /// unescaped and passed to target.Text, or null is passed when the attribute or the attribute
    /// list is missing; the base handler is not called for that element.
    /// </summary>
    public override ISaxStatus startElement(string name, ISaxAttributes attributes)
    {
        if (target == null)
        {
            throw new RawDataAccessException(MessageStore.ALROLIA520009, null, null, new NullReferenceException("CurrentFileDescription == null"), ";unknownCurrentFileDescription=", "startElement", 172);
        }
        AttributeList attributeList = attributes as AttributeList;
        if (name == "sha1")
        {
            string value = attributeList?.GetAttribute("value")?.Value;
            target.Text(value == null ? null : StringUnescaper.Unescape(value));
            return SaxStatus.OK;
        }
        return base.startElement(name, attributes);
    }

    /// <summary>
    /// endAction, when given, runs on every end element, not only sha1. Ending sha1 returns Done;
    /// any other name returns OK.
    /// </summary>
    public override ISaxStatus endElement(string name, ISaxAttributes attributes)
    {
        Action<TextParameter> action = endAction;
        if (action != null)
        {
            action(target);
        }
        if (name == "sha1")
        {
            return SaxStatus.Done;
        }
        return SaxStatus.OK;
    }
}
