/*
 * Byte codes for acquisition function kinds, grouped by tens: MS-related codes sit at 10 plus an
 * offset, analog ones at 30 plus an offset, with PDA at 20 and Other at 99.
 */
namespace Telrarel.ALROLIA.Common
{
    public enum IDAFunctionTypes : byte
    {
        Undef = 0,
        /// <summary>
        /// SIM through MS_Fixed are computed from this value, so renumbering it shifts all six;
        /// offset 4 is skipped, so 14 has no name.
        /// </summary>
        [System.Obsolete("Instead of this, should use MS_Spectra, MS_Fixed or MS_Reference")]
        MS = 10,
        SIM = (byte)(MS + 1),
        MSChrom = (byte)(MS + 2),
        IC = (byte)(MS + 3),
        MS_Reference = (byte)(MS + 5),
        MS_Spectra = (byte)(MS + 6),
        MS_Fixed = (byte)(MS + 7),
        PDA = 20,
        Analog = 30,
        Analog_IR = (byte)(Analog + 1),
        Analog_VL = (byte)(Analog + 2),
        Analog_UV = (byte)(Analog + 3),
        Analog_CCAD = (byte)(Analog + 4),
        AnalogChromatogram = (byte)(Analog + 5),
        AnalogMassSpec = (byte)(Analog + 6),
        AnalogSpectrum = (byte)(Analog + 7),
        AnalogTrace = (byte)(Analog + 8),
        LCChromatogram = (byte)(Analog + 9),
        Other = 99,
    }
}
