// Stand-in for zlib.net's ZOutputStream (ComponentAce), which no registry serves: the members the
// program calls (a write-side inflater over a target stream), handing on to
// System.IO.Compression.ZLibStream.
using System;
using System.IO;
using System.IO.Compression;

namespace zlib
{
    /// <summary>
    /// Inflates the zlib data written to it into the target stream. The compressed bytes are
    /// collected and inflated when the stream is flushed or closed; the target stays open.
    /// </summary>
    public class ZOutputStream : Stream
    {
        private readonly Stream target;
        private readonly MemoryStream compressed = new MemoryStream();
        private bool closed;

        public ZOutputStream(Stream output)
        {
            this.target = output ?? throw new ArgumentNullException(nameof(output));
        }

        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => !this.closed;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public override void Write(byte[] buffer, int offset, int count) => this.compressed.Write(buffer, offset, count);

        /// <summary>Inflates what was written since the last flush into the target.</summary>
        public override void Flush()
        {
            if (this.compressed.Length == 0)
                return;
            this.compressed.Position = 0;
            using (var inflater = new ZLibStream(this.compressed, CompressionMode.Decompress, true))
                inflater.CopyTo(this.target);
            this.compressed.SetLength(0);
            this.target.Flush();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !this.closed)
            {
                this.Flush();
                this.closed = true;
            }
            base.Dispose(disposing);
        }

        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
