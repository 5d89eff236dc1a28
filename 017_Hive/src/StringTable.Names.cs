using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The names under which the public-API files call the string table's decoder, and the two
/// types its static state uses. No resource is shipped, so every lookup fails at run time.
/// </summary>
internal static partial class StringTable
{
    internal static string aqb(int id) => Lookup(id);

    internal static string GetString(int id) => Lookup(id);

    [Flags]
    internal enum StringFlags
    {
        None = 0,
    }
}

/// <summary>
/// The buffer of values that the string table folds into its key. It is reached only after the
/// (absent) string resource has been opened; it yields its count of values from its seed.
/// </summary>
internal sealed class PointBuffer : IRecordCollection<int>
{
    private readonly int count;

    public PointBuffer(int count)
    {
        this.count = count;
    }

    public int Seed { get; set; }

    public IValueSource<int> GetEnumerator() => new Source(this);

    IRecordReader IRecordSource.GetReader() => GetEnumerator();

    private sealed class Source : IValueSource<int>
    {
        private readonly PointBuffer owner;
        private int position = -1;

        public Source(PointBuffer owner)
        {
            this.owner = owner;
        }

        public bool HasNextRecord() => ++position < owner.count;

        public int ReadValue() => owner.Seed + position;

        object IRecordReader.ReadValue() => ReadValue();

        public void Reset() => position = -1;

        public void Refresh() => Reset();

        public void Dispose()
        {
        }
    }
}
