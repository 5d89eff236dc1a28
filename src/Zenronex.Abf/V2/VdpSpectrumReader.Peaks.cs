/*
 * Lazily reads one spectrum from the shared versatileDataPackReader and yields its measured points
 * as SpectrumPeak values, filtered by an optional m/z window and an optional intensity floor.
 * BeginOfSpectrum is skipped. EndOfSpectrum or the end of the stream stops the enumeration, and
 * any other item throws VersatileDataPackDataException.
 */
using System;
using System.Collections.Generic;

namespace Zenronex.Abf.V2 {
    public partial class VdpSpectrumReader : VdpSpectrum {
        public IEnumerable<SpectrumPeak> Peaks
        {
            get
            {
                #region Local declerations
                VdpSpectrumReader spectrumReader = this;
                #endregion

                Type type;
                while ((type = this.versatileDataPackReader.UnpackData( out object res )) != null) {
                    if (type == typeof(IEnumerable<XYSinglePrecisionValue>)) {
                        foreach (XYSinglePrecisionValue measurePoint in spectrumReader.versatileDataPackReader.UnpackCollectionData<XYSinglePrecisionValue>( (IEnumerable<XYSinglePrecisionValue>)res )) {
                            // The first point above maximumMz ends the whole enumeration and
                            // leaves the remaining points and the EndOfSpectrum symbol unread in
                            // the stream. With maximumMz at 500, points at 480, 510 and 490 yield
                            // only 480.
                            if (this.maximumMz.HasValue && this.maximumMz.Value < measurePoint.X) {
                                // exit current scope
 
                                // do not read through rest
                                yield break;
                            }
                            // Points are skipped while X is below minimumMz.
                            if (this.minimumMz.HasValue && measurePoint.X < this.minimumMz.Value) {
                                // not yet a in range measured point
                                continue;
                            }
                            // A weak point keeps its X but gets intensity 0, which
                            // CarryForwardIntensityForMissingPeakData treats as missing. With
                            // minimumIntensity at 50, the point (150, 20) becomes (150, 0).
                            if (this.minimumIntensity.HasValue  && measurePoint.Y < this.minimumIntensity.Value ) {
                                // yield empty peak, do not remove for CarryForwardMissingPeak
                                yield return new SpectrumPeak( measurePoint.X , 0f );
                                continue;
                            }
                            yield return new SpectrumPeak( measurePoint.X, measurePoint.Y );


                        }

                    }
                    else if (type == typeof(VersatileDataPack.SpecialSymbols)) {
                        VersatileDataPack.SpecialSymbols symbol = (VersatileDataPack.SpecialSymbols)res;
                        switch (symbol) {
                            case VersatileDataPack.SpecialSymbols.BeginOfSpectrum: {

                                break;
                            }
                            case VersatileDataPack.SpecialSymbols.EndOfSpectrum: {
                                yield break;
                            }
                            default: throw new VersatileDataPackDataException( "not able to read" );
                        }
                    }
                    else {
                        throw new VersatileDataPackDataException( "not able to read" );
                    }
                }
                yield break;
            }
        }
    }
}
