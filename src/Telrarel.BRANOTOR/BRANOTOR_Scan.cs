using System.Collections.Generic;

namespace Telrarel.BRANOTOR
{
    /// <summary>
    /// A set of spectra taken from a function, with its summary, base peak chromatogram and total
    /// ion chromatogram. Chromatogram points are {m/z, RT (min), scan number, intensity}; the TIC
    /// points carry -1 as m/z.
    /// </summary>
    public abstract class BRANOTOR_Scan
    {
        public bool SummaryOnly { get; protected internal set; }
        /// <summary>The spectra; null when SummaryOnly.</summary>
        public List<BRANOTOR_Spectrum> Scan { get; protected internal set; }
        public BRANOTOR_DATA_RANGE Summary { get; protected internal set; }
        public BRANOTOR_MassChro BasePeak { get; protected internal set; }
        public BRANOTOR_MassChro TotalIon { get; protected internal set; }
        protected internal BRANOTOR_Spectrogram spectrogram;

        public int NumScan => Scan != null ? Scan.Count : (int)Summary.ScanCount;

        protected internal abstract void Add(VL_Data vd);

        public void Add(BRANOTOR_Spectrum spec)
        {
            Summary.Update(spec);
            BasePeak.MassChro.Add(new double[] { spec.BasePeakMz, spec.RTmin, spec.ScanNum, spec.BasePeakInt });
            TotalIon.MassChro.Add(new double[] { -1, spec.RTmin, spec.ScanNum, spec.TIC });
            if (!SummaryOnly) Scan.Add(spec);
        }
    }

    /// <summary>
    /// A chromatogram (or spectrogram) as a list of points.
    /// </summary>
    public class BRANOTOR_MassChro
    {
        public BRANOTOR_MassChro(BRANOTOR_MASSCHRO_TYPE type)
        {
            Type = type;
            MassChro = new List<double[]>();
        }

        public BRANOTOR_MassChro(BRANOTOR_MassChro src) : this(src.Type)
        {
            foreach (var p in src.MassChro) MassChro.Add((double[])p.Clone());
        }

        public BRANOTOR_MASSCHRO_TYPE Type { get; }
        public List<double[]> MassChro { get; }
    }

    public partial class BRANOTOR_Spectrogram
    {
        internal BRANOTOR_SpecElem _head;

        public BRANOTOR_Spectrogram(double resolution) { Resolution = resolution; }

        public BRANOTOR_Spectrogram(BRANOTOR_Spectrogram src)
        {
            if (src == null) return;
            Resolution = src.Resolution;
            BRANOTOR_SpecElem last = null;
            foreach (var e in src.Elems)
            {
                var c = new BRANOTOR_SpecElem { Mz = e.Mz, SigInt = e.SigInt };
                if (last == null) _head = c; else last.next = c;
                last = c;
            }
        }

        public double Resolution { get; }
    }

    /// <summary>
    /// One element of the linked list of a spectrogram.
    /// </summary>
    public class BRANOTOR_SpecElem
    {
        internal BRANOTOR_SpecElem next;
        public double Mz;
        public double SigInt;
    }
}
