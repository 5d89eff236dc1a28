namespace Zenronex.Abf.V2
{
    /// <summary>
    /// action applied with an abf writer and its file writer.
    /// </summary>
    public delegate void ActionForAbfWriter(AbfAsVdpWriter abfWriter, VersatileDataFileWriter fileWriter, params object[] args);
}
