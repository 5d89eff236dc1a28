/// <summary>
/// Channel contract that adds an id, a name and per-id spectrum settings to the detector settings.
/// </summary>
internal interface ChartSource : IDetectorSettings, AttributeWriter, IResettable, ChannelWriter
{
    uint GetChannelId();
    void SetChannelId(uint channelId);
    string GetChannelName();
    void SetChannelName(string channelName);
    SpectrumRecord GetMethodSettings(uint channelId);
}
