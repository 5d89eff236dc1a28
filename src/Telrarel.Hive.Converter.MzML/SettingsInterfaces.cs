/*
 * Declares the internal contracts for reading and editing acquisition settings through a device
 * session. IDeviceSession hands out scan, channel and analysis settings by index, and a channel in
 * turn hands out acquisition settings for each index. Every settings interface also extends
 * IEntryList, which holds a list of IDisplayItem name/description entries, and IUpdatable, which
 * has Flush and Commit. Cursor interfaces give untyped and typed forward iteration.
 * ISpectrumProcessor turns x/y value lists into processed lists, optionally together with peaks.
 */
using System;
using System.Collections.Generic;
using Telrarel.ALROLIA.Common;
using Zenronex.Abf.V2;

/// <summary>
/// GetEnumerator returns a typed cursor, while the inherited GetCursor yields the untyped ICursor,
/// so callers can pick either view of the same source.
/// </summary>
internal interface ISequence<T> : IEnumeratorSource {
	ITypedCursor<T> GetEnumerator();
}

internal interface IEnumeratorSource {
	ICursor GetCursor();
}

internal interface IEntryList {
	List<IDisplayItem> GetEntries();

	void AddEntry( IDisplayItem entry );

	void ClearEntries();
}

internal interface ICursor {
	bool MoveNext();

	object Current();

	void Reset();
}

internal interface IUpdatable {
	void Flush();

	void Commit();
}

/// <summary>
/// Channel settings add a channel id and label to the detector settings; GetChannelDetail reaches
/// the acquisition settings for one index within the channel.
/// </summary>
internal interface IChannelSettings : IDetectorSettings, IEntryList, IUpdatable {
	uint GetChannelId();

	void SetChannelId( uint channelId );

	string GetLabel();

	void SetLabel( string label );

	IAcquisitionSettings GetChannelDetail( uint index );
}

internal interface IScanSettings : IEntryList, IUpdatable {
	int GetOffset();

	int GetLength();

	void SetLength( int length );

	int GetStep();

	void SetStep( int step );

	int GetCount();

	void SetCount( int count );

	int GetLimit();

	void SetLimit( int limit );
}

internal interface IStartable {
	void Start();
}

internal interface IDetectorSettings : IEntryList, IUpdatable {
	int GetDetectorIndex();

	AlroliaValueRange<double> GetRange();

	void SetRange( AlroliaValueRange<double> range );

	AlroliaDetectorTypes GetDetectorType();

	void SetDetectorType( AlroliaDetectorTypes detectorType );
}

internal interface IValueHolder<T> : IDisplayItem {
	T GetValue();
}

internal interface IAcquisitionSettings : IEntryList, IUpdatable {
	uint GetIndex();

	/// <summary>
	/// The nullable getters and setters here accept null, so a setting can be left without a value
	/// instead of holding a sentinel number.
	/// </summary>
	uint? GetOptionalIndex();

	void SetOptionalIndex( uint? index );

	double? GetOptionalLevel();

	void SetOptionalLevel( double? level );

	AlroliaPolarityTypes GetPolarity();

	void SetPolarity( AlroliaPolarityTypes polarity );

	ushort? GetSmallIndex();

	void SetSmallIndex( ushort? index );

	double? GetOptionalOffset();

	void SetOptionalOffset( double? offset );

	AlroliaValueRange<double> GetValueRange();

	void SetValueRange( AlroliaValueRange<double> range );

	double? GetOptionalGain();

	void SetOptionalGain( double? gain );

	AlroliaValueRange<double> GetGainRange();

	void SetGainRange( AlroliaValueRange<double> range );

	bool? GetOptionalFlag();

	void SetOptionalFlag( bool? flag );

	void CorrectWithMode( double[] xValues, double[] yValues, bool mode );

	void Correct( double[] xValues, double[] yValues );

	void Integrate( int[] indices, double[] xValues, double[] yValues, int count );
}

internal interface IAnalysisSettings : IDetectorSettings, IEntryList, IUpdatable {
	AlroliaQuanAnalysisTypes GetAnalysisType();

	void SetAnalysisType( AlroliaQuanAnalysisTypes analysisType );

	void Analyze( double[] xValues, double[] yValues );
}

/// <summary>
/// The new Current hides ICursor.Current, so a typed cursor returns T without a cast; the
/// object-returning version is still reached through an ICursor reference.
/// </summary>
internal interface ITypedCursor<T> : ICursor, IStartable {
	new T Current();
}

internal interface IDeviceSession : IUpdatable, IDisposable {
	IScanSettings GetScanSettings( int index );

	IChannelSettings GetChannelSettings( int index );

	IAnalysisSettings GetAnalysisSettings( int index );

	int GetDeviceCount();

	void Select( int index );
}

internal interface IDisplayItem {
	string GetName();

	string GetDescription();
}

internal interface ISpectrumProcessor {
	/// <summary>
	/// This overload takes the peak list by ref, so an implementation may replace the caller's
	/// list; the other overload leaves peaks out.
	/// </summary>
	void Process( IList<double> xValues, IList<double> yValues, out IList<double> processedX, out IList<double> processedY, ref IList<SpectrumPeak> peaks );

	void Process( IList<double> xValues, IList<double> yValues, out IList<double> processedX, out IList<double> processedY );
}

internal interface IOptionalSettings {
	uint GetIndex();

	void SetIndex( uint index );

	uint? GetOptionalIndex();

	void SetOptionalIndex( uint? index );

	double? GetOptionalLevel();

	void SetOptionalLevel( double? level );
}
