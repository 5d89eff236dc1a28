namespace Zenronex.Abf.V2
{
    /// <summary>
    /// type classification of function.
    /// </summary>
    public enum VdpFunctionTypes : byte
    { 
        /// <summary>
        /// asis
        /// </summary>
        Undef = 0,
        /// <summary>
        /// single function MS scanned or MS or n-MS repeatedly.
        /// </summary>
        [System.Obsolete("Instead of this, should use MS_Spectra, MS_Fixed or MS_Reference")]
        MS =10,
        /// <summary>
        /// MS spectra with fixed mz and consistently measured intensity - used for reference in multi stuck analysis.
        /// </summary>  
        MS_Reference =15,
        /// <summary>
        /// MS spectra that changes unpredicatively - raw MS spectra
        /// </summary>
        MS_Spectra,
        /// <summary>
        /// MS spectra with fixed mz and consistently measured intensity - used for reference in multi stuck analysis.
        /// </summary>
        MS_Fixed,

        /// <summary>
        ///  spectra measured repeatedly
        /// </summary>
        PDA = 20,
        /// <summary>
        /// Analog values - used specifically for chromatogram measurements.
        /// </summary>
        Analog = 30,

        /// <summary>
        /// IR - could be used for PDA spectra
        /// </summary>
        Analog_IR,
        /// <summary>
        /// VL - could be used for PDA spectra
        /// </summary>
        Analog_VL,
        /// <summary>
        /// UV - could be used for PDA spectra
        /// </summary>
        Analog_UV,
        /// <summary>
        /// Gets the next value after Analog_UV, which is 34, so a member inserted above it shifts
        /// this value.
        /// </summary>
        Analog_CCAD,

        Quant_MRM = 40,
        SIM,
        MID,
        MRM,
        SRM,

        A_D1 = 51,
        A_D2,
        A_D3,
        A_D4,
        A_D5,

        /// <summary>
        /// For orther type that is not difine above.
        /// </summary>
        Other = 99 
    } 
}
