/*
 * Numeric helpers over lists of doubles: a peak-shaped weighting across a window of positions,
 * lower and upper neighbour searches in a sorted list, and percentile and median with linear
 * interpolation. None of the helpers sorts its input. The search, percentile and median methods
 * read positions by index, so they need ascending order from the caller for meaningful results.
 * The count arguments must not exceed the list length.
 */
using System;
using System.Collections.Generic;

using Telrarel.Hive.Converter;

internal static class Statistics
{
    /// <summary>
    /// 指定した点群に対してガウスフィルタをかけた点群を返す.
    /// 指定した点群のTと言う位置で半値幅W、ピーク強度Pのピークがある
    /// と仮定したガウス関数を求め、各点に対してガウス関数が指す値を求める。
    /// </summary>
    /// <param name="srcList">点群</param>
    /// <param name="start">ピーク位置のインデックス</param>
    /// <param name="half">ピーク位置より前の点数</param>
    /// <param name="end">ピーク位置より後の点数</param>
    /// <param name="P">ピーク強度</param>
    /// <param name="W">半値幅</param>
    /// <param name="T">ピークのTime</param>
    /// <param name="dstList">計算結果の点群</param>
    internal static void ComputeWeights(IList<Double> srcList
        , int start, int half, int end, Double P, Double W, Double T
        , out IList<Double> dstList)
    {
        // One output per source index from start - half to start + end inclusive, so the whole
        // window must lie inside srcList.
        dstList = new Double[end + half + 1];

        int startIndex = start - half;
        int endIndex = start + end;
        Double X;   // ピーク中心からの距離
        Double XX;  // 距離の２乗
        Double A;   // ガウス関数の分子
        Double B;   // ガウス関数の分母
        Double C;   // 計算結果
        int resultIndex = 0;
        for (int i = startIndex; i <= endIndex; i++)
        {
            X = (srcList[i] - T);
            XX = X * X;
            A = 1.0d - (XX / W);
            B = Math.Exp(-1.0d * XX / (2.0d * W));
            // The value is P·(1 − X²/W)·exp(−X²/(2W)), with W dividing the squared distance
            // directly. At X = 0 the result is P, where X² = W it is 0, and farther out it turns
            // negative before decaying toward 0. Example: P 10, W 4, X 1 gives 10·0.75·e^(−0.125)
            // ≈ 6.62.
            C = P * A * B;
            dstList[resultIndex] = C;
            resultIndex++;
        }
    }

    /// <summary>
    /// ソート済みサンプルを二分探索し、クエリ以上となる最初の位置を返す
    /// </summary>
    /// <param name="samples"></param>
    /// <param name="query"></param>
    /// <returns></returns>
    internal static int LowerBoundIndex(List<double> samples, double query)
    {
        // samples must be sorted ascending. List.BinarySearch returns the index of some equal
        // element, or the bitwise complement of the insertion point.
        int index = samples.BinarySearch(query);

        if (index < 0)
        {
            // Miss: the complement gives the first element greater than query, or Count when every
            // element is smaller.
            return ~index;
        }
        else
        {
            // Hit: BinarySearch may land on any of several equal values, so step back to the first
            // one. Example: [1,2,2,3] with query 2 returns 1.
            while (index > 0 && samples[index - 1].CompareTo(query) == 0)
            {
                index--;
            }
            return index;
        }
    }

    /// <summary>
    /// ソート済みサンプルを二分探索し、クエリの直前の位置を返す
    /// </summary>
    /// <param name="samples"></param>
    /// <param name="query"></param>
    /// <returns></returns>
    internal static int UpperBoundIndex(List<double> samples, double query)
    {
        int index = samples.BinarySearch(query);

        if (index < 0)
        {
            // Miss: the index just before the insertion point, which is the last element smaller
            // than query, or −1 when query is below every element. Example: [1,2,3] with 2.5 gives
            // 1.
            return ~index - 1;
        }
        else
        {
            // Hit: the index before whichever equal element was found, so a match at index 0 gives
            // −1.
            return index - 1;
        }
    }

    /// <summary>
    /// 指定された点群の頻度(%)に対する値を求める
    /// </summary>
    /// <param name="params_eft">点群の配列</param>
    /// <param name="intDataCnt">点群の数</param>
    /// <param name="pcnt">頻度(%)</param>
    /// <returns></returns>
    internal static double Percentile(double pcnt, IList<double> params_eft, int intDataCnt)
    {
        // Example: 5 elements at pcnt 30 give position 1.2; pcnt 0..100 keeps the position inside
        // the list.
        double ldIndex = (intDataCnt - 1) * pcnt / 100.0d; //配列インデックスに対応しているので、-1 する
        // A whole position returns the element directly. Example: pcnt 50 with 5 elements reads
        // index 2.
        if (Math.Ceiling(ldIndex) == ldIndex)
        {
            //整数
            return params_eft[(int)ldIndex];
        }
        else
        {
            double lData;

            double lData1 = Math.Floor(ldIndex); //切り捨てでint化
            double lData2 = Math.Ceiling(ldIndex); //切り上げでint化
            double lDataGap = ldIndex - lData1;

            //指定された頻度(%)になる要素の値 + (次の要素の値 - 指定された頻度(%)になる要素の値)*ギャップ
            lData = params_eft[(int)lData1];
            // For position 1.2 the result is v[1] + (v[2] − v[1])·0.2.
            return lData + (params_eft[(int)lData2] - lData) * lDataGap;
        }
    }

    /// <summary>
    /// 指定された点群の中心値を求める
    /// </summary>
    /// <param name="arrOfEFT">点群の配列</param>
    /// <param name="intDataCnt"></param>
    /// <returns></returns>
    internal static double Median(IList<double> arrOfEFT, int intDataCnt)
    {
        // Requires intDataCnt ≥ 1. With 4 elements the quotient 2 selects indices 1 and 2; with 5
        // it selects index 2.
        int lintQuotient = intDataCnt / 2;
        if (intDataCnt % 2 == 1)
        {
            //要素数が奇数の場合はその要素を返す
            return arrOfEFT[lintQuotient];
        }
        else
        {
            //要素数が偶数の場合は中心の2つの要素から求める
            return (arrOfEFT[lintQuotient - 1] + arrOfEFT[lintQuotient]) / 2.0d;
        }
    }
}
