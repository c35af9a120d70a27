// Stand-in for the National Instruments Measurement Studio UI library (a graph renderer), written from its callers here:
// the enums, style values, Range, format helpers and event types that the screens use.
using System;

namespace NationalInstruments.UI
{
    /// <summary>
    /// Only two axis modes are declared in this stub, while Measurement Studio's AxisMode also has
    /// exact, visible-range, strip-chart and scope-chart modes.
    /// </summary>
    public enum AxisMode { AutoScaleLoose, Fixed }

    [Flags]
    public enum GraphInteractionModes
    {
        None = 0, ZoomX = 1, ZoomY = 2, ZoomXY = ZoomX | ZoomY, ZoomAroundPoint = 4, ZoomToRectangle = 8,
        PanX = 16, PanY = 32, DragCursor = 64, EditRange = 128, DragAnnotationCaption = 256
    }

    public enum CursorCrosshairMode { None, AllPlots }
    public enum CursorSnapMode { Floating, NearestPoint, Fixed }
    public enum ColorPrecedence { UserDefinedColor }
    public enum XYCursorLabelDisplay { Always }
    public enum PointAlignment { TopLeft, TopRight }
    public enum LineStep { None, XYStep }
    public enum BoundsAlignment { None, TopLeft }
    public enum FormatStringMode { Numeric }
    public enum LineStyle { None, Solid, Dot, Dash }
    public enum PointStyle { None, SolidCircle }
    public enum Border { None, Solid, SolidBlack }

    /// <summary>Each name is used once by a different screen; all draw the caption the same way here.</summary>
    public enum AnnotationZOrder
    {
        ShowCaptionsBehindPlots, AboveGraph, BeforePlot, PlotFront
    }

    /// <summary>An axis range; bad limits throw, as the callers expect.</summary>
    public class Range
    {
        private readonly double minimum, maximum;

        public Range(double minimum, double maximum)
        {
            if (double.IsNaN(minimum) || double.IsNaN(maximum) || double.IsInfinity(minimum) || double.IsInfinity(maximum))
                throw new ArgumentException("Range limits must be finite numbers.");
            if (minimum > maximum)
                throw new ArgumentException("Range minimum must not exceed its maximum.");
            this.minimum = minimum;
            this.maximum = maximum;
        }

        public double Minimum { get { return minimum; } }
        public double Maximum { get { return maximum; } }

        public override bool Equals(object obj)
        {
            Range r = obj as Range;
            return r != null && r.minimum == minimum && r.maximum == maximum;
        }

        public override int GetHashCode() { return minimum.GetHashCode() ^ maximum.GetHashCode(); }
    }

    public class FormatString
    {
        public FormatString(FormatStringMode mode, string format) { Mode = mode; Format = format; }
        public FormatStringMode Mode { get; private set; }
        public string Format { get; private set; }
    }

    public class NumericFormatMode
    {
        private NumericFormatMode(string format) { Format = format; }
        public string Format { get; private set; }
        public static NumericFormatMode CreateGenericMode(string format) { return new NumericFormatMode(format); }
        public static NumericFormatMode CreateSimpleDoubleMode(int digits) { return new NumericFormatMode("F" + digits); }
    }

    public class AnnotationCaptionAlignment
    {
        public AnnotationCaptionAlignment(BoundsAlignment alignment, float xOffset, float yOffset)
        {
            Alignment = alignment; XOffset = xOffset; YOffset = yOffset;
        }
        public BoundsAlignment Alignment { get; private set; }
        public float XOffset { get; private set; }
        public float YOffset { get; private set; }
    }

    public class XAxisEventArgs : EventArgs
    {
        public XAxisEventArgs(XAxis xAxis) { XAxis = xAxis; }
        public XAxis XAxis { get; private set; }
    }

    public class YAxisEventArgs : EventArgs
    {
        public YAxisEventArgs(YAxis yAxis) { YAxis = yAxis; }
        public YAxis YAxis { get; private set; }
    }

    public class AfterMoveXYCursorEventArgs : EventArgs
    {
        public AfterMoveXYCursorEventArgs(XYCursor cursor) { Cursor = cursor; }
        public XYCursor Cursor { get; private set; }
    }

    public delegate void XAxisEventHandler(object sender, XAxisEventArgs e);
    public delegate void YAxisEventHandler(object sender, YAxisEventArgs e);
    public delegate void AfterMoveXYCursorEventHandler(object sender, AfterMoveXYCursorEventArgs e);
}
