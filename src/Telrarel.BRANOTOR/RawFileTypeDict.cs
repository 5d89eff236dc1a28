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
        static readonly k[] table =
        {
            new k(".mzxml", false, RawFileType.MzXml, true, false),
            new k(".mzml", false, RawFileType.MzML, true, false),
            new k(".mzdata", false, RawFileType.MzData, true, false),
            new k(".cdf", false, RawFileType.netCDF, true, false),
            new k(".raw", false, RawFileType.ThermoRaw, true, false),
            new k(".raw", true, RawFileType.WatersRaw, true, false),
            new k(".wiff", false, RawFileType.AbWiff, true, true),
            new k(".wiff2", false, RawFileType.SciexWiff2, true, true),
            new k(".d", true, RawFileType.AgilentD, true, false),
            new k(".lcd", false, RawFileType.ShimadzuLCD, true, false),
            new k(".qgd", false, RawFileType.ShimadzuIoModule, true, false),
            new k(".tcs", false, RawFileType.TestConversionServer, true, true),
        };

        readonly k[] vt;

        public RawFileTypeDict(bool singleton)
        {
            vt = table;
        }

        /// <summary>
        /// The entry for a path; Unsupported for an unknown kind.
        /// </summary>
        internal k vy(string path, bool select)
        {
            string ext = Path.GetExtension(path.TrimEnd('/', '\\')).ToLowerInvariant();
            bool isDir = Directory.Exists(path);
            return EnumerateTypes(true).FirstOrDefault(e => e.ext == ext && e.isDir == isDir)
                ?? new k(ext, isDir, RawFileType.Unsupported, false, false);
        }

        public RawFileType CheckType_RawType(string path, bool select) => vy(path, select).cn;

        public bool IsRawExtension(string ext) => vt.Any(e => string.Equals(e.ext, ext, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// An entry of RawFileTypeDict: extension, folder or file, the raw type (cn), whether it is
    /// listed (cu), and whether one raw file can hold several measurements (cx).
    /// </summary>
    internal sealed class k
    {
        internal readonly string ext;
        internal readonly bool isDir;
        internal readonly RawFileType cn;
        internal readonly bool cu;
        internal readonly bool cx;

        internal k(string ext, bool isDir, RawFileType type, bool listed, bool multiMeasure)
        {
            this.ext = ext;
            this.isDir = isDir;
            cn = type;
            cu = listed;
            cx = multiMeasure;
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
