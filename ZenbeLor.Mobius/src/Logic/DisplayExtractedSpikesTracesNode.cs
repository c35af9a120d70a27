/*
 * Buffers incoming data packets for a display of extracted spike traces and tells the node's UI to
 * redraw after each packet it accepts. Each packet is handled against a cloned snapshot of the
 * settings. Raw electrode blocks and spike blocks go into separate block FIFOs whose size comes
 * from the trace duration. Sorted spike data also replaces the cluster means, and cumulative
 * frequency data is stored as received. ssLock guards the settings and dataLock guards the
 * received data and FIFOs. Starting from stop clears every buffer.
 */
using NationalInstruments.UI;
using System;
using System.Drawing;
using System.IO;
using System.Xml;
using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Tools.Math;

namespace ZenbeLor.Mobius.Logic {
	public class DisplayExtractedSpikesTracesNode : BaseConsumerNode 
   {
      private TypeMed64Data med64Data;
      private TypeSpikeData spikeData;
      private TypeClusterMeans clusterMeans;
      private TypeCumulativeSpikeFrequencyData frequencyData;

      /// <summary>
      /// Guards the received data fields and both FIFOs; where both locks are held, this one is
      /// taken before ssLock.
      /// </summary>
      public object dataLock = new object();
      private Med64DataFifo med64DataFifo = new Med64DataFifo();
      private SpikeDataFifo spikeDataFifo = new SpikeDataFifo();

      public object ssLock = new object();
      public DisplayExtractedSpikesTracesSettings settings = new DisplayExtractedSpikesTracesSettings();

      public DisplayExtractedSpikesTracesNode(Node node, Protocol protocol)
         : base(node, protocol) {
         lock (ssLock) {
            // Hands the protocol's phase marker list to the settings, which MovePhaseMarker later
            // looks up by index.
            settings.PhaseMarkersList = protocol.PhaseMarkersList;
         }

      }

			public override void ReceiveDataPacket(object sender, DataPacketEventArgs dpea) {
         if (dpea == null) {
            return;
         }

         DisplayExtractedSpikesTracesSettings snapshotSettings;
         lock (ssLock) {
            // Cloning under ssLock gives processing a consistent copy, and the lock is held only
            // for the copy.
            snapshotSettings = (DisplayExtractedSpikesTracesSettings)settings.Clone();
         }
         ProcessPacket(dpea, snapshotSettings);
      }

      private void ProcessPacket(DataPacketEventArgs dpea, DisplayExtractedSpikesTracesSettings snapshotSettings) {
         // Dispatches on the packet's runtime type; an unknown type throws before the display is
         // updated.
         if (dpea.Data is TypeMed64Data) {
            this.med64Data = (TypeMed64Data)dpea.Data;
            UpdateMed64BlockFIFO(snapshotSettings);
            lock (ssLock) {
               // Written to the live settings rather than the snapshot, so the next packet's
               // snapshot sees the new active channels.
               settings.ActiveChannels_cpy = med64Data.BlockInfo.ActiveChannels_cpy;
            }
         } else if (dpea.Data is TypeSpikeData) {
            spikeData = (TypeSpikeData)dpea.Data;
            UpdateSpikeBlockFIFO(snapshotSettings);
            lock (ssLock) {
               settings.ActiveChannels_cpy = spikeData.BlockInfo.ActiveChannels_cpy;
            }
         } else if (dpea.Data is TypeSortedSpikeData) {
            // The sorted path updates spike data and cluster means under one dataLock so readers
            // never see them out of step; UpdateSpikeBlockFIFO re-enters the same lock.
            lock (dataLock) {
               TypeSortedSpikeData data = (TypeSortedSpikeData)dpea.Data;
               spikeData = data.SpikeData;
               clusterMeans = data.ClusterMeans;
               UpdateSpikeBlockFIFO(snapshotSettings);
               lock (ssLock) {
                  settings.ActiveChannels_cpy = spikeData.BlockInfo.ActiveChannels_cpy;
               }
            }
         } else if (dpea.Data is TypeCumulativeSpikeFrequencyData) {
            lock (dataLock) {
               frequencyData = (TypeCumulativeSpikeFrequencyData)dpea.Data;
            }
         } else {
            throw PDebug.Ex(this, "Data type mismatch");
         }
         iNodeUi.UpdateDisplay();
      }

     
      private void UpdateMed64BlockFIFO(DisplayExtractedSpikesTracesSettings snapshotSettings) {
         int fifoSize;
         lock (dataLock) {
            if (snapshotSettings.TraceDuration_ms == -1) {
               fifoSize = 1; // grab one block only
            } else {
               // FIFO length in blocks is the duration divided by 500 with integer division: 2000
               // ms gives 4 blocks, 750 gives 1, and under 500 gives 0.
               fifoSize = snapshotSettings.TraceDuration_ms / 500;
            }
            // Any resize drops all held blocks, so blocks buffered under the old duration are not
            // mixed with new ones.
            if (med64DataFifo.Size != fifoSize) {
               // the TraceDuration has changed, we need to clear out the fifo now
               med64DataFifo.Clear();
               med64DataFifo.Size = fifoSize;
            }
            // A repeated block is ignored; Backward blocks are added at the start and Forward or
            // ForwardOld blocks at the end.
            if (med64DataFifo.BlockIsInFifo(med64Data)) {
               // do nothing
            } else if (med64Data.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.Backward) {
               med64DataFifo.AddToStart(med64Data);
            } else if (med64Data.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.Forward || med64Data.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.ForwardOld) {
               med64DataFifo.AddToEnd(med64Data);
            } else {
               throw PDebug.Ex(this, "Invalid block type");
            }
         }
      }

      /// <summary>
      /// Same sizing and placement rules as UpdateMed64BlockFIFO, applied to spikeData and the
      /// spike FIFO.
      /// </summary>
      private void UpdateSpikeBlockFIFO(DisplayExtractedSpikesTracesSettings snapshotSettings) {
         int fifoSize;
         lock (dataLock) {
            if (snapshotSettings.TraceDuration_ms == -1) {
               fifoSize = 1; // grab one block only
            } else {
               fifoSize = snapshotSettings.TraceDuration_ms / 500;
            }
            if (spikeDataFifo.Size != fifoSize) {
               // the TraceDuration has changed, we need to clear out the fifo now
               spikeDataFifo.Clear();
               spikeDataFifo.Size = fifoSize;
            }
            if (spikeDataFifo.BlockIsInFifo(spikeData)) {
               // do nothing
            } else if (spikeData.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.Backward) {
               spikeDataFifo.AddToStart(spikeData);
            } else if (spikeData.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.Forward || spikeData.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.ForwardOld) {
               spikeDataFifo.AddToEnd(spikeData);
            } else {
               throw PDebug.Ex(this, "Invalid block type");
            }
         }
      }

      public ProtocolSettings ProtocolSettings {
         get { return base.protocol.settings;}
      }

      /// <summary>
      /// The lock only guards reading the field; callers get the live FIFO and use it outside the
      /// lock.
      /// </summary>
      public Med64DataFifo Med64DataFifo {
         get { 
            lock (dataLock) {
               return med64DataFifo;
            }
         }
      }

      public SpikeDataFifo SpikeDataFifo {
         get { 
            lock (dataLock) {
               return spikeDataFifo;
            }
         }
      }

      public TypeClusterMeans ClusterMeans {
         get { 
            lock (dataLock) {
               return clusterMeans;
            }
         }
      }

      public TypeCumulativeSpikeFrequencyData FrequencyData {
         get { 
            lock (dataLock) {
               return frequencyData;
            }
         }
      }

      /// <summary>
      /// All three start-from-stop transitions reset state the same way.
      /// </summary>
      public override string InitOnStartFromStop() {
         InitOnStart();
         return null;
      }

      public override string InitOnRecordFromStop() {
         InitOnStart();
         return null;
      }

      public override string InitOnStepFwdFromStop() {
         InitOnStart();
         return null;
      }

      /// <summary>
      /// Drops the last received data and empties both FIFOs so a new run starts without blocks
      /// from the previous one.
      /// </summary>
      public void InitOnStart() {
         lock (dataLock) {
            med64Data = null;
            spikeData = null;
            clusterMeans = null;
            frequencyData = null;
            med64DataFifo.Clear();
            spikeDataFifo.Clear();
         }
      }

/// <summary>
/// Reading and saving happen under ssLock so they cannot interleave with snapshot cloning.
/// </summary>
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
      /// <summary>
      /// The phase name is not used; only the NewMarker flag is set.
      /// </summary>
      public override void MarkPhase(string phaseName) {
         lock (ssLock) {
            settings.NewMarker = true;
         } 
      }
      #endregion

      public override void UpdateDisplay() {
         iNodeUi.UpdateDisplay();
      }

		/// <summary>
		/// Scans the channel's first frequency series, dividing its times by 1000 to get seconds,
		/// and stops at the first point at or after newTime_secs. The marker then moves to the
		/// point before it, or to the first point when i is 0. With times 0, 500 and 1000 and
		/// newTime_secs 0.7, the scan stops at i = 2 and the marker gets trace 1 at 0.5 s. If no
		/// point reaches newTime_secs, nothing moves but displays still refresh.
		/// </summary>
		public void MovePhaseMarker(double prevTime_secs, double newTime_secs, int channel, int indexOfMark) {
			lock (ssLock) {
				for (int i = 0; i < frequencyData.Data.MaxNumPoints(); i++) {
					double time = frequencyData.Data.SpikeFreqsTime[channel][0][i]/1000;
					if (time >= newTime_secs) {
						// The clone is taken before the old marker is removed so its other fields
						// carry over to the reinserted marker.
						PhaseMarkers.PhaseMarker newMark = (PhaseMarkers.PhaseMarker)settings.PhaseMarkersList.List[indexOfMark].Clone();
						protocol.PhaseMarkersList.List.Remove(settings.PhaseMarkersList.List[indexOfMark]);
						newMark.TraceNumber =i==0? i: i-1;
						newMark.TimeStamp_secs = i==0? time: frequencyData.Data.SpikeFreqsTime[channel][0][i-1]/1000;
						protocol.PhaseMarkersList.Insert(newMark);
						break;
					}
				}
				protocol.UpdateDisplays();
				protocol.UpdateDownstreamTargets(true);
			}
		}

      #region statistics computes

      /// <summary>
      /// Gives the population standard deviation, dividing by N, of one channel in the most
      /// recently received raw block only, not the whole FIFO. For values 1 and 3 the mean is 2,
      /// the squared deviations sum to 2, and the result is sqrt(2 / 2) = 1.
      /// </summary>
      public void ComputeSD(int channel, ref double result, ref double mean) {
         result = double.NaN;
         mean = double.NaN;
         // Both outputs stay NaN when the FIFO holds nothing.
         if (med64DataFifo == null || med64DataFifo.Length == 0) {
            return;
         }
         double accumulator = 0;
         for (int i = 0; i < med64Data.Length; i++) {
            accumulator = accumulator + med64Data.DataMatrix[i, channel];
         }
         mean = accumulator / med64Data.Length;
         accumulator = 0.0;
         for (int i = 0; i < med64Data.Length; i++) {
            double value = (med64Data.DataMatrix[i, channel] - mean);
            accumulator = accumulator + value * value;
         }
         result = Math.Sqrt(accumulator / med64Data.Length);
      }
      #endregion
   }
}
