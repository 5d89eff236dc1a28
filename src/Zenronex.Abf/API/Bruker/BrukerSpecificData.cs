/*
 * Keeps a cache, one file per ABF file, that maps scan numbers to Bruker imaging locations, stored
 * as DataContract XML beside the ABF file. Saving and loading both derive the cache path with
 * GetScanToLocationFilePath, so data saved for one ABF path is found again only by loading with
 * that same path. BrukerImageLocation holds one entry, and BrukerImageLocationByScanDict is the
 * serialized dictionary keyed by scan number.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization;
using System.Xml;
using System.IO;
using System.Xml.Serialization;

namespace Zenronex.Abf.API.Bruker
{
    public static class BrukerImageHelper
    {
        /// <summary>
        /// スキャン番号対Brukerの測定座標の情報をファイルに保存。
        /// 拡張子が固定のため引数には含めない。
        /// </summary>
        public static string ScanToLocationFileExtention
        {
            get
            {
                return ".BrukerImageScanLocation";
            }
        }


        /// <summary>
        /// Brukerのスキャン番号対BrukerのImaging消費情報のキャッシュファイルのデフォルトパスを取得する。
        /// </summary>
        /// <param name="abfPath">Path of ABF file</param>
        /// <returns>Path to cache file</returns>
        public static string GetScanToLocationFilePath(string abfPath)
        {
            // Keeps the ABF folder and base name and swaps the extension for the fixed one. For
            // example, folder data and file run1.abf give run1.BrukerImageScanLocation inside
            // data.
            return Path.Combine(Path.GetDirectoryName(abfPath), Path.GetFileNameWithoutExtension(abfPath)) + ScanToLocationFileExtention;
        }
        /// <summary>
        /// Brukerのスキャン番号対BrukerのImaging消費情報のキャッシュファイルを、既定の場所にデフォルトシリアライザで保存する。
        /// </summary>
        /// <param name="dict">Location by scan number</param>
        /// <param name="abfPath">Path of ABF file</param>
        public static void SaveBrukerImageLocationByScanDict(BrukerImageLocationByScanDict dict, string abfPath)
        {
            var path = GetScanToLocationFilePath(abfPath);
            var serializer = new DataContractSerializer(typeof(BrukerImageLocationByScanDict));
            var settings = new XmlWriterSettings() { Encoding = new ASCIIEncoding(), Indent = true };
            // FileMode.Create overwrites an existing cache. The inner using disposes the XmlWriter
            // before the stream, so the XML is flushed before the file closes.
            using (var fs = new FileStream(path, FileMode.Create, FileAccess.Write))
            using (XmlWriter writer = XmlWriter.Create(fs, settings))
            {
                serializer.WriteObject(writer, dict);
            }
        }
        /// <summary>
        /// Brukerのスキャン番号対BrukerのImaging消費情報のキャッシュファイルを、既定の場所からデフォルトデシリアライザで読み込む。
        /// </summary>
        /// <param name="abfPath">Path of ABF file</param>
        /// <returns>Loaded location by scan number, or null</returns>
        public static BrukerImageLocationByScanDict LoadBrukerImageLocationByScanDict(string abfPath)
        {
            if (!File.Exists(abfPath))  // .abfがなければやらない
            {
                return null;
            }
            // A missing cache also gives null, so callers must read null as meaning there is no
            // cached data.
            var path = GetScanToLocationFilePath(abfPath);
            if (!File.Exists(path))
            {
                return null;
            }
            object brukerImageLocationByScanDictObj = null;
            var deSerializer = new DataContractSerializer(typeof(BrukerImageLocationByScanDict));
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read))
            using (XmlReader reader = XmlReader.Create(fs))
            {
                // A malformed file makes ReadObject throw, and nothing here catches it.
                brukerImageLocationByScanDictObj = deSerializer.ReadObject(reader);
            }
            // If the content deserializes to some other type, the as cast gives null.
            return brukerImageLocationByScanDictObj as BrukerImageLocationByScanDict;
        }
    }

    // 
    // Bruker固有値の保存と読み込みのロジック。
    //

    /// <summary>
    /// BRUKERのMaldi消費位置を保持するクラス（X-Coordinate, Y-Coordinate, Pattern）とスキャン情報
    /// </summary>
    [DataContract]
    public class BrukerImageLocation
    {
        /// <summary>
        /// X座標
        /// </summary>
        [DataMember]
        public int X { get; set; }

        /// <summary>
        /// Y座標
        /// </summary>
        [DataMember]
        public int Y { get; set; }

        /// <summary>
        /// Pattern num.
        /// </summary>
        [DataMember]
        public int R { get; set; }

        /// <summary>
        /// DataMember properties are written under their property names. Renaming any of them
        /// changes the XML, so existing cache files no longer match.
        /// </summary>
        [DataMember]
        public int FolderNo { get; set; }

        [DataMember]
        public string SubFolderName { get; set; }

        [DataMember]
        public DateTime AnalysisDateTime { get; set; }
    }

    /// <summary>
    /// scan No. をkeyにしたdictionary
    /// </summary>
    [CollectionDataContract]
    [KnownType(typeof(BrukerImageLocation))]
    public class BrukerImageLocationByScanDict : Dictionary<int, BrukerImageLocation>
    {
    }
}
