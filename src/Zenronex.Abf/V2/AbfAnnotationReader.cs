using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;
using System.Xml;
using System.Runtime.Serialization;

namespace Zenronex.Abf.V2
{
    /// <summary>
    /// a class to manage annotations
    /// </summary>
    public class AbfAnnotationReader : AbfAnnotation
    {
        /// <summary>
        /// a file reader with eventual imperfections. The file reader hides some of the 
        /// imperfect aspects of the messy annotation implementations, which make
        /// the reading and writing process error-prone and suffers from compatibility
        /// problems with updates. 
        /// </summary>
        protected VersatileDataFileReader fileReader;
        protected VersatileDataPack versatileDataPackReader;

        /// <summary>
        /// the start position in file for this initiation string
        /// </summary>
        protected long annotationStartPosition;
        private bool m_ApplyMaxBufferForBinaryReader = false;

        /// <summary>
        /// constrcutor for reading annotation file from data input stream
        /// </summary>
        /// <param name="annotationStartPosition"></param>
        /// <param name="fileReader"></param>
        public AbfAnnotationReader(long annotationStartPosition, VersatileDataFileReader fileReader)
        {
            this.fileReader = fileReader;
            this.annotationStartPosition = annotationStartPosition;

            this.versatileDataPackReader = new VersatileDataPack(this.fileReader, this.annotationStartPosition);

            actualStartPositionOfAnnotationImage = -1;
        }

        
        /// <summary>
        /// if true, it allows to read very large chucks of pieces of data, since 
        /// there is typically a buffer with 8192 bytes in the binary reader used to
        /// read data fragments.
        /// </summary>
        public bool ApplyMaxBufferForBinaryReader
        {
            get { return m_ApplyMaxBufferForBinaryReader; }
            set { m_ApplyMaxBufferForBinaryReader = value; }
        }
        /// <summary>
        /// tries to read the header part without raising exception, returns true if it has been actually read
        /// and sets the actualStartPositionOfAnnotationImage used in hot direct read to read 
        /// the actual image.
        /// </summary>
        public bool TryToReadAnnotationHeader()
        {
            long saveFilePosition = fileReader.Position;
            fileReader.Position = annotationStartPosition;
            actualStartPositionOfAnnotationImage = -1;

            for (int i = 0; i <= 5; i++)
            {
                System.Type dataType;
                object param;
                try
                {
                    dataType = this.versatileDataPackReader.UnpackData(out param);
                    if (dataType == null)
                    {
                        break;
                    }
                }
                catch
                {
                    fileReader.Position = saveFilePosition;
                    return false;
                }
                bool isValid = true;
                switch (i)
                {
                    case 0:
                        if (dataType != typeof(VersatileDataPack.SpecialSymbols) || (VersatileDataPack.SpecialSymbols)param != VersatileDataPack.SpecialSymbols.BeginOfAnnotatedBlock)
                            isValid = false;
                        break;
                    case 1:
                        if (dataType != typeof(string))
                            isValid = false;
                        else
                            this.Header = (string)param;
                        break;
                    case 2:
                        if (dataType != typeof(string))
                            isValid = false;
                        else
                            this.TypeString = (string)param;
                        break;
                    case 3:
                        if (dataType != typeof(long))
                            isValid = false;
                        else
                            this.Length = (long)param;
                        break;
                    case 4:
                        if (dataType != typeof(bool))
                            isValid = false;
                        else
                            this.IsBinarySerialized = (bool)param;
                        break;
                    case 5:
                        if (dataType != typeof(VersatileDataPack.SpecialSymbols) || (VersatileDataPack.SpecialSymbols)param != VersatileDataPack.SpecialSymbols.EndOfAnnotatedBlock)
                        {
                            isValid = false;
                        }
                        else
                        {
                            this.actualStartPositionOfAnnotationImage = this.versatileDataPackReader.PositionInReadingFile;
                            this.fileReader.Position = saveFilePosition;
                            return true;
                        }
                        break;
                }
                if (!isValid)
                    break;
            }
            this.fileReader.Position = saveFilePosition;
            return false;
        }


        /// <summary>
        /// reads the annotation image and deserializes it into an object. This has to be called only
        /// after TryToReadAnnotationHeader() has succeeded. Returns the raw image for raw annotations
        /// or when byte[] is requested, and null if the annotation type cannot be resolved.
        /// </summary>
        /// <param name="objectType"></param>
        /// <returns></returns>
        public object GetAnnotationObject(System.Type objectType = null, bool applyMaxBufferForBinaryReader = false)
        {
            if (actualStartPositionOfAnnotationImage < 0) 
                throw new VersatileDataPackDataException("Attempting to read annotation image but the header was not read before.");
            if (actualStartPositionOfAnnotationImage + Length != fileReader.Length)
                throw new VersatileDataPackDataException("Attempting to read annotation image but the size is incorrect with respect to the entire length of the pack.");
               
            long saveFilePosition = fileReader.Position;
            fileReader.Position = this.actualStartPositionOfAnnotationImage;
            this.Image = new byte[this.Length];
            if (fileReader.Read(this.Image, 0, (int)Length) != Length)
                throw new VersatileDataPackDataException("Could not read " + Header + " annotated data block.");

            if (this.TypeString == "raw" || objectType == typeof(byte[]))
                return this.Image;

            // do replacement in namespace for abf bug correction
            string str = Regex.Replace(this.TypeString, @", Version=[\d.]+, Culture=[\w-]+, PublicKeyToken=[\w]*", delegate(Match m)
                { return string.Empty; });

            if (objectType == null)
            {
                objectType = System.Type.GetType(this.TypeString) ??
                System.AppDomain.CurrentDomain.GetAssemblies()
                .Select(t => t.GetType(str))
                .FirstOrDefault(t => t != null);
            }

            if (objectType == null)
            {
                return null;
            }
            
            object reconstructedObject = null;
            using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream(this.Image, false))
            {
                DataContractSerializer dcs = new DataContractSerializer(objectType);

                if (this.IsBinarySerialized)
                {

                    XmlDictionaryReader reader;
                    if (applyMaxBufferForBinaryReader || this.ApplyMaxBufferForBinaryReader)
                    {
                        XmlDictionaryReaderQuotas quotas = new XmlDictionaryReaderQuotas();
                        quotas.MaxStringContentLength = int.MaxValue;
                        quotas.MaxArrayLength = int.MaxValue;
                        quotas.MaxBytesPerRead = int.MaxValue;
                        reader = XmlDictionaryReader.CreateBinaryReader(memoryStream, null, quotas);
                    }
                    else
                    {
                        XmlDictionaryReaderQuotas quotas = new XmlDictionaryReaderQuotas();
                        reader = XmlDictionaryReader.CreateBinaryReader(memoryStream, null, quotas);
                    }
                    
                  
                    reconstructedObject = dcs.ReadObject(reader);
                }
                else
                    reconstructedObject = dcs.ReadObject(memoryStream);
            }
            return reconstructedObject;
        }
    }
}
