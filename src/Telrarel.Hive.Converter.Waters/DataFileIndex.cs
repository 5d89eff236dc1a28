/*
 * Builds an in-memory index of page texts from the data files in one directory, filled entirely by
 * the constructor. LoadFiles walks the directory's top level and keeps only the paths the name
 * pattern matches. It takes the number captured by the pattern's first group as the file key and
 * passes each path to LoadFile, which checks the fixed layout and reads every page as text into a
 * map from file number to page index to text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Telrarel.ALROLIA.Common;

internal sealed class DataFileIndex
{
    private Dictionary<int, Dictionary<int, string>> _pages;
    internal string Directory;
    /// <summary>
    /// Matched case-insensitively against the full path that Directory.GetFiles returns; group 1
    /// must capture the file number.
    /// </summary>
    private Regex _fileNamePattern = new Regex(ResourceLoader.GetString(1856650592), RegexOptions.IgnoreCase);

    internal DataFileIndex(string directory)
    {
        Directory = directory;
        // The map must exist before LoadFiles runs, because LoadFiles adds to it through GetPages.
        SetPages(new Dictionary<int, Dictionary<int, string>>());
        LoadFiles();
    }

    internal Dictionary<int, Dictionary<int, string>> GetPages() => _pages;

    internal void SetPages(Dictionary<int, Dictionary<int, string>> value) => _pages = value;

    internal bool HasPage(int fileNumber, int page)
    {
        return GetPages().ContainsKey(fileNumber) && GetPages()[fileNumber].ContainsKey(page);
    }

    private void LoadFiles()
    {
        foreach (var file in System.IO.Directory.GetFiles(Directory, ResourceLoader.GetString(1856650569), SearchOption.TopDirectoryOnly))
        {
            var match = _fileNamePattern.Match(file);
            if (!match.Success)
            {
                continue;
            }

            var fileNumber = int.Parse(match.Groups[1].Value);
            // A second file that yields the same number stops loading with an exception instead of
            // overwriting the first.
            if (GetPages().ContainsKey(fileNumber))
            {
                throw new RawDataAccessException(MessageStore.ALROLIA565007, null, string.Format(ResourceLoader.GetString(1856650565), fileNumber), null, ResourceLoader.GetString(1856650510), ResourceLoader.GetString(1856650518), 43);
            }

            // The entry is added before reading, so a file under 12 bytes still appears, with no
            // pages.
            GetPages().Add(fileNumber, new Dictionary<int, string>());
            LoadFile(file, fileNumber);
        }
    }

    private void LoadFile(string path, int fileNumber)
    {
        using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
        {
            var length = stream.Length;
            if (length < 12L)
            {
                return;
            }

            var header = new byte[12];
            stream.Read(header, 0, 12);
            var pageCount = BitConverter.ToInt32(header, 4);
            // The layout is a 12-byte header followed by pageCount pages of 1024 bytes. For 3
            // pages the file must be 12 + 3072 = 3084 bytes, or loading fails.
            long expectedLength = 12 + 1024 * pageCount;
            if (length != expectedLength)
            {
                throw new RawDataAccessException(MessageStore.ALROLIA565008, null, string.Format(ResourceLoader.GetString(1856650378), length, expectedLength, path), null, ResourceLoader.GetString(1856650318), ResourceLoader.GetString(1856650518), 58);
            }

            for (var page = 0; page < pageCount; page++)
            {
                var buffer = new byte[1024];
                stream.Read(buffer, 0, 1024);
                var textLength = 0;
                // The text ends at the first zero byte, or runs the full 1024 bytes when the page
                // has no zero byte.
                while (textLength < 1024 && buffer[textLength] != 0)
                {
                    textLength++;
                }

                var text = Encoding.ASCII.GetString(buffer, 0, textLength);
                GetPages()[fileNumber].Add(page, text);
            }
        }
    }
}
