// Stand-in for the LightningChart WPF chart control (Arction.Wpf.Charting.LightningChart): a renderer is
// not rebuilt. It holds what the app sets, maps values to coordinates linearly, and draws nothing.
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using Arction.Wpf.Charting.Axes;
using Arction.Wpf.Charting.SeriesXY;
using Arction.Wpf.Charting.Views.ViewXY;

namespace Arction.Wpf.Charting
{
    public enum ColorTheme { Office, DarkGold, Midnight, Summer }
    public enum GradientFill { Solid, Linear }
    public enum ChartUpdateTypes { Instant, Timed }
    public enum PanDirection { Horizontal, Vertical, Both }
    public enum UserInteractiveDeviceButtonAction { None, Zoom, Pan }
    public enum LegendBoxLayout { Vertical, Horizontal }
    public enum LegendBoxPositionXY { TopCenter, TopRight }

    public struct SeriesPoint
    {
        public SeriesPoint(double x, double y) { X = x; Y = y; }
        public double X;
        public double Y;
    }

    public struct PointDouble2D
    {
        public PointDouble2D(double x, double y) { X = x; Y = y; }
        public double X;
        public double Y;
    }

    public class Fill
    {
        public Color Color { get; set; }
        public Color GradientColor { get; set; }
        public GradientFill GradientFill { get; set; }
    }

    public class ChartTitle { public bool Visible { get; set; } = true; public string Text { get; set; } }
    public class LineStyle { public Color Color { get; set; } public double Width { get; set; } = 1; }
    public class FontSetting { public double Size { get; set; } }
    public class ChartRenderOptions { public ChartUpdateTypes UpdateType { get; set; } }

    public static class ChartTools
    {
        public static Color CalcGradient(Color from, Color to, double percent)
        {
            byte Mix(byte a, byte b) => (byte)(a + (b - a) * percent / 100);
            return Color.FromArgb(Mix(from.A, to.A), Mix(from.R, to.R), Mix(from.G, to.G), Mix(from.B, to.B));
        }
    }

    public class LightningChart : UserControl
    {
        /// <summary>
        /// The key is dropped here. LightningChart takes it to license the control for deployment.
        /// </summary>
        public static void SetDeploymentKey(string key) { }
        public ViewXY ViewXY { get; } = new ViewXY();
        public ColorTheme ColorTheme { get; set; }
        public Fill ChartBackground { get; } = new Fill();
        public ChartTitle Title { get; } = new ChartTitle();
        public ChartRenderOptions ChartRenderOptions { get; } = new ChartRenderOptions();
        /// <summary>
        /// BeginUpdate and EndUpdate do nothing here, since nothing is drawn. In LightningChart
        /// they hold back rendering between the two calls and redraw once at the end.
        /// </summary>
        public void BeginUpdate() { }
        public void EndUpdate() { }
        /// <summary>
        /// Nothing reaches the clipboard here, while LightningChart copies an image of the chart.
        /// </summary>
        public void CopyToClipboard() { }
        public void CopyToClipboardAsEmf() { }
    }
}

namespace Arction.Wpf.Charting.Axes
{
    public abstract class AxisBase
    {
        public bool AllowScrolling { get; set; }
        public bool AutoFormatLabels { get; set; }
        public string LabelsNumberFormat { get; set; }
        public double Minimum { get; set; }
        public double Maximum { get; set; } = 10;
        public GridSetting MajorGrid { get; } = new GridSetting();
        public GridSetting MinorGrid { get; } = new GridSetting();
        public int LabelTicksGap { get; set; }
        public int AutoDivSeparationPercent { get; set; }
        public ChartTitle Title { get; } = new ChartTitle();
        /// <summary>The stand-in maps the axis range onto 0..Length pixels.</summary>
        public double Length { get; set; } = 1000;
        public void SetRange(double minimum, double maximum) { Minimum = minimum; Maximum = maximum; }
        /// <summary>
        /// Both this and CoordToValue ignore useDIP. In LightningChart, useDIP chooses between
        /// device-independent units and pixels.
        /// </summary>
        public float ValueToCoord(double value, bool useDIP) => (float)((value - Minimum) / (Maximum - Minimum) * Length);
        public bool CoordToValue(int coord, out double value, bool useDIP, bool clampToRange)
        {
            value = Minimum + coord / Length * (Maximum - Minimum);
            if (clampToRange) value = Math.Max(Minimum, Math.Min(Maximum, value));
            return true;
        }
    }
    public class GridSetting { public bool Visible { get; set; } }
    public class AxisX : AxisBase { }
    public class AxisY : AxisBase { }
}

namespace Arction.Wpf.Charting.SeriesXY
{
    public class SeriesBase
    {
        public LineStyle LineStyle { get; } = new LineStyle();
        public ChartTitle Title { get; } = new ChartTitle();
        public bool ShowInLegendBox { get; set; }
        public bool Visible { get; set; } = true;
    }

    public class LineSeriesValueSolveResult
    {
        public double NearestX;
        public bool SolveStatus;
    }

    public class PointLineSeries : SeriesBase
    {
        /// <summary>
        /// The owner and axes are ignored here, as they are in the PolygonSeries and
        /// LineSeriesCursor constructors, so the series is bound to no view or axis.
        /// LightningChart's constructors tie a series to the given view and axes.
        /// </summary>
        public PointLineSeries(ViewXY owner, AxisX axisX, AxisY axisY) { }
        public SeriesPoint[] Points { get; set; } = new SeriesPoint[0];
        public bool CursorTrackEnabled { get; set; }
        /// <summary>
        /// Only the X of the point nearest to x is found, keeping the first of equal distances, and
        /// SolveStatus stays false for an empty series. No Y value is solved, unlike
        /// LightningChart, which returns the series' Y values at that X.
        /// </summary>
        public LineSeriesValueSolveResult SolveYValueAtXValue(double x)
        {
            var result = new LineSeriesValueSolveResult();
            double best = double.MaxValue;
            foreach (var p in Points)
            {
                if (Math.Abs(p.X - x) < best) { best = Math.Abs(p.X - x); result.NearestX = p.X; result.SolveStatus = true; }
            }
            return result;
        }
    }

    public class PolygonSeries : SeriesBase
    {
        public PolygonSeries(ViewXY owner, AxisX axisX, AxisY axisY) { }
        public Fill Fill { get; } = new Fill();
        public PointDouble2D[] Points { get; set; }
    }

    public class Band : SeriesBase
    {
        public int AssignXAxisIndex { get; set; }
        public double ValueBegin { get; set; }
        public double ValueEnd { get; set; }
        public int LegendBoxIndex { get; set; }
    }

    public class TrackPoint
    {
        public Color Color1 { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double BodyThickness { get; set; }
        public double BorderWidth { get; set; }
    }

    public class LineSeriesCursor : SeriesBase
    {
        public LineSeriesCursor(ViewXY owner, AxisX axisX) { }
        public bool SnapToPoints { get; set; }
        public TrackPoint TrackPoint { get; } = new TrackPoint();
        public double ValueAtXAxis { get; set; }
    }
}

namespace Arction.Wpf.Charting.Views.ViewXY
{
    using Arction.Wpf.Charting.Axes;
    using Arction.Wpf.Charting.SeriesXY;

    public class ViewXY
    {
        public List<AxisX> XAxes { get; } = new List<AxisX> { new AxisX() };
        public List<AxisY> YAxes { get; } = new List<AxisY> { new AxisY() };
        public List<PointLineSeries> PointLineSeries { get; } = new List<PointLineSeries>();
        public List<PolygonSeries> PolygonSeries { get; } = new List<PolygonSeries>();
        public List<Band> Bands { get; } = new List<Band>();
        public List<LineSeriesCursor> LineSeriesCursors { get; } = new List<LineSeriesCursor>();
        public List<LegendBox> LegendBoxes { get; } = new List<LegendBox> { new LegendBox() };
        public ZoomPanOptions ZoomPanOptions { get; } = new ZoomPanOptions();
        public DataCursor DataCursor { get; } = new DataCursor();
        public Fill GraphBackground { get; } = new Fill();
        public AxisLayout AxisLayout { get; } = new AxisLayout();
        /// <summary>
        /// Axis ranges stay as set here. LightningChart's ZoomToFit changes them to show all series
        /// data.
        /// </summary>
        public void ZoomToFit() { }
    }

    public class LegendBox
    {
        public bool Visible { get; set; } = true;
        public LegendBoxLayout Layout { get; set; }
        public LegendBoxPositionXY Position { get; set; }
    }
    public class AutoYFit { public bool Enabled { get; set; } }
    public class ZoomPanOptions
    {
        public PanDirection PanDirection { get; set; }
        public UserInteractiveDeviceButtonAction DevicePrimaryButtonAction { get; set; }
        public UserInteractiveDeviceButtonAction DeviceSecondaryButtonAction { get; set; }
        public AutoYFit AutoYFit { get; } = new AutoYFit();
    }
    public class DataCursorResults { public FontSetting TitleFont { get; } = new FontSetting(); public FontSetting DataRowFont { get; } = new FontSetting(); }
    public class DataCursor { public bool Visible { get; set; } public bool ShowTag { get; set; } public DataCursorResults Results { get; } = new DataCursorResults(); }
    public class AxisLayout { public bool AutoAdjustMargins { get; set; } }
}

namespace Arction.Wpf.Charting.Titles { internal static class TitlesNamespace { } }
namespace Arction.Wpf { internal static class WpfNamespace { } }
