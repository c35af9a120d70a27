/*
 * Central controller for a workflow of nodes. It owns the node library, the protocol built from it
 * and the UI container, and keeps all three in step when nodes are added, connected, renamed,
 * deleted or loaded from file. Every node logic that is an asynchronous producer is subscribed to
 * six lifecycle events. Each Request method arms a countdown of the acknowledgements still
 * expected and then forwards the command to the protocol. When the last producer answers, the
 * shared execution state changes and the matching public event is raised. One lock guards the
 * state, the counters and the last error message.
 */
using System;
using ZenbeLor.Tools.Diagnostics;
using System.IO;
using System.Threading;
using System.Management;
using System.Windows.Forms;
using ZenbeLor.Mobius.Logic.Tools;


namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// Does not assume an apportionment of labor across threads -- designed
    /// for multithreading.
    /// </summary>
    public class MainLogic
    {
        /// <summary>
        /// Every path below starts with this folder, so LibrariesPath becomes
        /// "mobius_files\\libraries\\"; they are relative paths with a trailing separator, ready to
        /// prefix a file or folder name.
        /// </summary>
        private const string MobiusFilesPath = "mobius_files\\";
        public const string LibrariesPath = MobiusFilesPath + "libraries\\";
        public const string ProtocolsPath = MobiusFilesPath + "Workflow Templates\\";
        public const string DataPath = MobiusFilesPath + "data\\";
        public const string DefaultLibraryFolder = "electrophysiology";
        public const string LibraryRootFilename = "main.xml";
        public const string ProtocolFilenameExtension = "moflo";
        public const string DataFilenameExtension = "modat";


        /// <summary>
        /// Guards executionState, numPendingEvents and errorString, which producer callbacks can
        /// change from other threads.
        /// </summary>
        private object propertiesLock = new object();
        private ExecutionState executionState = ExecutionState.Stopped;
        /// <summary>
        /// Number of node logics currently subscribed as BaseAsyncProducerNode; it rises when a
        /// node is added or loaded and falls when one is deleted or reset.
        /// </summary>
        private int numAsyncProducers = 0;
        /// <summary>
        /// Countdown of lifecycle acknowledgements still expected; each Request method sets it to
        /// numAsyncProducers and each producer event takes one off.
        /// </summary>
        private int numPendingEvents = 0;

        private NodeLibrary nodeLibrary = null;
        private Protocol protocol = null;
        private IUiContainer uiContainer = null;

        private CopyProtection copyProtection = null;

        /// <summary>
        /// Last message reported by any node; it is handed to NodeLogicStopped and then cleared.
        /// </summary>
        private string errorString = null;

        public MainLogic(CopyProtection copyProtection)
        {
            this.copyProtection = copyProtection;

            nodeLibrary = new NodeLibrary(copyProtection);
            protocol = new Protocol(nodeLibrary);


            // A thread name can be assigned only once in .NET, so the name is set only if the
            // creating thread has none yet.
            if (Thread.CurrentThread.Name == null)
            {
                Thread.CurrentThread.Name = "MainLogic";
            }
        }

        public Protocol Protocol
        {
            get
            {
                return protocol;
            }
        }

        public CopyProtection CopyProtection
        {
            get
            {
                return copyProtection;
            }
        }

        public ExecutionState CurrentExecutionState
        {
            get
            {
                ExecutionState result;
                // The lock gives a consistent read against handlers that update the state from
                // producer threads.
                lock (propertiesLock)
                {
                    result = executionState;
                }
                return result;
            }
        }


        public event EventHandler ProtocolChanged;

        /// <summary>
        /// Builds a new node from the library entry with the given key and connects it as a
        /// producer feeding the node at receiverNodeIndex, then shows it on the given tab; a
        /// negative tab index throws.
        /// </summary>
        public void ConnectNodeAtIndexToKeyedProducer(int receiverNodeIndex, string libraryNodeKey, int tabPageIndex)
        {
            if (tabPageIndex < 0)
            {
                throw PDebug.Ex(this, "Invalid tab page index");
            }

            // The id is derived from the library key and made unique within the protocol's current
            // node list.
            string nodeId = protocol.NodeList.GenerateNodeId(libraryNodeKey);
            Node newNode = Node.CreateFromLibraryWithId(nodeLibrary.NodeList.GetNodeByKey(libraryNodeKey), nodeId);

            // Node logic creation reads the protocol settings, so it is serialized with other
            // users of that settings object.
            lock (protocol.settings)
            {
                newNode.NodeLogic = BaseNodeLogic.CreateNodeLogic(nodeLibrary.Name, newNode, protocol);
            }

            // Every node reports errors here; only asynchronous producers also report lifecycle
            // events and count toward the acknowledgement total.
            newNode.NodeLogic.Error += new BaseNodeLogic.ErrorEventHandler(NodeLogic_Error);
            if (newNode.NodeLogic is BaseAsyncProducerNode)
            {
                // The counter must match the subscriptions exactly, or a later countdown will
                // finish too early or never finish.
                numAsyncProducers++;
                ((BaseAsyncProducerNode)(newNode.NodeLogic)).Stopped += new EventHandler(NodeLogic_Stopped);
                ((BaseAsyncProducerNode)(newNode.NodeLogic)).Exited += new EventHandler(NodeLogic_Exited);
                ((BaseAsyncProducerNode)(newNode.NodeLogic)).Paused += new EventHandler(NodeLogic_Paused);
                ((BaseAsyncProducerNode)(newNode.NodeLogic)).Started += new EventHandler(NodeLogic_Started);
                ((BaseAsyncProducerNode)(newNode.NodeLogic)).SteppedFwd += new EventHandler(NodeLogic_SteppedFwd);
                ((BaseAsyncProducerNode)(newNode.NodeLogic)).SteppedBack += new EventHandler(NodeLogic_SteppedBack);
            }

            protocol.ConnectNodeAtIndexToProducer(receiverNodeIndex, newNode);

            // New nodes always start visible at (20, 20) with size 10 by 10; the UI can move them
            // later.
            bool visible = true;
            int posx = 20;
            int posy = 20;
            int sizex = 10;
            int sizey = 10;
            newNode.SetNodeLayoutInfo(visible, posx, posy, sizex, sizey, tabPageIndex);
            
            // uiContainer must be assigned before any node is added, because the returned UI
            // handle is passed back to the node logic here.
            object uiInterface = uiContainer.AddNode(nodeLibrary.Name, newNode, true);
            newNode.NodeLogic.SetNodeUiInterface(uiInterface);

            FireProtocolChanged();
        }

        private void FireProtocolChanged()
        {
            if (ProtocolChanged != null)
            {
                ProtocolChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Like the producer variant, but the new node becomes a receiver of the node at
        /// producerNodeIndex, and its index in the protocol comes back through receiverIndex.
        /// </summary>
        public void ConnectNodeAtIndexToKeyedReceiver(int producerNodeIndex, string libraryNodeKey, int tabPageIndex, out int receiverIndex)
        {
            // Stays 0 when the method returns early without adding anything.
            receiverIndex = 0;

            if (tabPageIndex < 0)
            {
                throw PDebug.Ex(this, "Invalid tab page index");
            }

            // An index past the last node adds nothing and raises no event.
            if (producerNodeIndex > (protocol.Length - 1))
            {
                return;
            }

            // The producer already has an exclusive receiver of this key, so a second one is not
            // attached.
            if (protocol.ProducerAtIndexHasKeyedExclusiveReceiver(producerNodeIndex, libraryNodeKey))
            {
                return;
            }
            
            string nodeId = protocol.NodeList.GenerateNodeId(libraryNodeKey);
            Node newNode = Node.CreateFromLibraryWithId(nodeLibrary.NodeList.GetNodeByKey(libraryNodeKey), nodeId);

            lock (protocol.settings)
            {
                newNode.NodeLogic = BaseNodeLogic.CreateNodeLogic(nodeLibrary.Name, newNode, protocol);
            }

            newNode.NodeLogic.Error += new BaseNodeLogic.ErrorEventHandler(NodeLogic_Error);
            if (newNode.NodeLogic is BaseAsyncProducerNode)
            {
                numAsyncProducers++;
                ((BaseAsyncProducerNode)(newNode.NodeLogic)).Stopped += new EventHandler(NodeLogic_Stopped);
                ((BaseAsyncProducerNode)(newNode.NodeLogic)).Exited += new EventHandler(NodeLogic_Exited);
                ((BaseAsyncProducerNode)(newNode.NodeLogic)).Paused += new EventHandler(NodeLogic_Paused);
                ((BaseAsyncProducerNode)(newNode.NodeLogic)).Started += new EventHandler(NodeLogic_Started);
                ((BaseAsyncProducerNode)(newNode.NodeLogic)).SteppedFwd += new EventHandler(NodeLogic_SteppedFwd);
                ((BaseAsyncProducerNode)(newNode.NodeLogic)).SteppedBack += new EventHandler(NodeLogic_SteppedBack);
            }

            protocol.ConnectNodeAtIndexToReceiver(producerNodeIndex, newNode, out receiverIndex);

            bool visible = true;
            int posx = 20;
            int posy = 20;
            int sizex = 10;
            int sizey = 10;
            newNode.SetNodeLayoutInfo(visible, posx, posy, sizex, sizey, tabPageIndex);

            object uiInterface = uiContainer.AddNode(nodeLibrary.Name, newNode, true);
            newNode.NodeLogic.SetNodeUiInterface(uiInterface);

            FireProtocolChanged();
        }

        /// <summary>
        /// Adds the library node at the given index as a standalone node. Bad indexes return
        /// silently here, while the connect methods throw on a negative tab index.
        /// </summary>
        public void AppendNodeFromLibraryIndex(uint index, int tabPageIndex)
        {
            if (tabPageIndex < 0)
            {
                return;
            }

            if (index > (nodeLibrary.NodeList.Length - 1))
            {
                return;
            }

            // For example, library index 2 uses the key of the third library entry to make the id,
            // and a copy of that entry becomes the node.
            string nodeId = protocol.NodeList.GenerateNodeId(nodeLibrary.NodeList.Nodes[index].Key);
            Node newNode = Node.CreateFromLibraryWithId(nodeLibrary.NodeList.Nodes[index], nodeId);

            // Here the node is appended to the protocol before its logic is created; the connect
            // methods create the logic first.
            protocol.AppendNode(newNode);

            lock (protocol.settings)
            {
                newNode.NodeLogic = BaseNodeLogic.CreateNodeLogic(nodeLibrary.Name, newNode, protocol);
            }

            newNode.NodeLogic.Error += new BaseNodeLogic.ErrorEventHandler(NodeLogic_Error);
            if (newNode.NodeLogic is BaseAsyncProducerNode)
            {
                numAsyncProducers++;
                ((BaseAsyncProducerNode)(newNode.NodeLogic)).Stopped += new EventHandler(NodeLogic_Stopped);
                ((BaseAsyncProducerNode)(newNode.NodeLogic)).Exited += new EventHandler(NodeLogic_Exited);
                ((BaseAsyncProducerNode)(newNode.NodeLogic)).Paused += new EventHandler(NodeLogic_Paused);
                ((BaseAsyncProducerNode)(newNode.NodeLogic)).Started += new EventHandler(NodeLogic_Started);
                ((BaseAsyncProducerNode)(newNode.NodeLogic)).SteppedFwd += new EventHandler(NodeLogic_SteppedFwd);
                ((BaseAsyncProducerNode)(newNode.NodeLogic)).SteppedBack += new EventHandler(NodeLogic_SteppedBack);
            }

            bool visible = true;
            int posx = 20;
            int posy = 20;
            int sizex = 10;
            int sizey = 10;
            newNode.SetNodeLayoutInfo(visible, posx, posy, sizex, sizey, tabPageIndex);

            object uiInterface = uiContainer.AddNode(nodeLibrary.Name, newNode, true);
            newNode.NodeLogic.SetNodeUiInterface(uiInterface);

            FireProtocolChanged();
        }

        /// <summary>
        /// Removes a node and its subscriptions; out-of-range indexes do nothing.
        /// </summary>
        public void DeleteNodeAtIndex(int index)
        {
            if (protocol == null)
            {
                return;
            }

            if (index > (protocol.Length - 1))
            {
                return;
            }

            // Removing a freshly created delegate works because delegates are equal when they
            // share target and method.
            protocol.NodeList.Nodes[index].NodeLogic.Error -= new BaseNodeLogic.ErrorEventHandler(NodeLogic_Error);
            if (protocol.NodeList.Nodes[index].NodeLogic is BaseAsyncProducerNode)
            {
                // The decrement mirrors the increment made when the node was added, keeping the
                // countdown total correct.
                numAsyncProducers--;
                ((BaseAsyncProducerNode)(protocol.NodeList.Nodes[index].NodeLogic)).Stopped -= new EventHandler(NodeLogic_Stopped);
                ((BaseAsyncProducerNode)(protocol.NodeList.Nodes[index].NodeLogic)).Exited -= new EventHandler(NodeLogic_Exited);
                ((BaseAsyncProducerNode)(protocol.NodeList.Nodes[index].NodeLogic)).Paused -= new EventHandler(NodeLogic_Paused);
                ((BaseAsyncProducerNode)(protocol.NodeList.Nodes[index].NodeLogic)).Started -= new EventHandler(NodeLogic_Started);
                ((BaseAsyncProducerNode)(protocol.NodeList.Nodes[index].NodeLogic)).SteppedFwd -= new EventHandler(NodeLogic_SteppedFwd);
                ((BaseAsyncProducerNode)(protocol.NodeList.Nodes[index].NodeLogic)).SteppedBack -= new EventHandler(NodeLogic_SteppedBack);
            }

            // The UI is told first, while the node is still reachable through the list; after the
            // protocol deletes it the index no longer points to it.
            uiContainer.RemoveNode(protocol.NodeList.Nodes[index]);
            protocol.DeleteNodeAtIndex(index);
            FireProtocolChanged();
        }
        
        public void SeverLinksOfNodeAtIndex(int index)
        {
        }

        /// <summary>
        /// Links two nodes that are already in the protocol; the protocol may change
        /// receiverNodeIndex through the ref parameter.
        /// </summary>
        public void ConnectNodeAtIndexToExistingProducer(ref int receiverNodeIndex, int producerNodeIndex)
        {
            if (protocol == null)
            {
                return;
            }

            if (receiverNodeIndex > (protocol.Length - 1) || producerNodeIndex > (protocol.Length - 1))
            {
                return;
            }

            protocol.ConnectNodeAtIndexToExistingProducer(ref receiverNodeIndex, producerNodeIndex);

            FireProtocolChanged();
        }

        /// <summary>
        /// Stops everything, unsubscribes the old nodes, and loads a workflow file. On failure it
        /// returns the loader's message; on success it returns null.
        /// </summary>
        public string LoadProtocolFromFile(string startupPath, string filename)
        {
            // Exit is requested before the reset, while the old nodes are still subscribed and
            // counted.
            RequestExit();
            ResetProtocol();

            // This local errorString is separate from the field of the same name and carries only
            // the load result.
            string errorString = protocol.LoadFromFile(startupPath, filename, copyProtection);
            if (errorString != null)
            {
                return errorString;
            }

            // Loaded nodes already have their logic, so only the event subscriptions and the
            // producer count are restored here.
            for (int i = 0; i < protocol.Length; i++)
            {
                protocol.NodeList.Nodes[i].NodeLogic.Error += new BaseNodeLogic.ErrorEventHandler(NodeLogic_Error);
                if (protocol.NodeList.Nodes[i].NodeLogic is BaseAsyncProducerNode)
                {
                    numAsyncProducers++;
                    ((BaseAsyncProducerNode)(protocol.NodeList.Nodes[i].NodeLogic)).Stopped += new EventHandler(NodeLogic_Stopped);
                    ((BaseAsyncProducerNode)(protocol.NodeList.Nodes[i].NodeLogic)).Exited += new EventHandler(NodeLogic_Exited);
                    ((BaseAsyncProducerNode)(protocol.NodeList.Nodes[i].NodeLogic)).Paused += new EventHandler(NodeLogic_Paused);
                    ((BaseAsyncProducerNode)(protocol.NodeList.Nodes[i].NodeLogic)).Started += new EventHandler(NodeLogic_Started);
                    ((BaseAsyncProducerNode)(protocol.NodeList.Nodes[i].NodeLogic)).SteppedFwd += new EventHandler(NodeLogic_SteppedFwd);
                    ((BaseAsyncProducerNode)(protocol.NodeList.Nodes[i].NodeLogic)).SteppedBack += new EventHandler(NodeLogic_SteppedBack);
                }
            }

            // A freshly loaded protocol always starts in Stopped, whatever the state was before.
            lock (propertiesLock)
            {
                executionState = ExecutionState.Stopped;
            }

            return null;
        }

        /// <summary>
        /// Undoes every subscription and producer count for the current nodes before clearing the
        /// protocol, so a later load starts from zero.
        /// </summary>
        public void ResetProtocol()
        {
            for (int i = 0; i < protocol.Length; i++)
            {
                protocol.NodeList.Nodes[i].NodeLogic.Error -= new BaseNodeLogic.ErrorEventHandler(NodeLogic_Error);
                if (protocol.NodeList.Nodes[i].NodeLogic is BaseAsyncProducerNode)
                {
                    numAsyncProducers--;
                    ((BaseAsyncProducerNode)(protocol.NodeList.Nodes[i].NodeLogic)).Stopped -= new EventHandler(NodeLogic_Stopped);
                    ((BaseAsyncProducerNode)(protocol.NodeList.Nodes[i].NodeLogic)).Exited -= new EventHandler(NodeLogic_Exited);
                    ((BaseAsyncProducerNode)(protocol.NodeList.Nodes[i].NodeLogic)).Paused -= new EventHandler(NodeLogic_Paused);
                    ((BaseAsyncProducerNode)(protocol.NodeList.Nodes[i].NodeLogic)).Started -= new EventHandler(NodeLogic_Started);
                    ((BaseAsyncProducerNode)(protocol.NodeList.Nodes[i].NodeLogic)).SteppedFwd -= new EventHandler(NodeLogic_SteppedFwd);
                    ((BaseAsyncProducerNode)(protocol.NodeList.Nodes[i].NodeLogic)).SteppedBack -= new EventHandler(NodeLogic_SteppedBack);
                }
            }
            protocol.Reset();
        }

        /// <summary>
        /// Keeps the message for the Stopped report and stops the whole run, not just the failing
        /// node.
        /// </summary>
        private void NodeLogic_Error(string message)
        {
            lock (propertiesLock)
            {
                errorString = message;
            }
            
            RequestStop();
        }

        /// <summary>
        /// With 3 producers, RequestStop sets the countdown to 3; the first two Stopped events
        /// return early, and the third sets Stopped and raises NodeLogicStopped once.
        /// </summary>
        private void NodeLogic_Stopped(object sender, EventArgs e)
        {
            lock (propertiesLock)
            {
                numPendingEvents--;
                if (numPendingEvents > 0)
                {
                    return;
                }
                executionState = ExecutionState.Stopped;
            }

            string message;
            // Taken and cleared together, so an old error is not shown on the next stop.
            lock (propertiesLock)
            {
                message = errorString;
                errorString = null;
            }
            if (NodeLogicStopped != null)
            {
                // errorString is null after a normal stop and holds the node's message after an
                // error stop.
                NodeLogicStopped(message);
            }
        }

        /// <summary>
        /// Same countdown as Stopped; only the last producer's Exited event changes the state and
        /// raises NodeLogicExited.
        /// </summary>
        private void NodeLogic_Exited(object sender, EventArgs e)
        {
            lock (propertiesLock)
            {
                numPendingEvents--;
                if (numPendingEvents > 0)
                {
                    return;
                }
                executionState = ExecutionState.Exited;
            }

            if (NodeLogicExited != null)
            {
                NodeLogicExited(this, null);
            }
        }

        /// <summary>
        /// A pause counts as finished only after every producer has paused.
        /// </summary>
        private void NodeLogic_Paused(object sender, EventArgs e)
        {
            lock (propertiesLock)
            {
                numPendingEvents--;
                if (numPendingEvents > 0)
                {
                    return;
                }
                executionState = ExecutionState.Paused;
            }

            if (NodeLogicPaused != null)
            {
                NodeLogicPaused(this, null);
            }
        }

        /// <summary>
        /// The state becomes Started only after every producer has confirmed that it started.
        /// </summary>
        private void NodeLogic_Started(object sender, EventArgs e)
        {
            lock (propertiesLock)
            {
                numPendingEvents--;
                if (numPendingEvents > 0)
                {
                    return;
                }
                executionState = ExecutionState.Started;
            }

            if (NodeLogicStarted != null)
            {
                NodeLogicStarted(this, null);
            }
        }

        /// <summary>
        /// A completed step leaves the run in Paused, so the next command continues from a pause.
        /// </summary>
        private void NodeLogic_SteppedFwd(object sender, EventArgs e)
        {
            lock (propertiesLock)
            {
                numPendingEvents--;
                if (numPendingEvents > 0)
                {
                    return;
                }
                executionState = ExecutionState.Paused;
            }

            if (NodeLogicSteppedFwd != null)
            {
                NodeLogicSteppedFwd(this, null);
            }

            // If a node reported an error during the step, the run is stopped once the step has
            // been reported.
            if (errorString != null)
            {
                RequestStop();
            }
        }

        /// <summary>
        /// Works like stepping forward: the last acknowledgement pauses the run and a recorded
        /// error leads to a stop.
        /// </summary>
        private void NodeLogic_SteppedBack(object sender, EventArgs e)
        {
            lock (propertiesLock)
            {
                numPendingEvents--;
                if (numPendingEvents > 0)
                {
                    return;
                }
                executionState = ExecutionState.Paused;
            }

            if (NodeLogicSteppedBack != null)
            {
                NodeLogicSteppedBack(this, null);
            }

            if (errorString != null)
            {
                RequestStop();
            }
        }

        /// <summary>
        /// The countdown is armed before the protocol is told, so no acknowledgement can arrive
        /// before the counter is set.
        /// </summary>
        public void RequestStop()
        {
            lock (propertiesLock)
            {
                numPendingEvents = numAsyncProducers;
            }
            protocol.RequestStop();
        }

        public void RequestPause()
        {
            lock (propertiesLock)
            {
                numPendingEvents = numAsyncProducers;
            }
            protocol.RequestPause();
        }

        public void RequestAbort()
        {
            lock (propertiesLock)
            {
                numPendingEvents = numAsyncProducers;
            }
            protocol.RequestAbort();
        }

        /// <summary>
        /// Starts or resumes the run, with or without recording. It returns an initialization
        /// error, or null once the protocol has been asked to start.
        /// </summary>
        public string RequestStart(bool recordingOn)
        {
            lock (propertiesLock)
            {
                numPendingEvents = numAsyncProducers;
            }

            ExecutionState state = CurrentExecutionState;
            // From Stopped or Exited the protocol is initialized fresh, and recordingOn chooses
            // the record variant; on error the start request is never sent.
            if (state == ExecutionState.Stopped || state == ExecutionState.Exited)
            {
                string error = null;
                if (recordingOn)
                {
                    error = protocol.InitOnRecordFromStop();
                }
                else
                {
                    error = protocol.InitOnStartFromStop();
                }
                if (error != null)
                {
                    return error;
                }
            }
            else if (state == ExecutionState.Paused)
            {
                protocol.InitOnStartFromPause();
            }
            else
            {
                throw PDebug.Ex(this, "Invalid execution state: " + state);
            }

            protocol.RequestStart();

            return null;
        }

        /// <summary>
        /// Steps forward once, using the same branches as RequestStart but with no recording
        /// choice; a step while Started throws.
        /// </summary>
        public string RequestStepFwd()
        {
            lock (propertiesLock)
            {
                numPendingEvents = numAsyncProducers;
            }

            ExecutionState state = CurrentExecutionState;
            if (state == ExecutionState.Stopped || state == ExecutionState.Exited)
            {
                string error = protocol.InitOnStepFwdFromStop();
                if (error != null)
                {
                    return error;
                }
            }
            else if (state == ExecutionState.Paused)
            {
                protocol.InitOnStepFwdFromPause();
            }
            else
            {
                throw PDebug.Ex(this, "Invalid execution state: " + state);
            }

            protocol.RequestStepFwd();

            return null;
        }

        /// <summary>
        /// Only Stopped needs setup before stepping back; Paused, Exited and Started go straight to
        /// the request with no state check.
        /// </summary>
        public void RequestStepBack()
        {
            lock (propertiesLock)
            {
                numPendingEvents = numAsyncProducers;
            }

            if (CurrentExecutionState == ExecutionState.Stopped)
            {
                protocol.InitOnStepBackFromStop();
            }
            protocol.RequestStepBack();
        }

        /// <summary>
        /// Ends the run. Without producers no Exited event would ever arrive to finish a countdown,
        /// so the state is set and the event raised here directly.
        /// </summary>
        public void RequestExit()
        {
            if (numAsyncProducers > 0)
            {
                lock (propertiesLock)
                {
                    numPendingEvents = numAsyncProducers;
                }
                protocol.RequestExit();
            }
            else
            {
                lock (propertiesLock)
                {
                    executionState = ExecutionState.Exited;
                }
                if (NodeLogicExited != null)
                {
                    NodeLogicExited(this, null);
                }
            }
        }

        public enum ExecutionState
        {
            /// <summary>
            /// The explicit values order the states from Exited (0) to Started (3).
            /// </summary>
            Exited = 0, Stopped = 1, Paused = 2, Started = 3
        }

        /// <summary>
        /// Renames a node and refreshes its title bar; indexes outside 0 to Length - 1 are ignored.
        /// </summary>
        public void SetNodeCustomName(int nodeIndex, string customName)
        {
            if (nodeIndex < 0 || nodeIndex >= protocol.Length)
            {
                return;
            }

            protocol.NodeList.Nodes[nodeIndex].CustomName = customName;
            uiContainer.UpdateNodeTitleBar(protocol.NodeList.Nodes[nodeIndex]);

            FireProtocolChanged();
        }

        /// <summary>
        /// Used by NodeLogicStopped to pass the error message, which is null after a clean stop.
        /// </summary>
        public delegate void OneStringEventHandler(string message);
        public event OneStringEventHandler NodeLogicStopped;

        public event EventHandler NodeLogicExited;
        public event EventHandler NodeLogicPaused;
        public event EventHandler NodeLogicStarted;
        public event EventHandler NodeLogicSteppedFwd;
        public event EventHandler NodeLogicSteppedBack;

        public IUiContainer UiContainer
        {
            get
            {
                return uiContainer;
            }
            // The protocol gets the same container so that both raise their UI calls through one
            // object.
            set
            {
                uiContainer = value;
                if (protocol != null)
                {
                    protocol.UiContainer = value;
                }
            }
        }

        public NodeLibrary NodeLibrary
        {
            get
            {
                return nodeLibrary;
            }
        }
    }
}
