/*
 * Parameter container for a scan group that adds a sample triple, label, comment, calibration and
 * a list of ScanWindow entries; no field is initialized.
 */
using Telrarel.ALROLIA.PWizXML.PWizCV;
using System.Collections.Generic;

internal sealed class ScanGroup : CvParamContainer
{
  private SourceDestinationTriple sample;
  private string label;
  private string comment;
  private Calibration calibration;
  /// <summary>
  /// Null until SetScanWindows is called, so readers must check for null.
  /// </summary>
  private IList<ScanWindow> scanWindows;
  public ScanGroup()
  {
  }

  internal SourceDestinationTriple GetSample() => sample;

  internal void SetSample( SourceDestinationTriple value ) => sample = value;

  internal string GetLabel() => label;

  internal void SetLabel( string value ) => label = value;

  internal string GetComment() => comment;

  internal void SetComment( string value ) => comment = value;

  internal Calibration GetCalibration() => calibration;

  internal void SetCalibration( Calibration value ) => calibration = value;

  internal IList<ScanWindow> GetScanWindows() => scanWindows;

  internal void SetScanWindows( IList<ScanWindow> value ) => scanWindows = value;
}
