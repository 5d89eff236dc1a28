/*
 * Holds a closed interval of a comparable struct type, ordered by CompareTo so that min is at most
 * max. The constructors set the bounds from one value, two values in either order, a list or
 * another range. The Update overloads and operator + only widen those bounds and never narrow
 * them. ContainsValue tests membership with both ends inclusive, and Equals, GetHashCode and the
 * equality operators compare the two bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telrarel.Hive.DataAccess.Common
{
    /// <summary>
    /// 値の範囲を示したクラス
    /// </summary>
    /// <remarks>値は最大値は含むことを前提としている</remarks>
    /// <typeparam name="T">値の型</typeparam>
    public class ValueRange<T>: IEquatable<ValueRange<T>> where T: struct, IComparable, IConvertible
    {
        /// <summary>
        /// 最小値
        /// </summary>
        protected T min;

        /// <summary>
        /// 最大値
        /// </summary>
        protected T max;

        #region コンストラクタ
        /// <summary>
        /// 値を指定して初期化
        /// </summary>
        /// <param name="value">値</param>
        public ValueRange(T value) {
            // A single value gives a zero-width range, so ContainsValue is true only for a value
            // that compares equal to it.
            min= max= value;
        }

        /// <summary>
        /// 範囲を示す２つの値を指定して初期化
        /// </summary>
        /// <param name="value1">1番目の値</param>
        /// <param name="value2">2番目の値</param>
        public ValueRange(T value1, T value2) {
            // The arguments may come in either order: (5, 2) and (2, 5) both give [2, 5]. Equal
            // values take the else branch and get identical bounds.
            if (0 < value1.CompareTo(value2)) {
                min=value2; max=value1;
            } else {
                min=value1; max=value2;
            }
        }

        /// <summary>
        /// 値のリストを指定して初期化
        /// </summary>
        /// <param name="values">値のリスト</param>
        public ValueRange(params T[] values) {
            // An empty array is rejected with ArgumentNullException. One or two loose arguments
            // bind to the single-value or pair constructor instead, so this path serves three or
            // more values or an explicit T[].
            if(values.Length==0) {
                throw new ArgumentNullException("Require two values at least!");
            }
            // Both bounds start at the first element, and each later element can only lower min or
            // raise max. For {3, 1, 4} the bounds go 3/3, then 1/3, then 1/4.
            min=max=values[0];
            for(int i=1; i<values.Length; i++) {
                if (0 < min.CompareTo(values[i])) {
                    min=values[i];
                }
                if(0<values[i].CompareTo(max)) {
                    max=values[i];
                }
            }
        }

        /// <summary>
        /// 値のリストを指定して初期化
        /// </summary>
        /// <param name="values">値のリスト</param>
        public ValueRange(IEnumerable<T> values) {
            // Only a null sequence is checked here; an empty one makes First() throw
            // InvalidOperationException. The loop revisits the first element, which changes
            // nothing.
            if(values==null) {
                throw new ArgumentNullException("Require two values at least!");
            }
            min=max=values.First();
            foreach(var v in values) {
                if (0 <min.CompareTo(v)) {
                    min=v;
                }
                if (0<v.CompareTo(max)) {
                    max=v;
                }
            }
        }

        /// <summary>
        /// 既存のインスタンスを元に複製
        /// </summary>
        /// <param name="valueRange">
        /// 複製元
        /// </param>
        /// <exception cref="ArgumentNullException"></exception>
        public ValueRange(ValueRange<T> valueRange) {
            if (valueRange==null) {
                throw new ArgumentNullException("valueRange");
            }
            min=valueRange.min; max=valueRange.max;
        }
        #endregion

        /// <summary>
        /// 最小値
        /// </summary>
        public T Min { get =>min; }

        /// <summary>
        /// 最大値
        /// </summary>
        public T Max { get => max; }

        /// <summary>
        /// 値を更新
        /// </summary>
        /// <param name="values">新しい値のリスト</param>
        public void Update(params T[] values) {
            // Extends the current bounds. For example, [2, 5] updated with 7 and 3 becomes [2, 7],
            // and an empty argument list leaves the range unchanged.
            foreach(var v in values) {
                if (0 < min.CompareTo(v)) {
                    min=v;
                }
                if (0<v.CompareTo(max)) {
                    max=v;
                }
            }
        }

        /// <summary>
        /// 値を更新
        /// </summary>
        /// <param name="values">新しい値のリスト</param>
        public void Update(IEnumerable<T> values) {
            foreach(var v in values) {
                if (0 < min.CompareTo(v)) {
                    min=v;
                }
                if (0<v.CompareTo(max)) {
                    max=v;
                }
            }
        }

        /// <summary>
        /// 値を更新
        /// </summary>
        public void Update(ValueRange<T> valueRange) {
            // Only the other range's end points are compared, so [2, 5] merged with [4, 9] gives
            // [2, 9].
            if (0 < min.CompareTo(valueRange.Min)) {
                min=valueRange.Min;
            }
            if (0 < valueRange.Max.CompareTo(max)) {
                max=valueRange.Max;
            }
        }

        /// <summary>
        /// 値が含まれているかの判定
        /// </summary>
        /// <param name="value">値</param>
        /// <returns>結果</returns>
        public bool ContainsValue(T value) {
            // Both ends are inclusive, so [2, 5] contains 2 and 5 but not 6.
            if (Min.CompareTo(value)<=0 && value.CompareTo(Max)<=0) {
                return true;
            } else {
                return false;
            }
        }

        /// <summary>
        /// 文字列形式の値を取得
        /// </summary>
        /// <returns>文字列形式の値</returns>
        public override string ToString() {
            return $"[{min}, {max}]";
        }

        /// <summary>
        /// 等例式
        /// </summary>
        /// <param name="obj">比較対象</param>
        /// <returns>比較結果</returns>
        public override bool Equals(object obj) {
            return Equals(obj as ValueRange<T>);
        }

        /// <summary>
        /// 等値比較
        /// </summary>
        /// <param name="other">比較対象</param>
        /// <returns>比較結果</returns>
        public bool Equals(ValueRange<T> other) {
            // other != null goes through operator!=, whose default comparer deals with null before
            // calling back here, so the check does not recurse.
            return other != null &&
                   EqualityComparer<T>.Default.Equals(min, other.min) &&
                   EqualityComparer<T>.Default.Equals(max, other.max);
        }

        /// <summary>
        /// ハッシュ値を取得
        /// </summary>
        public override int GetHashCode() {
            // Built from both bounds, so ranges that are equal under Equals get equal hashes. The
            // arithmetic may overflow and wraps in an unchecked context.
            var hashCode = -469908979;
            hashCode=hashCode+min.GetHashCode();
            hashCode=hashCode*-1521134295+max.GetHashCode();
            return hashCode;
        }

        /// <summary>
        /// 左辺と右辺が等しいか
        /// </summary>
        /// <param name="left">左辺</param>
        /// <param name="right">右辺</param>
        /// <returns>判定結果</returns>
        public static bool operator==(ValueRange<T> left,ValueRange<T> right) {
            return EqualityComparer<ValueRange<T>>.Default.Equals(left,right);
        }

        /// <summary>
        /// 左辺と右辺が等しくないか
        /// </summary>
        /// <param name="left">左辺</param>
        /// <param name="right">右辺</param>
        /// <returns>判定結果</returns>
        public static bool operator!=(ValueRange<T> left,ValueRange<T> right) {
            return !(left==right);
        }

        /// <summary>
        /// ２つのレンジを足し、新しいレンジを返す
        /// </summary>
        /// <param name="a">オペランド１</param>
        /// <param name="b">オペランド２</param>
        /// <returns>新しいレンジ</returns>
        public static ValueRange<T>operator+(ValueRange<T> a,ValueRange<T> b) {
            // With a null operand, the other operand itself is returned, not a copy, so two nulls
            // give null. Otherwise a copy of a is widened by b, leaving both operands untouched.
            if(a==null) {
                return b;
            }
            if(b==null) {
                return a;
            }
            var ret = new ValueRange<T>(a);
            ret.Update(b);
            return ret;
        }
    }
}
