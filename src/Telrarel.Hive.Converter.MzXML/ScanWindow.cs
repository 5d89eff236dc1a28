/*
 * Parameter container for a scan window; the limit constructor stores the lower and upper limits
 * as parameters sharing one unit.
 */
using Telrarel.ALROLIA.PWizXML.PWizCV;

internal sealed class ScanWindow : CvParamContainer
{
  internal ScanWindow()
  {
  }

  internal ScanWindow( double lowerLimit, double upperLimit, CVID unitId )
  {
    AddOrUpdateParam( CVID.MS_scan_window_lower_limit, lowerLimit, unitId );
    AddOrUpdateParam( CVID.MS_scan_window_upper_limit, upperLimit, unitId );
  }
}
