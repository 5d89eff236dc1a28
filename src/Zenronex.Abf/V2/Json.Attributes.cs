/*
 * Stores a numeric window as a center and a width, and converts between that form, a half-width
 * tolerance, lower and upper bounds, and a ValueRange of lo and hi. The arithmetic goes through
 * dynamic, so it is resolved at runtime for whatever numeric struct T is. Only the center and
 * width are serialized; every other value is derived from them.
 */
using System;
using System.Runtime.Serialization;

namespace Zenronex.Abf.V2
{
	[DataContract]
	public class ValueCenterWidth<T> where T : struct
		, System.IComparable
		, System.IConvertible
	{
		[DataMember(Name = "center")]
		protected T _center;
		[DataMember(Name = "width")]
		protected T _width;

		public ValueCenterWidth(T center, T width)
		{
			this.Center = center;
			this.Width = width;
		}
		/// <summary>
		/// A window of unit width around the center.
		/// </summary>
		public ValueCenterWidth(T center) : this(center, (T)(dynamic)1.0)
		{
		}

		public static explicit operator ValueRange<T>(ValueCenterWidth<T> value)
		{
			return value.ValueRange;
		}

		public ValueCenterWidth(ValueRange<T> valueRange)
		{
			dynamic lo = valueRange.Lo;
			dynamic hi = valueRange.Hi;
			// Midpoint and span: lo 2 and hi 6 give center 4 and width 4. For an integer T the
			// cast truncates, so lo 1 and hi 4 give center 2.
			Center = (T)(((dynamic)lo + (dynamic)hi) * 0.5);
			Width = (T)((dynamic)hi - (dynamic)lo);
		}
		public virtual T Center
		{ get { return _center; } set { _center = value; } }
		public virtual T Width
		{ get { return _width; } set { _width = value; } }
		public virtual T Tolerance
		{ get { return (T)((dynamic)Width * 0.5); } set { Width = (T)((dynamic)value * 2.0); } }
		/// <summary>
		/// Center 4 with width 4 gives an upper bound of 6 and a lower bound of 2.
		/// </summary>
		public virtual T UpperBound { get { return (T)((dynamic)Center + (dynamic)Width * 0.5); } }
		public virtual T LowerBound { get { return (T)((dynamic)Center - (dynamic)Width * 0.5); } }
		public virtual ValueRange<T> ValueRange
		{
			get { return new ValueRange<T>(LowerBound, UpperBound); }
			set
			{
				dynamic lo = value.Lo;
				dynamic hi = value.Hi;
				Center = (T)(((dynamic)lo + (dynamic)hi) * 0.5);
				Width = (T)((dynamic)hi - (dynamic)lo);
			}
		}

		public static ValueCenterWidth<T> FactorFromCenterWidth(T center, T width)
		{
			return new ValueCenterWidth<T>(center, width);
		}
		public static ValueCenterWidth<T> FactorFromCenterTolerance(T center, T tolerance)
		{
			T width = (T)((dynamic)tolerance * 2.0);
			return new ValueCenterWidth<T>(center, width);
		}
		public static ValueCenterWidth<T> FactorFromValueRange(ValueRange<T> valueRange)
		{
			return new ValueCenterWidth<T>(valueRange);
		}
		public override bool Equals(object obj)
		{
			ValueCenterWidth<T> key = obj as ValueCenterWidth<T>;
			if (null == key) return false;
			// Compares only the center and the width, matching the fields that GetHashCode
			// combines.
			return ((Center.Equals(key.Center)) && (Width.Equals(key.Width)));
		}
		public override int GetHashCode()
		{
			return Center.GetHashCode() ^ Width.GetHashCode();
		}
	}
}
