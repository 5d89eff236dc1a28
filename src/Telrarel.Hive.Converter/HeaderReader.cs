/*
 * Reads an HMD file header into a HeaderInfo and decides whether that header matches a given
 * version and set of conversion options. ReadHeader records the format version, the stored
 * conversion settings and a warning flag. IsCurrent then requires a valid header, an equal major,
 * minor and build number, and settings that IsCompatible accepts against the ConvertOptions.
 */
using System;
using System.IO;
using Telrarel.Hive.Exceptions;

internal sealed class HeaderReader
{
    public HeaderReader()
    {
    }
    public static HeaderInfo ReadHeader(string path)
    {
        HeaderInfo info = new HeaderInfo();
        try
        {
            using (System.IO.FileStream fs = new System.IO.FileStream(TempFiles.ToExtendedPath(path, true), System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite, 1))
            {
                HiveStreamReader reader = new HiveStreamReader(fs);
                HiveFileHeader header = new HiveFileHeader();
                header.Read(reader);
                // Only major version 3 marks the header valid, but the version and settings are
                // still recorded for other versions.
                if (header.GetFormatVersion().Major == 3)
                {
                    info.SetIsValid(true);
                }
                info.SetVersion(header.GetFormatVersion());
                info.SetSettings(header.GetDescription());
                info.SetHasWarning(header.GetIsDecrypted());
                return info;
            }
        }
        catch (Telrarel.Hive.Exceptions.HiveVersionException)
        {
            // A header version newer than supported surfaces as HmdConverterException with a
            // user-facing message, instead of being swallowed like other failures.
            throw new Telrarel.Hive.Exceptions.HmdConverterException("HMD のバージョンを確認してください。" + System.Environment.NewLine + "HMD のバージョンは Hive.NetConverter.KernelModule.Dll でサポートしているものよりも新しいため、読み込める HMD に制限があります。");
        } catch
        {
            // Any other failure, such as a missing file, returns the info as filled so far.
            // IsValid therefore stays false unless the failure came after it was set.
            return info;
        }
    }
    public static bool IsCurrent(HeaderInfo info, System.Version version, Telrarel.Hive.Converter.ConvertOptions options)
    {
        if (info.IsValid() == false)
        {
            return false;
        }
        // Major, minor and build must all match; the revision is not compared.
        if (info.GetVersion().Major == version.Major && info.GetVersion().Minor == version.Minor && info.GetVersion().Build == version.Build)
        {
            if (info.GetSettings() == null)
            {
                return false;
            }
            if (HeaderReader.IsCompatible(info.GetSettings(), options) == false)
            {
                return false;
            }
            return true;
        }
        return false;
    }
    public static bool IsCompatible(ConversionSettings settings, Telrarel.Hive.Converter.ConvertOptions options)
    {
        bool isCompatible = settings.GetAnalysisType() == options.DesiredAnalysisType && settings.GetFlagA() == options.QualOptions.KeepOnlyMS1Spectra && settings.GetFlagB() == options.QualOptions.KeepProfileSpectra && settings.GetQuanAnalysisType() == options.QuanOptions.DesiredQuanAnalysisType;
        // A set FlagC makes the settings incompatible whatever the other values are.
        if (settings.GetFlagC() == true)
        {
            return false;
        }
        // A nullable flag without a value is not compared, so settings lacking it can still match.
        // For example, settings with NullableFlagA true are incompatible when
        // KeepLastMSFunctionInMSE is false.
        if (settings.GetNullableFlagA().HasValue == true)
        {
            isCompatible &= settings.GetNullableFlagA().Value == options.ManufacturerOptions.WatersOptions.KeepLastMSFunctionInMSE;
        }
        if (settings.GetNullableFlagB().HasValue == true)
        {
            isCompatible &= settings.GetNullableFlagB().Value == options.ManufacturerOptions.ShimadzuOptions.UseShimadzuPostProcessing;
        }
        return isCompatible;
    }
}
