/*
 * Buffers incoming MED64 raw blocks and spike blocks in two FIFOs, and keeps the latest cluster
 * means and cumulative frequency data for the UI to read. Each packet is handled with a copy of
 * the settings taken under ssLock. ProcessPacket then sorts the packet by payload type under
 * dataLock, copies the block's active channels into the shared settings under a nested ssLock, and
 * asks the UI to redraw. Both FIFOs are sized from the trace duration. Starting or recording
 * clears all buffered data. Phase-marker handling goes through the protocol's shared marker list.
 */
using System.Collections.Generic;
using System.Xml;
using System.IO;
using ZenbeLor.Tools.Diagnostics;
namespace ZenbeLor.Mobius.Logic
{
	public class DisplaySpikeMeasuresNode : BaseConsumerNode
	{
		#region Fields
		/// <summary>
		/// Public so that code outside this class can hold it while reading the FIFOs or the stored
		/// data. Wherever both locks are held here, dataLock is always taken first and ssLock
		/// inside it.
		/// </summary>
		public object dataLock = new object();
		private bool med64DataPresent;
		private bool spikeDataPresent;
		private bool freqDataPresent;
		private TypeMed64Data med64Data;
		private TypeSpikeData spikeData;
		private TypeCumulativeSpikeFrequencyData frequencyData;
		private Med64DataFifo med64DataFifo = new Med64DataFifo();
		private SpikeDataFifo spikeDataFifo = new SpikeDataFifo();
		private TypeClusterMeans clusterMeans;
		#endregion

		#region Accessors
		public object ssLock = new object();
		public DisplaySpikeMeasuresSettings settings = new DisplaySpikeMeasuresSettings();

		public ProtocolSettings ProtocolSettings
		{
			get { return protocol.settings; }
		}
		#endregion

		#region Methods
		public DisplaySpikeMeasuresNode(Node node, Protocol protocol)
			: base(node, protocol)
		{
			lock (ssLock)
			{
				// The settings get the protocol's phase-marker list at construction.
				settings.PhaseMarkersList = protocol.PhaseMarkersList;
			}
		}

		public override void ReceiveDataPacket(object sender, DataPacketEventArgs dpea)
		{
			if (dpea == null) return;

			DisplaySpikeMeasuresSettings snapshotSettings;
			lock (ssLock)
			{
				// Processing works on this copy from Clone, so a UI change in the middle of a
				// packet cannot mix old and new values.
				snapshotSettings = (DisplaySpikeMeasuresSettings)settings.Clone();
			}

			ProcessPacket(dpea, snapshotSettings);
		}

		/// <summary>
		/// Returns the live FIFO and not a copy. The lock covers only fetching the reference.
		/// </summary>
		public Med64DataFifo Med64DataFifo
		{
			get
			{
				lock (dataLock)
				{
					return this.med64DataFifo;
				}
			}
		}

		public SpikeDataFifo SpikeDataFifo
		{
			get
			{
				lock (dataLock)
				{
					return this.spikeDataFifo;
				}
			}
		}

		public TypeClusterMeans ClusterMeans
		{
			get
			{
				lock(dataLock)
				{
					return this.clusterMeans;
				}
			}
		}

		public TypeCumulativeSpikeFrequencyData FrequencyData
		{
			get
			{
				lock (dataLock)
				{
					return this.frequencyData;
				}
			}
		}

		public override string InitOnStartFromStop()
		{
			lock (dataLock)
			{
				med64Data = null;
				spikeData = null;
				clusterMeans = null;
				frequencyData = null;
				med64DataPresent = false;
				spikeDataPresent = false;
				freqDataPresent = false;
				med64DataFifo.Clear();
				spikeDataFifo.Clear();
			}
			return null;
		}

		public override string InitOnRecordFromStop()
		{
			InitOnStartFromStop();
			return null;
		}


		private void ProcessPacket(DataPacketEventArgs dpea, DisplaySpikeMeasuresSettings snapshotSettings)
		{
			if (dpea.Data is TypeMed64Data)
			{
				lock (dataLock)
				{
					med64Data = (TypeMed64Data)dpea.Data;
					// UpdateMed64BlockFIFO locks dataLock again. C# locks are re-entrant on the
					// same thread, so this nested lock does not block.
					UpdateMed64BlockFIFO(snapshotSettings);
					lock (ssLock)
					{
						settings.ActiveChannels_cpy = med64Data.BlockInfo.ActiveChannels_cpy;
					}
					med64DataPresent = true;
				}
			}
			else if (dpea.Data is TypeSpikeData)
			{
				lock (dataLock)
				{
					spikeData = (TypeSpikeData) dpea.Data;
					UpdateSpikeBlockFIFO(snapshotSettings);
					lock (ssLock)
					{
						settings.ActiveChannels_cpy = spikeData.BlockInfo.ActiveChannels_cpy;
					}
					spikeDataPresent = true;
				}
			}
			else if (dpea.Data is TypeSortedSpikeData)
			{
				// A sorted-spike packet updates both the spike FIFO and clusterMeans, while a
				// plain spike packet leaves clusterMeans as it was.
				lock (dataLock)
				{
					TypeSortedSpikeData typeSortedSpikeData = (TypeSortedSpikeData)dpea.Data;
					spikeData = typeSortedSpikeData.SpikeData;
					clusterMeans = typeSortedSpikeData.ClusterMeans;
					UpdateSpikeBlockFIFO(snapshotSettings);
					lock (ssLock)
					{
						settings.ActiveChannels_cpy = spikeData.BlockInfo.ActiveChannels_cpy;
					}
					spikeDataPresent = true;
				}
			}
			else if (dpea.Data is TypeCumulativeSpikeFrequencyData)
			{
				lock (dataLock)
				{
					// Frequency data bypasses the FIFOs, and each packet replaces the previous
					// one.
					this.frequencyData = (TypeCumulativeSpikeFrequencyData)dpea.Data;
					freqDataPresent = true;
				}
			}
			else
			{
				throw PDebug.Ex(this, "Data type mismatch");
			}

			iNodeUi.UpdateDisplay();
		}

		private void UpdateMed64BlockFIFO(DisplaySpikeMeasuresSettings snapshotSettings)
		{
			lock (this.dataLock)
			{
				int numBlocks;
				if (snapshotSettings.TraceDuration_ms == -1)
				{
					numBlocks = 1;
				}
				else
				{
					// Integer division by 500, so 1200 gives 2 blocks, 1000 gives 2, and any value
					// from 0 up to 499 gives 0.
					numBlocks = snapshotSettings.TraceDuration_ms / 500;
				}
				// Changing the size discards everything buffered, so blocks of different lengths
				// never sit in the FIFO together.
				if (med64DataFifo.Size != numBlocks)
				{
					med64DataFifo.Clear();
					med64DataFifo.Size = numBlocks;
				}
				// A block that is already buffered is not added a second time.
				if (!med64DataFifo.BlockIsInFifo(this.med64Data))
				{
                    // Backward blocks go to the front and forward blocks go to the back, which
                    // keeps the FIFO in time order whichever way the data is played. Any other
                    // block type throws.
                    if (med64Data.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.Backward)
					{
						med64DataFifo.AddToStart(med64Data);
					}
                    else if (med64Data.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.Forward || med64Data.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.ForwardOld)
					{
						med64DataFifo.AddToEnd(med64Data);
					}
					else
					{
						throw PDebug.Ex(this, "Invalid block type");
					}
				}
			}
		}

		private void UpdateSpikeBlockFIFO(DisplaySpikeMeasuresSettings snapshotSettings)
		{
			lock (this.dataLock)
			{
				int numBlocks;
				if (snapshotSettings.TraceDuration_ms == -1)
				{
					numBlocks = 1;
				}
				else
				{
					numBlocks = snapshotSettings.TraceDuration_ms / 500;
				}
				if (spikeDataFifo.Size != numBlocks)
				{
					spikeDataFifo.Clear();
					spikeDataFifo.Size = numBlocks;
				}
				// Uses the same duplicate check and block-type placement as the MED64 FIFO,
				// applied to spike blocks.
				if (!spikeDataFifo.BlockIsInFifo(this.spikeData))
				{
                    if (spikeData.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.Backward)
					{
						spikeDataFifo.AddToStart(spikeData);
					}
                    else if (spikeData.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.Forward || spikeData.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.ForwardOld)
					{
						spikeDataFifo.AddToEnd(spikeData);
					}
					else
					{
						throw PDebug.Ex(this, "Invalid block type");
					}
				}
			}
		}

		public override void ReadSettingsFromXml(XmlTextReader tr)
		{
			lock (this.ssLock)
			{
				settings.ReadFromXml(tr);
			}
		}

		public override void SaveSettingsToStream(StreamWriter sw)
		{
			lock (this.ssLock)
			{
				settings.SaveToStream(sw);
			}
		}

		public override void MarkPhase(string phaseName)
		{
			lock (this.ssLock)
			{
				// Only sets the flag. The phaseName argument is not stored here.
				settings.NewMarker = true;
			}
		}

		public override void UpdateDisplay()
		{
			iNodeUi.UpdateDisplay();
		}

		public void MovePhaseMarker(double prevTime_secs, double newTime_secs, int channel, int indexOfMark)
		{
			// indexOfMark must be a valid index into the protocol's marker list. Only that
			// marker's time changes, and all displays are then redrawn.
			protocol.PhaseMarkersList.List[indexOfMark].TimeStamp_secs = newTime_secs;
			protocol.UpdateDisplays(); // set the display
			protocol.UpdateDownstreamTargets(true);
		}
		#endregion
	}
}
