/// <summary>
/// Holds base, start and end times as longs with getters and setters; GetShiftedTime adds a fixed
/// 20 to the base time.
/// </summary>
internal sealed class ScanTiming{private long baseTime;private long startTime;private long endTime;public ScanTiming() { }
internal long GetBaseTime(){return this.baseTime;}
internal void SetBaseTime(long baseTime){this.baseTime=baseTime;}
internal long GetShiftedTime(){return this.GetBaseTime()+20;}
internal long GetStartTime(){return this.startTime;}
internal void SetStartTime(long startTime){this.startTime=startTime;}
internal long GetEndTime(){return this.endTime;}
internal void SetEndTime(long endTime){this.endTime=endTime;}
/// <summary>
/// Writes chunk id 10 followed by the start and end times; the base time is not written.
/// </summary>
internal void WriteTo(CompressedHiveWriter writer){writer.Write((ChunkId)10u);writer.Write(this.GetStartTime());writer.Write(this.GetEndTime());}}
