namespace Zenronex.Abf.API.Thermo
{
    /// <summary>
    /// well-known scan headers related to well-known special items in raw data structure.
    /// </summary>
    public interface IThermoScanHeader
    {
        /// <summary>
        /// Only segment and event number are described; the other members carry no stated rules.
        /// </summary>
        int ScanNumber { get; }
        string ScanFilterStr { get; }
        string ScanEventStr { get; }
        /// <summary>
        /// read segment number field
        /// </summary>
        int SegmentNo { get; }
        /// <summary>
        /// read event number field
        /// </summary>
        int EventNo { get; }
    }
}
