/*
 * Solves a square system of linear equations by Gaussian elimination with partial pivoting, then
 * back substitution. Callers set the coefficients and constants, call Solve and read GetSolution;
 * the inputs are copied into an augmented matrix and left unchanged.
 */
using System;
using System.Linq;

internal sealed class LinearSystemSolver
{
    private double[][] coefficients;
    private double[] constants;
    private double[] solution;
    private int size;
    private double[][] augmented;

    public LinearSystemSolver(int dimension)
    {
        size = dimension;
    }

    public double[][] GetCoefficients()
    {
        return coefficients;
    }

    public void SetCoefficients(double[][] value)
    {
        coefficients = value;
    }

    public double[] GetConstants()
    {
        return constants;
    }

    public void SetConstants(double[] value)
    {
        constants = value;
    }

    public double[] GetSolution()
    {
        return solution;
    }

    protected void SetSolution(double[] value)
    {
        solution = value;
    }

    /// <summary>
    /// A missing array throws NullReferenceException, and any row or the constants differing in
    /// length from size throw ArgumentOutOfRangeException; with size 0 every check passes and the
    /// solution is empty.
    /// </summary>
    public void Solve()
    {
        if (GetCoefficients() == null || GetConstants() == null)
        {
            throw new NullReferenceException(StringTable.Lookup(-591045827));
        }
        if (GetCoefficients().Length != size)
        {
            throw new ArgumentOutOfRangeException(StringTable.Lookup(-591045873));
        }
        if (GetCoefficients().Any((double[] coefficientRow) => coefficientRow.Length != size))
        {
            throw new ArgumentOutOfRangeException(StringTable.Lookup(-591045873));
        }
        if (GetConstants().Length != size)
        {
            throw new ArgumentOutOfRangeException(StringTable.Lookup(-591045641));
        }
        SetSolution(new double[size]);
        augmented = new double[size][];
        for (int row = 0; row < size; row++)
        {
            // Each augmented row holds its coefficients followed by its constant in column size.
            augmented[row] = new double[size + 1];
            for (int column = 0; column < size; column++)
            {
                augmented[row][column] = GetCoefficients()[row][column];
            }
            augmented[row][size] = GetConstants()[row];
        }
        for (int row = 0; row < size; row++)
        {
            // Takes the row at or below the current one with the largest absolute value in this
            // column; when the whole column is zero the pivot stays 0 and the division yields
            // infinities or NaN rather than an exception.
            int pivotRow = row;
            double pivotMagnitude = 0.0;
            int candidate;
            for (candidate = row; candidate < size; candidate++)
            {
                if (pivotMagnitude < Math.Abs(augmented[candidate][row]))
                {
                    pivotMagnitude = Math.Abs(augmented[candidate][row]);
                    pivotRow = candidate;
                }
            }
            if (pivotRow != row)
            {
                double[] swap = augmented[row];
                augmented[row] = augmented[pivotRow];
                augmented[pivotRow] = swap;
            }
            double pivot = augmented[row][row];
            // The row is divided by its pivot so the diagonal becomes 1, which lets back
            // substitution skip any division.
            augmented[row][row] = 1.0;
            int column;
            for (column = row + 1; column < size + 1; column++)
            {
                augmented[row][column] /= pivot;
            }
            // Each lower row subtracts factor times the pivot row, zeroing this column below the
            // diagonal.
            for (int lower = row + 1; lower < size; lower++)
            {
                double factor = augmented[lower][row];
                augmented[lower][row] = 0.0;
                for (column = row + 1; column < size + 1; column++)
                {
                    augmented[lower][column] -= factor * augmented[row][column];
                }
            }
        }
        // For [[2,1],[4,3]] with constants [3,7], elimination leaves [1,0.75|1.75] and [0,1|1], so
        // back substitution gives x1 = 1 and x0 = 1.75 - 0.75 = 1.
        for (int row = size - 1; 0 <= row; row--)
        {
            GetSolution()[row] = augmented[row][size];
            for (int column = size - 1; row < column; column--)
            {
                GetSolution()[row] -= augmented[row][column] * GetSolution()[column];
            }
        }
    }
}
