/// <summary>
/// Single-method contract for objects that can be closed; typed cursors inherit it.
/// </summary>
internal interface ICloseable
{
	void Close();
}
