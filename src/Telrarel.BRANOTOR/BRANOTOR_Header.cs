using System;

namespace Telrarel.BRANOTOR
{
    /// <summary>
    /// Header block: the version record that opens a BRANOTOR file and each measurement of a
    /// multi-measurement file. The version (BRANOTOR_Version) is stored as fixed-width ASCII, so
    /// the block has a fixed length and the FLS can follow it at a known position.
    /// </summary>
    internal sealed class BRANOTOR_Header : ALROLIAMfileDataBlock
    {
        internal const int VersionWidth = 32;
        BRANOTOR_FILE_COMPAT compat;

        internal BRANOTOR_Header(long pos, ALROLIAMfileDataAccess f, BRANOTOR_FILE_COMPAT compat) : base(4 + VersionWidth, pos, f)
        {
            this.compat = compat;
        }

        /// <summary>
        /// Compatibility level of the file or measurement this header opens.
        /// </summary>
        internal BRANOTOR_FILE_COMPAT GetCompat() => compat;

        public override void Write()
        {
            image = new VL_Data(VersionWidth);
            image.PackData(BRANOTOR_Version.GetLatestVersion(compat).PadRight(VersionWidth), VersionWidth);
            base.Write();
        }

        internal override void ReadBlock()
        {
            base.ReadBlock();
            image = new VL_Data();
            image.Image = img;
            image.UnpackData();
            string version;
            image.UnpackData(VersionWidth, out version);
            compat = BRANOTOR_Version.GetCompat(version.TrimEnd());
        }

        public override object GetInternalData(string key)
        {
            if (key == "compat") return compat;
            if (key == "version") return BRANOTOR_Version.GetLatestVersion(compat);
            return base.GetInternalData(key);
        }
    }
}
