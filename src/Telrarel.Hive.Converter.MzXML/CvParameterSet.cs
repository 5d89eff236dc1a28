/*
 * Mutable holder for one CV term entry: accession, name, value, unit name, an enabled flag, parent
 * and child term lists, and lookups by name and by key. No field is initialized, so lists and
 * lookups stay null and isEnabled stays false until set.
 */
using Telrarel.ALROLIA.Common;
using Telrarel.ALROLIA.PWizXML.PWizCV;
using System.Collections.Generic;
using System.Linq;

internal sealed class CvParameterSet
{
  private CVID accession;
  private string name;
  private string value;
  private string unitName;
  private bool isEnabled;
  private IList<CVID> parents;
  private IList<CVID> children;
  /// <summary>
  /// An ILookup may hold several terms per name, and indexing it with an absent key yields an empty
  /// sequence rather than throwing.
  /// </summary>
  private ILookup<string, CVID> termsByName;
  private IList<string> keys;
  /// <summary>
  /// Likewise allows several values per key.
  /// </summary>
  private ILookup<string, string> valuesByKey;
  public CvParameterSet()
  {
  }
  internal CVID GetAccession() => accession;
  internal void SetAccession( CVID newValue ) => accession = newValue;
  internal string GetName() => name;
  internal void SetName( string newValue ) => name = newValue;
  internal string GetValue() => value;
  internal void SetValue( string newValue ) => value = newValue;
  internal string GetUnitName() => unitName;
  internal void SetUnitName( string newValue ) => unitName = newValue;
  internal bool GetIsEnabled() => isEnabled;
  internal void SetIsEnabled( bool newValue ) => isEnabled = newValue;
  internal IList<CVID> GetParents() => parents;
  internal void SetParents( IList<CVID> newValue ) => parents = newValue;
  internal IList<CVID> GetChildren() => children;
  internal void SetChildren( IList<CVID> newValue ) => children = newValue;
  internal ILookup<string, CVID> GetTermsByName() => termsByName;
  internal void SetTermsByName( ILookup<string, CVID> newValue ) => termsByName = newValue;
  internal IList<string> GetKeys() => keys;
  internal void SetKeys( IList<string> newValue ) => keys = newValue;
  internal ILookup<string, string> GetValuesByKey() => valuesByKey;
  internal void SetValuesByKey( ILookup<string, string> newValue ) => valuesByKey = newValue;
}
