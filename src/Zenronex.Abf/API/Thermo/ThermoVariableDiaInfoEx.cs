/*
 * Indexes the variable-DIA scan settings of a Thermo raw file: each distinct scan event string
 * gets one stored info object under a 1-based id, and each added scan records that id as both its
 * filter index and its event index. A private map from event string to id lets Add reuse ids, and
 * it is rebuilt after deserialization. Lookups then resolve one scan position, or all scans, back
 * to these shared info objects.
 */
using System.Runtime.Serialization;
using System.Linq;
using System.Collections.Generic;
using Zenronex.Abf.V2;
using NotSupportedException = System.NotSupportedException;



namespace Zenronex.Abf.API.Thermo
{
    [KnownType(typeof(ThermoEachScanInfo))]
    [DataContract]
    [KnownType(typeof(ThermoVariableDiaScanInfo))]
    public class ThermoVariableDiaInfoEx
    {
        [DataMember]
        public Dictionary<
            int, ThermoVariableDiaScanInfo> IdToVariableDiaScanInfoDict { get; private set; } =
                new Dictionary<int, ThermoVariableDiaScanInfo>();

        [DataMember]
        public List<ThermoEachScanInfo> EachScanInfo { get; private set; } =
            new List<ThermoEachScanInfo>();



        /// <summary>
        /// Data-contract deserialization does not run the constructor, so this hook is what makes
        /// the reverse map non-null before Add is called.
        /// </summary>
        [OnDeserialized]
        void _MyOnDeserializing( StreamingContext aMyStreamingContext )
        {
            // Keys by ScanEventStr, as Add does, so ids are reused after loading.
            _scanEventStrDict_forBatchAdd = IdToVariableDiaScanInfoDict.ToDictionary( _ => _.Value.ScanEventStr, _ => _.Key );
        }


        Dictionary<string, int> _scanEventStrDict_forBatchAdd;
        public ThermoVariableDiaInfoEx()
        {
            _scanEventStrDict_forBatchAdd = new Dictionary<string, int>();
        }



        /// <summary>
        /// True once any stored info is a product scan, and false when nothing has been added.
        /// </summary>
        public bool ContainsVariableDia => IdToVariableDiaScanInfoDict.Values.Any( _ => _.IsProductScan );

        /// <summary>
        /// sn is a zero-based position in EachScanInfo, not the ScanNumber stored in the record.
        /// </summary>
        public ThermoVariableDiaScanInfo ScanNoToVariableDiaScanInfo( int sn ) => IdToVariableDiaScanInfoDict[EachScanInfo[sn].ScanEventIndex];

        /// <summary>
        /// Pairs each stored info with the scans whose filter and event indexes both equal its ID.
        /// Infos with no such scans get no key, and scan numbers keep the order of EachScanInfo.
        /// </summary>
        public ILookup<ThermoVariableDiaScanInfo, int> GetVariableDiaScanInfoToScanNumsLookup()
        {
            return IdToVariableDiaScanInfoDict.Select( _ => _.Value ).SelectMany( XScanInfo => EachScanInfo.Where(
                                                XSNumber => XSNumber.ScanFilterIndex == XScanInfo.ID &&
                                                            XSNumber.ScanEventIndex == XScanInfo.ID )
                                            .Select( XSNumber => new
                                                                 {
                                                                     Updn = XScanInfo,
                                                                     XSNumber.ScanNumber
                                                                 }
                                                    ) ).ToLookup( _ => _.Updn, _ => _.ScanNumber );
        }


        public void Add( IThermoVariableDiaScanInfo scanInfo )
        {
            int _newId_SES_;
            if ( _scanEventStrDict_forBatchAdd.ContainsKey( scanInfo.ScanEventStr ) )
            {
                _newId_SES_ = _scanEventStrDict_forBatchAdd[scanInfo.ScanEventStr];
            }
            else
            {
                // Entries are never removed, so Count + 1 gives the first distinct event string id
                // 1, the next id 2.
                _newId_SES_ = IdToVariableDiaScanInfoDict.Count + 1;

                var _vdInfoNew = new ThermoVariableDiaScanInfo( scanInfo, _newId_SES_ );

                IdToVariableDiaScanInfoDict.Add( _newId_SES_, _vdInfoNew );
                _scanEventStrDict_forBatchAdd.Add( scanInfo.ScanEventStr, _newId_SES_ );
            }


            var _each = new ThermoEachScanInfo( scanInfo, _newId_SES_, _newId_SES_ );

            EachScanInfo.Add( _each );
        }
    }
}
