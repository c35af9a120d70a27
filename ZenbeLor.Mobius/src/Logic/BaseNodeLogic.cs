/*
 * Defines the common base for processing steps, plus a factory that builds the right step from a
 * library name and a node key. Each step keeps its node and protocol and may later be given a UI
 * object. Steps talk to others only through two events: PacketReady, raised by FirePacketReady to
 * hand a packet to every subscriber, and Error, raised by FireError. The kernel calls the virtual
 * Init and Cleanup hooks around start, step, pause and exit transitions, and derived steps
 * override only the ones they need. Settings are written and restored through the two abstract
 * methods that every step must implement.
 */
using System;
using System.Xml;
using System.IO;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// The base class for all node logic implementations.
    /// 
    /// The BaseNodeLogic derivatives contain the non-GUI specific behavior of the nodes.
    /// </summary>
    public abstract class BaseNodeLogic {

        #region Data Members

        /// <summary>
        /// The NodeUiInterface is here so the kernel can communicate with it.  It is instantiated elsewhere and set with a call to SetNodeUiInterface.
        /// </summary>
        protected INodeUi iNodeUi = null;

        #endregion


        #region Constructor

        /// <summary>
        /// Constructor - the base class constructor must be called by the constructors of the derived classes.
        /// </summary>
        public BaseNodeLogic(Node node, Protocol protocol) {
            // Both fields are set before any derived constructor body runs, so derived
            // constructors can already use node and protocol.
            this.node = node;
            this.protocol = protocol;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The NodeUiInterface property lets the kernel get a handle to the iNodeUi (if needed).  Since the NodeUiInterface object is not created until later, it can't be passed to the constructor.  
        /// </summary>
        public INodeUi NodeUiInterface {
            // Returns null until SetNodeUiInterface has been called, so any caller reading this
            // early in a node's life must handle null.
            get { return iNodeUi; }
        }

        /// <summary>
        /// SetNodeUiInterface - Instatiates the node's NodeUiInterface
        /// </summary>
        /// <param name="nodeUi">NodeUiInterface object</param>
        public void SetNodeUiInterface(object nodeUi) {
            // A null UI object is rejected with an exception, so this method never stores null
            // into iNodeUi.
            if (nodeUi == null)
                throw PDebug.Ex("BaseNodeLogic", "nodeUi is null");

            // The cast throws InvalidCastException if the object does not implement INodeUi, and
            // the field is then left unchanged.
            this.iNodeUi = (INodeUi)nodeUi;
        }




        /// <summary>
        /// The PacketReady event below indicates that the node has processed the incoming packet and has produced a new packet (also potentially null) to be pushed onto the ControlPacketList OR DataPacketList depending on the type of packet produced (control or data) by using the FirePacketReady() method.  This event should be generated only by the PRODUCER of a packet.  A node's behavior does not depend on the packet it receives from upstream, even though it is notified of its arrival via the ReceivePacket event (which does not imply that a new packet is available).  When a new packet is ready to be sent downstream this event indicates this can happen. If a producer produces 0 packets for a particular channel, then it forwards incoming packets that arrive on that channel without processing them.  On the other hand, if a producer produces one new packet for each incoming packet, then it transforms the packet - presumably based on node-specific settings that the user alters between pushes, or a result of the push.  
        /// </summary>
        public event EventHandler PacketReady;

        /// <summary>
        /// The ErrorEventHandler delegate is a generic event handler delegate that protocol logic classes can use to report errors to the kernel.
        /// </summary>
        public delegate void ErrorEventHandler(string message);

        /// <summary>
        /// Subscribers get only the message string, with no sender argument, so the text itself
        /// must identify the problem.
        /// </summary>
        public event ErrorEventHandler Error;

        #endregion
        #region VisibleZone


        /// <summary>
        /// Each derived step writes its own settings to the given writer; ReadSettingsFromXml is
        /// the matching reader.
        /// </summary>
        public abstract void SaveSettingsToStream(StreamWriter sw);

        /// <summary>
        /// Called with the reader positioned by the caller; each derived step parses only its own
        /// settings.
        /// </summary>
        public abstract void ReadSettingsFromXml(XmlTextReader tr);

        #endregion

        #region Private - Protected Events

        /// <summary>
        /// Invokes every PacketReady subscriber synchronously on the caller's thread, in
        /// subscription order. With no subscribers the packet is silently dropped. The parameter is
        /// typed EventArgs so that one event carries both control and data packets; receivers tell
        /// them apart by casting, as BaseConsumerNode.ReceivePacketBase does.
        /// </summary>
        protected void FirePacketReady(EventArgs packet) {
            if (PacketReady != null)
                PacketReady(this, packet);
        }

        /// <summary>
        /// With no Error subscriber the message is discarded, and no exception is raised.
        /// </summary>
        protected void FireError(string message) {
            if (Error != null)
                Error(message);
        }

        #endregion

        #region Static Methods
        /// <summary>
        /// CreateNodeLogic is a factory method; it instantiates an appropriate BaseNodeLogic-derived object that corresponds to
        /// the given node.  This is the list of node logic implementations: 
        /// 
        /// ADD your class here if you add a new Node-derived implementation
        /// </summary>
        public static BaseNodeLogic CreateNodeLogic(string libraryName, Node node, Protocol currentProtocol) {
            // Dispatches first on the library name, then on node.Key within that library. An
            // unknown library name throws before any node is built.
            BaseNodeLogic nodeLogic = null;
            // Read once here for the cake library; the electrophysiology factory reads the key
            // from the node itself.
            string key = node.Key;

            // Library names are matched exactly and case-sensitively, because a switch on strings
            // compares ordinally.
            switch (libraryName) {
                case "cake_baking":
                    nodeLogic = CreateCakeNodeLogic(key);
                    break;

                case "electrophysiology":
                    nodeLogic = CreateElectrophysiologyNodeLogic(node, currentProtocol);
                    break;

                default:
                    // Adding a new library needs a new case here and a matching factory method
                    // below.
                    throw PDebug.Ex("BaseNodeLogic", "Unknown library name: " + libraryName);
            }

            // Every step returned by the electrophysiology factory ends up holding
            // currentProtocol, whatever its constructor stored.
            nodeLogic.protocol = currentProtocol;
            return nodeLogic;
        }
        #endregion

        private static BaseNodeLogic CreateCakeNodeLogic(string key) {
            BaseNodeLogic nodeLogic = null;

            // Only these two keys pass without an exception.
            switch (key) {
                case "mix_cookie_dough":
                    break;
                case "mix_cake_ingredients":
                    break;
                default:
                    throw PDebug.Ex("BaseNodeLogic", "Invalid key: " + key);
            }
            return nodeLogic;
        }

        private static BaseNodeLogic CreateElectrophysiologyNodeLogic(Node node, Protocol protocol) {
            BaseNodeLogic nodeLogic = null;
            string key = node.Key;

            // Most keys map to exactly one node class. Where one class serves several keys, it
            // receives the node and so can read which key it was built for.
            switch (key) {
                case "acquire_med64_data_w_stim":       // stim and record
                    nodeLogic = new AcquireMed64DataNode(node, protocol);
                    break;
                case "acquire_med64r2_data_w_stim":       // stim and record
                    nodeLogic = new AcquireMed64R2DataNode(node, protocol);
                    break;
                // Record-only keys create the NoStim classes; the matching w_stim keys above
                // create the stimulating versions for the same hardware.
                case "acquire_med64_data":        // just record
                    nodeLogic = new NoStimAcquireMed64DataNode(node, protocol);
                    break;
                case "acquire_med64r2_data":        // just record
                    nodeLogic = new NoStimAcquireMed64R2DataNode(node, protocol);
                    break;
                case "compute_ep_averages":
                    nodeLogic = new ComputeEPAveragesNode(node, protocol);
                    break;
                case "compute_spike_freqs":
                    nodeLogic = new ComputeSpikeFreqNode(node, protocol);
                    break;
                case "compute_interspike":
                    nodeLogic = new ComputeInterspikeNode(node, protocol);
                    break;
                case "compute_bpm":
                    nodeLogic = new ComputeBPMNode(node, protocol);
                    break;
                case "extract_ep_measures":
                    nodeLogic = new ExtractEPMeasuresNode(node, protocol);
                    break;
                case "replay_data":
                    nodeLogic = new ReplayRawDataNode(node, protocol);
                    break;
                case "extract_spikes":
                    nodeLogic = new ExtractSpikesNode(node, protocol);
                    break;
                case "extract_long_spikes":
                    nodeLogic = new ExtractLongSpikesNode(node, protocol);
                    break;
                case "filter_raw_data":
                    nodeLogic = new FilterRawDataNode(node, protocol);
                    break;
                case "filter_spike_data":
                    nodeLogic = new FilterSpikeDataNode(node, protocol);
                    break;
                case "cluster_spikes":
                    nodeLogic = new ClusterSpikesOnlineNode(node, protocol);
                    break;
                case "display_extracted_spikes":
                    nodeLogic = new DisplayExtractedSpikesNode(node, protocol);
                    break;
                case "display_spike_measures":
                    nodeLogic = new DisplaySpikeMeasuresNode(node, protocol);
                    break;
                case "display_interspike_intervals":
                    nodeLogic = new DisplaySpikeTrainMeasuresNode(node, protocol);
                    break;
                // Same class as display_interspike_intervals; only the node passed in differs
                // between the two keys.
                case "display_bpm":
                    nodeLogic = new DisplaySpikeTrainMeasuresNode(node, protocol);
                    break;
                case "display_results_table":
                    nodeLogic = new DisplayResultsTableNode(node, protocol);
                    break;
                case "display_single_channel":
                    nodeLogic = new DisplayRawDataNode(node, protocol);
                    break;
                case "display_all_channels":
                    nodeLogic = new GridDisplayNode(node, protocol);
                    break;
                // Case fall-through: all five save keys build SaveDataNode and differ only in the
                // node argument.
                case "save_ep_ave_data":
                case "save_ep_data":                    
                case "save_freq_data":
                case "save_interspike_data":
                case "save_bpm_data":
                    nodeLogic = new SaveDataNode(node, protocol);
                    break;
                case "export_raw_data":
                    nodeLogic = new SaveRawDataNode(node, protocol);
                    break;
                case "save_spike_data":
                    nodeLogic = new SaveSpikeDataNode(node, protocol);
                    break;
                case "extract_spike_measures":
                    nodeLogic = new ExtractSpikeMeasuresNode(node, protocol);
                    break;
                // An electrophysiology node with an unlisted key throws here, so every new node
                // class needs its key added to this switch.
                default:
                    throw PDebug.Ex("BaseNodeLogic", "Invalid key: " + key);
            }
            // Every case that does not throw assigns a new node, so this return is never null.
            return nodeLogic;
        }

        #region Virtual Methods

        /// <summary>
        /// InitOnStartFromStop - the kernel will call this method on all instantiated nodes immediately prior to executing the start event.  
        /// In this method, a node protocol implementation should
        /// (1) clear all internal buffers
        /// (2) Reinitialize counters, etc.
        /// </summary>
        /// <returns>null if successful; else an error message indicating failure cause</returns>
        public virtual string InitOnStartFromStop() {
            // The default does nothing and reports success by returning null. An override returns
            // a message string to explain why the step cannot start.
            return null;
        }

        /// <summary>
        /// Same as above, but for Record Protocol
        /// </summary>
        public virtual string InitOnRecordFromStop() {
            // Same contract as InitOnStartFromStop: null means success, and any string is treated
            // as the reason for failure.
            return null;
        }

        /// <summary>
        /// InitOnStartFromPause - the kernel will call this method on all instantiated nodes immediately prior to executing the start event. The node protocol implementation may resume from its saved state.
        /// </summary>
        public virtual void InitOnStartFromPause() { }


        /// <summary>
        /// InitOnStepFwdFromStop - the kernel will call this method on all instantiated nodes immediately prior to 
        ///	executing a step forward event.  In this method, a node protocol
        ///	implementation should
        ///	(1) clear all internal buffers
        ///	(2) point any step backward mechanism to the file location prior to the incoming data.
        ///	(3) reinitialize any counters needed for the GUI mechanism such that the GUI and control logic counters
        ///		are in agreement i.e. have the same counter at the same index.
        /// </summary>
        /// <returns>null if successful; else an error message indicating failure cause</returns>
        public virtual string InitOnStepFwdFromStop() {
            // The default does nothing and returns null, meaning the step is ready.
            return null;
        }

        /// <summary>
        /// Same as InitOnStepFwdFromStop, but for node that insert data in pause mode... currently no nodes in that state
        /// </summary>
        public virtual void InitOnStepFwdFromPause() { }


        /// <summary>
        /// InitOnStepBackFromStop - the kernel will call this method on all instantiated derived nodes immediately prior to 
        ///	executing a step backward event.  In this method, a node protocol
        ///	implementation should be start backward in its logic.
        /// </summary>
        public virtual void InitOnStepBackFromStop() { }


        /// <summary>
        /// CleanupOnPause - the kernel will call this method on all instantiated nodes immediately prior to 
        ///	executing the pause event. In this method, a node protocol
        ///	implementation should handle any tasks concerning the interruption of this packet.
        ///	i.e. sending a displayed packet to the default clear state, or save some unsaved data.
        /// </summary>
        protected virtual void CleanupOnPause() { }


        /// <summary>
        /// CleanupOnStop - in this method, a node protocol
        ///	implementation should handle any tasks concern the removal and regeneration of this packet.
        ///	i.e. Flush buffers
        /// </summary>
        protected virtual void CleanupOnStop() { }

        /// <summary>
        /// BaseConsumerNode calls this after forwarding an exit control packet downstream. The
        /// default does nothing.
        /// </summary>
        protected virtual void CleanupOnExit() {}


        /// <summary>
        /// Optional way to add meaningful phase information to the control packet for those nodes that produce them
        /// requires derived class to implement this!
        /// </summary>
        public virtual void MarkPhase(string s) { }

        /// <summary>
        /// To be called by kernel when meaningful changes are made to designer document that would affect visual display of already computed results
        /// (thus avoiding expensive recomputations)
        /// </summary>
        public virtual void UpdateDisplay() { }

        /// <summary>
        /// To be called by kernel to send back to a node information about who is consuming (downstream) the DataPackets it should not regenerate when the pause button is hit (during review)
        /// </summary>
        public virtual void UpdateDownstreamTarget(bool dirty) { }

        #endregion

        /// <summary>
        /// Node stuff
        /// </summary>
        protected Node node;


        /// <summary>
        /// Protocol stuff
        /// </summary>
        protected Protocol protocol;

    }
}
