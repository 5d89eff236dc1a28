/*
 * Maps version strings to compatibility levels through a fixed table, and maps compatibility
 * levels to and from file types through switch statements. GetFileType(string) chains both steps,
 * so an unknown string or the obsolete level ends in NotSupportedException.
 */
namespace Telrarel.BRANOTOR {
    using System;

    /// <summary>
    /// バージョンについて
    /// </summary>
    public class BRANOTOR_Version {
        /// <summary>
        /// GetCompat searches this table by exact, case-sensitive string match, and
        /// GetLatestVersion returns the first string listed for a level.
        /// </summary>
        static BRANOTOR_VERSION_ELEM[] list ={
            new BRANOTOR_VERSION_ELEM("RP_BRANOTOR1_0_0",BRANOTOR_FILE_COMPAT.BRANOTOR_FILE_COMPAT_RP_V1 ),
            new BRANOTOR_VERSION_ELEM("be_careful",BRANOTOR_FILE_COMPAT.BRANOTOR_FILE_COMPAT_OBS ),
            new BRANOTOR_VERSION_ELEM("MR_BRANOTOR_1_0_0",BRANOTOR_FILE_COMPAT.BRANOTOR_FILE_COMPAT_MR_V1 ),
            new BRANOTOR_VERSION_ELEM("XA_BRANOTOR_B1_0_0",BRANOTOR_FILE_COMPAT.BRANOTOR_FILE_COMPAT_XA_V1 ),
            new BRANOTOR_VERSION_ELEM("AL_BRANOTOR_1_0_0",BRANOTOR_FILE_COMPAT.BRANOTOR_FILE_COMPAT_AL_V1 ),
        };
        public BRANOTOR_Version() {
            //   none
        }
        /// <summary>
        /// An unknown string throws NotSupportedException rather than mapping to the unknown level.
        /// </summary>
        public static BRANOTOR_FILE_COMPAT GetCompat( string version ) {
            for( int i=0 ; i<list.Length ; i++ ) {
                if( list[i].Version==version) {
                    return list[ i ].Compat;
                }
            }
            throw new NotSupportedException( "UnKnown Version. '" + version );
        }
        /// <summary>
        /// The undefined type maps to the unknown level, and any other unlisted value throws.
        /// </summary>
        public static BRANOTOR_FILE_COMPAT GetCompat( BRANOTOR_FILE_TYPE type ) {
			switch( type ) {
				case BRANOTOR_FILE_TYPE.BRANOTOR_FILE_RAWPROC: return BRANOTOR_FILE_COMPAT.BRANOTOR_FILE_COMPAT_RP_V1;
				case BRANOTOR_FILE_TYPE.BRANOTOR_FILE_ALIGN: return BRANOTOR_FILE_COMPAT.BRANOTOR_FILE_COMPAT_AL_V1;
				case BRANOTOR_FILE_TYPE.BRANOTOR_FILE_MULTI_RAW: return BRANOTOR_FILE_COMPAT.BRANOTOR_FILE_COMPAT_MR_V1;
				case BRANOTOR_FILE_TYPE.BRANOTOR_FILE_XMLANNOT: return BRANOTOR_FILE_COMPAT.BRANOTOR_FILE_COMPAT_XA_V1;
				case BRANOTOR_FILE_TYPE.BRANOTOR_FILE_UNDEF: return BRANOTOR_FILE_COMPAT.BRANOTOR_FILE_COMPAT_UNK;
				default: throw new NotSupportedException( "Filetype is not Supported. [" + type );
			}
		}
        /// <summary>
        /// Returns the first version string in the table for the level, or an empty string when
        /// none is listed, as for the unknown level.
        /// </summary>
        public static string GetLatestVersion( BRANOTOR_FILE_COMPAT compat ) {
            for( int i=0 ; i<list.Length ; i++ ) {
                if( list[i].Compat==compat) {
                    return list[ i ].Version;
                }
            }
            return string.Empty;
        }
        public static BRANOTOR_FILE_TYPE GetFileType( string version ) {
            return GetFileType( GetCompat( version ) );
        }
        /// <summary>
        /// Reverses the type mapping, except that the obsolete level throws instead of yielding a
        /// type, so version strings tied to it are rejected by GetFileType(string).
        /// </summary>
        public static BRANOTOR_FILE_TYPE GetFileType( BRANOTOR_FILE_COMPAT compat ) {
            switch( compat ) {
                case BRANOTOR_FILE_COMPAT.BRANOTOR_FILE_COMPAT_RP_V1: return BRANOTOR_FILE_TYPE.BRANOTOR_FILE_RAWPROC;
                case BRANOTOR_FILE_COMPAT.BRANOTOR_FILE_COMPAT_AL_V1: return BRANOTOR_FILE_TYPE.BRANOTOR_FILE_ALIGN;
                case BRANOTOR_FILE_COMPAT.BRANOTOR_FILE_COMPAT_MR_V1: return BRANOTOR_FILE_TYPE.BRANOTOR_FILE_MULTI_RAW;
                case BRANOTOR_FILE_COMPAT.BRANOTOR_FILE_COMPAT_XA_V1: return BRANOTOR_FILE_TYPE.BRANOTOR_FILE_XMLANNOT;
                case BRANOTOR_FILE_COMPAT.BRANOTOR_FILE_COMPAT_OBS: throw new NotSupportedException("It is an obsolete format. Please convert it.");
                case BRANOTOR_FILE_COMPAT.BRANOTOR_FILE_COMPAT_UNK: return BRANOTOR_FILE_TYPE.BRANOTOR_FILE_UNDEF;
                default: throw new NotSupportedException( "Compat is not Supported. [" + compat );
            }
        }
    }
}
