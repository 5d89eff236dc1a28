using System;
using System.IO;
using System.Linq;

namespace Telrarel.BRANOTOR
{
    /// <summary>
    /// Raw file kinds that can be converted, recognised by extension and by being a file or a
    /// folder.
    /// </summary>
    public partial class RawFileTypeDict
    {
        static readonly RawFileTypeEntry[] table =
        {
            new RawFileTypeEntry(".mzxml", false, RawFileType.MzXml, true, false),
            new RawFileTypeEntry(".mzml", false, RawFileType.MzML, true, false),
            new RawFileTypeEntry(".mzdata", false, RawFileType.MzData, true, false),
            new RawFileTypeEntry(".cdf", false, RawFileType.netCDF, true, false),
            new RawFileTypeEntry(".raw", false, RawFileType.ThermoRaw, true, false),
            new RawFileTypeEntry(".raw", true, RawFileType.WatersRaw, true, false),
            new RawFileTypeEntry(".wiff", false, RawFileType.AbWiff, true, true),
            new RawFileTypeEntry(".wiff2", false, RawFileType.SciexWiff2, true, true),
            new RawFileTypeEntry(".d", true, RawFileType.AgilentD, true, false),
            new RawFileTypeEntry(".lcd", false, RawFileType.ShimadzuLCD, true, false),
            new RawFileTypeEntry(".qgd", false, RawFileType.ShimadzuIoModule, true, false),
            new RawFileTypeEntry(".tcs", false, RawFileType.TestConversionServer, true, true),
        };

        readonly RawFileTypeEntry[] entries;

        public RawFileTypeDict(bool singleton)
        {
            entries = table;
        }

        /// <summary>
        /// The entry for a path; Unsupported for an unknown kind.
        /// </summary>
        internal RawFileTypeEntry GetEntry(string path, bool select)
        {
            string ext = Path.GetExtension(path.TrimEnd('/', '\\')).ToLowerInvariant();
            bool isDir = Directory.Exists(path);
            return EnumerateTypes(true).FirstOrDefault(e => e.ext == ext && e.isDir == isDir)
                ?? new RawFileTypeEntry(ext, isDir, RawFileType.Unsupported, false, false);
        }

        public RawFileType CheckType_RawType(string path, bool select) => GetEntry(path, select).rawType;

        public bool IsRawExtension(string ext) => entries.Any(e => string.Equals(e.ext, ext, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// An entry of RawFileTypeDict: extension, folder or file, the raw type (rawType), whether it is
    /// listed (listed), and whether one raw file can hold several measurements (multiMeasure).
    /// </summary>
    internal sealed class RawFileTypeEntry
    {
        internal readonly string ext;
        internal readonly bool isDir;
        internal readonly RawFileType rawType;
        internal readonly bool listed;
        internal readonly bool multiMeasure;

        internal RawFileTypeEntry(string ext, bool isDir, RawFileType type, bool listed, bool multiMeasure)
        {
            this.ext = ext;
            this.isDir = isDir;
            rawType = type;
            this.listed = listed;
            this.multiMeasure = multiMeasure;
        }
    }

    /// <summary>
    /// The conversion server of each raw type and the output kinds the client accepts.
    /// </summary>
    public static class RawFileTypeInfo
    {
        public static class VendorFileFormParam
        {
            public const string ABF = ".ABF";
            public const string CGF = ".CGF";
            public const string NIFF = ".NIFF";
            public const string CHROM = ".CHROM";
            public const string UNIFI_DATA = ".UNIFI_DATA";
        }

        static string ServerKind(RawFileType type)
        {
            switch (type)
            {
                case RawFileType.ThermoRaw: return "Thermo";
                case RawFileType.WatersRaw: return "Waters";
                case RawFileType.AbWiff:
                case RawFileType.SciexWiff2: return "Wiff";
                case RawFileType.AgilentD:
                case RawFileType.ChemStation: return "Agilent";
                case RawFileType.ShimadzuLCD:
                case RawFileType.ShimadzuIoModule: return "QGD";
                case RawFileType.BrukerD: return "Bruker";
                case RawFileType.MzXml:
                case RawFileType.MzML:
                case RawFileType.MzData:
                case RawFileType.netCDF: return "Open";
                case RawFileType.TestConversionServer: return "Test";
                default: return null;
            }
        }

        /// <summary>Pipe name prefix of the server, or null when there is no server.</summary>
        public static string GetConversionServerPipeName(RawFileType type) => ServerKind(type) == null ? null : "ABFCvt4" + ServerKind(type);

        /// <summary>Program name of the server (an executable file on this system), or null.</summary>
        public static string GetConversionServerProgName(RawFileType type) =>
            ServerKind(type) == null ? null : "ABFCvt_Server4" + ServerKind(type) + (OperatingSystem.IsWindows() ? ".exe" : string.Empty);
    }
}
