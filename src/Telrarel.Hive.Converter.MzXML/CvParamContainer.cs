/*
 * Holds CV parameters in three lists (child text parameters, parameters, units) and searches them
 * recursively, checking this container's parameters first and then each child in order. Searches
 * return a CvParam carrying CVID_Unknown instead of null, and HasParam and HasParamFallback test
 * for that sentinel.
 */
using Telrarel.ALROLIA.Common;
using Telrarel.ALROLIA.PWizXML.PWizCV;
using System.Collections.Generic;
using System.Linq;

internal class CvParamContainer
{
  private IList<TextParameter> children = new List<TextParameter>();
  private IList<CvParam> parameters = new List<CvParam>();
  private IList<CvParam2> units = new List<CvParam2>();
  public CvParamContainer()
  {
  }

  protected internal IList<TextParameter> GetChildren() => children;
  protected void SetChildren( IList<TextParameter> value ) => children = value;

  protected internal IList<CvParam> GetParams() => parameters;

  protected void SetParams( IList<CvParam> value ) => parameters = value;

  protected internal IList<CvParam2> GetUnits() => units;

  protected void SetUnits( IList<CvParam2> value ) => units = value;

  /// <summary>
  /// Matches on exact CVID and updates an existing parameter in place, so this method never adds a
  /// second entry for the same term.
  /// </summary>
  internal void AddOrUpdateParam( CVID cvId, string value, CVID unitId )
  {
    var existing = GetParams().FirstOrDefault( param => param.GetCvId() == cvId );
    if ( existing == null )
    {
      ( ( ICollection<CvParam> )GetParams() ).Add( new CvParam( cvId, value, unitId ) );
      return;
    }

    existing.SetText( value );
    existing.SetUnitId( unitId );
  }

  /// <summary>
  /// double.ToString() with no format uses the current culture, so the stored text can differ
  /// between machines.
  /// </summary>
  internal void AddOrUpdateParam( CVID cvId, double value, CVID unitId ) => AddOrUpdateParam( cvId, value.ToString(), unitId );

  internal void ClearAll()
  {
    ( ( ICollection<TextParameter> )GetChildren() ).Clear();
    ( ( ICollection<CvParam> )GetParams() ).Clear();
    ( ( ICollection<CvParam2> )GetUnits() ).Clear();
  }

  internal CvParam FindParam( CVID cvId )
  {
    var found = GetParams().FirstOrDefault( param => CvExtensions.IsCvId( param, cvId ) );
    if ( found != null )
    {
      return found;
    }

    // A child result counts only if its id is not CVID_Unknown; the first such child wins, and if
    // none does, the null from FirstOrDefault falls through to the sentinel.
    var fromChild = GetChildren().Select( child => child.FindParam( cvId ) ).FirstOrDefault( param => param.GetCvId() != CVID.CVID_Unknown );
    if ( fromChild != null )
    {
      return fromChild;
    }

    return new CvParam( CVID.CVID_Unknown );
  }

  internal CvParam FindParamFallback( CVID cvId )
  {
    var found = GetParams().FirstOrDefault( param => CvExtensions.IsOrDescendsFrom( param, cvId ) );
    if ( found != null )
    {
      return found;
    }

    var fromChild = GetChildren().Select( child => child.FindParamFallback( cvId ) ).FirstOrDefault( param => param.GetCvId() != CVID.CVID_Unknown );
    if ( fromChild != null )
    {
      return fromChild;
    }

    return new CvParam( CVID.CVID_Unknown );
  }

  internal IList<CvParam> CollectParams( CVID cvId )
  {
    // Unlike the Find methods, returns every match: this container's matches first, then each
    // child's in child order, or an empty list.
    var matches = GetParams().Where( param => CvExtensions.IsDescendantOf( param.GetCvId(), cvId ) ).ToList();
    CoreExtensions.ForEach( GetChildren().SelectMany( child => child.CollectParams( cvId ) ), param => matches.Add( param ) );
    return matches;
  }

  internal bool HasParam( CVID cvId ) => FindParam( cvId ).GetCvId() != CVID.CVID_Unknown;

  internal bool HasParamFallback( CVID cvId ) => FindParamFallback( cvId ).GetCvId() != CVID.CVID_Unknown;
}
