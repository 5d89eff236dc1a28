/*
 * Pairs an Int64 offset with a FunctionDescriptorReader, which starts as a new instance until
 * SetInfo replaces it.
 */
using System;

internal sealed class ChunkInfo
{
	private Int64 offset;

	private FunctionDescriptorReader info = new FunctionDescriptorReader();

	internal Int64 GetOffset()
	{
		return offset;
	}

	internal void SetOffset( Int64 value )
	{
		offset = value;
	}

	internal FunctionDescriptorReader GetInfo()
	{
		return info;
	}

	internal void SetInfo( FunctionDescriptorReader value )
	{
		info = value;
	}
}
