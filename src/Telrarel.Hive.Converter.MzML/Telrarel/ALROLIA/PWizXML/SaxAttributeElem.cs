/*
 * Wraps one XML attribute read from an XmlReader as a read-only name, value type and value, and
 * compares instances by those values.
 */
using System;
using System.Xml;

namespace Telrarel.ALROLIA.PWizXML {
	public class SaxAttributeElem:ISaxAttributeElem {
		#region variables
		readonly string name;
		readonly Type type;
		readonly string value;
		#endregion

		#region Constructor
		internal SaxAttributeElem( XmlReader reader ) {
			this.name = reader.Name;
			// When the reader's node has no value, Type and Value stay null and only Name is set.
			if( reader.HasValue ) {
				this.type = reader.ValueType;
				this.value = reader.Value;
			}
		}
		#endregion

		#region Properties
		public string Name {
			get { return name; }
		}

		public Type Type {
			get { return type; }
		}

		public string Value {
			get { return value; }
		}
		#endregion

		#region Methods
		public override bool Equals( object obj ) {
			SaxAttributeElem elem = obj as SaxAttributeElem;
			// The as-cast makes any object that is not a SaxAttributeElem, including other
			// ISaxAttributeElem implementations, compare unequal.
			return ( elem != null && Name == elem.Name && Type == elem.Type && Value == elem.Value );
		}

		public override int GetHashCode() {
			return Name.GetHashCode() ^ Type.GetHashCode() ^ Value.GetHashCode();
		}

		public override string ToString() {
			return string.Format( "{0}({2});", Name, Type, Value );
		}
		#endregion
	}
}
