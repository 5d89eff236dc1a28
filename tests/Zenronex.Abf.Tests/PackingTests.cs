/*
 * Checks the bit-level field converters and the VersatileDataPack round trip. Values packed in
 * order are read back by UnpackData in the same order, and each call returns the type it found.
 * The Vdp alias names the class, because the global VersatileDataPack namespace is imported as
 * well.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Zenronex.Abf.V2;
using global::VersatileDataPack;
using Vdp = Zenronex.Abf.V2.VersatileDataPack;

namespace Zenronex.Abf.Tests
{
    public class PackingTests
    {
        [Fact]
        public void IntegerFieldsRoundTripBesideOtherBits()
        {
            // An 18-bit unsigned field: 200000 is under 2^18 = 262144. Placed at bit 6 of 3 bytes,
            // it fills the last 18 of 24 bits, so the top six bits of byte 0 stay clear, as the
            // 0xFC mask checks. Starting at bit 7 would need 25 bits, so that call throws.
            var c = new IntegerToBitConverter(18, false);
            var bytes = c.ConvertToBytes(200000u, 6, 3);
            Assert.Equal(0, bytes[0] & 0xFC);
            Assert.Equal(200000u, c.GetUInt32(bytes, 6));
            Assert.Equal(200000, c.GetInt32(bytes, 6)); // an unsigned field, the way the pack reads block lengths
            // A signed 12-bit field at bit 4 fills exactly two bytes and reads back as -5.
            var s = new IntegerToBitConverter(12, true);
            Assert.Equal((short)-5, s.GetInt16(s.ConvertToBytes(-5, 4, 2), 4));
            Assert.False(c.IsValueInConvertibleRange(1UL << 18));
            Assert.Throws<ArgumentOutOfRangeException>(() => c.ConvertToBytes(1UL << 18, 6, 3));
            Assert.Throws<ArgumentException>(() => c.ConvertToBytes(1u, 7, 3));
        }

        [Fact]
        public void RealFieldsKeepRelativePrecisionAndClip()
        {
            var c = new RealToBitConverter(22, 5, false, false);
            // Values from 0.05 to 99999.5 come back within one part in a million. A negative input
            // reads back as 0, and 1e30 reads back as MaxValue.
            foreach (var v in new[] { 0.05, 1.0, 523.2781, 99999.5 })
                Assert.InRange(c.GetDouble(c.ConvertToBytes(v, 3, 4), 3), v * (1 - 1e-6), v * (1 + 1e-6));
            Assert.Equal(0d, c.GetDouble(c.ConvertToBytes(-2.0, 0, 0), 0));
            Assert.Equal(c.MaxValue, c.GetDouble(c.ConvertToBytes(1e30, 0, 0), 0));
        }

        [Fact]
        public void PackRoundTripsValuesCollectionsAndSymbols()
        {
            var pack = new Vdp();
            pack.PackData(new TinyUInt(55));
            pack.PackData(Vdp.SpecialSymbols.CalibrationCompoundConcentration);
            pack.PackData(new XYSimpleValue(512.25, 1000));
            pack.PackData(new string('a', 100));
            // The 40000 doubles are packed as one list, which UnpackData returns as List<double>
            // when its second argument is true.
            var big = Enumerable.Range(0, 40000).Select(i => (double)i).ToList();
            pack.PackData(big);
            var reader = new Vdp(pack.ByteImage);
            object value;
            Assert.Equal(typeof(TinyUInt), reader.UnpackData(out value));
            Assert.Equal(55u, (uint)(TinyUInt)value);
            reader.UnpackData(out value);
            Assert.Equal(Vdp.SpecialSymbols.CalibrationCompoundConcentration, value);
            reader.UnpackData(out value);
            Assert.Equal(512.25, ((XYSimpleValue)value).X, 3);
            reader.UnpackData(out value);
            Assert.Equal(100, ((string)value).Length);
            Assert.Equal(typeof(List<double>), reader.UnpackData(out value, true));
            Assert.Equal(big, (List<double>)value);
            // Reading past the last packed item throws.
            Assert.Throws<VersatileDataPackDataException>(() => reader.UnpackData(out value));
        }
    }
}
