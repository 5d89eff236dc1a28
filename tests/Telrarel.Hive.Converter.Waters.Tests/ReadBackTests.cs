using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using MassLynxRawSDK;
using Telrarel.ALROLIA.Common;
using Telrarel.ALROLIA.WatersMassLynxReader;
using Telrarel.Hive.DataAccess;
using Xunit;

public class ReadBackTests
{
    // Two MS scans (MS1, MS2) on different m/z axes and one MRM trace.
    private const string Raw =
        "acquisition 0\n" +
        "function 200 108 0 100 1000\nscan 0.5 2 100.5 10 200.5 20\nscan 1.0 3 150.25 5 250.25 6 350.25 7\n" +
        "function 209 108 0 0 0\nmrm 500.3 200.1\nscan 0.7 1 500.3 11\nscan 1.2 1 500.3 33\n";

    // Behind the hidden strings (parameter keys; the format tag at the close): the reader's writing
    // steps for MS scans and an MRM trace into this copy's writer, and the body read back as HiveFile
    // reads it after its header.
    [Fact]
    public void WrittenBodyIsReadByTheHiveReader()
    {
        var output = new MemoryStream();
        var stage = new ConversionSession("x", output, null, CancellationToken.None, new WatersConversionOptions { FileFormatVersion = 3 });
        using var info = new MassLynxRawInfoReader(RawFolder.Write(Raw));
        using var ms = new WatersSDKFunction(0, info);
        using var mrm = new WatersSDKFunction(1, info);
        ((ILifecycle)stage).Start();
        stage.GetRegionBounds(1).Start();
        IChannel scans = stage.GetChannel(1);
        scans.Start();
        scans.DetectorType(AlroliaDetectorTypes.MassSpectrometer);
        scans.Index(2);
        scans.Refresh();
        for (int i = 0; i < 2; i++)
        {
            IAcquisitionSettings scan = scans.GetSettings((uint)i + 1);
            scan.Start();
            scan.RetentionTime(ms.GetScanData(i, false).GetRetentionTime());
            scan.PrecursorLevel((ushort)(i + 1));
            scan.PrecursorMz(i == 1 ? 445.5 : null);   // the second scan is an MS2 scan of precursor 445.5
            scan.IsContinuous(false);
            scan.Refresh();
            scan.Train(ms.GetSpectrum(i), false);
            scan.Shutdown();
        }
        scans.Shutdown();
        IQuantChannel trace = stage.GetQuantChannel(2);
        trace.Start();
        trace.DetectorType(AlroliaDetectorTypes.MassSpectrometer);
        trace.QuanAnalysisType(AlroliaQuanAnalysisTypes.SRM);
        trace.Refresh();
        trace.Project(mrm.GetMrmTransition(0).GetSeries());
        trace.Shutdown();
        var session = (AnalysisSession)typeof(ConversionSession).GetField("_session", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(stage);
        session.GetIndex().Store().GetSample().GetDetails().SetFormatTag("tag");   // the close's hash of the signature
        session.GetIndex().Store().Commit();
        session.GetIndex().Store().Close();
        ((ILifecycle)stage).Shutdown();

        var reader = new DataReader(new MemoryStream(output.ToArray()));
        reader.SetFormatVersion(new Version(3, 6));   // the layout written (the header's version is 016's assembly version)
        Measurement measurement = new MeasurementCollection(reader)[0];
        Assert.Equal((1, 1, 0), (measurement.QualAnalysisCollection.Count, measurement.QuanAnalysisCollection.Count, measurement.DADAnalysisCollection.Count));
        var spectra = measurement.QualAnalysisCollection[0].SpectrumCollection;
        Assert.Equal(new double?[] { 0.5, 1.0 }, spectra.Select(s => s.RetentionTime));
        Assert.Equal(((ushort)2, (double?)445.5), (spectra[1].AcquisitionCondition.MSLevel, spectra[1].AcquisitionCondition.PrecursorValue));
        Assert.Equal(new[] { (100.5, 10.0), (200.5, 20.0) }, spectra[0].SpectrumPointCollection.Select(p => (p.X, p.Intensity)));
        Assert.Equal(new[] { (150.25, 5.0), (250.25, 6.0), (350.25, 7.0) }, spectra[1].SpectrumPointCollection.Select(p => (p.X, p.Intensity)));
        var points = measurement.QuanAnalysisCollection[0].ChromatogramPointCollection;
        Assert.Equal(new[] { (0.7f, 11.0), (1.2f, 33.0) }, points.Select(p => ((float)p.RetentionTime, p.Intensity)));
    }
}
