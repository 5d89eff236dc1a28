/*
 * Extension helpers for the converter: Windows short-path lookup through kernel32, a per-character
 * byte-range check, and mapping of missing-file and missing-DLL exceptions to a resource name. It
 * also holds null-tolerant ForEach, float-to-double conversion that reports a power-of-ten scale,
 * and big-endian reads from byte arrays. Each big-endian reader checks the remaining length,
 * copies the needed bytes, reverses them and hands them to BitConverter, which reads in host
 * order, so the results are big-endian on little-endian hosts. Failed path lookups and short reads
 * raise RawDataAccessException.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Telrarel.ALROLIA.Common;

internal static class Extensions
{
	[DllImport("kernel32", EntryPoint = "GetShortPathName", SetLastError = true, CharSet = CharSet.Auto)]
	private static extern int GetShortPathName(string longPath, StringBuilder shortPath, int bufferSize);

	internal static string ToShortPath(this string path)
	{
		// Paths with this prefix are expanded to a full path first, and that expanded form is what
		// gets returned when no short name exists.
		if (path.StartsWith(ResourceStrings.GetString(-465567680)))
		{
			path = Path.GetFullPath(path);
		}
		// The buffer holds 260 characters, the classic Windows MAX_PATH. A zero return from
		// GetShortPathName means the call failed and is turned into an exception.
		StringBuilder stringBuilder = new StringBuilder(260);
		if (GetShortPathName(path, stringBuilder, stringBuilder.Capacity) == 0)
		{
			throw new RawDataAccessException(MessageStore.ALROLIA501001, null, null, new Win32Exception(ResourceStrings.GetString(-465567656) + path), ResourceStrings.GetString(-465567689), ResourceStrings.GetString(-465567742), 121);
		}
		string text = stringBuilder.ToString();
		// If the short form names neither an existing file nor an existing directory, the possibly
		// expanded input path is returned instead.
		if (!File.Exists(text) && !Directory.Exists(text))
		{
			return path;
		}
		return text;
	}

	internal static bool IsAscii(this string value)
	{
		// Each char must equal its own low byte, so any char above 0xFF fails; an empty string
		// returns true.
		return value.All((char c) => (c & 0xFF) == c);
	}

	/// <summary>
	/// Returns true for any FileNotFoundException whose message matches the first pattern, even
	/// when no name below is chosen and resourceName stays null. It also returns true for a
	/// DllNotFoundException matching the second pattern; every other exception gives false. File
	/// names are compared in lower case: exact matches are tried first, then three prefix checks,
	/// each able to overwrite the previous one with the same value. A null FileName compares
	/// unequal to every name and fails every prefix check, so the result is true with a null name.
	/// </summary>
	internal static bool TryGetMissingResource(this Exception exception, out string resourceName)
	{
		resourceName = null;
		if (exception is FileNotFoundException fileNotFoundException && Regex.IsMatch(((Exception)fileNotFoundException).Message, ResourceStrings.GetString(-465567575)))
		{
			if (ResourceStrings.GetString(-465567377) != fileNotFoundException.FileName?.ToLower())
			{
				if (ResourceStrings.GetString(-465567363) != fileNotFoundException.FileName?.ToLower())
				{
					if (ResourceStrings.GetString(-465567421) != fileNotFoundException.FileName?.ToLower() && ResourceStrings.GetString(-465567442) != fileNotFoundException.FileName?.ToLower())
					{
						bool? valueOrDefault = fileNotFoundException.FileName?.ToLower()?.StartsWith(ResourceStrings.GetString(-465567254));
						if (valueOrDefault.GetValueOrDefault())
						{
							resourceName = ResourceStrings.GetString(-465567459);
						}
						bool? valueOrDefault2 = fileNotFoundException.FileName?.ToLower()?.StartsWith(ResourceStrings.GetString(-465567235));
						if (valueOrDefault2.GetValueOrDefault())
						{
							resourceName = ResourceStrings.GetString(-465567459);
						}
						bool? valueOrDefault3 = fileNotFoundException.FileName?.ToLower()?.StartsWith(ResourceStrings.GetString(-465567284));
						if (valueOrDefault3.GetValueOrDefault())
						{
							resourceName = ResourceStrings.GetString(-465567459);
						}
					}
					else
					{
						resourceName = ResourceStrings.GetString(-465567459);
					}
				}
				else
				{
					resourceName = ResourceStrings.GetString(-465567476);
				}
			}
			else
			{
				resourceName = ResourceStrings.GetString(-465567425);
			}
			return true;
		}
		if (exception is DllNotFoundException dllNotFoundException && Regex.IsMatch(((Exception)dllNotFoundException).Message, ResourceStrings.GetString(-465567293)))
		{
			resourceName = ResourceStrings.GetString(-465567459);
			return true;
		}
		return false;
	}

	internal static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
	{
		// Silently does nothing when either the sequence or the action is null.
		if (source != null && action != null)
		{
			foreach (T item in source)
			{
				action(item);
			}
		}
	}

	internal static void ForEach<T>(this IEnumerable<T> source, Action<T, int> action)
	{
		if (source != null && action != null)
		{
			int num = 0;
			foreach (T item in source)
			{
				// The index starts at 0 and counts items in enumeration order.
				action(item, num++);
			}
		}
	}

	internal static List<T> WrapInList<T>(this T value)
	{
		List<T> list = new List<T>();
		// A null reference value still yields a one-element list holding null.
		list.Add(value);
		return list;
	}

	internal static string NullIfWhiteSpace(this string value)
	{
		// Null, empty and whitespace-only strings all become null; others are returned as they
		// are.
		if (!string.IsNullOrWhiteSpace(value))
		{
			return value;
		}
		return null;
	}

	public static AlroliaInstrumentManufacturers ParseManufacturer(this string text)
	{
		if (!string.IsNullOrWhiteSpace(text))
		{
			// Skip(2) leaves out the first two enum values in GetValues order. The first remaining
			// name found anywhere in text, ignoring case, wins, so an earlier name beats a later
			// one that also occurs. No match gives the default value, the same as blank text.
			return Enum.GetValues(typeof(AlroliaInstrumentManufacturers)).Cast<AlroliaInstrumentManufacturers>().Skip(2)
				.FirstOrDefault((AlroliaInstrumentManufacturers manufacturer) => 0 <= text.IndexOf(manufacturer.ToString(), StringComparison.OrdinalIgnoreCase));
		}
		return default(AlroliaInstrumentManufacturers);
	}

	/// <summary>
	/// decimals is the length of group 1 of the first pattern, and exponent is the integer in group
	/// 1 of the second. Each stays 0 when its pattern misses, and the result is true if at least
	/// one pattern matched.
	/// </summary>
	private static bool TryGetNumberParts(string text, out int decimals, out int exponent)
	{
		decimals = 0;
		exponent = 0;
		Match match = Regex.Match(text, ResourceStrings.GetString(-465567344));
		if (match.Success)
		{
			decimals = match.Groups[1].Value.Length;
		}
		Match match2 = Regex.Match(text, ResourceStrings.GetString(-465567134), RegexOptions.IgnoreCase);
		if (match2.Success)
		{
			exponent = int.Parse(match2.Groups[1].Value);
		}
		if (!match.Success)
		{
			return match2.Success;
		}
		return true;
	}

	internal static double ToDoubleWithScale(this float value, out int scale)
	{
		scale = 0;
		// The double is parsed from this default text in the same culture, so it carries the
		// float's short decimal form: 0.1f gives 0.1 rather than the float's exact binary value.
		string text = value.ToString();
		if (!TryGetNumberParts(text, out var decimals, out var exponent))
		{
			// The fallback formatting only feeds decimals and exponent; the returned double still
			// comes from the default text.
			TryGetNumberParts(value.ToString(ResourceStrings.GetString(-465565838)), out decimals, out exponent);
		}
		double result = double.Parse(text);
		// Worked example: 3 decimals and exponent 0 give scale -3; 2 decimals and exponent 5 give
		// scale 3.
		scale = exponent - decimals;
		return result;
	}

	internal static double ToDouble(this float value)
	{
		return value.ToDoubleWithScale(out _);
	}

	internal static double? ToNullableDouble(this float? value)
	{
		// A null input stays null instead of becoming 0.
		if (!value.HasValue)
		{
			return null;
		}
		return value.Value.ToDouble();
	}

	internal static short ReadInt16BigEndian(this byte[] bytes, int offset)
	{
		// Needs at least 2 bytes from offset to the end. For example, {0x01, 0x02} at offset 0
		// takes the fast path, reverses to {0x02, 0x01} and returns 258.
		if (bytes.Length - offset < 2)
		{
			throw new RawDataAccessException(MessageStore.ALROLIA501002, null, null, new ArgumentException(ResourceStrings.GetString(-465567157)), ResourceStrings.GetString(-465567189), ResourceStrings.GetString(-465567742), 266);
		}
		// The fast path reverses the whole array only when it is exactly the value's size, so Skip
		// and Take are not needed.
		if (offset == 0 && bytes.Length == 2)
		{
			return BitConverter.ToInt16(bytes.Reverse().ToArray(), 0);
		}
		return BitConverter.ToInt16(bytes.Skip(offset).Take(2).Reverse()
			.ToArray(), 0);
	}

	internal static ushort ReadUInt16BigEndian(this byte[] bytes, int offset)
	{
		// Same steps as the signed reader: {0xFF, 0xFE} reads as 65534 here, where
		// ReadInt16BigEndian gives -2.
		if (bytes.Length - offset < 2)
		{
			throw new RawDataAccessException(MessageStore.ALROLIA501003, null, null, new ArgumentException(ResourceStrings.GetString(-465567157)), ResourceStrings.GetString(-465567180), ResourceStrings.GetString(-465567742), 276);
		}
		if (offset == 0 && bytes.Length == 2)
		{
			return BitConverter.ToUInt16(bytes.Reverse().ToArray(), 0);
		}
		return BitConverter.ToUInt16(bytes.Skip(offset).Take(2).Reverse()
			.ToArray(), 0);
	}

	internal static int ReadInt32BigEndian(this byte[] bytes, int offset)
	{
		// Needs 4 bytes from offset; {0x00, 0x00, 0x01, 0x00} reads as 256.
		if (bytes.Length - offset < 4)
		{
			throw new RawDataAccessException(MessageStore.ALROLIA501004, null, null, new ArgumentException(ResourceStrings.GetString(-465567157)), ResourceStrings.GetString(-465567202), ResourceStrings.GetString(-465567742), 285);
		}
		if (offset == 0 && bytes.Length == 4)
		{
			return BitConverter.ToInt32(bytes.Reverse().ToArray(), 0);
		}
		return BitConverter.ToInt32(bytes.Skip(offset).Take(4).Reverse()
			.ToArray(), 0);
	}

	internal static uint ReadUInt32BigEndian(this byte[] bytes, int offset)
	{
		if (bytes.Length - offset < 4)
		{
			throw new RawDataAccessException(MessageStore.ALROLIA501005, null, null, new ArgumentException(ResourceStrings.GetString(-465567157)), ResourceStrings.GetString(-465566997), ResourceStrings.GetString(-465567742), 294);
		}
		if (offset == 0 && bytes.Length == 4)
		{
			return BitConverter.ToUInt32(bytes.Reverse().ToArray(), 0);
		}
		return BitConverter.ToUInt32(bytes.Skip(offset).Take(4).Reverse()
			.ToArray(), 0);
	}

	internal static long ReadInt64BigEndian(this byte[] bytes, int offset)
	{
		if (bytes.Length - offset < 8)
		{
			throw new RawDataAccessException(MessageStore.ALROLIA501006, null, null, new ArgumentException(ResourceStrings.GetString(-465567157)), ResourceStrings.GetString(-465566987), ResourceStrings.GetString(-465567742), 303);
		}
		if (offset == 0 && bytes.Length == 8)
		{
			return BitConverter.ToInt64(bytes.Reverse().ToArray(), 0);
		}
		return BitConverter.ToInt64(bytes.Skip(offset).Take(8).Reverse()
			.ToArray(), 0);
	}

	internal static ulong ReadUInt64BigEndian(this byte[] bytes, int offset)
	{
		if (bytes.Length - offset < 8)
		{
			throw new RawDataAccessException(MessageStore.ALROLIA501007, null, null, new ArgumentException(ResourceStrings.GetString(-465567157)), ResourceStrings.GetString(-465567010), ResourceStrings.GetString(-465567742), 312);
		}
		if (offset == 0 && bytes.Length == 8)
		{
			return BitConverter.ToUInt64(bytes.Reverse().ToArray(), 0);
		}
		return BitConverter.ToUInt64(bytes.Skip(offset).Take(8).Reverse()
			.ToArray(), 0);
	}

	internal static float ReadSingleBigEndian(this byte[] bytes, int offset)
	{
		// The 4 bytes are reversed as raw IEEE 754 bits, so {0x3F, 0x80, 0x00, 0x00} reads as
		// 1.0f.
		if (bytes.Length - offset < 4)
		{
			throw new RawDataAccessException(MessageStore.ALROLIA501008, null, null, new ArgumentException(ResourceStrings.GetString(-465567157)), ResourceStrings.GetString(-465567064), ResourceStrings.GetString(-465567742), 321);
		}
		if (offset == 0 && bytes.Length == 4)
		{
			return BitConverter.ToSingle(bytes.Reverse().ToArray(), 0);
		}
		return BitConverter.ToSingle(bytes.Skip(offset).Take(4).Reverse()
			.ToArray(), 0);
	}

	internal static double ReadDoubleBigEndian(this byte[] bytes, int offset)
	{
		if (bytes.Length - offset < 8)
		{
			// {0x3F, 0xF0, 0, 0, 0, 0, 0, 0} reads as 1.0.
			throw new RawDataAccessException(MessageStore.ALROLIA501009, null, null, new ArgumentException(ResourceStrings.GetString(-465567157)), ResourceStrings.GetString(-465567054), ResourceStrings.GetString(-465567742), 330);
		}
		if (offset == 0 && bytes.Length == 8)
		{
			return BitConverter.ToDouble(bytes.Reverse().ToArray(), 0);
		}
		return BitConverter.ToDouble(bytes.Skip(offset).Take(8).Reverse()
			.ToArray(), 0);
	}
}
