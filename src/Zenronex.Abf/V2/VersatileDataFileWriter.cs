/*
 * Writes pack data to a writable file. VDP lazily creates a pack over an internal buffer of
 * blockBufferSize bytes. WriteBufferAndClear copies the filled part of that buffer to the file and
 * empties the pack; ClearRewind empties it without writing. The pack reports element positions
 * through a callback, which passes the position and X of each XYSinglePrecisionValue to the
 * collector set by SetRecordXValueLocation.
 */
namespace Zenronex.Abf.V2
{
    using System;
    using System.IO;

    public class VersatileDataFileWriter : VersatileDataFileBase
    {
        /// <summary>
        /// A position that stands for none.
        /// </summary>
        public const long NullPosition = -1L;

        protected VersatileDataPack _vdp;
        protected Byte[] _internalBuffer;
        private Action<long, float> recordXValueLocation;

        public VersatileDataFileWriter(string filePath, FileMode fileMode)
            : base(filePath, fileMode, false)
        {
        }

        internal Action<long, float> GetRecordXValueLocation()
        {
            return this.recordXValueLocation;
        }

        internal void SetRecordXValueLocation(Action<long, float> collector)
        {
            this.recordXValueLocation = collector;
        }

        public void AssignInternalBuffer()
        {
            _internalBuffer = new byte[VersatileDataCommonBuffer.blockBufferSize];
            _vdp = new VersatileDataPack(_internalBuffer, this, this.actionToRecordCurrentFileLocationForSpecifiedElement);
        }

        /// <summary>
        /// Only XYSinglePrecisionValue elements reach the collector, and only when a collector is
        /// set.
        /// </summary>
        protected void actionToRecordCurrentFileLocationForSpecifiedElement(long filePosition, int index, object element)
        {
            if (element is XYSinglePrecisionValue xv)
            {
                if (this.GetRecordXValueLocation() != null)
                {
                    this.GetRecordXValueLocation().Invoke(filePosition, xv.X);
                }
            }
        }

        public VersatileDataPack VDP
        {
            get
            {
                if (_vdp == null)
                {
                    AssignInternalBuffer();
                }
                return _vdp;
            }
        }

        /// <summary>
        /// _vdp must exist, through VDP or AssignInternalBuffer, before ClearRewind or
        /// WriteBufferAndClear is called.
        /// </summary>
        public void ClearRewind()
        {
            _vdp.ShrinkToZero();
        }
        public void WriteBufferAndClear()
        {
            // PositionInVdpBuffer is the count of filled bytes from the start of the internal
            // buffer.
            this.Write(_internalBuffer, 0, (int)_vdp.PositionInVdpBuffer);
            _vdp.ShrinkToZero();
        }

        public void Write(VersatileDataPack vdp)
        {
            this.Write(vdp.ByteImage, 0, vdp.ByteImage.Length);
        }
    }
}
