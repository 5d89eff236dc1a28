/*
 * Declares P/Invoke entry points into timsdata.dll that open and close a dataset, read line and
 * profile spectra for a frame, convert between index and m/z, read the last error text and set a
 * thread count. The ulong that TsfOpen returns is the handle the per-dataset calls take, and
 * TsfClose releases it. The read and conversion calls receive arrays allocated by the caller
 * together with an element count. IndexConversionDelegate matches the signatures of both
 * conversion functions, so either one can be passed where that delegate is expected.
 */
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// TimsData.dll네이티브 API를 P/Invoke로 감싼 래퍼 메서드 모음.
/// 스펙트럼 리딩, 변환, 스레드 설정을 처리.
/// </summary>
#region P/Invoke && WrapperMethod
internal sealed class TimsDataNative
{
    /// <summary>
    /// No CharSet is given here, so directoryPath is marshalled with the default ANSI conversion.
    /// Entries that omit CallingConvention, such as the error-string, recalibration and
    /// thread-count ones, use the platform default rather than Cdecl.
    /// </summary>
    [DllImport("timsdata.dll", EntryPoint = "tsf_open", CallingConvention = CallingConvention.Cdecl)]
    internal static extern ulong TsfOpen(string directoryPath, uint num);

    // 파일 핸들 닫기
    [DllImport("timsdata.dll", EntryPoint = "tsf_close", CallingConvention = CallingConvention.Cdecl)]
    internal static extern void TsfClose(ulong handle);

    // 마지막 에러 문자열 읽기
    [DllImport("timsdata.dll", EntryPoint = "tsf_get_last_error_string")]
    internal static extern uint TsfGetLastErrorString(StringBuilder buff, uint len);

    // 리캘리브레이션 상태 확인
    [DllImport("timsdata.dll", EntryPoint = "tsf_has_recalibrated_state")]
    internal static extern uint TsfHasRecalibratedState(ulong handle);

    // 스펙트럼 읽기 (강도만)
    [DllImport("timsdata.dll", EntryPoint = "tsf_read_line_spectrum_v2", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    internal static extern int TsfReadLineSpectrumV2(ulong hTsf, long frameId, double[] mzValues, float[] intensities, int len);

    // 스펙트럼 읽기 (강도 + 피크 폭)
    [DllImport("timsdata.dll", EntryPoint = "tsf_read_line_spectrum_with_width_v2", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    internal static extern int TsfReadLineSpectrumWithWidthV2(ulong hTsf, long frameId, double[] mzValues, float[] intensities, float[] peakFWHM, int len);

    // 프로파일 스펙트럼 읽기
    [DllImport("timsdata.dll", EntryPoint = "tsf_read_profile_spectrum_v2", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    internal static extern int TsfReadProfileSpectrumV2(ulong handle, long frameId, uint[] intensities, int len);

    // 인덱스 → m/z 변환
    [DllImport("timsdata.dll", EntryPoint = "tsf_index_to_mz", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    internal static extern uint TsfIndexToMz(ulong handle, long frameId, double[] dIndices, double[] mzs, uint numPeaks);

    // m/z → 인덱스 변환
    [DllImport("timsdata.dll", EntryPoint = "tsf_mz_to_index", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    internal static extern uint TsfMzToIndex(ulong handle, long frameId, double[] mzs, double[] dIndices, uint numPeaks);

    // 스레드 수 설정
    [DllImport("timsdata.dll", EntryPoint = "tsf_set_num_threads")]
    internal static extern void TsfSetNumThreads(uint count);

    /// <summary>
    /// The class has only static externs and a nested delegate type, so an instance carries no
    /// state.
    /// </summary>
    public TimsDataNative()
    {
    }

    // 변환 함수 시그니처 (index→mz, mz→index 공용)
    internal delegate uint IndexConversionDelegate(
        ulong handle, long frameId,
        double[] indicesOrMz, double[] mzOrIndices,
        uint numPeaks);
}
#endregion // P/Invoke && WrapperMethod
