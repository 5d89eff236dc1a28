/*
 * Extension method that returns the text of an enum value's DescriptionAttribute, falling back to
 * the value's ToString name when there is none.
 */
using System.ComponentModel;
using System.Linq;

internal static class EnumDescriptionExtensions
{
    public static string GetDescription(this System.Enum enumValue)
    {
        // A value that is not a single declared member, such as a combined flag or a cast integer,
        // makes GetField return null. The empty array is then used, so the name string is
        // returned.
        return (from DescriptionAttribute descriptionAttribute in
                    enumValue.GetType()
                           .GetField(enumValue.ToString())
                           ?.GetCustomAttributes(typeof(DescriptionAttribute), false)
                    ?? new object[0]
                select descriptionAttribute)
                .FirstOrDefault()?.Description
                ?? enumValue.ToString();
    }
}
