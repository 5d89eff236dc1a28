/*
 * Builds a compact index of a Thermo raw file's scans: each scan filter string and scan event
 * string is stored once under a 1-based integer id, and each per-scan record keeps only those ids.
 * Add keeps the id-to-string dictionaries and the private string-to-id maps in step, and the
 * deserialization hook rebuilds those maps so Add can continue after loading. Filter strings are
 * parsed by regular expressions into an m/z range, a polarity and an MS level, and the lookup
 * method uses these to group scan numbers.
 */
using System;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Linq;
using System.Globalization;
using System.Collections.Generic;
using Zenronex.Abf.V2;
using NotSupportedException = System.NotSupportedException;



namespace Zenronex.Abf.API.Thermo
{
    [DataContract]
    [KnownType(typeof(ThermoEachScanInfo))]
    public class ThermoScanInfoEx
    {
        [DataMember]
        public Dictionary<int, string> ScanFilterStrDict { get; private set; } = new Dictionary<int, string>();

        [DataMember]
        public Dictionary<int, string> ScanEventStrDict { get; private set; } = new Dictionary<int, string>();

        [DataMember]
        public List<ThermoEachScanInfo> EachScanInfo { get; private set; } = new List<ThermoEachScanInfo>();

        /// <summary>
        /// Data-contract deserialization does not run the constructor, so without this hook the
        /// reverse maps would be null and Add would throw. ToDictionary throws if two ids share one
        /// string, and Add never creates such a pair.
        /// </summary>
        [OnDeserialized]
        void _MyOnDeserializing( StreamingContext aMyStreamingContext )
        {
            _scanFilterStrDict_forBatchAdd = ScanFilterStrDict.ToDictionary( _ => _.Value, _ => _.Key );
            _scanEventStrDict_forBatchAdd = ScanEventStrDict.ToDictionary( _ => _.Value, _ => _.Key );
        }





        /// <summary>
        /// Reverse maps from string to id, which Add uses to give a string it has already seen the
        /// same id again.
        /// </summary>
        Dictionary<string, int> _scanFilterStrDict_forBatchAdd;
        Dictionary<string, int> _scanEventStrDict_forBatchAdd;
        public ThermoScanInfoEx()
        {
            _scanFilterStrDict_forBatchAdd = new Dictionary<string, int>();
            _scanEventStrDict_forBatchAdd = new Dictionary<string, int>();
        }


        /// <summary>
        /// n is a zero-based position in EachScanInfo, in the order Add was called, not the scan
        /// number stored in the record.
        /// </summary>
        public string ScanFilterStr( int n ) => ScanFilterStrDict[EachScanInfo[n].ScanFilterIndex];

        public string ScanEventStr( int n ) => ScanEventStrDict[EachScanInfo[n].ScanEventIndex];



        static readonly Regex _rxFilter_ = new Regex( @"FTMS(\s*[+-][^[]*)\[\s*([\d\.]+)\s*-\s*([\d\.]+)\s*\]" );
        static readonly Regex _rxPolarity_ = new Regex( @"\s+([+-])\s+" );
        /// <summary>
        /// Group 2 holds what follows "ms": "2" or "n" gives true and "1" gives false. A plain
        /// "Full ms " has no digit or n after it, so it does not match and the level stays null.
        /// </summary>
        static readonly Regex _rxMs2OrHigher_ = new Regex( @"\s+(SRM\s+)*ms([n\d]+)", RegexOptions.IgnoreCase );

        /// <summary>
        /// Returns true only when the pattern matches and both bounds parse. If the pattern matches
        /// but a bound such as "1.2.3" fails to parse, it returns false with mzRange null, though
        /// polarity and level may already be set.
        /// </summary>
        public bool TryToParseFilterStr( string filterStr, out ValueRange<double> mzRange, out VdpPolarity polarity, out bool? IsMs2OrHigher )
        {
            polarity = VdpPolarity.NC;
            IsMs2OrHigher = null;

            Match _m = _rxFilter_.Match( filterStr );
            mzRange = null;
            if ( !_m.Success )
                return false;

            // Polarity and MS level are searched in the text between FTMS and the bracket.
            string _restOfFilter_ = _m.Groups[1].Value;


            Match _mp = _rxPolarity_.Match( _restOfFilter_ );
            if ( _mp.Success )
                polarity = _mp.Groups[1].Value == "+" ? VdpPolarity.Positive
                    : _mp.Groups[1].Value == "-" ? VdpPolarity.Negative
                    : VdpPolarity.NC;

            Match _mms2 = _rxMs2OrHigher_.Match( _restOfFilter_ );
            if ( _mms2.Success )
                IsMs2OrHigher = _mms2.Groups[2].Value != "1";



            double _mzHi_, _mzLo_;
            // Parsing uses the invariant culture, so the decimal point is read the same under
            // every culture.
            if ( double.TryParse( _m.Groups[2].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out _mzHi_ ) &&
                 double.TryParse( _m.Groups[3].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out _mzLo_ ) )
            {
                mzRange = new ValueRange<double>( _mzHi_, _mzLo_ );
                return true;
            }



            return false;
        }



        /// <summary>
        /// Each key is the parsed range, the polarity and the filter string itself, so two filters
        /// with equal ranges stay apart. Filters that do not parse are dropped, and keys follow
        /// polarity, then range Lo, then Hi. NC and null mean no filtering on that field. When a
        /// level is given, filters whose level parsed as null are excluded.
        /// </summary>
        public ILookup<Tuple<ValueRange<double>, VdpPolarity, string>, int> GetMzRangeToScanNumsLookup( VdpPolarity polarity = VdpPolarity.NC,
                                                                       bool? isMs2OrHigher = null )
        {
            return ScanFilterStrDict.Select( _ =>
                                             {
                                                 ValueRange<double> _range;
                                                 VdpPolarity _polarity;
                                                 bool? _isMs2OrHigher_;
                                                 TryToParseFilterStr( _.Value, out _range, out _polarity, out _isMs2OrHigher_ );

                                                 return new { key = _.Key, value = _.Value, MzRange = _range, Polarity = _polarity, IsMs2OrHigher = _isMs2OrHigher_ };

                                             } )
                                     .Where( _=> _.MzRange!=null )
                                     .OrderBy( _ => _.Polarity )
                                     .ThenBy( _ => _.MzRange.Lo )
                                     .ThenBy( _ => _.MzRange.Hi )
                                     .SelectMany( _ => EachScanInfo.Where(
                                         XSNumber => XSNumber.ScanFilterIndex == _.key &&
                                                     (polarity == VdpPolarity.NC || _.Polarity == polarity) &&
                                                     (isMs2OrHigher == null || isMs2OrHigher == _.IsMs2OrHigher)
                                                     )
                                         .Select( XSNumber => new
                                                              {
                                                                  Updn = new Tuple<ValueRange<double>, VdpPolarity, string>( _.MzRange, _.Polarity, _.value ),
                                                                  XSNumber.ScanNumber
                                                              }
                                                    ) )
                                     .ToLookup( _ => _.Updn, _ => _.ScanNumber );

        }


        public void Add( IThermoScanHeader scanHdrInfo )
        {
            int _idx_SFS_;
            if ( _scanFilterStrDict_forBatchAdd.ContainsKey( scanHdrInfo.ScanFilterStr ) )
            {
                _idx_SFS_ = _scanFilterStrDict_forBatchAdd[scanHdrInfo.ScanFilterStr];
            }
            else
            {
                // Entries are never removed, so Count + 1 gives ids 1, 2, 3 in first-seen order:
                // filters A, A, B get ids 1, 1, 2.
                _idx_SFS_ = ScanFilterStrDict.Count + 1;

                ScanFilterStrDict.Add( _idx_SFS_, scanHdrInfo.ScanFilterStr );
                _scanFilterStrDict_forBatchAdd.Add( scanHdrInfo.ScanFilterStr, _idx_SFS_ );
            }


            int _idx_SES_;
            if ( _scanEventStrDict_forBatchAdd.ContainsKey( scanHdrInfo.ScanEventStr ) )
            {
                _idx_SES_ = _scanEventStrDict_forBatchAdd[scanHdrInfo.ScanEventStr];
            }
            else
            {
                _idx_SES_ = ScanEventStrDict.Count + 1;

                ScanEventStrDict.Add( _idx_SES_, scanHdrInfo.ScanEventStr );
                _scanEventStrDict_forBatchAdd.Add( scanHdrInfo.ScanEventStr, _idx_SES_ );
            }



            // The event id is found apart from the filter id, so a scan may carry filter id 1 and
            // event id 2.
            var _each = new ThermoEachScanInfo( scanHdrInfo, _idx_SFS_, _idx_SES_ );

            EachScanInfo.Add( _each );
        }
    }
}
