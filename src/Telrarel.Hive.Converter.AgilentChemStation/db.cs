/*
 * Reads an XML configuration document and turns its records into typed values. RecordParser
 * gathers record elements below a given element and turns the item elements inside each record
 * into XmlItem arrays. BuildSummaries then keeps only records holding a matching measurement item
 * and builds one ChannelInfo from each. ChannelInfo picks its fields out of a record's items by
 * kind, and XmlSection reads a second element type with the same child lookups. Element names
 * resolve in a namespace taken from the owning document's root, with a static fallback shared by
 * all instances; TwelveBitValue is a separate uint wrapper held to 0 through 4095.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Telrarel.ALROLIA.Common;

/// <summary>
/// Each instance loads one document. Nested parsers take the namespace from the document that
/// owns the element, and use the static Namespace only for elements outside any document.
/// </summary>
internal class XmlConfigBase
{
    /// <summary>
    /// Overwritten by every constructor call, so elements outside any document resolve in the
    /// namespace of the most recently loaded document, and it stays null before the first load.
    /// </summary>
    protected static XNamespace Namespace;
    protected XDocument document;

    private static XNamespace GetNamespace(XElement element)
    {
        // element.Document is null for an element not attached to an XDocument, and then the
        // static value is used. An attached document whose root lacks the attribute gets the fixed
        // default text instead, not the static value.
        var root = element.Document?.Root;
        if (root == null) return Namespace;
        return root.Attribute(StringLookup.GetString(-1660148145))?.Value ?? StringLookup.GetString(-1660148141);
    }

    protected XmlConfigBase(string path)
    {
        this.document = XDocument.Load(path);
        // XDocument.Load throws on a missing file or malformed XML, leaving Namespace as it was;
        // on success the static Namespace is replaced with this document's value.
        Namespace = this.document.Document.Root?.Attribute(StringLookup.GetString(-1660148145))?.Value ?? StringLookup.GetString(-1660148141);
    }

    internal static class RecordParser
    {
        internal static XmlItem[][] ParseRecords(XElement element)
        {
            // Descendants searches every depth, so a record nested in another is returned on its
            // own, and its items also appear in the outer record's array.
            var records = element.Descendants(GetNamespace(element) + StringLookup.GetString(-1660147892));
            if (records == null)
            {
                return null;
            }
            // Select is lazy: ParseItems, and any exception from an XmlItem constructor, run only
            // when ToArray enumerates the records.
            var itemGroups = records.Select(record => ParseItems(record));
            if (itemGroups == null)
            {
                return null;
            }
            return itemGroups.ToArray();
        }

        internal static ChannelInfo[] BuildSummaries(XmlItem[][] records)
        {
            // A record is kept when at least one of its items passes IsMeasurementItem; document
            // order is kept, and records without such an item produce no ChannelInfo.
            return records.Where(items => items.Any(IsMeasurementItem)).Select(items => new ChannelInfo(items)).ToArray();
        }

        private static XmlItem[] ParseItems(XElement record)
        {
            var elements = record.Descendants(GetNamespace(record) + StringLookup.GetString(-1660143479));
            if (elements == null)
            {
                return null;
            }
            var items = elements.Select(itemElement => new XmlItem(itemElement));
            if (items == null)
            {
                return null;
            }
            return items.ToArray();
        }

        private static bool IsMeasurementItem(XmlItem item)
        {
            // Kind or category must match its lookup text, and the value text must match a third
            // one, all compared case-insensitively under the invariant culture; a null field
            // compares unequal to a non-null lookup string.
            return (string.Equals(item.GetKind(), StringLookup.GetString(-1660143463), StringComparison.InvariantCultureIgnoreCase) || string.Equals(item.GetCategory(), StringLookup.GetString(-1660147857), StringComparison.InvariantCultureIgnoreCase)) && string.Equals(item.GetValueText(), StringLookup.GetString(-1660142616), StringComparison.InvariantCultureIgnoreCase);
        }
    }

    internal sealed class XmlItem
    {
        private readonly string kind;
        private readonly string category;
        private readonly string unit;
        private readonly string valueText;
        private readonly double? numericValue;
        protected internal XmlItem(XElement element)
        {
            // Only the local name is checked, so an item element in any namespace is accepted; any
            // other name raises RawDataAccessException carrying an ArgumentException with the name
            // found.
            if (element.Name.LocalName != StringLookup.GetString(-1660143479)) throw new RawDataAccessException(MessageStore.ALROLIA532004, (Exception)null, (string)null, new ArgumentException(StringLookup.GetString(-1660147882) + element.Name.LocalName), StringLookup.GetString(-1660147913), StringLookup.GetString(-1660147909), 32);
            // Element returns the first direct child with the name, so deeper or repeated children
            // are ignored and a missing child leaves its field null.
            var kindElement = element.Element(GetNamespace(element) + StringLookup.GetString(-1660147808));
            var categoryElement = element.Element(GetNamespace(element) + StringLookup.GetString(-1660147787));
            var unitElement = element.Element(GetNamespace(element) + StringLookup.GetString(-1660147780));
            var valueElement = element.Element(GetNamespace(element) + StringLookup.GetString(-1660147839));
            if (kindElement != null)
            {
                this.kind = kindElement.Value;
            }

            if (categoryElement != null)
            {
                this.category = categoryElement.Value;
            }

            if (unitElement != null)
            {
                this.unit = unitElement.Value;
            }

            if (valueElement != null)
            {
                this.valueText = valueElement.Value;
                double parsed;
                // TryParse uses the current culture; text that does not parse keeps valueText but
                // leaves numericValue null, so a value of n/a is kept as text only.
                if (double.TryParse(this.GetValueText(), out parsed))
                {
                    this.numericValue = parsed;
                }

            }

        }

        internal string GetKind()
        {
            return this.kind;
        }

        internal string GetCategory()
        {
            return this.category;
        }

        internal string GetUnit()
        {
            return this.unit;
        }

        internal string GetValueText()
        {
            return this.valueText;
        }

        internal double? GetNumericValue()
        {
            return this.numericValue;
        }

        /// <summary>
        /// Compares the four text fields with ordinal ==, two nulls counting as equal; numericValue
        /// is left out, as it is derived from valueText.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as XmlItem;
            return other != null && this.GetCategory() == other.GetCategory() && this.GetKind() == other.GetKind() && this.GetValueText() == other.GetValueText() && this.GetUnit() == other.GetUnit();
        }

        public override int GetHashCode()
        {
            // XOR of the same four fields Equals compares, with null as 0, so equal items hash
            // alike.
            return (this.GetCategory()?.GetHashCode() ?? 0) ^ (this.GetKind()?.GetHashCode() ?? 0) ^ (this.GetValueText()?.GetHashCode() ?? 0) ^ (this.GetUnit()?.GetHashCode() ?? 0);
        }

        public override string ToString()
        {
            // Null fields are concatenated as empty text.
            return StringLookup.GetString(-1660147819) + this.GetCategory() + StringLookup.GetString(-1660147811) + this.GetKind() + StringLookup.GetString(-1660148124) + this.GetValueText() + StringLookup.GetString(-1660148114) + this.GetUnit() + StringLookup.GetString(-1660148111);
        }

    }

    internal sealed class XmlSection
    {
        private readonly string name;
        private readonly string text;
        private readonly XElement element;
        protected internal XmlSection(XElement element)
        {
            // Same local-name check as XmlItem, here for the section element name.
            if (element.Name.LocalName != StringLookup.GetString(-1660148103)) throw new RawDataAccessException(MessageStore.ALROLIA532004, (Exception)null, (string)null, new ArgumentException(StringLookup.GetString(-1660147882) + element.Name.LocalName), StringLookup.GetString(-1660147913), StringLookup.GetString(-1660147909), 57);
            this.element = element;
            // Name and text come from the same child names XmlItem reads as kind and category; the
            // element itself is kept for GetElement.
            var nameElement = element.Element(GetNamespace(element) + StringLookup.GetString(-1660147808));
            var textElement = element.Element(GetNamespace(element) + StringLookup.GetString(-1660147787));
            if (nameElement != null)
            {
                this.name = nameElement.Value;
            }

            if (textElement != null)
            {
                this.text = textElement.Value;
            }

        }

        internal string GetName()
        {
            return this.name;
        }

        internal string GetText()
        {
            return this.text;
        }

        internal XElement GetElement()
        {
            return this.element;
        }

        public override bool Equals(object obj)
        {
            var other = obj as XmlItem;
            return other != null && this.GetText() == other.GetCategory() && this.GetName() == other.GetKind();
        }

        public override int GetHashCode()
        {
            return (this.GetText()?.GetHashCode() ?? 0) ^ (this.GetName()?.GetHashCode() ?? 0);
        }

        public override string ToString()
        {
            return StringLookup.GetString(-1660147819) + this.GetText() + StringLookup.GetString(-1660147811) + this.GetName();
        }

    }

}

internal sealed class ChannelInfo
{
    private readonly string label;
    private readonly double wavelength;
    private readonly double bandwidth;
    private readonly bool enabled;
    private readonly double? referenceWavelength;
    private readonly double? referenceBandwidth;
    internal ChannelInfo(XmlConfigBase.XmlItem[] items)
    {
        // Each field comes from the first item whose kind matches its lookup text
        // case-insensitively; later items of the same kind are ignored, and a record with no label
        // item leaves the label null.
        this.label = items.FirstOrDefault(item => string.Equals(item.GetKind(), StringLookup.GetString(-1660142773), StringComparison.InvariantCultureIgnoreCase))?.GetValueText();
        // A wavelength or bandwidth that is missing or does not parse becomes 0. The reference
        // values below stay null in that case.
        this.wavelength = items.FirstOrDefault(item => string.Equals(item.GetKind(), StringLookup.GetString(-1660142754), StringComparison.InvariantCultureIgnoreCase))?.GetNumericValue() ?? default(double);
        this.bandwidth = items.FirstOrDefault(item => string.Equals(item.GetKind(), StringLookup.GetString(-1660142807), StringComparison.InvariantCultureIgnoreCase))?.GetNumericValue() ?? default(double);
        // Enabled only when the matching item's value text equals the same lookup string
        // IsMeasurementItem tests values against; a missing item is compared as the empty string.
        this.enabled = string.Equals(items.FirstOrDefault(item => string.Equals(item.GetKind(), StringLookup.GetString(-1660142791), StringComparison.InvariantCultureIgnoreCase))?.GetValueText() ?? string.Empty, StringLookup.GetString(-1660142616), StringComparison.InvariantCultureIgnoreCase);
        this.referenceWavelength = items.FirstOrDefault(item => string.Equals(item.GetKind(), StringLookup.GetString(-1660142834), StringComparison.InvariantCultureIgnoreCase))?.GetNumericValue();
        this.referenceBandwidth = items.FirstOrDefault(item => string.Equals(item.GetKind(), StringLookup.GetString(-1660142823), StringComparison.InvariantCultureIgnoreCase))?.GetNumericValue();
    }

    internal string GetLabel()
    {
        return this.label;
    }

    /// <summary>
    /// When the label matches the first pattern, each match of the second pattern is replaced by
    /// its first capture group. A record with no label item leaves the label null, and null is
    /// returned.
    /// </summary>
    internal string GetNormalizedLabel()
    {
        if (this.GetLabel() == null || !Regex.IsMatch(this.GetLabel(), StringLookup.GetString(-1660142606))) return this.GetLabel();
        return Regex.Replace(this.GetLabel(), StringLookup.GetString(-1660142653), match => match.Groups[1].Value);
    }

    internal double GetWavelength()
    {
        return this.wavelength;
    }

    internal double GetBandwidth()
    {
        return this.bandwidth;
    }

    internal bool IsEnabled()
    {
        return this.enabled;
    }

    internal double? GetReferenceWavelength()
    {
        return this.referenceWavelength;
    }

    internal double? GetReferenceBandwidth()
    {
        return this.referenceBandwidth;
    }

    public override bool Equals(object obj)
    {
        var other = obj as ChannelInfo;
        // Doubles are compared exactly and the nullable references with lifted ==, where two nulls
        // are equal and null never equals a number.
        return other != null && this.GetLabel() == other.GetLabel() && this.GetWavelength() == other.GetWavelength() && this.GetBandwidth() == other.GetBandwidth() && this.IsEnabled() == other.IsEnabled() && this.GetReferenceWavelength() == other.GetReferenceWavelength() && this.GetReferenceBandwidth() == other.GetReferenceBandwidth();
    }

    public override int GetHashCode()
    {
        // XOR of the same six fields, with a null label and null references counting as 0.
        return (this.GetLabel()?.GetHashCode() ?? 0) ^ this.GetWavelength().GetHashCode() ^ this.GetBandwidth().GetHashCode() ^ this.IsEnabled().GetHashCode() ^ (this.GetReferenceWavelength()?.GetHashCode() ?? 0) ^ (this.GetReferenceBandwidth()?.GetHashCode() ?? 0);
    }

    public override string ToString()
    {
        // Reference values are appended only for enabled channels. A null one formats as empty text.
        return string.Format(StringLookup.GetString(-1660142625), this.GetNormalizedLabel(), this.GetWavelength(), this.GetBandwidth()) + (this.IsEnabled() ? string.Format(StringLookup.GetString(-1660142667), this.GetReferenceWavelength(), this.GetReferenceBandwidth()) : string.Empty);
    }

}

/// <summary>
/// Holds a uint limited to 0 through 4095. The constructor, SetValue and the explicit conversion
/// from uint all throw ArgumentOutOfRangeException above that bound, so for example 4095 is
/// accepted and 4096 throws. The default struct holds 0, which is in range.
/// </summary>
internal struct TwelveBitValue : IConvertible
{
    private uint value;

    public TwelveBitValue(uint value)
    {
        if (value < 0 || 4095 < value) throw new ArgumentOutOfRangeException();
        this.value = value;
    }

    public static uint GetMaxValue()
    {
        return 4095;
    }

    public static uint GetMinValue()
    {
        return 0;
    }

    public uint GetValue()
    {
        return this.value;
    }

    public void SetValue(uint value)
    {
        if (value < 0 || 4095 < value) throw new ArgumentOutOfRangeException();
        this.value = value;
    }

    public static bool IsInRange(uint value)
    {
        if (value < 0 || 4095 < value) return false;
        return true;
    }

    /// <summary>
    /// Only the bounds are tested, so fractional values such as 12.5 count as in range.
    /// </summary>
    public static bool IsInRange(decimal value)
    {
        if (value < decimal.Zero || 4095m < value) return false;
        return true;
    }

    public static explicit operator uint(TwelveBitValue source)
    {
        return source.GetValue();
    }

    public static explicit operator TwelveBitValue(uint source)
    {
        return new TwelveBitValue(source);
    }

    ushort IConvertible.ToUInt16(IFormatProvider provider)
    {
        // The stored value never exceeds 4095, so the unchecked casts to ushort, short and char
        // keep every bit.
        return (ushort)this.GetValue();
    }

    uint IConvertible.ToUInt32(IFormatProvider provider)
    {
        return this.GetValue();
    }

    ulong IConvertible.ToUInt64(IFormatProvider provider)
    {
        return this.GetValue();
    }

    short IConvertible.ToInt16(IFormatProvider provider)
    {
        return (short)this.GetValue();
    }

    int IConvertible.ToInt32(IFormatProvider provider)
    {
        return (int)this.GetValue();
    }

    long IConvertible.ToInt64(IFormatProvider provider)
    {
        return this.GetValue();
    }

    /// <summary>
    /// ToByte and ToSByte throw OverflowException when the value does not fit.
    /// </summary>
    byte IConvertible.ToByte(IFormatProvider provider)
    {
        // Example: 200 fits a byte but throws for sbyte, whose maximum is 127; 300 throws for
        // both.
        return checked((byte)this.GetValue());
    }

    sbyte IConvertible.ToSByte(IFormatProvider provider)
    {
        return checked((sbyte)this.GetValue());
    }

    char IConvertible.ToChar(IFormatProvider provider)
    {
        return (char)this.GetValue();
    }

    float IConvertible.ToSingle(IFormatProvider provider)
    {
        return this.GetValue();
    }

    double IConvertible.ToDouble(IFormatProvider provider)
    {
        return this.GetValue();
    }

    decimal IConvertible.ToDecimal(IFormatProvider provider)
    {
        return this.GetValue();
    }

    bool IConvertible.ToBoolean(IFormatProvider provider)
    {
        // Conversion to bool and DateTime is not supported.
        throw new InvalidCastException();
    }

    DateTime IConvertible.ToDateTime(IFormatProvider provider)
    {
        throw new InvalidCastException();
    }

    string IConvertible.ToString(IFormatProvider provider)
    {
        return string.Format(provider, StringLookup.GetString(-1660145140), this.GetValue());
    }

    object IConvertible.ToType(Type conversionType, IFormatProvider provider)
    {
        // Its own type returns the boxed value; any other target goes through Convert.ChangeType
        // on the uint, which ignores provider and uses the current culture.
        if (conversionType == typeof(TwelveBitValue)) return this;
        return Convert.ChangeType(this.GetValue(), conversionType);
    }

    TypeCode IConvertible.GetTypeCode()
    {
        return TypeCode.Object;
    }
}
