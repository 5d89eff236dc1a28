/// <summary>
/// Unit descriptor that also carries a value of type T.
/// </summary>
internal interface IValueDescriptor<T> : IUnitDescriptor
{
	T GetValue();
}
