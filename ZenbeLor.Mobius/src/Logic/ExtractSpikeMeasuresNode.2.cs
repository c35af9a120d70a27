/*
 * Turns incoming spike packets into per-channel measures and sends them downstream.
 * ReceiveDataPacket keeps forward blocks, has ConvertSpikesToTraces rebuild trace blocks,
 * optionally averages them, snapshots the settings and runs DoFeatureExtraction.
 * DoFeatureExtraction sends each configured measure to a Compute method, which appends one value
 * per active channel to measuresData, and to shiftedMeasuresData when a shift is set. Each
 * measured block is then displayed, may add or move a phase marker, and ends in a
 * TypeCumulativeEPMeasuresData packet. ssLock guards the live settings and dataLock the measure
 * sets, display fifo and markers; the Init methods drop the measures between runs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// Consumer node: packets arrive through ReceiveDataPacket and leave through FirePacketReady.
    /// Both lock objects are public fields, so code outside the class can take dataLock or ssLock
    /// around its own access to the same state.
    /// </summary>
    public class ExtractSpikeMeasuresNode : BaseConsumerNode
    {
        // Element names of ExtractSpikeMeasuresSettings in the workflow file.
        public const string ChannelTag = Tags.channel;
        public const string TraceDurationTag = Tags.trace_duration_ms;
        public const string WhichToShowTag = Tags.which_to_show;
        public const string YRangeTag = Tags.y_range_uV;
        public const string ShiftTag = Tags.shift_ms;
        public const string MeasureTag = Tags.measure;
        public const string MeasureNameTag = Tags.measure_name;
        public const string MeasureTypeTag = Tags.measure_type;
        public const string NumChannelsTag = Tags.measure_num_channels;
        public const string ShowStateTag = Tags.measure_show_state;
        public const string YMaxStateTag = Tags.measure_ymax;
        public const string YMinStateTag = Tags.measure_ymin;
        public const string CursorTag = Tags.measure_cursor;
        public const string CursorTableVisibleTag = Tags.cursor_table_visible;
        public const string ActiveChannelsTag = Tags.activechannelexports;
        public const string XCursorLabelsVisibleTag = Tags.x_cursor_labels_visible;
        public const string AutoScaleMeasuresTag = Tags.autoscale_measures;
        public const string AveragingOnTag = Tags.averagingOn;
        public const string NumTracesAveragedTag = Tags.numTracesAveraged;
        /// <summary>
        /// Unlike the other element names, this one and WindowSizeTag are spelled out here instead
        /// of being taken from Tags, so a rename has to be made here.
        /// </summary>
        public const string SynchThresholdTag = "synchThreshold_perc";
        public const string WindowSizeTag = "windowSize_ms";
        public const string XMinAxisTag = Tags.xMinAxis;
        public const string XMaxAxisTag = Tags.xMaxAxis;
        public const string YMinAxisTag = Tags.yMinAxis;
        public const string YMaxAxisTag = Tags.yMaxAxis;
        
        /// <summary>
        /// Guards measuresData, shiftedMeasuresData, med64DataFifo, capturedMed64Data,
        /// typeMeasuresData and phase-marker edits. The Compute methods take ssLock while holding
        /// this lock, and nowhere in this class is this lock taken while ssLock is held. Code that
        /// took dataLock inside ssLock would create the opposite nesting.
        /// </summary>
        public object dataLock = new object();
        /// <summary>
        /// Display buffer of recent blocks. DisplayEPMeasures fills it and resizes it from the
        /// trace duration, and a resize empties it first.
        /// </summary>
        private Med64DataFifo med64DataFifo = new Med64DataFifo();
        /// <summary>
        /// Averaging buffer. Each forward block is appended, and once it holds BufferLimit blocks
        /// its Average replaces the block being measured. It is cleared whenever a block with trace
        /// number 0 arrives.
        /// </summary>
        private DataBlockFifo fifo;
        /// <summary>
        /// Only the starting limit; ReceiveDataPacket overwrites BufferLimit from NumTracesAveraged
        /// on every block.
        /// </summary>
        private uint fifoMaxLength = 1;
        /// <summary>
        /// Copy of settings taken under ssLock for each measured block. Extraction, display and
        /// later SendPacket calls read this copy, so they agree on one set of cursors and measures
        /// even if settings changes meanwhile.
        /// </summary>
        private ExtractSpikeMeasuresSettings snapshotSettings;
        /// <summary>
        /// Guards settings. It is held only for short reads and writes, and released before
        /// dataLock is taken in ReceiveDataPacket and SendPacket.
        /// </summary>
        public object ssLock = new object();
        public ExtractSpikeMeasuresSettings settings = new ExtractSpikeMeasuresSettings();

        /// <summary>
        /// Measures for the unshifted cursors, indexed by channel and then measure, each holding a
        /// growing list of values. It is created on the first measured block with the snapshot's
        /// channel and measure counts, and set back to null by the Init methods.
        /// </summary>
        private CumulativeEPMeasuresData measuresData;
        /// <summary>
        /// Same layout, filled using cursors moved by Shift_ms; it stays null while Shift_ms is 0.
        /// </summary>
        private CumulativeEPMeasuresData shiftedMeasuresData;
        /// <summary>
        /// Last packet payload, rebuilt under dataLock by ReceiveDataPacket, SendPacket or
        /// SendDirtyPacket.
        /// </summary>
        public TypeCumulativeEPMeasuresData typeMeasuresData;
        /// <summary>
        /// Active-channel mask of the last measured block: the array from the block's
        /// ActiveChannels_ref, ANDed in place with the export selection. It is then stored in
        /// settings and passed in every outgoing packet.
        /// </summary>
        private bool[] tmpActiveChannels;

        /// <summary>
        /// One StimulationStep per block that reached the packet stage, in processing order. Only
        /// the Init methods clear it, so within a run it grows with each such block.
        /// </summary>
        private List<int> traceStimParadigms = new List<int>();

        /// <summary>
        /// Block being processed, and afterwards the last one processed. SendPacket and
        /// SendDirtyPacket send nothing while it is null, and read its session start time and
        /// storage prefix.
        /// </summary>
        private TypeMed64Data med64Data;

        /// <summary>
        /// Returned as is by CapturedMed64Data and emptied by the Init methods.
        /// </summary>
        private List<Med64DataFifo> capturedMed64Data = new List<Med64DataFifo>();

        /// <summary>
        /// When true, the next block that reaches the marker step moves the last phase marker to
        /// its own time, block and trace, then clears the flag. The Init methods and
        /// SendDirtyPacket also clear it.
        /// </summary>
        private bool moveLastMarker;
        /// <summary>
        /// Read-only through MaxNumFifos.
        /// </summary>
        private int maxNumFifos = 3;

        /// <summary>
        /// Trace counter passed by reference to ConvertSpikesToTraces.Convert on every packet, so
        /// its value carries from packet to packet; CleanupOnStop sets it back to 0.
        /// </summary>
        private int traceNumber;
        /// <summary>
        /// Spikes handed to ConvertSpikesToTraces.Convert on every packet. They are kept across
        /// packets and emptied only when a first block of a trace arrives.
        /// </summary>
        private List<Spike> spikeList;

        private Random rand = new Random();
        
        /// <summary>
        /// Points settings at the protocol's phase-marker list and at the protocol, under ssLock,
        /// then creates the averaging fifo with the starting limit of 1 and an empty spike list.
        /// </summary>
        public ExtractSpikeMeasuresNode(Node node, Protocol protocol)
            : base(node, protocol)
        {
            lock (ssLock)
            {
                settings.PhaseMarkersList = protocol.PhaseMarkersList;
                settings.Protocol = protocol;
            }

            fifo = new DataBlockFifo(fifoMaxLength);
            spikeList = new List<Spike>();
        }

        /// <summary>
        /// Entry point for upstream packets. One spike packet can yield several trace blocks, and
        /// each is handled in turn: averaging gate, extraction, display, marker handling, then
        /// packet emission. Only blocks that pass the averaging gate reach the steps after it.
        /// </summary>
        public override void ReceiveDataPacket(object sender, DataPacketEventArgs dpea)
        {
            // Null event arguments or a null payload are dropped without output; any payload that
            // is not TypeSpikeData throws.
            if (dpea == null)
                return;
            try
            {
                if (dpea.Data == null)
                    return;

                if (!(dpea.Data is TypeSpikeData))
                    throw PDebug.Ex(this, "Data type mismatch");
                
                TypeSpikeData spikeData = (TypeSpikeData)dpea.Data;
                
                // notes:
                // (0) this block only deals with forward block, not backward
                if (spikeData.BlockInfo.TypeOfBlock != DataBlockInfo.BlockType.Forward )
                    return;
                
                // (1) be sure to store TraceStartOffset - however, it parcels upwards
                // this is a problem because when the last block of a trace
                // comes down, this code will erase spikeList, resulting in
                // traces of zeroes when ConvertSpikesToTraces gets called
                if (spikeData.BlockInfo.IsFirstBlockOfTrace)
                    spikeList.Clear();

                // Convert fills these two lists with one entry per rebuilt block. Entry n of
                // noSpikeChannels belongs to block n of med64Blocks, which blockCount below relies
                // on.
                List<TypeMed64Data> med64Blocks;
                List<NoSpikeChannelsType> noSpikeChannels;
                // On a false return this packet ends here with no output. traceNumber and
                // spikeList are both passed so that Convert can use and update state that outlives
                // one packet.
                if (!ConvertSpikesToTraces.Convert(spikeData, settings.WindowSize_ms, settings.SynchThreshold_perc, ref traceNumber, out med64Blocks, out noSpikeChannels, spikeList))
                    return;


                // Index into noSpikeChannels. It advances once per block at the bottom of the
                // loop, also for blocks the averaging gate holds back.
                int blockCount = 0;
                foreach (TypeMed64Data tmpMed64Data in med64Blocks)
                {
                    // The field, not a local, takes the block, so SendPacket and SendDirtyPacket
                    // can later reuse the last one.
                    med64Data = tmpMed64Data;

                    lock (ssLock)
                    {
                        // This block's flags become ChannelsWithSpikes. Every Compute method
                        // stores NaN for a channel whose flag is false, so these flags decide
                        // which channels get real values.
                        settings.ChannelsWithSpikes = noSpikeChannels[blockCount].noSpikeChannels;
                    }

                    // Trace number 0 starts a new sequence, so blocks averaged earlier are dropped
                    // before this one can be added.
                    if (med64Data.BlockInfo.TraceNumber == 0)
                        fifo.Clear();

                    lock (ssLock)
                    {
                        // The limit follows NumTracesAveraged on every block, so a change takes
                        // effect on the next block without clearing what the fifo already holds.
                        fifo.BufferLimit = (uint)settings.NumTracesAveraged;
                    }

                    if (med64Data.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.Forward)
                        fifo.InsertAtEnd(med64Data);

                    // Gate: with averaging off every block goes on, and with it on nothing goes on
                    // until the fifo holds BufferLimit blocks. For example, with NumTracesAveraged
                    // 4 after a clear, the first three blocks only fill the fifo and the fourth is
                    // the first to be measured, in averaged form.
                    if (!settings.AveragingOn || fifo.BufferLength >= fifo.BufferLimit)
                    {
                        // DisplayEPMeasures = average of grabbed traces 
                        // (therefore - although presented one at a time - actually the combination of all traces)
                        if (settings.AveragingOn)
                            med64Data = fifo.Average();

                        // Time, block, loop, trace and step values are read from med64Data as it
                        // stands after the gate, so with averaging on they come from the averaged
                        // block.
                        double currentBlockTime_secs = med64Data.BlockInfo.TraceStartOffset.TotalSeconds;
                        int currentBlockNumber = med64Data.BlockInfo.BlockNumber;
                        int stimLoop = med64Data.BlockInfo.StimulationLoop;

                        int currentTraceNumber = med64Data.BlockInfo.TraceNumber;
                        int currentStimStep = med64Data.BlockInfo.StimulationStep;

                        lock (ssLock)
                        {
                            settings.CurrentBlockNumber = currentBlockNumber;
                            settings.CurrentBlockTime_secs = currentBlockTime_secs;
                            settings.CurrentTraceNumber = currentTraceNumber;

                            // With no measures configured, this return leaves ReceiveDataPacket
                            // entirely. The remaining blocks of this packet are neither displayed
                            // nor sent downstream, and the lock is released on the way out.
                            if (settings.MyMeasures.NumMeasures == 0)
                                return;

                            // The loop writes into the array returned by ActiveChannels_ref, so a
                            // channel stays on only when it is active in the block and selected
                            // for export. ActiveChannelExports_ref must be at least as long as
                            // that array, whose length sets the loop bound.
                            tmpActiveChannels = med64Data.BlockInfo.ActiveChannels_ref;
                            for (int i = 0; i < tmpActiveChannels.Length; i++)
                                tmpActiveChannels[i] = tmpActiveChannels[i] && settings.ActiveChannelExports_ref[i];
                            settings.ActiveChannels_cpy = tmpActiveChannels;

                            // Taken after ActiveChannels_cpy is stored, so the copy carries this
                            // block's mask. Extraction, display and the packet below all read this
                            // copy instead of settings.
                            snapshotSettings = (ExtractSpikeMeasuresSettings)settings.Clone();
                        }

                        if (med64Data.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.Forward)
                            DoFeatureExtraction(med64Data, snapshotSettings);

                        // phase markers are used to mark new analysis
                        PhaseMarkers phaseMarkersList = null;
                        lock (ssLock)
                        {
                            // The list reference is read under ssLock; its contents are then
                            // changed under dataLock below.
                            phaseMarkersList = settings.PhaseMarkersList;
                        }

                        // at the first block of each trace, add a marker
                        // this is only need for the very first trace of a record
                        // any start does protocol.DeleteAllPhases()
                        if (currentBlockNumber == 0)
                        {
                            // Without a steppable producer, every block 0 wipes the protocol's
                            // phases first, so the empty-list check below can add Baseline again.
                            // With a steppable producer, existing markers are kept, and Baseline
                            // is added only if the list is already empty.
                            if (!protocol.HasSteppableProducer)
                                protocol.DeleteAllPhases();

                            lock (dataLock)
                            {
                                // The Baseline marker gets time 0 with this block's number and
                                // trace number.
                                if (phaseMarkersList.List.Count == 0)
                                    phaseMarkersList.Append(new PhaseMarkers.PhaseMarker(0, currentBlockNumber, currentTraceNumber,"Baseline"));
                            }
                        }

                        // when people press the mark button on the AmpOptions control, we don't know what time
                        // in the record passed yet. So we satick a flag in and store the marker as the first
                        // trace in the next block. Then when we get to that trace, we need to move the stored
                        // marker, derived from the last trace/block, to this new location
                        lock (dataLock)
                        {
                            if (moveLastMarker)
                            {
                                // The marker moves to this block's start time, block number and
                                // trace number. The flag is cleared so that only one block moves
                                // it.
                                phaseMarkersList.MoveLastMarker(currentBlockTime_secs, currentBlockNumber, currentTraceNumber);
                                moveLastMarker = false;
                            }
                        }

                        // Puts the block into the display fifo and refreshes the node UI before
                        // the packet is built.
                        DisplayEPMeasures(med64Data, snapshotSettings);
                        // One entry per block that reaches this point, passed whole in every
                        // packet.
                        traceStimParadigms.Add(med64Data.BlockInfo.StimulationStep);

                        bool update = false;
                        lock (ssLock)
                        {
                            // Read and reset together under ssLock, so one UpdateDownstream
                            // request marks exactly one outgoing packet.
                            update = settings.UpdateDownstream;
                            settings.UpdateDownstream = false;
                        }

                        lock (dataLock)
                        {
                            // Built under dataLock so the Init methods cannot set the measure sets
                            // to null while they are passed in. The last argument carries the
                            // UpdateDownstream request read above.
                            typeMeasuresData = new TypeCumulativeEPMeasuresData(
                                measuresData,
                                shiftedMeasuresData,
                                snapshotSettings.ConvertToEPSettings(),
                                phaseMarkersList,
                                med64Data.BlockInfo.SessionStartTime,
                                med64Data.BlockInfo.StorageNamePrefix,
                                tmpActiveChannels,
                                traceStimParadigms,
                                update);
                        }
                        // Fired with no lock held.
                        DataPacketEventArgs dpArgs = new DataPacketEventArgs(typeMeasuresData);
                        FirePacketReady(dpArgs);
                    }

                    blockCount++;
                }
            }
            catch (Exception e)
            {
                // Any failure is rethrown as a plain Exception whose message is the original stack
                // trace; the original exception type and message are not passed on.
                throw new Exception(e.StackTrace);
            }
        }

        /// <summary>
        /// The list itself, not a copy; the Init methods empty it.
        /// </summary>
        public List<Med64DataFifo> CapturedMed64Data
        {
            get
            {
                return capturedMed64Data;
            }
        }

        public int MaxNumFifos
        {
            get
            {
                return maxNumFifos;
            }
        }

        /// <summary>
        /// Builds a trace block from a spike block. For each active channel that has spikes, it
        /// lays that channel's first spike into a zero-filled samples-by-channels matrix, adds a
        /// new millisecond time axis, and copies the block info from the spike block.
        /// </summary>
        private TypeMed64Data ConvertToMedData(TypeSpikeData spikeData)
        {
            try
            {
                double[] time = null;
                double firstTimeStamp = 0;

                // acquire time vector and time stamp of first spike of first active channel
                for (int i = 0; i < spikeData.BlockInfo.NumChannels; i++)
                    if (spikeData.BlockInfo.ActiveChannels_ref[i] == true && spikeData.NumSpikesInChannel(i) > 0)
                    {
                        // Only the first spike of the first qualifying channel supplies the x
                        // values, and only their count survives the rewrite below.
                        time = (double[])spikeData.GetSpike(i, 0).Trace.XValues.Clone();
                        firstTimeStamp = time[i];
                        break;
                    }

                // No active channel with a spike, or a NaN first time stamp, gives null instead of
                // a block. Otherwise the cloned x values are then replaced by sample index times
                // the sample period in ms, for example 0, 0.05, 0.1 ms at 20000 Hz.
                if (time == null || double.IsNaN(firstTimeStamp))
                    return null;

                // convert spike time values to milliseconds
                for (int i = 0; i < time.Length; i++)
                    time[i] = (i * (1.0 / (double)spikeData.BlockInfo.SamplingFreq_Hz) * 1000.0);

                // probe matrix - need these dimensions
                int numSamples = time.Length;
                // Inactive channels and channels without spikes stay all zero in the matrix below.
                // Each filled column needs the first spike's vector to be at least as long as the
                // time axis. The block info copies the spike block's fields except the trace
                // number, which comes from this node's counter, and the trace start offset, which
                // is the first time stamp in ms.
                int numChannels = spikeData.BlockInfo.NumChannels;

                // create a matrix
                double[,] data = new double[numSamples, numChannels];

                // convert back from spike waveform to ephys data
                // using vectors as represnetive of spike - spikes are not that longer than 64 sampling points 
                for (int i = 0; i < numChannels; i ++)
                    if (spikeData.BlockInfo.ActiveChannels_ref[i] == true && spikeData.NumSpikesInChannel(i) > 0)
                        for (int j = 0; j < numSamples; j++)
                            data[j, i] = spikeData.GetSpikeVector(i, 0)[j];

                // create blockInfo
                DataBlockInfo outputBlockInfo = new DataBlockInfo(
                    spikeData.BlockInfo.BlockNumber,
                    traceNumber,
                    spikeData.BlockInfo.LastTraceNumber,
                    spikeData.BlockInfo.StorageNamePrefix,
                    spikeData.BlockInfo.SessionStartTime,
                    spikeData.BlockInfo.BlockStartOffset,
                    TimeSpan.FromMilliseconds(firstTimeStamp),
                    spikeData.BlockInfo.IsLastBlockOfTrace,
                    spikeData.BlockInfo.IsFirstBlockOfTrace,
                    spikeData.BlockInfo.TypeOfBlock,
                    spikeData.BlockInfo.ActiveChannels_ref,
                    spikeData.BlockInfo.SamplingFreq_Hz,
                    spikeData.BlockInfo.BlockDuration_ms,
                    spikeData.BlockInfo.TraceDuration_ms,
                    spikeData.BlockInfo.StimulationLoop,
                    spikeData.BlockInfo.StimulationStep,
                    spikeData.BlockInfo.NumTraces,
                    spikeData.BlockInfo.NumBlocksPerTrace,
                    spikeData.BlockInfo.DurationTotalMilliseconds,
                    spikeData.BlockInfo.AmpType,
                    spikeData.BlockInfo.PreAmpGain,
                    spikeData.BlockInfo.ConversionFactor );

                // create med64data output
                TypeMed64Data output = new TypeMed64Data(
                    time,
                    data,
                    spikeData.DaqVoltageRange_V,
                    outputBlockInfo);

                return output;
            }
            catch (Exception ex)
            {
                // Failures are rethrown with the method's name in front of the original message.
                throw new Exception("ExtractSpikeMeasures: ConvertToMedData: " + ex.Message);
            }
        }

        /// <summary>
        /// Adds the block to the display fifo, sized at one slot per whole 500 ms of trace duration
        /// with a minimum of one, then asks the node UI to redraw. A null block is ignored.
        /// </summary>
        private void DisplayEPMeasures(TypeMed64Data med64Data, ExtractSpikeMeasuresSettings snapshotSettings)
        {
            if (med64Data == null)
                return;
            
            // (1) lock
            lock (dataLock)
            {

                // fifo only has a short life - for the run it uses, that is
                int fifoSize;
                // Integer division: 499 ms gives 1 slot, 1200 ms gives 2 and 2000 ms gives 4.
                if (snapshotSettings.TraceDuration_ms < 500)
                    fifoSize = 1;
                else
                    fifoSize = snapshotSettings.TraceDuration_ms / 500;

                // update fifo size and clear
                if (med64DataFifo.Size != fifoSize)
                {
                    med64DataFifo.Clear();
                    med64DataFifo.Size = fifoSize;
                }
                
                // A block already present is not added again. Backward blocks go to the front,
                // Forward and ForwardOld blocks go to the back, and any other type throws.
                if (!med64DataFifo.BlockIsInFifo(med64Data))
                    if( med64Data.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.Backward )
                        med64DataFifo.AddToStart(med64Data);
                    else if (med64Data.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.Forward || med64Data.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.ForwardOld)
                        med64DataFifo.AddToEnd(med64Data);
                    else
                        throw PDebug.Ex(this, "Invalid block type");
            }
            // Called after dataLock is released, so another thread waiting on dataLock, for
            // example through Med64DataFifo_ref, is not blocked for the whole redraw.
            iNodeUi.UpdateDisplay();

            lock( dataLock )
            {
                med64Data = null;
            }
        }

        /// <summary>
        /// Computes every configured measure for one block. Each measure first runs with unshifted
        /// cursors into measuresData. When Shift_ms is nonzero, it runs again with every x cursor
        /// moved by Shift_ms into shiftedMeasuresData. The order matters for the PPR types, whose
        /// shifted run reads and rewrites the value the unshifted run has just appended.
        /// </summary>
        private void DoFeatureExtraction(TypeMed64Data med64Data, ExtractSpikeMeasuresSettings settingsSnapshot)
        {
            try
            {
                if (med64Data == null)
                    return;

                // A zero or negative block duration throws instead of producing measures.
                if (med64Data.BlockInfo.BlockDuration_ms <= 0)
                    throw PDebug.Ex(this, "med64Data.SampleBlockDuration_ms" + med64Data.BlockInfo.BlockDuration_ms);

                // Created once with the snapshot's channel and measure counts. It is not resized
                // if those counts change later in the run; only after an Init method sets it to
                // null is it recreated.
                if(measuresData == null)
                    lock (dataLock)
                    {
                        measuresData = new CumulativeEPMeasuresData(settingsSnapshot.NumChannels, settingsSnapshot.MyMeasures.NumMeasures);
                    }

                lock (dataLock)
                {
                    // The shifted set is created the first time a nonzero shift is seen and then
                    // kept for the rest of the run.
                    if (settingsSnapshot.Shift_ms != 0 && shiftedMeasuresData == null)
                        shiftedMeasuresData = new CumulativeEPMeasuresData(settingsSnapshot.NumChannels, settingsSnapshot.MyMeasures.NumMeasures);


                    // A measure whose type has no case below adds nothing for that block.
                    int numMeasures = settingsSnapshot.MyMeasures.NumMeasures;
                    for (int i = 0; i < numMeasures; i++)
                        switch (settingsSnapshot.MyMeasures.GetMeasure_ref(i).Type)
                        {
                            case EPMeasures.MeasureTypes.AmplitudePeakToPeak:
                                ComputeAmplitudePeakToPeak(med64Data, settingsSnapshot, i, measuresData, 0.0, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                    ComputeAmplitudePeakToPeak(med64Data, settingsSnapshot, i, shiftedMeasuresData, settingsSnapshot.Shift_ms, null);
                                break;

                            case EPMeasures.MeasureTypes.AmplitudeMaximum:
                                ComputeAmplitudeAbsoluteMaximum(med64Data, settingsSnapshot, i, measuresData, 0.0, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                    ComputeAmplitudeAbsoluteMaximum(med64Data, settingsSnapshot, i, shiftedMeasuresData, settingsSnapshot.Shift_ms, null);
                                break;

                            case EPMeasures.MeasureTypes.AmplitudeMinimum:
                                ComputeAmplitudeAbsoluteMinimum(med64Data, settingsSnapshot, i, measuresData, 0.0, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                    ComputeAmplitudeAbsoluteMinimum(med64Data, settingsSnapshot, i, shiftedMeasuresData, settingsSnapshot.Shift_ms, null);
                                break;

                            case EPMeasures.MeasureTypes.TimeOfAmplitudeMaximum:
                                ComputeTimeOfAmplitudeAbsoluteMaximum(med64Data, settingsSnapshot, i, measuresData, 0.0, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                    ComputeTimeOfAmplitudeAbsoluteMaximum(med64Data, settingsSnapshot, i, shiftedMeasuresData, settingsSnapshot.Shift_ms, null);
                                break;

                            case EPMeasures.MeasureTypes.TimeOfAmplitudeMaxToMax:
                                ComputeTimeOfAmplitudeMaxToMax(med64Data, settingsSnapshot, i, measuresData, 0.0, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                    ComputeTimeOfAmplitudeMaxToMax(med64Data, settingsSnapshot, i, shiftedMeasuresData, settingsSnapshot.Shift_ms, null);
                                break;

                            case EPMeasures.MeasureTypes.TimeOfAmplitudeMaxToMin:
                                ComputeTimeOfAmplitudeMaxToMin(med64Data, settingsSnapshot, i, measuresData, 0.0, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                    ComputeTimeOfAmplitudeMaxToMin(med64Data, settingsSnapshot, i, shiftedMeasuresData, settingsSnapshot.Shift_ms, null);
                                break;

                            case EPMeasures.MeasureTypes.TimeOfAmplitudeMinToMin:
                                ComputeTimeOfAmplitudeMinToMin(med64Data, settingsSnapshot, i, measuresData, 0.0, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                    ComputeTimeOfAmplitudeMinToMin(med64Data, settingsSnapshot, i, shiftedMeasuresData, settingsSnapshot.Shift_ms, null);
                                break;

                            case EPMeasures.MeasureTypes.TimeOfAmplitudeMinToMax:
                                ComputeTimeOfAmplitudeMinToMax(med64Data, settingsSnapshot, i, measuresData, 0.0, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                    ComputeTimeOfAmplitudeMinToMax(med64Data, settingsSnapshot, i, shiftedMeasuresData, settingsSnapshot.Shift_ms, null);
                                break;

                            case EPMeasures.MeasureTypes.TimeOfAmplitudeMinimum:
                                ComputeTimeOfAmplitudeAbsoluteMinimum(med64Data, settingsSnapshot, i, measuresData, 0.0, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                    ComputeTimeOfAmplitudeAbsoluteMinimum(med64Data, settingsSnapshot, i, shiftedMeasuresData, settingsSnapshot.Shift_ms, null);
                                break;

                            case EPMeasures.MeasureTypes.TimeFromMaximumToHalfMaximum:
                                ComputeTimeFromMaximumToHalfMaximum(med64Data, settingsSnapshot, i, measuresData, 0.0, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                    ComputeTimeFromMaximumToHalfMaximum(med64Data, settingsSnapshot, i, shiftedMeasuresData, settingsSnapshot.Shift_ms, null);
                                break;

                            case EPMeasures.MeasureTypes.TimeFromMinimumToHalfMinimum:
                                ComputeTimeFromMinimumToHalfMinimum(med64Data, settingsSnapshot, i, measuresData, 0.0, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                    ComputeTimeFromMinimumToHalfMinimum(med64Data, settingsSnapshot, i, shiftedMeasuresData, settingsSnapshot.Shift_ms, null);
                                break;

                            case EPMeasures.MeasureTypes.AreaAbsolute:
                                ComputeArea(med64Data, settingsSnapshot, i, measuresData, 0.0, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                    ComputeArea(med64Data, settingsSnapshot, i, shiftedMeasuresData, settingsSnapshot.Shift_ms, null);
                                break;

                            case EPMeasures.MeasureTypes.AreaPopSpike:
                                ComputeAreaPopSpike(med64Data, settingsSnapshot, i, measuresData, 0.0, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                    ComputeAreaPopSpike(med64Data, settingsSnapshot, i, shiftedMeasuresData, settingsSnapshot.Shift_ms, null);
                                break;

                            // The slope types differ only in the percent pair passed to
                            // ComputeSlope. With 0 and 100, FindPercent returns the indices of the
                            // window's minimum and maximum, so the fit covers the whole edge
                            // between them.
                            case EPMeasures.MeasureTypes.SlopeLinearFit:
                                ComputeSlope(med64Data, settingsSnapshot, i, measuresData, 0.0, 0.0, 100.0, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                    ComputeSlope(med64Data, settingsSnapshot, i, shiftedMeasuresData, settingsSnapshot.Shift_ms, 0.0, 100.0, null);
                                break;

                            case EPMeasures.MeasureTypes.Slope1090LinearFit:
                                // 10 and 90 select the samples at the 10 % and 90 % levels of the
                                // edge. FindPercent maps each percent differently for rising and
                                // falling edges, but the pair ends up covering the same two levels
                                // either way.
                                ComputeSlope(med64Data, settingsSnapshot, i, measuresData, 0.0, 10.0, 90.0, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                    ComputeSlope(med64Data, settingsSnapshot, i, shiftedMeasuresData, settingsSnapshot.Shift_ms, 10.0, 90.0, null);
                                break;

                            case EPMeasures.MeasureTypes.Slope1040LinearFit:
                                // With 60 and 90, FindPercent lands 10 % and 40 % of the way along
                                // the edge from its starting extreme. On a rising edge that means
                                // 40 % and 10 % above the minimum; on a falling edge it means 60 %
                                // and 90 % above the minimum, which is 40 % and 10 % down from the
                                // maximum.
                                ComputeSlope(med64Data, settingsSnapshot, i, measuresData, 0.0, 60.0, 90.0, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                    ComputeSlope(med64Data, settingsSnapshot, i, shiftedMeasuresData, settingsSnapshot.Shift_ms, 60.0, 90.0, null);
                                break;

                            case EPMeasures.MeasureTypes.TimeOfCrossingHorizCursor:
                                ComputeTimeOfCrossingHorizCursor(med64Data, settingsSnapshot, i, measuresData, 0.0, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                    ComputeTimeOfCrossingHorizCursor(med64Data, settingsSnapshot, i, shiftedMeasuresData, settingsSnapshot.Shift_ms, null);
                                break;

                            case EPMeasures.MeasureTypes.TimeOfSlopeCrossingHorizCursor:
                                ComputeTimeOfSlopeCrossingHorizCursor(med64Data, settingsSnapshot, i, measuresData, 0.0, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                    ComputeTimeOfSlopeCrossingHorizCursor(med64Data, settingsSnapshot, i, shiftedMeasuresData, settingsSnapshot.Shift_ms, null);
                                break;

                            // The PPR types compute the same quantities as their plain
                            // counterparts. The difference is that the shifted run passes
                            // measuresData as the reference, so CalcPercentageChange turns the two
                            // values into percentage changes of each other.
                            case EPMeasures.MeasureTypes.PPRAmplitudePeakToPeak:
                                ComputeAmplitudePeakToPeak(med64Data, settingsSnapshot, i, measuresData, 0.0, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                    ComputeAmplitudePeakToPeak(med64Data, settingsSnapshot, i, shiftedMeasuresData, settingsSnapshot.Shift_ms, measuresData);
                                break;

                            case EPMeasures.MeasureTypes.PPRAmplitudeMaximum:
                                ComputeAmplitudeAbsoluteMaximum(med64Data, settingsSnapshot, i, measuresData, 0.0, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                    ComputeAmplitudeAbsoluteMaximum(med64Data, settingsSnapshot, i, shiftedMeasuresData, settingsSnapshot.Shift_ms, measuresData);
                                break;

                            case EPMeasures.MeasureTypes.PPRAmplitudeMinimum:
                                ComputeAmplitudeAbsoluteMinimum(med64Data, settingsSnapshot, i, measuresData, 0.0, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                    ComputeAmplitudeAbsoluteMinimum(med64Data, settingsSnapshot, i, shiftedMeasuresData, settingsSnapshot.Shift_ms, measuresData);
                                break;

                            case EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMaximum:
                                ComputeTimeOfAmplitudeAbsoluteMaximum(med64Data, settingsSnapshot, i, measuresData, 0.0, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                    ComputeTimeOfAmplitudeAbsoluteMaximum(med64Data, settingsSnapshot, i, shiftedMeasuresData, settingsSnapshot.Shift_ms, measuresData);
                                break;

                            case EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMinimum:
                                ComputeTimeOfAmplitudeAbsoluteMinimum(med64Data, settingsSnapshot, i, measuresData, 0.0, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                    ComputeTimeOfAmplitudeAbsoluteMinimum(med64Data, settingsSnapshot, i, shiftedMeasuresData, settingsSnapshot.Shift_ms, measuresData);
                                break;

                            case EPMeasures.MeasureTypes.PPRAreaAbsolute:
                                ComputeArea(med64Data, settingsSnapshot, i, measuresData, 0.0, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                    ComputeArea(med64Data, settingsSnapshot, i, shiftedMeasuresData, settingsSnapshot.Shift_ms, measuresData);
                                break;

                            case EPMeasures.MeasureTypes.PPRAreaPopSpike:
                                ComputeAreaPopSpike(med64Data, settingsSnapshot, i, measuresData, 0.0, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                    ComputeAreaPopSpike(med64Data, settingsSnapshot, i, shiftedMeasuresData, settingsSnapshot.Shift_ms, measuresData);
                                break;

                            case EPMeasures.MeasureTypes.PPRSlopeLinearFit:
                                ComputeSlope(med64Data, settingsSnapshot, i, measuresData, 0.0, 0.0, 100.0, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                    ComputeSlope(med64Data, settingsSnapshot, i, shiftedMeasuresData, settingsSnapshot.Shift_ms, 0.0, 100.0, measuresData);
                                break;

                            case EPMeasures.MeasureTypes.PPRSlope1090LinearFit:
                                ComputeSlope(med64Data, settingsSnapshot, i, measuresData, 0.0, 10.0, 90.0, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                    ComputeSlope(med64Data, settingsSnapshot, i, shiftedMeasuresData, settingsSnapshot.Shift_ms, 10.0, 90.0, measuresData);
                                break;

                            case EPMeasures.MeasureTypes.PPRSlope1040LinearFit:
                                ComputeSlope(med64Data, settingsSnapshot, i, measuresData, 0.0, 60.0, 90.0, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                    ComputeSlope(med64Data, settingsSnapshot, i, shiftedMeasuresData, settingsSnapshot.Shift_ms, 60.0, 90.0, measuresData);
                                break;
                        }
                }
            }
            catch (Exception e)
            {
                // As in ReceiveDataPacket, only the stack trace survives, as the message of a
                // plain Exception.
                throw new Exception(e.StackTrace);
            }
        }

        /// <summary>
        /// Peak-to-peak amplitude per active channel in the window from x cursor 1 to x cursor 2,
        /// both moved by shift_ms. All Compute methods share this frame: a NaN cursor adds no
        /// entry, ms times become sample indices, CheckIndexLimits clamps them, samples are scaled
        /// by 1000 and NaN samples are skipped. The result then passes through
        /// CalcPercentageChange, becomes NaN for channels flagged false in
        /// settings.ChannelsWithSpikes, and is appended with the trace start offset in seconds.
        /// </summary>
        private void ComputeAmplitudePeakToPeak(TypeMed64Data med64Data, ExtractSpikeMeasuresSettings settingsSnapshot, int selectedMeasure, CumulativeEPMeasuresData measuresData, double shift_ms, CumulativeEPMeasuresData measuresForRatioCalc)
        {
            double tStart = 0;
            double tEnd = 0;
            // Samples per ms, so a time in ms multiplied by this gives a fractional sample index.
            double sampleFreq_kHz = med64Data.BlockInfo.SamplingFreq_Hz / 1000.0;

            lock (dataLock)
            {
                for (int j = 0; j < med64Data.BlockInfo.NumChannels; j++)
                {
                    if (med64Data.BlockInfo.IsActiveChannel(j))
                    {
                        tStart = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(j, 1) + shift_ms;
                        tEnd = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(j, 2) + shift_ms;

                        if (!(double.IsNaN(tStart) || double.IsNaN(tEnd)))
                        {
                            // Start rounds down and end rounds up, so the window covers both
                            // cursor times. At 20000 Hz, cursors at 2.03 and 4.51 ms give 40.6 and
                            // 90.2, hence indices 40 and 91.
                            int startIndex = (int)Math.Floor(tStart * sampleFreq_kHz);
                            int endIndex = (int)Math.Ceiling(tEnd * sampleFreq_kHz);
                            // dataLock - reading this on another thread now...
                            int dataSize = med64Data.DataMatrix.GetLength(0);

                            // After this, 0 <= startIndex < endIndex <= dataSize - 1, so the index
                            // reads below stay inside the data.
                            CheckIndexLimits(dataSize, ref startIndex, ref endIndex);

                            // The scan starts from the first window sample's value. The end index
                            // itself is not scanned, because the loop stops before it.
                            double max = med64Data.DataMatrix[startIndex, j] * 1000.0;
                            double min = max;
                            int minIndex = startIndex;
                            int maxIndex = startIndex;
                            for (int k = startIndex; k < endIndex && k < dataSize; k++)
                            {
                                double tmp = med64Data.DataMatrix[k, j] * 1000.0;
                                if (!double.IsNaN(tmp))
                                {
                                    if (tmp > max)
                                    {
                                        max = tmp;
                                        maxIndex = k;
                                    }
                                    if (tmp < min)
                                    {
                                        min = tmp;
                                        minIndex = k;
                                    }
                                }
                            }
                            // The sign encodes the order of the extremes: when the maximum comes
                            // after the minimum, the result is negative. For example, a minimum of
                            // -50 at index 45 and a maximum of 30 at index 60 give 80, stored as
                            // -80; the reverse order keeps +80.
                            double val = max - min;

                            // flip orientation if not normalized
                            if (maxIndex > minIndex && val > 0.0)
                                val = -val;

                            // Normalize the value to the compared-to measure set
                            val = CalcPercentageChange(selectedMeasure, shift_ms, measuresForRatioCalc, j, val);

                            // Reads the live settings, not the snapshot, taking ssLock while
                            // dataLock is already held.
                            lock (ssLock)
                            {
                                if (!settings.ChannelsWithSpikes[j])
                                    val = Double.NaN;
                            }
                            // dataLock - this ends in writes to measuresData, which is also used in another thread
                            measuresData.Add(j, selectedMeasure, val, med64Data.BlockInfo.TraceStartOffset.TotalSeconds);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Most negative scaled sample in the window from x cursor 1 to x cursor 2, end index
        /// excluded, within the shared frame described at ComputeAmplitudePeakToPeak.
        /// </summary>
        private void ComputeAmplitudeAbsoluteMinimum(TypeMed64Data med64Data, ExtractSpikeMeasuresSettings settingsSnapshot, int selectedMeasure, CumulativeEPMeasuresData measuresData,double shift_ms, CumulativeEPMeasuresData measuresForRatioCalc)
        {
            double tStart = 0;
            double tEnd = 0;

            double sampleFreq_kHz = med64Data.BlockInfo.SamplingFreq_Hz / 1000.0;

            lock (dataLock)
            {
                for (int j = 0; j < med64Data.BlockInfo.NumChannels; j++)
                {
                    if (med64Data.BlockInfo.IsActiveChannel(j))
                    {
                        tStart = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(j, 1) + shift_ms;
                        tEnd = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(j, 2) + shift_ms;

                        if (!(double.IsNaN(tStart) || double.IsNaN(tEnd)))
                        {
                            int startIndex = (int)Math.Floor(tStart * sampleFreq_kHz);
                            int endIndex = (int)Math.Ceiling(tEnd * sampleFreq_kHz);
                            // dataLock - reading this on another thread now...
                            int dataSize = med64Data.DataMatrix.GetLength(0);

                            CheckIndexLimits(dataSize, ref startIndex, ref endIndex);

                            double max = med64Data.DataMatrix[startIndex, j] * 1000.0;
                            double min = max;
                            for (int k = startIndex; k < endIndex && k < dataSize; k++)
                            {
                                double tmp = med64Data.DataMatrix[k, j] * 1000.0;
                                if (!Double.IsNaN(tmp))
                                {
                                    if (tmp > max)
                                        max = tmp;
                                    if (tmp < min)
                                        min = tmp;
                                }
                            }

                            // Normalize the value to the compared-to measure set
                            double val = min;
                            val = CalcPercentageChange(selectedMeasure, shift_ms, measuresForRatioCalc, j, val);

                            lock (ssLock)
                            {
                                if (!settings.ChannelsWithSpikes[j])
                                    val = Double.NaN;
                            }
                            // dataLock - this ends in writes to measuresData, which is also used in another thread
                            measuresData.Add(j, selectedMeasure, val, med64Data.BlockInfo.TraceStartOffset.TotalSeconds);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Largest scaled sample in the same window and frame. If the first window sample is NaN,
        /// the result stays NaN, because no comparison with NaN succeeds.
        /// </summary>
        private void ComputeAmplitudeAbsoluteMaximum(TypeMed64Data med64Data, ExtractSpikeMeasuresSettings settingsSnapshot, int selectedMeasure, CumulativeEPMeasuresData measuresData, double shift_ms, CumulativeEPMeasuresData measuresForRatioCalc)
        {
            double tStart = 0;
            double tEnd = 0;

            double sampleFreq_kHz = med64Data.BlockInfo.SamplingFreq_Hz / 1000.0;

            lock(dataLock)
            {
                for (int j = 0; j < med64Data.BlockInfo.NumChannels; j++)
                {
                    if (med64Data.BlockInfo.IsActiveChannel(j))
                    {
                        tStart = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(j, 1) + shift_ms;
                        tEnd = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(j, 2) + shift_ms;

                        if (!(double.IsNaN(tStart) || double.IsNaN(tEnd)))
                        {
                            int startIndex = (int)Math.Floor(tStart * sampleFreq_kHz);
                            int endIndex = (int)Math.Ceiling(tEnd * sampleFreq_kHz);

                            // dataLock - reading this on another thread now...
                            int dataSize = med64Data.DataMatrix.GetLength(0);

                            CheckIndexLimits(dataSize, ref startIndex, ref endIndex);
                            
                            double max = med64Data.DataMatrix[startIndex, j] * 1000.0;
                            double min = max;

                            for (int k = startIndex; k < endIndex && k < dataSize; k++)
                            {
                                double tmp = med64Data.DataMatrix[k, j] * 1000.0;
                                if (!double.IsNaN(tmp))
                                {
                                    if (tmp > max)
                                        max = tmp;
                                    if( tmp < min )
                                        min = tmp;
                                }
                            }

                            // Normalize the value to the compared-to measure set
                            double val = max;
                            val = CalcPercentageChange(selectedMeasure, shift_ms, measuresForRatioCalc, j, val);

                            lock (ssLock)
                            {
                                if (!settings.ChannelsWithSpikes[j])
                                    val = Double.NaN;
                            }

                            // dataLock - this ends in writes to measuresData, which is also used in another thread
                            measuresData.Add(j, selectedMeasure, val, med64Data.BlockInfo.TraceStartOffset.TotalSeconds);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Slope of a least-squares line fitted to part of the edge between the window's extremes.
        /// FindMinMax finds the minimum and maximum in the inclusive window. FindPercent turns
        /// minPercent and maxPercent into sample indices on that edge, and the samples between them
        /// are fitted against time. The result is in scaled units per ms.
        /// </summary>
        void ComputeSlope(TypeMed64Data med64Data, ExtractSpikeMeasuresSettings settingsSnapshot, int selectedMeasure, CumulativeEPMeasuresData measuresData, double shift_ms, double minPercent, double maxPercent, CumulativeEPMeasuresData measuresForRatioCalc)
        {
            double sampleFreq_kHz = med64Data.BlockInfo.SamplingFreq_Hz / 1000.0;
            // Sample period in ms, for example 0.05 at 20000 Hz.
            double sampleRate_ms = 1000.0 / med64Data.BlockInfo.SamplingFreq_Hz;
            
            // Perform curve fit between the given percentages of the min to max peak amplitude
            lock (dataLock)
            {
                for (int j = 0; j < med64Data.BlockInfo.NumChannels; j++)
                {
                    if (med64Data.BlockInfo.IsActiveChannel(j))
                    {
                        double tStart = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(j, 1) + shift_ms;
                        double tEnd = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(j, 2) + shift_ms;
                        if (!double.IsNaN(tStart) && !double.IsNaN(tEnd))
                        {
                            int startIndex = (int)Math.Floor(tStart * sampleFreq_kHz);
                            int endIndex = (int)Math.Ceiling(tEnd * sampleFreq_kHz);
                            int dataSize = med64Data.DataMatrix.GetLength(0);

                            CheckIndexLimits(dataSize, ref startIndex, ref endIndex);
                            
                            double minVal;
                            double maxVal;
                            int minIndex;
                            int maxIndex;
                            // Works on raw samples, not values scaled by 1000, and includes the
                            // window end. Only the returned indices are used from here on.
                            FindMinMax(med64Data.DataMatrix, j, startIndex, endIndex, out minVal, out maxVal, out minIndex, out maxIndex);

                            // 0 - 100 percent by default
                            int percentMinIndex;
                            FindPercent(med64Data.DataMatrix, j, minIndex, maxIndex, minPercent, out percentMinIndex);

                            int percentMaxIndex;
                            FindPercent(med64Data.DataMatrix, j, minIndex, maxIndex, maxPercent, out percentMaxIndex);

                            // Sorted so the fit always runs forward in time, whichever percent
                            // lands first.
                            int lowerCursor = Math.Min(percentMinIndex, percentMaxIndex);
                            int upperCursor = Math.Max(percentMinIndex, percentMaxIndex);

                            int pointNum = 0;
                            double val = 0.0;
                            double valTime = 0.0;

                            // Inclusive count: indices 40 to 49 give 10 points.
                            int totalPoints = upperCursor - lowerCursor + 1;
                            double[] yVal = new double[totalPoints];
                            double[] xVal = new double[totalPoints];
                            int indexOfYVal = 0;
                            for (int k = lowerCursor; k <= upperCursor; k++)
                            {
                                pointNum++;
                                val = med64Data.DataMatrix[k, j] * 1000.0;
                                // Times count from one sample period, not from zero, so at 20000
                                // Hz ten points sit at 0.05 to 0.5 ms. The offset moves the
                                // intercept but not the slope.
                                valTime = pointNum * sampleRate_ms;
                                
                                // yVal carries the times and xVal the scaled amplitudes. They are
                                // passed to LinearFit in that order, and c1 is then used as the
                                // slope.
                                yVal[indexOfYVal] = valTime;
                                xVal[indexOfYVal] = val;

                                indexOfYVal++;
                            }

                            double c0 = 0.0;
                            double c1 = 0.0;
                            double cov = 0.0;
                            try
                            {
                                // Two or fewer points give NaN, and so does any exception from the
                                // fit, which is only logged.
                                if(yVal.Length > 2)
                                    NationalInstruments.Analysis.Math.CurveFit.LinearFit(yVal, xVal, NationalInstruments.Analysis.Math.FitMethod.LeastSquares, out c1, out c0,out cov);
                                else
                                    c1 = Double.NaN;
                            }
                            catch (Exception e)
                            {
                                PDebug.Tag(this, e.Message);
                                c1 = Double.NaN;
                            }
                            double measureValue = c1;

                            // Normalize the value to the compared-to measure set
                            measureValue = CalcPercentageChange(selectedMeasure, shift_ms, measuresForRatioCalc, j, measureValue);

                            lock (ssLock)
                            {
                                if (!settings.ChannelsWithSpikes[j])
                                    measureValue = double.NaN;
                            }
                            // dataLock - this ends in writes to measuresData, which is also used in another thread
                            measuresData.Add(j, selectedMeasure, measureValue, med64Data.BlockInfo.TraceStartOffset.TotalSeconds);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Area between the rectified trace and zero over the window from x cursor 1 to x cursor 2,
        /// summed by the trapezoid rule in scaled units times ms.
        /// </summary>
        void ComputeArea(TypeMed64Data med64Data, ExtractSpikeMeasuresSettings settingsSnapshot, int selectedMeasure, CumulativeEPMeasuresData measuresData, double shift_ms, CumulativeEPMeasuresData measuresForRatioCalc)
        {
            double tStart = 0;
            double tEnd = 0;
            
            double sampleFreq_kHz = med64Data.BlockInfo.SamplingFreq_Hz / 1000.0;

            lock (dataLock)
            {
                for (int j = 0; j < med64Data.BlockInfo.NumChannels; j++)
                {
                    if (med64Data.BlockInfo.IsActiveChannel(j))
                    {
                        tStart = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(j, 1) + shift_ms;
                        tEnd = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(j, 2) + shift_ms;

                        if (!(double.IsNaN(tStart) || double.IsNaN(tEnd)))
                        {
                            int startIndex = (int)Math.Floor(tStart * sampleFreq_kHz);
                            int endIndex = (int)Math.Ceiling(tEnd * sampleFreq_kHz);
                            // (1) dataLock - reading this on another thread now...
                            int dataSize = med64Data.DataMatrix.GetLength(0);
                            CheckIndexLimits(dataSize, ref startIndex, ref endIndex);

                            double max = med64Data.DataMatrix[startIndex, j] * 1000.0;
                            double sampleRate_ms = 1000.0 / med64Data.BlockInfo.SamplingFreq_Hz;
                            double areaMeasure = 0.0;
                            double areaRecCrnt = 0.0;
                            double areaPrevCrnt = 0.0;
                            double areaRecNext = 0.0;
                            double areaPrevNext = 0.0;
                            // Each step adds (|y[i]| + |y[i+1]|) * dt / 2; with dt 0.05 ms and
                            // values 10 and -20, that is 0.75. Reading i + 1 stays in range
                            // because CheckIndexLimits keeps endIndex at most dataSize - 1. A step
                            // that touches a NaN sample adds nothing.
                            for (int i = startIndex; i < endIndex; i++)
                            {
                                areaRecCrnt = System.Math.Abs(med64Data.DataMatrix[i, j] * 1000.0);
                                areaRecNext = System.Math.Abs(med64Data.DataMatrix[i + 1, j] * 1000.0);
                                if (!double.IsNaN(areaRecCrnt) && !double.IsNaN(areaRecNext))
                                {
                                    areaMeasure += ((areaRecCrnt + areaRecNext) * sampleRate_ms) / 2.0;
                                }
                            }

                            // Normalize the value to the compared-to measure set
                            double measureValue = areaMeasure;
                            measureValue = CalcPercentageChange(selectedMeasure, shift_ms, measuresForRatioCalc, j, measureValue);

                            lock (ssLock)
                            {
                                if (!settings.ChannelsWithSpikes[j])
                                    measureValue = double.NaN;
                            }
                            measuresData.Add(j, selectedMeasure, measureValue, med64Data.BlockInfo.TraceStartOffset.TotalSeconds);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Area between the trace and a straight baseline, summed by the trapezoid rule between two
        /// peaks. The first peak is the largest sample in the window from x cursor 1 to x cursor 2;
        /// the second is the largest sample in the window from x cursor 2 to x cursor 3.
        /// </summary>
        void ComputeAreaPopSpike(TypeMed64Data med64Data, ExtractSpikeMeasuresSettings settingsSnapshot, int selectedMeasure, CumulativeEPMeasuresData measuresData, double shift_ms, CumulativeEPMeasuresData measuresForRatioCalc)
        {
            double t1Start = 0;
            double t1End = 0;
            double t2End = 0;

            double sampleFreq_kHz = med64Data.BlockInfo.SamplingFreq_Hz / 1000.0;
            double sampleRate_ms = 1000.0 / med64Data.BlockInfo.SamplingFreq_Hz;

            lock (dataLock)
            {
                for (int j = 0; j < med64Data.BlockInfo.NumChannels; j++)
                {
                    if (med64Data.BlockInfo.IsActiveChannel(j))
                    {
                        t1Start = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(j, 1) + shift_ms;
                        t1End = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(j, 2) + shift_ms;
                        t2End = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(j, 3) + shift_ms;

                        if (!(double.IsNaN(t1Start) || double.IsNaN(t1End) || double.IsNaN(t2End)))
                        {
                            int t1StartIndex = (int)Math.Floor(t1Start * sampleFreq_kHz);
                            // The middle cursor rounds to the nearest sample, while the outer two
                            // round outwards.
                            int t1EndIndex = (int)Math.Round(t1End * sampleFreq_kHz);
                            int t2EndIndex = (int)Math.Ceiling(t2End * sampleFreq_kHz);
                            
                            int dataSize = med64Data.DataMatrix.GetLength(0);

                            // After this, the three indices are strictly increasing and inside the
                            // data.
                            CheckIndexLimits(dataSize, ref t1StartIndex, ref t1EndIndex, ref t2EndIndex);
                            
                            double p1Y = 0.0;
                            int p1Index = 0;
                            GetMax(med64Data, j, t1StartIndex, t1EndIndex, out p1Y, out p1Index);

                            double p2Y = 0.0;
                            int p2Index = 0;
                            // Both GetMax windows include their end index, so the sample at the
                            // middle cursor belongs to both windows.
                            GetMax(med64Data, j, t1EndIndex, t2EndIndex, out p2Y, out p2Index);

                            double p1x = (p1Index) * sampleRate_ms;
                            double p2x = (p2Index) * sampleRate_ms;

                            // Baseline through the two peaks, in ms against scaled value. At 0.05
                            // ms per sample, peaks of 40 at index 50 and 20 at index 90 sit at 2.5
                            // and 4.5 ms, giving slope -10 per ms and intercept 20 + 10 * 4.5 =
                            // 65. Peaks at the same index give slope 0.
                            double slope = ((p2x - p1x) == 0) ? 0 : (p2Y - p1Y) / (p2x - p1x);
                            double intercept = p2Y - (slope * p2x);

                            double areaPop = 0.0;
                            double y = 0.0;
                            double areaRecCrnt = 0.0;
                            double areaPrevCrnt = 0.0;
                            double areaRecNext = 0.0;
                            double areaPrevNext = 0.0;
                            
                            // dataLock - reading this on another thread now...
                            dataSize = med64Data.DataMatrix.GetLength(0);

                            // Clamps the peak indices again and forces p2Index above p1Index, so
                            // the loop below covers at least one step and i + 1 stays inside the
                            // data.
                            CheckIndexLimits(dataSize, ref p1Index, ref p2Index);

                            for (int i = p1Index; i < p2Index; i++)
                            {
                                // Record - at point and next
                                y = med64Data.DataMatrix[i, j] * 1000.0;
                                // Each term is the absolute distance from the sample to the
                                // baseline at that sample's time, so parts above and below the
                                // line both add area.
                                areaRecCrnt = (y > (slope * (i * sampleRate_ms) + intercept)) ? y - (slope * (i * sampleRate_ms) + intercept) : (slope * (i * sampleRate_ms) + intercept) - y;
                                y = med64Data.DataMatrix[i + 1, j] * 1000.0;
                                areaRecNext = (y > (slope * ((i + 1) * sampleRate_ms) + intercept)) ? y - (slope * ((i + 1) * sampleRate_ms) + intercept) : (slope * ((i + 1) * sampleRate_ms) + intercept) - y;
                                if (!double.IsNaN(areaRecCrnt) && !double.IsNaN(areaRecNext))
                                {
                                    areaPop += (areaRecCrnt + areaRecNext) * sampleRate_ms / 2.0;
                                }
                            }

                            // Normalize the value to the compared-to measure set
                            double val = areaPop;
                            val = CalcPercentageChange(selectedMeasure, shift_ms, measuresForRatioCalc, j, val);

                            lock (ssLock)
                            {
                                if (!settings.ChannelsWithSpikes[j])
                                    val = Double.NaN;
                            }
                            //dataLock
                            measuresData.Add(j, selectedMeasure, val, med64Data.BlockInfo.TraceStartOffset.TotalSeconds);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Time of the most negative sample between x cursor 2 and x cursor 3, measured from x
        /// cursor 1, in ms. Cursor 1 only sets the time origin; the search starts at cursor 2 and
        /// excludes the cursor 3 index.
        /// </summary>
        private void ComputeTimeOfAmplitudeAbsoluteMinimum(TypeMed64Data med64Data, ExtractSpikeMeasuresSettings settingsSnapshot, int selectedMeasure, CumulativeEPMeasuresData measuresData, double shift_ms, CumulativeEPMeasuresData measuresForRatioCalc)
        {
            double t1Start = 0;
            double t1End = 0;
            double t2End = 0;

            double sampleFreq_kHz = med64Data.BlockInfo.SamplingFreq_Hz / 1000.0;
            double sampleRate_ms = 1.0 / sampleFreq_kHz;

            lock (dataLock)
            {
                for (int j = 0; j < med64Data.BlockInfo.NumChannels; j++)
                {
                    if (med64Data.BlockInfo.IsActiveChannel(j))
                    {
                        t1Start = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(j, 1) + shift_ms;
                        t1End = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(j, 2) + shift_ms;
                        t2End = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(j, 3) + shift_ms;

                        if (!(double.IsNaN(t1Start) || double.IsNaN(t1End) || double.IsNaN(t2End)))
                        {
                            int t1StartIndex = (int)Math.Floor(t1Start * sampleFreq_kHz);
                            int t1EndIndex = (int)Math.Ceiling(t1End * sampleFreq_kHz);
                            int t2EndIndex = (int)Math.Ceiling(t2End * sampleFreq_kHz);

                            // dataLock - reading this on another thread now...
                            int dataSize = med64Data.DataMatrix.GetLength(0);

                            CheckIndexLimits(dataSize, ref t1StartIndex, ref t1EndIndex, ref t2EndIndex);

                            double p1Max = med64Data.DataMatrix[t1EndIndex, j] * 1000.0;
                            double p1Min = p1Max;
                            int p1MinIndex = t1EndIndex;
                            for (int i = t1EndIndex; i < t2EndIndex && i < dataSize; i++)
                            {
                                double tmp = med64Data.DataMatrix[i, j] * 1000.0;
                                if (!double.IsNaN(tmp))
                                {
                                    if (tmp > p1Max)
                                        p1Max = tmp;
                                    if (tmp < p1Min)
                                    {
                                        p1Min = tmp;
                                        p1MinIndex = i;
                                    }
                                }
                            }
                            // For example, at 20000 Hz a minimum at index 100 is at 5 ms, which
                            // with cursor 1 at 2 ms gives 3 ms. t1Start includes the shift, so a
                            // shifted run reports time from the shifted cursor.
                            double measureValue = p1MinIndex * sampleRate_ms;
                            // Normalize as time change from cursor start
                            measureValue -= t1Start;

                            // Normalize the value to the compared-to measure set
                            measureValue = CalcPercentageChange(selectedMeasure, shift_ms, measuresForRatioCalc, j, measureValue);

                            lock (ssLock)
                            {
                                if (!settings.ChannelsWithSpikes[j])
                                    measureValue = double.NaN;
                            }
                            // dataLock
                            measuresData.Add(j, selectedMeasure, measureValue, med64Data.BlockInfo.TraceStartOffset.TotalSeconds);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same as the minimum version, but for the largest sample between x cursor 2 and x cursor
        /// 3, ties keeping the earliest index.
        /// </summary>
        private void ComputeTimeOfAmplitudeAbsoluteMaximum(TypeMed64Data med64Data, ExtractSpikeMeasuresSettings settingsSnapshot, int selectedMeasure, CumulativeEPMeasuresData measuresData, double shift_ms, CumulativeEPMeasuresData measuresForRatioCalc)
        {
            double t1Start = 0;
            double t1End = 0;
            double t2End = 0;

            double sampleFreq_kHz = med64Data.BlockInfo.SamplingFreq_Hz / 1000.0;
            double sampleRate_ms = 1.0 / sampleFreq_kHz;

            lock (dataLock)
            {
                for (int j = 0; j < med64Data.BlockInfo.NumChannels; j++)
                {
                    if (med64Data.BlockInfo.IsActiveChannel(j))
                    {
                        t1Start = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(j, 1) + shift_ms;
                        t1End = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(j, 2) + shift_ms;
                        t2End = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(j, 3) + shift_ms;

                        if (!(double.IsNaN(t1Start) || double.IsNaN(t1End) || double.IsNaN(t2End)))
                        {
                            int t1StartIndex = (int)Math.Floor(t1Start * sampleFreq_kHz);
                            int t1EndIndex = (int)Math.Ceiling(t1End * sampleFreq_kHz);
                            int t2EndIndex = (int)Math.Ceiling(t2End * sampleFreq_kHz);

                            // dataLock - reading this on another thread now...
                            int dataSize = med64Data.DataMatrix.GetLength(0);

                            CheckIndexLimits(dataSize, ref t1StartIndex, ref t1EndIndex, ref t2EndIndex);

                            double p1Max = med64Data.DataMatrix[t1EndIndex, j] * 1000.0;
                            int p1MaxIndex = t1EndIndex;
                            double p1Min = p1Max;
                            for (int i = t1EndIndex; i < t2EndIndex && i < dataSize; i++)
                            {
                                double tmp = med64Data.DataMatrix[i, j] * 1000.0;
                                if (!double.IsNaN(tmp))
                                {
                                    if (tmp > p1Max)
                                    {
                                        p1Max = tmp;
                                        p1MaxIndex = i;
                                    }
                                    if (tmp < p1Min)
                                        p1Min = tmp;
                                }
                            }
                            double measureValue = p1MaxIndex * sampleRate_ms;
                            // Normalize as time change from cursor start
                            measureValue -= t1Start;

                            // Normalize the value to the compared-to measure set
                            measureValue = CalcPercentageChange(selectedMeasure, shift_ms, measuresForRatioCalc, j, measureValue);

                            lock (ssLock)
                            {
                                if (!settings.ChannelsWithSpikes[j])
                                    measureValue = double.NaN;
                            }
                            // dataLock
                            measuresData.Add(j, selectedMeasure, measureValue, med64Data.BlockInfo.TraceStartOffset.TotalSeconds);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Time from the largest sample in the window from x cursor 1 to x cursor 2 to the largest
        /// sample in the window from x cursor 2 to x cursor 3, in ms. The MinToMax, MinToMin and
        /// MaxToMin versions below use the same two windows and differ only in which extreme of
        /// each they take.
        /// </summary>
        private void ComputeTimeOfAmplitudeMaxToMax(TypeMed64Data med64Data, ExtractSpikeMeasuresSettings settingsSnapshot, int selectedMeasure, CumulativeEPMeasuresData measuresData, double shift_ms, CumulativeEPMeasuresData measuresForRatioCalc)
        {
            double t1Start = 0;
            double t1End = 0;
            double t2End = 0;

            double sampleFreq_kHz = med64Data.BlockInfo.SamplingFreq_Hz / 1000.0;
            double sampleRate_ms = 1.0 / sampleFreq_kHz;

            lock (dataLock)
            {
                for (int j = 0; j < med64Data.BlockInfo.NumChannels; j++)
                {
                    if (med64Data.BlockInfo.IsActiveChannel(j))
                    {
                        t1Start = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(j, 1) + shift_ms;
                        t1End = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(j, 2) + shift_ms;
                        t2End = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(j, 3) + shift_ms;

                        if (!(double.IsNaN(t1Start) || double.IsNaN(t1End)))
                        {
                            int t1StartIndex = (int)Math.Floor(t1Start * sampleFreq_kHz);
                            int t1EndIndex = (int)Math.Ceiling(t1End * sampleFreq_kHz);
                            int t2EndIndex = (int)Math.Ceiling(t2End * sampleFreq_kHz);
                            // dataLock - reading this on another thread now...
                            int dataSize = med64Data.DataMatrix.GetLength(0);

                            CheckIndexLimits(dataSize, ref t1StartIndex, ref t1EndIndex, ref t2EndIndex);

                            double t1Max = 0;
                            double t1Min = 0;
                            int t1MaxPos;
                            int t1MinPos;
                            GetMaxMinBetweenCursors(med64Data, j, t1StartIndex, t1EndIndex, dataSize, out t1Max, out t1MaxPos, out t1Min, out t1MinPos);

                            double t2Max = 0;
                            double t2Min = 0;
                            int t2MaxPos;
                            int t2MinPos;
                            GetMaxMinBetweenCursors(med64Data, j, t1EndIndex, t2EndIndex, dataSize, out t2Max, out t2MaxPos, out t2Min, out t2MinPos);

                            // For example, maxima at indices 60 and 140 at 20000 Hz give 7 - 3 = 4
                            // ms.
                            double measureValue = t2MaxPos * sampleRate_ms;
                            measureValue -= t1MaxPos * sampleRate_ms;

                            // Normalize the value to the compared-to measure set
                            measureValue = CalcPercentageChange(selectedMeasure, shift_ms, measuresForRatioCalc, j, measureValue);

                            lock (ssLock)
                            {
                                if (!settings.ChannelsWithSpikes[j])
                                    measureValue = double.NaN;
                            }
                            // dataLock - this ends in writes to measuresData, which is also used in another thread
                            measuresData.Add(j, selectedMeasure, measureValue, med64Data.BlockInfo.TraceStartOffset.TotalSeconds);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Second window's maximum position minus first window's minimum position, in ms, with the
        /// same windows as ComputeTimeOfAmplitudeMaxToMax.
        /// </summary>
        private void ComputeTimeOfAmplitudeMinToMax(TypeMed64Data med64Data, ExtractSpikeMeasuresSettings settingsSnapshot, int selectedMeasure, CumulativeEPMeasuresData measuresData, double shift_ms, CumulativeEPMeasuresData measuresForRatioCalc)
        {
            double t1Start = 0;
            double t1End = 0;
            double t2End = 0;

            double sampleFreq_kHz = med64Data.BlockInfo.SamplingFreq_Hz / 1000.0;
            double sampleRate_ms = 1.0 / sampleFreq_kHz;

            lock (dataLock)
            {
                for (int j = 0; j < med64Data.BlockInfo.NumChannels; j++)
                {
                    if (med64Data.BlockInfo.IsActiveChannel(j))
                    {
                        t1Start = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(j, 1) + shift_ms;
                        t1End = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(j, 2) + shift_ms;
                        t2End = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(j, 3) + shift_ms;

                        if (!(double.IsNaN(t1Start) || double.IsNaN(t1End)))
                        {
                            int t1StartIndex = (int)Math.Floor(t1Start * sampleFreq_kHz);
                            int t1EndIndex = (int)Math.Ceiling(t1End * sampleFreq_kHz);
                            int t2EndIndex = (int)Math.Ceiling(t2End * sampleFreq_kHz);

                            // dataLock - reading this on another thread now...
                            int dataSize = med64Data.DataMatrix.GetLength(0);

                            CheckIndexLimits(dataSize, ref t1StartIndex, ref t1EndIndex, ref t2EndIndex);

                            double t1Max = 0;
                            double t1Min = 0;
                            int t1MaxPos;
                            int t1MinPos;
                            GetMaxMinBetweenCursors(med64Data, j, t1StartIndex, t1EndIndex, dataSize, out t1Max, out t1MaxPos, out t1Min, out t1MinPos);

                            double t2Max = 0;
                            double t2Min = 0;
                            int t2MaxPos;
                            int t2MinPos;
                            GetMaxMinBetweenCursors(med64Data, j, t1EndIndex, t2EndIndex, dataSize, out t2Max, out t2MaxPos, out t2Min, out t2MinPos);

                            // For example, a first-window minimum at index 50 and a second-window
                            // maximum at 110 give 5.5 - 2.5 = 3 ms at 20000 Hz.
                            double measureValue = t2MaxPos * sampleRate_ms;
                            measureValue -= t1MinPos * sampleRate_ms;

                            // Normalize the value to the compared-to measure set
                            measureValue = CalcPercentageChange(selectedMeasure, shift_ms, measuresForRatioCalc, j, measureValue);

                            lock (ssLock)
                            {
                                if (!settings.ChannelsWithSpikes[j])
                                    measureValue = double.NaN;
                            }
                            // dataLock - this ends in writes to measuresData, which is also used in another thread
                            measuresData.Add(j, selectedMeasure, measureValue, med64Data.BlockInfo.TraceStartOffset.TotalSeconds);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Second window's minimum position minus first window's minimum position, in ms, with the
        /// same windows.
        /// </summary>
        private void ComputeTimeOfAmplitudeMinToMin(TypeMed64Data med64Data, ExtractSpikeMeasuresSettings settingsSnapshot, int selectedMeasure, CumulativeEPMeasuresData measuresData, double shift_ms, CumulativeEPMeasuresData measuresForRatioCalc)
        {
            double t1Start = 0;
            double t1End = 0;
            double t2End = 0;

            double sampleFreq_kHz = med64Data.BlockInfo.SamplingFreq_Hz / 1000.0;
            double sampleRate_ms = 1.0 / sampleFreq_kHz;

            lock (dataLock)
            {
                for (int j = 0; j < med64Data.BlockInfo.NumChannels; j++)
                {
                    if (med64Data.BlockInfo.IsActiveChannel(j))
                    {
                        t1Start = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(j, 1) + shift_ms;
                        t1End = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(j, 2) + shift_ms;
                        t2End = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(j, 3) + shift_ms;

                        if (!(double.IsNaN(t1Start) || double.IsNaN(t1End)))
                        {
                            int t1StartIndex = (int)Math.Floor(t1Start * sampleFreq_kHz);
                            int t1EndIndex = (int)Math.Ceiling(t1End * sampleFreq_kHz);
                            int t2EndIndex = (int)Math.Ceiling(t2End * sampleFreq_kHz);
                            
                            // dataLock - reading this on another thread now...
                            int dataSize = med64Data.DataMatrix.GetLength(0);

                            CheckIndexLimits(dataSize, ref t1StartIndex, ref t1EndIndex, ref t2EndIndex);

                            double t1Max = 0;
                            double t1Min = 0;
                            int t1MaxPos;
                            int t1MinPos;
                            GetMaxMinBetweenCursors(med64Data, j, t1StartIndex, t1EndIndex, dataSize, out t1Max, out t1MaxPos, out t1Min, out t1MinPos);

                            double t2Max = 0;
                            double t2Min = 0;
                            int t2MaxPos;
                            int t2MinPos;
                            GetMaxMinBetweenCursors(med64Data, j, t1EndIndex, t2EndIndex, dataSize, out t2Max, out t2MaxPos, out t2Min, out t2MinPos);

                            double measureValue = t2MinPos * sampleRate_ms;
                            measureValue -= t1MinPos * sampleRate_ms;

                            // Normalize the value to the compared-to measure set
                            measureValue = CalcPercentageChange(selectedMeasure, shift_ms, measuresForRatioCalc, j, measureValue);

                            lock (ssLock)
                            {
                                if (!settings.ChannelsWithSpikes[j])
                                    measureValue = double.NaN;
                            }
                            // dataLock - this ends in writes to measuresData, which is also used in another thread
                            measuresData.Add(j, selectedMeasure, measureValue, med64Data.BlockInfo.TraceStartOffset.TotalSeconds);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Second window's minimum position minus first window's maximum position, in ms, with the
        /// same windows.
        /// </summary>
        private void ComputeTimeOfAmplitudeMaxToMin(TypeMed64Data med64Data, ExtractSpikeMeasuresSettings settingsSnapshot, int selectedMeasure, CumulativeEPMeasuresData measuresData, double shift_ms, CumulativeEPMeasuresData measuresForRatioCalc)
        {
            double t1Start = 0;
            double t1End = 0;
            double t2End = 0;

            double sampleFreq_kHz = med64Data.BlockInfo.SamplingFreq_Hz / 1000.0;
            double sampleRate_ms = 1.0 / sampleFreq_kHz;

            lock (dataLock)
            {
                for (int j = 0; j < med64Data.BlockInfo.NumChannels; j++)
                {
                    if (med64Data.BlockInfo.IsActiveChannel(j))
                    {
                        t1Start = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(j, 1) + shift_ms;
                        t1End = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(j, 2) + shift_ms;
                        t2End = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(j, 3) + shift_ms;

                        if (!(double.IsNaN(t1Start) || double.IsNaN(t1End)))
                        {
                            int t1StartIndex = (int)Math.Floor(t1Start * sampleFreq_kHz);
                            int t1EndIndex = (int)Math.Ceiling(t1End * sampleFreq_kHz);
                            int t2EndIndex = (int)Math.Ceiling(t2End * sampleFreq_kHz);
                            // dataLock - reading this on another thread now...
                            int dataSize = med64Data.DataMatrix.GetLength(0);

                            CheckIndexLimits(dataSize, ref t1StartIndex, ref t1EndIndex, ref t2EndIndex);

                            double t1Max = 0;
                            double t1Min = 0;
                            int t1MaxPos;
                            int t1MinPos;
                            GetMaxMinBetweenCursors(med64Data, j, t1StartIndex, t1EndIndex, dataSize, out t1Max, out t1MaxPos, out t1Min, out t1MinPos);

                            double t2Max = 0;
                            double t2Min = 0;
                            int t2MaxPos;
                            int t2MinPos;
                            GetMaxMinBetweenCursors(med64Data, j, t1EndIndex, t2EndIndex, dataSize, out t2Max, out t2MaxPos, out t2Min, out t2MinPos);

                            double measureValue = t2MinPos * sampleRate_ms;
                            measureValue -= t1MaxPos * sampleRate_ms;

                            // Normalize the value to the compared-to measure set
                            measureValue = CalcPercentageChange(selectedMeasure, shift_ms, measuresForRatioCalc, j, measureValue);

                            lock (ssLock)
                            {
                                if (!settings.ChannelsWithSpikes[j])
                                    measureValue = double.NaN;
                            }
                            // dataLock - this ends in writes to measuresData, which is also used in another thread
                            measuresData.Add(j, selectedMeasure, measureValue, med64Data.BlockInfo.TraceStartOffset.TotalSeconds);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Largest and smallest scaled samples, and their indices, over cusor1 up to but excluding
        /// cusor2, also capped at dataSize. Ties keep the earliest index. If the sample at cusor1
        /// is NaN, every comparison fails, so NaN and cusor1 come back for both extremes.
        /// </summary>
        private static void GetMaxMinBetweenCursors(TypeMed64Data med64Data, int channel, int cusor1, int cusor2, int dataSize, out double max, out int maxPos, out double min, out int minPos)
        {
            max = med64Data.DataMatrix[cusor1, channel] * 1000.0;
            min = max;
            minPos = cusor1;
            maxPos = cusor1;

            for (int i = cusor1; i < cusor2 && i < dataSize; i++)
            {
                double tmp = med64Data.DataMatrix[i, channel] * 1000.0;
                if (!double.IsNaN(tmp))
                {
                    if (tmp > max)
                    {
                        max = tmp;
                        maxPos = i;
                    }
                    if (tmp < min)
                    {
                        min = tmp;
                        minPos = i;
                    }
                }
            }
        }


        /// <summary>
        /// Time from the largest sample in the window from x cursor 1 to x cursor 2 to the first
        /// later sample at or below half of it, in ms. In this method, p1MinIndex records the
        /// position of the maximum.
        /// </summary>
        private void ComputeTimeFromMaximumToHalfMaximum(TypeMed64Data med64Data, ExtractSpikeMeasuresSettings settingsSnapshot, int selectedMeasure, CumulativeEPMeasuresData measuresData, double shift_ms, CumulativeEPMeasuresData measuresForRatioCalc)
        {
            double t1Start = 0;
            double t1End = 0;
            double t2End = 0;

            double sampleFreq_kHz = med64Data.BlockInfo.SamplingFreq_Hz / 1000.0;
            double sampleRate_ms = 1.0 / sampleFreq_kHz;

            lock (dataLock)
            {
                for (int j = 0; j < med64Data.BlockInfo.NumChannels; j++)
                {
                    if (med64Data.BlockInfo.IsActiveChannel(j))
                    {
                        t1Start = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(j, 1) + shift_ms;
                        t1End = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(j, 2) + shift_ms;
                        t2End = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(j, 3) + shift_ms;

                        if (!(double.IsNaN(t1Start) || double.IsNaN(t1End)))
                        {
                            int t1StartIndex = (int)Math.Floor(t1Start * sampleFreq_kHz);
                            int t1EndIndex = (int)Math.Ceiling(t1End * sampleFreq_kHz);
                            int t2EndIndex = (int)Math.Ceiling(t2End * sampleFreq_kHz);
                            // dataLock - reading this on another thread now...
                            int dataSize = med64Data.DataMatrix.GetLength(0);

                            CheckIndexLimits(dataSize, ref t1StartIndex, ref t1EndIndex, ref t2EndIndex);

                            // The running maximum starts from the sample at the window end, which
                            // lies outside the scanned range. If no earlier sample is larger, the
                            // maximum stays at t1EndIndex and the result is 0.
                            double p1Max = med64Data.DataMatrix[t1EndIndex, j] * 1000.0;
                            double p1Min = p1Max;
                            int p1MinIndex = t1EndIndex;
                            int p1MaxIndex = t1EndIndex;
                            for (int i = t1StartIndex; i < t1EndIndex && i < dataSize; i++)
                            {
                                double tmp = med64Data.DataMatrix[i, j] * 1000.0;
                                if (!double.IsNaN(tmp))
                                {
                                    if (tmp > p1Max)
                                    {
                                        p1Max = tmp;
                                        p1MinIndex = i;
                                    }
                                    if (tmp < p1Min)
                                        p1Min = tmp;
                                }
                            }
                            double val1Max = p1MinIndex * sampleRate_ms;
                            double p1MaxDivTwo = p1Max / 2;

                            int halfMaxIndexPos = p1MinIndex;

                            // Searches only up to the window end; with no sample at or below half
                            // the maximum, the half position stays at the maximum and the result
                            // is 0. For example, a maximum of 80 at index 50 and the first value
                            // at or below 40 at index 58 give 8 * 0.05 = 0.4 ms at 20000 Hz.
                            for (int i = p1MinIndex; i < t1EndIndex && i < dataSize; i++)
                            {
                                double tmp = med64Data.DataMatrix[i, j] * 1000.0;
                                if (!double.IsNaN(tmp))
                                {
                                    if (tmp <= p1MaxDivTwo)
                                    {
                                        halfMaxIndexPos = i;
                                        break;
                                    }
                                }                                
                            }

                            double val1Half = halfMaxIndexPos * sampleRate_ms;

                            double measureValue = val1Half - val1Max;

                            // Normalize the value to the compared-to measure set
                            measureValue = CalcPercentageChange(selectedMeasure, shift_ms, measuresForRatioCalc, j, measureValue);

                            lock (ssLock)
                            {
                                if (!settings.ChannelsWithSpikes[j])
                                    measureValue = double.NaN;
                            }
                            // dataLock - this ends in writes to measuresData, which is also used in another thread
                            measuresData.Add(j, selectedMeasure, measureValue, med64Data.BlockInfo.TraceStartOffset.TotalSeconds);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of the maximum version: time from the most negative sample in the window from x
        /// cursor 1 to x cursor 2 to the first later sample at or above half of it. For example, a
        /// minimum of -60 gives a threshold of -30.
        /// </summary>
        private void ComputeTimeFromMinimumToHalfMinimum(TypeMed64Data med64Data, ExtractSpikeMeasuresSettings settingsSnapshot, int selectedMeasure, CumulativeEPMeasuresData measuresData, double shift_ms, CumulativeEPMeasuresData measuresForRatioCalc)
        {
            double t1Start = 0;
            double t1End = 0;
            double t2End = 0;

            double sampleFreq_kHz = med64Data.BlockInfo.SamplingFreq_Hz / 1000.0;
            double sampleRate_ms = 1.0 / sampleFreq_kHz;

            lock (dataLock)
            {
                for (int j = 0; j < med64Data.BlockInfo.NumChannels; j++)
                {
                    if (med64Data.BlockInfo.IsActiveChannel(j))
                    {
                        t1Start = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(j, 1) + shift_ms;
                        t1End = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(j, 2) + shift_ms;
                        t2End = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(j, 3) + shift_ms;

                        if (!(double.IsNaN(t1Start) || double.IsNaN(t1End)))
                        {
                            int t1StartIndex = (int)Math.Floor(t1Start * sampleFreq_kHz);
                            int t1EndIndex = (int)Math.Ceiling(t1End * sampleFreq_kHz);
                            int t2EndIndex = (int)Math.Ceiling(t2End * sampleFreq_kHz);
                            // dataLock - reading this on another thread now...
                            int dataSize = med64Data.DataMatrix.GetLength(0);

                            CheckIndexLimits(dataSize, ref t1StartIndex, ref t1EndIndex, ref t2EndIndex);

                            double p1Max = med64Data.DataMatrix[t1EndIndex, j] * 1000.0;
                            double p1Min = p1Max;
                            int p1MinIndex = t1EndIndex;
                            for (int i = t1StartIndex; i < t1EndIndex && i < dataSize; i++)
                            {
                                double tmp = med64Data.DataMatrix[i, j] * 1000.0;
                                if (!double.IsNaN(tmp))
                                {
                                    if (tmp > p1Max)
                                    {
                                        p1Max = tmp;
                                    }
                                    if (tmp < p1Min)
                                    {
                                        p1Min = tmp;
                                        p1MinIndex = i;
                                    }
                                }
                            }
                            double val1Min = p1MinIndex * sampleRate_ms;
                            double p1MinDivTwo = p1Min / 2;

                            int halMinIndexPos = p1MinIndex;

                            // As in the maximum version, no qualifying sample before the window
                            // end leaves the result at 0.
                            for (int i = p1MinIndex; i < t1EndIndex && i < dataSize; i++)
                            {
                                double tmp = med64Data.DataMatrix[i, j] * 1000.0;
                                if (!double.IsNaN(tmp))
                                {
                                    if (tmp >= p1MinDivTwo)
                                    {
                                        halMinIndexPos = i;
                                        break;
                                    }
                                }
                            }

                            double val1Half = halMinIndexPos * sampleRate_ms;

                            double measureValue = val1Half - val1Min;

                            // Normalize the value to the compared-to measure set
                            measureValue = CalcPercentageChange(selectedMeasure, shift_ms, measuresForRatioCalc, j, measureValue);

                            lock (ssLock)
                            {
                                if (!settings.ChannelsWithSpikes[j])
                                    measureValue = double.NaN;
                            }
                            // dataLock - this ends in writes to measuresData, which is also used in another thread
                            measuresData.Add(j, selectedMeasure, measureValue, med64Data.BlockInfo.TraceStartOffset.TotalSeconds);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This function looks forwards in time from the second cursor until it finds
        /// two neighbouring samples between which the signal crosses the indicated
        /// Y value, in either direction.
        /// </summary>
        /// <param name="med64Data"></param>
        /// <param name="settingsSnapshot"></param>
        /// <param name="selectedMeasure"></param>
        /// <param name="measuresData"></param>
        private void ComputeTimeOfCrossingHorizCursor(TypeMed64Data med64Data, ExtractSpikeMeasuresSettings settingsSnapshot, int selectedMeasure, CumulativeEPMeasuresData measuresData, double shift_ms, CumulativeEPMeasuresData measuresForRatioCalc)
        {
            double t1Start = 0;
            double t1End = 0;
            double pY = 0;

            double sampleFreq_kHz = med64Data.BlockInfo.SamplingFreq_Hz / 1000.0;

            lock (dataLock)
            {

                for (int j = 0; j < med64Data.BlockInfo.NumChannels; j++)
                {
                    if (med64Data.BlockInfo.IsActiveChannel(j))
                    {
                        t1Start = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(j, 1) + shift_ms;
                        t1End = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(j, 2) + shift_ms;
                        // The level comes from y cursor 1, is not shifted, and is compared with
                        // samples scaled by 1000.
                        pY = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetYCursor(j, 1);
                        
                        if (!(double.IsNaN(t1Start) || double.IsNaN(t1End) || double.IsNaN(pY)))
                        {
                            int t1StartIndex = (int)Math.Floor(t1Start * sampleFreq_kHz);
                            int t1EndIndex = (int)Math.Ceiling(t1End * sampleFreq_kHz);
                            // dataLock - reading this on another thread now...
                            int dataSize = med64Data.DataMatrix.GetLength(0);

                            CheckIndexLimits(dataSize, ref t1StartIndex, ref t1EndIndex);
                            
                            // Stays NaN when no crossing is found. The scan runs from the second
                            // cursor to the end of the data, not to a third cursor.
                            double p1StartTime = double.NaN;
                            for (int i = t1EndIndex; (i + 1) < dataSize; i++)
                            {
                                double match2Y = med64Data.DataMatrix[i, j] * 1000.0;
                                double match1Y = med64Data.DataMatrix[i + 1, j] * 1000.0;
                                if ((!double.IsNaN(match2Y)) && (!double.IsNaN(match1Y)))
                                {
                                    // A crossing is a pair whose first sample is at or on one side
                                    // of the level and whose second is strictly past it. The time
                                    // reported is that of the first sample of the pair, minus x
                                    // cursor 1. For example, level -20 with -15 at index 70 and
                                    // -25 at 71 gives 3.5 ms minus t1Start at 20000 Hz.
                                    if(((match2Y <= pY)&&(match1Y > pY)) || ((match2Y >= pY)&&(match1Y < pY)))
                                    {
                                        p1StartTime = ((i) * (1.0 / sampleFreq_kHz)) - t1Start;
                                        break;
                                    }
                                }
                            }

                            double measureValue = p1StartTime;

                            // Normalize the value to the compared-to measure set
                            measureValue = CalcPercentageChange(selectedMeasure, shift_ms, measuresForRatioCalc, j, measureValue);

                            lock (ssLock)
                            {
                                if (!settings.ChannelsWithSpikes[j])
                                    measureValue = double.NaN;
                            }
                            // dataLock - this ends in writes to measuresData, which is also used in another thread
                            measuresData.Add(j, selectedMeasure, measureValue, med64Data.BlockInfo.TraceStartOffset.TotalSeconds);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Fits a straight line to the samples between the second and third x-cursors
        /// and computes where that line crosses the horizontal y-cursor, expressed as
        /// the time from the first x-cursor.
        /// </summary>
        /// <param name="med64Data"></param>
        /// <param name="settingsSnapshot"></param>
        /// <param name="selectedMeasure"></param>
        /// <param name="measuresData"></param>
        void ComputeTimeOfSlopeCrossingHorizCursor(TypeMed64Data med64Data, ExtractSpikeMeasuresSettings settingsSnapshot, int selectedMeasure, CumulativeEPMeasuresData measuresData, double shift_ms, CumulativeEPMeasuresData measuresForRatioCalc)
        {
            double t1Start = 0;
            double t1End = 0;
            double t2End = 0;
            double pY = 0;

            double sampleFreq_kHz = med64Data.BlockInfo.SamplingFreq_Hz / 1000.0;
            double sampleRate_ms = 1000.0 / med64Data.BlockInfo.SamplingFreq_Hz;
            
            // Perform curve fit of slope in window
            lock (dataLock)
            {
                for (int j = 0; j < med64Data.BlockInfo.NumChannels; j++)
                {
                    if (med64Data.BlockInfo.IsActiveChannel(j))
                    {
                        t1Start = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(j, 1) + shift_ms;
                        t1End = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(j, 2) + shift_ms;
                        t2End = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetXCursor(j, 3) + shift_ms;
                        pY = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetYCursor(j, 1);

                        if (!(double.IsNaN(t1Start) || double.IsNaN(t1End) || double.IsNaN(t2End) || double.IsNaN(pY)))
                        {
                            int t1StartIndex = (int)Math.Floor(t1Start * sampleFreq_kHz);
                            int t1EndIndex = (int)Math.Ceiling(t1End * sampleFreq_kHz);
                            int t2EndIndex = (int)Math.Ceiling(t2End * sampleFreq_kHz);
                            // dataLock - reading this on another thread now...
                            int dataSize = med64Data.DataMatrix.GetLength(0);

                            CheckIndexLimits(dataSize, ref t1StartIndex, ref t1EndIndex, ref t2EndIndex);

                            // The fit runs over samples t1EndIndex to t2EndIndex inclusive, with
                            // times counted from one sample period as in ComputeSlope.
                            double p1StartTime = double.NaN;
                            int startCursorindex = t1EndIndex;
                            int endCursorindex = t2EndIndex;
                            int point = 0;
                            double pdfX = 0.0;
                            double pdfY = 0.0;
                           
                            int pointNum = 0;
                            double val = 0.0;
                            double valTime = 0.0;

                            int totalPoints = endCursorindex - startCursorindex + 1;
                            double[] yVal = new double[totalPoints];
                            double[] xVal = new double[totalPoints];
                            int indexOfYVal = 0;
                            for (int k = startCursorindex; k <= endCursorindex; k++)
                            {
                                pointNum++;
                                val = med64Data.DataMatrix[k, j] * 1000.0;
                                valTime = pointNum * sampleRate_ms;

                                yVal[indexOfYVal] = valTime;
                                xVal[indexOfYVal] = val;

                                indexOfYVal++;
                            }

                            double c0 = 0.0;
                            double c1 = 0.0;
                            double cov = 0.0;
                            try
                            {
                                if (yVal.Length > 2)
                                    NationalInstruments.Analysis.Math.CurveFit.LinearFit(yVal, xVal, NationalInstruments.Analysis.Math.FitMethod.LeastSquares, out c1, out c0, out cov);
                                else
                                    c1 = Double.NaN;
                            }
                            catch (Exception e)
                            {
                                PDebug.Tag(this, e.Message);
                                c1 = Double.NaN;
                            }

                            // Search for slope-based point
                            if ((c1 == 0) || (double.IsNaN(c1)))
                            {
                                // A flat or failed fit has no crossing, so the result is NaN.
                                p1StartTime = double.NaN;
                            }
                            else
                            {
                                // The fitted line reaches pY at (pY - c0) / c1 ms on its own time
                                // axis; that time is added to x cursor 2 and then measured from x
                                // cursor 1. For example, c0 10, c1 -5 per ms and pY -20 give 6 ms,
                                // and with cursors at 3 and 1 ms the result is 8 ms.
                                p1StartTime = (t1End) + ((pY - c0) / c1) - t1Start;
                            }

                            double measureValue = p1StartTime;

                            // Normalize the value to the compared-to measure set
                            measureValue = CalcPercentageChange(selectedMeasure, shift_ms, measuresForRatioCalc, j, measureValue);

                            lock (ssLock)
                            {
                                if (!settings.ChannelsWithSpikes[j])
                                    measureValue = double.NaN;
                            }
                            // dataLock - this ends in writes to measuresData, which is also used in another thread
                            measuresData.Add(j, selectedMeasure, measureValue, med64Data.BlockInfo.TraceStartOffset.TotalSeconds);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Acts only when a shift is set and a reference set is given, which in this class means
        /// the shifted run of a PPR measure; otherwise the value passes through unchanged. The
        /// reference value is the last entry for this channel and measure, which is the unshifted
        /// value appended just before.
        /// </summary>
        private static double CalcPercentageChange(int selectedMeasure, double shift_ms, CumulativeEPMeasuresData measuresForRatioCalc, int channel, double measureValue)
        {
            double val = measureValue;
            double tmp = 0.0;
            if (shift_ms != 0 && measuresForRatioCalc != null)
            {
                double ppVal = measureValue;
                // The reference list must not be empty, since its last index is taken as Length -
                // 1.
                int measuresQueueLength = measuresForRatioCalc.Measures[channel][selectedMeasure].Length - 1;
                double prVal = measuresForRatioCalc.Measures[channel][selectedMeasure][measuresQueueLength];
                if (prVal == 0)
                    val = Double.NaN;
                else
                    val = 100.0 * ((ppVal - prVal) / prVal);
                // The reference entry is overwritten with the shifted value's percentage change
                // from it, so measuresData no longer holds the raw unshifted value. The returned
                // value is the reverse change, relative to the shifted value. For example,
                // unshifted 50 and shifted 75 store 50 and return -33.3. A zero unshifted value
                // stores NaN, and a zero shifted value returns NaN.
                measuresForRatioCalc.Measures[channel][selectedMeasure][measuresQueueLength] = val;
                if (ppVal == 0)
                    tmp = double.NaN;
                else
                    tmp = 100.0 * (prVal - ppVal) / ppVal;
                val = tmp;
            }
            return val;
        }

        /// <summary>
        /// (1) Raise possible dataSize error
        /// (2) Reset negative to zero
        /// (3) Reset cursor2 = dataSize - 1 if beyond size range
        /// (4) Reset cursor1 = dataSize - 2 to ensure at least 2 points, if needed
        /// (5) Ensure cursor order - 2 points are needed, so if cursors are same, move cursor2 by one.
        /// </summary>
        /// <param name="dataSize"></param>
        /// <returns></returns>
        void CheckIndexLimits(int dataSize, ref int cursor1, ref int cursor2)
        {
            // if dataSize is less than 2 then raise exception
            if (dataSize < 2)
                throw PDebug.Ex(this, "dataSize is too short");

            // ensure cursors are not negative, reset if needed
            if (cursor1 < 0)
                cursor1 = 0;
            // Afterwards 0 <= cursor1 <= dataSize - 2 and cursor1 < cursor2 <= dataSize - 1, so
            // callers may read index cursor2 and use i + 1 below it. For example, dataSize 100
            // with cursors 120 and 150 gives 98 and 99, while cursors -5 and -3 give 0 and 1.
            if (cursor2 < 0)
                cursor2 = 0;

            // ensure first cursor is probably 2 points before end if not reset if needed
            if (cursor1 >= dataSize - 1)
                cursor1 = dataSize - 2;
            // ensure second cursor is probably at the end - note: this causes cursor1 to be a one point interval at the end
            if (cursor2 >= dataSize)
                cursor2 = dataSize - 1;

            // ensure order - cursor1 before cursor2
            if (cursor1 >= cursor2)
                cursor2 = cursor1 + 1;
        }

        /// <summary>
        /// (1) Raise possible dataSize error
        /// (2) Reset negative to zero
        /// (3) Reset cursor3 = dataSize - 1 if beyond size range
        /// (4) Reset cursor2 = dataSize - 2 to ensure at least 2 points, if needed
        /// (5) Reset cursor1 = dataSize - 3 to ensure at least 3 points, if needed
        /// (6) Ensure cursor order - 3 points are needed, so if cursors are same, move cursor2 and and then cursor3 by one.
        /// </summary>
        /// <param name="dataSize"></param>
        /// <returns></returns>
        void CheckIndexLimits(int dataSize, ref int cursor1, ref int cursor2, ref int cursor3)
        {
            // if dataSize is less than 3 then raise exception
            if (dataSize < 3)
                throw PDebug.Ex(this, "dataSize is too short");

            // ensure cursors are not negative, reset if needed
            if (cursor1 < 0)
                cursor1 = 0;
            // Afterwards 0 <= cursor1 < cursor2 < cursor3 <= dataSize - 1. For example, dataSize
            // 100 with cursors 50, 40 and 200 gives 50, 51 and 99.
            if (cursor2 < 0)
                cursor2 = 0;
            // The upper clamps below leave room for the ordering steps: cursor1 stops at dataSize
            // - 3 and cursor2 at dataSize - 2.
            if (cursor3 < 0)
                cursor3 = 0;

            // ensure first cursor is probably 3 points before end if not reset if needed
            if (cursor1 >= dataSize - 2)
                cursor1 = dataSize - 3;
            // ensure second cursor is probably 2 points before end if not reset if needed
            if (cursor2 >= dataSize - 1)
                cursor2 = dataSize - 2;
            // ensure third cursor is probably at the end - note: this causes cursor1 and cursor2 to be a one point interval at the end
            if (cursor3 >= dataSize)
                cursor3 = dataSize - 1;

            // ensure order - cursor1 before cursor2, cursor2 before cursor3
            if (cursor1 >= cursor2)
                cursor2 = cursor1 + 1;
            // cursor2 is already at most dataSize - 2 here, so cursor2 + 1 stays inside the data.
            if (cursor2 >= cursor3)
                cursor3 = cursor2 + 1;
        }

        /// <summary>
        /// Scans kStart to kEnd inclusive on raw values, skipping NaN samples and keeping the
        /// earliest index on ties. Because of the else, a sample that raises the maximum is not
        /// also tested as a new minimum; such a sample lies above the running minimum anyway.
        /// </summary>
        void FindMinMax(double[,] data, int channel, int kStart, int kEnd, out double min, out double max, out int minIndex, out int maxIndex)
        {
            min = data[kStart, channel];
            max = min;
            minIndex = kStart;
            maxIndex = kStart;

            for (int k = kStart; k <= kEnd; k++)
            {
                double val = data[k, channel];

                if (!Double.IsNaN(val))
                {
                    if (val > max)
                    {
                        max = val;
                        maxIndex = k;
                    }
                    else if (val < min)
                    {
                        min = val;
                        minIndex = k;
                    }
                }
            }
        }

        /// <summary>
        /// Finds the first sample on the edge between the two extremes that reaches a level set by
        /// percent, scanning forward from whichever extreme comes first. On a rising edge, the
        /// level is percent of the way down from the maximum; on a falling edge, percent of the way
        /// up from the minimum. For example, minimum 0 and maximum 100 with percent 10: a rising
        /// edge finds the first value at or above 90, a falling edge the first at or below 10.
        /// </summary>
        void FindPercent(double[,] data, int channel, int minIndex, int maxIndex, double percent, out int percentIndex)
        {
            double threshold1 = (((100.0 - percent) / 100.0) * (data[maxIndex, channel] - data[minIndex, channel])) + data[minIndex, channel];
            double threshold2 = ((percent / 100.0) * (data[maxIndex, channel] - data[minIndex, channel])) + data[minIndex, channel];
            if (minIndex < maxIndex)
            {
                for (int k = minIndex; k <= maxIndex; k++)
                {
                    double val = data[k, channel];

                    if (val >= threshold1)
                    {
                        percentIndex = k;
                        return;
                    }
                }
            }
            else
            {
                for (int k = maxIndex; k <= minIndex; k++)
                {
                    double val = data[k, channel];

                    if (val <= threshold2)
                    {
                        percentIndex = k;
                        return;
                    }
                }  
            }
            // Reached only when no scanned sample meets the level. The midpoint index of the two
            // extremes is used, rounded down by integer division, so 40 and 55 give 47.
            percentIndex = (maxIndex + minIndex) / 2;
        }

        /// <summary>
        /// Largest scaled sample over cursor1 to cursor2 inclusive. Ties keep the earliest index,
        /// and NaN samples after the first are skipped.
        /// </summary>
        static void GetMax(TypeMed64Data med64Data, int channel, int cursor1, int cursor2, out double max, out int maxPos)
        {
            maxPos = cursor1;
            max = med64Data.DataMatrix[cursor1, channel] * 1000.0;

            for (int i = cursor1 + 1; i <= cursor2; i++)
            {
                double tmp = med64Data.DataMatrix[i, channel] * 1000.0;
                if (!double.IsNaN(tmp) && tmp > max)
                {
                    max = tmp;
                    maxPos = i;
                }
            }
        }

        /// <summary>
        /// Drops what a run has accumulated: display fifo, captured data, both measure sets and the
        /// stimulus list. DoFeatureExtraction recreates the measure sets on the next block. The
        /// averaging fifo, spikeList and traceNumber are not touched here.
        /// </summary>
        public override string InitOnStartFromStop()
        {
            lock (dataLock)
            {
                med64DataFifo.Clear();
                capturedMed64Data.Clear();
                measuresData = null;
                shiftedMeasuresData = null;
            }
            traceStimParadigms.Clear();

            moveLastMarker = false;

            return null;
        }

        /// <summary>
        /// Same reset as InitOnStartFromStop.
        /// </summary>
        public override string InitOnRecordFromStop()
        {
            InitOnStartFromStop();
            moveLastMarker = false;
            return null;
        }
        
        /// <summary>
        /// Repeats the reset of InitOnStartFromStop inline.
        /// </summary>
        public override string InitOnStepFwdFromStop()
        {
            lock (dataLock)
            {
                med64DataFifo.Clear();
                capturedMed64Data.Clear();
                measuresData = null;
                shiftedMeasuresData = null;
            }
            traceStimParadigms.Clear();
            moveLastMarker = false;
            return null;
        }

        /// <summary>
        /// The lock covers only fetching the reference. The object returned is the live set that
        /// ReceiveDataPacket keeps appending to, so a reader that iterates it can hold dataLock,
        /// which is public.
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
        /// Same as MeasuresData_ref, for the shifted set, which is null while no nonzero shift has
        /// been seen.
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
        /// The live display fifo; as with MeasuresData_ref, the lock covers only the fetch.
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
        /// A Clone made while dataLock is held, so DisplayEPMeasures cannot change the fifo during
        /// the copy.
        /// </summary>
        public Med64DataFifo Med64DataFifo_cpy
        {
            get
            {
                lock (dataLock)
                {
                    return med64DataFifo.Clone();
                }
            }
        }

        /// <summary>
        /// Settings are replaced under ssLock, so a block being processed never clones a half-read
        /// settings object.
        /// </summary>
        public override void ReadSettingsFromXml(XmlTextReader tr)
        {
            lock (ssLock)
            {
                settings.ReadFromXml(tr);
            }
        }

        public override void SaveSettingsToStream(StreamWriter sw)
        {
            lock (ssLock)
            {
                settings.SaveToStream(sw);
            }
        }

        /// <summary>
        /// Only indexOfMark and newTime_secs are used. The marker's time in the protocol's list is
        /// set, the protocol refreshes its displays, and a packet flagged dirty is sent.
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
        /// dirty selects SendDirtyPacket, whose packet carries true in its last argument; otherwise
        /// SendPacket sends one with false.
        /// </summary>
        public override void UpdateDownstreamTarget(bool dirty)
        {
            if (dirty)
                SendDirtyPacket();
            else
                SendPacket();
        }

        /// <summary>
        /// Rebuilds the packet from the last measured state without measuring anything: the last
        /// snapshot, the current marker list and the accumulated measures. Nothing is sent until a
        /// block has been measured and a snapshot exists.
        /// </summary>
        public void SendPacket()
        {
            // send packets with new stuff
            
            lock (ssLock)
            {
                if (measuresData == null || snapshotSettings == null || settings.PhaseMarkersList == null || med64Data == null)
                    return;
            }

            lock (dataLock)
            {
                typeMeasuresData = new TypeCumulativeEPMeasuresData(
                                measuresData,
                                shiftedMeasuresData,
                                snapshotSettings.ConvertToEPSettings(),
                                settings.PhaseMarkersList,
                                med64Data.BlockInfo.SessionStartTime,
                                med64Data.BlockInfo.StorageNamePrefix,
                                tmpActiveChannels,
                                traceStimParadigms,
                                false);
            }

            DataPacketEventArgs dpArgs = new DataPacketEventArgs(typeMeasuresData);
            FirePacketReady(dpArgs);
        }
        
        /// <summary>
        /// Same as SendPacket, but the packet is flagged true and moveLastMarker is cleared, so a
        /// pending marker move is dropped.
        /// </summary>
        public void SendDirtyPacket()
        {
            // note - copied from above

            lock (ssLock)
            {
                if (measuresData == null || snapshotSettings == null || settings.PhaseMarkersList == null || med64Data == null)
                    return;
            }

            moveLastMarker = false;

            lock (dataLock)
            {
                typeMeasuresData = new TypeCumulativeEPMeasuresData(
                                measuresData,
                                shiftedMeasuresData,
                                snapshotSettings.ConvertToEPSettings(),
                                settings.PhaseMarkersList,
                                med64Data.BlockInfo.SessionStartTime,
                                med64Data.BlockInfo.StorageNamePrefix,
                                tmpActiveChannels,
                                traceStimParadigms,
                                true);
            }

            DataPacketEventArgs dpArgs = new DataPacketEventArgs(typeMeasuresData);
            FirePacketReady(dpArgs);
        }

        public ProtocolSettings ProtocolSettings
        {
            get
            {
                return protocol.settings;
            }
        }

        /// <summary>
        /// Base method
        /// </summary>
        /// <param name="phaseName"></param>
        public override void MarkPhase(string phaseName)
        {
            // Only raises NewMarker on the live settings under ssLock; phaseName is not used in
            // this class.
            lock (ssLock)
            {
                settings.NewMarker = true;
            }
        }

        /// <summary>
        /// Resets the trace counter that ReceiveDataPacket passes by reference to
        /// ConvertSpikesToTraces.Convert, so the next run starts it from 0.
        /// </summary>
        protected override void CleanupOnStop()
        {
            traceNumber = 0;
        }
    }
}
