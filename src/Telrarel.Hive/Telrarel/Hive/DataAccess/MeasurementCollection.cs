/*
 * Opens the measurement list of a file. The constructor reads the jump table header, seeks to its
 * first target and loads the measurement table. It then builds one AnnotationIndex from the
 * measurement count and the last jump target, and every Measurement it hands out shares that
 * index. The indexer caches only the most recently built Measurement, while enumeration always
 * builds new ones.
 */
using System.Collections;

namespace Telrarel.Hive.DataAccess;

public class MeasurementCollection : IReadOnlyList<Measurement>
{
	internal JumpTableHeader index = new();
	internal MeasurementTable table = new();

	private DataReader dataReader;
	internal AnnotationIndex store;

	/// <summary>
	/// One-entry cache for the indexer; repeated access to the same index returns the same object.
	/// </summary>
	private Measurement? retMeasurement;
	int retMeasurementIndex = 0;
	internal MeasurementCollection(DataReader dataReader)
	{
		this.dataReader = dataReader;
		index.ReadFrom(dataReader);

		// The table has to be read from the first jump target, so this seek must run after the
		// header is read and before the table is loaded.
		dataReader.Seek(index.GetFirstJumpTarget(), 0);

		table.Load(dataReader);
		store = new AnnotationIndex(table.MeasurementCount(), index.GetLastJumpTarget());

		// Versions 3.0 through 3.2 have their trailer size set to zero before the index is loaded.
		if (dataReader.GetFormatVersion().Major == 3 && dataReader.GetFormatVersion().Minor <= 2)
		{
			store.SetTrailerSize(0);
		}

		store.Load(dataReader);
		store.SetCache(index);

	}

	public int Count { get => table.MeasurementCount(); }
	public Measurement this[int index]
	{
		get
		{
			if (index < 0 || Count <= index)
			{
				throw new ArgumentOutOfRangeException();
			}
			else if (retMeasurementIndex == index && retMeasurement != null)
			{
				return retMeasurement;
			}
			// On a cache miss, a new Measurement replaces the cached one; any other index evicts
			// it.
			retMeasurementIndex = index;
			retMeasurement = new Measurement(dataReader, table[index], index, store);
			return retMeasurement;
		}
	}
	public IEnumerator<Measurement> GetEnumerator()
	{
		for (int i = 0; i < Count; i++)
		{
			// Enumeration builds a fresh Measurement per position and leaves the indexer cache
			// untouched.
			yield return new Measurement(dataReader, table[i], i, store);
		}
	}
	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}

	public override string ToString()
	{
		return $"#Measurement = {Count}";
	}
}
