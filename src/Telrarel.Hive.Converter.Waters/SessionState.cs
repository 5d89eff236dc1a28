/// <summary>
/// Holds an elapsed tick count and a ResultDispatcher, which starts as a fresh instance and can be
/// replaced through the setter.
/// </summary>
internal sealed class SessionState{private long elapsedTicks;private ResultDispatcher scanData=new ResultDispatcher();public SessionState() { }
internal long GetElapsedTicks(){return this.elapsedTicks;}
internal void SetElapsedTicks(long elapsedTicks){this.elapsedTicks=elapsedTicks;}
internal ResultDispatcher GetScanData(){return this.scanData;}
internal void SetScanData(ResultDispatcher scanData){this.scanData=scanData;}}
