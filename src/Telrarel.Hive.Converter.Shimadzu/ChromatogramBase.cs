using System;
using System.IO;
using Telrarel.ALROLIA.Common;
using Telrarel.Hive.Converter;
using Telrarel.Hive.Converter.Base;
using Telrarel.Hive.Converter.Core;

/// <summary>
/// Template base of the Shimadzu reader: holds the options, the raw path and the writer context,
/// answers the option queries the builder makes, and runs the builder's ExportData once for
/// GetCompoundInformation.
/// </summary>
internal abstract class ChromatogramBase : IDisposable
{
    protected ShimadzuConversionOptions ConversionOption { get; set; }
    protected DataSourceContext DataSource { get; set; }
    protected string RawPath { get; private set; }

    public void SetConversionOptions(RawDataConversionOptionsAbs options)
    {
        if (options is ShimadzuConversionOptions shimadzu)
            ConversionOption = shimadzu;
    }

    public void SetRawPath(string path) => RawPath = path;

    /// <summary>Converts the raw file into the context's writer and returns the messages gathered.</summary>
    public AlroliaConversionResultDetail GetCompoundInformation()
    {
        if (!File.Exists(RawPath))
            throw new FileNotFoundException(null, RawPath);
        ExportData();
        DataSource.Complete();
        return DataSource.GetResult();
    }

    protected abstract void ExportData();

    protected DataSourceContext GetDataSource() => DataSource;
    protected ShimadzuConversionOptions GetSettings() => ConversionOption;
    protected ShimadzuConversionOptions GetOptions() => ConversionOption;
    protected AlroliaConversionResultDetail GetMessenger() => DataSource.GetResult();
    protected AlroliaConversionResultDetail LoggerFetchers() => DataSource.GetResult();
    protected ChartSourceFactory GetChartSourceFactory() => new ChartSourceFactory(DataSource);

    /// <summary>The quan type that selects event groups (NA: scan groups only; SIM: m/z groups only).</summary>
    protected AlroliaQuanAnalysisTypes GetQuanAnalysisType() => ConversionOption.DesiredQuanAnalysisType;
    protected AlroliaQuanAnalysisTypes CalculationMethod => ConversionOption.DesiredQuanAnalysisType;
    /// <summary>The quan type that selects events and compounds (SIM: SIM only; SRM: MRM only).</summary>
    protected AlroliaQuanAnalysisTypes GetConvertTarget() => ConversionOption.DesiredQuanAnalysisType;
    protected bool WithSpectra() => ConversionOption.DesiredAnalysisType.HasFlag(AlroliaAnalysisTypes.Qual);
    protected bool WithQuan() => ConversionOption.DesiredAnalysisType.HasFlag(AlroliaAnalysisTypes.Quan);
    protected bool WithTic() => ConversionOption.DesiredAnalysisType.HasFlag(AlroliaAnalysisTypes.DAD);
    protected bool WithStatusItemChromatogram() => ConversionOption.DesiredAnalysisType.HasFlag(AlroliaAnalysisTypes.Analog);
    protected bool UseOptimizedPeak() => ConversionOption.ConsiderCompoundTable;
    protected bool IsKeepProfile() => ConversionOption.KeepProfileSpectra;
    protected bool IsOmitMs2Scans() => ConversionOption.KeepOnlyMs1Spectra;

    /// <summary>The compound table alone is the source of compound information (legacy option).</summary>
#pragma warning disable 618
    protected bool HasMarker() => ConversionOption.CompoundInfoSource == ShimadzuConversionOptions.CompoundInfoSources.CompoundTableOnly;
#pragma warning restore 618

    /// <summary>Times of the raw file are in ms; Hive times in minutes.</summary>
    protected static double GetRetentionTime(int ms) => ConvertTimeTo(ms);
    protected static double ConvertTime(double ms) => Math.Round(ms / 60000d, 6);
    protected static double ConvertTimeTo(int ms) => ConvertTime(ms);

    public virtual void Dispose() { }
}

namespace Telrarel.Hive.Converter.Core
{
    /// <summary>Creates the spectrum channels of the builder's writer context.</summary>
    internal sealed class ChartSourceFactory
    {
        private readonly DataSourceContext context;
        internal ChartSourceFactory(DataSourceContext context) { this.context = context; }
        internal ChartSource Create(int id) => context.CreateChromatogram(id);
    }
}

/// <summary>Creates the writer context of a Shimadzu conversion: one kernel HmdFileWriter on the destination.</summary>
internal static class ConversionFactory
{
    internal static DataSourceContext CreateContext(string src, string dest, IRawDataConverter converter, bool updateTimestamp)
        => new HiveDataContext(new HmdFileWriter(dest, Options(converter), converter.ProgressAction, converter.CancellationToken));

    internal static DataSourceContext CreateContext(string src, Stream dest, IRawDataConverter converter, bool updateTimestamp)
        => new HiveDataContext(new HmdFileWriter(dest, Options(converter), converter.ProgressAction, converter.CancellationToken));

    private static RawDataConversionOptionsAbs Options(IRawDataConverter c) => (c as RawDataConverterBase)?.ConversionOptions ?? new ShimadzuConversionOptions();
}
