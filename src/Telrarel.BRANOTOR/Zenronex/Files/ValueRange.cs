using System;
using System.Runtime.Serialization;

namespace Zenronex.Files {
	/// <summary>
	///  Giving a generic class of range [min, max], e.g.
	///  <code>ValueRange&lt;int&gt;</code>, <code>ValueRange&lt;double&gt;</code>.
	/// </summary>
	[DataContract]
	public class ValueRange<T>: ValueRangeAbs where T : IComparable {
		/// <summary>
		/// min and max mean something only while initialized is true; every accessor throws until
		/// then.
		/// </summary>
		[DataMember] protected T min;
		[DataMember] protected T max;
		[DataMember] protected bool initialized = false;
		public ValueRange() { }
		/// <summary>
		///  Initialization by a single value.
		///  The input value is set for min and max.
		/// </summary>
		/// <param name="value">A value to initialize the min [max] as itself.</param>
		public ValueRange(T value) { min = max = value; initialized = true; }
		/// <summary>
		///  Initialization by two values.
		///  Min and max will be the smaller and larger of the values.
		/// </summary>
		/// <param name="value1">One of the boundaries.</param>
		/// <param name="value2">Another one of the boundaries.</param>
		public ValueRange(T value1, T value2) {
			if (value1.CompareTo(value2) > 0)
			{
				min = value2; max = value1;
			}
			else
			{
				min = value1; max = value2;
			}
			initialized = true;
		}
		/// <summary>
		///  Initialization by multiple values. The range will be sorted by this initialization.
		///  This function is always prefered when the number of values are unknown.
		/// </summary>
		/// <param name="values"></param>
		public ValueRange(params T[] values) {
			// An empty argument list leaves the range uninitialized, so Min and Max throw until
			// Update supplies a value.
			if (values.Length == 0)
				return;
			// The first value seeds both bounds before the scan. For example, {5, 2, 9} gives [2,
			// 9].
			min = max = values[0];
			initialized = true;
			for (int i = 1; i < values.Length; i++)
			{
				if (min.CompareTo(values[i]) > 0)
				{
					min = values[i]; 
				}
				if (max.CompareTo(values[i]) < 0)
				{
					max = values[i]; 
				}
			}
		}
		/// <summary>
		///  Copy Constructor: A new instance with copied from existing one.
		/// </summary>
		/// <param name="rangeValue">A instance to be copied</param>
		public ValueRange(ValueRange<T> rangeValue) { 
			if (rangeValue != null)
			{
				this.min = rangeValue.min;
				this.max = rangeValue.max;
				this.initialized = rangeValue.initialized;
			}
		}
		/// <summary>
		/// Convert.ChangeType lets a range of another element type be copied; for example, an int
		/// range [1, 3] becomes a double range [1, 3]. Copying an uninitialized source throws,
		/// because MinObj is read unconditionally.
		/// </summary>
		public ValueRange(ValueRangeAbs rangeValue) {
			if (rangeValue != null)
			{
				this.min = (T)Convert.ChangeType(rangeValue.MinObj, typeof(T));
				this.max = (T)Convert.ChangeType(rangeValue.MaxObj, typeof(T));
				this.initialized = rangeValue.HasValue;
			}
		}
		/// <summary>
		/// This reads the field rather than Min, because Min is itself defined through MinObj.
		/// </summary>
		public override object MinObj => (initialized) ? min : throw new Exception("Not initialized");		// min, but not Min to avoid recursion.
		public override object MaxObj => (initialized) ? max : throw new Exception("Not initialized");
		public T  Min => (T)MinObj;
		public T  Max => (T)MaxObj;
		public T  LowerBound => (T)MinObj;
		public T  UpperBound => (T)MaxObj;
		public T  Lo => (T)MinObj;
		public T  Hi => (T)MaxObj;
		public override bool HasValue => initialized; 
		/// <summary>
		/// Update the range by multiple values.
		/// </summary>
		/// <param name="values"></param>
		public void Update(params T[] values) {
			// The first value seeds both bounds; the loop then compares it against itself with no
			// effect.
			if ((!initialized) && (values.Length > 0)) { min = max = values[0]; initialized=true; } 
			foreach (T value in values) {
				if (min.CompareTo(value) > 0)
				{
					min = value;
				}
				if (max.CompareTo(value) < 0)
				{
					max = value;
				}
			}
		}
		/// <summary>
		/// Merge another instance to expand itself, if necessary.
		/// </summary>
		/// <param name="rangeValue"></param>
		public void Update(ValueRange<T> rangeValue) {
			// An uninitialized range takes the other range's state as a whole, so merging two
			// empty ranges stays empty.
			if (!initialized) { min = rangeValue.min; max = rangeValue.max; initialized=rangeValue.initialized; return;}
			if (!rangeValue.initialized) return;
			if (min.CompareTo(rangeValue.min) > 0)
			{
				min = rangeValue.min;
			}
			if (max.CompareTo(rangeValue.max) < 0)
			{
				max = rangeValue.max;
			}
		}
		/// <summary>
		/// When one side is null or empty, the other operand itself is returned rather than a copy,
		/// so a later Update on the result changes that operand.
		/// </summary>
		public static ValueRange<T> operator +(ValueRange<T> a, ValueRange<T> b) {
			// Addition is defined as bounding range to include a, b. 
			if ((a == null) || (!a.HasValue)) { return b; }
			if ((b == null) || (!b.HasValue)) { return a; }
			// Otherwise the result is a new instance, so a and b are left unchanged.
			var addRange = new ValueRange<T>(a); addRange.Update(b);
			return addRange;
		}
		public override bool Equals(object obj) {
			// An uninitialized range is unequal to everything, including itself.
			if (!initialized) return false;
			if (obj == null)
				return false;
			if (!(obj is ValueRangeAbs))
				return false;
			// Bounds are converted to T first, so ranges of different element types can compare
			// equal.
			if (!((ValueRangeAbs)obj).HasValue) return false;
			var a = new ValueRange<T>(obj as ValueRangeAbs);
			if (min.Equals(a.min) && max.Equals(a.max)) return true;
			return false;
		}
		public override int GetHashCode() {
			// The hash text contains the type name and both bounds, or a fixed marker when
			// uninitialized.
			return _ToString().GetHashCode();
		}
		internal string _ToString() {
			//<T>[min,max]
			if (initialized)
			{
				return $"{GetType()}[{min},{max}]";
			}
			else
			{
				return $"{GetType()}[uninitialized]";
			}
		}
		public override string ToString() {
			//<T>[min,max]
			if (initialized)
			{
				return $"{GetType()}[{min},{max}]";
			}
			else
			{
				return $"{GetType()}[uninitialized]";
			}
		}
		public void DUMP() { Console.WriteLine(ToString()); }
	}
}
