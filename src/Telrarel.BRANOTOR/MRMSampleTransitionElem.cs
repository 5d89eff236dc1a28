/*
 * An immutable record of one MRM transition entry: measure and function numbers, sample name, Q1
 * and Q3 masses, and compound ID. The constructor sets every value once and getters read them. The
 * fields are protected so that subclasses can extend the record.
 */
using Telrarel.BRANOTOR;

namespace Telrarel.BRANOTOR
{
    public class MRMSampleTransitionElem
    {
        protected string sampleName;
        protected double q1mass;
        protected double q3mass;
        protected int mesNo;
        protected int funcNo;
        protected string compoundID;

        public MRMSampleTransitionElem(
          int mesNo,
          int funcNo,
          string sampleName,
          double q1,
          double q3,
          string compoundID)
        {
            this.sampleName = sampleName;
            this.q1mass = q1;
            this.q3mass = q3;
            this.mesNo = mesNo;
            this.funcNo = funcNo;
            this.compoundID = compoundID;
        }

        public string SampleName => this.sampleName;

        public double Q1mass => this.q1mass;

        public double Q3mass => this.q3mass;

        public int MesNo => this.mesNo;

        public int FuncNo => this.funcNo;

        public string CompoundID => this.compoundID;
    }
}
