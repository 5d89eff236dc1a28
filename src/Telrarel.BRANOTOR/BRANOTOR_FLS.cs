/*
 * Keeps three shared static file positions (RDS, VLS, PDS) in a 24-byte block, each as an 8-byte
 * integer in machine byte order. Write packs the current static values into the image, passes it
 * to the base write and returns the stream to where it was. ReadBlock decodes the image back into
 * the statics. LocateSections reads the block and then hands each position to its section object.
 * Saved copies of the last values let Write skip a write when nothing has changed.
 */
using System;
using System.IO;

namespace Telrarel.BRANOTOR
{
    /// <summary>
    /// File Link Slot (From main header)
    /// Extends ALROLIAMfileDataBlock as base class
    /// </summary>
    /// <remarks>
    /// All the others are read from VariableLinkSlot
    /// </remarks>
    public class BRANOTOR_FLS : ALROLIAMfileDataBlock
    {
        /// <summary>
        /// length of file pos (64bit int)
        /// </summary>
        protected const int len_fposImg = 8;

        /// <summary>
        /// length of FLS
        /// </summary>
        protected const int len_FLS = len_fposImg * 3;

        /// <summary>
        /// Last positions written or read. The value -1 lets the first Write go ahead, unless all
        /// three static positions are also -1.
        /// </summary>
        private long savedRDSpos = -1;
        private long savedVLSpos = -1;
        private long savedPDSpos = -1;

        internal BRANOTOR_FLS(ALROLIAMfileDataAccess fda, ALROLIAMfileDataBlock parent) : base(len_FLS, fda, parent)
        {
            // Image length is len_FLS, 24 bytes, which holds three 8-byte positions.
            this.img = new byte[this.len];

            //immediately
            ALROLIAMfileDataBlock.fpos_FLS = this.fpos;
        }

        /// <summary>
        ///  Write File Link Slot;
        ///  Allocate file pointers for RDS header and PDS and VLS from BlockMark
        /// </summary>
        public override void Write()
        {
            // Returns without writing when all three positions match what was last written or
            // read.
            if (ALROLIAMfileDataBlock.fpos_RDS == savedRDSpos &&
                ALROLIAMfileDataBlock.fpos_VLS == savedVLSpos &&
                ALROLIAMfileDataBlock.fpos_PDS == savedPDSpos)
            {
                return;
            }
            savedRDSpos = ALROLIAMfileDataBlock.fpos_RDS;
            savedVLSpos = ALROLIAMfileDataBlock.fpos_VLS;
            savedPDSpos = ALROLIAMfileDataBlock.fpos_PDS;

            // Saved so the caller's stream position can be restored after base.Write moves it.
            long lp = facc.Position;

            if (ALROLIAMfileDataAccess.DEBUG)
            {
                System.Console.WriteLine("#file pointer is " + lp);

                printSummary();
            }

            // im keeps counting across all three loops, so RDS fills img[0..7], VLS img[8..15] and
            // PDS img[16..23].
            byte[] bary = BitConverter.GetBytes(ALROLIAMfileDataBlock.fpos_RDS);

            int ix = 0, im = 0;
            while (ix < bary.Length)
            {
                img[im] = bary[ix];
                ix++;
                im++;
            }

            bary = BitConverter.GetBytes(ALROLIAMfileDataBlock.fpos_VLS);
            ix = 0;
            while (ix < bary.Length)
            {
                img[im] = bary[ix];
                ix++;
                im++;
            }

            bary = BitConverter.GetBytes(ALROLIAMfileDataBlock.fpos_PDS);
            ix = 0;
            while (ix < bary.Length)
            {
                img[im] = bary[ix];
                ix++;
                im++;
            }

            base.Write();
            facc.Seek(lp, SeekOrigin.Begin);
        }
        internal override void ReadBlock() // note dll bound
        {
            base.ReadBlock();
            // The chained assignment updates both the static and its saved copy, so a Write right
            // after reading returns without rewriting.
            savedRDSpos = ALROLIAMfileDataBlock.fpos_RDS = BitConverter.ToInt64(img, 0);
            savedVLSpos = ALROLIAMfileDataBlock.fpos_VLS = BitConverter.ToInt64(img, len_fposImg);
            savedPDSpos = ALROLIAMfileDataBlock.fpos_PDS = BitConverter.ToInt64(img, len_fposImg * 2);
        }

        // note dll bound
        internal void LocateSections(
            BRANOTOR_RDS rrs,
            BRANOTOR_VLS rvls,
            BRANOTOR_PDS rps
            )
        {
            // Must run first so the statics hold this file's values before they are passed on.
            ReadBlock();

            rrs.setDataPos(ALROLIAMfileDataBlock.fpos_RDS);
            rvls.setDataPos(ALROLIAMfileDataBlock.fpos_VLS);
            rps.setDataPos(ALROLIAMfileDataBlock.fpos_PDS);
        }

        public override object GetInternalData(string key)
        {
            if (key == "fposRDS")
            {
                return ALROLIAMfileDataBlock.fpos_RDS;
            }
            else if (key == "fposVLS")
            {
                return ALROLIAMfileDataBlock.fpos_VLS;
            }
            else if (key == "fposPDS")
            {
                return ALROLIAMfileDataBlock.fpos_PDS;
            }
            else
                return base.GetInternalData(key);
        }

        internal override void printSummary()
        {
            base.printSummary();
            System.Console.WriteLine("#file pointer of RDS is " + fpos_RDS);
            System.Console.WriteLine("#file pointer of VLS is " + fpos_VLS);
            System.Console.WriteLine("#file pointer of PDS is " + fpos_PDS);
        }
    }
}
