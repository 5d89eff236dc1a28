/*
 * Represents an immutable message code of three parts: top level, source level and a serial from 0
 * to 999. It is printed and parsed as top-source-serial, so InternalError, ThermoRawReader, 12
 * becomes 5-61-12. The constructors range-check the serial, and TryParse reads the printed form
 * back. Equality and hashing use all three parts, so equal codes match as dictionary keys.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;

namespace Telrarel.ALROLIA.Common
{
	public struct AlroliaMessageCode : IEquatable<AlroliaMessageCode>
	{
		private readonly AlroliaMessageCodeTopLevels _topLevel;
		private readonly AlroliaMessageCodeSourceLevels _sourceLevel;
		private readonly int _serialNo;

		/// <summary>
		/// A serial outside 0 to 999 throws. The Range attribute enforces nothing by itself, so
		/// this check is the guard.
		/// </summary>
		public AlroliaMessageCode(AlroliaMessageCodeTopLevels topLevel, AlroliaMessageCodeSourceLevels sourceLevel, [Range(0, 999)]int serialNo)
		{
			if (serialNo < 0 || 999 < serialNo)
			{
				throw new ArgumentOutOfRangeException("Serial Percentage Code should be in the range between 0 and 999.");
			}

			this._topLevel = topLevel;
			this._sourceLevel = sourceLevel;
			this._serialNo = serialNo;
		}

		/// <summary>
		/// Copies both levels from baseCode and replaces the serial only when one is given. Base
		/// 5-61-12 with 3 gives 5-61-3; with null it stays 5-61-12.
		/// </summary>
		public AlroliaMessageCode(AlroliaMessageCode baseCode, [Range(0, 999)] int? serialNo = null)
		{
			if (serialNo != null && (serialNo < 0 || 999 < serialNo))
			{
				throw new ArgumentOutOfRangeException("Serial Percentage Code should be in the range between 0 and 999.");
			}

			this._topLevel = baseCode.TopLevel;
			this._sourceLevel = baseCode.SourceLevel;
            int tmp = serialNo != null ? (int)serialNo : baseCode.SerialNo;
            this._serialNo = tmp;
		}

        /// <summary>
        /// Allows one or two digits for each level and one to three for the serial, anchored at
        /// both ends. So 5-61-12 matches, but 5-100-1 does not, and neither does text with
        /// surrounding spaces.
        /// </summary>
        private static Regex _messageCodeRegex = new Regex(@"^([0-9]{1,2})-([0-9]{1,2})-([0-9]{1,3})$");

		public AlroliaMessageCodeTopLevels TopLevel
		{
			get
			{
				return this._topLevel;
			}
		}

		public AlroliaMessageCodeSourceLevels SourceLevel
		{
			get
			{
				return this._sourceLevel;
			}
		}

		[Range(0, 999)]
		public int SerialNo
		{
			get
			{
				return this._serialNo;
			}
		}

		public static bool TryParse(string codeStr, out AlroliaMessageCode messageCode)
		{
			// Any failure returns default(AlroliaMessageCode): ForUsers, level 0, serial 0, printed
			// "0-0-0".
			messageCode = default(AlroliaMessageCode);

			// A null string makes Regex.Match throw ArgumentNullException instead of returning
			// false.
			var match = _messageCodeRegex.Match(codeStr);

			if (match.Success)
			{
				if (!int.TryParse(match.Groups[1].Value, out var topL))
				{
					return false;
				}
				if (!int.TryParse(match.Groups[2].Value, out var sourceL))
				{
					return false;
				}
				if (!int.TryParse(match.Groups[3].Value, out var snum))
				{
					return false;
				}

				// The casts accept any matched number, so a level with no named enum member, such
				// as 3, still parses. The three-digit pattern keeps the serial within the
				// constructor's range.
				messageCode = new AlroliaMessageCode((AlroliaMessageCodeTopLevels)topL, (AlroliaMessageCodeSourceLevels)sourceL, snum);
				return true;
			}
			else
			{
				return false;
			}
		}

		public override string ToString()
		{
			// Prints the numeric enum values without padding, so the result parses back to an
			// equal code.
			return $"{(int)this.TopLevel}-{(int)this.SourceLevel}-{this.SerialNo}";
		}

		public override bool Equals(object obj)
		{
			if(obj is AlroliaMessageCode code)
			{
				return this.Equals(code);
			}
			else
			{
				return false;
			}
		}

		public bool Equals(AlroliaMessageCode other)
		{
			return this.TopLevel == other.TopLevel
				&& this.SourceLevel == other.SourceLevel
				&& this.SerialNo == other.SerialNo;
		}

		public override int GetHashCode()
		{
			var hashCode = 693359262 + this.TopLevel.GetHashCode();
			hashCode = hashCode * -1521134295 + this.SourceLevel.GetHashCode();
			hashCode = hashCode * -1521134295 + this.SerialNo.GetHashCode();
			return hashCode;
		}

		public static bool operator ==(AlroliaMessageCode a, AlroliaMessageCode b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(AlroliaMessageCode a, AlroliaMessageCode b)
		{
			return !a.Equals(b);
		}
	}
}
