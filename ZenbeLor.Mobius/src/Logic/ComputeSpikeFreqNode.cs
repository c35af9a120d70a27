/*
 * Turns incoming spike-count packets into binned firing-rate series and sends the result
 * downstream with each packet. ReceiveDataPacket keeps the latest packet and updates the session
 * position and phase markers under ssLock. It then calls UpdateSpikeCount with a cloned settings
 * snapshot, which accumulates per-channel, per-cluster counts and durations. AddNewFreqPoint turns
 * these into a rate point when a time window fills or a trace ends. Stepping methods drop the
 * series so the next packet rebuilds it, and SendPacket or SendDirtyPacket re-send the current
 * series on request.
 */
using System;
using System.IO;
using System.Xml;

using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Tools.Math;

namespace ZenbeLor.Mobius.Logic 
{
	public class ComputeSpikeFreqNode : BaseConsumerNode 
	{
		// ComputeSpikeFreq instance variables
		// -----------------------------------
		private CumulativeSpikeFrequencyData spikeFrequencies = null;

		/// <summary>
		/// Settings reads and writes from XML take this lock, as does the snapshot clone, so a
		/// packet never sees a half-read settings object.
		/// </summary>
		public object ssLock = new object(); // SettingsSynch lock
		public ComputeSpikeFreqSettings settings = new ComputeSpikeFreqSettings(); // in guarded block

		/// <summary>
		/// Running per-channel sums for the bin currently being filled; ResetSumSpikes clears all
		/// four together. sumSpikes is indexed by channel, then by cluster slot, with slot 0
		/// holding outliers.
		/// </summary>
		private int[] sumBlocks = null;
		private double[] sumCenterOffset_ms = null;

		private TypeSpikeData spikeData = null;
		private int[][] sumSpikes = null;
		private double[] sumDuration_ms = null;
		/// <summary>
		/// Set by RequestReset; the next packet rebuilds every container and then clears it.
		/// </summary>
		private bool requestResetSumSpikes = false;
		/// <summary>
		/// Becomes true when the containers are rebuilt. The next outgoing packet carries it and
		/// clears it, so only one packet reports the change.
		/// </summary>
		private bool settingsDirty = false;

		/// <summary>
		/// When set, the next accepted packet moves the last phase marker to that packet's time and
		/// clears the flag, so the move happens once. SendDirtyPacket cancels a pending move.
		/// </summary>
		private bool moveLastMarker = false;

		// ComputeSpikeFreq constructor
		// ----------------------------

		public ComputeSpikeFreqNode(Node node, Protocol protocol) : base(node, protocol) 
		{ 
			spikeFrequencies = null;
		}

		#region IConsumerNode Members

		/// <summary>
		/// For each new data packet. Considers the type of the incoming data packet. If it is 
		/// <see cref="TypeSpikeData"/>, then the spike data field is overwritten with a reference to 
		/// the new data packet. If it is <see cref="TypeSortedSpikeData"/> the <see cref="TypeSpikeData"/>
		/// field is overwritten with the derivative field of the <see cref="TypeSortedSpikeData"/>
		/// class. Any other <see cref="DataType"/> is considered incompatible and an exception is thrown.
		/// Looks at the block type and ignores any packet that is not a <see cref="PhaseMarkerTypes.None"/>
		/// block. Calls <see cref="UpdateSpikeCount"/> to add spike data into the binned data structure.
		/// </summary>
		/// <param name="sender">producer passing the data packet</param>
		/// <param name="dpea">the data packet event args encapsulates the data packet passed</param>
		public override void ReceiveDataPacket(object sender, DataPacketEventArgs dpea) 
		{
			// Update the pointer to the latest incoming data packet
			// -----------------------------------------------------

			if (dpea.Data is TypeSpikeData) 
				this.spikeData = (TypeSpikeData) dpea.Data;

			else if (dpea.Data is TypeSortedSpikeData) 
				this.spikeData = ((TypeSortedSpikeData) dpea.Data).SpikeData;

			else 
				throw PDebug.Ex(this, "Invalid data type");

			// Ignore any block whose type is not 'None'
			// -----------------------------------------

			if (this.spikeData.BlockInfo.TypeOfBlock != PhaseMarkerTypes.None)
				return;

			// Compute these convenience variables
			// -----------------------------------

			double sessionTime_secs;
			lock (ssLock) 
			{
				// Session time is the trace offset plus the block offset, in seconds; a trace at
				// 60000 ms with a block at 500 ms gives 60.5 s.
				sessionTime_secs = (this.spikeData.BlockInfo.TraceStartOffset.TotalMilliseconds +
					this.spikeData.BlockInfo.BlockStartOffset.TotalMilliseconds) / 1000.0;
			}

			int blockNumber = this.spikeData.BlockInfo.BlockNumber;
			int traceNumber = this.spikeData.BlockInfo.TraceNumber;

			// Update the *current* session time
			// ---------------------------------

			lock (this.ssLock) 
			{
				this.settings.CurrentBlockTime_secs = sessionTime_secs;
				this.settings.CurrentBlockNumber = blockNumber;
				this.settings.CurrentTraceNumber = traceNumber;
			}

			// Fetch the Protocol's PhaseMarkersList, which is sent along with each outgoing datapacket.
			// ------------------------------------------------------------------------------------------

			PhaseMarkers cloneList;
			lock (this.ssLock) 
			{
				cloneList = protocol.PhaseMarkersList;
			}

			// For the first block of each data recording, erase any preexisting markers and add a new 'tag' 
			// marker at the front of the sequence:
			
			if (this.spikeData.BlockInfo.BlockNumber == 0) 
			{
				// Block 0 starts a recording. Phases are deleted only when the protocol has no
				// steppable producer, and the Baseline marker at time 0 is appended only when the
				// marker list holds no markers, so a repeated block 0 adds no second one.
				if (!protocol.HasSteppableProducer)
					this.protocol.DeleteAllPhases();
				
				lock (this.ssLock) 
				{
					if (cloneList.List.Count == 0) 
					{
						cloneList.Append(new PhaseMarkers.PhaseMarker(0.0, blockNumber, traceNumber, "Baseline"));
					}
				}
			}

			// Move the last marker to the current block if requested
			// ------------------------------------------------------

			lock (this.ssLock) 
			{
				if (this.moveLastMarker) 
				{
					cloneList.MoveLastMarker(sessionTime_secs, blockNumber, traceNumber);
					this.moveLastMarker = false;
				}
			}

			
			// Update the internal data structure containing the spike frequency data
			// ----------------------------------------------------------------------

			if (this.spikeData.BlockInfo.TypeOfBlock == PhaseMarkerTypes.None) 
			{
				ComputeSpikeFreqSettings snapshotSettings;
				lock (this.ssLock) 
				{
					// Cloning under the lock lets UpdateSpikeCount run outside it with values that
					// cannot change partway through the packet.
					snapshotSettings = (ComputeSpikeFreqSettings) this.settings.Clone();
				}

				UpdateSpikeCount(this.spikeData, snapshotSettings);
			}

			// A packet is sent for every accepted block, even when no new rate point was added.
			TypeCumulativeSpikeFrequencyData newData = new TypeCumulativeSpikeFrequencyData(
				this.spikeFrequencies, this.spikeData.BlockInfo.ActiveChannels_cpy, cloneList, 
				this.spikeData.BlockInfo.SessionStartTime, this.spikeData.BlockInfo.StorageNamePrefix, 
				this.settingsDirty);

			if (this.settingsDirty)
				this.settingsDirty = false;

			FirePacketReady(new DataPacketEventArgs(newData));
		}

		private void UpdateSpikeCount(TypeSpikeData spikeData, ComputeSpikeFreqSettings snapshotSettings) 
		{
			// The channel count comes from the packet and must stay fixed for the run; once
			// containers exist, a different count throws below.
			int nChannels = spikeData.SpikesInAllChannels.Length;

			// Initialize spike frequency containers if needed
			// -----------------------------------------------

			if ((this.spikeFrequencies == null) || this.requestResetSumSpikes) 
			{
				// Containers are sized from the packet's current cluster counts and the snapshot
				// window. The stored window stays fixed until the next rebuild, while the binning
				// test below reads the snapshot on every packet.
				this.spikeFrequencies = new CumulativeSpikeFrequencyData(
					nChannels, spikeData.NumClusters(), snapshotSettings.BinningWindowSize_ms);

				this.sumDuration_ms = new double[nChannels];
				this.sumSpikes = new int[nChannels][];
				this.sumCenterOffset_ms = new double[nChannels];
				this.sumBlocks = new int[nChannels];

				for (int i = 0; i < nChannels; i++) 
				{
					ResetSumSpikes(spikeData, i);
				}

				this.requestResetSumSpikes = false;
				this.settingsDirty = true;
			}

			if (nChannels != this.spikeFrequencies.NumChannels)
				throw PDebug.Ex(this, "The number of channels has changed in the middle of a run");

			// In each active channel, increment the total count of spike occurrences
			// -----------------------------------------------------------------------

			for (int i = 0; i < nChannels; i++) 
			{
				if (!spikeData.BlockInfo.ActiveChannels_ref[i]) 
					continue;
				
				ResetChannelIfNeeded(spikeData, i);
				
				// Durations are rounded to whole milliseconds before summing, so a 249.6 ms block
				// adds 250.
				this.sumDuration_ms[i] += (double) Math.Round(spikeData.BlockInfo.BlockDuration_ms);
				
				// This value is overwritten, not summed. After each block it holds the end of that
				// block in session milliseconds, which becomes the time stamp of the next point.
				this.sumCenterOffset_ms[i] = spikeData.BlockInfo.TraceStartOffset.TotalMilliseconds +
					spikeData.BlockInfo.BlockStartOffset.TotalMilliseconds + 
					spikeData.BlockInfo.BlockDuration_ms;

				this.sumBlocks[i]++;

				// The loop starts at -1 so that the outlier count from GetCounts(i, -1) lands in
				// slot 0.
				for (int j = -1; j < spikeData.NumClusters(i); j++) 
				{
					int c = j + 1; // offset index by 1 because the 0-th spot goes to the outliers
					this.sumSpikes[i][c] = this.sumSpikes[i][c] + spikeData.GetCounts(i, j);
				}
			}

			// Add new frequency values to the time series containers, and reset dependent sums.
			// There are two ways to determine when to add a new data point: time-based, or 
			// trace-based.
			// -----------------------------------------------------------------------------------

			if (snapshotSettings.BinningByTrace) 
			{
				if (spikeData.BlockInfo.IsLastBlockOfTrace) 
				{
					// Every channel gets a point at the end of a trace, including inactive ones. A
					// channel with no accumulated duration stores -1 in each slot.
					for (int i = 0; i < nChannels; i++) 
					{
						AddNewFreqPoint(spikeData, i);
					}
				}
			} 
			else 
			{
				for (int i = 0; i < nChannels; i++) 
				{
					// With a 1000 ms window and 250 ms blocks, the fourth block brings the sum to
					// 1000, a point is added and the sums restart. A window of 0 adds a point on
					// every block. A partly filled window is dropped when the trace ends, since
					// all sums are reset there.
					if (this.sumDuration_ms[i] >= snapshotSettings.BinningWindowSize_ms) 
					{
						AddNewFreqPoint(spikeData, i);
						ResetSumSpikes(spikeData, i);
					}
				}
			}

			// At the end of each trace, reset all binning containers
			// ------------------------------------------------------
			
			if (spikeData.BlockInfo.IsLastBlockOfTrace) 
				for (int i = 0; i < nChannels; i++) 
					ResetSumSpikes(spikeData, i);
		}

		private void ResetSumSpikes(TypeSpikeData spikeData, int channel) 
		{
			this.sumDuration_ms[channel] = 0;
			this.sumSpikes[channel] = new int[spikeData.NumClusters(channel) + 1];
			this.sumCenterOffset_ms[channel] = 0;
			this.sumBlocks[channel] = 0;
		}

		private void AddNewFreqPoint(TypeSpikeData spikeData, int channel) 
		{
			// All slots of a point share one time stamp, the end of the last block that was
			// binned.
			double[] newTime = new double[spikeData.NumClusters(channel) + 1];
			double[] newFreq = new double[spikeData.NumClusters(channel) + 1];

			for (int j = -1; j < spikeData.NumClusters(channel); j++) 
			{
				int c = j + 1; // offset index by 1 because the 0-th spot goes to the outliers
				newTime[c] = this.sumCenterOffset_ms[channel];

				if (this.sumDuration_ms[channel] > 0) 
				{
					// Rate in Hz is 1000 × count / duration in ms; for example, 5 spikes over 250
					// ms give 20 Hz.
					newFreq[c] = 1000 * this.sumSpikes[channel][c] / this.sumDuration_ms[channel];
				} 
				else 
				{
					// -1 marks a point with no accumulated duration, which avoids a division by
					// zero.
					newFreq[c] = -1;
				}
			}
			this.spikeFrequencies.Add(channel, newTime, newFreq);
		}

		private void ResetChannelIfNeeded(TypeSpikeData spikeData, int channel) 
		{
			if (this.spikeFrequencies == null) throw PDebug.Ex(this, "spikeFrequencies is null");
			if (this.sumSpikes == null) throw PDebug.Ex(this, "sumSpikes is null");
			if (spikeData == null) throw PDebug.Ex(this, "spikeData is null");

			// A changed cluster count, seen when the array length no longer equals clusters + 1,
			// discards that channel's stored series and restarts its counts. Without this, Add
			// would reject the new array lengths.
			if ((this.sumSpikes[channel] == null) || (this.sumSpikes[channel].Length != (spikeData.NumClusters(channel) + 1))) 
			{
				this.spikeFrequencies.ResetChannel(channel, spikeData.NumClusters(channel));
				this.sumSpikes[channel] = new int[spikeData.NumClusters(channel) + 1];
			}
		}

		#endregion // IConsumerNode Members

		#region ISteppable Members

		/// <summary>
		/// The reset is deferred to the next packet, which rebuilds all containers and flags its
		/// outgoing packet as dirty.
		/// </summary>
		public void RequestReset() 
		{
			this.requestResetSumSpikes = true;
		}

		public override string InitOnStartFromStop() 
		{
			// Dropping the series makes the next packet rebuild every container. Until then
			// SendPacket and SendDirtyPacket send nothing.
			this.spikeFrequencies = null;
			this.moveLastMarker = false;

			return null; 
		}

		public override string InitOnRecordFromStop() 
		{
			InitOnStartFromStop(); 
			return null; 
		}

		public override string InitOnStepFwdFromStop() 
		{
			return InitOnStartFromStop(); 
		}

		public override void InitOnStepBackFromStop() 
		{
			InitOnStartFromStop(); 
		}

		#endregion // ISteppable Members
	
		#region ISaveableSettings Members

		public override void ReadSettingsFromXml(XmlTextReader tr) 
		{
			lock (this.ssLock) 
			{
				this.settings.ReadFromXml(tr);
			}
		}

		public override void SaveSettingsToStream(StreamWriter sw) 
		{
			lock (this.ssLock) 
			{
				this.settings.SaveToStream(sw);
			}
		}

		#endregion // ISaveableSettings Members

		#region ISyncChild Members

		public override void MarkPhase(string phaseName) 
		{
		}

		/// <summary>
		/// Re-sends the current series without new spike data; dirty selects SendDirtyPacket, which
		/// always flags the packet as dirty.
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

		public void SendPacket() 
		{
			// Nothing is sent before the first block has been processed, or while there is no
			// protocol or marker list.
			if ((this.spikeFrequencies == null) || (this.spikeData == null) || (this.protocol == null) || (this.protocol.PhaseMarkersList == null)) 
			{
				return;
			}

			TypeCumulativeSpikeFrequencyData newData = new TypeCumulativeSpikeFrequencyData(
				this.spikeFrequencies, this.spikeData.BlockInfo.ActiveChannels_cpy, 
				this.protocol.PhaseMarkersList, this.spikeData.BlockInfo.SessionStartTime, 
				this.spikeData.BlockInfo.StorageNamePrefix, this.settingsDirty);

			if (this.settingsDirty) this.settingsDirty = false;

			FirePacketReady(new DataPacketEventArgs(newData));
		}

		public void SendDirtyPacket() 
		{
			if ((this.spikeFrequencies == null) || (this.spikeData == null) || (this.protocol == null) || (this.protocol.PhaseMarkersList == null)) 
			{
				return;
			}

			this.moveLastMarker = false;

			TypeCumulativeSpikeFrequencyData newData = new TypeCumulativeSpikeFrequencyData(
				this.spikeFrequencies, this.spikeData.BlockInfo.ActiveChannels_cpy, 
				this.protocol.PhaseMarkersList, this.spikeData.BlockInfo.SessionStartTime, 
				this.spikeData.BlockInfo.StorageNamePrefix, true);

			if (this.settingsDirty) this.settingsDirty = false;

			FirePacketReady(new DataPacketEventArgs(newData));
		}
		#endregion // ISyncChild Members
	}
}
