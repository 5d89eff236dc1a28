/*
 * Adapts a DeviceContext. The page index and NamedValue list live in this object, while section
 * length, count, offset and size are read and written through the object returned by context.wb().
 * WriteStartMarker sends PacketTag 11, and FinishAndSave later sends PacketTag 12 through
 * context.wp().
 */
using System.Collections.Generic;

internal sealed class InstrumentAdapter : DeviceComponentBase, IStateAccessor, ICommandSink
{
	private DeviceContext context;

	private int pageIndex;

	private List<NamedValue> items = new List<NamedValue>();

	public InstrumentAdapter(DeviceContext context)
	{
		this.context = context;
	}

	public int GetPageIndex()
	{
		return pageIndex;
	}

	public void SetPageIndex(int value)
	{
		pageIndex = value;
	}

	public List<NamedValue> GetItems()
	{
		return items;
	}

	public void SetItems(List<NamedValue> value)
	{
		items = value;
	}

	public int GetSectionLength()
	{
		return context.wb().ub();
	}

	public void SetSectionLength(int value)
	{
		context.wb().uc(value);
	}

	public int GetSectionCount()
	{
		return context.wb().ud();
	}

	public void SetSectionCount(int value)
	{
		context.wb().ue(value);
	}

	public int GetSectionOffset()
	{
		return context.wb().uf();
	}

	public void SetSectionOffset(int value)
	{
		context.wb().ug(value);
	}

	public int GetSectionSize()
	{
		return context.wb().uh();
	}

	public void SetSectionSize(int value)
	{
		context.wb().ui(value);
	}

	public void AddItem(NamedValue item)
	{
		// Adds to the current list, so after SetItems(null) this throws NullReferenceException.
		GetItems().Add(item);
	}

	public void WriteStartMarker()
	{
		context.wp().jd((PacketTag)11u);
	}

	public void FinishAndSave()
	{
		// Serialized state is captured before blg and blf run. Tag 12 follows those calls, and the
		// page index is handed to us last.
		StoreSerializedState();
		context.wn().ajp().blg();
		context.wn().ajp().blf();
		context.wp().jd((PacketTag)12u);
		context.wb().us(GetPageIndex());
	}

	private void StoreSerializedState()
	{
		string state = context.wn().ajp().bli();
		context.wn().ajp().bkm().vj()
			.bmp(SerializationHelpers.yb(state));
	}
}
