using System;
using System.Collections.Generic;
using System.IO;

namespace Telrarel.BRANOTOR
{
    /// <summary>
    /// Multi-measurement header (MMH): the offsets of the measurement headers and of the
    /// annotation. It is written after the last data of the file and followed by the end-of-section
    /// marker and an 8-byte trailer that holds its own position, so a reader finds it from the end.
    /// </summary>
    internal sealed class BRANOTOR_MMH : ALROLIAMfileDataBlock
    {
        readonly List<long> offsets = new List<long>();
        internal long annotPos = -1;

        internal BRANOTOR_MMH(ALROLIAMfileDataAccess f) : base(0, -1, f) { }

        internal int Count => offsets.Count;

        /// <summary>Offset of the header of measurement n.</summary>
        internal long GetMeasurementOffset(int n) => offsets[n];

        /// <summary>Registers a measurement header offset once.</summary>
        internal void AddMeasurementOffset(long pos)
        {
            if (!offsets.Contains(pos)) offsets.Add(pos);
        }

        /// <summary>
        /// Called before the first append; the list is already loaded when the file is opened.
        /// </summary>
        internal void PrepareFirstAppend() { }

        internal void load()
        {
            offsets.Clear();
            annotPos = -1;
            byte[] trailer = new byte[8];
            facc.Seek(-8, SeekOrigin.End);
            facc.Read(trailer, 0, 8);
            fpos = BitConverter.ToInt64(trailer, 0);
            resetRead();
            VL_Data d = facc.Read();
            d.UnpackData();
            int n;
            d.UnpackData(out n);
            for (int i = 0; i < n; i++)
            {
                long p;
                d.UnpackData(out p);
                offsets.Add(p);
            }
            d.UnpackData(out annotPos);
        }

        /// <summary>
        /// Writes the list after the last data written (or at the end), then the trailer, and cuts
        /// the file there.
        /// </summary>
        public override void Write()
        {
            facc.Seek(facc.DataEnd > 0 ? facc.DataEnd : facc.Length, SeekOrigin.Begin);
            fpos = facc.Position;
            image = new VL_Data((uint)(4 + 8 * offsets.Count + 8));
            image.PackData(offsets.Count);
            foreach (long p in offsets) image.PackData(p);
            image.PackData(annotPos);
            facc.Write(image);
            facc.WriteEOS();
            facc.Write(BitConverter.GetBytes(fpos), 0, 8);
            facc.SetLength(facc.Position);
            facc.Flush();
        }

        public override object GetInternalData(string key)
        {
            if (key == "Count") return offsets.Count;
            if (key == "annotPos") return annotPos;
            int n;
            if (int.TryParse(key, out n)) return offsets[n];
            return base.GetInternalData(key);
        }
    }
}
