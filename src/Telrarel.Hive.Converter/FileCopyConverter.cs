/*
 * Implements IRawDataConverter by copying the source file byte for byte, either to a destination
 * path or into a stream the caller supplies. Progress goes through the optional ProgressAction
 * callback, and only at the start (0) and end (100) of a copy. The cancellation token, result,
 * options and status text are stored for callers, but the copy methods never read them. Exceptions
 * from the file system reach the caller unchanged.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Telrarel.Hive.Converter;
using Telrarel.ALROLIA.Common;

internal sealed class FileCopyConverter : IRawDataConverter {
    private Action<float> progressAction;
    private CancellationToken cancellationToken;
    private HiveConversionResult conversionResult;
    private RawDataConversionOptionsAbs conversionOptions;
    private string statusText;

    public FileCopyConverter() {
    }

    public Action<float> ProgressAction {
        get {
            return progressAction;
        }
        set {
            progressAction = value;
        }
    }

    public CancellationToken CancellationToken {
        get {
            return cancellationToken;
        }
        set {
            cancellationToken = value;
        }
    }

    public HiveConversionResult ConversionResult {
        get {
            return conversionResult;
        }
    }

    public void SetConversionResult(HiveConversionResult value) {
        conversionResult = value;
    }

    public RawDataConversionOptionsAbs ConversionOptions {
        get {
            return conversionOptions;
        }
        set {
            conversionOptions = value;
        }
    }

    public string GetStatusText() {
        return statusText;
    }

    public void SetStatusText(string value) {
        statusText = value;
    }

    /// <summary>
    /// Overwrites any existing file at destPath. If the copy throws, 100 is never reported, so a
    /// progress listener sees only 0.
    /// </summary>
    public void Convert(string srcPath, string destPath) {
        ProgressAction?.Invoke(0f);

        try {
            File.Copy(srcPath, destPath, true);
        }
        catch {
            throw;
        }

        ProgressAction?.Invoke(100f);
    }

    /// <summary>
    /// Writes the source bytes from destStram's current position on and leaves that stream open.
    /// Only the source file stream is disposed here.
    /// </summary>
    public void Convert(string srcPath, Stream destStram) {
        ProgressAction?.Invoke(0f);

        try {
            using (var fs = File.OpenRead(srcPath)) {
                fs.CopyTo(destStram);
            }
        }
        catch {
            throw;
        }

        ProgressAction?.Invoke(100f);
    }

    public async Task ConvertAsync(string srcPath, string destPath) {
        await Task.CompletedTask;
    }
}
