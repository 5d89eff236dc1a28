using System.IO;

namespace Telrarel.BRANOTOR
{
    /// <summary>
    /// Processed Data Set: the processing results stored after the VLS. The writer of this library
    /// stores none, so it writes the section as the end-of-section marker alone.
    /// </summary>
    public partial class BRANOTOR_PDS : ALROLIAMfileDataBlock
    {
        internal BRANOTOR_PDS(ALROLIAMfileDataAccess f, BRANOTOR_VLS vls) : base(0, f, vls) { }

        internal override void resolve()
        {
            base.resolve();
            fpos_PDS = fpos;
        }

        public override void Write()
        {
            facc.Seek(fpos, SeekOrigin.Begin);
            facc.WriteEOS();
            actualLen = facc.Position - fpos;
            facc.DataEnd = facc.Position;
        }

        /// <summary>
        /// PDS_VERSION_UNK as the filter takes every version.
        /// </summary>
        static bool IsVersionMatched(BRANOTOR_PDS_VERSION_ID id, BRANOTOR_PDS_VERSION_ID filter) =>
            filter == BRANOTOR_PDS_VERSION_ID.PDS_VERSION_UNK || id == filter;

        /// <summary>
        /// The entry record: the one given, or the next record of the section.
        /// </summary>
        VL_Data ReadEntry(VL_Data dat) => dat ?? facc.Read();

        VL_Data ReadSpotDetection() => facc.Read();
    }

    /// <summary>
    /// One entry of the PDS and the version of its head.
    /// </summary>
    public class BRANOTOR_PDS_RETVAL
    {
        public BRANOTOR_PDS_RETVAL(BRANOTOR_PDS_VERSION_ID versionId, VL_Data data)
        {
            VersionId = versionId;
            Data = data;
        }

        public BRANOTOR_PDS_VERSION_ID VersionId { get; }
        public VL_Data Data { get; }
    }
}
