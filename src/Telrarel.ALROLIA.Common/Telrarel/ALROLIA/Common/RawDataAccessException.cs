/*
 * Carries a message code entity and optional extra text, and builds its Message text each time it
 * is read. Internal-error codes are masked unless ShowInternalMessage is set. Otherwise the code,
 * the template text and the extra text appear on separate lines.
 */
using System;
using System.Runtime.CompilerServices;

namespace Telrarel.ALROLIA.Common
{
	public class RawDataAccessException : Exception
	{
		/// <summary>
		/// Determine whether to show internal messages svailable for users as message
		/// </summary>
		private bool _isShowInternalMsg;

		/// <summary>
		/// Exception Message Source Entitiy
		/// </summary>
		private AlroliaMessageSourceEntity _exMsgSrcEnt;

		private string _additionalMessage;

		public RawDataAccessException(AlroliaMessageSourceEntity msgSrcEnt, Exception innerException = null, string additionalMessage = null, Exception originalException = null, [CallerMemberName] string callerMemberName = "", [CallerFilePath] string callerPath = "", [CallerLineNumber] int callerLineNumber = 0) :
			base(string.Empty, innerException)
		{
			this.MessageSource = msgSrcEnt;

			if (additionalMessage != null)
			{
				this._additionalMessage = additionalMessage;
			}

			// The original exception's text is joined to additionalMessage with no separator, so
			// "read failed" plus "Access denied" gives "read failedAccess denied". A blank
			// original message falls back to the type name, such as IOException.
			if (originalException != null)
			{
				string originalExceptionMessage = string.IsNullOrWhiteSpace(originalException.Message) ? originalException.GetType().Name : originalException.Message;

				if (this._additionalMessage == null)
				{
					this._additionalMessage = originalExceptionMessage;
				}
				else
				{
					this._additionalMessage += originalExceptionMessage;
				}
			}
		}

		public bool ShowInternalMessage
		{
			get
			{
				return this._isShowInternalMsg;
			}
			set
			{
				this._isShowInternalMsg = value;
			}
		}

		public AlroliaMessageSourceEntity MessageSource
		{
			get
			{
				return this._exMsgSrcEnt;
			}

			protected set
			{
				this._exMsgSrcEnt = value;
			}
		}

		/// <summary>
		/// Built on each read, so setting ShowInternalMessage after construction changes the text.
		/// Code 5-61-12 gives only "Internal error occurred (Code: 5-61-12)", while 1-61-3 gives
		/// "(Code: 1-61-3)" followed by the template and extra lines.
		/// </summary>
		public override string Message
		{
			get
			{
				if (this.MessageSource != null)
				{
					var code = this.MessageSource.Code;

					if (code.TopLevel == AlroliaMessageCodeTopLevels.InternalError && !this.ShowInternalMessage)
					{
						return string.Format("Internal error occurred (Code: {0})", this.MessageSource.Code);
					}

					string res = string.Format("(Code: {0})", this.MessageSource.Code);

					// Reading the template's Message here throws NotSupportedException when the
					// template is an AlroliaConversionResultDetailSourceTemplate.
					if (this.MessageSource.MessageSource != null)
					{
						res += Environment.NewLine + this.MessageSource.MessageSource.Message;
					}

					if (this._additionalMessage != null)
					{
						res += Environment.NewLine + this._additionalMessage;
					}

					return res;
				}

				// Without an entity, this falls back to the base text, which the constructor set
				// to empty.
				return base.Message;

			}
		}
	}
}
