using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace Telrarel.BRANOTOR
{

	/// <summary>
	/// File System utility
	/// </summary>
	public partial class VLdata_File : FileStream
	{

		#region "File access"

		/// <summary>
		/// A file is a run of VL_Data images, each a 4-byte length and its payload, closed by a
		/// zero length word from WriteEOS.
		/// </summary>
		private string m_fname = string.Empty;
		private FileAccess m_pname;
		private FileShare m_sharmode;

		/// <summary>
		/// Standard Constructor
		/// </summary>
		/// <param name="file"></param>
		/// <param name="fmode"></param>
		/// <param name="isReadOnly">true for read only</param>
		public VLdata_File ( string file, FileMode fmode, bool isReadOnly )
			: base ( file, fmode, ( fmode == FileMode.Open & isReadOnly ) ? FileAccess.Read : FileAccess.ReadWrite, isReadOnly ? FileShare.Read : FileShare.None )
		{
			m_fname = file;
			// Must mirror the access chosen in the base call, because the copy constructor wraps
			// the handle with this value. Read-only access applies only with FileMode.Open; any
			// other mode with isReadOnly still gets ReadWrite, shared for reading.
			m_pname = ( fmode == FileMode.Open & isReadOnly ) ? FileAccess.Read : FileAccess.ReadWrite;
			m_sharmode = isReadOnly ? FileShare.Read : FileShare.None;
		}

		/// <summary>
		/// Standard Constructor
		/// </summary>
		/// <param name="file"></param>
		/// <param name="fmode"></param>
		public VLdata_File ( string file, FileMode fmode )
			: this ( file, fmode, false )
		{
		}
		/// <summary>
		/// Standard Constructor
		/// </summary>
		/// <param name="file"></param>
		public VLdata_File ( string file )
			: this ( file, FileMode.Open )
		{
		}

		/// <summary>
		/// Lit Copy Constructor for thread separated read
		/// </summary>
		/// <remarks>
		/// Must copy properties to avoid contradiction.
		/// </remarks>
		/// <param name="vlf"></param>
		public VLdata_File ( VLdata_File vlf )
			: base ( vlf.SafeFileHandle, vlf.m_pname )
		{
			this.m_fname = vlf.m_fname;
			this.m_pname = vlf.m_pname;
			this.m_sharmode = vlf.m_sharmode;
			// The copy shares the handle and carries the pending length, so it continues the
			// sequence from the record the source would read next.
			this.m_nlen = vlf.m_nlen;
			this.Seek ( vlf.Position, SeekOrigin.Begin );
		}

		#endregion

		/// <summary>
		/// -1 means no length has been read yet, 0 means the end was reached, and any other value
		/// is the payload length of the next record, already read.
		/// </summary>
		private long m_nlen = -1;
		/// <summary>
		/// Next data length
		/// </summary>
		public long NextLen
		{
			get
			{
				return m_nlen;
			}
		}

		/// <summary>
		/// Standard written
		/// </summary>
		/// <param name="vd">To be writen VLdata</param>
		public void Write ( VL_Data vd )
		{
			this.Write ( vd.Image, 0, vd.Image.Length );
		}

		/// <summary>
		/// Declare End of Stack
		/// </summary>
		public void WriteEOS ( )
		{
			byte[] blank = new byte[4];
			// A zero length ends reading, so a written record with an empty payload also ends the
			// sequence.
			blank = BitConverter.GetBytes ( ( uint ) 0 );
			this.Write ( blank, 0, blank.Length );
		}

		/// <summary>
		/// Standard Read
		/// </summary>
		/// <returns>Next serialized VLData</returns>
		public VL_Data Read ( )
		{
			if ( this.m_nlen == 0 )
			{
				// Stays at the end until ResetRead, and ResetRead does not move the position.
				return null;
			}
			if ( this.m_nlen == -1 )
			{
				byte[] Lhd = new byte[4];
				this.Read ( Lhd, 0, Lhd.Length );
				m_nlen = BitConverter.ToUInt32 ( Lhd, 0 );
			}
			if ( this.Position + m_nlen > this.Length )
			{
				throw new FileLoadException ( string.Format ( "VLF_OVRLEN : {0}/{1}", m_nlen, this.Length ), this.Name );
			}
			// Reads one record ahead. With more than 4 bytes after this payload, the read steps
			// back over the length word and takes length, payload and the next length. For m_nlen
			// 31 it reads 39 bytes: bytes 4 to 34 are the payload and the last 4 are the next
			// length.
			if ( this.Position + m_nlen + 4 < this.Length )
			{
				byte[] dat = new byte[m_nlen + 8]; // length is 4byte shorter
				this.Seek ( -4, SeekOrigin.Current );
				this.Read ( dat, 0, dat.Length );
				VL_Data ret = new VL_Data ( dat, 4, ( int ) m_nlen );
				m_nlen = BitConverter.ToUInt32 ( dat, dat.Length - 4 );
				return ret;
			}
			else
			{
				// With 4 bytes or fewer left, even when they are just the end marker, this is
				// taken as the last record and the marker is not read.
				byte[] dat = new byte[m_nlen + 4]; // length is 4byte shorter
				this.Seek ( -4, SeekOrigin.Current );
				this.Read ( dat, 0, dat.Length );
				VL_Data ret = new VL_Data ( dat, 4, ( int ) m_nlen );
				m_nlen = 0;
				return ret;
			}
		}

		/// <summary>
		/// Reset Sequential Read process
		/// </summary>
		public void ResetRead ( )
		{
			this.m_nlen = -1;
		}

		/// <summary>
		/// IEnumerable-derived loop
		/// </summary>
		/// <returns>Sequential VLData</returns>
		public IEnumerable<VL_Data> ReadLoop ( )
		{
			for ( VL_Data vd = this.Read ( ) ; vd != null ; vd = this.Read ( ) )
			{
				yield return vd;
			}
		}

	}
}
