/*
 * Runs a node's work on one background thread, steered by a shared command flag. The Request
 * methods set asyncExecFlags under pollingLock, and the first start or step also starts the
 * thread, which a subclass must first create with CreateAsyncThread. AsyncEntryPoint polls every
 * 200 ms while idle. On Start it calls the subclass's AsyncMainLoop repeatedly, and on a step it
 * calls it once. When that ends, it runs the pause, stop or exit cleanup and raises the matching
 * event on the background thread. Subclasses read AsyncExecFlags and AbortRequested to notice new
 * requests while they work.
 */
using System;
using System.Threading;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
	public abstract class BaseAsyncProducerNode : BaseNodeLogic
	{
		public BaseAsyncProducerNode( Node node, Protocol protocol ) : base( node, protocol )
		{
		}

		#region Fireable events

		/// <summary>
		/// Raised when the node logic started acquisition from the inputs
		/// (note: not from the producer).
		/// </summary>
		public event EventHandler Started;

		/// <summary>
		/// Raised when the node logic completed a stepping forward.
		/// </summary>
		public event EventHandler SteppedFwd;

		/// <summary>
		/// Raised when the node logic completed a stepping backward.
		/// </summary>
		public event EventHandler SteppedBack;

		/// <summary>
		/// Raised when the node logic has stopped acquiring and processing
		/// (but not from the producer).
		/// </summary>
		public event EventHandler Stopped;

		/// <summary>
		/// Raised when the asynchronous thread has exited.
		/// </summary>
		public event EventHandler Exited;

		/// <summary>
		/// Raised when the node logic has paused.
		/// </summary>
		public event EventHandler Paused;

		#endregion

		#region Methods & properties (public)
                
        public void RequestStart()
		{
			PDebug.Tag( this, "Executing start..." );
			RequestStartOrStep( false, ProcessDirection.Forward );
		}
        
        public void RequestStepFwd()
		{
			PDebug.Tag( this, "Executing step forward..." );
			RequestStartOrStep( true, ProcessDirection.Forward );
		}
        
        public void RequestStepBack()
		{
			PDebug.Tag( this, "Executing step back..." );
			RequestStartOrStep( true, ProcessDirection.Backward );
		}
        
        public void RequestPause()
		{
			// Every request throws until CreateAsyncThread has run.
			if ( asyncThread == null ) { throw PDebug.Ex( this, "The async thread is null" ); }

			PDebug.Tag( this, "Pausing..." );
			// This only sets the flag. The pause takes effect once the running AsyncMainLoop call
			// returns.
			lock ( pollingLock ) { asyncExecFlags = AsyncExecFlagsEnum.Pause; }
		}
        
        public void RequestStop()
		{
			if ( asyncThread == null ) { throw PDebug.Ex( this, "The async thread is null" ); }

			PDebug.Tag( this, "Stopping..." );
			lock ( pollingLock ) { asyncExecFlags = AsyncExecFlagsEnum.Stop; }
		}

		public void RequestAbort()
		{
			if ( asyncThread == null ) { throw PDebug.Ex( this, "The async thread is null" ); }

			PDebug.Tag(this, "Aborting...");
			// Also raises abortRequested so AsyncMainLoop can return early. The background loop
			// clears it again after each run.
			lock ( pollingLock ) { asyncExecFlags = AsyncExecFlagsEnum.Stop; abortRequested = true; }
		}

		public void RequestExit()
		{
			if ( asyncThread == null ) { throw PDebug.Ex( this, "The async thread is null" ); }

			PDebug.Tag( this, "Exiting..." );
			// A thread that never started has no loop to see the Exit flag, so cleanup and Exited
			// happen here on the caller's thread.
			if ( asyncThread.ThreadState == ThreadState.Unstarted )
			{
				CleanupOnExit();
				FireExited();
			}
			lock ( pollingLock ) { asyncExecFlags = AsyncExecFlagsEnum.Exit; }
		}

		private void RequestStartOrStep( bool singleStepMode, ProcessDirection direction )
		{
			if ( asyncThread == null ) { throw PDebug.Ex( this, "The async thread is null" ); }

			PDebug.Tag( this, "Starting or re-awakening ..." );
			lock ( pollingLock )
			{
				if ( !singleStepMode)
				{ asyncExecFlags = AsyncExecFlagsEnum.Start; }
				else if ( direction == ProcessDirection.Forward )
				{ asyncExecFlags = AsyncExecFlagsEnum.StepForward; }
				else
				{ asyncExecFlags = AsyncExecFlagsEnum.StepBack; }
			}
			// The thread is started only from the Unstarted state. Later requests just change the
			// flag, which the idle loop picks up within about 200 ms.
			if ( asyncThread.ThreadState == ThreadState.Unstarted ) { asyncThread.Start(); }
		}

		#region Events firing

		protected void FireStarted()
		{
			// Handlers receive null EventArgs and run on the calling thread, which is usually the
			// background thread.
			if ( Started != null ) { Started( this, null ); }
		}

		protected void FireSteppedFwd()
		{
			if ( SteppedFwd != null ) { SteppedFwd( this, null ); }
		}

		protected void FireSteppedBack()
		{
			if ( SteppedBack != null ) { SteppedBack( this, null ); }
		}

		protected void FireStopped()
		{
			if ( Stopped != null ) { Stopped( this, null ); }
		}

		protected void FireExited()
		{
			if ( Exited != null ) { Exited( this, null ); }
		}

		protected void FirePaused()
		{
			if ( Paused != null ) { Paused( this, null ); }
		}

		#endregion

		#region Flags (enums)

		public enum AsyncExecFlagsEnum
		{
			Start = 0, StepForward = 1, StepBack = 2, Stop = 3, Pause = 4, Exit = 5
		};

		protected enum ProcessDirection
		{
			Backward = 0, Forward = 1
		};

		#endregion

		#endregion
		
		#region Methods & properties (protected)

		/// <summary>
		/// Assign the thread a nice and descriptive name, but
		/// only if one hasn't been assigned already (can only
		/// be assigned once).
		/// </summary>
		/// <param name="newName"></param>
		protected void SetThreadName(string newName)
		{
			// Thread.Name can be set only once, and a second assignment throws, so an existing
			// name is kept.
			if ( ( asyncThread.Name == null ) && !string.IsNullOrEmpty( newName ) )
			{
				asyncThread.Name = newName;
			}
		}

		/// <summary>
		/// Overriding this function in child classes is required for getting
		/// the fireable events to work correctly. The function also needs to
		/// check sporadically if an abortion was requested. If it was, the execution
		/// should return as soon as possible of course before the proper time.
		/// At the end of execution at the proper time the function can be enter a
		/// loop to wait for an abortion event.
		/// </summary>
		protected virtual void AsyncMainLoop()
		{
			throw PDebug.Ex( this, "This must be overriden" );
		}

		/// <summary>
		/// This function has to be called by the inherting child classes.
		/// </summary>
		protected void CreateAsyncThread()
		{
			// The thread is created here but started only by the first start or step request.
			asyncThread = new Thread( new ThreadStart( AsyncEntryPoint ) );
		}

		/// <summary>
		/// Preserves the integrity of the _private_ variable named asyncExecFlags.
		/// </summary>
		public AsyncExecFlagsEnum SafeAsyncExecFlags
		{ 
			// The command used for the current pass is copied here under the lock before each
			// AsyncMainLoop call, so a subclass sees one stable value for that pass.
			get { return safeAsyncExecFlags; }
			set { safeAsyncExecFlags = value; }
		}

		protected AsyncExecFlagsEnum AsyncExecFlags
		{
			// Locked read, so a subclass sees the latest request made from another thread.
			get { lock ( pollingLock ) { return asyncExecFlags; } }
		}

		protected bool AbortRequested
		{
			get { lock ( pollingLock ) { return abortRequested; } }
		}

		#endregion

		#region Methods & properties (private)

		private void AsyncEntryPoint()
		{
			do
			{
				// Wait, if and only if the flag is under pause:            
				AsyncExecFlagsEnum previousFlag;
				// previousFlag records which command last woke the thread and later chooses which
				// event to raise.
				lock ( pollingLock ) { previousFlag = asyncExecFlags; }

				// Idle loop: sleeps until Start, a step or Exit arrives, and handles a Stop that
				// arrives while paused.
				while ( true )
				{
					bool finished = false;       // Haven't yet received a "exit" request.
					bool cleanupOnResume = false; // Haven't yet resumed.

					lock ( pollingLock )
					{
						if ( asyncExecFlags == AsyncExecFlagsEnum.Exit )
						{
							finished = true;
						}
						else if ( ( asyncExecFlags == AsyncExecFlagsEnum.Stop ) &&
							     ( previousFlag == AsyncExecFlagsEnum.Pause ) )
						{
							// Stop after Pause cleans up once. previousFlag then becomes Stop, so
							// later polls just sleep.
							cleanupOnResume = true;
						}
						else if ( ( asyncExecFlags == AsyncExecFlagsEnum.Start ) ||
							( asyncExecFlags == AsyncExecFlagsEnum.StepForward ) ||
							( asyncExecFlags == AsyncExecFlagsEnum.StepBack ) )
						{
							PDebug.Tag( this, "Re-awaken" );
							previousFlag = asyncExecFlags;
							break;
						}
					}
					if ( finished )
					{
						CleanupOnExit();
						FireExited();
						return;
					}
					if ( cleanupOnResume )
					{
						CleanupOnStop();
						FireStopped();
						previousFlag = asyncExecFlags;
					}
					Thread.Sleep( 200 );     // Take a breath
				}

                if ((previousFlag == AsyncExecFlagsEnum.Start) ||
					( previousFlag == AsyncExecFlagsEnum.StepForward ) ||
					( previousFlag == AsyncExecFlagsEnum.StepBack ) )
				{
					FireStarted();
				}

				bool interrupted = false;
				// Start repeats AsyncMainLoop until interrupted, while a step leaves after one
				// pass.
				do
				{
					lock ( pollingLock )
					{
						safeAsyncExecFlags = asyncExecFlags;
					}
                    AsyncMainLoop();

					// need to reload it, cause it might have been changed
					lock ( pollingLock )
					{
                        // Pause, Stop or Exit ends the run, and the snapshot is updated to that
                        // request.
                        if ( asyncExecFlags == AsyncExecFlagsEnum.Pause ||
							asyncExecFlags == AsyncExecFlagsEnum.Stop ||
							asyncExecFlags == AsyncExecFlagsEnum.Exit )
						{
							safeAsyncExecFlags = asyncExecFlags;
							interrupted = true;
							break;
						}
					}
				}while(
					( safeAsyncExecFlags != AsyncExecFlagsEnum.StepForward ) &&
					( safeAsyncExecFlags != AsyncExecFlagsEnum.StepBack ) );

				// A step that finished without interruption falls back to Pause, so the thread
				// idles until the next request.
				if ( !interrupted )
				{
					lock ( pollingLock )
					{
						if ( asyncExecFlags == AsyncExecFlagsEnum.Stop ||
							asyncExecFlags == AsyncExecFlagsEnum.Exit )
						{
							safeAsyncExecFlags = asyncExecFlags;
						}
						else
						{
							asyncExecFlags = AsyncExecFlagsEnum.Pause;
							safeAsyncExecFlags = AsyncExecFlagsEnum.Pause;
						}
					}
				}

				abortRequested = false;
				// The event after a pause depends on what woke the thread: SteppedFwd, SteppedBack
				// or, for Start, Paused.
				if ( safeAsyncExecFlags == AsyncExecFlagsEnum.Pause )
				{
					CleanupOnPause();
					if ( previousFlag == AsyncExecFlagsEnum.StepForward ) { FireSteppedFwd(); }
					if ( previousFlag == AsyncExecFlagsEnum.StepBack ) { FireSteppedBack(); }
					if ( previousFlag == AsyncExecFlagsEnum.Start ) { FirePaused(); }
				}

				if ( safeAsyncExecFlags == AsyncExecFlagsEnum.Stop )
				{
					CleanupOnStop();
					FireStopped();
				}
			}
            while ( safeAsyncExecFlags != AsyncExecFlagsEnum.Exit );
			
			// Reached only when the command flag snapshot holds Exit after a run.
			CleanupOnExit();
			FireExited();
		}

		#endregion

		#region Variables

		/// <summary>
		/// The flag starts as Stop, so the idle loop does nothing until a start or step request.
		/// </summary>
		protected AsyncExecFlagsEnum asyncExecFlags = AsyncExecFlagsEnum.Stop;
		private AsyncExecFlagsEnum safeAsyncExecFlags = AsyncExecFlagsEnum.Stop;
		private Thread asyncThread;
		private object loopLock = new object();
		/// <summary>
		/// pollingLock guards asyncExecFlags and abortRequested between the calling threads and the
		/// background thread.
		/// </summary>
		private object pollingLock = new object();
		private bool abortRequested = false;

		#endregion
	}
}
