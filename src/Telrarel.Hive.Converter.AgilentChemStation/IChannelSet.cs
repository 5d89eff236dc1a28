/// <summary>
/// Detector settings for one channel, adding a number, a name and acquisition parameters looked up
/// by unsigned index.
/// </summary>
internal interface IChannelSet : IDetectorSettings, IRecordCollection, IDataLoadable
{
	uint GetChannelNumber();

	void SetChannelNumber(uint channelNumber);

	string GetChannelName();

	void SetChannelName(string channelName);

	IAcquisitionParameters GetParameters(uint index);
}
