using System;

namespace Telrarel.BRANOTOR
{
    public class BRANOTOR_FHS : ALROLIAMfileDataBlock
    {
        /// <summary>
        /// Offset 0: the fixed header always starts at the beginning of the measurement. Its
        /// position is shared through the static fpos_FHS, so only the latest instance's value
        /// holds.
        /// </summary>
        internal BRANOTOR_FHS(ALROLIAMfileDataAccess f, ALROLIAMfileDataBlock parent) : base(0, f, parent)
        {
            ALROLIAMfileDataBlock.fpos_FHS = this.fpos;
        }

        internal override void image_create()
        {
            throw new Exception(Properties.strErrBlockCreateFHS);
        }

        /// <summary>
        /// The parameterless Write is blocked; the header can only be written from a measurement
        /// through Write(BRANOTOR_Measurement).
        /// </summary>
        public override void Write()
        {
            throw new Exception(Properties.strErrFunctionBWriteDisabled);
        }

        #region new style writer methos
        public void Write(BRANOTOR_Measurement branotor_mes)
        {
            write_fhs(branotor_mes.Header);
        }

        void write_fhs(BRANOTOR_MesHeader branotor_mes)
        {
            image = branotor_mes.ToVLImage();

            if (ALROLIAMfileDataAccess.DEBUG)
            {
                branotor_mes.DumpHeader();
            }

            base.Write();
            facc.WriteEOS();

            // The length runs from the start of the header to the current position after the
            // end-of-section marker. The next block is told its header data because its position
            // depends on this length.
            actualLen = facc.Position - fpos_FHS;
            if (this.next != null)
                next.SetHeaderData();
        }
        #endregion

        /// <summary>
        /// Updates the number of functions and the update time, then rewrites the header
        /// </summary>
        /// <param name="branotor_mes"></param>
        public void Update_FixedHeader(BRANOTOR_Measurement branotor_mes)
        {
            // The function count and update time are refreshed before rewriting, so the header
            // matches the functions written since StartMeasurementBody.
            branotor_mes.Header.UpdateNumFunc();
            branotor_mes.Header.SetUpdateDateNow();
            Write(branotor_mes);
        }

        internal void checkWrite(BRANOTOR_Measurement a)
        {
            checkReadImage(a.Header);
        }

        void checkReadImage(BRANOTOR_MesHeader a)
        {
            /* initial pointer. may not have anything inside */
            base.image_create();

            a.FromVLImage(image);
            if (ALROLIAMfileDataAccess.DEBUG)
            {
                a.DumpHeader();
            }
        }

        /// <summary>
        /// Used for appending. Currently internal use only
        /// </summary>
        /// <param name="a"></param>
        internal void checkSetCreateDate(BRANOTOR_Measurement a)
        {
            /* change created data to be the current time when appending started */
            a.Header.SetCreateDateNow();
            Write(a);
        }

        /// <summary>
        /// Update number of functions in the measurement
        /// </summary>
        /// <param name="a"></param>
        internal void checkSetNumFunctions(BRANOTOR_Measurement a)
        {
            a.Header.UpdateNumFunc();
            Write(a);
        }

        #region Debug Methods
        internal void DumpVLImage()
        {
            Console.WriteLine(Properties.strTalkFHSImage);
            image.DumpImage();
        }
        #endregion

    }
}
