/*
 * Detects peaks in a spectrum by smoothing the intensities and keeping each point that no
 * neighbour within half the window on either side exceeds. The short FindPeaks overload passes a
 * null record list, so it builds only the m/z and intensity lists. The long overload also refills
 * the caller's list with PeakRecord items whose width, area and resolution are zero.
 */
using System;
using System.Collections.Generic;
using Telrarel.ALROLIA.Common;

/// <summary>
/// 極大値によるピーク検出
/// </summary>
internal sealed class LocalMaximaFilter : FilterBase
{
    /// <summary>
    /// 平滑化幅（窓関数の広さ）です。
    /// </summary> 
    private int windowWidth;

    /// <summary>
    /// width is the full window, and only (width - 1) / 2 of it is used, so a width of 4 gives a
    /// half-width of 1 and a width of 5 gives 2.
    /// </summary>
    internal LocalMaximaFilter(int width)
    {
        windowWidth = width;
    }

    /// <summary>
    /// 指定したスペクトルの極大値を検出します。
    /// </summary>
    /// <param name="mz">スペクトルの横軸（m/z 配列）</param>
    /// <param name="intensity">スペクトルの縦軸（Intensity 配列）</param>
    /// <param name="peakMz">極大値の m/z 軸の配列を返します。</param>
    /// <param name="peakIntensity">極大値の Intensity 軸の配列を返します。</param>
    public void FindPeaks(IList<double> mz, IList<double> intensity, out IList<double> peakMz, out IList<double> peakIntensity)
    {
        IList<PeakRecord> peaks = default;
        FindPeaks(mz, intensity, out peakMz, out peakIntensity, ref peaks);
    }

    /// <summary>
    /// 指定したスペクトルの極大値を検出します。
    /// </summary>
    /// <param name="mz">スペクトルの横軸（m/z 配列）</param>
    /// <param name="intensity">スペクトルの縦軸（Intensity 配列）</param>
    /// <param name="peakMz">極大値の m/z 軸の配列を返します。</param>
    /// <param name="peakIntensity">極大値の Intensity 軸の配列を返します。</param>
    /// <param name="peaks">関連するピーク情報を返すコレクションです。</param>
    public void FindPeaks(IList<double> mz,
        IList<double> intensity,
        out IList<double> peakMz, out IList<double> peakIntensity,
        ref IList<PeakRecord> peaks)
    {
        peakMz = new List<double>();
        peakIntensity = new List<double>();

        // Null or empty input returns the empty lists already created rather than throwing.
        if (mz is null || mz.Count == 0) return;
        if (intensity is null || intensity.Count == 0) return;

        // The counts must match before smoothing, since mz and intensity are paired by index.
        if (mz.Count != intensity.Count)
            throw new RawDataAccessException(MessageStore.ALROLIA501013, null, null, new ArgumentException(StringResolver.GetString(-1992066879)));

        // For example, windowWidth 5 gives halfWidth 2, and Smooth receives 3.
        int halfWidth = (windowWidth - 1) / 2; // smoothing level

        SeriesSplitter.Smooth(mz, intensity, out var smoothedMz, out var smoothedIntensity, halfWidth + 1);

        int index, end;
        // The first and last halfWidth points lack a full set of neighbours and are never
        // reported. With width 1, halfWidth is 0, the inner loop never runs and every point counts
        // as a peak. smoothedMz is indexed alongside smoothedIntensity, so it must be at least as
        // long.
        for (index = halfWidth, end = smoothedIntensity.Count - halfWidth; index < end; index++)
        {
            // 現在の点がピークか否か。
            var isPeak = true;
            for (var offset = 1; offset <= halfWidth; offset++)
            {
                // 左右の両隣よりも大きい値をもっている時、
                // 極大値であると判断してリストに加える
                if (smoothedIntensity[index] < smoothedIntensity[index - offset] || smoothedIntensity[index] < smoothedIntensity[index + offset])
                {
                    isPeak = false;
                    break;
                }
            }

            if (isPeak)
            {
                (peakMz as List<double>)?.Add(smoothedMz[index]);
                (peakIntensity as List<double>)?.Add(smoothedIntensity[index]);
            }
        }

        // The caller's collection is cleared and rebuilt so that it matches peakMz index by index.
        if (peaks != null)
        {
            peaks.Clear();

            for (int i = 0; i < peakMz.Count; i++)
            {
                var item = new PeakRecord();
                item.SetMz(peakMz[i]);
                item.SetIntensity(peakIntensity[i]);
                item.SetWidth(0.0);
                item.SetArea(0.0);
                item.SetResolution(0.0);

                peaks.Add(item);
            }
        }
    }
}
