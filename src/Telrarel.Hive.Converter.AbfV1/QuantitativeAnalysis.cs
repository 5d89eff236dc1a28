/*
 * A quantitation record that belongs to a sample and adds a quan type to the base data record.
 * Reset sets the quan type back to NA. EndRecord registers the record's Type in the shared
 * HiveDataFileList, as Quan for an MS detector and as DAD for any other detector. AddPeaks appends
 * one XY series to the sample's data and caps it by the mass limit or the wavelength limit, chosen
 * by the detector.
 */
using System;
using Telrarel.Hive.Converter;
using Telrarel.ALROLIA.Common;
using Telrarel.ALROLIA.Common.Hive;

internal sealed class QuantitativeAnalysis : HiveDataCore, QuanFunctionRecord
{
    private AlroliaQuanAnalysisTypes _msQuanAnalysisType;

    /// <summary>
    /// Initializes a new instance of the <see cref="QuantitativeAnalysis"/> class.
    /// </summary>
    public QuantitativeAnalysis(Sample sample) : base(sample)
    {
    }

    /// <summary>
    /// Gets or sets QuanAnalysisType.
    /// </summary>
    public AlroliaQuanAnalysisTypes QuanType
    {
        get => _msQuanAnalysisType;
        set => _msQuanAnalysisType = value;
    }

    public override void BeginRecord()
    {
        base.BeginRecord();
    }

    public override void EndRecord()
    {
        // Registration happens after the base record has ended; every detector other than MS is
        // registered as DAD.
        base.EndRecord();

        if (Detector == AlroliaDetectorTypes.MS)
        {
            HiveDataFileList.Instance.Add(Type, AlroliaAnalysisTypes.Quan);
        }
        else
        {
            HiveDataFileList.Instance.Add(Type, AlroliaAnalysisTypes.DAD);
        }
    }

    protected override void Reset()
    {
        base.Reset();

        QuanType = AlroliaQuanAnalysisTypes.NA;
    }

    public override void Commit()
    {
        base.Commit();
    }

    /// <summary>
    /// XY列を設定
    /// </summary>
    public void AddPeaks(double[] x, double[] y)
    {
        // A new XY entry is created with EntrySize set to the count of x values, then appended to
        // the sample's XyList before its values are written.
        Xy xy = SpectrumOrChromatogram.SpectrumDataBase.AddXy();
    
        xy.EntrySize.Set(x.Length);

        var msData2 = Sample.Data;

        msData2.XyList.Add(xy);

        // MS data is capped by MassXyEntryMax, and every other detector by WavelengthXyEntryMax.
        if (Detector == AlroliaDetectorTypes.MS)
        {
            msData2.Xy.Put(xy, x, y, Sample.SampleConfig.MassXyEntryMax);
        }
        else
        {
            msData2.Xy.Put(xy, x, y, Sample.SampleConfig.WavelengthXyEntryMax);
        }

        // positions is cleared after each write, so the next call starts with it empty.
        positions.Clear();
    }
}
