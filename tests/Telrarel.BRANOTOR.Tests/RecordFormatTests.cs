/*
 * Exercises the record layer beneath the measurement files. VL_Data packs typed values into a byte
 * image of fixed size, and VK_Data wraps a key and a value into such a record. VLdata_File writes
 * records followed by an end-of-stream mark and reads them back. Further tests check that
 * overfull, out-of-order or truncated records raise errors, and that multidimensional arrays
 * flatten and rebuild.
 */
using System;
using System.IO;
using System.Linq;
using Telrarel.BRANOTOR;
using Xunit;

namespace Telrarel.BRANOTOR.Tests
{
    public class RecordFormatTests
    {
        [Fact]
        public void RecordsRoundTripThroughTheFile()
        {
            string path = Path.Combine(Data.TempDir(), "r.vld");
            var now = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
            using (var f = new VLdata_File(path, FileMode.Create))
            {
                // The image is sized by EstimateImageSize over the same seven values that are
                // packed next, in the same order.
                var a = new VL_Data((uint)VL_Data.EstimateImageSize("äb", 7, 2.5, TimeSpan.FromSeconds(90), now, 'x', 1.5m));
                a.PackData("äb"); a.PackData(7); a.PackData(2.5); a.PackData(TimeSpan.FromSeconds(90)); a.PackData(now); a.PackData('x'); a.PackData(1.5m);
                f.Write(a);
                var b = new VK_Data("name", "日本", true).Pack();
                f.Write(b);
                f.Write(new VK_Data("data", new byte[] { 1, 2, 3 }).Pack());
                f.WriteEOS();
            }
            using (var f = new VLdata_File(path, FileMode.Open, true))
            {
                VL_Data[] recs = f.ReadLoop().ToArray();
                Assert.Equal(3, recs.Length);
                // The parameterless UnpackData must come before the typed reads. Those reads then
                // return values in packing order, and RemainByte reaches 0 after the last one.
                recs[0].UnpackData();
                recs[0].UnpackData(out string s); recs[0].UnpackData(out int i); recs[0].UnpackData(out double d);
                recs[0].UnpackData(out TimeSpan t); recs[0].UnpackData(out DateTime dt); recs[0].UnpackData(out char c); recs[0].UnpackData(out decimal m);
                Assert.Equal(("äb", 7, 2.5, 90.0, now, 'x', 1.5m), (s, i, d, t.TotalSeconds, dt, c, m));
                Assert.Equal(0, recs[0].RemainByte());
                var sj = new VK_Data(recs[1]);
                Assert.Equal(("name", VK_DATA_TYPE.VK_DATA_STR_SJ, "日本"), (sj.Key, sj.Type, (string)sj.Val));
                Assert.Equal(new byte[] { 1, 2, 3 }, (byte[])new VK_Data(recs[2]).Val);
                Assert.Null(f.Read());
                // After Read has returned null, seeking to the start and calling ResetRead lets
                // GetData2 yield all three records again.
                f.Seek(0, SeekOrigin.Begin);
                f.ResetRead();
                Assert.Equal(3, f.GetData2().Count());
            }
        }

        [Fact]
        public void BrokenRecordsAreRefused()
        {
            var v = new VL_Data(4);
            v.PackData(1);
            // The 4-byte image is already full after the int, so one more byte is out of range. A
            // copy of the image then refuses a typed read because the parameterless UnpackData was
            // not called first.
            Assert.Throws<ArgumentOutOfRangeException>(() => v.PackData((byte)1));
            Assert.Throws<InvalidOperationException>(() => new VL_Data(v.Image).UnpackData(out int _));
            // A record whose stored length disagrees with its image.
            var w = new VL_Data { Image = new byte[] { 9, 0, 0, 0, 1, 2 } };
            Assert.Throws<InvalidDataException>(() => w.UnpackData());

            string path = Path.Combine(Data.TempDir(), "cut.vld");
            File.WriteAllBytes(path, new byte[] { 100, 0, 0, 0, 1, 2, 3 });
            using (var f = new VLdata_File(path, FileMode.Open, true))
            {
                // A record cut short on disk makes Read throw FileLoadException. The measurement
                // reader rejects the same file, while IsBRANOTOR_MultiMeasure only returns false.
                Assert.Throws<FileLoadException>(() => f.Read());
            }
            Assert.Throws<InvalidDataException>(() => new ALROLIAMfileDataAccess(path, true));
            Assert.False(ALROLIAMfileDataAccess.IsBRANOTOR_MultiMeasure(path));
        }

        [Fact]
        public void ArraysFlattenAndReassemble()
        {
            int[,] a = { { 1, 2, 3 }, { 4, 5, 6 } };
            var mud = new XDS_MudArray(a);
            Assert.Equal(2, mud.Rank);
            Assert.Equal(a, (int[,])mud.GetValue());
            int[] flat = XDS_ArrayExpander.ArrayExpandInt(a);
            Assert.Equal(6, flat.Length);
            // ArrayExpandInt flattens the 2×3 array to six values, and ArrayReassemble rebuilds it
            // from the dimensions { 2, 3 }.
            Assert.Equal(a, (int[,])XDS_ArrayExpander.ArrayReassemble(flat, new[] { 2, 3 }));
            string[] strings = { "a", "b" };
            Assert.Equal(strings, (string[])new XDS_MudArray(strings).GetValue());
        }
    }
}
