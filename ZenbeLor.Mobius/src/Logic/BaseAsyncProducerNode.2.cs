/*
 * Runs a node's work on one background thread that is steered by a shared command flag. The public
 * Request methods write asyncExecFlags under pollingLock. The first start or step request also
 * starts the thread, which a subclass must already have created with CreateAsyncThread, because
 * every request throws while it is null. AsyncEntryPoint polls the flag every 200 ms while idle.
 * It calls the subclass's AsyncMainLoop repeatedly for Start and once for a step. When that ends,
 * it runs the pause, stop or exit cleanup hooks and raises the matching event on the background
 * thread.
 */
using System;
using System.Diagnostics;
using System.Threading;

using NationalInstruments.DAQmx;
using NationalInstruments;
using NationalInstruments.UI;

using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
    //
    // You MUST override this:
    // AsyncMainLoop()
    //
    public abstract class BaseAsyncProducerNode : BaseNodeLogic
    {
        /// <summary>
        /// Start, StepForward and StepBack wake the idle loop. Pause, Stop and Exit end a running
        /// pass once AsyncMainLoop returns.
        /// </summary>
        public enum AsyncExecFlagsEnum { Start, StepForward, StepBack, Stop, Pause, Exit }
        protected enum ProcessDirection { Backward, Forward }

        ///
        /// EVENTS
        /// These are of type EventHandler, so use AddHandler or AddHandler2 (owner only) to handle events.
        ///
        public event EventHandler Started;
        public event EventHandler SteppedFwd;
        public event EventHandler SteppedBack;
        public event EventHandler Stopped;
        public event EventHandler Exited;
        public event EventHandler Paused;
        //
        ///
        ///
        ///

        private object loopLock = new object();
        /// <summary>
        /// Guards asyncExecFlags, abortRequested and the snapshot writes made by the background
        /// loop. Every Request method and AsyncEntryPoint take it before touching the flag.
        /// </summary>
        private object pollingLock = new object();
        private Thread asyncThread = null;

        /// <summary>
        /// Set only by RequestAbort and cleared by the background loop after every run, so a
        /// subclass can see it through AbortRequested while AsyncMainLoop is working.
        /// </summary>
        private bool abortRequested = false;

        /// <summary>
        /// The requested command, written by caller threads. Because it starts as Stop, the idle
        /// loop only sleeps until a start, step or exit request arrives.
        /// </summary>
        protected AsyncExecFlagsEnum asyncExecFlags = AsyncExecFlagsEnum.Stop;
        /// <summary>
        /// Snapshot of the command for the current pass. It is taken before each AsyncMainLoop call
        /// and set to the halting request, or to Pause, when a pass ends. The outer loop and the
        /// choice of cleanup read this copy rather than the live flag.
        /// </summary>
        private AsyncExecFlagsEnum safeAsyncExecFlags = AsyncExecFlagsEnum.Stop;

        public BaseAsyncProducerNode(Node node, Protocol protocol)
            : base(node, protocol)
        {

        }

        /// <summary>
        /// Each Fire method raises its event with null EventArgs on the calling thread. For every
        /// call made by AsyncEntryPoint that is the background thread, so handlers run there rather
        /// than on the requesting thread.
        /// </summary>
        protected void FireStarted()
        {
            if (Started != null)
            {
                Started(this, null);
            }
        }
        protected void FireSteppedFwd()
        {
            if (SteppedFwd != null)
            {
                SteppedFwd(this, null);
            }
        }
        protected void FireSteppedBack()
        {
            if (SteppedBack != null)
            {
                SteppedBack(this, null);
            }
        }
        protected void FireStopped()
        {
            if (Stopped != null)
            {
                Stopped(this, null);
            }
        }
        protected void FireExited()
        {
            if (Exited != null)
            {
                Exited(this, null);
            }
        }
        protected void FirePaused()
        {
            if (Paused != null)
            {
                Paused(this, null);
            }
        }

        protected void SetThreadName(String newName)
        {
            // Thread.Name can be assigned only once and a second assignment throws, so an existing
            // name is kept. asyncThread must already exist when this is called.
            if (asyncThread.Name == null && !String.IsNullOrEmpty(newName))
            {
                asyncThread.Name = newName;
            }
        }


        //Begins or continues execution in a Run() mode (i.e. steady flow of data)
        public void RequestStart()
        {
            PDebug.Tag(this, "Executing start...");
            // Start runs AsyncMainLoop repeatedly until Pause, Stop or Exit is requested.
            RequestStartOrStep(false, ProcessDirection.Forward);
        }
        //Begins or continues execution in a Step-Forward mode (i.e. pulse of data frame)
        public void RequestStepFwd()
        {
            PDebug.Tag(this, "Executing step forward...");
            RequestStartOrStep(true, ProcessDirection.Forward);
        }
        //Begins or continues execution in a Step-backward mode (i.e. pulse of data frame, but going backward in time)
        public void RequestStepBack()
        {
            PDebug.Tag(this, "Executing step back...");
            RequestStartOrStep(true, ProcessDirection.Backward);
        }
        public void RequestPause()
        {
            // Every request throws until CreateAsyncThread has run.
            if (asyncThread == null)
            {
                throw PDebug.Ex(this, "The async thread is null");
            }

            PDebug.Tag(this, "Pausing...");

            // Only the flag changes here. The pause takes effect when the current AsyncMainLoop
            // call returns. Then CleanupOnPause runs, and Paused fires after a run, or SteppedFwd
            // or SteppedBack after a step.
            lock (pollingLock)
            {
                asyncExecFlags = AsyncExecFlagsEnum.Pause;
            }
        }

        public void RequestStop()
        {
            if (asyncThread == null)
            {
                throw PDebug.Ex(this, "The async thread is null");
            }

            PDebug.Tag(this, "Stopping...");
            lock (pollingLock)
            {
                // A Stop seen after a pass runs CleanupBeforeStop, CleanupOnStop and Stopped. A
                // Stop that arrives while already paused is handled the same way by the idle loop.
                asyncExecFlags = AsyncExecFlagsEnum.Stop;
            }
        }

        public void RequestAbort()
        {
            if (asyncThread == null)
            {
                throw PDebug.Ex(this, "The async thread is null");
            }

            PDebug.Tag(this, "Aborting...");
            lock (pollingLock)
            {
                asyncExecFlags = AsyncExecFlagsEnum.Stop;
                // The abort flag lets AsyncMainLoop return early, and the Stop flag then drives
                // the usual stop cleanup.
                abortRequested = true;
            }
        }

        //Only called when leaving node wizard.
        //Note: Will not closing protocol window.
        public void RequestExit()
        {
            if (asyncThread == null)
            {
                throw PDebug.Ex(this, "The async thread is null");
            }

            PDebug.Tag(this, "Exiting...");

            //HANDLE UNINITIALIZED THREAD!!
            if (asyncThread.ThreadState == System.Threading.ThreadState.Unstarted)
            {
                // A thread that never started has no loop to see the Exit flag, so cleanup and
                // Exited happen here on the caller's thread.
                this.CleanupOnExit();
                FireExited();
            }

            lock (pollingLock)
            {
                // A running thread picks up Exit in one of two places. The idle loop cleans up and
                // returns at once, or, after the current pass, the outer loop ends and the cleanup
                // at its end runs.
                asyncExecFlags = AsyncExecFlagsEnum.Exit;
            }
        }

        //if 'singleStepMode' == true, execute a single step and wait for next step command
        //        else, execute continuously (i.e. RUN)
        private void RequestStartOrStep(bool singleStepMode, ProcessDirection direction)
        {
            if (asyncThread == null)
            {
                throw PDebug.Ex(this, "The async thread is null");
            }

            PDebug.Tag(this, "Starting or re-awakening ...");
            lock (pollingLock)
            {
                // Each call overwrites any pending command, so the last request made before the
                // thread polls wins.
                if (!singleStepMode)
                {
                    asyncExecFlags = AsyncExecFlagsEnum.Start;
                }
                else if (direction == ProcessDirection.Forward)//(singleStepMode && direction == ProcessDirection.Forward)
                {
                    asyncExecFlags = AsyncExecFlagsEnum.StepForward;
                }
                else//(singleStepMode && direction == ProcessDirection.Backward)
                {
                    asyncExecFlags = AsyncExecFlagsEnum.StepBack;
                }
            }

            //If thread not started yet, start now
            if (asyncThread.ThreadState == System.Threading.ThreadState.Unstarted)
            {
                // The thread is started only from the Unstarted state. Later requests just change
                // the flag, which the idle loop notices within about 200 ms.
                asyncThread.Start();
            }
        }

        ////ENTRY POINT TO THREAD: 
        ////Simple loop -> each iteration is delimited by events on the clock
        ////Thread can Run, Pause, or Abort.
        protected virtual void AsyncMainLoop()
        {
            // A subclass replaces this with one unit of work. For Start it is called again after
            // each return, so a run continues until a call returns while Pause, Stop or Exit is
            // requested.
            throw PDebug.Ex(this, "This must be overriden");            
        }

        protected void CreateAsyncThread()
        {
            // Creates the thread but does not start it; the first start or step request starts it.
            asyncThread = new Thread(AsyncEntryPoint);
        }

        private void AsyncEntryPoint()
        {
            // The outer do-while(false) runs its body once. The inner loop repeats one cycle of
            // idle wait, run and cleanup until the snapshot holds Exit.
            do
            {
                do
                {
                    // tempState records which command woke the thread, and later it chooses which
                    // event fires.
                    AsyncExecFlagsEnum tempState;
                    lock (pollingLock)
                    {
                        // After a pause, a stop requested before this point must still be seen as "stopped while paused"
                        tempState = (safeAsyncExecFlags == AsyncExecFlagsEnum.Pause) ? AsyncExecFlagsEnum.Pause : asyncExecFlags;
                    }

                    //Wait here while paused or unstarted, and if exit requested.
                    //Re-awaken when RequestStart() or RequestStart()
                    while (true)
                    {
                        bool exitRequested = false;
                        bool pauseRequested = false;

                        //Check if there was an exit request, or pause request

                        lock (pollingLock)
                        {
                            // While idle, Exit is checked before every other command.
                            if (asyncExecFlags == AsyncExecFlagsEnum.Exit)
                            {
                                exitRequested = true;
                            }
                            else if (asyncExecFlags == AsyncExecFlagsEnum.Stop &&
                                 tempState == AsyncExecFlagsEnum.Pause)
                            {
                                // Example: a run is paused, so the snapshot is Pause and tempState
                                // starts as Pause. A later RequestStop sets Stop, and this branch
                                // fires once. Cleanup runs and tempState becomes Stop, so further
                                // polls only sleep.
                                pauseRequested = true;
                            }
                            else if (asyncExecFlags == AsyncExecFlagsEnum.Start ||
                                     asyncExecFlags == AsyncExecFlagsEnum.StepForward ||
                                     asyncExecFlags == AsyncExecFlagsEnum.StepBack)
                            {
                                //Re-awaken by RequestSTart() or RequestStart()
                                PDebug.Tag(this, "Re-awaken");
                                // The waking command is kept in tempState. The flag itself stays
                                // set until the pass copies it into the snapshot.
                                tempState = asyncExecFlags;
                                break;
                            }
                        }

                        if (exitRequested)
                        {
                            CleanupOnExit();
                            FireExited();
                            // Returning here skips the cleanup at the end of AsyncEntryPoint, so
                            // CleanupOnExit and Exited happen only once.
                            return;
                        }
                        else if (pauseRequested)
                        {
                            //If we were previously paused, but then "stopped", we need to release hardware resources
                            CleanupBeforeStop();
                            CleanupOnStop();
                            FireStopped();

                            tempState = asyncExecFlags;
                        }

                        // Polls every 200 ms while paused, stopped or not yet woken.
                        Thread.Sleep(200);
                    }
                    //This receives in manipulator's thread via Start() or RunFwd()
                    if (tempState == AsyncExecFlagsEnum.Start ||
                        tempState == AsyncExecFlagsEnum.StepForward ||
                        tempState == AsyncExecFlagsEnum.StepBack)
                    {
                        // This condition holds every time the idle loop is left by break, so
                        // Started fires once per wake-up, including for each step.
                        FireStarted();
                    }


                    bool haltRequested = false;
                    do //Loop while running...
                    {

                        lock (pollingLock)
                        {
                            // Because the snapshot is taken before each pass, a step request made
                            // during a run turns the next pass into a single step.
                            safeAsyncExecFlags = asyncExecFlags;
                        }

                        AsyncMainLoop();

                        lock (pollingLock)
                        {
                            //Just in case the 'stop' command was issued very quickly,
                            // We want to be sure we always execute at least 1 (framed) operation
                            if (asyncExecFlags == AsyncExecFlagsEnum.Pause ||
                                asyncExecFlags == AsyncExecFlagsEnum.Stop ||
                                asyncExecFlags == AsyncExecFlagsEnum.Exit)
                            {
                                // A halting request becomes the snapshot, so the code below
                                // chooses pause, stop or exit handling from it.
                                safeAsyncExecFlags = asyncExecFlags;
                                haltRequested = true;
                                break;
                            }
                        }
                    } while (safeAsyncExecFlags != AsyncExecFlagsEnum.StepForward &&
                             safeAsyncExecFlags != AsyncExecFlagsEnum.StepBack);

                    //Sent "pause" signal after 'stepping' (so we don't loop forever)
                    if (!haltRequested)
                    {
                        // Reached only when a step finished without interruption. Example:
                        // RequestStepFwd left StepForward, so the flag becomes Pause. If
                        // RequestStart arrived during the step, the flag stays Start and the next
                        // idle poll begins a run.
                        lock (pollingLock)
                        {
                            if (asyncExecFlags != AsyncExecFlagsEnum.Start)
                            {
                                asyncExecFlags = AsyncExecFlagsEnum.Pause;
                            }
                            safeAsyncExecFlags = AsyncExecFlagsEnum.Pause;
                        }
                    }

                    // Cleared after every run, whatever ended it, so an abort affects only the run
                    // during which it was requested.
                    abortRequested = false; //reset after exit
                    if (safeAsyncExecFlags == AsyncExecFlagsEnum.Pause)
                    {
                        // Example: tempState StepBack with the snapshot at Pause gives
                        // CleanupOnPause followed by SteppedBack.
                        CleanupOnPause();

                        //Pause or complete 
                        if (tempState == AsyncExecFlagsEnum.StepForward)
                        {
                            FireSteppedFwd();
                        }
                        if (tempState == AsyncExecFlagsEnum.StepBack)
                        {
                            FireSteppedBack();
                        }
                        if (tempState == AsyncExecFlagsEnum.Start)
                        {
                            FirePaused();
                        }
                    }

                    if (safeAsyncExecFlags == AsyncExecFlagsEnum.Stop)
                    {
                        // CleanupBeforeStop runs ahead of CleanupOnStop on both stop paths.
                        CleanupBeforeStop();
                        CleanupOnStop();
                        FireStopped();
                    }

                } while (safeAsyncExecFlags != AsyncExecFlagsEnum.Exit);

                // Reached only when the snapshot holds Exit after a pass.
                CleanupOnExit();
                FireExited();
            } while (false);
        }


        /// <summary>
        /// Unlike AsyncExecFlags, this property reads and writes without the lock. Its setter
        /// changes the snapshot that the loop condition and the cleanup choice rely on.
        /// </summary>
        public AsyncExecFlagsEnum SafeAsyncExecFlags
        {
            get
            {
                return safeAsyncExecFlags;
            }
            set
            {
                safeAsyncExecFlags = value;
            }
        }

        /// <summary>
        /// Locked read, so a subclass polling inside AsyncMainLoop sees the latest request made
        /// from another thread.
        /// </summary>
        protected AsyncExecFlagsEnum AsyncExecFlags
        {
            get
            {
                lock (pollingLock)
                {
                    return asyncExecFlags;
                }
            }
        }


        /// <summary>
        /// Locked in both directions, while the background loop also clears the field itself after
        /// every run.
        /// </summary>
        protected bool AbortRequested
        {
            get
            {
                lock(pollingLock)
                {
                    return abortRequested;
                }
            }
            set
            {
                lock(pollingLock)
                {
                    abortRequested = value;
                }
            }
        }


        //Implement these in sub-classes
        public virtual void SetNumTraces(int nTraces) { }
        /// <summary>
        /// These hooks do nothing here; subclasses replace the ones they support.
        /// </summary>
        public virtual void SetTraceDuration(int traceDuration_hours, int traceDuration_mins, double traceDuration_secs) { }
        public virtual void SetTraceInterval(int traceInterval_hours, int traceInterval_mins, double traceInterval_secs) { }
        public virtual void SetEnableStorage(bool storageOn) { }

        public virtual void Calibrate(int head) { }
        public virtual void InitAmplifier() { }
        public virtual void FinalizeAmplifier() { }

        public virtual void SetHeadSwitchDelay(int head) { }
        public virtual void SelectHead(int head) { }

        

    }


}
