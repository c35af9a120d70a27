/*
 * Drives the program's workflow editor and its tab-name, settings, clone and activation dialogs by
 * reaching private fields and click handlers through reflection. AppUi.Dialog starts a handler on
 * the main window's thread without waiting for it. It then finds the dialog that handler opens
 * among the open forms, fills it and presses OK on the dialog's own thread, and waits for the
 * handler to return. EditorTests builds workflows through the editor, and Shape turns the
 * resulting protocol into one string, so each expected workflow is checked with a single
 * comparison. All tests share the one program window held by ProgramHarness.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NUnit.Framework;
using ZenbeLor.Mobius.Application;
using ZenbeLor.Mobius.Logic;
using ZenbeLor.Mobius.Logic.Tools;

namespace ZenbeLor.Tests.Mobius
{
	/// <summary>Reaches the program's private controls and handlers as a user's clicks do.</summary>
	public static class AppUi
	{
		/// <summary>
		/// Instance members of either visibility, so private controls and handlers of a form can be
		/// found; static members are not searched.
		/// </summary>
		const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		/// <summary>
		/// Reads a named instance field of owner's runtime type; a wrong name makes GetField return
		/// null so the GetValue call throws, and a wrong T fails the cast.
		/// </summary>
		public static T Field<T>( object owner, string name )
		{
			return (T)owner.GetType().GetField( name, All ).GetValue( owner );
		}

		/// <summary>
		/// Calls the named handler as an event would, with a null sender and EventArgs.Empty, on
		/// the calling thread; an exception inside it reaches the caller wrapped by reflection in a
		/// TargetInvocationException.
		/// </summary>
		public static void Press( object owner, string handler )
		{
			owner.GetType().GetMethod( handler, All ).Invoke( owner, new object[] { null, EventArgs.Empty } );
		}

		/// <summary>
		/// Clicks a main window handler that opens dialog T, fills the dialog on its own thread as a
		/// user types, and presses its OK button; boxes opened afterwards are answered with OK.
		/// </summary>
		public static void Dialog<T>( string handler, Action<T> fill ) where T : Form
		{
			Exception error = null;
			// BeginInvoke returns at once, so the handler can open its modal dialog on the UI
			// thread while this thread looks for it; an exception is kept in error rather than
			// lost on the UI thread.
			IAsyncResult done = ProgramHarness.Window.BeginInvoke( (MethodInvoker)delegate
			{
				try { Press( ProgramHarness.Window, handler ); }
				catch ( Exception ex ) { error = ex; }
			} );
			T dialog = null;
			// Polls every 100 ms at most 100 times, so the dialog has about ten seconds to appear.
			for ( int i = 0; dialog == null && i < 100; i++ )
			{
				Thread.Sleep( 100 );
				// OpenForms is copied first so the loop can run while the UI thread opens or
				// closes forms; only a visible form with a handle can take the Invoke below.
				foreach ( Form f in new System.Collections.ArrayList( System.Windows.Forms.Application.OpenForms ) )
					if ( f is T && f.Visible && f.IsHandleCreated )
						dialog = (T)f;
			}
			Assert.IsNotNull( dialog, handler + " opened no " + typeof( T ).Name );
			// Filling and pressing OK run on the dialog's thread as a user's typing would; the OK
			// click closes the dialog and lets the handler go on.
			dialog.Invoke( (MethodInvoker)delegate { fill( dialog ); Field<Button>( dialog, "okButton" ).PerformClick(); } );
			// The handler may show message boxes after the dialog closes; they are dismissed every
			// 100 ms until it returns.
			while ( !done.AsyncWaitHandle.WaitOne( 100 ) )
				ProgramHarness.DismissDialogs();
			// Rethrown on the test thread so a failing handler fails the test.
			if ( error != null )
				throw new TargetInvocationException( error );
		}
	}

	[TestFixture]
	public class EditorTests
	{
		/// <summary>
		/// The editor form kept in the main window's private protocolEditorForm field.
		/// </summary>
		static ProtocolEditorMainForm Editor
		{
			get { return AppUi.Field<ProtocolEditorMainForm>( ProgramHarness.Window, "protocolEditorForm" ); }
		}

		/// <summary>Picks the library node in the editor's library list and presses Add.</summary>
		static void Add( string key )
		{
			// The library list shows node names, not keys, so the key is first turned into the
			// name an item must match.
			string name = ProgramHarness.Logic.NodeLibrary.NodeList.GetNodeByKey( key ).Name;
			TreeView library = AppUi.Field<TreeView>( Editor, "libraryTreeView" );
			// Only top-level items are searched, and the first item with the name is taken.
			foreach ( TreeNode item in library.Nodes )
				if ( item.Text == name )
				{
					library.SelectedNode = item;
					AppUi.Press( Editor, "addButton_Click" );
					return;
				}
			// Reached only when no item matches; a test checks this message to show a node is not
			// offered.
			Assert.Fail( "the library list does not offer " + key );
		}

		/// <summary>The workflow as "key/custom name&lt;producer indices;" per node.</summary>
		static string Shape()
		{
			// Node 1 named Trace with producer 0 gives display_single_channel/Trace<0;. A node
			// whose producer list is null or empty gives nothing after the <.
			Protocol p = ProgramHarness.Logic.Protocol;
			string shape = "";
			for ( int i = 0; i < p.Length; i++ )
			{
				int[] producers = p.GetProviderIndicesOfIndex( i );
				shape += p.NodeList.Nodes[i].Key + "/" + p.NodeList.Nodes[i].CustomName + "<"
					+ ( producers == null ? "" : string.Join( ",", Array.ConvertAll( producers, Convert.ToString ) ) ) + ";";
			}
			return shape;
		}

		static string TempFolder()
		{
			// A new GUID in each name gives every call its own empty folder, so files from earlier
			// runs are never read back.
			string dir = Path.Combine( Path.GetTempPath(), "editor_" + Guid.NewGuid().ToString( "N" ) );
			Directory.CreateDirectory( dir );
			return dir;
		}

		[Test]
		public void Editor_BuildsAWorkflowThatSavesAndOpensAgain()
		{
			// Close and New come first so the editor builds on an empty workflow rather than one
			// left by an earlier test.
			ProgramHarness.Click( "closeToolStripMenuItem_Click" );
			ProgramHarness.Click( "newToolStripMenuItem_Click" );
			ProgramHarness.Click( "OpenTheZenbeLorMobiusApplicationEditorToolStripMenuItem_Click" );
			string path = Path.Combine( TempFolder(), "edited.moflo" );
			ProgramHarness.OnUi( delegate
			{
				Add( "replay_data" );
				Add( "filter_raw_data" );
				Add( "display_single_channel" );
				// After three adds index 1 is the raw-data filter; deleting it moves the display
				// to index 1, which is then connected to the replay node and renamed.
				Editor.SelectNode( 1 );
				AppUi.Press( Editor, "deleteButton_Click" );
				Editor.SelectNode( 1 );
				AppUi.Press( Editor, "connectButton_Click" );
				AppUi.Field<TextBox>( Editor, "customNameTextBox" ).Text = "Trace";
				AppUi.Press( Editor, "renameButton_Click" );
				// The shape is checked before and after reopening the saved file, so the file must
				// keep the same nodes, name and link.
				ProgramHarness.Logic.Protocol.SaveToFile( path );
			} );
			Assert.AreEqual( "replay_data/<;display_single_channel/Trace<0;", Shape() );
			AppStartTests.OpenAsMainDoes( path );
			Assert.AreEqual( "replay_data/<;display_single_channel/Trace<0;", Shape() );
		}

		[Test]
		public void Editor_RefusesAConnectionTheDatatypesDoNotAllow()
		{
			// The harness links the spike filter to the replay node as the editor would.
			ProgramHarness.Build( new string[] { "replay_data", "filter_spike_data" }, new int[] { -1, 0 } );
			// With the spike filter selected, Connect offers no producer, and the shape below
			// shows the harness left the filter unlinked.
			ProgramHarness.OnUi( delegate
			{
				Editor.SelectNode( 1 );
				AppUi.Press( Editor, "connectButton_Click" );
				Assert.AreEqual( 0, AppUi.Field<ComboBox>( Editor, "producerComboBox" ).Items.Count );
				// Node 0 is selected again before Add reads the library list below.
				Editor.SelectNode( 0 );
			} );
			Assert.AreEqual( "replay_data/<;filter_spike_data/<;", Shape() );
			// With the replay node selected, the library list must not offer the spike filter. The
			// Assert.Fail inside Add arrives as the inner exception of a
			// TargetInvocationException, while Assert.Fail("offered") is not caught and fails the
			// test.
			try { ProgramHarness.OnUi( delegate { Add( "filter_spike_data" ); } ); Assert.Fail( "offered" ); }
			catch ( TargetInvocationException ex ) { StringAssert.Contains( "does not offer", ex.InnerException.Message ); }
		}

		[Test]
		public void TabNameDialog_NamesAndRenamesTheLayoutTab()
		{
			ProgramHarness.Chain( "replay_data" );
			TabControl tabs = AppUi.Field<TabControl>( ProgramHarness.Window, "tabControl1" );
			// The new tab becomes the second page; the first page, Main, is already there.
			AppUi.Dialog<TabNameDialog>( "addTabToolStripMenuItem_Click", delegate( TabNameDialog d ) { d.TabName = "Spikes"; } );
			Assert.AreEqual( "Spikes", tabs.TabPages[1].Text );
			string shown = null;
			// The rename dialog must open showing the first tab's current name, which is read into
			// shown before being replaced.
			AppUi.Dialog<TabNameDialog>( "renameTabToolStripMenuItem_Click", delegate( TabNameDialog d ) { shown = d.TabName; d.TabName = "Overview"; } );
			Assert.AreEqual( "Main", shown );
			Assert.AreEqual( "Overview", tabs.TabPages[0].Text );
		}

		[Test]
		public void SettingsDialog_ReturnsTheHashFlags()
		{
			ProgramHarness.Chain( "replay_data" );
			Protocol p = ProgramHarness.Logic.Protocol;
			string shown = null;
			// OK copies the dialog's two flags into the protocol.
			AppUi.Dialog<ZenbeLor.Mobius.Application.SettingsDialog.SettingsDialog>( "settingsToolStripMenuItem_Click", delegate( ZenbeLor.Mobius.Application.SettingsDialog.SettingsDialog d ) { d.DoNotSaveHash = true; d.DoNotVerifyHash = false; } );
			Assert.IsTrue( p.DoNotSaveHash && !p.DoNotVerifyHash );
			// The second opening must show the stored flags, True and False, and only
			// DoNotSaveHash is changed.
			AppUi.Dialog<ZenbeLor.Mobius.Application.SettingsDialog.SettingsDialog>( "settingsToolStripMenuItem_Click", delegate( ZenbeLor.Mobius.Application.SettingsDialog.SettingsDialog d ) { shown = d.DoNotSaveHash + "," + d.DoNotVerifyHash; d.DoNotSaveHash = false; } );
			Assert.AreEqual( "True,False", shown );
			Assert.IsFalse( p.DoNotSaveHash );
		}

		[Test]
		public void CloneDialog_CopiesTheWorkflowsToTheDestinationAndOpensTheCopy()
		{
			// destination is a folder not yet made inside a fresh one, so the clone must create
			// it.
			string source = TempFolder(), destination = Path.Combine( TempFolder(), "clone" );
			ProgramHarness.Chain( "replay_data" );
			ProgramHarness.OnUi( delegate { ProgramHarness.Logic.Protocol.SaveToFile( Path.Combine( source, "w.moflo" ) ); } );
			// The saved file is opened as the workflow to be cloned.
			AppStartTests.OpenAsMainDoes( Path.Combine( source, "w.moflo" ) );
			AppUi.Dialog<CloneExperimentDialog>( "cloneAllWorkflowsToolStripMenuItem_Click", delegate( CloneExperimentDialog d ) { d.DestinationPath = destination; } );
			Assert.IsTrue( File.Exists( Path.Combine( destination, "w.moflo" ) ) );
			// The program then works on the copy: its base directory is the destination and the
			// one-node workflow is loaded.
			Assert.AreEqual( destination, ProgramHarness.Logic.Protocol.settings.BaseDirectory );
			Assert.AreEqual( 1, ProgramHarness.Logic.Protocol.Length );
		}

		[Test]
		public void ActivationDialog_StoresTheTypedKeysButAWrongKeyGrantsNothing()
		{
			string keysFile = Path.Combine( System.Windows.Forms.Application.StartupPath, "keys.txt" );
			CopyProtection running = ProgramHarness.Logic.CopyProtection;
			// The keys file beside the program is shared, so its old text is kept for the finally
			// block to restore.
			string before = File.Exists( keysFile ) ? File.ReadAllText( keysFile ) : null;
			try
			{
				AppUi.Dialog<ActivationDialog>( "activationToolStripMenuItem_Click", delegate( ActivationDialog d ) { AppUi.Field<TextBox>( d, "keysTextBox" ).Text = "module,13,0123 4567 89AB CDEF"; } );
				StringAssert.StartsWith( "module,13,0123 4567 89AB CDEF", File.ReadAllText( keysFile ) );
				Assert.IsTrue( running.KeysFilePresent );
				// Storing typed keys leaves the running demo licence in force.
				Assert.IsTrue( running.WithinDemoTime && running.HasValidKey( "replay_data" ), "the demo licence stays" );
				// A fresh CopyProtection built from SvnInfo.DateAndTime reads the new file and
				// must find no valid key for replay_data.
				Assert.IsFalse( new CopyProtection( DateTime.Parse( SvnInfo.DateAndTime ) ).HasValidKey( "replay_data" ) );
			}
			finally
			{
				// The file is deleted if none existed before, else the old text is put back, and
				// the running instance rereads it so later tests see the old keys.
				if ( before == null ) File.Delete( keysFile ); else File.WriteAllText( keysFile, before );
				running.ReadKeysFile();
			}
		}
	}
}
