/*
 * Turns incoming MED64 trace blocks into per-channel evoked-potential measures and sends them
 * downstream as one cumulative packet per processed trace. ReceiveDataPacket joins the forward
 * blocks of a segmented trace in concatFifo, can average several traces in aveFifo and drops
 * traces from steps other than the one chosen. Forward traces then go to DoFeatureExtraction,
 * which hands each configured measure to a Compute method. Each Compute method scans the samples
 * between that measure's cursors on every active channel and adds one value to measuresData. When
 * Shift_ms is nonzero it adds a second value to shiftedMeasuresData, read with the cursors moved
 * by that shift. After that the trace is queued for display, phase markers are updated and a
 * TypeCumulativeEPMeasuresData packet is fired; settings is guarded by ssLock and cloned per
 * trace, while cumulative measures, the display queue and markers are touched under dataLock.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using NationalInstruments;
using NationalInstruments.DAQmx;
using NationalInstruments.UI;
using NationalInstruments.UI.WindowsForms;
using NationalInstruments.Analysis;
using NationalInstruments.Analysis.Math;
using System.Linq;
using System.Xml;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// Consumer node that accepts only TypeMed64Data payloads. Its result is a stream of
    /// TypeCumulativeEPMeasuresData packets that carry every measure collected since the last
    /// reset.
    /// </summary>
    public class ExtractEPMeasuresNode : BaseConsumerNode
    {
        /// <summary>
        /// Clone of settings taken under ssLock for the trace being processed. SendPacket and
        /// SendDirtyPacket reuse the latest clone, so both return without sending until one trace
        /// has been processed.
        /// </summary>
        ExtractEPMeasuresSettings snapshotSettings;
        private CumulativeEPMeasuresData measuresData;                  //This variable accumulates measures for traces with the same stim paradigm
        private CumulativeEPMeasuresData shiftedMeasuresData;           //Shift is to measure spontaneous activity that occurs at some fixd time after stimulus
        public TypeCumulativeEPMeasuresData typeMeasuresData;           //This structure is passed to pipeline nodes
        private bool[] tmpActiveChannels;                               //Active channels according to TypeMed64Data and according to the settings specified by control panel
        private TypeMed64Data med64Data;                                //Private variable that stores incoming data for this object 
        private bool moveLastMarker;                                    //Used to move last phase marker
        private DataBlockFifo concatFifo;                               //Necessary to handle the case that a trace is segmented into multiple packets
        private DataBlockFifo aveFifo;                                   //Necessary to handle the case that 'Averaging OR feature extraction' is turned on.



        /// <summary>
        /// Holds the blocks of the trace shown on screen. Its length is set from TraceDuration_ms
        /// in DisplayEPMeasures, and the display reads it through Med64DataFifo_ref.
        /// </summary>
        private Med64DataFifo med64DataFifo = new Med64DataFifo();  //Queue holding blocks of data for the current stimulation step. Used for display. 

        /// <summary>
        /// dataLock guards the cumulative measures, the display queue and the phase-marker edits.
        /// ssLock guards settings; both locks are public, so other classes can take them too.
        /// </summary>
        public object dataLock = new object();
        public object ssLock = new object();
        public ExtractEPMeasuresSettings settings = new ExtractEPMeasuresSettings();

        /// <summary>
        /// Collects the stimulation step of each trace that reaches the end of ReceiveDataPacket,
        /// in arrival order. The whole list goes out with every packet, and the three Init methods
        /// clear it.
        /// </summary>
        List<int> traceStimParadigms = new List<int>();


        /// <summary>
        /// Buffer limit that both block buffers start with. ReceiveDataPacket replaces it with the
        /// trace length or with NumTracesAveraged before either buffer is used in earnest.
        /// </summary>
        private readonly uint fifoMaxLength = 1; //added 15-Jul-2013
        
        public ExtractEPMeasuresNode(Node node, Protocol protocol)
            : base(node, protocol)
        {
            // The settings share the protocol's phase-marker list object, so markers added or
            // moved here are the ones the protocol sees.
            lock (ssLock)
            {
                settings.PhaseMarkersList = protocol.PhaseMarkersList;
                settings.Protocol = protocol;
            }

            // Both buffers start with a limit of one block; the first block of a trace or the
            // averaging setting resizes them.
            concatFifo = new DataBlockFifo(fifoMaxLength);       //15-Jul-2013
            aveFifo = new DataBlockFifo(fifoMaxLength);           //15-Jul-2013


        }

 
        /// <summary>
        /// Runs on the thread that delivers the packet and returns early at several points: a
        /// partial trace, a filtered step, an unfilled average or an empty measure list. Only a
        /// trace that passes every test reaches the packet firing at the end.
        /// </summary>
        public override void ReceiveDataPacket(Object sender, DataPacketEventArgs dpea)
        {
            // A null payload is ignored without error; any other non-MED64 payload ends in an
            // exception.
            if (dpea.Data == null)
                return;


            if (!(dpea.Data is TypeMed64Data))
                throw PDebug.Ex(this, "Data type mismatch");

            // From here on med64Data is the class field, so SendPacket later uses whichever block,
            // joined trace or average was processed last.
            med64Data = (TypeMed64Data)dpea.Data;


            //Handle the case where the trace is segmented into multiple packets.
            if (med64Data.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.Forward)
            {
                // The first block of a forward trace starts a fresh buffer sized to the trace, one
                // slot per started 500 ms. For example, 1200 ms gives Math.Ceiling(2.4) = 3
                // blocks.
                if (med64Data.BlockInfo.IsFirstBlockOfTrace)
                {
                    concatFifo.Clear();
                    concatFifo.BufferLimit = (uint)Math.Ceiling(med64Data.BlockInfo.TraceDuration_ms / 500.0);   
                }
                // Every forward block is appended, with no check for a block number already held.
                concatFifo.InsertAtEnd(med64Data);

                // A middle block waits here while the buffer is below its limit. Once the buffer
                // is at its limit, processing goes on with this single block instead of returning.
                if (!med64Data.BlockInfo.IsLastBlockOfTrace)
                {
                    if (concatFifo.BufferLength < concatFifo.BufferLimit)
                        return;
                }
                else
                    med64Data = concatFifo.ConcatenateBlocks();
            }
            else if (med64Data.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.ForwardOld)     //this code is never executed because concatNode is replaced with an EPHYS source/feature extraction node combo
            {
                // ForwardOld blocks follow the same first-block reset as Forward ones. The
                // difference is that a block number already buffered is not added twice, and
                // nothing goes on until the last block arrives.
                if (med64Data.BlockInfo.IsFirstBlockOfTrace)
                {
                    concatFifo.Clear();
                    concatFifo.BufferLimit = (uint)Math.Ceiling(med64Data.BlockInfo.TraceDuration_ms / 500.0);  
                }
                if (!concatFifo.BufferContainsBlock(med64Data))
                    concatFifo.InsertAtEnd(med64Data);

                if (!med64Data.BlockInfo.IsLastBlockOfTrace)        
                    return;

                med64Data = concatFifo.ConcatenateBlocks();
            }
            else if (med64Data.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.Backward)       //this code is never executed because concatNode is replaced with an EPHYS source/feature extraction node combo
            {
                // Backward blocks arrive newest first, so the last block of the trace starts the
                // buffer and each older block goes in front. The first block of the trace
                // completes it.
                if (med64Data.BlockInfo.IsLastBlockOfTrace)
                    concatFifo.Clear();

                if (!concatFifo.BufferContainsBlock(med64Data))
                    concatFifo.InsertAtFront(med64Data);

                if (!med64Data.BlockInfo.IsFirstBlockOfTrace)        
                    return;

                med64Data = concatFifo.ConcatenateBlocks();
            }
            
            // These values are read from the block after joining, so they describe the joined
            // trace when several blocks were merged.
            double traceStart_secs = med64Data.BlockInfo.TraceStartOffset.TotalSeconds;
            int blockNumber = med64Data.BlockInfo.BlockNumber;
            int stimulationLoop = med64Data.BlockInfo.StimulationLoop;
            int traceNumber = med64Data.BlockInfo.TraceNumber;
            int stimStep = med64Data.BlockInfo.StimulationStep;
            
            // StimStepTypes.All is one past the last real step number, so it never equals a real
            // step and lets every step through. Any other value keeps only traces of that one
            // step.
            if (settings.WhichToShow != EPhysStimSettings.StimStepTypes.All)
                if (stimStep != settings.WhichToShow)
                    return;

            //Code that averages data
            if (settings.AveragingOn)
            {
                // Only the buffer limit is set under ssLock. AveragingOn and NumTracesAveraged
                // themselves are read from the live settings without a snapshot.
                lock (ssLock)
                {
                    aveFifo.BufferLimit = (uint)settings.NumTracesAveraged;
                }
                // Only forward traces enter the averaging buffer. Backward and ForwardOld traces
                // can still pass the length test below if the buffer is already full, and then
                // they take the current average.
                if (med64Data.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.Forward)
                    aveFifo.InsertAtEnd(med64Data);                                 //add new data into the average buffer

                // Processing stops until the buffer holds NumTracesAveraged traces. For example,
                // with 4 the first three traces produce no measures and no packet.
                if (aveFifo.BufferLength < aveFifo.BufferLimit)        //make sure the buffer is filled with desired number of traces to average.     
                    return;


                //block average of a cue is calculated here.        
                med64Data = aveFifo.Average();

            }


            // Block number, start time and trace number go into the live settings before the
            // measure-count check, so they are updated even when no measures are configured.
            lock (ssLock)
            {
                settings.CurrentBlockNumber = blockNumber;
                settings.CurrentBlockTime_secs = traceStart_secs;
                settings.CurrentTraceNumber = traceNumber;

                // With no measures configured the method returns from inside the lock. In that
                // case no snapshot is taken, nothing is displayed and no packet is fired.
                if (settings.MyMeasures.NumMeasures == 0)
                    return;

                // The block's channel array is changed in place. A channel stays true only when it
                // is active in the data and also selected for export in ActiveChannelExports_ref.
                tmpActiveChannels = med64Data.BlockInfo.ActiveChannels_cpy;
                for (int i = 0; i < tmpActiveChannels.Length; i++)
                    tmpActiveChannels[i] = tmpActiveChannels[i] && settings.ActiveChannelExports_ref[i];

                settings.ActiveChannels_cpy = tmpActiveChannels;
                // The clone is taken after ActiveChannels_cpy is set, so feature extraction and
                // the packet both use the combined channel mask.
                snapshotSettings = (ExtractEPMeasuresSettings)settings.Clone();
                }//lock (settings)

            // Measures are extracted only for Forward traces. Backward and ForwardOld traces skip
            // extraction but still go on to the display and the outgoing packet.
            if (med64Data.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.Forward)     //must check so that we only do this once
            {
                DoFeatureExtraction(med64Data, snapshotSettings);
                }

            PhaseMarkers tmpPhaseMarkers;

            lock (ssLock)
            {
                // This is a reference to the shared marker list, not a copy. Later changes made
                // through tmpPhaseMarkers therefore reach settings and the protocol.
                tmpPhaseMarkers = settings.PhaseMarkersList;
            }


            // Block number 0 marks the start of a run. If the protocol has no steppable producer,
            // earlier phases are deleted first.
            if (blockNumber == 0)
            {

                //This is the very first block for the current stimulation step, so add the very first marker here
                //reset protocol, and show "Baseline label on graph"
                if (!protocol.HasSteppableProducer)
                    protocol.DeleteAllPhases();

                lock (dataLock)
                {
                    // A Baseline marker at time 0 is added only when the list is empty, so block 0
                    // arriving again does not add a second one.
                    if (tmpPhaseMarkers.List.Count == 0)
                        tmpPhaseMarkers.Append(new PhaseMarkers.PhaseMarker(0, blockNumber, traceNumber, "Baseline"));
                }
            }

            lock (dataLock)
            {   
                // When the flag is raised, the last marker is moved to this trace's start and the
                // flag is lowered, so each request moves the marker once. SendDirtyPacket and all
                // three Init methods lower it too.
                if (moveLastMarker)
                {
                    tmpPhaseMarkers.MoveLastMarker(traceStart_secs, blockNumber, traceNumber);

                    moveLastMarker = false;
                }
                }
           

            // The display queue is filled before the packet is built, so the screen can show a
            // trace before downstream nodes receive its measures.
            DisplayEPMeasures(med64Data, snapshotSettings);      //for iDisplayConnection data exchange

            // One step number is recorded per trace that got this far, including Backward and
            // ForwardOld traces that skipped extraction.
            traceStimParadigms.Add(med64Data.BlockInfo.StimulationStep);

            lock (ssLock)
            {
                // The packet takes the cumulative measure objects and the paradigm list themselves
                // along with the snapshot. The UpdateDownstream flag is passed as it stands.
                typeMeasuresData = new TypeCumulativeEPMeasuresData(measuresData, shiftedMeasuresData, snapshotSettings, tmpPhaseMarkers, med64Data.BlockInfo.SessionStartTime, med64Data.BlockInfo.StorageNamePrefix, tmpActiveChannels, traceStimParadigms, settings.UpdateDownstream);
                // Lowering the flag right after use means only one packet carries each raised
                // request.
                settings.UpdateDownstream = false;
            }

            //Fire event here. It's critical that the event is sent to the next node,
            //because the next node deals with phase markers and other state 
            //variables that can only be updated in the context of this thread, and not the context
            //of the  multiple worker threads that call ReceiveDataPacket.         
            DataPacketEventArgs a = new DataPacketEventArgs(typeMeasuresData);
            FirePacketReady(a);

        }

        /// <summary>
        /// Stopping empties only the averaging buffer. The cumulative measures and the display
        /// queue are left as they are until one of the Init methods runs.
        /// </summary>
        protected override void CleanupOnStop()
        {
            aveFifo.Clear();
        }

        /// <summary>
        /// Queues a processed trace for on-screen display and asks the UI to redraw. Its only
        /// caller is ReceiveDataPacket, which passes the final (joined or averaged) trace and the
        /// current snapshot.
        /// </summary>
        private void DisplayEPMeasures(TypeMed64Data med64Data, ExtractEPMeasuresSettings snapshotSettings)
        {
            if (med64Data == null)
                return;

            lock (dataLock)
            {
                int qSize;
                // The queue gets one slot per whole 500 ms, with at least one. For example, 1200
                // ms gives 1200 / 500 = 2 slots, and 300 ms gives 1.
                if (snapshotSettings.TraceDuration_ms < 500)
                    qSize = 1;
                else
                    qSize = snapshotSettings.TraceDuration_ms / 500;

                // A change in wanted length empties the queue before resizing, so blocks from a
                // trace of the old length are not shown with the new one.
                if (med64DataFifo.Size != qSize)
                {
                    med64DataFifo.Clear();
                    med64DataFifo.Size = qSize;
                }

                // A block whose number is already queued is not added again, so repeated
                // processing of the same block does not duplicate it on screen.
                if (!med64DataFifo.BlockIsInFifo(med64Data))
                {
                    // Backward blocks are older than those already queued and go to the front;
                    // forward kinds go to the back. Any other block type ends in an exception
                    // while dataLock is held.
                    if (med64Data.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.Backward)
                        med64DataFifo.AddToStart(med64Data);
                    else if (med64Data.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.Forward || med64Data.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.ForwardOld)
                        med64DataFifo.AddToEnd(med64Data);
                    else
                        throw PDebug.Ex(this, "Invalid block type");
                }
            }

            // The UI is told to redraw outside dataLock, so the display code can take dataLock
            // itself while it reads the queue.
            iNodeUi.UpdateDisplay();

            lock (dataLock)
            {
                med64Data = null;
            }
        }

        /// <summary>
        /// Works out every configured measure for one trace and adds the results to the cumulative
        /// sets. It is called only for Forward traces, with the snapshot taken in
        /// ReceiveDataPacket.
        /// </summary>
        private void DoFeatureExtraction(TypeMed64Data med64Data, ExtractEPMeasuresSettings settingsSnapshot)
        {
            if (med64Data == null)
                return;

            // A trace with zero or negative block duration is rejected with an exception before
            // any measure is added.
            if (med64Data.BlockInfo.BlockDuration_ms <= 0)
                throw PDebug.Ex(this, "med64Data.SampleBlockDuration_ms" + med64Data.BlockInfo.BlockDuration_ms);

            // The cumulative set is created the first time it is needed, sized by channel count
            // and measure count from the snapshot. It then keeps growing until an Init method sets
            // it back to null.
            if (measuresData == null)
            {
                lock (dataLock)
                {
                    measuresData = new CumulativeEPMeasuresData(settingsSnapshot.NumChannels, settingsSnapshot.MyMeasures.NumMeasures);      //So as not to overwhelm the protocol file, we don't save all the individual traces. Instead we save the block-averaged
                }                                                                                                 //measures, and the standard deviation of the measures that have been cumulatively collected for each cue step.
            }

            lock (dataLock)
            {
                // The shifted set exists only while Shift_ms is nonzero. Once created it stays,
                // even if Shift_ms later returns to 0.
                if (settingsSnapshot.Shift_ms != 0)
                {
                    if (shiftedMeasuresData == null)
                        shiftedMeasuresData = new CumulativeEPMeasuresData(settingsSnapshot.NumChannels, settingsSnapshot.MyMeasures.NumMeasures);
                }

                int numMeasures = settingsSnapshot.MyMeasures.NumMeasures;

                // Each Compute method below takes dataLock again while it is already held here;
                // Monitor locks can be re-entered by the same thread.
                for (int measure = 0; measure < numMeasures; measure++)
                {
                    switch (settingsSnapshot.MyMeasures.GetMeasure_ref(measure).Type)
                    {
                        case EPMeasures.MeasureTypes.AmplitudePeakToPeak:
                            // Each case computes the measure on the cursors as set, and then, when
                            // Shift_ms is nonzero, computes it again with every cursor moved later
                            // by Shift_ms into the shifted set.
                            ComputeAmplitudePeakToPeak(med64Data, settingsSnapshot, measure, measuresData, 0, null);
                            if (settingsSnapshot.Shift_ms != 0)
                                ComputeAmplitudePeakToPeak(med64Data, settingsSnapshot, measure, shiftedMeasuresData, settingsSnapshot.Shift_ms, null);
                            break;

                        case EPMeasures.MeasureTypes.AmplitudeMaximum:
                            ComputeAmplitudeAbsoluteMaximum(med64Data, settingsSnapshot, measure, measuresData, 0, null);
                            if (settingsSnapshot.Shift_ms != 0)
                                ComputeAmplitudeAbsoluteMaximum(med64Data, settingsSnapshot, measure, shiftedMeasuresData, settingsSnapshot.Shift_ms, null);
                            break;

                        case EPMeasures.MeasureTypes.AmplitudeMinimum:
                            ComputeAmplitudeAbsoluteMinimum(med64Data, settingsSnapshot, measure, measuresData, 0, null);
                            if (settingsSnapshot.Shift_ms != 0)
                                ComputeAmplitudeAbsoluteMinimum(med64Data, settingsSnapshot, measure, shiftedMeasuresData, settingsSnapshot.Shift_ms, null);
                            break;

                        case EPMeasures.MeasureTypes.TimeOfAmplitudeMaximum:
                            ComputeTimeOfAmplitudeAbsoluteMaximum(med64Data, settingsSnapshot, measure, measuresData, 0, null);
                            if (settingsSnapshot.Shift_ms != 0)
                                ComputeTimeOfAmplitudeAbsoluteMaximum(med64Data, settingsSnapshot, measure, shiftedMeasuresData, settingsSnapshot.Shift_ms, null);
                            break;

                        case EPMeasures.MeasureTypes.TimeOfAmplitudeMinimum:
                            ComputeTimeOfAmplitudeAbsoluteMinimum(med64Data, settingsSnapshot, measure, measuresData, 0, null);
                            if (settingsSnapshot.Shift_ms != 0)
                                ComputeTimeOfAmplitudeAbsoluteMinimum(med64Data, settingsSnapshot, measure, shiftedMeasuresData, settingsSnapshot.Shift_ms, null);
                            break;

                        case EPMeasures.MeasureTypes.TimeFromMaximumToHalfMaximum:
                            ComputeTimeFromMaximumToHalfMaximum(med64Data, settingsSnapshot, measure, measuresData, 0, null);
                            if (settingsSnapshot.Shift_ms != 0)
                                ComputeTimeFromMaximumToHalfMaximum(med64Data, settingsSnapshot, measure, shiftedMeasuresData, settingsSnapshot.Shift_ms, null);
                            break;

                        case EPMeasures.MeasureTypes.TimeFromMinimumToHalfMinimum:
                            ComputeTimeFromMinimumToHalfMinimum(med64Data, settingsSnapshot, measure, measuresData, 0, null);
                            if (settingsSnapshot.Shift_ms != 0)
                                ComputeTimeFromMinimumToHalfMinimum(med64Data, settingsSnapshot, measure, shiftedMeasuresData, settingsSnapshot.Shift_ms, null);
                            break;

                        case EPMeasures.MeasureTypes.AreaAbsolute:
                            ComputeArea(med64Data, settingsSnapshot, measure, measuresData, 0, null);
                            if (settingsSnapshot.Shift_ms != 0)
                                ComputeArea(med64Data, settingsSnapshot, measure, shiftedMeasuresData, settingsSnapshot.Shift_ms, null);
                            break;

                        case EPMeasures.MeasureTypes.AreaPopSpike:
                            ComputeAreaPopSpike(med64Data, settingsSnapshot, measure, measuresData, 0, null);
                            if (settingsSnapshot.Shift_ms != 0)
                                ComputeAreaPopSpike(med64Data, settingsSnapshot, measure, shiftedMeasuresData, settingsSnapshot.Shift_ms, null);
                            break;

                        case EPMeasures.MeasureTypes.SlopeLinearFit:
                            // The two numbers before the last argument are the low and high
                            // percentages of the rise or fall between extremes. They mark the
                            // stretch of samples that the line is fitted to.
                            ComputeSlope(med64Data, settingsSnapshot, measure, measuresData, 0, 0, 100, null);
                            if (settingsSnapshot.Shift_ms != 0)
                                ComputeSlope(med64Data, settingsSnapshot, measure, shiftedMeasuresData, settingsSnapshot.Shift_ms, 0, 100, null);
                            break;

                        case EPMeasures.MeasureTypes.Slope1090LinearFit:
                            ComputeSlope(med64Data, settingsSnapshot, measure, measuresData, 0, 10, 90, null);
                            if (settingsSnapshot.Shift_ms != 0)
                                ComputeSlope(med64Data, settingsSnapshot, measure, shiftedMeasuresData, settingsSnapshot.Shift_ms, 10, 90, null);
                            break;

                        case EPMeasures.MeasureTypes.Slope1040LinearFit:
                            ComputeSlope(med64Data, settingsSnapshot, measure, measuresData, 0, 60, 90, null);
                            if (settingsSnapshot.Shift_ms != 0)
                                ComputeSlope(med64Data, settingsSnapshot, measure, shiftedMeasuresData, settingsSnapshot.Shift_ms, 60, 90, null);
                            break;

                        case EPMeasures.MeasureTypes.PPRAmplitudePeakToPeak:
                            // PPR cases differ from the plain ones only in their shifted call,
                            // which also gets measuresData. CalcPercentageChange then combines
                            // each shifted value with the unshifted value from the same trace.
                            ComputeAmplitudePeakToPeak(med64Data, settingsSnapshot, measure, measuresData, 0, null);
                            if (settingsSnapshot.Shift_ms != 0)
                                ComputeAmplitudePeakToPeak(med64Data, settingsSnapshot, measure, shiftedMeasuresData, settingsSnapshot.Shift_ms, measuresData);
                            break;

                        case EPMeasures.MeasureTypes.PPRAmplitudeMaximum:
                            ComputeAmplitudeAbsoluteMaximum(med64Data, settingsSnapshot, measure, measuresData, 0, null);
                            if (settingsSnapshot.Shift_ms != 0)
                                ComputeAmplitudeAbsoluteMaximum(med64Data, settingsSnapshot, measure, shiftedMeasuresData, settingsSnapshot.Shift_ms, measuresData);
                            break;

                        case EPMeasures.MeasureTypes.PPRAmplitudeMinimum:
                            ComputeAmplitudeAbsoluteMinimum(med64Data, settingsSnapshot, measure, measuresData, 0, null);
                            if (settingsSnapshot.Shift_ms != 0)
                                ComputeAmplitudeAbsoluteMinimum(med64Data, settingsSnapshot, measure, shiftedMeasuresData, settingsSnapshot.Shift_ms, measuresData);
                            break;

                        case EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMaximum:
                            ComputeTimeOfAmplitudeAbsoluteMaximum(med64Data, settingsSnapshot, measure, measuresData, 0, null);
                            if (settingsSnapshot.Shift_ms != 0)
                                ComputeTimeOfAmplitudeAbsoluteMaximum(med64Data, settingsSnapshot, measure, shiftedMeasuresData, settingsSnapshot.Shift_ms, measuresData);
                            break;

                        case EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMinimum:
                            ComputeTimeOfAmplitudeAbsoluteMinimum(med64Data, settingsSnapshot, measure, measuresData, 0, null);
                            if (settingsSnapshot.Shift_ms != 0)
                                ComputeTimeOfAmplitudeAbsoluteMinimum(med64Data, settingsSnapshot, measure, shiftedMeasuresData, settingsSnapshot.Shift_ms, measuresData);
                            break;

                        case EPMeasures.MeasureTypes.PPRAreaAbsolute:
                            ComputeArea(med64Data, settingsSnapshot, measure, measuresData, 0, null);
                            if (settingsSnapshot.Shift_ms != 0)
                                ComputeArea(med64Data, settingsSnapshot, measure, shiftedMeasuresData, settingsSnapshot.Shift_ms, measuresData);
                            break;

                        case EPMeasures.MeasureTypes.PPRAreaPopSpike:
                            ComputeAreaPopSpike(med64Data, settingsSnapshot, measure, measuresData, 0, null);
                            if (settingsSnapshot.Shift_ms != 0)
                                ComputeAreaPopSpike(med64Data, settingsSnapshot, measure, shiftedMeasuresData, settingsSnapshot.Shift_ms, measuresData);
                            break;

                        case EPMeasures.MeasureTypes.PPRSlopeLinearFit:
                            ComputeSlope(med64Data, settingsSnapshot, measure, measuresData, 0, 0, 100, null);
                            if (settingsSnapshot.Shift_ms != 0)
                                ComputeSlope(med64Data, settingsSnapshot, measure, shiftedMeasuresData, settingsSnapshot.Shift_ms, 0, 100, measuresData);
                            break;

                        case EPMeasures.MeasureTypes.PPRSlope1090LinearFit:
                            ComputeSlope(med64Data, settingsSnapshot, measure, measuresData, 0, 10, 90, null);
                            if (settingsSnapshot.Shift_ms != 0)
                                ComputeSlope(med64Data, settingsSnapshot, measure, shiftedMeasuresData, settingsSnapshot.Shift_ms, 10, 90, measuresData);
                            break;

                        case EPMeasures.MeasureTypes.PPRSlope1040LinearFit:
                            ComputeSlope(med64Data, settingsSnapshot, measure, measuresData, 0, 60, 90, null);
                            if (settingsSnapshot.Shift_ms != 0)
                                ComputeSlope(med64Data, settingsSnapshot, measure, shiftedMeasuresData, settingsSnapshot.Shift_ms, 60, 90, measuresData);
                            break;
                    }//switch
                }//for
            }//lock
            
        }//DoFeatureExtraction

        /// <summary>
        /// Records, for each active channel, the scaled range between the largest and smallest
        /// sample in the cursor window. The range is made negative when the maximum comes after the
        /// minimum.
        /// </summary>
        private void ComputeAmplitudePeakToPeak(TypeMed64Data med64Data, ExtractEPMeasuresSettings settingsSnapshot, int selectedMeasure, CumulativeEPMeasuresData measuresData, double shift_ms, CumulativeEPMeasuresData measuresForRatioCalc)
        {
            double cursor1 = 0, cursor2 = 0;
            // Converts milliseconds to sample indexes. For example, at 20000 Hz there are 20
            // samples per ms, so a cursor at 5.3 ms becomes index floor(106) = 106.
            double msFactor = med64Data.BlockInfo.SamplingFreq_Hz / 1000.0;

            lock (dataLock)     //changed from lock (measuresData)
            {
                for (int channel = 0; channel < med64Data.BlockInfo.NumChannels; channel++)
                {
                    if (med64Data.BlockInfo.IsActiveChannel(channel))
                    {
                        // Cursor positions are in milliseconds from the start of the trace, and
                        // each channel has its own. A NaN cursor skips that channel for this
                        // measure.
                        cursor1 = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(channel, 1) + shift_ms;
                        cursor2 = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(channel, 2) + shift_ms;

                        if (!double.IsNaN(cursor1) && !double.IsNaN(cursor2))
                        {
                            // Flooring the start and taking the ceiling of the end widens the
                            // window to whole samples. For example, 10.01 ms at 20 samples per ms
                            // gives an end of ceil(200.2) = 201.
                            int kStart = (int)Math.Floor(cursor1 * msFactor);
                            int kEnd = (int)Math.Ceiling(cursor2 * msFactor);


                            int dataSize = med64Data.DataMatrix.GetLength(0);
                            // Clamps the window into the sample array and makes sure it holds at
                            // least one sample before the first read below.
                            CheckIndexLimits(dataSize, ref kStart, ref kEnd);



                            

                            // Samples are multiplied by 1000 before they are compared. The first
                            // sample seeds both extremes, so a window of NaN samples keeps the
                            // first sample's value.
                            double max = med64Data.DataMatrix[kStart, channel] * 1000;
                            double min = max;
                            int minPos = kStart;
                            int maxPos = kStart;



                            // The end index is not included, so the window is kStart up to kEnd -
                            // 1.
                            for (int k = kStart; k < kEnd && k < dataSize; k++)
                            {
                                double tmp = med64Data.DataMatrix[k, channel] * 1000;
                                if (!double.IsNaN(tmp))
                                {
                                    if (tmp > max)
                                    {
                                        max = tmp;
                                        maxPos = k;
                                    }
                                    if (tmp < min)
                                    {
                                        min = tmp;
                                        minPos = k;
                                    }
                                }
                            }//for

                            double peakToPeak = max - min;
                            // For example, a minimum of -1.5 at index 100 followed by a maximum of
                            // 0.5 at index 120 gives 2.0, which is recorded as -2.0. If the
                            // minimum comes second, the result stays positive.
                            if (maxPos > minPos)             //if max comes after min
                            {
                                if (peakToPeak > 0f)
                                    peakToPeak = -peakToPeak;
                            }

                            // Without a ratio set, or with no shift, the value passes through
                            // unchanged.
                            double perChange = CalcPercentageChange(selectedMeasure, shift_ms, measuresForRatioCalc, channel, peakToPeak);



                            // Each value is filed under its channel and measure, stamped with the
                            // trace start in seconds.
                            measuresData.Add(channel, selectedMeasure, perChange, med64Data.BlockInfo.TraceStartOffset.TotalSeconds);


                        }//if
                    }//if

                }//for

            }//lock
        }//ComputePeakToPeak

        /// <summary>
        /// Records the lowest scaled sample in each active channel's cursor window. The maximum is
        /// tracked by the same loop but not used in the result.
        /// </summary>
        private void ComputeAmplitudeAbsoluteMinimum(TypeMed64Data med64Data, ExtractEPMeasuresSettings settingsSnapshot, int selectedMeasure, CumulativeEPMeasuresData measuresData, double shift_ms, CumulativeEPMeasuresData measuresForRatioCalc)
        {
            double cursor1 = 0, cursor2 = 0;
            double msFactor = med64Data.BlockInfo.SamplingFreq_Hz / 1000.0;

            lock (dataLock)     //changed from lock (measuresData)
            {
                for (int channel = 0; channel < med64Data.BlockInfo.NumChannels; channel++)
                {
                    if (med64Data.BlockInfo.IsActiveChannel(channel))
                    {

                        //get cursor 1 and 2 values
                        cursor1 = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(channel, 1) + shift_ms;
                        cursor2 = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(channel, 2) + shift_ms;

                        if (!double.IsNaN(cursor1) && !double.IsNaN(cursor2))
                        {
                            int kStart = (int)Math.Floor(cursor1 * msFactor);
                            int kEnd = (int)Math.Ceiling(cursor2 * msFactor);

                            int dataSize = med64Data.DataMatrix.GetLength(0);
                            CheckIndexLimits(dataSize, ref kStart, ref kEnd);

                            double max = med64Data.DataMatrix[kStart, channel] * 1000;
                            double min = max;

                            for (int k = kStart; k < kEnd && k < dataSize; k++)
                            {
                                double tmp = med64Data.DataMatrix[k, channel] * 1000;
                                if (!double.IsNaN(tmp))
                                {
                                    if (tmp > max)
                                        max = tmp;
                                    if (tmp < min)
                                        min = tmp;
                                }
                            }//for

                            // The minimum is what is recorded here; the same scan in the maximum
                            // method records max instead.
                            double perChange = CalcPercentageChange(selectedMeasure, shift_ms, measuresForRatioCalc, channel, min);

                            measuresData.Add(channel, selectedMeasure, perChange, med64Data.BlockInfo.TraceStartOffset.TotalSeconds);
                            
                        }
                    }
                }//for
            }
        }//ComputeAmplitudeAbsoluteMinimum

        //22-07-2013
        private void ComputeAmplitudeAbsoluteMaximum(TypeMed64Data med64Data, ExtractEPMeasuresSettings settingsSnapshot, int selectedMeasure, CumulativeEPMeasuresData measuresData, double shift_ms, CumulativeEPMeasuresData measuresForRatioCalc)
        {
            double cursor1 = 0, cursor2 = 0;
            double msFactor = med64Data.BlockInfo.SamplingFreq_Hz / 1000.0;

            lock (dataLock)     //changed from lock (measuresData)
            {
                for (int channel = 0; channel < med64Data.BlockInfo.NumChannels; channel++)
                {
                    if (med64Data.BlockInfo.IsActiveChannel(channel))
                    {

                        //get cursor 1 and 2 values
                        cursor1 = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(channel, 1) + shift_ms;
                        cursor2 = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(channel, 2) + shift_ms;

                        if (!double.IsNaN(cursor1) && !double.IsNaN(cursor2))
                        {
                            int kStart = (int)Math.Floor(cursor1 * msFactor);
                            int kEnd = (int)Math.Ceiling(cursor2 * msFactor);

                            int dataSize = med64Data.DataMatrix.GetLength(0);
                            CheckIndexLimits(dataSize, ref kStart, ref kEnd);

                            double max = med64Data.DataMatrix[kStart, channel] * 1000;
                            double min = max;

                            for (int k = kStart; k < kEnd && k < dataSize; k++)
                            {
                                double tmp = med64Data.DataMatrix[k, channel] * 1000;
                                if (!double.IsNaN(tmp))
                                {
                                    if (tmp > max)
                                        max = tmp;
                                    if (tmp < min)
                                        min = tmp;
                                }
                            }//for

                            double perChange = CalcPercentageChange(selectedMeasure, shift_ms, measuresForRatioCalc, channel, max);

                            measuresData.Add(channel, selectedMeasure, perChange, med64Data.BlockInfo.TraceStartOffset.TotalSeconds);
                        }
                    }
                }//for

            }//lock
        }//ComputeAmplitudeAbsoluteMaximum

        /// <summary>
        /// Fits a straight line through the samples between two percent levels of the swing between
        /// the window's extremes. The first output of the fit is recorded per active channel.
        /// </summary>
        private void ComputeSlope(TypeMed64Data med64Data, ExtractEPMeasuresSettings settingsSnapshot, int selectedMeasure, CumulativeEPMeasuresData measuresData, double shift_ms, double minPercent, double maxPercent, CumulativeEPMeasuresData measuresForRatioCalc)
        {
            double msFactor = med64Data.BlockInfo.SamplingFreq_Hz / 1000.0;
            // Milliseconds per sample. At 20000 Hz this is 0.05 ms, so the fitted x values are
            // spaced 0.05 ms apart.
            double timeFactor = 1000.0 / med64Data.BlockInfo.SamplingFreq_Hz;

            lock (dataLock)     //changed from lock (measuresData)
            {
                for (int channel = 0; channel < med64Data.BlockInfo.NumChannels; channel++)
                {
                    if (med64Data.BlockInfo.IsActiveChannel(channel))
                    {

                        //get cursor 1 and 2 values
                        double cursor1 = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(channel, 1) + shift_ms;
                        double cursor2 = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(channel, 2) + shift_ms;

                        if (!double.IsNaN(cursor1) && !double.IsNaN(cursor2))
                        {
                            int kStart = (int)Math.Floor(cursor1 * msFactor);
                            int kEnd = (int)Math.Ceiling(cursor2 * msFactor);

                            int dataSize = med64Data.DataMatrix.GetLength(0);
                            CheckIndexLimits(dataSize, ref kStart, ref kEnd);

                            double max, min;
                            int minIndex, maxIndex;
                            // FindMinMax works on unscaled samples and includes kEnd itself,
                            // unlike the Compute loops, which stop before kEnd.
                            FindMinMax(med64Data.DataMatrix, channel, kStart, kEnd, out min, out max, out minIndex, out maxIndex);

                            //calculate slope of line that passes through all points from minPercent to max percent on falling slope of data
                            int indexAt_minPercent, indexAt_maxPercent;

                            // The two percent levels give two indexes on the swing between the
                            // extremes. They are put in order next, because which one comes first
                            // depends on whether the minimum or the maximum is earlier.
                            FindPercent(med64Data.DataMatrix, channel, minIndex, maxIndex, minPercent, out indexAt_minPercent);
                            FindPercent(med64Data.DataMatrix, channel, minIndex, maxIndex, maxPercent, out indexAt_maxPercent);

                            int startPercentDataPt = Math.Min(indexAt_minPercent, indexAt_maxPercent);
                            int endPercentDataPt = Math.Max(indexAt_minPercent, indexAt_maxPercent);
                            int numVals = 0;
                            double timeVal = 0.0;
                            double dataVal = 0.0;

                            // The fit covers both end indexes, so indexes 40 to 45 give 6 points.
                            int numDataPts = endPercentDataPt - startPercentDataPt + 1;

                            double[] XtimeSpan = new double[numDataPts];
                            double[] YdataVals = new double[numDataPts];
                            int index = 0;
                            for (int k = startPercentDataPt; k <= endPercentDataPt; k++)
                            {
                                numVals++;
                                dataVal = med64Data.DataMatrix[k, channel] * 1000;
                                // X values start at one sample step rather than zero. Shifting
                                // every x by the same amount moves only the intercept and leaves
                                // the slope of the fit unchanged.
                                timeVal = numVals * timeFactor;//in mSec
                                XtimeSpan[index] = timeVal;
                                YdataVals[index] = dataVal;
                                index++;
                            }
                            double orientation = 0.0;
                            double slope = 0.0;
                            double chi2 = 0.0;
                            try                                                             //Catch exceptions from the linear fit, e.g. when an empty trace is recorded,
                            {                                                               //so that they don't crash the software
                                // Two or fewer points record NaN instead of fitting. If the
                                // fitting library throws, the message is logged and NaN is
                                // recorded, so one bad channel does not stop the others.
                                if (XtimeSpan.Length > 2)
                                    NationalInstruments.Analysis.Math.CurveFit.LinearFit(XtimeSpan, YdataVals, FitMethod.LeastSquares, out orientation, out slope, out chi2);   //simply regress data between two cursors
                                else
                                    orientation = double.NaN;
                            }
                            catch (Exception excpt)
                            {
                                PDebug.Tag(this, excpt.Message);
                                orientation = Double.NaN;
                            }

                            // orientation holds the first out value of LinearFit, and that value
                            // is the one recorded.
                            double perChange = CalcPercentageChange(selectedMeasure, shift_ms, measuresForRatioCalc, channel, orientation);

                            measuresData.Add(channel, selectedMeasure, perChange, med64Data.BlockInfo.TraceStartOffset.TotalSeconds);
                        }
                    }
                }//for
            }
        }//ComputeSlope

        /// <summary>
        /// Records, for each active channel, the area under the absolute value of the trace between
        /// the cursors, summed with the trapezoid rule.
        /// </summary>
        private void ComputeArea(TypeMed64Data med64Data, ExtractEPMeasuresSettings settingsSnapshot, int selectedMeasure, CumulativeEPMeasuresData measuresData, double shift_ms, CumulativeEPMeasuresData measuresForRatioCalc)
        {
            double cursor1 = 0, cursor2 = 0;
            double msFactor = med64Data.BlockInfo.SamplingFreq_Hz / 1000.0;

            lock (dataLock)     //changed from lock (measuresData)
            {
                for (int channel = 0; channel < med64Data.BlockInfo.NumChannels; channel++)
                {
                    if (med64Data.BlockInfo.IsActiveChannel(channel))
                    {
                        cursor1 = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(channel, 1) + shift_ms;
                        cursor2 = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(channel, 2) + shift_ms;

                        if (!double.IsNaN(cursor1) && !double.IsNaN(cursor2))
                        {
                            int kStart = (int)Math.Floor(cursor1 * msFactor);
                            int kEnd = (int)Math.Ceiling(cursor2 * msFactor);

                            int dataSize = med64Data.DataMatrix.GetLength(0);
                            // The clamp keeps kEnd at or below the last index, and the loop stops
                            // before kEnd, so reading k + 1 stays inside the array.
                            CheckIndexLimits(dataSize, ref kStart, ref kEnd);

                            double min = med64Data.DataMatrix[kStart, channel] * 1000;
                            

                            double timeIncrement_ms = 1000.0 / med64Data.BlockInfo.SamplingFreq_Hz;
                            double area = 0;

                            double dataij = 0;
                            double dataNextij = 0;
                            double absDataij = 0;
                            double absDataNextij = 0;

                            for (int k = kStart; k < kEnd; k++)
                            {
                                dataij = med64Data.DataMatrix[k, channel] * 1000;
                                dataNextij = med64Data.DataMatrix[k + 1, channel] * 1000;
                                
                                absDataij = Math.Abs(dataij);
                                absDataNextij = Math.Abs(dataNextij);

                                if (!double.IsNaN(absDataij) && !double.IsNaN(absDataNextij))
                                {
                                    // Each trapezoid is the mean of two neighbouring absolute
                                    // samples times the time step. For example, 1 and -3 at 0.05
                                    // ms add (1 + 3) * 0.05 / 2 = 0.1.
                                    area = area + (((absDataij + absDataNextij) * timeIncrement_ms) / 2);
                                }
                            }//for

                            double perChange = CalcPercentageChange(selectedMeasure, shift_ms, measuresForRatioCalc, channel, area);

                            measuresData.Add(channel, selectedMeasure, perChange, med64Data.BlockInfo.TraceStartOffset.TotalSeconds);
                        }
                    }
                }//for
            }
        }

        /// <summary>
        /// Records, for each active channel, the area between the trace and a straight baseline
        /// drawn between the highest sample before the middle cursor and the highest sample after
        /// it.
        /// </summary>
        private void ComputeAreaPopSpike(TypeMed64Data med64Data, ExtractEPMeasuresSettings settingsSnapshot, int selectedMeasure, CumulativeEPMeasuresData measuresData, double shift_ms, CumulativeEPMeasuresData measuresForRatioCalc)
        {
            double cursor1 = 0, cursor2 = 0, cursor3 = 0;
            double msFactor = med64Data.BlockInfo.SamplingFreq_Hz / 1000.0;
            double timeIncrement_ms = 1000.0 / med64Data.BlockInfo.SamplingFreq_Hz;

            lock (dataLock)     //changed from lock (measuresData)
            {
                for (int channel = 0; channel < med64Data.BlockInfo.NumChannels; channel++)
                {
                    if (med64Data.BlockInfo.IsActiveChannel(channel))
                    {
                        cursor1 = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(channel, 1) + shift_ms;
                        cursor2 = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(channel, 2) + shift_ms;
                        cursor3 = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(channel, 3) + shift_ms;

                        if (!double.IsNaN(cursor1) && !double.IsNaN(cursor2) && !double.IsNaN(cursor3))
                        {
                            //get the two sections of data
                            int kStart = (int)Math.Floor(cursor1 * msFactor);
                            // The middle cursor is rounded rather than floored or ceiled, because
                            // it splits the range into a left half and a right half.
                            int kMid = (int)Math.Round(cursor2 * msFactor);
                            int kEnd = (int)Math.Ceiling(cursor3 * msFactor);


                            int dataSize = med64Data.DataMatrix.GetLength(0);
                            CheckIndexLimits(dataSize, ref kStart, ref kMid, ref kEnd);

                            double maxValLeftHalf;
                            double maxValRightHalf;
                            int maxLeftIndx;
                            int maxRightIndx;

                            // Both halves include kMid, so the same sample can be the peak of each
                            // half.
                            GetMax(med64Data, channel, kStart, kMid, out maxValLeftHalf, out maxLeftIndx);
                            GetMax(med64Data, channel, kMid, kEnd, out maxValRightHalf, out maxRightIndx);

                            double xLeftHalf = maxLeftIndx * timeIncrement_ms;
                            double xRightHalf = maxRightIndx * timeIncrement_ms;
                            // The baseline goes through both peaks. For example, peaks of 2 at
                            // index 100 and 1 at index 200 with 0.05 ms steps sit at 5 and 10 ms,
                            // giving a slope of -0.2 per ms and an intercept of 3. Equal x values
                            // give a flat line.
                            double slope = ((xRightHalf - xLeftHalf) == 0) ? 0 : (maxValRightHalf - maxValLeftHalf) / (xRightHalf - xLeftHalf);
                            double yIntercept = maxValRightHalf - (slope * xRightHalf);

                            double area = 0;
                            double dataij = 0;
                            double dataNextij = 0;
                            double shiftedabsDataij = 0;
                            double shiftedabsDataNextij = 0;

                            // Makes sure the right peak index is above the left one and at most
                            // the last index, so the loop has at least one step and k + 1 stays in
                            // range.
                            CheckIndexLimits(dataSize, ref maxLeftIndx, ref maxRightIndx);

                            for (int k = maxLeftIndx; k < maxRightIndx; k++)
                            {
                                dataij = med64Data.DataMatrix[k, channel] * 1000;
                                dataNextij = med64Data.DataMatrix[k + 1, channel] * 1000;
                                double straightLineDataij = (slope * (k * timeIncrement_ms)) + yIntercept;
                                double straightLineDataNextij = (slope * ((k + 1) * timeIncrement_ms)) + yIntercept;
                                
                                // The distance from the baseline is taken as an absolute value on
                                // both sides, so dips below the line add to the area just as rises
                                // above it do.
                                shiftedabsDataij = (dataij > straightLineDataij) ? dataij - straightLineDataij : straightLineDataij - dataij;
                                shiftedabsDataNextij = (dataNextij > straightLineDataNextij) ? dataNextij - straightLineDataNextij : straightLineDataNextij - dataNextij;

                                if (!double.IsNaN(shiftedabsDataij) && !double.IsNaN(shiftedabsDataNextij))
                                {
                                    area = area + (((shiftedabsDataij + shiftedabsDataNextij) * timeIncrement_ms) / 2);
                                }
                            }//for

                            double perChange = CalcPercentageChange(selectedMeasure, shift_ms, measuresForRatioCalc, channel, area);

                            measuresData.Add(channel, selectedMeasure, perChange, med64Data.BlockInfo.TraceStartOffset.TotalSeconds);
                        }
                    }
                }//for
            }
        }

        /// <summary>
        /// Records, per active channel, the time in milliseconds from cursor 1 to the lowest sample
        /// between cursor 2 and cursor 3. Samples before cursor 2 are not searched.
        /// </summary>
        private void ComputeTimeOfAmplitudeAbsoluteMinimum(TypeMed64Data med64Data, ExtractEPMeasuresSettings settingsSnapshot, int selectedMeasure, CumulativeEPMeasuresData measuresData, double shift_ms, CumulativeEPMeasuresData measuresForRatioCalc)
        {
            double cursor1 = 0, cursor2 = 0, cursor3 = 0;
            double msFactor = med64Data.BlockInfo.SamplingFreq_Hz / 1000.0;
            // Despite the name, this is milliseconds per sample: 1 divided by samples per ms.
            double timeIncrement_s = 1.0 / msFactor;

            lock (dataLock)     //changed from lock (measuresData)
            {
                for (int channel = 0; channel < med64Data.BlockInfo.NumChannels; channel++)
                {
                    if (med64Data.BlockInfo.IsActiveChannel(channel))
                    {
                        cursor1 = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(channel, 1) + shift_ms;
                        cursor2 = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(channel, 2) + shift_ms;
                        cursor3 = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(channel, 3) + shift_ms;

                        if (!double.IsNaN(cursor1) && !double.IsNaN(cursor2) && !double.IsNaN(cursor3))
                        {
                            //need to find the absolute minimum value between cursor2 and cursor3
                            int kStart = (int)Math.Floor(cursor1 * msFactor);
                            int kEnd = (int)Math.Ceiling(cursor2 * msFactor);
                            int kEnd2 = (int)Math.Ceiling(cursor3 * msFactor);

                            int dataSize = med64Data.DataMatrix.GetLength(0);
                            CheckIndexLimits(dataSize, ref kStart, ref kEnd, ref kEnd2);

                            // The search is seeded from the sample at cursor 2, so if nothing
                            // lower is found the minimum stays at cursor 2.
                            double max = med64Data.DataMatrix[kEnd, channel] * 1000;
                            double min = max;
                            int minIndex = kEnd;

                            for (int k = kEnd; k < kEnd2 && k < dataSize; k++)     //changed 'Jul-25-2013 to prevent negative time when absolute min occurs in stimulus.
                            {
                                double tmp = med64Data.DataMatrix[k, channel] * 1000;
                                if (!double.IsNaN(tmp))
                                {
                                    if (tmp > max)
                                        max = tmp;
                                    if (tmp < min)
                                    {
                                        min = tmp;
                                        minIndex = k;
                                    }
                                }
                            }//for

                            // For example, at 20000 Hz a minimum at index 300 lies at 15 ms; with
                            // cursor 1 at 5 ms the recorded time is 10 ms. Cursor 1 already
                            // includes any shift, so the result is measured from the shifted
                            // cursor.
                            double time = minIndex * timeIncrement_s;
                            time -= cursor1;
                            double perChange = CalcPercentageChange(selectedMeasure, shift_ms, measuresForRatioCalc, channel, time);

                            measuresData.Add(channel, selectedMeasure, perChange, med64Data.BlockInfo.TraceStartOffset.TotalSeconds);
                        }
                    }
                }//for
            }
        }//ComputeTimeOfAmplitudeAbsoluteMinimum

        /// <summary>
        /// Records, per active channel, the time in milliseconds from cursor 1 to the highest
        /// sample between cursor 2 and cursor 3.
        /// </summary>
        private void ComputeTimeOfAmplitudeAbsoluteMaximum(TypeMed64Data med64Data, ExtractEPMeasuresSettings settingsSnapshot, int selectedMeasure, CumulativeEPMeasuresData measuresData, double shift_ms, CumulativeEPMeasuresData measuresForRatioCalc)
        {
            double cursor1 = 0, cursor2 = 0, cursor3 = 0;
            double msFactor = med64Data.BlockInfo.SamplingFreq_Hz / 1000.0;
            double timeIncrement_s = 1.0 / msFactor;

            lock (dataLock)     //changed from lock (measuresData)
            {
                for (int channel = 0; channel < med64Data.BlockInfo.NumChannels; channel++)
                {
                    if (med64Data.BlockInfo.IsActiveChannel(channel))
                    {
                        cursor1 = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(channel, 1) + shift_ms;
                        cursor2 = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(channel, 2) + shift_ms;
                        cursor3 = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(channel, 3) + shift_ms;

                        if (!double.IsNaN(cursor1) && !double.IsNaN(cursor2))
                        {
                            //need to find the absolute maximum value between cursor2 and cursor3
                            int kStart = (int)Math.Floor(cursor1 * msFactor);
                            int kEnd = (int)Math.Ceiling(cursor2 * msFactor);
                            int kEnd2 = (int)Math.Ceiling(cursor3 * msFactor);

                            int dataSize = med64Data.DataMatrix.GetLength(0);
                            CheckIndexLimits(dataSize, ref kStart, ref kEnd, ref kEnd2);

                            // Seeded from the sample at cursor 2, so an all-lower window records
                            // the time of cursor 2 itself.
                            double max = med64Data.DataMatrix[kEnd, channel] * 1000;
                            double min = max;
                            int maxIndex = kEnd;

                            for (int k = kEnd; k < kEnd2 && k < dataSize; k++)     //changed 'Jul-25-2013 to prevent negative time when absolute max occurs in stimulus.
                            {
                                double tmp = med64Data.DataMatrix[k, channel] * 1000;
                                if (!double.IsNaN(tmp))
                                {
                                    if (tmp > max)
                                    {
                                        max = tmp;
                                        maxIndex = k;
                                    }
                                    if (tmp < min)
                                        min = tmp;
                                }
                            }//for

                            // Subtracting cursor 1 turns the sample time into a time measured from
                            // that cursor.
                            double time = maxIndex * timeIncrement_s;
                            time -= cursor1;
                            double perChange = CalcPercentageChange(selectedMeasure, shift_ms, measuresForRatioCalc, channel, time);

                            measuresData.Add(channel, selectedMeasure, perChange, med64Data.BlockInfo.TraceStartOffset.TotalSeconds);
                        }
                    }
                }//for

            }//lock
        }//ComputeTimeOfAmplitudeAbsoluteMax

        /// <summary>
        /// Records, per active channel, how long the trace takes to fall from its highest sample in
        /// the cursor 1 to cursor 2 window to half that value.
        /// </summary>
        private void ComputeTimeFromMaximumToHalfMaximum(TypeMed64Data med64Data, ExtractEPMeasuresSettings settingsSnapshot, int selectedMeasure, CumulativeEPMeasuresData measuresData, double shift_ms, CumulativeEPMeasuresData measuresForRatioCalc)
        {
            double cursor1 = 0, cursor2 = 0, cursor3 = 0;
            double msFactor = med64Data.BlockInfo.SamplingFreq_Hz / 1000.0;
            double timeIncrement_s = 1.0 / msFactor;

            lock (dataLock)
            {
                for (int channel = 0; channel < med64Data.BlockInfo.NumChannels; channel++)
                {
                    if (med64Data.BlockInfo.IsActiveChannel(channel))
                    {
                        cursor1 = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(channel, 1) + shift_ms;
                        cursor2 = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(channel, 2) + shift_ms;
                        cursor3 = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(channel, 3) + shift_ms;

                        if (!double.IsNaN(cursor1) && !double.IsNaN(cursor2))
                        {
                           //Copied from AmplitudeAbsoluteMaximum
                            int kStart = (int)Math.Floor(cursor1 * msFactor);
                            int kEnd = (int)Math.Ceiling(cursor2 * msFactor);
                            int kEnd2 = (int)Math.Ceiling(cursor3 * msFactor);

                            int dataSize = med64Data.DataMatrix.GetLength(0);
                            CheckIndexLimits(dataSize, ref kStart, ref kEnd, ref kEnd2);

                            // The maximum is searched between cursor 1 and cursor 2 only.
                            double max = med64Data.DataMatrix[kStart, channel] * 1000;
                            double min = max;
                            int maxIndex = kStart;

                            for (int k = kStart; k < kEnd && k < dataSize; k++)
                            {
                                double tmp = med64Data.DataMatrix[k, channel] * 1000;
                                if (!double.IsNaN(tmp))
                                {
                                    if (tmp > max)
                                    {
                                        max = tmp;
                                        maxIndex = k;
                                    }
                                    if (tmp < min)
                                        min = tmp;
                                }
                            }//for
                            //End copy from AmplitudeAbsoluteMaximum

                            //find x value at max
                            double firstTime = maxIndex * timeIncrement_s;

                            //find x value at half max
                            double halfMax = max / 2.0;
                            // If no later sample inside the window reaches half the maximum, the
                            // index stays at the maximum and the recorded time is 0.
                            int halfMaxIndex = maxIndex;
                            for (int k = maxIndex; k < kEnd && k < dataSize; k++)
                            {
                                double tmp = med64Data.DataMatrix[k, channel] * 1000;

                                // The first sample at or below half the maximum ends the search.
                                // For example, a maximum of 4 at index 100 and the first sample at
                                // or below 2 at index 130 give 30 * 0.05 = 1.5 ms at 20000 Hz.
                                if (!double.IsNaN(tmp) && tmp <= halfMax)
                                {
                                    halfMaxIndex = k;
                                    break;
                                }
                            }

                            double secondTime = halfMaxIndex * timeIncrement_s;

                            //time in ms from max to halfMax
                            double msFromMaxToHalfMax = (secondTime - firstTime);

                            double perChange = CalcPercentageChange(selectedMeasure, shift_ms, measuresForRatioCalc, channel, msFromMaxToHalfMax);

                            measuresData.Add(channel, selectedMeasure, perChange, med64Data.BlockInfo.TraceStartOffset.TotalSeconds);
                        }
                    }
                }//for
            }
        }//ComputeTimeFromMaximumToHalfMaximum

        /// <summary>
        /// Records, per active channel, how long the trace takes to rise from its lowest sample in
        /// the cursor 1 to cursor 2 window back to half that value.
        /// </summary>
        private void ComputeTimeFromMinimumToHalfMinimum(TypeMed64Data med64Data, ExtractEPMeasuresSettings settingsSnapshot, int selectedMeasure, CumulativeEPMeasuresData measuresData, double shift_ms, CumulativeEPMeasuresData measuresForRatioCalc)
        {
            double cursor1 = 0, cursor2 = 0, cursor3 = 0;
            double msFactor = med64Data.BlockInfo.SamplingFreq_Hz / 1000.0;
            double timeIncrement_s = 1.0 / msFactor;

            lock (dataLock)
            {
                for (int channel = 0; channel < med64Data.BlockInfo.NumChannels; channel++)
                {
                    if (med64Data.BlockInfo.IsActiveChannel(channel))
                    {
                        cursor1 = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(channel, 1) + shift_ms;
                        cursor2 = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(channel, 2) + shift_ms;
                        cursor3 = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(channel, 3) + shift_ms;

                        if (!double.IsNaN(cursor1) && !double.IsNaN(cursor2))
                        {
                            //Copied from AmplitudeAbsoluteMaximum
                            int kStart = (int)Math.Floor(cursor1 * msFactor);
                            int kEnd = (int)Math.Ceiling(cursor2 * msFactor);
                            int kEnd2 = (int)Math.Ceiling(cursor3 * msFactor);

                            int dataSize = med64Data.DataMatrix.GetLength(0);
                            CheckIndexLimits(dataSize, ref kStart, ref kEnd, ref kEnd2);

                            double max = med64Data.DataMatrix[kStart, channel] * 1000;
                            double min = max;
                            int minIndex = kStart;

                            for (int k = kStart; k < kEnd && k < dataSize; k++)
                            {
                                double tmp = med64Data.DataMatrix[k, channel] * 1000;
                                if (!double.IsNaN(tmp))
                                {
                                    if (tmp > max)
                                        max = tmp;
                                    if (tmp < min)
                                    {
                                        min = tmp;
                                        minIndex = k;
                                    }
                                }
                            }//for
                            //End copy from AmplitudeAbsoluteMaximum

                            //find x value at minimum
                            double firstTime = minIndex * timeIncrement_s;

                            //find x value at half-min
                            double halfMin = min / 2.0d;
                            // If the trace stays below half the minimum up to the window end, the
                            // recorded time is 0.
                            int halfMinIndex = minIndex;
                            for (int k = minIndex; k < kEnd && k < dataSize; k++)
                            {
                                double tmp = med64Data.DataMatrix[k, channel] * 1000;

                                // For a negative minimum, half of it is closer to zero, so the
                                // first sample at or above that level ends the search. For
                                // example, a minimum of -4 stops at the first sample of -2 or
                                // higher.
                                if (!double.IsNaN(tmp) && tmp >= halfMin)
                                {
                                    halfMinIndex = k;
                                    break;
                                }
                            }

                            double secondTime = halfMinIndex * timeIncrement_s;

                            //time in ms from min to halfMin
                            double msFromMinToHalfMin = (secondTime - firstTime);

                            double perChange = CalcPercentageChange(selectedMeasure, shift_ms, measuresForRatioCalc, channel, msFromMinToHalfMin);

                            measuresData.Add(channel, selectedMeasure, perChange, med64Data.BlockInfo.TraceStartOffset.TotalSeconds);
                        }
                    }
                }//for
            }
        }//ComputeTimeFromMinimumToHalfMinimum

        /// <summary>
        /// Returns the measure unchanged unless a shift is used and a ratio set is supplied, which
        /// only the shifted calls of the PPR cases do.
        /// </summary>
        private static double CalcPercentageChange(int selectedMeasure, double shift_ms, CumulativeEPMeasuresData measuresForRatioCalc, int channel, double measureValue)
        {
            double perChange = measureValue;

            if (shift_ms != 0 && measuresForRatioCalc != null)
            {
                double num = measureValue;
                // The unshifted call for the same measure runs just before the shifted one, so the
                // last element of this channel's and measure's series is the value from the same
                // trace.
                int lastItem = measuresForRatioCalc.Measures[channel][selectedMeasure].Length - 1;
                double denom = measuresForRatioCalc.Measures[channel][selectedMeasure][lastItem];

                // For example, a shifted value of 3 over a stored value of 2 gives 150. A zero
                // stored value gives NaN instead of dividing.
                perChange = (denom == 0) ? double.NaN : 100 * num / denom;

                // The stored unshifted element is overwritten with the shifted-over-unshifted
                // percentage.
                measuresForRatioCalc.Measures[channel][selectedMeasure][lastItem] = perChange;

                // The return value is the inverse ratio: with the same numbers, 100 * 2 / 3 ≈ 66.7
                // goes into the shifted set. A zero shifted value gives NaN.
                perChange = (num == 0) ? double.NaN : 100 * denom / num;
            }
            return perChange;
           
        }

        //Need to check the index limits because we're using floor or ceilings
        private void CheckIndexLimits(int dataSize, ref int cursor1, ref int cursor2)
        {
            // At least two samples are required, because the window must hold a start index below
            // an end index.
            if (dataSize < 2)
                throw PDebug.Ex(this, "dataSize is too short");

            if (cursor1 < 0)
                cursor1 = 0;
            if (cursor2 < 0)
                cursor2 = 0;

            // Clamps to the last two indexes. For example, with 1000 samples a start of 1200
            // becomes 998 and an end of 1500 becomes 999.
            if (cursor1 >= dataSize - 1)
                cursor1 = dataSize - 2;

            if (cursor2 >= dataSize)
                cursor2 = dataSize - 1;

            // If the start is not below the end, the end is moved one past the start. Since the
            // start is at most dataSize - 2, the end still ends at most at the last index.
            if (cursor1 >= cursor2)
                cursor2 = cursor1 + 1;
        }

        /// <summary>
        /// Three-cursor form: keeps the indexes inside the array and strictly increasing. The last
        /// one ends at most at dataSize - 1.
        /// </summary>
        private void CheckIndexLimits(int dataSize, ref int cursor1, ref int cursor2, ref int cursor3)
        {
            if (dataSize < 3)
                throw PDebug.Ex(this, "dataSize is too short");
            
            if (cursor1 < 0)
                cursor1 = 0;

            if (cursor2 < 0)
                cursor2 = 0;

            if (cursor3 < 0)
                cursor3 = 0;

            // Each cursor is capped so that room remains for the ones after it: the first at
            // dataSize - 3 and the second at dataSize - 2.
            if (cursor1 >= dataSize - 2)
                cursor1 = dataSize - 3;

            if (cursor2 >= dataSize - 1)
                cursor2 = dataSize - 2;

            if (cursor3 >= dataSize)
                cursor3 = dataSize - 1;

            if (cursor1 >= cursor2)
                cursor2 = cursor1 + 1;

            if (cursor2 >= cursor3)
                cursor3 = cursor2 + 1;
        }

        /// <summary>
        /// Finds the extremes of unscaled samples from kStart to kEnd, both ends included. The
        /// first sample seeds both, and NaN samples are skipped.
        /// </summary>
        private void FindMinMax(double[,] data, int channel, int kStart, int kEnd, out double min, out double max, out int minIndex, out int maxIndex)
        {
            min = data[kStart, channel];
            max = min;
            minIndex = kStart;
            maxIndex = kStart;

            for (int k = kStart; k <= kEnd; k++)
            {
                double tmp = data[k, channel]; //Amplifier units are already in volts, so no scaling is applied here.
                if (!double.IsNaN(tmp))
                {
                    // Because of the else, a sample that sets a new maximum is not also tested as
                    // a new minimum.
                    if (tmp > max)
                    {
                        max = tmp;
                        maxIndex = k;
                    }
                    else if (tmp < min)
                    {
                        min = tmp;
                        minIndex = k;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the index of the first sample on the swing between the extremes that crosses a
        /// level set by percent. If none is found, it returns the midpoint of the two extreme
        /// indexes.
        /// </summary>
        private void FindPercent(double[,] data, int channel, int minIndex, int maxIndex, double percent, out int percentIndex)
        {
            // The rising case uses the level at (100 - percent)% of the range above the minimum.
            // The falling case uses the level at percent% above the minimum.
            double dtmp_minPercent = (((100.0 - percent) / 100.0) * (data[maxIndex, channel] - data[minIndex, channel])) + data[minIndex, channel];
            double dtmp_maxPercent = ((percent / 100.0) * (data[maxIndex, channel] - data[minIndex, channel])) + data[minIndex, channel];

            // Minimum first means a rise. For example, a minimum of -2 at index 10 and a maximum
            // of 2 at index 20 with percent 10 give a level of -2 + 0.9 * 4 = 1.6, and the search
            // returns the first index from 10 whose sample is 1.6 or more.
            if (minIndex < maxIndex)
            {
                for (int k = minIndex; k <= maxIndex; k++)
                {
                    double dtmp = data[k, channel];
                    if (dtmp >= dtmp_minPercent)
                    {
                        percentIndex = k;
                        return;
                    }
                }//for
            }
            else
            {
                // Maximum first means a fall: the search walks from the maximum toward the minimum
                // and stops at the first sample at or below the level.
                for (int k = maxIndex; k <= minIndex; k++)
                {
                    double dtmp = data[k, channel];
                    if (dtmp <= dtmp_maxPercent)
                    {
                        percentIndex = k;
                        return;
                    }
                }
            }
            percentIndex = (maxIndex + minIndex) / 2;
        }


        /// <summary>
        /// Returns the highest scaled sample and its index from cursor1 to cursor2, both ends
        /// included. The sample at cursor1 seeds the result, and NaN samples after it are skipped.
        /// </summary>
        private static void GetMax(TypeMed64Data med64Data, int channel, int cursor1, int cursor2, out double max, out int maxPos)
        {
            maxPos = cursor1;
            max = med64Data.DataMatrix[cursor1, channel] * 1000;

            for (int k = cursor1 + 1; k <= cursor2; k++)
            {
                double tmp = med64Data.DataMatrix[k, channel] * 1000;
                if (!double.IsNaN(tmp) && tmp > max)
                {
                    max = tmp;
                    maxPos = k;
                }
            }
        }

        /// <summary>
        /// Clears the display queue and the cumulative measures under dataLock, so the next trace
        /// starts new sets. The paradigm list and the marker flag are reset outside the lock.
        /// </summary>
        public override string InitOnStartFromStop()        //called by Protocol
        {
            lock (dataLock)     //changed from lock (measuresData)
            {
                med64DataFifo.Clear();
                measuresData = null;     //var with each trace's measures -- comes out of feature extractioin node, then go to display and export. 
                shiftedMeasuresData = null;
            }
            traceStimParadigms.Clear();
            moveLastMarker = false;

            return null;
        }

        /// <summary>
        /// Recording starts from the same cleared state as a plain start.
        /// </summary>
        public override string InitOnRecordFromStop()        //called by Protocol
        {
            InitOnStartFromStop();

            moveLastMarker = false;

            return null;
        }

        /// <summary>
        /// Resets the same state as InitOnStartFromStop when stepping forward from a stop, but does
        /// it directly instead of calling that method.
        /// </summary>
        public override string InitOnStepFwdFromStop()       //called by Protocol
        {
            lock (dataLock)
            {
                med64DataFifo.Clear();
                measuresData = null;     //var with each trace's measures -- comes out of feature extractioin node, then go to display and export.   
                shiftedMeasuresData = null;
            }
            traceStimParadigms.Clear();
            moveLastMarker = false;

            return null;
        }

        /// <summary>
        /// Returns the live cumulative object itself, not a copy. The lock covers only reading the
        /// field, so a caller walking the data while traces arrive must hold dataLock.
        /// </summary>
        public CumulativeEPMeasuresData MeasuresData_ref
        {
            get {
                CumulativeEPMeasuresData tmp;
                lock (dataLock)
                {
                    tmp = measuresData;
                }
                return tmp;
            }
        }

        public CumulativeEPMeasuresData ShiftedMeasuresData_ref
        {
            get
            {
                CumulativeEPMeasuresData tmp;
                lock (dataLock)
                {
                    tmp = shiftedMeasuresData;
                }
                return tmp;
            }
        }

        /// <summary>
        /// Returns the queue object itself; the display needs dataLock while it walks the queue,
        /// because DisplayEPMeasures changes it under that lock.
        /// </summary>
        public Med64DataFifo Med64DataFifo_ref
        {
            get {
                Med64DataFifo tmp;
            lock (dataLock)
            {
                tmp = med64DataFifo;
            }
                return tmp;
            }
        }

        /// <summary>
        /// Loading settings under ssLock keeps a half-read configuration out of the clone taken in
        /// ReceiveDataPacket.
        /// </summary>
        public override void ReadSettingsFromXml(XmlTextReader tr)
        {
        lock (ssLock)
        {

            settings.ReadFromXml(tr);
            }//lock
        }

        public override void SaveSettingsToStream(StreamWriter sw)
        {
            lock (ssLock)
            {
                settings.SaveToStream(sw);
            }
        }


        /// <summary>
        /// The marker is found by indexOfMark alone and gets the new time. All displays are then
        /// redrawn, and a packet flagged for downstream update is sent.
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
        /// True sends a packet with the downstream-update flag raised and also lowers the
        /// marker-move flag; false sends a plain packet.
        /// </summary>
        public override void UpdateDownstreamTarget(bool dirty)
        {
            if (dirty) SendDirtyPacket();
            else SendPacket();
        }

        /// <summary>
        /// Resends the cumulative measures built from the most recent trace and snapshot, with the
        /// update flag lowered. Nothing is sent before the first trace has been fully processed.
        /// </summary>
        public void SendPacket()
        {
            lock (ssLock)
            {
                // The null checks read measuresData and med64Data under ssLock, although those
                // fields are written under dataLock or without a lock in ReceiveDataPacket.
                if (measuresData == null || snapshotSettings == null || settings.PhaseMarkersList == null || med64Data == null)
                    return;
            }

            //Just created fresh typeMeasuresData in ReceiveDataPacket
            //Need to refresh ref variables
            lock (dataLock)
            {
                // typeMeasuresData is replaced, so ReceiveDataPacket and these senders all write
                // the same field.
                typeMeasuresData = new TypeCumulativeEPMeasuresData(measuresData, shiftedMeasuresData, snapshotSettings, settings.PhaseMarkersList, med64Data.BlockInfo.SessionStartTime, med64Data.BlockInfo.StorageNamePrefix, tmpActiveChannels, traceStimParadigms, false);
            }
            DataPacketEventArgs a = new DataPacketEventArgs(typeMeasuresData);
            FirePacketReady(a);
        }

        /// <summary>
        /// Same as SendPacket, but the packet carries a true update flag so downstream nodes treat
        /// their state as changed.
        /// </summary>
        public void SendDirtyPacket()
        {
            lock (ssLock)
            {
                if (measuresData == null || snapshotSettings == null || settings.PhaseMarkersList == null || med64Data == null)
                    return;
            }

            moveLastMarker = false;

            lock (dataLock)
            {
                typeMeasuresData = new TypeCumulativeEPMeasuresData(measuresData, shiftedMeasuresData, snapshotSettings, settings.PhaseMarkersList, med64Data.BlockInfo.SessionStartTime, med64Data.BlockInfo.StorageNamePrefix, tmpActiveChannels, traceStimParadigms, true);
            }
            DataPacketEventArgs a = new DataPacketEventArgs(typeMeasuresData);
            FirePacketReady(a);
        }

        public ProtocolSettings ProtocolSettings { get { return protocol.settings; } }

        /// <summary>
        /// Only raises NewMarker in the live settings; the phase name is not stored here.
        /// </summary>
        public override void MarkPhase(string phaseName)
        {
            lock (ssLock)
            {
                settings.NewMarker = true;
            }
        }

    }//class
}//namespace
