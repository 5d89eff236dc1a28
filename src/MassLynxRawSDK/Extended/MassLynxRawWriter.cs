/*
 * Adds appending a scan together with an integer scan list.
 */
namespace MassLynxRawSDK.Extended
{
    public class MassLynxRawWriter : MassLynxRawSDK.MassLynxRawWriter
    {
        public MassLynxRawWriter(string path) : base(path) { }

        /// <summary>
        /// Only masses.Length is passed as the point count for both value arrays.
        /// </summary>
        public bool AppendScan(float[] masses, float[] intensities, int[] scans, float RT)
        {
            return CheckReturnCode(_provider.AppendCDTScan(GetRawWriter(), masses, intensities, masses.Length, scans, scans.Length, RT));
        }

    }
}
