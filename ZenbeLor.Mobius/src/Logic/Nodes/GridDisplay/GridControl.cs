/*
 * Draws an 8 by 8 grid of panes with OpenGL and plots one channel's min/max envelope in each pane,
 * with a frozen copy drawn over it while a capture is held. Subclasses show a smaller block of the
 * array (NumGridRows, NumGridCols, InitialChannel). With shared thresholds set, each pane also shows
 * its channel's threshold lines and the highlighted channel is framed; a click on a pane reports its
 * channel through ChannelChange. Callers pass data through PlotData,
 * which keeps the arrays and requests a repaint. The paint handler then clears the screen, draws
 * the major grid and the broken minor grid, plots every active pane and optionally writes the
 * channel numbers. The toolbar turns typed per-division values into ranges (yMaxRange_uV,
 * xMaxRange_ms) and reports every change through the FireSettingsChanged delegate. The handlerOff
 * and blockUpdate flags stop handlers from reacting when values are set from code.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GRV11;

namespace ZenbeLor.Mobius.Logic.Nodes.GridDisplay {
    /// <summary>
    /// Code behind for the Grid control.
    /// </summary>
    /// <remarks>
    /// This control confines itself to be specific to displaying a set of grids (rows and columns) and all the channels
    /// from a system and displaying all of them.
    /// </remarks>
    public partial class GridControl : UserControl {

        private const int gridLineWidth = 4;
        private const int divisionLineWidth = 1;

        /// <summary>
        /// Minor division counts across the whole control, derived in UpdateLocalSettings from the
        /// per-pane constants below.
        /// </summary>
        private int numColDivisions;
        private int numRowDivisions;

        /// <summary>
        /// Each pane is split vertically into two halves of 2 divisions each and horizontally into
        /// 5 divisions. The voltage and time handlers use these counts to turn a per-division value
        /// into a range.
        /// </summary>
        private const int numDivisionPerHalfRow = 2;
        private const int numDivisionPerCol = 5;

        /// <summary>
        /// Panes are indexed row by row over the 8 columns of the array, so channel index =
        /// initialChannel + row * 8 + col, giving 0 to 63 on the full grid; data and activeChannels
        /// arrays need at least that many entries.
        /// </summary>
        private int numGridRows = 8;
        private int numGridCols = 8;

        public delegate void SettingsChangedDelegate();

        /// <summary>
        /// Raised through ChannelChange with the 0-based channel of a pane the user clicks.
        /// </summary>
        public delegate void UpdateValue(int channel);

        /// <summary>
        /// Channels are numbered across the 8 columns of the electrode array; a smaller grid shows
        /// the block of it whose top-left pane is initialChannel.
        /// </summary>
        private const int numArrayCols = 8;
        private const int numArrayRows = 8;
        private const int numArrayChannels = 64;
        private int initialChannel = 0;

        /// <summary>
        /// Threshold lines (uV) and the highlighted pane are drawn only while shared thresholds are
        /// set; a zero or NaN threshold draws no line.
        /// </summary>
        private ISharedThresholds sharedThresholds = null;
        private double[] posThresholds_uV = new double[numArrayChannels];
        private double[] negThresholds_uV = new double[numArrayChannels];
        private int highlightChannelRow = 0;
        private int highlightChannelCol = 0;

        /// <summary>
        /// Stays null until OpenGLStartedHandler receives a context.
        /// </summary>
        private GR gr;
        Color gridColor = Color.DarkGray;
        Color backColor = Color.Black;

        /// <summary>
        /// True only for the length of the FireSettingsChanged call made by the Autoscale Once
        /// button, so a listener has to read AutoScaleOnce inside its callback.
        /// </summary>
        private bool autoScaleOnce = false;
        /// <summary>
        /// Set while a property setter writes combo box text, so the range handlers return at once
        /// instead of reparsing the text and firing a settings change.
        /// </summary>
        private bool handlerOff = false;

        /// <summary>
        /// Voltage shown from a pane's centre to its top or bottom edge, and time shown across a
        /// full pane; both are NaN until set through the properties or a combo box.
        /// </summary>
        double yMaxRange_uV = double.NaN;
        double xMaxRange_ms = double.NaN;

        /// <summary>
        /// Client size in pixels, taken at the start of each paint; every drawing helper scales by
        /// these values, so the helpers only give correct results when called from within
        /// OnPaintHandler.
        /// </summary>
        double xAxisSize;
        double yAxisSize;

        /// <summary>
        /// Display list base of the bitmap font built in OpenGLStartedHandler and passed to every
        /// text draw.
        /// </summary>
        int mLargeFontOpenGLDisplayListBase = 0;

        /// <summary>
        /// Latest data from PlotData, redrawn on every paint; nActualPoints out of nDisplayedPoints
        /// tells how far across the pane the sweep has filled.
        /// </summary>
        double[] xVals = null;
        double[][] yVals = null;
        bool[] activeChannels = null;
        int nDisplayedPoints = 0;
        int nActualPoints = 0;

        /// <summary>
        /// Arrays frozen by the Capture button and plotted in magenta until the capture is
        /// released.
        /// </summary>
        bool waveformCaptured = false;
        double[] xValsCaptured = null;
        double[][] yValsCaptured = null;

        /// <summary>
        /// These flags are toggled rather than read from the check boxes, so blockUpdate stops a
        /// check box handler from toggling a second time when MinorDivisions is set from code.
        /// </summary>
        bool minorDivisionsOn = true;
        bool channelsOn = true;
        bool blockUpdate = false;

        public GridControl() {
            // Runs before InitializeComponent; it depends only on the field initializers, which
            // have already set the grid to 8 by 8.
            UpdateLocalSettings();

            InitializeComponent();

            mLargeFontOpenGLDisplayListBase = 0;

            // Drawing waits for OpenGLStarted, which supplies the GR context. Paint does all the
            // drawing, and a resize only invalidates so that the next paint picks up the new
            // client size.
            grControl1.OpenGLStarted += new GRV11.GRControl.DelegateOpenGLStarted(OpenGLStartedHandler);
            grControl1.Paint += new PaintEventHandler(OnPaintHandler);
            grControl1.Resize += new EventHandler(grControl1_Resize);
            grControl1.MouseClick += new MouseEventHandler(grControl1_MouseClick);
        }

        /// <summary>
        /// Channel shown in a pane: the grid is laid over the electrode array starting at
        /// initialChannel, so pane (1, 2) of a grid starting at 4 shows channel 4 + 8 + 2 = 14.
        /// </summary>
        private int ChannelOfPane(int row, int col) {
            return initialChannel + row * numArrayCols + col;
        }

        /// <summary>
        /// Reports the channel of the clicked pane through ChannelChange.
        /// </summary>
        private void grControl1_MouseClick(object sender, MouseEventArgs e) {
            if (ChannelChange == null || e.Button != MouseButtons.Left || grControl1.ClientRectangle.Width <= 0 || grControl1.ClientRectangle.Height <= 0) {
                return;
            }
            int row = e.Y * numGridRows / grControl1.ClientRectangle.Height;
            int col = e.X * numGridCols / grControl1.ClientRectangle.Width;
            int channel = ChannelOfPane(row, col);
            if (channel < numArrayChannels) {
                ChannelChange(channel);
            }
        }

        private void UpdateLocalSettings() {
            // With 2 divisions per half row and 8 rows this gives 32 horizontal divisions; 5 per
            // column and 8 columns give 40 vertical ones.
            numRowDivisions = 2 * numDivisionPerHalfRow * numGridRows;
            numColDivisions = numDivisionPerCol * numGridCols;
        }

        private void grControl1_Resize(object sender, EventArgs e) {
            grControl1.Invalidate();
        }

        public void RepaintGridControl() {
            grControl1.Invalidate();
        }

        /// <summary>
        /// Fetches the GR context once OpenGL starts and builds a 14-point Arial bitmap font. If no
        /// context is returned, it shows a warning and leaves gr null, and PlotDataAllPanes then
        /// skips plotting.
        /// </summary>
        private void OpenGLStartedHandler(GRV11.GRControl grControl) {
            gr = grControl.GetGR();

            if (gr == null) {
                MessageBox.Show("OpenGL not supported on this computer.");

                return;
            }

            GRSupport.SupportCreateBitmapFont(gr, grControl1.GetHDC(), "Arial", 14, ref mLargeFontOpenGLDisplayListBase);
        }

        /// <summary>
        /// Every paint redraws the whole picture from stored state: clear, major grid, optional
        /// minor divisions, traces, optional channel labels, then swap buffers. Later steps draw
        /// over earlier ones, so labels sit on top of the traces.
        /// </summary>
        private void OnPaintHandler(object sender, PaintEventArgs pe) {
            if (sender == null) {
                return;
            }

            if (!(sender is GRControl)) {
                return;
            }

            GRControl grControl = sender as GRControl;

            if (gr == null) {
                return;
            }

            int clientWidth;
            int clientHeight;
            float red, green, blue, alpha;

            //REQUIRED
            {
                clientWidth = grControl.ClientRectangle.Width;
                clientHeight = grControl.ClientRectangle.Height;
                // A collapsed control reports a zero size; clamping it to 1 keeps the viewport and
                // the pane sizes from being computed from zero.
                if (clientWidth <= 0) {
                    clientWidth = 1;
                }
                if (clientHeight <= 0) {
                    clientHeight = 1;
                }

                gr.glViewport(0, 0, clientWidth, clientHeight);

                // Colour bytes are scaled into the 0 to 1 range that glClearColor takes.
                red = backColor.R / 256.0f;
                green = backColor.G / 256.0f;
                blue = backColor.B / 256.0f;
                alpha = backColor.A / 256.0f;

                gr.glClearColor(red, green, blue, alpha);

                gr.glClear(GR.GR_COLOR_BUFFER_BIT | GR.GR_DEPTH_BUFFER_BIT);
            }
            //end of REQUIRED

            //Y axis = from top to bottom
            xAxisSize = clientWidth;
            yAxisSize = clientHeight;

            gr.glMatrixMode(GR.GR_PROJECTION);
            gr.glLoadIdentity();

            // Bottom is set to yAxisSize and top to 0, so y grows downward in pixels, like window
            // coordinates; all helpers position their drawing this way.
            gr.gluOrtho2D(0, xAxisSize, yAxisSize, 0);

            DrawGrid(numGridRows, numGridCols, gridLineWidth, false);

            if (minorDivisionsOn) {
                DrawGrid(numRowDivisions, numColDivisions, divisionLineWidth, true);
            }
            PlotDataAllPanes();

            if (channelsOn) {
                DrawAllFrameText(numGridRows, numGridCols, clientWidth, clientHeight);
            }

            gr.wglSwapBuffers(grControl.GetHDC());
        }

        //text in these labels are channel numbers
        private void DrawAllFrameText(int rows, int cols, int clientWidth, int clientHeight) {
            // Example at 732 by 480 pixels with 8 by 8 panes: frameHeight is 60, the text is 12
            // high and sits 14 pixels above a pane's lower edge, and textMargin is 91.5 - 22.875
            // truncated to 68, which places each number in the right quarter of its pane.
            double frameHeight = yAxisSize / rows;
            int textHeight = (int)(frameHeight / 5);
            //y-axis is from top to bottom

            //2 pixels above the bottom of the pane
            double textOffset = textHeight + 2;

            //OpenGL contorls include boarder margin!
            double frameWidthTrue = xAxisSize / cols;

            double textMargin = (int)(frameWidthTrue - (frameWidthTrue / 4));

            // The text helper counts y up from the bottom of the client area, so (rows - row) * frameHeight
            // is the upper edge of pane row 'row' and row 0, holding labels 1 to 8, sits on the top row.
            for (int row = 0; row < rows; row++) {
                //x-axis is from left to right
                double xPos = 0;
                //y-axis if from the top of the screen
                double yPos = (rows - row) * frameHeight - textOffset;
                for (int col = 0; col < cols; col++) {
                    //compute positions
                    xPos = (col * frameWidthTrue) + textMargin;
                    // Labels are 1-based: row 0, column 0 shows 1, and row 7, column 7 shows 64.
                    int index = ChannelOfPane(row, col) + 1;
                    //draw the text
                    DrawText((int)xPos, (int)yPos, index.ToString(), textHeight, clientWidth, clientHeight);
                }
            }
        }


        /// <summary>
        /// Draws in goldenrod at the given height with the font list created when OpenGL started;
        /// the client size is passed through to the font helper.
        /// </summary>
        private void DrawText(int xPos, int yPos, string text, int fontHeight, int clientWidth, int clientHeight) {
            Color textColor = Color.Goldenrod;

            gr.glColor3f(textColor.R / 255.0f, textColor.G / 255.0f, textColor.B / 255.0f);

            GRSupport.SupportDrawTextUsingPolygonFont(gr, mLargeFontOpenGLDisplayListBase, clientWidth, clientHeight, fontHeight, xPos, yPos, text);
        }

        /// <summary>
        /// Ignores calls with missing arrays or zero displayed points, which leaves the previous
        /// data on screen. The array references are stored as they are, and this method only
        /// requests a repaint; the drawing happens in the next paint.
        /// </summary>
        public void PlotData(double[] xVals, double[][] yVals, bool[] activeChannels, int nDisplayedPoints, int nActualPoints) {
            if ((xVals == null) || (yVals == null) || (activeChannels == null) || (activeChannels == null) || (nDisplayedPoints == 0)) {
                return;
            }

            this.xVals = xVals;
            this.yVals = yVals;
            this.activeChannels = activeChannels;
            this.nDisplayedPoints = nDisplayedPoints;
            this.nActualPoints = nActualPoints;

            grControl1.Invalidate();
        }

        /// <summary>
        /// Each plot is 2 pixels smaller than its pane in both directions, and yOriginLocal is the
        /// vertical centre of the pane row, which is the zero line. Example: a height of 480 gives
        /// frameHeight 60, plotHeight 58, and row 2 centred at 150.
        /// </summary>
        private void PlotDataAllPanes() {
            if ((numGridRows == 0) || (numGridCols == 0) || (gr == null) || (yVals == null)) {
                return;
            }

            double frameHeight = yAxisSize / numGridRows;
            double plotHeight = frameHeight - 2;
            double yOrigin = frameHeight / 2;
            double frameWidth = xAxisSize / numGridCols;
            double plotWidth = frameWidth - 2;

            for (int row = 0; row < numGridRows; row++) {
                double xOrigin = 0;
                double yOriginLocal = row * frameHeight + yOrigin;
                for (int col = 0; col < numGridCols; col++) {
                    xOrigin = col * frameWidth;

                    int index = ChannelOfPane(row, col);
                    if (index >= yVals.Length) continue;

                    if (sharedThresholds != null) {
                        DrawThresholdsAndHighlight(xOrigin, yOriginLocal, plotWidth, plotHeight, index);
                    }

                    // A false entry leaves that pane empty, and the captured trace for that
                    // channel is skipped as well.
                    if (activeChannels != null && !activeChannels[index]) continue;

                    // The live trace is drawn first and the captured one after it, so magenta
                    // covers green where the two overlap.
                    PlotDataSinglePane(xOrigin, yOriginLocal, plotWidth, plotHeight, yVals[index], Color.LimeGreen);
                    if (waveformCaptured && yValsCaptured != null) {
                        PlotDataSinglePane(xOrigin, yOriginLocal, plotWidth, plotHeight, yValsCaptured[index], Color.Magenta);
                    }
                }
            }
        }

        /// <summary>
        /// Draws the channel's threshold lines in red, scaled like the traces, and a yellow frame
        /// around the highlighted channel's pane.
        /// </summary>
        private void DrawThresholdsAndHighlight(double xOrigin, double yOrigin, double width, double height, int channel) {
            double halfHeight = height / 2.0;
            gr.glLineWidth(1);
            gr.glColor3f(1.0f, 0.0f, 0.0f);
            gr.glBegin(GR.GR_LINES);
            foreach (double threshold in new double[] { posThresholds_uV[channel], negThresholds_uV[channel] }) {
                if (threshold == 0 || double.IsNaN(threshold) || Math.Abs(threshold) > yMaxRange_uV) continue;
                double y = yOrigin - halfHeight * (threshold / yMaxRange_uV);
                gr.glVertex2d(xOrigin + 2, y);
                gr.glVertex2d(xOrigin + width, y);
            }
            gr.glEnd();

            if (channel != highlightChannelRow * numArrayCols + highlightChannelCol) {
                return;
            }
            double top = yOrigin - halfHeight;
            double bottom = yOrigin + halfHeight;
            double right = xOrigin + width + 1;
            gr.glColor3f(1.0f, 1.0f, 0.0f);
            gr.glLineWidth(2);
            gr.glBegin(GR.GR_LINES);
            gr.glVertex2d(xOrigin + 1, top); gr.glVertex2d(right, top);
            gr.glVertex2d(right, top); gr.glVertex2d(right, bottom);
            gr.glVertex2d(right, bottom); gr.glVertex2d(xOrigin + 1, bottom);
            gr.glVertex2d(xOrigin + 1, bottom); gr.glVertex2d(xOrigin + 1, top);
            gr.glEnd();
        }

        /// <summary>
        /// Reduces the data to one vertical min/max line per pixel column. xStep is the number of
        /// samples per column: 1000 displayed points over a 100 pixel plot give 10.
        /// </summary>
        private void PlotDataSinglePane(double xOrigin, double yOrigin, double width, double height, double[] data, Color plotLineColor) {
            if ((width <= 0) || (data == null)) {
                return;
            }

            //PIXEL WIDTH IS DETERMINED HERE!!!
            gr.glColor3f(plotLineColor.R / 255.0f, plotLineColor.G / 255.0f, plotLineColor.B / 255.0f);
            gr.glLineWidth(1);

            // One entry per pixel column, holding pixel offsets above the pane centre for the
            // column's highest and lowest sample. The last entry is never filled or drawn, because
            // both loops stop at width - 1.
            int[] yTop = new int[(int)width];
            int[] yBottom = new int[(int)width];

            double xStep = nDisplayedPoints / width;
            ComputePaneData(width, height, data, yTop, yBottom, xStep);
            PlotPaneData(xOrigin, yOrigin, yTop, yBottom, width, height);
        }

        private void ComputePaneData(double width, double height, double[] data, int[] yTop, int[] yBottom, double xStep) {
            // Column i spans samples round(i * xStep) to round((i + 1) * xStep) inclusive, so
            // neighbouring columns share a boundary sample; with xStep 10, column 3 covers samples
            // 30 to 40.
            for (int i = 0; i < (int)width - 1; i++) {
                int startIndex = (int)System.Math.Round(i * xStep);
                int endIndex = (int)System.Math.Round((i + 1) * xStep);

                // Clamps both ends to the shorter of nDisplayedPoints and the array length, so a
                // short array repeats its last sample instead of reading past its end.
                if (startIndex >= nDisplayedPoints) startIndex = nDisplayedPoints - 1;
                if (endIndex >= nDisplayedPoints) endIndex = nDisplayedPoints - 1;
                if (startIndex >= data.Length) startIndex = data.Length - 1;
                if (endIndex >= data.Length) endIndex = data.Length - 1;
                if (startIndex < 0) startIndex = 0;
                if (endIndex < 0) endIndex = 0;

                double maxY = data[startIndex];
                double minY = maxY;

                for (int j = startIndex + 1; j <= endIndex; j++) {
                    if (data[j] > maxY) {
                        maxY = data[j];
                    } else if (data[j] < minY) {
                        minY = data[j];
                    }
                }

                // Scales so that yMaxRange_uV reaches half the plot height. With a 58 pixel plot
                // and a 50 uV range, a 25 uV peak gives yTop = (int)(29 * 0.5) = 14; results are
                // truncated toward zero.
                double halfHeight = height / 2.0;

                //sense is flipped

                yTop[i] = (int)(halfHeight * (maxY / yMaxRange_uV));
                yBottom[i] = (int)(halfHeight * (minY / yMaxRange_uV));
            }
        }


        /// <summary>
        /// Draws one vertical segment per column, but only across the part of the width already
        /// filled: with a 100 pixel plot and 500 of 1000 points arrived, the limit is 50 columns.
        /// </summary>
        private void PlotPaneData(double xOrigin, double yOrigin, int[] yTop, int[] yBottom, double width, double height) {
            gr.glBegin(GR.GR_LINES);
            for (int i = 0; i < (int)width - 1 && i < (int)(width * (nActualPoints) / (nDisplayedPoints)); i++) {
                // Columns start 2 pixels to the right of the pane's left edge.
                int x = (int)xOrigin + i + 2; //add x-origin
                // Subtracting puts positive values above the centre, because y grows downward.
                double y1 = yOrigin - yTop[i]; //add y-origin
                double y2 = yOrigin - yBottom[i]; //add y-origin

                double halfHeight = height / 2.0;
                // Off-scale values are clipped to the pane's half height, so a large signal stays
                // inside its own pane.
                if (y1 < yOrigin - halfHeight) {
                    y1 = yOrigin - halfHeight;
                } else if (y1 > yOrigin + halfHeight) {
                    y1 = yOrigin + halfHeight;
                }

                if (y2 < yOrigin - halfHeight) {
                    y2 = yOrigin - halfHeight;
                } else if (y2 > yOrigin + halfHeight) {
                    y2 = yOrigin + halfHeight;
                }

                //avoid draw of zero-length lines
                if (y1 == y2) {
                    y1++;
                }

                gr.glVertex2d(x, y1);
                gr.glVertex2d(x, y2);
            }

            gr.glEnd();

        }

        /// <summary>
        /// Sets the colour and width, and for minor divisions turns on a stipple pattern so those
        /// lines draw broken. The stipple is turned off again afterwards, so the traces drawn next
        /// stay solid.
        /// </summary>
        private void DrawGrid(int rows, int cols, int lineWidth, bool stippleOn) {
            gr.glColor3f(gridColor.R / 255.0f, gridColor.G / 255.0f, gridColor.B / 255.0f);
            gr.glLineWidth(lineWidth);

            if (stippleOn) {
                gr.glEnable(GR.GR_LINE_STIPPLE);
                short gridLineStipple = 0x3333;
                gr.glLineStipple(1, gridLineStipple);
            }

            DrawLines(rows, cols);

            if (stippleOn) {
                gr.glDisable(GR.GR_LINE_STIPPLE);
            }
        }

        /// <summary>
        /// Emits rows + 1 horizontal and cols + 1 vertical lines so that both outer edges are
        /// included; for the minor grid that is 33 and 41 lines.
        /// </summary>
        private void DrawLines(int rows, int cols) {
            gr.glBegin(GR.GR_LINES);

            //draw rows
            double curPos = 0;
            double increment = yAxisSize / rows;
            int row;
            for (row = 0; row <= rows; row++) {
                curPos = row * increment;
                gr.glVertex2d(0, curPos);
                gr.glVertex2d(xAxisSize, curPos);
            }

            //draw columns
            curPos = 0;
            increment = xAxisSize / cols;
            int col;
            for (col = 0; col <= cols; col++) {
                curPos = col * increment;
                gr.glVertex2d(curPos, 0);
                gr.glVertex2d(curPos, yAxisSize);
            }

            gr.glEnd();
        }

        /// <summary>
        /// Passes straight through to the check box, so setting it runs
        /// AutoscaleCheckBox_CheckedChanged and fires a settings change.
        /// </summary>
        public bool AutoScaleCheckBoxSetting {
            get { return AutoscaleCheckBox.Checked; }
            set { AutoscaleCheckBox.Checked = value; }
        }

        public bool AutoScaleOnce {
            get { return autoScaleOnce; }
        }

        /// <summary>
        /// The setter stores the half-pane range and shows half of it as uV per division, because a
        /// half pane holds 2 divisions: 50 shows 25.
        /// </summary>
        public double YMaxRange_uV {
            set {
                yMaxRange_uV = value;
                handlerOff = true;
                YRangeComboBox.Text = (yMaxRange_uV / 2).ToString();
                handlerOff = false;
            }

            get { return yMaxRange_uV; }
        }

        /// <summary>
        /// The setter shows the range divided by the 5 divisions per pane as ms per division: 500
        /// shows 100.
        /// </summary>
        public double XMaxRange_ms {
            set {
                xMaxRange_ms = value;
                handlerOff = true;
                XRangeComboBox.Text = (xMaxRange_ms / 5).ToString();
                handlerOff = false;
            }

            get { return xMaxRange_ms; }
        }

        /// <summary>
        /// Keeps the field and the check box in step; blockUpdate stops the check box handler from
        /// toggling the field a second time. The setter does not request a repaint.
        /// </summary>
        public bool MinorDivisions {
            set {
                minorDivisionsOn = value;
                blockUpdate = true;
                GridCheckBox.Checked = value;
                blockUpdate = false;
            }
            get { return minorDivisionsOn; }
        }

        /// <summary>
        /// Takes effect at the next paint, because the setter does not invalidate.
        /// </summary>
        public Color BackgroundColor {
            set {
                backColor = value;
            }
            get { return backColor; }
        }

        /// <summary>
        /// For a grid smaller than the array, a right-click menu lists the blocks that tile the
        /// array by their first channel (a 4 by 4 grid offers 1, 5, 33 and 37); picking one shows
        /// that block and reports the change like the toolbar does.
        /// </summary>
        private void UpdateBlockMenu() {
            grControl1.ContextMenuStrip = null;
            if (numGridRows >= numArrayRows && numGridCols >= numArrayCols) {
                return;
            }
            ContextMenuStrip menu = new ContextMenuStrip();
            for (int row = 0; row + numGridRows <= numArrayRows; row += numGridRows) {
                for (int col = 0; col + numGridCols <= numArrayCols; col += numGridCols) {
                    int first = row * numArrayCols + col;
                    ToolStripMenuItem item = new ToolStripMenuItem("First channel " + (first + 1));
                    item.Click += delegate {
                        InitialChannel = first;
                        if (FireSettingsChanged != null) FireSettingsChanged();
                    };
                    menu.Items.Add(item);
                }
            }
            grControl1.ContextMenuStrip = menu;
        }

        /// <summary>
        /// Grid size in panes; a subclass sets it for its channel layout.
        /// </summary>
        public int NumGridRows {
            set {
                numGridRows = value;
                UpdateLocalSettings();
                UpdateBlockMenu();
                grControl1.Invalidate();
            }
            get { return numGridRows; }
        }

        public int NumGridCols {
            set {
                numGridCols = value;
                UpdateLocalSettings();
                UpdateBlockMenu();
                grControl1.Invalidate();
            }
            get { return numGridCols; }
        }

        /// <summary>
        /// 0-based channel of the top-left pane, counted across the 8 columns of the array.
        /// </summary>
        public int InitialChannel {
            set {
                initialChannel = value;
                grControl1.Invalidate();
            }
            get { return initialChannel; }
        }

        /// <summary>
        /// Row and column, on the 8 by 8 array, of the channel framed while shared thresholds are set.
        /// </summary>
        public int HighlightChannelRow {
            set { highlightChannelRow = value; }
            get { return highlightChannelRow; }
        }

        public int HighlightChannelCol {
            set { highlightChannelCol = value; }
            get { return highlightChannelCol; }
        }

        public ISharedThresholds SharedThresholds {
            set {
                sharedThresholds = value;
            }
        }

        public void SetPosThreshold(int channel, double threshold_uV) {
            posThresholds_uV[channel] = threshold_uV;
        }

        public void SetNegThreshold(int channel, double threshold_uV) {
            negThresholds_uV[channel] = threshold_uV;
        }

        /// <summary>
        /// Repaints with the current thresholds and highlight.
        /// </summary>
        public void UpdateDisplay() {
            grControl1.Invalidate();
        }

        private void ControlsButton_Click(object sender, EventArgs e) {
            ControlsPanel.Visible = !ControlsPanel.Visible;
            grControl1.Invalidate();
        }

        /// <summary>
        /// The manual scale boxes are disabled while autoscale is on.
        /// </summary>
        private void AutoscaleCheckBox_CheckedChanged(object sender, EventArgs e) {
            if (AutoscaleCheckBox.Checked) {
                YRangeComboBox.Enabled = false;
                XRangeComboBox.Enabled = false;
            } else {
                YRangeComboBox.Enabled = true;
                XRangeComboBox.Enabled = true;
            }
            FireSettingsChanged();
        }

        private void AutoscaleOnceButton_Click(object sender, EventArgs e) {
            autoScaleOnce = true;
            FireSettingsChanged();
            autoScaleOnce = false;
        }

        /// <summary>
        /// Return commits the typed text through the same handler used for list selections and for
        /// leaving the box.
        /// </summary>
        private void YRangeComboBox_KeyDown(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.Return) {
                YRangeComboBox_SelectedIndexChanged(this, null);
            }
        }

        private void YRangeComboBox_Leave(object sender, EventArgs e) {
            YRangeComboBox_SelectedIndexChanged(this, null);
        }

        /// <summary>
        /// Parses the per-division text. Invalid, zero or negative input resets to 25 uV/div (range
        /// 50) and always fires. A valid value fires only when the doubled range differs from the
        /// current one. Example: typing 12.5 sets the range to 25 and shows 13, because only the
        /// displayed text is rounded up.
        /// </summary>
        private void YRangeComboBox_SelectedIndexChanged(object sender, EventArgs e) {
            if (handlerOff) return;

            double newVal;

            if (!double.TryParse(YRangeComboBox.Text, out newVal) || newVal <= 0) {
                YRangeComboBox.Text = "25"; //half
                yMaxRange_uV = 50;
                FireSettingsChanged();
            } else {
                double newRange = newVal * 2;
                if (newRange != yMaxRange_uV) {
                    newVal = Math.Ceiling(newVal);
                    YRangeComboBox.Text = newVal.ToString();
                    yMaxRange_uV = newRange;
                    FireSettingsChanged();
                }
            }
        }

        private void XRangeComboBox_KeyDown(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.Return) {
                XRangeComboBox_SelectedIndexChanged(this, null);
            }
        }

        private void XRangeComboBox_Leave(object sender, EventArgs e) {
            XRangeComboBox_SelectedIndexChanged(this, null);
        }

        /// <summary>
        /// Same pattern for time: invalid input resets to 100 ms/div (range 500), anything above
        /// 500 is capped at 500 ms/div (range 2500), and otherwise the range is five times the
        /// value, so 80 gives 400 ms.
        /// </summary>
        private void XRangeComboBox_SelectedIndexChanged(object sender, EventArgs e) {
            if (handlerOff) return;

            double newVal;

            if (!double.TryParse(XRangeComboBox.Text, out newVal) || newVal <= 0) {
                XRangeComboBox.Text = "100"; //1/5th
                xMaxRange_ms = 500;
                FireSettingsChanged();
            } else {
                if (newVal > 500) {
                    XRangeComboBox.Text = "500";
                    xMaxRange_ms = 2500;
                    FireSettingsChanged();
                } else {
                    double newRange = newVal * 5;
                    if (newRange != xMaxRange_ms) {
                        newVal = Math.Ceiling(newVal);
                        XRangeComboBox.Text = newVal.ToString();
                        xMaxRange_ms = newRange;
                        FireSettingsChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Switches between holding and releasing a frozen trace. If no data has arrived yet, the
        /// mode still switches but nothing is stored. The change appears at the next paint, because
        /// no repaint is requested here.
        /// </summary>
        private void CaptureButton_Click(object sender, EventArgs e) {
            if (!waveformCaptured) {
                if (xVals != null && yVals != null) {
                    xValsCaptured = xVals;
                    yValsCaptured = yVals;
                }
                waveformCaptured = true;
                CaptureButton.Text = "Release";
            } else {
                waveformCaptured = false;
                CaptureButton.Text = "Capture";
                xValsCaptured = null;
                yValsCaptured = null;
            }
        }

        /// <summary>
        /// Applies any text still being edited in either box; each handler fires a settings change
        /// only for invalid or changed values.
        /// </summary>
        internal void FlushModifications() {
            XRangeComboBox_SelectedIndexChanged(this, null);
            YRangeComboBox_SelectedIndexChanged(this, null);
        }

        /// <summary>
        /// Toggles the field instead of reading Checked, which is why changes made from code are
        /// blocked.
        /// </summary>
        private void GridCheckBox_CheckedChanged(object sender, EventArgs e) {
            if (blockUpdate) return; //don't trigger change when set from code
            minorDivisionsOn = !minorDivisionsOn;
            FireSettingsChanged();
        }

        /// <summary>
        /// Channel labels affect only the drawing, so this handler repaints without notifying
        /// listeners.
        /// </summary>
        private void NumsCheckBox_CheckedChanged(object sender, EventArgs e) {
            if (blockUpdate) return; //don't trigger change when set from code
            channelsOn = !channelsOn;
            grControl1.Invalidate();
        }

        /// <summary>
        /// Called on every settings change; the owner reads the new values back through the
        /// properties above.
        /// </summary>
        public SettingsChangedDelegate FireSettingsChanged;

        /// <summary>
        /// Called with the channel of a clicked pane.
        /// </summary>
        public UpdateValue ChannelChange;
    }
}
