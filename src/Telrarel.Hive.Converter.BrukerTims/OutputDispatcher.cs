/*
 * Routes one record to one of two sinks. The primary writer is used when the usePrimary flag is
 * set and a primary writer is present; otherwise the fallback writer is used. If neither applies,
 * WriteRecord throws, so at least one writer must be set before it is called.
 */
using Telrarel.Hive.Converter;

internal sealed class OutputDispatcher
{
	private DetectorDataPacket primaryWriter;

	private FallbackRecordSink fallbackWriter;

	private bool usePrimary;

	public DetectorDataPacket GetPrimaryWriter()
	{
		return primaryWriter;
	}

	public void SetPrimaryWriter(DetectorDataPacket value)
	{
		primaryWriter = value;
	}

	public FallbackRecordSink GetFallbackWriter()
	{
		return fallbackWriter;
	}

	public void SetFallbackWriter(FallbackRecordSink value)
	{
		fallbackWriter = value;
	}

	public bool GetUsePrimary()
	{
		return usePrimary;
	}

	public void SetUsePrimary(bool value)
	{
		usePrimary = value;
	}

	public void WriteRecord(BinaryPacketWriter writer)
	{
		// When usePrimary is true but the primary writer is null, control falls through to the
		// fallback instead of failing.
		if (GetUsePrimary() && GetPrimaryWriter() != null)
		{
			GetPrimaryWriter().Write(writer);
		}
		else if (GetFallbackWriter() != null)
		{
			GetFallbackWriter().Write(writer);
		}
		else
		{
			throw new HiveConversionCoreException(StringResolver.GetString(613452944));
		}
	}
}
