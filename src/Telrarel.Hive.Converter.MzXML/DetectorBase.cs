/*
 * Abstract detector base holding an AppContext, an entry list, a value range and a detector type.
 * Start resets entries, range and type through the overridable ResetState, while Stop and
 * ClearItems do nothing here.
 */
using Telrarel.ALROLIA.Common;
using Telrarel.ALROLIA.PWizXML.PWizCV;
using System.Collections.Generic;

internal abstract class DetectorBase : IAlroliaDetector, IItemContainer, IRunnable
{
  protected AppContext Owner;
  private int detectorCount;
  private List<INamedItem> entries = new List<INamedItem>();
  private AlroliaValueRange<double> detectorRange;
  private AlroliaDetectorTypes detectorType;
  public DetectorBase( AppContext owner )
  {
    Owner = owner;
  }

  public int GetDetectorCount() => detectorCount;

  /// <summary>
  /// Writes the same field that GetDetectorCount returns.
  /// </summary>
  public void SetId( int value ) => detectorCount = value;

  public List<INamedItem> GetEntries() => entries;

  public void SetEntries( List<INamedItem> value ) => entries = value;

  public AlroliaValueRange<double> GetDetectorRange() => detectorRange;

  public void SetDetectorRange( AlroliaValueRange<double> value ) => detectorRange = value;

  public AlroliaDetectorTypes GetDetectorType() => detectorType;

  public void SetDetectorType( AlroliaDetectorTypes value ) => detectorType = value;

  public void AddItem( INamedItem item )
  {
    GetEntries().Add( item );
  }

  /// <summary>
  /// Leaves the entry list untouched; only ResetState clears it.
  /// </summary>
  public virtual void ClearItems()
  {
  }

  public virtual void Start()
  {
    ResetState();
  }

  public virtual void Stop()
  {
  }

  protected virtual void ResetState()
  {
    // Clears the list in place rather than replacing it, so a list passed to SetEntries is emptied
    // too.
    GetEntries().Clear();
    SetDetectorRange( null );
    SetDetectorType( default( AlroliaDetectorTypes ) );
  }
}
