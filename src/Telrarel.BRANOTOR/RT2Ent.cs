using System;

namespace Telrarel.BRANOTOR
{
    /// <summary>
    /// Retention time to scan entry of the VLS, ordered by function number, RT, then scan number.
    /// </summary>
    internal sealed class RT2Ent : IComparable<RT2Ent>
    {
        readonly int funcNo;
        readonly BRANOTOR_FUNC_TYPE funcType;
        readonly uint scanNum;
        readonly TimeSpan rt;

        internal RT2Ent(int funcNo, BRANOTOR_FUNC_TYPE funcType, uint scanNum, TimeSpan rt)
        {
            this.funcNo = funcNo;
            this.funcType = funcType;
            this.scanNum = scanNum;
            this.rt = rt;
        }

        /// <summary>Search key: sorts before every scan of the function at rt.</summary>
        internal RT2Ent(int funcNo, TimeSpan rt) : this(funcNo, BRANOTOR_FUNC_TYPE.ANY, 0, rt) { }

        internal uint? ScanNum() => scanNum;
        internal int FuncNo => funcNo;

        public int CompareTo(RT2Ent other)
        {
            int c = funcNo.CompareTo(other.funcNo);
            if (c == 0) c = rt.CompareTo(other.rt);
            return c != 0 ? c : scanNum.CompareTo(other.scanNum);
        }
    }

    /// <summary>Q1/Q3 pair, compared by value.</summary>
    internal struct TransitionQ1Q3 : IEquatable<TransitionQ1Q3>
    {
        readonly double q1, q3;
        internal TransitionQ1Q3(double q1, double q3) { this.q1 = q1; this.q3 = q3; }
        public bool Equals(TransitionQ1Q3 o) => q1 == o.q1 && q3 == o.q3;
        public override bool Equals(object obj) => obj is TransitionQ1Q3 o && Equals(o);
        public override int GetHashCode() => HashCode.Combine(q1, q3);
    }

    /// <summary>A transition with its compound, compared by value.</summary>
    public struct TransitionInfo : IEquatable<TransitionInfo>
    {
        public TransitionInfo(double q1, double q3, string compound) { Q1 = q1; Q3 = q3; Compound = compound; }
        public double Q1 { get; }
        public double Q3 { get; }
        public string Compound { get; }
        public bool Equals(TransitionInfo o) => Q1 == o.Q1 && Q3 == o.Q3 && Compound == o.Compound;
        public override bool Equals(object obj) => obj is TransitionInfo o && Equals(o);
        public override int GetHashCode() => HashCode.Combine(Q1, Q3, Compound);
    }

    /// <summary>Measurement and function number pair, compared by value.</summary>
    internal struct MesFuncNo : IEquatable<MesFuncNo>
    {
        readonly int mesNo, funcNo;
        internal MesFuncNo(int mesNo, int funcNo) { this.mesNo = mesNo; this.funcNo = funcNo; }
        public bool Equals(MesFuncNo o) => mesNo == o.mesNo && funcNo == o.funcNo;
        public override bool Equals(object obj) => obj is MesFuncNo o && Equals(o);
        public override int GetHashCode() => HashCode.Combine(mesNo, funcNo);
    }

    /// <summary>A version name of the file format and its compatibility level.</summary>
    internal sealed class BRANOTOR_VERSION_ELEM
    {
        internal BRANOTOR_VERSION_ELEM(string version, BRANOTOR_FILE_COMPAT compat) { Version = version; Compat = compat; }
        internal string Version { get; }
        internal BRANOTOR_FILE_COMPAT Compat { get; }
    }
}
