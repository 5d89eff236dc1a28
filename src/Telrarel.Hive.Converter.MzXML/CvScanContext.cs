/*
 * Adds an owning Spectrum and an integer index to a CvParamContainer; both stay null and 0 until
 * set.
 */
using Telrarel.ALROLIA.Common;
using Telrarel.ALROLIA.PWizXML.PWizCV;

internal sealed class CvScanContext : CvParamContainer
{
  private Spectrum owner;
  private int index;
  public CvScanContext()
  {
  }
  internal Spectrum GetOwner() => owner;
  internal void SetOwner( Spectrum value ) => owner = value;
  internal int GetIndex() => index;
  internal void SetIndex( int value ) => index = value;
}
