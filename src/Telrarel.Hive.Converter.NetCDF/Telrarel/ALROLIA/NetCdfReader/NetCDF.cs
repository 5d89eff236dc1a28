/*
 * Binds the native netCDF-C functions through P/Invoke and adds managed overloads for the calls
 * that return names, types or lengths. The private externs take raw byte buffers and nint lengths
 * for size_t. The public overloads of the same names allocate a buffer, call the extern, cast the
 * type code to NcType, narrow lengths to int and decode names with ToText. Every wrapper returns
 * the native status unchanged, so callers must test it themselves.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Telrarel.ALROLIA.NetCdfReader
{
    /// <summary>
    /// netCDF external data types (nc_type).
    /// </summary>
    public enum NcType
    {
        /// <summary>
        /// Values equal the nc_type codes of netCDF-C, so a native xtype is cast straight to
        /// NcType.
        /// </summary>
        NC_NAT = 0,
        NC_BYTE = 1,
        NC_CHAR = 2,
        NC_SHORT = 3,
        NC_INT = 4,
        NC_FLOAT = 5,
        NC_DOUBLE = 6
    }

    /// <summary>
    /// Open modes of nc_open.
    /// </summary>
    public enum ModeOpen
    {
        /// <summary>
        /// Passed to the C call as its mode flag; 0 opens read-only.
        /// </summary>
        NC_NOWRITE = 0,
        NC_WRITE = 1
    }

    /// <summary>
    /// Static wrapper over the native netCDF-C library (netcdf.dll on Windows, libnetcdf.so on Linux).
    /// Each call returns the netCDF status (0 = NC_NOERR). Lengths are size_t natively and int here.
    /// </summary>
    public static class NetCDF
    {
        /// <summary>
        /// A bare name; the runtime adds the platform prefix and extension when it loads the
        /// library.
        /// </summary>
        private const string Library = "netcdf";
        /// <summary>
        /// NC_MAX_NAME (256) plus one byte for the terminating NUL.
        /// </summary>
        private const int NameCapacity = 257;

        /// <summary>
        /// String arguments are marshalled with the default DllImport charset.
        /// </summary>
        [DllImport(Library)] private static extern int nc_open(string path, int mode, out int ncid);
        [DllImport(Library)] private static extern int nc_inq_dim(int ncid, int dimid, byte[] name, out nint len);
        [DllImport(Library)] private static extern int nc_inq_attname(int ncid, int varid, int attnum, byte[] name);
        [DllImport(Library)] private static extern int nc_inq_att(int ncid, int varid, string name, out int xtype, out nint len);
        [DllImport(Library)] private static extern int nc_get_att_text(int ncid, int varid, string name, byte[] value);
        /// <summary>
        /// dimids must be allocated by the caller with room for every dimension of the variable.
        /// </summary>
        [DllImport(Library)] private static extern int nc_inq_var(int ncid, int varid, byte[] name, out int xtype, out int ndims, int[] dimids, out int natts);
        [DllImport(Library)] public static extern int nc_close(int ncid);
        [DllImport(Library)] public static extern int nc_inq(int ncid, out int ndims, out int nvars, out int ngatts, out int unlimdimid);
        /// <summary>
        /// These externs need arrays already sized to the attribute or variable length; the library
        /// writes into them directly.
        /// </summary>
        [DllImport(Library)] public static extern int nc_get_att_short(int ncid, int varid, string name, short[] value);
        [DllImport(Library)] public static extern int nc_get_att_int(int ncid, int varid, string name, int[] value);
        [DllImport(Library)] public static extern int nc_get_att_float(int ncid, int varid, string name, float[] value);
        [DllImport(Library)] public static extern int nc_get_att_double(int ncid, int varid, string name, double[] value);
        [DllImport(Library)] public static extern int nc_inq_varndims(int ncid, int varid, out int ndims);
        [DllImport(Library)] public static extern int nc_get_var_text(int ncid, int varid, byte[] value);
        [DllImport(Library)] public static extern int nc_get_var_short(int ncid, int varid, short[] value);
        [DllImport(Library)] public static extern int nc_get_var_int(int ncid, int varid, int[] value);
        [DllImport(Library)] public static extern int nc_get_var_float(int ncid, int varid, float[] value);
        [DllImport(Library)] public static extern int nc_get_var_double(int ncid, int varid, double[] value);

        public static int nc_open(string path, ModeOpen mode, out int ncid) => nc_open(path, (int)mode, out ncid);

        /// <summary>
        /// Appends to the builder rather than replacing it, so callers pass an empty one; the
        /// status is returned even when nonzero.
        /// </summary>
        public static int nc_inq_dim(int ncid, int dimid, StringBuilder name, out int len)
        {
            byte[] buffer = new byte[NameCapacity];
            int status = nc_inq_dim(ncid, dimid, buffer, out nint length);
            // The native size_t length is narrowed to int.
            len = (int)length;
            name.Append(ToText(buffer));
            return status;
        }

        public static int nc_inq_attname(int ncid, int varid, int attnum, StringBuilder name)
        {
            byte[] buffer = new byte[NameCapacity];
            int status = nc_inq_attname(ncid, varid, attnum, buffer);
            name.Append(ToText(buffer));
            return status;
        }

        public static int nc_inq_att(int ncid, int varid, string name, out NcType type, out int len)
        {
            int status = nc_inq_att(ncid, varid, name, out int xtype, out nint length);
            type = (NcType)xtype;
            len = (int)length;
            return status;
        }

        /// <summary>
        /// The native call writes the characters without a terminating NUL, so the length is asked first.
        /// </summary>
        public static int nc_get_att_text(int ncid, int varid, string name, StringBuilder value)
        {
            // On failure the status returns before anything is appended.
            int status = nc_inq_att(ncid, varid, name, out int xtype, out nint length);
            if (status != 0) return status;
            // The extra byte stays zero, so ToText always finds an end: a 5-character attribute
            // gets a 6-byte buffer.
            byte[] buffer = new byte[(int)length + 1];
            status = nc_get_att_text(ncid, varid, name, buffer);
            value.Append(ToText(buffer));
            return status;
        }

        public static int nc_inq_var(int ncid, int varid, StringBuilder name, out NcType type, out int ndims, int[] dimids, out int natts)
        {
            byte[] buffer = new byte[NameCapacity];
            // ndims and natts pass straight through; only the name and type are converted.
            int status = nc_inq_var(ncid, varid, buffer, out int xtype, out ndims, dimids, out natts);
            type = (NcType)xtype;
            name.Append(ToText(buffer));
            return status;
        }

        private static string ToText(byte[] buffer)
        {
            // Text ends at the first NUL, or uses the whole buffer if there is none; bytes a, b,
            // 0, 0 give ab.
            int end = System.Array.IndexOf(buffer, (byte)0);
            return Encoding.UTF8.GetString(buffer, 0, end < 0 ? buffer.Length : end);
        }
    }
}
