/*
 * Writes tagged fields into a ChunkWriter, converts string dictionaries to and from delimited
 * text, and computes MD5 hex strings. Each WriteField overload passes the field id as a Tag to btq
 * and then the value. Most overloads skip the field entirely when the value is null or empty; the
 * plain bool and Tag overloads always write. JoinDictionary and ParseDictionary use the visible
 * separator symbols, while ParseDelimitedDictionary splits on the raw ASCII record and unit
 * separators.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telrarel.ALROLIA.Common;

/// <summary>
/// オフラインデータ作成関数に居たスタティックフィールド群。
/// </summary>
internal static class KeyValueCodec
{
    /// <summary>
    /// ヘッダー情報の区切り文字1
    /// </summary>
    public static readonly char RecordSeparator = '\x1e';

    /// <summary>
    /// ヘッダー情報の区切り文字2
    /// </summary>
    public static readonly char UnitSeparator = '\x1f';

    /// <summary>
    /// ヘッダー情報の区切り文字1(表示用)
    /// </summary>
    public static readonly char RecordSeparatorSymbol = '␞';

    /// <summary>
    /// ヘッダー情報の区切り文字2(表示用)
    /// </summary>
    public static readonly char UnitSeparatorSymbol = '␟';

    /// <summary>
    /// byte値(文字列追加)
    /// </summary>
    public static void WriteField(ChunkWriter _stream, uint ID, string value)
    {
        // An empty string counts as absent, so no id is written for it.
        if (!string.IsNullOrEmpty(value))
        {
            _stream.btq(new Tag(ID));
            _stream.btq(value, System.Text.Encoding.UTF8);
        }
    }
    /// <summary>
    /// byte値(Int型追加)
    /// </summary>
    public static void WriteField(ChunkWriter _stream, uint ID, int? value)
    {
        if (value != null)
        {
            _stream.btq(new Tag(ID));
            _stream.btq(value.Value);
        }
    }
    /// <summary>
    /// byte値(Double型追加)
    /// </summary>
    public static void WriteField(ChunkWriter _stream, uint ID, double? value)
    {
        if (value != null)
        {
            _stream.btq(new Tag(ID));
            _stream.btq(value.Value);
        }
    }
    /// <summary>
    /// byte値(UInt32型追加)
    /// </summary>
    public static void WriteField(ChunkWriter _stream, uint ID, uint? value)
    {
        if (value != null)
        {
            _stream.btq(new Tag(ID));
            _stream.btq(value.Value);
        }
    }

    /// <summary>
    /// byte値(uShort型追加)
    /// </summary>
    public static void WriteField(ChunkWriter _stream, uint ID, ushort? value)
    {
        if (value != null)
        {
            _stream.btq(new Tag(ID));
            _stream.btq(value.Value);
        }
    }

    /// <summary>
    /// byte値(bool型追加)
    /// </summary>
    public static void WriteField(ChunkWriter _stream, uint ID, bool? value)
    {
        if (value != null)
        {
            _stream.btq(new Tag(ID));
            _stream.btq(value.Value);
        }
    }

    /// <summary>
    /// byte値(bool型追加)
    /// </summary>
    public static void WriteField(ChunkWriter _stream, uint ID, bool value)
    {
        // There is no null check here: the id and value are always written, even for false.
        _stream.btq(new Tag(ID));
        _stream.btq(value);
    }

    /// <summary>
    /// byte値(VariableByteIntegerの値追加．これを使用するとき，特に値の範囲指定がある場合は必ずクラス内で値検査を行うこと)
    /// </summary>
    public static void WriteField(ChunkWriter _stream, uint ID, Tag value)
    {
        // Writes the Tag as given, so any range rule for the value must be checked by the caller
        // first.
        _stream.btq(new Tag(ID));
        _stream.btq(value);
    }

    /// <summary>
    /// byte値(Int[]型追加)
    /// </summary>
    public static void WriteField(ChunkWriter _stream, uint ID, int[] value)
    {
        // Null arrays and zero-length arrays are both skipped.
        if (value != null && value.Length > 0)
        {
            _stream.btq(new Tag(ID));
            _stream.btq(value);
        }
    }
    /// <summary>
    /// byte値(double数値レンジの値追加)
    /// </summary>
    public static void WriteField(ChunkWriter _stream, uint ID, AlroliaValueRange<double> value)
    {
        if (value != null)
        {
            _stream.btq(new Tag(ID));
            // Min is written before Max, both after the id.
            _stream.btq(value.Min);
            _stream.btq(value.Max);
        }
    }

    /// <summary>
    /// byte値(Dictionaly(string,string)型追加)
    /// </summary>
    public static void WriteField(ChunkWriter _stream, uint ID, Dictionary<string, string> value)
    {
        if (value != null && value.Count > 0)
        {
            _stream.btq(new Tag(ID));
            _stream.btq(JoinDictionary(value), System.Text.Encoding.UTF8);
        }
    }
    /// <summary>
    /// 文字列追加のためのDictionary型の文字列への変換メソッド
    /// </summary>
    public static string JoinDictionary(Dictionary<string, string> data)
    {
        // For example, {"a":"1", "b":"2"} becomes "a␟1␞b␟2", in the dictionary's enumeration
        // order. Keys or values that contain either symbol are not escaped.
        return string.Join(
                RecordSeparatorSymbol.ToString(), // 連結時の区切り文字
                data.Select(p => string.Format(@"{0}{1}{2}", p.Key, UnitSeparatorSymbol, p.Value)).ToArray()
            );
    }

    /// <summary>
    /// 文字列からDictionary型への変換メソッド
    /// </summary>
    public static Dictionary<string, string> ParseDictionary(string data)
    {
        if (string.IsNullOrEmpty(data))
        {
            return new Dictionary<string, string>();
        }
        // Segments that are empty or do not split into exactly two parts are dropped. So "a␟1␞␞b"
        // yields only a→1, and a value that contains ␟ loses its whole entry.
        var items = data.Split(RecordSeparatorSymbol)
        .Select(d =>
        {
            if (string.IsNullOrEmpty(d))
            {
                return null;
            }
            else
            {
                var list = d.Split(UnitSeparatorSymbol); //'␟'で区切る
                if (list.Length != 2)
                {
                    return null;
                }
                else
                {
                    return new Pair<string, string>(list[0], list[1]);
                }
            }
        })
        .Where(i => i != null);

        if (items != null && items.Count() > 0)
        {
            // ToDictionary throws ArgumentException when two kept segments share a key, as in
            // "a␟1␞a␟2".
            return items.ToDictionary(key => key.First(), value => value.Second());
        }
        else
        {
            return new Dictionary<string, string>();
        }
    }
    /// <summary>
    /// 文字列からDictionary型への変換メソッド
    /// </summary>
    public static Dictionary<string, string> ParseDelimitedDictionary(string data)
    {
        // Null input, empty input and input with no valid pairs all return an empty dictionary; an
        // empty string splits into one empty segment, which is dropped.
        if (data != null)
        {
            // Follows the same rules as ParseDictionary but splits on the raw control characters,
            // so text built by JoinDictionary does not parse here.
            var items = data.Split(RecordSeparator).Select(datum =>
            {
                if (string.IsNullOrEmpty(datum))
                {
                    return null;
                }
                else
                {
                    var list = datum.Split(UnitSeparator);
                    if (list.Length != 2)
                    {
                        return null;
                    }
                    else
                    {
                        return new Pair<string, string>(list[0], list[1]);
                    }
                }
            })
            .Where(i => i != null);

            if (items != null && items.Count() > 0)
            {
                return items.ToDictionary(key => key.First(), value => value.Second());
            }
        }
        return new Dictionary<string, string>();
    }
    /// <summary>
    /// md5を求めるためのメソッド
    /// </summary>
    public static string ComputeMd5Hash(string data)
    {
        byte[] destBytes = System.Text.Encoding.UTF8.GetBytes(data);
        var md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
        var buffer = md5.ComputeHash(destBytes);
        md5.Dispose();
        // Returns 32 uppercase hex digits with the dashes from BitConverter removed; null data
        // throws from GetBytes.
        return BitConverter.ToString(buffer).ToUpper().Replace("-", string.Empty);
    }
}
