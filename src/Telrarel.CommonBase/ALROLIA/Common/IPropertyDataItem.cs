/*
 * Named property with its value as a string, plus a generic form that adds a typed value.
 */
namespace Telrarel.ALROLIA.Common
{
    public interface IPropertyDataItem
    {
        string KeyName { get; }
        string StrValue { get; }
    }

    public interface IPropertyDataItem<T> : IPropertyDataItem
    {
        T Value { get; }
    }
}
