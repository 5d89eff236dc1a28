/*
 * Solves A·x = b for a square system whose size is fixed at construction. The caller sets the
 * matrix and constants, calls Solve, then reads GetSolution. Solve checks that every dimension
 * equals the size and copies both inputs into an augmented matrix. It then runs forward
 * elimination with partial pivoting, which normalises each pivot row to a leading 1, and finishes
 * with back substitution.
 */
using System;
using System.Linq;

/// <summary>
/// Solves a system of linear equations by Gaussian elimination with partial pivoting.
/// </summary>
internal sealed class LinearSystemSolver
{
    #region private member
    private double[][] _matrix;
    private double[] _constants;
    private double[] _solution;
    private int _size;
    /// <summary>
    /// Working copy rebuilt by each Solve call, so the caller's matrix and constants are never
    /// changed.
    /// </summary>
    private double[][] _augmented;
    #endregion

    #region Constructors
    public LinearSystemSolver(int size)
    {
        _size = size;
    }
    #endregion

    #region Accessors
    public double[][] GetMatrix()
    {
        return _matrix;
    }

    public void SetMatrix(double[][] matrix)
    {
        _matrix = matrix;
    }

    public double[] GetConstants()
    {
        return _constants;
    }

    public void SetConstants(double[] constants)
    {
        _constants = constants;
    }

    public double[] GetSolution()
    {
        return _solution;
    }

    protected void SetSolution(double[] solution)
    {
        _solution = solution;
    }
    #endregion

    #region Methods
    public void Solve()
    {
        // Null inputs throw before any size check. Every size mismatch throws
        // ArgumentOutOfRangeException.
        if (GetMatrix() == null || GetConstants() == null)
        {
            throw new NullReferenceException(StringDecoder.Lookup(-1765058899));
        }
        if (GetMatrix().Length != _size)
        {
            throw new ArgumentOutOfRangeException(StringDecoder.Lookup(-1765058693));
        }
        if (GetMatrix().Any(row => row.Length != _size))
        {
            throw new ArgumentOutOfRangeException(StringDecoder.Lookup(-1765058693));
        }
        if (GetConstants().Length != _size)
        {
            throw new ArgumentOutOfRangeException(StringDecoder.Lookup(-1765058733));
        }

        // A new array is made on each call, so arrays returned earlier by GetSolution keep their
        // old values.
        SetSolution(new double[_size]);

        // Build the augmented matrix [A | b]
        _augmented = new double[_size][];
        for (int row = 0; row < _size; row++)
        {
            _augmented[row] = new double[_size + 1];
            for (int col = 0; col < _size; col++)
            {
                _augmented[row][col] = GetMatrix()[row][col];
            }
            _augmented[row][_size] = GetConstants()[row];
        }

        // Forward elimination
        for (int pivotCol = 0; pivotCol < _size; pivotCol++)
        {
            double maxValue = 0d;
            int pivotRow = pivotCol;
            // The strict comparison keeps the first row among equal magnitudes. If the whole
            // column below the diagonal is zero, pivotRow stays at pivotCol and the division uses
            // a zero pivot, which gives infinities or NaN rather than an exception.
            for (int row = pivotCol; row < _size; row++)
            {
                double value = Math.Abs(_augmented[row][pivotCol]);
                if (maxValue < value)
                {
                    maxValue = value;
                    pivotRow = row;
                }
            }

            // For [2,4|6] and [3,5|7], column 0 has magnitudes 2 and 3, so the rows swap and
            // [3,5|7] becomes the pivot row.
            if (pivotRow != pivotCol)
            {
                double[] swap = _augmented[pivotCol];
                _augmented[pivotCol] = _augmented[pivotRow];
                _augmented[pivotRow] = swap;
            }

            // The pivot cell is set to exactly 1 instead of being divided. [3,5|7] becomes [1, 5/3
            // | 7/3].
            double pivot = _augmented[pivotCol][pivotCol];
            _augmented[pivotCol][pivotCol] = 1d;
            for (int col = pivotCol + 1; col < _size + 1; col++)
            {
                _augmented[pivotCol][col] /= pivot;
            }

            // Each lower row subtracts factor times the pivot row: [2,4|6] − 2·[1,5/3|7/3] = [0,
            // 2/3 | 4/3], which normalises to [0,1|2] on the next pass.
            for (int row = pivotCol + 1; row < _size; row++)
            {
                double factor = _augmented[row][pivotCol];
                _augmented[row][pivotCol] = 0d;
                for (int col = pivotCol + 1; col < _size + 1; col++)
                {
                    _augmented[row][col] -= factor * _augmented[pivotCol][col];
                }
            }
        }

        // Back substitution
        for (int row = _size - 1; row >= 0; row--)
        {
            // Because the diagonal is 1, each unknown is its right-hand side minus the later
            // unknowns already solved. Here x1 = 2 and x0 = 7/3 − (5/3)·2 = −1.
            GetSolution()[row] = _augmented[row][_size];
            for (int col = _size - 1; col > row; col--)
            {
                GetSolution()[row] -= _augmented[row][col] * GetSolution()[col];
            }
        }
    }
    #endregion
}
