/*
 * Reads the mzML elements that carry params and binary arrays into the reader's ParamContainer
 * objects, one SAX handler per kind of element. ParamContainerHandler.AddParam is the shared step:
 * a cvParam becomes a CVID through CvTermTable.Find, a param group reference becomes a ParamGroup,
 * and a userParam is accepted and dropped. ParamListHandler and BinaryDataHandler return Done at
 * the end of their own element. The NestedListHandler subclasses count depth and return Done at
 * the end tag they meet at depth zero. BinaryDataHandler gathers the Base64 text of its binary
 * element and, at that element's end, decodes it through Decode, which turns the array's
 * compression and data-type params into ArrayLoader options and checks the value count.
 */
using System;
using System.Text;
using Telrarel.ALROLIA.Common;
using Telrarel.ALROLIA.PWizXML;
using CVID = Telrarel.ALROLIA.PWizXML.PWizCV.CVID;

namespace Telrarel.ALROLIA.MzMLReader
{
    /// <summary>
    /// The element and attribute names the handler bases below read (mzML 1.1 schema). These bases are
    /// written for this build; the parser's own names stay behind StringResources.
    /// </summary>
    internal static class MzMLSchema
    {
        internal const string CvParam = "cvParam", UserParam = "userParam", ParamGroupRef = "referenceableParamGroupRef";
        internal const string Accession = "accession", Value = "value", UnitAccession = "unitAccession", Ref = "ref", Id = "id";
        internal const string BinaryDataArray = "binaryDataArray", Binary = "binary", ArrayLength = "arrayLength";
    }

    /// <summary>Base of the handlers of elements that hold cvParams: it reads those into Target.</summary>
    internal class ParamContainerHandler : SaxHandler
    {
        internal ParamContainerHandler(ParamContainer target)
        {
            Target = target;
        }

        internal ParamContainer Target { get; }

        public override ISaxStatus startElement(string localName, ISaxAttributes attributes)
        {
            // A null Target, or any element AddParam does not know, throws ALROLIA522002 naming
            // that element.
            if (Target != null && AddParam(Target, localName, attributes))
                return SaxStatus.OK;
            throw new RawDataAccessException(MessageStore.ALROLIA522002, null, localName);
        }

        /// <summary>
        /// Reads a cvParam (term, value and unit) or a param group reference into the container; a
        /// userParam is accepted and left out. False for any other element.
        /// </summary>
        internal static bool AddParam(ParamContainer target, string localName, ISaxAttributes attributes)
        {
            // Attributes that are not an AttributeList leave attrs null, so every lookup below
            // gives null: a cvParam is then stored as CVID_Unknown with a null value.
            AttributeList attrs = attributes as AttributeList;
            switch (localName)
            {
                case MzMLSchema.CvParam:
                    // Find maps "MS:1000521" to CVID 1000521 and "UO:0000010" to 100000010; an
                    // unrecognised or missing accession or unit falls back to CVID_Unknown.
                    CvTermTable term = CvTermTable.Find(attrs?.GetAttribute(MzMLSchema.Accession)?.Value);
                    target.AddCVParam(term?.GetCvid() ?? CVID.CVID_Unknown, attrs?.GetAttribute(MzMLSchema.Value)?.Value,
                        CvTermTable.Find(attrs?.GetAttribute(MzMLSchema.UnitAccession)?.Value)?.GetCvid() ?? CVID.CVID_Unknown);
                    return true;
                case MzMLSchema.ParamGroupRef:
                    // The ref is percent-decoded ("%20" becomes a space), and the null-conditional
                    // chain gives a null id when the attribute is missing. The new ParamGroup
                    // takes the thread's ParamGroup.Referenceable when it is built, so that
                    // dictionary must be set before this runs. The named group's params are looked
                    // up only when queried.
                    target.SetParamGroupRef(new ParamGroup(attrs?.GetAttribute(MzMLSchema.Ref)?.Value.UrlDecode(), string.Empty, string.Empty));
                    return true;
                case MzMLSchema.UserParam:
                    // True keeps the caller from throwing, but the userParam's content is not
                    // stored.
                    return true;
                default:
                    return false;
            }
        }
    }

    /// <summary>Reads the params of one named element, and finishes at its end.</summary>
    internal sealed class ParamListHandler : ParamContainerHandler
    {
        private readonly string elementName;

        internal ParamListHandler(string elementName, ParamContainer target) : base(target)
        {
            this.elementName = elementName;
        }

        public override bool ShouldCallDelegateStartElementAgain => true;

        public override bool ShouldCallEndElementOnEmpty => true;

        /// <summary>
        /// The element's own start is accepted without reading its attributes. Any child goes to
        /// the base, so a child that AddParam does not know throws.
        /// </summary>
        public override ISaxStatus startElement(string localName, ISaxAttributes attributes)
            => localName == elementName ? SaxStatus.OK : base.startElement(localName, attributes);

        /// <summary>
        /// Only the element's own end returns Done; ends of its cvParams return OK.
        /// </summary>
        public override ISaxStatus endElement(string localName, ISaxAttributes attributes)
            => localName == elementName ? SaxStatus.Done : SaxStatus.OK;
    }

    /// <summary>
    /// Base of the handlers that take over inside a list element (not shown its start): they count the
    /// depth and finish at the list's own end.
    /// </summary>
    internal abstract class NestedListHandler : SaxHandler
    {
        /// <summary>
        /// Counts the elements open since this handler took over; at zero the next end tag is the
        /// list's own.
        /// </summary>
        private int depth;

        public override bool ShouldCallEndElementOnEmpty => true;

        public override ISaxStatus startElement(string localName, ISaxAttributes attributes)
        {
            // Start gets the depth before the increment and End the depth after the decrement, so
            // both see the same number. Trace: item start Start(0), cvParam start Start(1),
            // cvParam end End(1), item end End(0), then the list end arrives at depth 0 and
            // returns Done.
            Start(depth++, localName, attributes);
            return SaxStatus.OK;
        }

        public override ISaxStatus endElement(string localName, ISaxAttributes attributes)
        {
            // The list's start was not seen here, so its end is the only end tag met at depth
            // zero.
            if (depth == 0)
                return SaxStatus.Done;
            End(--depth);
            return SaxStatus.OK;
        }

        protected abstract void Start(int depth, string localName, ISaxAttributes attributes);

        protected virtual void End(int depth)
        {
        }
    }

    /// <summary>The controlled vocabularies the file names; the terms are known by accession, so they are passed over.</summary>
    internal sealed class CvListHandler : NestedListHandler
    {
        protected override void Start(int depth, string localName, ISaxAttributes attributes)
        {
        }
    }

    /// <summary>Reads each referenceable param group of the list and hands it on when it ends.</summary>
    internal sealed class ReferenceableParamGroupHandler : NestedListHandler
    {
        private readonly Action<ReferenceableParamGroup> add;
        private ReferenceableParamGroup group;
        /// <summary>
        /// The group passed in is used for the first item only. It is cleared after use, so every
        /// later item gets a new group.
        /// </summary>
        private ReferenceableParamGroup next;

        internal ReferenceableParamGroupHandler(ReferenceableParamGroup group, Action<ReferenceableParamGroup> add)
        {
            this.next = group;
            this.add = add;
        }

        protected override void Start(int depth, string localName, ISaxAttributes attributes)
        {
            // Depth one and below are the item's children, read into the current group.
            if (depth > 0)
            {
                AddParam(localName, attributes);
                return;
            }
            group = next ?? new ReferenceableParamGroup(string.Empty);
            next = null;
            // The id attribute, percent-decoded, replaces any id the group already had.
            group.SetId((attributes as AttributeList)?.GetAttribute(MzMLSchema.Id)?.Value.UrlDecode());
        }

        private void AddParam(string localName, ISaxAttributes attributes) => ParamContainerHandler.AddParam(group, localName, attributes);

        protected override void End(int depth)
        {
            // Each top-level item is handed on once, at its own end, after all its params are
            // read.
            if (depth == 0)
                add(group);
        }
    }

    /// <summary>Reads the params of an instrument's components (source, analyzer, detector) into one list.</summary>
    internal sealed class ComponentListHandler : NestedListHandler
    {
        private readonly ParamContainer componentList;

        internal ComponentListHandler(ParamContainer componentList)
        {
            this.componentList = componentList;
        }

        /// <summary>
        /// AddParam's result is ignored, so the component elements themselves and any unknown
        /// element pass silently; the cvParams of every component land in the one list.
        /// </summary>
        protected override void Start(int depth, string localName, ISaxAttributes attributes)
            => ParamContainerHandler.AddParam(componentList, localName, attributes);
    }

    /// <summary>Reads one binary data array: its params, then its Base64 text, which it decodes at the end.</summary>
    internal sealed class BinaryDataHandler : ParamContainerHandler
    {
        private readonly BinaryDataArray array;
        private readonly ParamContainer owner;
        private readonly StringBuilder text = new StringBuilder();
        /// <summary>
        /// Stays -1 while no numeric arrayLength attribute has been read; then DefaultArrayLength
        /// is used.
        /// </summary>
        private int arrayLength = -1;

        /// <summary>The spectrum's or chromatogram's length, used when the array gives none.</summary>
        internal int DefaultArrayLength;

        internal BinaryDataHandler(BinaryDataArray array, ParamContainer owner) : base(array)
        {
            this.array = array;
            this.owner = owner;
        }

        public override bool ShouldCallDelegateStartElementAgain => true;

        public override bool ShouldCallEndElementOnEmpty => true;

        public override ISaxStatus startElement(string localName, ISaxAttributes attributes)
        {
            if (localName == MzMLSchema.BinaryDataArray)
            {
                string length = (attributes as AttributeList)?.GetAttribute(MzMLSchema.ArrayLength)?.Value;
                // A missing or non-numeric arrayLength leaves the previous value, so "abc" keeps
                // -1.
                if (int.TryParse(length, out int value))
                    arrayLength = value;
                return SaxStatus.OK;
            }
            if (localName == MzMLSchema.Binary)
            {
                // Cleared at the binary start, so whitespace text met among the params before it
                // is dropped.
                text.Clear();
                return SaxStatus.OK;
            }
            return base.startElement(localName, attributes);
        }

        public override ISaxStatus retrieveText(string value)
        {
            // Each call's text is appended, so text delivered over several calls is joined before
            // decoding.
            text.Append(value);
            return SaxStatus.OK;
        }

        public override ISaxStatus endElement(string localName, ISaxAttributes attributes)
        {
            if (localName == MzMLSchema.Binary)
                array.SetData(Decode(array, text.ToString(), arrayLength < 0 ? DefaultArrayLength : arrayLength));
            return localName == MzMLSchema.BinaryDataArray ? SaxStatus.Done : SaxStatus.OK;
        }

        /// <summary>
        /// Decodes Base64 text as the array's params say: 32/64-bit float or integer, little-endian, no or
        /// zlib compression, or MS-Numpress (linear, pic, slof; each optionally after zlib). The value
        /// count must equal expectedCount.
        /// </summary>
        internal static Array Decode(ParamContainer param, string base64, int expectedCount)
        {
            var options = new ArrayLoader.LoadOptions();
            // GetCVParams matches through IsA, so only terms recorded under compression type in
            // CvTermTable are seen. They are applied in order, and a later param overwrites an
            // earlier setting of the same kind.
            foreach (CvParam compression in param.GetCVParams(CVID.MS_binary_data_compression_type))
            {
                switch (compression.GetCvid())
                {
                    case CVID.MS_no_compression: break;
                    case CVID.MS_zlib_compression: options.SetCompression(ArrayLoader.Compression.Zlib); break;
                    case CVID.MS_MS_Numpress_linear_prediction_compression: options.SetDataKind(ArrayLoader.DataKind.NumpressLinear); break;
                    case CVID.MS_MS_Numpress_positive_integer_compression: options.SetDataKind(ArrayLoader.DataKind.NumpressPic); break;
                    case CVID.MS_MS_Numpress_short_logged_float_compression: options.SetDataKind(ArrayLoader.DataKind.NumpressSlof); break;
                    case CVID.MS_MS_Numpress_linear_prediction_compression_followed_by_zlib_compression:
                        options.SetDataKind(ArrayLoader.DataKind.NumpressLinear);
                        options.SetCompression(ArrayLoader.Compression.Zlib);
                        break;
                    case CVID.MS_MS_Numpress_positive_integer_compression_followed_by_zlib_compression:
                        options.SetDataKind(ArrayLoader.DataKind.NumpressPic);
                        options.SetCompression(ArrayLoader.Compression.Zlib);
                        break;
                    case CVID.MS_MS_Numpress_short_logged_float_compression_followed_by_zlib_compression:
                        options.SetDataKind(ArrayLoader.DataKind.NumpressSlof);
                        options.SetCompression(ArrayLoader.Compression.Zlib);
                        break;
                    default:
                        // Any other descendant of compression type stops decoding with
                        // ALROLIA520015.
                        throw new RawDataAccessException(MessageStore.ALROLIA520015, null, compression.GetCvid().ToString());
                }
            }
            // With no data-type param, GetCVParamChild gives CVID_Unknown, which reaches the
            // default and throws ALROLIA520016. With several, only the first is used.
            CVID dataType = param.GetCVParamChild(CVID.MS_binary_data_type).GetCvid();
            switch (dataType)
            {
                case CVID.MS_32_bit_float: options.SetPrecision(ArrayLoader.Precision.Bits32); break;
                case CVID.MS_64_bit_float: options.SetPrecision(ArrayLoader.Precision.Bits64); break;
                case CVID.MS_32_bit_integer:
                    options.SetPrecision(ArrayLoader.Precision.Bits32);
                    options.SetValueKind(ArrayLoader.ValueKind.Integer);
                    break;
                case CVID.MS_64_bit_integer:
                    options.SetPrecision(ArrayLoader.Precision.Bits64);
                    options.SetValueKind(ArrayLoader.ValueKind.Integer);
                    break;
                default:
                    throw new RawDataAccessException(MessageStore.ALROLIA520016, null, dataType.ToString());
            }
            // Trim removes the newlines and indentation around the element text before decoding.
            Array values = new ArrayLoader(options).DecodeBase64(base64.Trim());
            // For example, 10 decoded values against an expected 12 throws with "10 != 12".
            if (values.Length != expectedCount)
                throw new RawDataAccessException(MessageStore.ALROLIA520014, null, values.Length + " != " + expectedCount);
            return values;
        }
    }
}
