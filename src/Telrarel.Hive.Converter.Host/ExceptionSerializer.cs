/*
 * Turns exceptions and conversion results into Base64 text and back, using BinaryWriter and
 * BinaryReader over an in-memory buffer with UTF-8 strings. An exception is written as its
 * assembly-qualified type name, then its message, then a flag telling whether an inner exception
 * follows, and this repeats down the chain, so DeserializeException must read the fields in
 * exactly that order. String dictionaries are flattened into text with the two separator
 * characters. SerializeConversionStatuses nests that flattened text inside its own binary records.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Telrarel.Hive.Converter;

internal sealed class ExceptionSerializer
{
        public ExceptionSerializer() {}
/// <summary>
/// Separates the key/value records in the text built by JoinDictionary and parsed by
/// SplitDictionary, while FieldSeparator divides a key from its value inside one record.
/// </summary>
public static readonly char RecordSeparator = '␞';
public static readonly char FieldSeparator = '␟';
internal static string SerializeException(Exception e)
{
	using var stream = new MemoryStream();
	using var writer = new BinaryWriter(stream, Encoding.UTF8);
	WriteException(e, writer);
	return Convert.ToBase64String(stream.ToArray());
}
/// <summary>
/// Only the type name, the message and the inner chain are stored, so the stack trace, Data and any
/// other properties are lost on the round trip.
/// </summary>
private static void WriteException(Exception e, BinaryWriter writer)
{
	writer.Write(e.GetType().AssemblyQualifiedName);
	writer.Write(e.Message);
	if (e.InnerException != null)
	{
		writer.Write(true);
		WriteException(e.InnerException, writer);
	}
	else
	{
		writer.Write(false);
	}
}
internal static Exception DeserializeException(string base64Exception)
{
	using var inputStream = new MemoryStream(Convert.FromBase64String(base64Exception));
	using var reader = new BinaryReader(inputStream, Encoding.UTF8);
	return ReadException(reader);
}
/// <summary>
/// Reads the inner chain first so the outer exception can be built around it. The original type is
/// recreated only when Type.GetType resolves the name and the type has a public (string, Exception)
/// constructor. Otherwise a plain Exception carrying the type name and the message is returned, so
/// callers can't rely on the original type surviving.
/// </summary>
private static Exception ReadException(BinaryReader reader)
{
	var typeName = reader.ReadString();
	var message = reader.ReadString();
	var hasInner = reader.ReadBoolean();
	Exception innerException = null;
	if (hasInner)
	{
		innerException = ReadException(reader);
	}
	var args = new object[]
	{
		message,
		innerException
	};
	var type = Type.GetType(typeName);
	if (type != null)
	{
		ConstructorInfo? constructorInfo = type.GetConstructor(new Type[]
		{
			typeof(string),
			typeof(Exception)
		});
		if (constructorInfo != null)
		{
			return (Exception)constructorInfo.Invoke(args);
		}
	}
	return new Exception(typeName + StringLookup.GetString(1321047385) + message);
}
public static string JoinDictionary(Dictionary<string, string> dictionary)
{
	return string.Join(ExceptionSerializer.RecordSeparator.ToString(), from KeyValuePair<string, string> kvp in dictionary
		select string.Format(StringLookup.GetString(1321047369), kvp.Key, ExceptionSerializer.FieldSeparator, kvp.Value));
}
public static Dictionary<string, string> SplitDictionary(string dictionaryString)
{
	if (string.IsNullOrEmpty(dictionaryString))
	{
		return new Dictionary<string, string>();
	}
	// Each record must split into exactly two fields, so empty records and records whose key or
	// value contains FieldSeparator are dropped. For example, "a␟1␞␞b␟2␟x" yields only a→1. A key
	// that appears twice makes ToDictionary throw ArgumentException.
	var pairs = dictionaryString.Split(new char[] { ExceptionSerializer.RecordSeparator })
		.Select(item =>
		{
			if (string.IsNullOrEmpty(item))
			{
				return null;
			}
			var array = item.Split(new char[]
			{
				ExceptionSerializer.FieldSeparator
			});
			if (array.Length != 2)
			{
				return null;
			}
			return new StringPair<string, string>(array[0], array[1]);
		})
		.Where(pair => pair != null);
	if (pairs != null && pairs.Count() > 0)
	{
		return pairs.ToDictionary(pair => pair.GetKey(), pair => pair.GetValue());
	}
	return new Dictionary<string, string>();
}
/// <summary>
/// For each status this writes a bool telling whether it has messages. When it does, it writes the
/// entry count, then for each entry the result type as an int and its dictionary joined by
/// JoinDictionary as a length-prefixed string. The list length itself is not written, so a reader
/// needs the number of statuses from elsewhere.
/// </summary>
internal static string SerializeConversionStatuses(IReadOnlyList<ConversionStatus> conversionStatusList)
{
	using var stream = new MemoryStream();
	using var binaryWriter = new BinaryWriter(stream, Encoding.UTF8);
	IReadOnlyDictionary<ConversionResultTypes, Dictionary<string, string>> conversionResultMessageDictionary;
	for (var i = 0; i < conversionStatusList.Count; i++)
	{
		if (conversionStatusList[i].ConversionResultMessageDictionary == null || conversionStatusList[i].ConversionResultMessageDictionary.Count == 0)
		{
			binaryWriter.Write(false);
		}
		else
		{
			binaryWriter.Write(true);
			conversionResultMessageDictionary = conversionStatusList[i].ConversionResultMessageDictionary;
			binaryWriter.Write(conversionResultMessageDictionary.Count);
			foreach (KeyValuePair<ConversionResultTypes, Dictionary<string, string>> keyValuePair in conversionResultMessageDictionary)
			{
				binaryWriter.Write((int)keyValuePair.Key);
				binaryWriter.Write(JoinDictionary(keyValuePair.Value));
			}
		}
	}
	return Convert.ToBase64String(stream.ToArray());
}
}
