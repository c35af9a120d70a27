// Stands in for GRV11, the immediate-mode OpenGL wrapper used by the grid display: a plain stand-in for the
// renderer. The few GL calls the grid display makes (clear colour, 2-D ortho projection, GL_LINES segments with
// colour, width and stipple, bitmap-font text) are drawn with System.Drawing into a back buffer that
// wglSwapBuffers shows.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace GRV11
{
    public class GR
    {
        public const int GR_COLOR_BUFFER_BIT = 0x4000;
        public const int GR_DEPTH_BUFFER_BIT = 0x0100;
        public const int GR_PROJECTION = 0x1701;
        public const int GR_LINES = 0x0001;
        public const int GR_LINE_STIPPLE = 0x0B24;

        internal Bitmap Back;
        internal Bitmap Front;
        private Rectangle viewport;
        private double left, right = 1, bottom, top = 1;
        private Color clearColor = Color.Black;
        internal Color Color = Color.White;
        private float lineWidth = 1;
        private bool stipple;
        private float[] dashPattern;
        private int mode = -1;
        private readonly List<PointF> vertices = new List<PointF>();

        internal void Resize(Size size)
        {
            size = new Size(Math.Max(1, size.Width), Math.Max(1, size.Height));
            if (Back == null || Back.Size != size)
            {
                if (Back != null) Back.Dispose();
                Back = new Bitmap(size.Width, size.Height);
            }
        }

        public void glViewport(int x, int y, int width, int height) { viewport = new Rectangle(x, y, width, height); }
        public void glClearColor(float red, float green, float blue, float alpha) { clearColor = Color.FromArgb(ToByte(alpha), ToByte(red), ToByte(green), ToByte(blue)); }
        public void glClear(int mask)
        {
            if ((mask & GR_COLOR_BUFFER_BIT) != 0)
                using (Graphics g = Graphics.FromImage(Back))
                    g.Clear(Color.FromArgb(255, clearColor));
        }
        /// <summary>
        /// The matrix mode is ignored and there is one 2-D projection only. gluOrtho2D replaces it
        /// outright rather than multiplying the current matrix as OpenGL does.
        /// </summary>
        public void glMatrixMode(int mode) { }
        public void glLoadIdentity() { left = bottom = -1; right = top = 1; }
        public void gluOrtho2D(double left, double right, double bottom, double top) { this.left = left; this.right = right; this.bottom = bottom; this.top = top; }
        /// <summary>
        /// The colour is read once, at glEnd, for the whole batch. In OpenGL each vertex takes the
        /// colour current when it is given, so a colour change between glBegin and glEnd is lost
        /// here.
        /// </summary>
        public void glColor3f(float red, float green, float blue) { Color = Color.FromArgb(ToByte(red), ToByte(green), ToByte(blue)); }
        public void glLineWidth(float width) { lineWidth = width; }
        public void glEnable(int cap) { if (cap == GR_LINE_STIPPLE) stipple = true; }
        public void glDisable(int cap) { if (cap == GR_LINE_STIPPLE) stipple = false; }

        /// <summary>Pattern bits are read from the lowest up; each run of equal bits becomes a dash or a gap.</summary>
        public void glLineStipple(int factor, short pattern)
        {
            var runs = new List<float>();
            bool on = true;
            int run = 0;
            for (int bit = 0; bit < 16; bit++)
            {
                bool set = ((pattern >> bit) & 1) != 0;
                if (bit == 0 && !set) { runs.Add(0.01f); on = false; }
                if (set != on) { runs.Add(run * factor); run = 0; on = set; }
                run++;
            }
            runs.Add(run * factor);
            if (runs.Count % 2 == 1) runs.Add(0.01f);
            dashPattern = runs.ToArray();
        }

        public void glBegin(int mode) { this.mode = mode; vertices.Clear(); }
        public void glVertex2d(double x, double y) { vertices.Add(ToWindow(x, y)); }

        public void glEnd()
        {
            // Only GR_LINES batches are drawn; vertices given in any other mode produce nothing,
            // unlike OpenGL.
            if (mode == GR_LINES && Back != null)
                using (Graphics g = Graphics.FromImage(Back))
                using (Pen pen = new Pen(Color, lineWidth))
                {
                    if (stipple && dashPattern != null)
                        pen.DashPattern = Array.ConvertAll(dashPattern, d => Math.Max(0.01f, d / Math.Max(1f, lineWidth)));
                    for (int i = 0; i + 1 < vertices.Count; i += 2)
                        g.DrawLine(pen, vertices[i], vertices[i + 1]);
                }
            vertices.Clear();
            mode = -1;
        }

        /// <summary>
        /// The device context is ignored and the back buffer is copied to the front, so its
        /// contents survive the swap. OpenGL leaves the back buffer undefined after a swap.
        /// </summary>
        public void wglSwapBuffers(IntPtr hdc)
        {
            if (Back == null) return;
            Bitmap old = Front;
            Front = (Bitmap)Back.Clone();
            if (old != null) old.Dispose();
        }

        /// <summary>Maps projection coordinates to window pixels (y down), as the viewport does in GL.</summary>
        internal PointF ToWindow(double x, double y)
        {
            double px = viewport.X + (x - left) / (right - left) * viewport.Width;
            double py = viewport.Y + (y - bottom) / (top - bottom) * viewport.Height;
            return new PointF((float)px, (float)((Back != null ? Back.Height : viewport.Height) - py));
        }

        private static int ToByte(float v) { return Math.Max(0, Math.Min(255, (int)(v * 255 + 0.5f))); }
    }

    public class GRControl : Control
    {
        public delegate void DelegateOpenGLStarted(GRControl control);
        public event DelegateOpenGLStarted OpenGLStarted;

        private readonly GR gr = new GR();
        private bool started;

        public GRControl()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        public GR GetGR() { return gr; }
        public IntPtr GetHDC() { return IntPtr.Zero; }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            StartOpenGL();
        }

        private void StartOpenGL()
        {
            if (started) return;
            started = true;
            gr.Resize(ClientSize);
            if (OpenGLStarted != null) OpenGLStarted(this);
        }

        protected override void OnPaintBackground(PaintEventArgs e) { }

        protected override void OnPaint(PaintEventArgs e)
        {
            StartOpenGL();
            gr.Resize(ClientSize);
            base.OnPaint(e); // the Paint handlers draw into the back buffer and swap it
            if (gr.Front != null)
                e.Graphics.DrawImageUnscaled(gr.Front, 0, 0);
            else
                e.Graphics.Clear(BackColor);
        }
    }

    public static class GRSupport
    {
        private static readonly string[] faces = new string[16];
        private static int count;

        /// <summary>Records the font face; listBase receives its handle for SupportDrawTextUsingPolygonFont.</summary>
        public static void SupportCreateBitmapFont(GR gr, IntPtr hdc, string fontName, int fontSize, ref int listBase)
        {
            lock (faces)
            {
                listBase = count % faces.Length;
                faces[count++ % faces.Length] = fontName;
            }
        }

        /// <summary>
        /// Draws text in the current colour with its baseline at window pixel (x, y), y counted up from the
        /// bottom of the width x height client area as in OpenGL window coordinates.
        /// </summary>
        public static void SupportDrawTextUsingPolygonFont(GR gr, int listBase, int width, int height, int fontHeight, int x, int y, string text)
        {
            if (gr.Back == null || fontHeight <= 0) return;
            string face = faces[Math.Max(0, listBase) % faces.Length] ?? "Arial";
            using (Graphics g = Graphics.FromImage(gr.Back))
            using (Font font = new Font(face, fontHeight, GraphicsUnit.Pixel))
            using (Brush brush = new SolidBrush(gr.Color))
                g.DrawString(text, font, brush, x, height - y - fontHeight);
        }
    }
}
