using System.Linq;
using Telrarel.ALROLIA.PWizXML.PWizCV;


#pragma warning disable CS1591
/// <summary>
/// BinaryDataArrayHandler
/// </summary>
internal sealed class ArrayDataValue : CvParamContainer
{
    private System.Array _data;
    private CVID _dataType;
    private bool _useSinglePrecision = false;

    public ArrayDataValue()
    {
    }

    /// <summary>
    /// Gets binary data array.
    /// </summary>
    internal System.Array Data()
    {
        return _data;
    }

    /// <summary>
    /// Sets binary data array.
    /// </summary>
    internal void Data(System.Array value)
    {
        _data = value;
    }

    /// <summary>
    /// Gets xml binary array data type.
    /// </summary>
    internal CVID DataType()
    {
        return _dataType;
    }

    /// <summary>
    /// Sets xml binary array data type.
    /// </summary>
    internal void DataType(CVID value)
    {
        _dataType = value;
    }

    internal bool UseSinglePrecision()
    {
        return _useSinglePrecision;
    }

    internal void UseSinglePrecision(bool value)
    {
        _useSinglePrecision = value;
    }

    /// <summary>
    /// ノードデータを返す
    /// </summary>
    /// <returns>double配列を返す</returns>
    internal double[] ToDoubleArray()
    {
        // The 64-bit float case returns the stored array itself, not a copy, so later changes by
        // the caller show in Data. The other supported types are widened element by element into a
        // new array; for example, int[] {3, 7} becomes {3.0, 7.0}.
        switch (DataType())
        {
            case CVID.MS_64_bit_float:
                {
                    double[] contentsDouble = (double[])Data();
                    return contentsDouble;
                }
            case CVID.MS_32_bit_float:
                if (UseSinglePrecision())
                {
                    return (double[])Data();
                }
                return ((float[])Data()).Select((float value) => (double)value).ToArray();
            case CVID.MS_64_bit_integer:
                return ((long[])Data()).Select((long value) => (double)value).ToArray();
            case CVID.MS_32_bit_integer:
                if (UseSinglePrecision())
                {
                    return (double[])Data();
                }
                return ((int[])Data()).Select((int value) => (double)value).ToArray();
            // Any CVID other than the four handled above yields null rather than an exception.
            default:
                return null;
        }


    }
}
#pragma warning restore CS1591
