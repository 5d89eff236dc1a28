/*
 * Exception raised for errors in versatile data pack data, carrying a flag that is set only
 * through the two constructors taking a bool and read back through IsAbfNotVdpFormat.
 */
using System;

namespace Zenronex.Abf.V2
{
	public class VersatileDataPackDataException : Exception
	{
		/// <summary>
		/// Stays false for the parameterless and message-only constructors, so those report
		/// IsAbfNotVdpFormat as false.
		/// </summary>
		protected bool _isAbfNotVdpFormat = false;

		#region ctor

		public VersatileDataPackDataException() { }
		public VersatileDataPackDataException(string message) : base(message) { }
		public VersatileDataPackDataException(string message, Exception innerException) : base(message, innerException) { }

		public VersatileDataPackDataException(bool isNotVDP, string message) : base(message)
		{
			_isAbfNotVdpFormat = isNotVDP;
		}

		public VersatileDataPackDataException(bool isNotVDP, string message, Exception innerException) : base(message, innerException)
		{
			_isAbfNotVdpFormat = isNotVDP;
		}

		#endregion

		public bool IsAbfNotVdpFormat { get { return _isAbfNotVdpFormat; } }
	}
}
