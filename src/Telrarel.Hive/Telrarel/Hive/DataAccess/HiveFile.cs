/*
 * Opens a file through a single DataReader, reading the header and then the measurement
 * collection, and reads or changes the file-level annotation. Version 2 files keep the annotation
 * at the last jump target of the measurement index, at the end of the file. Version 3 files keep
 * it in the annotation store reached through the measurement collection. Each operation that
 * changes the file first refuses if the header's checksum was verified, then writes through an
 * AnnotationWriter on the reader's own stream, disposes the writer and calls reader.Refill.
 * Dispose releases the reader and drops the measurement collection.
 */
using Telrarel.Hive.Exceptions;
using System;

namespace Telrarel.Hive.DataAccess
{
    public class HiveFile : IDisposable
    {
        internal FileHeader Header = new FileHeader();
        private DataReader reader;
        private string filePath;
        private MeasurementCollection measurementCollection;
        private bool disposed;

        /// <summary>
        /// Requires a 64-bit process and runs the license expiry check before the file is opened.
        /// The header must be read before the measurement collection, because ReadHeader sets the
        /// format version the reader later depends on. If anything fails, the reader is disposed
        /// and the exception is rethrown.
        /// </summary>
        public HiveFile(string filePath)
        {
            if (!Environment.Is64BitProcess)
            {
                throw new HiveException(StringTable.Lookup(-591048099));
            }
            LicenseManager.GetInstance().CheckLicenseExpiry();
            reader = new DataReader(filePath, 64);
            try
            {
                this.filePath = filePath;
                Header.ReadHeader(reader);
                measurementCollection = new MeasurementCollection(reader);
                // Gives the annotation store the header as its flusher.
                AnnotationStore.flusher = Header;
            }
            catch
            {
                reader?.Dispose();
                reader = null;
                throw;
            }
        }

        /// <summary>
        /// Reached through MeasurementCollection, so this throws NullReferenceException once
        /// Dispose has cleared the collection.
        /// </summary>
        private AnnotationIndex AnnotationStore => MeasurementCollection.store;

        public string FilePath => filePath;

        public MeasurementCollection MeasurementCollection => measurementCollection;

        public bool IsReadOnly => reader.IsReadOnly();

        public Version FileFormatVersion => Header.GetFormatVersion();

        public Version? ConverterVersion => Header.GetConverterVersion();

        public byte[]? ReadFileAnnotation()
        {
            if (Header.GetIsChecksumValid())
            {
                throw new HiveException(TextResources.GetText08());
            }
            // A last jump target of 0 means no annotation has been written, so null is returned.
            if (MeasurementCollection.index.GetLastJumpTarget() == 0)
            {
                return null;
            }
            if (reader.GetFormatVersion().Major == 2)
            {
                // The annotation runs from the jump target to the end of the file. With a length
                // of 10000 and a target of 9000, the seek covers 1000 bytes, the block header is
                // consumed, and the rest is returned.
                int length = (int)(reader.GetLength() - MeasurementCollection.index.GetLastJumpTarget());
                reader.Seek(MeasurementCollection.index.GetLastJumpTarget(), length);
                reader.ReadAnnotatedBlock();
                length = (int)(reader.GetLength() - reader.GetAbsolutePosition());
                return reader.ReadBytes2(length, true);
            }
            if (reader.GetFormatVersion().Major == 3)
            {
                return AnnotationStore.GetFirstEntry().ReadSegment(reader);
            }
            throw new HiveException($"{StringTable.Lookup(-591048147)}{reader.GetFormatVersion()}{StringTable.Lookup(-591048166)}");
        }

        public void WriteFileAnnotation(byte[] annotationBytes)
        {
            if (Header.GetIsChecksumValid())
            {
                throw new HiveException(TextResources.GetText09());
            }
            if (IsReadOnly)
            {
                throw new ReadOnlyFileException(TextResources.GetText02());
            }
            AnnotationWriter writer = new AnnotationWriter(reader.GetStream());
            if (reader.GetFormatVersion().Major == 2)
            {
                long num = MeasurementCollection.index.GetLastJumpTarget();
                // A version 2 file with no annotation yet gets one appended at its current end.
                // The index is rewritten to point there before the block is written.
                if (num == 0L)
                {
                    num = reader.GetLength();
                }
                MeasurementCollection.index.SetLastJumpTarget(num);
                MeasurementCollection.index.WriteV2(writer);
                writer.WriteAnnotatedBlock(annotationBytes, num);
            }
            else
            {
                // Version 3 files below minor 2 have their store flushed first, and then the
                // reader is moved to version 3.2. The header's own version is left unchanged.
                if (reader.GetFormatVersion().Major == 3 && reader.GetFormatVersion().Minor < 2)
                {
                    AnnotationStore.Flush(writer);
                    reader.SetFormatVersion(new Version(3, 2, 0, 0));
                }
                AnnotationStore.WriteNewEntry(writer, annotationBytes);
            }
            writer.Dispose();
            reader.Refill();
        }

        public void ClearFileAnnotation()
        {
            if (Header.GetIsChecksumValid())
            {
                throw new HiveException(TextResources.GetText10());
            }
            if (IsReadOnly)
            {
                throw new ReadOnlyFileException(TextResources.GetText01());
            }
            AnnotationWriter writer = new AnnotationWriter(reader.GetStream());
            if (reader.GetFormatVersion().Major == 2)
            {
                // Truncating at the jump target removes the annotation. The index is then reset to
                // 0 so ReadFileAnnotation returns null afterwards.
                reader.GetStream().SetLength(MeasurementCollection.index.GetLastJumpTarget());
                MeasurementCollection.index.SetLastJumpTarget(0L);
                MeasurementCollection.index.WriteV2(writer);
            }
            else if (reader.GetFormatVersion().Major == 3)
            {
                // A first-entry offset of 0 means there is nothing to clear, so the writer is
                // disposed and the method returns without calling Refill.
                if (AnnotationStore.GetFirstEntry().GetOffset() == 0L)
                {
                    writer.Dispose();
                    return;
                }
                AnnotationStore.Truncate(writer);
            }
            else
            {
                throw new HiveException($"{StringTable.Lookup(-591048147)}{reader.GetFormatVersion()}{StringTable.Lookup(-591048166)}");
            }
            writer.Dispose();
            reader.Refill();
        }

        public void ClearAllMeasurementAnnotations()
        {
            if (Header.GetIsChecksumValid())
            {
                throw new HiveException(TextResources.GetText13());
            }
            if (reader.GetFormatVersion().Major == 2)
            {
                throw new HiveException(TextResources.GetText07());
            }
            if (reader.GetFormatVersion().Major == 3)
            {
                // Compaction is refused while the store reports a pending state. Major versions
                // other than 2 and 3 get only the Refill.
                if (AnnotationStore.IsPending())
                {
                    throw new ReadOnlyFileException(TextResources.GetText03());
                }
                AnnotationWriter writer = new AnnotationWriter(reader.GetStream());
                AnnotationStore.CompactEntries(writer);
                writer.Dispose();
            }
            reader.Refill();
        }

        public override string ToString()
        {
            return FilePath;
        }

        /// <summary>
        /// The disposed flag makes the body run once, whether Dispose or the finalizer calls it
        /// first.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                reader?.Dispose();
                measurementCollection = null;
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        ~HiveFile()
        {
            Dispose(disposing: false);
        }
    }
}
