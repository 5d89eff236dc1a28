// Stand-in for the ABFCvt conversion server (ABFCvt_Server4*), the outside program that
// Telrarel.ABFCvt.ABFCvtClientProc starts with a pipe name and talks to over that named pipe.
// It speaks the client's tab-separated line protocol and converts the stand-in raw format
// (".tcs", RawFileType.TestConversionServer) into a BRANOTOR file with BRANOTORConvert_Writer.
//
// .tcs format, one text line each:
//   sample <name>                                   file name stored in the measurement header
//   function <no> <type number> <description>       starts a function (BRANOTOR_FUNC_TYPE value)
//   <scan> <rt min> <ms level> <+|-> <mz>:<int> ...  one spectrum of the current function
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using Telrarel.BRANOTOR;
using Telrarel.BRANOTOR.XtraData;

static class Program
{
    static int Main(string[] args)
    {
        using var pipe = new NamedPipeServerStream(args[0], PipeDirection.InOut);
        pipe.WaitForConnection();
        using var reader = new StreamReader(pipe);
        using var writer = new StreamWriter(pipe) { AutoFlush = true };
        try
        {
            writer.WriteLine("MODE\tREADY");
            while (true)
            {
                writer.WriteLine("CONVERT");
                string line = reader.ReadLine();
                if (line == null) return 0;             // the client has no task left
                var flags = new Dictionary<string, string>();
                var sources = new List<string>();
                string dest = null;
                while ((line = reader.ReadLine()) != null && line != "TASK\tSTART")
                {
                    string[] f = line.Split('\t');
                    if (f[0] == "FLAG") { string[] kv = f[1].Split(' '); flags[kv[0]] = kv[1]; }
                    else if (f[0] == "SOURCE") sources.Add(f[1]);
                    else if (f[0] == "DESTINATION") dest = f[1];
                }
                if (line == null) return 0;
                Convert(writer, flags, sources, dest);
            }
        }
        catch (IOException)
        {
            return 0;                                   // the client closed the pipe
        }
    }

    static void Convert(StreamWriter writer, Dictionary<string, string> flags, List<string> sources, string dest)
    {
        writer.WriteLine("COMMAND\tCOMPLETE\tTRUE");
        var opt = BRANOTOR_OUTFILE_OPTIONS.Nothing;
        if (flags["multimeasure"] == "TRUE") opt |= BRANOTOR_OUTFILE_OPTIONS.MultiMeasure;
        if (flags["hasnote"] == "TRUE") opt |= BRANOTOR_OUTFILE_OPTIONS.Annotated;
        if (flags["outwrite"] == "TRUE") opt |= BRANOTOR_OUTFILE_OPTIONS.Overwrite;
        if (flags["overwrite"] == "TRUE") opt |= BRANOTOR_OUTFILE_OPTIONS.Append;
        try
        {
            using var bw = new BRANOTORConvert_Writer(dest, opt);
            bw.StartWriter();
            for (int i = 0; i < sources.Count; i++)
            {
                writer.WriteLine("COMMAND\tFILE\t" + sources[i]);
                WriteMeasurement(bw, sources[i]);
                bw.CompleteWriter("ProductIonAdditionalInfo", new ProductIonAdditionalInfoByScanNumDictCollection());
                writer.WriteLine("COMMAND\tPERCENT\t" + (100 * (i + 1) / sources.Count));
            }
        }
        catch (Exception ex)
        {
            writer.WriteLine("REPORT\tERRORMES\t" + ex.Message.Replace('\n', ' ').Replace('\t', ' '));
        }
        writer.WriteLine("COMMAND\tCOMPLETE\tFALSE");
    }

    static void WriteMeasurement(BRANOTORConvert_Writer bw, string source)
    {
        var header = bw.StartMeasurementHeader();
        header.OriginalPath = source;
        header.DataFileName = Path.GetFileName(source);
        bool bodyStarted = false;
        foreach (string text in File.ReadAllLines(source))
        {
            string[] f = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (f.Length == 0) continue;
            if (f[0] == "sample") { header.DataFileName = f[1]; continue; }
            if (!bodyStarted) { bw.StartMeasurementBody(); bodyStarted = true; }
            if (f[0] == "function")
            {
                bw.StartNewFunction(int.Parse(f[1]), (BRANOTOR_FUNC_TYPE)byte.Parse(f[2]), string.Join(" ", f, 3, f.Length - 3));
                continue;
            }
            var spectrum = new BRANOTOR_Spectrum
            {
                ScanNum = uint.Parse(f[0]),
                RTmin = double.Parse(f[1], CultureInfo.InvariantCulture),
                MsLevel = uint.Parse(f[2]),
                Polarity = f[3][0],
            };
            var peaks = new List<double[]>();
            for (int i = 4; i < f.Length; i++)
            {
                string[] p = f[i].Split(':');
                peaks.Add(new[] { double.Parse(p[0], CultureInfo.InvariantCulture), double.Parse(p[1], CultureInfo.InvariantCulture) });
            }
            spectrum.AssignRawSpectrum(peaks);
            bw.AddSpectrumData(spectrum);
        }
        if (!bodyStarted) bw.StartMeasurementBody();
    }
}
