/*
 * Keeps a sorted set of value ranges over a comparable struct type, merging any ranges that
 * overlap or touch into combined entries keyed by their low end. ValueRange holds one inclusive
 * min–max pair, widened by Update and classified against another by CompareRange.
 * ValueRangesCollection uses that classification in TryToAdd to decide whether a new range falls
 * inside, joins, or stands apart from a stored entry. On request the collection threads its
 * entries into a doubly linked chain of ValueRangeSegmentAccess nodes, alternating gaps with
 * stored ranges, so a caller can walk the number line with a cursor. Any TryToAdd drops that
 * chain, and the next access rebuilds it.
 */
using System.Runtime.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenronex.Abf.V2
{
	/// <summary>
	/// ソースコードからのみUIの挙動を記述する用のクラス
	/// xamlに定義しないこと
	/// </summary>
	public class ValueRangeSegmentAccess<T> where T : struct, IComparable, IConvertible
	{
		/// <summary>
		/// Builds an effective node for a stored combined range, taking its bounds and its original
		/// elements; links are set afterwards by BuildValueRangeSegmentAccess.
		/// </summary>
		internal ValueRangeSegmentAccess(ValueRangeCombined<T> valRangeCombined)
		{
			IsEffective = true;
			ValRangeCombined = valRangeCombined;
			LowerBound = valRangeCombined.Lo;
			UpperBound = valRangeCombined.Hi;
			// ToList makes a new list, so this node's list is separate from the combined range's
			// own collection.
			OriginalValRangesList = valRangeCombined.OriginalElements.ToList();
			Previous = null;
			Next = null;
		}

		/// <summary>
		/// Builds a gap node between stored ranges, with no combined range. The outer gaps get
		/// default(T) on their open side, which CompareToValue never reads because that side has no
		/// neighbor.
		/// </summary>
		internal ValueRangeSegmentAccess(T lowerBound, T upperBound)
		{
			IsEffective = false;
			ValRangeCombined = null;
			LowerBound = lowerBound;
			UpperBound = upperBound;
			OriginalValRangesList = null;
			Previous = null;
			Next = null;
		}

		public bool IsEffective { get; protected set; }
		public ValueRangeCombined<T> ValRangeCombined { get; protected set; }
		public List<ValueRange<T>> OriginalValRangesList { get; protected set; }
		public T LowerBound { get; protected set; }
		public T UpperBound { get; protected set; }
		public ValueRangeSegmentAccess<T> Previous { get; internal set; }
		public ValueRangeSegmentAccess<T> Next { get; internal set; }
		/// <summary>
		/// A side counts as bounded only when a neighbor exists there, so the first gap is open
		/// downward and the last gap is open upward.
		/// </summary>
		public bool IsLowerBounded => Previous != null;
		public bool IsUpperBounded => Next != null;

		/// <summary>
		/// valueの比較を行う。
		/// </summary>
		/// <param name="value"></param>
		/// <returns>-1: valueが範囲外で上。0: valueが範囲内。+1: valueが範囲外で下。</returns>
		public int CompareToValue(T value)
		{
			// Bounds are inclusive, and a side is tested only if bounded. With bounds 4 and 7 and
			// both neighbors: 3 gives 1, 8 gives -1, and 4 and 7 give 0. For the first gap, any
			// value up to its UpperBound gives 0.
			if (IsLowerBounded)
			{
				if (value.CompareTo(LowerBound) < 0)
				{
					return 1;
				}
				else if (IsUpperBounded)
				{
					if (UpperBound.CompareTo(value) < 0)
					{
						return -1;
					}
				}
				return 0;
			}
			else
			{
				if (IsUpperBounded)
				{
					if (UpperBound.CompareTo(value) < 0)
					{
						return -1;
					}
				}
				return 0;
			}
		}
	}

	/// <summary>
	/// Inclusive range stored as min, max and an initialized flag, all three serialized; every
	/// constructor and Update keep min at or below max.
	/// </summary>
	[DataContract]
	public class ValueRange<T> : IValueRange where T : struct, IComparable, IConvertible
	{
		[DataMember]
		protected T min;
		[DataMember]
		protected T max;
		[DataMember]
		protected bool initialized;

		/// <summary>
		/// Leaves the range empty: HasValue is false and the bound getters throw until Update
		/// supplies a value.
		/// </summary>
		public ValueRange() { }

		public ValueRange(T value) { min = max = value; initialized = true; }

		/// <summary>
		/// Orders the arguments, so (5, 2) and (2, 5) both give min 2 and max 5.
		/// </summary>
		public ValueRange(T value1, T value2)
		{
			if (value1.CompareTo(value2) > 0) { min = value2; max = value1; }
			else { min = value1; max = value2; }
			initialized = true;
		}

		/// <summary>
		/// An empty array leaves the range uninitialized; otherwise one pass finds the extremes,
		/// e.g. (4, 9, 1) gives [1, 9].
		/// </summary>
		public ValueRange(params T[] values)
		{
			if (values.Length == 0) { return; }
			max = min = values[0];
			for (int i = 1; i < values.Length; i++)
			{
				if (min.CompareTo(values[i]) > 0) { min = values[i]; }
				if (values[i].CompareTo(max) > 0) { max = values[i]; }
			}
			initialized = true;
		}

		/// <summary>
		/// The first element seeds both bounds and later ones only widen them; an empty sequence
		/// leaves the range uninitialized.
		/// </summary>
		public ValueRange(IEnumerable<T> values)
		{
			foreach (T val in values)
			{
				if (initialized)
				{
					if (min.CompareTo(val) > 0) { min = val; }
					if (val.CompareTo(max) > 0) { max = val; }
				}
				else
				{
					max = min = val;
					initialized = true;
				}
			}
		}

		/// <summary>
		/// Converts the other range's bounds with Convert.ChangeType, so any IValueRange whose
		/// bound objects convert to T can be copied; a null source gives an empty range.
		/// </summary>
		public ValueRange(IValueRange valueRange)
		{
			if (valueRange == null) { return; }
			min = (T)Convert.ChangeType(valueRange.MinObj, typeof(T));
			max = (T)Convert.ChangeType(valueRange.MaxObj, typeof(T));
			initialized = valueRange.HasValue;
		}

		/// <summary>
		/// Throws while uninitialized; Min, Max, Lo, Hi, LowerBound and UpperBound all read through
		/// these two getters and so throw as well.
		/// </summary>
		public object MinObj
		{
			get
			{
				if (!initialized)
				{
					throw new Exception("初期化されていません。");
				}
				return min;
			}
		}

		public object MaxObj
		{
			get
			{
				if (!initialized)
				{
					throw new Exception("初期化されていません。");
				}
				return max;
			}
		}

		public T Min
		{
			get
			{
				return (T)MinObj;
			}
		}

		public T Max
		{
			get
			{
				return (T)MaxObj;
			}
		}

		public T LowerBound
		{
			get
			{
				return Min;
			}
		}

		public T UpperBound
		{
			get
			{
				return Max;
			}
		}

		public T Lo
		{
			get
			{
				return Min;
			}
		}

		public T Hi
		{
			get
			{
				return Max;
			}
		}

		public bool HasValue { get { return initialized; } }

		/// <summary>
		/// Difference of the bounds as double, e.g. [2, 5] gives 3.
		/// </summary>
		public double WidthInDouble
		{
			get
			{
				return Convert.ToDouble(Max) - Convert.ToDouble(Min);
			}
		}

		/// <summary>
		/// Widens the range to cover each value; on an empty range the first value seeds both
		/// bounds.
		/// </summary>
		public void Update(params T[] values)
		{
			foreach (T val in values)
			{
				if (initialized)
				{
					if (min.CompareTo(val) > 0) { min = val; }
					if (val.CompareTo(max) > 0) { max = val; }
				}
				else
				{
					max = min = val;
					initialized = true;
				}
			}
		}

		public void Update(IEnumerable<T> values)
		{
			foreach (T val in values)
			{
				if (initialized)
				{
					if (min.CompareTo(val) > 0) { min = val; }
					if (val.CompareTo(max) > 0) { max = val; }
				}
				else
				{
					max = min = val;
					initialized = true;
				}
			}
		}

		/// <summary>
		/// Widens to cover another range of the same type; an empty range instead adopts the
		/// other's bounds and HasValue.
		/// </summary>
		public void Update(ValueRange<T> valueRange)
		{
			if (initialized)
			{
				if (min.CompareTo(valueRange.Min) > 0) { min = valueRange.Min; }
				if (valueRange.Max.CompareTo(max) > 0) { max = valueRange.Max; }
			}
			else
			{
				min = valueRange.Min;
				max = valueRange.Max;
				initialized = valueRange.HasValue;
			}
		}

		/// <summary>
		/// Same widening for any IValueRange, with its bounds converted to T before the comparison.
		/// </summary>
		public void Update(IValueRange valueRange)
		{
			T tempMin = (T)Convert.ChangeType(valueRange.MinObj, typeof(T));
			T tempMax = (T)Convert.ChangeType(valueRange.MaxObj, typeof(T));
			if (initialized)
			{
				if (min.CompareTo(tempMin) > 0) { min = tempMin; }
				if (tempMax.CompareTo(max) > 0) { max = tempMax; }
			}
			else
			{
				min = tempMin;
				max = tempMax;
				initialized = valueRange.HasValue;
			}
		}

		/// <summary>
		/// Hull of two ranges. When one side is null or empty, the other operand itself is returned
		/// rather than a new object. Otherwise a new range starts from a and widens to b, so [1, 3]
		/// + [6, 8] gives [1, 8], gap included.
		/// </summary>
		public static ValueRange<T> operator +(ValueRange<T> a, ValueRange<T> b)
		{
			if ((a == null) || !a.HasValue) { return b; }
			if ((b == null) || !b.HasValue) { return a; }
			ValueRange<T> val = new ValueRange<T>(a);
			val.Update(b);
			return val;
		}

		/// <summary>
		/// Two nulls are equal; otherwise Equals decides, and it treats an empty range as equal to
		/// nothing, itself included.
		/// </summary>
		public static bool operator ==(ValueRange<T> a, ValueRange<T> b)
		{
			if ((object)a == null) { return (object)b == null; }
			return a.Equals(b);
		}

		public static bool operator !=(ValueRange<T> a, ValueRange<T> b)
		{
			if ((object)a == null) { return (object)b != null; }
			return !(a.Equals(b));
		}

		/// <summary>
		/// 自身を基準に引数のthat（自信ではない、異なるValueRangeであること）を比較する
		/// </summary>
		public ComparisonsOfValueRanges CompareRange(ValueRange<T> that)
		{
			// Classifies that relative to this with inclusive bounds: first by Lo, then by Hi,
			// then by where one end meets the other. For this [1, 3] and that [3, 5], Lo is lower
			// and Hi equals that.Lo, giving LocatesBeforeWithTailToHead. For this [5, 8] and that
			// [1, 3], the result is LocatesAfterSeparately. Both ranges must be initialized.
			if (Lo.Equals(that.Lo))
			{
				if (Hi.Equals(that.Hi))
				{
					return ComparisonsOfValueRanges.Identical;
				}
				else
				{
					if (Hi.CompareTo(that.Hi) < 0)
					{
						return ComparisonsOfValueRanges.BeingIncludedWithSameLo;
					}
					else
					{
						return ComparisonsOfValueRanges.IncludesWithSameLo;
					}
				}
			}
			else
			{
				if (Lo.CompareTo(that.Lo) < 0)
				{
					if (Hi.Equals(that.Hi))
					{
						return ComparisonsOfValueRanges.IncludesWithSameHi;
					}
					else
					{
						if (Hi.CompareTo(that.Hi) < 0)
						{
							if (Hi.Equals(that.Lo))
							{
								return ComparisonsOfValueRanges.LocatesBeforeWithTailToHead;
							}
							else
							{
								if (Hi.CompareTo(that.Lo) < 0)
								{
									return ComparisonsOfValueRanges.LocatesBeforeSeparately;
								}
								else
								{
									return ComparisonsOfValueRanges.LocatesBeforeWithOverlapped;
								}
							}
						}
						else
						{
							return ComparisonsOfValueRanges.IncludesCompletely;
						}
					}
				}
				else
				{
					// From here on Lo is above that.Lo.
					if (Hi.Equals(that.Hi))
					{
						return ComparisonsOfValueRanges.BeingIncludedWithSameHi;
					}
					else
					{
						if (Hi.CompareTo(that.Hi) < 0)
						{
							return ComparisonsOfValueRanges.BeingFullyIncluded;
						}
						else
						{
							if (that.Hi.Equals(Lo))
							{
								return ComparisonsOfValueRanges.LocatesAfterWithHeadtoTail;
							}
							else
							{
								if (that.Hi.CompareTo(Lo) < 0)
								{
									return ComparisonsOfValueRanges.LocatesAfterSeparately;
								}
								else
								{
									return ComparisonsOfValueRanges.LocatesAfterWithOverlapped;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// ValueがValueRange内にあるか比較する
		/// </summary>
		/// <param name="value"></param>
		/// <returns>-1: 対応するValueRangeより上。0: ValueRange内。+1: 対応するValueRangeより下。</returns>
		public int CompareToValue(T value)
		{
			// For [2, 5]: 1 gives 1, 6 gives -1, and 2 and 5 give 0.
			if (value.CompareTo(Lo) < 0) { return 1; }
			else
			{
				if (Hi.CompareTo(value) < 0) { return -1; }
				else
				{
					return 0;
				}
			}
		}
		public bool ContainsValue(T value)
		{
			if (Lo.CompareTo(value) > 0) { return false; }
			if (value.CompareTo(Hi) > 0) { return false; }
			return true;
		}

		/// <summary>
		/// Equal only when both are initialized and the boxed bounds match; min.Equals takes MinObj
		/// as an object, so a range over another numeric type holding the same numbers is not
		/// equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!initialized) { return false; }
			if (obj == null) { return false; }
			if (!(obj is IValueRange)) { return false; }
			IValueRange val = (IValueRange)obj;
			if (!val.HasValue) { return false; }
			if (!(min.Equals(val.MinObj) && max.Equals(val.MaxObj))) { return false; }
			return true;
		}

		/// <summary>
		/// XOR of the bound hashes; for int, [2, 5] hashes to 7, and any single-value range hashes
		/// to 0.
		/// </summary>
		public override int GetHashCode()
		{
			return (min.GetHashCode() ^ max.GetHashCode());
		}

		internal void ShowConsole() { ShowConsole(null); }

		internal void ShowConsole(string label)
		{
			if (!string.IsNullOrEmpty(label))
			{
				Console.Write(label + ": ");
			}
			Console.WriteLine(this);
		}
	}

	/// <summary>
	/// Sorted set of combined ranges, enumerated in ascending key order; only the dictionary is a
	/// data member.
	/// </summary>
	[DataContract]
	[KnownType(typeof(ValueRange<>))]
	[KnownType(typeof(ValueRangeCombined<>))]
	public class ValueRangesCollection<T> : IEnumerable<ValueRangeCombined<T>> where T : struct, IComparable, IConvertible
	{
		/// <summary>
		/// Head and cursor of the segment chain; not serialized, so they start null and are rebuilt
		/// on demand.
		/// </summary>
		protected ValueRangeSegmentAccess<T> _valRangeSegmentAccessTop;
		protected ValueRangeSegmentAccess<T> _valRangeSegmentAccessCurrent;

		#region IEnumerable<ValueRangeCombined<T>> の実装
		/// <summary>
		/// Yields entries in ascending key order, which the SortedDictionary provides and which
		/// ContainsValue and BuildValueRangeSegmentAccess depend on.
		/// </summary>
		IEnumerator<ValueRangeCombined<T>> IEnumerable<ValueRangeCombined<T>>.GetEnumerator()
		{
			foreach (ValueRangeCombined<T> valRange in _combinedValueRanges.Values)
				yield return valRange;
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			foreach (ValueRangeCombined<T> valRange in _combinedValueRanges.Values)
				yield return valRange;
		}
		#endregion

		/// <summary>
		/// Each key is the combined range's Lo at the moment it is stored.
		/// </summary>
		[DataMember(Name = "combinedValueRanges")]
		protected SortedDictionary<T, ValueRangeCombined<T>> _combinedValueRanges = new SortedDictionary<T, ValueRangeCombined<T>>();

		public ValueRangesCollection() { }

		/// <summary>
		/// Adds through TryToAdd, so overlapping inputs merge: (1, 3), (2, 6), (9, 9) ends with
		/// entries [1, 6] and [9, 9].
		/// </summary>
		public ValueRangesCollection(params ValueRange<T>[] valueRanges)
		: this()
		{
			foreach (ValueRange<T> valRange in valueRanges)
			{
				TryToAdd(valRange);
			}
		}

		public ValueRangesCollection(IEnumerable<ValueRange<T>> valueRanges)
		: this()
		{
			foreach (ValueRange<T> valRange in valueRanges)
			{
				TryToAdd(valRange);
			}
		}

		/// <summary>
		/// コレクションをコピーする。
		/// </summary>
		/// <param name="copyBase">コピー元ValueRangesCollection</param>
		public ValueRangesCollection(ValueRangesCollection<T> copyBase)
		: this()
		{
			// Copies entry by entry under the same keys via the ValueRangeCombined copying
			// constructor; the segment chain is built on first access.
			foreach (var pair in copyBase._combinedValueRanges)
			{
				_combinedValueRanges.Add(pair.Key, new ValueRangeCombined<T>(pair.Value));
			}
		}

		public int Count { get { return _combinedValueRanges.Count; } }

		/// <summary>
		/// Returns the cursor, which is null for an empty collection or after walking past the last
		/// gap.
		/// </summary>
		public ValueRangeSegmentAccess<T> CurrentValueRangeSegmentAccess
		{
			get
			{
				if ((null == _valRangeSegmentAccessTop) && (0 < _combinedValueRanges.Count))
				{
					BuildValueRangeSegmentAccess();
				}
				return _valRangeSegmentAccessCurrent;
			}
		}

		public void ResetCurrentValueRangeSegmentAccess()
		{
			if ((null == _valRangeSegmentAccessTop) && (0 < _combinedValueRanges.Count))
			{
				BuildValueRangeSegmentAccess();
			}
			_valRangeSegmentAccessCurrent = _valRangeSegmentAccessTop;
		}

		/// <summary>
		/// Past the final gap the cursor becomes null and stays null until a reset.
		/// </summary>
		public void ProceedCurrentValueRangeSegmentAccess()
		{
			if (null != _valRangeSegmentAccessCurrent)
			{
				_valRangeSegmentAccessCurrent = _valRangeSegmentAccessCurrent.Next;
			}
		}

		/// <summary>
		/// Alternates gap and effective nodes, each linked both ways. For entries [2, 4] and [7,
		/// 9]: gap(default, 2), [2, 4], gap(4, 7), [7, 9], gap(9, default). The cursor then returns
		/// to the first gap; an empty collection leaves head and cursor null.
		/// </summary>
		public void BuildValueRangeSegmentAccess()
		{
			_valRangeSegmentAccessCurrent = _valRangeSegmentAccessTop = null;
			ValueRangeSegmentAccess<T> prev = null;
			foreach (ValueRangeCombined<T> valRange in this)
			{
				if (null == _valRangeSegmentAccessTop)
				{
					prev = _valRangeSegmentAccessTop = new ValueRangeSegmentAccess<T>(default(T), valRange.Lo);
				}
				else
				{
					var valRangeSegmentAccessInsertion = new ValueRangeSegmentAccess<T>(prev.UpperBound, valRange.Lo);
					prev.Next = valRangeSegmentAccessInsertion;
					valRangeSegmentAccessInsertion.Previous = prev;
					prev = valRangeSegmentAccessInsertion;
				}
				var valRangeSegmentAccess = new ValueRangeSegmentAccess<T>(valRange);
				prev.Next = valRangeSegmentAccess;
				valRangeSegmentAccess.Previous = prev;
				prev = valRangeSegmentAccess;
			}
			// Appends the trailing gap; prev is null only when there were no entries.
			if (null != prev)
			{
				var valRangeSegmentAccess = new ValueRangeSegmentAccess<T>(prev.UpperBound, default(T));
				prev.Next = valRangeSegmentAccess;
				valRangeSegmentAccess.Previous = prev;
			}
			_valRangeSegmentAccessCurrent = _valRangeSegmentAccessTop;
		}

		/// <summary>
		/// Stops as soon as the value lies below the current entry, since later entries start
		/// higher. With [1, 3] and [6, 8], the value 4 is above the first entry and below the
		/// second, so the result is false after two checks.
		/// </summary>
		public bool ContainsValue(T value)
		{
			foreach (ValueRangeCombined<T> valRange in this)
			{
				if (valRange.ContainsValue(value)) { return true; }
				if (valRange.CompareToValue(value) > 0) { return false; }
			}
			return false;
		}

		/// <summary>
		/// Drops the segment chain, then looks for the first entry the new range falls inside,
		/// touches or overlaps. Entries keyed above toBeAdded.Hi are skipped, so
		/// LocatesBeforeSeparately cannot arise. Example: entries [1, 2], [4, 5] and [7, 9] plus
		/// [2, 4] first joins [1, 2] head to tail, then the helper absorbs [4, 5], leaving [1, 5]
		/// and [7, 9].
		/// </summary>
		public bool TryToAdd(ValueRange<T> toBeAdded)
		{
			bool ret = false;
			bool flagFinished = false;
			bool flagSeparated = false;
			_valRangeSegmentAccessCurrent = _valRangeSegmentAccessTop = null;
			foreach (KeyValuePair<T, ValueRangeCombined<T>> pair in _combinedValueRanges)
			{
				if (toBeAdded.Hi.CompareTo(pair.Key) >= 0)	// 確実に後ろだから判定しなくて良い場合
				{
					switch (toBeAdded.CompareRange(pair.Value))
					{
						case ComparisonsOfValueRanges.Identical:
						case ComparisonsOfValueRanges.BeingIncludedWithSameLo:
						case ComparisonsOfValueRanges.BeingIncludedWithSameHi:
						case ComparisonsOfValueRanges.BeingFullyIncluded:
							{
								ret = pair.Value.TryToAdd(toBeAdded);
								flagFinished = true;
								break;
							}
						case ComparisonsOfValueRanges.IncludesWithSameLo:
						case ComparisonsOfValueRanges.IncludesWithSameHi:
						case ComparisonsOfValueRanges.IncludesCompletely:
						case ComparisonsOfValueRanges.LocatesBeforeWithTailToHead:
						case ComparisonsOfValueRanges.LocatesBeforeWithOverlapped:
						case ComparisonsOfValueRanges.LocatesAfterWithHeadtoTail:
						case ComparisonsOfValueRanges.LocatesAfterWithOverlapped:
							{
								ret = TryToJoinUpperLower(pair.Value, toBeAdded);
								flagFinished = true;
								break;
							}
						// No contact with this lower entry; the loop moves to the next key.
						case ComparisonsOfValueRanges.LocatesAfterSeparately:
							{
								flagSeparated = true;
								break;
							}
					}
				}
				// Breaking right away matters: a join removes and re-adds keys, and advancing this
				// enumerator after that would throw InvalidOperationException.
				if (flagFinished) { break; }
			}
			if (!flagFinished)
			{
				// Nothing met the new range, so it gets its own entry; a stored range with the
				// same Lo would have matched above, so the key is free.
				_combinedValueRanges.Add(toBeAdded.Lo, new ValueRangeCombined<T>(toBeAdded));
				return true;
			}
			return ret;
		}

		/// <summary>
		/// Removes the entry under its old Lo before Update can lower it, widens it, and records
		/// the new range in it. The other helper then absorbs any neighbors it now reaches, and the
		/// result is stored under its current Lo. Returns the entry's own TryToAdd result.
		/// </summary>
		private bool TryToJoinUpperLower(ValueRangeCombined<T> combinedValueRange, ValueRange<T> toBeAdded)
		{
			_combinedValueRanges.Remove(combinedValueRange.Lo);
			combinedValueRange.Update(toBeAdded);
			bool ret = combinedValueRange.TryToAdd(toBeAdded);
			ValueRangeCombined<T> recoveryValRange;
			recoveryValRange = TryToJoinUpperLower(combinedValueRange);
			if (recoveryValRange != null)
			{
				_combinedValueRanges.Add(recoveryValRange.Lo, recoveryValRange);
			}
			return ret;
		}

		/// <summary>
		/// The given range is already out of the dictionary. Any stored entry starting at or below
		/// its Hi that it meets is removed, and its bounds and original elements move into the
		/// range. The method then recurses, because the wider range may reach further entries; the
		/// scan that finds no contact returns the range.
		/// </summary>
		private ValueRangeCombined<T> TryToJoinUpperLower(ValueRangeCombined<T> combinedValueRange)
		{
			bool flagFinished = false;
			ValueRangeCombined<T> retVal = combinedValueRange;
			foreach (KeyValuePair<T, ValueRangeCombined<T>> pair in _combinedValueRanges)
			{
				if (combinedValueRange.Hi.CompareTo(pair.Key) >= 0)
				{
					switch (combinedValueRange.CompareRange(pair.Value))
					{
						case ComparisonsOfValueRanges.Identical:    // 次に同じValueRangeがあるとかあり得ないので、多分スルー出来る。
						case ComparisonsOfValueRanges.IncludesWithSameLo:   // 上記同様に、Loが同じ次のValueRangeがあり得ないので、スルー出来る。
						case ComparisonsOfValueRanges.IncludesWithSameHi:   // 内包（完全含有）するのだから合併出来るだろう。
						case ComparisonsOfValueRanges.IncludesCompletely:   // 完全含有なので合併できる。
						case ComparisonsOfValueRanges.BeingIncludedWithSameLo:  // combinedValueRangeに含まれているのだから、合併できるだろう。
						case ComparisonsOfValueRanges.BeingIncludedWithSameHi:  // combinedValueRangeに含まれているのだから、合併できるだろう。
						case ComparisonsOfValueRanges.BeingFullyIncluded:   // combinedValueRangeに完全に含まれているのだから、合併できるだろう。
						case ComparisonsOfValueRanges.LocatesBeforeWithTailToHead:  // combinedValueRangeに先行して、頭→尻には含まれるので、合併できるだろう。
						case ComparisonsOfValueRanges.LocatesBeforeWithOverlapped:  // 同様に、合併できるだろう。
						case ComparisonsOfValueRanges.LocatesAfterWithHeadtoTail:   // 同様に、合併できるだろう。
						case ComparisonsOfValueRanges.LocatesAfterWithOverlapped:   // 同様に、合併できるだろう。
							{
								// Removing inside the loop is why the break must follow before
								// enumeration resumes; the recursive call starts its own fresh
								// enumeration.
								_combinedValueRanges.Remove(pair.Key);
								combinedValueRange.Update((ValueRange<T>)pair.Value);
								foreach (ValueRange<T> elm in pair.Value.OriginalElements)
								{
									combinedValueRange.TryToAdd(elm);
								}
								retVal = TryToJoinUpperLower(combinedValueRange);
								flagFinished = true;
								break;
							}
						case ComparisonsOfValueRanges.LocatesAfterSeparately:   // This stored range lies wholly before combinedValueRange and cannot merge; a later one still may, so the scan goes on.
							{
								break;
							}
					}
				}
				if (flagFinished) { break; }
			}
			return retVal;
		}

		/// <summary>
		/// Equal when the counts match and the entries pair up in key order under
		/// ValueRangeCombined.Equals.
		/// </summary>
		public override bool Equals(object obj)
		{
			var tObj = obj as ValueRangesCollection<T>;

			if (tObj == null)
			{
				return false;
			}

			if (this.Count != tObj.Count)
			{
				return false;
			}

			return this.Zip(tObj, (source, next) => source.Equals(next)).All(x => x);
		}

		/// <summary>
		/// XOR over entries, independent of order; an empty collection hashes to 0.
		/// </summary>
		public override int GetHashCode()
		{
			int ret = default(int);

			foreach (var item in _combinedValueRanges.Values)
			{
				ret ^= item.GetHashCode();
			}

			return ret;
		}
	}
}
