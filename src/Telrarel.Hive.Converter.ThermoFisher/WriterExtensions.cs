/*
 * Extension overloads that wrap a label and a value in a NamedValue and pass it to an
 * IParameterSink through AddParameter. The string and nullable overloads skip null or empty
 * values, so no entry is added for them. The plain struct and array overloads always add. The two
 * parsing overloads first skip empty text, then convert it with a caller-supplied function.
 */
using System;

internal static class WriterExtensions
{
    internal static void AddValue(this IParameterSink AScanMetaData, string CustomElementLabel, string StringValue)
    {
        // Only the string is checked, so an empty or null string adds nothing.
        if(!string.IsNullOrEmpty(StringValue))
        {
            AScanMetaData.AddParameter(new NamedValue<string>(CustomElementLabel, StringValue));
        }
    }

    internal static void AddValue<T>(this IParameterSink AScanMetaData, string CustomElementLabel, T[] ArrayValue)
        where T : struct
    {
        // The array is added as given, even when it is null or empty.
        AScanMetaData.AddParameter(new NamedValue<T[]>(CustomElementLabel, ArrayValue));
    }

    internal static void AddValue<T>(this IParameterSink AScanMetaData, string CustomElementLabel, T NonNullableValue)
        where T : struct
    {
        AScanMetaData.AddParameter(new NamedValue<T>(CustomElementLabel, NonNullableValue));
    }

    internal static void AddValue<T>(this IParameterSink AScanMetaData, string CustomElementLabel, T? xValue)
        where T : struct
    {
        if(xValue is not null)
        {
            AScanMetaData.AddParameter(new NamedValue<T>(CustomElementLabel, xValue.Value));
        }
    }

    internal static void AddValue<T>(this IParameterSink AScanMetaData, string CustomElementLabel, string elementValue, Func<string, T> GetValueFunc, Func<T, bool> AddValueCondition)
        where T : struct
    {
        if(string.IsNullOrEmpty(elementValue))
        {
            return;
        }

        // The condition is applied after conversion; for example, text that converts to 0 under a
        // value > 0 condition adds nothing.
        var newValue = GetValueFunc(elementValue);
        if(AddValueCondition(newValue))
        {
            AScanMetaData.AddParameter(new NamedValue<T>(CustomElementLabel, newValue));
        }
    }

    internal static void AddValue<T>(this IParameterSink AScanMetaData, string CustomElementLabel, string elementValue, Func<string, T?> GetValueFunc) 
        where T : struct
    {
        if(string.IsNullOrEmpty(elementValue))
        {
            return;
        }

        var newValue = GetValueFunc(elementValue);
        // A null result from the conversion function adds nothing.
        if(newValue is not null)
        {
            AScanMetaData.AddParameter(new NamedValue<T>(CustomElementLabel, newValue.Value));
        }
    }
}
