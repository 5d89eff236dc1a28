using System;
using System.Globalization;
using System.Threading;
using Telrarel.ALROLIA.Common;

/// <summary>
/// What the converter calls on a reader: set the options, read the file, take the result.
/// </summary>
internal interface IHiveWriter : IDisposable
{
    void SetConversionOptions(RawDataConversionOptionsAbs options);

    void ReadFile(string filePath);

    AlroliaConversionResultDetail GetConversionResult();
}

/// <summary>
/// Base of the ChemStation reader: holds the data file written to, the options and the result,
/// and keeps the thread culture invariant for numbers and dates while a file is read.
/// </summary>
internal abstract class ProcessorBase : IHiveWriter
{
    private IAlroliaDataFile dataFile;
    private CultureInfo originalCulture;
    private CultureInfo originalUICulture;
    private RawDataConversionOptionsAbs options = new RawDataDefaultConversionOptions();
    private readonly AlroliaConversionResultDetail result = new AlroliaConversionResultDetail();
    protected bool disposed;

    protected string FilePath { get; set; }

    public abstract void Open(string filePath);

    protected void Initialize(IAlroliaDataFile dataFile) => this.dataFile = dataFile;

    protected IAlroliaDataFile GetDataFile() => dataFile;

    protected RawDataConversionOptionsAbs GetConversionOptions() => options;

    public void SetConversionOptions(RawDataConversionOptionsAbs value) => options = value;

    public AlroliaConversionResultDetail GetConversionResult() => result;

    /// <summary>Reads the file with number and date formats made invariant.</summary>
    public void ReadFile(string filePath)
    {
        originalCulture = Thread.CurrentThread.CurrentCulture;
        originalUICulture = Thread.CurrentThread.CurrentUICulture;
        var culture = (CultureInfo)originalCulture.Clone();
        culture.NumberFormat = NumberFormatInfo.InvariantInfo;
        culture.DateTimeFormat = DateTimeFormatInfo.InvariantInfo;
        Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = culture;
        try
        {
            Open(filePath);
        }
        finally
        {
            RestoreCulture();
        }
    }

    private void RestoreCulture()
    {
        if (originalCulture != null)
        {
            Thread.CurrentThread.CurrentCulture = originalCulture;
            Thread.CurrentThread.CurrentUICulture = originalUICulture;
            originalCulture = originalUICulture = null;
        }
    }

    protected virtual void Dispose2(bool disposing)
    {
        if (disposed)
        {
            return;
        }
        RestoreCulture();
        disposed = true;
    }

    public void Dispose()
    {
        Dispose2(true);
        GC.SuppressFinalize(this);
    }
}
