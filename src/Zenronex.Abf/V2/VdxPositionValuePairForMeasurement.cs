using System;

namespace Zenronex.Abf.V2
{
	public class VdxPositionValuePairForMeasurement : VdxPositionValuePair
	{
		private Int64 _rawRelativePos;
		private bool _isNotValidPositionAsAbsolute;

		/// <summary>
		/// Position may be provisional until AdjustProvisionalPosition adds the origin to the raw
		/// relative position.
		/// </summary>
		public VdxPositionValuePairForMeasurement(Int64 position, Int64 rawRelativePos, IVdxValue value)
			: base(position, value)
		{
			RawRelativePosition = rawRelativePos;
		}

		public Int64 RawRelativePosition
		{
			get => _rawRelativePos;
			protected set => _rawRelativePos = value;
		}

		public bool IsNotValidPositionAsAbsolute
		{
			get => _isNotValidPositionAsAbsolute;
			set => _isNotValidPositionAsAbsolute = value;
		}

		/// <summary>
		/// For example, a raw value of 200 with an origin of 5000 gives 5200. Calling it again
		/// recomputes from the raw value and does not add twice.
		/// </summary>
		internal void AdjustProvisionalPosition(long absoluteIndexMarkOriginPosition)
		{
			Position = RawRelativePosition + absoluteIndexMarkOriginPosition;
		}

		/// <summary>
		/// The entry's position only. Its one caller is AbfFastConcat's path for two files that both
		/// carry a format-option block with the parameterless VdxOffset layout.
		/// </summary>
		internal long GetValue<T>() where T : VdxPositionValuePair
		{
			return Position;
		}
	}
}
