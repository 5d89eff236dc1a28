/*
 * Carries a handler's answer to the parser: a flag of Ok, Done or Delegate, plus the handler to
 * delegate to.
 */
namespace Telrarel.ALROLIA.PWizXML {
	public enum SaxStatusFlags {
		Ok,
		Done,
		Delegate
	}

	public class SaxStatus: ISaxStatus {
		#region variables
		private readonly ISaxHandler delegateObj;
		#endregion

		#region Constructor
		public SaxStatus( SaxStatusFlags flag = SaxStatusFlags.Ok ) {
			this.Flag = flag;
		}

		public SaxStatus( ISaxHandler @delegate ) {
			this.Flag = SaxStatusFlags.Delegate;
			this.delegateObj = @delegate;
		}
		#endregion

		#region Properties
		public SaxStatusFlags Flag { get; set; }

		public ISaxHandler delegateHandler {
			get { return delegateObj; }
		}

		/// <summary>
		/// OK and Done build a new instance on every read, so changing Flag on one leaves later
		/// reads untouched.
		/// </summary>
		public static SaxStatus OK {
			get { return new SaxStatus( SaxStatusFlags.Ok ); }
		}

		public static SaxStatus Done {
			get { return new SaxStatus( SaxStatusFlags.Done ); }
		}
		#endregion
	}
}
