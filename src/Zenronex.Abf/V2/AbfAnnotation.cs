/*
 * Holds one annotation's header, type string, byte image, length and serialization flag; only
 * derived classes can set these properties.
 */
using System;

namespace Zenronex.Abf.V2
{
    public class AbfAnnotation
    {
        protected const string _headerForByteStream_ = "[[Raw Byte Stream]]";




        public string Header { get; protected set; }
        public string TypeString { get; protected set; }

        public byte[] Image { get; protected set; }
        public long Length { get; protected set; }
        public bool IsBinarySerialized { get; protected set; }

        protected internal long actualStartPositionOfAnnotationImage { get; protected set; }
    }
}
