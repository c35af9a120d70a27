using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using NationalInstruments.UI;
using ZenbeLor.Mobius.Logic;

namespace ZenbeLor.Tests.Mobius
{
	/// <summary>Shared steps of the display and main-window tests: a fresh folder, a replayed workflow, private members.</summary>
	public static class DisplayAids
	{
		public static string NewDir()
		{
			string dir = Path.Combine( Path.GetTempPath(), "disp_" + Guid.NewGuid().ToString( "N" ) );
			Directory.CreateDirectory( dir );
			return dir;
		}

		/// <summary>Channel c of trace t at sample i: a flat line at c*0.01 mV with a -2 mV spike every 100 ms (10 kHz).</summary>
		public static double Spiky( int t, int c, int i )
		{
			int k = i % 1000;
			return ( k >= 500 && k < 505 ) ? -2.0 : c * 0.01;
		}

		/// <summary>A chain keys[0] (replay_data) -> keys[1] -> ..., replaying Spiky data to its end.</summary>
		public static void Replay( params string[] keys )
		{
			int[] producers = new int[keys.Length];
			for ( int i = 0; i < keys.Length; i++ )
				producers[i] = i - 1;
			Replay( keys, producers );
		}

		public static void Replay( string[] keys, int[] producers, params int[] links )
		{
			Replay( keys, producers, null, links );
		}

		/// <summary>
		/// Builds keys (key 0 is replay_data) joined to producers, plus links: further (receiver, producer)
		/// pairs, as the editor joins a second producer. Replays one trace of 2 blocks of Spiky data; when
		/// replay pauses at its end, runs whilePaused, then presses Stop.
		/// </summary>
		public static void Replay( string[] keys, int[] producers, Action whilePaused, params int[] links )
		{
			string path = RawDataFiles.Write( Path.Combine( NewDir(), "t.modat" ), 1, 2, 5000, 10000, Spiky );
			ProgramHarness.Build( keys, producers );
			ProgramHarness.OnUi( delegate
			{
				for ( int i = 0; i < links.Length; i += 2 )
				{
					int receiver = links[i];
					ProgramHarness.Logic.ConnectNodeAtIndexToExistingProducer( ref receiver, links[i + 1] );
				}
				RawDataFiles.Open( 0, path );
			} );
			PlayToEnd( whilePaused );
		}

		static void PlayToEnd( Action whilePaused )
		{
			ManualResetEvent paused = new ManualResetEvent( false );
			EventHandler onPaused = delegate { paused.Set(); };
			ProgramHarness.Logic.NodeLogicPaused += onPaused;
			try
			{
				ProgramHarness.Click( "toolStrip1_MouseEnter" );	// the pointer reaches the toolbar: screens learn the shown tab
				ProgramHarness.Click( "runToolStripMenuItem_Click" );
				for ( int i = 0; i < 300 && !paused.WaitOne( 100 ); i++ )
					ProgramHarness.DismissDialogs();
			}
			finally
			{
				ProgramHarness.Logic.NodeLogicPaused -= onPaused;
			}
			if ( whilePaused != null )
				whilePaused();
			ProgramHarness.RunUntilStopped( "stopToolStripMenuItem_Click", 30 );
		}

		/// <summary>
		/// Runs action on the UI thread as OnUi does, but hands each modal box it opens to user (on the UI
		/// thread), who fills it in and closes it (DialogResult) as a person would; a box user leaves open is
		/// closed with its accept button, or OK. System dialogs: Owner(box) is the ColorDialog, FolderBrowserDialog...
		/// </summary>
		public static void Answer( MethodInvoker action, Action<Form> user )
		{
			Exception error = null;
			IAsyncResult done = ProgramHarness.Window.BeginInvoke( (MethodInvoker)delegate
			{
				try { action(); }
				catch ( Exception ex ) { error = ex; }
			} );
			List<Form> seen = new List<Form>();
			while ( !done.AsyncWaitHandle.WaitOne( 100 ) )
				foreach ( Form f in new ArrayList( Application.OpenForms ) )
					if ( f.Modal && f.IsHandleCreated && !seen.Contains( f ) )
					{
						Form box = f;
						seen.Add( box );
						box.BeginInvoke( (MethodInvoker)delegate
						{
							user( box );
							if ( box.DialogResult == DialogResult.None && box.AcceptButton != null )
								box.AcceptButton.PerformClick();
							if ( box.DialogResult == DialogResult.None )
								box.DialogResult = DialogResult.OK;
						} );
					}
			if ( error != null )
				throw new TargetInvocationException( error );
		}

		public static void Answer( string handler, Action<Form> user )
		{
			Answer( delegate { Call( ProgramHarness.Window, handler, null, EventArgs.Empty ); }, user );
		}

		/// <summary>The ColorDialog, FolderBrowserDialog... that a system dialog box belongs to.</summary>
		public static object Owner( Form box )
		{
			return Get( box, "owner" );
		}

		/// <summary>Waits until the engine reaches state, answering boxes meanwhile.</summary>
		public static void WaitFor( MainLogic.ExecutionState state )
		{
			for ( int i = 0; ProgramHarness.Logic.CurrentExecutionState != state; i++ )
			{
				if ( i > 300 )
					throw new TimeoutException( "the engine did not reach " + state );
				Thread.Sleep( 50 );
				ProgramHarness.DismissDialogs();
			}
		}

		/// <summary>Saves the workflow through Workflow > Save into a fresh file, closes it and opens it again.</summary>
		public static void Reload()
		{
			string path = Path.Combine( NewDir(), "w.moflo" );
			ProgramHarness.OnUi( delegate { Set( ProgramHarness.Window, "currentProtocolFilename", path ); } );
			ProgramHarness.Click( "saveToolStripMenuItem_Click" );
			ProgramHarness.OnUi( delegate
			{
				ProgramHarness.Window.closeToolStripMenuItem_Click( null, EventArgs.Empty );
				Call( ProgramHarness.Window, "OpenProtocolFile", path );
			} );
		}

		public static void Set( object o, string name, object value )
		{
			o.GetType().GetField( name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic ).SetValue( o, value );
		}

		/// <summary>A member of node i's settings.</summary>
		public static object Setting( int node, string name )
		{
			return Get( Get( ProgramHarness.Node( node ), "settings" ), name );
		}

		public static object Get( object o, string name )
		{
			for ( Type t = o.GetType(); t != null; t = t.BaseType )
			{
				FieldInfo f = t.GetField( name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic );
				if ( f != null )
					return f.GetValue( o );
				PropertyInfo p = t.GetProperty( name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic );
				if ( p != null )
					return p.GetValue( o, null );
			}
			throw new MissingMemberException( o.GetType().Name, name );
		}

		public static object Call( object o, string name, params object[] args )
		{
			Type t = o.GetType();
			while ( t.GetMethod( name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly ) == null )
				t = t.BaseType;
			return t.GetMethod( name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly ).Invoke( o, args );
		}

		/// <summary>The screen of node i.</summary>
		public static object Gui( int node )
		{
			return ProgramHarness.Node( node ).NodeUiInterface;
		}

		public static ScatterPlot Plot( int node, string graph, int plot )
		{
			return ( (NationalInstruments.UI.WindowsForms.ScatterGraph)Get( Gui( node ), graph ) ).Plots[plot];
		}
	}
}
