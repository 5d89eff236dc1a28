/*
 * Byte codes for function kinds, using the same values as IDAFunctionTypes but without SIM,
 * MSChrom, IC, or the analog entries from 35 upward.
 */
namespace Telrarel.CommonBase
{
    public enum FunctionTypes : byte
    {
        Undef = 0,
        /// <summary>
        /// MS_Reference, MS_Spectra and MS_Fixed are computed from this value, so changing it moves
        /// all three.
        /// </summary>
        [System.Obsolete("Instead of this, should use MS_Spectra, MS_Fixed or MS_Reference")]
        MS = 10,
        MS_Reference = (byte)(MS + 5),
        MS_Spectra = (byte)(MS + 6),
        MS_Fixed = (byte)(MS + 7),
        PDA = 20,
        Analog = 30,
        Analog_IR = (byte)(Analog + 1),
        Analog_VL = (byte)(Analog + 2),
        Analog_UV = (byte)(Analog + 3),
        Analog_CCAD = (byte)(Analog + 4),
        Other = 99,
    }
}
