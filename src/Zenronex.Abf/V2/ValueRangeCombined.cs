/*
 * Keeps a set of ValueRange<T> values, each identified by its Lo and Hi bounds, alongside the
 * range this class inherits. Every constructor routes ranges through TryToAdd except the copy
 * constructor, which rebuilds the nested dictionaries directly. TryToAdd stores a new pair and
 * then passes it to the inherited Update, and it skips a repeated pair.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Linq;

namespace Zenronex.Abf.V2{
	[DataContract()]
	[KnownType(typeof(ValueRange<>))]
	public class ValueRangeCombined<T> : ValueRange<T>
		where T : struct, IComparable, IConvertible
	{
		/// <summary>
		/// The outer key is a range's Lo and the inner key its Hi, so each (Lo, Hi) pair is stored
		/// once and enumeration runs by Lo, then Hi.
		/// </summary>
		[DataMember(Name = "valueRangeElements")]
		protected SortedDictionary<T, SortedDictionary<T, ValueRange<T>>> _valueRangeElements
			= new SortedDictionary<T, SortedDictionary<T, ValueRange<T>>>();

		public ValueRangeCombined() : base() { }
		public ValueRangeCombined(params ValueRange<T>[] valueRanges) : this()
		{
			foreach (ValueRange<T> valRange in valueRanges)
			{
				this.TryToAdd(valRange);
			}
		}
		public ValueRangeCombined(IEnumerable<ValueRange<T>> valueRanges) : this()
		{
			foreach (ValueRange<T> valRange in valueRanges)
				this.TryToAdd(valRange);
		}
		public ValueRangeCombined(ValueRangeCombined<T> copyBase) : this()
		{
			foreach (KeyValuePair<T, SortedDictionary<T, ValueRange<T>>> innerDic in copyBase._valueRangeElements)
			{
				this._valueRangeElements.Add(innerDic.Key, new SortedDictionary<T, ValueRange<T>>());
				foreach (KeyValuePair<T, ValueRange<T>> valRange in innerDic.Value)
				{
					this._valueRangeElements[innerDic.Key].Add(valRange.Key, valRange.Value);
				}
			}
		}

		public int CountOriginals
		{
			get
			{
				// Sums the inner dictionary sizes, so the ranges (1,3), (1,5) and (2,4) give 2 + 1
				// = 3.
				return this._valueRangeElements.Sum(a => a.Value.Count);
			}
		}
		public IEnumerable<ValueRange<T>> OriginalElements
		{
			get
			{
				return this._valueRangeElements.Values.SelectMany(a => a.Values);
			}
		}

		/// <summary>
		/// Matches on Lo and Hi only, not on the stored instance.
		/// </summary>
		public bool Contains(ValueRange<T> valRange)
		{
			if (!_valueRangeElements.ContainsKey(valRange.Lo))
				return false;
			if (!_valueRangeElements[valRange.Lo].ContainsKey(valRange.Hi))
				return false;
			return true;
		}

		public bool TryToAdd(ValueRange<T> toBeAdded)
		{
			if (!_valueRangeElements.ContainsKey(toBeAdded.Lo))
				_valueRangeElements.Add(toBeAdded.Lo, new SortedDictionary<T, ValueRange<T>>());
			// A repeated pair returns false before Update runs.
			if (_valueRangeElements[toBeAdded.Lo].ContainsKey(toBeAdded.Hi))
				return false;
			_valueRangeElements[toBeAdded.Lo].Add(toBeAdded.Hi, toBeAdded);
			this.Update(toBeAdded);
			return true;
		}
	}
}
