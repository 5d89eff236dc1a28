/*
 * Reads an XML stream one node at a time and forwards each node in SAX style to handler objects,
 * skipping comments and whitespace-only text. A handler can return a Delegate status from
 * startElement to hand control to a child handler. The current handler is kept on a stack and
 * takes control back when the child reports Done. A second stack of open element names checks each
 * end tag against the open element and keeps the current element name up to date. Empty elements
 * can be reported as a start followed by an end. Dispose or the finalizer releases the underlying
 * reader once.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Linq;

internal sealed class SaxXmlReader : IDisposable
{
    /// <summary>
    /// XmlReader drops comments and whitespace-only nodes, so handlers receive only elements, text
    /// and CDATA from the switch below.
    /// </summary>
    private readonly XmlReaderSettings settings = new XmlReaderSettings() { IgnoreComments = true, IgnoreWhitespace = true };
    private XmlReader reader;
    private string currentElementName;
    private Telrarel.ALROLIA.PWizXML.ISaxAttributes currentAttributes;
    /// <summary>
    /// Makes ReleaseReader run its disposal once; a second call returns at once.
    /// </summary>
    private bool disposedOnce;
    /// <summary>
    /// Handlers suspended by a Delegate status, with the most recent on top.
    /// </summary>
    private Stack<Telrarel.ALROLIA.PWizXML.SaxHandler> handlerStack = new Stack<Telrarel.ALROLIA.PWizXML.SaxHandler>();
    /// <summary>
    /// Names of open elements; the top entry is the current element name.
    /// </summary>
    private Stack<string> currentElementStack = new Stack<string>();
    internal SaxXmlReader(FileStream inStream)
    {
        reader = XmlReader.Create(inStream, settings);
    }

    internal string GetCurrentElementName() => currentElementName;
    private void SetCurrentElementName(string value) => currentElementName = value;

    internal Telrarel.ALROLIA.PWizXML.ISaxAttributes GetCurrentAttributes() => currentAttributes;

    private void SetCurrentAttributes(Telrarel.ALROLIA.PWizXML.ISaxAttributes value) => currentAttributes = value;

    protected void ReleaseReader(bool disposing)
    {
        if (disposedOnce)
        {
            return;
        }

        reader.Dispose();
        disposedOnce = true;
    }

    public void Dispose()
    {
        ReleaseReader(true);
        GC.SuppressFinalize(this);
    }

    ~SaxXmlReader()
    {
        ReleaseReader(false);
    }

    /// <summary>
    /// Reading stops at the end of input or when the outermost handler returns Done. initialHandler
    /// is reassigned locally as control moves between handlers, so the caller's reference is not
    /// changed.
    /// </summary>
    internal void ReadNodes(Telrarel.ALROLIA.PWizXML.SaxHandler initialHandler)
    {
        while (reader.Read())
        {
            XmlNodeType xmlNodeType = reader.NodeType;
            AttributeList attrs = null;
            // Attributes are collected before the switch. EndElement nodes have none, so attrs
            // stays null for them, while an empty element passes its own attributes to endElement
            // as well.
            if (reader.HasAttributes)
            {
                attrs = new AttributeList(Enumerable.Range(0, reader.AttributeCount)
                    .Select(GetAttribute)
                    .Cast<Telrarel.ALROLIA.PWizXML.ISaxAttributeElem>());
                SetCurrentAttributes(attrs);
                // GetAttribute leaves the reader on an attribute node, so it is moved back so that
                // NodeType, Name and IsEmptyElement describe the element again.
                reader.MoveToElement();
            }

            string textData = null;
            // Only text-bearing nodes such as Text and CDATA use this value below.
            if (reader.HasValue)
            {
                textData = reader.Value;
            }

            Telrarel.ALROLIA.PWizXML.ISaxStatus status = null;
            switch (reader.NodeType)
            {
                case XmlNodeType.Element:
                {
                    currentElementStack.Push(reader.Name);
                    string startName;
                    SetCurrentElementName(startName = reader.Name);
                    initialHandler.CurrentElementName = startName;
                    status = initialHandler.startElement(reader.Name, attrs);
                    // Delegate: the current handler is stacked and the child takes over with the
                    // same version value. The child is asked to handle this start tag again only
                    // if it requests that.
                    if (status.Flag == Telrarel.ALROLIA.PWizXML.SaxStatusFlags.Delegate)
                    {
                        handlerStack.Push(initialHandler);
                        int tempSaxHandler_version = initialHandler.version;
                        initialHandler = (status.delegateHandler as Telrarel.ALROLIA.PWizXML.SaxHandler);
                        initialHandler.version = tempSaxHandler_version;
                        if (initialHandler.ShouldCallDelegateStartElementAgain)
                        {
                            status = initialHandler.startElement(reader.Name, attrs);
                        }
                    }

                    // Call end element as well if it is empty
                    if (reader.IsEmptyElement)
                    {
                        // Without end notification, the name pushed above is popped here at once.
                        // Otherwise control falls through to the EndElement case with this
                        // element's name and attributes.
                        if (!initialHandler.ShouldCallEndElementOnEmpty)
                        {
                            currentElementStack.Pop();
                            SetCurrentElementName(currentElementStack.Count == 0
                                ? null
                                : currentElementStack.Peek());
                            break;
                        }
                    }
                    else
                    {
                        // A non-empty element stays open until its own EndElement node arrives.
                        break;
                    }

                    goto case XmlNodeType.EndElement;
                }

                case XmlNodeType.EndElement:
                {
                    string elementName;
                    // A closing name that differs from the open element throws; the check is
                    // skipped when no element is recorded.
                    if (GetCurrentElementName() != null && GetCurrentElementName() != reader.Name)
                    {
                        elementName = reader.Name;
                        throw new Telrarel.ALROLIA.Common.RawDataAccessException(Telrarel.ALROLIA.Common.MessageStore.ALROLIA520001, null, "UnMatch Element:" + elementName + "-" + GetCurrentElementName(), null, "178bc018,07015bc7,2e4c418,a0944500,70022bd7,66988d61,b9c94c19,10e8e94c,a22a9632,48322033,73bc818c,1bbbf704,8b298d5,5680dd17,9ae11f74,8bd04ddc,2bafe13e,1,a,c,12,d,22,23,11,38,61,84,f,73,81,1d,3a,faa53d3b,f200e,49,51,aa,e,14,15,7,2f,5e,6c,49,51,b7,fc91bb93,ac4ce1b0,94410110,ba89f76c,e672ab61,4e2ec7bf,6fca9836,ee22b36f,26792223,de5a460d,acde359c,418ec784,76f5fa79,7b6ae21a,b8f3e7c6,7c5764d4,b0ea8c1c,21c01404,46204147,2d65e632,e95b428,2cda077c,33,c679f6dd,9acb5d1f,ce5de0b3,2870ecfb,527b5397,4ae216ab,cad13f63,8094dfaf,a11bcdd3,d3cda967,deb502f,98,33aa6f4d,36586334,85e78b5f,f0472e1b,71,6a8adcce,6c2228e8,7ab22eff,67bc7309,8228af99,8c360d4a,bbfd3cd9,b2a04232,d6f1e493,92d6e716,88,9061d15c,e5cb5ffa,2210a165,27079a9e,3b1b542c,6b4634f3,7c54f84d,551f55a8,d,11,1e,24,3c,42,9,4c,6,7c,78,30,75,74,34,3f,1b,7a,7b,37,3e,3b,66,54,4e,44,71,5f,4,7d,5,8,53,3d,1c,20,1a,13,28,58,17,f,5c,0,28,8be8be9b,2ee77f59,fa994ebf,87ab32fd,c2c64ab6,c94f92da,52096108,be07e6b9,8054a478,96dfa05b,6b20f789,6ef26916,459e0f54,2d4ee1cc,e989350,83e63d07,1b043987,803ac834,3d17d4ee,bdd67e2b,60a25e8a,b828f3b7,e8901256,a926cbde,75eb4f9c,e17acb73,8a2ad32c,4265c084,1d62e68a,b,1,3f,37,5,46,71,1a,18,4c,13,24,2b,26,20,4b,54,a,3,4,44,8,2b88c34d,3fbf0d63,46e22a2d,151c2240,1d946b93,2a9b637b,a34fdb35,26df7b56,e7767b7b,90e00063,aac06f35,ec908394,e7f085ec,e01aea29,31f9a3d2,c78a3136,498de350,fa25782b,f4885261,8eb41d1e,d5b609f5,94ba9e4e,d1ef83e3,3c59bef9,8f7ee589,bd4b87d9,180bb346,2466bf92,2a3a4482,8eb43d41,e780f733,e3e12c7b,d9031e,47,87,f,16,33,ae,a,38d139a2,f0caec72,5fa5178d,14e1418f,58b6741f,8c7a5358,7b13c55f,9c43ef5d,15b23b45,3a61b820,84baa355,a6e6bc26,4bc2e197,d28d05a1,8e18c7e9,9894ef9f,d6cdb12a,26c622c,1b15ea25,9156c059,5d4da007,ccdd24ee,7a64b4d4,d8619060,c3072f98", EncodedStrings.Resolve(-29933062), 94);
                    }

                    // Example: with the stack holding root and then spectrum, closing spectrum
                    // pops it and root becomes the current name; with an empty stack the name is
                    // simply cleared.
                    if (currentElementStack.Count > 0)
                    {
                        currentElementStack.Pop();
                        SetCurrentElementName(currentElementStack.Count == 0
                            ? null
                            : currentElementStack.Peek());
                    }
                    else
                    {
                        SetCurrentElementName(null);
                    }

                    SetCurrentAttributes(null);
                    // The handler's CurrentElementName is cleared after endElement, so it stays
                    // null until the next start tag.
                    status = initialHandler.endElement(reader.Name, attrs);
                    initialHandler.CurrentElementName = null;
                    break;
                }

                case XmlNodeType.Text:
                {
                    status = initialHandler.retrieveText(textData);
                    break;
                }

                case XmlNodeType.CDATA:
                {
                    status = initialHandler.retrieveCData(textData);
                    break;
                }

                // These node kinds produce no handler call and leave status null, so the handler
                // stack is untouched.
                case XmlNodeType.None:
                case XmlNodeType.Attribute:
                case XmlNodeType.EntityReference:
                case XmlNodeType.Entity:
                case XmlNodeType.ProcessingInstruction:
                case XmlNodeType.Comment:
                case XmlNodeType.Document:
                case XmlNodeType.DocumentType:
                case XmlNodeType.DocumentFragment:
                case XmlNodeType.Notation:
                case XmlNodeType.Whitespace:
                case XmlNodeType.SignificantWhitespace:
                case XmlNodeType.XmlDeclaration:
                    break;
            }

            // Done from a delegated handler returns control to the handler below it on the stack;
            // Done from the outermost handler ends the read loop before the end of input.
            if (status != null && status.Flag == Telrarel.ALROLIA.PWizXML.SaxStatusFlags.Done)
            {
                if (handlerStack.Count == 0)
                {
                    break;
                }

                initialHandler = handlerStack.Pop();
            }
        }
    }

    /// <summary>
    /// Positions the reader on attribute i and builds the element from it; ReadNodes calls it for
    /// indexes 0 to AttributeCount minus 1.
    /// </summary>
    private Telrarel.ALROLIA.PWizXML.SaxAttributeElem GetAttribute(int i)
    {
        reader.MoveToAttribute(i);
        return new Telrarel.ALROLIA.PWizXML.SaxAttributeElem(reader);
    }
}
