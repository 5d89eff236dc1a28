/*
 * Collects a detector's type, sample values, entry and optional-block lists and string metadata,
 * and writes them into a PacketWriter in one fixed sequence that starts with PacketTag 28 and ends
 * with PacketTag 29.
 */
using System.Collections.Generic;
using Telrarel.ALROLIA.Common;

internal sealed class DetectorConfig
{
	private AlroliaDetectorTypes detectorType;

	private float[] sampleValues;

	private List<EntryRecord> entries;

	private List<OptionalBlock> optionalBlocks;

	/// <summary>
	/// Starts as an empty dictionary while the other reference fields start null, so WriteTo has a
	/// map to pass on unless SetMetadata replaces it with null.
	/// </summary>
	private Dictionary<string, string> metadata = new Dictionary<string, string>();

	public AlroliaDetectorTypes GetDetectorType()
	{
		return detectorType;
	}

	public void SetDetectorType(AlroliaDetectorTypes value)
	{
		detectorType = value;
	}

	public Dictionary<string, string> GetMetadata()
	{
		return metadata;
	}

	public void SetMetadata(Dictionary<string, string> value)
	{
		metadata = value;
	}

	public float[] GetSampleValues()
	{
		return sampleValues;
	}

	public void SetSampleValues(float[] value)
	{
		sampleValues = value;
	}

	public List<EntryRecord> GetEntries()
	{
		return entries;
	}

	public void SetEntries(List<EntryRecord> value)
	{
		entries = value;
	}

	public List<OptionalBlock> GetOptionalBlocks()
	{
		return optionalBlocks;
	}

	public void SetOptionalBlocks(List<OptionalBlock> value)
	{
		optionalBlocks = value;
	}

	/// <summary>
	/// Section headers appear in the order 2, 1, 3, 4. A section is left out when its field is
	/// zero, null or empty. The list sections give the element count before the elements.
	/// </summary>
	public void WriteTo(PacketWriter writer)
	{
		writer.jd((PacketTag)28u);
		writer.jd(true);
		if (GetDetectorType() != 0)
		{
			writer.jd(new PacketHeader(2u));
			writer.jd(new PacketHeader((uint)GetDetectorType()));
		}
		if (GetSampleValues() != null && GetSampleValues().Length != 0)
		{
			writer.jd(new PacketHeader(1u));
			writer.jq(GetSampleValues());
		}
		if (GetEntries() != null && GetEntries().Count > 0)
		{
			writer.jd(new PacketHeader(3u));
			writer.jd(GetEntries().Count);
			foreach (EntryRecord item in GetEntries())
			{
				writer.im(1024);
				item.bqh(writer);
			}
		}
		if (GetOptionalBlocks() != null && GetOptionalBlocks().Count > 0)
		{
			writer.jd(new PacketHeader(4u));
			writer.jd(GetOptionalBlocks().Count);
			foreach (OptionalBlock item2 in GetOptionalBlocks())
			{
				writer.im(1024);
				item2.zu(writer);
			}
		}
		// Metadata is passed with key 55 on every call, with no emptiness check here.
		SerializationHelpers.xx(writer, 55u, GetMetadata());
		writer.jd((PacketTag)29u);
	}
}
