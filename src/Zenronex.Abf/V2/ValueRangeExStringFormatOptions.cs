namespace Zenronex.Abf.V2
{
    /// <summary>
    /// string format options for value ranges.
    /// </summary>
    public enum ValueRangeExStringFormatOptions
    {
        /// <summary>
        /// Member names are lower case, so parsing these by name must match that case.
        /// </summary>
        standard = 0,
        full = 1,
        simple = 2
    }
}
