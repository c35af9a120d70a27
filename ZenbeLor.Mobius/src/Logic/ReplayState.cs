/*
 * Walks a replay window one fixed-length block at a time: the window covers traces fromTrace
 * through toTrace and, inside each trace, the times fromTime_ms to toTime_ms. The constructor
 * checks the limits, derives the tick length and the block counts, and places the state on the
 * window's first block. Next and Previous then move one block and roll over into the next or
 * previous trace when they pass the window's last or first block. Both methods test
 * FirstBlockOfTrace and LastBlockOfTrace, which come from a global block counter, and both rewrite
 * the per-block offsets that the read-only properties expose. A nested NUnit fixture checks worked
 * cases.
 */
using System;

using ZenbeLor.Tools.Diagnostics;
using System.Runtime.CompilerServices;

using NUnit.Framework;


namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// Encapsulates the state of the iterator used in replay. Iterator has the added
    /// behavior of keeping track of trace/block overlap when stepping forward or backward, so
    /// that Next (Previous) moves either to the next trace, or to another block in the same trace.
    /// </summary>
    internal class ReplayState
    {
        /// <summary>
        /// Trace index that marks an empty state. IsEmpty requires fromTrace, toTrace and
        /// currentTrace all to equal it, together with NaN time fields.
        /// </summary>
        private const int emptyTrace = -1;
        private const double emptyTime = double.NaN;
        private const double emptySamplingFreq_Hz = double.NaN;

        /// <summary>
        /// Inclusive range of absolute trace indices. The constructor requires 0 &lt;= fromTrace
        /// &lt;= toTrace.
        /// </summary>
        private int fromTrace;
        private int toTrace;
        /// <summary>
        /// Window limits measured from the start of each trace, so the same time window is replayed
        /// in every trace of the range. The constructor may lower fromTime_ms by one tick before
        /// storing it.
        /// </summary>
        private double fromTime_ms;
        private double toTime_ms;
        private double blockDuration_ms;
        /// <summary>
        /// traceDuration_ms only feeds blocksPerTrace. The replay window itself is bounded by
        /// toTime_ms, not by the trace length.
        /// </summary>
        private double traceDuration_ms;
        private double samplingFreq_Hz;
        /// <summary>
        /// One sample period in milliseconds, rounded to two decimals: 1000 / 20000 Hz gives 0.05,
        /// and 3000 Hz would give 0.33. Block end offsets subtract it so that each end is the last
        /// sample before the next block, e.g. 499.95 rather than 500 for a 500 ms block. It is NaN
        /// when samplingFreq_Hz is NaN, and every end offset derived from it is then NaN too.
        /// </summary>
        private double oneTimeTick_ms;

        #region Computed State

        /// <summary>
        /// Traces in the window: toTrace - fromTrace + 1, so 1 when both limits are equal.
        /// </summary>
        private int totalTracesToAcquire;
        private int totalBlocksToAcquire;
        /// <summary>
        /// Number of blocks that overlap the window in one trace, which can be fewer than
        /// blocksPerTrace. It is the modulus that FirstBlockOfTrace and LastBlockOfTrace apply to
        /// currentBlock.
        /// </summary>
        private int blocksPerTraceToAcquire;
        /// <summary>
        /// Number of blocks that cover a whole trace, whatever the window. It is only reported
        /// through BlocksPerTrace.
        /// </summary>
        private int blocksPerTrace;

        /// <summary>
        /// Absolute trace index. It starts at fromTrace and changes only when Next or Previous
        /// crosses a trace boundary.
        /// </summary>
        private int currentTrace;
        /// <summary>
        /// Global block counter across the whole replay, from 0 to totalBlocksToAcquire - 1. The
        /// trace-boundary flags are derived from it by modulo, so it must move in single steps.
        /// </summary>
        private int currentBlock;
        /// <summary>
        /// Index of the current block counted from the start of its trace, not from the window
        /// start. A window starting at 600 ms with 500 ms blocks begins at index 1.
        /// </summary>
        private int currentBlockInTrace;
        
        /// <summary>
        /// The first two fields are offsets inside the current block, not inside the trace. The end
        /// offset is inclusive, one tick before the stop point.
        /// </summary>
        private double currentBlockStartTime_ms;
        private double currentBlockEndTime_ms;
        /// <summary>
        /// Start of the current block relative to the trace start: currentBlockInTrace *
        /// blockDuration_ms. Adding the in-block offsets to it gives trace-relative times.
        /// </summary>
        private double currentBlockStartTimeInTrace_ms;

        #endregion

        /// <summary>
        /// Validates the limits, computes every derived count and sets the iteration state to the
        /// first block of the window in fromTrace. blockDuration_ms is used as a divisor without a
        /// check, and a NaN value makes blocksPerTraceToAcquire 0.
        /// </summary>
        public ReplayState(
            int    fromTrace,
            int    toTrace,
            double fromTime_ms,
            double toTime_ms,
            double blockDuration_ms,
            double traceDuration_ms,
            double samplingFreq_Hz
        )
        {
            // The replay starts at the window start. The checks below compare these copies against
            // the same limits, so they pass whenever fromTrace and fromTime_ms do.
            int    currentTrace = fromTrace;
            double currentTime_ms = fromTime_ms;

            // Negative trace indices, fromTrace > toTrace, or a NaN or infinite time limit all
            // throw ArgumentOutOfRangeException without a message. This happens before any field
            // is assigned.
            if (fromTrace < 0 || toTrace < 0 || currentTrace < 0 || fromTrace > toTrace || currentTrace < fromTrace || currentTrace > toTrace
                || IsNonNumeric(fromTime_ms) || IsNonNumeric(toTime_ms) || IsNonNumeric(currentTime_ms))
            {
                throw new ArgumentOutOfRangeException();
            }

            // Compute the timing, for ease of use and computation speed reasons later.
            this.oneTimeTick_ms = double.IsNaN(samplingFreq_Hz) ? double.NaN : Math.Round((1000.0 / samplingFreq_Hz), 2); //round so we can compare later equality (doubles are tricky to compare)

            // Correct if times if iterator was started at index 0, based on time set (times start at zero)
            if (fromTime_ms >= toTime_ms && fromTime_ms < toTime_ms + (this.oneTimeTick_ms)) // protect rounding errors
            {
                // The shift applies when fromTime_ms is at or above toTime_ms but less than one
                // tick above it. For example, from = to = 1000 at 20 kHz satisfies 1000 >= 1000
                // and 1000 < 1000.05, so fromTime_ms becomes 999.95 and the strict check further
                // down passes. currentTime_ms must follow, or it would lie outside the corrected
                // limits.
                fromTime_ms -= this.oneTimeTick_ms;
                currentTime_ms = fromTime_ms;
            }

            // Can we not have negative times: 
            if (fromTime_ms < 0 || toTime_ms < 0 || currentTime_ms < 0)
            {
                // The tick shift can push a zero limit below zero. From = to = 0 becomes from =
                // -0.05 and is rejected here, through the exception built by PDebug.Ex.
                throw (PDebug.Ex(this, "Some time limit is negative"));
            }

            // fromTime is always less than toTime, and currenttime between them.
            if (fromTime_ms >= toTime_ms || currentTime_ms < fromTime_ms || currentTime_ms > toTime_ms)
            {
                // After the shift the window must be non-empty (fromTime_ms strictly less than
                // toTime_ms), and the current time must lie inside it.
                throw (PDebug.Ex(this, "Invalid limit is negative"));
            }

            this.fromTrace = fromTrace;
            this.toTrace = toTrace;
            this.currentTrace = currentTrace;

            this.fromTime_ms = fromTime_ms;
            this.toTime_ms = toTime_ms;

            this.blockDuration_ms = blockDuration_ms;
            this.traceDuration_ms = traceDuration_ms;
            this.samplingFreq_Hz = samplingFreq_Hz;

            // Whole-trace block count, rounded up so that a partial last block counts. With 2500 /
            // 500 this is 5, and 2600 / 500 would give 6.
            blocksPerTrace = (int)Math.Ceiling(traceDuration_ms / blockDuration_ms);
            // Both branches give the inclusive count. For example, traces 0 to 1 give 2.
            totalTracesToAcquire = ((toTrace == fromTrace) ? 1 : (toTrace - fromTrace + 1));
            // Blocks the window touches: the block index just past toTime_ms minus the block index
            // holding fromTime_ms. With 600 to 1800 ms and 500 ms blocks this is ceil(3.6) -
            // floor(1.2) = 4 - 1 = 3. With 100 to 300 ms it is 1 - 0 = 1. A NaN block duration
            // yields 0 instead of converting NaN.
            blocksPerTraceToAcquire = (double.IsNaN(blockDuration_ms) ? (0) : Convert.ToInt32(Math.Ceiling(toTime_ms / blockDuration_ms) - Math.Floor(fromTime_ms / blockDuration_ms)));
            // Each trace contributes the same block count because the window is the same in every
            // trace. For example, 2 traces × 3 blocks give 6.
            totalBlocksToAcquire = totalTracesToAcquire * blocksPerTraceToAcquire;

            // Initial block iteration state.
            currentBlock = 0;
            // Block holding the window start. 600 ms with 500 ms blocks lies in block 1.
            currentBlockInTrace = (int)Math.Floor(currentTime_ms / blockDuration_ms);

            // Offset of the window start inside its block, i.e. currentTime_ms modulo the block
            // length. 600 ms gives 600 - 500 = 100.
            currentBlockStartTime_ms = currentTime_ms - (Math.Floor(currentTime_ms / blockDuration_ms) * blockDuration_ms);
            // blocksPerTraceToAcquire == 1 is the case where the block contains the entire requested trace
            if (blocksPerTraceToAcquire == 1)
            {
                // When the whole window fits in one block, the block ends at toTime_ms expressed
                // relative to that block, minus one tick. From 100 to 300 ms gives 300 - 0 - 0.05
                // = 299.95.
                currentBlockEndTime_ms = toTime_ms - (Math.Floor(currentTime_ms / blockDuration_ms) * blockDuration_ms) - oneTimeTick_ms;
            }
            else
            {
                // Otherwise the first block runs to its own end, e.g. 500 - 0.05 = 499.95.
                currentBlockEndTime_ms = blockDuration_ms - oneTimeTick_ms;
            }

            // 600 ms start gives block 1, so 500 ms into the trace.
            currentBlockStartTimeInTrace_ms = (currentBlockInTrace) * (blockDuration_ms);

        }

        /// <summary>
        /// Advances one block. It recomputes the in-block start and end offsets for one of three
        /// cases: the first block of the next trace, the last block of the window in the current
        /// trace, or an interior block. It does nothing once EndOfReplay is true.
        /// </summary>
        public void Next()
        {
            // The last block of the last trace is sticky: further calls leave every field
            // unchanged.
            if (this.EndOfReplay == false) // stay at end if rigid
            {
                // Both counters move before the tests below, so FirstBlockOfTrace and
                // LastBlockOfTrace look at the block being entered.
                currentBlock++;
                currentBlockInTrace++;
                // A counter that is now a multiple of blocksPerTraceToAcquire means the step
                // crossed into the next trace. This branch is tested first, and with one block per
                // trace x % 1 == 0 holds for every block, so each Next then changes trace.
                if (FirstBlockOfTrace) // if we are here, it means we should move to a new trace, and the first block of that trace
                {
                    currentTrace++;
                    // The in-trace index restarts at the block holding the window start, not at 0.
                    // A 600 ms start with 500 ms blocks resets it to 1.
                    currentBlockInTrace = (int)Math.Floor(fromTime_ms / blockDuration_ms);

                    currentBlockStartTime_ms = fromTime_ms - (Math.Floor(fromTime_ms / blockDuration_ms) * blockDuration_ms);
                    // Same start and end rules as the constructor's initial block, so the first
                    // block of each trace matches the first block of the replay.
                    currentBlockEndTime_ms = (blocksPerTraceToAcquire == 1) ? (toTime_ms - (Math.Floor(fromTime_ms / blockDuration_ms) * blockDuration_ms) - oneTimeTick_ms) : (blockDuration_ms - oneTimeTick_ms);
                }
                else if (LastBlockOfTrace)
                {
                    // The window's last block in a trace starts at the block boundary and stops at
                    // toTime_ms.
                    currentBlockStartTime_ms = 0.0;
                    double tempRemainder = toTime_ms - (Math.Floor(toTime_ms / blockDuration_ms) * blockDuration_ms);
                    // The remainder is toTime_ms modulo the block length. With 2200 ms the
                    // remainder is 200 and the end is 199.95. With 2500 ms the remainder is 0,
                    // meaning toTime_ms sits on a boundary, so the whole block is used and the end
                    // is 499.95.
                    currentBlockEndTime_ms = (tempRemainder == 0.0) ? (blockDuration_ms - oneTimeTick_ms) : (tempRemainder - oneTimeTick_ms);
                }
                else
                {
                    // An interior block spans its full length: 0 to blockDuration_ms minus one
                    // tick.
                    currentBlockStartTime_ms = 0.0;
                    currentBlockEndTime_ms = blockDuration_ms - oneTimeTick_ms;
                }
                // Recomputed after every branch because currentBlockInTrace can have been
                // incremented or reset above.
                currentBlockStartTimeInTrace_ms = (currentBlockInTrace) * (blockDuration_ms);
            }
        }

        /// <summary>
        /// Mirrors Next in reverse. It steps back one block and, when it leaves the first block of
        /// a trace, jumps to the last window block of the previous trace. It does nothing when
        /// StartOfReplay is true.
        /// </summary>
        public void Previous()
        {
            // Block 0 of the first trace is sticky: further calls leave every field unchanged.
            if (this.StartOfReplay == false) // stay at start if rigid
            {
                currentBlock--;
                currentBlockInTrace--;
                // A counter whose remainder is now blocksPerTraceToAcquire - 1 means the step went
                // back across a trace boundary. With one block per trace this holds for every
                // block, so each Previous then changes trace.
                if (LastBlockOfTrace) // if we are here, it means we should move to previous trace, and the last block of that trace
                {
                    currentTrace--;

                    // The in-trace index cannot come from decrementing because the previous trace
                    // restarts at the window's last block. When toTime_ms is on a boundary the
                    // last block is the one before it. With 2500 ms and 500 ms blocks: remainder
                    // 0, index 5 - 1 = 4. With 1800 ms: index (int)3.6 = 3.
                    double tempRemainder = toTime_ms - (Math.Floor(toTime_ms / blockDuration_ms) * blockDuration_ms);
                    currentBlockInTrace = (tempRemainder == 0.0) ? ((int)(toTime_ms / blockDuration_ms) - 1) : ((int)(toTime_ms / blockDuration_ms));

                    // A single-block window starts at the window start offset. A longer window's
                    // last block starts at the block boundary.
                    currentBlockStartTime_ms = (blocksPerTraceToAcquire == 1) ? (fromTime_ms - (Math.Floor(fromTime_ms / blockDuration_ms) * blockDuration_ms)) : (0.0);
                    // Same end rule as the last-block case in Next. A remainder of 300 gives
                    // 299.95.
                    currentBlockEndTime_ms = (tempRemainder == 0.0) ? (blockDuration_ms - oneTimeTick_ms) : (tempRemainder - oneTimeTick_ms);
                }
                else if (FirstBlockOfTrace)
                {
                    // Reached by stepping back inside a trace onto the block that holds the window
                    // start, so the start offset is fromTime_ms modulo the block length, e.g. 100
                    // for a 600 ms start.
                    currentBlockStartTime_ms = fromTime_ms - (Math.Floor(fromTime_ms / blockDuration_ms) * blockDuration_ms);
                    currentBlockEndTime_ms = (blocksPerTraceToAcquire == 1) ? (toTime_ms - oneTimeTick_ms) : (blockDuration_ms - oneTimeTick_ms);
                }
                else
                {
                    // Interior block, full length as in Next.
                    currentBlockStartTime_ms = 0.0;
                    currentBlockEndTime_ms = blockDuration_ms - oneTimeTick_ms;
                }
                // Recomputed from the index that the branches above decremented or set.
                currentBlockStartTimeInTrace_ms = (currentBlockInTrace) * (blockDuration_ms);
            }

        }

        #region Iteration State

        /// <summary>
        /// True on the last block of the last trace, i.e. when currentBlock reaches
        /// totalBlocksToAcquire - 1. For 2 traces × 3 blocks this is block 5.
        /// </summary>
        public bool EndOfReplay
        {
            get { return (this.IsEmpty) ? (false) : (this.currentBlock >= (this.totalBlocksToAcquire - 1)); }
        }

        /// <summary>
        /// True when the global counter is at the start of a trace's share of blocks. With 3 blocks
        /// per trace these are blocks 0 and 3.
        /// </summary>
        public bool FirstBlockOfTrace
        {
            get { return (this.IsEmpty) ? (false) : (this.currentBlock % this.blocksPerTraceToAcquire == 0); }
        }

        public bool LastBlockOfTrace
        {
            // True on the last window block of a trace. With 3 blocks per trace these are blocks 2
            // and 5. With one block per trace it is true together with FirstBlockOfTrace on every
            // block.
            get { return (this.IsEmpty) ? (false) : (this.currentBlock % this.blocksPerTraceToAcquire == (this.blocksPerTraceToAcquire - 1)); }
        }

        public bool StartOfReplay
        {
            // Tests the global counter, so it is true only on the first block of the first trace.
            get { return (this.IsEmpty) ? (false) : (this.currentBlock == 0); }
        }

        public int CurrentBlock
        {
            get { return this.currentBlock; }
        }

        public int CurrentBlockAsOffsetFromTraceStart
        {
            // When blockDuration_ms is NaN, blocksPerTraceToAcquire is 0 and this reports 0
            // instead of the index derived from the NaN division.
            get { return (this.blocksPerTraceToAcquire == 0) ? (0) : this.currentBlockInTrace; }
        }

        public int CurrentTrace
        {
            get { return this.currentTrace; }
        }

        public double CurrentTraceStartTime_ms
        {
            // Converts the block start offset to trace time. The first block of a 600 ms window
            // gives 500 + 100 = 600.
            get { return this.currentBlockStartTimeInTrace_ms + this.currentBlockStartTime_ms; }
        }

        public double CurrentTraceEndTime_ms
        {
            // Inclusive trace-relative end. The last block of a window ending at 1800 ms gives
            // 1500 + 299.95 = 1799.95.
            get { return this.currentBlockStartTimeInTrace_ms + this.currentBlockEndTime_ms; }
        }

        public double CurrentBlockStartTime_ms
        {
            get { return this.currentBlockStartTime_ms; }
        }

        public double CurrentBlockEndTime_ms
        {
            get { return this.currentBlockEndTime_ms; }
        }

        public bool IsEmpty
        {
            get
            {
                // Requires every trace field to equal emptyTrace and every tested time field to be
                // NaN. When it is true, the four boundary flags all report false.
                return fromTrace == emptyTrace && toTrace == emptyTrace && currentTrace == emptyTrace && 
                    double.IsNaN(fromTime_ms) && double.IsNaN(toTime_ms) && double.IsNaN(currentBlockStartTime_ms) && double.IsNaN(currentBlockEndTime_ms);
            }
        }

        #endregion

        /// <summary>
        /// Count of traces in the window, not of traces in the recording.
        /// </summary>
        public int TotalTraces
        {
            get { return totalTracesToAcquire; }
        }

        public int TotalBlocks
        {
            get { return totalBlocksToAcquire; }
        }

        /// <summary>
        /// Whole-trace block count, which differs from the per-trace window count used for
        /// iteration.
        /// </summary>
        public int BlocksPerTrace
        {
            get { return blocksPerTrace; }
        }

        #region Helper Functions

        private double ComputeCurrentBlockStartTime_ms()
        {
            double remainder = Math.Floor((toTime_ms - fromTime_ms) / blockDuration_ms);
            return (remainder == 0.0) ? (fromTime_ms) : (remainder * blockDuration_ms);
        }

        private double ComputeCurrentBlockEndTime_ms()
        {
            if (IsNonNumeric(currentBlockStartTime_ms))
            {
                return double.NaN;
            }

            double retValue;
            double tempEndTime = toTime_ms - currentBlockStartTime_ms + oneTimeTick_ms; // add 1 tick
            if (tempEndTime > blockDuration_ms)
            {
                if (this.CurrentBlockAsOffsetFromTraceStart == 0)
                {
                    retValue = (currentBlockStartTime_ms + blockDuration_ms - oneTimeTick_ms); // we are at the start
                }
                else
                {
                    retValue = (currentBlockStartTime_ms + blockDuration_ms - oneTimeTick_ms);
                }
            }
            else
            {
                retValue = toTime_ms;
            }

            return Math.Round(retValue, 2);
        }

        private bool IsNonNumeric(double x)
        {
            // Treats NaN and both infinities alike. The constructor rejects a time limit for which
            // this is true.
            return double.IsNaN(x) || double.IsInfinity(x);
        }

        private bool AreBasicallyEqual(double x, double y)
        {
            return Math.Abs(x - y) < 0.0000000001;
        }

        #endregion Helper Functions

        /// <summary>
        /// Nested inside ReplayState so that the tests can read its private fields directly and
        /// check internal state after each step. All cases use 20 kHz, so one tick is 0.05 ms.
        /// </summary>
        [TestFixture]
        public class UnitTests
        {
            [Test]
            public void ReplayState_CreationTest()
            {
                ReplayState dummyState;
            
                // 100 to 2200 ms with 500 ms blocks: ceil(4.4) - floor(0.2) = 5 blocks. The window
                // starts 100 ms into block 0.
                dummyState = new ReplayState(0, 0, 100, 2200, 500, 2500, 20000);
                Assert.AreEqual(0, dummyState.currentTrace);
                Assert.AreEqual(1, dummyState.totalTracesToAcquire);
                Assert.AreEqual(5, dummyState.totalBlocksToAcquire);
                Assert.AreEqual(0, dummyState.currentBlock);
                Assert.AreEqual(100, dummyState.currentBlockStartTime_ms);
                Assert.AreEqual(499.95, dummyState.currentBlockEndTime_ms);
                
                // 100 to 1800 ms: ceil(3.6) - 0 = 4 blocks.
                dummyState = new ReplayState(0, 0, 100, 1800, 500, 2500, 20000);
                Assert.AreEqual(0, dummyState.currentTrace);
                Assert.AreEqual(1, dummyState.totalTracesToAcquire);
                Assert.AreEqual(4, dummyState.totalBlocksToAcquire);
                Assert.AreEqual(0, dummyState.currentBlock);
                Assert.AreEqual(100, dummyState.currentBlockStartTime_ms);
                Assert.AreEqual(499.95, dummyState.currentBlockEndTime_ms);
                
                // 600 to 1800 ms: 4 - 1 = 3 blocks. The start falls in block 1, so the in-block
                // offset is 600 - 500 = 100.
                dummyState = new ReplayState(0, 0, 600, 1800, 500, 2500, 20000);
                Assert.AreEqual(0, dummyState.currentTrace);
                Assert.AreEqual(1, dummyState.totalTracesToAcquire);
                Assert.AreEqual(3, dummyState.totalBlocksToAcquire);
                Assert.AreEqual(0, dummyState.currentBlock);
                Assert.AreEqual(100, dummyState.currentBlockStartTime_ms);
                Assert.AreEqual(499.95, dummyState.currentBlockEndTime_ms);

                // 100 to 300 ms fits in one block, so the first block ends at 300 - 0.05 = 299.95
                // instead of 499.95.
                dummyState = new ReplayState(0, 0, 100, 300, 500, 2500, 20000);
                Assert.AreEqual(0, dummyState.currentTrace);
                Assert.AreEqual(1, dummyState.totalTracesToAcquire);
                Assert.AreEqual(1, dummyState.totalBlocksToAcquire);
                Assert.AreEqual(0, dummyState.currentBlock);
                Assert.AreEqual(100, dummyState.currentBlockStartTime_ms);
                Assert.AreEqual(299.95, dummyState.currentBlockEndTime_ms);
            }

            [Test]
            public void ReplayState_Next_TestAll5Blocks2Traces()
            {
                // A full 0 to 2500 ms window gives 5 blocks per trace and 10 in total. Every block
                // is full length.
                ReplayState dummyState = new ReplayState(0, 1, 0, 2500, 500, 2500, 20000);

                Assert.AreEqual(0, dummyState.currentTrace);
                Assert.AreEqual(2, dummyState.totalTracesToAcquire);
                Assert.AreEqual(10, dummyState.totalBlocksToAcquire);
                Assert.AreEqual(0, dummyState.currentBlock);
                Assert.AreEqual(0, dummyState.currentBlockStartTime_ms);
                Assert.AreEqual(499.95, dummyState.currentBlockEndTime_ms);
                Assert.AreEqual(0.0, dummyState.currentBlockStartTimeInTrace_ms);
                dummyState.Next();
                
                Assert.AreEqual(0, dummyState.currentTrace);
                Assert.AreEqual(2, dummyState.totalTracesToAcquire);
                Assert.AreEqual(10, dummyState.totalBlocksToAcquire);
                Assert.AreEqual(1, dummyState.currentBlock);
                Assert.AreEqual(0, dummyState.currentBlockStartTime_ms);
                Assert.AreEqual(499.95, dummyState.currentBlockEndTime_ms);
                Assert.AreEqual(500, dummyState.currentBlockStartTimeInTrace_ms);
                dummyState.Next();
                dummyState.Next();
                dummyState.Next();
                Assert.AreEqual(0, dummyState.currentTrace);
                Assert.AreEqual(2, dummyState.totalTracesToAcquire);
                Assert.AreEqual(10, dummyState.totalBlocksToAcquire);
                Assert.AreEqual(4, dummyState.currentBlock);
                Assert.AreEqual(0, dummyState.currentBlockStartTime_ms);
                Assert.AreEqual(499.95, dummyState.currentBlockEndTime_ms);
                Assert.AreEqual(2000, dummyState.currentBlockStartTimeInTrace_ms);

                // The fifth Next makes the counter 5, a multiple of 5, so the state crosses into
                // trace 1 and restarts at block 0 of that trace.
                dummyState.Next();
                Assert.AreEqual(1, dummyState.currentTrace);
                Assert.AreEqual(2, dummyState.totalTracesToAcquire);
                Assert.AreEqual(10, dummyState.totalBlocksToAcquire);
                Assert.AreEqual(5, dummyState.currentBlock);
                Assert.AreEqual(0, dummyState.currentBlockStartTime_ms);
                Assert.AreEqual(499.95, dummyState.currentBlockEndTime_ms);
                Assert.AreEqual(0.0, dummyState.currentBlockStartTimeInTrace_ms);
            }

            [Test]
            public void ReplayState_Next_TestAll5BlocksWithOffset()
            {
                // Five blocks in one trace. The last one is cut short by toTime_ms.
                ReplayState dummyState = new ReplayState(0, 0, 100, 2200, 500, 2500, 20000);

                Assert.AreEqual(0, dummyState.currentTrace);
                Assert.AreEqual(1, dummyState.totalTracesToAcquire);
                Assert.AreEqual(5, dummyState.totalBlocksToAcquire);
                Assert.AreEqual(0, dummyState.currentBlock);
                Assert.AreEqual(100, dummyState.currentBlockStartTime_ms);
                Assert.AreEqual(499.95, dummyState.currentBlockEndTime_ms);
                Assert.AreEqual(0.0, dummyState.currentBlockStartTimeInTrace_ms);
                dummyState.Next();

                Assert.AreEqual(0, dummyState.currentTrace);
                Assert.AreEqual(1, dummyState.totalTracesToAcquire);
                Assert.AreEqual(5, dummyState.totalBlocksToAcquire);
                Assert.AreEqual(1, dummyState.currentBlock);
                Assert.AreEqual(0, dummyState.currentBlockStartTime_ms);
                Assert.AreEqual(499.95, dummyState.currentBlockEndTime_ms);
                Assert.AreEqual(500, dummyState.currentBlockStartTimeInTrace_ms);
                dummyState.Next();
                dummyState.Next();
                dummyState.Next();

                Assert.AreEqual(0, dummyState.currentTrace);
                Assert.AreEqual(1, dummyState.totalTracesToAcquire);
                Assert.AreEqual(5, dummyState.totalBlocksToAcquire);
                Assert.AreEqual(4, dummyState.currentBlock);
                Assert.AreEqual(0, dummyState.currentBlockStartTime_ms);
                // 2200 modulo 500 leaves 200, so the last block ends at 199.95.
                Assert.AreEqual(199.95, dummyState.currentBlockEndTime_ms);
                Assert.AreEqual(2000, dummyState.currentBlockStartTimeInTrace_ms);
                
            }

            [Test]
            public void ReplayState_Next_Test3InteriorBlocks()
            {
                // Three blocks starting in block 1 of the trace: in-trace starts 500, 1000 and
                // 1500.
                ReplayState dummyState = new ReplayState(0, 0, 600, 1800, 500, 2500, 20000);

                Assert.AreEqual(0, dummyState.currentTrace);
                Assert.AreEqual(1, dummyState.totalTracesToAcquire);
                Assert.AreEqual(3, dummyState.totalBlocksToAcquire);
                Assert.AreEqual(0, dummyState.currentBlock);
                Assert.AreEqual(100, dummyState.currentBlockStartTime_ms);
                Assert.AreEqual(499.95, dummyState.currentBlockEndTime_ms);
                Assert.AreEqual(500, dummyState.currentBlockStartTimeInTrace_ms);
                dummyState.Next();

                Assert.AreEqual(0, dummyState.currentTrace);
                Assert.AreEqual(1, dummyState.totalTracesToAcquire);
                Assert.AreEqual(3, dummyState.totalBlocksToAcquire);
                Assert.AreEqual(1, dummyState.currentBlock);
                Assert.AreEqual(0, dummyState.currentBlockStartTime_ms);
                Assert.AreEqual(499.95, dummyState.currentBlockEndTime_ms);
                Assert.AreEqual(1000, dummyState.currentBlockStartTimeInTrace_ms);
                dummyState.Next();

                Assert.AreEqual(0, dummyState.currentTrace);
                Assert.AreEqual(1, dummyState.totalTracesToAcquire);
                Assert.AreEqual(3, dummyState.totalBlocksToAcquire);
                Assert.AreEqual(2, dummyState.currentBlock);
                Assert.AreEqual(0, dummyState.currentBlockStartTime_ms);
                Assert.AreEqual(299.95, dummyState.currentBlockEndTime_ms);
                Assert.AreEqual(1500, dummyState.currentBlockStartTimeInTrace_ms);
                // The counter is already at totalBlocksToAcquire - 1, so this Next leaves every
                // field unchanged.
                dummyState.Next();

                Assert.AreEqual(0, dummyState.currentTrace);
                Assert.AreEqual(1, dummyState.totalTracesToAcquire);
                Assert.AreEqual(3, dummyState.totalBlocksToAcquire);
                Assert.AreEqual(2, dummyState.currentBlock);
                Assert.AreEqual(0, dummyState.currentBlockStartTime_ms);
                Assert.AreEqual(299.95, dummyState.currentBlockEndTime_ms);
                Assert.AreEqual(1500, dummyState.currentBlockStartTimeInTrace_ms);
            }

            [Test]
            public void ReplayState_Next_Test3InteriorBlocks2Traces()
            {
                // The same window over two traces gives 6 blocks.
                ReplayState dummyState = new ReplayState(0, 1, 600, 1800, 500, 2500, 20000);

                Assert.AreEqual(0, dummyState.currentTrace);
                Assert.AreEqual(2, dummyState.totalTracesToAcquire);
                Assert.AreEqual(6, dummyState.totalBlocksToAcquire);
                Assert.AreEqual(0, dummyState.currentBlock);
                Assert.AreEqual(100, dummyState.currentBlockStartTime_ms);
                Assert.AreEqual(499.95, dummyState.currentBlockEndTime_ms);
                Assert.AreEqual(500, dummyState.currentBlockStartTimeInTrace_ms);
                dummyState.Next();

                Assert.AreEqual(0, dummyState.currentTrace);
                Assert.AreEqual(2, dummyState.totalTracesToAcquire);
                Assert.AreEqual(6, dummyState.totalBlocksToAcquire);
                Assert.AreEqual(1, dummyState.currentBlock);
                Assert.AreEqual(0, dummyState.currentBlockStartTime_ms);
                Assert.AreEqual(499.95, dummyState.currentBlockEndTime_ms);
                Assert.AreEqual(1000, dummyState.currentBlockStartTimeInTrace_ms);
                dummyState.Next();

                Assert.AreEqual(0, dummyState.currentTrace);
                Assert.AreEqual(2, dummyState.totalTracesToAcquire);
                Assert.AreEqual(6, dummyState.totalBlocksToAcquire);
                Assert.AreEqual(2, dummyState.currentBlock);
                Assert.AreEqual(0, dummyState.currentBlockStartTime_ms);
                Assert.AreEqual(299.95, dummyState.currentBlockEndTime_ms);
                Assert.AreEqual(1500, dummyState.currentBlockStartTimeInTrace_ms);
                // Counter 3 is a multiple of 3, so the state crosses into trace 1 and returns to
                // the window start: offset 100 in block 1.
                dummyState.Next();
                
                Assert.AreEqual(1, dummyState.currentTrace);
                Assert.AreEqual(2, dummyState.totalTracesToAcquire);
                Assert.AreEqual(6, dummyState.totalBlocksToAcquire);
                Assert.AreEqual(3, dummyState.currentBlock);
                Assert.AreEqual(100, dummyState.currentBlockStartTime_ms);
                Assert.AreEqual(499.95, dummyState.currentBlockEndTime_ms);
                Assert.AreEqual(500, dummyState.currentBlockStartTimeInTrace_ms);
                dummyState.Next();
                
                Assert.AreEqual(1, dummyState.currentTrace);
                Assert.AreEqual(2, dummyState.totalTracesToAcquire);
                Assert.AreEqual(6, dummyState.totalBlocksToAcquire);
                Assert.AreEqual(4, dummyState.currentBlock);
                Assert.AreEqual(0, dummyState.currentBlockStartTime_ms);
                Assert.AreEqual(499.95, dummyState.currentBlockEndTime_ms);
                Assert.AreEqual(1000, dummyState.currentBlockStartTimeInTrace_ms);
                dummyState.Next();
                
                Assert.AreEqual(1, dummyState.currentTrace);
                Assert.AreEqual(2, dummyState.totalTracesToAcquire);
                Assert.AreEqual(6, dummyState.totalBlocksToAcquire);
                Assert.AreEqual(5, dummyState.currentBlock);
                Assert.AreEqual(0, dummyState.currentBlockStartTime_ms);
                Assert.AreEqual(299.95, dummyState.currentBlockEndTime_ms);
                Assert.AreEqual(1500, dummyState.currentBlockStartTimeInTrace_ms);
            }

            [Test]
            public void ReplayState_Next_TestToFromInOneBlock2Traces()
            {
                // One block per trace. Each Next therefore changes trace and keeps the same 100 to
                // 299.95 offsets.
                ReplayState dummyState = new ReplayState(0, 1, 100, 300, 500, 1000, 20000);

                Assert.AreEqual(0, dummyState.currentTrace);
                Assert.AreEqual(2, dummyState.totalTracesToAcquire);
                Assert.AreEqual(2, dummyState.totalBlocksToAcquire);
                Assert.AreEqual(0, dummyState.currentBlock);
                Assert.AreEqual(100, dummyState.currentBlockStartTime_ms);
                Assert.AreEqual(299.95, dummyState.currentBlockEndTime_ms);
                Assert.AreEqual(0.0, dummyState.currentBlockStartTimeInTrace_ms);
                
                dummyState.Next();

                Assert.AreEqual(1, dummyState.currentTrace);
                Assert.AreEqual(2, dummyState.totalTracesToAcquire);
                Assert.AreEqual(2, dummyState.totalBlocksToAcquire);
                Assert.AreEqual(1, dummyState.currentBlock);
                Assert.AreEqual(100, dummyState.currentBlockStartTime_ms);
                Assert.AreEqual(299.95, dummyState.currentBlockEndTime_ms);
                Assert.AreEqual(0.0, dummyState.currentBlockStartTimeInTrace_ms);
            }

            [Test]
            public void ReplayState_Previous_Test3InteriorBlocks2Traces()
            {
                // Steps forward into trace 1, then back across the boundary and down to block 0.
                ReplayState dummyState = new ReplayState(0, 1, 600, 1800, 500, 2500, 20000);

                Assert.AreEqual(0, dummyState.currentTrace);
                Assert.AreEqual(2, dummyState.totalTracesToAcquire);
                Assert.AreEqual(6, dummyState.totalBlocksToAcquire);
                Assert.AreEqual(0, dummyState.currentBlock);
                Assert.AreEqual(100, dummyState.currentBlockStartTime_ms);
                Assert.AreEqual(499.95, dummyState.currentBlockEndTime_ms);
                Assert.AreEqual(500, dummyState.currentBlockStartTimeInTrace_ms);
                dummyState.Next();

                Assert.AreEqual(0, dummyState.currentTrace);
                Assert.AreEqual(2, dummyState.totalTracesToAcquire);
                Assert.AreEqual(6, dummyState.totalBlocksToAcquire);
                Assert.AreEqual(1, dummyState.currentBlock);
                Assert.AreEqual(0, dummyState.currentBlockStartTime_ms);
                Assert.AreEqual(499.95, dummyState.currentBlockEndTime_ms);
                Assert.AreEqual(1000, dummyState.currentBlockStartTimeInTrace_ms);
                dummyState.Next();

                Assert.AreEqual(0, dummyState.currentTrace);
                Assert.AreEqual(2, dummyState.totalTracesToAcquire);
                Assert.AreEqual(6, dummyState.totalBlocksToAcquire);
                Assert.AreEqual(2, dummyState.currentBlock);
                Assert.AreEqual(0, dummyState.currentBlockStartTime_ms);
                Assert.AreEqual(299.95, dummyState.currentBlockEndTime_ms);
                Assert.AreEqual(1500, dummyState.currentBlockStartTimeInTrace_ms);
                dummyState.Next();
                
                Assert.AreEqual(1, dummyState.currentTrace);
                Assert.AreEqual(2, dummyState.totalTracesToAcquire);
                Assert.AreEqual(6, dummyState.totalBlocksToAcquire);
                Assert.AreEqual(3, dummyState.currentBlock);
                Assert.AreEqual(100, dummyState.currentBlockStartTime_ms);
                Assert.AreEqual(499.95, dummyState.currentBlockEndTime_ms);
                Assert.AreEqual(500, dummyState.currentBlockStartTimeInTrace_ms);

                // Counter 2 leaves remainder 2 = 3 - 1, so the state returns to trace 0 at
                // in-trace block (int)3.6 = 3, ending at 299.95.
                dummyState.Previous();

                Assert.AreEqual(0, dummyState.currentTrace);
                Assert.AreEqual(2, dummyState.totalTracesToAcquire);
                Assert.AreEqual(6, dummyState.totalBlocksToAcquire);
                Assert.AreEqual(2, dummyState.currentBlock);
                Assert.AreEqual(0, dummyState.currentBlockStartTime_ms);
                Assert.AreEqual(299.95, dummyState.currentBlockEndTime_ms);
                Assert.AreEqual(1500, dummyState.currentBlockStartTimeInTrace_ms);

                dummyState.Previous();

                Assert.AreEqual(0, dummyState.currentTrace);
                Assert.AreEqual(2, dummyState.totalTracesToAcquire);
                Assert.AreEqual(6, dummyState.totalBlocksToAcquire);
                Assert.AreEqual(1, dummyState.currentBlock);
                Assert.AreEqual(0, dummyState.currentBlockStartTime_ms);
                Assert.AreEqual(499.95, dummyState.currentBlockEndTime_ms);
                Assert.AreEqual(1000, dummyState.currentBlockStartTimeInTrace_ms);
                
                dummyState.Previous();
                
                Assert.AreEqual(0, dummyState.currentTrace);
                Assert.AreEqual(2, dummyState.totalTracesToAcquire);
                Assert.AreEqual(6, dummyState.totalBlocksToAcquire);
                Assert.AreEqual(0, dummyState.currentBlock);
                Assert.AreEqual(100, dummyState.currentBlockStartTime_ms);
                Assert.AreEqual(499.95, dummyState.currentBlockEndTime_ms);
                Assert.AreEqual(500, dummyState.currentBlockStartTimeInTrace_ms);
            }

            [Test]
            public void ReplayState_Prev_TestAll5Blocks2Traces()
            {
                // Full-length blocks stepped forward into trace 1 and back again.
                ReplayState dummyState = new ReplayState(0, 1, 0, 2500, 500, 2500, 20000);

                Assert.AreEqual(0, dummyState.currentTrace);
                Assert.AreEqual(2, dummyState.totalTracesToAcquire);
                Assert.AreEqual(10, dummyState.totalBlocksToAcquire);
                Assert.AreEqual(0, dummyState.currentBlock);
                Assert.AreEqual(0, dummyState.currentBlockStartTime_ms);
                Assert.AreEqual(499.95, dummyState.currentBlockEndTime_ms);
                Assert.AreEqual(0.0, dummyState.currentBlockStartTimeInTrace_ms);
                dummyState.Next();

                Assert.AreEqual(0, dummyState.currentTrace);
                Assert.AreEqual(2, dummyState.totalTracesToAcquire);
                Assert.AreEqual(10, dummyState.totalBlocksToAcquire);
                Assert.AreEqual(1, dummyState.currentBlock);
                Assert.AreEqual(0, dummyState.currentBlockStartTime_ms);
                Assert.AreEqual(499.95, dummyState.currentBlockEndTime_ms);
                Assert.AreEqual(500, dummyState.currentBlockStartTimeInTrace_ms);
                dummyState.Next();
                dummyState.Next();
                dummyState.Next();
                Assert.AreEqual(0, dummyState.currentTrace);
                Assert.AreEqual(2, dummyState.totalTracesToAcquire);
                Assert.AreEqual(10, dummyState.totalBlocksToAcquire);
                Assert.AreEqual(4, dummyState.currentBlock);
                Assert.AreEqual(0, dummyState.currentBlockStartTime_ms);
                Assert.AreEqual(499.95, dummyState.currentBlockEndTime_ms);
                Assert.AreEqual(2000, dummyState.currentBlockStartTimeInTrace_ms);

                dummyState.Next();
                Assert.AreEqual(1, dummyState.currentTrace);
                Assert.AreEqual(2, dummyState.totalTracesToAcquire);
                Assert.AreEqual(10, dummyState.totalBlocksToAcquire);
                Assert.AreEqual(5, dummyState.currentBlock);
                Assert.AreEqual(0, dummyState.currentBlockStartTime_ms);
                Assert.AreEqual(499.95, dummyState.currentBlockEndTime_ms);
                Assert.AreEqual(0.0, dummyState.currentBlockStartTimeInTrace_ms);

                // Back in trace 0: 2500 is on a block boundary, so the last block is index 5 - 1 =
                // 4, starting 2000 ms into the trace.
                dummyState.Previous();
                Assert.AreEqual(0, dummyState.currentTrace);
                Assert.AreEqual(2, dummyState.totalTracesToAcquire);
                Assert.AreEqual(10, dummyState.totalBlocksToAcquire);
                Assert.AreEqual(4, dummyState.currentBlock);
                Assert.AreEqual(0, dummyState.currentBlockStartTime_ms);
                Assert.AreEqual(499.95, dummyState.currentBlockEndTime_ms);
                Assert.AreEqual(2000, dummyState.currentBlockStartTimeInTrace_ms);

                dummyState.Previous();
                dummyState.Previous();
                dummyState.Previous();
                Assert.AreEqual(0, dummyState.currentTrace);
                Assert.AreEqual(2, dummyState.totalTracesToAcquire);
                Assert.AreEqual(10, dummyState.totalBlocksToAcquire);
                Assert.AreEqual(1, dummyState.currentBlock);
                Assert.AreEqual(0, dummyState.currentBlockStartTime_ms);
                Assert.AreEqual(499.95, dummyState.currentBlockEndTime_ms);
                Assert.AreEqual(500, dummyState.currentBlockStartTimeInTrace_ms);

            }

            [Test]
            public void ReplayState_Previous_TestToFromInOneBlock2Traces()
            {
                // A single-block window is stepped forward into trace 1 and back.
                ReplayState dummyState = new ReplayState(0, 1, 100, 300, 500, 500, 20000);

                Assert.AreEqual(0, dummyState.currentTrace);
                Assert.AreEqual(2, dummyState.totalTracesToAcquire);
                Assert.AreEqual(2, dummyState.totalBlocksToAcquire);
                Assert.AreEqual(0, dummyState.currentBlock);
                Assert.AreEqual(100, dummyState.currentBlockStartTime_ms);
                Assert.AreEqual(299.95, dummyState.currentBlockEndTime_ms);
                Assert.AreEqual(0.0, dummyState.currentBlockStartTimeInTrace_ms);
                
                dummyState.Next();

                Assert.AreEqual(1, dummyState.currentTrace);
                Assert.AreEqual(2, dummyState.totalTracesToAcquire);
                Assert.AreEqual(2, dummyState.totalBlocksToAcquire);
                Assert.AreEqual(1, dummyState.currentBlock);
                Assert.AreEqual(100, dummyState.currentBlockStartTime_ms);
                Assert.AreEqual(299.95, dummyState.currentBlockEndTime_ms);
                Assert.AreEqual(0.0, dummyState.currentBlockStartTimeInTrace_ms);

                // With one block per trace, counter 0 satisfies the last-block test. The state
                // returns to trace 0 with the window start offset of 100.
                dummyState.Previous();
                Assert.AreEqual(0, dummyState.currentTrace);
                Assert.AreEqual(2, dummyState.totalTracesToAcquire);
                Assert.AreEqual(2, dummyState.totalBlocksToAcquire);
                Assert.AreEqual(0, dummyState.currentBlock);
                Assert.AreEqual(100, dummyState.currentBlockStartTime_ms);
                Assert.AreEqual(299.95, dummyState.currentBlockEndTime_ms);
                Assert.AreEqual(0.0, dummyState.currentBlockStartTimeInTrace_ms);
            }
        }
    }
}
