/// <summary>
/// A channel with a settable index and label that returns acquisition settings for a given number.
/// </summary>
internal interface IChannel : IDetectorChannel, ILabelHolder, ILifecycle
{
    uint Index();

    void Index(uint p0);

    string Label();

    void Label(string p0);

    IAcquisitionSettings GetSettings(uint p0);
}
