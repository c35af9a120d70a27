/*
 * Turns incoming multi-channel voltage blocks into per-channel measurement series and forwards
 * them downstream. ReceiveDataPacket joins the Data blocks of a trace in concatFifo, optionally
 * averages traces in aveFifo, filters by stimulation step, clones the settings and calls
 * DoFeatureExtraction. That method hands each configured measure to a Compute method, which turns
 * cursor times into clamped sample indices and appends one value per active channel to
 * measuresData, and also to shiftedMeasuresData when Shift_ms is nonzero. ReceiveDataPacket then
 * updates phase markers, queues the block for display and fires a TypeCumulativeEPMeasuresData
 * packet. ssLock guards settings; dataLock guards the measure containers, the display FIFO and
 * marker edits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Tools.Math;
using NationalInstruments.DAQmx;
using NationalInstruments.Analysis.Math;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// Consumer node in the processing chain: it receives packets through ReceiveDataPacket and
    /// emits results with FirePacketReady. Its Init overrides clear what a run accumulated, and its
    /// public send methods let the UI re-emit results without new data.
    /// </summary>
    public class ExtractEPMeasuresNode : BaseConsumerNode
    {
        // --------------------------------------------------
        // MEMBERS
        // --------------------------------------------------

        private ExtractEPMeasuresSettings snapshotSettings;

        /// <summary>
        /// Unshifted series, with one value appended per active channel per measure per measured
        /// block. It stays null until the first Data block is measured. InitOnStartFromStop and
        /// InitOnStepFwdFromStop set it back to null, so it is rebuilt with the channel and measure
        /// counts in force at that time.
        /// </summary>
        private CumulativeEPMeasuresData measuresData;
        /// <summary>
        /// Same layout as measuresData, but filled from cursors moved by Shift_ms. It is created
        /// only when Shift_ms is nonzero, so it can stay null for a whole run and then goes into
        /// the payload as null.
        /// </summary>
        private CumulativeEPMeasuresData shiftedMeasuresData;
        
        /// <summary>
        /// Last payload built by ReceiveDataPacket, SendPacket or SendDirtyPacket; each of them
        /// replaces it under dataLock just before firing.
        /// </summary>
        public TypeCumulativeEPMeasuresData typeMeasuresData;
        /// <summary>
        /// Channel mask for the current block: the block's active channels ANDed with the export
        /// selection. It goes into every payload and is reused by SendPacket and SendDirtyPacket.
        /// </summary>
        private bool[] tmpActiveChannels;

        /// <summary>
        /// Guards measuresData, shiftedMeasuresData, med64DataFifo and phase-marker appends and
        /// moves. The Compute methods take it again while DoFeatureExtraction already holds it;
        /// Monitor locks are reentrant on one thread, so this nesting does not block.
        /// </summary>
        public object dataLock = new object();

        /// <summary>
        /// Live settings the UI can change. This node takes ssLock around most multi-field reads
        /// and writes of it, and measurement works on a clone taken once per packet.
        /// </summary>
        public ExtractEPMeasuresSettings settings = new ExtractEPMeasuresSettings();
        /// <summary>
        /// Guards settings, including its PhaseMarkersList reference and the UpdateDownstream and
        /// NewMarker flags.
        /// </summary>
        public object ssLock = new object();

        /// <summary>
        /// Queue of recent blocks that the display draws from. DisplayEPMeasures derives its size
        /// from TraceDuration_ms, and the UI reads it through Med64DataFifo_ref.
        /// </summary>
        private Med64DataFifo med64DataFifo = new Med64DataFifo();
        /// <summary>
        /// Block currently being processed; after joining or averaging it holds the joined or
        /// averaged block. SendPacket and SendDirtyPacket read its session start time and storage
        /// prefix and refuse to send while it is null.
        /// </summary>
        private TypeMed64Data med64Data;

        /// <summary>
        /// Stimulation step history sent with every payload. Each processed packet appends
        /// NumTracesAveraged entries from StepsInMultiCompound plus one StimulationStep entry; only
        /// the Init methods clear it.
        /// </summary>
        private List<int> traceStimParadigms = new List<int>();

        /// <summary>
        /// When set, the next processed packet moves the last phase marker to that block's time,
        /// block number and trace number and then clears the flag. SendDirtyPacket and the Init
        /// methods clear it too.
        /// </summary>
        private bool moveLastMarker = false;

        /// <summary>
        /// Starting limit for both FIFOs; ReceiveDataPacket replaces each limit before the limit is
        /// compared.
        /// </summary>
        private uint fifoMaxLength = new uint();
        /// <summary>
        /// Collects the Data blocks of one trace; it is cleared at each first block and joined into
        /// one block when the last block arrives.
        /// </summary>
        private DataBlockFifo concatFifo;
        /// <summary>
        /// Collects processed traces for averaging; its limit follows NumTracesAveraged, and
        /// CleanupOnStop empties it.
        /// </summary>
        private DataBlockFifo aveFifo;
        
        // --------------------------------------------------
        // METHODS
        // --------------------------------------------------
        public ExtractEPMeasuresNode(Node node, Protocol protocol)
            : base(node, protocol)
        {
            // The settings take the protocol's own PhaseMarkersList reference, so markers appended
            // through settings.PhaseMarkersList land in the protocol's list, and edits made
            // through protocol are seen here.
            lock (ssLock)
            {
                settings.PhaseMarkersList = protocol.PhaseMarkersList;
                settings.Protocol = protocol;
            }

            // A limit of 1 is only a starting value: concatFifo gets its real limit at the first
            // block of each trace, and aveFifo at each averaged packet.
            fifoMaxLength = 1;
            concatFifo = new DataBlockFifo(fifoMaxLength);
            aveFifo = new DataBlockFifo(fifoMaxLength);
        }

        /// <summary>
        /// Runs once per incoming block. Output is produced only on calls where the trace is
        /// complete or the join buffer is full and, with averaging on, the average buffer is full;
        /// earlier calls return after buffering.
        /// </summary>
        public override void ReceiveDataPacket(object sender, DataPacketEventArgs dpea)
        {
            // A packet without data is ignored without error.
            if(null == dpea.Data)
            {
               return;
            }

            // Typecast the data
            if (dpea.Data is TypeMed64Data)
            {
                med64Data = (TypeMed64Data)dpea.Data;
            }
            else
            {
                // Any other payload type throws instead of being skipped.
                throw PDebug.Ex(this, "Data type mismatch");
            }

            if (med64Data.BlockInfo.IsFirstBlockOfTrace)
            {
                // Drops blocks left from an unfinished trace before the limit below is recomputed.
                // For example, TraceDuration_ms 1000, BlockDuration_ms 500 and
                // BufferBlockDuration_ms 22 give ceiling(1000 / 478) = 3 blocks.
                concatFifo.Clear();

                // Due to NaN's associated with the transition from BufferBlock to Data, 
                // a 500ms block will only yield 478ms of clean data. To get the real buffer 
                // length, we compute the necessary length that finally permits concatenation
                // of at least TraceDuration_ms clean data

                concatFifo.BufferLimit = (uint)System.Math.Ceiling((double)med64Data.BlockInfo.TraceDuration_ms / 
                                                                    (double)(med64Data.BlockInfo.BlockDuration_ms - med64Data.BlockInfo.BufferBlockDuration_ms));
            }

            // Only Data blocks are buffered for joining; other block types continue through the
            // method as they arrived.
            if (med64Data.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.Data)
            {
                concatFifo.InsertAtEnd(med64Data);
            }

            // When theDataBlockInfo.IsLastBlockOfTrace is true, concatFifo will have reached
            // its max size
            if (false == med64Data.BlockInfo.IsLastBlockOfTrace)
            {
                // A trace that is not finished returns here until the buffer reaches its limit.
                // Once the limit is reached, processing continues with the current single block,
                // not a joined one.
                if (concatFifo.BufferLength < concatFifo.BufferLimit)
                {
                    return;
                }
            }
            else
            {
                // On the last block of the trace, the buffered blocks replace the current block as
                // one joined block, so the measures see the whole trace.
                med64Data = concatFifo.ConcatenateBlocks();
            }

            // Time, block number, loop and step are read before averaging can replace med64Data,
            // so these bookkeeping values come from the newest block rather than from whatever the
            // averaged block carries.
            double blockStartTime_sec = med64Data.BlockInfo.TraceStartOffset.TotalSeconds;
            int blockNumber = med64Data.BlockInfo.BlockNumber;
            int stimLoop = med64Data.BlockInfo.StimulationLoop;
            int stimStep = med64Data.BlockInfo.StimulationStep;

            // A WhichToShow of 8 lets every step through. Any other value keeps only blocks whose
            // StimulationStep equals it; for example, WhichToShow 2 drops a step-3 block here,
            // before averaging.
            if (8 != settings.WhichToShow)
            {
                if (stimStep != settings.WhichToShow)
                {
                    return;
                }
            }

            // The limit is reapplied on every packet, so a changed NumTracesAveraged takes effect
            // at once. With 4, for example, the first three qualifying traces only fill the buffer
            // and return, and the fourth continues with the average of the buffered traces.
            if (true == settings.AveragingOn)
            {
                lock (ssLock)
                {
                    aveFifo.BufferLimit = (uint)settings.NumTracesAveraged;
                }

                // Non-Data blocks are not added, but they still reach the count check below.
                if (med64Data.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.Data)
                {
                    aveFifo.InsertAtEnd(med64Data);
                }

                if (aveFifo.BufferLength < aveFifo.BufferLimit)
                {
                    return;
                }

                med64Data = aveFifo.Average();
            }

            lock (ssLock)
            {
                // Publishes the newest block's position for the UI under ssLock.
                settings.CurrentBlockNumber = blockNumber;
                settings.CurrentBlockTime_secs = blockStartTime_sec;

                int traceNum = med64Data.BlockInfo.TraceNumber;
                // Runs even with averaging off, once per NumTracesAveraged. With TraceNumber 10
                // and 3 traces, it appends StepsInMultiCompound[0..2] and leaves
                // CurrentTraceNumber at 12. StepsInMultiCompound needs at least NumTracesAveraged
                // entries.
                for (int i = 0; i < settings.NumTracesAveraged; i++)
                {
                    traceStimParadigms.Add(med64Data.BlockInfo.StepsInMultiCompound[i]);

                    settings.CurrentTraceNumber = traceNum + i;
                }

                // if there are no measures, do nothing
                if (0 == settings.MyMeasures.NumMeasures)
                {
                    return;
                }
            }

            // A channel is measured and exported only if the block marks it active and its export
            // is enabled; a channel that is active but has export set to false drops out.
            tmpActiveChannels = med64Data.BlockInfo.ActiveChannels_cpy;
            for (int i = 0; i < tmpActiveChannels.Length; i++)
            {
                tmpActiveChannels[i] = tmpActiveChannels[i] && settings.ActiveChannelExports_ref[i];
            }
            // The combined mask is written into the live settings before cloning, so the snapshot
            // carries the same mask that goes into the payload.
            lock (ssLock)
            {
                settings.ActiveChannels_cpy = tmpActiveChannels;
                // Extraction, display and the payload all use this one clone, so they work from the
                // same settings for this packet.
                snapshotSettings = (ExtractEPMeasuresSettings)settings.Clone();
            }

            // Only Data blocks are measured; other block types still update markers and the
            // display and still produce a downstream packet.
            if (med64Data.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.Data)
            {
                DoFeatureExtraction(med64Data, snapshotSettings);  // main feature extraction code
            }

            // The marker list reference is fetched under ssLock and then used outside it; appends
            // and moves on the list are done under dataLock instead.
            PhaseMarkers phaseMarkersSnapshot;
            lock (ssLock)
            {
                phaseMarkersSnapshot = settings.PhaseMarkersList;
            }

            // All of this logic requires revision. In the Baseline case for individual (not continuous/session) acquisition,
            // we need the first marker to be stepZero and not just the first step
            if (((0 == stimStep) && (1 == stimLoop)) || ((-1 == stimStep) && (0 == med64Data.BlockInfo.TraceNumber)))
            {
                // Yes, this can be a problem in continuous numbering session mode. Below is the explanation and temp fix
                // In continuous numbering mode, when we save settings for protocol file, this code is inadverdently executing
                // because SS changes from Idle to RecordPaused; SS is RecordPaused for several consecutive data packets, and the one packet 
                // received at the trace-loop index-zero is adding another marker; fixed for now: Only delete all phases if 
                // marker there's no current protocol being excited
                if (false == protocol.HasSteppableProducer)
                {
                    // This branch is reached for step 0 of loop 1, or for step -1 at trace 0.
                    // Phases are cleared only when the protocol has no steppable producer, so a
                    // running stepped protocol keeps its markers.
                    protocol.DeleteAllPhases();
                }

                // A Baseline marker is added only to an empty list, so repeated baseline blocks,
                // or a list kept by a steppable protocol, get no second one. The marker's time,
                // block and trace come from this block.
                if (0 == phaseMarkersSnapshot.List.Count)
                {
                    lock (dataLock)
                    {   // for thread-safety, the construction and Append of the marker should be atomic w.r.t. ns changes
                        phaseMarkersSnapshot.Append(new PhaseMarkers.PhaseMarker(blockStartTime_sec,
                                 blockNumber, med64Data.BlockInfo.TraceNumber, "Baseline"));
                    }
                }
            }

            lock (dataLock)
            {
                // A pending move repositions the last marker to this block and is consumed, so it
                // applies once.
                if (moveLastMarker)
                {
                    phaseMarkersSnapshot.MoveLastMarker(blockStartTime_sec, blockNumber, med64Data.BlockInfo.TraceNumber);
                    moveLastMarker = false;
                }
            }
            // Called for every block that reaches this point, measured or not; the display queue
            // rejects a block it already holds.
            DisplayEPMeasures(med64Data, snapshotSettings);

            // Appends this packet's step after the NumTracesAveraged entries above, so each
            // processed packet adds NumTracesAveraged + 1 entries.
            traceStimParadigms.Add(med64Data.BlockInfo.StimulationStep);

            // No more editing will be done to the downstream structures, so we need to
            // copy the structures

            bool holdUpdateDownstream;
            // UpdateDownstream is read and reset together under ssLock, so a pending request is
            // carried by this packet only.
            lock (ssLock)
            {
                holdUpdateDownstream = settings.UpdateDownstream;
                settings.UpdateDownstream = false;
            }

            lock (dataLock)
            {
                // Built under dataLock so no Init method can null the measure containers while
                // they are handed over; shiftedMeasuresData may be null when Shift_ms has stayed
                // zero.
                typeMeasuresData = new TypeCumulativeEPMeasuresData(
                                    measuresData,
                                    shiftedMeasuresData,
                                    snapshotSettings,
                                    phaseMarkersSnapshot,
                                    med64Data.BlockInfo.SessionStartTime,
                                    med64Data.BlockInfo.StorageNamePrefix, tmpActiveChannels,
                                    traceStimParadigms, holdUpdateDownstream);
            }

            DataPacketEventArgs newDpea = new DataPacketEventArgs(typeMeasuresData);
            // Fired outside both locks, so receivers run without this node's locks held.
            FirePacketReady(newDpea);
        }

        protected override void CleanupOnStop()
        {
            // Only the averaging buffer is emptied, so a partial average does not carry into the
            // next run; concatFifo is cleared at the next trace's first block instead.
            aveFifo.Clear();
        }

        /// <summary>
        /// Queues the data block for display and refreshes the UI
        /// </summary>
        /// <param name="med64Data">Contains the medLab DataAndInfo struct</param>
        private void DisplayEPMeasures(TypeMed64Data med64Data, ExtractEPMeasuresSettings snapshotSettings)
        {
            // A null block is ignored.
            if (null == med64Data)
            {
                return;
            }

            int fifoSize;
            lock (dataLock)
            {
                // The FIFO length is one slot per whole 500 ms of trace, with at least one slot:
                // 300 ms gives 1, 1200 ms gives 2 and 1500 ms gives 3.
                if (snapshotSettings.TraceDuration_ms < 500)
                {
                    fifoSize = 1;
                }
                else
                {
                    fifoSize = snapshotSettings.TraceDuration_ms / 500;
                }

                // A size change drops every queued block before resizing, so blocks queued under a
                // different trace duration are not shown with the new ones.
                if(med64DataFifo.Size != fifoSize)
                {
                    med64DataFifo.Clear();
                    med64DataFifo.Size = fifoSize;
                }

                // A block that is already queued is not added again, so re-sent blocks do not
                // appear twice.
                if (false == med64DataFifo.BlockIsInFifo(med64Data))
                {
                    // Backward blocks are queued at the front, and Data or ForwardOld blocks at
                    // the back. Any other block type throws, and the lock statement releases
                    // dataLock as the exception leaves.
                    if (med64Data.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.Backward)
                    {
                        med64DataFifo.AddToStart(med64Data);
                    }
                    else if ((med64Data.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.Data) ||
                             (med64Data.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.ForwardOld))
                    {
                        med64DataFifo.AddToEnd(med64Data);
                    }
                    else
                    {
                        throw PDebug.Ex(this, "Invalid block type");
                    }
                }
            }//end of lock

            // The refresh is requested after dataLock is released, so the display runs without
            // this node's data lock held.
            iNodeUi.UpdateDisplay();

            lock (dataLock)
            {
                med64Data = null; // tempting to keep it but prudence says careful w/ REF
            }
        }

        // ---------------------------------------------
        // FEATURE EXTRACTION
        // ---------------------------------------------

        private void DoFeatureExtraction(TypeMed64Data med64Data, ExtractEPMeasuresSettings settingsSnapshot)
        {
            // A null block produces no measures.
            if (null == med64Data)
            {
                return;
            }

            // A nonpositive block duration throws before any container is created.
            if (med64Data.BlockInfo.BlockDuration_ms <= 0)
            {
                throw PDebug.Ex(this, "med64Data.SampleBlockDuration_ms" + med64Data.BlockInfo.BlockDuration_ms);
            }

            int numMeasures;
            lock (dataLock)
            {
                // Created lazily from the snapshot's channel and measure counts; once built, it
                // keeps those sizes until an Init method sets it back to null.
                if (measuresData == null)
                    measuresData = new CumulativeEPMeasuresData(settingsSnapshot.NumChannels, settingsSnapshot.MyMeasures.NumMeasures);
            }

            lock(dataLock)
            {
                // The shifted container is created the first time a nonzero Shift_ms is seen, and
                // it is kept afterwards even if the shift returns to zero.
                if (settingsSnapshot.Shift_ms != 0 && shiftedMeasuresData == null)
                {
                    shiftedMeasuresData = new CumulativeEPMeasuresData(settingsSnapshot.NumChannels, settingsSnapshot.MyMeasures.NumMeasures);
                }

                // The whole loop runs under dataLock, so SendPacket cannot build a payload from a
                // block that is measured on only some measures.
                numMeasures = settingsSnapshot.MyMeasures.NumMeasures;
                // Each measure index is also that measure's slot in the containers, so
                // selectedMeasure is passed through to Add and to CalcPercentageChange.
                for (int selectedMeasure = 0; selectedMeasure < numMeasures; selectedMeasure++)
                {
                    // 1 Amplitude Measurements
                    switch (settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).Type)
                    {
                        // Plain measures: the first call stores the value at the user's cursors.
                        // With a nonzero Shift_ms, a second call stores the value at cursors moved
                        // by Shift_ms into shiftedMeasuresData, and null as the last argument
                        // keeps that value unchanged.
                        case EPMeasures.MeasureTypes.AmplitudePeakToPeak:
                            ComputeAmplitudePeakToPeak(med64Data, settingsSnapshot, selectedMeasure, measuresData, 0, null);
                            if(settingsSnapshot.Shift_ms != 0) 
                                ComputeAmplitudePeakToPeak(med64Data, settingsSnapshot, selectedMeasure, shiftedMeasuresData, settingsSnapshot.Shift_ms, null);
                            break;
                        case EPMeasures.MeasureTypes.AmplitudeMaximum:
                            ComputeAmplitudeAbsoluteMaximum(med64Data, settingsSnapshot, selectedMeasure, measuresData, 0, null);
                            if (settingsSnapshot.Shift_ms != 0)
                                ComputeAmplitudeAbsoluteMaximum(med64Data, settingsSnapshot, selectedMeasure, shiftedMeasuresData, settingsSnapshot.Shift_ms, null);
                            break;
                        case EPMeasures.MeasureTypes.AmplitudeMinimum:
                            ComputeAmplitudeAbsoluteMinimum(med64Data, settingsSnapshot, selectedMeasure, measuresData, 0, null);
                            if(settingsSnapshot.Shift_ms != 0)
                                ComputeAmplitudeAbsoluteMinimum(med64Data, settingsSnapshot, selectedMeasure, shiftedMeasuresData, settingsSnapshot.Shift_ms, null);
                            break;
                        case EPMeasures.MeasureTypes.TimeOfAmplitudeMaximum:
                            ComputeTimeOfAmplitudeAbsoluteMaximum(med64Data, settingsSnapshot, selectedMeasure, measuresData, 0, null);
                            if (settingsSnapshot.Shift_ms != 0)
                                ComputeTimeOfAmplitudeAbsoluteMaximum(med64Data, settingsSnapshot, selectedMeasure, shiftedMeasuresData, settingsSnapshot.Shift_ms, null);
                            break;
                        case EPMeasures.MeasureTypes.TimeOfAmplitudeMinimum:
                            ComputeTimeOfAmplitudeAbsoluteMinimum(med64Data, settingsSnapshot, selectedMeasure, measuresData, 0, null);
                            if (settingsSnapshot.Shift_ms != 0)
                                ComputeTimeOfAmplitudeAbsoluteMinimum(med64Data, settingsSnapshot, selectedMeasure, shiftedMeasuresData, settingsSnapshot.Shift_ms, null);
                            break;
                        case EPMeasures.MeasureTypes.TimeFromMaximumToHalfMaximum:
                            ComputeTimeFromMaximumToHalfMaximum(med64Data, settingsSnapshot, selectedMeasure, measuresData, 0, null);
                            if (settingsSnapshot.Shift_ms != 0)
                                ComputeTimeFromMaximumToHalfMaximum(med64Data, settingsSnapshot, selectedMeasure, shiftedMeasuresData, settingsSnapshot.Shift_ms, null);
                            break;
                        case EPMeasures.MeasureTypes.TimeFromMinimumToHalfMinimum:
                            ComputeTimeFromMinimumToHalfMinimum(med64Data, settingsSnapshot, selectedMeasure, measuresData, 0, null);
                            if (settingsSnapshot.Shift_ms != 0)
                                ComputeTimeFromMinimumToHalfMinimum(med64Data, settingsSnapshot, selectedMeasure, shiftedMeasuresData, settingsSnapshot.Shift_ms, null);
                            break;

                        // 2 Area Measurements
                        case EPMeasures.MeasureTypes.AreaAbsolute:
                            ComputeArea(med64Data, settingsSnapshot, selectedMeasure, measuresData, 0, null);
                            if (settingsSnapshot.Shift_ms != 0)
                                ComputeArea(med64Data, settingsSnapshot, selectedMeasure, shiftedMeasuresData, settingsSnapshot.Shift_ms, null);
                            break;
                        case EPMeasures.MeasureTypes.AreaPopSpike:
                            ComputeAreaPopSpike(med64Data, settingsSnapshot, selectedMeasure, measuresData, 0, null);
                            if (settingsSnapshot.Shift_ms != 0)
                                ComputeAreaPopSpike(med64Data, settingsSnapshot, selectedMeasure, shiftedMeasuresData, settingsSnapshot.Shift_ms, null);
                            break;

                        // 3 Slope Measurements
                        case EPMeasures.MeasureTypes.SlopeLinearFit:
                            // The last two numbers are the percent levels FindPercent uses to
                            // choose the fit window; 0 and 100 fit the whole edge between the
                            // minimum and the maximum.
                            ComputeSlope(med64Data, settingsSnapshot, selectedMeasure, measuresData, 0, 0, 100, null);
                            if (settingsSnapshot.Shift_ms != 0)
                                ComputeSlope(med64Data, settingsSnapshot, selectedMeasure, shiftedMeasuresData, settingsSnapshot.Shift_ms, 0, 100, null);
                            break;
                        case EPMeasures.MeasureTypes.Slope1090LinearFit:
                            // 10 and 90 fit between the 10% and 90% levels of the span between the
                            // minimum and maximum values.
                            ComputeSlope(med64Data, settingsSnapshot, selectedMeasure, measuresData, 0, 10, 90, null);
                            if (settingsSnapshot.Shift_ms != 0)
                                ComputeSlope(med64Data, settingsSnapshot, selectedMeasure, shiftedMeasuresData, settingsSnapshot.Shift_ms, 10, 90, null);
                            break;
                        case EPMeasures.MeasureTypes.Slope1040LinearFit:
                            // Passes 60 and 90 as the levels, so the fit window lies between those
                            // levels of the span.
                            ComputeSlope(med64Data, settingsSnapshot, selectedMeasure, measuresData, 0, 60, 90, null);
                            if (settingsSnapshot.Shift_ms != 0)
                                ComputeSlope(med64Data, settingsSnapshot, selectedMeasure, shiftedMeasuresData, settingsSnapshot.Shift_ms, 60, 90, null);
                            break;

                        // Paired Pulse Ratios

                        // 1 Amplitude Measurements
                        case EPMeasures.MeasureTypes.PPRAmplitudePeakToPeak:
                            // Paired-pulse measures: the unshifted call must run first. The
                            // shifted call passes measuresData to CalcPercentageChange, which
                            // reads the value the first call just appended for this channel and
                            // measure and overwrites it with a percent change.
                            ComputeAmplitudePeakToPeak(med64Data, settingsSnapshot, selectedMeasure, measuresData, 0, null);
                            if (settingsSnapshot.Shift_ms != 0)
                                ComputeAmplitudePeakToPeak(med64Data, settingsSnapshot, selectedMeasure, shiftedMeasuresData, settingsSnapshot.Shift_ms, measuresData);
                            break;
                        case EPMeasures.MeasureTypes.PPRAmplitudeMaximum:
                            ComputeAmplitudeAbsoluteMaximum(med64Data, settingsSnapshot, selectedMeasure, measuresData, 0, null);
                            if (settingsSnapshot.Shift_ms != 0)
                                ComputeAmplitudeAbsoluteMaximum(med64Data, settingsSnapshot, selectedMeasure, shiftedMeasuresData, settingsSnapshot.Shift_ms, measuresData);
                            break;
                        case EPMeasures.MeasureTypes.PPRAmplitudeMinimum:
                            ComputeAmplitudeAbsoluteMinimum(med64Data, settingsSnapshot, selectedMeasure, measuresData, 0, null);
                            if (settingsSnapshot.Shift_ms != 0)
                                ComputeAmplitudeAbsoluteMinimum(med64Data, settingsSnapshot, selectedMeasure, shiftedMeasuresData, settingsSnapshot.Shift_ms, measuresData);
                            break;
                        case EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMaximum:
                            ComputeTimeOfAmplitudeAbsoluteMaximum(med64Data, settingsSnapshot, selectedMeasure, measuresData, 0, null);
                            if (settingsSnapshot.Shift_ms != 0)
                                ComputeTimeOfAmplitudeAbsoluteMaximum(med64Data, settingsSnapshot, selectedMeasure, shiftedMeasuresData, settingsSnapshot.Shift_ms, measuresData);
                            break;
                        case EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMinimum:
                            ComputeTimeOfAmplitudeAbsoluteMinimum(med64Data, settingsSnapshot, selectedMeasure, measuresData, 0, null);
                            if (settingsSnapshot.Shift_ms != 0)
                                ComputeTimeOfAmplitudeAbsoluteMinimum(med64Data, settingsSnapshot, selectedMeasure, shiftedMeasuresData, settingsSnapshot.Shift_ms, measuresData);
                            break;

                        // 2 Area Measurements
                        case EPMeasures.MeasureTypes.PPRAreaAbsolute:
                            ComputeArea(med64Data, settingsSnapshot, selectedMeasure, measuresData, 0, null);
                            if (settingsSnapshot.Shift_ms != 0)
                                ComputeArea(med64Data, settingsSnapshot, selectedMeasure, shiftedMeasuresData, settingsSnapshot.Shift_ms, measuresData);
                            break;
                        case EPMeasures.MeasureTypes.PPRAreaPopSpike:
                            ComputeAreaPopSpike(med64Data, settingsSnapshot, selectedMeasure, measuresData, 0, null);
                            if (settingsSnapshot.Shift_ms != 0)
                                ComputeAreaPopSpike(med64Data, settingsSnapshot, selectedMeasure, shiftedMeasuresData, settingsSnapshot.Shift_ms, measuresData);
                            break;

                        // 3 Slope Measurements
                        case EPMeasures.MeasureTypes.PPRSlopeLinearFit:
                            ComputeSlope(med64Data, settingsSnapshot, selectedMeasure, measuresData, 0, 0, 100, null);
                            if (settingsSnapshot.Shift_ms != 0)
                                ComputeSlope(med64Data, settingsSnapshot, selectedMeasure, shiftedMeasuresData, settingsSnapshot.Shift_ms, 0, 100, measuresData);
                            break;
                        case EPMeasures.MeasureTypes.PPRSlope1090LinearFit:
                            ComputeSlope(med64Data, settingsSnapshot, selectedMeasure, measuresData, 0, 10, 90, null);
                            if (settingsSnapshot.Shift_ms != 0)
                                ComputeSlope(med64Data, settingsSnapshot, selectedMeasure, shiftedMeasuresData, settingsSnapshot.Shift_ms, 10, 90, measuresData);
                            break;
                        case EPMeasures.MeasureTypes.PPRSlope1040LinearFit:
                            ComputeSlope(med64Data, settingsSnapshot, selectedMeasure, measuresData, 0, 60, 90, null);
                            if (settingsSnapshot.Shift_ms != 0)
                                ComputeSlope(med64Data, settingsSnapshot, selectedMeasure, shiftedMeasuresData, settingsSnapshot.Shift_ms, 60, 90, measuresData);
                            break;

                        // Unrecognised measure types add nothing, so their slots get no value for
                        // this block.
                        default:
                            break;
                    }
                }
            }//end of lock
        }

        // Amplitude Measures
        private void ComputeAmplitudePeakToPeak(TypeMed64Data med64Data, ExtractEPMeasuresSettings settingsSnapshot, int selectedMeasure, CumulativeEPMeasuresData measuresData, 
                                                double shift_ms, CumulativeEPMeasuresData measuresForRatioCalc)
        {
            double start_ms = 0;
            double end_ms = 0;
            // Samples per millisecond: at 20000 Hz this is 20, so a cursor at 2.51 ms becomes
            // sample floor(50.2) = 50 and one at 5.02 ms becomes ceiling(100.4) = 101. The start
            // rounds down and the end rounds up, so the window covers both cursors.
            double SamplesPerMillisec = med64Data.BlockInfo.SamplingFreq_Hz / 1000.0;
            int kStart;
            int kEnd;
            double min, max, result;
            int minIndex, maxIndex, pos;
            double holdMeasure = 0;

            lock (dataLock)
            {
                for (int channel = 0; channel < med64Data.BlockInfo.NumChannels; channel++)
                {
                    // Inactive channels get no entry for this block.
                    if (med64Data.BlockInfo.IsActiveChannel(channel) == true)
                    {
                        // Cursors 1 and 2 are per-channel times in ms counted from sample 0 of the
                        // block; shift_ms moves both by the same amount in the shifted pass.
                        start_ms = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(channel, 1) + shift_ms;
                        end_ms = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(channel, 2) + shift_ms;
                        // A channel with a NaN cursor is skipped, so it gets no entry for this
                        // block rather than a NaN entry.
                        if (double.IsNaN(start_ms) || double.IsNaN(end_ms))
                            continue;

                        kStart = (int)System.Math.Floor(start_ms * SamplesPerMillisec);
                        kEnd = (int)System.Math.Ceiling(end_ms * SamplesPerMillisec);

                        int dataMatrixSize = med64Data.DataMatrix.GetLength(0);
                        // After clamping, 0 ≤ kStart < kEnd ≤ dataMatrixSize − 1, so the first
                        // sample read below is in range.
                        CheckIndexLimits(dataMatrixSize, ref kStart, ref kEnd);

                        // Samples are scaled by 1000 before comparison, so the result is in the
                        // scaled unit.
                        min = med64Data.DataMatrix[kStart, channel] * 1000;
                        max = min;

                        minIndex = kStart;
                        maxIndex = kStart;

                        // kEnd itself is excluded and NaN samples are skipped. Ties keep the
                        // earliest index, because only strictly greater or smaller values replace
                        // the current extreme.
                        for (pos = kStart; (pos < kEnd) && (pos < dataMatrixSize); pos++)
                        {
                            double tmp = med64Data.DataMatrix[pos, channel] * 1000;

                            if (!double.IsNaN(tmp))
                            {
                                if (tmp > max)
                                {
                                    max = tmp;
                                    maxIndex = pos;
                                }
                                if (tmp < min)
                                {
                                    min = tmp;
                                    minIndex = pos;
                                }
                            }
                        }

                        // The sign encodes order. A minimum of −0.3 at sample 60 and a maximum of
                        // 0.5 at sample 80 give 0.8, and because the maximum comes later the
                        // stored value is −0.8; a maximum before the minimum keeps the value
                        // positive.
                        result = max - min;
                        if ((maxIndex > minIndex) && (result > 0))
                        {
                            result = -result;
                        }

                        // Returns result unchanged unless this is the shifted pass of a
                        // paired-pulse measure.
                        holdMeasure = CalcPercentageChange(selectedMeasure, shift_ms, measuresForRatioCalc, channel, result);

                        // Each value is stamped with the trace start offset in seconds, which
                        // places it on the time axis of the series.
                        measuresData.Add(channel, selectedMeasure, holdMeasure, med64Data.BlockInfo.TraceStartOffset.TotalSeconds);
                    }//end of if(channel active)
                }//for channel
            }//end of lock
        }

        /// <summary>
        /// Stores the smallest non-NaN scaled sample from kStart up to, but excluding, kEnd, using
        /// the same cursor conversion and clamping as the peak-to-peak measure.
        /// </summary>
        private void ComputeAmplitudeAbsoluteMinimum(TypeMed64Data med64Data, ExtractEPMeasuresSettings settingsSnapshot, int selectedMeasure, CumulativeEPMeasuresData measuresData, 
                                                     double shift_ms, CumulativeEPMeasuresData measuresForRatioCalc)
        {
            double start_ms = 0;
            double end_ms = 0;
            double SamplesPerMillisec = med64Data.BlockInfo.SamplingFreq_Hz / 1000.0;
            int kStart;
            int kEnd;
            double tmp;
            double min, max, result;
            double holdMeasure = 0;
            int pos;

            lock (dataLock)
            {
                for (int channel = 0; channel < med64Data.BlockInfo.NumChannels; channel++)
                {
                    if (med64Data.BlockInfo.IsActiveChannel(channel) == true)
                    {
                        start_ms = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(channel, 1) + shift_ms;
                        end_ms = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(channel, 2) + shift_ms;
                        if (double.IsNaN(start_ms) || double.IsNaN(end_ms))
                            continue;

                        kStart = (int)System.Math.Floor(start_ms * SamplesPerMillisec);
                        kEnd = (int)System.Math.Ceiling(end_ms * SamplesPerMillisec);

                        int dataMatrixSize = med64Data.DataMatrix.GetLength(0);
                        CheckIndexLimits(dataMatrixSize, ref kStart, ref kEnd);

                        // The trackers start from the scaled sample at kStart, which the clamp
                        // keeps inside the data.
                        max = med64Data.DataMatrix[kStart, channel] * 1000;
                        min = max;

                        for (pos = kStart; (pos < kEnd) && (pos < dataMatrixSize); pos++)
                        {
                            tmp = med64Data.DataMatrix[pos, channel] * 1000;

                            if (!double.IsNaN(tmp))
                            {
                                if (tmp > max)
                                    max = tmp;
                                if (tmp < min)
                                    min = tmp;
                            }
                        }
                        result = min;

                        holdMeasure = CalcPercentageChange(selectedMeasure, shift_ms, measuresForRatioCalc, channel, result);

                        measuresData.Add(channel, selectedMeasure, holdMeasure, med64Data.BlockInfo.TraceStartOffset.TotalSeconds);
                    }//end of if(channel active)
                }//for channel
            }//end of lock
        }

        /// <summary>
        /// Counterpart of ComputeAmplitudeAbsoluteMinimum: stores the largest non-NaN scaled sample
        /// in the same window.
        /// </summary>
        private void ComputeAmplitudeAbsoluteMaximum(TypeMed64Data med64Data, ExtractEPMeasuresSettings settingsSnapshot, int selectedMeasure, CumulativeEPMeasuresData measuresData,
                                                     double shift_ms, CumulativeEPMeasuresData measuresForRatioCalc)
        {
            double start_ms = 0;
            double end_ms = 0;
            double SamplesPerMillisec = med64Data.BlockInfo.SamplingFreq_Hz / 1000.0;
            int kStart;
            int kEnd;
            double tmp;
            double min, max, result;
            double holdMeasure = 0;
            int pos;

            lock (dataLock)
            {
                for (int channel = 0; channel < med64Data.BlockInfo.NumChannels; channel++)
                {
                    if (med64Data.BlockInfo.IsActiveChannel(channel) == true)
                    {
                        start_ms = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(channel, 1) + shift_ms;
                        end_ms = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(channel, 2) + shift_ms;
                        if (double.IsNaN(start_ms) || double.IsNaN(end_ms))
                            continue;

                        kStart = (int)System.Math.Floor(start_ms * SamplesPerMillisec);
                        kEnd = (int)System.Math.Ceiling(end_ms * SamplesPerMillisec);

                        int dataMatrixSize = med64Data.DataMatrix.GetLength(0);
                        CheckIndexLimits(dataMatrixSize, ref kStart, ref kEnd);

                        max = med64Data.DataMatrix[kStart, channel] * 1000;
                        min = max;

                        for (pos = kStart; (pos < kEnd) && (pos < dataMatrixSize); pos++)
                        {
                            tmp = med64Data.DataMatrix[pos, channel] * 1000;

                            if (!double.IsNaN(tmp))
                            {
                                if (tmp > max)
                                    max = tmp;
                                if (tmp < min)
                                    min = tmp;
                            }
                        }
                        result = max;

                        holdMeasure = CalcPercentageChange(selectedMeasure, shift_ms, measuresForRatioCalc, channel, result);

                        measuresData.Add(channel, selectedMeasure, holdMeasure, med64Data.BlockInfo.TraceStartOffset.TotalSeconds);
                    }//end of if(channel active)
                }//for channel
            }//end of lock
        }

        // Slope Measures
        private void ComputeSlope(TypeMed64Data med64Data, ExtractEPMeasuresSettings settingsSnapshot, int selectedMeasure, CumulativeEPMeasuresData measuresData,
                                    double shift_ms, double minPercent, double maxPercent, CumulativeEPMeasuresData measuresForRatioCalc)
        {
            double SamplesPerMillisec = med64Data.BlockInfo.SamplingFreq_Hz / 1000.0;
            // Sample spacing in ms for the fit's x axis; 20000 Hz gives 0.05 ms.
            double MillisecsPerSample = 1000 / med64Data.BlockInfo.SamplingFreq_Hz;
            double start_ms = 0;
            double end_ms = 0;
            int kStart;
            int kEnd;
            double min, max;
            int minIndex, maxIndex;
            int iMin, iMax;
            int dataMatrixSize;
            double holdMeasure = 0;

            lock (dataLock)
            {
                for (int channel = 0; channel < med64Data.BlockInfo.NumChannels; channel++)
                {
                    if (med64Data.BlockInfo.IsActiveChannel(channel) == true)
                    {
                        start_ms = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(channel, 1) + shift_ms;
                        end_ms = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(channel, 2) + shift_ms;
                        if (double.IsNaN(start_ms) || double.IsNaN(end_ms))
                            continue;

                        kStart = (int)System.Math.Floor(start_ms * SamplesPerMillisec);
                        kEnd = (int)System.Math.Ceiling(end_ms * SamplesPerMillisec);

                        dataMatrixSize = med64Data.DataMatrix.GetLength(0);

                        CheckIndexLimits(dataMatrixSize, ref kStart, ref kEnd);

                        // FindMinMax works on the unscaled samples, includes kEnd, and keeps the
                        // first extreme it reaches; its two indices bound the edge being fitted.
                        FindMinMax(med64Data.DataMatrix, channel, kStart, kEnd, out min, out max, out minIndex, out maxIndex);
                        // FindPercent turns each level into a value as a fraction of the span
                        // between the minimum and maximum values, and returns a sample index on
                        // the edge between them.
                        FindPercent(med64Data.DataMatrix, channel, minIndex, maxIndex, minPercent, out iMin);
                        FindPercent(med64Data.DataMatrix, channel, minIndex, maxIndex, maxPercent, out iMax);

                        // swap start and end points
                        int startPoint = System.Math.Min(iMin, iMax);
                        // The two found indices can come back in either order, depending on
                        // whether the edge rises or falls, so they are sorted before the window is
                        // built.
                        int endPoint = System.Math.Max(iMin, iMax);

                        int count = 0;
                        double yTmp = 0;
                        double xTmp = 0;
                        // The window includes both ends: indices 50 and 54 give 5 points.
                        int arraySize = endPoint - startPoint + 1;
                        double[] yArray = new double[arraySize];
                        double[] xArray = new double[arraySize];

                        int pointInArray = 0;
                        for (int kk = startPoint; kk <= endPoint; kk++)
                        {
                            count++;
                            yTmp = med64Data.DataMatrix[kk, channel] * 1000;
                            // x starts at one sample period rather than zero, because count is
                            // incremented first; this moves only the intercept, not the slope.
                            xTmp = count * MillisecsPerSample;

                            xArray[pointInArray] = xTmp;
                            yArray[pointInArray] = yTmp;

                            pointInArray++;
                        }

                        double coefficientOfCorrOrLSE_Y = 0; //y-intercept
                        double coefficientOfCorrOrLSE_X = 0; //slope
                        double rsqr = 0;                        // correlation statistic

                        try
                        {
                            // The fit runs only with at least three points; two or fewer give NaN.
                            if (xArray.Length > 2)
                            {
                                // The first out value is treated as the slope, in scaled units per
                                // ms, and is the only fit result stored.
                                CurveFit.LinearFit(xArray, yArray, FitMethod.LeastSquare, out coefficientOfCorrOrLSE_X, out coefficientOfCorrOrLSE_Y, out rsqr);   // create the least square error
                                // if diagnostics are needed, recover rsqr
                            }
                            else
                            {
                                coefficientOfCorrOrLSE_X = double.NaN; // there are not enough data points to create a curve fit
                            }
                        }
                        catch (Exception e)
                        {
                            // A fit failure is logged and recorded as NaN, so one bad channel does
                            // not stop the remaining channels and measures.
                            PDebug.Tag(this, e.Message);
                            coefficientOfCorrOrLSE_X = double.NaN;
                        }

                        holdMeasure = CalcPercentageChange(selectedMeasure, shift_ms, measuresForRatioCalc, channel, coefficientOfCorrOrLSE_X);

                        measuresData.Add(channel, selectedMeasure, holdMeasure, med64Data.BlockInfo.TraceStartOffset.TotalSeconds);
                    }//end of if(channel active)
                }//for channel
            }//end of lock
        }

        // Area Measures
        private void ComputeArea(TypeMed64Data med64Data, ExtractEPMeasuresSettings settingsSnapshot, int selectedMeasure, CumulativeEPMeasuresData measuresData,
                                 double shift_ms, CumulativeEPMeasuresData measuresForRatioCalc)
        {
            double start_ms = 0;
            double end_ms = 0;
            double SampleFreqPerMillisec = med64Data.BlockInfo.SamplingFreq_Hz / 1000.0;
            double SampleWidthInMillisec = (1000.0 / med64Data.BlockInfo.SamplingFreq_Hz);  // precalc the width of one sampling point, it's been done (1000 / Fs) repeatedly
            int kStart;
            int kEnd;
            double tmp;
            double area;
            double trapezoidBase0; // Base0
            double trapezoidBase1; // Base1
            double holdMeasure = 0;
            int pos;
            int dataMatrixSize;

            lock (dataLock)
            {
                for (int channel = 0; channel < med64Data.BlockInfo.NumChannels; channel++)
                {
                    if (med64Data.BlockInfo.IsActiveChannel(channel) == true)
                    {

                        start_ms = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(channel, 1) + shift_ms;
                        end_ms = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(channel, 2) + shift_ms;
                        if (double.IsNaN(start_ms) || double.IsNaN(end_ms))
                            continue;

                        kStart = (int)System.Math.Floor(start_ms * SampleFreqPerMillisec);
                        kEnd = (int)System.Math.Ceiling(end_ms * SampleFreqPerMillisec);

                        dataMatrixSize = med64Data.DataMatrix.GetLength(0);
                        CheckIndexLimits(dataMatrixSize, ref kStart, ref kEnd);

                        // assign second point to the first
                        tmp = med64Data.DataMatrix[kStart, channel] * 1000;

                        // width of a single trapezoid, in ms
                        double SamplePeriod = 1000 / med64Data.BlockInfo.SamplingFreq_Hz;

                        area = 0;
                        trapezoidBase0 = 0;
                        trapezoidBase1 = 0;
                        // Trapezoid rule over scaled absolute values from kStart to kEnd: each
                        // step adds (|y[pos]| + |y[pos+1]|) × period / 2, so 2 and 4 at 20000 Hz
                        // add (2 + 4) × 0.05 / 2 = 0.15. The clamp keeps kEnd at or below the last
                        // index, so pos + 1 stays in range.
                        for (pos = kStart; pos < kEnd; pos++)
                        {
                            // assign to 0, to initialize storage area
                            trapezoidBase0 = 0;
                            trapezoidBase1 = 0;

                            // BaseN = trapezoid fit on a sampling rectangle
                            trapezoidBase0 = System.Math.Abs(med64Data.DataMatrix[pos, channel] * 1000);
                            // Taking absolute values makes negative deflections add to the area
                            // instead of cancelling positive ones.
                            trapezoidBase1 = System.Math.Abs(med64Data.DataMatrix[pos + 1, channel] * 1000);

                            // A trapezoid that touches a NaN sample adds nothing, and the rest of
                            // the sum is kept.
                            if (!double.IsNaN(trapezoidBase0) && !double.IsNaN(trapezoidBase1))
                            {
                                area += ((trapezoidBase0 + trapezoidBase1) * SamplePeriod) / 2;
                            }
                        }

                        holdMeasure = CalcPercentageChange(selectedMeasure, shift_ms, measuresForRatioCalc, channel, area);

                        measuresData.Add(channel, selectedMeasure, holdMeasure, med64Data.BlockInfo.TraceStartOffset.TotalSeconds);
                    }//end of if(channel active)
                }//for channel
            }//end of lock
        }

        /// <summary>
        /// Measures the area between the trace and the straight line joining two peaks: the first
        /// peak lies between the cursor 1 and cursor 2 sample indices, the second between the
        /// cursor 2 and cursor 3 sample indices.
        /// </summary>
        private void ComputeAreaPopSpike(TypeMed64Data med64Data, ExtractEPMeasuresSettings settingsSnapshot, int selectedMeasure, CumulativeEPMeasuresData measuresData, 
                                         double shift_ms, CumulativeEPMeasuresData measuresForRatioCalc)
        {
            double start_ms = 0;
            double end_ms = 0;
            double middle_ms = 0;
            double SampleFreqPerMillisec = med64Data.BlockInfo.SamplingFreq_Hz / 1000.0;
            double SampleWidthInMillisec = (1000.0 / med64Data.BlockInfo.SamplingFreq_Hz);  // precalc the width of one sampling point, it's been done (1000 / Fs) repeatedly
            int kStart;
            int kMid;
            int kEnd;

            double area;
            double trapezoidBase0; // Base0
            double trapezoidBase1; // Base1
            double holdMeasure = 0;
            int pos;
            int dataMatrixSize;

            lock (dataLock)
            {
                for (int channel = 0; channel < med64Data.BlockInfo.NumChannels; channel++)
                {
                    if (med64Data.BlockInfo.IsActiveChannel(channel) == true)
                    {
                        start_ms = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(channel, 1) + shift_ms;
                        end_ms = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(channel, 2) + shift_ms;
                        middle_ms = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(channel, 3) + shift_ms;
                        if (double.IsNaN(start_ms) || double.IsNaN(end_ms) || double.IsNaN(middle_ms))
                            continue;

                        kStart = (int)System.Math.Floor(start_ms * SampleFreqPerMillisec);
                        // Cursor 2 is rounded to the nearest sample and shared as the end of the
                        // first peak search and the start of the second; cursor 3, read into
                        // middle_ms, ends the second search.
                        kMid = (int)System.Math.Round(end_ms * SampleFreqPerMillisec);
                        kEnd = (int)System.Math.Ceiling(middle_ms * SampleFreqPerMillisec);

                        dataMatrixSize = med64Data.DataMatrix.GetLength(0);
                        // The three-index clamp gives 0 ≤ kStart < kMid < kEnd ≤ last index, which
                        // GetMax needs because both of its bounds are inclusive.
                        CheckIndexLimits(dataMatrixSize, ref kStart, ref kMid, ref kEnd);

                        double max1;
                        double max2;
                        int maxIndex1, maxIndex2;
                        GetMax(med64Data, channel, kStart, kMid, out max1, out maxIndex1);
                        GetMax(med64Data, channel, kMid, kEnd, out max2, out maxIndex2);

                        // Now calculate linear regression
                        double maxTime1 = (double)maxIndex1 * SampleWidthInMillisec;
                        double maxTime2 = (double)maxIndex2 * SampleWidthInMillisec;
                        // Line through the two peaks in (ms, scaled value) coordinates. Peaks of
                        // 1.0 at 1.0 ms and 2.0 at 3.0 ms give slope 0.5 and intercept 0.5; equal
                        // peak times give slope 0, a horizontal line through the second peak.
                        double slope = (maxTime2 - maxTime1) == 0 ? 0 : ((max2 - max1) / (maxTime2 - maxTime1));
                        double y_intercept = max2 - (slope * maxTime2);

                        area = 0;
                        double startPoint = 0;
                        double endPoint = 0;
                        double startPoint_y = 0;
                        double endPoint_y = 0;
                        trapezoidBase0 = 0;
                        trapezoidBase1 = 0;

                        // Re-clamping the peak indices keeps the loop's pos + 1 in range. If both
                        // peaks landed on kMid, it pushes the second one sample later, so at least
                        // one trapezoid is summed.
                        CheckIndexLimits(dataMatrixSize, ref maxIndex1, ref maxIndex2);

                        for (pos = maxIndex1; pos < maxIndex2; pos++)
                        {
                            startPoint = (double)pos * SampleWidthInMillisec;
                            endPoint = (double)(pos + 1) * SampleWidthInMillisec;

                            trapezoidBase0 = med64Data.DataMatrix[pos, channel] * 1000;
                            trapezoidBase1 = med64Data.DataMatrix[pos + 1, channel] * 1000;

                            startPoint_y = (slope * startPoint) + y_intercept;
                            endPoint_y = (slope * endPoint) + y_intercept;

                            // Each base is the non-negative vertical distance from the sample to
                            // the line. At 2.0 ms, for example, the line is at 1.5, so a sample of
                            // −0.5 gives a base of 2.0.
                            trapezoidBase0 = trapezoidBase0 > startPoint_y ? (trapezoidBase0 - startPoint_y) : (startPoint_y - trapezoidBase0);
                            trapezoidBase1 = trapezoidBase1 > endPoint_y ? (trapezoidBase1 - endPoint_y) : (endPoint_y - trapezoidBase1);


                            if (!double.IsNaN(trapezoidBase0) && !double.IsNaN(trapezoidBase1))
                            {
                                area += ((trapezoidBase0 + trapezoidBase1) * SampleWidthInMillisec) / 2;
                            }
                        }


                        holdMeasure = CalcPercentageChange(selectedMeasure, shift_ms, measuresForRatioCalc, channel, area);

                        measuresData.Add(channel, selectedMeasure, holdMeasure, med64Data.BlockInfo.TraceStartOffset.TotalSeconds);
                    }//end of if(channel active) 
                }
            }//end of lock
        }

        // Time Measures
        private void ComputeTimeOfAmplitudeAbsoluteMinimum(TypeMed64Data med64Data, ExtractEPMeasuresSettings settingsSnapshot, int selectedMeasure, CumulativeEPMeasuresData measuresData,
                                                           double shift_ms, CumulativeEPMeasuresData measuresForRatioCalc)
        {
            double start_ms = 0;
            double end_ms = 0;
            double middle_ms = 0;
            double SampleFreqPerMillisec = med64Data.BlockInfo.SamplingFreq_Hz / 1000.0;
            double MillisecPerSample = 1 / SampleFreqPerMillisec;
            int kStart;
            int kMid;
            int kEnd;
            double tmp;
            double min, max, result;
            int posMin;
            double holdMeasure;
            int dataMatrixSize;

            lock (dataLock)
            {
                for (int channel = 0; channel < med64Data.BlockInfo.NumChannels; channel++)
                {
                    if (med64Data.BlockInfo.IsActiveChannel(channel) == true)
                    {
                        start_ms = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(channel, 1) + shift_ms;
                        end_ms = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(channel, 2) + shift_ms;
                        middle_ms = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(channel, 3) + shift_ms;
                        if (double.IsNaN(start_ms) || double.IsNaN(end_ms) || double.IsNaN(middle_ms))
                            continue;

                        kStart = (int)System.Math.Floor(start_ms * SampleFreqPerMillisec);
                        kMid = (int)System.Math.Ceiling(end_ms * SampleFreqPerMillisec);
                        // Cursor 2 (end_ms) and cursor 3 (middle_ms) bound the search, both
                        // rounded up; cursor 1 serves only as the time origin of the result.
                        kEnd = (int)System.Math.Ceiling(middle_ms * SampleFreqPerMillisec);

                        dataMatrixSize = med64Data.DataMatrix.GetLength(0);
                        CheckIndexLimits(dataMatrixSize, ref kStart, ref kMid, ref kEnd);

                        // find the minimum between the second and third cursors
                        max = med64Data.DataMatrix[kMid, channel] * 1000;
                        min = max;
                        posMin = kMid;

                        // kEnd is excluded and the earliest of equal minima wins; posMin stays at
                        // kMid if no later sample is lower than the starting value.
                        for (int pos = kMid; pos < kEnd && pos < dataMatrixSize; pos++)
                        {
                            tmp = med64Data.DataMatrix[pos, channel] * 1000;
                            if (!double.IsNaN(tmp))
                            {
                                if (tmp > max)
                                    max = tmp;
                                if (tmp < min)
                                {
                                    min = tmp;
                                    posMin = pos;
                                }
                            }
                        }
                        result = posMin * MillisecPerSample;     // compute the time (in ms) relative to Time[0]
                        // Time is measured from cursor 1, including the shift: at 20000 Hz, posMin
                        // 120 and a start of 2.5 ms give 6.0 − 2.5 = 3.5 ms.
                        result -= start_ms;

                        holdMeasure = CalcPercentageChange(selectedMeasure, shift_ms, measuresForRatioCalc, channel, result);

                        measuresData.Add(channel, selectedMeasure, holdMeasure, med64Data.BlockInfo.TraceStartOffset.TotalSeconds);
                    }//end of if(channel active)
                }//for(channel active) 
            }//end of lock
        }

        /// <summary>
        /// Counterpart of the minimum-time measure: searches from the cursor 2 index up to the
        /// cursor 3 index for the largest scaled sample, and reports its time minus cursor 1's
        /// time.
        /// </summary>
        private void ComputeTimeOfAmplitudeAbsoluteMaximum(TypeMed64Data med64Data, ExtractEPMeasuresSettings settingsSnapshot, int selectedMeasure, CumulativeEPMeasuresData measuresData,
                                                           double shift_ms, CumulativeEPMeasuresData measuresForRatioCalc)
        {
            double start_ms = 0;
            double end_ms = 0;
            double middle_ms = 0;
            double SampleFreq_PerMillisec = med64Data.BlockInfo.SamplingFreq_Hz / 1000.0;
            double MillisecPerSample = 1 / SampleFreq_PerMillisec;
            int kStart;
            int kMid;
            int kEnd;
            double tmp;
            double min, max, result;
            int posMax;
            double holdMeasure;
            int pos;
            int dataMatrixSize;

            lock (dataLock)
            {
                for (int channel = 0; channel < med64Data.BlockInfo.NumChannels; channel++)
                {
                    if (med64Data.BlockInfo.IsActiveChannel(channel) == true)
                    {
                        start_ms = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(channel, 1) + shift_ms;
                        end_ms = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(channel, 2) + shift_ms;
                        middle_ms = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(channel, 3) + shift_ms;
                        if (double.IsNaN(start_ms) || double.IsNaN(end_ms) || double.IsNaN(middle_ms))
                            continue;

                        kStart = (int)System.Math.Floor(start_ms * SampleFreq_PerMillisec);
                        kMid = (int)System.Math.Ceiling(end_ms * SampleFreq_PerMillisec);
                        kEnd = (int)System.Math.Ceiling(middle_ms * SampleFreq_PerMillisec);

                        dataMatrixSize = med64Data.DataMatrix.GetLength(0);
                        CheckIndexLimits(dataMatrixSize, ref kStart, ref kMid, ref kEnd);

                        // find the maximum between the second and third cursors
                        max = med64Data.DataMatrix[kMid, channel] * 1000;
                        min = max;
                        // posMax defaults to kMid, so if no sample in the window exceeds the
                        // starting max, the reported time is kMid's time.
                        posMax = kMid;

                        for (pos = kMid; pos < kEnd && pos < dataMatrixSize; pos++)
                        {
                            tmp = med64Data.DataMatrix[pos, channel] * 1000;
                            if (!double.IsNaN(tmp))
                            {
                                if (tmp > max)
                                {
                                    max = tmp;
                                    posMax = pos;
                                }
                                if (tmp < min)
                                    min = tmp;
                            }
                        }
                        result = posMax * MillisecPerSample;     // compute the time (in ms) relative to Time[0]
                        result -= start_ms;

                        holdMeasure = CalcPercentageChange(selectedMeasure, shift_ms, measuresForRatioCalc, channel, result);

                        measuresData.Add(channel, selectedMeasure, holdMeasure, med64Data.BlockInfo.TraceStartOffset.TotalSeconds);
                    }//end of if(channel active)
                }
            }//end of lock
        }

        /// <summary>
        /// Finds the largest sample between cursors 1 and 2, then how long the trace takes after
        /// that peak to fall to half of it.
        /// </summary>
        private void ComputeTimeFromMaximumToHalfMaximum(TypeMed64Data med64Data, ExtractEPMeasuresSettings settingsSnapshot, int selectedMeasure, CumulativeEPMeasuresData measuresData,
                                                         double shift_ms, CumulativeEPMeasuresData measuresForRatioCalc)
        {
            double start_ms = 0;
            double end_ms = 0;
            double middle_ms = 0;
            double SampleFreq_PerMillisec = med64Data.BlockInfo.SamplingFreq_Hz / 1000.0;
            double MillisecPerSample = 1 / SampleFreq_PerMillisec;
            int kStart;
            int kMid;
            int kEnd;
            double tmp;
            double min, max;
            int posMax;
            double holdMeasure;
            int pos;
            int dataMatrixSize;


            lock (dataLock)
            {
                for (int channel = 0; channel < med64Data.BlockInfo.NumChannels; channel++)
                {
                    if (med64Data.BlockInfo.IsActiveChannel(channel) == true)
                    {
                        start_ms = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(channel, 1) + shift_ms;
                        end_ms = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(channel, 2) + shift_ms;
                        middle_ms = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(channel, 3) + shift_ms;
                        if (double.IsNaN(start_ms) || double.IsNaN(end_ms))
                            continue;

                        kStart = (int)System.Math.Floor(start_ms * SampleFreq_PerMillisec);
                        kMid = (int)System.Math.Ceiling(end_ms * SampleFreq_PerMillisec);
                        kEnd = (int)System.Math.Ceiling(middle_ms * SampleFreq_PerMillisec);

                        dataMatrixSize = med64Data.DataMatrix.GetLength(0);
                        CheckIndexLimits(dataMatrixSize, ref kStart, ref kMid, ref kEnd);

                        // find the maximum of the AP energy (i.e., the Maximum measure)
                        max = med64Data.DataMatrix[kStart, channel] * 1000;
                        min = max;
                        posMax = kStart;

                        // This search runs from kStart up to kMid, excluding kMid.
                        // double.NaN.Equals is true only for NaN samples, so those samples are
                        // skipped.
                        for (pos = kStart; pos < kMid && pos < dataMatrixSize; pos++)
                        {
                            tmp = med64Data.DataMatrix[pos, channel] * 1000;
                            if (!double.NaN.Equals(tmp))
                            {
                                if (tmp > max)
                                {
                                    max = tmp;
                                    posMax = pos;
                                }
                                if (tmp < min)
                                    min = tmp;
                            }
                        }
                        // Both times here are counted from sample 0; only their difference is
                        // stored, so the origin cancels.
                        double maxTime = posMax * MillisecPerSample;     // compute the time (in ms) relative to Time[0]

                        // at this point, we have the Maximum (max) and its location (posMax)
                        // now let's find the half of the maximum, the first time that it is encountered

                        double halfMax = max / 2;
                        int halfMaxPosMax = posMax; //assign it in case we don't find it between posMax and kMid

                        // Scans forward from the peak for the first non-NaN sample at or below
                        // half the peak, stopping before kMid.
                        for (pos = posMax; pos < kMid && pos < dataMatrixSize; pos++)
                        {
                            tmp = med64Data.DataMatrix[pos, channel] * 1000;
                            if (!double.IsNaN(tmp) && tmp <= halfMax)
                            {
                                halfMaxPosMax = pos;
                                break;
                            }
                        }

                        // the time that we need is the time to halfmax, minus the time to the max

                        double halfMaxTime = halfMaxPosMax * MillisecPerSample;
                        // Example: a peak of 4.0 at sample 60 and the first sample ≤ 2.0 at sample
                        // 70 at 20000 Hz give 3.5 − 3.0 = 0.5 ms. If no such sample occurs before
                        // kMid, the result is 0.
                        double result1 = halfMaxTime - maxTime;

                        holdMeasure = CalcPercentageChange(selectedMeasure, shift_ms, measuresForRatioCalc, channel, result1);

                        measuresData.Add(channel, selectedMeasure, holdMeasure, med64Data.BlockInfo.TraceStartOffset.TotalSeconds);
                    }//end of if(channel active)
                }//for channel
            }//end of lock
        }


        /// <summary>
        /// Mirror of the maximum version: finds the smallest sample between cursors 1 and 2, then
        /// the first later sample at or above half of that minimum.
        /// </summary>
        private void ComputeTimeFromMinimumToHalfMinimum(TypeMed64Data med64Data, ExtractEPMeasuresSettings settingsSnapshot, int selectedMeasure, CumulativeEPMeasuresData measuresData,
                                                         double shift_ms, CumulativeEPMeasuresData measuresForRatioCalc)
        {
            // blunt code duplication from ComputeTimeFromMaximumToHalfMaximum
            // this could be changed to differentiate 
            //  Maximum 
            //  Minimum
            //  HalfOfMinimum
            //  HalfOfMaximum

            double start_ms = 0;
            double end_ms = 0;
            double middle_ms = 0;
            double SampleFreq_PerMillisec = med64Data.BlockInfo.SamplingFreq_Hz / 1000.0;
            double MillisecPerSample = 1 / SampleFreq_PerMillisec;
            int kStart;
            int kMid;
            int kEnd;
            double tmp;
            double min, max;
            int posMin;
            double holdMeasure;
            int pos;
            int dataMatrixSize;

            lock (dataLock)
            {
                for (int channel = 0; channel < med64Data.BlockInfo.NumChannels; channel++)
                {
                    if (med64Data.BlockInfo.IsActiveChannel(channel) == true)
                    {
                        start_ms = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(channel, 1) + shift_ms;
                        end_ms = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(channel, 2) + shift_ms;
                        middle_ms = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(channel, 3) + shift_ms;
                        if (double.IsNaN(start_ms) || double.IsNaN(end_ms))
                            continue;

                        kStart = (int)System.Math.Floor(start_ms * SampleFreq_PerMillisec);
                        kMid = (int)System.Math.Ceiling(end_ms * SampleFreq_PerMillisec);
                        kEnd = (int)System.Math.Ceiling(middle_ms * SampleFreq_PerMillisec);

                        dataMatrixSize = med64Data.DataMatrix.GetLength(0);
                        CheckIndexLimits(dataMatrixSize, ref kStart, ref kMid, ref kEnd);

                        // find the minimum of the AP energy (i.e., the Minimum measure)
                        max = med64Data.DataMatrix[kStart, channel] * 1000;
                        min = max;
                        // posMin defaults to kStart if no sample drops below the starting value.
                        posMin = kStart;

                        for (pos = kStart; pos < kMid && pos < dataMatrixSize; pos++)
                        {
                            tmp = med64Data.DataMatrix[pos, channel] * 1000;
                            if (!double.NaN.Equals(tmp))
                            {
                                if (tmp > max)
                                    max = tmp;
                                if (tmp < min)
                                {
                                    min = tmp;
                                    posMin = pos;
                                }
                            }
                        }
                        double minTime = posMin * MillisecPerSample;     // compute the time (in ms) relative to Time[0]

                        // at this point, we have the Minimum (min) and its location (posMin)
                        // now let's find the half of the minimum, the first time that it is encountered

                        double halfMin = min / 2;
                        int halfMinPos = posMin; //assign it in case we don't find it between posMin and kMid

                        // For a negative minimum such as −4.0, the target is −2.0, so the scan
                        // stops at the first sample that has recovered to −2.0 or above.
                        for (pos = posMin; pos < kMid && pos < dataMatrixSize; pos++)
                        {
                            tmp = med64Data.DataMatrix[pos, channel] * 1000;
                            if (!double.IsNaN(tmp) && tmp >= halfMin)
                            {
                                halfMinPos = pos;
                                break;
                            }
                        }

                        // the time that we need is the time to halfmin, minus the time to the min

                        double halfMinTime = halfMinPos * MillisecPerSample;
                        // Difference in ms between reaching the half level and reaching the
                        // minimum; 0 when no sample reaches the level before kMid.
                        double result1 = halfMinTime - minTime;

                        holdMeasure = CalcPercentageChange(selectedMeasure, shift_ms, measuresForRatioCalc, channel, result1);

                        measuresData.Add(channel, selectedMeasure, holdMeasure, med64Data.BlockInfo.TraceStartOffset.TotalSeconds);
                    }//end of if(channel active)
                }//for channel active
            }//end of lock
        }

        /// <summary>
        /// Calcuates the percentage change between Paried Pulse Ratio and PostPonePair
        /// </summary>
        /// <param name="selectedMeasure">index value of the measure</param>
        /// <param name="shift_ms">determines whether the measure is regular or PostPone</param>
        /// <param name="measuresForRatioCalc">Retrieves the correct measures object used to calculate PairedPulseRatio</param>
        /// <param name="channel">the selected channel</param>
        /// <param name="measureValue">value of the measure</param>
        /// <returns></returns>
        private static double CalcPercentageChange(int selectedMeasure, double shift_ms, CumulativeEPMeasuresData measuresForRatioCalc, int channel, double measureValue)
        {
            double holdValue = measureValue;
            double result = 0;
            // Only the shifted pass of a paired-pulse measure has both a nonzero shift and a ratio
            // container; every other call returns measureValue unchanged.
            if (shift_ms != 0 && measuresForRatioCalc != null)
            {
                double shiftedValue = measureValue;
                // The last entry of the unshifted series for this channel and measure is the value
                // the unshifted pass appended for the same block. A NaN cursor stays NaN after
                // shifting, so both passes skip the same channels and the entry exists.
                int measuresIndex = measuresForRatioCalc.Measures[channel][selectedMeasure].Length - 1;
                double prevValue = measuresForRatioCalc.Measures[channel][selectedMeasure][measuresIndex];

                holdValue = prevValue == 0 ? double.NaN : (100 * (shiftedValue - prevValue) / prevValue);

                // The unshifted entry is overwritten with the change relative to itself: prev 2
                // and shifted 3 store 100 × (3 − 2) / 2 = 50.
                measuresForRatioCalc.Measures[channel][selectedMeasure][measuresIndex] = holdValue;
                // The shifted series gets the change relative to the shifted value: 100 × (2 − 3)
                // / 3 ≈ −33.3. A zero denominator gives NaN in either formula.
                result = shiftedValue == 0 ? double.NaN : (100 * (prevValue - shiftedValue) / shiftedValue);
                holdValue = result;
            }

            return holdValue;
        }

        /// <summary>
        /// Makes sure the cursors are properly set when performing measurements and calculations 
        /// </summary>
        /// <param name="dataSize">array size</param>
        /// <param name="cursor1">index of first cursor used in performing measurement</param>
        /// <param name="cursor2">index of second cursor used in performing measurement</param>
        private void CheckIndexLimits(int dataSize, ref int cursor1, ref int cursor2)
        {
            // Fewer than two samples cannot form a window, so this throws.
            if (dataSize < 2)
            {
                throw PDebug.Ex(this, "dataSize is too short");
            }
            if (cursor1 < 0)
            {
                cursor1 = 0;
            }
            if (cursor2 < 0)
            {
                cursor2 = 0;
            }
            // cursor1 is held below the last index, so cursor2 can always sit after it.
            if (cursor1 >= (dataSize - 1))
            {
                cursor1 = dataSize - 2;
            }
            if (cursor2 >= dataSize)
            {
                cursor2 = dataSize - 1;
            }
            // Result: 0 ≤ cursor1 < cursor2 ≤ dataSize − 1. With dataSize 100, cursors 120 and 150
            // become 98 and 99, and cursors 50 and 40 become 50 and 51.
            if (cursor1 >= cursor2)
            {
                cursor2 = cursor1 + 1;
            }
        }

        /// <summary>
        /// Makes sure the cursors are properly set when performing measurements and calculations
        /// </summary>
        /// <param name="dataSize">array size</param>
        /// <param name="cursor1">index of first cursor used in performing measurement</param>
        /// <param name="cursor2">index of second cursor used in performing measurement</param>
        /// <param name="cursor3">index of third cursor used in performing measurements</param>
        private void CheckIndexLimits(int dataSize, ref int cursor1, ref int cursor2, ref int cursor3)
        {
            // Three ordered indices need at least three samples.
            if (dataSize < 3)
            {
                throw PDebug.Ex(this, "dataSize is too short");
            }
            if (cursor1 < 0)
            {
                cursor1 = 0;
            }
            if (cursor2 < 0)
            {
                cursor2 = 0;
            }
            if (cursor3 < 0)
            {
                cursor3 = 0;
            }
            // cursor1 is held to at most dataSize − 3 and cursor2 to at most dataSize − 2, leaving
            // room for the later cursors.
            if (cursor1 >= (dataSize - 2))
            {
                cursor1 = dataSize - 3;
            }
            if (cursor2 >= (dataSize - 1))
            {
                cursor2 = dataSize - 2;
            }
            if (cursor3 >= dataSize)
            {
                cursor3 = dataSize - 1;
            }
            if (cursor1 >= cursor2)
            {
                cursor2 = cursor1 + 1;
            }
            // Order is enforced left to right, each cursor pushed one past the one before it: with
            // dataSize 100, cursors 97, 10 and 5 become 97, 98 and 99.
            if (cursor2 >= cursor3)
            {
                cursor3 = cursor2 + 1;
            }
        }

        /// <summary>
        /// Scans the unscaled data from kStart to kEnd inclusive and reports the first positions at
        /// which the extremes are reached; callers keep kEnd at or below the last index.
        /// </summary>
        private void FindMinMax(double[,] data, int channel, int kStart, int kEnd, out double min,
          out double max, out int minIndex, out int maxIndex)
        {
            min = data[kStart, channel];   // matlab z(k1)
            max = min;   // matlab z(k1)

            minIndex = kStart;    // matlab K1 = k1
            maxIndex = kStart;    // matlab K2 = k1

            for (int kk = kStart; kk <= kEnd; kk++)
            {
                double tmp = data[kk, channel];
                if (!double.NaN.Equals(tmp))   // matlab if ~isnan(z(kk))
                {
                    if (tmp > max)    // matlab if z(kk) > zmax
                    {
                        max = tmp;  // matlab zmax = z(kk);
                        maxIndex = kk;  // matlab K1 = k1
                    }
                    else if (tmp < min) // matlab elseif z(kk) < zmin
                    {
                        min = tmp;  // matlab zmin = z(kk);
                        minIndex = kk;  // matlab K1 = k1
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first index on the edge between minIndex and maxIndex where the trace
        /// crosses a level placed as a fraction of the span between the values at those two
        /// indices.
        /// </summary>
        private void FindPercent(double[,] data, int channel, int minIndex, int maxIndex, double percent, out int percentIndex)
        {
            // One percent gives two levels: for percent 10 with a minimum of 0 and a maximum of 1,
            // holdPercentInverse is 0.9 and holdPercent is 0.1.
            double holdPercentInverse = ((100 - percent) / 100) * (data[maxIndex, channel] - data[minIndex, channel]) + data[minIndex, channel];
            double holdPercent = ((percent) / 100) * (data[maxIndex, channel] - data[minIndex, channel]) + data[minIndex, channel];

            // On a rising edge (minimum first), the search uses the (100 − percent) level and
            // returns the first sample at or above it, so percent 10 yields an index near the 90%
            // crossing; ComputeSlope sorts the two indices afterwards.
            if (minIndex < maxIndex)
            {
                for (int jj = minIndex; jj <= maxIndex; jj++)
                {
                    double testValue = data[jj, channel];

                    if (testValue >= holdPercentInverse)
                    {
                        percentIndex = jj;
                        return;
                    }
                }
            }

            else
            {
                // On a falling edge, or with equal indices, the scan runs from the maximum toward
                // the minimum for the first sample at or below the percent level.
                for (int jj = maxIndex; jj <= minIndex; jj++)
                {
                    double testValue = data[jj, channel];

                    if (testValue <= holdPercent)
                    {
                        percentIndex = jj;
                        return;
                    }
                }
            }

            // If no sample meets the level, the midpoint of the two indices is used: indices 10
            // and 20 give 15.
            percentIndex = (maxIndex + minIndex) / 2;
            return;
        }

        /// <summary>
        /// Largest non-NaN scaled sample from cursor1 to cursor2 inclusive. It starts from the
        /// sample at cursor1 and keeps the earliest index among equal maxima; callers keep cursor2
        /// at or below the last index.
        /// </summary>
        private static void GetMax(TypeMed64Data med64Data, int channel, int cursor1, int cursor2, out double max, out int maxPos)
        {
            maxPos = cursor1;
            max = med64Data.DataMatrix[cursor1, channel] * 1000;

            for (int kk = cursor1 + 1; kk <= cursor2; kk++)
            {
                double tmpValue = med64Data.DataMatrix[kk, channel] * 1000;
                if (!double.IsNaN(tmpValue) && (tmpValue > max))
                {
                    max = tmpValue;
                    maxPos = kk;
                }
            }
        }

        /// <summary>
        /// Resets everything a run accumulated, so a new run starts with empty series rebuilt from
        /// the settings of its first measured block.
        /// </summary>
        public override string InitOnStartFromStop()
        {
            lock (dataLock)
            {
                med64DataFifo.Clear();
                measuresData = null;
                shiftedMeasuresData = null;
            }

            traceStimParadigms.Clear();
            moveLastMarker = false;

            return null;
        }

        /// <summary>
        /// Recording from stop resets the same state as a plain start.
        /// </summary>
        public override string InitOnRecordFromStop()
        {
            InitOnStartFromStop();
            moveLastMarker = false;
            return null;
        }

        /// <summary>
        /// Stepping forward from stop performs the same resets as InitOnStartFromStop.
        /// </summary>
        public override string InitOnStepFwdFromStop()
        {
            lock (dataLock)
            {
                med64DataFifo.Clear();
                measuresData = null;
                shiftedMeasuresData = null;
            }

            traceStimParadigms.Clear();
            moveLastMarker = false;

            return null;
        }

        /// <summary>
        /// The lock covers only reading the reference; callers use the returned container after
        /// dataLock is released.
        /// </summary>
        public CumulativeEPMeasuresData MeasuresData_ref
        {
            get
            {
                lock (dataLock)
                {
                    return measuresData;
                }
            }
        }

        /// <summary>
        /// Null until a nonzero Shift_ms has been measured; as above, only the reference read is
        /// locked.
        /// </summary>
        public CumulativeEPMeasuresData ShiftedMeasuresData_ref
        {
            get
            {
                lock (dataLock)
                {
                    return shiftedMeasuresData;
                }
            }
        }

        /// <summary>
        /// Returns the display queue itself; only fetching the reference is done under dataLock.
        /// </summary>
        public Med64DataFifo Med64DataFifo_ref
        {
            get
            {
                lock (dataLock)
                {
                    return med64DataFifo;
                }
            }
        }

        /// <summary>
        /// Loaded under ssLock, so the packet path's ssLock-guarded reads do not interleave with a
        /// partial load.
        /// </summary>
        public override void ReadSettingsFromXml(XmlTextReader tr)
        {
            lock (ssLock)
            {
                settings.ReadFromXml(tr);
            }
        }

        /// <summary>
        /// Saved under ssLock, so ssLock-guarded writes in ReceiveDataPacket, such as
        /// CurrentBlockNumber or UpdateDownstream, cannot change fields mid-save.
        /// </summary>
        public override void SaveSettingsToStream(StreamWriter sw)
        {
            lock (ssLock)
            {
                settings.SaveToStream(sw);
            }
        }

        /// <summary>
        /// Changes only the timestamp of the marker at indexOfMark in the protocol's list, which
        /// must be a valid index, then refreshes the protocol's displays and re-sends the results
        /// as a dirty packet.
        /// </summary>
        public void MovePhaseMarker(double prevTime_secs, double newTime_secs, int channel, int measure, int indexOfMark)
        {
            protocol.PhaseMarkersList.List[indexOfMark].TimeStamp_secs = newTime_secs;
            protocol.UpdateDisplays();

            UpdateDownstreamTarget(true);
        }

        public override void UpdateDisplay()
        {
            iNodeUi.UpdateDisplay();
        }

        /// <summary>
        /// true sends the payload flagged for downstream update; false sends it unflagged.
        /// </summary>
        public override void UpdateDownstreamTarget(bool dirty)
        {
            if (dirty)
            {
                SendDirtyPacket();
            }
            else
            {
                SendPacket();
            }
        }

        /// <summary>
        /// Re-emits the current results without new data. Nothing is sent until a block has been
        /// measured, because measuresData, snapshotSettings and med64Data are null before that.
        /// </summary>
        public void SendPacket()
        {
            lock (ssLock)
            {
                if (null == measuresData || null == snapshotSettings ||
                    null == settings.PhaseMarkersList || null == med64Data)
                {
                    return;
                }
            }

            lock (dataLock)
            {
                // Unlike ReceiveDataPacket, this always passes false as the update flag and uses
                // the live marker list rather than a fetched reference.
                typeMeasuresData = new TypeCumulativeEPMeasuresData(
                                    measuresData,
                                    shiftedMeasuresData,
                                    snapshotSettings,
                                    settings.PhaseMarkersList,
                                    med64Data.BlockInfo.SessionStartTime,
                                    med64Data.BlockInfo.StorageNamePrefix,
                                    tmpActiveChannels, traceStimParadigms, false);
            }

            DataPacketEventArgs dpea = new DataPacketEventArgs(typeMeasuresData);

            FirePacketReady(dpea);
        }

        /// <summary>
        /// Same as SendPacket, but it flags the payload for downstream update and first cancels any
        /// pending last-marker move.
        /// </summary>
        public void SendDirtyPacket()
        {
            lock (ssLock)
            {
                if (null == measuresData || null == snapshotSettings ||
                    null == settings.PhaseMarkersList || null == med64Data)
                {
                    return;
                }
            }

            // Cleared before sending, so a pending move is dropped rather than applied to the next
            // data packet.
            moveLastMarker = false;

            lock (dataLock)
            {
                typeMeasuresData = new TypeCumulativeEPMeasuresData(
                                    measuresData,
                                    shiftedMeasuresData,
                                    snapshotSettings,
                                    settings.PhaseMarkersList,
                                    med64Data.BlockInfo.SessionStartTime,
                                    med64Data.BlockInfo.StorageNamePrefix,
                                    tmpActiveChannels, traceStimParadigms, true);
            }

            DataPacketEventArgs dpea = new DataPacketEventArgs(typeMeasuresData);

            FirePacketReady(dpea);
        }


        /// <summary>
        /// Exposes the protocol's own settings object.
        /// </summary>
        public ProtocolSettings ProtocolSettings
        {
            get
            {
                return protocol.settings;
            }
        }

        /// <summary>
        /// Only raises settings.NewMarker under ssLock; no marker is created in this method.
        /// </summary>
        public override void MarkPhase(string phaseName)
        {
            lock (ssLock)
            {
                settings.NewMarker = true;
            }
        }
    }
}
