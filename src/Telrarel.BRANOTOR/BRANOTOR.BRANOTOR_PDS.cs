/*
 * Version ids of PDS return-value blocks; GetRETVALs() passes UNK for its whole collection and
 * reads unrecognised headers as INIT.
 */
namespace Telrarel.BRANOTOR {
    using Zenronex.Files;
// ========================================================================================= //
    public enum BRANOTOR_PDS_VERSION_ID {
        PDS_VERSION_INIT = 0,
        PDS_VERSION_SMPLSEL = 1,
        PDS_VERSION_SPOTDTCT1 = 2,
        PDS_VERSION_UNK = 3
    }

}
