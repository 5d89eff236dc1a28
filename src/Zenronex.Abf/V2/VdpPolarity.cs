namespace Zenronex.Abf.V2
{
    /// <summary>
    /// used for selecting spectrum with defined polarity or both polarities.
    /// </summary>
    [System.Flags]
    public enum VdpPolarity : byte
    {
        /// <summary>
        /// No Choise
        /// </summary>
        NC = 0,
        /// <summary>
        /// polaritya are assigned as positive.
        /// </summary>
        Positive = 1,
        /// <summary>
        /// polaritya are assigned as negative.
        /// </summary>
        Negative = 2,
        /// <summary>
        /// polaritya are assigned as both positive and negative.
        /// </summary>
        [System.Obsolete("This does not imply both positive and negative modes exist at the same time. Should use NC for filter condition.")]
        Both = 3,
        /// <summary>
        /// A filter condition that leaves polarity aside.
        /// </summary>
        Ignored = 0x80
    }
}
