/*
 * Keeps an index of a data file's scan entries and answers lookups between scan numbers, retention
 * times and entries. Each entry ties a function number and scan number to an MS level, polarity,
 * retention time and file position. Entries come in through the add overloads, either while
 * building from spectra and function elements or from read(), which replays stored VL_Data
 * records. sort() then orders both lists and sets the flag that the binary-search lookups demand.
 * Scan-to-time lookups search list directly, while time-to-scan lookups search RTlist and then go
 * back to list to filter by MS level and polarity.
 */
namespace Telrarel.BRANOTOR {
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public partial class BRANOTOR_VLS : ALROLIAMfileDataBlock {
        /// <summary>
        /// Set by sort() and by read(); the lookups that binary search throw ApplicationException
        /// while it is false.
        /// </summary>
        bool sorted;
        /// <summary>
        /// Holds one entry per spectrum or function element, searched once sorted by binary search
        /// with a (function, scan) key.
        /// </summary>
        List<VLS_Ent> list = new List<VLS_Ent>();
        /// <summary>
        /// Retention-time index used only by RT2Scan; entries read back with zero scan number, MS
        /// level and polarity never enter it.
        /// </summary>
        List<RT2Ent> RTlist = new List<RT2Ent>();
        /// <summary>
        /// File positions of read entries whose scan number, MS level and polarity are all zero;
        /// getExternalScan hands out this live list, so callers also see later additions.
        /// </summary>
        List<long> externalscan=new List<long>();
        internal BRANOTOR_VLS( ALROLIAMfileDataAccess file ) : base( 0 , -1 , file ) {
            //nop
        }
        internal List<long> getExternalScan() {
            return externalscan;
        }
        internal override void resolve() {
            base.resolve();
            // The static is set after base.resolve() so it carries whatever position that call
            // settles for this block.
            ALROLIAMfileDataBlock.fpos_VLS = fpos;
        }
        public override void Write() {
            if( ALROLIAMfileDataAccess.DEBUG ) {
                Console.WriteLine( "Write BRANOTOR_VLS..." );
                printSummary();
            }

            // reset para
            sort();
            resetRead();

            // write para's
            foreach( VLS_Ent e in getListSorted() ) {
                facc.Write( e.ToData() );
            }
            facc.WriteEOS();

            //calc actual
            actualLen = facc.Position - base.getDataPos();

            // going for next
            if( next != null ) {
                next.resolve();     // going for next
            }
        }
        /// <summary>
        /// Rebuilds both lists from stored records and sets sorted without calling sort(), so
        /// lookups depend on the records having been stored in sorted order, as Write produces
        /// them.
        /// </summary>
        internal override void read() {
            resetRead();
            foreach( VL_Data data in facc.ReadLoop() ) {
                add( data );
            }
            sorted = true;
        }
        /// <summary>
        /// Adds both a scan entry and a matching retention-time entry, so the spectrum can be found
        /// by scan number or by time.
        /// </summary>
        internal void add( BRANOTOR_Spectrum spectrum , BRANOTOR_Function func , long fpos ) {
            list.Add( new VLS_Ent( func.FuncType , func.FuncNo , spectrum.ScanNum , spectrum.MsLevel , spectrum.Polarity , spectrum.RT , fpos ) );
            RTlist.Add( new RT2Ent( func.FuncNo , func.FuncType , spectrum.ScanNum , spectrum.RT ) );
        }
        /// <summary>
        /// Function-level entries go only into list and never into RTlist, so RT2Scan cannot land
        /// on them.
        /// </summary>
        internal void add( BRANOTOR_FunctionElem func , long fpos ) {
            list.Add( new VLS_Ent( func.FuncType , func.FuncNo , fpos ) );
        }
        internal void add( VL_Data data ) {
            VLS_Ent ent = new VLS_Ent( data );
            list.Add( ent );
            // An entry with zero scan number, MS level and polarity counts as function-level: its
            // position goes to externalscan instead of the time index.
            if( ent.ScanNum == 0 && ent.MsLevel == 0 && ent.Polarity == 0 ) {
                externalscan.Add( ent.FPos );
            } else {
                RTlist.Add( new RT2Ent( ent.FuncNo , ent.FuncType , ent.ScanNum , ent.RT ) );
            }
        }
        internal void sort() {
            list.Sort();
            RTlist.Sort();

            sorted = true;
        }
        internal IEnumerable<VLS_Ent> getListSorted() {
            foreach( VLS_Ent e in list ) {
                yield return e;
            }
        }

        /// <summary>
        /// Finds the scan at or just after the given retention time in the function. A time past
        /// the function's last entry clamps to that entry. For example, with 5 entries and no
        /// match, the insertion point 5 becomes index 4.
        /// </summary>
        public uint? RT2Scan( int funcNo , TimeSpan rt ) {
            if( !sorted ) {
                throw new ApplicationException( "BRANOTOR_VLS not sorted" );
            }
            int pos = RTlist.BinarySearch( new RT2Ent( funcNo , rt ) );
            if( pos < 0 ) {
                pos = ~pos;
            }
            // When the insertion point falls past the end or on another function's entry, the
            // previous entry is used instead.
            if( pos >= RTlist.Count || RTlist[ pos ].FuncNo != funcNo ) {
                pos = pos - 1;
            }
            return RTlist[ pos ].ScanNum();
        }
        public uint? RT2Scan( int funcNo , double RTmin ) {
            return RT2Scan( funcNo , TimeSpan.FromMinutes( RTmin ) );
        }
        /// <summary>
        /// Starts at the time-matched scan and walks scan numbers downward, then upward from the
        /// scan after the start, returning the first scan whose entry passes check. Each walk stops
        /// at the first scan number with no entry. Example: start at scan 10 asking for MS level 2
        /// checks 10, 9, 8 and so on, then 11, 12 and so on. If nothing passes, the result is the
        /// first scan seen with MS level 0 and polarity 0, or null.
        /// </summary>
        public uint? RT2Scan( int funcNo , TimeSpan rt , uint msLevel , char polarity ) {
            uint? result , start , defresult = null , index;
            int pos;

            result = start = RT2Scan( funcNo , rt );
            if( !result.HasValue ) { return result; }   // null
            // With neither an MS level nor a polarity requested, the time match itself is the
            // answer.
            if( msLevel == 0 && polarity == 0 ) { return result; }   // 条件なし

            // 前方検索
            while( ( pos = searchFirstScan( funcNo , result.Value ) ) >= 0 ) {
                if( check( result , list[ pos ] , msLevel , polarity , ref defresult ) ) {
                    return result;
                } else {
                    index = result;
                    result = ( !index.HasValue ? default( uint? ) : index.GetValueOrDefault() - 1u );
                }
            }

            // 後方検索
            index = start;
            // The upward walk begins one past the starting scan because the downward walk has
            // already checked the start.
            result = ( !index.HasValue ? default( uint? ) : new uint?( index.GetValueOrDefault() + 1u ) );
            while( ( pos = searchFirstScan( funcNo , result.Value ) ) >= 0 ) {
                if( check( result , list[ pos ] , msLevel , polarity , ref defresult ) ) {
                    return result;
                } else {
                    index = result;
                    result = ( !index.HasValue ? default( uint? ) : new uint?( index.GetValueOrDefault() + 1u ) );
                }
            }
            return defresult;


        }
        /// <summary>
        /// An entry passes when the requested level is 0 and the polarity matches, when the levels
        /// match and the requested polarity is 0, or when both match. A failing entry with level 0
        /// and polarity 0 becomes the fallback, but only the first such entry, since defRet is left
        /// alone once set. Example: asking for level 2 and '+', an entry at level 1 '+' fails
        /// without touching defRet.
        /// </summary>
        bool check( uint? rtResult , VLS_Ent info , uint msLevel , char polarity , ref uint? defRet ) {
            if( msLevel == 0 && info.Polarity == polarity ) { return true; }
            if( info.MsLevel == msLevel && polarity == 0 ) { return true; }
            if( info.MsLevel == msLevel && info.Polarity == polarity ) { return true; }
            if( !defRet.HasValue ) {
                if( info.MsLevel == 0 && info.Polarity == 0 ) {
                    defRet = rtResult;
                }
            }
            return false;
        }
        public uint? RT2Scan( int funcNo , double RTmin , uint msLevel , char polarity ) {
            return RT2Scan( funcNo , TimeSpan.FromMinutes( RTmin ) , msLevel , polarity );
        }

        /// <summary>
        /// Exact scan lookup: a missing scan gives a null time rather than a neighbouring one.
        /// </summary>
        public TimeSpan? Scan2RT( int funcNo , uint scanNum ) {
            VLS_Ent ent = get( funcNo , scanNum );
            return ( ent != null ? new TimeSpan?( ent.RT ) : new TimeSpan?() );
        }
        public double? Scan2RTmin( int funcNo , uint scanNum ) {
            TimeSpan? defaultRT = Scan2RT( funcNo , scanNum );
            return ( defaultRT.HasValue ? new double?( defaultRT.Value.TotalMinutes ) : default( double? ) );
        }

        /// <summary>
        /// Returns the entry's index, or the bitwise complement of the insertion point when no
        /// entry has that function and scan number.
        /// </summary>
        int searchFirstScan( int funcNo , uint scannum ) {
            if( !sorted ) {
                throw new ApplicationException( "BRANOTOR_VLS not sorted" );
            }
            return list.BinarySearch( new VLS_Ent( funcNo , scannum ) );
        }
        /// <summary>
        /// Converts the time to a scan number first, so the index refers to the scan RT2Scan chose;
        /// .Value throws if RT2Scan returned null.
        /// </summary>
        int searchFirstRT( int funcNo , TimeSpan rt ) {
            return searchFirstScan( funcNo , RT2Scan( funcNo , rt ).Value );
        }
        internal VLS_Ent get( int funcNo , uint scanNum ) {
            int pos = searchFirstScan( funcNo , scanNum );
            return ( pos >= 0 ? list[ pos ] : null );
        }
        internal VLS_Ent get( int funcNo , TimeSpan rt ) {
            int pos = searchFirstRT( funcNo , rt );
            return ( pos >= 0 ? list[ pos ] : null );
        }
        /// <summary>
        /// Looks up scan number 0 of the function.
        /// </summary>
        internal VLS_Ent getSpectrumOnly( int funcNo ) {
            return get( funcNo , 0 );
        }
        internal long getSpectrumPos(int funcNo) {
            return getSpectrumOnly( funcNo ).FPos;
        }
        /// <summary>
        /// Takes a searchFirstScan result: a hit is used as is, and a miss moves to the insertion
        /// point, clamped to the last entry. Example: with 10 entries, a miss past the end gives
        /// complement 10, which is clamped to index 9. The returned copy is built with its list
        /// index.
        /// </summary>
        VLS_Ent nextGet( int pos ) {
            if( !sorted ) {
                throw new ApplicationException( "BRANOTOR_VLS not sorted" );
            }
            if( pos >= 0 ) {
                return new VLS_Ent( list[ pos ] , (uint)pos );
            }
            pos = ~pos;
            if( pos >= list.Count ) {
                pos = list.Count - 1;
            }
            return new VLS_Ent( list[ pos ] , (uint)pos );
        }
        internal VLS_Ent nextGet( int funcNo , uint scanNum ) {
            return nextGet( searchFirstScan( funcNo , scanNum ) );
        }
        internal VLS_Ent nextGet( int funcNo , TimeSpan rt ) {
            return nextGet( searchFirstRT( funcNo , rt ) );
        }
        /// <summary>
        /// Walks forward from startPos to the end of the list without checking the function number
        /// and returns the first entry at the requested MS level. Failing that, it returns the
        /// first entry with MS level 0 and a scan number above 0, or null.
        /// </summary>
        VLS_Ent getScanOnNewFunc( int startPos , uint msLevel ) {
            if( !sorted ) {
                throw new ApplicationException( "BRANOTOR_VLS not sorted" );
            }
            int? def = null;

            for( int pos = startPos ; pos < list.Count ; pos++ ) {
                if( msLevel == list[ pos ].MsLevel ) {
                    return new VLS_Ent( list[ pos ] , (uint)pos );
                } else if( !def.HasValue && list[ pos ].MsLevel == 0 && 0 < list[ pos ].ScanNum ) {
                    def = pos;  // 一旦デフォルトに候補を入れる。見つかればそこで終了
                }
            }
            return def.HasValue ? new VLS_Ent(list[def.Value], (uint)def.Value) : null;
        }
        /// <summary>
        /// Follows the same walk, except that with MS level 0 any entry of the requested polarity
        /// matches; otherwise level and polarity must both match. The fallback needs MS level 0,
        /// polarity 0 and a scan number above 0.
        /// </summary>
        VLS_Ent getScanOnNewFunc( int startPos , uint msLevel , char polarity ) {
            if( !sorted ) {
                throw new ApplicationException( "BRANOTOR_VLS not sorted" );
            }
            int? def = null;

            for( int pos = startPos ; pos < list.Count ; pos++ ) {
                if( msLevel==0 && polarity == list[ pos ].Polarity ) {
                    return new VLS_Ent( list[ pos ] , (uint)pos );
                } else if( msLevel == list[ pos ].MsLevel && polarity == list[ pos ].Polarity ) {
                    return new VLS_Ent( list[ pos ] , (uint)pos );
                } else if( !def.HasValue && list[ pos ].MsLevel == 0 && list[ pos ].Polarity == 0 && 0 < list[ pos ].ScanNum ) {
                    def = pos;  // 一旦デフォルトに候補を入れる。見つかればそこで終了
                }
            }
            return def.HasValue ? new VLS_Ent( list[ def.Value ] , (uint)def.Value ) : null;
        }
        /// <summary>
        /// MS level 0 means no filter, so the plain neighbour lookup is used; otherwise the walk
        /// starts at the scan's index or its insertion point.
        /// </summary>
        internal VLS_Ent nextGetMS( int funcNo , uint scanNum , uint msLevel ) {
            if( msLevel == 0 ) {
                return nextGet( funcNo , scanNum );
            }
            int pos = searchFirstScan( funcNo , scanNum );
            return getScanOnNewFunc( pos < 0 ? ~pos : pos , msLevel );
        }
        internal VLS_Ent nextGetMS( int funcNo , TimeSpan rt , uint msLevel ) {
            return ( msLevel == 0 ? nextGet( funcNo , rt ) : getScanOnNewFunc( searchFirstRT( funcNo , rt ) , msLevel ) );
        }
        /// <summary>
        /// Polarity 0 means no polarity filter, so the MS-only overload handles it.
        /// </summary>
        internal VLS_Ent nextGetMS( int funcNo , uint scanNum , uint msLevel , char polarity ) {
            if( polarity == 0 ) {
                return nextGetMS( funcNo , scanNum , msLevel );
            }
            int pos = searchFirstScan( funcNo , scanNum );
            return getScanOnNewFunc( pos < 0 ? ~pos : pos , msLevel , polarity );
        }
        internal VLS_Ent nextGetMS( int funcNo , TimeSpan rt , uint msLevel , char polarity ) {
            return ( polarity == 0 ? nextGetMS( funcNo , rt , msLevel ) : getScanOnNewFunc( searchFirstRT( funcNo , rt ) , msLevel , polarity ) );
        }
        /// <summary>
        /// The key "Count" gives the entry count, an integer key gives the entry at that index, and
        /// a key containing "func=" is parsed as '/'-separated name=value pairs. Example:
        /// "func=2/scan=15/MS=2" calls nextGetMS(2, 15, 2). Any other key goes to the base class.
        /// </summary>
        public override object GetInternalData( string key ) {
            int index = -1;
            bool isInt = false;
            try {
                // A parse failure just leaves isInt false, so the other key forms are tried next.
                index = int.Parse( key );
                isInt = true;
            } catch {
                // none
            }

            if( key == "Count" ) {
                return list.Count;
            }
            if( isInt ) {
                return list[ index ];
            }
            if( key.Contains( "func=" ) ) {
                int? funcNo = null;
                double? rt = null;
                uint? scan = null , MSLevel = null;
                char? polarity = null;
                string[] val;
                // Unrecognized names are ignored, and a later pair with the same name overwrites
                // an earlier one.
                foreach( string keys in key.Split( '/' ) ) {
                    val = keys.Split( '=' );
                    switch( val[ 0 ] ) {
                        case "func":
                            funcNo = int.Parse( val[ 1 ] );
                            break;
                        case "rt":
                            rt = double.Parse( val[ 1 ] );
                            break;
                        case "scan":
                            scan = uint.Parse( val[ 1 ] );
                            break;
                        case "MS":
                            MSLevel = uint.Parse( val[ 1 ] );
                            break;
                        case "polarity":
                            polarity = char.Parse( val[ 1 ] );
                            break;
                    }
                }
                // A scan number takes precedence over a time when both are given, and a polarity
                // is only used together with an MS level.
                if( funcNo.HasValue && MSLevel.HasValue && scan.HasValue && polarity.HasValue ) {
                    return nextGetMS( funcNo.Value , scan.Value , MSLevel.Value , polarity.Value );
                } else if( funcNo.HasValue && MSLevel.HasValue && scan.HasValue ) {
                    return nextGetMS( funcNo.Value , scan.Value , MSLevel.Value );
                } else if( funcNo.HasValue && scan.HasValue ) {
                    return nextGet( funcNo.Value , scan.Value );
                } else if( funcNo.HasValue && rt.HasValue && MSLevel.HasValue && polarity.HasValue ) {
                    return nextGetMS( funcNo.Value , TimeSpan.FromMinutes( rt.Value ) , MSLevel.Value , polarity.Value );
                } else if( funcNo.HasValue && rt.HasValue && MSLevel.HasValue ) {
                    return nextGetMS( funcNo.Value , TimeSpan.FromMinutes( rt.Value ) , MSLevel.Value );
                } else if( funcNo.HasValue && rt.HasValue ) {
                    return nextGet( funcNo.Value , TimeSpan.FromMinutes( rt.Value ) );
                } else {
                    return null;
                }
            }
            return base.GetInternalData( key );

        }
        internal override void printSummary() {
            base.printSummary(); Console.WriteLine( "List Count : {0}" , list.Count );
        }

        internal void dumpList() {
            Console.WriteLine( "== Dump List ==" );
            foreach( VLS_Ent dat in list ) {
                dat.DumpData();
            }
        }
    }
}
