/*
 * Routes each chunk to exactly one configured output and throws when neither output can take it.
 * The sink, the fallback and the flag are set separately, before Dispatch is called.
 */
using Telrarel.Hive.Converter;

internal sealed class ResultDispatcher
{
    private OutputSink sink;
    private FallbackSink fallback;
    private bool useSink;

    public ResultDispatcher()
    {
    }

    public OutputSink GetSink()
    {
        return sink;
    }

    public void SetSink(OutputSink value)
    {
        sink = value;
    }

    public FallbackSink GetFallback()
    {
        return fallback;
    }

    public void SetFallback(FallbackSink value)
    {
        fallback = value;
    }

    public bool GetUseSink()
    {
        return useSink;
    }

    public void SetUseSink(bool value)
    {
        useSink = value;
    }

    public void Dispatch(ChunkWriter chunk)
    {
        // A sink that is set is ignored while the flag is false, and an enabled flag with no sink
        // falls through to the fallback.
        if (GetUseSink() && GetSink() != null)
        {
            GetSink().Write(chunk);
            return;
        }
        if (GetFallback() != null)
        {
            GetFallback().Write(chunk);
            return;
        }
        throw new HiveConversionCoreException("No output is configured for the chunk.");
    }
}
