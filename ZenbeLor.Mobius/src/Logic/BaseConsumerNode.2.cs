using System;

using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// This is a base class for a node which consumes the packets of its producers
    /// </summary>
    public abstract class BaseConsumerNode : BaseNodeLogic
    {
        protected EventHandler receivePacketDelegate;
        
        public BaseConsumerNode(Node node, Protocol protocol)
            : base(node, protocol)
        {
            receivePacketDelegate = new EventHandler(ReceivePacketBase);
        }

        /// <summary>
        /// This function is the base class version of receive packet, which handles
        /// control packets and data packets.
        /// </summary>
        /// <param name="sender"> The object which sent the original packet (built-in to framework) </param>
        /// <param name="packet"> The control or data packet </param>
        public void ReceivePacketBase(object sender, EventArgs packet)
        {
            // control packets still need to be processed here
            ControlPacketEventArgs cPacket = packet as ControlPacketEventArgs;
            if (cPacket != null)
            {
                // Stop and Exit Control Packets: handled the same by consumer nodes
                if (cPacket.Flags == ControlPacketEventArgs.ControlFlags.StopPacket)
                {
                    FirePacketReady(packet);    // Send control packet to consumer of this node
                    CleanupOnStop();            // Call node-specific stop handler
                    return;
                }
                else if (cPacket.Flags == ControlPacketEventArgs.ControlFlags.ExitPacket)
                {
                    FirePacketReady(packet);  // Send control packet to consumer of this node
                    CleanupOnExit();
                    return;
                }
                else if (cPacket.Flags == ControlPacketEventArgs.ControlFlags.BeforeStopPacket)
                {
                    CleanupBeforeStop();        // Call node-specific handler for before stop.
                    FirePacketReady(packet);    // Send control packet to consumer of this node
                    return;
                }
            }

            // other packets handled differently for every logic node
            DataPacketEventArgs dpea = packet as DataPacketEventArgs;
            if (dpea != null)
            {
                ReceiveDataPacket(sender, dpea);
            }
            else
            {
                throw PDebug.Ex(this, "Invalid EventArgs type");
            }
        }

        /// <summary>
        /// This method should override for any read-only consumer logic node.
        /// *** Upon receipt of control packets, this method will be bypassed.
        /// </summary>
        /// <param name="sender"> The object which sent this packet </param>
        /// <param name="dpea"> The packet of data recently produced by a producer logic node </param>
        public virtual void ReceiveDataPacket(object sender, DataPacketEventArgs dpea) { }

        // Connects consumer delegate to producer event:
        //   Note: The producer event is a public member of
        //         the producer class that serves as an event
        //         source for this class (the consumer)
        public void ConnectToProducer(BaseNodeLogic producerNodeLogic)
        {
            if (receivePacketDelegate == null)
            {
                ZenbeLor.Tools.Diagnostics.PDebug.Tag(this, "Attempting to connect a null delegate!!");
                return;
            }

            producerNodeLogic.PacketReady += receivePacketDelegate;
        }

        // Disconnects consumer delegate from producer event:
        //   Note: The producer event is a public member of
        //         the producer class that serves as an event
        //         source for this class (the consumer)
        public virtual void DisconnectFromProducer(BaseNodeLogic producerNodeLogic)
        {
            if (receivePacketDelegate == null)
            {
                return;
            }

            producerNodeLogic.PacketReady -= receivePacketDelegate;
        }
    }
}
