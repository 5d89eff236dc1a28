/*
 * A disposable bank of channels, indexed by int, with region bounds, quant channels and a
 * selectable active channel.
 */
using System;

internal interface IChannelBank : ILifecycle, IDisposable
{
    IRegionBounds GetRegionBounds(int p0);

    IChannel GetChannel(int p0);

    IQuantChannel GetQuantChannel(int p0);

    int ChannelCount();

    void SetActiveChannel(int p0);
}
