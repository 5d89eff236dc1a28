/*
 * Plain holder for what HeaderReader.ReadHeader found: a validity flag, the format version, the
 * stored conversion settings and a warning flag, all read back by HeaderReader.IsCurrent.
 */
using System;

internal sealed class HeaderInfo
{
    private bool _isValid;
    private System.Version _version;
    private ConversionSettings _settings;
    /// <summary>
    /// Set from the header's GetIsDecrypted result.
    /// </summary>
    private bool _hasWarning;
    public HeaderInfo()
    {
    }
    public bool IsValid()
    {
        return _isValid;
    }
    public void SetIsValid(bool value)
    {
        _isValid = value;
    }
    public System.Version GetVersion()
    {
        return _version;
    }
    public void SetVersion(System.Version value)
    {
        _version = value;
    }
    public ConversionSettings GetSettings()
    {
        return _settings;
    }
    public void SetSettings(ConversionSettings value)
    {
        _settings = value;
    }
    public bool HasWarning()
    {
        return _hasWarning;
    }
    public void SetHasWarning(bool value)
    {
        _hasWarning = value;
    }
}
