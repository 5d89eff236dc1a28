using System;

namespace Telrarel.BRANOTOR
{
	/// <summary>
	/// Data container for Navigation Data
	/// </summary>
	public class VLS_Ent : IComparable
	{
		#region "Constructors"

		/// <summary>
		/// Blank Constructor
		/// </summary>
		internal VLS_Ent ()
		{
			// FuncNo -1, ScanNum uint.MaxValue and this RT are the unset markers CompareTo skips
			// when they sit on the argument, so a blank entry adds no field to a comparison.
			this.FuncType = BRANOTOR_FUNC_TYPE.ANY;
			this.FuncNo = -1;
			this.ScanNum = uint.MaxValue;
			this.MsLevel = 0;
			this.Polarity = '\0';
			this.RT = new TimeSpan (long.MaxValue);
			this.FPos = -1;
			this.NdxNum = uint.MaxValue;
		}

		/// <summary>
		/// Full parameter constructor
		/// </summary>
		/// <param name="funcType">Function Type</param>
		/// <param name="funcNo">Function No</param>
		/// <param name="scanNum">Scan No</param>
		/// <param name="msLevel">MS Level</param>
		/// <param name="polarity">Polarity</param>
		/// <param name="rt">Retention Time</param>
		/// <param name="fpos">File Position</param>
		internal VLS_Ent ( BRANOTOR_FUNC_TYPE funcType, int funcNo, uint scanNum, uint msLevel, char polarity, TimeSpan rt, long fpos )
		{
			this.FuncType = funcType;
			this.FuncNo = funcNo;
			this.ScanNum = scanNum;
			this.MsLevel = msLevel;
			this.Polarity = polarity;
			this.RT = rt;
			this.FPos = fpos;
			// Only the merge constructor sets a real index; every other path leaves uint.MaxValue.
			this.NdxNum = uint.MaxValue;
		}

		/// <summary>
		/// Partial Constructor
		/// </summary>
		/// <param name="funcType">Function Type</param>
		/// <param name="funcNo">Function No</param>
		/// <param name="fpos">File Position</param>
		internal VLS_Ent ( BRANOTOR_FUNC_TYPE funcType, int funcNo, long fpos )
			: this ( funcType, funcNo, 0, 0, '\0', new TimeSpan ( 0 ), fpos )
		{

		}

		/// <summary>
		/// VL_Data Deserialized Constructor
		/// </summary>
		/// <param name="vd">Serized data</param>
		internal VLS_Ent ( VL_Data vd )
		{
			// The header call must come first, since it rewinds the cursor, checks the stored
			// length and enables the reads below. Field order and widths must match ToData.
			vd.UnpackData ( ); // Header
			Byte fty; vd.UnpackData ( out fty );
			int fno; vd.UnpackData ( out fno );
			uint sno; vd.UnpackData ( out sno );
			uint mslv; vd.UnpackData ( out mslv );
			char plc; vd.UnpackData ( out plc );
			double rt; vd.UnpackData ( out rt );
			long fps; vd.UnpackData ( out fps );
			FuncType = ( BRANOTOR_FUNC_TYPE ) fty;
			FuncNo = fno;
			ScanNum = sno;
			MsLevel = mslv;
			Polarity = plc;
			// RT is stored as seconds, and TimeSpan.FromSeconds on .NET Framework rounds to whole
			// milliseconds, so a finer RT does not survive a round trip.
			RTsec = rt;
			FPos = fps;
			NdxNum = uint.MaxValue;
		}

		/// <summary>
		/// Merge Data Constructor
		/// </summary>
		/// <param name="vls">Analyst Entry</param>
		/// <param name="ndx">Index number</param>
		internal VLS_Ent ( VLS_Ent vls, uint ndx )
		{
			FuncType = vls.FuncType;
			FuncNo = vls.FuncNo;
			ScanNum = vls.ScanNum;
			MsLevel = vls.MsLevel;
			Polarity = vls.Polarity;
			RT = vls.RT;
			FPos = vls.FPos;
			NdxNum = ndx;
		}

		/// <summary>
		/// Constructor for decoded key
		/// </summary>
		/// <param name="fno">Function No.</param>
		/// <param name="ndx">Index number</param>
		internal VLS_Ent ( int fno, uint ndx )
		{
			// Fields not set here keep type defaults. RT is zero rather than the unset marker, so
			// CompareTo still compares RT against this entry.
			FuncNo = fno;
			ScanNum = ndx;
		}

		#endregion

		#region "Properties"

		/// <summary>
		/// Function Type
		/// </summary>
		public BRANOTOR_FUNC_TYPE FuncType { get; internal set; }
		/// <summary>
		/// Function No.
		/// </summary>
		public int FuncNo { get; internal set; }
		/// <summary>
		/// Scan No.
		/// </summary>
		public uint ScanNum { get; internal set; }
		/// <summary>
		/// MS-level
		/// </summary>
		public uint MsLevel { get; internal set; }
		/// <summary>
		/// Polarity of the ion
		/// </summary>
		public char Polarity { get; internal set; }
		/// <summary>
		/// Retention time
		/// </summary>
		public TimeSpan RT { get; internal set; }
		/// <summary>
		/// File position
		/// </summary>
		public long FPos { get; internal set; }

		/// <summary>
		/// Retentiom time in min
		/// </summary>
		public double RTmin
		{
			get
			{
				return this.RT.TotalMinutes;
			}
			internal set
			{
				this.RT = TimeSpan.FromMinutes ( value );
			}
		}

		/// <summary>
		/// Retention time in sec
		/// </summary>
		public double RTsec
		{
			get
			{
				return this.RT.TotalSeconds;
			}
			internal set
			{
				this.RT = TimeSpan.FromSeconds ( value );
			}
		}

		/// <summary>
		/// Index Number
		/// </summary>
		public uint NdxNum { get; internal set; }

		#endregion

		#region "Sorting"
		/// <summary>
		/// Comparison Method used by BST
		/// </summary>
		/// <param name="obj">Object of VLS_Ent to compare</param>
		/// <returns>Sign value of the procedures result</returns>
		public int CompareTo ( object obj )
		{
			if ( obj == null )
			{
				return 1;
			}
			// Types must match exactly, so a derived instance throws instead of being compared.
			if ( this.GetType ( ) != obj.GetType ( ) )
			{
				throw new ArgumentException ( "Instance is diffrent data class", "objec" );
			}
			VLS_Ent vls = ( VLS_Ent ) obj;
			// Keys are tried in the order FuncNo, ScanNum, RT, and a field is skipped when the
			// argument holds its unset marker. For FuncNo 2 against 2 the check falls through,
			// then ScanNum 5 against 7 gives -1.
			if ( vls.FuncNo != -1 && vls.FuncNo != this.FuncNo ) // either of Func. No has value mean compare it
			{
				return this.FuncNo.CompareTo ( vls.FuncNo );
			}
			// ScanNum is also skipped when both sides are 0, the value the partial constructor
			// stores.
			if ( vls.ScanNum != uint.MaxValue && ( this.ScanNum != 0 || vls.ScanNum != 0 ) ) // either of Scan No has value mean compare it
			{
				return this.ScanNum.CompareTo ( vls.ScanNum );
			}
			if ( vls.RT != new TimeSpan ( long.MaxValue ) ) // either of RT has value mean compare it
			{
				return this.RT.CompareTo ( vls.RT );
			}
			// When nothing is left to compare, this entry is ordered after the argument.
			return 1;
		}
		#endregion

		#region "Serializing"
		/// <summary>
		/// Serialize for storing
		/// </summary>
		/// <returns>Seirilzed bytes</returns>
		internal VL_Data ToData ( )
		{
			// The 31 bytes are 1 FuncType + 4 FuncNo + 4 ScanNum + 4 MsLevel + 2 Polarity + 8 RT +
			// 8 FPos, and the image adds a 4-byte header for 35 in all. Size and pack order must
			// stay in step with the VL_Data constructor.
			VL_Data vd = new VL_Data ( 31 );
			vd.PackData ( ( byte ) this.FuncType );
			vd.PackData ( this.FuncNo );
			vd.PackData ( this.ScanNum );
			vd.PackData ( this.MsLevel );
			vd.PackData ( this.Polarity );
			vd.PackData ( ( double ) this.RTsec );
			vd.PackData ( this.FPos );
			return vd;
		}
		#endregion

		internal void DumpData ( )
		{
			Console.WriteLine ( "FN: {0}, FI: {1}, SN: {2}, ML: {3}, Plc: {4}, RT: {5}, PS: {6}", this.FuncType, this.FuncNo, this.ScanNum, this.MsLevel, this.Polarity, this.RT, this.FPos );
		}
	}
}
