/*
 * Holds either an AnalysisResult or a ResultSink for a scan, and Write sends whichever applies to
 * a ChunkWriter.
 */
using System;

internal sealed class ScanData
{
private AnalysisResult result;

private ResultSink writer;

private bool open;public ScanData()
{
}public AnalysisResult GetResult()
{
return result;

}
public void SetResult(AnalysisResult value)
{
result = value;
}
public ResultSink GetWriter()
{
return writer;

}
public void SetWriter(ResultSink value)
{
writer = value;
}
public bool IsOpen()
{
return open;

}
public void SetOpen(bool value)
{
open = value;
}
public void Write(ChunkWriter target)
{

// The result is written only while the data is open and a result is set. Otherwise the sink
// writes, and when neither applies a HiveConversionCoreException is thrown.
if (IsOpen() && GetResult() != null)
{
GetResult().avv(target);
}
else
{

if (GetWriter() != null)
{
GetWriter().ob(target);
}
else
{
throw new Telrarel.Hive.Converter.HiveConversionCoreException(StringLookup.GetString(-72662583));
}

}

}
}
