/*
 * Fits a weighted quadratic by least squares: it sums the points into the 3x3 normal equations and
 * hands them to LinearSystemSolver. Null input returns null before any work is done.
 */
using System.Collections.Generic;
using Telrarel.ALROLIA.Common;

#pragma warning disable CS1591
/// <summary>
/// 重み付き二次多項式近似の係数を求めるクラス
/// </summary>
internal sealed class RegressionSolver
{
    /// <summary>
    /// 重み付き二次多項式近似の係数取得
    /// </summary>
    /// <param name="msData">点データ</param>
    /// <returns>係数配列</returns>
    public static double[] SolveWeightedRegression(System.Collections.Generic.IEnumerable<Point> msData)
    {
        if (msData == null)
        {
            return null;
        }

        double sumWx4 = 0.0; double sumWx3 = 0.0; double sumWx2 = 0.0; double sumWx1 = 0.0; double sumW = 0.0;
        double sumWx2y = 0.0; double sumWxy = 0.0; double sumWy = 0.0;

        // For each point, ka() serves as the weight w, jw() as x and jy() as y. For example,
        // weight 1 at (0,1), (1,2) and (2,5) gives Σw=3, Σwx=3, Σwx²=5, Σwx³=9 and Σwx⁴=17, with
        // right side 22, 12 and 8, which x²+1 satisfies.
        foreach (var data in msData)
        {
            double weightedX = data.ka() * data.jw();
            double weightedXx = weightedX * data.jw();
            sumW += data.ka();
            sumWx1 += weightedX;
            sumWx2 += weightedXx;
            sumWx3 += weightedXx * data.jw();
            sumWx4 += weightedXx * data.jw() * data.jw();
            sumWx2y += weightedXx * data.jy();
            sumWxy += weightedX * data.jy();
            sumWy += data.ka() * data.jy();
        }

        LinearSystemSolver calcule = new LinearSystemSolver(3);
        // The columns pair with the x², x and constant coefficients. An empty sequence leaves an
        // all-zero matrix, and fewer than three distinct x values with weight give no unique
        // solution.
        calcule.SetCoefficients(new double[][] { new double[] { sumWx4, sumWx3, sumWx2 }, new double[] { sumWx3, sumWx2, sumWx1 }, new double[] { sumWx2, sumWx1, sumW } });

        calcule.SetConstants(new double[] { sumWx2y, sumWxy, sumWy });

        calcule.Solve();

        return calcule.GetSolution();
    }
}
#pragma warning restore CS1591
