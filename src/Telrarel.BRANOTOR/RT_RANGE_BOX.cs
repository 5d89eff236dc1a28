/*
 * Pairs one minute span with the MZ_RANGE_SERIES that applies inside it, as the element of
 * RT_RANGE_SERIES; both are data-contract members whose setters only this assembly can call.
 */
using System.Runtime.Serialization;

namespace Telrarel.BRANOTOR
{
    [DataContract]
    public class RT_RANGE_BOX
    {
        RT_RANGE rtRange;

        MZ_RANGE_SERIES mzSeries;

        public RT_RANGE_BOX(RT_RANGE rtRange, MZ_RANGE_SERIES mzSeries)
        {
            this.RtRange = rtRange;
            this.MzSeries = mzSeries;
        }

        [DataMember]
        public RT_RANGE RtRange { get => rtRange; internal set => rtRange = value; }
        [DataMember]
        public MZ_RANGE_SERIES MzSeries { get => mzSeries; internal set => mzSeries = value; }
    }

}
