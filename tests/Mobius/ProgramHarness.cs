using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ZenbeLor.Mobius.Application;
using ZenbeLor.Mobius.Logic;

namespace ZenbeLor.Tests.Mobius
{
	/// <summary>
	/// Starts the program once per test run as the README's start command does: its Main on an STA
	/// thread, through the licence and demo checks, answering the demo-period message box as a user
	/// would. Tests then reach the running program's main window and MainLogic, on its UI thread.
	/// </summary>
	public static class ProgramHarness
	{
		static MainWindow mainWindow;

		/// <summary>The text of every box the harness answered, oldest first.</summary>
		public static readonly List<string> AnsweredBoxes = new List<string>();

		public static MainWindow Window { get { Start(); return mainWindow; } }

		public static MainLogic Logic
		{
			get
			{
				Start();
				return (MainLogic)typeof( MainWindow ).GetField( "mainLogic", BindingFlags.NonPublic | BindingFlags.Static ).GetValue( null );
			}
		}

		/// <summary>Starts the program, again if a test closed its main window.</summary>
		static void Start()
		{
			if ( mainWindow != null && !mainWindow.IsDisposed && mainWindow.IsHandleCreated )
				return;
			mainWindow = null;
			Thread ui = new Thread( delegate() { typeof( MainWindow ).Assembly.EntryPoint.Invoke( null, new object[] { new string[0] } ); } );
			ui.SetApartmentState( ApartmentState.STA );
			ui.IsBackground = true;
			ui.Start();
			DateTime deadline = DateTime.Now.AddSeconds( 60 );
			while ( mainWindow == null && DateTime.Now < deadline )
			{
				Thread.Sleep( 200 );
				mainWindow = DismissDialogs();
			}
			if ( mainWindow == null )
				throw new TimeoutException( "the main window did not open" );
		}

		/// <summary>
		/// Answers every open modal box with OK, as a user would, and returns the main window once
		/// it shows.
		/// </summary>
		public static MainWindow DismissDialogs()
		{
			MainWindow found = null;
			foreach ( Form f in new System.Collections.ArrayList( Application.OpenForms ) )
			{
				if ( f is MainWindow )
				{
					if ( f.Visible && f.IsHandleCreated )
						found = (MainWindow)f;
				}
				else if ( f.Modal && f.IsHandleCreated )
				{
					Form box = f;
					box.BeginInvoke( (MethodInvoker)delegate
					{
						if ( box.DialogResult != DialogResult.None )
							return;
						string text = box.Text;
						foreach ( Control c in box.Controls )
							text += "\n" + c.Text;
						lock ( AnsweredBoxes )
							AnsweredBoxes.Add( text );
						box.DialogResult = DialogResult.OK;
					} );
				}
			}
			return found;
		}

		/// <summary>
		/// Runs action on the program's UI thread and waits for it, answering the boxes it opens.
		/// </summary>
		public static void OnUi( MethodInvoker action )
		{
			Exception error = null;
			IAsyncResult done = Window.BeginInvoke( (MethodInvoker)delegate
			{
				try { action(); }
				catch ( Exception ex ) { error = ex; }
			} );
			while ( !done.AsyncWaitHandle.WaitOne( 100 ) )
				DismissDialogs();
			if ( error != null )
				throw new TargetInvocationException( error );
		}

		/// <summary>Calls one of the main window's menu or toolbar handlers as a click would.</summary>
		public static void Click( string handlerName )
		{
			MethodInfo handler = typeof( MainWindow ).GetMethod( handlerName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic );
			OnUi( delegate { handler.Invoke( Window, new object[] { null, EventArgs.Empty } ); } );
		}

		/// <summary>
		/// Closes the current workflow and builds a new one as the editor does after New > Blank:
		/// each key appended from the node library to the first tab, and node i joined to the
		/// producer at producers[i] (-1: none).
		/// </summary>
		public static void Build( string[] keys, int[] producers )
		{
			OnUi( delegate
			{
				Window.closeToolStripMenuItem_Click( null, EventArgs.Empty );
				Window.newToolStripMenuItem_Click( null, EventArgs.Empty );
				NodeLibrary library = Logic.NodeLibrary;
				for ( int i = 0; i < keys.Length; i++ )
				{
					uint index = 0;
					while ( library.NodeList.Nodes[index].Key != keys[i] )
						index++;
					Logic.AppendNodeFromLibraryIndex( index, 0 );
					if ( producers[i] >= 0 )
					{
						int receiver = i;
						Logic.ConnectNodeAtIndexToExistingProducer( ref receiver, producers[i] );
					}
				}
			} );
		}

		/// <summary>Builds a chain: each node receives from the one before it.</summary>
		public static void Chain( params string[] keys )
		{
			int[] producers = new int[keys.Length];
			for ( int i = 0; i < keys.Length; i++ )
				producers[i] = i - 1;
			Build( keys, producers );
		}

		public static BaseNodeLogic Node( int index )
		{
			return Logic.Protocol.NodeList.Nodes[index].NodeLogic;
		}

		/// <summary>
		/// Presses a toolbar button that starts the workflow (Play: runToolStripMenuItem_Click) and
		/// waits until the workflow reports that it stopped.
		/// </summary>
		public static void RunUntilStopped( string startHandler, int timeoutSeconds )
		{
			ManualResetEvent stopped = new ManualResetEvent( false );
			MainLogic.OneStringEventHandler onStopped = delegate { stopped.Set(); };
			Logic.NodeLogicStopped += onStopped;
			try
			{
				Click( startHandler );
				DateTime deadline = DateTime.Now.AddSeconds( timeoutSeconds );
				while ( !stopped.WaitOne( 100 ) )
				{
					DismissDialogs();
					if ( DateTime.Now > deadline )
						throw new TimeoutException( "the workflow did not stop" );
				}
			}
			finally
			{
				Logic.NodeLogicStopped -= onStopped;
			}
		}
	}
}
