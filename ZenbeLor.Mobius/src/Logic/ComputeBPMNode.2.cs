using System;
using System.Collections.Generic;
using System.Xml;
using ZenbeLor.Tools.Diagnostics;
using System.IO;

namespace ZenbeLor.Mobius.Logic {
	public class ComputeBPMNode : BaseConsumerNode {
		private CumulativeSpikeFrequencyData spikeFrequencies;
		private int[] sumBlocks;
		double[] sumCenterOffset_ms;
		private TypeSpikeData spikeData;
		int[][] sumSpikes;
		double[] sumDuration_ms;
		bool requestResetSumSpikes=false;
		bool settingsDirty = false;
		bool moveLastMarker = false;

	
		public object ssLock = new Object();
		public ComputeBMPSettings settings = new ComputeBMPSettings();

		public ComputeBPMNode(Node node, Protocol protocol) : base(node, protocol) {
			spikeFrequencies = null;
 		}

		public override void ReceiveDataPacket(object sender, DataPacketEventArgs dpea) {
			if(dpea == null) {
				return ;
			}	
			if(dpea.Data is TypeSpikeData) {
				spikeData = (TypeSpikeData)dpea.Data;
			} else if(dpea.Data is TypeSortedSpikeData) {
				spikeData = ((TypeSortedSpikeData)dpea.Data).SpikeData;
			} else {
				throw PDebug.Ex(this, "Invalid data type");
			}
			// we should only count the spikes if this is a Forward block
			if (spikeData.BlockInfo.TypeOfBlock != DataBlockInfo.BlockType.Forward) {
				return;
			}

			// the current block time can be calculated as follows:
			// trace-start-time + block-start-time
			double currentBlockTime;
			lock (ssLock) {
				currentBlockTime = (spikeData.BlockInfo.TraceStartOffset.TotalMilliseconds + spikeData.BlockInfo.BlockStartOffset.TotalMilliseconds)/1000;
			}
			int currentBlockNumber = spikeData.BlockInfo.BlockNumber;
			int currentTraceNumber = spikeData.BlockInfo.TraceNumber;
			lock (ssLock) {
				settings.CurrentBlockTime_secs = currentBlockTime;
				settings.CurrentBlockNumber = currentBlockNumber;
				settings.CurrentTraceNumber = currentTraceNumber;
			}
				
			PhaseMarkers phaseMarkersList;
			lock (ssLock) {
				phaseMarkersList = protocol.PhaseMarkersList;
			}
			if(spikeData.BlockInfo.BlockNumber == 0) {
				// if this is the first block and we dont have a producer steppable
				// then delete all phases from prev run
				if(protocol.HasSteppableProducer == false) {
					protocol.DeleteAllPhases();
				}
				lock (ssLock) {
					if (phaseMarkersList.List.Count == 0) {
						phaseMarkersList.Append(new PhaseMarkers.PhaseMarker(0.0, currentBlockNumber, currentTraceNumber, "Baseline"));
					}
				}
			}
			lock (ssLock) {
				if (moveLastMarker) {
					phaseMarkersList.MoveLastMarker(currentBlockTime, currentBlockNumber, currentTraceNumber);
					moveLastMarker = false;
				}
			}
			if(spikeData.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.Forward) {
				ComputeBMPSettings snapshotSettings;
				lock (ssLock) {
					snapshotSettings = (ComputeBMPSettings)this.settings.Clone();
				}
				UpdateSpikeCount(spikeData, snapshotSettings);
			}
			
			TypeCumulativeSpikeFrequencyData cumSpikeFrequencyData = 
				new TypeCumulativeSpikeFrequencyData(
				this.spikeFrequencies,
				spikeData.BlockInfo.ActiveChannels_cpy,
				phaseMarkersList,spikeData.BlockInfo.SessionStartTime,
				spikeData.BlockInfo.StorageNamePrefix,
				settingsDirty);
			if(settingsDirty) {
				settingsDirty = false;
			}
			FirePacketReady(new DataPacketEventArgs(cumSpikeFrequencyData));
		}
	
		private void UpdateSpikeCount(TypeSpikeData spikeData, ComputeBMPSettings snapshotSettings) {
			
			int numChannels = spikeData.SpikesInAllChannels.Length;
			
			if(this.spikeFrequencies == null || this.requestResetSumSpikes) {
				this.spikeFrequencies = new CumulativeSpikeFrequencyData(numChannels, spikeData.NumClusters(), snapshotSettings.BinningWindowSize_ms);
				this.sumDuration_ms = new double[numChannels];
				this.sumSpikes = new int[numChannels][];
				this.sumCenterOffset_ms = new double[numChannels];
				this.sumBlocks = new int[numChannels];
				for(int channel=0; channel<numChannels; channel++) {
					ResetSumSpikes(spikeData, channel);
				}
				this.requestResetSumSpikes = false;
				this.settingsDirty = true;
			}

			if(numChannels != this.spikeFrequencies.NumChannels) {
				throw PDebug.Ex(this, "The number of channels has changed in the middle of a run");
			}

			for(int channel=0; channel<numChannels; channel++) {
				// for each channel..
				if(spikeData.BlockInfo.ActiveChannels_ref[channel] == true) {
					// if this channel is gathering sorting data then we can
					// update the number of spikes since the reset for this channel
					ResetChannelIfNeeded(spikeData, channel);
					this.sumDuration_ms[channel] += Math.Round(spikeData.BlockInfo.BlockDuration_ms);
					this.sumCenterOffset_ms[channel] = spikeData.BlockInfo.TraceStartOffset.TotalMilliseconds + spikeData.BlockInfo.BlockStartOffset.TotalMilliseconds + spikeData.BlockInfo.BlockDuration_ms;
					this.sumBlocks[channel] ++;
					for(int cluster=-1; cluster < spikeData.NumClusters(channel); cluster++) {
						int index = cluster +1;
						this.sumSpikes[channel][index] 
							+= spikeData.GetCounts(channel,cluster);
					}
				}
			}
			
			if(snapshotSettings.BinningByTrace) {
				// check if we're at the end of the trace..
				if(spikeData.BlockInfo.IsLastBlockOfTrace) {
					// and if so, add new frequency data point for all active channels
					for(int channel=0; channel<numChannels; channel++) {
						if(spikeData.BlockInfo.ActiveChannels_ref[channel] == false) {
							continue;
						}
						AddNewFreqPoint(spikeData, channel);					
					}
				}
			} else {
				// check if this channel is ready to produce a new point..
				for(int channel=0; channel<numChannels; channel++) {
					if(this.sumDuration_ms[channel] >= snapshotSettings.BinningWindowSize_ms) {
						// and if so, append it to the list..
						AddNewFreqPoint(spikeData, channel);
						// and reset the counters..
						ResetSumSpikes(spikeData, channel);
					}
				}
			}
			// reset all sums to 0 if we reach the end of the trace
			if(spikeData.BlockInfo.IsLastBlockOfTrace) {
				for(int channel=0; channel<numChannels; channel++) {
					ResetSumSpikes(spikeData, channel);
				}
			}
		}
	
		private void ResetSumSpikes(TypeSpikeData spikeData, int channel) {
			// zero out the sums for this channel
			this.sumDuration_ms[channel] = 0;
			this.sumSpikes[channel] = new int[spikeData.NumClusters(channel)+1];
			this.sumCenterOffset_ms[channel] = 0;
			this.sumBlocks[channel] = 0;
		}
	
		private void AddNewFreqPoint(TypeSpikeData spikeData, int channel) {
			double[] xValues = new double[spikeData.NumClusters(channel)+1];
			double[] yValues = new double[spikeData.NumClusters(channel)+1];
			for(int cluster=-1; cluster<spikeData.NumClusters(channel); cluster++) {
				int index = cluster+1;
				xValues[index] = sumCenterOffset_ms[channel];
				// only give a frequency if more than 0 msec have elapsed
				// otherwise we get an "infinity" value..
				if(this.sumDuration_ms[channel] > 0) {
					yValues[index] = (1000 * this.sumSpikes[channel][index] ) / this.sumDuration_ms[channel];
					yValues[index] = yValues[index] * 60.0;
				} else {
					yValues[index] = -1;
				}
			}
			this.spikeFrequencies.Add(channel, xValues, yValues);
		}

		private void ResetChannelIfNeeded(TypeSpikeData spikeData, int channel) {
			if(this.spikeFrequencies == null) {
				throw PDebug.Ex(this, "spikeFrequencies is null");
			}
			if(this.sumSpikes == null) {
				throw PDebug.Ex(this, "sumSpikes is null");
			}
			if(spikeData == null) {
				throw PDebug.Ex(this, "spikeData is null");
			}
			// reset the data if we're gathering a channel for the first time..
			// or if the number of clusters in this channel changes for some reason
			if(this.sumSpikes[channel] == null ||
				this.sumSpikes[channel].Length != spikeData.NumClusters(channel)+1) {
				this.spikeFrequencies.ResetChannel(channel,spikeData.NumClusters(channel));
				sumSpikes[channel] = new int[spikeData.NumClusters(channel)+1];
			} 
		}

		/**
		* Called by the protocol to request a reset of the bpm statistics.
		* The statistics are rebuilt when the next block is counted.
		**/
		public void RequestReset() {
			this.requestResetSumSpikes = true;
		}
      
      public override string InitOnStartFromStop() {
         spikeFrequencies = null;
			moveLastMarker = false;
         return null;
		}

		public override string InitOnRecordFromStop() {
			InitOnStartFromStop();
			return null;
		}

		public override string InitOnStepFwdFromStop() {
			return InitOnStartFromStop();
		}
		public override void InitOnStepBackFromStop() {
			InitOnStartFromStop();
		}

		public override void ReadSettingsFromXml(XmlTextReader tr) {
			lock (ssLock) {
				settings.ReadFromXml(tr);
			}
		}

		public override void SaveSettingsToStream(StreamWriter sw) {
			lock (ssLock) {
				settings.SaveToStream(sw);
			}
		}

		#region markers

		public  override void MarkPhase(string phaseName) {
		}

		public override void UpdateDownstreamTarget(bool dirty) {
			if (dirty) {
				SendDirtyPacket();
			} else {
				SendPacket();
			}
		}

		/// <summary>
		/// Create a new packet and send it to all targets.
		/// </summary>
		public void SendPacket() {
			if (spikeFrequencies == null || spikeData == null || protocol == null || protocol.PhaseMarkersList == null) {
				return;
			}
			TypeCumulativeSpikeFrequencyData cumSpikeFrequencyData = 
				new TypeCumulativeSpikeFrequencyData (
				this.spikeFrequencies,
				spikeData.BlockInfo.ActiveChannels_cpy,
				protocol.PhaseMarkersList,spikeData.BlockInfo.SessionStartTime,
				spikeData.BlockInfo.StorageNamePrefix,
				settingsDirty);
			if(settingsDirty) {
				settingsDirty = false;
			}
			FirePacketReady(new DataPacketEventArgs(cumSpikeFrequencyData));
		}

		public void SendDirtyPacket() {
			if (spikeFrequencies == null || spikeData == null || protocol == null || protocol.PhaseMarkersList == null) {
				return;
			}
			moveLastMarker = false;
			TypeCumulativeSpikeFrequencyData cumSpikeFrequencyData = 
				new TypeCumulativeSpikeFrequencyData (
				this.spikeFrequencies,
				spikeData.BlockInfo.ActiveChannels_cpy,
				protocol.PhaseMarkersList,spikeData.BlockInfo.SessionStartTime,
				spikeData.BlockInfo.StorageNamePrefix,
				true);
			if(settingsDirty) {
				settingsDirty = false;
			}
			FirePacketReady(new DataPacketEventArgs(cumSpikeFrequencyData));
		}
		#endregion
	}
}
