/*
 * Solves a square linear system A·x = b by Gaussian elimination with partial pivoting, followed by
 * back substitution. The caller sets Coefficients (n rows of n values) and Constants (n values)
 * for the n given to the constructor, calls Solve, then reads Solution. Solve works on a private
 * augmented copy, so the caller's arrays are left unchanged.
 */
using System;
using System.Linq;

internal sealed class LinearSystemSolver
{
    public LinearSystemSolver(int n)
    {
        this.size = n;
    }
    private int size;

    public double[][] Coefficients()
    {
        return this.coefficients;
    }
    public void SetCoefficients(double[][] xeArr)
    {
        this.coefficients = xeArr;
    }
    private double[][] coefficients;

    public double[] Constants()
    {
        return this.constants;
    }
    public void SetConstants(double[] yeArr)
    {
        this.constants = yeArr;
    }
    private double[] constants;

    public double[] Solution()
    {
        return this.solution;
    }
    protected void SetSolution(double[] cArr)
    {
        this.solution = cArr;
    }
    private double[] solution;

    public void Solve()
    {
        // Inputs are checked before any work. Missing arrays throw NullReferenceException; a wrong
        // row count, a row of the wrong length or a constants array of the wrong length throws
        // ArgumentOutOfRangeException.
        if (this.Coefficients() == null || this.Constants() == null) { throw new NullReferenceException(ResourceStrings.GetString(-465564302)); }
        if (this.Coefficients().Length != this.size) { throw new ArgumentOutOfRangeException(ResourceStrings.GetString(-465564384)); }
        if (this.Coefficients().Any(col => col.Length != this.size)) { throw new ArgumentOutOfRangeException(ResourceStrings.GetString(-465564384)); }
        if (this.Constants().Length != this.size) { throw new ArgumentOutOfRangeException(ResourceStrings.GetString(-465564408)); }

        // A new solution array is made on each call, so an array returned by an earlier Solution()
        // is not touched. With n = 0 every loop is skipped and the solution is empty.
        this.SetSolution(new double[this.size]);
        this.augmented = new double[this.size][];
        for (int i = 0; i < this.size; i++)
        {
            this.augmented[i] = new double[this.size + 1];
            for (var j = 0; j < this.size; j++) { this.augmented[i][j] = this.Coefficients()[i][j]; }
            this.augmented[i][this.size] = this.Constants()[i];
        }
        // Worked example for A = [[2,1],[1,3]] and b = [3,5]. Column 0 keeps row 0 as pivot (2 >
        // 1) and scales it to [1, 0.5, 1.5]. Row 1 becomes [0, 2.5, 3.5]. Column 1 scales that row
        // to [0, 1, 1.4].
        for (int k = 0; k < this.size; k++)
        {
            var my = 0.0;
            var mr = k;
            // Finds the row at or below k with the largest absolute value in column k; swapping
            // row references moves it up without copying values.
            for (int i = k; i < this.size; i++)
            {
                if (my < Math.Abs(this.augmented[i][k])) { my = Math.Abs(this.augmented[i][k]); mr = i; }
            }
            if (mr != k) { var temp = this.augmented[k]; this.augmented[k] = this.augmented[mr]; this.augmented[mr] = temp; }

            var br = this.augmented[k][k];
            this.augmented[k][k] = 1;
            for (int j = k + 1; j < this.size + 1; j++) { this.augmented[k][j] /= br; }


            for (int i = k + 1; i < this.size; i++)
            {
                var ar0 = this.augmented[i][k];
                this.augmented[i][k] = 0;
                for (var j = k + 1; j < (this.size + 1); j++) { this.augmented[i][j] -= ar0 * this.augmented[k][j]; }
            }
        }
        // Every row now has 1 on the diagonal and zeros below it. So x[l] is the row's constant
        // minus the coefficients times the already-known x[j] for j > l, working from the last row
        // up. In the example, x1 = 1.4 and x0 = 1.5 − 0.5·1.4 = 0.8.
        for (int l = this.size - 1; 0 <= l; l--)
        {
            this.Solution()[l] = this.augmented[l][this.size];
            for (int j = this.size - 1; l < j; j--) { this.Solution()[l] -= this.augmented[l][j] * this.Solution()[j]; }
        }
    }

    private double[][] augmented;
}
