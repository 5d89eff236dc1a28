/*
 * Holds a chromatogram as a list of time and intensity points, writes it as a fixed sequence of
 * pack items and reads that same sequence back. The writer packs a begin symbol, a counts
 * descriptor, the count, the points and an end symbol, then hands the buffer on. The reader checks
 * each item in that order and throws VersatileDataPackDataException at the first one that differs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenronex.Abf.V2
{
    /// <summary>
    /// The chromatogram of a function: time (minutes) and intensity pairs.
    /// </summary>
    public abstract class VdpChromatogram
    {
        /// <summary>
        /// Null until the writer's constructor or ReadChromatogram sets it, so on a reader,
        /// PeaksList and CountPeaks must wait for ReadChromatogram.
        /// </summary>
        protected List<ChromatogramPeak> _peaksList;

        public List<ChromatogramPeak> PeaksList => _peaksList;
        public int CountPeaks => _peaksList.Count;
    }

    /// <summary>
    /// Writes BeginOfChromatogram, the count, the points as a collection of
    /// XYSinglePrecisionValue and EndOfChromatogram.
    /// </summary>
    public class VdpChromatogramWriter : VdpChromatogram
    {
        public VdpChromatogramWriter(IEnumerable<ChromatogramPeak> peaks)
        {
            // ToList makes the writer's own list, so later changes to the source sequence do not
            // change what is written.
            _peaksList = peaks.ToList();
        }

        public VdpChromatogramWriter(VdpChromatogram copyBase) : this(copyBase.PeaksList) { }

        public void WriteChromatogram(VersatileDataFileWriter fileWriter)
        {
            fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.BeginOfChromatogram);
            fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.BlockDescriptorOfCounts);
            // The count goes before the points so the reader can check it against the number of
            // points it actually gets.
            fileWriter.VDP.PackData((uint)CountPeaks);
            fileWriter.VDP.PackData(_peaksList.Select(p => new XYSinglePrecisionValue(p.Time, p.Intensity)).ToList());
            fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.EndOfChromatogram);
            fileWriter.WriteBufferAndClear();
        }
    }

    public class VdpChromatogramReader : VdpChromatogram
    {
        protected VersatileDataFileReader fileReader;
        protected VersatileDataPack versatileDataPackReader;

        public VdpChromatogramReader(VersatileDataFileReader fileReader, VersatileDataPack versatileDataPackReader = null)
        {
            this.fileReader = fileReader;
            // A pack reader from the caller is used as given; without one, a new VersatileDataPack
            // is made over fileReader.
            this.versatileDataPackReader = versatileDataPackReader ?? new VersatileDataPack(fileReader);
        }

        public void ReadChromatogram()
        {
            expectSymbol(VersatileDataPack.SpecialSymbols.BeginOfChromatogram);
            expectSymbol(VersatileDataPack.SpecialSymbols.BlockDescriptorOfCounts);
            object value;
            if (versatileDataPackReader.UnpackData(out value) != typeof(uint)) throw new VersatileDataPackDataException("Chromatogram count expected.");
            var count = (uint)value;
            if (versatileDataPackReader.UnpackData(out value) != typeof(IEnumerable<XYSinglePrecisionValue>)) throw new VersatileDataPackDataException("Chromatogram points expected.");
            _peaksList = versatileDataPackReader.UnpackCollectionData((IEnumerable<XYSinglePrecisionValue>)value)
                .Select(p => new ChromatogramPeak(p.X, p.Y)).ToList();
            // For example, a count of 3 followed by 2 points throws here.
            if (_peaksList.Count != count) throw new VersatileDataPackDataException("Chromatogram count does not match its points.");
            expectSymbol(VersatileDataPack.SpecialSymbols.EndOfChromatogram);
        }

        /// <summary>Reads the EndOfFunctionBlock symbol that follows the chromatogram.</summary>
        public void VerifyEndOfFunctionBlock() => expectSymbol(VersatileDataPack.SpecialSymbols.EndOfFunctionBlock);

        private void expectSymbol(VersatileDataPack.SpecialSymbols symbol)
        {
            object value;
            // Each call consumes one item; a value of another type, or a different symbol, throws
            // with the expected symbol in the message.
            if (versatileDataPackReader.UnpackData(out value) != typeof(VersatileDataPack.SpecialSymbols) || (VersatileDataPack.SpecialSymbols)value != symbol)
                throw new VersatileDataPackDataException(symbol + " expected.");
        }
    }
}
