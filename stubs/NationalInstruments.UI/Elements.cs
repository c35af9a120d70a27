// Stand-in for the National Instruments Measurement Studio UI library (a graph renderer), written from its callers here:
// axes, plots, cursors and annotations keep what the screens set and tell their graph to repaint.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using NationalInstruments.UI.WindowsForms;

namespace NationalInstruments.UI
{
    /// <summary>What a graph collection attaches to its graph.</summary>
    internal interface IGraphElement
    {
        XYGraph Owner { get; set; }
    }

    public abstract class Scale : IGraphElement
    {
        private Range range = new Range(0, 10);
        private AxisMode mode = AxisMode.AutoScaleLoose;
        internal XYGraph Owner;
        XYGraph IGraphElement.Owner { get { return Owner; } set { Owner = value; } }

        /// <summary>Setting a range fixes the scale there.</summary>
        public Range Range
        {
            get { return range; }
            set
            {
                if (value == null) throw new ArgumentNullException("value");
                mode = AxisMode.Fixed;
                SetRange(value);
            }
        }

        public AxisMode Mode
        {
            get { return mode; }
            set { mode = value; if (Owner != null) Owner.DataChanged(); }
        }

        internal void SetRange(Range value)
        {
            if (value.Equals(range)) return;
            range = value;
            if (Owner != null) Owner.OnScaleRangeChanged(this);
        }
    }

    public class AxisMajorDivisions
    {
        public AxisMajorDivisions() { GridColor = Color.Gray; GridLineStyle = LineStyle.Dot; LabelFormat = new FormatString(FormatStringMode.Numeric, "G5"); }
        public Color GridColor { get; set; }
        public LineStyle GridLineStyle { get; set; }
        public bool GridVisible { get; set; }
        public FormatString LabelFormat { get; set; }
    }

    public abstract class Axis : Scale
    {
        private string caption = string.Empty;
        private readonly AxisMajorDivisions majorDivisions = new AxisMajorDivisions();

        protected Axis() { CaptionVisible = true; AutoMinorDivisionFrequency = 1; }
        public string Caption { get { return caption; } set { caption = value ?? string.Empty; if (Owner != null) Owner.Invalidate(); } }
        public bool CaptionVisible { get; set; }
        public AxisMajorDivisions MajorDivisions { get { return majorDivisions; } }
        public int AutoMinorDivisionFrequency { get; set; }
        public NumericFormatMode EditRangeNumericFormatMode { get; set; }
    }

    public class XAxis : Axis { }

    public class YAxis : Axis { }

    public class XYPlot : IGraphElement, IDisposable
    {
        private readonly List<double> xData = new List<double>(), yData = new List<double>();
        private XAxis xAxis;
        private YAxis yAxis;
        internal XYGraph Owner;
        XYGraph IGraphElement.Owner { get { return Owner; } set { Owner = value; } }

        public XYPlot()
        {
            LineColor = Color.White; PointColor = Color.White; LineStyle = LineStyle.Solid; LineWidth = 1f;
            PointSize = new Size(5, 5); PointStyle = PointStyle.None;
        }

        /// <summary>The axis set, else the graph's first axis.</summary>
        public XAxis XAxis
        {
            get { return xAxis ?? (Owner != null && Owner.XAxes.Count > 0 ? Owner.XAxes[0] : null); }
            set { xAxis = value; Changed(); }
        }

        public YAxis YAxis
        {
            get { return yAxis ?? (Owner != null && Owner.YAxes.Count > 0 ? Owner.YAxes[0] : null); }
            set { yAxis = value; Changed(); }
        }

        public Color LineColor { get; set; }
        public ColorPrecedence LineColorPrecedence { get; set; }
        public LineStyle LineStyle { get; set; }
        public float LineWidth { get; set; }
        public LineStep LineStep { get; set; }
        public Color PointColor { get; set; }
        public Size PointSize { get; set; }
        public PointStyle PointStyle { get; set; }
        public bool ToolTipsEnabled { get; set; }
        public bool IsDisposed { get; private set; }

        /// <summary>Replaces the data with the pairs of x and y (the shorter array sets the count).</summary>
        public void PlotXY(double[] xData, double[] yData)
        {
            lock (this.xData)
            {
                int n = Math.Min(xData.Length, yData.Length);
                this.xData.Clear(); this.yData.Clear();
                for (int i = 0; i < n; i++) { this.xData.Add(xData[i]); this.yData.Add(yData[i]); }
            }
            Changed();
        }

        public void PlotXYAppend(double xData, double yData)
        {
            lock (this.xData) { this.xData.Add(xData); this.yData.Add(yData); }
            Changed();
        }

        public void ClearData()
        {
            lock (xData) { xData.Clear(); yData.Clear(); }
            Changed();
        }

        public double[] GetXData() { lock (xData) return xData.ToArray(); }

        public double[] GetYData() { lock (xData) return yData.ToArray(); }

        public void Dispose() { IsDisposed = true; }

        private void Changed() { if (Owner != null) Owner.DataChanged(); }
    }

    public class ScatterPlot : XYPlot { }

    public abstract class Cursor : IGraphElement, IDisposable
    {
        internal XYGraph Owner;
        XYGraph IGraphElement.Owner { get { return Owner; } set { Owner = value; } }

        protected Cursor() { Color = Color.White; LineStyle = LineStyle.Solid; LineWidth = 1f; Visible = true; }
        public Color Color { get; set; }
        public bool LabelVisible { get; set; }
        public LineStyle LineStyle { get; set; }
        public float LineWidth { get; set; }
        public PointStyle PointStyle { get; set; }
        public bool IsDisposed { get; private set; }

        private bool visible;
        public bool Visible { get { return visible; } set { visible = value; Repaint(); } }

        public void Dispose() { IsDisposed = true; }

        protected void Repaint() { if (Owner != null) Owner.Invalidate(); }
    }

    public class XYCursor : Cursor, ISupportInitialize
    {
        private double xPosition, yPosition;

        public XYCursor() { HorizontalCrosshairMode = CursorCrosshairMode.AllPlots; VerticalCrosshairMode = CursorCrosshairMode.AllPlots; LabelBackColor = Color.Transparent; }
        public XYPlot Plot { get; set; }
        public float HorizontalCrosshairLength { get; set; }
        public float VerticalCrosshairLength { get; set; }
        public CursorCrosshairMode HorizontalCrosshairMode { get; set; }
        public CursorCrosshairMode VerticalCrosshairMode { get; set; }
        public PointAlignment LabelAlignment { get; set; }
        public Color LabelBackColor { get; set; }
        public XYCursorLabelDisplay LabelDisplay { get; set; }
        public FormatString LabelXFormat { get; set; }
        public FormatString LabelYFormat { get; set; }
        public CursorSnapMode SnapMode { get; set; }
        public double XPosition { get { return xPosition; } set { xPosition = value; Repaint(); } }
        public double YPosition { get { return yPosition; } set { yPosition = value; Repaint(); } }

        /// <summary>The cursor's axes: its plot's, else the graph's first ones.</summary>
        internal XAxis XAxis { get { return Plot != null ? Plot.XAxis : Owner != null && Owner.XAxes.Count > 0 ? Owner.XAxes[0] : null; } }
        internal YAxis YAxis { get { return Plot != null ? Plot.YAxis : Owner != null && Owner.YAxes.Count > 0 ? Owner.YAxes[0] : null; } }

        public object Clone()
        {
            XYCursor copy = (XYCursor)MemberwiseClone();
            copy.Owner = null;
            return copy;
        }

        public void BeginInit() { }
        public void EndInit() { }
    }

    public abstract class XYAnnotation : IGraphElement, IDisposable
    {
        private double xPosition, yPosition;
        private string caption = string.Empty;
        private bool visible = true;
        internal XYGraph Owner;
        XYGraph IGraphElement.Owner { get { return Owner; } set { Owner = value; } }

        protected XYAnnotation() { ArrowVisible = true; ShapeVisible = true; CaptionVisible = true; CaptionForeColor = Color.White; }
        public bool ArrowVisible { get; set; }
        public bool ShapeVisible { get; set; }
        public bool CaptionVisible { get; set; }
        public string Caption { get { return caption; } set { caption = value ?? string.Empty; Repaint(); } }
        public Color CaptionForeColor { get; set; }
        public AnnotationCaptionAlignment CaptionAlignment { get; set; }
        public AnnotationZOrder CaptionZOrder { get; set; }
        public XAxis XAxis { get; set; }
        public YAxis YAxis { get; set; }
        public double XPosition { get { return xPosition; } set { xPosition = value; Repaint(); } }
        public double YPosition { get { return yPosition; } set { yPosition = value; Repaint(); } }
        public bool Visible { get { return visible; } set { visible = value; Repaint(); } }
        public bool IsDisposed { get; private set; }

        public void SetPosition(double xPosition, double yPosition)
        {
            this.xPosition = xPosition;
            this.yPosition = yPosition;
            Repaint();
        }

        public object Clone()
        {
            XYAnnotation copy = (XYAnnotation)MemberwiseClone();
            copy.Owner = null;
            return copy;
        }

        public void Dispose() { IsDisposed = true; }

        private void Repaint() { if (Owner != null) Owner.Invalidate(); }
    }

    public class XYPointAnnotation : XYAnnotation
    {
        public XYPointAnnotation() { }

        public XYPointAnnotation(XAxis xAxis, YAxis yAxis, double xPosition, double yPosition)
        {
            XAxis = xAxis;
            YAxis = yAxis;
            SetPosition(xPosition, yPosition);
        }
    }

    /// <summary>A graph's list of one kind of element; it tells the graph what was added or removed.</summary>
    public class GraphElementCollection<T> : Collection<T> where T : class
    {
        private readonly XYGraph owner;

        internal GraphElementCollection(XYGraph owner) { this.owner = owner; }

        public void AddRange(T[] items) { foreach (T item in items) Add(item); }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            ((IGraphElement)item).Owner = owner;
            owner.CollectionChanged(this);
        }

        protected override void SetItem(int index, T item)
        {
            ((IGraphElement)this[index]).Owner = null;
            base.SetItem(index, item);
            ((IGraphElement)item).Owner = owner;
            owner.CollectionChanged(this);
        }

        protected override void RemoveItem(int index)
        {
            ((IGraphElement)this[index]).Owner = null;
            base.RemoveItem(index);
            owner.CollectionChanged(this);
        }

        protected override void ClearItems()
        {
            foreach (T item in this) ((IGraphElement)item).Owner = null;
            base.ClearItems();
            owner.CollectionChanged(this);
        }
    }

    public class ScatterPlotCollection : GraphElementCollection<ScatterPlot> { internal ScatterPlotCollection(XYGraph owner) : base(owner) { } }
    public class XAxisCollection : GraphElementCollection<XAxis> { internal XAxisCollection(XYGraph owner) : base(owner) { } }
    public class YAxisCollection : GraphElementCollection<YAxis> { internal YAxisCollection(XYGraph owner) : base(owner) { } }
    public class XYCursorCollection : GraphElementCollection<XYCursor> { internal XYCursorCollection(XYGraph owner) : base(owner) { } }
    public class XYAnnotationCollection : GraphElementCollection<XYAnnotation> { internal XYAnnotationCollection(XYGraph owner) : base(owner) { } }
}
