/*
 * Builds and prints the command-line usage text. BuildHelpText starts with a header holding the
 * product name and the executing assembly's version. It then adds groups of option rows, laid out
 * by AppendRow in a fixed-width name column and separated by blank lines, and ends with contact
 * lines that splice in the support address and the website. All visible text comes from
 * StringLookup, so the static fields and every row are resolved through its cache when first used.
 * TryShowHelp is the entry point, and it prints only when the request asks for help.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using Telrarel.Hive.DataAccess;

public static class HelpWriter
{
    /// <summary>
    /// These are resolved once, when the class is first touched. They are not readonly, so other
    /// code in the assembly may reassign them before help is built.
    /// </summary>
    internal static string ProductName = StringLookup.GetString(1321044330);
    internal static string SupportEmail = StringLookup.GetString(1321044327);
    internal static string WebsiteUrl = StringLookup.GetString(1321044349);

    /// <summary>
    /// Every name passed to AppendRow must be at most this long, or the padding count goes
    /// negative.
    /// </summary>
    private static readonly int ColumnWidth = 33; // A length of display item name at column.

    /// <summary>
    /// Returns true after printing so the caller can stop normal processing, and returns false
    /// without printing anything otherwise.
    /// </summary>
    public static bool TryShowHelp(HelpRequest request)
    {
        if (request.IsHelpRequested())
        {
            PrintHelp();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Show help message.
    /// </summary>
    public static void PrintHelp()
    {
        Console.WriteLine(BuildHelpText());
    }

    /// <summary>
    /// 使用方法等表示する文章の作成
    /// </summary>
    public static string BuildHelpText()
    {
        // Rows must be appended in display order, because AppendRow writes straight into this
        // builder and the blank lines between groups depend on that sequence.
        var builder = new StringBuilder();
        // The version is read from the executing assembly, so the printed version is that of the
        // host rather than of any library it loads.
        var version = Assembly.GetExecutingAssembly().GetName().Version;
        builder.AppendLine(string.Format(StringLookup.GetString(1321044234), ProductName, version));
        builder.AppendLine(StringLookup.GetString(1321044228));
        builder.AppendLine();
        builder.AppendLine();
        builder.AppendLine(ProductName + StringLookup.GetString(1321044256));
        builder.AppendLine();
        AppendRow(builder, StringLookup.GetString(1321044380), new[] { StringLookup.GetString(1321044397) });
        AppendRow(builder, StringLookup.GetString(1321044074), new[] { StringLookup.GetString(1321044080), StringLookup.GetString(1321044005) });
        builder.AppendLine();
        AppendRow(builder, StringLookup.GetString(1321044221), new[] { StringLookup.GetString(1321044103) });
        AppendRow(builder, StringLookup.GetString(1321044810), new[] { StringLookup.GetString(1321044828), StringLookup.GetString(1321044750) });
        AppendRow(builder, StringLookup.GetString(1321044936), new[] { StringLookup.GetString(1321044954) });
        AppendRow(builder, StringLookup.GetString(1321044979), new[] { StringLookup.GetString(1321044877) });
        AppendRow(builder, StringLookup.GetString(1321044902), new[] { StringLookup.GetString(1321044913) });
        AppendRow(builder, StringLookup.GetString(1321044587), new[] { StringLookup.GetString(1321044603) });
        builder.AppendLine();
        AppendRow(builder, StringLookup.GetString(1321044498), new[] { StringLookup.GetString(1321044536) + SupportEmail + StringLookup.GetString(1321044700) });
        AppendRow(builder, StringLookup.GetString(1321044718), new[] { StringLookup.GetString(1321044618) + SupportEmail + StringLookup.GetString(1321044653) });
        AppendRow(builder, StringLookup.GetString(1321045338), new[] { StringLookup.GetString(1321045350) });
        AppendRow(builder, StringLookup.GetString(1321045282), new[] { StringLookup.GetString(1321045454) });
        builder.AppendLine();
        AppendRow(builder, StringLookup.GetString(1321045386), new[] { StringLookup.GetString(1321045421), StringLookup.GetString(1321045001), StringLookup.GetString(1321045192), StringLookup.GetString(1321045237), StringLookup.GetString(1321045832) });
        AppendRow(builder, StringLookup.GetString(1321045771), new[] { StringLookup.GetString(1321045778), StringLookup.GetString(1321045996) });
        builder.AppendLine();
        AppendRow(builder, StringLookup.GetString(1321045930), new[] { StringLookup.GetString(1321045921) });
        builder.AppendLine();
        builder.AppendLine();
        builder.AppendLine(StringLookup.GetString(1321045940));
        builder.AppendLine(StringLookup.GetString(1321045573) + SupportEmail + StringLookup.GetString(1321045619) + WebsiteUrl + StringLookup.GetString(1321045511));
        builder.AppendLine(ProductName + StringLookup.GetString(1321045550));
        builder.AppendLine();
        builder.AppendLine(StringLookup.GetString(1321045552) + SupportEmail + StringLookup.GetString(1321045730));
        builder.AppendLine(ProductName + StringLookup.GetString(1321045658));
        builder.AppendLine();
        builder.AppendLine(StringLookup.GetString(1321042250) + SupportEmail + StringLookup.GetString(1321042291));
        builder.AppendLine(ProductName + StringLookup.GetString(1321042191) + WebsiteUrl);
        return builder.ToString();
    }

    /// <summary>
    /// Pads name with spaces to ColumnWidth and puts the first description line on the same row,
    /// while each later line starts a new row indented by the full width. For a 5-character name,
    /// 28 spaces follow it. A name longer than 33 characters makes new string throw
    /// ArgumentOutOfRangeException. With an empty lines array no newline is written, so the next
    /// row continues on the same line.
    /// </summary>
    public static void AppendRow(StringBuilder builder, string name, string[] lines)
    {
        var nameLength = name.Length;
        if (name.Length == 0)
        {
            builder.Append(new string(' ', HelpWriter.ColumnWidth));
        }
        else
        {
            builder.Append(name);
            builder.Append(new string(' ', HelpWriter.ColumnWidth - nameLength));
        }

        var index = 0;
        if (lines.Length > index)
        {
            builder.AppendLine(lines[index++]);
        }
        while (lines.Length > index)
        {
            builder.Append(new string(' ', HelpWriter.ColumnWidth));
            builder.AppendLine(lines[index++]);
        }
    }
}
