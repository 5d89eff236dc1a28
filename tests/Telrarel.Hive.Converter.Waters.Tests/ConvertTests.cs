using System;
using System.IO;
using Telrarel.ALROLIA.Common;
using Telrarel.Hive.Converter;
using Xunit;

public class ConvertTests
{
    // The run opens the session and writes the file header, then stops at the first hidden string:
    // ConfigReader's parameter-file name (ResourceLoader), whose failure the error mapping turns into
    // a MessageStore lookup (hidden too). The tests in ReaderTests begin behind that point.
    [Fact]
    public void ConvertWritesTheHeaderThenStopsAtTheHiddenStrings()
    {
        var dest = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".hmd");
        var converter = new WatersConverter { ConversionOptions = new WatersConversionOptions { FileFormatVersion = 3 } };
        var ex = Assert.Throws<TypeInitializationException>(() => converter.Convert(RawFolder.Write(), dest));
        Assert.Equal(typeof(MessageStore).FullName, ex.TypeName);
        Assert.True(new FileInfo(dest).Length > 0);
    }
}
