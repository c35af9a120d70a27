/*
 * Collects Med64 data blocks into a FIFO for graph display and asks the node UI to redraw. Each
 * packet is processed against a snapshot of the display settings taken under ssLock, while the
 * FIFO changes only under dataLock. The UI reaches the FIFO through the Med64DataFifo property.
 * Starting or recording from stop clears the FIFO and resets the display.
 */
namespace ZenbeLor.Mobius.Logic
{
	using System.IO;
	using System.Xml;

	using ZenbeLor.Tools.Diagnostics;
	
	/// <summary>
	/// Demultiplex Raw Med64 data for display on graphs.
	/// 
	/// This data does not come as a Forward or Backward type packet - 
	/// it comes as Forward Old.
	/// </summary>
	public class DisplayRawDataNode : BaseConsumerNode
	{		
		// Settings
		public DisplayRawDataSettings settings = new DisplayRawDataSettings();
        public object ssLock = new object(); // Lock for settings snapshot object

        /// <summary>
        /// Holds the block being processed. It is taken from the packet when null and cleared again
        /// at the end of ProcessPacket.
        /// </summary>
        private TypeMed64Data med64Data;
        public object dataLock = new object(); // Lock for data object
        private Med64DataFifo med64DataFifo = new Med64DataFifo();

        public DisplayRawDataNode(Node node, Protocol protocol) 
			: base(node, protocol) 
		{
		}

        public ProtocolSettings ProtocolSettings
        {
            get { return protocol.settings; }
        }

		/// <summary>
		/// Copies the settings under ssLock, so the whole packet is processed with one consistent
		/// set even if settings are read from XML meanwhile.
		/// </summary>
		public override void ReceiveDataPacket(object sender, DataPacketEventArgs dpea) 
		{
            DisplayRawDataSettings dss;
            lock (ssLock)
            {
                dss = (DisplayRawDataSettings)settings.GetSnapshot();
            }
            ProcessPacket(dpea, dss);
		}

        /// <summary>
        /// Returns Med64 data in fifo
        /// </summary>
        public Med64DataFifo Med64DataFifo
        {
            // The lock covers only fetching the reference; callers then use the same FIFO object
            // this node writes to.
            get 
            {
                lock (dataLock)
                {
                    return med64DataFifo;
                }
            }
        }

        /// <summary>
        /// Call by parent protocol before protocol ready and started
        /// </summary>
        public override string InitOnStartFromStop()
        {
            lock (dataLock)
            {
                med64DataFifo.Clear();
            }
            iNodeUi.ResetDisplay();
            return null;
        }

        /// <summary>
        /// Call by parent protocol before protocol ready and recorded
        /// </summary>
        public override string InitOnRecordFromStop()
        {
            // Recording from stop needs the same reset: an empty FIFO and a reset display.
            InitOnStartFromStop();
            return null;
        }

		private void ProcessPacket(DataPacketEventArgs dpea, DisplayRawDataSettings snapshotSettings) 
		{
			// Only TypeMed64Data is accepted; any other payload throws.
			if (dpea.Data is TypeMed64Data) 
			{
				if (med64Data == null) 
				{
					med64Data = (TypeMed64Data)dpea.Data;
				} 
				else 
				{
                    // While a block is still held, the new one is only logged, and the held block
                    // is the one processed.
                    PDebug.Tag(this, "Already have packet of type: " + dpea.Data.GetType());
				}
			}
			else
			{
				throw PDebug.Ex(this, "Data type mismatch");
			}

            lock (ssLock)
            {
                // Copies the block's active channels into the live settings, not the snapshot, so
                // later snapshots carry them.
                settings.ActiveChannels_cpy = med64Data.BlockInfo.ActiveChannels_cpy;
            }

            // Grab the raw lock, update, release, request graph update
            lock (dataLock)
            {
                if (med64Data == null)
                    return;
                int fifoSize = 0;
                // A TraceDuration_ms of -1 keeps one block. Otherwise the size is the number of
                // whole 500 ms blocks, truncated: 1200 ms gives 2, and 400 ms gives 0.
                if (snapshotSettings.TraceDuration_ms == -1)
                    fifoSize = 1;
                else
                    fifoSize = (int)(snapshotSettings.TraceDuration_ms / 500);
                // A size change drops all held blocks, so blocks sized for an old trace length are
                // not kept alongside new ones.
                if (med64DataFifo.Size != fifoSize)
                {
                    med64DataFifo.Clear();
                    med64DataFifo.Size = fifoSize;
                }
                
                // A block already in the FIFO is not added a second time.
                if (!med64DataFifo.BlockIsInFifo(med64Data))
                {
                    // Backward blocks go to the front and Forward or ForwardOld blocks to the
                    // back; any other block type throws.
                    if (med64Data.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.Backward)
                    {
                        med64DataFifo.AddToStart(med64Data);
                    }
                    else if (med64Data.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.Forward
                        || med64Data.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.ForwardOld)
                    {
                        med64DataFifo.AddToEnd(med64Data);
                    }
                    else
                    {
                        throw PDebug.Ex(this, "Invalid block type");
                    }
                }
            }
            // The redraw is requested after dataLock is released, so the lock is not held while
            // the UI updates.
            iNodeUi.UpdateDisplay();
            lock (dataLock)
            {
                // Clearing the held block lets the next packet's data be taken.
                med64Data = null;
            }
		}
				
		public override void ReadSettingsFromXml(System.Xml.XmlTextReader tr) 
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
	}
}
