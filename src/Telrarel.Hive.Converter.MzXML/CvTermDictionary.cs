/*
 * Maps names to CVID terms under a normalized key. SetTerm and FindTerm both pass names through
 * NormalizeChars and then a regex replacement, so different spellings can share one entry, and
 * SetTerm overwrites earlier mappings except those IsReservedMapping protects.
 */
using System;
using Telrarel.ALROLIA.PWizXML.PWizCV;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

internal sealed class CvTermDictionary
{
  private readonly Dictionary<string, CVID> terms = new Dictionary<string, CVID>();
  public CvTermDictionary()
  {
  }

  internal Dictionary<string, CVID> GetTerms() => terms;

  /// <summary>
  /// True for four fixed key/current/replacement combinations, and for any key whenever the
  /// replacement is UO_volt_second_per_square_centimeter, so that term never replaces an existing
  /// entry.
  /// </summary>
  private bool IsReservedMapping( string key, CVID current, CVID replacement )
  {
    if ( !( key == EncodedStrings.Resolve( -29552667 ) && current == CVID.MS_unit_OBSOLETE && replacement == CVID.UO_unit ) )
    {
      if ( !( key == EncodedStrings.Resolve( -29552655 ) && current == CVID.MS_photoionization && replacement == CVID.UO_pi ) )
      {
        if ( !( key == EncodedStrings.Resolve( -29552655 ) && current == CVID.MS_photoionization && replacement == CVID.MS_isoelectric_point ) )
        {
          if ( !( key == EncodedStrings.Resolve( -29552645 ) && current == CVID.MS_delayed_extraction && replacement == CVID.MS_____DE__ ) )
          {
            return replacement == CVID.UO_volt_second_per_square_centimeter;
          }
        }
      }
    }
    return true;
  }

  internal void SetTerm( string name, CVID term )
  {
    var text = NormalizeKey( name );
    // A new name is stored directly; an existing entry is kept only when the mapping is reserved.
    CVID current;
    if ( GetTerms().TryGetValue( text, out current ) && IsReservedMapping( text, current, term ) )
    {
      return;
    }
    GetTerms()[text] = term;
  }

  internal CVID FindTerm( string name )
  {
    var text = NormalizeKey( name );
    // Scans entries with ordinal string.Equals instead of indexing. Keys are never null, because
    // NormalizeChars maps null to empty, so a real match never equals the default pair used as the
    // miss test.
    var keyValuePair = GetTerms().FirstOrDefault( entry => string.Equals( text, entry.Key ) );
    if ( keyValuePair.Equals( new KeyValuePair<string, CVID>() ) )
    {
      return CVID.CVID_Unknown;
    }
    return keyValuePair.Value;
  }

  private string NormalizeKey( string name ) => Regex.Replace( NormalizeChars( name ), EncodedStrings.Resolve( -29552763 ), EncodedStrings.Resolve( -29552756 ) );

  private string NormalizeChars( string name )
  {
    if ( string.IsNullOrEmpty( name ) )
    {
      return string.Empty;
    }
    // Letters and digits are lowercased and '+' is kept; every other character becomes '_' when
    // the name has this prefix, or a space otherwise. For example, 'Mass-Range' without the prefix
    // becomes 'mass range' before the regex step.
    if ( name.StartsWith( EncodedStrings.Resolve( -29552748 ) ) )
    {
      return new string( ( from c in name
                           select ( char.IsLetterOrDigit( c ) || c == '+' ) ? char.ToLower( c ) : '_' ).ToArray() );
    }
    return new string( ( from c in name
                         select char.IsLetterOrDigit( c ) || c == '+' ? char.ToLower( c ) : ' ' ).ToArray() );
  }
}
