using System;
using Telrarel.ALROLIA.NetCdfReader;

/// <summary>
/// One netCDF dimension as nc_inq_dim reports it.
/// </summary>
internal sealed class Dimension
{
    private readonly int _id;
    private readonly string _name;
    private readonly int _length;

    internal Dimension(int id, string name, int length)
    {
        _id = id;
        _name = name;
        _length = length;
    }

    internal int GetId() => _id;
    internal string GetName() => _name;
    internal int GetLength() => _length;
}

/// <summary>
/// One global netCDF attribute as nc_inq_att reports it. Declared in the global namespace so that
/// NetCdfDataset binds to it before System.Attribute.
/// </summary>
internal sealed class Attribute
{
    private readonly int _id;
    private readonly string _name;
    private readonly NcType _type;
    private readonly int _length;

    internal Attribute(int id, string name, NcType type, int length)
    {
        _id = id;
        _name = name;
        _type = type;
        _length = length;
    }

    internal int GetId() => _id;
    internal string GetName() => _name;
    internal NcType GetDataType() => _type;
    internal int GetLength() => _length;
}

/// <summary>
/// One netCDF variable as nc_inq_var reports it.
/// </summary>
internal sealed class Variable
{
    private readonly int _id;
    private readonly string _name;
    private readonly NcType _type;
    private readonly int[] _dimensionIds;
    private readonly int _attributeCount;

    internal Variable(int id, string name, NcType type, int dimensionCount, int[] dimensionIds, int attributeCount)
    {
        _id = id;
        _name = name;
        _type = type;
        _dimensionIds = dimensionIds;
        _attributeCount = attributeCount;
    }

    internal int GetId() => _id;
    internal string GetName() => _name;
    internal NcType GetDataType() => _type;
    internal int[] GetDimensionIds() => _dimensionIds;
    internal int GetAttributeCount() => _attributeCount;
}

/// <summary>
/// Detail of a netCDF content error; carried as the original exception of a RawDataAccessException.
/// </summary>
internal sealed class NetCDFDataException : Exception
{
    internal NetCDFDataException(string message) : base(message) { }
}
