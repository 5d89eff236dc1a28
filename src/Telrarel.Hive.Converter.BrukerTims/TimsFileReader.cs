/*
 * Converts a TDF or TSF raw dataset directory into the host's frame and spectrum settings through
 * the native timsdata readers and the dataset's SQLite tables. OpenFile checks the directory,
 * works out how many output datasets the chosen output modes need, and calls OPEN. OPEN opens
 * either the TDF or the TSF native handle plus a SQLite connection, reads instrument properties,
 * and converts the frames, and CLOSE always runs afterward to release the handles and the cached
 * tables. Frame, precursor and scan-range rows become FrameRecord, PrecursorRecord and ScanRange
 * objects. TDF scans are decoded into ScanPeaks through one shared, growable uint buffer. Merged
 * spectra are spooled to a temporary file as ScanSummary records and written as a separate dataset
 * after the per-scan dataset.
 */
using Telrarel.ALROLIA.BrukerTimsReader;
using Telrarel.ALROLIA.Common;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

internal sealed partial class TimsFileReader : RawDataConverterBase2
{
    /// <summary>
    /// Call when the type is first used.
    /// </summary>
    static TimsFileReader()
    {
        // The local is named Path and hides System.IO.Path inside this constructor, which is why
        // the query below calls System.IO.Path by its full name. The resolved location is only
        // checked for existence and is not stored.
        string Path = null;
        // Only the search sits inside the try, so any failure while reading assembly locations or
        // building paths is wrapped in a RawDataAccessException. The not-found case is handled
        // separately after the try.
        try
        {
            // Look for the required file beside the calling and the executing assembly.
            Path = new[] { Assembly.GetCallingAssembly().Location, Assembly.GetExecutingAssembly().Location }
                    .Where(x => !string.IsNullOrEmpty(x))
                    .Distinct()
                    .Select(x => System.IO.Path.Combine(System.IO.Path.GetDirectoryName(x), StringResolver.GetString(613449850)))
                    .Where(x => File.Exists(x))
                    .FirstOrDefault();
        }
        catch (Exception ex)
        {
            throw new RawDataAccessException(
                MessageStore.ALROLIA536001, ex, "Error has occurred while asking for a system version.",
                null);
        }

        // Confirm the value of Path.
        if (Path == null)
        {
            // Because this throws from a static constructor, callers receive it wrapped in a
            // TypeInitializationException, and the type stays unusable for the rest of the
            // process.
            throw new RawDataAccessException(
                MessageStore.ALROLIA036016, null, "Bruker_TIMSDATA_SDK_TDF_file_reader not found.",
                null);
        }
    }


    #region Classes

    /// <summary>
    /// Holds the four values shared by ScanRange and PrecursorRecord. It is also the form in which
    /// a ScanSummary's extra is spooled: WriteTo stores only these four fields, so a ScanRange or
    /// PrecursorRecord read back from the spool comes back as a plain FrameBase.
    /// </summary>
    internal class FrameBase
    {
        private long _FrameId;
        private double _RetentionTime;
        private double _WindowWidth;
        private double _CollisionEnergy;


        /// <summary>
        /// Used only by ReadFrom to rebuild a spooled instance. Subclasses go through the protected
        /// parameterless constructor and fill the fields from row values with the setters.
        /// </summary>
        private FrameBase(long frameId, double retentionTime, double windowWidth, double collisionEnergy)
        {
            SetFrameId(frameId);
            SetRetentionTime(retentionTime);
            SetWindowWidth(windowWidth);
            SetCollisionEnergy(collisionEnergy);
        }

        /// <summary>
        /// Leaves every field at zero until the subclass sets it. Fields whose row value has an
        /// unexpected type therefore stay at zero.
        /// </summary>
        protected FrameBase() { }


        public long GetFrameId()
            => _FrameId;
        protected void SetFrameId(long value)
            => _FrameId = value;

        public double GetRetentionTime()
            => _RetentionTime;
        protected void SetRetentionTime(double value)
            => _RetentionTime = value;

        public double GetWindowWidth()
            => _WindowWidth;
        protected void SetWindowWidth(double value)
            => _WindowWidth = value;

        public double GetCollisionEnergy()
            => _CollisionEnergy;
        protected void SetCollisionEnergy(double value)
            => _CollisionEnergy = value;


        /// <summary>
        /// Writes one Int64 and then three doubles, 32 bytes in all. ReadFrom reads them back in
        /// exactly this order, so the two methods must change together.
        /// </summary>
        internal void WriteTo(BinaryWriter bw)
        {
            bw.Write(GetFrameId());
            bw.Write(GetRetentionTime());
            bw.Write(GetWindowWidth());
            bw.Write(GetCollisionEnergy());
        }

        /// <summary>
        /// Reads the 32-byte layout written by WriteTo. The result is always a FrameBase, whatever
        /// subclass was written.
        /// </summary>
        internal static FrameBase ReadFrom(BinaryReader br)
        {
            var frameId = br.ReadInt64();
            var retentionTime = br.ReadDouble();
            var windowWidth = br.ReadDouble();
            var collisionEnergy = br.ReadDouble();
            return new FrameBase(frameId, retentionTime, windowWidth, collisionEnergy);
        }

        /// <summary>
        /// Returns whether the specified <see cref="Object"/> equals this <see cref="FrameBase"/>.
        /// </summary>
        /// <param name="obj">The <see cref="Object"/> to determine if it's equal to this <see cref="FrameBase"/>.</param>
        /// <returns>true if the specified <see cref="Object"/> is equal to this <see cref="FrameBase"/>; otherwise, false.</returns>
        public override bool Equals(Object obj)
        {
            // Compares the four values with exact double equality, so 0.1 + 0.2 and 0.3 do not
            // count as equal. Subclasses call this and then add their own fields.
            var objType = obj as FrameBase;
            return objType != null && this.GetFrameId() == objType.GetFrameId()
                && this.GetRetentionTime() == objType.GetRetentionTime() && this.GetWindowWidth() == objType.GetWindowWidth()
                && this.GetCollisionEnergy() == objType.GetCollisionEnergy();
        }

        /// <summary>
        /// Returns a hash code of this <see cref="FrameBase"/>.
        /// </summary>
        /// <returns>Hash code of this <see cref="FrameBase"/>.</returns>
        public override int GetHashCode()
        {
            // XOR of the four field hashes, so objects that are equal under Equals get the same
            // hash.
            return this.GetFrameId().GetHashCode() ^ this.GetRetentionTime().GetHashCode()
                ^ this.GetWindowWidth().GetHashCode() ^ this.GetCollisionEnergy().GetHashCode();
        }

        /// <summary>
        /// Returns a <see cref="String"/> that represents this <see cref="FrameBase"/>.
        /// </summary>
        /// <returns>A <see cref="String"/> that represents this <see cref="FrameBase"/>.</returns>
        public override string ToString()
        {
            return String.Format(
                "ReferenceFrame:{0}, Mobility:{1}, Resolution:{2}, RediuctedMass:{3}",
                this.GetFrameId(), this.GetRetentionTime(), this.GetWindowWidth(), this.GetCollisionEnergy());
        }
    }

    /// <summary>
    /// One row of a scan-range table. ConvertTdfData groups these rows into lists by frame id. The
    /// end scan is inclusive: readers add 1 to it to get the exclusive bound that ReadScanPeaks
    /// expects.
    /// </summary>
    internal sealed class ScanRange : FrameBase
    {
        private readonly long _StartScan;
        private readonly long _EndScan;
        private readonly long _GroupIndex;


        /// <summary>
        /// Takes a 6- or 7-column row. Columns 0 to 5 are frame id, start scan, end scan, and the
        /// three FrameBase doubles; column 6 is the optional group index. Any other length throws.
        /// A column whose value is not of the expected CLR type, such as a DBNull, leaves that
        /// field at zero.
        /// </summary>
        internal ScanRange(object[] values)
        {
            var count = values.Length;
            if (count != 6 && count != 7)
            {
                throw new RawDataAccessException(
                    MessageStore.ALROLIA536014, null, null,
                    new ArgumentOutOfRangeException(StringResolver.GetString(613449749))
                    );
            }
            // Only 7-column rows carry a group index. For 6-column rows GetGroupIndex returns 0.
            if (count == 7 && values[6] is long)
            {
                _GroupIndex = (long)values[6];
            }
            if (values[0] is long)
            {
                SetFrameId((long)values[0]);
            }
            if (values[1] is long)
            {
                _StartScan = (long)values[1];
            }
            if (values[2] is long)
            {
                _EndScan = (long)values[2];
            }
            if (values[3] is double)
            {
                SetRetentionTime((double)values[3]);
            }
            if (values[4] is double)
            {
                SetWindowWidth((double)values[4]);
            }
            if (values[5] is double)
            {
                SetCollisionEnergy((double)values[5]);
            }
        }


        public long GetStartScan()
            => _StartScan;

        public long GetEndScan()
            => _EndScan;

        public long GetGroupIndex()
            => _GroupIndex;


        /// <summary>Determines whether the specified object is equal to the current object.</summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>true if the specified object is equal to the current object; otherwise, false.</returns>
        public override bool Equals(Object obj)
        {
            var objType = obj as ScanRange;
            // Requires the other object to be a ScanRange and compares the shared FrameBase values
            // as well as the range and group fields.
            return objType != null
                && base.Equals(objType)
                && this.GetStartScan() == objType.GetStartScan()
                && this.GetEndScan() == objType.GetEndScan()
                && this.GetGroupIndex() == objType.GetGroupIndex();
        }

        /// <summary>
        /// Returns a hash code of this <see cref="ScanRange"/>.
        /// </summary>
        /// <returns>Hash code of this <see cref="ScanRange"/>.</returns>
        public override int GetHashCode()
        {
            // Combines the base hash with the extra fields by XOR, so it stays consistent with
            // Equals.
            return base.GetHashCode() ^ this.GetStartScan().GetHashCode()
                ^ this.GetEndScan().GetHashCode() ^ this.GetGroupIndex().GetHashCode();
        }

        /// <summary>
        /// Returns a <see cref="String"/> that represents this <see cref="ScanRange"/>.
        /// </summary>
        /// <returns>A <see cref="String"/> that represents this <see cref="ScanRange"/>.</returns>
        public override string ToString()
        {
            return String.Format(
                StringResolver.GetString(613450085),
                base.ToString(), this.GetStartScan(), this.GetEndScan(), this.GetGroupIndex());
        }
    }

    /// <summary>
    /// Disk-backed buffer of ScanSummary records. Summaries are written with Add while frames are
    /// converted, and then replayed once by WriteAll, so merged spectra are not held in memory.
    /// Dispose closes the stream and deletes the temporary file, and the finalizer does the same if
    /// Dispose is never called.
    /// </summary>
    internal sealed class SpectrumSpool : IDisposable
    {
        private string TempFilePath;
        private FileStream TempFileStream;
        private BinaryWriter TempFileWriter;
        private int SummaryCount;

        private bool _DisposedValue;


        #region Constructor

        /// <summary>
        /// GetTempFileName already creates an empty file, so OpenOrCreate opens that file.
        /// FileShare.None keeps other openers out while the spool is in use.
        /// </summary>
        internal SpectrumSpool()
        {
            // Create a temporary file.
            this.TempFilePath = Path.GetTempFileName();

            // Create a temporary file stream.
            this.TempFileStream = new FileStream(this.TempFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
            // The leaveOpen argument is true, so disposing the writer in WriteAll flushes it
            // without closing the stream, which is then read back from the start.
            this.TempFileWriter = new BinaryWriter(this.TempFileStream, Encoding.UTF8, true);
        }

        #endregion


        #region Writer

        /// <summary>
        /// SummaryCount counts the records written. WriteAll later uses it as the frame info id,
        /// because the file itself has no header.
        /// </summary>
        internal void Add(ScanSummary item)
        {
            this.SummaryCount++;

            item.WriteTo(this.TempFileWriter);
        }

        #endregion


        #region Reader

        /// <summary>
        /// Must be called once, after every Add. Disposing the writer first pushes any buffered
        /// bytes to the stream. It is set to null so Dispose skips it, which also means a later Add
        /// would fail on the null writer.
        /// </summary>
        internal uint WriteAll(TimsFileReader reader, IFrameInfo frameInfo)
        {
            // Dispose the file writer.
            this.TempFileWriter.Dispose();
            this.TempFileWriter = null;

            // Move to the beginning of the file.
            this.TempFileStream.Seek(0, SeekOrigin.Begin);

            // Set the spectrum id.
            uint SpectrumID = 0;

            // Read the file again as a binary stream.
            using (var summaryReader = new BinaryReader(this.TempFileStream))
            {
                // Set the frame information.
                frameInfo.Reset();
                // The frame info id is the number of spooled summaries. For example, three MS1
                // frames plus two fragmentation ranges give 5.
                frameInfo.SetId((uint)this.SummaryCount);
                frameInfo.SetDetectorType(AlroliaDetectorTypes.MS);
                AttributeSetter.SetAttribute(frameInfo, StringResolver.GetString(613450017), StringResolver.GetString(613450195));
                // The group name is set only when the details scan ranges were loaded, which is
                // what turns ShouldIncludeGroups on.
                if (reader.ShouldIncludeGroups())
                {
                    frameInfo.SetName(StringResolver.GetString(613450223));
                }
                frameInfo.Clear();

                // Read the summaries.
                while (this.TempFileStream.Position < this.TempFileStream.Length)
                {
                    // Read the next data.
                    var summary = ScanSummary.ReadFrom(summaryReader);

                    // The summary's extra, a range or a precursor, is passed as the precursor
                    // argument so that CreateFrameSettings sets the isolation and mz range from
                    // it. Mobility is null because a merged spectrum spans several scans.
                    var spectrum = reader.CreateFrameSettings(
                        frameInfo
                        , ref SpectrumID
                        , summary.GetRecord()
                        , summary.GetExtra()
                        , null
                        , summary.GetStartIndex()
                        , summary.GetEndIndex());
                    // The merged arrays are already sorted by mz and have equal lengths, because
                    // they come from MergeSpectra and the spool keeps one count for both arrays.
                    spectrum.ApplyMassCalibration(summary.GetSpectrum().GetMz(), summary.GetSpectrum().GetIntensities(), false);
                    spectrum.Flush();
                }
            }

            // CreateFrameSettings pre-increments the id, so this is the number of spectra written.
            // It is 0 when nothing was spooled.
            return SpectrumID;
        }

        #endregion


        #region IDisposable

        /// <summary>
        /// The guard makes repeated calls do nothing. The same cleanup runs from the finalizer,
        /// where disposing is false. The stream may already have been disposed by the reader in
        /// WriteAll, which FileStream tolerates.
        /// </summary>
        private void Dispose(Boolean disposing)
        {
            if (this._DisposedValue) return;

            if (this.TempFileWriter != null)
            {
                this.TempFileWriter.Dispose();
            }
            this.TempFileStream.Dispose();
            // Deletes the temporary file so that each spool leaves nothing behind on disk once
            // disposed.
            File.Delete(this.TempFilePath);

            this._DisposedValue = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~SpectrumSpool()
        {
            Dispose(false);
        }

        #endregion
    }

    /// <summary>
    /// One frame row from the SQLite frame query. Its MS level value decides which conversion
    /// branch a frame takes and what MS level code the spectrum gets.
    /// </summary>
    internal sealed class FrameRecord
    {
        private readonly long _Id;
        private readonly double _TimeMinutes;
        private readonly string _PolarityText;
        private readonly int _MsLevel;
        private readonly long _ParentId;
        private readonly long _PeakCount;
        private readonly long _ExtraCount;


        /// <summary>
        /// A 7-column row carries the peak count in column 5 and the extra count in column 6. A
        /// 6-column row carries only the extra count, in column 5, and leaves the peak count at 0.
        /// The TDF path uses GetPeakCount as the frame's scan count, and the TSF path uses
        /// GetExtraCount as its peak count.
        /// </summary>
        internal FrameRecord(object[] values)
        {
            var count = values.Length;
            switch (count)
            {
                case 7:
                    if (values[5] is long)
                    {
                        _PeakCount = (long)values[5];
                    }
                    if (values[6] is long)
                    {
                        _ExtraCount = (long)values[6];
                    }
                    break;

                case 6:
                    if (values[5] is long)
                    {
                        _ExtraCount = (long)values[5];
                    }
                    break;

                default:
                    throw new RawDataAccessException(
                        MessageStore.ALROLIA536012, null, null,
                        new ArgumentOutOfRangeException(StringResolver.GetString(613449749))
                        );
            }

            if (values[0] is long)
            {
                _Id = (long)values[0];
            }
            if (values[1] is double)
            {
                _TimeMinutes = (double)values[1];
            }
            if (values[2] is string)
            {
                _PolarityText = (string)values[2];
            }
            if (values[3] is long)
            {
                // The value is stored as a long in the row and narrowed to int here.
                _MsLevel = (int)(long)values[3];
            }
            if (values[4] is long)
            {
                _ParentId = (long)values[4];
            }
        }

        /// <summary>
        /// Used only by ReadFrom. Parent id, peak count and extra count are not spooled, so they
        /// are 0 after a round trip.
        /// </summary>
        private FrameRecord(long id, double timeMinutes, string polarityText, int msLevel)
        {
            _Id = id;
            _TimeMinutes = timeMinutes;
            _PolarityText = polarityText;
            _MsLevel = msLevel;
        }


        public long GetId()
            => _Id;

        public double GetTimeMinutes()
            => _TimeMinutes;

        public string GetPolarityText()
            => _PolarityText;

        public int GetMsLevel()
            => _MsLevel;

        public long GetParentId()
            => _ParentId;

        public long GetPeakCount()
            => _PeakCount;

        public long GetExtraCount()
            => _ExtraCount;

        /// <summary>
        /// MS level values 8, 9 and 10 are the ones ConvertTdfData reads scan ranges for, so these
        /// frames are split into ranges.
        /// </summary>
        public bool IsFragmentation()
            => new[] { 8, 9, 10 }.Contains(GetMsLevel());
        public bool IsPrecursorScan()
            => GetMsLevel() == 2;
        public bool IsMsOne()
            => GetMsLevel() == 0;
        public bool IsMsOrFragment()
            => IsFragmentation() || IsPrecursorScan();
        /// <summary>
        /// Maps MS level 0 to code 1, and maps 2, 8, 9 and 10 to code 2. Any other value passes
        /// through unchanged: 9 gives 2, and 3 gives 3.
        /// </summary>
        public ushort GetMsLevelCode()
            => (ushort)(IsMsOne() ? 1 : IsMsOrFragment() ? 2 : GetMsLevel());
        /// <summary>
        /// Compares against the exact upper-case texts. Anything else, including null or a
        /// different case, gives NA.
        /// </summary>
        public AlroliaPolarityTypes GetPolarity()
            => GetPolarityText() == "POSITIVE" ? AlroliaPolarityTypes.Positive :
                GetPolarityText() == "NEGATIVE" ? AlroliaPolarityTypes.Negative : AlroliaPolarityTypes.NA;


        /// <summary>
        /// Writes the id, the time, the length-prefixed polarity string and the MS level, matching
        /// the read order in ReadFrom. The polarity text must be non-null here, because
        /// BinaryWriter.Write(string) rejects null.
        /// </summary>
        internal void WriteTo(BinaryWriter bw)
        {
            bw.Write(GetId());
            bw.Write(GetTimeMinutes());
            bw.Write(GetPolarityText());
            bw.Write(GetMsLevel());
        }

        internal static FrameRecord ReadFrom(BinaryReader br)
        {
            var id = br.ReadInt64();
            var timeMinutes = br.ReadDouble();
            var polarityText = br.ReadString();
            var msLevel = br.ReadInt32();
            return new FrameRecord(id, timeMinutes, polarityText, msLevel);
        }

        /// <summary>Determines whether the specified object is equal to the current object.</summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>true if the specified object is equal to the current object; otherwise, false.</returns>
        public override bool Equals(Object obj)
        {
            var objType = obj as FrameRecord;
            return objType != null
                && this.GetId() == objType.GetId()
                && this.GetTimeMinutes() == objType.GetTimeMinutes()
                && this.GetPolarityText() == objType.GetPolarityText()
                && this.GetMsLevel() == objType.GetMsLevel()
                && this.GetParentId() == objType.GetParentId()
                && this.GetPeakCount() == objType.GetPeakCount()
                && this.GetExtraCount() == objType.GetExtraCount();
        }

        /// <summary>
        /// Returns a hash code of this <see cref="FrameRecord"/>.
        /// </summary>
        /// <returns>Hash code of this <see cref="FrameRecord"/>.</returns>
        public override int GetHashCode()
        {
            // A null polarity text contributes 0, so the hash works for rows where that column was
            // not a string.
            return this.GetId().GetHashCode() ^ this.GetTimeMinutes().GetHashCode()
                ^ this.GetMsLevel().GetHashCode() ^ (this.GetPolarityText()?.GetHashCode() ?? 0)
                ^ this.GetParentId().GetHashCode() ^ this.GetPeakCount().GetHashCode() ^ this.GetExtraCount().GetHashCode();
        }

        /// <summary>
        /// Returns a <see cref="String"/> that represents this <see cref="FrameRecord"/>.
        /// </summary>
        /// <returns>A <see cref="String"/> that represents this <see cref="FrameRecord"/>.</returns>
        public override string ToString()
        {
            return String.Format(
                StringResolver.GetString(613449873),
                this.GetId(), this.GetTimeMinutes(), this.GetPolarityText(), this.GetMsLevel(),
                this.GetParentId(), this.GetPeakCount(), this.GetExtraCount());
        }
    }

    /// <summary>
    /// One row of four columns: id, mz, charge and scan id. Any other column count throws.
    /// </summary>
    internal sealed class LockMassRecord
    {
        private readonly long _Id;
        private readonly double _Mz;
        private readonly int _Charge;
        private readonly long _ScanId;


        internal LockMassRecord(object[] values)
        {
            var count = values.Length;
            if (count == 4)
            {
                if (values[0] is long)
                {
                    _Id = (long)values[0];
                }
                if (values[1] is double)
                {
                    _Mz = (double)values[1];
                }
                if (values[2] is long)
                {
                    // Charge is stored as a long in the row and narrowed to int.
                    _Charge = (int)(long)values[2];
                }
                if (values[3] is long)
                {
                    _ScanId = (long)values[3];
                }
            }
            else
            {
                throw new RawDataAccessException(
                    MessageStore.ALROLIA536015, null, null,
                    new ArgumentOutOfRangeException(StringResolver.GetString(613449749))
                    );
            }
        }

        public long GetId()
            => _Id;

        public double GetMz()
            => _Mz;

        public int GetCharge()
            => _Charge;

        public long GetScanId()
            => _ScanId;


        /// <summary>Determines whether the specified object is equal to the current object.</summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>true if the specified object is equal to the current object; otherwise, false.</returns>
        public override bool Equals(Object obj)
        {
            var objType = obj as LockMassRecord;
            return objType != null
                && this.GetId() == objType.GetId()
                && this.GetMz() == objType.GetMz()
                && this.GetCharge() == objType.GetCharge()
                && this.GetScanId() == objType.GetScanId();
        }

        /// <summary>
        /// Returns a hash code of this <see cref="LockMassRecord"/>.
        /// </summary>
        /// <returns>Hash code of this <see cref="LockMassRecord"/>.</returns>
        public override int GetHashCode()
        {
            return this.GetId().GetHashCode() ^ this.GetMz().GetHashCode()
                ^ this.GetCharge() ^ this.GetScanId().GetHashCode();
        }

        /// <summary>
        /// Returns a <see cref="String"/> that represents this <see cref="LockMassRecord"/>.
        /// </summary>
        /// <returns>A <see cref="String"/> that represents this <see cref="LockMassRecord"/>.</returns>
        public override string ToString()
        {
            return String.Format(
                StringResolver.GetString(613449990),
                this.GetId(), this.GetScanId(), this.GetCharge(), this.GetMz());
        }
    }

    /// <summary>
    /// Peaks of one scan. Holds the raw index values, the intensities, and a same-length buffer
    /// filled from the indices by the native conversion. The per-scan spectra and MergeSpectra both
    /// use that converted buffer, not the raw indices.
    /// </summary>
    protected internal sealed class ScanPeaks : IDisposable
    {
        private double[] _MzValues;
        private double[] _Intensities;
        private double[] _CentroidBuffer;
        private bool _DisposedValue;


        /// <summary>
        /// The index and intensity arrays must have the same length, otherwise the constructor
        /// throws. The converted buffer is allocated at the same length and filled at once, so the
        /// handle must still be open for this frame when the object is built.
        /// </summary>
        internal ScanPeaks(double[] mzValues, double[] intensities, ulong handle, long frameId)
        {
            if (mzValues.Length != intensities.Length)
            {
                throw new RawDataAccessException(
                    MessageStore.ALROLIA536011, null, null,
                    new ArgumentException()
                    );
            }
            SetMzValues(mzValues);
            SetIntensities(intensities);
            SetCentroidBuffer(new double[GetPeakCount()]);
            TimsNative.tims_index_to_mz(handle, frameId, mzValues, GetCentroidBuffer(), (uint)GetPeakCount());
        }


        protected internal double[] GetMzValues()
            => _MzValues;
        protected void SetMzValues(double[] value)
            => _MzValues = value;

        protected internal double[] GetIntensities()
            => _Intensities;
        protected void SetIntensities(double[] value)
            => _Intensities = value;

        protected internal double[] GetCentroidBuffer()
            => _CentroidBuffer;
        protected void SetCentroidBuffer(double[] value)
            => _CentroidBuffer = value;

        /// <summary>
        /// The peak count is the length of the raw index array, which matches the other two arrays.
        /// </summary>
        internal int GetPeakCount()
            => GetMzValues().Length;


        #region IDisposable

        /// <summary>
        /// Only drops the array references. There is no unmanaged resource, so the disposing flag
        /// makes no difference.
        /// </summary>
        private void Dispose(Boolean disposing)
        {
            if (this._DisposedValue) return;

            SetCentroidBuffer(null);
            SetIntensities(null);
            SetMzValues(null);

            this._DisposedValue = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~ScanPeaks()
        {
            Dispose(false);
        }

        #endregion
    }

    /// <summary>
    /// One precursor row. The conversions key these records by frame id, and CreateFrameSettings
    /// reads their FrameBase values to set the isolation window.
    /// </summary>
    internal sealed class PrecursorRecord : FrameBase
    {
        private readonly long _PrecursorId;
        private readonly int _Charge;


        /// <summary>
        /// Column order is frame id, precursor id, two doubles, charge (a long narrowed to int),
        /// and a last double. Any length other than 6 throws, and wrongly typed values leave their
        /// fields at zero.
        /// </summary>
        internal PrecursorRecord(object[] values)
        {
            var count = values.Length;
            if (count == 6)
            {
                if (values[0] is long)
                {
                    SetFrameId((long)values[0]);
                }
                if (values[1] is long)
                {
                    _PrecursorId = (long)values[1];
                }
                if (values[2] is double)
                {
                    SetRetentionTime((double)values[2]);
                }
                if (values[3] is double)
                {
                    SetWindowWidth((double)values[3]);
                }
                if (values[4] is long)
                {
                    _Charge = (int)(long)values[4];
                }
                if (values[5] is double)
                {
                    SetCollisionEnergy((double)values[5]);
                }
            }
            else
            {
                throw new RawDataAccessException(
                    MessageStore.ALROLIA536013, null, null,
                    new ArgumentOutOfRangeException(StringResolver.GetString(613449749))
                    );
            }
        }


        public long GetPrecursorId()
            => _PrecursorId;

        public int GetCharge()
            => _Charge;


        /// <summary>
        /// Returns whether the specified <see cref="Object"/> equals this <see cref="PrecursorRecord"/>.
        /// </summary>
        /// <param name="obj">The <see cref="Object"/> to determine if it's equal to this <see cref="PrecursorRecord"/>.</param>
        /// <returns>true if the specified <see cref="Object"/> is equal to this <see cref="PrecursorRecord"/>; otherwise, false.</returns>
        public override bool Equals(Object obj)
        {
            var objType = obj as PrecursorRecord;
            return objType != null
                && base.Equals(objType)
                && this.GetPrecursorId() == objType.GetPrecursorId()
                && this.GetCharge() == objType.GetCharge();
        }

        /// <summary>
        /// Returns a hash code of this <see cref="PrecursorRecord"/>.
        /// </summary>
        /// <returns>Hash code of this <see cref="PrecursorRecord"/>.</returns>
        public override int GetHashCode()
        {
            // XOR of the base hash with the two extra fields, matching what Equals compares.
            return base.GetHashCode() ^ this.GetPrecursorId().GetHashCode() ^ this.GetCharge().GetHashCode();
        }

        /// <summary>
        /// Returns a <see cref="String"/> that represents this <see cref="PrecursorRecord"/>.
        /// </summary>
        /// <returns>A <see cref="String"/> that represents this <see cref="PrecursorRecord"/>.</returns>
        public override string ToString()
        {
            return String.Format(
                StringResolver.GetString(613449898),
                base.ToString(), this.GetPrecursorId(), this.GetCharge());
        }
    }

    /// <summary>
    /// A merged spectrum together with the frame it came from, the optional range or precursor, and
    /// its scan bounds. This is the unit that SpectrumSpool writes to and reads from disk.
    /// </summary>
    internal sealed class ScanSummary
    {
        private SpectrumData _Spectrum;
        private readonly FrameRecord _Record;
        private readonly FrameBase _Extra;
        private readonly int _StartIndex;
        private readonly int _EndIndex;


        /// <summary>
        /// Merges the scans at once, so only the summed arrays are kept and the list of per-scan
        /// peaks can be dropped.
        /// </summary>
        internal ScanSummary(List<ScanPeaks> peaks, FrameRecord record, int startIndex, int endIndex, FrameBase extra = null)
        {
            _Record = record;
            _Extra = extra;
            _StartIndex = startIndex;
            _EndIndex = endIndex;
            SetSpectrum(MergeSpectra(peaks));
        }

        private ScanSummary(SpectrumData spectrum, FrameRecord record, FrameBase extra, int startIndex, int endIndex)
        {
            SetSpectrum(spectrum);
            _Record = record;
            _Extra = extra;
            _StartIndex = startIndex;
            _EndIndex = endIndex;
        }


        internal SpectrumData GetSpectrum()
            => _Spectrum;
        private void SetSpectrum(SpectrumData value)
            => _Spectrum = value;

        internal FrameRecord GetRecord()
            => _Record;

        internal FrameBase GetExtra()
            => _Extra;

        internal int GetStartIndex()
            => _StartIndex;

        internal int GetEndIndex()
            => _EndIndex;


        /// <summary>
        /// Sums intensities across scans for identical converted mz values and returns them in
        /// ascending order. For example, scan A with values 100 and 200 and intensities 5 and 3,
        /// plus scan B with value 100 and intensity 2, give 100 and 200 with 7 and 3. An empty list
        /// gives empty arrays.
        /// </summary>
        internal static SpectrumData MergeSpectra(List<ScanPeaks> peaks)
        {
            // Sum up the intensities of equal m/z values.
            var summed = peaks.SelectMany(x => x.GetCentroidBuffer()).Distinct().ToDictionary(x => x, x => 0d);
            foreach (var scanPeaks in peaks)
            {
                for (int i = 0; i < scanPeaks.GetPeakCount(); i++)
                {
                    summed[scanPeaks.GetCentroidBuffer()[i]] += scanPeaks.GetIntensities()[i];
                }
            }

            var sorted = summed.OrderBy(x => x.Key).ToList();
            double[] mzValues = sorted.Select(x => x.Key).ToArray();
            double[] intensities = sorted.Select(x => x.Value).ToArray();
            return new SpectrumData(mzValues, intensities);
        }

        /// <summary>
        /// Layout: the record, then the extra (only when the MS level is not 0), then the start and
        /// end as Int32, the peak count as Int32, all mz doubles and then all intensity doubles.
        /// Any record with a non-zero MS level must carry a non-null extra. The intensity array
        /// must be as long as the mz array, because only one count is stored.
        /// </summary>
        internal void WriteTo(BinaryWriter bw)
        {
            GetRecord().WriteTo(bw);
            if (GetRecord().GetMsLevel() != 0)
            {
                GetExtra().WriteTo(bw);
            }
            bw.Write(GetStartIndex());
            bw.Write(GetEndIndex());

            var spectrum = GetSpectrum();
            bw.Write(spectrum.GetMz().Length);
            for (int i = 0; i < spectrum.GetMz().Length; i++)
            {
                bw.Write(spectrum.GetMz()[i]);
            }
            for (int i = 0; i < spectrum.GetIntensities().Length; i++)
            {
                bw.Write(spectrum.GetIntensities()[i]);
            }
        }

        /// <summary>
        /// Reads back the layout written by WriteTo, using the record's MS level to decide whether
        /// an extra follows.
        /// </summary>
        internal static ScanSummary ReadFrom(BinaryReader br)
        {
            var record = FrameRecord.ReadFrom(br);
            var extra = record.GetMsLevel() != 0 ? FrameBase.ReadFrom(br) : null;
            var startIndex = br.ReadInt32();
            var endIndex = br.ReadInt32();
            var count = br.ReadInt32();
            var mzValues = new double[count];
            var intensities = new double[count];
            for (int i = 0; i < count; i++)
            {
                mzValues[i] = br.ReadDouble();
            }
            for (int i = 0; i < count; i++)
            {
                intensities[i] = br.ReadDouble();
            }
            return new ScanSummary(new SpectrumData(mzValues, intensities), record, extra, startIndex, endIndex);
        }
    }

    #endregion


    #region Fields

    /// <summary>
    /// Fetched in READER_PROPERTIES and flushed at the end of OPEN. CLOSE does not clear it.
    /// </summary>
    private IScanSettings ScanSettings;
    private SQLiteConnection SQLiteCon;
    private string DataFilePath;

    /// <summary>
    /// A value of 0 means no handle is open. CLOSE uses that to decide what to release, and it
    /// resets both handles to 0.
    /// </summary>
    private ulong TransferHandle_TDF;
    private ulong TransferHandle_TSF;

    /// <summary>
    /// Filled by the conversion methods and cleared by CLOSE, so they only hold data during one
    /// OPEN call.
    /// </summary>
    private FrameRecord[] AllFrame;
    private Dictionary<long, List<ScanRange>> AllScanRanges;
    private Dictionary<long, PrecursorRecord> AllPrecursors;

    private TimsDataTypes DataType;
    /// <summary>
    /// These are null until READER_PROPERTIES finds a matching property with a recognized value.
    /// </summary>
    private bool? LockMassEnabled;
    private bool? CalibrationEnabled;
    private double? LockMassReference;
    private double? LockMassTolerance;
    private bool IncludeGroups;
    /// <summary>
    /// One uint buffer shared by every ReadScans call. It is allocated on first use and replaced
    /// only when a read needs more room.
    /// </summary>
    private uint[] ScanBuffer;
    /// <summary>
    /// With the default Groups mode, only summed spectra are produced.
    /// </summary>
    private OutputModes Modes = OutputModes.Groups;
    /// <summary>
    /// Holds the initial buffer length in uint entries, 10 × 1024 × 1024. ReadScans raises it when
    /// the native reader reports that it needs more.
    /// </summary>
    private int ScanBufferSize = 10485760;
    #endregion


    #region Constructor

    public TimsFileReader(ITimsDataSet settings) => this.SetSettings(settings);

    #endregion


    #region Private operational functions

    public bool WantsProfile()
    {
        return (this.Modes & OutputModes.Profile) == OutputModes.Profile;
    }

    public bool WantsCentroid()
    {
        return (this.Modes & OutputModes.Centroid) == OutputModes.Centroid;
    }

    public bool WantsGroups()
    {
        // Groups output is also produced whenever Centroid is requested. For example, Centroid
        // alone makes both WantsCentroid and WantsGroups true.
        return (this.Modes & OutputModes.Groups) == OutputModes.Groups
            || (this.Modes & OutputModes.Centroid) == OutputModes.Centroid;
    }


    /// <summary>
    /// TimsDataTypes of the current raw data.
    /// </summary>
    /// <returns>TimsDataTypes of the current raw data.</returns>
    public TimsDataTypes GetDataType()
    {
        return this.DataType;
    }

    private void SetDataType(TimsDataTypes value)
    {
        this.DataType = value;
    }


    public bool? GetLockMassEnabled()
    {
        return this.LockMassEnabled;
    }

    private void SetLockMassEnabled(bool? value)
    {
        this.LockMassEnabled = value;
    }


    public bool? GetCalibrationEnabled()
    {
        return this.CalibrationEnabled;
    }

    private void SetCalibrationEnabled(bool? value)
    {
        this.CalibrationEnabled = value;
    }


    public double? GetLockMassReference()
    {
        return this.LockMassReference;
    }

    private void SetLockMassReference(double? value)
    {
        this.LockMassReference = value;
    }


    public double? GetLockMassTolerance()
    {
        return this.LockMassTolerance;
    }

    private void SetLockMassTolerance(double? value)
    {
        this.LockMassTolerance = value;
    }


    public bool ShouldIncludeGroups()
    {
        return this.IncludeGroups;
    }

    private void SetShouldIncludeGroups(bool value)
    {
        this.IncludeGroups = value;
    }


    /// <summary>
    /// Open the raw data specified with the directory path and prepare to read.
    /// </summary>
    /// <param name="directoryPath">The directory path of raw dataset.</param>
    public override void OpenFile(string directoryPath)
    {
        // Confirm arguments.
        if (string.IsNullOrWhiteSpace(directoryPath))
            throw new RawDataAccessException(
                MessageStore.ALROLIA536002, null, null,
                new ArgumentNullException(nameof(directoryPath)));
        // Only an existing directory is accepted, because the analysis files are looked up by name
        // inside it.
        if (!Directory.Exists(directoryPath))
            throw new RawDataAccessException(
                MessageStore.ALROLIA536003, null, null,
                new ArgumentException($"The status of {nameof(directoryPath)} is not a path of any existing directory.", nameof(directoryPath)));

        // Update properties.
        this.dataPath = directoryPath;
        // The dataset count is 1 for a TSF file plus the TDF count from the output modes. A
        // directory holding only a TDF file in the default Groups mode gives 1.
        this.SetMs1Count(this.GetTsfDatasetCount() + this.GetTdfDatasetCount());
        if (!this.HasMs1Data())
        {
            throw new RawDataAccessException(MessageStore.ALROLIA036004, null, null, null);
        }
        ((IResettable)this.GetSettings()).Reset();
        // The settings are reset before conversion and flushed after it, so a conversion that
        // throws leaves them unflushed.
        this.OPEN();
        ((IResettable)this.GetSettings()).Flush();
    }


    private bool IsTsfFileAvailable()
    {
        return File.Exists(Path.Combine(this.dataPath, StringResolver.GetString(613450448)));
    }

    private bool IsTdfFileAvailable()
    {
        return File.Exists(Path.Combine(this.dataPath, StringResolver.GetString(613450435)));
    }

    private int GetTsfDatasetCount()
    {
        return this.IsTsfFileAvailable() ? 1 : 0;
    }


    private int GetTdfDatasetCount()
    {
        if (this.IsTdfFileAvailable())
        {
            // A per-scan dataset exists only if profile or centroid output is wanted, and the
            // summed dataset only if groups are wanted. Profile plus Groups gives 2, Centroid
            // alone also gives 2 because it implies groups, and Groups alone gives 1.
            var count = (!this.WantsProfile() && !this.WantsCentroid())
                ? 0
                : 1;
            return count + (this.WantsGroups() ? 1 : 0);
        }
        return 0;
    }


    private void OPEN()
    {
        // Passed by ref through the conversion. Each dataset that is actually written leaves it
        // one higher, so 0 after conversion means nothing was produced.
        var TargetConversionMethod = 0;
        try
        {
            var tdfFilePath = Path.Combine(this.dataPath, StringResolver.GetString(613450435));
            var tsfFilePath = Path.Combine(this.dataPath, StringResolver.GetString(613450448));
            // TDF takes precedence: the TSF file is opened only when no TDF file is present.
            if (File.Exists(tdfFilePath))
            {
                // The native open returns 0 on failure, which is turned into an exception before
                // any SQLite work starts.
                this.TransferHandle_TDF = TimsNative.tims_open(this.dataPath, 0);
                if (this.TransferHandle_TDF == 0) { throw new RawDataAccessException(MessageStore.ALROLIA536005, null, "Bruker_TIMSDATA_SDK_TDF_file_reader", null); }
                // The same analysis file is opened as a SQLite database, and its tables supply the
                // properties, frames, precursors and scan ranges.
                this.SQLiteCon = new SQLiteConnection("Data Source = " + tdfFilePath);
                SQLiteCon.Open();
                this.DataFilePath = tdfFilePath;
                this.SetDataType(TimsDataTypes.TDF);
                // Properties are read before conversion so that the lock-mass and calibration
                // flags are set when spectra are created.
                this.READER_PROPERTIES();
                this.ConvertTdfData(ref TargetConversionMethod);
            }
            else if (File.Exists(tsfFilePath))
            {
                this.TransferHandle_TSF = TimsDataNative.TsfOpen(this.dataPath, 0);
                if (this.TransferHandle_TSF == 0) { throw new RawDataAccessException(MessageStore.ALROLIA536005, null, StringResolver.GetString(613450583), null); }
                SQLiteCon = new SQLiteConnection("Data Source = " + tsfFilePath);
                SQLiteCon.Open();
                this.DataFilePath = tsfFilePath;
                this.SetDataType(TimsDataTypes.TSF);
                this.READER_PROPERTIES();
                this.ConvertTsfData(ref TargetConversionMethod);
            }
        }
        catch (DllNotFoundException ex) when (ExceptionFilter.IsLoadFailure(ex, out _))
        {
            // A load failure of the native library gets its own message. Other
            // DllNotFoundExceptions fall through to the general handler below.
            throw new RawDataAccessException(
                MessageStore.ALROLIA036017, ex, null, null
            );
        }
        catch (Exception ex)
        {
            // Wraps every other failure, including RawDataAccessExceptions thrown inside the try,
            // in one exception that names the directory.
            throw new RawDataAccessException(
                MessageStore.ALROLIA536006, ex,
                "Error has occurred while opening or reading a BAF or TSF file. the directory path : " + this.dataPath + StringResolver.GetString(613450546),
                null);
        }
        finally
        {
            // Runs on success as well, so handles, the connection and the cached tables are always
            // released and dataPath is cleared before OPEN returns.
            this.CLOSE();
        }
        // Reached only when conversion finished without throwing but wrote no dataset, for example
        // when neither analysis file exists or every frame info came out empty.
        if (TargetConversionMethod == 0)
        {
            throw new RawDataAccessException(MessageStore.ALROLIA036007, null, null, null);
        }
        // The null check covers a run in which no analysis file was found, so READER_PROPERTIES
        // never set ScanSettings.
        this.ScanSettings?.Flush();
    }


    /// <summary>
    /// Each step checks or clears its own state, so repeated calls, including the one from Dispose
    /// after OPEN, only release what is still held.
    /// </summary>
    private void CLOSE()
    {
        if (this.SQLiteCon != null)
        {
            this.SQLiteCon.Close();
            this.SQLiteCon = null;
        }
        if (this.TransferHandle_TDF != 0)
        {
            TimsNative.tims_close(this.TransferHandle_TDF);
            this.TransferHandle_TDF = 0;
        }
        if (this.TransferHandle_TSF != 0)
        {
            TimsDataNative.TsfClose(this.TransferHandle_TSF);
            this.TransferHandle_TSF = 0;
        }
        this.AllFrame = null;
        this.AllPrecursors = null;
        this.AllScanRanges = null;
        this.SetDataType(TimsDataTypes.None);
        // Clearing dataPath means a later OPEN needs OpenFile to set it again.
        this.dataPath = null;
        this.DataFilePath = null;
    }

    private void READER_PROPERTIES()
    {
        #region gettingProperties

        // Scan settings slot 1 receives the instrument metadata. The vendor and model metadata are
        // chosen from the data type that OPEN set just before this call.
        this.ScanSettings = this.GetSettings().GetScanSettings(1);
        this.ScanSettings.Reset();
        MetadataSetter.SetMetadata(this.ScanSettings, StringResolver.GetString(613451899), AlroliaInstrumentManufacturers.Bruker);
        if (this.GetDataType() == TimsDataTypes.TSF)
        {
            MetadataSetter.SetMetadata(this.ScanSettings, StringResolver.GetString(613453773), "Bruker TimsTOF series");
        }
        else if (this.GetDataType() == TimsDataTypes.TDF)
        {
            MetadataSetter.SetMetadata(this.ScanSettings, StringResolver.GetString(613453773), "Bruker TimsTOF Pro series");
        }

        KeyValuePair<string, string>[] ArrayKVP;
        using (var SQLite_Command = this.SQLiteCon.CreateCommand())
        {
            SQLite_Command.CommandText = StringResolver.GetString(613450691);
            // Each row becomes a key/value pair. The as casts turn non-string columns into null,
            // and such values are skipped by the blank check below.
            ArrayKVP = QueryRunner.ExecuteToCollection(SQLite_Command)
                .Select(Arr => new KeyValuePair<string, string>(Arr[0] as string, Arr[1] as string)).ToArray();
        }
        foreach (var KVP in ArrayKVP)
        {
            // A blank value never overwrites a setting, so a property that is present but empty
            // acts as if it were missing.
            if (!string.IsNullOrWhiteSpace(KVP.Value))
            {
                var key = KVP.Key;
                if (key == "MzAcqRangeLower")
                {
                    // The text is parsed with the current culture. A value that does not parse
                    // leaves the setting null.
                    if (double.TryParse(KVP.Value, out double AcquisitionRangeLower))
                    {
                        this.SetLockMassReference(AcquisitionRangeLower);
                    }
                }
                else if (key == "MzAcqRangeUpper")
                {
                    if (double.TryParse(KVP.Value, out double AcquisitionRangeUpper))
                    {
                        this.SetLockMassTolerance(AcquisitionRangeUpper);
                    }
                }
                else if (key == StringResolver.GetString(613450646))
                {
                    MetadataSetter.SetMetadata(this.ScanSettings, StringResolver.GetString(613453759), KVP.Value);
                }
                else if (key == StringResolver.GetString(613453727))
                {
                    MetadataSetter.SetMetadata(this.ScanSettings, StringResolver.GetString(613453727), KVP.Value);
                }
                else if (key == StringResolver.GetString(613450017))
                {
                    MetadataSetter.SetMetadata(this.ScanSettings, StringResolver.GetString(613457119), KVP.Value);
                }
                else if (key == StringResolver.GetString(613450631))
                {
                    MetadataSetter.SetMetadata(this.ScanSettings, StringResolver.GetString(613451940), KVP.Value);
                }
                else if (key == StringResolver.GetString(613450674))
                {
                    MetadataSetter.SetMetadata(this.ScanSettings, StringResolver.GetString(613451836), KVP.Value);
                }
                else if (key == StringResolver.GetString(613456980))
                {
                    MetadataSetter.SetMetadata(this.ScanSettings, StringResolver.GetString(613451800), KVP.Value);
                }
                else if (key == StringResolver.GetString(613457022))
                {
                    MetadataSetter.SetMetadata(this.ScanSettings, StringResolver.GetString(613457137), KVP.Value);
                }
                else if (key == StringResolver.GetString(613456961))
                {
                    // Only the two recognized texts map to true or false. Any other text sets
                    // null, which later reads as false through GetValueOrDefault.
                    this.SetLockMassEnabled(
                        KVP.Value == StringResolver.GetString(613457044) ? true
                        : KVP.Value == StringResolver.GetString(613457052) ? false
                        : (bool?)null);
                }
                else if (key == StringResolver.GetString(613456915))
                {
                    this.SetCalibrationEnabled(
                        KVP.Value == StringResolver.GetString(613457044) ? true
                        : KVP.Value == StringResolver.GetString(613457052) ? false
                        : (bool?)null);
                }
            }
        }
        this.ScanSettings.Clear();

        #endregion
    }

    private void ConvertTsfData(ref int datasetCount)
    {
        // The first index is 1 whenever the TSF file exists, which is always the case on this
        // path.
        this.ScanSettings.SetFirstIndex(this.GetTsfDatasetCount());

        using (var SQLite_Command = this.SQLiteCon.CreateCommand())
        {
            SQLite_Command.CommandText = StringResolver.GetString(613457028);
            // When only MS1 spectra are kept, a filter is appended to the frame query and
            // precursors are not loaded at all.
            if (this.GetKeepOnlyMs1Spectra())
            {
                SQLite_Command.CommandText += StringResolver.GetString(613457223);
            }
            var rows = QueryRunner.ExecuteToCollection(SQLite_Command);
            this.AllFrame = rows.Select(x => new FrameRecord(x)).ToArray();
            if (!this.GetKeepOnlyMs1Spectra())
            {
                SQLite_Command.CommandText = StringResolver.GetString(613457274);
                rows = QueryRunner.ExecuteToCollection(SQLite_Command);
                // ToDictionary throws if two precursor rows share a frame id. Any such exception
                // is wrapped by OPEN.
                this.AllPrecursors = rows.Select(x => new PrecursorRecord(x)).ToDictionary(x => x.GetFrameId());
            }
            else
            {
                this.AllPrecursors = null;
            }
        }

        // The counter is incremented before use, so the first dataset asks for frame info 1.
        var frameInfo = this.GetSettings().GetFrameInfo(++datasetCount);
        frameInfo.Reset();
        // The frame info id is the number of frames, one spectrum per frame.
        frameInfo.SetId((uint)this.AllFrame.Length);
        frameInfo.SetDetectorType(AlroliaDetectorTypes.MS);
        frameInfo.Clear();

        uint SpectrumID = 0;
        foreach (var frame in this.AllFrame)
        {
            // For TSF frames the extra count is used as the number of line-spectrum peaks to
            // allocate and read.
            int peakCount = (int)frame.GetExtraCount();
            double[] indices = new double[peakCount];
            double[] mzValues = new double[peakCount];
            float[] intensities = new float[peakCount];
            TimsDataNative.TsfReadLineSpectrumV2(this.TransferHandle_TSF, frame.GetId(), indices, intensities, peakCount);
            // Indices are converted in place into the mz array of the same length, using the
            // still-open TSF handle.
            TimsDataNative.TsfIndexToMz(this.TransferHandle_TSF, frame.GetId(), indices, mzValues, (uint)peakCount);

            // A precursor is attached only when the MS level code is above 1 and a row exists for
            // this frame. An MS1 frame (code 1), or an MS2 frame with no precursor row, gets null.
            PrecursorRecord precursor = (1 >= frame.GetMsLevelCode() || !(this.AllPrecursors?.ContainsKey(frame.GetId()) ?? false))
                ? null
                : this.AllPrecursors[frame.GetId()];
            var spectrum = this.CreateFrameSettings(frameInfo, ref SpectrumID, frame, precursor, null, null, null);
            PeakWriter.WritePeaks(spectrum, mzValues, intensities, false);

            // Profile data is added only when profile spectra are kept and calibration is
            // explicitly enabled. A null calibration flag counts as disabled.
            if (this.GetKeepProfileSpectra())
            {
                if (this.GetCalibrationEnabled().GetValueOrDefault())
                {
                    // The first call passes a null buffer to get the profile length. The second
                    // call fills a buffer of exactly that length.
                    int profileLength = TimsDataNative.TsfReadProfileSpectrumV2(this.TransferHandle_TSF, frame.GetId(), null, 0);
                    uint[] profile = new uint[profileLength];
                    TimsDataNative.TsfReadProfileSpectrumV2(this.TransferHandle_TSF, frame.GetId(), profile, profileLength);
                    // Profile point positions 0 to length − 1 are converted to mz values for the
                    // frame, giving one mz value per profile intensity.
                    double[] profileIndices = Enumerable.Range(0, profileLength).Select(x => (double)x).ToArray();
                    double[] profileMz = new double[profileIndices.Length];
                    TimsDataNative.TsfIndexToMz(this.TransferHandle_TSF, frame.GetId(), profileIndices, profileMz, (uint)profileMz.Length);
                    double[] profileIntensities = Enumerable.Range(0, profileLength).Select(x => (double)profile[x]).ToArray();
                    spectrum.Normalize(profileMz, profileIntensities);
                }
            }
            spectrum.Flush();
        }
        // A dataset slot is kept only if at least one spectrum was written. Otherwise the counter
        // is rolled back so OPEN can detect an empty result.
        if (0u < SpectrumID)
        {
            frameInfo.Flush();
            return;
        }
        datasetCount--;
    }

    /// <summary>
    /// Creates and fills the next spectrum in the frame info. The spectrum is returned cleared, so
    /// callers add peaks and then flush it. The precursor argument accepts any FrameBase, so scan
    /// ranges and precursor records go through the same code.
    /// </summary>
    private IFrameSettings CreateFrameSettings(IFrameInfo frameInfo, ref uint spectrumId, FrameRecord frame, FrameBase precursor, double? mobility, int? startScan, int? endScan)
    {
        // The id is pre-incremented, so spectra are numbered from 1 and the caller's counter ends
        // equal to the number created.
        var spectrum = frameInfo.GetFrame(++spectrumId);
        spectrum.Reset();
        spectrum.SetPrecursorScanId((uint)frame.GetId());
        // The value set is the frame time divided by 60, so a time of 120 gives 2.
        spectrum.SetCollisionEnergy(frame.GetTimeMinutes() / 60d);
        spectrum.SetMsLevel(frame.GetMsLevelCode());
        spectrum.SetPolarity(frame.GetPolarity());
        if (precursor != null)
        {
            spectrum.SetIsolationWidth(precursor.GetRetentionTime());
            // The mz range is set only for a positive width, centred on the retention-time value.
            // A value of 500 with width 2 gives 499 to 501, while a width of 0 or less leaves the
            // range unset.
            if (0d < precursor.GetWindowWidth())
            {
                spectrum.SetMzRange(new AlroliaValueRange<double>(
                    precursor.GetRetentionTime() - precursor.GetWindowWidth() / 2d,
                    precursor.GetRetentionTime() + precursor.GetWindowWidth() / 2d));
            }
            spectrum.SetRetentionTime(precursor.GetCollisionEnergy());
        }
        // Mobility is attached only for per-scan spectra. Merged spectra pass null.
        if (mobility.HasValue)
        {
            AttributeSetter.SetAttribute<double>(spectrum, StringResolver.GetString(613457346), mobility.Value);
        }
        // Validity follows the calibration flag, so a missing or unrecognized flag marks the
        // spectrum invalid.
        spectrum.SetIsValid(this.GetCalibrationEnabled().GetValueOrDefault());
        spectrum.Clear();
        return spectrum;
    }

    private void ConvertTdfData(ref int datasetCount)
    {
        // No TDF dataset is wanted under the current modes, so nothing is read and the counter
        // stays unchanged.
        if (this.GetTdfDatasetCount() == 0)
        {
            return;
        }
        this.ScanSettings.SetFirstIndex(this.GetTdfDatasetCount());

        // These flags record which MS level values occur in the frames. They decide which
        // scan-range and precursor tables are queried.
        bool wantsMsMs = false;
        bool wantsDetails = false;
        bool wantsCalibration = false;
        bool wantsSummary = false;
        // The tables are cleared first so that a branch not loaded below reads as null, which the
        // frame loops check.
        this.AllScanRanges = null;
        this.AllPrecursors = null;

        #region getFrames

        using (var SQLite_Command = this.SQLiteCon.CreateCommand())
        {
            SQLite_Command.CommandText = StringResolver.GetString(613457406);
            if (this.GetKeepOnlyMs1Spectra())
            {
                SQLite_Command.CommandText += StringResolver.GetString(613457223);
            }
            var rows = QueryRunner.ExecuteToCollection(SQLite_Command);
            this.AllFrame = rows.Select(x => new FrameRecord(x)).ToArray();
            if (!this.GetKeepOnlyMs1Spectra())
            {
                SQLite_Command.CommandText = StringResolver.GetString(613457314);
                rows = QueryRunner.ExecuteToCollection(SQLite_Command);
                ExceptionFilter.ForEach(rows, row =>
                {
                    // Only long values are matched. Any other level in the result is ignored.
                    if (row[0] is long)
                    {
                        switch ((long)row[0])
                        {
                            case 2:
                                wantsSummary = true;
                                break;
                            case 8:
                                wantsMsMs = true;
                                break;
                            case 9:
                                wantsDetails = true;
                                break;
                            case 10:
                                wantsCalibration = true;
                                break;
                        }
                    }
                });

                if (wantsMsMs)
                {
                    SQLite_Command.CommandText = StringResolver.GetString(613457525);
                    rows = QueryRunner.ExecuteToCollection(SQLite_Command);
                    // Range rows are grouped into one list per frame id.
                    this.AllScanRanges = rows.Select(x => new ScanRange(x))
                        .GroupBy(x => x.GetFrameId())
                        .ToDictionary(x => x.Key, x => x.ToList());
                }
                if (wantsDetails)
                {
                    SQLite_Command.CommandText = StringResolver.GetString(613457613);
                    rows = QueryRunner.ExecuteToCollection(SQLite_Command);
                    if (this.AllScanRanges == null)
                    {
                        this.AllScanRanges = rows.Select(x => new ScanRange(x))
                            .GroupBy(x => x.GetFrameId())
                            .ToDictionary(x => x.Key, x => x.ToList());
                    }
                    else
                    {
                        // Rows from this second table are merged in with Dictionary.Add, which
                        // throws if a frame id already has ranges from an earlier table.
                        ExceptionFilter.ForEach(
                            rows.Select(x => new ScanRange(x)).GroupBy(x => x.GetFrameId()),
                            x => this.AllScanRanges.Add(x.Key, x.ToList()));
                    }
                    // Turning this on makes every frame info written afterwards get the group
                    // name.
                    this.SetShouldIncludeGroups(true);
                }
                if (wantsCalibration)
                {
                    SQLite_Command.CommandText = StringResolver.GetString(613457694);
                    rows = QueryRunner.ExecuteToCollection(SQLite_Command);
                    if (this.AllScanRanges == null)
                    {
                        this.AllScanRanges = rows.Select(x => new ScanRange(x))
                            .GroupBy(x => x.GetFrameId())
                            .ToDictionary(x => x.Key, x => x.ToList());
                    }
                    else
                    {
                        ExceptionFilter.ForEach(
                            rows.Select(x => new ScanRange(x)).GroupBy(x => x.GetFrameId()),
                            x => this.AllScanRanges.Add(x.Key, x.ToList()));
                    }
                }
                if (wantsSummary)
                {
                    SQLite_Command.CommandText = StringResolver.GetString(613457274);
                    rows = QueryRunner.ExecuteToCollection(SQLite_Command);
                    // Precursors are keyed by frame id, and a duplicate frame id makes
                    // ToDictionary throw.
                    this.AllPrecursors = rows.Select(x => new PrecursorRecord(x)).ToDictionary(x => x.GetFrameId());
                }
            }
        }

        #endregion

        uint SpectrumID = 0;
        uint frameCounter = 0;

        // Summed spectra only.
        if (!this.WantsProfile() && !this.WantsCentroid() && this.WantsGroups())
        {
            // Summed-only path: one merged spectrum for each MS1 frame, one for each scan range of
            // a fragmentation frame, and one for each precursor frame.
            int total = this.AllFrame.Count(x => x.IsMsOne());
            if (!this.GetKeepOnlyMs1Spectra())
            {
                // This looks up the ranges of each fragmentation frame directly, so every such
                // frame must have an entry in the range table.
                total += this.AllFrame.Where(x => x.IsFragmentation()).Sum(x => this.AllScanRanges[x.GetId()].Count);
                total += this.AllFrame.Count(x => x.IsPrecursorScan());
            }

            var summaryInfo = this.GetSettings().GetFrameInfo(++datasetCount);
            summaryInfo.Reset();
            summaryInfo.SetId((uint)total);
            summaryInfo.SetDetectorType(AlroliaDetectorTypes.MS);
            AttributeSetter.SetAttribute(summaryInfo, StringResolver.GetString(613450017), StringResolver.GetString(613457890));
            if (this.ShouldIncludeGroups())
            {
                summaryInfo.SetName(StringResolver.GetString(613450223));
            }
            summaryInfo.Clear();

            foreach (var frame in this.AllFrame)
            {
                // The frame's peak count is used as its number of scans: scans 0 to n − 1 get one
                // mobility value each.
                double[] scanNumbers = Enumerable.Range(0, (int)frame.GetPeakCount()).Select(x => (double)x).ToArray();
                double[] mobilities = new double[frame.GetPeakCount()];
                TimsNative.tims_scannum_to_oneoverk0(this.TransferHandle_TDF, frame.GetId(), scanNumbers, mobilities, (uint)frame.GetPeakCount());

                if (frame.IsMsOne())
                {
                    // All scans of the MS1 frame are merged into one spectrum without a precursor.
                    var merged = ScanSummary.MergeSpectra(this.ReadScanPeaks(this.TransferHandle_TDF, frame.GetId(), 0u, (uint)frame.GetPeakCount(), mobilities));
                    var spectrum = this.CreateFrameSettings(summaryInfo, ref SpectrumID, frame, null, null, null, null);
                    spectrum.ApplyMassCalibration(merged.GetMz(), merged.GetIntensities(), false);
                    spectrum.Flush();
                }
                else if (frame.IsFragmentation() && this.AllScanRanges != null)
                {
                    foreach (var range in this.AllScanRanges[frame.GetId()])
                    {
                        // The stored end scan is inclusive, so 1 is added to get the exclusive
                        // bound. A range from 100 to 120 reads 21 scans.
                        var merged = ScanSummary.MergeSpectra(this.ReadScanPeaks(this.TransferHandle_TDF, frame.GetId(), (uint)range.GetStartScan(), (uint)range.GetEndScan() + 1u, mobilities));
                        var spectrum = this.CreateFrameSettings(summaryInfo, ref SpectrumID, frame, range, null, null, null);
                        spectrum.ApplyMassCalibration(merged.GetMz(), merged.GetIntensities(), false);
                        spectrum.Flush();
                    }
                }
                else if (frame.IsPrecursorScan() && this.AllPrecursors != null)
                {
                    // The indexer throws if a precursor frame has no row, which OPEN wraps.
                    var precursor = this.AllPrecursors[frame.GetId()];
                    var merged = ScanSummary.MergeSpectra(this.ReadScanPeaks(this.TransferHandle_TDF, frame.GetId(), 0u, (uint)frame.GetPeakCount(), mobilities));
                    var spectrum = this.CreateFrameSettings(summaryInfo, ref SpectrumID, frame, precursor, null, null, null);
                    spectrum.ApplyMassCalibration(merged.GetMz(), merged.GetIntensities(), false);
                    spectrum.Flush();
                }
            }
            // All merged spectra go into this single frame info, and the method returns without
            // building a per-scan dataset.
            summaryInfo.Flush();
            return;
        }

        // Spectra per scan.
        long spectrumCount = this.AllFrame.Where(x => x.IsMsOne()).Sum(x => x.GetPeakCount());
        // The per-scan total starts with one spectrum per scan of every MS1 frame. Fragmentation
        // and precursor spectra are added only when not restricted to MS1 and not in centroid
        // mode.
        if (!this.GetKeepOnlyMs1Spectra() && !this.WantsCentroid())
        {
            // Without profile output, each range counts once. With profile output, each range
            // counts its inclusive scans: ranges 10 to 19 and 30 to 34 give 2 in the first case
            // and 15 in the second.
            spectrumCount += this.AllFrame.Where(x => x.IsFragmentation()).Sum(x =>
            {
                var ranges = this.AllScanRanges[x.GetId()];
                if (!this.WantsProfile())
                {
                    return (long)ranges.Count();
                }
                return ranges.Sum(r => r.GetEndScan() - r.GetStartScan() + 1L);
            });
            spectrumCount += this.AllFrame.Count(x => x.IsPrecursorScan());
        }

        // The spool lives for the rest of the method and is deleted on exit, including when an
        // exception is thrown.
        using (var spool = new SpectrumSpool())
        {
        var frameInfo = this.GetSettings().GetFrameInfo(++datasetCount);
        frameInfo.Reset();
        // Empty scans are skipped below, so the number of spectra actually written can be lower
        // than this id.
        frameInfo.SetId((uint)spectrumCount);
        frameInfo.SetDetectorType(AlroliaDetectorTypes.MS);
        // The type attribute gets a suffix that names the range tables present, joined in a fixed
        // order, and no suffix when neither is present.
        AttributeSetter.SetAttribute(frameInfo, StringResolver.GetString(613450017),
            StringResolver.GetString(613457849) + (wantsMsMs | wantsDetails
                ? StringResolver.GetString(613455945) + string.Join(
                    StringResolver.GetString(613455973),
                    new[] { wantsMsMs ? StringResolver.GetString(613455977) : null, wantsDetails ? StringResolver.GetString(613455891) : null }
                        .Where(x => x != null))
                : string.Empty));
        if (this.ShouldIncludeGroups())
        {
            frameInfo.SetName(StringResolver.GetString(613450223));
        }
        frameInfo.Clear();

        foreach (var frame in this.AllFrame)
        {
            // Reopen the reader every 500 frames.
            if (++frameCounter % 500u == 0u)
            {
                // The handle is replaced by a freshly opened one, and every later read uses the
                // new handle. If the reopen fails, conversion stops with an exception.
                TimsNative.tims_close(this.TransferHandle_TDF);
                this.TransferHandle_TDF = TimsNative.tims_open(this.dataPath, 0);
                if (this.TransferHandle_TDF == 0)
                {
                    throw new RawDataAccessException(MessageStore.ALROLIA536008, null, "Bruker_TIMSDATA_SDK_TDF_file_reader", null);
                }
            }

            double[] scanNumbers = Enumerable.Range(0, (int)frame.GetPeakCount()).Select(x => (double)x).ToArray();
            double[] mobilities = new double[frame.GetPeakCount()];
            // One mobility value is computed per scan of the frame. ReadScanPeaks checks that the
            // requested scan end does not exceed this array.
            TimsNative.tims_scannum_to_oneoverk0(this.TransferHandle_TDF, frame.GetId(), scanNumbers, mobilities, (uint)frame.GetPeakCount());

            if (frame.IsMsOne())
            {
                // The peaks are read once and used both for the per-scan spectra and for the
                // spooled summary.
                var peaks = this.ReadScanPeaks(this.TransferHandle_TDF, frame.GetId(), 0u, (uint)frame.GetPeakCount(), mobilities);
                if (this.WantsProfile() || this.WantsCentroid())
                {
                    int scanIndex = 0;
                    foreach (var scanPeaks in peaks)
                    {
                        double mobility = mobilities[scanIndex++];
                        // Scans with no peaks produce no spectrum but still advance the mobility
                        // index, so the mobility stays aligned with the scan position.
                        if (scanPeaks.GetPeakCount() != 0)
                        {
                            var spectrum = this.CreateFrameSettings(frameInfo, ref SpectrumID, frame, null, mobility, scanIndex, null);
                            spectrum.ApplyMassCalibration(scanPeaks.GetCentroidBuffer(), scanPeaks.GetIntensities(), false);
                            spectrum.Flush();
                        }
                    }
                }
                if (this.WantsGroups())
                {
                    // The MS1 summary records the scans 0 up to the scan count as its bounds, so
                    // its end value is exclusive.
                    spool.Add(new ScanSummary(peaks, frame, 0, (int)frame.GetPeakCount(), null));
                }
            }
            else if (frame.IsFragmentation() && this.AllScanRanges != null)
            {
                foreach (var range in this.AllScanRanges[frame.GetId()])
                {
                    var peaks = this.ReadScanPeaks(this.TransferHandle_TDF, frame.GetId(), (uint)range.GetStartScan(), (uint)range.GetEndScan() + 1u, mobilities);
                    if (this.WantsProfile())
                    {
                        // The index starts at the range's first scan, so it addresses the mobility
                        // array by absolute scan number.
                        int scanIndex = (int)range.GetStartScan();
                        foreach (var scanPeaks in peaks)
                        {
                            double mobility = mobilities[scanIndex++];
                            if (scanPeaks.GetPeakCount() != 0)
                            {
                                var spectrum = this.CreateFrameSettings(frameInfo, ref SpectrumID, frame, range, mobility, scanIndex, null);
                                spectrum.ApplyMassCalibration(scanPeaks.GetCentroidBuffer(), scanPeaks.GetIntensities(), false);
                                spectrum.Flush();
                            }
                        }
                    }
                    if (this.WantsGroups())
                    {
                        // Range summaries store the inclusive end scan, unlike the exclusive end
                        // stored for MS1 and precursor frames.
                        spool.Add(new ScanSummary(peaks, frame, (int)range.GetStartScan(), (int)range.GetEndScan(), range));
                    }
                }
            }
            else if (frame.IsPrecursorScan() && this.AllPrecursors != null)
            {
                // The precursor is looked up before reading, so a frame with no precursor row
                // throws before any scan is decoded.
                var precursor = this.AllPrecursors[frame.GetId()];
                var peaks = this.ReadScanPeaks(this.TransferHandle_TDF, frame.GetId(), 0u, (uint)frame.GetPeakCount(), mobilities);
                if (this.WantsProfile())
                {
                    int scanIndex = 0;
                    foreach (var scanPeaks in peaks)
                    {
                        double mobility = mobilities[scanIndex++];
                        if (scanPeaks.GetPeakCount() != 0)
                        {
                            var spectrum = this.CreateFrameSettings(frameInfo, ref SpectrumID, frame, precursor, mobility, scanIndex, null);
                            spectrum.ApplyMassCalibration(scanPeaks.GetCentroidBuffer(), scanPeaks.GetIntensities(), false);
                            spectrum.Flush();
                        }
                    }
                }
                if (this.WantsGroups())
                {
                    spool.Add(new ScanSummary(peaks, frame, 0, (int)frame.GetPeakCount(), precursor));
                }
            }
        }

        // The per-scan slot is kept only if at least one spectrum was written. Otherwise the
        // counter goes back so the summed dataset can reuse the slot.
        if (0u < SpectrumID)
        {
            frameInfo.Flush();
        }
        else
        {
            datasetCount--;
        }

        // Summed spectra.
        if (this.WantsGroups())
        {
            // The summed dataset takes the next slot after the per-scan one, or the same slot if
            // the per-scan dataset was empty.
            frameInfo = this.GetSettings().GetFrameInfo(++datasetCount);
            // Replays every spooled summary into this frame info and returns the number of spectra
            // written.
            SpectrumID = spool.WriteAll(this, frameInfo);
            if (0u < SpectrumID)
            {
                frameInfo.Flush();
                return;
            }
            // An empty spool gives back its slot, so the counter again reflects only datasets that
            // were written.
            datasetCount--;
        }
        }
    }

    /// <summary>
    /// Fills the shared ScanBuffer with the packed data of scans from scanBegin up to, but not
    /// including, scanEnd. The mobilities argument is only passed on to the retry.
    /// </summary>
    private void ReadScans(ulong handle, long frameId, uint scanBegin, uint scanEnd, double[] mobilities)
    {
        if (this.ScanBuffer == null)
        {
            this.ScanBuffer = new uint[this.ScanBufferSize];
        }
        // The native call returns the number of entries the data needs, which can be larger than
        // the buffer it was given.
        uint requiredLength = TimsNative.tims_read_scans_v2(handle, frameId, scanBegin, scanEnd, this.ScanBuffer, (uint)this.ScanBufferSize);
        // A return of 0 is treated as a read failure for this frame and scan range.
        if (requiredLength == 0u)
        {
            throw new RawDataAccessException(
                MessageStore.ALROLIA536009, null,
                string.Format(StringResolver.GetString(613455924), frameId, scanBegin, scanEnd),
                null);
        }
        // When the data does not fit, the buffer size becomes 1.5 times the required length and
        // the read is repeated. A requirement of 12,000,000 entries against the initial buffer
        // gives a new size of 18,000,000.
        if (requiredLength > this.ScanBufferSize)
        {
            // Enlarge the buffer and read again.
            this.ScanBufferSize = (int)(requiredLength * 1.5);
            this.ScanBuffer = null;
            this.ReadScans(handle, frameId, scanBegin, scanEnd, mobilities);
        }
    }

    /// <summary>
    /// Returns one ScanPeaks per scan from scanBegin up to, but not including, scanEnd, decoded
    /// from the shared buffer, so the list length equals scanEnd − scanBegin.
    /// </summary>
    private List<ScanPeaks> ReadScanPeaks(ulong handle, long frameId, uint scanBegin, uint scanEnd, double[] mobilities)
    {
        // The bounds must satisfy begin ≤ end ≤ number of mobility values. Begin 0 and end 50 with
        // 40 mobilities throws.
        if (scanEnd < scanBegin || mobilities.Length < scanEnd)
        {
            throw new RawDataAccessException(
                MessageStore.ALROLIA536010, null, null,
                new ArgumentOutOfRangeException());
        }
        uint scanCount = scanEnd - scanBegin;
        this.ReadScans(handle, frameId, scanBegin, scanEnd, mobilities);

        var result = new List<ScanPeaks>();
        int scan = (int)scanBegin;
        int scanIndex = 0;
        // The buffer starts with one peak count per scan, followed by each scan's indices and then
        // its intensities. With counts 2 and 1, the first scan's indices sit at entries 2 and 3
        // and its intensities at 4 and 5, and the second scan's index is at 6 and its intensity at
        // 7.
        int offset = (int)scanCount;
        while (scan < scanEnd)
        {
            int peakCount = (int)this.ScanBuffer[scanIndex];
            double[] indices = new double[peakCount];
            double[] intensities = new double[peakCount];
            for (int i = 0; i < peakCount; i++)
            {
                indices[i] = this.ScanBuffer[offset + i];
                intensities[i] = this.ScanBuffer[offset + peakCount + i];
            }
            offset += 2 * peakCount;
            // Each ScanPeaks converts its indices with the same handle and frame immediately, so
            // the values are derived before the handle can change.
            result.Add(new ScanPeaks(indices, intensities, handle, frameId));
            scan++;
            scanIndex++;
        }
        return result;
    }

    #endregion


    #region IDisposable

    /// <summary>
    /// Releases the native handles and the SQLite connection through CLOSE before the base class
    /// disposes. Once the disposed flag is set, later calls return at once.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (this.disposed)
        {
            return;
        }
        this.CLOSE();
        base.Dispose(disposing);
    }

    #endregion
}
