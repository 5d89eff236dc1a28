using System;
using System.IO;

namespace Telrarel.BRANOTOR
{
    /// <summary>
    /// Base of the blocks of a BRANOTOR measurement (header, FLS, FHS, RDS, VLS, PDS, MMH).
    /// A block sits at fpos in the file; a block built with a parent follows right after it, and
    /// the parent's next is set to it. A block holds either a raw image of len bytes (img) or one
    /// VL_Data record (image).
    /// </summary>
    public abstract class ALROLIAMfileDataBlock
    {
        /// <summary>
        /// Positions of the sections of the measurement written or read last; FLS stores them.
        /// </summary>
        internal static long fpos_FHS = -1, fpos_FLS = -1, fpos_RDS = -1, fpos_VLS = -1, fpos_PDS = -1;

        internal long fpos;
        internal int len;
        internal long actualLen;
        internal byte[] img;
        internal VL_Data image;
        internal ALROLIAMfileDataBlock parent;
        internal ALROLIAMfileDataBlock next;
        internal ALROLIAMfileDataAccess facc;

        internal ALROLIAMfileDataBlock(int len, ALROLIAMfileDataAccess f, ALROLIAMfileDataBlock parent)
        {
            this.len = len;
            this.facc = f;
            this.parent = parent;
            if (parent != null)
            {
                parent.next = this;
                this.fpos = parent.fpos + parent.Length;
            }
        }

        internal ALROLIAMfileDataBlock(int len, long fpos, ALROLIAMfileDataAccess f)
        {
            this.len = len;
            this.fpos = fpos;
            this.facc = f;
        }

        /// <summary>
        /// Written length when known, else the fixed length.
        /// </summary>
        internal long Length => actualLen > 0 ? actualLen : len;

        internal long getDataPos() => fpos;

        internal void setDataPos(long pos) { fpos = pos; }

        /// <summary>
        /// Writes the block's image at its position.
        /// </summary>
        public virtual void Write()
        {
            facc.Seek(fpos, SeekOrigin.Begin);
            if (image != null)
            {
                facc.Write(image);
            }
            else if (img != null)
            {
                facc.Write(img, 0, img.Length);
            }
        }

        /// <summary>
        /// Places the block after its parent, or at the current position when it has none.
        /// </summary>
        internal virtual void resolve()
        {
            fpos = parent != null ? parent.fpos + parent.Length : facc.Position;
        }

        internal virtual void SetHeaderData() { resolve(); }

        internal void resetRead()
        {
            facc.Seek(fpos, SeekOrigin.Begin);
            facc.ResetRead();
        }

        internal void Rewind() { resetRead(); }

        /// <summary>
        /// Reads the record at the block's position into image.
        /// </summary>
        internal virtual void image_create()
        {
            resetRead();
            image = facc.Read();
        }

        internal virtual void read()
        {
            image_create();
        }

        /// <summary>
        /// Reads the block: the raw image for a fixed-length block, else its records.
        /// </summary>
        internal virtual void ReadBlock()
        {
            if (len > 0)
            {
                facc.Seek(fpos, SeekOrigin.Begin);
                img = new byte[len];
                if (facc.Read(img, 0, len) != len) throw new InvalidDataException("BRANOTOR block is cut short at " + fpos);
            }
            else
            {
                read();
            }
        }

        public virtual object GetInternalData(string key)
        {
            switch (key)
            {
                case "fpos": return fpos;
                case "len": return len;
                case "actualLen": return actualLen;
            }
            return null;
        }

        internal virtual void printSummary()
        {
            Console.WriteLine("{0} at {1}, len {2}, actual {3}", GetType().Name, fpos, len, actualLen);
        }
    }
}
