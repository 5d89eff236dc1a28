/*
 * Per-scan settings bag in which nullable fields mark values that may be absent. WriteTo
 * serializes a subset of them into a ChunkWriter record bracketed by RecordTag 30 and 31. User
 * parameters are created lazily on read and dropped to null when set empty, so GetUserParams never
 * returns null.
 */
using System.Collections.Generic;
using Telrarel.ALROLIA.Common;

internal sealed class ScanSettings
{
  private int msLevel;
  private int? scanNumber;
  private int[] precursorCharges;
  private ushort? scanSegment;
  private AlroliaPolarityTypes polarity;
  private double? lowestMz;
  private double? highestMz;
  private double? basePeakIntensity;
  private bool? isCentroid;
  private uint peakCount;
  private AlroliaValueRange<double> mzRange;
  private uint scanCount;
  private AlroliaValueRange<double> intensityRange;
  private double? retentionTime;
  private int scanOrder;
  private ScanFilter filter;
  private Dictionary<string, string> userParams;
  private bool hasIonMobility;
  private double mobilityStart;
  private double mobilityEnd;
  private double mobilityStep;
  private Dictionary<string, INamedItem> fragments;
  public ScanSettings()
  {
  }

  public int GetMsLevel() => msLevel;

  public void SetMsLevel( int value ) => msLevel = value;

  public int? GetScanNumber() => scanNumber;

  public void SetScanNumber( int? value ) => scanNumber = value;

  public int[] GetPrecursorCharges() => precursorCharges;

  public void SetPrecursorCharges( int[] value ) => precursorCharges = value;

  public ushort? GetScanSegment() => scanSegment;

  public void SetScanSegment( ushort? value ) => scanSegment = value;

  public AlroliaPolarityTypes GetPolarity() => polarity;

  public void SetPolarity( AlroliaPolarityTypes value ) => polarity = value;

  public double? GetLowestMz() => lowestMz;

  public void SetLowestMz( double? value ) => lowestMz = value;

  public double? GetHighestMz() => highestMz;

  public void SetHighestMz( double? value ) => highestMz = value;

  public double? GetBasePeakIntensity() => basePeakIntensity;

  public void SetBasePeakIntensity( double? value ) => basePeakIntensity = value;

  public bool? GetIsCentroid() => isCentroid;

  public void SetIsCentroid( bool? value ) => isCentroid = value;

  public uint GetPeakCount() => peakCount;

  public void SetPeakCount( uint value ) => peakCount = value;

  public AlroliaValueRange< double > GetMzRange() => mzRange;

  public void SetMzRange( AlroliaValueRange< double > value ) => mzRange = value;

  public uint GetScanCount() => scanCount;

  public void SetScanCount( uint value ) => scanCount = value;

  public AlroliaValueRange< double > GetIntensityRange() => intensityRange;

  public void SetIntensityRange( AlroliaValueRange< double > value ) => intensityRange = value;

  public double? GetRetentionTime() => retentionTime;

  public void SetRetentionTime( double? value ) => retentionTime = value;

  public int GetScanOrder() => scanOrder;

  public void SetScanOrder( int value ) => scanOrder = value;

  internal ScanFilter GetFilter() => filter;

  internal void SetFilter( ScanFilter value ) => filter = value;

  /// <summary>
  /// Creates an empty dictionary on first read, so callers can add entries directly; the call
  /// inside WriteTo has the same side effect.
  /// </summary>
  public Dictionary<string, string> GetUserParams() => userParams ?? ( userParams = new Dictionary<string, string>() );

  public void SetUserParams( Dictionary<string, string> value )
  {
    // A null or empty dictionary is not kept, and the next get allocates a new one, so entries
    // later added to the caller's empty dictionary are not seen.
    if ( value == null || value.Count == 0 )
    {
      userParams = null;
    }
    else
    {
      userParams = value;
    }
  }

  internal bool GetHasIonMobility() => hasIonMobility;

  internal void SetHasIonMobility( bool value ) => hasIonMobility = value;

  internal double GetMobilityStart() => mobilityStart;

  internal void SetMobilityStart( double value ) => mobilityStart = value;

  internal double GetMobilityEnd() => mobilityEnd;

  internal void SetMobilityEnd( double value ) => mobilityEnd = value;

  internal double GetMobilityStep() => mobilityStep;

  internal void SetMobilityStep( double value ) => mobilityStep = value;

  public Dictionary<string, INamedItem> GetFragments() => fragments;

  public void SetFragments( Dictionary<string, INamedItem> value ) => fragments = value;

  internal void WriteTo( ChunkWriter writer )
  {
    // Only scan number, lowest m/z, charges, scan count, scan order, user parameters and mobility
    // values are written; ms level, polarity, highest m/z and the other fields are not.
    writer.btq( ( RecordTag )30u );
    KeyValueCodec.WriteField( writer, 2u, GetScanNumber() );
    KeyValueCodec.WriteField( writer, 4u, GetLowestMz() );
    // Tag 7 and the charge array are written only for a non-null, non-empty array.
    if ( GetPrecursorCharges() != null && GetPrecursorCharges().Length != 0 )
    {
      writer.btq( new Tag( 7u ) );
      writer.btq( GetPrecursorCharges() );
    }
    // Tag 9 and the count, wrapped in a Tag, are written only when the count is above zero.
    if ( GetScanCount() > 0u )
    {
      writer.btq( new Tag( 9u ) );
      writer.btq( new Tag( GetScanCount() ) );
    }
    // Scan order is always written, wrapped as an int? so it goes through the same nullable
    // WriteField overload as the scan number.
    KeyValueCodec.WriteField( writer, 13u, new int?( GetScanOrder() ) );
    KeyValueCodec.WriteField( writer, 55u, GetUserParams() );
    // The flag is always written, and the three mobility doubles follow in start, end, step order
    // only when it is true, so the flag tells whether they are present.
    writer.btq( GetHasIonMobility() );
    if ( GetHasIonMobility() )
    {
      writer.btq( GetMobilityStart() );
      writer.btq( GetMobilityEnd() );
      writer.btq( GetMobilityStep() );
    }
    writer.btq( ( RecordTag )31u );
  }
}
