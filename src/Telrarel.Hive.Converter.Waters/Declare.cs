/*
 * Fits a weighted quadratic y = a·x² + b·x + c by least squares, and declares small value holders
 * used around that fit. FitPolynomial folds each WeightedPoint into weighted power sums and builds
 * the 3×3 normal equations. It then hands them to LinearSolver, which is given coefficients and
 * constants before Solve and Solution are called. Sample pairs a timestamp with header metadata,
 * Segment describes a range by start and length, and BoundedUInt12 wraps a uint limited to 0–4095
 * with conversions through IConvertible.
 */
using System.Collections.Generic;

/// <summary>求めた係数を計算を行う</summary>
internal sealed class CurveFitter
{
    /// <summary>指定した重み付き点のリストから最小二乗法で求めたフィッティング係数を計算する</summary>
    /// <param name="determinedValues">重み付き点のリスト</param>
    /// <returns>2次多項式フィッテット係数の配列</returns>
    public static double[] FitPolynomial(IEnumerable<WeightedPoint> determinedValues)
    {
        // null入力の場合は空配列ではなくnullを返す。呼び出し側はnullを扱う必要がある。
        if (determinedValues == null)
        {
            return null;
        }

        // All sums fill in one pass, and sumX0 is the total weight, so a point with weight 0 adds
        // nothing to any row.
        var sumX4 = 0.0;
        var sumX3 = 0.0;
        var sumX2 = 0.0;
        var sumX1 = 0.0;
        var sumX0 = 0.0;
        var sumX2Y = 0.0;
        var sumXY = 0.0;
        var sumY = 0.0;
        LinearSolver matrix = null;

        // The sequence is enumerated once; an empty sequence leaves every sum at zero, giving an
        // all-zero coefficient matrix.
        foreach (var determinedValue in determinedValues)
        {
            // x1 = w·x, x2 = w·x². 以下の和はすべて重み付き。
            var x1 = determinedValue.GetX() * determinedValue.GetWeight();
            var x2 = x1 * determinedValue.GetX();
            sumX0 += determinedValue.GetWeight();
            sumX1 += x1;
            sumX2 += x2;
            sumX3 += x2 * determinedValue.GetX();
            sumX4 += x2 * determinedValue.GetX() * determinedValue.GetX();
            // 名前とは逆に、sumXYにはΣw·x²·yが、sumX2YにはΣw·x·yが入る。行列の行の順番とはこれで合っている。
            sumXY += x2 * determinedValue.GetY();
            sumX2Y += x1 * determinedValue.GetY();
            sumY += determinedValue.GetWeight() * determinedValue.GetY();
        }

        // 行は x², x, 1 の順なので、Solution()は [a, b, c] を返す。例: 点(0,1),(1,2),(2,5)で重み1なら [1, 0, 1]。
        matrix = new LinearSolver(3);
        // The matrix is symmetric because entry (i, j) is the weighted sum of x to the power
        // 4−i−j, so row 0 holds the x⁴, x³ and x² sums.
        matrix.SetCoefficients(new double[][]{
                new double[]{sumX4,sumX3,sumX2},
                new double[]{sumX3,sumX2,sumX1},
                new double[]{sumX2,sumX1,sumX0}
            }
        );
        matrix.SetConstants(new double[] { sumXY, sumX2Y, sumY });

        // 点が3つ未満、または異なるxが3つ未満だと行列は特異になる。その場合の結果はLinearSolverの扱いに依存する。
        matrix.Solve();
        return matrix.Solution();
    }
}

internal sealed partial class Sample
{
    private long _timestamp;
    /// <summary>
    /// Starts as a fresh HeaderMetadata, so GetDetails returns a usable object until SetDetails
    /// replaces it.
    /// </summary>
    private HeaderMetadata _details = new HeaderMetadata();

    public Sample() { }

    internal long GetTimestamp() => _timestamp;

    internal void SetTimestamp(long value) => _timestamp = value;

    internal HeaderMetadata GetDetails() => _details;

    internal void SetDetails(HeaderMetadata value) => _details = value;
}

internal sealed class Segment
{
    private long _startOffset;
    private int _length;

    internal Segment() { }

    public long GetStartOffset() => _startOffset;

    public void SetStartOffset(long value) => _startOffset = value;

    public int GetLength() => _length;

    public void SetLength(int value) => _length = value;

    /// <summary>
    /// 終了位置は排他的。開始100、長さ24なら124。
    /// </summary>
    public long GetEndOffset() => GetStartOffset() + GetLength();
}

/// <summary>
/// As a struct, a WeightedPoint is copied on assignment, so setters called on a copy leave the
/// original unchanged.
/// </summary>
internal struct WeightedPoint
{
    private double _x;
    private double _y;
    private double _weight;

    /// <summary>
    /// 重みは1で初期化される。default(WeightedPoint)の重みは0で、フィットに寄与しない。
    /// </summary>
    internal WeightedPoint(double x, double y) : this()
    {
        SetX(x);
        SetY(y);
        SetWeight(1d);
    }

    /// <summary>
    /// Float arguments widen to double exactly, so 0.1f is stored as about 0.10000000149, not as
    /// 0.1.
    /// </summary>
    internal WeightedPoint(float x, float y) : this()
    {
        SetX(x);
        SetY(y);
        SetWeight(1d);
    }

    public double GetX() => _x;

    public void SetX(double value) => _x = value;

    public double GetY() => _y;

    public void SetY(double value) => _y = value;

    public double GetWeight() => _weight;

    public void SetWeight(double value) => _weight = value;
}

/// <summary>
/// Holds a 12-bit unsigned value; default(BoundedUInt12) holds 0, which is in range.
/// </summary>
internal struct BoundedUInt12 : System.IConvertible
{
    private uint _high;

    public BoundedUInt12(uint high)
    {
        // uintは負にならないので、実質的な制限は上限4095だけ。
        if (high < 0 || 4095 < high)
        {
            throw new System.ArgumentOutOfRangeException();
        }

        _high = high;
    }

    public static uint GetMaxValue() => 4095;

    public static uint GetMinValue() => 0;

    public uint GetValue() => _high;

    /// <summary>
    /// The check runs before assignment, so a rejected value leaves the previous one in place.
    /// </summary>
    public void SetValue(uint value)
    {
        if (value < 0 || 4095 < value)
        {
            throw new System.ArgumentOutOfRangeException();
        }

        _high = value;
    }

    public static bool IsValidValue(uint value)
    {
        if (value < 0 || 4095 < value)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// decimal版は小数や負の値も判定できる。範囲内の小数もtrueになる。
    /// </summary>
    public static bool IsValidValue(decimal value)
    {
        if (value < 0 || (new decimal(4095)) < value)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Converting to uint always succeeds, while converting from uint goes through the constructor
    /// and throws for anything above 4095.
    /// </summary>
    public static explicit operator uint(BoundedUInt12 me) => me.GetValue();

    public static explicit operator BoundedUInt12(uint value) => new BoundedUInt12(value);

    ushort System.IConvertible.ToUInt16(System.IFormatProvider p)
    => (ushort)GetValue();

    uint System.IConvertible.ToUInt32(System.IFormatProvider p)
    => GetValue();

    ulong System.IConvertible.ToUInt64(System.IFormatProvider p)
    => GetValue();

    short System.IConvertible.ToInt16(System.IFormatProvider p)
    => (short)GetValue();

    int System.IConvertible.ToInt32(System.IFormatProvider p)
    => (int)GetValue();

    long System.IConvertible.ToInt64(System.IFormatProvider p)
    => GetValue();

    /// <summary>
    /// Byte and sbyte use checked casts, so values above 255 or 127 throw OverflowException; the
    /// other integer targets can hold all of 0–4095.
    /// </summary>
    byte System.IConvertible.ToByte(System.IFormatProvider p)
    => checked((byte)GetValue());

    sbyte System.IConvertible.ToSByte(System.IFormatProvider p)
    => checked((sbyte)GetValue());

    char System.IConvertible.ToChar(System.IFormatProvider p)
    => (char)GetValue();

    float System.IConvertible.ToSingle(System.IFormatProvider p)
    => (float)GetValue();

    double System.IConvertible.ToDouble(System.IFormatProvider p)
    => (double)GetValue();

    decimal System.IConvertible.ToDecimal(System.IFormatProvider p)
    => (decimal)GetValue();

    /// <summary>
    /// Boolean and DateTime conversions are refused outright whatever the value.
    /// </summary>
    bool System.IConvertible.ToBoolean(System.IFormatProvider p)
    {
        throw new System.InvalidCastException();
    }

    System.DateTime System.IConvertible.ToDateTime(System.IFormatProvider p)
    {
        throw new System.InvalidCastException();
    }

    string System.IConvertible.ToString(System.IFormatProvider p)
    => string.Format(p, "{0}", GetValue());

    object System.IConvertible.ToType(System.Type type, System.IFormatProvider p)
    {
        // Requesting BoundedUInt12 itself returns a boxed copy of this struct.
        if (type == typeof(BoundedUInt12))
        {
            return this;
        }
        else
        {
            // 中身の値をuintとして変換するので、変換先の型がその値を表せなければChangeTypeが例外を投げる。
            return System.Convert.ChangeType(GetValue(), type);
        }
    }

    /// <summary>
    /// Reports Object rather than UInt32, so code that switches on the TypeCode treats this as a
    /// non-primitive.
    /// </summary>
    System.TypeCode System.IConvertible.GetTypeCode()
    {
        return System.TypeCode.Object;
    }
}
