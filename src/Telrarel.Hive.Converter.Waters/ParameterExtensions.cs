/*
 * Extension methods that add labeled values to an ILabelHolder by passing a new LabeledValue, with
 * a null third argument, to its Labels method. The overloads differ only in what they skip: null
 * or empty strings, null nullables, unparseable results, or values rejected by a predicate.
 */
using System;

/// <summary>
/// <see cref="ILabelHolder"/> に対する拡張メソッドを提供する静的クラスです。 
/// </summary>
internal static class ParameterExtensions
{
  /// <summary>
  ///  ラベルと文字列値を追加する。
  /// </summary>
  internal static void AddLabel(this ILabelHolder holder, string label, string value)
  {
    if (!string.IsNullOrEmpty(value))
    {
      holder.Labels(new LabeledValue<string>(label, value, null));
    }
  }

  /// <summary>
  ///  ラベルと配列値を追加する。
  /// </summary>
  internal static void AddLabel<T>(this ILabelHolder holder, string label, T[] value) where T : struct
  {
    // Added unconditionally, even when the array is null or empty.
    holder.Labels(new LabeledValue<T[]>(label, value, null));
  }

  /// <summary>
  ///  ラベルと値を追加する。
  /// </summary>
  internal static void AddLabel<T>(this ILabelHolder holder, string label, T value) where T : struct
  {
    holder.Labels(new LabeledValue<T>(label, value, null));
  }

  /// <summary>
  /// ラベルと null でない場合の値型を追加する。
  /// </summary>
  internal static void AddLabel<T>(this ILabelHolder holder, string label, T? value) where T : struct
  {
    if (value != null)
    {
      holder.Labels(new LabeledValue<T>(label, (T)value, null));
    }
  }

  /// <summary>
  /// 文字列を値型に変換して、条件に一致する場合にラベルと値を追加する。
  /// </summary>
  internal static void AddLabel<T>(this ILabelHolder holder, string label, string value, Func<string, T> parse, Func<T, bool> predicate) where T : struct
  {
    if (string.IsNullOrEmpty(value))
    {
      return;
    }

    // Parse runs only on non-empty text, and any exception it throws propagates to the caller. For
    // example, with int.Parse and a predicate x > 0, "5" is added and "0" is skipped.
    T parsed = parse(value);
    if (predicate(parsed))
    {
      holder.Labels(new LabeledValue<T>(label, parsed, null));
    }
  }

  /// <summary>
  /// 文字列を値型に変換して、nullでない場合にラベルと値を追加する。
  /// </summary>
  internal static void AddLabel<T>(this ILabelHolder holder, string label, string value, Func<string, T?> parse) where T : struct
  {
    if (string.IsNullOrEmpty(value))
    {
      return;
    }
    // Parsing to a nullable lets the parser signal bad text with null instead of throwing, in
    // which case nothing is added.
    T? parsed = parse(value);
    if (parsed != null)
    {
      holder.Labels(new LabeledValue<T>(label, (T)parsed, null));
    }
  }
}
