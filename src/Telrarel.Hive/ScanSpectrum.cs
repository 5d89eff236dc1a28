/*
 * Reads one spectrum's points lazily from the file location that an IndexEntry records, choosing a
 * parser by the reader's major format version. The primary points are read on the first GetPoints
 * call and cached. When intensities were supplied at construction, version 3 files pair the stored
 * values with those intensities instead. Secondary points come from the entry's second offset and
 * are read only for version 3 files.
 */
using Telrarel.Hive.DataAccess.Qual;
using Telrarel.Hive.DataAccess.Common;


internal sealed class ScanSpectrum
{
	private IndexEntry locator;

	private SpectrumPointCollection points;

	private SpectrumPointCollection secondaryPoints;

	private DataReader reader;

	private float[] intensities;

	internal ScanSpectrum(IndexEntry locator, DataReader reader)
	{
		this.SetLocator(locator);
		this.reader = reader;
	}

	internal ScanSpectrum(IndexEntry locator, DataReader reader, float[] intensities)
	{
		this.SetLocator(locator);
		this.reader = reader;
		this.intensities = intensities;
	}

	public IndexEntry GetLocator()
	{
		return this.locator;
	}

	public void SetLocator(IndexEntry value)
	{
		this.locator = value;
	}

	public SpectrumDescription GetMetadata()
	{
		return this.GetLocator().GetMetadata();
	}

	public SpectrumPointCollection GetPoints()
	{
		// A null result, from an unhandled version, is not cached, so each later call reads again.
		return this.points ?? (this.points = ((this.intensities == null) ? this.ReadPoints(this.reader) : this.ReadPointsWithValues(this.reader)));
	}

	public SpectrumPointCollection GetSecondaryPoints()
	{
		return this.secondaryPoints ?? (this.secondaryPoints = this.ReadSecondaryPoints(this.reader));
	}

	internal static SpectrumPoint[] ReadVersion2Points(DataReader reader)
	{
		// Scans forward to this byte pattern, then reads a 32-bit value and discards it to advance
		// to the first block marker.
		reader.SeekPattern(new byte[]
		{
			128,
			21,
			128,
			25
		});
		reader.ReadUInt32();
		// Each ExpectMarker call precedes a block: first the x range, then four doubles of which
		// only the second and fourth are kept.
		reader.ExpectMarker(BlockMarker.BlockDescriptorForXRange);
		double firstX = reader.ReadDouble();
		double lastX = reader.ReadDouble();
		reader.ExpectMarker(BlockMarker.BlockDescriptorForTotalAndBasePeak);
		reader.ReadDouble();
		double upper = reader.ReadDouble();
		reader.ReadDouble();
		double lower = reader.ReadDouble();
		new ValueRange<double>(firstX, lastX);
		new ValueRange<double>(lower, upper);
		return reader.ReadSpectrum();
	}

	internal SpectrumPointCollection ReadPoints(DataReader reader)
	{
		// Origin 0 makes the offset absolute from the start of the stream.
		reader.Seek(this.GetLocator().GetOffset(), 0);
		if (reader.GetFormatVersion().Major == 2)
		{
			return (SpectrumPointCollection)ScanSpectrum.ReadVersion2Points(reader);
		}
		if (reader.GetFormatVersion().Major == 3)
		{
			return (SpectrumPointCollection)reader.ReadSpectrum();
		}
		return null;
	}

	internal SpectrumPointCollection ReadPointsWithValues(DataReader reader)
	{
        reader.Seek(this.GetLocator().GetOffset(), 0);
		if (reader.GetFormatVersion().Major == 2)
		{
			return (SpectrumPointCollection)ScanSpectrum.ReadVersion2Points(reader);
		}
		if (reader.GetFormatVersion().Major == 3)
		{
			// Version 3 pairs the stored values with the intensities passed at construction.
			return (SpectrumPointCollection)reader.ZipWithIntensities(this.intensities);
		}
		return null;
	}

	internal SpectrumPointCollection ReadSecondaryPoints(DataReader reader)
	{
		// -1 is the IndexEntry default meaning "no secondary data".
		if (this.GetLocator().GetSecondaryOffset() == -1L)
		{
			return null;
		}
		// The condition reduces to major version 3; version 2 and every other version return null.
		if (reader.GetFormatVersion().Major != 2 && reader.GetFormatVersion().Major == 3)
		{
			reader.Seek(this.GetLocator().GetSecondaryOffset(), 0);
			return (SpectrumPointCollection)reader.ReadSpectrum();
		}
		return null;
	}
}
