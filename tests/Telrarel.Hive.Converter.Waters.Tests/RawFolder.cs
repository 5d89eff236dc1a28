/*
 * Builds raw folders for the reader tests. Default describes five functions with their scans, MRM
 * transitions and a channel. Write puts any such text into a new folder and returns the folder's
 * path.
 */
using System;
using System.IO;

/// <summary>Writes a raw folder in the MassLynxRaw stand-in's text format (see stubs/MassLynxRaw).</summary>
internal static class RawFolder
{
    /// <summary>
    /// The tests open functions by their position, 0 to 4, so inserting a function before the end
    /// shifts every later index.
    /// </summary>
    internal const string Default =
        "acquisition 0\n" +
        "function 200 108 1 100 1000\n" +                       // MS ES+ continuum
        "scan 0.5 5 100 0 100.1 10 100.2 30 100.3 10 100.4 0\n" +
        "scan 1.0 5 200 0 200.1 20 200.2 40 200.3 20 200.4 0\nitem 462 4\n" +
        "function 211 108 0 50 800\n" +                         // MS2 ES+ centroid
        "scan 0.6 2 150 5 250 6\nitem 477 445.5\n" +
        "function 209 109 0 0 0\nmrm 500.3 200.1\nmrm 600.4 300.2\n" + // MRM ES-
        "scan 0.7 2 500.3 11 600.4 22\nscan 1.2 2 500.3 33 600.4 44\n" +
        "function 201 108 0 0 0\n" +                            // SIR ES+
        "scan 0.8 2 300.5 1 400.5 2\nscan 1.3 1 300.5 3\n" +
        "function 212 108 0 200 400\n" +                        // DAD
        "scan 0.9 3 200 1 300 2 400 3\n" +
        "channel mAU UV 254\npoint 0.1 5\npoint 0.2 6\n";

    internal static string Write(string text = Default)
    {
        // A new GUID on each call keeps folders apart, so tests never share or overwrite one;
        // nothing here deletes the folder afterwards.
        var dir = Path.Combine(Path.GetTempPath(), "w" + Guid.NewGuid().ToString("N") + ".raw");
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "MassLynxRaw.txt"), text);
        return dir;
    }
}
