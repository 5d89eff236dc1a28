/*
 * Carries the outcome of a conversion step: raw file type, status flags, severity flags and a
 * message. The + operator merges two results into one.
 */
using Telrarel.BRANOTOR;

namespace Telrarel.BRANOTOR
{
    public struct CONVERTER_STATUS_RETVAL
    {
        public RawFileType RawType;
        public CONVERTER_STATUS_VALUES Status;
        public CONVERTER_STATUS_SEVERITY Severity;
        public string Message;

        public static CONVERTER_STATUS_RETVAL operator +(
          CONVERTER_STATUS_RETVAL a,
          CONVERTER_STATUS_RETVAL b)
        {
            CONVERTER_STATUS_RETVAL converterStatusRetval = new CONVERTER_STATUS_RETVAL();
            // Differing raw types collapse to Any, and equal types are kept.
            converterStatusRetval.RawType = a.RawType != b.RawType ? RawFileType.Any : a.RawType;
            converterStatusRetval.Status = a.Status | b.Status;
            converterStatusRetval.Severity = a.Severity | b.Severity;
            // Messages are joined in a-then-b order around a looked-up separator; a null message
            // adds nothing to the concatenation.
            converterStatusRetval.Message = a.Message + StringLookup.GetString(-859934365) + b.Message;
            return converterStatusRetval;
        }
    }
}
