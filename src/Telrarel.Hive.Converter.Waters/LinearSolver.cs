using System;
using System.Linq;

/// <summary>
/// 連立一次方程式をガウスの消去法で解くクラスです。
/// </summary>
internal sealed class LinearSolver
{
  /// <summary>
  /// 行列。
  /// </summary>
  private double[][] coefficients;
  /// <summary>
  /// 先行ベクトル。
  /// </summary>
  private double[] constants;
  /// <summary>
  /// 戻りベクトル。
  /// </summary>
  private double[] solution;
  /// <summary>
  /// 配列数
  /// </summary>
  private int size;
  /// <summary>
  /// 演算途中行列。
  /// </summary>
  private double[][] augmented;

  /// <summary>
  /// 新しいインスタンスを初期化する。
  /// </summary>
  public LinearSolver(int size)
  {
    this.size = size;
  }

  /// <summary>
  /// <see cref="coefficients"/> を取得する。
  /// </summary>
  /// <returns>係数行列</returns>
  public double[][] Coefficients()
  {
    return coefficients;
  }

  /// <summary>
  /// <see cref="coefficients"/> を設定する。
  /// </summary>
  /// <param name="value">係数行列</param>
  public void SetCoefficients(double[][] value)
  {
    coefficients = value;
  }

  /// <summary>
  /// <see cref="constants"/> を取得する。
  /// </summary>
  /// <returns>先行ベクトル</returns>
  public double[] Constants()
  {
    return constants;
  }

  /// <summary>
  /// <see cref="constants"/> を設定する。
  /// </summary>
  /// <param name="value">先行ベクトル</param>
  public void SetConstants(double[] value)
  {
    constants = value;
  }

  /// <summary>
  /// <see cref="solution"/> を取得する。
  /// </summary>
  /// <returns>演算結果 (戻りベクトル)</returns>
  public double[] Solution()
  {
    return solution;
  }

  /// <summary>
  /// <see cref="solution"/> を設定する。
  /// </summary>
  /// <param name="value">演算結果 (戻りベクトル)</param>
  protected void SetSolution(double[] value)
  {
    solution = value;
  }

  /// <summary>
  /// 行列の演算を行ないます。
  /// <see cref="Coefficients"/> と <see cref="Constants"/> を利用して演算を行ない、結果を
  /// <see cref="Solution"/> に設定します。
  /// </summary>
  public void Solve()
  {
    // All dimensions are checked before anything is allocated, so a failed call leaves the
    // previous Solution untouched.
    if (Coefficients() == null || Constants() == null)
    {
      throw new NullReferenceException("多項式展開行列を初期化してください。");
    }
    if (Coefficients().Length != size)
    {
      throw new ArgumentOutOfRangeException("多項式展開行列の行数が正しくありません。");
    }
    // Every row must be exactly size wide; a jagged matrix is rejected here.
    if (Coefficients().Any(line =>
    {
      return line.Length != size;
    })) 
    {
      throw new ArgumentOutOfRangeException("多項式展開行列の行数が正しくありません。");
    }
    if (Constants().Length != size)
    {
      throw new ArgumentOutOfRangeException("多項式展開行列の先行ベクトルの次数が正しくありません。");
    }
    SetSolution(new double[size]);
    // Work is done on a copy with the constants as column size, so Coefficients and Constants are
    // left unchanged.
    augmented = new double[size][];

    int col, row, i, r, k, c;
    for (row = 0; row < size; row++)
    {
      augmented[row] = new double[size + 1];
      for (c = 0; c < size; c++)
      {
        augmented[row][c] = Coefficients()[row][c];
      }
      augmented[row][size] = Constants()[row];
    }
    int j, m;
    for (col = 0; col < size; col++)
    {
      int pivotRow, n;
      double maxValue = 0;
      pivotRow = col;
      // Partial pivoting picks the row with the largest absolute value in this column to limit
      // rounding error; a column of zeros leaves pivotRow at col and maxValue at 0.
      for (r = col; r < size; r++)
      {
        if (maxValue < Math.Abs(augmented[r][col]))
        {
          maxValue = Math.Abs(augmented[r][col]);
          pivotRow = r;
        }
      }
      if (pivotRow != col)
      {
        double[] swap = augmented[col];
        augmented[col] = augmented[pivotRow];
        augmented[pivotRow] = swap;
      }
      // A zero pivot (singular matrix) is not caught: dividing by it fills the row with infinity
      // or NaN instead of throwing.
      double pivot = augmented[col][col];
      // The diagonal is set to 1 directly rather than divided, since pivot/pivot is 1.
      augmented[col][col] = 1;
      for (n = col + 1; n < size + 1; n++)
      {
        augmented[col][n] /= pivot;
      }
      for (k = col + 1; k < size; k++)
      {
        double factor = augmented[k][col];
        augmented[k][col] = 0;
        for (j = col + 1; j < size + 1; j++)
        {
          augmented[k][j] = augmented[k][j] - factor * augmented[col][j];
        }
      }
    }
    // Back substitution from the last row upward relies on the upper triangle having a unit
    // diagonal. Example for size 2 after elimination, rows [1, 0.5 | 2] and [0, 1 | 2]: x1 = 2,
    // then x0 = 2 - 0.5 * 2 = 1.
    for (i = size - 1; 0 <= i; i--)
    {
      Solution()[i] = augmented[i][size];
      for (m = size - 1; i < m; m--)
      {
        Solution()[i] = Solution()[i] - augmented[i][m] * Solution()[m];
      }
    }
  }
}
