using System.Linq;
using System.IO;
using System.Xml;
using System.Runtime.Serialization;

namespace Zenronex.Abf.V2
{
    /// <summary>
    /// a class to manage annotations
    /// </summary>
    public class AbfAnnotationWriter : AbfAnnotation
    {
        /// <summary>
        /// writer: create annotation from annoatationObject
        /// </summary>
        /// <param name="header"></param>
        /// <param name="annotationObject"></param>
        /// <param name="isBinarySerialized"></param>
        public AbfAnnotationWriter(string header,
            object annotationObject, bool isBinarySerialized = true)
        {
            this.Header = header;
            TypeString = annotationObject.GetType().AssemblyQualifiedName;
            IsBinarySerialized = isBinarySerialized;

            DataContractSerializer dcs = new DataContractSerializer(annotationObject.GetType());

            using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream())
            {
                if (this.IsBinarySerialized)
                {
                    XmlDictionaryWriter writer = XmlDictionaryWriter.CreateBinaryWriter(memoryStream);
                    dcs.WriteObject(writer, annotationObject);
                    writer.Flush();
                }
                else
                    dcs.WriteObject(memoryStream, annotationObject);
                this.Image = memoryStream.ToArray();
            }
            Length = Image.Length;
        }

        /// <summary>
        /// writer: create annotation from avalable bytes
        /// </summary>
        /// <param name="header"></param>
        /// <param name="typeString"></param>
        /// <param name="isBinary"></param>
        /// <param name="annotationImage"></param>
        public AbfAnnotationWriter(string header,
            string typeString, bool isBinary, byte[] annotationImage)
        {
            Header = header;
            TypeString = typeString;
            IsBinarySerialized = isBinary;
            Image = annotationImage;
            Length = Image.Length;
        }

        internal AbfAnnotationWriter(byte[] annotationImage, string header)
        {
            Header = header;
            TypeString = "raw";
            IsBinarySerialized = false;
            Image = annotationImage;
            Length = annotationImage.Length;
        }

        /// <summary>
        /// writes the annotation at the given position , overriting all the content in the file after this position
        /// resets the data file writer file pointer onto its original position when FINISHED
        /// </summary>
        /// <param name="annotationStartPosition"></param>
        internal void Write(long annotationStartPosition, VersatileDataFileWriter fileWriter)
        {
            long saveFilePointerPosition = fileWriter.Position;
            fileWriter.SetLength(annotationStartPosition);
            fileWriter.Position = annotationStartPosition;
            
            fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.BeginOfAnnotatedBlock);
            fileWriter.VDP.PackData(this.Header);
            fileWriter.VDP.PackData(this.TypeString);
            fileWriter.VDP.PackData(this.Length);
            fileWriter.VDP.PackData(this.IsBinarySerialized);
            fileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.EndOfAnnotatedBlock);

            fileWriter.WriteBufferAndClear();
            fileWriter.Write(this.Image, 0, (int)this.Length);

            fileWriter.Flush();
            fileWriter.Position = saveFilePointerPosition;            
        }
    }
}
