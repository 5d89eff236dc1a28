/*
 * Adds named parameter values to an IItemContainer and takes typed values out of a header
 * dictionary keyed by name. Each Take method looks up a key and may remove it, so a later lookup
 * misses. When the key is absent or the stored item provides another value type, it returns a
 * default or null.
 */
using System.Collections.Generic;
using System.Linq;

internal static class ParamHelpers
{
	/// <summary>
	/// Struct values are always added, even zero or default values.
	/// </summary>
	internal static void AddParameter<T>(IItemContainer dataReader, string str, T value)
		where T : struct =>
		dataReader.AddItem(new ParameterValue<T>(str, value, null));

	/// <summary>
	/// A null or empty string adds nothing, unlike the struct overloads.
	/// </summary>
	internal static void AddParameter(IItemContainer dataReader, string str, string value)
	{
		if (!string.IsNullOrEmpty(value))
			dataReader.AddItem(new ParameterValue<string>(str, value, null));
	}
	internal static void AddParameter<T>(IItemContainer dataReader, string str, T[] value)
		where T : struct =>
		dataReader.AddItem(new ParameterValue<T[]>(str, value, null));

	/// <summary>
	/// A null argument adds nothing; a present value is stored unwrapped, as the same
	/// ParameterValue&lt;T&gt; type the plain struct overload creates.
	/// </summary>
	internal static void AddParameter<T>(IItemContainer dataReader, string str, T? value)
		where T : struct
	{
		if (value.HasValue)
			dataReader.AddItem(new ParameterValue<T>(str, value.Value, null));
	}

	internal static bool HasItem(this IItemContainer dataReader, string str) =>
		dataReader.GetItems().Any(x => x.GetName() == str);

	/// <summary>
	/// Returns the item's description, not a typed value, and removes the entry whenever the key is
	/// present and remove is true.
	/// </summary>
	internal static string TakeNullable(Dictionary<string, INamedItem> headers, string key, bool remove)
	{
		if (headers.TryGetValue(key, out var header))
		{
			if (remove)
				headers.Remove(key);
			return header.GetDescription();
		}
		return null;
	}
	
	/// <summary>
	/// If the key exists but the item does not provide T, the entry is kept even when remove is
	/// true. The result is default(T), so a stored zero looks the same as a missing key; the
	/// nullable overload tells them apart.
	/// </summary>
	internal static T TakeValue<T>(Dictionary<string, INamedItem> headers, string key, bool remove)
	{
		if (headers.TryGetValue(key, out var header) && header is IAlroliaValueProvider<T> head)
		{
			if (remove)
				headers.Remove(key);
			return head.GetValue();
		}
		return default(T);
	}
	
	internal static T? TakeNullable<T>(Dictionary<string, INamedItem> headers, string key, bool remove) where T : struct
	{
		if (headers.TryGetValue(key, out var header) && header is IAlroliaValueProvider<T> head)
		{
			if (remove)
				headers.Remove(key);
			return head.GetValue();
		}
		return null;
	}

	internal static (double MZ, double INT)? TakeRange(Dictionary<string, INamedItem> headers, string key, bool remove)
	{
		if (headers.TryGetValue(key, out var header) && header is IAlroliaValueProvider<(double MZ, double INT)> head)
		{
			if (remove)
				headers.Remove(key);
			return head.GetValue();
		}
		return null;
	}
}
