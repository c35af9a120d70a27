/*
 * Provides the base user control for a workspace step window: a title strip, a content panel below
 * it, a context menu and a resize grip drawn in the lower-right corner. Public wrappers such as
 * EnableControls, UpdateDisplay, SetSettings and the message-box helpers move onto the control's
 * own thread with Invoke, then call protected virtual _OnGuiThread hooks that derived views
 * override. Mouse handlers on the control resize it and handlers on the title label move it. Both
 * draw a reversible screen-space outline between press and release and apply the new geometry only
 * on release. Select, delete and rename requests leave through the NewCommand event carrying
 * HashKey, and the static CreateNodeGui factory maps a library name and step key to the concrete
 * view.
 */
using System;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Mobius.Logic;
using ZenbeLor.Mobius.Logic.Nodes.Gui;

namespace ZenbeLor.Mobius.Nodes.Gui
{
	/// <summary>
	/// Derived views add their own controls to contentPanel and override the _OnGuiThread hooks;
	/// the base class keeps the layout, the mouse handling and the thread hops.
	/// </summary>
	public class BaseNodeGui : UserControl, INodeUi
	{
		#region Delegates

		private delegate void MethodInvoker2(string name, NodeLayoutInfo layoutInfo);
		/// <summary>
		/// Control.Invoke needs a concrete delegate whose signature matches the arguments, so each
		/// self-reinvoking wrapper has its own delegate type.
		/// </summary>
		private delegate bool MethodInvokerPassStringReturnBool(string text);
		private delegate void MethodInvokerString(string text);
		/// <summary>
		/// Signature for NewCommand subscribers; the event args carry the node's HashKey and the
		/// command type.
		/// </summary>
		public delegate void NodeGuiCommandHandler(object sender, NodeGuiCommandEventArgs e);

		#endregion Delegates

		#region Private Fields

		/// <summary>
		/// Besides the edge tests, this is the gap left under contentPanel in OnResize and the
		/// middle offset of the grip lines in OnPaint, so changing it moves both the grip and the
		/// panel's bottom edge.
		/// </summary>
		private const int delta = 9;						// how close to an edge you have to be in pixels
		/// <summary>
		/// The corner hit test that switches the cursor uses this wider zone, not delta.
		/// </summary>
		private const int cornerLength = 20;				// how many pixels from an edge that is still considered the corner (when resizing)

		/// <summary>
		/// Backing delegate for SettingsChanged; the custom add/remove accessors below lock on the
		/// instance while changing it.
		/// </summary>
		private EventHandler settingsChanged;				// Keeps track of observers registered for the SettingsChanged event
		private NodeGuiCommandHandler newCommand;			// Keeps track of observers registered for the NewCommand event

		protected BaseNodeLogic nodeLogic;					// Associated node logic object
		protected bool isActive;							// used for conditional GUI behavior in derived classes
		protected bool isResizeable = true;					// used for conditional GUI behavior in derived classes

		/// <summary>
		/// During a body resize this holds the previous mouse position in control coordinates and
		/// is updated on every move, so each move adds only its own increment; during a title drag
		/// it keeps the press position until release.
		/// </summary>
		private int startX;									// start resizing - the anchor point when resizing
		private int startY;									// start resizing - the anchor point when resizing
		/// <summary>
		/// Screen position of the last title-drag mouse event, used to offset the outline by the
		/// movement since that event.
		/// </summary>
		private Point currentPoint;
		/// <summary>
		/// Screen-coordinate outline. DrawReversibleFrame inverts pixels, so every draw must be
		/// matched by a second draw of the same rectangle to erase it before the rectangle changes.
		/// </summary>
		private Rectangle outlineRectangle;					// start resizing - the outline of the rectangle dragged around
		/// <summary>
		/// Shared by the body-resize and title-move handlers; set on a left press and cleared on
		/// the matching release.
		/// </summary>
		private bool isMouseDown;							// check to see if a resizing has been requested
		private bool isMouseInResizeArea;
		/// <summary>
		/// Stops SetResizeHandling from subscribing the mouse handlers twice or removing them when
		/// they were never added.
		/// </summary>
		private bool resizeHandlingIsDefined;				// keeps track of whether or not we're subscribed to resizing events

		/// <summary>
		/// UpdateDisplay only runs when this equals currentTabIndex; both start at -1, so a new
		/// node refreshes until it is assigned to another page.
		/// </summary>
		private int tabPageIndex = -1;						// Which tab page this node belongs on (-1 --> "Master Tab")
		private int currentTabIndex = -1;					// Currently displayed tab page (-1 --> "Master Tab")

		/// <summary>
		/// Stays -1 until CreateNodeGui assigns it; every NodeGuiCommandEventArgs sent by the fire
		/// helpers carries this value.
		/// </summary>
		private int hashKey = -1;							// What is this UI element's session node hash key

		/// <summary>
		/// Lower bound for the drag-resize clamp in BaseNodeGui_MouseMove; kept in step with
		/// MinimumSize by MinimumGuiSize.
		/// </summary>
		private Size minimumSize;							// Smallest dimensions that the node can be resized to (can be reset by derived classes)
		/// <summary>
		/// Only the most recent dialog from ShowProgressMessageBox is held, so
		/// CloseProgressMessageBox closes that one.
		/// </summary>
		private ProgressDialog progDialog;					// The progress window

		#endregion Private Fields

		#region Construction

		public BaseNodeGui()
		{
			CommonInitialization();
		}

		/// <summary>
		/// CommonInitialization runs before the null check, so the controls are built even when the
		/// constructor then throws.
		/// </summary>
		public BaseNodeGui(BaseNodeLogic nodeLogic)
		{
			CommonInitialization();

			if (nodeLogic == null)
				throw PDebug.Ex("BaseNodeLogic", "nodeLogic is null");

			this.nodeLogic = nodeLogic;
		}

		private void CommonInitialization()
		{
			// UserControl constructor inits components - we need to do this first, however, because InitializeComponent() resets control size
			InitializeComponent();

			// This eliminates flicker when repainting the user control display
			SetStyle(ControlStyles.DoubleBuffer, true);

			// Make sure the client area is redrawn when the size of the window is changed
			SetStyle(ControlStyles.ResizeRedraw, true);

			// Copies whatever MinimumSize the control has after InitializeComponent; this is the
			// drag clamp until MinimumGuiSize is set.
			minimumSize = this.MinimumSize;
			// isResizeable starts true, so this subscribes the resize mouse handlers for every new
			// node.
			InitializeHandlers();
			
			this.ResizeRedraw = true;
		}

		#endregion Construction

		#region GUI Method wrappers

		/// <summary>
		/// From another thread this calls itself again through Invoke, which is synchronous, so the
		/// calling thread blocks until the user closes the box.
		/// </summary>
		public void WarningMessageBox(string message)
		{
			if (this.InvokeRequired)
				this.Invoke(new MethodInvokerString(WarningMessageBox), new object[] {message});
			else
                System.Windows.Forms.MessageBox.Show(this, message, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}

		public void InformationMessageBox(string message)
		{
			if (this.InvokeRequired)
				this.Invoke(new MethodInvokerString(InformationMessageBox), new object[] {message});
			else
                System.Windows.Forms.MessageBox.Show(this, message, "Please Note", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		/// <summary>
		/// Returns true only for Yes; from another thread Invoke returns the result boxed as
		/// object, hence the cast.
		/// </summary>
		public bool YesNoMessageBox(string message)
		{
			if (this.InvokeRequired)
				return (bool)this.Invoke(new MethodInvokerPassStringReturnBool(YesNoMessageBox), new object[] {message}); 

			DialogResult result = MessageBox.Show(this, message, "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
			if (result == DialogResult.Yes)
				return true;
			return false;
		}

		/// <summary>
		/// Show a message box that can be programmatically closed without the need for user intervention.
		/// </summary>
		/// <param name="message"></param>
		public void ShowProgressMessageBox(string message)
		{
			// Show is modeless, so the call returns at once while the dialog stays open on the
			// control's thread until CloseProgressMessageBox.
			if (this.InvokeRequired)
				this.Invoke(new MethodInvokerString(ShowProgressMessageBox), new object[] {message});
			else
			{
				progDialog = new ProgressDialog(message);
				progDialog.Show();
			}
		}

		/// <summary>
		/// Close the progress dialog window opened by a previous call to ShowProgressMessageBox.
		/// </summary>
		public void CloseProgressMessageBox()
		{
			if (this.InvokeRequired)
				this.Invoke(new MethodInvoker(CloseProgressMessageBox));
			else
			{
				// progDialog is null until the first ShowProgressMessageBox, so calling this first
				// does nothing.
				if (progDialog != null)
					progDialog.Close();
			}
		}

		#endregion GUI Method wrappers

		#region Title Bar

		/// <summary>
		/// Producer gives a light blue title, Receiver green, Selected the system highlight colours
		/// and also brings the node to the front; any other state gives silver. Unlike the wrappers
		/// above, this touches titleLabel without Invoke, so it must be called on the control's
		/// thread.
		/// </summary>
		public void UpdateTitlebarColor(Node.State state)
		{
			if (state == Node.State.Producer)
			{
				titleLabel.BackColor = Color.LightSkyBlue;
				titleLabel.ForeColor = Color.Black;
			}
			else if (state == Node.State.Receiver)
			{
				titleLabel.BackColor = Color.LawnGreen;
				titleLabel.ForeColor = Color.Black;
			}
			else if (state == Node.State.Selected)
			{
				titleLabel.BackColor = SystemColors.Highlight;
				titleLabel.ForeColor = SystemColors.HighlightText;
				this.BringToFront();
			}
			else
			{
				titleLabel.BackColor = Color.Silver;
				titleLabel.ForeColor = Color.Black;
			}
		}

		#endregion Title Bar

		#region INodeUI

		public int HashKey
		{
			get { return hashKey; }
			set { hashKey = value; }
		}

		/// <summary>
		/// Applies the stored position, size and tab page in that order; setting TabPageIndex does
		/// not refresh the display by itself.
		/// </summary>
		public void ConfigureLayout(NodeLayoutInfo layoutInfo)
		{
			if (layoutInfo == null)
				throw PDebug.Ex(this, "layoutInfo is null");

			this.Location = new System.Drawing.Point(layoutInfo.X, layoutInfo.Y);
			this.Size = new System.Drawing.Size(layoutInfo.Width, layoutInfo.Height);
			TabPageIndex = layoutInfo.TabPageIndex;
		}

		public int CurrentTabIndex
		{
			get { return currentTabIndex; }
		}

		/// <summary>
		/// Refreshes only when the node's own page becomes the shown one: a node on page 2 updates
		/// when the index changes from -1 to 2 and does nothing when it then changes to 3. Passing
		/// the current index again returns early.
		/// </summary>
		public void SetCurrentTabIndex(int index)
		{
			if (currentTabIndex == index)
				return;

			currentTabIndex = index;
			if (tabPageIndex == currentTabIndex)
				UpdateDisplay();
		}

		#endregion INodeUI

		#region Event Handling & Wiring

		#region Events

		public event EventHandler SettingsChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add	{ settingsChanged += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { settingsChanged -= value; }
		}

		public event NodeGuiCommandHandler NewCommand
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { newCommand += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { newCommand -= value; }
		}

		#endregion Events

		#region Fire Event Helpers

		/// <summary>
		/// Handlers run synchronously on whatever thread calls this.
		/// </summary>
		protected void FireSettingsChanged()
		{
			if (settingsChanged != null)
				settingsChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// The three command helpers differ only in the command type; each sends hashKey so the
		/// receiver can tell which node asked.
		/// </summary>
		protected void FireSelectCommand()
		{
			if (newCommand != null)
				newCommand(this, new NodeGuiCommandEventArgs(hashKey, NodeGuiCommandEventArgs.Type.Select));
		}

		protected void FireDeleteCommand()
		{
			if (newCommand != null)
				newCommand(this, new NodeGuiCommandEventArgs(hashKey, NodeGuiCommandEventArgs.Type.Delete));
		}

		protected void FireCustomNameCommand()
		{
			if (newCommand != null)
				newCommand(this, new NodeGuiCommandEventArgs(hashKey, NodeGuiCommandEventArgs.Type.CustomName));
		}

		#endregion Fire Event Helpers

		#endregion Event Handling & Wiring

		#region Interface INodeGui Implementation

		/// <summary>
		/// Perform control-specific "enable controls" logic in the GUI thread context.
		/// </summary>
		protected virtual void EnableControls_OnGuiThread()
		{
		}

		protected virtual void FlushModifications_OnGuiThread()
		{
		}

		/// <summary>
		/// Same pattern as the other wrappers: run the virtual hook directly on the control's
		/// thread, otherwise through a blocking Invoke.
		/// </summary>
		public void FlushModifications()
		{
			if (this.InvokeRequired)
				this.Invoke(new MethodInvoker(FlushModifications_OnGuiThread));
			else
				FlushModifications_OnGuiThread();
		}

		/// <summary>
		/// Enable controls so the user can change the current configuration.
		/// </summary>
		public void EnableControls()
		{
			// Reinvokes itself rather than the hook, so the base menu items are re-enabled before
			// the derived hook runs.
			if (this.InvokeRequired)
				this.Invoke(new MethodInvoker(EnableControls));
			else
			{
				EnableContextMenu_OnGuiThread();
				EnableControls_OnGuiThread();
			}
		}

		/// <summary>
		/// Disable controls to prevent user inputs while the session's in the current operational state.
		/// </summary>
		public void DisableControls()
		{
			if (this.InvokeRequired)
				this.Invoke(new MethodInvoker(DisableControls));
			else
			{
				DisableContextMenu_OnGuiThread();
				DisableControls_OnGuiThread();
			}
		}

		/// <summary>
		/// Only Delete and Custom Name are toggled; Maximize, Minimize and Advanced Settings stay
		/// enabled in every state.
		/// </summary>
		private void EnableContextMenu_OnGuiThread()
		{
			deleteToolStripMenuItem.Enabled = true;
			customNameToolStripMenuItem.Enabled = true;
		}

		private void DisableContextMenu_OnGuiThread()
		{
			deleteToolStripMenuItem.Enabled = false;
			customNameToolStripMenuItem.Enabled = false;
		}

		/// <summary>
		/// Perform control-specific "disable controls" logic in the GUI thread context.
		/// </summary>
		protected virtual void DisableControls_OnGuiThread()
		{
		}

		#endregion Interface INodeGui Implementation

		#region Control overrides

		/// <summary>
		/// Places the panel directly under the title label at full client width and leaves delta
		/// pixels at the bottom for the grip: a 400-high client with an 18-high title gives a panel
		/// 373 high at (0, 18).
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
			int contentLeft = 0;
			int contentTop = titleLabel.Height;
			contentPanel.Location = new Point(contentLeft, contentTop);
			contentPanel.Size = new System.Drawing.Size(this.ClientRectangle.Width, this.ClientRectangle.Height - titleLabel.Height - delta);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint (e);

			Graphics g = e.Graphics;
			
			#region Color the control background
			
			// Fills the whole client area on every paint, so the grip below is drawn over a fresh
			// background.
			g.FillRectangle(SystemBrushes.Control, this.ClientRectangle);

			#endregion Color the control background

			#region Draw "Sizing" Lines
			
			// Three diagonal lines from the bottom edge to the right edge at offsets 12, 9 and 6.
			// For a 513x425 control, right is 512 and bottom 424, so the first line runs from
			// (500, 424) to (512, 412).
			if (isResizeable)
			{
				int[] offsets = new int[3]{delta + 3, delta, delta - 3};
				int right = this.Width - 1;
				int bottom = this.Height - 1;
				Point[] start = new Point[]{
											new Point(right - offsets[0], bottom),
											new Point(right - offsets[1], bottom),
											new Point(right - offsets[2], bottom)
										  };
				Point[] end = new Point[]{
											new Point(right, bottom - offsets[0]),
											new Point(right, bottom - offsets[1]),
											new Point(right, bottom - offsets[2])
										 };
				// The pen is created per paint and disposed once the three lines are drawn.
				Pen darkPen = new Pen(SystemBrushes.ControlDark);

				for (int i=0; i<start.Length; i++)
				{
					g.DrawLine(darkPen, start[i], end[i]);
				}

				darkPen.Dispose();
			}
			#endregion Draw "Sizing" Lines
		}

		#endregion Control overrides

		#region Virtual methods to perform specific Node UI logic

		/// <summary>
		/// Resets controls to their default state.  Called when a new session is started or an
		/// old session between Stop and Destroy is started.
		/// </summary>
		public void ResetDisplay()
		{
			if (this.InvokeRequired)
				this.Invoke(new MethodInvoker(ResetDisplay_OnGuiThread));
			else
				ResetDisplay_OnGuiThread();
		}

		protected virtual void ResetDisplay_OnGuiThread()
		{
		}

		/// <summary>
		/// Update information on the node ui control that could potentially be updated at any time.
		/// </summary>
		public void UpdateDisplay()
		{
			// The tab check runs on the calling thread before any Invoke, so nodes on hidden pages
			// skip the thread hop entirely.
			if (this.tabPageIndex != this.currentTabIndex)
				return;

			if (this.InvokeRequired)
				this.Invoke(new MethodInvoker(UpdateDisplay_OnGuiThread));
			else
				UpdateDisplay_OnGuiThread();
		}

		protected virtual void UpdateDisplay_OnGuiThread()
		{
		}

		public void SetSettings()
		{
			if (this.InvokeRequired)
				this.Invoke(new MethodInvoker(SetSettings_OnGuiThread));
			else
				SetSettings_OnGuiThread();
		}

		protected virtual void SetSettings_OnGuiThread()
		{
		}

		#endregion Virtual methods to perform specific Node UI logic

		#region Public Properties

		/// <summary>
		/// The setter doubles every '&amp;' so the label shows it literally instead of as a
		/// mnemonic: "A&amp;B" is stored as "A&amp;&amp;B". The getter returns the doubled text, so
		/// assigning Title to itself doubles the ampersands again.
		/// </summary>
		public string Title 
		{
			get { return titleLabel.Text; }
			set 
			{ 
				// A null title is passed through unchanged.
				if (value == null)
					titleLabel.Text = null;
				else
				{
					StringBuilder display = new StringBuilder();
					for (int i=0; i<value.Length; i++)
					{
						display.Append(value[i]);
						if (value[i] == '&')
							display.Append('&');
					}
					titleLabel.Text = display.ToString();
				}
			}
		}

		/// <summary>
		/// Keeps the drag clamp and the control's own MinimumSize equal; set this rather than
		/// MinimumSize so both bounds change together.
		/// </summary>
		public Size MinimumGuiSize
		{
			get { return minimumSize; }
			set 
			{
				minimumSize = value;
				this.MinimumSize = minimumSize;
			}
		}

		/// <summary>
		/// Adds or removes the resize mouse handlers and repaints so the grip appears or
		/// disappears.
		/// </summary>
		public bool IsResizable
		{
			get { return isResizeable; }
			set 
			{
				isResizeable = value;
				SetResizeHandling();
				this.Invalidate();
			}
		}

		public int TabPageIndex
		{
			get { return tabPageIndex; }
			set { tabPageIndex = value; }
		}

		#endregion Public Properties

		#region Create & Update Node GUIs

		/// <summary>
		/// Dispatches on library name, then on step key; an unknown library or key throws what
		/// PDebug.Ex returns. The HashKey is set on the result before it is returned.
		/// </summary>
		public static BaseNodeGui CreateNodeGui(string libraryName, string nodeKey, BaseNodeLogic nodeLogic, int hashKey)
		{
			BaseNodeGui nodeGui = null;
			switch (libraryName)
			{
				case "cake_baking":		nodeGui = CreateCakeNodeGui(nodeKey, nodeLogic);	break;
				case "electrophysiology":	nodeGui = CreateSpikeNodeGui(nodeKey, nodeLogic); break;
				default:				throw PDebug.Ex("LayoutContainerModel", "Unknown library name");
			}
			nodeGui.HashKey = hashKey;
			return nodeGui;
		}

		private static BaseNodeGui CreateCakeNodeGui(string key, BaseNodeLogic nodeLogic)
		{
			BaseNodeGui nodeGui = null;

			switch (key)
			{
				case "mix_cookie_dough":
				case "mix_cake_ingredients":
											break;
				default:					throw PDebug.Ex("LayoutContainerModel", "Unknown key");
			}
			return nodeGui;
		}

		/// <summary>
		/// Each key builds one view class around the given logic object; several keys share a class
		/// and differ only in constructor arguments.
		/// </summary>
		private static BaseNodeGui CreateSpikeNodeGui(string key, BaseNodeLogic nodeLogic)
		{
			BaseNodeGui nodeGui = null;

			switch (key)
			{
				case "acquire_med64_data_w_stim":		nodeGui = new AcquireMed64DataGui(nodeLogic);			break;
				case "acquire_med64r2_data_w_stim":		nodeGui = new AcquireMed64R2DataGui(nodeLogic);			break;
				case "acquire_med64_data":				nodeGui = new NoStimAcquireMed64DataGui(nodeLogic);		break;
				case "acquire_med64r2_data":			nodeGui = new NoStimAcquireMed64R2DataGui(nodeLogic);	break;
				case "compute_ep_averages":				nodeGui = new ComputeEPAveragesGui(nodeLogic);			break;
				case "compute_spike_freqs":				nodeGui = new ComputeSpikeFreqGui(nodeLogic);			break;
				case "compute_interspike":				nodeGui = new ComputeInterspikeGui(nodeLogic);			break;
				case "compute_bpm":						nodeGui = new ComputeBPMGui(nodeLogic);					break;
				case "export_raw_data":					nodeGui = new SaveRawDataGui(nodeLogic);				break;
				case "extract_ep_measures":				nodeGui = new ExtractEPMeasuresGui(nodeLogic);			break;
				case "extract_long_spikes":				nodeGui = new ExtractLongSpikesGui(nodeLogic);			break;
				case "extract_spikes":					nodeGui = new ExtractSpikesGui(nodeLogic);				break;
				case "extract_spike_measures":			nodeGui = new ExtractSpikeMeasuresGui(nodeLogic);		break;
				case "filter_raw_data":					nodeGui = new FilterRawDataGui(nodeLogic);				break;
				case "filter_spike_data":				nodeGui = new FilterSpikeDataGui(nodeLogic);			break;
				case "display_extracted_spikes":		nodeGui = new DisplayExtractedSpikesGui(nodeLogic);		break;
				case "display_spike_measures":			nodeGui = new DisplaySpikeMeasuresGui(nodeLogic);		break;
				// The interspike and BPM displays share one class and differ only in the title and
				// unit strings passed in.
				case "display_interspike_intervals":	nodeGui = new DisplaySpikeTrainMeasuresGui(
																nodeLogic, "Interspike Interval", "milliseconds"); break;
				case "display_bpm":						nodeGui = new DisplaySpikeTrainMeasuresGui(
																nodeLogic, "Beat Frequency", "Beats Per Minute"); break;
				case "display_results_table":			nodeGui = new DisplayResultsTableGui(nodeLogic);		break;
				case "display_single_channel":			nodeGui = new DisplayRawDataGui(nodeLogic);				break;
				case "cluster_spikes":					nodeGui = new ClusterSpikesOnlineGui(nodeLogic);		break;
				case "display_all_channels":			nodeGui = new GridDisplayGui(nodeLogic);				break;
				case "replay_data":						nodeGui = new ReplayRawDataGui(nodeLogic);				break;
				// Five save keys fall through to the same SaveDataGui view.
				case "save_ep_ave_data":
				case "save_ep_data":
				case "save_freq_data":
				case "save_interspike_data":
				case "save_bpm_data":					nodeGui = new SaveDataGui(nodeLogic);					break;
				case "save_spike_data":					nodeGui = new SaveSpikeDataGui(nodeLogic);				break;
				default:								throw PDebug.Ex("BaseNodeGui", "Unknown key");
			}
			return nodeGui;
		}

		#endregion Create & Update Node GUIs

		#region Resizing Utilities

		private void InitializeHandlers()
		{
			SetResizeHandling();
		}

		/// <summary>
		/// Removing with new delegate instances works because delegate equality compares target and
		/// method, not the instance.
		/// </summary>
		private void SetResizeHandling()
		{
			if (isResizeable)
			{
				if (!resizeHandlingIsDefined)
				{
					this.MouseMove += new MouseEventHandler(BaseNodeGui_MouseMove);
					this.MouseDown += new MouseEventHandler(BaseNodeGui_MouseDown);
					this.MouseUp += new MouseEventHandler(BaseNodeGui_MouseUp);
					this.MouseLeave += new EventHandler(BaseNodeGui_MouseLeave);

					resizeHandlingIsDefined = true;
				}
			}
			else
			{
				if (resizeHandlingIsDefined)
				{
					this.MouseMove -= new MouseEventHandler(BaseNodeGui_MouseMove);
					this.MouseDown -= new MouseEventHandler(BaseNodeGui_MouseDown);
					this.MouseUp -= new MouseEventHandler(BaseNodeGui_MouseUp);
					this.MouseLeave -= new EventHandler(BaseNodeGui_MouseLeave);

					resizeHandlingIsDefined = false;
				}				
			}
		}

		private void BaseNodeGui_MouseLeave(object sender, EventArgs e)
		{
			this.Cursor = Cursors.Default;
		}

		/// <summary>
		/// Because of the left-button check, the cursor test below runs only while the left button
		/// is held and no resize has started.
		/// </summary>
		private void BaseNodeGui_MouseMove(object sender, MouseEventArgs mea) 
		{
			// only track drag
			if (isMouseDown && mea.Button != MouseButtons.Left)
				return;

			if (!isMouseDown) 
			{
				// show sizing cursor
				isMouseInResizeArea = IsNearSECorner(mea.X, mea.Y);
				this.Cursor = isMouseInResizeArea ? Cursors.SizeNWSE : Cursors.Default;
			}
			else // is resizing
			{
				// determine how far the form has been moved and resize the form
				Control zCtrl = sender as Control;
				// The increment since the last event is added to the outline size, then clamped to
				// minimumSize. For example, with a 300x200 outline and the mouse moving from (290,
				// 190) to (300, 195), the outline becomes 310x205.
				if ((zCtrl != null) & (zCtrl == this))
				{
					int dx = mea.X - startX;
					int dy = mea.Y - startY;
					Size size = new Size(outlineRectangle.Width + dx, outlineRectangle.Height + dy);

					// This is kind of annoying, but since the BaseNodeGui can't automatically resize itself to the
					// user's panel size, the user must be able to control how small it's dragged

					// Anyway, we can't do this: size = Size.Clamp(size, minimumSize, maximumSize); 
					// since the maximum size can change under our feet...

					size.Width = Math.Max(minimumSize.Width, size.Width);
					size.Height = Math.Max(minimumSize.Height, size.Height);

					// Erase the old frame, resize, then draw the new one; drawing without erasing
					// first would leave inverted frames on screen.
					ControlPaint.DrawReversibleFrame(outlineRectangle, this.BackColor, FrameStyle.Thick);
					outlineRectangle.Size = size;
					ControlPaint.DrawReversibleFrame(outlineRectangle, this.BackColor, FrameStyle.Thick);

					// Moving the anchor makes the next event's dx and dy relative to this event,
					// not to the press.
					startX = mea.X;
					startY = mea.Y;
				}
			}
		}

		/// <summary>
		/// Any left press on the control's own surface starts a resize, whether or not the cursor
		/// was in the corner zone.
		/// </summary>
		private void BaseNodeGui_MouseDown(object source, MouseEventArgs mea) 
		{
			// only track drag
			if (mea.Button != MouseButtons.Left)
				return;

			// start resize
			isMouseDown = true;
			startX = mea.X;
			startY = mea.Y;

			Control zCtrl = source as Control;
			if ((zCtrl != null) & (zCtrl == this))
			{
				Point startPoint = new Point(0, 0);
				// The outline starts at the control's screen origin with its current size and is
				// erased and redrawn on each move.
				outlineRectangle = new Rectangle(zCtrl.PointToScreen(startPoint), zCtrl.Size);
				ControlPaint.DrawReversibleFrame(outlineRectangle, this.BackColor, FrameStyle.Thick);
			}
		}

		/// <summary>
		/// Erases the last frame, applies the outline size, then trims width and height so the node
		/// ends inside its parent: with Left 100, a parent 600 wide and an outline 550 wide, Width
		/// becomes 500. Parent must be set.
		/// </summary>
		private void BaseNodeGui_MouseUp(object source, MouseEventArgs mea) 
		{
			// only track drag
			if (mea.Button != MouseButtons.Left)
				return;

			// finish resize
			ControlPaint.DrawReversibleFrame(outlineRectangle, this.BackColor, FrameStyle.Thick);
			isMouseDown = false;

			this.Size = outlineRectangle.Size;
			if ((this.Width + this.Left) > this.Parent.Width)
				this.Width = this.Parent.Width - this.Left;
			if ((this.Height + this.Top) > this.Parent.Height)
				this.Height = this.Parent.Height - this.Top;
			this.BringToFront();
		}

		/// <summary>
		/// Starts a move. The label sits at (0, 0) in the node, so the outline covers the whole
		/// node on screen.
		/// </summary>
		private void TitleLabel_MouseDown(object source, MouseEventArgs mea) 
		{
			// only track drag
			if (mea.Button != MouseButtons.Left)
				return;

			// start resize
			isMouseDown = true;
			startX = mea.X;
			startY = mea.Y;

			Control zCtrl = source as Control;
			if ((zCtrl != null) & (zCtrl == titleLabel))
			{
				currentPoint = zCtrl.PointToScreen(new System.Drawing.Point(mea.X, mea.Y));
				outlineRectangle = new Rectangle(zCtrl.PointToScreen(zCtrl.Location), zCtrl.Parent.Size);
				ControlPaint.DrawReversibleFrame(outlineRectangle, this.BackColor, FrameStyle.Thick);
			}
		}

		/// <summary>
		/// The size is capped to the parent first so that the repositioning below can fit the node.
		/// The new Left and Top come from the press and release points, both in label coordinates:
		/// with Left 50, a press at x=10 and release at x=-30, Left becomes 10. Negative results
		/// become 0, then the node is pulled back inside the parent.
		/// </summary>
		private void TitleLabel_MouseUp(object source, MouseEventArgs mea) 
		{
			// only track drag
			if (mea.Button != MouseButtons.Left)
				return;

			ControlPaint.DrawReversibleFrame(outlineRectangle, this.BackColor, FrameStyle.Thick);
			
			// validate size
			if (this.Width > this.Parent.Width)
				this.Width = this.Parent.Width;
			if (this.Height > this.Parent.Height)
				this.Height = this.Parent.Height;

			// finish resize
			isMouseDown = false;
			int dx = this.Left + mea.X - startX;
			int dy = this.Top + mea.Y - startY;
			this.Left = (dx < 0) ? 0 : dx;
			this.Top = (dy < 0) ? 0 : dy;

			// see if we've gone outside our parent's client area
			int width = this.Parent.Width;
			int height = this.Parent.Height;
			// When the node is the same size as the parent after the cap above, these checks bring
			// it back to (0, 0).
			if (this.Right > width)
				this.Left = width - this.Width;
			if (this.Bottom > height)
				this.Top = height - this.Height;
			if (this.Left < 0)
				this.Left = 0;
			if (this.Top < 0)
				this.Top = 0;
			this.BringToFront();
		}

		/// <summary>
		/// Moves the outline by the screen distance since the last event, so the frame follows the
		/// cursor, not the label.
		/// </summary>
		private void TitleLabel_MouseMove(object source, MouseEventArgs mea) 
		{
			// only track drag
			if (mea.Button != MouseButtons.Left)
				return;

			Control zCtrl = source as Control;
			if ((zCtrl != null) & (zCtrl == titleLabel) && isMouseDown) 
			{
				ControlPaint.DrawReversibleFrame(outlineRectangle, this.BackColor, FrameStyle.Thick);
				Point curPoint = zCtrl.PointToScreen(new System.Drawing.Point(mea.X, mea.Y));
				int dx = curPoint.X - currentPoint.X;
				int dy = curPoint.Y - currentPoint.Y;

				// determine how far the form has been moved and move the outline
				outlineRectangle.Offset(dx, dy);
				ControlPaint.DrawReversibleFrame(outlineRectangle, this.BackColor, FrameStyle.Thick);
				currentPoint = curPoint;
			}
		}

		/// <summary>
		/// Clicks on the control or on contentPanel, which is wired to this too, only raise the
		/// node.
		/// </summary>
		private void BaseNodeGui_MouseClick(object sender, MouseEventArgs mea)
		{
			// only track click
			if (mea.Button != MouseButtons.Left)
				return;

			this.BringToFront();
		}

		private void BaseNodeGui_MouseDoubleClick(object sender, MouseEventArgs mea)
		{
			// only track double click
			if (mea.Button != MouseButtons.Left)
				return;
				
			this.BringToFront();
		}


		#endregion Resizing Utilities

		#region Hit Testing Utilities

		// see if we're on a vertical (left or right) edge
		private bool IsNearVerticalEdge(int x) 
		{ 
			return (IsNearLeftEdge(x) || IsNearRightEdge(x));
		}

		// see if we're on a horizontal (top or bottom) edge
		private bool IsNearHorizontalEdge(int y) 
		{ 
			return (IsNearTopEdge(y) || IsNearBottomEdge(y));
		}

		// see if we're on the corner (NE, NW, SE, or SW)
		private bool IsNearCorner(int x, int y) 
		{ 
			return (IsNearNWCorner(x, y) || IsNearNECorner(x, y) || IsNearSWCorner(x, y) || IsNearSECorner(x, y));
		}

		// see if we're on the top edge
		private bool IsNearTopEdge(int y) 
		{
			return (y <= delta);
		}

		// see if we're on the top edge
		private bool IsNearTopEdge(int y, int distance) 
		{
			return (y <= distance);
		}

		// see if we're on the bottom edge
		private bool IsNearBottomEdge(int y) 
		{
			return (Math.Abs(y - this.Height) <= delta);
		}

		// see if we're on the bottom edge
		private bool IsNearBottomEdge(int y, int distance) 
		{
			// Math.Abs lets points just outside the bottom edge count as well as points just
			// inside it.
			return (Math.Abs(y - this.Height) <= distance);
		}

		// see if we're on the left edge
		private bool IsNearLeftEdge(int x) 
		{
			return (x <= delta);
		}

		// see if we're on the left edge
		private bool IsNearLeftEdge(int x, int distance) 
		{
			return (x <= distance);
		}

		// see if we're on the right edge
		private bool IsNearRightEdge(int x) 
		{
			return (Math.Abs(x - this.Width) <= 0);
		}

		// see if we're on the right edge
		private bool IsNearRightEdge(int x, int distance) 
		{
			// Math.Abs lets points just outside the right edge count as well as points just inside
			// it.
			return (Math.Abs(x - this.Width) <= distance);
		}

		// see if we're on the NW corner
		private bool IsNearNWCorner(int x, int y) 
		{
			return (IsNearLeftEdge(x, cornerLength) && IsNearTopEdge(y, cornerLength));
		}

		// see if we're on the NE corner
		private bool IsNearNECorner(int x, int y) 
		{
			return (IsNearRightEdge(x, cornerLength) && IsNearTopEdge(y, cornerLength));
		}

		// see if we're on the SW corner
		private bool IsNearSWCorner(int x, int y) 
		{
			return (IsNearLeftEdge(x, cornerLength) && IsNearBottomEdge(y, cornerLength));
		}

		// see if we're on the SE corner
		private bool IsNearSECorner(int x, int y) 
		{
			// Drives the hover cursor: true within 20 pixels of both the right and bottom edges,
			// measured against Width and Height. On a 513x425 control, (500, 410) qualifies, since
			// 13 and 15 are both at most 20.
			return (IsNearRightEdge(x, cornerLength) && IsNearBottomEdge(y, cornerLength));
		}

		#endregion Hit Testing Utilities

		#region Context Menu

		/// <summary>
		/// Maximize fills the parent from its origin; Parent must be set.
		/// </summary>
		private void supToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			this.Top = 0;
			this.Left = 0;
            this.Width = this.Parent.Width;
            this.Height = this.Parent.Height;
            this.BringToFront();
		}

		/// <summary>
		/// Minimize shrinks to MinimumSize and keeps the current position.
		/// </summary>
		private void thereToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			this.Width = this.MinimumSize.Width;
			this.Height = this.MinimumSize.Height;
            this.BringToFront();
		}

		/// <summary>
		/// Only a left click selects; the context menu assigned to the label handles the right
		/// button.
		/// </summary>
		private void TitleLabel_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button == System.Windows.Forms.MouseButtons.Left)
				FireSelectCommand();
		}

		private void deleteToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			FireDeleteCommand();
		}

		private void customNameToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			FireCustomNameCommand();
		}

		#endregion Context Menu

		#region Advanced Settings Dialog Box

		private void AdvancedSettingsToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			OpenAdvancedSettingsDialog();
		}

		/// <summary>
		/// Default for views without advanced settings; overrides replace the message with their
		/// own dialog.
		/// </summary>
		protected virtual void OpenAdvancedSettingsDialog_OnGuiThread()
		{
            InformationMessageBox("No advanced settings available for this module.");
		}

		public void OpenAdvancedSettingsDialog()
		{
			if (this.InvokeRequired)
				this.Invoke(new MethodInvoker(OpenAdvancedSettingsDialog_OnGuiThread));
			else
				OpenAdvancedSettingsDialog_OnGuiThread();
		}

		#endregion Advanced Settings Dialog Box

		#region Declarations

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Built 4000 pixels wide so it spans any node width; it carries the context menu and the
		/// move handlers.
		/// </summary>
		private System.Windows.Forms.Label titleLabel;
		/// <summary>
		/// Protected so derived views can add their controls; OnResize keeps it placed under the
		/// title label.
		/// </summary>
		protected System.Windows.Forms.Panel contentPanel;
		private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
		private System.Windows.Forms.ToolStripMenuItem supToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem thereToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripMenuItem deleteToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem customNameToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
		private System.Windows.Forms.ToolStripMenuItem AdvancedSettingsToolStripMenuItem;

		#endregion Declarations

		#region Misc Code
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion Misc Code
		#region Windows Forms Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
            this.titleLabel = new System.Windows.Forms.Label();
			this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.supToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.thereToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.customNameToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.contentPanel = new System.Windows.Forms.Panel();
			this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.AdvancedSettingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.contextMenuStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// titleLabel
			// 
			this.titleLabel.BackColor = System.Drawing.Color.Silver;
			this.titleLabel.ContextMenuStrip = this.contextMenuStrip1;
			this.titleLabel.Location = new System.Drawing.Point(0, 0);
			this.titleLabel.Name = "titleLabel";
			this.titleLabel.Size = new System.Drawing.Size(4000, 18);
			this.titleLabel.TabIndex = 0;
			this.titleLabel.Text = "label1";
			this.titleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.titleLabel.MouseMove += new System.Windows.Forms.MouseEventHandler(this.TitleLabel_MouseMove);
			this.titleLabel.MouseClick += new System.Windows.Forms.MouseEventHandler(this.TitleLabel_MouseClick);
			this.titleLabel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.TitleLabel_MouseDown);
			this.titleLabel.MouseUp += new System.Windows.Forms.MouseEventHandler(this.TitleLabel_MouseUp);
			// 
			// contextMenuStrip1
			// 
			this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.supToolStripMenuItem,
            this.thereToolStripMenuItem,
            this.toolStripSeparator1,
            this.deleteToolStripMenuItem,
            this.customNameToolStripMenuItem,
            this.toolStripMenuItem2,
            this.AdvancedSettingsToolStripMenuItem});
			this.contextMenuStrip1.Name = "contextMenuStrip1";
			this.contextMenuStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.contextMenuStrip1.Size = new System.Drawing.Size(191, 148);
			// 
			// supToolStripMenuItem
			// 
			this.supToolStripMenuItem.Name = "supToolStripMenuItem";
			this.supToolStripMenuItem.Size = new System.Drawing.Size(190, 22);
			this.supToolStripMenuItem.Text = "Maximize";
			this.supToolStripMenuItem.Click += new System.EventHandler(this.supToolStripMenuItem_Click);
			// 
			// thereToolStripMenuItem
			// 
			this.thereToolStripMenuItem.Name = "thereToolStripMenuItem";
			this.thereToolStripMenuItem.Size = new System.Drawing.Size(190, 22);
			this.thereToolStripMenuItem.Text = "Minimize";
			this.thereToolStripMenuItem.Click += new System.EventHandler(this.thereToolStripMenuItem_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(187, 6);
			// 
			// deleteToolStripMenuItem
			// 
			this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
			this.deleteToolStripMenuItem.Size = new System.Drawing.Size(190, 22);
			this.deleteToolStripMenuItem.Text = "Delete";
			this.deleteToolStripMenuItem.Click += new System.EventHandler(this.deleteToolStripMenuItem_Click);
			// 
			// customNameToolStripMenuItem
			// 
			this.customNameToolStripMenuItem.Name = "customNameToolStripMenuItem";
			this.customNameToolStripMenuItem.Size = new System.Drawing.Size(190, 22);
			this.customNameToolStripMenuItem.Text = "Custom Name";
			this.customNameToolStripMenuItem.Click += new System.EventHandler(this.customNameToolStripMenuItem_Click);
			// 
			// contentPanel
			// 
			this.contentPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.contentPanel.BackColor = System.Drawing.SystemColors.Control;
			this.contentPanel.Location = new System.Drawing.Point(0, 19);
			this.contentPanel.Margin = new System.Windows.Forms.Padding(0);
			this.contentPanel.Name = "contentPanel";
            this.contentPanel.Size = new System.Drawing.Size(513, 388);
			this.contentPanel.TabIndex = 1;
			this.contentPanel.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.BaseNodeGui_MouseDoubleClick);
			this.contentPanel.MouseClick += new System.Windows.Forms.MouseEventHandler(this.BaseNodeGui_MouseClick);
			// 
			// toolStripMenuItem2
			// 
			this.toolStripMenuItem2.Name = "toolStripMenuItem2";
			this.toolStripMenuItem2.Size = new System.Drawing.Size(187, 6);
			// 
            // AdvancedSettingsToolStripMenuItem
            // 
            this.AdvancedSettingsToolStripMenuItem.Name = "AdvancedSettingsToolStripMenuItem";
            this.AdvancedSettingsToolStripMenuItem.Size = new System.Drawing.Size(190, 22);
            this.AdvancedSettingsToolStripMenuItem.Text = "Advanced Settings ...";
            this.AdvancedSettingsToolStripMenuItem.Click += new System.EventHandler(this.AdvancedSettingsToolStripMenuItem_Click);
			// 
			// BaseNodeGui
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.Controls.Add(this.contentPanel);
			this.Controls.Add(this.titleLabel);
			this.DoubleBuffered = true;
			this.ForeColor = System.Drawing.SystemColors.ControlText;
			this.Name = "BaseNodeGui";
            this.Size = new System.Drawing.Size(513, 425);
			this.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.BaseNodeGui_MouseDoubleClick);
			this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.BaseNodeGui_MouseClick);
			this.contextMenuStrip1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
