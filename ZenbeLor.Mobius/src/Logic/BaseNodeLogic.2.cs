using System;
using System.IO;
using System.Xml;

using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Tools.Math;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// This is the abstract base class for all node logic classes.
    /// </summary>
    public abstract class BaseNodeLogic
    {
        /************/
        /** Fields **/
        /************/
        protected INodeUi iNodeUi;
        private ErrorEventHandler errorEvent;
        private EventHandler packetReadyEvent;      // A packetReady event provides the event arguments + a
                                                    // reference to the sender of the event.

        protected Node node;
        protected Protocol protocol;


        /***************/
        /** Interface **/
        /**************/
        /// <summary>
        /// Derived classes must provide an override to save their current 
        /// settings to the specified stream writer.
        /// </summary>
        /// <param name="sw"> The stream writer to save the settings to. </param>
        public abstract void SaveSettingsToStream(StreamWriter sw);


        /// <summary>
        /// Derived classes must provide an override that reads in the settings from 
        /// the specified XML reader.
        /// </summary>
        /// <param name="tr"> The reader to read the settings from. </param>
        public abstract void ReadSettingsFromXml(XmlTextReader tr);

        /***********************/
        /** Abstract Delegates**/
        /***********************/
        /// <summary>
        /// This delegate should be hooked up to an error handler.  If any error conditions
        /// arise in the node, then this function should be invoked.
        /// </summary>
        public delegate void ErrorEventHandler(string message);

        public event ErrorEventHandler Error
        {
            add
            {
                ErrorEventHandler handler;
                ErrorEventHandler currentHandler = errorEvent;
                do
                {
                    handler = currentHandler;
                    ErrorEventHandler newHandler = (ErrorEventHandler)Delegate.Combine(handler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange(ref errorEvent, newHandler, handler);
                }
                while (currentHandler != handler);
            }

            remove
            {
                ErrorEventHandler handler;
                ErrorEventHandler currentHandler = errorEvent;
                do
                {
                    handler = currentHandler;
                    ErrorEventHandler newHandler = (ErrorEventHandler)Delegate.Remove(handler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange(ref errorEvent, newHandler, handler);
                }
                while (currentHandler != handler);
            }
        }

        // Packet ready event definition
        // - This event is triggered when a producer has a new packet 
        //   of registered data available for the consumer.
        // - This event passes the recently produced packet back to the consumer
        public event EventHandler PacketReady
        {
            add
            {
                EventHandler handler;
                EventHandler currentHandler = packetReadyEvent;
                do
                {
                    handler = currentHandler;
                    EventHandler newHandler = (EventHandler)Delegate.Combine(handler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange(ref packetReadyEvent, newHandler, handler);
                }
                while (currentHandler != handler);
            }

            remove
            {
                EventHandler handler;
                EventHandler currentHandler = packetReadyEvent;
                do
                {
                    handler = currentHandler;
                    EventHandler newHandler = (EventHandler)Delegate.Remove(handler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange(ref packetReadyEvent, newHandler, handler);
                }
                while (currentHandler != handler);
            }
        }


        /*****************/
        /** Constructor **/
        /*****************/
        public BaseNodeLogic(Node node, Protocol protocol)
        {
            this.node = node;
            this.protocol = protocol;
        }


        /***************/
        /** Accessors **/
        /***************/
        public INodeUi NodeUiInterface
        {
            get { return iNodeUi; }
        }

        /*******************/
        /** Inline Methods*/
        /******************/
        public void SetNodeUiInterface(object nodeUi)
        {
            if (nodeUi == null)
            {
                throw PDebug.Ex("BaseNodeLogic", "nodeUi is null");
            }

            iNodeUi = (INodeUi)nodeUi;
        }


        /***********/
        /** Other **/
        /***********/

        /// <summary>
        /// This function takes a packet and fires its packet ready event
        /// </summary>
        /// <param name="packet"> The data packet to send to the consumer(s) of this node (if any) </param>
        protected void FirePacketReady(EventArgs packet)
        {
            if (packetReadyEvent != null)
            {
                packetReadyEvent(this, packet);
            }
        }

        /// <summary>
        /// This function fires the error event in this node. 
        /// </summary>
        /// <param name="message"> The string to send along with the error message </param>
        protected void FireError(string message)
        {
            if (errorEvent != null)
            {
                errorEvent(message);
            }
        }

        /// <summary>
        /// The root of node logic instantiation.
        /// </summary>
        /// <param name="libraryName">The name of the basic logic library</param>
        /// <param name="node">The node to create logic for</param>
        /// <param name="currentProtocol"> The current protocol's settings</param>
        /// <returns>The node logic matching node's key</returns>
        public static BaseNodeLogic CreateNodeLogic(string libraryName, Node node, Protocol currentProtocol)
        {
            BaseNodeLogic nodeLogic = null;

            try
            {
                if (node == null)
                {
                    throw PDebug.Ex("BaseNodeLogic", "Node is null");
                }

                string nodeKey = node.Key;

                switch(libraryName)
                {
                    case "cake_baking":
                        nodeLogic = CreateCakeNodeLogic(nodeKey);
                        break;
                    case "electrophysiology":
                        nodeLogic = CreateElectrophysiologyNodeLogic(node, currentProtocol);
                        break;
                    default:
                        throw PDebug.Ex("BaseNodeLogic", "Unknown library name: " + libraryName);
                }

                if (nodeLogic == null)
                {
                    throw PDebug.Ex("BaseNodeLogic", "Failed to create logic node");
                }

                nodeLogic.protocol = currentProtocol;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return nodeLogic;
        }


        private static BaseNodeLogic CreateCakeNodeLogic(string key)
        {
            BaseNodeLogic nodeLogic = null;
            switch (key)
            {
                case "mix_cookie_dough":
                case "mix_cake_ingredients":
                    break;
                default:
                    throw PDebug.Ex("BaseNodeLogic", "Invalid key: " + key);
            }

            return nodeLogic;
        }
        
        private static BaseNodeLogic CreateElectrophysiologyNodeLogic(Node node, Protocol protocol)
        {
            BaseNodeLogic nodeLogic = null;
            string key = node.Key;

            try
            {
                switch (key)
                {
                    case "acquire_med64_data_w_stim":
                        nodeLogic = new AcquireMed64Data.AcquireMed64DataNode(node, protocol);
                        break;
                    case "acquire_med64r2_data_w_stim":
                        nodeLogic = new AcquireMed64R2Data.AcquireMed64R2DataNode(node, protocol);
                        break;
					case "acquire_med64r2_w_pacing":
						nodeLogic = new AcquireMed64R2PacingData.AcquireMed64R2PacingNode(node, protocol);
						break;
                    case "acquire_med64r3_data_w_stim":
                        nodeLogic = new AcquireMed64R3Data.AcquireMed64R3DataNode(node, protocol);
                        break;
                    case "acquire_med64_data":
                        nodeLogic = new NoStimAcquireMed64Data.NoStimAcquireMed64DataNode(node, protocol);
                         break;
                    case "acquire_med64r2_data":
                        nodeLogic = new NoStimAcquireMed64R2Data.NoStimAcquireMed64R2DataNode(node, protocol);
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
                     case "compute_fpd_measures":
                        nodeLogic = new ComputeFPDMeasuresNode(node, protocol);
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
                    case "extract_long_spikes_single_channel":
                        nodeLogic = new ExtractLongSpikesSingleChannelNode(node, protocol);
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
                    case "display_fpm":
                        nodeLogic = new DisplayFieldPotentialMapping.DisplayFPMNode(node, protocol);
                        break;
                    case "display_spike_measures":
                        nodeLogic = new DisplaySpikeMeasuresNode(node, protocol);
                        break;
                    case "display_extracted_spikes_traces":
                        nodeLogic = new DisplayExtractedSpikesTracesNode(node, protocol);
                        break;
                    case "display_spike_frequencies":
                        nodeLogic = new DisplaySpikeTrainMeasuresNode(node, protocol);
                        break;
                    case "display_interspike_intervals":
                        nodeLogic = new DisplaySpikeTrainMeasuresNode(node, protocol);
                        break;
                    case "display_bpm":
                        nodeLogic = new DisplaySpikeTrainMeasuresNode(node, protocol);
                        break;
                    case "display_micrograph":
                        nodeLogic = new DisplayMicrographNode(node, protocol);
                        break;
                    case "display_results_table":
                        nodeLogic = new DisplayResultsTableNode(node, protocol);
                        break;
                    case "display_single_channel":
                        nodeLogic = new DisplayRawDataNode(node, protocol);
                        break;
                    case "display_remaining_time":
                        nodeLogic = new DisplayRemainingTimeNode(node, protocol);
                        break;                      
                    case "display_all_channels":
                        nodeLogic = new GridDisplayNode(node, protocol);
                        break;
					case "display_4x4_channels":
                        nodeLogic = new GridDisplay4x4.GridDisplay4x4Node(node, protocol);
                        break;
					case "display_2x4_channels":
                        nodeLogic = new GridDisplay2x4.GridDisplay2x4Node(node, protocol);
                        break;
					case "display_2x8_channels":
                        nodeLogic = new GridDisplay2x8.GridDisplay2x8Node(node, protocol);
                        break;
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
                    case "save_fpd_data":
                        nodeLogic = new SaveFPDDataNode(node, protocol);
                        break;
                    case "extract_spike_measures":
                        nodeLogic = new ExtractSpikeMeasuresNode(node, protocol);
                        break;
                    case "extract_spikes_advanced":
                        nodeLogic = new ExtractSpikesAdvancedNode(node, protocol);
                        break;
                    case "display_spike_waveform":
                        nodeLogic = new DisplayExtractedSpikesWaveformsNode(node, protocol);
                        break;
                            
                    default:                      
                        throw PDebug.Ex("BaseNodeLogic", "Invalid key: " + key);
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.GetType().Name,e);
            }
            
            return nodeLogic;
        }

        /// <summary>
        /// Determines if the node should reinitialize
        /// </summary>
        /// <returns>An error message to be displayed if initialization failed, otherwise null</returns>
        public virtual string InitOnStartFromStop()
        {
            return null;
        }

        /// <summary>
        /// Determines if the node should reinitialize. Identical to InitOnStartFromStop b/c
        /// default is to do the same init when starting and recording from a stopped state.
        /// </summary>
        /// <returns>An error message to be displayed if initialization failed, otherwise null</returns>
        public virtual string InitOnRecordFromStop()
        {
            return null;
        }

        /// <summary>
        /// Reinitializes node if necessary when starting from a pause
        /// </summary>
        public virtual void InitOnStartFromPause()
        {
            return;
        }

        /// <summary>
        /// Determines if the node should reinitialize
        /// </summary>
        /// <returns>An error message to be displayed if initialization failed, otherwise null</returns>
        public virtual string InitOnStepFwdFromStop()
        {
            return null;
        }

        /// <summary>
        /// Reinitializes node if necessary
        /// </summary>
        public virtual void InitOnStepFwdFromPause()
        {

        }

        /// <summary>
        /// Reinitializes node if necessary
        /// </summary>
        public virtual void InitOnStepBackFromStop()
        {
            
        }

        /// <summary>
        /// Performs any node-specific cleanup that needs to occur when user 
        /// pauses Mobius in the middle of an experiment
        /// </summary>
       protected virtual void CleanupOnPause()
        {
            // No cleanup needed
        }

       /// <summary>
       /// Performs any node-specific cleanup function that needs to occur when 
       /// the user ends experiments naturally. 
       /// </summary>
       protected virtual void CleanupOnStop()
        {
            // No cleanup needed
        }

       /// <summary>
       /// Performs and node-specific cleanup function that needs to occur when 
       /// the node is exited.  This allows for more cleanup than CleanupOnStop
       /// </summary>
       protected virtual void CleanupOnExit()
       {
           // No cleanup needed
       }

       /// <summary>
       /// Called before an experiment should stop.  Resources needed for post-processing should not be released here.
       /// </summary>
       protected virtual void CleanupBeforeStop()
       {
           // No cleanup needed
       }

       /// <summary>
       /// Marks the node as phase-type node and passes the text that will become the phase name.
       /// </summary>
       /// <param name="s">The text for the phase marker.</param>
       public virtual void MarkPhase(string s)
        {
            // This node is not phasing
        }

       /// <summary>
       /// Override UpdateDisplay 
       /// </summary>
        public virtual void UpdateDisplay()
        {
            // default does nothing
        }

       public virtual void UpdateDownstreamTarget(bool dirty)
        {
            // default does nothing
        }

       public virtual void SetSaveHash(bool saveHash)
       {
           // default does nothing
       }

       public virtual void SetVerifyHash(bool verifyHash)
       {
           // default does nothing
       }
    }
}
