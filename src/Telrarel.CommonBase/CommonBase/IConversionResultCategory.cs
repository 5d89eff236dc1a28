/*
 * Categories chain upward through ParentCategory; each has a label with a display name and, in the
 * generic form, an enum identifier, plus a full label name.
 */
namespace Telrarel.CommonBase
{
    public interface IConversionResultCategory
    {
        IConversionResultCategory ParentCategory { get; }
        IConversionResultCategoryLabel Label { get; }
        string FullLabelName { get; }
    }

    public interface IConversionResultCategoryLabel
    {
        string DisplayName { get; }
    }
    public interface IConversionResultCategoryLabel<T> : IConversionResultCategoryLabel where T : System.Enum
    {
        T IdName { get; }
    }
}
