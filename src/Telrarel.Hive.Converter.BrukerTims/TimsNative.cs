/*
 * Declares entry points of the native timsdata library and the delegate types it calls back
 * through. tims_open or tims_open_v2 returns a UInt64 handle, which the readers, extractors and
 * unit conversions take as their first argument, and which tims_close also takes. Results come
 * back either in caller-allocated arrays sized by a len argument or through SpectrumCallback,
 * ProfileCallback and ChromatogramCallback delegates called from native code.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

sealed partial class TimsNative
{
    /// <summary>
    /// Matches the signature of the six conversion functions, such as tims_index_to_mz, so one
    /// delegate can point at any of them.
    /// </summary>
    internal delegate uint IndexConverter(UInt64 handle, Int64 frame_id, double[] in_values, double[] out_values, UInt32 len);
    /// <summary>
    /// Sequential layout makes field order the memory layout used when ChromatogramCallback gets
    /// this struct by reference; adding, removing or reordering fields changes that mapping.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct PasefPrecursor
    {
        internal Int64 frameId;
        internal double time;
        internal double mz;
        internal double mobility;
        internal double intensity;
        internal double width;
        internal double area;
    }

    /// <summary>
    /// The directory name is marshalled as an ANSI string, the default CharSet for DllImport in C#.
    /// </summary>
    [DllImport("timsdata.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern UInt64 tims_open(string analysis_directory_name, UInt32 use_recalibrated_state);
    [DllImport("timsdata.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern UInt64 tims_open_v2(string analysis_directory_name, UInt32 use_recalibrated_state, OpenOptions options);
    [DllImport("timsdata.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern void tims_close(UInt64 handle);
    /// <summary>
    /// len tells the native side how many characters string_buf can hold, so the StringBuilder
    /// needs a capacity of at least len.
    /// </summary>
    [DllImport("timsdata.dll")]
    internal static extern UInt32 tims_get_last_error_string(StringBuilder string_buf, UInt32 len);
    [DllImport("timsdata.dll")]
    internal static extern UInt32 tims_has_recalibrated_state(UInt64 handle);
    /// <summary>
    /// buf is filled by native code, and len gives its element count, so len must not exceed
    /// buf.Length.
    /// </summary>
    [DllImport("timsdata.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    internal static extern uint tims_read_scans_v2(UInt64 handle, Int64 frame_id, UInt32 scan_begin, UInt32 scan_end, UInt32[] buf, UInt32 len);
    /// <summary>
    /// The marshaler keeps receive alive only until this call returns; a callback made after that
    /// needs a reference held elsewhere.
    /// </summary>
    [DllImport("timsdata.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    internal static extern uint tims_read_pasef_msms_v2(UInt64 handle, Int64[] precursors, UInt32 len, SpectrumCallback receive, object cb);
    [DllImport("timsdata.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    internal static extern uint tims_read_pasef_msms_for_frame_v2(UInt64 handle, Int64 frame_id, SpectrumCallback receive, object cb);
    [DllImport("timsdata.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    internal static extern uint tims_read_pasef_profile_msms_v2(UInt64 handle, Int64[] precursors, UInt32 len, ProfileCallback receive, object cb);
    [DllImport("timsdata.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    internal static extern uint tims_read_pasef_profile_msms_for_frame_v2(UInt64 handle, Int64 frame_id, ProfileCallback receive, object cb);
    [DllImport("timsdata.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    internal static extern uint tims_extract_centroided_spectrum_for_frame_v2(UInt64 handle, Int64 frame_id, UInt32 scan_begin, UInt32 scan_end, SpectrumCallback receive, object cb);
    [DllImport("timsdata.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    internal static extern uint tims_extract_centroided_spectrum_for_frame_ext(UInt64 handle, Int64 frame_id, UInt32 scan_begin, UInt32 scan_end, double mz_grouping_tolerance_ppm, SpectrumCallback receive, object cb);
    [DllImport("timsdata.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    internal static extern uint tims_extract_profile_for_frame(UInt64 handle, Int64 frame_id, UInt32 scan_begin, UInt32 scan_end, ProfileCallback receive, object cb);
    /// <summary>
    /// receive gets each PasefPrecursor record by reference, and read_complete_cb has the
    /// PasefMsmsCallback signature.
    /// </summary>
    [DllImport("timsdata.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    internal static extern uint tims_extract_chromatograms(UInt64 handle, ChromatogramCallback receive, PasefMsmsCallback read_complete_cb, object cb);
    /// <summary>
    /// Each conversion maps len input values of one frame into out_values, so both arrays need at
    /// least len elements.
    /// </summary>
    [DllImport("timsdata.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    internal static extern uint tims_index_to_mz(UInt64 handle, Int64 frame_id, double[] indices, double[] out_values, UInt32 len);
    [DllImport("timsdata.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    internal static extern uint tims_mz_to_index(UInt64 handle, Int64 frame_id, double[] mzs, double[] out_values, UInt32 len);
    [DllImport("timsdata.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    internal static extern uint tims_scannum_to_oneoverk0(UInt64 handle, Int64 frame_id, double[] scannums, double[] out_values, UInt32 len);
    [DllImport("timsdata.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    internal static extern uint tims_oneoverk0_to_scannum(UInt64 handle, Int64 frame_id, double[] oneoverk0s, double[] out_values, UInt32 len);
    [DllImport("timsdata.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    internal static extern uint tims_scannum_to_voltage(UInt64 handle, Int64 frame_id, double[] scannums, double[] out_values, UInt32 len);
    [DllImport("timsdata.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    internal static extern uint tims_voltage_to_scannum(UInt64 handle, Int64 frame_id, double[] voltages, double[] out_values, UInt32 len);
    /// <summary>
    /// Takes no handle, so the thread count applies to the whole library rather than to one open
    /// data set.
    /// </summary>
    [DllImport("timsdata.dll")]
    internal static extern void tims_set_num_threads(UInt32 num_threads);
    /// <summary>
    /// Like its inverse below, this needs no handle and depends only on the value, charge and mz
    /// passed in.
    /// </summary>
    [DllImport("timsdata.dll")]
    internal static extern Double tims_oneoverk0_to_ccs_for_mz(Double oneoverk0, Int32 charge, Double mz);
    [DllImport("timsdata.dll")]
    internal static extern Double tims_ccs_to_oneoverk0_for_mz(Double ccs, Int32 charge, Double mz);

    public TimsNative()
    {
    }

    internal delegate uint PasefMsmsCallback(long frame_id, uint scan_num_begin, long[] precursors, ulong[] offsets, object data);

    /// <summary>
    /// mz and intensity arrive as parallel arrays, together with the frame id and the first scan
    /// number.
    /// </summary>
    internal delegate void SpectrumCallback(long frameId, uint scanNumBegin, double[] mz, float[] intensity, object args);

    internal delegate void ProfileCallback(long frame_id, uint scan_num_begin, int[] offsets, object data);

    internal delegate uint ChromatogramCallback(ref PasefPrecursor header, object cb);
}
