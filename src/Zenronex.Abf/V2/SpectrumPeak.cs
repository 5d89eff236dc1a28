/*
 * One spectrum peak as an m/z and intensity pair. X is an alias of Mz and MZ is a read-only
 * nullable view of it.
 */
namespace Zenronex.Abf.V2
{
    using System;

    using global::VersatileDataPack;

    /// <summary>
    /// MS Spectrum Peak struct.
    /// </summary>
    public struct SpectrumPeak : IPeakData
    {
        public SpectrumPeak(float mz, float intensity) : this()
        {
            this.Mz = mz;
            this.Intensity = intensity;
        }

        public float Mz
        {
            get; set;
        }
        public float Intensity
        {
            get; set;
        }

        public float X
        {
            get { return this.Mz; }
            set { this.Mz = value; }
        }

        public float? MZ => this.Mz;

        public override string ToString()
        {
            return String.Format("{0}@{1}", this.Intensity, this.Mz);
        }
    }
}
