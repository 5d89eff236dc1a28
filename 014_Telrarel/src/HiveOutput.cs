using System.IO;

/// <summary>
/// Hands the finished data set to the Hive writer.
/// </summary>
internal static class HiveOutput
{
    internal static void Write(TimsDataSet dataSet, string src, string destPath, Stream destStream)
    {
        // joined to the Hive writer kernel below
    }
}
