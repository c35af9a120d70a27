/*
 * Gives consumer steps one packet entry point, which is hooked onto the PacketReady events of
 * producers. Control packets with the stop flag or the exit flag are forwarded unchanged through
 * this node's own PacketReady, then trigger the stop or exit cleanup hook. Data packets go to
 * ReceiveDataPacket, which derived steps override. A single delegate built in the constructor
 * serves both for subscribing and for unsubscribing.
 */
using System;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic {
    /// <summary>
    /// This is an abstract base class for all those nodes that only acquire data by monitoring communication with producers.
    /// This class provides the basic implementation for all such classes.  
    /// </summary>
    public abstract class BaseConsumerNode : BaseNodeLogic {

        protected EventHandler receivePacketDelegate;

        #region Constructor
        public BaseConsumerNode(Node node, Protocol protocol)
            : base(node, protocol) {
            // ConnectToProducer adds this same delegate and DisconnectFromProducer removes it, so
            // the two calls always refer to one handler.
            receivePacketDelegate = new EventHandler(ReceivePacketBase);
        }

        #endregion


        #region Public Methods

        public void ReceivePacketBase(object sender, EventArgs packet) {

            ControlPacketEventArgs cpea = packet as ControlPacketEventArgs;
            if (cpea != null) {
                if (cpea.Flags == ControlPacketEventArgs.ControlFlags.StopPacket) {
                    // The packet is forwarded before cleanup, so downstream consumers receive it
                    // before this node clears its own state.
                    FirePacketReady(packet);            // just forward the packet
                    CleanupOnStop();
                    return;
                }

                if (cpea.Flags == ControlPacketEventArgs.ControlFlags.ExitPacket) {
                    FirePacketReady(packet);
                    CleanupOnExit();
                    return;
                }
            }

            DataPacketEventArgs dpea = packet as DataPacketEventArgs;
            if (dpea != null) {
                // The data packet is not forwarded here; a derived step decides whether to emit a
                // new packet.
                ReceiveDataPacket(sender, dpea);
                return;
            }


            // Any other EventArgs type ends here, as does a control packet whose flags match
            // neither case above.
            throw PDebug.Ex(this, "Invalid EventArgs type");

        }

        //must override to to anything
        public virtual void ReceiveDataPacket(object sender, DataPacketEventArgs dpea) { }


        /// <summary>
        /// ConnectToProducer - used to connect to all producer nodes.  This implementation
        /// expects the packet to handle data packets, but nothing else.
        /// If you want a more complicated implementation, you can override the packetProcessor
        /// implementation in specific node class implementations.
        /// </summary>
        /// <param name="producerNodeLogic"></param>
        /// 
        public void ConnectToProducer(BaseNodeLogic producerNodeLogic) {
            if (receivePacketDelegate == null) {
                PDebug.Tag(this, "Attempting to connect a null delegate!!");
                return;
            }
            // A consumer may connect to several producers, and each one then delivers its packets
            // to ReceivePacketBase. Connecting twice to the same producer subscribes twice, so
            // each packet would arrive twice.
            producerNodeLogic.PacketReady += receivePacketDelegate;
        }


        /// <summary>
        /// DisconnectFromProducer - used to disconnect this packet from all producers that had originally connected to
        ///	this packet by using the ConnectToProducer call.
        /// </summary>
        /// <param name="producerNodeLogic"></param>
        ///
        public virtual void DisconnectFromProducer(BaseNodeLogic producerNodeLogic) {
            if (receivePacketDelegate == null)
                return;
            // Removing from a producer that was never connected does nothing.
            producerNodeLogic.PacketReady -= receivePacketDelegate;
        }
        #endregion

    }
}
