/*
 * Creates conversion sessions for the raw-data converter and puts two alternative write targets
 * behind one dispatch call. Both CreateConversion overloads accept only file format version 3.
 * Before building a ConversionSession they set the static HiveProperties.SelectedFileFormatVersion
 * to the latest version, which changes that setting for every later caller. ResultDispatcher holds
 * a primary target, a fallback target and a flag, and Dispatch writes one of them to the writer.
 */
using System;
using System.IO;

using Telrarel.ALROLIA.Common;
using Telrarel.Hive.Converter;

internal static class ConverterFactory
{
    /// <summary>
    /// Directory-based variant. The progress callback, cancellation token and options are taken
    /// from the transformer and passed to the session.
    /// </summary>
    internal static IChannelBank CreateConversion(string rawDataDir, string encoding, IRawDataConverter multiplexingTransformer, bool isCentroidProfile)
    {
        if (multiplexingTransformer.ConversionOptions.FileFormatVersion == 3)
        {
            HiveProperties.SelectedFileFormatVersion = HiveProperties.LatestVersion;
            return new ConversionSession(rawDataDir, encoding, multiplexingTransformer.ProgressAction, multiplexingTransformer.CancellationToken, multiplexingTransformer.ConversionOptions, isCentroidProfile);
        }
        else
        {
            // Any version other than 3 throws before the static version setting is changed.
            throw new HiveConversionCoreException($"Unknown SelectedFileFormatVersion {multiplexingTransformer.ConversionOptions.FileFormatVersion}");
        }
    }
    /// <summary>
    /// Same rules as the directory variant, but the session reads from an already opened stream,
    /// with the path passed alongside it.
    /// </summary>
    internal static IChannelBank CreateConversion(string multiplexedFilePath, Stream stream, IRawDataConverter multiplexingTransformer, bool isCentroidProfile)
    {
        if (multiplexingTransformer.ConversionOptions.FileFormatVersion == 3)
        {
            HiveProperties.SelectedFileFormatVersion = HiveProperties.LatestVersion;
            return new ConversionSession(multiplexedFilePath, stream, multiplexingTransformer.ProgressAction, multiplexingTransformer.CancellationToken, multiplexingTransformer.ConversionOptions, isCentroidProfile);
        }
        else
        {
            throw new HiveConversionCoreException($"Unknown SelectedFileFormatVersion {multiplexingTransformer.ConversionOptions.FileFormatVersion}");
        }
    }

    internal static Version GetAssemblyVersion()
    {
        // Version taken from the name of the assembly that contains this factory.
        return typeof(ConverterFactory).Assembly.GetName().Version;
    }
}

internal sealed partial class ResultDispatcher
{
    private DetectorSettings primaryTarget;
    private AlroliaAnalysisOptions fallbackTarget;
    private bool useFallback;

    public ResultDispatcher()
    {
    }

    public DetectorSettings GetPrimaryTarget() { return primaryTarget; }
    public void SetPrimaryTarget(DetectorSettings value) { primaryTarget = value; }

    public AlroliaAnalysisOptions GetFallbackTarget() { return fallbackTarget; }
    public void SetFallbackTarget(AlroliaAnalysisOptions value) { fallbackTarget = value; }

    public bool GetUseFallback() { return useFallback; }
    public void SetUseFallback(bool value) { useFallback = value; }

    public void Dispatch(CompressedHiveWriter src)
    {
        // The primary target is written only when the flag is set and a primary exists. If the
        // flag is set but the primary is null, control falls through to the fallback.
        if (GetUseFallback() && GetPrimaryTarget() != null)
        {
            GetPrimaryTarget().Write(src);
            return;
        }

        if (GetFallbackTarget() != null)
        {
            GetFallbackTarget().WriteTo(src);
            return;
        }

        // Reached when the chosen target is missing, for example flag off and no fallback, even if
        // a primary is set.
        throw new HiveConversionCoreException("Illegal state");
    }
}
