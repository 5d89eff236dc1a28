using System;
using System.Linq;
using System.IO;

namespace Zenronex.Abf.V2
{
    /// <summary>
    /// the current implementation of abf as versatile data pack allows only the
    /// use of single data type at a time for the file reading and file writing process.
    /// abf actually wraps itself with a writer and a reader, thus hides the VersatileDataFilereader
    /// and VersatileDataFileWriter, which have are more general and compliant with
    /// the versatile concept.
    /// </summary>
    public abstract partial class AbfAsVdp
    {
        public bool DoesValidAnnotationExist()
        {
            if (GlobalJumpTable.PositionOfExtraDataSegmentForAnnotation <= 0)
                return false;

            if (fileReader != null)
           {
                 if (fileReader.Length < GlobalJumpTable.PositionOfExtraDataSegmentForAnnotation)
                     return false;

                AbfAnnotationReader annotationReader =
                    new AbfAnnotationReader(GlobalJumpTable.PositionOfExtraDataSegmentForAnnotation, fileReader);

                if (!annotationReader.TryToReadAnnotationHeader())
                    return false;

                if (annotationReader.actualStartPositionOfAnnotationImage + annotationReader.Length !=
                    fileReader.Length)
                    return false;

                return true;
           }
           else
                 return true;
        }

        /// <summary>
        /// removes the abf annotation in file
        /// </summary>
        /// <param name="fileWriter"></param>
        public void RemoveAnnotation(VersatileDataFileWriter fileWriter = null)
        {
            if (this.GlobalJumpTable.PositionOfExtraDataSegmentForAnnotation <= 0)
                return;
            long? lengthToSet = null;
            if (DoesValidAnnotationExist())
                lengthToSet = this.GlobalJumpTable.PositionOfExtraDataSegmentForAnnotation;
            TemporallySwitchToAbfAsVdpWriterToInvokeWriterAction(fileWriter,
                (AbfAsVdpWriter abfAsVdpWriter, VersatileDataFileWriter privateFileWriter, object[] privateActionArgs) =>
                {
                    long? privateLengthToSet = (long?)privateActionArgs[0];
                    if (privateLengthToSet != null)
                        privateFileWriter.SetLength(privateLengthToSet.Value);
                    abfAsVdpWriter.GlobalJumpTable.UpdateJumpTableForExtraDataSegment(-1, privateFileWriter);
                }, lengthToSet);
        }

        /// <summary>
        /// writes an annotation. if the annotation has already existed, it will be replaced
        /// </summary>
        /// <param name="header">header of the annotation</param>
        /// <param name="annotationObject">the actual annotation object to be written</param>
        /// <param name="isBinarySerialized">if set to true, the object will be serialized in a binary format
        /// than xml encoded format, an object which was serialized in a binary format, suffers from
        /// backward/forward version incompatibility problems</param>
        /// <param name="fileWriter">a file writer argument, typically set to null to indicate, apply to the current absoluteVersatileabfFilestream
        ///  pointer, otherwise, an explicitly passed fileWriter will be used and not the
        /// absoluteVersatileabfFileStream</param>
        public void WriteAnnotation(string header,
            object annotationObject, VersatileDataFileWriter fileWriter = null,
            bool isBinarySerialized = true, bool doNotCheckExistenceOfAnnotation = false)
        {
            VersatileDataFileBase targetFile;
            targetFile = fileWriter;

            if (fileWriter == null)
            {
                targetFile = fileReader;
            }

            long positionForWriting;
            VersatileDataFileBase lengthSource = targetFile;

            if (doNotCheckExistenceOfAnnotation == false && this.DoesValidAnnotationExist())
                positionForWriting = GlobalJumpTable.PositionOfExtraDataSegmentForAnnotation;
            else
                positionForWriting = lengthSource.Length;

            TemporallySwitchToAbfAsVdpWriterToInvokeWriterAction(fileWriter,
                (AbfAsVdpWriter abfAsVdpWriter, VersatileDataFileWriter privateFileWriter, object[] privateActionArgs) =>
                {
                    long privatePositionForWriting = (long)privateActionArgs[0];
                    string privateHeader = (string)privateActionArgs[1];
                    object privateAnnotationObject = privateActionArgs[2];
                    bool privateIsBinarySerialized = (bool)privateActionArgs[3];

                    AbfAnnotationWriter annotationWriter =
                        new AbfAnnotationWriter(privateHeader, privateAnnotationObject, privateIsBinarySerialized);
                    annotationWriter.Write(privatePositionForWriting, privateFileWriter);
                    abfAsVdpWriter.GlobalJumpTable.UpdateJumpTableForExtraDataSegment(
                        privatePositionForWriting, privateFileWriter);
                }, 
                positionForWriting, header, annotationObject, isBinarySerialized);
        }

        /// <summary>
        /// writes an annotation. if the annotation has already existed, it will be replaced
        /// </summary>
        /// <param name="header">header of the annotation</param>
        /// <param name="typeString">typeString of the annotation to be serializable- 
        /// usually you can use the type.AssemblyQualifiedName of the serializable object</param>
        /// <param name="annotationImage">actual binary representation of annotation</param>
        /// <param name="isBinary">if set to true, the object will be serialized in a binary format
        /// than xml encoded format, an object which was serialized in a binary format, suffers from
        /// backward/forward version incompatibility problems</param>
        public void WriteAnnotation(string header,
            string typeString, bool isBinary, byte[] annotationImage, VersatileDataFileWriter fileWriter = null)
        {
            VersatileDataFileBase targetFile;
            targetFile = fileWriter;

            if (fileWriter == null)
            {
                targetFile = fileReader;
            }

            long positionForWriting;
            VersatileDataFileBase lengthSource = targetFile;

            if (this.DoesValidAnnotationExist())
                positionForWriting = GlobalJumpTable.PositionOfExtraDataSegmentForAnnotation;
            else
                positionForWriting = lengthSource.Length;

            TemporallySwitchToAbfAsVdpWriterToInvokeWriterAction(fileWriter,
                (AbfAsVdpWriter abfAsVdpWriter, VersatileDataFileWriter privateFileWriter, object[] privateActionArgs) =>
                {
                    long privatePositionForWriting = (long)privateActionArgs[0];
                    string privateHeader = (string)privateActionArgs[1];
                    string privateTypeString = (string)privateActionArgs[2];
                    bool privateIsBinarySerialized = (bool)privateActionArgs[3];
                    byte[] privateAnnotationImage = (byte[])privateActionArgs[4];

                    AbfAnnotationWriter annotationWriter = 
                        new AbfAnnotationWriter(privateHeader, privateTypeString, privateIsBinarySerialized, privateAnnotationImage);
                    annotationWriter.Write(privatePositionForWriting, privateFileWriter);
                    abfAsVdpWriter.GlobalJumpTable.UpdateJumpTableForExtraDataSegment(
                        privatePositionForWriting, privateFileWriter);
                }, 
                positionForWriting, header, typeString, isBinary, annotationImage);
        }

        /// <summary>
        /// writes an annotation which only simply contains a array of binary data, since the data
        /// is of a binary nature, it is assumed that it is not actually serialized.
        /// use AbfAnnotation.annotationImage to retrieve actual annotation image
        /// </summary>
        /// <param name="annotationImage"></param>
        /// <param name="header"></param>
        public void WriteAnnotation(byte[] annotationImage, string header, VersatileDataFileWriter fileWriter = null)
        {
            VersatileDataFileBase targetFile;
            targetFile = fileWriter;

            if (fileWriter == null)
            {
                targetFile = fileReader;
            }

            long positionForWriting;
            VersatileDataFileBase lengthSource = targetFile;

            if (this.DoesValidAnnotationExist())
                positionForWriting = GlobalJumpTable.PositionOfExtraDataSegmentForAnnotation;
            else
                positionForWriting = lengthSource.Length;

            TemporallySwitchToAbfAsVdpWriterToInvokeWriterAction(fileWriter,
                (AbfAsVdpWriter abfAsVdpWriter, VersatileDataFileWriter privateFileWriter, object[] privateActionArgs) =>
                {
                    long privatePositionForWriting = (long)privateActionArgs[0];
                    byte[] privateAnnotationImage = (byte[])privateActionArgs[1];
                    string privateHeader = (string)privateActionArgs[2];

                    AbfAnnotationWriter annotationWriter =
                        new AbfAnnotationWriter(privateAnnotationImage, privateHeader);
                    annotationWriter.Write(privatePositionForWriting, privateFileWriter);
                    abfAsVdpWriter.GlobalJumpTable.UpdateJumpTableForExtraDataSegment(
                        privatePositionForWriting, privateFileWriter);
                },
                positionForWriting, annotationImage, header);
        }

        public void TemporallySwitchToAbfAsVdpWriterToInvokeWriterAction(
            VersatileDataFileWriter fileWriter, ActionForAbfWriter actionForAbfWriter,
            params object[] argsForActionAbfWriter)
        {
            AbfAsVdp abfAsVdp = this;
            AbfAsVdpWriter abfAsVdpWriter = null;

            if (this is AbfAsVdpReader)
            {
                if (fileWriter != null)
                    throw new ArgumentException("You cannot pass a file writer argument to remove the annotation " +
                        "of a file opened for reading and is writable.", "fileWriter");
                abfAsVdpWriter = new AbfAsVdpWriter(this);
            }
            else if (this is AbfAsVdpWriter)
            {
                if (fileWriter == null)
                    throw new ArgumentNullException("fileWriter argument cannot be null for writing annotation");
                abfAsVdpWriter = (AbfAsVdpWriter)this;
            }
            else
                throw new VersatileDataPackDataException("AbfAsVdp: Unexpected type");

            bool isFileWriterExternalResource = false;
            if (this is AbfAsVdpReader)
            {
                string existingFilePath = ((AbfAsVdpReader)abfAsVdp).fileReader.FilePath;
                ((AbfAsVdpReader)this).ReleaseFileReaderAcquriedFileResource();

                fileWriter = new VersatileDataFileWriter(existingFilePath, FileMode.Open);

                isFileWriterExternalResource = true;
            }

            actionForAbfWriter(abfAsVdpWriter, fileWriter, argsForActionAbfWriter);

            if (isFileWriterExternalResource)
            {
                fileWriter.Dispose();

                ((AbfAsVdpReader)this).ReOpenFileReaderAcquiredFileResource();
            }
        }


        public AbfDescriptor AbfDescriptor { get; protected set; }

        /// <summary>
        /// the measurement table, it is invalidated/outdated immediately after actual AbfDescriptor.Jumptable is modified
        /// </summary>
        public AbfGlobalJumpTable GlobalJumpTable { get; protected set; }

        /// <summary>
        /// an index for the measurements, it is invalidated/outdated immediately after actual GlobalJumpTable is modified
        /// </summary>
        public VersatileDataIndex MeasurementIndex { get; protected set; }
        public AbfMeasurementsCollection Measurements { get; protected set; }
        public int CountMeasurements { get { return Measurements.Count; } }
        public AbfFormatOption FormatOption
        {
            get { return this.AbfDescriptor.FormatOption; }
            set { this.AbfDescriptor.FormatOption = value; }
        }
        protected internal VersatileDataFileReader fileReader { get; protected set; }
    }
}
