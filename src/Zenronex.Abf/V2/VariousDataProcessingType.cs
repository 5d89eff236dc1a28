/*
 * Flags for the extra traces wanted, with Both set to TIC and BPC together; the extension methods
 * test single bits, so Both answers true to each.
 */
namespace Zenronex.Abf.V2
{
    /// <summary>
    /// The traces asked for besides the extracted-ion chromatograms.
    /// </summary>
    [System.Flags]
    public enum VariousDataProcessingType : byte
    {
        None = 0,
        TIC = 1,
        BPC = 2,
        Both = 3
    }
}

namespace Zenronex.Abf.V2
{
    public static class VariousDataProcessingTypeExtension
    {
        public static bool IsTIC(this VariousDataProcessingType type) => (type & VariousDataProcessingType.TIC) != 0;
        public static bool IsBPC(this VariousDataProcessingType type) => (type & VariousDataProcessingType.BPC) != 0;
    }
}
