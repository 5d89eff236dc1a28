/*
 * Holds the format version, which starts at 3 and changes only through UpdateFormatVersion, and a
 * version text built once in the static constructor as Major.Minor.Build of
 * VersionChecker.GetRequiredVersion.
 */
using System;

internal static class VersionInfo
{
	private static int formatVersion;
	private static string versionText;

	static VersionInfo()
	{
		formatVersion = 3;
		SetVersionText(BuildVersionText());
	}

	public static int GetFormatVersion()
	{
		return formatVersion;
	}

	private static void SetFormatVersion(int value)
	{
		formatVersion = value;
	}

	public static string GetVersionText()
	{
		return versionText;
	}

	private static void SetVersionText(string value)
	{
		versionText = value;
	}

	public static void UpdateFormatVersion(int value)
	{
		// Setting the same value again does nothing; the version text is never rebuilt.
		if (value == GetFormatVersion()) return;
		SetFormatVersion(value);
	}

	internal static string BuildVersionText()
	{
		Version version = VersionChecker.GetRequiredVersion();
		return string.Format("{0}.{1}.{2}", version.Major, version.Minor, version.Build);
	}
}
