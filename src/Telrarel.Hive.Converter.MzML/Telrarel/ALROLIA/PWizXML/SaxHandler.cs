/*
 * Provides a do-nothing base handler. Start and end element callbacks route to defaultElemMethod,
 * and text and CDATA callbacks route to defaultTextMethod, each of which returns an Ok status. A
 * subclass therefore overrides only the callbacks it cares about, or one of the two defaults to
 * change them all at once.
 */
namespace Telrarel.ALROLIA.PWizXML {
	public class SaxHandler: ISaxHandler {
		#region Constructor
		public SaxHandler() {}
		#endregion

		#region Methods
		protected virtual ISaxStatus defaultElemMethod( string name, ISaxAttributes attrs ) {
			return new SaxStatus( SaxStatusFlags.Ok );
		}

		protected virtual ISaxStatus defaultTextMethod( string text ) {
			return new SaxStatus( SaxStatusFlags.Ok );
		}
		#endregion

		#region ISaxHandler メンバ
		public virtual ISaxStatus startElement( string name, ISaxAttributes attrs ) {
			return defaultElemMethod( name, attrs );
		}

		public virtual ISaxStatus endElement( string name, ISaxAttributes attrs ) {
			return defaultElemMethod( name, attrs );
		}

		public virtual ISaxStatus retrieveText( string text ) {
			return defaultTextMethod( text );
		}

		public virtual ISaxStatus retrieveCData( string text ) {
			return defaultTextMethod( text );
		}

		/// <summary>
		/// Both flags return false here; a subclass overrides one to opt in to that behaviour.
		/// </summary>
		public virtual bool ShouldCallDelegateStartElementAgain {
			get { return false; }
		}

		public virtual bool ShouldCallEndElementOnEmpty {
			get { return false; }
		}

		public virtual int version { get; set; } = 0;

		/// <summary>
		/// <para>Exact Japanese: 現在処理中の要素の名称</para>
		/// <para>Exact English: Name of current handling element</para>
		/// </summary>
		public string CurrentElementName { get; protected internal set; } = null;
		#endregion
	}
}
