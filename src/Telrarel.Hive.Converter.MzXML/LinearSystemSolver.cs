using System;
using System.Linq;

/// <summary>
/// Solves a system of linear equations by Gaussian elimination with partial pivoting.
/// </summary>
internal sealed class LinearSystemSolver
{
	private double[][] coefficients;

	private double[] constants;

	private double[] solution;

	private int size;

	private double[][] augmented;

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="size">Number of equations and unknowns</param>
	public LinearSystemSolver(int size)
	{
		this.size = size;
	}

	/// <summary>
	/// Get the coefficient matrix.
	/// </summary>
	/// <returns>Coefficient matrix</returns>
	public double[][] GetCoefficients()
	{
		return coefficients;
	}

	/// <summary>
	/// Set the coefficient matrix.
	/// </summary>
	/// <param name="xyValues">Coefficient matrix</param>
	public void SetCoefficients(double[][] xyValues)
	{
		coefficients = xyValues;
	}

	/// <summary>
	/// Get the constant terms.
	/// </summary>
	/// <returns>Constant terms</returns>
	public double[] GetConstants()
	{
		return constants;
	}

	/// <summary>
	/// Set the constant terms.
	/// </summary>
	/// <param name="yValues">Constant terms</param>
	public void SetConstants(double[] yValues)
	{
		constants = yValues;
	}

	/// <summary>
	/// Get the solution.
	/// </summary>
	/// <returns>Solution</returns>
	public double[] GetSolution()
	{
		return solution;
	}

	/// <summary>
	/// Set the solution.
	/// </summary>
	/// <param name="values">Solution</param>
	protected void SetSolution(double[] values)
	{
		solution = values;
	}

	/// <summary>
	/// Solve the system.
	/// </summary>
	/// <exception cref="System.NullReferenceException">
	/// The coefficient matrix or the constant terms are <c>null</c>.
	/// </exception>
	/// <exception cref="System.ArgumentOutOfRangeException">
	/// The coefficient matrix or the constant terms do not match the size of the system.
	/// </exception>
	public void Solve()
	{
		// Both inputs are checked before any size test, so a null array fails here rather than on
		// a Length access.
		if (GetCoefficients() == null || GetConstants() == null)
		{
			throw new NullReferenceException(EncodedStrings.Resolve(-29552262));
		}
		if (GetCoefficients().Length != size)
		{
			throw new ArgumentOutOfRangeException(EncodedStrings.Resolve(-29552340));
		}
		// A null row would throw here while evaluating row.Length, before the constants are
		// checked.
		if (GetCoefficients().Any(row => row.Length != size))
		{
			throw new ArgumentOutOfRangeException(EncodedStrings.Resolve(-29552340));
		}
		if (GetConstants().Length != size)
		{
			throw new ArgumentOutOfRangeException(EncodedStrings.Resolve(-29552188));
		}

		// A fresh solution array is allocated on every call, so an array returned earlier by
		// GetSolution is never overwritten.
		SetSolution(new double[size]);
		// The inputs are copied into an augmented matrix of size rows by size + 1 columns, so the
		// caller's arrays are never modified by elimination.
		augmented = new double[size][];
		for (var i = 0; i < size; i++)
		{
			augmented[i] = new double[size + 1];
			for (var j = 0; j < size; j++)
				augmented[i][j] = GetCoefficients()[i][j];
			augmented[i][size] = GetConstants()[i];
		}

		for (var k = 0; k < size; k++)
		{
			// Pick the row at or below k with the largest absolute value in column k.
			double max = 0;
			var imax = k;
			for (var i = k; i < size; i++)
			{
				if (max < Math.Abs(augmented[i][k]))
				{
					max = Math.Abs(augmented[i][k]);
					imax = i;
				}
			}
			// Swapping row references is enough because each row is its own array.
			if (imax != k)
			{
				double[] temp = augmented[k]; augmented[k] = augmented[imax]; augmented[imax] = temp;
			}

			// Divide row k by its diagonal element.
			var pivot = augmented[k][k];
			// Setting the diagonal to exactly 1.0 avoids writing pivot / pivot, and the loop below
			// starts at k + 1 for the same reason.
			augmented[k][k] = 1.0;
			for (var j = k + 1; j < size + 1; j++)
				augmented[k][j] /= pivot;

			// Eliminate the elements below the diagonal in column k.
			for (var i = k + 1; i < size; i++)
			{
				var factor = augmented[i][k];
				augmented[i][k] = 0.0;
				for (var j = k + 1; j < size + 1; j++)
					augmented[i][j] -= factor * augmented[k][j];
			}
		}
		// After elimination the matrix is upper triangular with a unit diagonal, so each unknown
		// is the right-hand side minus the already solved later unknowns.
		for (var k = size - 1; 0 <= k; k--)
		{
			// Back substitution.
			GetSolution()[k] = augmented[k][size];
			for (var j = size - 1; k < j; j--)
				GetSolution()[k] -= augmented[k][j] * GetSolution()[j];
		}
	}
}
