/*
 * Loads key/value settings from a file named Multiplexing_Func.ini in a given directory and serves
 * them by key. The constructor checks for the file and parses it only if it exists, so a missing
 * file makes every lookup return null. Parsing keeps only lines containing key = {value}. The
 * numbered GetSettingNN methods are fixed-key shortcuts onto GetSetting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

internal sealed class ConfigFile
{
    private string _multiplexingFuncFilePath;
    private string directory;
    private bool exists;
    private Dictionary<string, string> dics = new Dictionary<string, string>();
    /// <summary>
    /// Captures a word key and the comma-separated word list inside braces, with optional spaces
    /// around '='. Example: "TRN = {A,B}" yields key TRN and value A,B. The match does not have to
    /// start at the beginning of the line.
    /// </summary>
    private Regex regex = new Regex("([\\d\\w]+)[\\s]*=[\\s]*\\{([\\w,]+)\\}");
    /// <summary>
    /// Parsing happens once, here; the file is not read again, so later edits to it are not seen by
    /// this instance.
    /// </summary>
    internal ConfigFile(string directory)
    {
        SetDirectory(directory);
        _multiplexingFuncFilePath = Path.Combine(GetDirectory(), "Multiplexing_Func.ini");
        SetExists(File.Exists(_multiplexingFuncFilePath));

        if (!Exists())
        {
            return;
        }

        ReadFile();
    }

    internal string GetDirectory() { return directory; }
    private void SetDirectory(string directory) { this.directory = directory; }

    internal bool Exists() { return exists; }
    private void SetExists(bool exists) { this.exists = exists; }

    internal string GetSetting01()
    {
        return GetSetting("TRN");
    }

    internal string GetSetting02()
    {
        return GetSetting("TRE");
    }

    internal string GetSetting03()
    {
        return GetSetting("SFT");
    }

    internal string GetSetting04()
    {
        return GetSetting("SRE");
    }

    internal string GetSetting05()
    {
        return GetSetting("SRN");
    }

    internal string GetSetting06()
    {
        return GetSetting("SRB");
    }

    internal string GetSetting07()
    {
        return GetSetting("FRO");
    }

    internal string GetSetting08()
    {
        return GetSetting("MON");
    }

    internal string GetSetting09()
    {
        return GetSetting("MTN");
    }

    internal string GetSetting10()
    {
        return GetSetting("NoW");
    }

    internal string GetSetting11()
    {
        return GetSetting("RSY");
    }

    internal string GetSetting12()
    {
        return GetSetting("SRY");
    }

    internal string GetSetting13()
    {
        return GetSetting("RSZ");
    }

    internal string GetSetting14()
    {
        return GetSetting("TID");
    }

    internal string GetSetting15()
    {
        return GetSetting("CoU");
    }

    internal string GetSetting16()
    {
        return GetSetting("PCA");
    }

    internal string GetSetting(string key)
    {
        if (!Exists())
        {
            return null;
        }

        // Keys use the default ordinal Dictionary comparison, so "NoW" and "NOW" are different
        // keys.
        if (!dics.ContainsKey(key))
        {
            return null;
        }

        return dics[key];
    }

    private void ReadFile()
    {
        FileStream fs = new FileStream(_multiplexingFuncFilePath, FileMode.Open, FileAccess.Read);

        using (StreamReader reader = new StreamReader(fs, System.Text.Encoding.UTF8))
        {
            // Reads until Peek reports no further character. Lines that do not match the pattern
            // are skipped without error.
            while (0 < reader.Peek())
            {
                string line = reader.ReadLine().Trim();
                var match = regex.Match(line);
                if (match.Success)
                {
                    var key = match.Groups[1].Value;
                    var item = match.Groups[2].Value.Trim();
                    // Indexer assignment lets a later line with the same key replace the earlier
                    // value instead of throwing.
                    dics[key] = item;
                }
            }
        }
    }
}
