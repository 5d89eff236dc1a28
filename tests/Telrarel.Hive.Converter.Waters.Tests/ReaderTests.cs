/*
 * Checks the Waters reading layer against folders written by RawFolder. WatersSDKFunction is
 * opened by function position on a MassLynxRawInfoReader to read spectra, scan data, MRM
 * transitions and SIM traces. Classify drives WatersRawDataReader's private classification step
 * through reflection, first injecting the info reader and a blank ConfigReader so that step can
 * run without a full load.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using MassLynxRawSDK;
using Telrarel.ALROLIA.Common;
using Telrarel.ALROLIA.WatersMassLynxReader;
using Xunit;

public class ReaderTests
{
    /// <summary>
    /// Takes in public and non-public instance members, which Classify needs to reach the private
    /// fields and method.
    /// </summary>
    private const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

    [Fact]
    public void FunctionReadsSpectraAndScanData()
    {
        using var info = new MassLynxRawInfoReader(RawFolder.Write());
        using var ms = new WatersSDKFunction(0, info);
        Assert.True(ms.IsContinuum);
        Assert.Equal((100f, 1000f, 0.5f, 1.0f), (ms.AcquisitionMassRangeLow, ms.AcquisitionMassRangeHigh, ms.AcquistionStartTime, ms.AcquistionEndTime));
        ScanData scan = ms.GetScanData(1, false);
        Assert.Equal((1.0f, 1, 4f, 0f), (scan.GetRetentionTime(), scan.GetMsLevel(), scan.GetStartValue(), scan.GetEndValue()));
        Assert.Equal(0.1f, scan.GetStepValue(), 4);
        Assert.Equal(5, scan.GetYValues().Length);
        Assert.Equal(5, ms.GetSpectrum(0).GetXs().Length);
        // Spectrum 0 has the points 10, 30, 10 around 100.2, with zeros at both ends; the one
        // centroid peak is 50, their sum, at 100.2, their intensity-weighted mean m/z.
        PeakData centroid = ms.GetCentroidSpectrum(0);
        Assert.Equal(new[] { 50d }, centroid.GetYs());
        Assert.Equal(100.2, centroid.GetXs()[0], 3);
        using var ms2 = new WatersSDKFunction(1, info);
        // Function 1 is the MS2 function: its scan reads as level 2, and its end value is the
        // 445.5 from the item line after that scan.
        Assert.Equal((2, 445.5f), (ms2.GetScanData(0, true).GetMsLevel(), ms2.GetScanData(0, true).GetEndValue()));
    }

    [Fact]
    public void FunctionReadsMrmTransitionsAndSimChromatograms()
    {
        using var info = new MassLynxRawInfoReader(RawFolder.Write());
        using var mrm = new WatersSDKFunction(2, info);
        // Function 2 has two mrm lines, so it has two transitions. Transition 1 is the pair 600.4
        // to 300.2, and its series takes the second intensity of each scan, 22 and then 44.
        Assert.Equal(2, mrm.MrmChromatogramsCount);
        CalibrationRange transition = mrm.GetMrmTransition(1);
        Assert.Equal((1, 600.4f, 300.2f), (transition.GetChannelIndex(), transition.GetMinValue(), transition.GetMaxValue()));
        Assert.Equal(new[] { 22d, 44d }, transition.GetSeries().GetYs());
        using var sim = new WatersSDKFunction(3, info);
        Assert.Equal(new[] { 300.5f, 400.5f }, sim.SIMMzList);
        PeakData trace = sim.GetSimChromatogram(0);
        // Trace 0 follows 300.5, which appears in both scans: times 0.8 and 1.3, intensities 1 and
        // 3. Times are rounded before they are compared.
        Assert.Equal(new[] { 0.8, 1.3 }, trace.GetXs().Select(x => Math.Round(x, 3)));
        Assert.Equal(new[] { 1d, 3d }, trace.GetYs());
    }

    // Three TOF MS functions at collision energies 6, 20 and 40 (MSE): each is a level of its own.
    private const string Mse =
        "acquisition 1\n" +
        "function 213 108 0 100 1000\nscan 0.1 2 100 1 500 2\nitem 462 6\nscan 0.4 2 100 1 500 2\nitem 462 6\n" +
        "function 213 108 0 100 1000\nscan 0.2 2 200 1 500 2\nitem 462 20\n" +
        "function 213 108 0 100 1000\nscan 0.3 2 300 1 500 2\nitem 462 40\n" +
        "function 212 108 0 200 400\nscan 0.5 1 250 1\n";

    /// <summary>
    /// Runs only the collection step. The reader is built with null, its options are set,
    /// rawInfoReader gets the info reader directly, and then the private method is invoked. Returns
    /// each descriptor's Category and Kind in function order, plus the number of entries in
    /// profileScanInfoMap.
    /// </summary>
    private static (ushort?[] categories, int scans, string[] kinds) Classify(string raw, bool keepLast)
    {
        var reader = new WatersRawDataReader(null);
        reader.SetConversionOptions(new WatersConversionOptions { KeepLastMsFunctionInMSE = keepLast });
        using var info = new MassLynxRawInfoReader(RawFolder.Write(raw));
        typeof(WatersRawDataReader).GetField("rawInfoReader", Any).SetValue(reader, info);
        // ConfigReader's parameter file name is a hidden string: an unloaded reader flags nothing.
        typeof(WatersRawDataReader).GetField("basicInfo", Any).SetValue(reader, RuntimeHelpers.GetUninitializedObject(typeof(ConfigReader)));
        typeof(WatersRawDataReader).GetMethod("CollectBasicFunctionsAndGetAllAcquisitionMassRange", Any).Invoke(reader, null);
        var functions = ((IEnumerable)typeof(WatersRawDataReader).GetField("functionDescriptorArray", Any).GetValue(reader)).Cast<object>().ToArray();
        object Field(object o, string name) => o.GetType().GetField(name, Any).GetValue(o);
        var map = (IDictionary)typeof(WatersRawDataReader).GetField("profileScanInfoMap", Any).GetValue(reader);
        return (functions.Select(f => (ushort?)Field(f, "Category")).ToArray(), map.Count, functions.Select(f => Field(f, "Kind").ToString()).ToArray());
    }

    [Fact]
    public void MseFunctionsAreLevelledAndTheLastMsFunctionIsDroppedUnlessKept()
    {
        // Mse has four MS scans: two in the first function and one each in the next two. Dropping
        // the last MS function leaves 3 scans; keeping it leaves 4.
        var dropped = Classify(Mse, false);
        Assert.Equal(new[] { "Ms", "Ms", "Ms", "Pda" }, dropped.kinds);
        Assert.Equal(new ushort?[] { 1, 2, 1, 2 }, dropped.categories);   // the dropped function is set to 1, its scans are gone
        Assert.Equal(3, dropped.scans);
        var kept = Classify(Mse, true);
        Assert.Equal(new ushort?[] { 1, 2, 2, 2 }, kept.categories);
        Assert.Equal(4, kept.scans);
    }

    [Fact]
    public void FunctionTypesMapToKinds()
    {
        var result = Classify(RawFolder.Default, false);
        // Kinds follow the function order of RawFolder.Default; only the MS and MS2 functions get
        // a category.
        Assert.Equal(new[] { "Ms", "Ms2", "Mrm", "Sim", "Pda" }, result.kinds);
        Assert.Equal(new ushort?[] { 1, 2, null, null, null }, result.categories);
        Assert.Equal(3, result.scans);   // MS and MS2 scans are indexed, MRM, SIR and PDA are not
    }
}
