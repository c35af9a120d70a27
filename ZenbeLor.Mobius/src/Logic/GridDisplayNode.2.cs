/*
 * Keeps the latest recorded TypeMed64Data blocks in a FIFO for a grid display. Each packet copies
 * its block timing and active channels into the settings, and a block that starts a new trace
 * empties the FIFO. The FIFO is then sized to the view window and the block is inserted. When
 * autoscale is on, the x and y ranges are recomputed before the node UI is asked to redraw.
 * incomingDataLock guards the latest block and the FIFO, and ssLock guards the settings.
 */
using System;
using System.IO;
using System.Xml;
using ZenbeLor.Mobius.AcquireMed64R3Data;
using ZenbeLor.Mobius.AcquireMed64R2PacingData;
using ZenbeLor.Mobius.AcquireMed64Data;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
	/// <summary>
	/// Stores the dat adn settings for a grid display node.
	/// </summary>
	public class GridDisplayNode : BaseConsumerNode
	{
		private const int fifoLimit_blocks = 1; // changed later in the ReceiveDataPacket method
		private TypeMed64Data med64DataIncoming;
		private DataBlockFifo fifo;
		public object incomingDataLock = new object();
		public object ssLock = new object();
		public GridDisplaySettings settings = new GridDisplaySettings();
		#region CTOR
		public GridDisplayNode(Node node, Protocol protocol) : base(node, protocol)
		{
			// The FIFO starts with a one-block limit, and each packet resets that limit from the
			// view window.
			fifo = new DataBlockFifo((uint)fifoLimit_blocks);
		}
		#endregion

		#region Properties
		public ProtocolSettings ProtocolSettings
		{
			get
			{
				return this.protocol.settings;
			}
		}
		public DataBlockFifo Fifo
		{
			get
			{
				lock (incomingDataLock)
				{
				    return fifo;
				}
			}
		}
		#endregion

		#region Receiving
		public override void ReceiveDataPacket(object sender, DataPacketEventArgs dpea)
		{
			// A null packet is ignored and nothing is redrawn.
			if (dpea == null)
			{
				return;
			}	 

			if (! (dpea.Data is TypeMed64Data))
			{
				throw PDebug.Ex("Grid display", "Data type mismatch");
			}

			lock (incomingDataLock)
			{
				med64DataIncoming = (TypeMed64Data)dpea.Data;
			}

			double ms_to_be_displayed;
			lock (ssLock)
			{
				settings.SamplingFreq_Hz = this.med64DataIncoming.BlockInfo.SamplingFreq_Hz;
				settings.BlockDuration_ms = this.med64DataIncoming.BlockInfo.BlockDuration_ms;
				settings.ActiveChannels_ref = med64DataIncoming.BlockInfo.ActiveChannels_cpy;
				// XMaxRange_ms is the view window; it is read under the lock and used below to
				// size the FIFO.
				ms_to_be_displayed = (double)settings.XMaxRange_ms;
			}


			
			if (med64DataIncoming.BlockInfo.IsFirstBlockOfTrace)
			{
				lock (incomingDataLock) { fifo.Clear(); }
			}
			
			// Compute how many blocks are to be displayed
			double blocksOfData;
			// Example: a 1000 ms window with 500 ms blocks holds 2 blocks, while a 300 ms window
			// floors to 0, which becomes a limit of 1.
			blocksOfData = Math.Floor(ms_to_be_displayed/med64DataIncoming.BlockInfo.BlockDuration_ms);
			fifo.BufferLimit = (blocksOfData == 0) ? 1 : (uint)blocksOfData;

			lock (incomingDataLock)
			{
				fifo.InsertAtEnd(this.med64DataIncoming);
			}

			if (settings.AutoScale || settings.AutoScaleOnce)
			{
				lock (ssLock)
				{
                    // Taken from the FIFO's length after insertion, so two 500 ms blocks give 1000
                    // ms.
                    settings.XMaxRange_ms = Math.Ceiling(med64DataIncoming.BlockInfo.BlockDuration_ms*fifo.BufferLength);
					settings.YMaxRange_uV = ComputeMaxY(fifo);
					settings.AutoScaleOnce = false;
				}
				iNodeUi.SetSettings();
			}

			if (iNodeUi == null)
			{
				PDebug.Ex(this, "iNodeGui is null");
			}
			iNodeUi.UpdateDisplay();
		}
		protected override void CleanupOnStop()
		{
		    this.fifo.Clear();
		}

		private double ComputeMaxY(DataBlockFifo fifo)
		{
			double yMax = 0;

			if (fifo == null)
			{
				return double.NaN;
			}
			
			// Adds 5% headroom and rounds to a whole microvolt, so a 200 uV peak gives 210.
			yMax = 1.05*fifo.MaxYValue_uV;

            return Math.Round(yMax);
		}
		#endregion

		#region Read/Write
		public override void ReadSettingsFromXml(XmlTextReader tr)
		{
			lock (ssLock)
			{
				settings.ReadFromXml(tr);
			}
		}
		/// <summary>
		/// Saves under the same lock that guards the per-block settings updates.
		/// </summary>
		public override void SaveSettingsToStream(StreamWriter sw)
		{
			lock (ssLock)
			{
				settings.SaveToStream(sw);
			}
		}
		#endregion

	} // end class GridDisplayNode
}
