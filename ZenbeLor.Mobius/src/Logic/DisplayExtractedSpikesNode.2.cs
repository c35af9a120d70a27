/*
 * Receives data packets from upstream nodes, keeps the latest raw block, spike block, cluster
 * means and cumulative spike-frequency data, and buffers raw and spike blocks in two FIFOs that
 * the display reads. ReceiveDataPacket clones the settings under ssLock, then ProcessPacket
 * branches on the packet's runtime type, stores the data, updates the matching FIFO and asks the
 * UI to redraw. ssLock guards the settings and dataLock guards the data and FIFOs; the
 * sorted-spike branch nests ssLock inside dataLock. The start, record and step-forward init
 * methods all clear the stored data and both FIFOs. MovePhaseMarker re-times a phase marker
 * against the frequency timeline, and ComputeRMS measures one channel of the latest raw block.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Design;
using System.Xml;
using System.IO;

using ZenbeLor.Tools.Math;
using ZenbeLor.Tools.Diagnostics;

using ZenbeLor.Mobius.Nodes.Gui;
namespace ZenbeLor.Mobius.Logic
{
   /// <summary>
   /// Display-side consumer node; it produces nothing downstream and only holds data for its UI.
   /// </summary>
   public class DisplayExtractedSpikesNode : BaseConsumerNode
   {
       //=======================================================================================
       // Private FileData
       //=======================================================================================
        public object dataLock = new object();
        // reference to data from GRM
         private TypeMed64Data  med64Data;
         /// <summary>
         /// Latest spike block, set either by a plain spike packet or by the SpikeData part of a
         /// sorted-spike packet.
         /// </summary>
         private TypeSpikeData  spikeData;
         /// <summary>
         /// Set only by sorted-spike packets, so it keeps its last value while plain spike packets
         /// arrive; null after any init call.
         /// </summary>
         private TypeClusterMeans clusterMeans;
         private TypeCumulativeSpikeFrequencyData  frequencyData;

         /// <summary>
         /// Raw blocks are held in a FIFO sized from the trace duration: backward blocks are added
         /// at the front and forward blocks at the end, so the buffer stays in time order while
         /// stepping either way.
         /// </summary>
         private Med64DataFifo  med64DataFifo = new Med64DataFifo();
         private SpikeDataFifo  spikeDataFifo = new SpikeDataFifo();

         // lock object used any time the object's state is about to be modified
         public  object ssLock = new object();
        
         // user configurable settings
         public  DisplayExtractedSpikesSettings settings = new DisplayExtractedSpikesSettings();
       //=======================================================================================
       // Contstructor
       //=======================================================================================
         public DisplayExtractedSpikesNode(Node node, Protocol protocol)
            : base(node, protocol)
         {
           // The marker list is taken from the protocol here so MovePhaseMarker can find a marker
           // in it by index.
           lock (ssLock)
            {
                settings.PhaseMarkersList = protocol.PhaseMarkersList;
            }
        }
       //========================================================================================
       // Public methods
       //========================================================================================
        public override void ReceiveDataPacket(Object sender, DataPacketEventArgs dpea)
        {
            // data supplied by GenericRecordableMachine.InvokeDataPacket
            if (dpea == null)
            {
                // A null packet is dropped without touching stored data or refreshing the display.
                return;
            }

            DisplayExtractedSpikesSettings snapshotSettings;
            lock(ssLock)
            {
              // Processing works on a cloned snapshot so settings changed during processing cannot
              // affect it; the values ProcessPacket writes back go into the live settings and only
              // reach the next packet's snapshot.
              snapshotSettings = (DisplayExtractedSpikesSettings)settings.Clone();
            }

            ProcessPacket(dpea, snapshotSettings);
        }
       //========================================================================================
        private void ProcessPacket(DataPacketEventArgs dpea, DisplayExtractedSpikesSettings snapshotSettings)
        {
            // Any type not matched below throws, and the display is not refreshed for that packet.
            if (dpea.Data is TypeMed64Data)
            {
                lock (dataLock)
                {
                    med64Data = (TypeMed64Data)dpea.Data;

                    UpdateMed64BlockFIFO(snapshotSettings);
                }
            }
            else if (dpea.Data is TypeSpikeData)
            { 
                spikeData = (TypeSpikeData)dpea.Data;

                UpdateSpikeBlockFIFO(snapshotSettings);

                lock(ssLock)
                {
                  // Only spike packets refresh the channel flags and sampling rate in the
                  // settings; raw packets never change them.
                  settings.ActiveChannels_cpy = spikeData.BlockInfo.ActiveChannels_cpy;
                  settings.SamplingFreq_Hz = spikeData.BlockInfo.SamplingFreq_Hz;
                }
            }
            else if (dpea.Data is TypeSortedSpikeData)
            {
                lock (dataLock)
                {
                    TypeSortedSpikeData tempData = (TypeSortedSpikeData)dpea.Data;
                    // spikeData must be replaced before UpdateSpikeBlockFIFO runs, because that
                    // method reads the field rather than taking a parameter.
                    spikeData = tempData.SpikeData;
                    clusterMeans = tempData.ClusterMeans;
                    UpdateSpikeBlockFIFO(snapshotSettings);

                    lock (ssLock)
                    {
                        settings.ActiveChannels_cpy = spikeData.BlockInfo.ActiveChannels_cpy;
                        settings.SamplingFreq_Hz = spikeData.BlockInfo.SamplingFreq_Hz;
                    }
                }
            }
            else if (dpea.Data is TypeCumulativeSpikeFrequencyData)
            {
                lock (dataLock)
                {
                    frequencyData = (TypeCumulativeSpikeFrequencyData)dpea.Data;
                }
            }
            else
            {
                throw PDebug.Ex(this, "Data type mismatch");
            }
         
         // Runs after every recognised packet, including frequency data, which touches neither
         // FIFO.
         iNodeUi.UpdateDisplay();
       //===========================================
        }
       //========================================================================================
        private void UpdateMed64BlockFIFO(DisplayExtractedSpikesSettings snapshotSettings)
        {
            lock(dataLock)
            {
                int fifoSize;

                // A trace duration of -1 gives a one-block FIFO.
                if (snapshotSettings.TraceDuration_ms == -1)
                {
                    fifoSize = 1;
                }
                else
                {
                     // Integer division with 500 as the divisor, e.g. 5000 gives 10 slots and 1200
                     // gives 2.
                     fifoSize = snapshotSettings.TraceDuration_ms/500;
                }
                // Changing size clears the FIFO first, so blocks kept for the previous trace
                // length are discarded.
                if ( med64DataFifo.Size != fifoSize )
                {
                    med64DataFifo.Clear();
                    med64DataFifo.Size = fifoSize;
                }

                // A block already in the FIFO, as judged by BlockIsInFifo, is not added a second
                // time.
                if ( !med64DataFifo.BlockIsInFifo(med64Data) )
                {
                    // Forward equals ForwardNew, so ForwardNew and ForwardOld go to the end;
                    // Unknown reaches the throw.
                    if ( med64Data.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.Backward )
                    {
                        med64DataFifo.AddToStart(med64Data);
                    }
                    else if ( med64Data.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.Forward ||
                        med64Data.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.ForwardOld )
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
       //========================================================================================
        private void UpdateSpikeBlockFIFO(DisplayExtractedSpikesSettings snapshotSettings)
        {
            lock (dataLock)
            {
                int fifoSize;

                if (snapshotSettings.TraceDuration_ms == -1)
                {
                    fifoSize = 1;
                }
                else
                {
                    fifoSize = snapshotSettings.TraceDuration_ms / 500;
                }
                // Also cleared when the spike block reports new clusters, so blocks sorted against
                // the old clusters are not shown beside the new ones.
                if (spikeDataFifo.Size != fifoSize || spikeData.HasNewClusters)
                {
                    spikeDataFifo.Clear();
                    spikeDataFifo.Size = fifoSize;
                }

                if (!spikeDataFifo.BlockIsInFifo(spikeData))
                {
                    if (spikeData.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.Backward)
                    {
                        spikeDataFifo.AddToStart(spikeData);
                    }
                    else if (spikeData.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.Forward ||
                        spikeData.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.ForwardOld)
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
        //========================================================================================
        public ProtocolSettings ProtocolSettings
        {
            // Passes through the protocol's settings object.
            get { return protocol.settings; }
        }
       //========================================================================================
        public Med64DataFifo Med64DataFifo
        {
         get
            {
                // Returns the live FIFO object, the same one ProcessPacket keeps filling, not a
                // copy.
                lock(dataLock)
                {
                    return med64DataFifo;
                }
            }
        }
        //========================================================================================
        public SpikeDataFifo SpikeDataFifo
        {
            get
            {
                lock (dataLock)
                {
                    return spikeDataFifo;
                }
            }
        }
        //========================================================================================
        public TypeClusterMeans ClusterMeans
        {
            get
            {
                // Null until a sorted-spike packet has arrived.
                lock (dataLock)
                    return clusterMeans;
            }
        }
        //========================================================================================
        public TypeCumulativeSpikeFrequencyData FrequencyData
        {
            get
            {
                lock (dataLock)
                    return frequencyData;
            }
        }
       //========================================================================================
        // Recordable IMachine Methods: used by BaseNodeLogic subclasses
       //========================================================================================
        public override string InitOnStartFromStop()
       {
            // Prepare this node for streaming data
            lock (dataLock)
            {
                // Resetting everything under dataLock means no getter or ComputeRMS call sees a
                // partly cleared state.
                med64Data = null;
                spikeData = null;
                clusterMeans = null;
                frequencyData = null;
                med64DataFifo.Clear();
                spikeDataFifo.Clear();
            }
         return null;
       //==========
       }
       //========================================================================================
        public override string InitOnRecordFromStop()
       {
            // Prepare this node for streaming data
            InitOnStartFromStop();
         // Record start uses the same reset as a plain start.
         return null;
       //==========
       }
       //========================================================================================
        public override string InitOnStepFwdFromStop()
       {
            // Prepare this node for streaming data
            InitOnStartFromStop();
         // Step-forward start also uses the same reset.
         return null;
       //==========
       }
       //========================================================================================
        public override void ReadSettingsFromXml(XmlTextReader tr)
       {
            // Read in property values from a XML file
            lock (ssLock)
            {
                // Done under ssLock so no packet snapshot can be cloned from half-read settings.
                settings.ReadFromXml(tr);
            }
       //==========
       }
       //========================================================================================
        public override void SaveSettingsToStream(StreamWriter sw)
       {
            // Save the property values to the XML file
            lock (ssLock)
            {
                // Done under ssLock so the saved values are consistent with each other.
                settings.SaveToStream(sw);
            }
       //==========
       }
   //========================================================================================
        public override void MarkPhase(String phaseName)
        {
            // tells the logic object to mark a phase change
            lock (ssLock)
            {
                // Only the NewMarker flag is raised; the next packet's settings snapshot carries
                // it.
                settings.NewMarker = true;
            }
        }
   //========================================================================================
        public override void UpdateDisplay()
        {
            // Forwards straight to the node's UI.
            iNodeUi.UpdateDisplay();
        }
   //========================================================================================
        public void MovePhaseMarker(double prevTime_secs, double newTime_secs, int channel, int indexOfMark)
        {
            // we need to find the phase marker in the phasemarkerslist, and reset it's time stamp
            lock (ssLock)
            {
                // for this channel, find the sampling during which the phase marker was dropped
                for (int i = 0; i < frequencyData.Data.MaxNumPoints(); i++)
                {
                    // SpikeFreqsTime holds milliseconds, so dividing by 1000 gives seconds; the
                    // loop stops at the first sample at or after the new time.
                    double timeStamp_secs = (frequencyData.Data.SpikeFreqsTime[channel][0][i])/1000;

                    if (timeStamp_secs >= newTime_secs)
                    {
                        // take the stuff listed at the indexOfMark of settings.PhaseMarkersList and paste it into protocol.settings.protocolphasemarkerlist
                        PhaseMarkers.PhaseMarker newPhaseMarker = (PhaseMarkers.PhaseMarker)settings.PhaseMarkersList.List[indexOfMark].Clone();
                        // The original entry is removed from the protocol list by the object found
                        // at indexOfMark in the settings list.
                        protocol.PhaseMarkersList.List.Remove(settings.PhaseMarkersList.List[indexOfMark]);
                        // The marker snaps to the sample before the first one at or past the new
                        // time, unless that is sample 0. With times 0, 2, 4 s and a new time of 3
                        // s, i is 2, so the trace is 1 and the stamp 2 s; a new time of exactly 4
                        // s also lands on 2 s.
                        newPhaseMarker.TraceNumber = (i == 0)
                             ? i
                             : i - 1;
                        newPhaseMarker.TimeStamp_secs = (i == 0)
                             ? timeStamp_secs
                             : (frequencyData.Data.SpikeFreqsTime[channel][0][i - 1])/1000;
                        protocol.PhaseMarkersList.Insert(newPhaseMarker);
                        // If no sample reaches the new time, the marker is left where it was, but
                        // the displays are still refreshed below.
                        break;
                    }
                }

                // Refreshes the displays and then pushes the change to downstream nodes.
                protocol.UpdateDisplays();
                protocol.UpdateDownstreamTargets(true);
            }
        }
        /// <summary>
        /// Uses only the most recent raw block, not the whole FIFO.
        /// </summary>
        public double ComputeRMS(int channel)
        {
            // NaN is returned when no raw data has arrived since the last init call.
            double retVal = double.NaN;
            lock (dataLock)
            {
                if (med64DataFifo == null || med64DataFifo.Length == 0 || med64Data == null)
                {
                    return retVal;
                }

                // First pass gets the mean; the second sums squared deviations from it and divides
                // by N, so the result is the RMS about the mean. For samples 1 and 3 the mean is
                // 2, the squares are 1 and 1, and the result is sqrt(2/2) = 1.
                double cumSum = 0;
                int i;
                for (i = 0; i < med64Data.Length; i++)
                {
                    cumSum += med64Data.DataMatrix[i, channel];
                }
                double avg = cumSum / med64Data.Length;
                cumSum = 0;
                for (int j = 0; j < med64Data.Length; j++)
                {
                    double tmp = med64Data.DataMatrix[j, channel] - avg;
                    cumSum += tmp * tmp;
                }
                retVal = System.Math.Sqrt(cumSum / med64Data.Length);
            }

            return retVal;
        }
    //======================================================
   }
}
