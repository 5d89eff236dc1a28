namespace Zenronex.Abf.V2
{
    /// <summary>
    /// common interface for accessing min value and max value of set
    /// </summary>
    public interface IValueRange
    {
        /// <summary>
        /// min value
        /// </summary>
        object MinObj { get; }
        /// <summary>
        /// max value
        /// </summary>
        object MaxObj { get; }

        /// <summary>
        /// whether value is setted or not.
        /// </summary>
        bool HasValue { get; }
    }
}
