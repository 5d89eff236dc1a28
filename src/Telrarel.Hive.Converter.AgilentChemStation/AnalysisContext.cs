/*
 * Holds the state of one analysis source. That state is an absolute source path, a data key, an ee
 * model, sample, channel and frame counts, a float sample buffer, an int-to-int index map, and
 * loaded and dirty flags, all behind unchecked get and set pairs. Each constructor creates a dr
 * stream first and then an ht reader over that same stream. Dispose acts only on the stream.
 */
using System;
using System.Collections.Generic;
using System.IO;

internal sealed class AnalysisContext : IDisposable
{
    private string sourcePath;

    private string dataKey;

    private ee model;

    private int sampleCount;

    private int channelCount;

    private int frameCount;

    private bool loaded;

    private ht reader;

    private dr stream;

    private float[] samples;

    private bool dirty;

    /// <summary>
    /// Starts as an empty dictionary, so GetIndexMap returns a usable map before any SetIndexMap
    /// call; SetIndexMap replaces it outright, null included.
    /// </summary>
    private Dictionary<int, int> indexMap = new Dictionary<int, int>();

    public AnalysisContext(string sourcePath, string dataKey)
    {
        // The key goes through dn.apq before the stream is opened, while SetDataKey below stores
        // the key as passed, not this result.
        var resolvedPath = dn.apq(dataKey);
        this.SetStream(new dr(resolvedPath));
        // The reader is built from GetStream, so SetStream has to run first; with the order
        // swapped ht would receive a null stream.
        this.SetReader(new ht(this.GetStream()));
        // Path.GetFullPath makes a relative path absolute against the current directory and throws
        // on a null or empty path.
        this.SetSourcePath(Path.GetFullPath(sourcePath));
        this.SetDataKey(dataKey);
    }

    public AnalysisContext(string sourcePath, Stream stream)
    {
        this.SetStream(new dr(stream));
        this.SetReader(new ht(this.GetStream()));
        this.SetSourcePath(Path.GetFullPath(sourcePath));
        // A context opened from a stream has no key, so it stores the empty string instead of
        // null.
        this.SetDataKey(string.Empty);
    }

    public string GetSourcePath()
    {
        return this.sourcePath;
    }

    public void SetSourcePath(string value)
    {
        this.sourcePath = value;
    }

    public string GetDataKey()
    {
        return this.dataKey;
    }

    public void SetDataKey(string value)
    {
        this.dataKey = value;
    }

    public ee GetModel()
    {
        return this.model;
    }

    public void SetModel(ee value)
    {
        this.model = value;
    }

    public int GetSampleCount()
    {
        return this.sampleCount;
    }

    public void SetSampleCount(int value)
    {
        this.sampleCount = value;
    }

    public int GetChannelCount()
    {
        return this.channelCount;
    }

    public void SetChannelCount(int value)
    {
        this.channelCount = value;
    }

    public Dictionary<int, int> GetIndexMap()
    {
        return this.indexMap;
    }

    public void SetIndexMap(Dictionary<int, int> value)
    {
        this.indexMap = value;
    }

    public int GetFrameCount()
    {
        return this.frameCount;
    }

    public void SetFrameCount(int value)
    {
        this.frameCount = value;
    }

    public bool IsLoaded()
    {
        return this.loaded;
    }

    public void SetLoaded(bool value)
    {
        this.loaded = value;
    }

    public ht GetReader()
    {
        return this.reader;
    }

    public void SetReader(ht value)
    {
        this.reader = value;
    }

    public dr GetStream()
    {
        return this.stream;
    }

    public void SetStream(dr value)
    {
        this.stream = value;
    }

    public float[] GetSamples()
    {
        return this.samples;
    }

    public void SetSamples(float[] value)
    {
        this.samples = value;
    }

    public bool IsDirty()
    {
        return this.dirty;
    }

    public void SetDirty(bool value)
    {
        this.dirty = value;
    }

    public void Dispose()
    {
        this.GetStream().Dispose();
    }
}
