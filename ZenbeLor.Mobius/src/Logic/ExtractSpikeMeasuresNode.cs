using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using System.Windows.Forms;

using NationalInstruments.Analysis.Math;

using ZenbeLor.Tools.Math;
using ZenbeLor.Tools.Diagnostics;


namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// Extracts evoked potentials measures from incoming trace data
    /// </summary>
    public class ExtractSpikeMeasuresNode : BaseConsumerNode
    {
        /// <summary>
        /// Guards measuresData, shiftedMeasuresData, med64DataFifo, capturedMed64Data,
        /// typeMeasuresData and changes to the phase markers; it is public so other code can hold
        /// it while reading those objects.
        /// </summary>
        public object dataLock = new object();
        /// <summary>
        /// Holds the most recent forward traces for averaging; its limit is overwritten from
        /// NumTracesAveraged on every converted trace, so the starting length only matters until
        /// the first packet arrives.
        /// </summary>
        private DataBlockFifo fifo;
        /// <summary>
        /// Traces kept for the display; DisplayEPMeasures resizes it from the trace duration and
        /// fills it, and the two _ref/_cpy properties hand it out.
        /// </summary>
        private Med64DataFifo med64DataFifo = new Med64DataFifo();
        /// <summary>
        /// Initial buffer limit for the averaging fifo, passed to its constructor.
        /// </summary>
        private uint fifoMaxLength = 1; // using rolling average with no memory
        /// <summary>
        /// Clone of the settings taken under ssLock for each measured trace, so the Compute methods
        /// and the packet read one consistent set of cursors and measures while the live settings
        /// may change; SendPacket and SendDirtyPacket send nothing while it is still null.
        /// </summary>
        private ExtractSpikeMeasuresSettings snapshotSettings;

        // the cumulative EP measures data
        private CumulativeEPMeasuresData measuresData;
        /// <summary>
        /// Second store of measures, taken with every cursor moved by Shift_ms; it is created only
        /// once a nonzero shift is seen and is passed in the packet as is, so it can be null.
        /// </summary>
        private CumulativeEPMeasuresData shiftedMeasuresData;
        /// <summary>
        /// Last packet payload built by ReceiveDataPacket, SendPacket or SendDirtyPacket, always
        /// rebuilt under dataLock.
        /// </summary>
        public TypeCumulativeEPMeasuresData typeMeasuresData;
        /// <summary>
        /// Per-channel flags of the last measured trace after combining them with the export mask;
        /// the send methods reuse them for later packets.
        /// </summary>
        private bool[] tmpActiveChannels;

        // object with stuff to synchronize read/write access to settings
        public object ssLock = new object();

        // extract spike measures settings
        public ExtractSpikeMeasuresSettings settings = new ExtractSpikeMeasuresSettings();

        // the latest ExtractSpikeMeasures node med64 Data
        private TypeMed64Data med64Data;

        // stimParadigm of the trace being processed
        private List<int> traceStimParadigms = new List<int>();

        // var to store whether the lastMarker should be moved or not
        private bool moveLastMarker;

        // list of med64DataFifo's captured during an acquisition
        private List<Med64DataFifo> capturedMed64Data = new List<Med64DataFifo>();

        // maximum number of med64DataFifos that will be captured during an acquisition
        private int maxNumFifos = 3;

        // the current trace number
        private int traceNumber;

        // the spikes in the current trace
        private List<Spike> spikeList;

        /// <summary>
        /// Wires the settings to the protocol's phase-marker list and protocol under ssLock, then
        /// creates the averaging fifo and an empty spike list.
        /// </summary>
        public ExtractSpikeMeasuresNode(Node node, Protocol protocol)
            : base(node, protocol)
        {
            // Taken because the settings object is shared with other threads that read and write
            // it under the same lock.
            lock (ssLock)
            {
                settings.PhaseMarkersList = protocol.PhaseMarkersList;
                settings.Protocol = protocol;
            }
            // Starts with a limit of fifoMaxLength; ReceiveDataPacket replaces the limit before
            // every insert.
            fifo = new DataBlockFifo(fifoMaxLength);
            spikeList = new List<Spike>();
        }

        #region handle incoming data

        /// <summary>
        /// Callback method for ExtractSpikeMeasures node.
        /// When raw data arrives, calc measures and send off to AcquireMeasures node
        /// </summary>
        /// <param name="dpea">the incoming data</param>
        public override void ReceiveDataPacket(object sender, DataPacketEventArgs dpea)
        {
            // Any exception below is caught and rethrown as a new Exception whose message is the
            // original stack trace, so callers see neither the original type nor its message.
            try
            {
                // A packet without data is ignored, and nothing is sent downstream.
                if (dpea.Data == null) { return; }
              
                // Only spike data is accepted; any other payload type raises an exception through
                // PDebug.Ex, which then goes through the catch below.
                if (!(dpea.Data is TypeSpikeData)) { throw PDebug.Ex(this, "Data type mismatch"); }
                TypeSpikeData spikeData = (TypeSpikeData)dpea.Data;

                // Only forward blocks are processed; every other block type is dropped here before
                // conversion, so all later forward checks in this method hold for the converted
                // traces too.
                if (spikeData.BlockInfo.TypeOfBlock != DataBlockInfo.BlockType.Forward) { return; }

                // Spikes collect in spikeList across the blocks of one trace and are reset only
                // when a new trace begins, so the converter sees every spike of the trace so far.
                if (spikeData.BlockInfo.IsFirstBlockOfTrace) { spikeList.Clear(); }

                List<TypeMed64Data> convertedTraces;
                List<NoSpikeChannelsType> noSpikeChannelsList;
                // The converter uses the window size and sync threshold from the live settings,
                // advances traceNumber by reference across calls, and returns the traces together
                // with a parallel list of per-trace channel flags; CleanupOnStop resets
                // traceNumber to zero.
                bool success = ConvertSpikesToTraces.Convert(spikeData, settings.WindowSize_ms, 
                    settings.SynchThreshold_perc, ref traceNumber, out convertedTraces, out noSpikeChannelsList, spikeList);
                // A failed conversion sends nothing and leaves the fifo, stores and markers
                // untouched.
                if (!success) { return; }

                // Index into noSpikeChannelsList, which runs in parallel with convertedTraces.
                int ii = 0;

                foreach (TypeMed64Data convertedTrace in convertedTraces)
                {
                    // Kept in the field as well as used here, because SendPacket and
                    // SendDirtyPacket later read its BlockInfo for the session start time and
                    // storage name prefix.
                    med64Data = convertedTrace;
                    // The Compute methods read these flags from the live settings and store NaN
                    // for any channel whose flag is false, so they must be set for this trace
                    // before measuring.
                    lock (ssLock) { settings.ChannelsWithSpikes = noSpikeChannelsList[ii].noSpikeChannels; }

                    // The first converted trace of a run (trace number 0) empties the averaging
                    // fifo, so averages never mix traces of an earlier run with this one.
                    if (med64Data.BlockInfo.TraceNumber == 0)
                    {
                        fifo.Clear();
                    }
                    // Set on every trace, so a change to NumTracesAveraged takes effect on the
                    // next trace that arrives.
                    lock (ssLock) { fifo.BufferLimit = (uint)settings.NumTracesAveraged; }
                    // Forward traces go in at the end; with averaging on and a limit of 3, the
                    // first two traces are only stored and the third is the first to be measured,
                    // as the average.
                    if (med64Data.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.Forward) { fifo.InsertAtEnd(med64Data); }

                    // if we are in rolling average mode OR we have a full set of samples
                    // measure the fifo contents and send the measure results downstream
                    if (!settings.AveragingOn || fifo.BufferLength >= fifo.BufferLimit)
                    {
                        // In averaging mode the measured trace is the fifo average rather than the
                        // newest trace, and med64Data is replaced by it, so the times and block
                        // numbers below come from the average's BlockInfo.
                        if (settings.AveragingOn)
                        {
                            med64Data = fifo.Average();
                        }
                        // Timestamp in seconds that is attached to every stored measure and to any
                        // marker added below.
                        double time_sec = med64Data.BlockInfo.TraceStartOffset.TotalSeconds;
                        int blockNum = med64Data.BlockInfo.BlockNumber;
                        int stimLoop = med64Data.BlockInfo.StimulationLoop;
                        int traceNum = med64Data.BlockInfo.TraceNumber;
                        int stimStep = med64Data.BlockInfo.StimulationStep; 
                        // The settings are updated and the snapshot is taken inside one lock, so
                        // the snapshot and the current block, time and trace number agree.
                        lock (ssLock)
                        {
                            settings.CurrentBlockNumber = blockNum;
                            settings.CurrentBlockTime_secs = time_sec;
                            settings.CurrentTraceNumber = traceNum;

                            // return early if no measures are defined
                            if (settings.MyMeasures.NumMeasures == 0) { return; }

                            // Reached only when at least one measure is defined; with none, the
                            // return above leaves the whole method, so this trace and any later
                            // trace in the packet get no measures, markers, display update or
                            // packet.
                            tmpActiveChannels = med64Data.BlockInfo.ActiveChannels_ref;
                            // A channel stays active only if the block marks it active and its
                            // export flag is set; for example, active true and export false gives
                            // false, and that channel is then skipped by every Compute method.
                            for (int i = 0; i < tmpActiveChannels.Length; i++)
                            {
                                tmpActiveChannels[i] = tmpActiveChannels[i] && settings.ActiveChannelExports_ref[i];
                            }
                            // Published to the settings before cloning, so the snapshot carries
                            // the combined flags.
                            settings.ActiveChannels_cpy = tmpActiveChannels;
                            // Clone taken under ssLock; DoFeatureExtraction and the packet below
                            // work only from this copy.
                            snapshotSettings = (ExtractSpikeMeasuresSettings)settings.Clone();
                        }

                        if (med64Data.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.Forward)
                        {
                            // Appends one value per active channel and measure to measuresData,
                            // and also to shiftedMeasuresData when a shift is set.
                            DoFeatureExtraction(med64Data, snapshotSettings);
                        }
                        // The marker list is read from the live settings under ssLock; the changes
                        // below happen under dataLock.
                        PhaseMarkers phaseMarkers = null;
                        lock (ssLock)
                        {
                            phaseMarkers = settings.PhaseMarkersList;
                        }
                        // first block of the trace: baseline phase marker
                        if (((stimStep == 0) && (stimLoop == 0)) || ((stimStep == -1) && (traceNum == 0))) // this is the first fwd sweep in the entire acq
                        {
                            // Reached for the first forward sweep of an acquisition: step 0 of
                            // loop 0, or step -1 with trace number 0. Without a steppable
                            // producer, every phase is deleted before the baseline check.
                            if (!protocol.HasSteppableProducer)
                            {
                                protocol.DeleteAllPhases(); // don't remove BCPs in a reacq
                            }

                            // The Baseline marker is added only when the list is empty, so a
                            // second first sweep does not add a duplicate; it takes this trace's
                            // time, block number and trace number.
                            lock (dataLock)
                            {
                                if (phaseMarkers.List.Count == 0)
                                {
                                    phaseMarkers.Append(new PhaseMarkers.PhaseMarker(time_sec, blockNum, traceNum, "Baseline"));
                                }
                            }
                        }
                        // the last marker should not be used for this data since we appended it for an uncompleted sweep
                        // reset this flag here so the update can occur later
                        lock (dataLock)
                        {
                            // When the flag is set, the last marker is moved to this trace's time,
                            // block and trace, and the flag is cleared so that the move happens
                            // once; SendDirtyPacket and the Init methods also clear it.
                            if (moveLastMarker)
                            {
                                phaseMarkers.MoveLastMarker(time_sec, blockNum, traceNum);
                                moveLastMarker = false;
                            }
                        }

                        // Places the measured trace in the display fifo and refreshes the node UI.
                        DisplayEPMeasures(med64Data, snapshotSettings);
                        // One entry per measured trace, in order; the list is cleared only by the
                        // Init methods and goes out with every packet.
                        traceStimParadigms.Add(med64Data.BlockInfo.StimulationStep);

                        // The UpdateDownstream request is read and cleared in one ssLock section,
                        // so a request is carried by exactly one packet as its dirty flag.
                        bool dirty = false;
                        lock (ssLock)
                        {
                            dirty = settings.UpdateDownstream;
                            settings.UpdateDownstream = false;
                        }

                        // Built under dataLock because the Compute methods and the Init methods
                        // change the same stores under that lock.
                        lock (dataLock)
                        {
                            typeMeasuresData = new TypeCumulativeEPMeasuresData(measuresData, shiftedMeasuresData, snapshotSettings.ConvertToEPSettings(),
                                phaseMarkers, med64Data.BlockInfo.SessionStartTime, med64Data.BlockInfo.StorageNamePrefix, tmpActiveChannels, traceStimParadigms, dirty);
                        }

                        DataPacketEventArgs dpack = new DataPacketEventArgs(typeMeasuresData);
                        // Hands the packet to the downstream nodes through the base class event.
                        FirePacketReady(dpack);
                    }

                    // Advances for every converted trace, held back or measured, so the index
                    // stays on this trace's entry in noSpikeChannelsList.
                    ii++;
                }
            }
            catch (Exception e)
            {
                // Rethrows with only the stack trace text, the same handling as in
                // DoFeatureExtraction.
                throw new Exception(e.StackTrace);
            }
        }

        #region properties
        /// <summary>
        /// Returns the list object itself; the Init methods clear it under dataLock.
        /// </summary>
        public List<Med64DataFifo> CapturedMed64Data
        {
            get { return capturedMed64Data; }
        }
        /// <summary>
        /// Returns the field as set in its initializer.
        /// </summary>
        public int MaxNumFifos
        {
            get { return maxNumFifos; }
        }
        #endregion

        /// <summary>
        /// Builds a trace from the first spike of each active channel that has spikes. The time
        /// axis is taken from the first such channel and renumbered from zero: index i becomes i ×
        /// 1/20000 × 1000 ms, so 40 points give 0, 0.05, … 1.95 ms. The original first x value is
        /// kept as the trace start offset in milliseconds. Channels without spikes are left at zero
        /// in the data matrix.
        /// </summary>
        private TypeMed64Data ConvertToMedData(TypeSpikeData spikeData)
        {
            try
            {
                // set the data time scale
                double[] xData = null;
                double startingXValue = 0;
                for (int i = 0; i < spikeData.BlockInfo.NumChannels; i++)
                {
                    if (spikeData.BlockInfo.ActiveChannels_ref[i]
                        && spikeData.NumSpikesInChannel(i) > 0)
                    {
                        // The array is cloned so that renumbering the x values below does not
                        // alter the spike's own trace.
                        xData = (double[])spikeData.GetSpike(i, 0).Trace.XValues.Clone();
                        // An empty x array gives NaN, which makes the method return null just
                        // below.
                        startingXValue = xData.Length > 0 ? xData[0] : double.NaN;
                        break;
                    }
                }
                // No active channel with a spike, or an empty first trace, yields null instead of
                // a trace.
                if (xData == null || double.IsNaN(startingXValue)) { return null; }

                for (int i = 0; i < xData.Length; i++)
                {
                    xData[i] = i * (1 / 20000.0) * 1000.0; // sample index to ms
                }

                // set the number of points in the data
                int numPoints = xData.Length;

                // copy the spike data
                int numChannels = spikeData.BlockInfo.NumChannels;
                // Rows are samples and columns are channels; inactive channels and channels
                // without spikes keep the zero default.
                double[,] yData = new double[numPoints, numChannels];
                for (int i = 0; i < numChannels; i++)
                {
                    if (spikeData.BlockInfo.ActiveChannels_ref[i]
                        && spikeData.NumSpikesInChannel(i) > 0)
                    {
                        // Each copied channel's first spike vector must have at least numPoints
                        // samples; a shorter one throws, and the catch below rethrows the error
                        // with the method name as a prefix.
                        for (int j = 0; j < numPoints; j++)
                        {
                            yData[j, i] = spikeData.GetSpikeVector(i, 0)[j];
                        }
                    }
                }

                // create the new blockInfo to accompany med64Data
                DataBlockInfo newInfo =
                    new DataBlockInfo(spikeData.BlockInfo.BlockNumber,
                                      traceNumber,
                                      spikeData.BlockInfo.StorageNamePrefix,
                                      spikeData.BlockInfo.SessionStartTime,
                                      spikeData.BlockInfo.BlockStartOffset,
                                      TimeSpan.FromMilliseconds(startingXValue),
                                      spikeData.BlockInfo.IsLastBlockOfTrace,
                                      spikeData.BlockInfo.IsFirstBlockOfTrace,
                                      spikeData.BlockInfo.TypeOfBlock,
                                      spikeData.BlockInfo.ActiveChannels_ref,
                                      spikeData.BlockInfo.SamplingFreq_Hz,
                                      spikeData.BlockInfo.BlockDuration_ms,
                                      spikeData.BlockInfo.TraceDuration_ms,
                                      spikeData.BlockInfo.StimulationLoop,
                                      spikeData.BlockInfo.StimulationStep);

                // create and return the new trace
                TypeMed64Data newMed64Data = new TypeMed64Data(xData, yData, spikeData.DaqVoltageRange_V, newInfo);
                // The returned trace carries the node's traceNumber rather than the block's, and
                // its other block fields are copied from the spike block.
                return newMed64Data;
            }
            catch (Exception ex)
            {
                // Rethrows with a prefix naming the node and method, so the message shows where
                // the conversion failed.
                string msg = "ExtractSpikeMeasures: ConvertToMedData: " + ex.Message;
                throw new Exception(msg);
            }
        }

        /// <summary>
        /// Sync up the Extract spike measures node med64 data with the fifo that holds the data
        /// until its display is updated
        /// </summary>
        /// <param name="med64Data">the data to be displayed</param>
        private void DisplayEPMeasures(TypeMed64Data med64Data, ExtractSpikeMeasuresSettings snapshotSettings)
        {
            // A null trace neither changes the display fifo nor refreshes the UI.
            if (med64Data == null) { return; }

            int fifoSize;
            lock (dataLock)
            {
                // Keeps about one trace per 500 ms of trace duration by integer division: 1800 ms
                // gives 3, 999 ms gives 1, and anything below 500 ms gives 1.
                if (snapshotSettings.TraceDuration_ms < 500)
                {
                    fifoSize = 1;
                }
                else
                {
                    fifoSize = snapshotSettings.TraceDuration_ms / 500;
                }

                // When the required size changes, the fifo is emptied before resizing, so it never
                // holds traces from before the change.
                if (med64DataFifo.Size != fifoSize)
                {
                    med64DataFifo.Clear();
                    med64DataFifo.Size = fifoSize;
                }
                // A block that is already in the fifo is not added again, so repeated display of
                // the same block adds no duplicate.
                if (!med64DataFifo.BlockIsInFifo(med64Data))
                {
                    // Backward blocks go to the front and forward blocks to the end, so the fifo
                    // stays in time order; any other block type throws.
                    if (med64Data.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.Backward)
                        med64DataFifo.AddToStart(med64Data);
                    else if ((med64Data.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.Forward) ||
                             (med64Data.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.ForwardOld))
                        med64DataFifo.AddToEnd(med64Data);
                    else
                        throw PDebug.Ex(this, "Invalid block type");
                }
            }
            // Refreshed after dataLock is released; the UI reads the fifo through the properties
            // below, which take the same lock.
            iNodeUi.UpdateDisplay();
            lock (dataLock) { med64Data = null; }
        }

        #endregion


        #region feature extraction and calls to calcMeasure

        /// <summary>
        /// Extract measures from the spiked-data
        /// </summary>
        /// <param name="med64Data">incoming med64Data</param>
        private void DoFeatureExtraction(TypeMed64Data med64Data, ExtractSpikeMeasuresSettings settingsSnapshot)
        {
            // Exceptions from any Compute method reach the caller as a new Exception holding only
            // the stack trace.
            try
            {
                // ensure good data
                if (null == med64Data) { return; }

                // A block with zero or negative duration is rejected, and its value goes into the
                // message.
                if (med64Data.BlockInfo.BlockDuration_ms <= 0)
                {
                    throw PDebug.Ex(this, "med64Data.SampleBlockDuration_ms" + med64Data.BlockInfo.BlockDuration_ms);
                }

                // The primary store is created on the first measured trace after construction or
                // an Init method, sized from the snapshot's channel and measure counts at that
                // moment.
                if (measuresData == null)
                {
                    lock (dataLock) { measuresData = new CumulativeEPMeasuresData(settingsSnapshot.NumChannels, settingsSnapshot.MyMeasures.NumMeasures); }
                }

                lock (dataLock)
                {
                    // The shifted store is created the first time a nonzero shift is seen, sized
                    // the same way; it stays in place when the shift later returns to zero.
                    if ((settingsSnapshot.Shift_ms != 0) && (shiftedMeasuresData == null))
                    {
                        shiftedMeasuresData = new CumulativeEPMeasuresData(settingsSnapshot.NumChannels, settingsSnapshot.MyMeasures.NumMeasures);
                    }

                    // loop over measure and channel to call measures
                    int mt = settingsSnapshot.MyMeasures.NumMeasures;
                    // loop over each measure
                    for (int myMeasure = 0; myMeasure < mt; ++myMeasure)
                    {
                        // Each measure type runs once on the primary store with shift 0 and no
                        // ratio store, then again on the shifted store with the cursors moved by
                        // Shift_ms when the shift is nonzero.
                        switch (settingsSnapshot.MyMeasures.GetMeasure_ref(myMeasure).Type)
                        {
                            #region EPMeasures Types
                            // The plain types pass null as the ratio store to both calls, so both
                            // stores receive raw values.
                            case EPMeasures.MeasureTypes.AmplitudePeakToPeak:
                                ComputeAmplitudePeakToPeak(med64Data, settingsSnapshot, myMeasure, measuresData, 0, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                {
                                    ComputeAmplitudePeakToPeak(med64Data, settingsSnapshot, myMeasure, shiftedMeasuresData, settingsSnapshot.Shift_ms, null);
                                }
                                break;

                            // Absolute maximum amplitude in each channel's cursor window, in mV.
                            case EPMeasures.MeasureTypes.AmplitudeMaximum:
                                ComputeAmplitudeAbsoluteMaximum(med64Data, settingsSnapshot, myMeasure, measuresData, 0, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                {
                                    ComputeAmplitudeAbsoluteMaximum(med64Data, settingsSnapshot, myMeasure, shiftedMeasuresData, settingsSnapshot.Shift_ms, null);
                                }
                                break;

                            // Absolute minimum amplitude in each channel's cursor window, in mV.
                            case EPMeasures.MeasureTypes.AmplitudeMinimum:
                                ComputeAmplitudeAbsoluteMinimum(med64Data, settingsSnapshot, myMeasure, measuresData, 0, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                {
                                    ComputeAmplitudeAbsoluteMinimum(med64Data, settingsSnapshot, myMeasure, shiftedMeasuresData, settingsSnapshot.Shift_ms, null);
                                }
                                break;

                            // Time from cursor 1 to the maximum found between cursors 2 and 3, in
                            // ms.
                            case EPMeasures.MeasureTypes.TimeOfAmplitudeMaximum:
                                ComputeTimeOfAmplitudeAbsoluteMaximum(med64Data, settingsSnapshot, myMeasure, measuresData, 0, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                {
                                    ComputeTimeOfAmplitudeAbsoluteMaximum(med64Data, settingsSnapshot, myMeasure, shiftedMeasuresData, settingsSnapshot.Shift_ms, null);
                                }
                                break;

                            // Interval from the maximum before cursor 2 to the maximum after it,
                            // in ms.
                            case EPMeasures.MeasureTypes.TimeOfAmplitudeMaxToMax:
                                ComputeTimeOfAmplitudeMaxToMax(med64Data, settingsSnapshot, myMeasure, measuresData, 0, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                {
                                    ComputeTimeOfAmplitudeMaxToMax(med64Data, settingsSnapshot, myMeasure, shiftedMeasuresData, settingsSnapshot.Shift_ms, null);
                                }
                                break;

                            // Interval from the maximum before cursor 2 to the minimum after it,
                            // in ms.
                            case EPMeasures.MeasureTypes.TimeOfAmplitudeMaxToMin:
                                ComputeTimeOfAmplitudeMaxToMin(med64Data, settingsSnapshot, myMeasure, measuresData, 0, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                {
                                    ComputeTimeOfAmplitudeMaxToMin(med64Data, settingsSnapshot, myMeasure, shiftedMeasuresData, settingsSnapshot.Shift_ms, null);
                                }
                                break;

                            // Interval from the minimum before cursor 2 to the minimum after it,
                            // in ms.
                            case EPMeasures.MeasureTypes.TimeOfAmplitudeMinToMin:
                                ComputeTimeOfAmplitudeMinToMin(med64Data, settingsSnapshot, myMeasure, measuresData, 0, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                {
                                    ComputeTimeOfAmplitudeMinToMin(med64Data, settingsSnapshot, myMeasure, shiftedMeasuresData, settingsSnapshot.Shift_ms, null);
                                }
                                break;

                            // Interval from the minimum before cursor 2 to the maximum after it,
                            // in ms.
                            case EPMeasures.MeasureTypes.TimeOfAmplitudeMinToMax:
                                ComputeTimeOfAmplitudeMinToMax(med64Data, settingsSnapshot, myMeasure, measuresData, 0, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                {
                                    ComputeTimeOfAmplitudeMinToMax(med64Data, settingsSnapshot, myMeasure, shiftedMeasuresData, settingsSnapshot.Shift_ms, null);
                                }
                                break;

                            // Time from cursor 1 to the minimum found between cursors 2 and 3, in
                            // ms.
                            case EPMeasures.MeasureTypes.TimeOfAmplitudeMinimum:
                                ComputeTimeOfAmplitudeAbsoluteMinimum(med64Data, settingsSnapshot, myMeasure, measuresData, 0, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                {
                                    ComputeTimeOfAmplitudeAbsoluteMinimum(med64Data, settingsSnapshot, myMeasure, shiftedMeasuresData, settingsSnapshot.Shift_ms, null);
                                }
                                break;

                            // Time from the maximum to the first sample at or below half of it, in
                            // ms.
                            case EPMeasures.MeasureTypes.TimeFromMaximumToHalfMaximum:
                                ComputeTimeFromMaximumToHalfMaximum(med64Data, settingsSnapshot, myMeasure, measuresData, 0, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                {
                                    ComputeTimeFromMaximumToHalfMaximum(med64Data, settingsSnapshot, myMeasure, shiftedMeasuresData, settingsSnapshot.Shift_ms, null);
                                }
                                break;

                            // Time from the minimum to the first sample at or above half of it, in
                            // ms.
                            case EPMeasures.MeasureTypes.TimeFromMinimumToHalfMinimum:
                                ComputeTimeFromMinimumToHalfMinimum(med64Data, settingsSnapshot, myMeasure, measuresData, 0, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                {
                                    ComputeTimeFromMinimumToHalfMinimum(med64Data, settingsSnapshot, myMeasure, shiftedMeasuresData, settingsSnapshot.Shift_ms, null);
                                }
                                break;

                            // Trapezoid area of the absolute signal between cursors 1 and 2, in
                            // mV·ms.
                            case EPMeasures.MeasureTypes.AreaAbsolute:
                                ComputeArea(med64Data, settingsSnapshot, myMeasure, measuresData, 0, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                {
                                    ComputeArea(med64Data, settingsSnapshot, myMeasure, shiftedMeasuresData, settingsSnapshot.Shift_ms, null);
                                }
                                break;

                            // Area between the signal and the straight line joining its two maxima
                            // around cursor 2.
                            case EPMeasures.MeasureTypes.AreaPopSpike:
                                ComputeAreaPopSpike(med64Data, settingsSnapshot, myMeasure, measuresData, 0, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                {
                                    ComputeAreaPopSpike(med64Data, settingsSnapshot, myMeasure, shiftedMeasuresData, settingsSnapshot.Shift_ms, null);
                                }
                                break;

                            // Percent arguments 0 and 100 fit the whole edge between the minimum
                            // and the maximum found in the window.
                            case EPMeasures.MeasureTypes.SlopeLinearFit:
                                ComputeSlope(med64Data, settingsSnapshot, myMeasure, measuresData, 0, 0, 100, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                {
                                    ComputeSlope(med64Data, settingsSnapshot, myMeasure, shiftedMeasuresData, settingsSnapshot.Shift_ms, 0, 100, null);
                                }
                                break;

                            // Percent arguments 10 and 90 fit between the 10 % and 90 % crossings
                            // of the edge.
                            case EPMeasures.MeasureTypes.Slope1090LinearFit:
                                ComputeSlope(med64Data, settingsSnapshot, myMeasure, measuresData, 0, 10, 90, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                {
                                    ComputeSlope(med64Data, settingsSnapshot, myMeasure, shiftedMeasuresData, settingsSnapshot.Shift_ms, 10, 90, null);
                                }
                                break;

                            // This type passes 60 and 90 as its percent arguments, the same pair
                            // as its paired-pulse counterpart below; FindPercent turns them into
                            // the 40 % and 10 % levels of the edge.
                            case EPMeasures.MeasureTypes.Slope1040LinearFit:
                                ComputeSlope(med64Data, settingsSnapshot, myMeasure, measuresData, 0, 60, 90, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                {
                                    ComputeSlope(med64Data, settingsSnapshot, myMeasure, shiftedMeasuresData, settingsSnapshot.Shift_ms, 60, 90, null);
                                }
                                break;

                            // In the paired-pulse types the shifted call gets the primary store as
                            // its ratio store, so the primary call must run first: its value is
                            // the latest entry, which CalcPercentageChange then replaces with a
                            // percentage change.
                            case EPMeasures.MeasureTypes.PPRAmplitudePeakToPeak:
                                ComputeAmplitudePeakToPeak(med64Data, settingsSnapshot, myMeasure, measuresData, 0, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                {
                                    ComputeAmplitudePeakToPeak(med64Data, settingsSnapshot, myMeasure, shiftedMeasuresData, settingsSnapshot.Shift_ms, measuresData);
                                }
                                break;

                            // Same pairing as above for the absolute maximum; the first call
                            // stores the raw maximum, and the shifted call turns both entries into
                            // percentages.
                            case EPMeasures.MeasureTypes.PPRAmplitudeMaximum:
                                ComputeAmplitudeAbsoluteMaximum(med64Data, settingsSnapshot, myMeasure, measuresData, 0, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                {
                                    ComputeAmplitudeAbsoluteMaximum(med64Data, settingsSnapshot, myMeasure, shiftedMeasuresData, settingsSnapshot.Shift_ms, measuresData);
                                }
                                break;

                            // Same pairing as above for the absolute minimum.
                            case EPMeasures.MeasureTypes.PPRAmplitudeMinimum:
                                ComputeAmplitudeAbsoluteMinimum(med64Data, settingsSnapshot, myMeasure, measuresData, 0, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                {
                                    ComputeAmplitudeAbsoluteMinimum(med64Data, settingsSnapshot, myMeasure, shiftedMeasuresData, settingsSnapshot.Shift_ms, measuresData);
                                }
                                break;

                            // Same pairing as above for the time of the maximum; both times are
                            // measured from their own cursor 1.
                            case EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMaximum:
                                ComputeTimeOfAmplitudeAbsoluteMaximum(med64Data, settingsSnapshot, myMeasure, measuresData, 0, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                {
                                    ComputeTimeOfAmplitudeAbsoluteMaximum(med64Data, settingsSnapshot, myMeasure, shiftedMeasuresData, settingsSnapshot.Shift_ms, measuresData);
                                }
                                break;

                            // Same pairing as above for the time of the minimum.
                            case EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMinimum:
                                ComputeTimeOfAmplitudeAbsoluteMinimum(med64Data, settingsSnapshot, myMeasure, measuresData, 0, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                {
                                    ComputeTimeOfAmplitudeAbsoluteMinimum(med64Data, settingsSnapshot, myMeasure, shiftedMeasuresData, settingsSnapshot.Shift_ms, measuresData);
                                }
                                break;

                            // Same pairing as above for the absolute area.
                            case EPMeasures.MeasureTypes.PPRAreaAbsolute:
                                ComputeArea(med64Data, settingsSnapshot, myMeasure, measuresData, 0, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                {
                                    ComputeArea(med64Data, settingsSnapshot, myMeasure, shiftedMeasuresData, settingsSnapshot.Shift_ms, measuresData);
                                }
                                break;

                            // Same pairing as above for the area between the signal and the line
                            // joining its maxima.
                            case EPMeasures.MeasureTypes.PPRAreaPopSpike:
                                ComputeAreaPopSpike(med64Data, settingsSnapshot, myMeasure, measuresData, 0, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                {
                                    ComputeAreaPopSpike(med64Data, settingsSnapshot, myMeasure, shiftedMeasuresData, settingsSnapshot.Shift_ms, measuresData);
                                }
                                break;

                            // Same pairing as above for the slope fitted across the whole edge.
                            case EPMeasures.MeasureTypes.PPRSlopeLinearFit:
                                ComputeSlope(med64Data, settingsSnapshot, myMeasure, measuresData, 0, 0, 100, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                {
                                    ComputeSlope(med64Data, settingsSnapshot, myMeasure, shiftedMeasuresData, settingsSnapshot.Shift_ms, 0, 100, measuresData);
                                }
                                break;

                            // Same pairing as above for the slope fitted between the 10 % and 90 %
                            // crossings.
                            case EPMeasures.MeasureTypes.PPRSlope1090LinearFit:
                                ComputeSlope(med64Data, settingsSnapshot, myMeasure, measuresData, 0, 10, 90, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                {
                                    ComputeSlope(med64Data, settingsSnapshot, myMeasure, shiftedMeasuresData, settingsSnapshot.Shift_ms, 10, 90, measuresData);
                                }
                                break;

                            // Same pairing as above with percent arguments 60 and 90, matching the
                            // non-paired type.
                            case EPMeasures.MeasureTypes.PPRSlope1040LinearFit:
                                ComputeSlope(med64Data, settingsSnapshot, myMeasure, measuresData, 0, 60, 90, null);
                                if (settingsSnapshot.Shift_ms != 0)
                                {
                                    ComputeSlope(med64Data, settingsSnapshot, myMeasure, shiftedMeasuresData, settingsSnapshot.Shift_ms, 60, 90, measuresData);
                                }
                                break;
                                #endregion
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.StackTrace);
            }
        }

        /// <summary>
        /// For each active channel with both cursors set, finds the largest and smallest sample
        /// between cursors 1 and 2 in mV, takes their difference, and signs it by their order. The
        /// value, after any ratio conversion, is then stored for this trace.
        /// </summary>
        private void ComputeAmplitudePeakToPeak(TypeMed64Data med64Data, ExtractSpikeMeasuresSettings settingsSnapshot, int selectedMeasure, CumulativeEPMeasuresData measuresData, double shift_ms,
            CumulativeEPMeasuresData measuresForRatioCalc)
        {
            // metrics: amplitude for peak to peak
            // 1 - ***look over selected channel for a selected measurement ready for measuring***
            // 2 - ***measure attributes as defined by used-defined in cursors***
            // 3 - store the measure attribute corresponding to a selected channel

            double x1Cursor = 0.0;
            double x2Cursor = 0.0;
            // This value is samples per millisecond, 20 at 20000 Hz, so a cursor at 2.5 ms maps to
            // sample index 50.
            double msPerSample = med64Data.BlockInfo.SamplingFreq_Hz / (1000.0);

            // loop over each channel to measure its amplitude
            for (int ch = 0; ch < med64Data.BlockInfo.NumChannels; ch++)
            {
                // Held per channel because measuresData.Add changes a store that the getters and
                // packet building read under the same lock.
                lock (dataLock)
                { if (med64Data.BlockInfo.IsActiveChannel(ch))
                    {
                        // Cursor times in ms with the shift added; a NaN cursor skips the channel,
                        // and nothing is added for it in this trace.
                        x1Cursor = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(ch, 1) + shift_ms;
                        x2Cursor = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(ch, 2) + shift_ms;
                        if (!double.IsNaN(x1Cursor) && !double.IsNaN(x2Cursor))
                        {
                            // Floor on the start and Ceiling on the end widen the window to cover
                            // both cursor times: 2.53 ms × 20 = 50.6 gives 50, and 4.01 ms × 20 =
                            // 80.2 gives 81.
                            int cursor1 = (int)Math.Floor(x1Cursor * msPerSample);
                            int cursor2 = (int)Math.Ceiling(x2Cursor * msPerSample);
                            int dataSize = med64Data.DataMatrix.GetLength(0);
                            // After clamping, 0 ≤ cursor1 < cursor2 ≤ dataSize − 1, so both
                            // indexes are valid.
                            CheckIndexLimits(dataSize, ref cursor1, ref cursor2);

                            // measure the amplitude
                            double y1 = med64Data.DataMatrix[cursor1, ch] * 1000; // convert to mV to match time cursors
                            // The search starts from the first window sample; if that sample is
                            // NaN, every comparison below is false and the result stays NaN.
                            double max = y1;
                            double min = y1;
                            int maxPos = cursor1;
                            int minPos = cursor1;
                            // The end index is excluded, so the window is cursor1 up to cursor2 −
                            // 1.
                            for (int i = cursor1; (i < cursor2) && (i < dataSize); ++i)
                            {
                                double y = med64Data.DataMatrix[i, ch] * 1000; // convert to mV to match time cursors
                                if (!double.IsNaN(y))
                                {
                                    if (y > max) { max = y; maxPos = i; }
                                    if (y < min) { min = y; minPos = i; }
                                }
                            }
                            // A negative sign means the maximum comes after the minimum: minimum
                            // −0.8 at index 55 and maximum 0.4 at index 70 give −1.2, while the
                            // opposite order gives +1.2.
                            double amp = max - min;
                            if ((maxPos > minPos) && (amp > 0)) { amp = -amp; }

                            // store the measure in the correct channel
                            double measureValue = CalcPercentageChange(selectedMeasure, shift_ms, measuresForRatioCalc, ch, amp);
                            // Reads the live ChannelsWithSpikes set for this trace by
                            // ReceiveDataPacket; a channel without spikes still gets an entry, but
                            // its value is NaN.
                            lock(ssLock)
                            {
                                if (!settings.ChannelsWithSpikes[ch]) { measureValue = double.NaN; }
                            }
                            // Stored with the trace start offset in seconds as its time.
                            measuresData.Add(ch, selectedMeasure, measureValue, med64Data.BlockInfo.TraceStartOffset.TotalSeconds);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same window and skipping rules as the peak-to-peak measure, but the stored value is the
        /// lowest sample in mV.
        /// </summary>
        private void ComputeAmplitudeAbsoluteMinimum(TypeMed64Data med64Data, ExtractSpikeMeasuresSettings settingsSnapshot, int selectedMeasure, CumulativeEPMeasuresData measuresData, double shift_ms,
            CumulativeEPMeasuresData measuresForRatioCalc)
        {
            // metrics: absolute minimum amplitude
            // 1 - ***look over selected channel for a selected measurement ready for measuring***
            // 2 - ***measure attributes as defined by used-defined in cursors***
            // 3 - store the measure attribute corresponding to a selected channel

            double x1Cursor = 0.0;
            double x2Cursor = 0.0;
            // Samples per millisecond, used to turn cursor times into indexes as in the
            // peak-to-peak measure.
            double msPerSample = (med64Data.BlockInfo.SamplingFreq_Hz / (1000.0));

            // loop over each channel to measure its amplitude
            for (int ch = 0; ch < med64Data.BlockInfo.NumChannels; ch++)
            {
                lock (dataLock)
                {
                    if (med64Data.BlockInfo.IsActiveChannel(ch))
                    {
                        x1Cursor = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(ch, 1) + shift_ms;
                        x2Cursor = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(ch, 2) + shift_ms;

                        if (!double.IsNaN(x1Cursor) && !double.IsNaN(x2Cursor))
                        {
                            int cursor1 = (int)Math.Floor(x1Cursor * msPerSample);
                            int cursor2 = (int)Math.Ceiling(x2Cursor * msPerSample);
                            int dataSize = med64Data.DataMatrix.GetLength(0);
                            // Clamps the window so that cursor1 < cursor2 and both are valid
                            // indexes.
                            CheckIndexLimits(dataSize, ref cursor1, ref cursor2);

                            // measure the amplitude
                            double y1 = med64Data.DataMatrix[cursor1, ch] * 1000; // convert to mV to match time cursors
                            double max = y1;
                            double min = y1;
                            for (int i = cursor1; (i < cursor2) && (i < dataSize); ++i)
                            {
                                double y = med64Data.DataMatrix[i, ch] * 1000; // convert to mV to match time cursors
                                if (!double.IsNaN(y))
                                {
                                    if (y > max) { max = y; }
                                    if (y < min) { min = y; }
                                }
                            }
                            // The lowest non-NaN sample in the window: samples −0.2, −1.1 and 0.3
                            // mV give −1.1.
                            double amp = min;

                            // store the measure in the correct channel
                            double measureValue = CalcPercentageChange(selectedMeasure, shift_ms, measuresForRatioCalc, ch, amp);
                            // A channel that ReceiveDataPacket flagged as having no spikes is
                            // stored as NaN.
                            lock (ssLock)
                            {
                                if (!settings.ChannelsWithSpikes[ch]) { measureValue = double.NaN; }
                            }
                            measuresData.Add(ch, selectedMeasure, measureValue, med64Data.BlockInfo.TraceStartOffset.TotalSeconds); 
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same window and skipping rules as the peak-to-peak measure, but the stored value is the
        /// highest sample in mV.
        /// </summary>
        private void ComputeAmplitudeAbsoluteMaximum(TypeMed64Data med64Data, ExtractSpikeMeasuresSettings settingsSnapshot, int selectedMeasure, CumulativeEPMeasuresData measuresData, double shift_ms,
            CumulativeEPMeasuresData measuresForRatioCalc)
        {
            // metrics: absolute maximum amplitude
            // 1 - ***look over selected channel for a selected measurement ready for measuring***
            // 2 - ***measure attributes as defined by used-defined in cursors***
            // 3 - store the measure attribute corresponding to a selected channel

            double x1Cursor = 0.0;
            double x2Cursor = 0.0;
            double msPerSample = (med64Data.BlockInfo.SamplingFreq_Hz / (1000.0));

            // loop over each channel to measure its amplitude
            for (int ch = 0; ch < med64Data.BlockInfo.NumChannels; ch++)
            {
                lock (dataLock)
                {
                    if (med64Data.BlockInfo.IsActiveChannel(ch))
                    {
                        x1Cursor = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(ch, 1) + shift_ms;
                        x2Cursor = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(ch, 2) + shift_ms;

                        if (!double.IsNaN(x1Cursor) && !double.IsNaN(x2Cursor))
                        {
                            int cursor1 = (int)Math.Floor(x1Cursor * msPerSample);
                            int cursor2 = (int)Math.Ceiling(x2Cursor * msPerSample);
                            int dataSize = med64Data.DataMatrix.GetLength(0);
                            CheckIndexLimits(dataSize, ref cursor1, ref cursor2);

                            // measure the amplitude
                            double y1 = med64Data.DataMatrix[cursor1, ch] * 1000; // convert to mV to match time cursors
                            double max = y1;
                            double min = y1;
                            for (int i = cursor1; (i < cursor2) && (i < dataSize); ++i)
                            {
                                double y = med64Data.DataMatrix[i, ch] * 1000; // convert to mV to match time cursors
                                if (!double.IsNaN(y))
                                {
                                    if (y > max) { max = y; }
                                    if (y < min) { min = y; }
                                }
                            }
                            // The highest non-NaN sample in the window: samples −0.2, −1.1 and 0.3
                            // mV give 0.3.
                            double amp = max;

                            // store the measure in the correct channel
                            double measureValue = CalcPercentageChange(selectedMeasure, shift_ms, measuresForRatioCalc, ch, amp);
                            // A channel that ReceiveDataPacket flagged as having no spikes is
                            // stored as NaN.
                            lock (ssLock)
                            {
                                if (!settings.ChannelsWithSpikes[ch]) { measureValue = double.NaN; }
                            }
                            measuresData.Add(ch, selectedMeasure, measureValue, med64Data.BlockInfo.TraceStartOffset.TotalSeconds);  
                        }
                    }
                }
            }
        }     

        /// <summary>
        /// Fits a least-squares line to the part of the edge between two percentage crossings. The
        /// minimum and maximum in the cursor window fix the edge, FindPercent turns the two percent
        /// arguments into indexes, and the samples between them are fitted. The stored slope is in
        /// mV per ms.
        /// </summary>
        private void ComputeSlope(TypeMed64Data med64Data, ExtractSpikeMeasuresSettings settingsSnapshot, int selectedMeasure, 
                                  CumulativeEPMeasuresData measuresData, double shift_ms, double minPercent, double maxPercent,
                                  CumulativeEPMeasuresData measuresForRatioCalc)
        {
            double msPerSample = (med64Data.BlockInfo.SamplingFreq_Hz / 1000.0);
            // Sample spacing in ms: 1000 / 20000 Hz = 0.05 ms.
            double sampleTime_ms = 1000.0 /*ms / sec*/ / med64Data.BlockInfo.SamplingFreq_Hz; // [ 1/ ( 20,000 samples / sec ) ] * ( 1000 ms / 1sec ) = [ms]

            // loop over each channel to measure its slope
            for (int ch = 0; ch < med64Data.BlockInfo.NumChannels; ch++)
            {
                lock (dataLock)
                {
                    if (med64Data.BlockInfo.IsActiveChannel(ch))
                    {
                        // get the time cursors from the selected measure
                        double x1Cursor = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(ch, 1) + shift_ms;
                        double x2Cursor = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(ch, 2) + shift_ms;
                        if (!double.IsNaN(x1Cursor) && !double.IsNaN(x2Cursor))
                        {
                            // convert the cursors to data set indices
                            int cursor1 = (int)Math.Floor(x1Cursor * msPerSample);
                            int cursor2 = (int)Math.Ceiling(x2Cursor * msPerSample);
                            int dataSize = med64Data.DataMatrix.GetLength(0);
                            CheckIndexLimits(dataSize, ref cursor1, ref cursor2);

                            // measure the min and max
                            double max;
                            double min;
                            int maxIndex;
                            int minIndex;
                            // The search runs over raw values with both ends included, and unlike
                            // the other measures it does not convert to mV first.
                            FindMinMax(med64Data.DataMatrix, ch, cursor1, cursor2, out min, out max, out minIndex, out maxIndex);

                            // measure the subset, then get the linear fit for it
                            int percent1Index;
                            int percent2Index;
                            // Both crossings are searched on the same minimum-to-maximum edge, so
                            // each index lies between minIndex and maxIndex.
                            FindPercent(med64Data.DataMatrix, ch, minIndex, maxIndex, minPercent, out percent1Index);
                            FindPercent(med64Data.DataMatrix, ch, minIndex, maxIndex, maxPercent, out percent2Index);

                            // The indexes are ordered so the fit always runs forward in time,
                            // whichever percent gave the earlier index.
                            int index1 = Math.Min(percent1Index, percent2Index);
                            int index2 = Math.Max(percent1Index, percent2Index);
                            int numPointsToFit = 0;

                            double x = 0;
                            double y = 0;
                            // Both ends are included: indexes 40 to 44 give 5 points.
                            int count = index2 - index1 + 1;
                            double[] xArr = new double[count];
                            double[] yArr = new double[count];
                            int counter = 0;
                            for (int i = index1; i <= index2; i++)
                            {
                                numPointsToFit = numPointsToFit + 1;
                                y = med64Data.DataMatrix[i, ch] * 1000; // [mV]
                                // x starts at one sample spacing, giving 0.05, 0.10, 0.15 ms for
                                // three points; this shifts only the intercept and leaves the
                                // slope unchanged.
                                x = numPointsToFit * sampleTime_ms; // sample time in [ms]

                                xArr[counter] = x;
                                yArr[counter] = y;
                                counter++;
                            }

                            // measure the slope
                            double r2; // R squared for the fit, not used
                            double intercept; // not used
                            double slope;
                            try
                            {
                                // Two points or fewer give NaN without fitting: indexes 40 and 41
                                // give count 2.
                                if (xArr.Length > 2)
                                {
                                    // Measurement Studio least-squares fit; only the slope is
                                    // used.
                                    CurveFit.LinearFit(xArr, yArr, FitMethod.LeastSquare, out slope, out intercept, out r2);
                                }
                                else
                                {
                                    slope = double.NaN;
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failing fit is logged through PDebug.Tag, and the channel gets
                                // NaN instead of ending the whole extraction.
                                PDebug.Tag(this, ex.Message);
                                slope = double.NaN; // occurs when the data is not good,no mink or max, etc.
                            }

                            // store the measure in the correct channel
                            double measureValue = CalcPercentageChange(selectedMeasure, shift_ms, measuresForRatioCalc, ch, slope);
                            lock (ssLock)
                            {
                                if (!settings.ChannelsWithSpikes[ch]) { measureValue = double.NaN; }
                            }
                            measuresData.Add(ch, selectedMeasure, measureValue, med64Data.BlockInfo.TraceStartOffset.TotalSeconds);  
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sums trapezoids of the absolute signal, in mV, between cursors 1 and 2, giving an area
        /// in mV·ms for each active channel with both cursors set.
        /// </summary>
        private void ComputeArea(TypeMed64Data med64Data, ExtractSpikeMeasuresSettings settingsSnapshot, int selectedMeasure, CumulativeEPMeasuresData measuresData, double shift_ms,
            CumulativeEPMeasuresData measuresForRatioCalc)
        {
            double x1Cursor = 0.0;
            double x2Cursor = 0.0;
            double msPerSample = (med64Data.BlockInfo.SamplingFreq_Hz / (1000.0));

            // loop over each channel to measure it's area 
            for (int ch = 0; ch < med64Data.BlockInfo.NumChannels; ch++)
            {
                lock (dataLock)
                {
                    if (med64Data.BlockInfo.IsActiveChannel(ch))
                    {
                        x1Cursor = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(ch, 1) + shift_ms;
                        x2Cursor = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(ch, 2) + shift_ms;
                        if (!double.IsNaN(x1Cursor) && !double.IsNaN(x2Cursor))
                        {
                            // convert the cursors to data set indices
                            int cursor1 = (int)Math.Floor(x1Cursor * msPerSample);
                            int cursor2 = (int)Math.Ceiling(x2Cursor * msPerSample);
                            int dataSize = med64Data.DataMatrix.GetLength(0);
                            CheckIndexLimits(dataSize, ref cursor1, ref cursor2);

                            // measure the amplitude
                            double absIntegral = med64Data.DataMatrix[cursor1, ch] * 1000;
                            // Sample spacing in ms, 0.05 at 20000 Hz.
                            double pt = 1000.0 / med64Data.BlockInfo.SamplingFreq_Hz; //in msec
                            double absBaselineArea = 0;
                            double baselineVal = 0;
                            double nextVal = 0;
                            // Each step reads sample i + 1; clamping keeps cursor2 at most
                            // dataSize − 1, so the last read is in range. With samples 0.2, −0.4
                            // and 0.6 mV and spacing 0.05 ms, the steps add 0.015 and 0.025, for a
                            // total of 0.04.
                            for (int i = cursor1; i < cursor2; ++i)
                            {
                                baselineVal = Math.Abs(med64Data.DataMatrix[i, ch] * 1000);
                                nextVal = Math.Abs(med64Data.DataMatrix[i + 1, ch] * 1000);
                                // A pair containing NaN adds nothing, so the area covers only the
                                // valid pairs.
                                if (!double.IsNaN(baselineVal) && !double.IsNaN(nextVal))
                                {
                                    absBaselineArea = absBaselineArea + (baselineVal + nextVal) * pt / 2;
                                }
                            }
                            // An empty window cannot occur after clamping, because cursor1 <
                            // cursor2 gives at least one trapezoid.
                            double amp = absBaselineArea;

                            // store the measure in the correct channel
                            double measureValue = CalcPercentageChange(selectedMeasure, shift_ms, measuresForRatioCalc, ch, amp);
                            // A channel without spikes is stored as NaN.
                            lock (ssLock)
                            {
                                if (!settings.ChannelsWithSpikes[ch]) { measureValue = double.NaN; }
                            }
                            measuresData.Add(ch, selectedMeasure, measureValue, med64Data.BlockInfo.TraceStartOffset.TotalSeconds); 
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Measures the area between the signal and the straight line joining its highest point
        /// between cursors 1 and 2 and its highest point between cursors 2 and 3, using trapezoids
        /// of the absolute distance in mV·ms.
        /// </summary>
        private void ComputeAreaPopSpike(TypeMed64Data med64Data, ExtractSpikeMeasuresSettings settingsSnapshot, int selectedMeasure, CumulativeEPMeasuresData measuresData, double shift_ms,
            CumulativeEPMeasuresData measuresForRatioCalc)
        {
            double x1Cursor = 0.0;
            double x2Cursor = 0.0;
            double x3Cursor = 0.0;
            double msPerSample = (med64Data.BlockInfo.SamplingFreq_Hz / (1000.0));
            // Sample spacing in ms, used both for the line's x values and for the trapezoid width.
            double pt = (1000.0) / med64Data.BlockInfo.SamplingFreq_Hz; //in msec

            // loop over each channel to measure its area 
            for (int ch = 0; ch < med64Data.BlockInfo.NumChannels; ch++)
            {
                lock (dataLock)
                {
                    if (med64Data.BlockInfo.IsActiveChannel(ch))
                    {
                        x1Cursor = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(ch, 1) + shift_ms;
                        x2Cursor = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(ch, 2) + shift_ms;
                        x3Cursor = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(ch, 3) + shift_ms;
                        if (!double.IsNaN(x1Cursor)
                            && !double.IsNaN(x2Cursor)
                            && !double.IsNaN(x3Cursor))
                        {
                            // convert the cursors to data set indices
                            int cursor1 = (int)Math.Floor(x1Cursor * msPerSample);
                            // The middle cursor is rounded to the nearest sample, while the outer
                            // ones are widened with Floor and Ceiling.
                            int cursor2 = (int)Math.Round(x2Cursor * msPerSample);
                            int cursor3 = (int)Math.Ceiling(x3Cursor * msPerSample);
                            int dataSize = med64Data.DataMatrix.GetLength(0);
                            // After clamping, 0 ≤ cursor1 < cursor2 < cursor3 ≤ dataSize − 1.
                            CheckIndexLimits(dataSize, ref cursor1, ref cursor2, ref cursor3);

                            // measure the area between the spike and the line joining the two maxima around it
                            double max1, max2;
                            int maxP1, maxP2;
                            // Both searches include both ends, so the sample at cursor2 can be the
                            // maximum of either side.
                            GetMax(med64Data, ch, cursor1, cursor2, out max1, out maxP1);
                            GetMax(med64Data, ch, cursor2, cursor3, out max2, out maxP2);
                            // The line is set up in ms. Maxima of 0.5 mV at index 100 (5 ms) and
                            // 0.3 mV at index 160 (8 ms) give m = −0.0667 and b = 0.833.
                            double x1 = maxP1 * pt;
                            double x2 = maxP2 * pt;
                            // When both maxima fall on the same sample, the line is flat at max2,
                            // which avoids a division by zero.
                            double m = (x2 - x1 == 0) ? 0 : (max2 - max1) / (x2 - x1);
                            double b = max2 - m * x2;
                            double absIntegral = 0;
                            double z = 0;
                            double z2 = 0;
                            double delta1 = 0;
                            double delta2 = 0;
                            double linearAmp = 0;
                            double linearAmp2 = 0;
                            // Ensures maxP1 < maxP2 ≤ dataSize − 1, so the loop's read of sample i
                            // + 1 stays in range and covers at least one step.
                            CheckIndexLimits(dataSize, ref maxP1, ref maxP2);
                            for (int i = maxP1; i < maxP2; ++i)
                            {
                                // Distance between the signal and the line at each end of a step,
                                // taken as an absolute value.
                                z = med64Data.DataMatrix[i, ch] * 1000;
                                delta1 = m * (i * pt) + b;
                                linearAmp = z > delta1 ? z - delta1 : delta1 - z; //abs
                                z2 = med64Data.DataMatrix[i + 1, ch] * 1000;
                                delta2 = m * ((i + 1) * pt) + b;
                                linearAmp2 = z2 > delta2 ? z2 - delta2 : delta2 - z2; //abs
                                // A step with NaN at either end adds nothing.
                                if (!double.IsNaN(linearAmp) && !double.IsNaN(linearAmp2))
                                {
                                    absIntegral = absIntegral + (linearAmp + linearAmp2) * pt / 2;
                                }
                            }
                            double amp = absIntegral;

                            // store the measure in the correct channel
                            double measureValue = CalcPercentageChange(selectedMeasure, shift_ms, measuresForRatioCalc, ch, amp);
                            // A channel without spikes is stored as NaN.
                            lock (ssLock)
                            {
                                if (!settings.ChannelsWithSpikes[ch]) { measureValue = double.NaN; }
                            }
                            measuresData.Add(ch, selectedMeasure, measureValue, med64Data.BlockInfo.TraceStartOffset.TotalSeconds); 
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Finds the minimum between cursors 2 and 3 and stores its time minus the time of cursor
        /// 1, in ms; all three cursors must be set.
        /// </summary>
        private void ComputeTimeOfAmplitudeAbsoluteMinimum(TypeMed64Data med64Data, ExtractSpikeMeasuresSettings settingsSnapshot, int selectedMeasure, CumulativeEPMeasuresData measuresData, double shift_ms,
            CumulativeEPMeasuresData measuresForRatioCalc)
        {
            double x1Cursor = 0.0;
            double x2Cursor = 0.0;
            double x3Cursor = 0.0;
            double msPerSample = med64Data.BlockInfo.SamplingFreq_Hz / (1000.0); 
            // This value is ms per sample, 0.05 at 20000 Hz, so index × value gives ms.
            double secPerSample = 1.0 / msPerSample; // 1 / (samples/ms) = ms/sample

            // loop over each channel to measure its area 
            for (int ch = 0; ch < med64Data.BlockInfo.NumChannels; ch++)
            {
                lock (dataLock)
                {
                    if (med64Data.BlockInfo.IsActiveChannel(ch))
                    {
                        x1Cursor = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(ch, 1) + shift_ms;
                        x2Cursor = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(ch, 2) + shift_ms;
                        x3Cursor = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(ch, 3) + shift_ms;
                        if (!double.IsNaN(x1Cursor)
                            && !double.IsNaN(x2Cursor)
                            && !double.IsNaN(x3Cursor))
                        {
                            // convert the cursors to data set indices
                            int cursor1 = (int)Math.Floor(x1Cursor * msPerSample);
                            int cursor2 = (int)Math.Ceiling(x2Cursor * msPerSample);
                            int cursor3 = (int)Math.Ceiling(x3Cursor * msPerSample);
                            int dataSize = med64Data.DataMatrix.GetLength(0);
                            // After clamping, 0 ≤ cursor1 < cursor2 < cursor3 ≤ dataSize − 1.
                            CheckIndexLimits(dataSize, ref cursor1, ref cursor2, ref cursor3);

                            // measure the amplitude
                            double y1 = med64Data.DataMatrix[cursor2, ch] * 1000; // convert to mV to match time cursors
                            double max = y1;
                            double min = y1;
                            int minPos = cursor2;
                            // The window runs from cursor2 up to cursor3 − 1; ties keep the
                            // earliest minimum.
                            for (int i = cursor2; (i < cursor3) && (i < dataSize); ++i)
                            {
                                double y = med64Data.DataMatrix[i, ch] * 1000; // convert to mV to match time cursors
                                if (!double.IsNaN(y))
                                {
                                    if (y > max) { max = y; }
                                    if (y < min) { min = y; minPos = i; }
                                }
                            }
                            // A minimum at index 120 is at 6 ms; with cursor 1 at 2 ms, the stored
                            // time is 4 ms. With a shift, both the index and x1Cursor move by it.
                            double amp = minPos * secPerSample;
                            amp = amp - x1Cursor;

                            // store the measure in the correct channel
                            double measureValue = CalcPercentageChange(selectedMeasure, shift_ms, measuresForRatioCalc, ch, amp);
                            // A channel without spikes is stored as NaN.
                            lock (ssLock)
                            {
                                if (!settings.ChannelsWithSpikes[ch]) { measureValue = double.NaN; }
                            }
                            measuresData.Add(ch, selectedMeasure, measureValue, med64Data.BlockInfo.TraceStartOffset.TotalSeconds);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the maximum between cursors 2 and 3 and stores its time minus the time of cursor
        /// 1, in ms.
        /// </summary>
        private void ComputeTimeOfAmplitudeAbsoluteMaximum(TypeMed64Data med64Data, ExtractSpikeMeasuresSettings settingsSnapshot, int selectedMeasure, CumulativeEPMeasuresData measuresData, double shift_ms,
            CumulativeEPMeasuresData measuresForRatioCalc)
        {
            double x1Cursor = 0.0;
            double x2Cursor = 0.0;
            double x3Cursor = 0.0;
            double msPerSample = med64Data.BlockInfo.SamplingFreq_Hz / (1000.0);
            double secPerSample = 1.0 / msPerSample; // 1 / (samples/ms) = ms/sample

            // loop over each channel to measure its area 
            for (int ch = 0; ch < med64Data.BlockInfo.NumChannels; ch++)
            {
                lock (dataLock)
                {
                    if (med64Data.BlockInfo.IsActiveChannel(ch))
                    {
                        x1Cursor = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(ch, 1) + shift_ms;
                        x2Cursor = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(ch, 2) + shift_ms;
                        x3Cursor = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(ch, 3) + shift_ms;
                        // Only cursors 1 and 2 are tested for NaN here; cursor 3 goes straight to
                        // the index conversion.
                        if (!double.IsNaN(x1Cursor) && !double.IsNaN(x2Cursor))
                        {
                            // convert the cursors to data set indices
                            int cursor1 = (int)Math.Floor(x1Cursor * msPerSample);
                            int cursor2 = (int)Math.Ceiling(x2Cursor * msPerSample);
                            int cursor3 = (int)Math.Ceiling(x3Cursor * msPerSample);
                            int dataSize = med64Data.DataMatrix.GetLength(0);
                            CheckIndexLimits(dataSize, ref cursor1, ref cursor2, ref cursor3);

                            // measure the amplitude
                            double y1 = med64Data.DataMatrix[cursor2, ch] * 1000; // convert to mV to match time cursors
                            double max = y1;
                            double min = y1;
                            int maxPos = cursor2;
                            // Ties keep the earliest maximum in the window from cursor2 up to
                            // cursor3 − 1.
                            for (int i = cursor2; (i < cursor3) && (i < dataSize); ++i)
                            {
                                double y = med64Data.DataMatrix[i, ch] * 1000; // convert to mV to match time cursors
                                if (!double.IsNaN(y))
                                {
                                    if (y > max) { max = y; maxPos = i; }
                                    if (y < min) { min = y; }
                                }
                            }
                            // A maximum at index 90 is at 4.5 ms; with cursor 1 at 2 ms, the
                            // stored time is 2.5 ms.
                            double amp = maxPos * secPerSample;
                            amp = amp - x1Cursor;

                            // store the measure in the correct channel
                            double measureValue = CalcPercentageChange(selectedMeasure, shift_ms, measuresForRatioCalc, ch, amp);
                            // A channel without spikes is stored as NaN.
                            lock (ssLock)
                            {
                                if (!settings.ChannelsWithSpikes[ch]) { measureValue = double.NaN; }
                            }
                            measuresData.Add(ch, selectedMeasure, measureValue, med64Data.BlockInfo.TraceStartOffset.TotalSeconds);  
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Interval between the maximum after cursor 2 and the maximum before it, each found with
        /// GetMaxMinBetweenCursors in its own half-open window.
        /// </summary>
        private void ComputeTimeOfAmplitudeMaxToMax(TypeMed64Data med64Data, ExtractSpikeMeasuresSettings settingsSnapshot, int selectedMeasure, CumulativeEPMeasuresData measuresData,
            double shift_ms, CumulativeEPMeasuresData measuresForRatioCalc)
        {
            double x1Cursor = 0.0;
            double x2Cursor = 0.0;
            double x3Cursor = 0.0;
            double msPerSample = med64Data.BlockInfo.SamplingFreq_Hz / (1000.0);
            double secPerSample = 1.0 / msPerSample; // 1 / (samples/ms) = ms/sample

            // loop over each channel to measure its area 
            for (int ch = 0; ch < med64Data.BlockInfo.NumChannels; ch++)
            {
                lock (dataLock)
                {
                    if (med64Data.BlockInfo.IsActiveChannel(ch))
                    {
                        x1Cursor = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(ch, 1) + shift_ms;
                        x2Cursor = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(ch, 2) + shift_ms;
                        x3Cursor = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(ch, 3) + shift_ms;
                        if (!double.IsNaN(x1Cursor) && !double.IsNaN(x2Cursor))
                        {
                            // convert the cursors to data set indices
                            int cursor1 = (int)Math.Floor(x1Cursor * msPerSample);
                            int cursor2 = (int)Math.Ceiling(x2Cursor * msPerSample);
                            int cursor3 = (int)Math.Ceiling(x3Cursor * msPerSample);
                            int dataSize = med64Data.DataMatrix.GetLength(0);
                            CheckIndexLimits(dataSize, ref cursor1, ref cursor2, ref cursor3);

                            // measure the amplitude
                            double neg_max, neg_min, pos_max, pos_min;
                            int neg_maxPos, neg_minPos, pos_maxPos, pos_minPos;
                            // First window: cursor1 up to cursor2 − 1. Second window: cursor2 up
                            // to cursor3 − 1.
                            GetMaxMinBetweenCursors(med64Data, ch, cursor1, cursor2, dataSize, out neg_max, out neg_maxPos, out neg_min, out neg_minPos);
                            GetMaxMinBetweenCursors(med64Data, ch, cursor2, cursor3, dataSize, out pos_max, out pos_maxPos, out pos_min, out pos_minPos);
                            // A maximum at index 140 (7 ms) after a maximum at index 60 (3 ms)
                            // gives 4 ms; the result is negative only if the earlier window's
                            // maximum is later in time, which the windows exclude.
                            double amp = pos_maxPos * secPerSample; // time of the maximum after the second cursor
                            amp = amp - neg_maxPos * secPerSample; // minus the time of the maximum before it

                            // store the measure in the correct channel
                            double measureValue = CalcPercentageChange(selectedMeasure, shift_ms, measuresForRatioCalc, ch, amp);
                            // A channel without spikes is stored as NaN.
                            lock (ssLock)
                            {
                                if (!settings.ChannelsWithSpikes[ch]) { measureValue = double.NaN; }
                            }
                            measuresData.Add(ch, selectedMeasure, measureValue, med64Data.BlockInfo.TraceStartOffset.TotalSeconds);  
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Interval from the minimum before cursor 2 to the maximum after it, with the same windows
        /// as the max-to-max measure.
        /// </summary>
        private void ComputeTimeOfAmplitudeMinToMax(TypeMed64Data med64Data, ExtractSpikeMeasuresSettings settingsSnapshot, int selectedMeasure, CumulativeEPMeasuresData measuresData,
            double shift_ms, CumulativeEPMeasuresData measuresForRatioCalc)
        {
            double x1Cursor = 0.0;
            double x2Cursor = 0.0;
            double x3Cursor = 0.0;
            double msPerSample = med64Data.BlockInfo.SamplingFreq_Hz / (1000.0);
            double secPerSample = 1.0 / msPerSample; // 1 / (samples/ms) = ms/sample

            // loop over each channel to measure its area 
            for (int ch = 0; ch < med64Data.BlockInfo.NumChannels; ch++)
            {
                lock (dataLock)
                {
                    if (med64Data.BlockInfo.IsActiveChannel(ch))
                    {
                        x1Cursor = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(ch, 1) + shift_ms;
                        x2Cursor = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(ch, 2) + shift_ms;
                        x3Cursor = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(ch, 3) + shift_ms;
                        if (!double.IsNaN(x1Cursor) && !double.IsNaN(x2Cursor))
                        {
                            // convert the cursors to data set indices
                            int cursor1 = (int)Math.Floor(x1Cursor * msPerSample);
                            int cursor2 = (int)Math.Ceiling(x2Cursor * msPerSample);
                            int cursor3 = (int)Math.Ceiling(x3Cursor * msPerSample);
                            int dataSize = med64Data.DataMatrix.GetLength(0);
                            CheckIndexLimits(dataSize, ref cursor1, ref cursor2, ref cursor3);

                            // measure the amplitude
                            double neg_max, neg_min, pos_max, pos_min;
                            int neg_maxPos, neg_minPos, pos_maxPos, pos_minPos;
                            GetMaxMinBetweenCursors(med64Data, ch, cursor1, cursor2, dataSize, out neg_max, out neg_maxPos, out neg_min, out neg_minPos);
                            GetMaxMinBetweenCursors(med64Data, ch, cursor2, cursor3, dataSize, out pos_max, out pos_maxPos, out pos_min, out pos_minPos);
                            // A minimum at index 50 (2.5 ms) and a maximum at index 130 (6.5 ms)
                            // give 4 ms.
                            double amp = pos_maxPos * secPerSample; // time of the maximum after the second cursor
                            amp = amp - neg_minPos * secPerSample; // minus the time of the minimum before it

                            // store the measure in the correct channel
                            double measureValue = CalcPercentageChange(selectedMeasure, shift_ms, measuresForRatioCalc, ch, amp);
                            lock (ssLock)
                            {
                                if (!settings.ChannelsWithSpikes[ch]) { measureValue = double.NaN; }
                            }
                            measuresData.Add(ch, selectedMeasure, measureValue, med64Data.BlockInfo.TraceStartOffset.TotalSeconds); 
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Interval from the minimum before cursor 2 to the minimum after it, with the same windows
        /// as the max-to-max measure.
        /// </summary>
        private void ComputeTimeOfAmplitudeMinToMin(TypeMed64Data med64Data, ExtractSpikeMeasuresSettings settingsSnapshot, int selectedMeasure, CumulativeEPMeasuresData measuresData,
            double shift_ms, CumulativeEPMeasuresData measuresForRatioCalc)
        {
            double x1Cursor = 0.0;
            double x2Cursor = 0.0;
            double x3Cursor = 0.0;
            double msPerSample = med64Data.BlockInfo.SamplingFreq_Hz / (1000.0);
            double secPerSample = 1.0 / msPerSample; // 1 / (samples/ms) = ms/sample

            // loop over each channel to measure its area 
            for (int ch = 0; ch < med64Data.BlockInfo.NumChannels; ch++)
            {
                lock (dataLock)
                {
                    if (med64Data.BlockInfo.IsActiveChannel(ch))
                    {
                        x1Cursor = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(ch, 1) + shift_ms;
                        x2Cursor = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(ch, 2) + shift_ms;
                        x3Cursor = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(ch, 3) + shift_ms;
                        if (!double.IsNaN(x1Cursor) && !double.IsNaN(x2Cursor))
                        {
                            // convert the cursors to data set indices
                            int cursor1 = (int)Math.Floor(x1Cursor * msPerSample);
                            int cursor2 = (int)Math.Ceiling(x2Cursor * msPerSample);
                            int cursor3 = (int)Math.Ceiling(x3Cursor * msPerSample);
                            int dataSize = med64Data.DataMatrix.GetLength(0);
                            CheckIndexLimits(dataSize, ref cursor1, ref cursor2, ref cursor3);

                            // measure the amplitude
                            double neg_max, neg_min, pos_max, pos_min;
                            int neg_maxPos, neg_minPos, pos_maxPos, pos_minPos;
                            GetMaxMinBetweenCursors(med64Data, ch, cursor1, cursor2, dataSize, out neg_max, out neg_maxPos, out neg_min, out neg_minPos);
                            GetMaxMinBetweenCursors(med64Data, ch, cursor2, cursor3, dataSize, out pos_max, out pos_maxPos, out pos_min, out pos_minPos);
                            // Minima at indexes 50 and 150 give (150 − 50) × 0.05 = 5 ms at 20000
                            // Hz.
                            double amp = pos_minPos * secPerSample; // time of the minimum after the second cursor
                            amp = amp - neg_minPos * secPerSample; // minus the time of the minimum before it

                            // store the measure in the correct channel
                            double measureValue = CalcPercentageChange(selectedMeasure, shift_ms, measuresForRatioCalc, ch, amp);
                            lock (ssLock)
                            {
                                if (!settings.ChannelsWithSpikes[ch]) { measureValue = double.NaN; }
                            }
                            measuresData.Add(ch, selectedMeasure, measureValue, med64Data.BlockInfo.TraceStartOffset.TotalSeconds); 
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Interval from the maximum before cursor 2 to the minimum after it, with the same windows
        /// as the max-to-max measure.
        /// </summary>
        private void ComputeTimeOfAmplitudeMaxToMin(TypeMed64Data med64Data, ExtractSpikeMeasuresSettings settingsSnapshot, int selectedMeasure, CumulativeEPMeasuresData measuresData,
            double shift_ms, CumulativeEPMeasuresData measuresForRatioCalc)
        {
            double x1Cursor = 0.0;
            double x2Cursor = 0.0;
            double x3Cursor = 0.0;
            double msPerSample = med64Data.BlockInfo.SamplingFreq_Hz / (1000.0);
            double secPerSample = 1.0 / msPerSample; // 1 / (samples/ms) = ms/sample

            // loop over each channel to measure its area 
            for (int ch = 0; ch < med64Data.BlockInfo.NumChannels; ch++)
            {
                lock (dataLock)
                {
                    if (med64Data.BlockInfo.IsActiveChannel(ch))
                    {
                        x1Cursor = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(ch, 1) + shift_ms;
                        x2Cursor = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(ch, 2) + shift_ms;
                        x3Cursor = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(ch, 3) + shift_ms;
                        if (!double.IsNaN(x1Cursor) && !double.IsNaN(x2Cursor))
                        {
                            // convert the cursors to data set indices
                            int cursor1 = (int)Math.Floor(x1Cursor * msPerSample);
                            int cursor2 = (int)Math.Ceiling(x2Cursor * msPerSample);
                            int cursor3 = (int)Math.Ceiling(x3Cursor * msPerSample);
                            int dataSize = med64Data.DataMatrix.GetLength(0);
                            CheckIndexLimits(dataSize, ref cursor1, ref cursor2, ref cursor3);

                            // measure the amplitude
                            double neg_max, neg_min, pos_max, pos_min;
                            int neg_maxPos, neg_minPos, pos_maxPos, pos_minPos;
                            GetMaxMinBetweenCursors(med64Data, ch, cursor1, cursor2, dataSize, out neg_max, out neg_maxPos, out neg_min, out neg_minPos);
                            GetMaxMinBetweenCursors(med64Data, ch, cursor2, cursor3, dataSize, out pos_max, out pos_maxPos, out pos_min, out pos_minPos);
                            // A maximum at index 60 and a minimum at index 100 give 2 ms at 20000
                            // Hz.
                            double amp = pos_minPos * secPerSample; // time of the minimum after the second cursor
                            amp = amp - neg_maxPos * secPerSample; // minus the time of the maximum before it

                            // store the measure in the correct channel
                            double measureValue = CalcPercentageChange(selectedMeasure, shift_ms, measuresForRatioCalc, ch, amp);
                            lock (ssLock)
                            {
                                if (!settings.ChannelsWithSpikes[ch]) { measureValue = double.NaN; }
                            }
                            measuresData.Add(ch, selectedMeasure, measureValue, med64Data.BlockInfo.TraceStartOffset.TotalSeconds); 
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scans the half-open window from the first cursor up to the second cursor − 1 and returns
        /// the largest and smallest values in mV with their indexes. Ties keep the earliest index,
        /// and NaN samples are skipped; if the first sample is NaN, the values stay NaN and both
        /// positions stay at the first cursor.
        /// </summary>
        private static void GetMaxMinBetweenCursors(TypeMed64Data med64Data, int channel, int cusor1, int cusor2, int dataSize, out double max, out int maxPos, out double min, out int minPos)
        {           
            max = med64Data.DataMatrix[cusor1, channel] * 1000; // convert to mV to match time cursors
            min = max;
            minPos = cusor1;
            maxPos = cusor1;
            for (int i = cusor1; (i < cusor2) && (i < dataSize); ++i)
            {
                double y = med64Data.DataMatrix[i, channel] * 1000; // convert to mV to match time cursors
                if (!double.IsNaN(y))
                {
                    if (y > max) { max = y; maxPos = i; }
                    if (y < min) { min = y; minPos = i; }
                }
            }
        }

        /// <summary>
        /// Finds the maximum between cursors 1 and 2, then the first later sample at or below half
        /// of it, and stores the time between them in ms; cursor 3 is clamped but does not bound
        /// either search.
        /// </summary>
        private void ComputeTimeFromMaximumToHalfMaximum(TypeMed64Data med64Data, ExtractSpikeMeasuresSettings settingsSnapshot, int selectedMeasure, CumulativeEPMeasuresData measuresData,
            double shift_ms, CumulativeEPMeasuresData measuresForRatioCalc)
        {
            double x1Cursor = 0.0;
            double x2Cursor = 0.0;
            double x3Cursor = 0.0;
            double msPerSample = med64Data.BlockInfo.SamplingFreq_Hz / (1000.0);
            double secPerSample = 1.0 / msPerSample; // 1 / (samples/ms) = ms/sample

            // loop over each channel to measure its area 
            for (int ch = 0; ch < med64Data.BlockInfo.NumChannels; ch++)
            {
                lock (dataLock)
                {
                    if (med64Data.BlockInfo.IsActiveChannel(ch))
                    {
                        x1Cursor = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(ch, 1) + shift_ms;
                        x2Cursor = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(ch, 2) + shift_ms;
                        x3Cursor = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(ch, 3) + shift_ms;
                        if (!double.IsNaN(x1Cursor) && !double.IsNaN(x2Cursor))
                        {
                            // convert the cursors to data set indices
                            int cursor1 = (int)Math.Floor(x1Cursor * msPerSample);
                            int cursor2 = (int)Math.Ceiling(x2Cursor * msPerSample);
                            int cursor3 = (int)Math.Ceiling(x3Cursor * msPerSample);
                            int dataSize = med64Data.DataMatrix.GetLength(0);
                            CheckIndexLimits(dataSize, ref cursor1, ref cursor2, ref cursor3);

                            // measure the amplitude
                            double y1 = med64Data.DataMatrix[cursor2, ch] * 1000; // convert to mV to match time cursors
                            double max = y1;
                            double min = y1;
                            int maxPos = cursor2;
                            for (int i = cursor1; (i < cursor2) && (i < dataSize); ++i)
                            {
                                double y = med64Data.DataMatrix[i, ch] * 1000; // convert to mV to match time cursors
                                if (!double.IsNaN(y))
                                {
                                    if (y > max) { max = y; maxPos = i; }
                                    if (y < min) { min = y; }
                                }
                            }

                            double valueAtMax = maxPos*secPerSample; // time at maximum
                            // The half level is half the signed maximum in mV; a maximum of 0.8 mV
                            // gives 0.4.
                            double halfMax = max / 2;
                            int yHalfPos = maxPos;

                            // The search stops before cursor2; if no sample drops to half the
                            // maximum by then, yHalfPos stays at maxPos and the result is 0.
                            for (int i = maxPos; (i < cursor2) && (i < dataSize); ++i)
                            {
                                double y = med64Data.DataMatrix[i, ch] * 1000; // convert to mV to match time cursors
                                if ((!double.IsNaN(y)) && (y <= halfMax)) { yHalfPos = i; break; }
                            }

                            double valueAtHalfMax = yHalfPos * secPerSample;
                            // A maximum at index 60 with the first sample at or below half at
                            // index 68 gives (68 − 60) × 0.05 = 0.4 ms.
                            double amp = valueAtHalfMax - valueAtMax;
                           
                            // store the measure in the correct channel
                            double measureValue = CalcPercentageChange(selectedMeasure, shift_ms, measuresForRatioCalc, ch, amp);
                            // A channel without spikes is stored as NaN.
                            lock (ssLock)
                            {
                                if (!settings.ChannelsWithSpikes[ch]) { measureValue = double.NaN; }
                            }
                            measuresData.Add(ch, selectedMeasure, measureValue, med64Data.BlockInfo.TraceStartOffset.TotalSeconds); 
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the minimum between cursors 1 and 2, then the first later sample at or above half
        /// of it, and stores the time between them in ms; cursor 3 is clamped but does not bound
        /// either search.
        /// </summary>
        private void ComputeTimeFromMinimumToHalfMinimum(TypeMed64Data med64Data, ExtractSpikeMeasuresSettings settingsSnapshot, int selectedMeasure, CumulativeEPMeasuresData measuresData,
            double shift_ms, CumulativeEPMeasuresData measuresForRatioCalc)
        {
            double x1Cursor = 0.0;
            double x2Cursor = 0.0;
            double x3Cursor = 0.0;
            double msPerSample = med64Data.BlockInfo.SamplingFreq_Hz / (1000.0);
            double secPerSample = 1.0 / msPerSample; // 1 / (samples/ms) = ms/sample

            // loop over each channel to measure its area 
            for (int ch = 0; ch < med64Data.BlockInfo.NumChannels; ch++)
            {
                lock (dataLock)
                {
                    if (med64Data.BlockInfo.IsActiveChannel(ch))
                    {
                        x1Cursor = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(ch, 1) + shift_ms;
                        x2Cursor = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(ch, 2) + shift_ms;
                        x3Cursor = settingsSnapshot.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(ch, 3) + shift_ms;
                        if (!double.IsNaN(x1Cursor) && !double.IsNaN(x2Cursor))
                        {
                            // convert the cursors to data set indices
                            int cursor1 = (int)Math.Floor(x1Cursor * msPerSample);
                            int cursor2 = (int)Math.Ceiling(x2Cursor * msPerSample);
                            int cursor3 = (int)Math.Ceiling(x3Cursor * msPerSample);
                            int dataSize = med64Data.DataMatrix.GetLength(0);
                            CheckIndexLimits(dataSize, ref cursor1, ref cursor2, ref cursor3);

                            // measure the amplitude
                            double y1 = med64Data.DataMatrix[cursor2, ch] * 1000; // convert to mV to match time cursors
                            double max = y1;
                            double min = y1;
                            int minPos = cursor2;
                            for (int i = cursor1; (i < cursor2) && (i < dataSize); ++i)
                            {
                                double y = med64Data.DataMatrix[i, ch] * 1000; // convert to mV to match time cursors
                                if (!double.IsNaN(y))
                                {
                                    if (y > max) { max = y; }
                                    if (y < min) { min = y; minPos = i; }
                                }
                            }

                            double valueAtMin = minPos * secPerSample; // time at minimum
                            // The half level is half the signed minimum: −1.0 mV gives −0.5.
                            double halfMin = min / 2;
                            int yHalfPos = minPos;

                            // The search stops before cursor2; with no sample rising to half the
                            // minimum, the result is 0.
                            for (int i = minPos; (i < cursor2) && (i < dataSize); ++i)
                            {
                                double y = med64Data.DataMatrix[i, ch] * 1000; // convert to mV to match time cursors
                                if ((!double.IsNaN(y)) && (y >= halfMin)) { yHalfPos = i; break; }
                            }

                            double valueAtHalfMin = yHalfPos * secPerSample;
                            // A minimum at index 50 with the first sample at or above −0.5 mV at
                            // index 58 gives 0.4 ms.
                            double amp = valueAtHalfMin - valueAtMin;

                            // store the measure in the correct channel
                            double measureValue = CalcPercentageChange(selectedMeasure, shift_ms, measuresForRatioCalc, ch, amp);
                            // A channel without spikes is stored as NaN.
                            lock (ssLock)
                            {
                                if (!settings.ChannelsWithSpikes[ch]) { measureValue = double.NaN; }
                            }
                            measuresData.Add(ch, selectedMeasure, measureValue, med64Data.BlockInfo.TraceStartOffset.TotalSeconds);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the value unchanged unless a shift and a ratio store are both given. In that
        /// case it reads the latest value for the channel and measure from the ratio store,
        /// overwrites that entry with the percentage change from the earlier value to the shifted
        /// value, and returns the reverse change relative to the shifted value. The ratio store
        /// must already hold at least one value for that channel and measure.
        /// </summary>
        private static double CalcPercentageChange(int selectedMeasure, double shift_ms, CumulativeEPMeasuresData measuresForRatioCalc, int channel, double measureValue)
        {
            // store this PPR measurement for subsequent PPR ratio calculation
            double measureToReturn = measureValue;

            if ((shift_ms != 0) && (measuresForRatioCalc != null))
            {
                // ppr version
                double pprMeasurement = measureValue;
                // The latest entry is the one the primary call has just added for this trace.
                int indOfMostRecent = measuresForRatioCalc.Measures[channel][selectedMeasure].Length - 1;
                double previousMeasurement = measuresForRatioCalc.Measures[channel][selectedMeasure][indOfMostRecent];
                // Earlier value 2.0 and shifted value 1.5 give 100 × (1.5 − 2.0) / 2.0 = −25 %; an
                // earlier value of 0 gives NaN.
                measureToReturn = (previousMeasurement != 0)
                    ? (100 * (pprMeasurement - previousMeasurement) / previousMeasurement)
                    : (double.NaN);

                // overwrite the previously written 'basic measurement' value with the new percentage change value
                measuresForRatioCalc.Measures[channel][selectedMeasure][indOfMostRecent] = measureToReturn;

                // convert from units into [%]
                double inverseVal = (pprMeasurement != 0) ? ( (100 * (previousMeasurement - pprMeasurement)) / pprMeasurement) : ( double.NaN);
                // The same pair gives 100 × (2.0 − 1.5) / 1.5 = 33.3 % for the shifted store; a
                // shifted value of 0 gives NaN.
                measureToReturn = inverseVal;
            }
            return measureToReturn;
        }

        /// <summary>
        /// Checks the ranges of cursor1 and 2 to ensure they are not outside the bounds of
        /// data array size and do not overlap as the ComputeSlopeWithLinearFit uses a LinearFit which will
        /// throw an error if there is not a range of data points in the measurement
        /// </summary>
        /// <param name="dataSize">the size of the data to compare cursor measurements against</param>
        /// <param name="cursor1">the begin cursor</param>
        /// <param name="cursor2">the end cursor</param>
        private void CheckIndexLimits(int dataSize, ref int cursor1, ref int cursor2)
        {
            // handle the cursors go off the graph
            if (dataSize < 2) { throw PDebug.Ex(this, "dataSize is too short"); }
                // Arrays shorter than 2 samples throw. Afterwards 0 ≤ cursor1 ≤ dataSize − 2 and
                // cursor1 < cursor2 ≤ dataSize − 1: with dataSize 100, cursor1 −5 becomes 0,
                // cursor1 120 becomes 98, cursor2 150 becomes 99, and cursor1 98 with cursor2 90
                // makes cursor2 99.
                if (cursor1 < 0) { cursor1 = 0; }
                if (cursor2 < 0) { cursor2 = 0; }
                if (cursor1 >= dataSize - 1) { cursor1 = dataSize - 2; }
                if (cursor2 >= dataSize) { cursor2 = dataSize - 1; }

            //handling values for custom settings where the begin cursor is equal to or greater than the end cursor
                if (cursor1 >= cursor2) { cursor2 = cursor1 + 1; }            
        }

        /// <summary>
        /// Arrays shorter than 3 samples throw. Each cursor is clamped to leave room for the ones
        /// after it, then pushed forward so that cursor1 &lt; cursor2 &lt; cursor3 ≤ dataSize − 1:
        /// with dataSize 100, cursors 99, 99 and 99 become 97, 98 and 99, and 10, 5 and 5 become
        /// 10, 11 and 12.
        /// </summary>
        private void CheckIndexLimits(int dataSize, ref int cursor1, ref int cursor2, ref int cursor3)
        {
            // handle the cursors go off the graph
            if (dataSize < 3) { throw PDebug.Ex(this, "dataSize is too short"); }
                if (cursor1 < 0) { cursor1 = 0; }
                if (cursor2 < 0) { cursor2 = 0; }
                if (cursor3 < 0) { cursor3 = 0; }

                if (cursor1 >= dataSize - 2) { cursor1 = dataSize - 3; }
                if (cursor2 >= dataSize - 1) { cursor2 = dataSize - 2; }
                if (cursor3 >= dataSize ) { cursor3 = dataSize - 1; }

            //handling values for custom settings where the begin cursor is equal to or greater than the end cursor
                if (cursor1 >= cursor2) { cursor2 = cursor1 + 1; }
                if (cursor2 >= cursor3) { cursor3 = cursor2 + 1; }
        }

        /// <summary>
        /// Scans from kStart to kEnd with both ends included, on raw values, skipping NaN; ties
        /// keep the earliest index. A sample can replace the minimum only if it did not just become
        /// the new maximum, and both start at kStart.
        /// </summary>
        private void FindMinMax(double[,] data, int channel, int kStart, int kEnd,
                                out double min, out double max, out int minIndex, out int maxIndex)
        {
            min = data[kStart, channel];
            max = min;
            minIndex = kStart;
            maxIndex = kStart;
            double temp;
            for (int k = kStart; k <= kEnd; k++)
            {
                temp = data[k, channel];
                if (!double.IsNaN(temp))
                {
                    if (temp > max)
                    {
                        max = temp;
                        maxIndex = k;
                    }
                    else if (temp < min)
                    {
                        min = temp;
                        minIndex = k;
                    }
                }
            }
        }

        /// <summary>
        /// Finds the index of a certain percentage up the leading edge, either towards the max or
        /// the min depending on the order of the max and min indices.
        /// If no point reaches the level, the index midway between minIndex and maxIndex is returned.
        /// </summary>
        /// <param name="minIndex"> index to the minimum of the signal </param>
        /// <param name="maxIndex"> index to the maximum of the signal </param>
        /// <param name="percentIndex"> index to the array elements to use in computing a slope </param>
        private void FindPercent(double[,] data, int channel, int minIndex, int maxIndex,
                                 double percent, out int percentIndex)
        {
            // For percent 10 with a minimum of −1.0 and a maximum of 0.2, the level measured from
            // the maximum is 0.9 × 1.2 − 1.0 = 0.08, and the level from the minimum is 0.1 × 1.2 −
            // 1.0 = −0.88.
            double valuePercentFromMax = ((100 - percent)/100)
                                       * (data[maxIndex, channel] - data[minIndex, channel])
                                       + data[minIndex, channel];
            double valuePercentFromMin = (percent/100)
                                       * (data[maxIndex, channel] - data[minIndex, channel])
                                       + data[minIndex, channel];
            double temp;
            // When the minimum comes first, the scan runs forward to the first sample at or above
            // the level set by (100 − percent), so percent 10 finds the 90 % point of the rise and
            // percent 90 finds the 10 % point.
            if (minIndex < maxIndex)
            {
                for (int k = minIndex; k <= maxIndex; k++)
                {
                    temp = data[k, channel];
                    if (temp >= valuePercentFromMax)
                    {
                        percentIndex = k;
                        return;
                    }
                }
            }
            else
            {
                // When the maximum comes first, the scan runs forward to the first sample at or
                // below the level set by percent above the minimum, so percent 10 finds the point
                // 10 % of the range above the minimum.
                for (int k = maxIndex; k <= minIndex; k++)
                {
                    temp = data[k, channel];
                    if (temp <= valuePercentFromMin)
                    {
                        percentIndex = k;
                        return;
                    }
                }
            }
            // Midpoint fallback when no sample reaches the level: indexes 50 and 70 give 60.
            percentIndex = (maxIndex + minIndex) / 2;
        }

        /// <summary>
        /// Takes a Med64Data object and indexes into the datamatrix container for the 
        /// member DataMatrix, ch_my = channel.  Searches the datamatrix for the left 
        /// most value of the identified channel from cursor1 to cursor2 that obtains
        /// the maximum value.  Sets the variable parameters passed in with the value
        /// and the position of that maximum.
        /// </summary>
        /// <param name="med64Data">object to take data from</param>
        /// <param name="channel">ch_my in question</param>
        /// <param name="cursor1">datum</param>
        /// <param name="cursor2">endpoint</param>
        /// <param name="max">max value from the range [cursor1, cursor2]</param>
        /// <param name="maxPos">position of the max value from the range [cursor1, cursor2]</param>
        private static void GetMax(TypeMed64Data med64Data, int channel, int cursor1, int cursor2, out double max, out int maxPos)
        {
            // Searches cursor1 to cursor2 with both ends included, in mV, skipping NaN; ties keep
            // the earliest index, and with no larger sample the result is the value at cursor1.
            maxPos = cursor1;
            max = med64Data.DataMatrix[cursor1, channel] * 1000.0; // convert to mV to match time cursors
            for (int i = cursor1 + 1; i <= cursor2; ++i)
            {
                double y = med64Data.DataMatrix[i, channel] * 1000.0; // convert to mV to match time cursors
                if (!double.IsNaN(y))
                {
                    if (y > max)
                    {
                        max = y;
                        maxPos = i;
                    }
                }
            }
        }

        #endregion

        #region iChartable members

        /// <summary>
        /// Drops both measure stores under dataLock, so the next measured trace recreates them with
        /// the current channel and measure counts. Also empties the display fifo, the captured list
        /// and the stimulation steps, and clears the marker-move flag. The averaging fifo,
        /// spikeList and traceNumber are left as they are.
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

            // A null return tells the caller that the node raised no error while starting.
            return null;
        }

        /// <summary>
        /// Runs the same reset as a start from stop and clears the marker-move flag once more.
        /// </summary>
        public override string InitOnRecordFromStop()
        {
            InitOnStartFromStop();
            moveLastMarker = false;

            return null;
        }

        /// <summary>
        /// Performs the same reset as InitOnStartFromStop for a single forward step from stop.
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
        /// Returns the live store object taken under dataLock; measures added later still show up
        /// in it, so callers reading it over time should hold dataLock.
        /// </summary>
        public CumulativeEPMeasuresData MeasuresData_ref
        {
            get
            {
                CumulativeEPMeasuresData tmpMeasuresData;
                lock (dataLock) { tmpMeasuresData = measuresData; }
                return tmpMeasuresData;
            }
        }

        /// <summary>
        /// Same as MeasuresData_ref for the shifted store, which is null until a nonzero shift has
        /// been measured.
        /// </summary>
        public CumulativeEPMeasuresData ShiftedMeasuresData_ref
        {
            get
            {
                CumulativeEPMeasuresData tmpShiftedMeasuresData;
                lock (dataLock) { tmpShiftedMeasuresData = shiftedMeasuresData; }
                return tmpShiftedMeasuresData;
            }
        }

        /// <summary>
        /// Returns the display fifo object itself, which DisplayEPMeasures keeps changing under
        /// dataLock.
        /// </summary>
        public Med64DataFifo Med64DataFifo_ref
        { 
            get 
            {
                Med64DataFifo tmpMed64DataFifo;
                lock (dataLock) { tmpMed64DataFifo = med64DataFifo; }
                return tmpMed64DataFifo;
            } 
       }

        /// <summary>
        /// Returns a clone made under dataLock, so the caller gets the contents as they were at
        /// that moment.
        /// </summary>
        public Med64DataFifo Med64DataFifo_cpy
        {
            get
            {
                Med64DataFifo tmpMed64DataFifo;
                lock (dataLock) { tmpMed64DataFifo = med64DataFifo.Clone(); }
                return tmpMed64DataFifo;
            }
        }

        /// <summary>
        /// Loads the settings from the open file
        /// </summary>
        /// <param name="tr">stream from file</param>
        public override void ReadSettingsFromXml(XmlTextReader tr)
        {
            // Read under ssLock so that no packet handling sees half-loaded settings.
            lock (ssLock)
            {
                settings.ReadFromXml(tr);
            }
        }

        /// <summary>
        /// Saves the ch_my settings to file
        /// </summary>
        /// <param name="sw">stream to the file</param>
        public override void SaveSettingsToStream(StreamWriter sw)
        {
            // Written under ssLock so the saved settings come from one consistent state.
            lock (ssLock)
            {
                settings.SaveToStream(sw);
            }
        }

        /// <summary>
        /// Method to move a pm to a new position in the time domain.  This can be triggered
        /// via the user dragging the boundary between cells or via the dropping a stims onto an
        /// existing ch_my.
        /// </summary>
        /// <param name="prevTime_secs">to locate the indx</param>
        /// <param name="newTime_secs">new time "in the timeline"</param>
        /// <param name="channel">to locate the indx</param>
        /// <param name="measure">to locate the indx</param>
        /// <param name="indexOfMark">to locate the indx</param>
        public void MovePhaseMarker(double prevTime_secs, double newTime_secs, int channel, int measure, int indexOfMark)
        {
            // Only indexOfMark and newTime_secs are used; the index must be valid in the
            // protocol's marker list, or the list indexer throws.
            protocol.PhaseMarkersList.List[indexOfMark].TimeStamp_secs = newTime_secs;
            // After the marker moves, the protocol displays are refreshed and a dirty packet is
            // sent, so downstream nodes rebuild with the new time.
            protocol.UpdateDisplays();
            UpdateDownstreamTarget(true);
        }

        /// <summary>
        /// Refreshes the node's display
        /// </summary>
        public override void UpdateDisplay()
        {
            // Only refreshes the node UI; no data changes.
            iNodeUi.UpdateDisplay();
        }

        /// <summary>
        /// Determines whether to send a dirty packed or a regular send packet
        /// </summary>
        /// <param name="dirty">flag as to whether the data on disk has been marked as
        /// current or not
        /// </param>
        public override void UpdateDownstreamTarget(bool dirty)
        {
            // A dirty packet also clears the marker-move flag; the plain packet leaves it as it
            // is.
            if (dirty) { SendDirtyPacket(); }
            else { SendPacket(); }
        }

        /// <summary>
        /// To allow others in the graph to communicate data as desired
        /// </summary>
        public void SendPacket()
        {
            // Sends nothing until a trace has been measured, since the stores, the snapshot, the
            // marker list and the last trace must all exist.
            lock (ssLock)
            {
                if ((measuresData == null) || (snapshotSettings == null) || (settings.PhaseMarkersList == null) || (med64Data == null)) { return; }
            }
            
            lock (dataLock)
            {
                // Reuses the last measured trace's block info and channel flags with the live
                // marker list, and marks the packet as not dirty.
                typeMeasuresData = new TypeCumulativeEPMeasuresData(measuresData, shiftedMeasuresData, snapshotSettings.ConvertToEPSettings(), settings.PhaseMarkersList,
                    med64Data.BlockInfo.SessionStartTime, med64Data.BlockInfo.StorageNamePrefix, tmpActiveChannels, traceStimParadigms, false);
            }

            DataPacketEventArgs dpack = new DataPacketEventArgs(typeMeasuresData);
            FirePacketReady(dpack);
        }

        public void SendDirtyPacket()
        {
            lock (ssLock)
            {
                // Same guard as SendPacket: nothing is sent before the first measured trace.
                if ((measuresData == null) || (snapshotSettings == null) || (settings.PhaseMarkersList == null) || (med64Data == null)) { return; }
            }

            // Cleared before the packet is built, so a pending move is not applied to later
            // traces.
            moveLastMarker = false;

            lock (dataLock)
            {
                // Same payload as SendPacket, but with the dirty flag set to true.
                typeMeasuresData = new TypeCumulativeEPMeasuresData(measuresData, shiftedMeasuresData, snapshotSettings.ConvertToEPSettings(), settings.PhaseMarkersList,
                    med64Data.BlockInfo.SessionStartTime, med64Data.BlockInfo.StorageNamePrefix, tmpActiveChannels, traceStimParadigms, true);
            }

            DataPacketEventArgs dpack = new DataPacketEventArgs(typeMeasuresData);
            FirePacketReady(dpack);
        }

        public ProtocolSettings ProtocolSettings
        {
            get
            {
                // Exposes the protocol's settings object directly.
                return protocol.settings;
            }
        }

        public override void MarkPhase(string phaseName)
        {
            lock (ssLock)
            {
                // Only raises NewMarker in the settings under ssLock; the name passed in is not
                // stored here.
                settings.NewMarker = true;
            }
        }

        protected override void CleanupOnStop()
        {
            // Restarts trace numbering, which the converter advances by reference, so the next run
            // counts from zero.
            traceNumber = 0;
        }

        #endregion
    }
}
