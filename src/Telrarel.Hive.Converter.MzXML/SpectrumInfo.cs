/*
 * Parameter container for one spectrum's descriptive data: count, title, description, level,
 * source instrument, header triple, precursor, peaks, referenced spectra and annotations. Only
 * annotations is created up front; the other references stay null until set.
 */
using Telrarel.ALROLIA.PWizXML.PWizCV;
using System.Collections.Generic;

internal sealed class SpectrumInfo : CvParamContainer
{
  private int count;
  private string title;
  private string description;
  private int level;
  private Instrument source;
  private SourceDestinationTriple header;
  private Precursor precursor;
  private IList<Peak> peaks;
  private IList<ReferenceHolder> spectra;
  /// <summary>
  /// Readonly with no setter, so callers add to this one list and every GetAnnotations call returns
  /// the same instance.
  /// </summary>
  private readonly IList<ArrayDataValue> annotations = new List<ArrayDataValue>();
  public SpectrumInfo()
  {
  }

  internal int GetCount() => count;

  internal void SetCount( int value ) => count = value;

  internal string GetTitle() => title;

  internal void SetTitle( string value ) => title = value;

  internal string GetDescription() => description;

  internal void SetDescription( string value ) => description = value;

  internal int GetLevel() => level;

  internal void SetLevel( int value ) => level = value;

  internal Instrument GetSource() => source;

  internal void SetSource( Instrument value ) => source = value;

  internal SourceDestinationTriple GetHeader() => header;

  internal void SetHeader( SourceDestinationTriple value ) => header = value;

  internal Precursor GetPrecursor() => precursor;

  internal void SetPrecursor( Precursor value ) => precursor = value;

  /// <summary>
  /// Null until SetPeaks is called; the setter stores the caller's list reference.
  /// </summary>
  internal IList<Peak> GetPeaks() => peaks;

  internal void SetPeaks( IList<Peak> value ) => peaks = value;

  internal IList<ReferenceHolder> GetSpectra() => spectra;

  internal void SetSpectra( IList<ReferenceHolder> value ) => spectra = value;

  internal IList<ArrayDataValue> GetAnnotations() => annotations;
}
