/*
 * Loadable, disposable data file that gives settings objects by index, a segment count and a
 * settable active index.
 */
using System;

internal interface IAlroliaDataFile : IDataLoadable, IDisposable
{
	IIntervalSettings GetIntervalSettings(int index);

	IChannelSet GetChannelSet(int index);

	IQuantAnalysisSettings GetQuanAnalysis(int index);

	int CountSegments();

	void SetActiveIndex(int index);
}
