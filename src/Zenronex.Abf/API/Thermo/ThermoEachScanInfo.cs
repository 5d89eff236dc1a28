/*
 * Holds one scan's identity: its number, segment and event taken from a scan header, plus a filter
 * index and an event index supplied by the caller. The values are set once in the constructor and
 * are marked for data-contract serialization. Equality and hashing use all five fields, so two
 * instances built from the same values behave as one key in a dictionary or set.
 */
using System;
using System.Runtime.Serialization;


namespace Zenronex.Abf.API.Thermo {


    /// <summary>
    /// Summary of a scan. Because not all the info from probably not all the info from
    /// a scan needs to stay loaded, we use this structure to refer to one
    /// of thermo's RawxServer data objects that stores all the info.
    /// </summary>
    [DataContract]
    public class ThermoEachScanInfo : IEquatable<ThermoEachScanInfo> {
        [DataMember]
        public int ScanNumber { get; private set; }

        [DataMember]
        public int ScanFilterIndex { get; private set; }

        [DataMember]
        public int ScanEventIndex { get; private set; }

        [DataMember]
        public int SegmentNo { get; private set; }

        [DataMember]
        public int EventNo { get; private set; }


        /// <summary>
        /// Reads the header's scan number, segment and event. The two indices are stored as passed
        /// and are not checked against the header.
        /// </summary>
        public ThermoEachScanInfo(IThermoScanHeader scanHdr, int scanFilterNdx,
        int scanEventNdx) {
            this.ScanNumber = scanHdr.ScanNumber;
            this.SegmentNo = scanHdr.SegmentNo;
            this.EventNo = scanHdr.EventNo;

            this.ScanFilterIndex = scanFilterNdx;
            this.ScanEventIndex = scanEventNdx;
        }


        public override bool Equals(object obj) {
            // Any object that is not a ThermoEachScanInfo becomes null here, so it compares
            // unequal instead of throwing.
            return this.Equals(obj as ThermoEachScanInfo);
        }


        public bool Equals(ThermoEachScanInfo other) {
            // All five fields must match. Keep this list in step with GetHashCode so that equal
            // objects always hash alike.
            return other != null
                   && this.ScanNumber == other.ScanNumber
                   && this.ScanFilterIndex == other.ScanFilterIndex
                   && this.ScanEventIndex == other.ScanEventIndex
                   && this.SegmentNo == other.SegmentNo
                   && this.EventNo == other.EventNo;
        }


        public override int GetHashCode() {
            int hashCode = 929761890;
            hashCode = hashCode + this.ScanNumber.GetHashCode();
            // Each step multiplies the running value before adding the next field, so the order of
            // the fields changes the result.
            hashCode = hashCode * -1521134295 + this.ScanFilterIndex.GetHashCode();
            hashCode = hashCode * -1521134295 + this.ScanEventIndex.GetHashCode();
            hashCode = hashCode * -1521134295 + this.SegmentNo.GetHashCode();
            hashCode = hashCode * -1521134295 + this.EventNo.GetHashCode();
            return hashCode;
        }


        public override string ToString() {
            // Example: scan 12, segment 1, event 3, filter 0, event index 2 gives "Scan=12/1/3,
            // filter=0,scanEvent=2".
            return string.Format("Scan={0}/{1}/{2}, filter={3},scanEvent={4}", this.ScanNumber, 
                this.SegmentNo, this.EventNo, this.ScanFilterIndex, this.ScanEventIndex);
        }


    }


}
