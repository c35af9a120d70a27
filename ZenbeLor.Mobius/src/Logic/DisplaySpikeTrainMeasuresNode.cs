/*
 * Receives cumulative spike-frequency packets, keeps the latest one for the display and asks the
 * display to refresh after each packet. The stored packet and its present flag are guarded by
 * dataLock, settings are guarded by ssLock, and the node reads and writes settings only under that
 * lock. Starting or recording from stop clears the stored data and refreshes the display once.
 */
using System;
using System.IO;
using System.Xml;

using NationalInstruments.UI;
using NationalInstruments.Analysis.Dynamics;
using NationalInstruments.Analysis.SpectralMeasurements;

using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// Logic node that displays spike train measures.
    /// </summary>
    public class DisplaySpikeTrainMeasuresNode : BaseConsumerNode
    {
        // Data and SettingsSnapShots members need to be updated together so in
        // the logic node we lock around both.
        
        //ClusterMeans data set
        public object dataLock = new Object();

        private TypeClusterMeans clusterMeans;
        private TypeCumulativeSpikeFrequencyData frequencyData;
        //End ClusterMeans data set

		private bool freqDataPresent;

        // The ssLock object will be used to synchronize access to the settings
        public object ssLock = new Object();
		public DisplaySpikeTrainMeasuresSettings settings =
            new DisplaySpikeTrainMeasuresSettings();

		/// <summary>
		/// Gives the settings the protocol's marker list, so the settings and the protocol hold the
		/// same list.
		/// </summary>
		public DisplaySpikeTrainMeasuresNode(Node node, Protocol protocol)
			: base(node, protocol)
		{
            lock (ssLock)
            {
                this.settings.PhaseMarkersList = protocol.PhaseMarkersList;
            }
		}

        public ProtocolSettings ProtocolSettings
        {
            get
            {
                return this.protocol.settings;
            }
        }

		//===================================================

		public TypeClusterMeans ClusterMeans
		{
			get 
			{
				TypeClusterMeans clusterMeans;
                lock (dataLock)
				{
					clusterMeans = this.clusterMeans;
				}

				return clusterMeans; 
			}
		}

		public  TypeCumulativeSpikeFrequencyData FrequencyData
		{
			get 
			{
				TypeCumulativeSpikeFrequencyData frequencyData;
                lock (dataLock)
				{
					frequencyData = this.frequencyData;
				}

				return frequencyData; 
			}
		}	

		//===================================================

		public override string InitOnStartFromStop()
		{
            lock(dataLock)
            {
                this.clusterMeans = null;
                this.frequencyData = null;
                this.freqDataPresent = false;
            }

            
        	iNodeUi.UpdateDisplay();
            
			return null;
		}

		/// <summary>
		/// Recording from stop resets the same way as starting.
		/// </summary>
		public override string  InitOnRecordFromStop()
		{
			InitOnStartFromStop();
			return null;
		}

		public override void ReceiveDataPacket(object sender,
			DataPacketEventArgs dpea)
		{
            DisplaySpikeTrainMeasuresSettings snapshotSettings;
            // The clone is taken under ssLock, so edits made to the live settings after this point
            // don't change the copy passed to ProcessPacket.
            lock (ssLock)
            {
                snapshotSettings = (DisplaySpikeTrainMeasuresSettings)
                    this.settings.Clone();
            }

            ProcessPacket(dpea, snapshotSettings);
		}

        private void ProcessPacket(DataPacketEventArgs dpea, 
            DisplaySpikeTrainMeasuresSettings snapshotSettings)
        {
            // Any other packet type throws through PDebug.Ex, so this node accepts only cumulative
            // spike-frequency data.
            if( dpea.Data is TypeCumulativeSpikeFrequencyData )
			{
                lock (dataLock)
				{
					this.frequencyData = 
						(TypeCumulativeSpikeFrequencyData)dpea.Data;
						
					this.freqDataPresent = true;
				}

                lock (ssLock)
                {
                    // The packet's channel mask is copied into the settings, so they follow
                    // whichever channels the incoming data marks active.
                    this.settings.ActiveChannels_cpy =
                        (bool[])this.frequencyData.ActiveChannels.Clone();
                }
			}
			else
			{
				throw PDebug.Ex(this, "Data type mismatch");
			}

			lock (dataLock)
			{
				// The refresh runs only while the present flag is set, and the flag is cleared
				// once the refresh has been requested.
				if (!this.freqDataPresent)
				{
					return;
				}
			}

			
			iNodeUi.UpdateDisplay();

			lock (dataLock)
			{
				this.freqDataPresent = false;
			}
        }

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

        public override void UpdateDisplay()
        {
            iNodeUi.UpdateDisplay();
        }

        public override void MarkPhase(string phaseName)
        {
            lock(ssLock)
            {
                settings.NewMarker = true;
            }
        }

        /// <summary>
        /// Moves a marker by its index in the protocol's shared list, then refreshes all displays
        /// and downstream targets so they see the new time.
        /// </summary>
        public void MovePhaseMarker(double prevTime_secs, double newTime_secs,
            int channel, int indexOfMark)
        {
            protocol.PhaseMarkersList.List[indexOfMark].TimeStamp_secs =
                newTime_secs;
            //
            // This needs to be called so that the XBar digitization subtree
            // ends up with a phaseMarker != null.
            //
            this.protocol.UpdateDisplays();
            this.protocol.UpdateDownstreamTargets(true);
        }
    }
}
