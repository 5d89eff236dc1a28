/*
 * Writes a raw folder with MassLynxRawWriter and reads it back through the info, scan and analog
 * readers. It also checks that writer and parameter objects take a second Dispose, and that
 * MassLynxParameters and MassLynxSampleList keep their keys, values and order.
 */
using System;
using System.IO;
using MassLynxRawSDK;
using Xunit;

public class WriterTests
{
    [Fact]
    public void WrittenRawFileReadsBack()
    {
        var dir = Path.Combine(Path.GetTempPath(), "mlw" + Guid.NewGuid().ToString("N") + ".raw");
        using (var writer = new MassLynxRawWriter(dir))
        using (var header = new MassLynxParameters())
        using (var function = new MassLynxParameters())
        using (var trace = new MassLynxParameters())
        {
            writer.SetHeader(header.Set(MassLynxHeaderItem.SAMPLE_DESCRIPTION, "demo"));
            writer.AppendFunction(function.Set(FunctionDefinition.FUNCTIONTYPE, MassLynxFunctionType.TOF)
                .Set(FunctionDefinition.IONMODE, MassLynxIonMode.ES_NEG).Set(FunctionDefinition.CONTINUUM, true)
                .Set(FunctionDefinition.STARTMASS, 50).Set(FunctionDefinition.ENDMASS, 900));
            writer.AppendScan(new[] { 101f, 202f }, new[] { 3f, 4f }, 0.25f);
            writer.AddTrace(trace.Set(AnalogParameter.DESCRIPTION, "Pressure").Set(AnalogParameter.UNITS, "bar"), new[] { 0.1f }, new[] { 7f });
            Assert.True(writer.Close());
        }
        // The folder is read only after the using block, once Close has returned true and the
        // writer and parameter objects are disposed.
        using var info = new MassLynxRawInfoReader(dir);
        Assert.Equal(MassLynxFunctionType.TOF, info.GetFunctionType(0));
        Assert.Equal(MassLynxIonMode.ES_NEG, info.GetIonMode(0));
        Assert.True(info.IsContinuum(0));
        using var scans = new MassLynxRawScanReader(info);
        scans.ReadScan(0, 0, out float[] m, out float[] i);
        Assert.Equal(new[] { 101f, 202f }, m);
        using var analog = new MassLynxRawAnalogReader(info);
        Assert.Equal("Pressure", analog.GetChannelDescription(0));
    }

    [Fact]
    public void DisposedWriterAndParametersAreReleasedOnce()
    {
        var writer = new MassLynxRawWriter(Path.Combine(Path.GetTempPath(), "mlw" + Guid.NewGuid().ToString("N") + ".raw"));
        writer.Dispose();
        writer.Dispose();
        // A second Dispose has no effect, but Close on a disposed writer throws
        // ObjectDisposedException.
        Assert.Throws<ObjectDisposedException>(() => writer.Close());
        var parameters = new MassLynxParameters();
        parameters.Dispose();
        parameters.Dispose();
    }

    [Fact]
    public void SampleListAndParametersKeepTheirValues()
    {
        using var row = new MassLynxParameters().Set(MassLynxSampleListItem.FILE_NAME, "S1").Set(MassLynxSampleListItem.FILE_TEXT, "blank");
        Assert.Equal("S1", row.Get(MassLynxSampleListItem.FILE_NAME));
        // GetKeys returns the keys as integers, in the order they were set.
        Assert.Equal(new[] { (int)MassLynxSampleListItem.FILE_NAME, (int)MassLynxSampleListItem.FILE_TEXT }, row.GetKeys());
        // The copy constructor carries row's values over to the new object.
        using var copy = new MassLynxParameters(row);
        Assert.Equal("blank", copy.Get(MassLynxSampleListItem.FILE_TEXT));
        using var list = new MassLynxSampleList();
        list.AddRow(row);
        // A row prints as key=value pairs, with each key as its number, joined by tabs and ended
        // by a newline.
        Assert.Equal("700=S1\t701=blank\n", list.ToString());
        // MASS_D and MASS_N are separate keys, so setting one leaves the other as it was.
        using var masses = new MassLynxParameters().Set(MassLynxSampleListItem.MASS_D, "d").Set(MassLynxSampleListItem.MASS_N, "n");
        Assert.Equal("d", masses.Get(MassLynxSampleListItem.MASS_D));
    }
}
