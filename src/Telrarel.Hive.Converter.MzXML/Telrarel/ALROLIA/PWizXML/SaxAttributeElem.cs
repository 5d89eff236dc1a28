using System;
using System.Xml;

namespace Telrarel.ALROLIA.PWizXML
{
    public interface ISaxAttributeElem
    {
        string Name { get; }
        Type Type { get; }
        string Value { get; }
    }

    /// <summary>
    /// Implements ISaxAttributeElem that wraps an XmlReader
    /// This is used to reduce the length of the handlers.
    /// </summary>
    public class SaxAttributeElem : ISaxAttributeElem
    {
        private readonly string name;
        private readonly Type type;
        private readonly string value;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="reader">XmlReader to wrap.</param>
        internal SaxAttributeElem(XmlReader reader)
        {
            this.name = reader.Name;
            // Element nodes carry no value, so for them Type and Value stay null; Equals and
            // GetHashCode below must cope with that.
            if (reader.HasValue)
            {
                this.type = reader.ValueType;
                this.value = reader.Value;
            }
        }

        public string Name
        {
            get { return name; }
        }

        public Type Type
        {
            get { return type; }
        }

        public string Value
        {
            get { return value; }
        }

        /// <summary>
        /// Returns whether an object instance is equal to this one.
        /// </summary>
        /// <param name="obj">Other instance.</param>
        /// <returns>True if equal.</returns>
        public override bool Equals(object obj)
        {
            // Uses "as", so a null or foreign type gives false instead of throwing.
            var cmp = obj as SaxAttributeElem;
            return (cmp != null && this.Name == cmp.Name && this.Type == cmp.Type && this.Value == cmp.Value);
        }

        /// <summary>
        /// Returns a hash of this object instance - computing algorithm is the classic XOR.
        /// </summary>
        /// <returns>Hash.</returns>
        public override int GetHashCode()
        {
            // Null members add 0 to the XOR. Name and Value hashing alike makes an element named
            // "x" with value "x" hash to 0 when Type is null.
            return (Name != null ? Name.GetHashCode() : 0) ^ (Type != null ? Type.GetHashCode() : 0) ^ (Value != null ? Value.GetHashCode() : 0);
        }

        public override string ToString()
        {
            // Null members print as empty, e.g. an element "mzML" with no value gives "mzML-=".
            return (string.Format("{0}-{1}={2}", Name, Type, Value));
        }
    }
}
