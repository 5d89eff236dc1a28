using System.Collections.Generic;
using System.IO;

namespace Telrarel.BRANOTOR
{
    /// <summary>
    /// Result Data Spectra: the records of the measurement, each function record followed by its
    /// spectra, closed by the end-of-section marker. Every record written is registered in the VLS.
    /// </summary>
    public partial class BRANOTOR_RDS : ALROLIAMfileDataBlock
    {
        readonly BRANOTOR_VLS vls;
        long _betweenALROLIADataPos = -1;
        bool _bReadNextSpecError;

        internal BRANOTOR_RDS(ALROLIAMfileDataAccess f, BRANOTOR_FHS fhs, BRANOTOR_VLS vls) : base(0, f, fhs)
        {
            this.vls = vls;
            fpos_RDS = fpos;
        }

        internal override void resolve()
        {
            base.resolve();
            fpos_RDS = fpos;
        }

        public void Write_RDS_start()
        {
            facc.Seek(fpos, SeekOrigin.Begin);
        }

        public void Write_RDS_funcElem(BRANOTOR_FunctionElem fe)
        {
            long pos = facc.Position;
            facc.Write(fe.ToVLData());
            vls.add(fe, pos);
        }

        public void Write_RDS_eachRec(BRANOTOR_Spectrum spectrum, BRANOTOR_FunctionElem fe)
        {
            long pos = facc.Position;
            facc.Write(spectrum.pack());
            vls.add(spectrum, fe, pos);
            if (fe.rMes != null)
            {
                // The fixed header carries the ranges of the MS and MS/MS spectra written.
                (spectrum.MsLevel > 1 ? fe.rMes.Header.SmryMSMS : fe.rMes.Header.SmryMS).Update(spectrum);
            }
        }

        /// <summary>
        /// Closes the RDS, then writes the VLS and the PDS after it.
        /// </summary>
        public void Write_RDS_complete()
        {
            facc.WriteEOS();
            actualLen = facc.Position - fpos;
            vls.resolve();
            vls.Write();
            vls.next.Write();
        }

        /// <summary>
        /// Reads the spectrum at a file position; the following ones come from LoadNext.
        /// </summary>
        public BRANOTOR_Spectrum Load(long pos)
        {
            facc.Seek(pos, SeekOrigin.Begin);
            facc.ResetRead();
            VL_Data dat = facc.Read();
            _betweenALROLIADataPos = facc.Position;
            _bReadNextSpecError = false;
            return new BRANOTOR_Spectrum(dat);
        }

        /// <summary>
        /// Places the reader after the record of function funcNo, before its first spectrum.
        /// </summary>
        public void LoadNext(int funcNo)
        {
            facc.Seek(vls.getSpectrumPos(funcNo), SeekOrigin.Begin);
            facc.ResetRead();
            facc.Read();
            _betweenALROLIADataPos = facc.Position;
            _bReadNextSpecError = false;
        }

        public IEnumerable<BRANOTOR_Spectrum> LoadNext(bool bStayAtError) => GetAllALROLIASpectra(bStayAtError);

        public IEnumerable<BRANOTOR_Spectrum> LoadNext() => GetAllALROLIASpectra(false);

        public void GetAllALROLIASpectra(int funcNo) { LoadNext(funcNo); }
    }
}
