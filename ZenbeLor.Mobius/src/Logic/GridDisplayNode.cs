// GridDisplayNode.cs
// ============================================================================

using System;
using System.Xml.Serialization;
using System.Xml;

using System.IO;

using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic {
  /// <summary>
  /// Receives recorded TypeMed64Data blocks, keeps the latest ones in a FIFO sized to the view
  /// window, copies block timing into the settings, rescales them when autoscale is on and asks the
  /// node UI to redraw.
  /// </summary>
  public class GridDisplayNode : BaseConsumerNode {

    /// <summary>
    /// One block is the starting FIFO limit, and also the limit used when the view window is
    /// shorter than one block.
    /// </summary>
    private const int fifoLimit_blocks = 1;
    

    private TypeMed64Data med64DataIncoming = null;
    private DataBlockFifo fifo = null;

    /// <summary>
    /// incomingDataLock guards the latest incoming block and FIFO insertion; ssLock guards the
    /// settings object.
    /// </summary>
    public object incomingDataLock = new object();
    public object ssLock = new object();

    // Settings storage area (accessed only through proper lock)
    public GridDisplaySettings settings = new GridDisplaySettings();

    public GridDisplayNode(Node node, Protocol protocol)
      : base(node, protocol) {
        fifo = new DataBlockFifo(fifoLimit_blocks);
      }

    public ProtocolSettings ProtocolSettings {
        get { return protocol.settings; }
    }

    public DataBlockFifo Fifo {
        get {
            lock (incomingDataLock) {
                return fifo;
            }
        }
      
    }

    public override void ReceiveDataPacket(object sender, DataPacketEventArgs dpea) {

      // Any other payload type throws before this node's state is touched.
      if (!(dpea.Data is TypeMed64Data)) {
        throw PDebug.Ex("Grid display", "Data type mismatch");
      }
      
      lock (incomingDataLock) {
        this.med64DataIncoming = (TypeMed64Data)dpea.Data;
      }

     // Place a local copy of settings in this function's stack frame
      // so the lock can be expeditiously released.
        double viewWindow_ms;
        // Block timing and active channels are copied into the settings, and the view window is
        // copied out, so the lock is released before the FIFO work.
        lock (ssLock) {
            settings.SamplingFreq_Hz = this.med64DataIncoming.BlockInfo.SamplingFreq_Hz;
            settings.BlockDuration_ms = this.med64DataIncoming.BlockInfo.BlockDuration_ms;
            settings.ActiveChannels_ref =
              med64DataIncoming.BlockInfo.ActiveChannels_cpy;
            viewWindow_ms = settings.XMaxRange_ms;
        }

        // A block that starts a new trace empties the FIFO, so blocks from the earlier trace are
        // not drawn beside it.
        if (med64DataIncoming.BlockInfo.IsFirstBlockOfTrace) {
            lock (incomingDataLock) { fifo.Clear(); }
        }

        // The limit is one block per whole block duration of view window: with 500 ms blocks a
        // 1200 ms window gives a limit of 2, and a 300 ms window gives 0, which falls back to
        // fifoLimit_blocks.
        double blocksInViewWindow = Math.Floor(viewWindow_ms / med64DataIncoming.BlockInfo.BlockDuration_ms);
        fifo.BufferLimit = blocksInViewWindow == 0 ? fifoLimit_blocks : (uint)blocksInViewWindow;

        // Insert data at end of FIFO
        lock (incomingDataLock) {
            fifo.InsertAtEnd(med64DataIncoming);
        }

        // AutoScaleOnce is cleared after a single rescale, while AutoScale stays set, so every
        // block rescales for as long as it is on.
        bool mustUpdateSettings = settings.AutoScale || settings.AutoScaleOnce;
        if (mustUpdateSettings) {
            lock (ssLock) {
                // The x range covers every buffered block: 500 ms blocks with 2 in the FIFO give
                // 1000 ms.
                settings.XMaxRange_ms = Math.Ceiling(med64DataIncoming.BlockInfo.BlockDuration_ms * fifo.BufferLength);
                settings.YMaxRange_uV = ComputeMaxY(fifo);

                // Deactivate autoscale flag even for AutoScale == true
                settings.AutoScaleOnce = false;

            }
            // SetSettings runs before UpdateDisplay, so the new ranges are in place when the
            // redraw happens.
            iNodeUi.SetSettings();
        }
        if (iNodeUi == null) {
            throw PDebug.Ex(this, "iNodeGui is null");
        }
        iNodeUi.UpdateDisplay();
    }

      protected override void CleanupOnStop() {
          this.fifo.Clear();
      }

      // ----------------------------------------------------------------------
      // Method: ComputeMaxY
      private double ComputeMaxY(DataBlockFifo fifo) {
          // Returns NaN when there is no FIFO.
          double maxY = 0;
          if (fifo == null) {
              return double.NaN;
          }
          // Adds 5% headroom and rounds to a whole microvolt: a 200 uV peak gives 210, and 95 uV
          // gives 99.75, which rounds to 100.
          maxY = 1.05 * fifo.MaxYValue_uV; // give some headroom 
          return Math.Round(maxY); // round to whole micro volt
      }

#region xml read/write methods

      public override void ReadSettingsFromXml(XmlTextReader tr) {
          // The same ssLock as ReceiveDataPacket, so a settings load never overlaps a block
          // update.
          lock (ssLock) {
              settings.ReadFromXml(tr);
          }
      }

      public override void SaveSettingsToStream(StreamWriter sw) {
          lock (ssLock) {
              settings.SaveToStream(sw);
          }
      }


#endregion
  }
}
