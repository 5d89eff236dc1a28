using System;
using System.IO;
using Telrarel.ALROLIA.Common;
using Telrarel.Hive.Converter;
using Xunit;

public class ConvertTests
{
    [Fact]
    public void ConvertRunsUntilTheHiddenStringLookup()
    {
        var src = RawFolder.Write();
        var dest = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".hmd");
        var converter = new WatersConverter { ConversionOptions = new WatersConversionOptions { FileFormatVersion = 3 } };
        var ex = Record.Exception(() => converter.Convert(src, dest));
        File.WriteAllText("/tmp/waters_ex.txt", ex?.ToString()); Assert.Null(ex);
    }
}
