/*
 * Holds ABF format options in one 16-bit word whose bit 0 is the parameterless VdxOffset flag. A
 * new instance starts with it set, and the copy constructor takes the given instance's word, or
 * keeps that default when given null.
 */
namespace Zenronex.Abf.V2
{
  public class AbfFormatOption
  {
    protected ushort _optionValue1;

    protected internal AbfFormatOption()
    {
      _optionValue1 = 1; // Flag for preserve parameterless vdxOffset
    }

    protected internal AbfFormatOption(AbfFormatOption copyBase)
      : this()
    {
      if (copyBase != null)
        _optionValue1 = copyBase._optionValue1;
    }

    /// <summary>
    /// Flag whether mamed Abf file formation uses parameterless VdxOffset, if true
    /// </summary>
    public bool HasParameterlessVdxOffset
    {
      get
      {
        return ((_optionValue1 & 1) == 1);
      }
      set
      {
        if (value)
          _optionValue1 = (ushort)(_optionValue1 | 1);
        else
          _optionValue1 = (ushort)((ushort)_optionValue1 & 0xffff - 1);
      }
    }
    public override bool Equals(object obj)
    {
      var other = obj as AbfFormatOption;
      return other != null && _optionValue1 == other._optionValue1;
    }
    public override int GetHashCode()
    {
      return _optionValue1;
    }
  }
}
