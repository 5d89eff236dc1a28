using System;
using System.Linq;
using Telrarel.Hive.Converter;

/// <summary>
/// The command-line start: converts the source given first into the .hmd given second (an existing
/// destination is overwritten) and prints the outcome as ExceptionSerializer's text.
/// </summary>
internal static class Program
{
    private static int Main(string[] args)
    {
        try
        {
            if (HelpWriter.TryShowHelp(new HelpRequest(args)))
            {
                return 0;
            }
            var converter = new HmdConverter();
            converter.SetFiles(args[0], args[1], true);
            converter.Convert();
            Console.WriteLine(ExceptionSerializer.SerializeConversionStatuses(converter.ConversionStatuses));
            return converter.ConversionStatuses.Any(s => s.ConversionResultSeverestType == ConversionResultTypes.ErrorOccurred) ? 1 : 0;
        }
        catch (Exception e)
        {
            Console.WriteLine(ExceptionSerializer.SerializeException(e));
            return 2;
        }
    }
}

/// <summary>
/// The command line as HelpWriter reads it: help is asked for with no arguments, or with -h,
/// --help, /? or -? first.
/// </summary>
public sealed class HelpRequest
{
    private readonly string[] args;

    public HelpRequest(string[] args)
    {
        this.args = args;
    }

    public bool IsHelpRequested()
    {
        return args.Length < 2 || new[] { "-h", "--help", "/?", "-?" }.Contains(args[0]);
    }
}
