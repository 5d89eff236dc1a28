/*
 * Gives indexed access to the entries of a function index table, which is read from a DataReader
 * at a given offset. It builds a ChromatogramBuilder for each requested entry and caches only the
 * most recently built one.
 */
using System;

internal sealed class SpectrumCollection2
{
	private DataReader reader;

	private ChromatogramBuilder cachedBuilder;

	private Int32 cachedIndex;

	private FunctionIndexTable indexTable = new FunctionIndexTable();

	internal SpectrumCollection2( DataReader reader, Int64 offset )
	{
		this.reader = reader;
		reader.Seek( offset, 0 );
		indexTable.ReadIndex( reader );
	}

	internal Int32 GetCount()
	{
		return indexTable.GetEntryCount();
	}

	internal FunctionDescriptorReader GetSpectrumInfo( Int32 index )
	{
		return indexTable[index].GetInfo();
	}

	internal ChromatogramBuilder this[Int32 index]
	{
		get
		{
			if ( index < 0 || GetCount() <= index )
			{
				throw new ArgumentOutOfRangeException();
			}
			// cachedIndex starts at 0, so the null check stops the first request for index 0 from
			// returning no builder; a request for any other index replaces the cached builder.
			if ( cachedIndex == index && cachedBuilder != null )
			{
				return cachedBuilder;
			}
			cachedIndex = index;
			cachedBuilder = new ChromatogramBuilder( reader, indexTable[index], indexTable.GetSectionOffset() );
			return cachedBuilder;
		}
	}
}
