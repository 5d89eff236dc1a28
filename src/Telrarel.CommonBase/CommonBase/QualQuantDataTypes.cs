/*
 * Flags where Qual equals ScanSpectra (1) and Quant equals Chromatogram (2), so Both (3) covers
 * each pair.
 */
using System;

namespace Telrarel.CommonBase
{
    [Flags]
    public enum QualQuantDataTypes : byte
    {
        NA = 0,
        ScanSpectra = 1,
        Chromatogram = 2,
        Qual = 1,     
        Quant = 2,
        Both = 3,
    }   
}
