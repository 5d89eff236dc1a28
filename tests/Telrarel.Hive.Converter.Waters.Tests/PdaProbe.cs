using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using MassLynxRawSDK;
using Telrarel.ALROLIA.Common;
using Xunit;

public class PdaProbe
{
    private const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

    [Fact]
    public void PdaSpectraReachTheWriter()
    {
        var output = new MemoryStream();
        var options = new WatersConversionOptions { FileFormatVersion = 3 };
        using var stage = new ConversionSession("x", output, null, CancellationToken.None, options);
        var reader = new WatersRawDataReader(stage);
        reader.SetConversionOptions(options);
        using var info = new MassLynxRawInfoReader(RawFolder.Write());
        typeof(WatersRawDataReader).GetField("rawInfoReader", Any).SetValue(reader, info);
        typeof(WatersRawDataReader).GetField("basicInfo", Any).SetValue(reader, RuntimeHelpers.GetUninitializedObject(typeof(ConfigReader)));
        typeof(ConversionBase).GetMethod("ApplyAnalysisFlags", Any).Invoke(reader, null);
        typeof(ConversionBase).GetMethod("SetCollectingProfile", Any).Invoke(reader, new object[] { false });
        typeof(WatersRawDataReader).GetMethod("CollectBasicFunctionsAndGetAllAcquisitionMassRange", Any).Invoke(reader, null);
        typeof(WatersRawDataReader).GetMethod("CollectAnalogCounts", Any).Invoke(reader, null);
        ((ILifecycle)stage).Start();
        long before = output.Length;
        int scanId = 0;
        try { reader.WriteRawFunctions(ref scanId); } catch (Exception e) { File.WriteAllText("/tmp/pda_ex.txt", e.ToString()); throw; }
        Assert.Equal(1, scanId);
        stage.Shutdown();
        Assert.True(output.Length > before);
    }
}
