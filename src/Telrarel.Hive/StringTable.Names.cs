using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The names under which the public-API files call the string table's decoder, and the two
/// types its static state uses. No resource is shipped, so every lookup fails at run time.
/// </summary>
internal static partial class StringTable
{
    internal static string GetString(int id) => Lookup(id);

    [Flags]
    internal enum StringFlags
    {
        None = 0,
    }
}

/// <summary>
/// The buffer of values that the string table folds into its key. It is reached only after the
/// (absent) string resource has been opened; it is here for the build only and yields nothing.
/// </summary>
internal sealed class PointBuffer : IRecordCollection<int>
{
    public PointBuffer(int count)
    {
    }

    public int Seed { get; set; }

    public IValueSource<int> GetEnumerator() => throw new NotSupportedException();

    IRecordReader IRecordSource.GetReader() => GetEnumerator();
}
