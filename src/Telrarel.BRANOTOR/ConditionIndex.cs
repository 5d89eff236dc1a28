/*
 * Holds one measurement condition key (condition number, BRANOTOR_FUNC_TYPE, repeat count and
 * elapsed time) and orders keys against a probe key. The parameterless constructor fills every
 * field with a sentinel: -1, uint.MaxValue and new TimeSpan(Int64.MaxValue). CompareTo treats
 * those sentinels in the other object as unspecified and compares on the first field the other
 * object does specify. The minute and second accessors read and write the same TimeSpan that
 * GetMeasProgressTime returns.
 */
using System ;

namespace Telrarel.BRANOTOR
{
    //==================================================================
    // TaskDefinition用
    // #MWM内部で使われる測定条件のIndexを取り扱う（範囲定義クラス）
    internal sealed class ConditionIndex : IComparable
    {
        /// <summary>
        /// A default instance of BRANOTOR_FUNC_TYPE, so a ConditionIndex built with only a condition
        /// and a time still returns a value from GetBranotorFunc.
        /// </summary>
        private BRANOTOR_FUNC_TYPE _BranotorFunc = new BRANOTOR_FUNC_TYPE(); // 測定の目的（測定種別）
        private int _condition_No ;          // 測定条件番号
        private uint _meas_LoopCnt ;         // 繰り返し測定回数
        private TimeSpan _meas_progressTime ;  // 測定時間
        //--------------------------------------------
        internal ConditionIndex() { this.SetBranotorFunc(new BRANOTOR_FUNC_TYPE()); this.SetConditionNo(-1); this.SetMeasLoopCnt(uint.MaxValue); this.SetMeasProgressTime(new TimeSpan(Int64.MaxValue)); }
        internal ConditionIndex(int Cond,                                       // 対象測定条件番号<= ConditionIndex(Cond,[time])
                    BRANOTOR_FUNC_TYPE BranotorFunc, uint loopCnt, TimeSpan progressTime) // 測定条件
        {
            this.SetMeasLoopCnt(loopCnt);
            this.SetMeasProgressTime(progressTime);
            this.SetConditionNo(Cond);
            this.SetBranotorFunc(BranotorFunc);
        }
        /// <summary>
        /// Sets only the number and the time. The loop count keeps the uint default 0 rather than
        /// the uint.MaxValue sentinel, so a CompareTo against this object whose time is the
        /// sentinel still compares loop counts.
        /// </summary>
        internal ConditionIndex(int Cond, TimeSpan Time)                       // 対象測定条件番号 & 測定なし
        {
            this.SetConditionNo(Cond);
            this.SetMeasProgressTime(Time);
        }
        //--------------------------------------
        internal BRANOTOR_FUNC_TYPE GetBranotorFunc() { return _BranotorFunc; }
        internal void SetBranotorFunc(BRANOTOR_FUNC_TYPE value) { _BranotorFunc = value; }
        internal int GetConditionNo() { return _condition_No; }
        internal void SetConditionNo(int value) { _condition_No = value; }
        internal uint GetMeasLoopCnt() { return _meas_LoopCnt; }
        internal void SetMeasLoopCnt(uint value) { _meas_LoopCnt = value; }
        internal TimeSpan GetMeasProgressTime() { return _meas_progressTime; }
        internal void SetMeasProgressTime(TimeSpan value) { _meas_progressTime = value; }
        //*** 測定時間accessor ***
        internal Double GetMeasMinutes() { return this.GetMeasProgressTime().TotalMinutes;  }
        /// <summary>
        /// TimeSpan.FromMinutes throws OverflowException for values beyond TimeSpan's range.
        /// Example: SetMeasMinutes(1.5) makes GetMeasSeconds return 90.
        /// </summary>
        internal void SetMeasMinutes(Double value) { this.SetMeasProgressTime(TimeSpan.FromMinutes(value)); }
        internal Double GetMeasSeconds() { return (this.GetMeasProgressTime().TotalSeconds); }
        internal void SetMeasSeconds(Double value) { this.SetMeasProgressTime(TimeSpan.FromSeconds(value)); }
        //*********************************
        public int CompareTo(Object obj)
        {
            // A non-null instance sorts after null.
            if (obj == null) return 1;
            // The class is sealed, so any other runtime type, not only unrelated ones, raises
            // ArgumentException here.
            if (this.GetType() != obj.GetType()) { throw new ArgumentException( StringLookup.GetString( -859948135), StringLookup.GetString( -859948098) ); }
            ConditionIndex compare = (ConditionIndex)obj;
            // Fields of compare act as wildcards, checked in the order number, time, loop count.
            // Example: this is {cond 3, 5 min} and compare is {cond 3, 10 min}. The numbers are
            // equal, so the times decide and the result is -1. If compare is {cond -1, 10 min},
            // the number is skipped the same way. The result depends on which side holds the
            // sentinels, so a.CompareTo(b) need not be the negation of b.CompareTo(a).
            if (compare.GetConditionNo() != -1 && compare.GetConditionNo() != this.GetConditionNo())
            {
                return this.GetConditionNo().CompareTo(compare.GetConditionNo());
            }
            else if (compare.GetMeasProgressTime() != new TimeSpan(Int64.MaxValue))
            {
                return this.GetMeasProgressTime().CompareTo(compare.GetMeasProgressTime());
            }
            else if (compare.GetMeasLoopCnt() != UInt32.MaxValue)
            {
                return this.GetMeasLoopCnt().CompareTo(compare.GetMeasLoopCnt());
            }
            else
            {
                //*** System的には問題あるが、MWM測定では条件指定のため、判定不能の意味で大きいものと判定する ***
                return 1;
            }
        }
        //------------------------------------------
    }
}
