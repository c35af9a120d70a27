using System;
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

		public static MainWindow Window { get { Start(); return mainWindow; } }

		public static MainLogic Logic
		{
			get
			{
				Start();
				return (MainLogic)typeof( MainWindow ).GetField( "mainLogic", BindingFlags.NonPublic | BindingFlags.Static ).GetValue( null );
			}
		}

		static void Start()
		{
			if ( mainWindow != null )
				return;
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
		/// Closes every open modal box as the user's OK would, and returns the main window once it
		/// shows.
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
					box.BeginInvoke( (MethodInvoker)delegate { box.DialogResult = DialogResult.OK; } );
				}
			}
			return found;
		}

		public static void OnUi( MethodInvoker action )
		{
			Window.Invoke( action );
		}
	}
}
