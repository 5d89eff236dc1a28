/*
 * Keeps an offset table at a fixed stream position that locates one head segment and a fixed
 * number of entry segments, all stored after the table. As segments are written, resized or
 * removed, WriteSegment and RemoveSegment shift the following bytes with MoveBlock and fix up
 * offsets with FixOffsets. They report whether the table needs rewriting. A start offset of zero
 * marks a segment as absent. The table always has count plus one slots, so its size never changes
 * and it can be rewritten in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

internal sealed class PageJournal
{
   private Segment headEntry;
   private List<Segment> entries;
   private long headerPos;
   /// <summary>
   /// First byte after the offset table, known only once WriteHeader has run for the first time,
   /// and zero before that.
   /// </summary>
   private long seekPos;
   private bool headerWritten;
   private bool dirty;
   /// <summary>
   /// Both writers are assigned from outside after construction; they must be set before the first
   /// WriteHeader or CommitVersion call, because those calls dereference them.
   /// </summary>
   internal ScanTiming journalWriter;
   internal HiveHeader headerWriter;
   private ushort version = (ushort) 2;

   public PageJournal(int count, long headerPos)
   {
      this.SetHeadEntry(new Segment());
      this.SetEntries(Enumerable.Range(0, count).Select<int, Segment>(x => new Segment()).ToList<Segment>());
      this.headerPos = headerPos;
   }

   public Segment HeadEntry() => this.headEntry;

   private void SetHeadEntry(Segment value) => this.headEntry = value;

   public List<Segment> Entries() => this.entries;

   private void SetEntries(List<Segment> value) => this.entries = value;

   public bool HeaderWritten() => this.headerWritten;

   private void SetHeaderWritten(bool value) => this.headerWritten = value;

   public bool IsDirty() => this.dirty;

   public void SetDirty(bool value) => this.dirty = value;

   internal ushort Version() => this.version;

   internal void SetVersion(ushort value) => this.version = value;

   public ushort CommitVersion(CompressedHiveWriter bw)
   {
      this.headerWriter.WriteFooter(bw, this.Version());
      return this.Version();
   }

   public void WriteHead(CompressedHiveWriter bw, byte[] rawData)
   {
      // Before the table exists, whatever already lies past headerPos is dropped: the table is
      // written over it and the stream is truncated at the table's end, so the head starts empty.
      if (!this.HeaderWritten())
      {
         this.HeadEntry().SetStartOffset(0L);
         this.HeadEntry().SetLength(0);
         if (this.headerPos < bw.GetLength())
        {
           this.WriteHeader(bw);
           bw.GetStream().SetLength(this.seekPos);
        }
         else
         {
           this.WriteHeader(bw);
         }
      }

      // The table is rewritten only when WriteSegment reports a changed offset or length.
      if (!this.WriteSegment(bw, rawData, this.HeadEntry()))
        return;
      this.WriteHeader(bw);
   }

   public void WriteEntry(CompressedHiveWriter bw, int entryNo, byte[] rawdata)
   {
      if (!this.HeaderWritten())
      {
         // Unlike WriteHead, bytes already past headerPos are kept. They are read, the table is
         // written over them, and they are written back after the table as the head segment with
         // their raw length. For example, with headerPos 100 and a 160-byte stream, 60 bytes are
         // saved and become the head at seekPos.
         if (this.headerPos < bw.GetLength())
        {
           int length = (int) (bw.GetLength() - this.headerPos);
           byte[] buffer = new byte[length];
           bw.GetStream().Seek(this.headerPos, SeekOrigin.Begin);
           bw.GetStream().Read(buffer, 0, length);
           this.WriteHeader(bw);
           this.HeadEntry().SetStartOffset(this.seekPos);
           this.HeadEntry().SetLength(length);
           bw.GetStream().Seek(this.seekPos, SeekOrigin.Begin);
           bw.GetStream().Write(buffer, 0, length);
        }
      else
        {
          this.WriteHeader(bw);
        }
      }

      if (!this.WriteSegment(bw, rawdata, this.Entries()[entryNo]))
        return;
      this.WriteHeader(bw);
   }

   public void ClearHead(CompressedHiveWriter bw)
   {
      // Without a table, the stream is cut back to headerPos, which also drops any bytes lying
      // there.
      if (!this.HeaderWritten())
      {
         bw.GetStream().SetLength(this.headerPos);
         this.HeadEntry().SetStartOffset(0L);
         this.HeadEntry().SetLength(0);
      }
      else
      {
         this.RemoveSegment(bw, this.HeadEntry());
        this.WriteHeader(bw);
      }
   }

   public void ClearEntry(CompressedHiveWriter bw, int entryNo)
   {
      if (!this.HeaderWritten())
         return;
      this.RemoveSegment(bw, this.Entries()[entryNo]);
      this.WriteHeader(bw);
   }

   public void CompactEntries(CompressedHiveWriter bw)
   {
      if (!this.HeaderWritten())
         return;
      bool cleared = false;
      foreach (Segment entry in this.Entries())
      {
         if (entry.GetStartOffset() != 0L)
         {
            cleared = true;
            entry.SetStartOffset(0L);
            entry.SetLength(0);
         }
      }
      if (!cleared)
         return;
      // If the head already sits right after the header, the cleared entries lay past it, so
      // truncating at the head's end is enough before the header is rewritten.
      if (this.HeadEntry().GetStartOffset() == this.seekPos)
      {
         bw.GetStream().SetLength(this.HeadEntry().GetStartOffset() + (long) this.HeadEntry().GetLength());
         this.WriteHeader(bw);
         return;
      }
      // Otherwise the head is copied out, everything after the table is truncated, and the head is
      // written back at seekPos, so it is the only segment left.
      byte[] buffer = new byte[this.HeadEntry().GetLength()];
      bw.GetStream().Seek(this.HeadEntry().GetStartOffset(), SeekOrigin.Begin);
      bw.GetStream().Read(buffer, 0, this.HeadEntry().GetLength());
      bw.GetStream().SetLength(this.seekPos);
      bw.GetStream().Seek(this.seekPos, SeekOrigin.Begin);
      bw.GetStream().Write(buffer, 0, this.HeadEntry().GetLength());
      this.HeadEntry().SetStartOffset(this.seekPos);
      this.WriteHeader(bw);
   }

   /// <summary>
   /// Returns true when this segment's offset or length changed, or when other segments moved, so
   /// the caller must rewrite the table. Returns false when the new data fit exactly where the old
   /// data was.
   /// </summary>
   private bool WriteSegment(CompressedHiveWriter bw, byte[] rawdata, Segment segment)
   {
      if (segment.GetStartOffset() == 0L)
      {
         segment.SetStartOffset(bw.GetLength());
         segment.SetLength(bw.CompressToStreamAt(rawdata, segment.GetStartOffset()));
         return true;
      }

      int previousLength;
      // When the segment is the only data after the table, it is recompressed in place and the
      // stream is trimmed to its new end, which drops leftover bytes if it shrank.
      if (segment.GetStartOffset() == this.seekPos && segment.GetEndOffset() == bw.GetLength())
      {
         previousLength = segment.GetLength();
         segment.SetLength(bw.CompressToStreamAt(rawdata, segment.GetStartOffset()));
         if (segment.GetLength() != previousLength)
         {
            bw.GetStream().SetLength(segment.GetEndOffset());
            return true;
         }
         return false;
      }

       byte[] compressed = bw.CompressToArray(rawdata);
       if (segment.GetLength() == compressed.Length)
      {
         bw.GetStream().Seek(segment.GetStartOffset(), SeekOrigin.Begin);
            bw.GetStream().Write(compressed, 0, compressed.Length);
         return false;
      }

      if (segment.GetEndOffset() == bw.GetLength())
      {
         bw.GetStream().Seek(segment.GetStartOffset(), SeekOrigin.Begin);
            bw.GetStream().Write(compressed, 0, compressed.Length);
        segment.SetLength(compressed.Length);
            bw.GetStream().SetLength(segment.GetEndOffset());
      }
      else
      {
         // When other data follows, that data is shifted by the length change. For example, start
         // 500, old length 40 and new length 55 moves the bytes at 540 to 555, and FixOffsets adds
         // 15 to every later segment.
         bw.MoveBlock(segment.GetEndOffset(), segment.GetStartOffset() + (long) compressed.Length);
         bw.GetStream().Seek(segment.GetStartOffset(), SeekOrigin.Begin);
         bw.GetStream().Write(compressed, 0, compressed.Length);
         int offset =  compressed.Length - segment.GetLength();
        segment.SetLength(compressed.Length);
         FixOffsets(segment, offset);
      }
      return true;
   }

   private void RemoveSegment(CompressedHiveWriter bw, Segment segment)
   {
      if (segment.GetStartOffset() == 0L)
        return;

      if (segment.GetEndOffset() == bw.GetLength())
      {
        bw.GetStream().SetLength(segment.GetStartOffset());
        segment.SetStartOffset(0L);
        segment.SetLength(0);
      }
      else
      {
        bw.MoveBlock(segment.GetEndOffset(), segment.GetStartOffset());
        // Offsets are shifted while the old length is still set; the length is cleared only
        // afterwards.
        FixOffsets(segment, -segment.GetLength());
        segment.SetStartOffset(0L);
        segment.SetLength(0);
      }
   }

   /// <summary>
   /// Adds offset to the head and to each entry that starts after the given segment. Absent
   /// segments have a start of zero, so they are never shifted.
   /// </summary>
   private void FixOffsets(Segment segment, int offset)
   {
     if (segment.GetStartOffset() < this.HeadEntry().GetStartOffset())
      {
         Segment head = this.HeadEntry();
         head.SetStartOffset(head.GetStartOffset() + (long) offset);
      }
      foreach (Segment entry in this.Entries())
      {
        if (segment.GetStartOffset() < entry.GetStartOffset())
            entry.SetStartOffset(entry.GetStartOffset() + (long) offset);
      }
   }

   public void WriteHeader(CompressedHiveWriter bw)
   {
      if (this.HeaderWritten())
      {
         // Once the table exists, only the offsets and lengths are rewritten, two bytes past
         // headerPos. The markers and the data after seekPos stay in place.
         bw.SeekTo(this.headerPos + 2L);
         long[] offsets = this.GetOffsets();
         int[] lengths = this.GetLengths();
         bw.Write(offsets);
         bw.Write(lengths);
         bw.FlushBuffer();
      }
      else
      {
         bw.SeekTo(this.headerPos);
         bw.Write(ChunkId.OffsetTableStart);
         long[] offsets = this.GetOffsets();
         int[] lengths = this.GetLengths();
         bw.Write(offsets);
         bw.Write(lengths);
         bw.Write(ChunkId.OffsetTableEnd);
         bw.FlushBuffer();
         // seekPos and the journal write happen only on this first pass, and the journal is given
         // headerPos as its end time.
         this.seekPos = bw.GetPosition();
         this.journalWriter.SetEndTime(this.headerPos);
         this.journalWriter.WriteTo(bw);
         this.SetHeaderWritten(true);
      }
   }

   private long[] GetOffsets()
   {
      long[] offsets = new long[this.Entries().Count + 1];
     offsets[0] = this.HeadEntry().GetStartOffset();
      int index = 1;
      foreach (Segment entry in this.Entries())
      {
        offsets[index] = entry.GetStartOffset();
        ++index;
      }
      return offsets;
   }

   private int[] GetLengths()
   {
      int[] sizes = new int[this.Entries().Count + 1];
     sizes[0] = this.HeadEntry().GetLength();
      int index = 1;
      foreach (Segment entry in this.Entries())
      {
        sizes[index] = entry.GetLength();
        ++index;
      }
      return sizes;
   }
}
