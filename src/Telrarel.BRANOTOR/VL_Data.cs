using System;
using System.Text;

namespace Telrarel.BRANOTOR
{
	/// <summary>
	/// Read utility for .VLData
	/// </summary>
	public class VL_Data
	{
		/// <summary>
		/// One cursor serves both packing and unpacking. It is the next write position after
		/// construction and the next read position after the header UnpackData, which is the only
		/// place iskeepreading turns true.
		/// </summary>
		uint forstorepos;
		bool iskeepreading;

		#region "Contructor"

		/// <summary>
		/// Standard constructor
		/// </summary>
		public VL_Data ( )
		{
			// This leaves the image null, so Image must be assigned before any pack or unpack.
			m_datlen = 0;
		}

		/// <summary>
		/// Pack a header with length
		/// </summary>
		/// <param name="byteSize">Data length</param>
		public VL_Data ( uint byteSize )
		{
			// The image is a 4-byte length header in BitConverter machine byte order, followed by
			// byteSize payload bytes. The cursor ends at 4, so packing starts after the header.
			this.m_datlen = byteSize;
			this.m_dat = new byte[this.m_datlen + 4];
			byte[] len = BitConverter.GetBytes ( this.m_datlen );
			forstorepos = 0;
			while ( this.forstorepos < len.Length )
			{
				this.m_dat[forstorepos] = len[forstorepos];
				forstorepos++;
			}
		}

		/// <summary>
		/// Serialized Data Constructor
		/// </summary>
		/// <param name="dat">Data</param>
		public VL_Data ( byte[] dat )
			: this ( ( uint ) dat.Length )
		{
			// The cursor ends at the image end, so the object is full and any further PackData
			// throws.
			int dIndex = 0;
			while ( dIndex < dat.Length )
			{
				this.m_dat[forstorepos] = dat[dIndex];
				dIndex++;
				forstorepos++;
			}
		}

		/// <summary>
		/// Serialized Data Constructor
		/// </summary>
		/// <param name="dat">Data</param>
		public VL_Data ( byte[] dat, int offset, int length )
			: this ( ( uint ) length )
		{
			int dIndex = 0;
			while ( dIndex < length && dIndex + offset < dat.Length )
			{
				this.m_dat[forstorepos] = dat[dIndex + offset];
				dIndex++;
				forstorepos++;
			}
			// Where the source runs out before length bytes, the rest of the payload is
			// zero-filled.
			while ( dIndex < length )
			{
				this.m_dat[forstorepos] = 0;
				dIndex++;
				forstorepos++;
			}
		}

		#endregion

		#region "Properties"

		uint m_datlen;
		/// <summary>
		/// Data length
		/// </summary>
		public uint DatLen
		{
			get
			{
				return m_datlen;
			}
			private set
			{
				m_datlen = value;
			}
		}

		byte[] m_dat;
		/// <summary>
		/// Serialized Image
		/// </summary>
		public byte[] Image
		{
			get
			{
				return m_dat;
			}
			set
			{
				m_dat = value;
				// DatLen follows the array: a 35-byte image gives 31, and arrays of 4 bytes or
				// fewer give 0. The cursor is left where it was.
				m_datlen = ( uint ) ( value.Length > 4 ? value.Length - 4 : 0 );
			}
		}

		#endregion

		#region "PackData"

		/// <summary>
		/// Append pre-serialized data
		/// </summary>
		/// <param name="dat">Data</param>
		public void PackData ( byte[] dat )
		{
			// The cursor plus the new bytes may not pass header plus payload, though filling it
			// exactly is allowed.
			if ( forstorepos + dat.Length > m_datlen + 4 )
			{
				throw new ArgumentOutOfRangeException ( "dat", "Long length" );
			}
			int dIndex = 0;
			while ( dIndex < dat.Length )
			{
				m_dat[forstorepos] = dat[dIndex];
				dIndex++;
				forstorepos++;
			}
		}

		/// <summary>
		/// Append pre-serialized data
		/// </summary>
		/// <param name="dat">Data</param>
		/// <param name="len">Length</param>
		public void PackData ( byte[] dat, int len )
		{
			if ( forstorepos + len > m_datlen + 4 + 4 )
			{
				throw new ArgumentOutOfRangeException ( "dat", "Long length" );
			}
			// Writes a uint length prefix, then exactly len bytes, cutting dat short or
			// zero-filling it. For 3 bytes with len 5 it stores 5, the 3 bytes and 2 zeros, 9
			// bytes in all.
			PackData ( ( uint ) len );
			int dIndex = 0;
			while ( dIndex < len && dIndex < dat.Length )
			{
				m_dat[forstorepos] = dat[dIndex];
				dIndex++;
				forstorepos++;
			}
			while ( dIndex < len ) // Filled
			{
				m_dat[forstorepos] = 0;
				dIndex++;
				forstorepos++;
			}
		}

		/// <summary>
		/// Serialize a byte and append
		/// </summary>
		/// <param name="dat">a byte</param>
		public void PackData ( byte dat )
		{
			if ( forstorepos + 1 > m_datlen + 4 )
			{
				throw new ArgumentOutOfRangeException ( "dat", "Long length" );
			}
			this.m_dat[forstorepos++] = dat;
		}

		/// <summary>
		/// Serialize a string and append
		/// </summary>
		/// <param name="str">a string</param>
		/// <param name="enc">Encoding</param>
		public void PackData ( string str, Encoding enc )
		{
			byte[] sd = enc.GetBytes ( str );
			// The prefix is the encoded byte count, not the character count. The cast keeps only
			// its low 16 bits, so a string must encode to at most 65535 bytes.
			byte[] hd = BitConverter.GetBytes ( ( ushort ) sd.Length );
			PackData ( hd );
			PackData ( sd );
		}

		/// <summary>
		/// Serialize a string and append
		/// </summary>
		/// <param name="str">a string</param>
		public void PackData ( string str )
		{
			this.PackData ( str, Encoding.UTF8 );
		}

		/// <summary>
		/// Serialize a string with fixed width and append
		/// </summary>
		/// <param name="str">a string</param>
		/// <param name="len">length</param>
		public void PackData ( string str, int len )
		{
			byte[] sd = Encoding.ASCII.GetBytes ( str );
			// No prefix is written, so the reader has to know len. The check counts ASCII bytes,
			// one per character.
			if ( sd.Length != len )
			{
				throw new ArgumentException ( "PKD_ASCII" );
			}
			PackData ( sd );
		}

		/// <summary>
		/// Serialize a bool value and append
		/// </summary>
		/// <param name="obj">a bool variable</param>
		public void PackData ( bool obj )
		{
			byte[] sd = BitConverter.GetBytes ( obj );
			PackData ( sd );
		}

		/// <summary>
		/// Serialize a char value and append
		/// </summary>
		/// <param name="obj">a double variable</param>
		public void PackData ( char obj )
		{
			byte[] sd = BitConverter.GetBytes ( obj );
			PackData ( sd );
		}

		/// <summary>
		/// Serialize a Int16 value and append
		/// </summary>
		/// <param name="obj">a double variable</param>
		public void PackData ( short obj )
		{
			byte[] sd = BitConverter.GetBytes ( obj );
			PackData ( sd );
		}

		/// <summary>
		/// Serialize a UInt16 value and append
		/// </summary>
		/// <param name="obj">a double variable</param>
		public void PackData ( ushort obj )
		{
			byte[] sd = BitConverter.GetBytes ( obj );
			PackData ( sd );
		}

		/// <summary>
		/// Serialize a Int32 value and append
		/// </summary>
		/// <param name="obj">a double variable</param>
		public void PackData ( int obj )
		{
			byte[] sd = BitConverter.GetBytes ( obj );
			PackData ( sd );
		}

		/// <summary>
		/// Serialize a UInt32 value and append
		/// </summary>
		/// <param name="obj">a double variable</param>
		public void PackData ( uint obj )
		{
			byte[] sd = BitConverter.GetBytes ( obj );
			PackData ( sd );
		}

		/// <summary>
		/// Serialize a Float value and append
		/// </summary>
		/// <param name="obj">a double variable</param>
		public void PackData ( float obj )
		{
			byte[] sd = BitConverter.GetBytes ( obj );
			PackData ( sd );
		}

		/// <summary>
		/// Serialize a double value and append
		/// </summary>
		/// <param name="obj">a double variable</param>
		public void PackData ( double obj )
		{
			byte[] sd = BitConverter.GetBytes ( obj );
			PackData ( sd );
		}

		/// <summary>
		/// Serialize a Int64 value and append
		/// </summary>
		/// <param name="obj">a double variable</param>
		public void PackData ( long obj )
		{
			byte[] sd = BitConverter.GetBytes ( obj );
			PackData ( sd );
		}

		/// <summary>
		/// Serialize a Uint64 value and append
		/// </summary>
		/// <param name="obj">a double variable</param>
		public void PackData ( ulong obj )
		{
			byte[] sd = BitConverter.GetBytes ( obj );
			PackData ( sd );
		}

		/// <summary>
		/// Serialize a TimeSpan value and append
		/// </summary>
		/// <param name="obj">a TimeSpan variable</param>
		public void PackData ( TimeSpan obj )
		{
			// Stored as a double of total seconds, 8 bytes, matching UnpackData(out TimeSpan).
			byte[] sd = BitConverter.GetBytes ( obj.TotalSeconds );
			PackData ( sd );
		}

		/// <summary>
		/// Serialize a DateTime value and append
		/// </summary>
		/// <param name="obj">a DateTime variable</param>
		public void PackData ( DateTime obj )
		{
			// ToBinary keeps the Kind, which FromBinary restores on unpack.
			byte[] sd = BitConverter.GetBytes ( obj.ToBinary ( ) );
			PackData ( sd );
		}

		/// <summary>
		/// Serialize a VLdata value and append
		/// </summary>
		/// <param name="obj">a VLdata variable</param>
		public void PackData ( VL_Data obj )
		{
			// The whole image goes in, header included, so UnpackData(out VL_Data) can find its
			// length.
			PackData ( obj.Image );
		}

		/// <summary>
		/// Serialize a decimal value and append
		/// </summary>
		/// <param name="obj">a decimal variable</param>
		public void PackData ( decimal obj )
		{
			byte[] sd = GetBytes ( obj );
			PackData ( sd );
		}
		/// <summary>
		/// Original convert decimal to byte
		/// </summary>
		/// <remarks>http://stackoverflow.com/questions/2783808/can-decimal-datatype-be-converted-to-byte-array-and-restored-back-to-decimal</remarks>
		/// <param name="bytes"></param>
		/// <param name="pos"></param>
		/// <returns></returns>
		public static decimal ToDecimal ( byte[] bytes, int pos )
		{
			int[] x = new int[4];
			// Reads 16 bytes as the four ints of Decimal.GetBits, the layout GetBytes writes.
			Buffer.BlockCopy ( bytes, pos, x, 0, 16 );
			return new Decimal ( x );
		}
		/// <summary>
		/// Original convert decimal to byte
		/// </summary>
		/// <remarks>http://stackoverflow.com/questions/2783808/can-decimal-datatype-be-converted-to-byte-array-and-restored-back-to-decimal</remarks>
		/// <param name="d">decimal value</param>
		/// <returns></returns>
		public static byte[] GetBytes ( decimal d )
		{
			byte[] bytes0 = new byte[16];
			Buffer.BlockCopy ( Decimal.GetBits ( d ), 0, bytes0, 0, 16 );
			return bytes0;
		}

		#endregion

		#region "Unpack"

		/// <summary>
		/// Unpack header
		/// </summary>
		public void UnpackData ( )
		{
			// Must be called before any other unpack, because it rewinds to the start, checks the
			// stored length against DatLen and enables sequential reads. Calling it again restarts
			// reading.
			forstorepos = 0;
			uint hval = BitConverter.ToUInt32 ( m_dat, ( int ) forstorepos );
			forstorepos += 4;
			if ( hval != this.m_datlen )
			{
				throw new System.IO.InvalidDataException ( "UPK_HEAD" );
			}
			iskeepreading = true;
		}

		/// <summary>
		/// Unpack a value with specified encoding string
		/// </summary>
		/// <param name="ret">Returning value</param>
		public void UnpackData ( Encoding enc, out string ret )
		{
			if ( !iskeepreading )
			{
				throw new InvalidOperationException ( "UNP_SEQLOST" );
			}
			ushort hoff;
			UnpackData ( out hoff );
			// The prefix is a byte count, so a string written by PackData(string, Encoding) reads
			// back only with the same encoding.
			ret = enc.GetString ( m_dat, ( int ) forstorepos, hoff );
			if ( ( forstorepos += hoff ) > m_dat.Length )
			{
				throw new ArgumentOutOfRangeException ( "UPK_STR", "UPK_OVRLEN" );
			}
		}

		/// <summary>
		/// Unpack a value with UTF8
		/// </summary>
		/// <param name="ret">Returning value</param>
		public void UnpackData ( out string ret )
		{
			UnpackData ( Encoding.UTF8, out ret );
		}

		/// <summary>
		/// Unpack a ASCII string
		/// </summary>
		/// <param name="len">Length of the data</param>
		/// <param name="ret">Returning value</param>
		public void UnpackData ( int len, out string ret )
		{
			ret = Encoding.ASCII.GetString ( m_dat, ( int ) forstorepos, len );
			if ( ( forstorepos += ( uint ) len ) > m_dat.Length )
			{
				throw new ArgumentOutOfRangeException ( "UPK_STR", "UPK_OVRLEN" );
			}
		}

		/// <summary>
		/// Unpack specified length data
		/// </summary>
		/// <param name="len">Specifed length to read</param>
		/// <param name="ret">Pointer to return handle</param>
		public void UnpackData ( int len, ref byte[] ret )
		{
			if ( !iskeepreading )
			{
				throw new InvalidOperationException ( "UNP_SEQLOST" );
			}
			// ret must already hold at least len bytes, and it is filled from the cursor.
			if ( ret == null )
			{
				throw new ArgumentNullException ( "RETVAL", "UPK_RETUP" );
			}
			for ( int i = 0; i < len; i++ )
			{
				ret[i] = m_dat[forstorepos];
				if ( forstorepos > m_dat.Length )
				{
					throw new ArgumentOutOfRangeException ( "UPK_BYT", "UPK_OVRLEN" );
				}
				forstorepos++;
			}
		}

		/// <summary>
		/// Unpack a binary data
		/// </summary>
		/// <param name="ret">Returning value</param>
		public void UnpackData ( out byte[] ret )
		{
			uint len;
			// Reads the uint length prefix written by PackData(byte[], int).
			UnpackData ( out len );
			ret = new byte[len];
			for ( int i = 0; i < len; i++ )
			{
				ret[i] = m_dat[forstorepos];
				if ( forstorepos > m_dat.Length )
				{
					throw new ArgumentOutOfRangeException ( "UPK_BYT2", "UPK_OVRLEN" );
				}
				forstorepos++;
			}
		}

		/// <summary>
		/// Unpack a binary data (length is defined as unshort)
		/// </summary>
		/// <param name="ret">Returning value</param>
		public void UnpackData2 ( out byte[] ret )
		{
			ushort len;
			// A ushort prefix is the format of PackData(string), so this returns a string's raw
			// encoded bytes.
			UnpackData ( out len );
			ret = new byte[len];
			for ( ushort i = 0; i < len; i++ )
			{
				ret[i] = m_dat[forstorepos];
				if ( forstorepos > m_dat.Length )
				{
					throw new ArgumentOutOfRangeException ( "UPK_BYT2", "UPK_OVRLEN" );
				}
				forstorepos++;
			}
		}

		/// <summary>
		/// Proceed the unpack pointer
		/// </summary>
		/// <param name="n">number of steps</param>
		private void ProceedUnpack ( int n )
		{
			// The cursor may land exactly on the image end, which means every byte has been read.
			if ( ( forstorepos += ( uint ) n ) > m_dat.Length )
			{
				throw new ArgumentOutOfRangeException ( "UNP_STEP", "UPK_OVRLEN" );
			}
		}

		/// <summary>
		/// UnpackData a byte
		/// </summary>
		/// <param name="ret">Returning value</param>
		public void UnpackData ( out byte ret )
		{
			if ( !iskeepreading )
			{
				throw new InvalidOperationException ( "UNP_SEQLOST" );
			}
			ret = m_dat[forstorepos];
			ProceedUnpack ( 1 );
		}

		/// <summary>
		/// UnpackData a bool value
		/// </summary>
		/// <param name="ret">Returning value</param>
		public void UnpackData ( out bool ret )
		{
			if ( !iskeepreading )
			{
				throw new InvalidOperationException ( "UNP_SEQLOST" );
			}
			ret = BitConverter.ToBoolean ( m_dat, ( int ) forstorepos );
			ProceedUnpack ( 1 ); // 1 byte
		}

		/// <summary>
		/// UnpackData a char value
		/// </summary>
		/// <param name="ret">Returning value</param>
		public void UnpackData ( out char ret )
		{
			if ( !iskeepreading )
			{
				throw new InvalidOperationException ( "UNP_SEQLOST" );
			}
			ret = BitConverter.ToChar ( m_dat, ( int ) forstorepos );
			ProceedUnpack ( 2 ); // 2 byte
		}

		/// <summary>
		/// UnpackData a Int16 value
		/// </summary>
		/// <param name="ret">Returning value</param>
		public void UnpackData ( out short ret )
		{
			if ( !iskeepreading )
			{
				throw new Exception ( "UNP_SEQLOST" );
			}
			ret = BitConverter.ToInt16 ( m_dat, ( int ) forstorepos );
			ProceedUnpack ( 2 ); // 2 byte
		}

		/// <summary>
		/// UnpackData a UInt16 value
		/// </summary>
		/// <param name="ret">Returning value</param>
		public void UnpackData ( out ushort ret )
		{
			if ( !iskeepreading )
			{
				throw new InvalidOperationException ( "UNP_SEQLOST" );
			}
			ret = BitConverter.ToUInt16 ( m_dat, ( int ) forstorepos );
			ProceedUnpack ( 2 ); // 2 byte
		}

		/// <summary>
		/// UnpackData a Int32 value
		/// </summary>
		/// <param name="ret">Returning value</param>
		public void UnpackData ( out int ret )
		{
			if ( !iskeepreading )
			{
				throw new InvalidOperationException ( "UNP_SEQLOST" );
			}
			ret = BitConverter.ToInt32 ( m_dat, ( int ) forstorepos );
			ProceedUnpack ( 4 ); // 4 byte
		}

		/// <summary>
		/// UnpackData a UInt32 value
		/// </summary>
		/// <param name="ret">Returning value</param>
		public void UnpackData ( out uint ret )
		{
			if ( !iskeepreading )
			{
				throw new InvalidOperationException ( "UNP_SEQLOST" );
			}
			ret = BitConverter.ToUInt32 ( m_dat, ( int ) forstorepos );
			ProceedUnpack ( 4 ); // 4 byte
		}

		/// <summary>
		/// UnpackData a Int64 value
		/// </summary>
		/// <param name="ret">Returning value</param>
		public void UnpackData ( out long ret )
		{
			if ( !iskeepreading )
			{
				throw new InvalidOperationException ( "UNP_SEQLOST" );
			}
			ret = BitConverter.ToInt64 ( m_dat, ( int ) forstorepos );
			ProceedUnpack ( 8 ); // 8 byte
		}

		/// <summary>
		/// UnpackData a UInt64 value
		/// </summary>
		/// <param name="ret">Returning value</param>
		public void UnpackData ( out ulong ret )
		{
			if ( !iskeepreading )
			{
				throw new InvalidOperationException ( "UNP_SEQLOST" );
			}
			ret = BitConverter.ToUInt64 ( m_dat, ( int ) forstorepos );
			ProceedUnpack ( 8 ); // 8 byte
		}

		/// <summary>
		/// UnpackData a Float value
		/// </summary>
		/// <param name="ret">Returning value</param>
		public void UnpackData ( out float ret )
		{
			if ( !iskeepreading )
			{
				throw new InvalidOperationException ( "UNP_SEQLOST" );
			}
			ret = BitConverter.ToSingle ( m_dat, ( int ) forstorepos );
			ProceedUnpack ( 4 ); // 4 byte
		}

		/// <summary>
		/// UnpackData a double value
		/// </summary>
		/// <param name="ret">Returning value</param>
		public void UnpackData ( out double ret )
		{
			if ( !iskeepreading )
			{
				throw new InvalidOperationException ( "UNP_SEQLOST" );
			}
			ret = BitConverter.ToDouble ( m_dat, ( int ) forstorepos );
			ProceedUnpack ( 8 ); // 8 byte
		}

		/// <summary>
		/// UnpackData a TimeSpan value
		/// </summary>
		/// <param name="ret">Returning value</param>
		public void UnpackData ( out TimeSpan ret )
		{
			if ( !iskeepreading )
			{
				throw new InvalidOperationException ( "UNP_SEQLOST" );
			}
			ret = TimeSpan.FromSeconds ( BitConverter.ToDouble ( m_dat, ( int ) forstorepos ) );
			ProceedUnpack ( 8 ); // 8 byte
		}

		/// <summary>
		/// UnpackData a DateTime value
		/// </summary>
		/// <param name="ret">Returning value</param>
		public void UnpackData ( out DateTime ret )
		{
			if ( !iskeepreading )
			{
				throw new InvalidOperationException ( "UNP_SEQLOST" );
			}
			ret = DateTime.FromBinary ( BitConverter.ToInt64 ( m_dat, ( int ) forstorepos ) );
			ProceedUnpack ( 8 ); // 8 byte
		}

		/// <summary>
		/// UnpackData a VLdata value
		/// </summary>
		/// <param name="ret">Returning value</param>
		public void UnpackData ( out VL_Data ret )
		{
			if ( !iskeepreading )
			{
				throw new InvalidOperationException ( "UNP_SEQLOST" );
			}
			uint len;
			UnpackData ( out len );
			// Steps back over the length just read so the nested header is copied with its
			// payload; a nested length of 31 copies 35 bytes. Image then sets the new object's
			// DatLen from that buffer.
			forstorepos -= 4;
			ret = new VL_Data ( len );
			byte[] buff = new byte[len + 4];
			UnpackData ( ( int ) len + 4, ref buff );
			ret.Image = buff;
		}

		/// <summary>
		/// UnpackData a decimal value
		/// </summary>
		/// <param name="ret">Returning value</param>
		public void UnpackData ( out decimal ret )
		{
			if ( !iskeepreading )
			{
				throw new InvalidOperationException ( "UNP_SEQLOST" );
			}
			ret = ToDecimal ( m_dat, ( int ) forstorepos );
			ProceedUnpack ( 16 ); // 16 byte
		}

		/// <summary>
		/// Returns how many bytes not unpacked
		/// </summary>
		/// <returns>Available bytes</returns>
		public int RemainByte ( )
		{
			// Counts from the image start, header included, so right after the header call a
			// 35-byte image reports 31.
			return m_dat.Length - ( int ) this.forstorepos;
		}

		#endregion

		#region "Utility"

		/// <summary>
		/// Caluculates serializing size
		/// </summary>
		/// <param name="dat">Members to be serialzed</param>
		/// <returns>Bytes of the serialized image</returns>
		public static int EstimateImageSize ( params object[] dat )
		{
			// Returns the payload size without the 4-byte header, the value to pass to
			// VL_Data(uint). For (byte)1, 2, 3u, 4u, 'x', 5.0, 6L it gives 1+4+4+4+2+8+8 = 31, the
			// size VLS_Ent.ToData uses.
			int ret = 0;
			for ( int i = 0; i < dat.Length; i++ )
			{
				if ( dat[i] is string )
				{
					// Matches PackData(string): the UTF-8 bytes plus the 2-byte ushort prefix.
					ret += Encoding.UTF8.GetBytes ( dat[i] as string ).Length + 2; // 2 byte Header
					continue;
				}
				if ( dat[i] is byte[] )
				{
					// Matches PackData(byte[]), which writes no prefix, whereas PackData(byte[],
					// int) needs 4 more.
					ret += ( dat[i] as byte[] ).Length; // Padded for every byte
					continue;
				}
				if ( dat[i] is bool )
				{
					ret += 1; // 1 byte
					continue;
				}
				if ( dat[i] is char )
				{
					ret += 2; // 2 byte
					continue;
				}
				if ( dat[i] is short || dat[i] is ushort )
				{
					ret += 2; // 2 byte
					continue;
				}
				if ( dat[i] is int || dat[i] is uint )
				{
					ret += 4; // 4 byte
					continue;
				}
				if ( dat[i] is long || dat[i] is ulong )
				{
					ret += 8; // 8 byte
					continue;
				}
				if ( dat[i] is float )
				{
					ret += 4; // 4 byte
					continue;
				}
				if ( dat[i] is double )
				{
					ret += 8; // 8 byte
					continue;
				}
				if ( dat[i] is byte )
				{
					ret += 1; // 1 byte
					continue;
				}
				if ( dat[i] is TimeSpan )
				{
					ret += 8; // 8 byte
					continue;
				}
				if ( dat[i] is DateTime )
				{
					ret += 8; // 8 byte
					continue;
				}
				if ( dat[i] is decimal )
				{
					ret += 16; // 16 byte
					continue;
				}
				// Any other type is rejected, including a null element or a VL_Data.
				throw new NotSupportedException ( "EST_NSP" );
			}
			return ret;
		}

		#endregion

		/// <summary>
		/// Boost Dump method for debug
		/// </summary>
		public void DumpImage ( )
		{
			// The header read needs an image of at least 4 bytes.
			Console.WriteLine ( "S,H = [{0},{1}]", this.m_dat.Length, BitConverter.ToUInt32(this.m_dat, 0));
			Console.WriteLine ( "D = [{0}]", BitConverter.ToString ( this.m_dat ) );
		}

	}

}
