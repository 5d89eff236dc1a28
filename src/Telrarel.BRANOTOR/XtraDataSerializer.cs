/*
 * Turns objects into bytes and back with DataContractSerializer, using either its binary XML
 * encoding or plain XML text. Each Write overload serializes into a MemoryStream first, then
 * copies the bytes to a FileStream, a byte array or an ALROLIAMfileDataAccess record. Each Read
 * overload gathers the bytes into a MemoryStream before decoding. Overloads without an isBinary
 * argument use IsBinary, which the constructor fixes and which defaults to true. Reading through
 * ALROLIAMfileDataAccess tries the current record layout first, falls back to an older one, and
 * sets IsOldAnnot to show which layout the last such read used.
 */
using System;
using System.Linq;

using System.Runtime.Serialization;
using System.IO;
using System.Xml;
using System.IO.Compression;

namespace Telrarel.BRANOTOR
{
    /// <summary>
    /// XtraDataのシリアライズを行うクラス
    /// </summary>
    public class XtraDataSerializer
    {
        private bool isBinary;
        private bool isOldAnnot;

        /// <summary>
        /// バイナリ形式でシリアライズするかどうか
        /// </summary>
        public bool IsBinary
        {
            get { return isBinary; }
            private set { isBinary = value; }
        }


        /// <summary>
        /// 旧形式のデータとして読み込んだかどうか
        /// </summary>
        public bool IsOldAnnot
        {
            get { return isOldAnnot; }
            private set { isOldAnnot = value; }
        }

        /// <summary>
        /// isBinary only sets the default for overloads without an isBinary argument; overloads
        /// that take one use their argument instead.
        /// </summary>
        public XtraDataSerializer(bool isBinary)
        {
            this.IsBinary = isBinary;
            this.IsOldAnnot = false;
        }

        public XtraDataSerializer() : this(true) { }

        #region 各種オーバーロードメソッド群

        #region Write系

        /// <summary>
        /// MemoryStreamにObjectを書き込む
        /// </summary>
        /// <param name="mstream">書き込むMemoryStream</param>
        /// <param name="obj">書き込むオブジェクト</param>
        /// <param name="isBinary">バイナリにシリアライズするかどうか</param>
        public void Write(MemoryStream mstream, object obj, bool isBinary)
        {
            // The serializer is built for the object's runtime type, so a reader must pass that
            // type, or one with a matching data contract, as objType.
            DataContractSerializer ds = new DataContractSerializer(obj.GetType());

            if (isBinary)
            {
                // The binary writer buffers its output, so Flush is needed before the bytes in
                // mstream are complete. mstream is left positioned at the end of the written data,
                // so a caller reading it back must seek to 0 first.
                XmlDictionaryWriter xdw = XmlDictionaryWriter.CreateBinaryWriter(mstream);
                ds.WriteObject(xdw, obj);
                xdw.Flush();
            }
            else
            {
                // The text path writes XML text straight into the stream.
                ds.WriteObject(mstream, obj);
            }
        }

        /// <summary>
        /// FileStreamにObjectを書き込む
        /// </summary>
        /// <param name="fs">書き込みファイルのFileStream</param>
        /// <param name="obj">書き込むオブジェクト</param>
        /// <param name="isBinary">バイナリにシリアライズするかどうか</param>
        public void Write(FileStream fs, object obj, bool isBinary)
        {
            // Writes at the FileStream's current position; the stream is neither flushed nor
            // closed here.
            using (MemoryStream mstream = new MemoryStream())
            {
                Write(mstream, obj, isBinary);

                byte[] img = mstream.ToArray();
                fs.Write(img, 0, img.Length);
            }
        }

        /// <summary>
        /// FileStreamにObjectを書き込む
        /// </summary>
        /// <param name="fs">書き込みファイルのFileStream</param>
        /// <param name="obj">書き込むオブジェクト</param>
        public void Write(FileStream fs, object obj)
        {
            this.Write(fs, obj, this.IsBinary);
        }

        /// <summary>
        /// 任意ファイルストリーム（圧縮ファイルストリームを含む）にObjectを書き込む
        /// </summary>
        /// <param name="facc">書き込みファイルのRDAMfileDataAccess</param>
        /// <param name="obj">書き込むオブジェクト</param>
        /// <param name="isBinary">バイナリにシリアライズするかどうか</param>
        public void Write(ALROLIAMfileDataAccess facc, object obj, bool isBinary)
        {
            using (MemoryStream mstream = new MemoryStream())
            {
                Write(mstream, obj, isBinary);

                byte[] img = mstream.ToArray();
                // The record is created four bytes larger than the payload, and PackData receives
                // the payload and its length.
                VL_Data vl = new VL_Data((uint)(img.Length + 4));
                // A write always produces the current layout, so IsOldAnnot is cleared.
                this.IsOldAnnot = false;
                vl.PackData(img, img.Length);
                facc.Write(vl);
            }
        }

        /// <summary>
        /// 任意ファイルストリーム（圧縮ファイルストリームを含む）にObjectを書き込む
        /// </summary>
        /// <param name="facc">書き込みファイルのRDAMfileDataAccess</param>
        /// <param name="obj">書き込むオブジェクト</param>
        public void Write(ALROLIAMfileDataAccess facc, object obj)
        {
            this.Write(facc, obj, this.IsBinary);
        }

        /// <summary>
        /// Byte配列にObjectを書き込む
        /// </summary>
        /// <param name="outAry">出力バイト配列</param>
        /// <param name="obj">書き込むオブジェクト</param>
        /// <param name="isBinary">バイナリにシリアライズするかどうか</param>
        public void Write(out byte[] outAry, object obj, bool isBinary)
        {
            // outAry holds the complete serialized image; reading it needs the same binary or text
            // choice.
            using (MemoryStream mstream = new MemoryStream())
            {
                Write(mstream, obj, isBinary);

                outAry = mstream.ToArray();
            }
        }

        /// <summary>
        /// Byte配列にObjectを書き込む
        /// </summary>
        /// <param name="outAry">出力バイト配列</param>
        /// <param name="obj">書き込むオブジェクト</param>
        public void Write(out byte[] outAry, object obj)
        {
            this.Write(out outAry, obj, this.IsBinary);
        }

        #endregion

        #region Read系

        /// <summary>
        /// MemoryStreamからObjectを読み込む
        /// </summary>
        /// <param name="mstream">読み込む元のMemoryStream</param>
        /// <param name="objType">読み込むオブジェクトが収まるクラスの型情報</param>
        /// <param name="isBinary">バイナリにシリアライズするかどうか</param>
        public object Read(MemoryStream mstream, Type objType, bool isBinary)
        {
            object obj = null;
            DataContractSerializer ds = new DataContractSerializer(objType);

            // Decoding starts at mstream's current position. The binary reader uses no shared
            // dictionary and a fresh XmlDictionaryReaderQuotas. Data written with isBinary true
            // must be read with true, and text must be read with false.
            if (isBinary)
            {
                XmlDictionaryReader xdr = XmlDictionaryReader.CreateBinaryReader(
                    mstream, null, new XmlDictionaryReaderQuotas());

                obj = ds.ReadObject(xdr);
            }
            else
            {
                obj = ds.ReadObject(mstream);
            }

            return obj;
        }

        /// <summary>
        /// FileStreamからObjectを読み込む
        /// </summary>
        /// <param name="fs">読み込む元のFileStream</param>
        /// <param name="objType">読み込むオブジェクトが収まるクラスの型情報</param>
        /// <param name="isBinary">バイナリにシリアライズするかどうか</param>
        public object Read(FileStream fs, Type objType, bool isBinary)
        {
            object obj = null;

            using (MemoryStream mstream = new MemoryStream())
            {
                // Copies fs.Length bytes from the current position into memory, then rewinds so
                // that Read(MemoryStream, …) starts at the first byte.
                int fileLength = (int)fs.Length;
                byte[] img = new byte[fileLength];
                fs.Read(img, 0, fileLength);
                mstream.Write(img, 0, fileLength);
                mstream.Seek(0, SeekOrigin.Begin);
                obj = Read(mstream, objType, isBinary);
            }
            return obj;
        }

        /// <summary>
        /// FileStreamからObjectを読み込む
        /// </summary>
        /// <param name="fs">読み込む元のFileStream</param>
        /// <param name="objType">読み込むオブジェクトが収まるクラスの型情報</param>
        public object Read(FileStream fs, Type objType)
        {
            return this.Read(fs, objType, this.IsBinary);
        }

        /// <summary>
        /// 任意ファイルストリーム（圧縮ファイルストリームを含む）からObjectを読み込む
        /// </summary>
        /// <param name="facc">読み込みファイルのRDAMfileDataAccess</param>
        /// <param name="objType">読み込むオブジェクトが収まるクラスの型情報</param>
        /// <param name="isBinary">バイナリにシリアライズしているかどうか</param>
        public object Read(ALROLIAMfileDataAccess facc, Type objType, bool isBinary)
        {
            object obj = null;
            using (MemoryStream mstream = new MemoryStream())
            {

                // ReadOld returns the record's payload bytes in either layout; they are then
                // decoded like any other byte image.
                byte[] img = ReadOld(facc);
                mstream.Write(img, 0, img.Length);
                mstream.Seek(0, SeekOrigin.Begin);
                obj = Read(mstream, objType, isBinary);
            }
            return obj;
        }
        byte[] ReadOld(ALROLIAMfileDataAccess facc)
        {
            // The caller's position is saved so the fallback to the older layout can return to it.
            long oldPosition = facc.Position;
            this.IsOldAnnot = false;
            byte[] img = null;

            facc.ResetRead();
            VL_Data vl = facc.Read();
            // This first UnpackData call is outside the try, so its exceptions reach the caller
            // instead of triggering the fallback.
            vl.UnpackData();

            // The current layout is a single record that UnpackData(out img) can open. If a second
            // record follows, or unpacking throws any exception, the data is re-read from the
            // saved position as the older layout.
            try
            {
                vl.UnpackData(out img);
                if (facc.Read() != null)
                {
                    img = ReadOldOld(facc, oldPosition);
                }
            }
            catch
            {
                img = ReadOldOld(facc, oldPosition);
            }

            return img;
        }

        /// <summary>
        /// Older layout: seek back, read one record and extract the payload through UnpackData2. A
        /// further record means neither layout fits, so ApplicationException is thrown; on success
        /// IsOldAnnot becomes true.
        /// </summary>
        byte[] ReadOldOld(ALROLIAMfileDataAccess facc, long oldPosition)
        {
            facc.Seek(oldPosition, SeekOrigin.Begin);
            byte[] img = null;

            facc.ResetRead();
            VL_Data vl = facc.Read();
            vl.UnpackData();
            vl.UnpackData2(out img);

            if (facc.Read() != null)
            {
                throw new ApplicationException("UnPackData of VL_Data is broken scheme.");
            }

            this.IsOldAnnot = true;
            return img;
        }

        /// <summary>
        /// 任意ファイルストリーム（圧縮ファイルストリームを含む）からObjectを読み込む
        /// </summary>
        /// <param name="facc">読み込みファイルのRDAMfileDataAccess</param>
        /// <param name="objType">読み込むオブジェクトが収まるクラスの型情報</param>
        public object Read(ALROLIAMfileDataAccess facc, Type objType)
        {
            return this.Read(facc, objType, this.IsBinary);
        }

        /// <summary>
        /// 配列からOjectを読み込む
        /// </summary>
        /// <param name="img">読み込む元の配列</param>
        /// <param name="objType">読み込むオブジェクトが収まるクラスの型情報</param>
        /// <param name="isBinary">バイナリにシリアライズしているかどうか</param>
        public object Read(byte[] img, Type objType, bool isBinary)
        {
            object obj = null;
            // The MemoryStream wraps img without copying it and is disposed after decoding.
            using (MemoryStream mstream = new MemoryStream(img))
            {
                obj = Read(mstream, objType, isBinary);
            }
            return obj;
        }

        /// <summary>
        /// 配列からOjectを読み込む
        /// </summary>
        /// <param name="img">読み込む元の配列</param>
        /// <param name="objType">読み込むオブジェクトが収まるクラスの型情報</param>
        public object Read(byte[] img, Type objType)
        {
            return this.Read(img, objType, this.IsBinary);
        }

        #endregion

        /// <summary>
        /// Serializes obj into memory, then deserializes it as objType in the same format and
        /// returns the new copy. The rewind between the two steps is required because Write leaves
        /// the stream at its end.
        /// </summary>
        public static object WriteReadTest(object obj, Type objType, bool isBinary)
        {
            XtraDataSerializer xdSerializer = new XtraDataSerializer(isBinary);
            object rtnObj = null;

            using (MemoryStream mstream = new MemoryStream())
            {
                xdSerializer.Write(mstream, obj, isBinary);
                mstream.Seek(0, SeekOrigin.Begin);
                rtnObj = xdSerializer.Read(mstream, objType, isBinary);
            }

            return rtnObj;
        }

        public static object WriteReadTest(object obj, Type objType)
        {
            // Uses the binary format.
            return WriteReadTest(obj, objType, true);
        }

        #endregion
    }
}
