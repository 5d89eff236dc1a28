/// <summary>
/// Named record with a description, stored by IRecordCollection implementations.
/// </summary>
internal interface IUnitDescriptor
{
	string GetName();

	string GetDescription();
}
