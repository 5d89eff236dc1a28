/*
 * Declares the SAX-style parsing contracts: a handler answers element, text and CDATA callbacks
 * with a status whose flag may hand parsing to a delegate handler.
 */
namespace Telrarel.ALROLIA.PWizXML {
	public interface ISaxAttributeElem {
		string Name { get; }

		System.Type Type { get; }

		string Value { get; }
	}

	public interface ISaxHandler {
		ISaxStatus startElement( string name, ISaxAttributes attrs );

		ISaxStatus endElement( string name, ISaxAttributes attrs );

		ISaxStatus retrieveText( string text );

		ISaxStatus retrieveCData( string text );

		bool ShouldCallDelegateStartElementAgain { get; }

		bool ShouldCallEndElementOnEmpty { get; }

		int version { get; }

		string CurrentElementName { get; }
	}

	public interface ISaxStatus {
		SaxStatusFlags Flag { get; set; }

		ISaxHandler delegateHandler { get; }
	}
}
