namespace Telrarel.ALROLIA.PWizXML
{
    /// <summary>
    /// Base handler interface.
    /// </summary>
    public interface ISaxHandler
    {
        /// <summary>
        /// There are 3 types of message statuses:
        /// - The parent wants you gone after you have finished (like mzML)
        /// - The parent wants your help in case of start elements only.
        /// - no message - parent just wants you to go on working
        /// </summary>
        bool ShouldCallDelegateStartElementAgain { get; }
        /// <summary>
        /// Lets a handler ask for endElement even on an empty element, which produces no separate
        /// end node; false by default.
        /// </summary>
        bool ShouldCallEndElementOnEmpty { get; }
        /// <summary>
        /// Start element callback method.
        /// </summary>
        /// <param name="name">Start element tag name.</param>
        /// <param name="attrs">Tag attributes</param>
        /// <returns>Next handler method.</returns>
        ISaxStatus startElement(string name, ISaxAttributes attrs);


        /// <summary>
        /// End element callback method.
        /// </summary>
        /// <param name="name">End element tag name.</param>
        /// <param name="attrs">Tag attributes</param>
        /// <returns>Next handler method.</returns>
        ISaxStatus endElement(string name, ISaxAttributes attrs);

        /// <summary>
        /// Text callback method. Called when text is found.
        /// </summary>
        /// <param name="text">Text string.</param>
        /// <returns>Next handler method.</returns>
        ISaxStatus retrieveText(string text);

        /// <summary>
        /// CDATA callback method. Called when CDATA is found.
        /// </summary>
        /// <param name="text">CDATA string.</param>
        /// <returns>Next handler method.</returns>
        ISaxStatus retrieveCData(string text);

        /// <summary>
        /// Version number a handler may use to choose between format variants; SaxHandler stores it
        /// without checking the range.
        /// </summary>
        int version { get; }

        /// <summary>
        /// Current tag name.
        /// </summary>
        string CurrentElementName { get; }
    }

    /// <summary>
    /// Base handler class.
    /// This class can be subclassed to handle SAX parsing,
    /// one method for each possible document element type.
    /// The default handling methods return an Ok status. Override them to implement your startElement handler or retrieveText.
    /// There are 3 types of message statuses:
    /// - The parent wants you gone after you have finished (like mzML)
    /// - The parent wants your help in case of start elements only.
    /// - no message - parent just wants you to go on working
    /// </summary>
    public class SaxHandler : ISaxHandler
    {
        private int versionValue;
        private string currentElementName;


        public SaxHandler()
        { }

        virtual protected ISaxStatus defaultElemMethod(string name, ISaxAttributes attrs)
        {
            // Returns a new status every time, so a caller may change the returned Flag without
            // affecting other calls.
            return new SaxStatus(SaxStatusFlags.Ok);
        }

        virtual protected ISaxStatus defaultTextMethod(string text)
        {
            return new SaxStatus(SaxStatusFlags.Ok);
        }

        virtual public ISaxStatus startElement(string name, ISaxAttributes attrs)
        {
            // startElement and endElement share this default, so a subclass that overrides only
            // startElement still gets Ok for end tags.
            return defaultElemMethod(name, attrs);
        }

        virtual public ISaxStatus endElement(string name, ISaxAttributes attrs)
        {
            return defaultElemMethod(name, attrs);
        }

        virtual public ISaxStatus retrieveText(string text)
        {
            return defaultTextMethod(text);
        }

        /// <summary>
        /// CDATA goes through the same default as plain text unless it is overridden.
        /// </summary>
        virtual public ISaxStatus retrieveCData(string text)
        {
            return defaultTextMethod(text);
        }

        /// <summary>
        /// There are 3 types of message statuses:
        /// - The parent wants you gone after you have finished (like mzML)
        /// - The parent wants your help in case of start elements only.
        /// - no message - parent just wants you to go on working
        /// </summary>
        virtual public bool ShouldCallDelegateStartElementAgain
        {
            // False by default: after a Delegate status, the delegate receives the next start
            // element only once.
            get { return false; }
        }

        /// <summary>
        /// There are 3 types of message statuses:
        /// - The parent wants you gone after you have finished (like mzML)
        /// - The parent wants your help in case of start elements only.
        /// - no message - parent just wants you to go on working
        /// </summary>
        virtual public bool ShouldCallEndElementOnEmpty
        {
            get { return false; }
        }

        virtual public int version
        {
            // Holds 0 until someone sets it.
            get { return this.versionValue; }
            set { this.versionValue = value; }
        }

        /// <summary>
        /// Current element name.
        /// </summary>
        public string CurrentElementName
        {
            get { return this.currentElementName; }
            // Only subclasses and this assembly may set it, so handlers outside cannot change what
            // others report as the current element.
            protected internal set { this.currentElementName = value; }
        }
    }
}
