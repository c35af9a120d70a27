/*
 * Collects one raw-signal block, one spike block (plain, or sorted with cluster means) and one
 * cumulative spike-frequency block from upstream nodes. Only once all three have arrived since the
 * last display update does it file the raw and spike blocks as a pair into two parallel queues for
 * on-screen traces. Backward blocks go to the front of the queues and forward blocks to the back,
 * and a block number already queued is skipped. settings is guarded by ssLock, and each packet
 * works on a clone of it; the held blocks, arrival flags and queues are guarded by dataLock and
 * read by the display through the properties. InitOnStartFromStop empties everything before a
 * session.
 */
#region Using Directives
using System.IO ;
using System.Collections;
using System.Xml ;
using System.Management ;
using NationalInstruments ;
using NationalInstruments.DAQmx;
using NationalInstruments.Analysis.Dsp;
using NationalInstruments.Analysis.Dsp.Filters;
using NationalInstruments.Analysis.SpectralMeasurements;
using ZenbeLor.Tools.Common ;
using ZenbeLor.Tools.String;
using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Tools.CsvLib ;

#endregion

namespace ZenbeLor.Mobius.Logic
{
	/// <summary>***P***
	/// This class handles all of the interactions for the display spike measures node.
	/// </summary>
	public class DisplaySpikeMeasuresNode : BaseConsumerNode
	{
        /// <summary>
        /// Each flag is raised when its kind of block arrives, and all three are lowered after
        /// every display update, so a queue entry needs one fresh block of each kind.
        /// </summary>
        private bool med64DataPresent ;
        private bool spikeDataPresent ;
        private bool freqDataPresent ;

        /// <summary>
        /// Only the latest block of each kind is held; a second block of the same kind before the
        /// set is complete replaces the first.
        /// </summary>
        private TypeMed64Data med64Data ;
        private TypeSpikeData spikeData ;
        private TypeClusterMeans clusterMeans ;
        private TypeCumulativeSpikeFrequencyData frequencyData ;

        /// <summary>
        /// Guards the held blocks, the flags and both queues; it is public, so code outside the
        /// class can lock on it too.
        /// </summary>
        public object dataLock = new object() ;

		/// <summary>
		/// The two queues are always cleared, resized and filled together, so position i in one
		/// pairs with position i in the other.
		/// </summary>
		private Med64DataFifo med64DataFifo = new Med64DataFifo() ;
		private SpikeDataFifo spikeDataFifo = new SpikeDataFifo() ;

		/// <summary>
		/// Guards settings, which the XML loader, MarkPhase and ProcessPacket all change.
		/// </summary>
		public object ssLock = new object() ;
		public DisplaySpikeMeasuresSettings settings = new DisplaySpikeMeasuresSettings() ;
	
		/// <summary>***P***
		/// Constructor: Initialize the base class and the locals.
		/// </summary>
		/// <param name="node">The metadata defining the properties of this node.</param>
		/// <param name="protocol">A reference to the protocol.</param>
		public DisplaySpikeMeasuresNode(Node node, Protocol protocol) : base(node, protocol)
		{
			lock (ssLock)
			  settings.PhaseMarkersList = protocol.PhaseMarkersList ;
		}

		/// <summary>***P***
		/// Property: Get access to the global protocol settings.
		/// </summary>
		/// <value>Settings related to the protocol.</value>
		public ProtocolSettings ProtocolSettings
		{
			get {return protocol.settings ;}
		}

		/// <summary>***P***
		/// Receive and react to a data packet.
		/// </summary>
		/// <param name="sender">The object that sent the packet.</param>
		/// <param name="dpea">The packet itself.</param>
		public override void ReceiveDataPacket(object sender, DataPacketEventArgs dpea)
		{
			DisplaySpikeMeasuresSettings snapshotSettings ;

			// Cloning under ssLock gives ProcessPacket a consistent copy even if settings change
			// during the packet; the clone is never written back.
			lock (ssLock)
				snapshotSettings = (DisplaySpikeMeasuresSettings)settings.Clone() ;

			ProcessPacket(dpea, snapshotSettings) ;
		}

		/// <summary>***P***
		/// Property: Get a reference to the FIFO of MED64 data blocks.
		/// </summary>
		/// <value>The FIFO.</value>
		public Med64DataFifo Med64DataFifo
		{
			get
			{
				Med64DataFifo fifo ;

				// Returns the queue object itself, not a copy; the lock covers only reading the
				// field, so a caller walking the queue must hold dataLock itself.
				lock (dataLock)
					fifo = med64DataFifo ;

				return fifo ;
			}
		}

		/// <summary>***P***
		/// Property: Get a reference to the FIFO of sampled data blocks.
		/// </summary>
		/// <value>The FIFO.</value>
		public SpikeDataFifo SpikeDataFifo
		{
			get
			{
				SpikeDataFifo fifo ;

				lock (dataLock)
					fifo = spikeDataFifo ;

				return fifo ;
			}
		}

		/// <summary>***P***
		/// Property: Get the most recent cluster means data.
		/// </summary>
		/// <value>CLuster data if it is available.</value>
		public TypeClusterMeans ClusterMeans
		{
			get
			{
				TypeClusterMeans cm ;

				// Null until a sorted spike block arrives, and again after InitOnStartFromStop.
				lock (dataLock)
					cm = clusterMeans ;

				return cm ;
			}
		}

		/// <summary>***P***
		/// Property: Get the most recent cumulative frequency data.
		/// </summary>
		/// <value>Frequency data if it is available.</value>
		public TypeCumulativeSpikeFrequencyData FrequencyData
		{
			get
			{
				TypeCumulativeSpikeFrequencyData fd ;

				// Null until a frequency block arrives, and again after InitOnStartFromStop.
				lock (dataLock)
					fd = frequencyData ;

				return fd ;
			}
		}

		/// <summary>***P***
		/// This method handles initialization of the node at the start of a session.
		/// </summary>
		/// <returns>An error message if it is necessary. Null if everything goes well.</returns>
		public override string InitOnStartFromStop()
		{
			// Drops held blocks, lowers all arrival flags and empties both queues, so nothing from
			// the previous session is paired or shown.
			lock (dataLock)
			{
				med64Data = null ;
				spikeData = null ;
                clusterMeans = null ;
                frequencyData = null;

				med64DataPresent = false ;
				spikeDataPresent = false ;
				freqDataPresent = false;

				med64DataFifo.Clear() ;
				spikeDataFifo.Clear() ;
			}

			return null ;
		}

		/// <summary>***P***
		/// This method handles initialization of the node at the start of a recording session.
		/// </summary>
		/// <returns>An error message if it is necessary. Null if everything goes well.</returns>
		public override string InitOnRecordFromStop()
		{
			// Same as InitOnStartFromStop
			InitOnStartFromStop() ;
			return null ;
		}

		/// <summary>***P***
		/// Process data packets received from the individual DAQ acquisition nodes.
		/// </summary>
		/// <param name="dpea">The packet.</param>
		/// <param name="snapshotSettings">A snapshot of our local settings.</param>
		private void ProcessPacket(DataPacketEventArgs dpea, DisplaySpikeMeasuresSettings snapshotSettings)
		{
            int fifoSize;

			// Store data. If we have one of each type of data (originating from the
			// respective DAQ channels, then we can store all in the block for this protocol.
			if (dpea.Data is TypeMed64Data)
			{
				lock (dataLock)
				{
				// Replaces any raw block still waiting for its partners.
				med64Data = (TypeMed64Data)dpea.Data ;
				med64DataPresent = true ;
				}
			}
			else if (dpea.Data is TypeSpikeData)
			{
				lock (dataLock)
				{
				spikeData = (TypeSpikeData)dpea.Data ;
				spikeDataPresent = true ;
				// The block's channel mask is copied into the live settings rather than the
				// snapshot, so later packets and the display see it.
				lock (ssLock)
					settings.ActiveChannels_cpy = spikeData.BlockInfo.ActiveChannels_cpy ;
				}
			}
			else if (dpea.Data is TypeSortedSpikeData)
			{
                TypeSortedSpikeData ssd;

                lock (dataLock)
				{
                    // A sorted block counts as the spike block for pairing, and its cluster means
                    // become the value that ClusterMeans returns.
                    ssd = (TypeSortedSpikeData)dpea.Data;
                    spikeData = ssd.SpikeData;
                    clusterMeans = ssd.ClusterMeans;
                    spikeDataPresent = true;
                    lock (ssLock)
                        settings.ActiveChannels_cpy = spikeData.BlockInfo.ActiveChannels_cpy;
				}
			}
            else if (dpea.Data is TypeCumulativeSpikeFrequencyData)
            {
                lock (dataLock)
                {
                    frequencyData = (TypeCumulativeSpikeFrequencyData)dpea.Data;
                    freqDataPresent = true;
                }
            }
			else
			{
					// Any other payload type stops processing with an exception before the flags
					// or queues are touched.
					throw PDebug.Ex(this, "Data type mismatch") ;
			}

			lock (dataLock)
			{
				// Returns until one block of each kind is held, and the raised flags persist: raw
				// then spike return here, and the next frequency block completes the set.
				if (!med64DataPresent || !spikeDataPresent || !freqDataPresent)
					return ;

				// A TraceDuration_ms of -1 gives a one-block queue; otherwise there is one slot
				// per 500 ms block, so 5000 ms gives 10 slots, and the Size setter accepts only 1
				// to 20.
				if (snapshotSettings.TraceDuration_ms == -1)
					fifoSize = 1;
				else
				{
                    fifoSize = snapshotSettings.TraceDuration_ms / 500;
				}

                // Both queues are emptied whenever the wanted length changes or the spike block
                // reports new clusters, and they are resized together to stay in step.
                if (med64DataFifo.Size != fifoSize || spikeData.HasNewClusters)
				{
					med64DataFifo.Clear() ;
					spikeDataFifo.Clear() ;
                    med64DataFifo.Size = fifoSize;
                    spikeDataFifo.Size = fifoSize;

				}

				// Only the spike queue is searched, by block number; because both queues are
				// filled together, this also keeps repeats out of the raw queue.
				if (!spikeDataFifo.BlockIsInFifo(spikeData))
				{
					// Backward blocks are older than those already queued, so they are placed
					// ahead of them.
					if (spikeData.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.Backward)
					{
						// This is one of the older blocks of data in this series.
						// Therefore, it needs to go on the FIFO after the newer blocks.
						// In other words, it needs to go at the start of the FIFO.
						med64DataFifo.AddToStart(med64Data) ;
						spikeDataFifo.AddToStart(spikeData) ;
					}
					else if (spikeData.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.ForwardNew ||
						spikeData.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.ForwardOld)
					{
						// This is one of the newer blocks of data in this series.
						// Therefore, it needs to go on the FIFO after the older blocks.
						// In other words, it needs to go at the end of the FIFO.
						med64DataFifo.AddToEnd(med64Data) ;
						spikeDataFifo.AddToEnd(spikeData) ;
					}
					else
					{
						// The exception leaves the arrival flags raised.
						throw PDebug.Ex(this, "Invalid block type") ;
					}
				}
			}
			// Tell the UI to update itself
			iNodeUi.UpdateDisplay() ;

			lock (dataLock)
			{
				// The flags are lowered even when the block was already queued, so the next entry
				// needs three fresh blocks.
				med64DataPresent = false ;
				spikeDataPresent = false ;
				freqDataPresent = false ;
			}
		}

		/// <summary>
		/// This function reads its setting from XML.
		/// </summary>
		/// <param name="tr">XML text reader pointing to beginning of node's settings.</param>
		public override void ReadSettingsFromXml(XmlTextReader tr)
		{
			lock (ssLock)
				settings.ReadFromXml(tr) ;
		}

		/// <summary>
		/// This function saves it settings to a stream.
		/// </summary>
		/// <param name="sw">The stream writer to save the settings to.</param>
		public override void SaveSettingsToStream(StreamWriter sw)
		{
			lock (ssLock)
			  settings.SaveToStream(sw) ;
		}

		/// <summary>***P***
		/// Mark a phase.
		/// </summary>
		/// <param name="phaseName">The name of the phase.</param>
		public override void MarkPhase(string phaseName)
		{
			// Only raises NewMarker in the live settings; the next packet snapshot carries it.
			lock (ssLock)
				settings.NewMarker = true ;
		}

		/// <summary>
		/// This function sets up the display.
		/// </summary>
		public override void UpdateDisplay()
		{
			iNodeUi.UpdateDisplay() ;
		}

		/// <summary>***P***
		/// Change the position of a phase marker.
		/// </summary>
		/// <param name="prevTime_secs">The old position of the marker.</param>
		/// <param name="newTime_secs">The new position of the marker.</param>
		/// <param name="channel">The channel number.</param>
		/// <param name="indexOfMark">The index of the channel in the mark arrays.</param>
		public void MovePhaseMarker(double prevTime_secs, double newTime_secs, int channel, int indexOfMark)
		{
			// The marker is located by indexOfMark alone; every display is then redrawn and
			// downstream targets are updated.
			protocol.PhaseMarkersList.List[indexOfMark].TimeStamp_secs = newTime_secs ;
			protocol.UpdateDisplays() ;
			protocol.UpdateDownstreamTargets(true) ;
		}
	}

	/// <summary>***P***
	/// This class encapsulates a queue of spike detection data sets.
	/// </summary>
	public class SpikeDataFifo
	{
		/// <summary>
		/// Size is kept between these bounds, inclusive.
		/// </summary>
		private const int minSize = 1 ;
		private const int maxSize = 20 ;

		private ArrayList queue ;
		/// <summary>
		/// A new queue holds one block until Size is set.
		/// </summary>
		private int size = minSize ;

		/// <summary>***P***
		/// Constructor: Initialize the base class and the locals.
		/// </summary>
		public SpikeDataFifo()
		{
			queue = new ArrayList() ;
		}

		/// <summary>***P***
		/// Method for getting at the data structure at a particular point in the queue.
		/// </summary>
		/// <param name="index">The index in the queue of the structure we want.</param>
		/// <returns>The structure or null if out of bounds.</returns>
		public TypeSpikeData GetElementAt(int index)
		{
			// An out-of-range index gives null rather than an exception; index 0 is the oldest
			// block, at the front.
			if (index >= 0 && index < Length)
				return (TypeSpikeData)queue[index] ;
			return null ;
		}

		/// <summary>***P***
		/// Property: The length of the queue.
		/// </summary>
		/// <value>The current length.</value>
		public int Length
		{
			get {return queue.Count ;}
		}

		/// <summary>***P***
		/// Property: The size of the queue.
		/// </summary>
		/// <value>The new size of the queue.</value>
		public int Size
		{
			get{return size ;}
			set
			{
				// Values outside 1 to 20 are ignored and the old size stays; the queue is then
				// trimmed from the front, so five blocks cut to 3 lose the first two.
				if ((value >= minSize) && (value <= maxSize))
					size = value ;
				while (queue.Count > size)
					queue.RemoveAt(0) ;
			}
		}

		/// <summary>***P***
		/// Add a data structure to the end of the queue. If the new data block is the beginning of
		/// a new trace, the queue first wiped.
		/// </summary>
		/// <param name="spikeData"></param>
		public void AddToEnd(TypeSpikeData spikeData)
		{
            // The first block of a trace starts an empty queue; otherwise the oldest blocks are
            // dropped from the front until there is room, so a full three-slot queue a, b, c plus
            // d becomes b, c, d.
            if (spikeData.BlockInfo.IsFirstBlockOfTrace)
				Clear() ;
			while (queue.Count >= size)
				queue.RemoveAt(0) ;
			queue.Add(spikeData) ;
		}

		/// <summary>***P***
		/// Add a data structure to the start of the queue. If the new data block is the beginning of
		/// the last block of a trace, the queue first wiped.
		/// </summary>
		/// <param name="spikeData"></param>
		public void AddToStart(TypeSpikeData spikeData)
		{
            // The last block of a trace, arriving backward, starts a fresh queue through AddToEnd,
            // which also clears it if the block is marked first of trace.
            if (spikeData.BlockInfo.IsLastBlockOfTrace)
            {
                Clear();
                AddToEnd(spikeData);
                return;
            }
            // Room is made by dropping from the end, the newest side, because the new block goes
            // in front of everything else.
            while (queue.Count >= size)
                queue.RemoveAt(queue.Count - 1);
            queue.Insert(0, spikeData);
		}

		/// <summary>***P***
		/// Clear the queue.
		/// </summary>
		public void Clear()
		{
            queue.Clear();
		}

		/// <summary>***P***
		/// Determine if we already have a given block in our queue.
		/// </summary>
		/// <param name="spikeData">The block we are checking the queue for.</param>
		/// <returns>True if already in the queue. False otherwise.</returns>
		public bool BlockIsInFifo(TypeSpikeData spikeData)
		{
			// A linear scan that compares BlockNumber only.
			for (int i = 0 ; i < queue.Count ; i++)
			{
				if (((TypeSpikeData)queue[i]).BlockInfo.BlockNumber == spikeData.BlockInfo.BlockNumber)
					return true ;
			}
			return false ;
		}

	}

}
