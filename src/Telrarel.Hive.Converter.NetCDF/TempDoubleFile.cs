/*
 * Spills numbers to a file as 8-byte doubles so they need not stay in memory, then reads them back
 * either as a slice by position or as a stream from the start. The writer and both readers share
 * one FileStream and its position. Dispose closes the stream and deletes the file unless the
 * caller supplied it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

/// <summary>
/// Store numbers that are temporary and need to be memory efficient
/// </summary>
internal sealed class TempDoubleFile : IDisposable
{
    #region dependent methods and variables
    internal TempDoubleFile(string tempFilePath, bool userSuppliedTempFile = false)
    {
        UpdateTempFilePath(tempFilePath);
        _userSuppliedTempFile = userSuppliedTempFile;
        // FileMode.Create truncates any existing file, including the empty one made by
        // Path.GetTempFileName.
        _tempFileStream = new FileStream(GetFilePath(), FileMode.Create, FileAccess.ReadWrite);
        _binaryWriter = new BinaryWriter(_tempFileStream);
    }
    /// <summary>
    /// No path is supplied here, so the generated file is deleted on Dispose.
    /// </summary>
    internal TempDoubleFile() : this(Path.GetTempFileName()) { }
    private bool _userSuppliedTempFile;
    private FileStream _tempFileStream;
    private BinaryWriter _binaryWriter;

    private String _tempFilePath;
    internal string GetFilePath()
    {
        return _tempFilePath;
    }
    private void UpdateTempFilePath(string value)
    {
        _tempFilePath = value;
    }

    private int _count;
    internal int GetItemCount()
    {
        return _count;
    }
    private void UpdateCount(int value)
    {
        _count = value;
    }

    #endregion dependent methods and variables

    /// <summary>
    /// Writes a collection of numbers to a binary file. This memory structure is presumed to NOT BE CONTIGOUS
    /// </summary>
    internal void WriteDoubles<T>(IEnumerable<T> srcNumbers) where T : IConvertible
    {
        foreach (T x in srcNumbers)
        {
            // Each value takes 8 bytes, so item i sits at byte offset 8*i.
            double readValue = Convert.ToDouble(x);
            _binaryWriter.Write(readValue);
            UpdateCount(GetItemCount() + 1);
        }
    }

    internal double[] ReadDoubles(int start, int index)
    {
        BinaryReader binaryReader = new BinaryReader(_tempFileStream);
        // start is cast to long before multiplying so large offsets cannot overflow int; start 3
        // gives offset 24.
        long intialOffset = sizeof(double) * (long)start;
        _tempFileStream.Seek(intialOffset, SeekOrigin.Begin);
        // index is the number of values to read, not an end position; reading past the data throws
        // EndOfStreamException.
        double[] returnValue = Enumerable.Range(0, index).Select(i => binaryReader.ReadDouble()).ToArray();
        return returnValue;
    }

    internal void Rewind()
    {
        // Flushing first makes written values readable before the stream moves to the start.
        _binaryWriter.Flush();
        _tempFileStream.Seek(0, SeekOrigin.Begin);
    }

    public IEnumerator<double> ReadValues()
    {
        Rewind();
        BinaryReader binaryReader = new BinaryReader(
            _tempFileStream);

        while (true)
        {
            double value;
            try
            {
                // The end of the data is detected only by EndOfStreamException, which stops the
                // enumeration.
                value = binaryReader.ReadDouble();
            }
            catch (EndOfStreamException)
            {
                break;
            }
            yield return value;
        }
    }

    /// <summary>
    /// make sure delete the temporay files
    /// </summary>
    public void Dispose()
    {
        _tempFileStream?.Dispose();
        if (!_userSuppliedTempFile)
        {
            File.Delete(GetFilePath());
        }
    }
}
