/*
 * Reads a format option block: after the caller has read the AbfFormatOptions1 symbol, ReadOptions
 * unpacks the following ushort and replaces the whole option word, including the default set by
 * the base constructor.
 */
namespace Zenronex.Abf.V2
{
  public class AbfFormatOptionReader : AbfFormatOption
  {
    protected VersatileDataFileReader fileReader;
    protected VersatileDataPack versatileDataPackReader;

    internal AbfFormatOptionReader(VersatileDataFileReader reader, VersatileDataPack versatileDataPackReader = null)
    {
      this.fileReader = reader;

      // If no pack reader is given, one is created over the same file reader.
      if (versatileDataPackReader == null) versatileDataPackReader = new VersatileDataPack(fileReader);
      this.versatileDataPackReader = versatileDataPackReader;
    }

    internal void ReadOptions(VersatileDataPack.SpecialSymbols beginOfOptionBlock)
    {
      if (beginOfOptionBlock == VersatileDataPack.SpecialSymbols.AbfFormatOptions1)
      {
        object objTyped;

        // Field1
        if (versatileDataPackReader.UnpackData(out objTyped) != typeof(ushort)) throw new VersatileDataPackDataException("AbfFormatOption.Field1");
        this._optionValue1 = (ushort)objTyped;
      }
      else
      {
        throw new VersatileDataPackDataException("No format option block found.");
      }
    }
  }
}
