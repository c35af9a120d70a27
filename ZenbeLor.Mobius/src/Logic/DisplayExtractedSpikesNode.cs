/*
 * Buffers incoming raw and spike data blocks for a spike display node and tells its UI when to
 * redraw. ReceiveDataPacket runs on the data engine thread: it clones the settings under ssLock,
 * then ProcessPacket sends each packet by type into a FIFO of raw blocks or of spike blocks, or
 * keeps it as the latest frequency data, before calling the UI's UpdateDisplay. Two locks split
 * the shared state: ssLock guards settings, dataLock guards the buffers and flags, and the UI
 * reads the FIFOs and cluster means through properties that take dataLock. InitOnStartFromStop
 * empties everything before a run, and MovePhaseMarker moves a phase marker on the protocol's
 * list from a UI request.
 */
using System;
using System.Xml;

using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Mobius.PlugInServices;

namespace ZenbeLor.Mobius.Logic
{
	/// <summary>
	/// A plug-in node whose purpose is to display extracted spikes on a graph.
	/// </summary>
    public class DisplayExtractedSpikesNode : BaseConsumerNode
    {
        /// <summary>
        /// Flag.  True indicates that the Med64Data buffer is full.
        /// </summary>
        private bool med64DataPresent = false;
        /// <summary>
        /// Flag.  True indicates that the SpikeData buffer is full.
        /// </summary>
        private bool spikeDataPresent = false;

        /// <summary>
        /// Buffer.  Stores the most recent Med64Data.
        /// </summary>
        private TypeMed64Data med64Data;
        /// <summary>
        /// Buffer.  Stores the most recent SpikeData.
        /// </summary>
        private TypeSpikeData spikeData;
        /// <summary>
        /// Buffer.  Stores the most recent ClusterMeans.
        /// </summary>
        private TypeClusterMeans clusterMeans;
        /// <summary>
        /// Buffer.  Stores the most recent FrequencyData.
        /// </summary>
        private TypeCumulativeSpikeFrequencyData frequencyData;

        /// <summary>
        /// Locks bufffers and state variables that communicate between the Logic and the UserInterface.
        /// </summary>
        public Object dataLock = new Object();

        /// <summary>
        /// Fifo to hold the series of MEDBlocks from which the display is calculated
        /// </summary>
        private Med64DataFifo med64DataFifo = new Med64DataFifo();

        /// <summary>
        /// Fifo to hold the series of SpikeBlocks from which the display is calculated
        /// </summary>
        private SpikeDataFifo spikeDataFifo = new SpikeDataFifo();

        /// <summary>
        /// Object used for the Nudge scheme.  It makes sure the nudge thread doesn't grap a reference to the
        /// dataToSendArray before it's been updated.
        /// </summary>
		public Object ssLock = new object();

		/// <summary>
		/// The object to store node setting settings.
		/// Used to save and load the protocol.
		/// </summary>
		public DisplayExtractedSpikesSettings settings = new DisplayExtractedSpikesSettings();

        #region Constructors

        /// <summary>
        /// Represents a node used to display extracted spike waveforms.
        /// </summary>
		/// <param name="node">The Protocol Frame node that is "hosting" this plug-in.</param>
		/// <param name="protocol">The protocol object.</param>
		public DisplayExtractedSpikesNode(Node node, Protocol protocol) : base(node, protocol)
        {
			// The settings are pointed at the protocol's own phase marker list object, not a copy,
			// and the write is done under ssLock, the lock that guards settings everywhere in this
			// class.
			lock (ssLock)
			{
                settings.PhaseMarkersList = protocol.PhaseMarkersList;
			}
		}        
        #endregion Constructors

        #region Plug-in node implementation
		/// <summary>
		/// Retrieves snapshot data from the upstream host.  This method is
		/// called on the thread of the DataEngine.  Providers of SnapshotData must call
		/// DataEngine.NeedToSnapshot when they need the data, and then check
		/// DataEngineEvent.SnapshotAvailable to see when it's available.
		/// </summary>
		/// <remarks>
		/// This method may also be called if the test engine has been started or resumed
        /// in runDataDisplayOn mode AND a drop in sampling rate has been detected in the
        /// PP.  P1.7.0
		/// In this case, initSnapshotOk = false.  This method should zero out any plot data
		/// or increment the fileIndex so that when the new presample data comes in it starts
		/// with a fresh plot that doesn't connect to the old data.
		/// </remarks>
        /// <param name="sender">The object sending the message.</param>
        /// <param name="dpea">The packet of data.</param>
		public override void ReceiveDataPacket(object sender, DataPacketEventArgs dpea)
		{
            // A null packet is dropped quietly, before any lock is taken.
            if (dpea == null) return;  // P1.0.4

            DisplayExtractedSpikesSettings snapshotSettings;
            // The clone is a snapshot: the rest of this packet is processed with it, so a settings
            // change made during processing only affects the next packet.
            lock (ssLock)
			{
				snapshotSettings = (DisplayExtractedSpikesSettings) this.settings.Clone();
            }

            this.ProcessPacket(dpea, snapshotSettings);
		}

		/// <summary>
		/// Processes the packet and displays the latest data and calculates the latest cumulative displays.
		/// Storage for the data being displayed is contained within this class.
		/// </summary>
        /// <param name="dpea">Packet of data.</param>
		/// <param name="snapshotSettings">The settings associated with this packet.</param>
		private void ProcessPacket(DataPacketEventArgs dpea, DisplayExtractedSpikesSettings snapshotSettings)
        {
            // Each data type has its own buffer; the sorted form carries both spike data and
            // cluster means and is the only path that sets clusterMeans, and any other type throws
            // before the display is touched.
            if (dpea.Data is TypeMed64Data)
            {
                this.med64Data = (TypeMed64Data)dpea.Data;
                this.med64DataPresent = true;
                this.UpdateMEDBlockFIFO(snapshotSettings);
            }
            else if (dpea.Data is TypeSpikeData)
            {
                this.spikeData = (TypeSpikeData)dpea.Data;
                this.spikeDataPresent = true;
                this.UpdateSpikeBlockFIFO(snapshotSettings);
                // ActiveChannels_cpy is written to the live settings, not to the snapshot, so it
                // reaches processing through the next packet's clone.
                lock (this.ssLock)
                {
                    this.settings.ActiveChannels_cpy = spikeData.BlockInfo.ActiveChannels_cpy;
                }
            }
            else if (dpea.Data is TypeSortedSpikeData)
            {
                // This branch holds dataLock while UpdateSpikeBlockFIFO takes dataLock again;
                // Monitor locks are re-entrant on the same thread, so this does not block.
                lock (this.dataLock)
                {
                    TypeSortedSpikeData sortedSpike = (TypeSortedSpikeData)dpea.Data;
                    spikeData = (TypeSpikeData)sortedSpike.SpikeData;
                    clusterMeans = (TypeClusterMeans)sortedSpike.ClusterMeans;
                    this.spikeDataPresent = true;
                    this.UpdateSpikeBlockFIFO(snapshotSettings);
                    // ssLock is taken here while dataLock is held, so code that needs both must
                    // take them in the same order to avoid a deadlock.
                    lock (this.ssLock)
                    {
                        this.settings.ActiveChannels_cpy = spikeData.BlockInfo.ActiveChannels_cpy;
                    }
                }
            }
            else if (dpea.Data is TypeCumulativeSpikeFrequencyData)
            {
                lock (this.dataLock)
                {
                    this.frequencyData = (TypeCumulativeSpikeFrequencyData)dpea.Data;
                }
            }
            else
                throw PDebug.Ex(this, "Data type mismatch");


            // The display is asked to redraw while the present flags are still true; they are
            // cleared just after, so they read true only during this call.
            this.iNodeUi.UpdateDisplay();

 
            // An exception thrown above skips this reset and leaves the flags set.
            lock (this.dataLock)
            {
                this.med64DataPresent = false;
                this.spikeDataPresent = false;
            }
		}

		/// <summary>
        /// Maintains the FIFO that contains the series MEDBlocks from which the display is calculated
        /// Encapsulates certain logic having to do with start of trace so that the right thing happens with the plot and 
        /// with the file index.
		/// </summary>
		/// <param name="snapshotSettings">The settings associated with the current packet.</param>
		private void UpdateMEDBlockFIFO(DisplayExtractedSpikesSettings snapshotSettings)
		{
            int capacityOfFIFO;
            
            // Clearing, resizing and adding all happen under one lock, so the UI never reads the
            // FIFO partway through these steps.
            lock (this.dataLock)
			{
                // Handle the start of trace condition
                if (med64Data.BlockInfo.IsFirstBlockOfTrace)
                {
					// A new trace starts from an empty FIFO, so blocks from the earlier trace are
					// not drawn next to it.
					med64DataFifo.Clear();
                }

                // Here we calculate the required size of the fifo to accumulate for plotting
                if (snapshotSettings.TraceDuration_ms == -1)  // infinity
                {
                    capacityOfFIFO = 1; // remember just 1 MEDBlock to display
                }
                else
                {
                    // Integer division by 500: a TraceDuration_ms of 2000 gives a capacity of 4,
                    // and 1250 gives 2.
                    capacityOfFIFO = snapshotSettings.TraceDuration_ms / 500;
                }

                // If FIFO size has changed, then respond to the change by clearing the FIFO
                if (med64DataFifo.Size != capacityOfFIFO)
                {
    				// Clear runs before the new Size is set, so a change of capacity drops every
    				// held block.
    				med64DataFifo.Clear();
					med64DataFifo.Size = capacityOfFIFO;
                }

                // Add only if the block is not already in the FIFO
                if (!med64DataFifo.BlockIsInFifo(med64Data))
                {
                    // Backward blocks go to the front and both forward kinds to the back, keeping
                    // the FIFO in time order; a block already held is skipped, so a repeated
                    // packet is not added twice.
                    switch (med64Data.BlockInfo.TypeOfBlock)
                    {
                        case DataBlockInfo.BlockType.Backward:
                            med64DataFifo.AddToStart(med64Data);
                            break;
                        case DataBlockInfo.BlockType.ForwardNew:
                        case DataBlockInfo.BlockType.ForwardOld:
                            med64DataFifo.AddToEnd(med64Data);
                            break;
                        default:
                            // The exception leaves the lock and ProcessPacket, so UpdateDisplay is
                            // not called for this packet.
                            throw PDebug.Ex(this, "Invalid block type");
                    }
                }
            } // end lock
		}

		/// <summary>
        /// Maintains the FIFO that contains the series SpikeBlocks from which the display is calculated
        /// Encapsulates certain logic having to do with start of trace so that the right thing happens with the plot and 
        /// with the file index.
		/// </summary>
		/// <param name="snapshotSettings">The settings associated with the current packet.</param>
		private void UpdateSpikeBlockFIFO(DisplayExtractedSpikesSettings snapshotSettings)
		{
            int capacityOfFIFO;
            
            lock (this.dataLock)
			{
                // Handle the start of trace condition
                if (spikeData.BlockInfo.IsFirstBlockOfTrace)
                {
					// Same start-of-trace rule as the raw block FIFO: the first block of a trace
					// drops everything held before it.
					spikeDataFifo.Clear();
                }

                // Here we calculate the required size of the fifo to accumulate for plotting
                if (snapshotSettings.TraceDuration_ms == -1)  // infinity
                {
                    capacityOfFIFO = 1; // remember just 1 MEDBlock to display
                }
                else
                {
                    // Same capacity rule as UpdateMEDBlockFIFO, so the two FIFOs hold the same
                    // number of blocks for a given trace duration.
                    capacityOfFIFO = snapshotSettings.TraceDuration_ms / 500;
                }

                // If FIFO size has changed, or number of clusters has changed, then respond by clearing the FIFO
                if (spikeDataFifo.Size != capacityOfFIFO || spikeData.HasNewClusters)
                {
    				// A block with HasNewClusters also empties the FIFO, so blocks held from
    				// before the cluster change are dropped.
    				spikeDataFifo.Clear();
					spikeDataFifo.Size = capacityOfFIFO;
                }

                // Add only if the block is not already in the FIFO
                if (!spikeDataFifo.BlockIsInFifo(spikeData))
                {
                    switch (spikeData.BlockInfo.TypeOfBlock)
                    {
                        case DataBlockInfo.BlockType.Backward:
                            // Ordering matches the raw FIFO: backward blocks are prepended,
                            // forward blocks appended.
                            spikeDataFifo.AddToStart(spikeData);
                            break;
                        case DataBlockInfo.BlockType.ForwardNew:
                        case DataBlockInfo.BlockType.ForwardOld:
                            spikeDataFifo.AddToEnd(spikeData);
                            break;
                        default:
                            throw PDebug.Ex(this, "Invalid block type");
                    }
                }
            } // end lock
		}

        /// <summary>
        /// Return the devkit protocol settings for this run.
        /// For use by the UI.
        /// </summary>
        public ProtocolSettings ProtocolSettings
        {
            get 
            {
                // No need to lock; the protocol settings should be done by now.
                return this.protocol.settings;
            }
        }

        /// <summary>
        /// Returns the Med64DataFifo that holds the series of blocks to be plotted in the waveformx graph.
        /// </summary>
        public Med64DataFifo Med64DataFifo
        {
            get 
            {
                Med64DataFifo fifo;
                // The lock only covers reading the field; the caller gets the live FIFO that the
                // data thread keeps clearing and filling, so reading its contents consistently
                // means holding the public dataLock.
                lock (this.dataLock)
                {
                    fifo = this.med64DataFifo;
                }
                return fifo;
            }
        }

        /// <summary>
        /// Returns the SpikeDataFifo that holds the series of blocks to be plotted in the waveformx graph.
        /// </summary>
        public SpikeDataFifo SpikeDataFifo
        {
            get 
            {
                SpikeDataFifo fifo;
                // Same rule as Med64DataFifo: the returned object is the live spike FIFO, not a
                // copy.
                lock (this.dataLock)
                {
                    fifo = this.spikeDataFifo;
                }
                return fifo;
            }
        }

		/// <summary>
		/// Returns the clusterMeans for the most recent block.
		/// </summary>
		public TypeClusterMeans ClusterMeans
		{
			get
			{
				TypeClusterMeans means;
				lock (this.dataLock)
				{
					// Holds the value from the last sorted-spike packet; it is null before one
					// arrives and after InitOnStartFromStop.
					means = this.clusterMeans;
				}
				return means;
			}
		}

		/// <summary>
		/// Returns the cumulative frequency data for the most recent block.
		/// </summary>
		public TypeCumulativeSpikeFrequencyData FrequencyData
		{
			get
			{
				TypeCumulativeSpikeFrequencyData data;
				lock (this.dataLock)
				{
					data = this.frequencyData;
				}
				return data;
			}
		}
        #endregion Plug-in node implementation

        #region INode implementation

        /// <summary>
        /// Clear the API environment data buffers for the beginning of the script.
        /// Notice that Default settings are taken on Start.
        /// </summary>
        public override string InitOnStartFromStop()
        {
            // All buffers, flags and both FIFOs are reset in one locked section, so the UI never
            // sees a mix of cleared and old data.
            lock (this.dataLock)
            {
                this.med64Data = null;
                this.spikeData = null;
                this.clusterMeans = null;
                this.frequencyData = null;
                this.med64DataPresent = false;
                this.spikeDataPresent = false;
                med64DataFifo.Clear();
                spikeDataFifo.Clear();
            }
            return null;
        }

        /// <summary>
        /// Clear the API environment data buffers for the beginning of the script.
        /// Notice that Saved settings are taken on Record.
        /// </summary>
        public override string InitOnRecordFromStop()
        {
            // Start and record both begin from the same empty buffers; the result of
            // InitOnStartFromStop is not passed on, and null is returned.
            this.InitOnStartFromStop();
            return null;
        }

		/// <summary>
		/// Sets the settings of this node from an Xml file.
		/// </summary>
		/// <param name="tr">The filestream.</param>
		public override void ReadSettingsFromXml(System.Xml.XmlTextReader tr)
		{
            lock(this.ssLock)
			{
				// Reading under ssLock keeps ReceiveDataPacket from cloning settings that are only
				// partly read; the shared reader is left past this node's settings.
				settings.ReadFromXml(tr);
			}
		}

		/// <summary>
		/// Save settings to a stream.  This method plus the method ReadFromXml()
		/// is used to create and read spike detection presets.
		/// P1.12.0
		/// </summary>
        /// <param name="sw">The destination stream.</param>
        public override void SaveSettingsToStream(System.IO.StreamWriter sw)
        {
            lock (this.ssLock)
            {
                // The same lock as reading, so a save never writes settings while a load is
                // changing them.
                settings.SaveToStream(sw);
            }
		}
        #endregion

        #region INode phase-marking capabilities
        /// <summary>
		/// A request to mark the phase.  The implementation should
		/// update any necessary output files and post a UI
		/// update in an asynchronous manner.
		/// </summary>
		public override void MarkPhase(string phaseName)
		{
            lock(this.ssLock)
            {
                // Only a flag in settings is set; it reaches packet processing through the next
                // snapshot clone.
                this.settings.NewMarker = true;
            }
		}
        #endregion

        #region IConsumerNode implementation
        /// <summary>
        /// This message is sent when the settings have changed.
        /// </summary>
        public override void UpdateDisplay()
        {
            this.iNodeUi.UpdateDisplay();
        }
        #endregion IConsumerNode implementation
        #region public methods
        /// <summary>
        /// Moves an existing phase marker to a position set by the user.
        /// P2.7.0 (Auto phase measures)
        /// </summary>
        /// <param name="prevTime_secs">Previous/untouched time location of the phase marker.</param>
        /// <param name="newTime_secs">New User-selected time location of the phase marker in seconds.</param>
        /// <param name="channel">Selected channel.</param>
        /// <param name="indexOfMark"> Index of the phasemarker selected by user. P.P7.0</param>
        public void MovePhaseMarker(double prevTime_secs, double newTime_secs, int channel, int indexOfMark)
        {
            lock (this.ssLock)
            {
                // Scans the channel's frequency points in order for the first one whose time
                // reaches newTime_secs; times are stored in ms and divided by 1000.
                for (int i = 0; i < this.frequencyData.Data.MaxNumPoints(); i++)
                {
                    // Corresponding phasemarker time in secs.
                    double newPhaseTime_secs = this.frequencyData.Data.SpikeFreqsTime[channel][0][i] / 1000;

                    if (newPhaseTime_secs >= newTime_secs)
                    {
                        // The selected marker is cloned, then the original is removed from the
                        // protocol's list by reference; the constructor points
                        // settings.PhaseMarkersList at that same list.
                        PhaseMarkers.PhaseMarker pm = (PhaseMarkers.PhaseMarker) this.settings.PhaseMarkersList.List[indexOfMark].Clone();

                        this.protocol.PhaseMarkersList.List.Remove(this.settings.PhaseMarkersList.List[indexOfMark]); 
                        // The marker lands on the point just before the match: with times 0, 1000
                        // and 2000 ms and newTime_secs 1.5, the match is i = 2, giving TraceNumber
                        // 1 and TimeStamp_secs 1.0; a match at i = 0 keeps index 0 and that
                        // point's own time.
                        pm.TraceNumber = (i == 0) ? i : (i - 1);
                        pm.TimeStamp_secs = (i == 0) ? newPhaseTime_secs : this.frequencyData.Data.SpikeFreqsTime[channel][0][i - 1] / 1000;
                        this.protocol.PhaseMarkersList.Insert(pm);
                        break;
                    }
                }
                // Displays and downstream targets are refreshed even when no point matched and no
                // marker moved.
                this.protocol.UpdateDisplays();
                this.protocol.UpdateDownstreamTargets(true);
            }
        }
        #endregion
    }
}
