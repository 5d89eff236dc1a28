/*
 * Converts full paths between a prefixed long form and an ordinary form. RemoveLongPathPrefix
 * strips a prefix from resolved paths, while AddLongPathPrefix adds one only to paths of 260
 * characters or more, and both use IsDriveRootedPath to decide when a drive-letter path may stand
 * bare.
 */
using System;

static class LongPathHelper
{
	public static string RemoveLongPathPrefix(string path)
	{
		if (string.IsNullOrWhiteSpace(path))
		{
			return path;
		}

		// The path is resolved first, so relative input is matched and rewritten in its absolute
		// form.
		path = System.IO.Path.GetFullPath(path);
		if (path.StartsWith(ResourceStrings.GetString(-465564591), StringComparison.OrdinalIgnoreCase))
		{
			return ResourceStrings.GetString(-465564640) + path.Substring(8);
		}
		if (path.StartsWith(ResourceStrings.GetString(-465564615), StringComparison.OrdinalIgnoreCase))
		{
			// Drops four characters, but keeps the shorter form only when what remains begins with
			// a letter, colon and slash, such as C:\data.
			string withoutPrefix = path.Substring(4);
			if (IsDriveRootedPath(withoutPrefix))
			{
				return withoutPrefix;
			}

			return path;
		}

		return path;
	}

	public static string AddLongPathPrefix(string path)
	{
		if (string.IsNullOrWhiteSpace(path))
		{
			return path;
		}

		path = System.IO.Path.GetFullPath(path);
		// Paths under 260 characters come back resolved but unprefixed.
		if (path.Length < 260)
		{
			return path;
		}

		if (path.StartsWith(ResourceStrings.GetString(-465564615), StringComparison.OrdinalIgnoreCase) || path.StartsWith(ResourceStrings.GetString(-465564660), StringComparison.OrdinalIgnoreCase) || path.StartsWith(ResourceStrings.GetString(-465564669), StringComparison.OrdinalIgnoreCase))
		{
			return path;
		}

		if (path.StartsWith(ResourceStrings.GetString(-465564640), StringComparison.Ordinal))
		{
			return ResourceStrings.GetString(-465564591) + path.Substring(2);
		}

		if (IsDriveRootedPath(path))
		{
			return ResourceStrings.GetString(-465564615) + path;
		}

		return path;
	}

	private static bool IsDriveRootedPath(string path)
	{
		return path.Length >= 3 && char.IsLetter(path[0]) && path[1] == ':' && (path[2] == '\\' || path[2] == '/');
	}
}
