/*
 * Writes optional values as id-tagged fields through a HiveWriter, and converts string
 * dictionaries to and from delimited text. Each WriteField writes the id through WriteLengthHeader
 * and then the value; most overloads write nothing for a null or empty value, so the field is
 * simply absent. JoinPairs and ParseSymbolPairs use the printable separator symbols, while
 * ParsePairs uses the ASCII control separators, so JoinPairs text is read back with
 * ParseSymbolPairs. ComputeMd5Hash turns a string into a hex digest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Telrarel.Hive.DataAccess.Common;

internal static class StringCodec
{
	public static readonly char RecordSeparator = '\u001E';
	public static readonly char UnitSeparator = '\u001F';
	public static readonly char RecordSeparatorSymbol = '␞';
	public static readonly char UnitSeparatorSymbol = '␟';

	/// <summary>値の存在チェック付きで文字列を書き出す</summary>
	/// <param name="writer">書き込み対象の</param>
	/// <param name="id">書き込む属性のID</param>
	/// <param name="value">書き込む属性の値</param>
	public static void WriteField(HiveWriter writer, uint id, string value)
	{
		// Null and empty strings both write nothing, so both end up equally absent from the
		// output.
		if (string.IsNullOrEmpty(value)) return;

		writer.WriteLengthHeader(new BoundedValue(id));
		writer.WriteEncodedString(value, Encoding.UTF8);
	}

	/// <summary>値の存在チェック付きで数値を書き出す</summary>
	/// <param name="writer">書き込み対象の</param>
	/// <param name="id">書き込む属性のID</param>
	/// <param name="value">書き込む属性の値</param>
	public static void WriteField(HiveWriter writer, uint id, int? value)
	{
		if (value == null) return;

		writer.WriteLengthHeader(new BoundedValue(id));
		writer.WriteInt32(value.Value);
	}

	/// <summary>値の存在チェック付きで数値を書き出す</summary>
	/// <param name="writer">書き込み対象の</param>
	/// <param name="id">書き込む属性のID</param>
	/// <param name="value">書き込む属性の値</param>
	public static void WriteField(HiveWriter writer, uint id, double? value)
	{
		if (value == null) return;

		writer.WriteLengthHeader(new BoundedValue(id));
		writer.WriteDouble(value.Value);
	}

	/// <summary>値の存在チェック付きで数値を書き出す</summary>
	/// <param name="writer">書き込み対象の</param>
	/// <param name="id">書き込む属性のID</param>
	/// <param name="value">書き込む属性の値</param>
	public static void WriteField(HiveWriter writer, uint id, uint? value)
	{
		if (value == null) return;

		writer.WriteLengthHeader(new BoundedValue(id));
		writer.WriteUInt32(value.Value);
	}

	/// <summary>値の存在チェック付きで数値を書き出す</summary>
	/// <param name="writer">書き込み対象の</param>
	/// <param name="id">書き込む属性のID</param>
	/// <param name="value">書き込む属性の値</param>
	public static void WriteField(HiveWriter writer, uint id, ushort? value)
	{
		if (value == null) return;

		writer.WriteLengthHeader(new BoundedValue(id));
		writer.WriteUInt16(value.Value);
	}

	/// <summary>真偽値を書き出す</summary>
	/// <param name="writer">書き込み対象の</param>
	/// <param name="id">書き込む属性のID</param>
	/// <param name="value">書き込む属性の値</param>
	public static void WriteField(HiveWriter writer, uint id, bool value)
	{
		// The bool overload has no presence check, so false is written as well.
		writer.WriteLengthHeader(new BoundedValue(id));
		writer.WriteBool(value);
	}

	/// <summary>値を書き出す</summary>
	/// <param name="writer">書き込み対象の</param>
	/// <param name="id">書き込む属性のID</param>
	/// <param name="value">書き込む属性の値</param>
	public static void WriteField(HiveWriter writer, uint id, BoundedValue value)
	{
		// The value goes through WriteLengthHeader just like the id, so both are encoded the same
		// way.
		writer.WriteLengthHeader(new BoundedValue(id));
		writer.WriteLengthHeader(value);
	}

	public static void WriteField(HiveWriter writer, uint id, Dictionary<string, string> value)
	{
		// A null or empty dictionary writes nothing; otherwise the JoinPairs text is written as
		// UTF-8.
		if (value == null || value.Count <= 0) return;

		writer.WriteLengthHeader(new BoundedValue(id));
		writer.WriteEncodedString(JoinPairs(value), Encoding.UTF8);
	}

	public static void WriteField(HiveWriter writer, uint id, int[] value)
	{
		if (value == null || value.Length <= 0) return;

		writer.WriteLengthHeader(new BoundedValue(id));
		writer.WriteInt32Array(value);
	}

	public static void WriteField(HiveWriter writer, uint id, ValueRange<double> value)
	{
		if (value == null) return;

		writer.WriteLengthHeader(new BoundedValue(id));
		// Min is written before Max.
		writer.WriteDouble(value.Min);
		writer.WriteDouble(value.Max);
	}

	/// <summary>Dictionaryデータを文字列データに変換する</summary>
	/// <param name="dicContents">変換するデータ</param>
	/// <returns>返還後の文字列データ</returns>
	public static string JoinPairs(Dictionary<string, string> dicContents)
	{
		// Example: {a: 1, b: 2} becomes "a␟1␞b␟2"; a key or value containing ␟ yields an entry
		// that ParseSymbolPairs later drops.
		return string.Join(RecordSeparatorSymbol.ToString(),
			dicContents.Select(pair => string.Format("{0}{1}{2}",
				pair.Key, UnitSeparatorSymbol.ToString(), pair.Value)));
	}

	/// <summary>文字列データをDictionaryデータに変換する</summary>
	/// <param name="contents">変換する文字列データ</param>
	/// <returns>変換後のDictionaryデータ</returns>
	public static Dictionary<string, string> ParseSymbolPairs(string contents)
	{
		// Null or empty input returns a new empty dictionary, never null.
		if (string.IsNullOrEmpty(contents)) return new Dictionary<string, string>();

		IEnumerable<Pair<string, string>> pairs = contents.Split(RecordSeparatorSymbol)
			.Select(entry =>
			{
				if (string.IsNullOrEmpty(entry)) return null;
				string[] parts = entry.Split(UnitSeparatorSymbol);
				// Entries that do not split into exactly two parts, such as "a" or "a␟b␟c", are
				// dropped instead of failing.
				if (parts.Length != 2) return null;

				return new Pair<string, string>(parts[0], parts[1]);
			}
			).Where(pair => pair != null);

		if (pairs != null && pairs.Count() > 0)
		{
			// Duplicate keys, as in "a␟1␞a␟2", make ToDictionary throw ArgumentException.
			return pairs.ToDictionary(pair => pair.GetFirst(), pair => pair.GetSecond());
		}
		else
		{
			return new Dictionary<string, string>();
		}
	}

	public static Dictionary<string, string> ParsePairs(string contents)
	{
		// Null input falls through to an empty dictionary; an empty string splits into one empty
		// entry, which is dropped, with the same result.
		if (contents != null)
		{
			IEnumerable<Pair<string, string>> pairs = contents.Split(RecordSeparator)
				.Select(entry =>
				{
					if (string.IsNullOrEmpty(entry)) return null;
					// Same rules as ParseSymbolPairs, but on the U+001E and U+001F control
					// characters, so it does not read JoinPairs output.
					string[] parts = entry.Split(UnitSeparator);
					if (parts.Length != 2) return null;

					return new Pair<string, string>(parts[0], parts[1]);
				}
				).Where(pair => pair != null);

			if (pairs != null && pairs.Count() > 0)
			{
				return pairs.ToDictionary(pair => pair.GetFirst(), pair => pair.GetSecond());
			}
		}

		return new Dictionary<string, string>();
	}

	/// <summary>MD5ハッシュ値を取得する</summary>
	/// <param name="contents">MD5ハッシュ値取得元の文字列</param>
	/// <returns>MD5ハッシュ値</returns>
	public static string ComputeMd5Hash(string contents)
	{
		// Null contents make GetBytes throw ArgumentNullException.
		byte[] bytes = Encoding.UTF8.GetBytes(contents);
		MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();

		// The 16 hash bytes become 32 uppercase hex digits, with the dashes from
		// BitConverter.ToString removed.
		return BitConverter.ToString(md5.ComputeHash(bytes)).ToUpper().Replace("-", String.Empty);
	}
}
