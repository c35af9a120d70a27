/*
 * Checks main-window features of the running program through its own private handlers and fields:
 * layout tabs, chart colour, phase annotations, the working folder, the user guide, close and exit
 * with unsaved changes, and each node screen's title-bar menu. DisplayAids reaches the private
 * members and answers the boxes a handler opens, while ProgramHarness builds workflows and runs
 * code on the UI thread. Many tests make a change, then Reload and read it back, so the change
 * must survive in the saved workflow. Dirty reads the window's unsaved-changes flag, and SetFile
 * gives the window a file name so Save needs no file box.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using NUnit.Framework;
using ZenbeLor.Mobius.Application;
using ZenbeLor.Mobius.Logic;
using ZenbeLor.Mobius.Logic.Nodes.GridDisplay;
using ZenbeLor.Mobius.Nodes.Gui;

namespace ZenbeLor.Tests.Mobius
{
	/// <summary>The main window's layout, annotation, working-folder, help, close/exit and node-screen jobs, through its own handlers.</summary>
	[TestFixture]
	public class MainWindowTests
	{
		static TabControl Tabs { get { return (TabControl)DisplayAids.Get( ProgramHarness.Window, "tabControl1" ); } }
		static BaseNodeGui Screen( int node ) { return (BaseNodeGui)DisplayAids.Gui( node ); }
		/// <summary>Where node i's screen stands in the workflow (its layout info).</summary>
		static Rectangle Layout( int node )
		{
			// Reads the position and size stored for the node in the protocol rather than the
			// screen's current bounds, so a test sees what will be saved.
			NodeLayoutInfo l = ProgramHarness.Logic.Protocol.NodeList.Nodes[node].LayoutInfo;
			return new Rectangle( l.X, l.Y, l.Width, l.Height );
		}

		/// <summary>
		/// True after a change the window has not yet saved.
		/// </summary>
		static bool Dirty { get { return (bool)DisplayAids.Get( ProgramHarness.Window, "protocolIsDirty" ); } }

		/// <summary>
		/// Sets the private file name on the UI thread, so Save writes to that path instead of
		/// going to Save As.
		/// </summary>
		static void SetFile( string path ) { ProgramHarness.OnUi( delegate { DisplayAids.Set( ProgramHarness.Window, "currentProtocolFilename", path ); } ); }

		/// <summary>(Naming and renaming through the tab dialog: EditorTests.)</summary>
		[Test]
		public void Layout_TabsAreSavedAndDeleted()
		{
			ProgramHarness.Chain( "display_remaining_time" );
			// The lambda gives the tab dialog the name Drugs.
			DisplayAids.Answer( "addTabToolStripMenuItem_Click", box => ( (TabNameDialog)box ).TabName = "Drugs" );
			DisplayAids.Reload();
			// After reloading, both tabs come back in order.
			Assert.AreEqual( new[] { "Main", "Drugs" }, new[] { Tabs.TabPages[0].Text, Tabs.TabPages[1].Text } );
			ProgramHarness.OnUi( delegate { Tabs.SelectedIndex = 1; } );
			// Deletes the selected second tab, leaving one and marking the workflow unsaved.
			ProgramHarness.Click( "deleteTabToolStripMenuItem_Click" );
			Assert.AreEqual( 1, Tabs.TabCount );
			Assert.IsTrue( Dirty );
		}

		[Test]
		public void Layout_ChartsBackgroundColourReachesEveryChart()
		{
			ProgramHarness.Chain( "display_single_channel", "display_all_channels" );
			NationalInstruments.UI.WindowsForms.ScatterGraph graph = (NationalInstruments.UI.WindowsForms.ScatterGraph)DisplayAids.Get( Screen( 0 ), "Plot1ScatterGraph" );
			bool repainted = false;
			// Runs on each invalidation and keeps only the latest result, so a repaint asked for
			// before the colour changed cannot by itself pass the check.
			graph.Invalidated += delegate { repainted = graph.PlotAreaColor.ToArgb() == Color.Navy.ToArgb(); };	// the last repaint asked for shows the new colour
			// The colour box is reached through DisplayAids.Owner and answered with Navy.
			DisplayAids.Answer( "chartColorToolStripMenuItem_Click", box => ( (ColorDialog)DisplayAids.Owner( box ) ).Color = Color.Navy );
			Assert.AreEqual( Color.Navy.ToArgb(), graph.PlotAreaColor.ToArgb() );
			Assert.IsTrue( repainted );
			// The grid of the all-channels screen must take the colour as well as the graph of the
			// single-channel screen.
			Assert.AreEqual( Color.Navy.ToArgb(), ( (GridControl)DisplayAids.Get( Screen( 1 ), "GridControl1" ) ).BackgroundColor.ToArgb() );
			DisplayAids.Reload();
			// The colour is stored in the protocol settings and applied again to the grid when the
			// workflow is reloaded.
			Assert.AreEqual( Color.Navy.ToArgb(), ProgramHarness.Logic.Protocol.settings.ChartBackColor.ToArgb() );
			Assert.AreEqual( Color.Navy.ToArgb(), ( (GridControl)DisplayAids.Get( Screen( 1 ), "GridControl1" ) ).BackgroundColor.ToArgb() );
		}

		[Test]
		public void Annotations_WhilePausedPhasesReachNodesAndScreens()
		{
			// Runs the four-node spike chain on replayed data, each node fed by the one before,
			// with the checks done in the callback.
			DisplayAids.Replay( new[] { "replay_data", "extract_spikes", "compute_spike_freqs", "display_spike_frequencies" }, new[] { -1, 0, 1, 2 }, delegate
			{
				NationalInstruments.UI.WindowsForms.ScatterGraph plot = (NationalInstruments.UI.WindowsForms.ScatterGraph)DisplayAids.Get( Screen( 3 ), "Plot3ScatterGraph" );
				PhaseMarkers marks = ProgramHarness.Logic.Protocol.PhaseMarkersList;
				int before = marks.List.Count;
				DisplayAids.Answer( "AnnotateStripButton_Click", box => ( (ZenbeLor.Mobius.AnnotateDialog)box ).PhaseName = "Drug" );
				Assert.AreEqual( before + 1, marks.List.Count );
				Assert.AreEqual( "Drug", marks.List[before].PhaseName );
				// Node 3's setting must be the very list the protocol holds, not a copy.
				Assert.AreSame( marks, DisplayAids.Setting( 3, "PhaseMarkersList" ) );
				Assert.AreEqual( before + 1, plot.Cursors.Count );	// a phase cursor and its caption on the screen
				// The caption is the phase name with two leading spaces.
				Assert.AreEqual( "  Drug", plot.Annotations[before].Caption );
				// The x axis is in seconds or minutes; in minutes 3 / 60 = 0.05 puts the cursor at
				// 3 s, so either way the marker must read 3.0 seconds.
				double perUnit = (string)DisplayAids.Get( Screen( 3 ), "xunits" ) == "seconds" ? 1 : 60;
				ProgramHarness.OnUi( delegate	// the user drags the phase cursor
				{
					plot.Cursors[before].XPosition = 3 / perUnit;
					// Setting XPosition from code raises no change by itself here, so the screen's
					// CursorChanged handler is called as a drag would, moving the marker's time
					// stamp.
					DisplayAids.Call( Screen( 3 ), "Plot3ScatterGraph_CursorChanged", plot, EventArgs.Empty );
				} );
				Assert.AreEqual( 3.0, marks.List[before].TimeStamp_secs, 1e-9 );
				// Removes only the newest marker.
				ProgramHarness.Click( "deleteLastTerminatorToolStripMenuItem_Click" );
				Assert.AreEqual( before, marks.List.Count );
				DisplayAids.Answer( "AnnotateStripButton_Click", box => ( (ZenbeLor.Mobius.AnnotateDialog)box ).PhaseName = "Washout" );
				// After Washout is added, deleting all must remove every marker and cursor,
				// earlier ones too.
				ProgramHarness.Click( "deleteAllTerminatorsToolStripMenuItem_Click" );
				Assert.AreEqual( 0, marks.List.Count );
				Assert.AreEqual( 0, plot.Cursors.Count );
			} );
		}

		/// <summary>Two phases marked while paused at one place are both kept, in the order marked, and come back with the saved workflow.</summary>
		[Test]
		public void Annotations_TwoPhasesMarkedAtOnePlaceAreBothKept()
		{
			// The names hold <, >, & and spaces and must come back unchanged after reloading.
			string[] names = { "Drug <1 mM>", "Wash & rest" };
			int before = 0;
			DisplayAids.Replay( new[] { "replay_data", "display_remaining_time" }, new[] { -1, 0 }, delegate
			{
				PhaseMarkers marks = ProgramHarness.Logic.Protocol.PhaseMarkersList;
				// before is kept outside the callback so the new markers can be found after the
				// reload.
				before = marks.List.Count;
				foreach ( string name in names )
					DisplayAids.Answer( "AnnotateStripButton_Click", box => ( (ZenbeLor.Mobius.AnnotateDialog)box ).PhaseName = name );
				// The two new markers come last, in the order marked.
				Assert.AreEqual( names, new[] { marks.List[before].PhaseName, marks.List[marks.List.Count - 1].PhaseName } );
				Assert.AreEqual( before + 2, marks.List.Count );
			} );
			DisplayAids.Reload();
			PhaseMarkers opened = ProgramHarness.Logic.Protocol.PhaseMarkersList;
			// After reloading, the markers at the same indices keep both names in order.
			Assert.AreEqual( names, new[] { opened.List[before].PhaseName, opened.List[before + 1].PhaseName } );
		}

		/// <summary>(Clone workflows: EditorTests.CloneDialog_...)</summary>
		[Test]
		public void WorkingDirectory_ChangeAndShow()
		{
			string dir = DisplayAids.NewDir();
			ProgramHarness.Chain( "display_remaining_time" );
			// The folder box picks dir; the protocol's base directory and the working-folder
			// button's tooltip must then show it.
			DisplayAids.Answer( "changeToolStripMenuItem_Click", box => ( (FolderBrowserDialog)DisplayAids.Owner( box ) ).SelectedPath = dir );
			Assert.AreEqual( dir, ProgramHarness.Logic.Protocol.settings.BaseDirectory );
			Assert.AreEqual( dir, ( (ToolStripDropDownButton)DisplayAids.Get( ProgramHarness.Window, "WorkingDirectoryToolStripDropDownButton" ) ).ToolTipText );
			ProgramHarness.Click( "BaseDirToolStripButton_Click" );	// a file browser shows it where the system has one
		}

		[Test]
		public void Help_UserGuideOpensWhereTheFileExists()
		{
			// The path the browser must be handed, under the program's folder.
			string guide = Path.Combine( Application.StartupPath, "mobius_files/libraries/electrophysiology/user_guide/user_guide/user_guide.html" );
			string dir = DisplayAids.NewDir(), got = Path.Combine( dir, "got" ), path = Environment.GetEnvironmentVariable( "PATH" );
			File.WriteAllText( Path.Combine( dir, "xdg-open" ), "#!/bin/sh\necho \"$1\" > " + got + "\n" );	// a browser that notes what it was handed
			// The script must be executable to be found and run through PATH.
			System.Diagnostics.Process.Start( "chmod", "+x " + Path.Combine( dir, "xdg-open" ) ).WaitForExit();
			// Putting the folder first on PATH, with the Unix separator, makes this script the
			// xdg-open that is found.
			Environment.SetEnvironmentVariable( "PATH", dir + ":" + path );
			try
			{
				bool failed = false;
				DisplayAids.Answer( "userGuideToolStripMenuItem_Click", box => failed = true );	// a box tells of a failure
				// The script runs outside the program, so its output is awaited for up to five
				// seconds, 50 × 100 ms.
				for ( int i = 0; i < 50 && !File.Exists( got ); i++ )
					System.Threading.Thread.Sleep( 100 );
				Assert.IsFalse( failed );
				// echo adds a newline after the path it writes.
				Assert.AreEqual( guide + "\n", File.ReadAllText( got ) );
			}
			finally
			{
				// PATH is restored even on failure because the process shares it with later tests.
				Environment.SetEnvironmentVariable( "PATH", path );
			}
		}

		[Test]
		public void Close_AsksBeforeDroppingUnsavedChanges()
		{
			string path = Path.Combine( DisplayAids.NewDir(), "w.moflo" );
			ProgramHarness.Chain( "display_remaining_time" );
			SetFile( path );
			ProgramHarness.Click( "saveToolStripMenuItem_Click" );
			ProgramHarness.Click( "closeToolStripMenuItem_Click" );	// saved: closes without asking
			Assert.AreEqual( 0, ProgramHarness.Logic.Protocol.Length );
			// Reopens the saved file through the window's private OpenProtocolFile; moving the
			// screen afterwards marks the workflow unsaved.
			ProgramHarness.OnUi( delegate { DisplayAids.Call( ProgramHarness.Window, "OpenProtocolFile", path ); } );
			ProgramHarness.OnUi( delegate { Screen( 0 ).Location = new Point( 40, 50 ); } );
			Assert.IsTrue( Dirty );
			// Cancel in the box keeps the workflow open with its one node.
			DisplayAids.Answer( "closeToolStripMenuItem_Click", box => box.DialogResult = DialogResult.Cancel );
			Assert.AreEqual( 1, ProgramHarness.Logic.Protocol.Length );
			// Yes saves and then closes, so reopening must find the screen where it was moved.
			DisplayAids.Answer( "closeToolStripMenuItem_Click", box => box.DialogResult = DialogResult.Yes );
			Assert.AreEqual( 0, ProgramHarness.Logic.Protocol.Length );
			ProgramHarness.OnUi( delegate { DisplayAids.Call( ProgramHarness.Window, "OpenProtocolFile", path ); } );
			Assert.AreEqual( new Point( 40, 50 ), Layout( 0 ).Location );	// Yes saved before closing
		}

		[Test]
		public void Exit_AsksBeforeDroppingUnsavedChangesAndEndsWhenSaved()
		{
			ProgramHarness.Chain( "display_remaining_time" );
			ProgramHarness.OnUi( delegate { Screen( 0 ).Location = new Point( 40, 50 ); } );
			bool closing = false;
			FormClosingEventHandler last = delegate( object s, FormClosingEventArgs e ) { closing = !e.Cancel; e.Cancel = true; };	// keeps the shared program open
			// Subscribed after the window's existing handlers, so it runs after them and records
			// whether the close was still going ahead before cancelling it.
			ProgramHarness.Window.FormClosing += last;
			try
			{
				// Cancel in the unsaved-changes box must leave closing false.
				DisplayAids.Answer( "exitToolStripMenuItem_Click", box => box.DialogResult = DialogResult.Cancel );
				Assert.IsFalse( closing );
				SetFile( Path.Combine( DisplayAids.NewDir(), "w.moflo" ) );
				ProgramHarness.Click( "saveToolStripMenuItem_Click" );
				// Once saved, Exit asks nothing and the close goes ahead, which the last handler
				// records and then cancels.
				ProgramHarness.Click( "exitToolStripMenuItem_Click" );
				Assert.IsTrue( closing );
			}
			finally
			{
				// The handler is removed so it stays out of later tests.
				ProgramHarness.Window.FormClosing -= last;
				ProgramHarness.OnUi( delegate { DisplayAids.Call( ProgramHarness.Window, "OpenHost", 8000, 0 ); } );	// the service the closing window closed
			}
		}

		[Test]
		public void NodeTitleBarMenu_MaximizeMinimizeCustomNameAdvancedAndDelete()
		{
			ProgramHarness.Chain( "replay_data", "display_single_channel" );
			BaseNodeGui screen = Screen( 1 );
			// Sizes are read at once: Mono's X11 backend may later replay an older size of the window.
			Rectangle page = Rectangle.Empty, maximized = Rectangle.Empty;
			Size minimized = Size.Empty;
			ProgramHarness.OnUi( delegate
			{
				// The title-bar handlers are called directly on the UI thread: the first must make
				// the screen fill its parent, the second shrink it to its minimum size.
				DisplayAids.Call( screen, "supToolStripMenuItem_Click", null, EventArgs.Empty );
				page = new Rectangle( Point.Empty, screen.Parent.Size );
				maximized = screen.Bounds;
				DisplayAids.Call( screen, "thereToolStripMenuItem_Click", null, EventArgs.Empty );
				minimized = screen.Size;
			} );
			Assert.AreEqual( page, maximized );
			Assert.AreEqual( screen.MinimumSize, minimized );
			ProgramHarness.OnUi( delegate
			{
				// Custom name brings up the editor form, whose text box and Rename button are then
				// used as a user would; the screen's title must then show the name.
				DisplayAids.Call( screen, "customNameToolStripMenuItem_Click", null, EventArgs.Empty );
				object editor = DisplayAids.Get( ProgramHarness.Window, "protocolEditorForm" );
				( (TextBox)DisplayAids.Get( editor, "customNameTextBox" ) ).Text = "Raw view";
				( (Button)DisplayAids.Get( editor, "renameButton" ) ).PerformClick();
			} );
			StringAssert.Contains( "Raw view", screen.Title );
			// Boxes answered so far are counted so the next answered box can be read by index.
			int boxes = ProgramHarness.AnsweredBoxes.Count;
			ProgramHarness.OnUi( delegate { DisplayAids.Call( screen, "AdvancedSettingsToolStripMenuItem_Click", null, EventArgs.Empty ); } );
			StringAssert.StartsWith( "Please Note", ProgramHarness.AnsweredBoxes[boxes] );	// "No advanced settings available for this module."
			// Deleting the screen removes node 1 from the protocol, and the screen must be
			// disposed or detached.
			ProgramHarness.OnUi( delegate { DisplayAids.Call( screen, "deleteToolStripMenuItem_Click", null, EventArgs.Empty ); } );
			Assert.AreEqual( 1, ProgramHarness.Logic.Protocol.Length );
			Assert.IsTrue( screen.IsDisposed || screen.Parent == null );
		}

		[Test]
		public void NodeScreen_MoveAndResizeAreSavedInTheWorkflow()
		{
			ProgramHarness.Chain( "display_remaining_time" );
			// Setting the bounds as a drag would must mark the workflow unsaved, and a reload must
			// keep both position and size.
			ProgramHarness.OnUi( delegate { Screen( 0 ).Bounds = new Rectangle( 70, 80, 300, 200 ); } );
			Assert.IsTrue( Dirty );
			DisplayAids.Reload();
			Assert.AreEqual( new Rectangle( 70, 80, 300, 200 ), Layout( 0 ) );
		}

		[Test]
		public void Close_YesThenCancelledSaveAsKeepsTheWorkflow()
		{
			ProgramHarness.Chain( "display_remaining_time" );	// no file yet: Save goes to Save As
			Assert.IsTrue( Dirty );
			int boxes = 0;
			// The first box is answered Yes and any later one Cancel; exactly two must appear, and
			// the cancelled save leaves the one-node workflow open.
			DisplayAids.Answer( "closeToolStripMenuItem_Click", box => box.DialogResult = boxes++ == 0 ? DialogResult.Yes : DialogResult.Cancel );
			Assert.AreEqual( 2, boxes );
			Assert.AreEqual( 1, ProgramHarness.Logic.Protocol.Length );
		}
	}
}
