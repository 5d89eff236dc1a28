namespace Zenronex.Abf.V2
{
    /// <summary>
    /// used for selecting data with designated MS level(s).
    /// </summary>
    public enum VdpMsLevel : byte
    { 
        /// <summary>
        /// Values 1 and 2 are strict matches, while 11 and 12 only express a preferred level when
        /// filtering.
        /// </summary>
        NoSelection = 0,
        /// <summary>
        /// Should not use this for filter condition for this condition is too strict. (Okay to use for actual data)
        /// </summary>
        [System.Obsolete("Should not use this for filter condition for this condition is too strict. (Okay to use for actual data)")]
        MS1Only =1,
        /// <summary>
        /// Should not use this for filter condition for this condition is too strict. (Okay to use for actual data)
        /// </summary>
        [System.Obsolete("Should not use this for filter condition for this condition is too strict. (Okay to use for actual data)")]
        MS2Only = 2,
        /// <summary>
        /// Suited to filtering conditions, in the same way as MS2Preferable.
        /// </summary>
        MS1Preferable = 11,
        /// <summary>
        /// suitable for filtering condition
        /// </summary>
        MS2Preferable = 12,
        /// <summary>
        /// Should not use this for filter condition for currently this is not yet supported
        /// </summary>
        [System.Obsolete("Should not use this for filter condition for currently this is not yet supported")]
        SWATH = 30, 
        /// <summary>
        /// Should not use this for filter condition for currently this is not yet supported
        /// </summary>
        [System.Obsolete("Should not use this for filter condition for currently this is not yet supported")]
        MSE,
        /// <summary>
        /// Should not use this for filter condition. Only used for signalling that there are various types of MS level mixed in the objects appears in data file.
        /// </summary>
        [System.Obsolete("Should not use this for filter condition for currently this is not yet supported")]
        OtherMixed,
        /// <summary>
        /// Filter conditions that accept every scan or none.
        /// </summary>
        AlwaysTrue = 254,
        AlwaysFalse = 255
    }
}
