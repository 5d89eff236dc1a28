namespace Zenronex.Abf.API.Thermo
{
    /// <summary>
    /// kinds of thermo specific annotations.
    /// </summary>
    public enum ThermoSpecificAnnotationTypes
    {
        /// <summary>
        /// Zero means no thermo specific annotation, and the values are explicit.
        /// </summary>
        None = 0,
        CompoundIonEntries = 1,
        ScanInfoEx = 2,
        VariableDIA = 3
    }
}
