using System;

namespace Telrarel.ALROLIA.PWizXML
{
    public enum SaxStatusFlags
    {
        /// <summary>
        /// Tells the parser to keep going with the same handler.
        /// </summary>
        Ok,     /*!< \brief All is good, mom. */
        /// <summary>
        /// Tells the parser this handler has finished its element.
        /// </summary>
        Done,   /*!< \brief I've finished, mom. */
        /// <summary>
        /// Tells the parser to hand over to delegateHandler.
        /// </summary>
        Delegate    /*!< \brief I need help here. */
    }

    public interface ISaxStatus
    {
        SaxStatusFlags Flag { get; set; }
        ISaxHandler delegateHandler { get; }

    }

    /// <summary>
    /// The stuff that's returned by all 3 events of the handlers.
    /// </summary>
    public class SaxStatus : ISaxStatus
    {
        private SaxStatusFlags flag;
        private readonly ISaxHandler handlerDelegate;

        /// <summary>
        /// Passing Delegate here leaves delegateHandler null; use the other constructor for
        /// delegation.
        /// </summary>
        public SaxStatus(SaxStatusFlags flag = SaxStatusFlags.Ok)
        {
            this.Flag = flag;
        }

        public SaxStatus(ISaxHandler @delegate)
        {
            // Always sets Delegate. A null handler is stored as given and not checked.
            this.Flag = SaxStatusFlags.Delegate;
            this.handlerDelegate = @delegate;
        }

        public SaxStatusFlags Flag
        {
            get { return this.flag; }
            set { this.flag = value; }
        }

        public ISaxHandler delegateHandler
        {
            get { return this.handlerDelegate; }
        }

        /// <summary>
        /// Each call creates a new instance; the flag can be changed, so a shared instance could be
        /// altered by one caller for all.
        /// </summary>
        public static SaxStatus OK
        {
            get { return new SaxStatus(SaxStatusFlags.Ok); }
        }

        public static SaxStatus Done
        {
            get { return new SaxStatus(SaxStatusFlags.Done); }
        }

    }
}
