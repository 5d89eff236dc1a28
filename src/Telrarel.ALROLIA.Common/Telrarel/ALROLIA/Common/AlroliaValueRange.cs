/*
 * Tracks the smallest and largest of a set of comparable values and widens them as more values
 * arrive. Constructors and Update compare through IComparable to keep Min at most Max.
 * ContainsValue tests the closed interval, equality compares both ends, and + merges two ranges
 * into a new one. Update changes an instance in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
#pragma warning disable RCS1235 // Optimize method call

namespace Telrarel.ALROLIA.Common
{
	/// <summary>
	/// The value range (Max and Min).
	/// </summary>
	public class AlroliaValueRange<T> : IEquatable<AlroliaValueRange<T>> where T: struct, IComparable, IConvertible
	{
		/// <summary>
		/// These fields are protected, so subclasses can set the ends directly. They must then keep
		/// min no greater than max, which ContainsValue and Update rely on.
		/// </summary>
		protected T min;
		protected T max;

		public AlroliaValueRange(T value)
		{
			this.max = this.min = value;
		}

		/// <summary>
		/// Orders the two values: (5, 2) gives Min 2 and Max 5, and equal values give a one-point
		/// range.
		/// </summary>
		public AlroliaValueRange(T value1, T value2)
		{
			if (0 < (value1 as IComparable).CompareTo(value2))
			{
				this.min = value2;
				this.max = value1;
                return;
			}

			this.min = value1;
			this.max = value2;
		}

		/// <summary>
		/// An empty array throws; otherwise the scan starts from the first element, so {4, 9, 1}
		/// gives Min 1 and Max 9.
		/// </summary>
		public AlroliaValueRange(params T[] values)
		{
			if (values.Length == 0)
			{
				throw new ArgumentNullException("No elements in the argument");
			}

			this.max = this.min = values[0];

            for (int i = 1; i < values.Length; i++)
            {
	            if (0 < (min as IComparable).CompareTo(values[i]))
	            {
		            this.min = values[i];
	            }

	            if (0 < (values[i] as IComparable).CompareTo(max))
	            {
		            this.max = values[i];
	            }
            }
		}
        
		/// <summary>
		/// An empty sequence makes First throw InvalidOperationException. The sequence is
		/// enumerated twice, and re-comparing the first element with itself changes nothing.
		/// </summary>
		public AlroliaValueRange(IEnumerable<T> values)
		{
			if (values == null)
			{
				throw new ArgumentNullException("The argument values should not be null.");
			}

			this.max = this.min = values.First();

			foreach (var value in values)
			{
				if (0 < (min as IComparable).CompareTo(value))
				{
					this.min = value;
				}

				if (0 < (value as IComparable).CompareTo(max))
				{
					this.max = value;
				}
			}
		}

		/// <summary>
		/// Copies the ends, so later Update calls on either range leave the other unchanged.
		/// </summary>
		public AlroliaValueRange(AlroliaValueRange<T> valueRange)
		{
			if (valueRange == null)
			{
				throw new ArgumentNullException("The argument valueRange should not be null.");
			}

			this.min = valueRange.min;
			this.max = valueRange.max;
		}

		public T Min
		{
			get
			{
				return this.min;
			}
		}

		public T Max
		{
			get
			{
				return this.max;
			}
		}

		/// <summary>
		/// Only widens the range. [2, 5] updated with 7 and 1 becomes [1, 7]; values inside the
		/// range or an empty list change nothing.
		/// </summary>
		public void Update(params T[] values)
		{
			foreach (var value in values)
			{
				if (0 < (min as IComparable).CompareTo(value))
				{
					this.min = value;
				}

				if (0 < (value as IComparable).CompareTo(max))
				{
					this.max = value;
				}
			}
		}

		public void Update(IEnumerable<T> values)
		{
			foreach (var value in values)
			{
				if (0 < (min as IComparable).CompareTo(value))
				{
					this.min = value;
				}

				if (0 < (value as IComparable).CompareTo(max))
				{
					this.max = value;
				}
			}
		}

		/// <summary>
		/// Merges by keeping the smaller Min and the larger Max of the two ranges.
		/// </summary>
		public void Update(AlroliaValueRange<T> valueRange)
		{
			if (0 < (min as IComparable).CompareTo(valueRange.Min))
			{
				this.min = valueRange.Min;
			}

			if (0 < (valueRange.Max as IComparable).CompareTo(max))
			{
				this.max = valueRange.Max;
			}
		}

		/// <summary>
		/// Inclusive at both ends: [2, 5] contains 2 and 5 but not 6.
		/// </summary>
		public bool ContainsValue(T value)
		{
			return 0 >= (this.Min as IComparable).CompareTo(value) 
				&& 0 >= (value as IComparable).CompareTo(this.Max);
		}

		#region object overrides
		public override string ToString()
		{
			return $"MS Precursor Range ([{this.min},{this.max}])";
		}

		public override bool Equals(object obj)
		{
			return this.Equals(obj as AlroliaValueRange<T>);
		}

		public bool Equals(AlroliaValueRange<T> other)
		{
			return other != null &&
				   EqualityComparer<T>.Default.Equals(this.min, other.min) &&
				   EqualityComparer<T>.Default.Equals(this.max, other.max);
		}

		public override int GetHashCode()
		{
			var hashCode = -469908979 + this.min.GetHashCode();
			hashCode = hashCode * -1521134295 + this.max.GetHashCode();
			return hashCode;
		}

		/// <summary>
		/// Uses EqualityComparer, so two nulls are equal and a single null is unequal, without
		/// calling this operator again.
		/// </summary>
		public static bool operator ==(AlroliaValueRange<T> left, AlroliaValueRange<T> right)
		{
			return EqualityComparer<AlroliaValueRange<T>>.Default.Equals(left, right);
		}

		public static bool operator !=(AlroliaValueRange<T> left, AlroliaValueRange<T> right)
		{
			return !(left == right);
		}

		/// <summary>
		/// A null side returns the other operand itself, not a copy. Otherwise it copies a and
		/// widens the copy by b, leaving both inputs unchanged, so [1, 3] + [2, 8] gives [1, 8].
		/// </summary>
		public static AlroliaValueRange<T> operator +(AlroliaValueRange<T> a, AlroliaValueRange<T> b)
		{
			if(a == null)
			{
				return b;
			}
			else if(b == null)
			{
				return a;
			}

			AlroliaValueRange<T> newO = new AlroliaValueRange<T>(a);

			newO.Update(b);

			return newO;
		}
        #endregion
    }
}
