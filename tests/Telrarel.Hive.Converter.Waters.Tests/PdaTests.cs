using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using MassLynxRawSDK;
using Telrarel.ALROLIA.Common;
using Xunit;

public class PdaTests
{
    private const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

    // Behind the hidden strings: the reader's PDA job through the sink into this copy's writer.
    // (Closing the file needs the format-tag string, which is hidden too.)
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
        int scanId = 0;
        reader.WriteRawFunctions(ref scanId);
        Assert.Equal(1, scanId);   // one PDA channel; the analog path is off (its label is a hidden string)
        var session = (AnalysisSession)typeof(ConversionSession).GetField("_session", Any).GetValue(stage);
        ChunkWriter chunks = session.GetIndex().GetChunkWriter();
        Assert.Single(chunks.GetBlocks());
        Assert.Single(chunks.GetRecords());   // the one PDA scan, written as a data record
        Assert.True(chunks.GetRecords()[0].StartTime() > 0);
    }
}
