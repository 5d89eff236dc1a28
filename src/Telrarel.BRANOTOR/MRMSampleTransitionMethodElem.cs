/*
 * Extends the transition entry with a method string and passes the other six values unchanged to
 * the base constructor.
 */
using Telrarel.BRANOTOR;

namespace Telrarel.BRANOTOR
{
    public class MRMSampleTransitionMethodElem : MRMSampleTransitionElem
    {
        protected string method;

        public MRMSampleTransitionMethodElem(
          int mesNo,
          int funcNo,
          string sampleName,
          double q1,
          double q3,
          string compoundID,
          string method)
          : base(mesNo, funcNo, sampleName, q1, q3, compoundID)
        {
            this.method = method;
        }

        public string Method => this.method;
    }
}
