/*
 * Holds a header string and an image byte array; code outside the assembly can read both, but only
 * assembly code can set them.
 */
using Telrarel.BRANOTOR;

namespace Telrarel.BRANOTOR
{
    public class AnnotationImageWithName
    {
        private string header;
        private byte[] image;

        public AnnotationImageWithName()
        {
        }

        public string Header => this.header;
        internal void SetHeader(string value) => this.header = value;

        public byte[] Image => this.image;
        internal void SetImage(byte[] value) => this.image = value;
    }
}
