/*
 * Adds loading a scan straight from mass and intensity arrays, and a chainable centroid step that
 * sets the given parameters before running the base Centroid().
 */
using MassLynxRawSDK.Interfaces;

namespace MassLynxRawSDK.Extended
{
    public class MassLynxScanProcessor : MassLynxRawSDK.MassLynxScanProcessor
    {
        public MassLynxScanProcessor() { }

        public bool SetScan(float[] masses, float[] intensities)
        {
             return CheckReturnCode(Provider.SetScan(GetProcessor(), masses, intensities, masses.Length, intensities.Length));
        }

        public MassLynxScanProcessor SetCentroidParameters(MassLynxParameters centroidParameters)
        {
            CheckReturnCode(Provider.SetCentroidParameter(GetProcessor(), centroidParameters.GetParameters()));
            return this;
        }
        /// <summary>
        /// Returns this so calls can be chained, as SetCentroidParameters also does.
        /// </summary>
        public MassLynxScanProcessor Centroid(MassLynxParameters centroidParameters)
        {
            SetCentroidParameters(centroidParameters).Centroid();
            return this;
        }
    }
}
