/*
 * Pairs a file position with the index value recorded for it; both are set by the constructor and
 * afterwards only derived classes can change them.
 */
using System;

namespace Zenronex.Abf.V2
{
	public class VdxPositionValuePair
	{
		private Int64 _position;
		private IVdxValue _value;

		public VdxPositionValuePair(Int64 position, IVdxValue value)
		{
			Position = position;
			Value = value;
		}

		public Int64 Position
		{
			get => _position;
			protected set => _position = value;
		}

		public IVdxValue Value
		{
			get => _value;
			protected set => _value = value;
		}
	}
}
