/*
 * Shared state for one conversion: an output ChunkWriter, a SourceReader over it, the full source
 * path, a label, the host and several counters, flags and buffers. One constructor opens the
 * writer from a name resolved through de.akz. The other wraps a given stream and uses an empty
 * label. Dispose releases only the writer.
 */
using System;
using System.Collections.Generic;
using System.IO;

internal sealed class WorkbookSession : IDisposable
{
private string sourcePath;

private string label;

private AnalysisHost host;

private int offset;

private int length;

private int total;

private bool loaded;

private SourceReader reader;

private ChunkWriter stream;

/// <summary>
/// AnalysisStep clears the samples in OnBegin and puts them into the result in OnEnd.
/// </summary>
private float[] samples;

/// <summary>
/// AnalysisStep clears this in OnBegin, and its Commit sets it for Prm detectors.
/// </summary>
private bool ready;

/// <summary>
/// Starts empty and non-null, and AnalysisStep clears it at each OnBegin. SetIndexMap can replace
/// the whole dictionary.
/// </summary>
private Dictionary<int, int> indexMap = new Dictionary<int, int>();public WorkbookSession(string path, string name)
{
string resolved;
resolved = de.akz(name);

SetStream(new ChunkWriter(resolved));
// The reader is built over the writer, so the writer must be set first.
SetReader(new SourceReader(GetStream()));

// Relative paths resolve against the process's current directory.
SetSourcePath(Path.GetFullPath(path));
SetLabel(name);
}public WorkbookSession(string path, Stream source)
{
SetStream(new ChunkWriter(source));
SetReader(new SourceReader(GetStream()));

SetSourcePath(Path.GetFullPath(path));
// A stream session gets an empty label, not null.
SetLabel(string.Empty);
}public string GetSourcePath()
{
return sourcePath;

}
public void SetSourcePath(string value)
{
sourcePath = value;
}
public string GetLabel()
{
return label;

}
public void SetLabel(string value)
{
label = value;
}
public AnalysisHost GetHost()
{
return host;

}
public void SetHost(AnalysisHost value)
{
host = value;
}
public int GetOffset()
{
return offset;

}
public void SetOffset(int value)
{
offset = value;
}
public int GetLength()
{
return length;

}
public void SetLength(int value)
{
length = value;
}
public Dictionary<int, int> GetIndexMap()
{
return indexMap;

}
public void SetIndexMap(Dictionary<int, int> value)
{
indexMap = value;
}
public int GetTotal()
{
return total;

}
public void SetTotal(int value)
{
total = value;
}
public bool IsLoaded()
{
return loaded;

}
public void SetLoaded(bool value)
{
loaded = value;
}
public SourceReader GetReader()
{
return reader;

}
public void SetReader(SourceReader value)
{
reader = value;
}
public ChunkWriter GetStream()
{
return stream;

}
public void SetStream(ChunkWriter value)
{
stream = value;
}
public float[] GetSamples()
{
return samples;

}
public void SetSamples(float[] value)
{
samples = value;
}
public bool IsReady()
{
return ready;

}
public void SetReady(bool value)
{
ready = value;
}
public void Dispose()
{
// The reader and host are not disposed here; only the writer is.
GetStream().Dispose();

}
}
