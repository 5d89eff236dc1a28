/*
 * Runs the converter host's non-public static Main in the same process and checks its exit code
 * and printed text. In each run shown here the host returns 2 and prints one serialized exception,
 * which ExceptionSerializer.DeserializeException turns back into the thrown type. Run swaps the
 * process-wide Console.Out for a StringWriter and restores it afterwards. The remaining tests call
 * the serializer directly: one round-trips an exception with its inner exception, and one splits
 * and joins the separator-delimited dictionary text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Telrarel.Hive.Exceptions;
using Xunit;

public class HostTests
{
    private static (int code, string output) Run(params string[] args)
    {
        // Program is found in the assembly that defines HelpRequest, and Main is looked up as
        // non-public static. Its single string[] parameter is why args is wrapped once more in an
        // object[] for Invoke.
        var main = typeof(HelpRequest).Assembly.GetType("Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            // The captured text is trimmed so that the newline after the serialized exception does
            // not reach DeserializeException.
            return ((int)main.Invoke(null, new object[] { args }), output.ToString().Trim());
        }
        finally
        {
            // This runs in finally so that a Main that throws (Invoke wraps that in
            // TargetInvocationException) does not leave later console writes going into this
            // StringWriter.
            Console.SetOut(console);
        }
    }

    [Fact]
    public void ConvertsTheExampleAndSerializesWhereItStops()
    {
        var dir = Directory.CreateTempSubdirectory("host").FullName;
        var src = Path.Combine(dir, "example.mzXML");
        File.WriteAllText(src, "<mzXML/>");
        var (code, output) = Run(src, Path.Combine(dir, "example.hmd"));
        Assert.Equal(2, code);
        // The mzXML plug-in stops where the .hmd signature, a hidden string, is written.
        Assert.Contains("'HiveFileHeader'", Assert.IsType<TypeInitializationException>(ExceptionSerializer.DeserializeException(output)).Message);
        Directory.Delete(dir, true);
    }

    [Fact]
    public void MissingInputGivesTheConvertersErrorSerialized()
    {
        // This path is expected not to exist, and the converter's message must name it.
        var (code, output) = Run("/no/such/file.mzXML", Path.Combine(Path.GetTempPath(), "out.hmd"));
        Assert.Equal(2, code);
        var ex = Assert.IsType<HmdConverterException>(ExceptionSerializer.DeserializeException(output));
        Assert.Contains("/no/such/file.mzXML", ex.Message);
    }

    [Fact]
    public void ExceptionRoundTripKeepsTypeMessageAndInner()
    {
        var text = ExceptionSerializer.SerializeException(new HmdConverterException("outer", new InvalidOperationException("inner")));
        var back = Assert.IsType<HmdConverterException>(ExceptionSerializer.DeserializeException(text));
        Assert.Equal("outer", back.Message);
        Assert.Equal("inner", Assert.IsType<InvalidOperationException>(back.InnerException).Message);
    }

    [Fact]
    public void DictionaryTextSplitsIntoPairsAndSkipsBrokenItems()
    {
        string Item(string k, string v) => k + ExceptionSerializer.FieldSeparator + v;
        // Four records are joined with RecordSeparator: two well-formed pairs, one item without a
        // FieldSeparator, and an empty one. Only a and b survive.
        var text = string.Join(ExceptionSerializer.RecordSeparator.ToString(), Item("a", "1"), "broken", "", Item("b", "2"));
        Assert.Equal(new Dictionary<string, string> { ["a"] = "1", ["b"] = "2" }, ExceptionSerializer.SplitDictionary(text));
        // Null text gives an empty dictionary rather than an exception.
        Assert.Empty(ExceptionSerializer.SplitDictionary(null));
        // Joining formats each pair with a hidden string, and no string resource is shipped.
        Assert.Throws<NullReferenceException>(() => ExceptionSerializer.JoinDictionary(new Dictionary<string, string> { ["a"] = "1" }));
    }

    [Fact]
    public void AskingForHelpSerializesWhereItStops()
    {
        // The help text is made of hidden strings: asking for help stops at its first, a format string.
        var (code, output) = Run("-h");
        Assert.Equal(2, code);
        Assert.IsType<NullReferenceException>(ExceptionSerializer.DeserializeException(output));
    }
}
