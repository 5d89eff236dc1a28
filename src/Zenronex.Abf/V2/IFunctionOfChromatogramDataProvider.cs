/*
 * Adds chromatogram peaks, a chromatogram-writer option callback and an MRM flag to function data.
 */
using System.Collections.Generic;

namespace Zenronex.Abf.V2
{
    public interface IFunctionOfChromatogramDataProvider : IFunctionDataProvider
    {
        System.Action<VdpFunctionForChromatogramWriter> OptionChromatogramParameterSetter { get; }
        IEnumerable<ChromatogramPeak> ChromatogramData { get; }
        bool IsMRM { get; }
    }
}
