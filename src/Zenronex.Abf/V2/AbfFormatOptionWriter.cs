/*
 * Writes the AbfFormatOptions1 symbol, then the ushort option word, then flushes, which is the
 * layout ReadOptions expects.
 */
namespace Zenronex.Abf.V2
{
  public class AbfFormatOptionWriter : AbfFormatOption
  {
    internal AbfFormatOptionWriter(AbfFormatOption prev) : base(prev) { }

    internal void WriteFormatOptions(VersatileDataFileWriter vdfWriter)
    {
      vdfWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.AbfFormatOptions1);
      vdfWriter.VDP.PackData(this._optionValue1);
      vdfWriter.WriteBufferAndClear();
    }
  }
}
