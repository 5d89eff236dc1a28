/*
 * Loads the measurement index of a Hive stream into a list of ProcessingState entries. Each entry
 * holds an Int64 timestamp and a state that reads itself from the stream. ReadIndexBlocks branches
 * on the major version already set on the reader by header parsing. Major 2 reads entries until a
 * map header, and major 3 reads a counted list inside a decompressed buffer. Any other major reads
 * nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Telrarel.Hive.Internal;

/// <summary>
/// Represents the index part of a Hive file.
/// Lists the entries of the measurement index block with their offsets.
/// </summary>
internal sealed class IndexBlockList
{
    #region private member
    /// <summary>
    /// Only ReadIndexBlocks adds entries, and nothing clears the list, so a second call appends to
    /// the first result.
    /// </summary>
    private List<ProcessingState> _list = new List<ProcessingState>();
    #endregion

    #region Properties
    private List<ProcessingState> List
    {
        get { return _list; }
        set { _list = value; }
    }
    #endregion

    #region Constructors
    public IndexBlockList()
    {

    }
    #endregion

    #region indexers
    internal int BlockCount()
    {
        return List.Count;
    }

    internal ProcessingState this[int index]
    {
        get { return List[index]; }
    }
    #endregion

    /// <summary>
    /// Returns a new list with this instance's entries followed by those of i2, and changes neither
    /// list.
    /// </summary>
    internal List<ProcessingState> MergeWith(IndexBlockList i2)
    {
        return this.List.Concat(i2.List).ToList();
    }

    internal void ReadIndexBlocks(HiveStreamReader file_reader)
    {
        //HIVE v2.0
        if (file_reader.GetFormatVersion().Major == 2)
        {
            file_reader.ExpectBlockMarker(FormatSymbols.BeginOfMeasurementIndexBlock);

            FormatSymbols symbol = file_reader.ReadBlockMarker();
            bool isAbsolutePositionIndex = false;
            // If the marker is neither of the two checked kinds, it is still consumed, and
            // timestamps are stored as read because the offset stays 0.
            long offsetIndex = 0; //Used on relative addressing

            if (symbol == FormatSymbols.AbsolutePositionIndex)
                isAbsolutePositionIndex = true;
            else if (symbol == FormatSymbols.OriginOfRelativeAddress)
            {
                isAbsolutePositionIndex = false;
                // With relative addressing, an origin of 1000 and a stored value of 24 give a
                // timestamp of 1024.
                offsetIndex = file_reader.ReadInt64();
            }

            // The map header ends the list, so a header found at once gives zero entries.
            while (!file_reader.IsMapHeader())
            {
                ProcessingState segIdx = new ProcessingState();

                long tmp = file_reader.ReadInt64();
                if (isAbsolutePositionIndex == true)
                {
                    //--- Absolute position
                    segIdx.SetTimestamp(tmp);
                }
                else
                {
                    //--- Relative Position
                    segIdx.SetTimestamp(tmp + offsetIndex);
                }

                segIdx.GetState().Read(file_reader);

                this.List.Add(segIdx);
            }

            file_reader.ExpectBlockMarker(FormatSymbols.EndOfMeasurementIndexBlock);
            // The StartOfAbfAsVDP marker must follow the index end, so the reader is left just
            // past that marker.
            file_reader.ExpectBlockMarker(FormatSymbols.StartOfAbfAsVDP);
            return;
        }
        else if (file_reader.GetFormatVersion().Major == 3)
        {
            file_reader.ExpectSymbol(HiveSymbols.BeginOfMeasurementIndexBlock);

            // The count is read before the decompressed buffer is pushed, and every entry is read
            // inside it. A count of 0 pushes and pops an empty read.
            uint idxLen = file_reader.ReadVarUInt32();     // get the count of the segment list
            file_reader.PushDecompressedBuffer();
            for (int idx = 0; idx < idxLen; idx++)
            {
                ProcessingState segIdx = new ProcessingState();

                long tmp = file_reader.ReadInt64();

                // Version 3 timestamps are stored as read, without adding any origin.
                segIdx.SetTimestamp(tmp);

                segIdx.GetState().Read(file_reader);

                List.Add(segIdx);
            }
            file_reader.PopBuffer();
            file_reader.ExpectSymbol(HiveSymbols.EndOfMeasurementIndexBlock);
            file_reader.ExpectSymbol(HiveSymbols.LimitOfHive);
        }
    }

    public override string ToString()
    {
        return string.Format(StringDecoder.Lookup(-1765056604), BlockCount());
    }
}
