using System;
using System.IO;
using System.Xml;
using NationalInstruments.UI.WindowsForms;
using NationalInstruments.UI;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
	/// <summary>
	/// Computes cumulative spike frequencies from incoming spike data.
	/// </summary>
	public class ComputeSpikeFreqNode : BaseConsumerNode
	{

		/// <summary>
		/// The accumulated spike frequencies.
		/// </summary>
		private CumulativeSpikeFrequencyData spikeFrequencies;
		/// <summary>
		/// The count of the number of blocks summed for each channel
		/// </summary>
		private int [] sumBlocks = null;
		/// <summary>
		/// The current center offset of each summed block from the start of the total avg.
		/// </summary>
		private double[] sumCenterOffset_ms = null;
		/// <summary>
		/// Cached copy of the incoming spike data.
		/// </summary>
		private TypeSpikeData spikeData;
		/// <summary>
		/// The number of spikes per channel (includes clusters).
		/// </summary>
		private int [][]sumSpikes = null;
		/// <summary>
		/// The total duration summed per each channel.
		/// </summary>
		private double []sumDuration_ms = null;
		/// <summary>
		/// Set via call to RequestReset(), this will cause the count spike data to reset when next called, 
		/// i.e. during the next received data packet
		/// </summary>
		private bool requestResetSumSpikes = false;
		/// <summary>
		/// Use to track whether the settings should be saved with the data file. 
		/// To be reset after next packet has been sent.
		/// </summary>
		private bool settingsDirty = false;
		/// <summary>
		/// Flag indicating that the phase list has been modified such that the next block 
		/// following the current block should be moved with the current data block.
		/// </summary>
		private bool moveLastMarker = false;

		public ComputeSpikeFreqSettings settings = new ComputeSpikeFreqSettings();

		public object ssLock = new Object();

		/// <summary>
		/// Constructor
		/// </summary>		
		public ComputeSpikeFreqNode(Node node, Protocol protocol) : base(node, protocol) 
		{
			this.spikeFrequencies = null;
		}
	

		public override void ReceiveDataPacket(object sender, DataPacketEventArgs dpea)
		{
			if (dpea == null)
				return;
			if (dpea.Data is TypeSpikeData)
				this.spikeData = (TypeSpikeData)dpea.Data;
			else if (dpea.Data is TypeSortedSpikeData)
				this.spikeData = ((TypeSortedSpikeData)dpea.Data).SpikeData;
			else
				throw PDebug.Ex(this, "Invalid data type");
			
			// return if the data type is not a forward new data block
			if (this.spikeData.BlockInfo.TypeOfBlock != DataBlockInfo.BlockType.ForwardNew)
				return;
			
			// COPY volatile values locked w/ locked for GUIThread changes
			double currentBlockTime_secs;
			int currentBlockNumber;
			int currentTraceNumber;
			lock (ssLock) {
				currentBlockTime_secs = (this.spikeData.BlockInfo.TraceStartOffset.TotalMilliseconds + this.spikeData.BlockInfo.BlockStartOffset.TotalMilliseconds) / 1000;
			}
			currentBlockNumber = this.spikeData.BlockInfo.BlockNumber;
			currentTraceNumber = this.spikeData.BlockInfo.TraceNumber;
			lock (ssLock) {
				this.settings.CurrentBlockTime_secs = currentBlockTime_secs;
				this.settings.CurrentBlockNumber = currentBlockNumber;
				this.settings.CurrentTraceNumber = currentTraceNumber;
			}
			PhaseMarkers phaseMarkers;
			lock (ssLock) {
				phaseMarkers = this.protocol.PhaseMarkersList;
			}
			
			// Add a new marker each time we loop back to the first block:
			// Was there a forward-type rejigger at the protocol level? If so, all the phase
			// markers will currently be lost because DeleteAll() sets MainList to an empty list.			
			if (this.spikeData.BlockInfo.BlockNumber == 0)
			{
				if (!this.protocol.HasSteppableProducer) 
				{
					this.protocol.DeleteAllPhases();
				}
				lock (this.ssLock) 
				{
					if (phaseMarkers.List.Count == 0)
					{					
						// Add Baseline marker to phase markers
						PhaseMarkers.PhaseMarker marker = new PhaseMarkers.PhaseMarker(0, currentBlockNumber, currentTraceNumber, "Baseline");
						phaseMarkers.Append(marker);
					}
				}
			}
			
			// if needed, move the last "next block" marker to the current marker
			lock (this.ssLock) {
				if (this.moveLastMarker == true) {
					phaseMarkers.MoveLastMarker(currentBlockTime_secs, currentBlockNumber, currentTraceNumber);
					this.moveLastMarker = false;
				}

			}
			// Data itself:
			// return if no data.....		for Cumulative.....
			if (this.spikeData.BlockInfo.TypeOfBlock != DataBlockInfo.BlockType.ForwardNew)
				return;
			ComputeSpikeFreqSettings snapshotSettings;
			lock (this.ssLock) {
				snapshotSettings = (ComputeSpikeFreqSettings)this.settings.Clone();
			}

			// update the sumSpikes variable
			// check if new data should be added to the fs array
			this.UpdateSpikeCount(this.spikeData, snapshotSettings);

			// notify the downstream nodes
			TypeCumulativeSpikeFrequencyData tcsfd = new TypeCumulativeSpikeFrequencyData(this.spikeFrequencies, spikeData.BlockInfo.ActiveChannels_cpy, phaseMarkers, this.spikeData.BlockInfo.SessionStartTime, this.spikeData.BlockInfo.StorageNamePrefix, this.settingsDirty);
			
			// Now that a packet has been sent out telling data/file writers about the data change, reset the dirty flag
			if (this.settingsDirty)
				this.settingsDirty = false;

			this.FirePacketReady(new DataPacketEventArgs(tcsfd));
		}

		private void UpdateSpikeCount(TypeSpikeData spikeData, ComputeSpikeFreqSettings snapshotSettings)
		{
			// reset if need be: including the first pass.
			int numChannels = spikeData.SpikesInAllChannels.Length;
			if  ((this.spikeFrequencies == null) || this.requestResetSumSpikes) 
			{
				this.spikeFrequencies = new CumulativeSpikeFrequencyData(numChannels, spikeData.NumClusters(), snapshotSettings.BinningWindowSize_ms);
				
				this.sumDuration_ms = new double[numChannels];
				// alloc one extra place for the non-clustered ("-1") index
				this.sumSpikes = new int[numChannels][];
				this.sumCenterOffset_ms = new double[numChannels];
				this.sumBlocks = new int[numChannels];
				for (int k = 0; k < numChannels; k++)
					this.ResetSumSpikes(spikeData, k);
				this.requestResetSumSpikes = false;
				
				// Track dirty state
				this.settingsDirty = true;
			}
			if (numChannels != this.spikeFrequencies.NumChannels)
				throw PDebug.Ex(this, "The number of channels has changed in the middle of a run");

			// goal1: create all or partial mapping
			int channel;
			int ss;
			for (channel = 0; channel < numChannels; channel++) 
			{
				if (spikeData.BlockInfo.ActiveChannels_ref[channel])
				{
					// reset per-specific channel summing vars if the number of channels has changed...
					this.ResetChannelIfNeeded(spikeData, channel);

					// inc the total duration for a given channel,
					// cache the center offset
					// add the total number of events per a given channel.
					// since the block duration was between two rounded samping points, rounding it again results in no skipping
					this.sumDuration_ms[channel] += Math.Round(spikeData.BlockInfo.BlockDuration_ms);
					this.sumCenterOffset_ms[channel] = spikeData.BlockInfo.TraceStartOffset.TotalMilliseconds + spikeData.BlockInfo.BlockStartOffset.TotalMilliseconds + spikeData.BlockInfo.BlockDuration_ms;
					// inc the number of blocks counted in a given channel
					this.sumBlocks[channel]++;
					for (ss = -1; ss < spikeData.NumClusters(channel); ss++) 
					{
						// the below "ss1" var converts the iterator over -1... to 0...
						int ss1 = (ss + 1);
						
						int spikeCounts = spikeData.GetCounts(channel,ss);
						this.sumSpikes[channel][ss1] += spikeCounts;
					}
				}
			}
			// goal2: accounting
			if (snapshotSettings.BinningByTrace)
			{
				if (spikeData.BlockInfo.IsLastBlockOfTrace)
				{
					for (channel = 0; channel < numChannels; channel++) 
					{
						if (spikeData.BlockInfo.ActiveChannels_ref[channel])
							this.AddNewFreqPoint(spikeData, channel);
					}
				}
			}
			else 
			{
				// Then the snapshot is BinningByTime
				for (channel = 0; channel < numChannels; channel++) 
				{
					if (this.sumDuration_ms[channel] >= snapshotSettings.BinningWindowSize_ms) 
					{
						this.AddNewFreqPoint(spikeData, channel);
						this.ResetSumSpikes(spikeData, channel);
					}
				}
			}

			// goal3: finalization/initialization of counts each trace boundary
			if (spikeData.BlockInfo.IsLastBlockOfTrace) 
			{
				for (channel = 0; channel < numChannels; channel++) 
					this.ResetSumSpikes(spikeData, channel);
			}
		}

		/// <summary>
		/// Reinitializes the sumSpikes * sumDuration channel variables.
		/// </summary>
		private void ResetSumSpikes(TypeSpikeData spikeData, int channel)
		{
			this.sumDuration_ms[channel] = 0;
			// NOTE We alloc one extra place for the non-clustered spikes at k[0]
			this.sumSpikes[channel] = new int[spikeData.NumClusters(channel)+1];
			this.sumCenterOffset_ms[channel] = 0;
			this.sumBlocks[channel] = 0;
		}

		/// <summary>
		/// Calculates the freq using the current sustained duration and total spike counts.
		/// </summary>
		/// <param name="spikeData"></param>
		/// <param name="channel"></param>
		private void AddNewFreqPoint(TypeSpikeData spikeData, int channel)
		{
			double[] centerOffset_ms = new double[spikeData.NumClusters(channel) + 1];
			double[] freq_Hz = new double[spikeData.NumClusters(channel) + 1];
			for (int j = -1; j < spikeData.NumClusters(channel); j++) 
			{
				int jp1 = j + 1;
				centerOffset_ms[jp1] = this.sumCenterOffset_ms[channel];
				if (this.sumDuration_ms[channel] > 0)
					// Convert: freq_Hz = 1000 * sumSpikes/sumDurations_ms
					freq_Hz[jp1] = 1000 * this.sumSpikes[channel][jp1] / this.sumDuration_ms[channel];
				else
					freq_Hz[jp1] = -1;
			}
			this.spikeFrequencies.Add(channel, centerOffset_ms, freq_Hz);
		}

		

		private void ResetChannelIfNeeded(TypeSpikeData spikeData, int channel)
		{
			if (spikeFrequencies == null)
				throw PDebug.Ex(this, "spikeFrequencies is null");
			if (sumSpikes == null)
				throw PDebug.Ex(this, "sumSpikes is null");
			if (spikeData == null)
				throw PDebug.Ex(this, "spikeData is null");
			// NOTE We alloc one extra place for the non-clustered spikes at k[0]
			if ((this.sumSpikes[channel] == null) || (this.sumSpikes[channel].Length != 
				spikeData.NumClusters(channel)+1)) 
			{
				this.spikeFrequencies.ResetChannel(channel, spikeData.NumClusters(channel));
				// NOTE We alloc one extra place for the non-clustered spikes at k[0]
				this.sumSpikes[channel] = new int[spikeData.NumClusters(channel)+1];
			}
		}

		public void RequestReset()
		{
			this.requestResetSumSpikes = true;
		}

		public override string InitOnStartFromStop()
		{
			this.spikeFrequencies = null;
			this.moveLastMarker = false;
			return null;

		}
		public override string InitOnRecordFromStop()
		{
			this.InitOnStartFromStop();
			return null;
		}
		public override string InitOnStepFwdFromStop()
		{
			return InitOnStartFromStop();
		}
		public override void InitOnStepBackFromStop()
		{
			this.InitOnStartFromStop();
			return ;
		}

		public override void ReadSettingsFromXml(System.Xml.XmlTextReader tr)
		{

			lock(this.ssLock) 
			{
				this.settings.ReadFromXml(tr);
			}

		}
		public override void SaveSettingsToStream(StreamWriter sw)
		{
			lock(this.ssLock) 
			{
				this.settings.SaveToStream(sw);
			}
		}

		public override void MarkPhase(string phaseName)
		{
		}

		public override void UpdateDownstreamTarget(bool dirty)
		{
			if (dirty)
				this.SendDirtyPacket();
			else
				this.SendPacket();
			return;
		}

		public void SendPacket() 
		{
			if ((this.spikeFrequencies == null) || (this.spikeData == null) || (this.protocol == null) || (this.protocol.PhaseMarkersList == null))
				return;
			TypeCumulativeSpikeFrequencyData tempFreqTime = new TypeCumulativeSpikeFrequencyData(this.spikeFrequencies, this.spikeData.BlockInfo.ActiveChannels_cpy, this.protocol.PhaseMarkersList, this.spikeData.BlockInfo.SessionStartTime, this.spikeData.BlockInfo.StorageNamePrefix, this.settingsDirty);
			// Now that a packet has been sent out telling data/file writers about the data change, reset the dirty flag
			if (this.settingsDirty)
				this.settingsDirty = false;
			
			this.FirePacketReady(new DataPacketEventArgs(tempFreqTime));
		}
		
		public void SendDirtyPacket() 
		{
			if ((this.spikeFrequencies == null) || (this.spikeData == null) || (this.protocol == null) || (this.protocol.PhaseMarkersList == null))
				return;
			this.moveLastMarker = false;
			TypeCumulativeSpikeFrequencyData tempFreqTime = new TypeCumulativeSpikeFrequencyData(this.spikeFrequencies, this.spikeData.BlockInfo.ActiveChannels_cpy, this.protocol.PhaseMarkersList, this.spikeData.BlockInfo.SessionStartTime, this.spikeData.BlockInfo.StorageNamePrefix, true);
			// Now that a packet has been sent out telling data/file writers about the data change, reset the dirty flag
			if (this.settingsDirty)
				this.settingsDirty = false;
			
			this.FirePacketReady(new DataPacketEventArgs(tempFreqTime));
		}
 
	}
}
