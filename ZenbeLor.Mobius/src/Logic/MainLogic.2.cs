/*
 * Coordinates a workflow of nodes across a node library, the protocol built from it and a UI
 * container. Adding, connecting or loading a node creates its logic under the protocol settings
 * lock and subscribes its Error event. A BaseAsyncProducerNode also gets six lifecycle
 * subscriptions and raises numAsyncProducers, and deleting or resetting reverses both. Each
 * Request method copies that count into numPendingEvents before forwarding to the protocol, and
 * each acknowledgement takes one off, so only the last one updates executionState and raises the
 * public event. A node error is stored under propertiesLock, triggers a stop, and reaches callers
 * through NodeLogicStopped.
 */
using System;
using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Mobius.Logic.Tools;

namespace ZenbeLor.Mobius.Logic
{
	public class MainLogic
	{
		#region			--- Constants ---

		/// <summary>
		/// Only this prefix is private; the public paths below repeat it as literals rather than
		/// building on it, so changing it moves none of them.
		/// </summary>
		const string MobiusFilesPath		= "mobius_files\\";
		public const string LibrariesPath   = "mobius_files\\libraries\\";
        public const string ProtocolsPath	= "mobius_files\\Workflow Templates";
		public const string DataPath		= "mobius_files\\data\\";

		public const string DefaultLibraryFolder   = "electrophysiology";
		public const string LibraryRootFilename    = "main.xml";

		/// <summary>
		/// Extensions are kept without a leading dot.
		/// </summary>
		public const string ProtocolFilenameExtension		= "moflo";
		public const string DataFilenameExtension	= "modat";

		#endregion		--- Constants ---

		#region			--- Private members ---
		
		/// <summary>
		/// Count of node logics currently subscribed as BaseAsyncProducerNode; every add, load,
		/// delete and reset adjusts it alongside the subscriptions, and it sets how many
		/// acknowledgements a request waits for.
		/// </summary>
		int				numAsyncProducers = 0;
		/// <summary>
		/// Countdown armed by each Request method and decremented by each lifecycle handler; the
		/// handler that brings it to 0 or below finishes the transition.
		/// </summary>
		int				numPendingEvents  = 0;

		/// <summary>
		/// Starting in Stopped sends the first RequestStart down the fresh-initialization branch.
		/// </summary>
		ExecutionState	executionState    = ExecutionState.Stopped;

		/// <summary>
		/// Guards executionState, numPendingEvents and errorString, which the event handlers and
		/// request methods both change.
		/// </summary>
		object			propertiesLock    = new object();

		NodeLibrary		nodeLibrary;

		Protocol		protocol;

		IUiContainer	uiContainer;

        CopyProtection copyProtection;

		/// <summary>
		/// Last message from NodeLogic_Error; NodeLogic_Stopped hands it to NodeLogicStopped and
		/// clears it, and the step handlers check it to decide on a stop.
		/// </summary>
		string			errorString;
		#endregion		--- Private members ---
		
		#region			--- Constructor ---

		/// <summary>
		/// The library is built first because the protocol is constructed from it; uiContainer
		/// stays null until UiContainer is assigned.
		/// </summary>
		public MainLogic (CopyProtection copyProtection)
		{
			this.copyProtection = copyProtection;

			nodeLibrary		= new NodeLibrary(copyProtection);
			protocol		= new Protocol(nodeLibrary);

			// A thread's Name can be set only once in .NET, so the calling thread is named only if
			// it has no name yet.
			if (System.Threading.Thread.CurrentThread.Name == null)
				System.Threading.Thread.CurrentThread.Name = "MainLogic";
		}

        /// <summary>
        /// Same as the first constructor except that the two hash flags are passed to the Protocol
        /// constructor.
        /// </summary>
        public MainLogic(CopyProtection copyProtection, bool verifyHash, bool saveHash)
        {
            this.copyProtection = copyProtection;

            nodeLibrary = new NodeLibrary(copyProtection);
            protocol = new Protocol(nodeLibrary, verifyHash, saveHash);

            if (System.Threading.Thread.CurrentThread.Name == null)
                System.Threading.Thread.CurrentThread.Name = "MainLogic";
        }
		#endregion		--- Constructor ---
		#region			--- Properties ---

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
		/// <summary>
		/// Copied under the lock so callers never see a value that a handler is midway through
		/// changing.
		/// </summary>
		public ExecutionState CurrentExecutionState
		{
			get 
			{ 
				ExecutionState temp;

				lock (propertiesLock)
				{
					temp = executionState;
				}

				return temp;
			}
		}

		#endregion		--- Properties ---

		#region			--- Events ---
		/// <summary>
		/// Called with any ConnectNode... method. Will also be called anytime nodes are
		/// added to, or removed from, the layout.
		/// </summary>
		public event EventHandler					ProtocolChanged;
		/// <summary>
		/// Signature of NodeLogicStopped: the message is null after a plain stop and holds the
		/// stored error text after a stop caused by NodeLogic_Error.
		/// </summary>
		public delegate void						OneStringEventHandler(string message);
		public event OneStringEventHandler			NodeLogicStopped;
		public event EventHandler					NodeLogicExited;
		public event EventHandler					NodeLogicPaused;
		public event EventHandler					NodeLogicStarted;
		public event EventHandler					NodeLogicSteppedFwd;
		public event EventHandler					NodeLogicSteppedBack;
		#endregion		--- Events

		#region			--- Private methods ---

		/// <summary>
		/// Any node's error halts the whole protocol, not just that node; if several nodes fail
		/// before the stop completes, only the last message survives.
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
		/// With three producers, a request sets the countdown to 3; the first two Stopped calls
		/// return at 2 and 1, and the third reaches 0, sets Stopped and raises NodeLogicStopped
		/// once.
		/// </summary>
		private void NodeLogic_Stopped(object sender, EventArgs e)
		{
			lock (propertiesLock)
			{
				--numPendingEvents;

				if (numPendingEvents > 0)
					return;
				
				executionState = ExecutionState.Stopped;
			}

			// Taking and clearing the message in one locked step keeps an old error from
			// reappearing on the next stop.
			string message;
			lock (propertiesLock)
			{
				message = errorString;
				errorString = null;
			}

			if (NodeLogicStopped != null)
				NodeLogicStopped(message);
		}

		/// <summary>
		/// Same countdown; only the final Exited acknowledgement sets Exited and raises
		/// NodeLogicExited.
		/// </summary>
		private void NodeLogic_Exited(object sender, EventArgs e)
		{
			lock (propertiesLock)
			{
				--numPendingEvents;
				if (numPendingEvents > 0)
					return;
				
				executionState = ExecutionState.Exited;
			}

			if (NodeLogicExited != null)
				NodeLogicExited(this, null);
		}

		/// <summary>
		/// The run counts as paused only once every producer the countdown expects has paused.
		/// </summary>
		private void NodeLogic_Paused(object sender, EventArgs e)
		{
			lock (propertiesLock)
			{
				--numPendingEvents;
				if (numPendingEvents > 0)
					return;
				
				executionState = ExecutionState.Paused;
			}

			if (NodeLogicPaused != null)
				NodeLogicPaused(this, null);
		}

		/// <summary>
		/// Started is set only after the countdown reaches zero, so CurrentExecutionState may still
		/// read Stopped or Paused just after RequestStart returns.
		/// </summary>
		private void NodeLogic_Started(object sender, EventArgs e)
		{
			lock (propertiesLock)
			{
				--numPendingEvents;

				if (numPendingEvents > 0)
					return;
				
				executionState = ExecutionState.Started;
			}

			if (NodeLogicStarted != null)
				NodeLogicStarted(this, null);
		}

		// OK, this is grimy. If user steps, we need to wait for all nodes to step...
		// so this function hangs around and raises the events when all done
		private void NodeLogic_SteppedFwd(object sender, EventArgs e)
		{
			// A finished step leaves the run Paused, so the next RequestStart or RequestStepFwd
			// takes the resume-from-pause branch.
			lock (propertiesLock)
			{
				--numPendingEvents;

				if (numPendingEvents > 0)
					return;
				
				executionState = ExecutionState.Paused;
			}

			if (NodeLogicSteppedFwd != null)
				NodeLogicSteppedFwd(this, null);
			// An error stored during the step leads to a further stop request once the step has
			// been reported; its message is cleared only when NodeLogic_Stopped runs.
			if (errorString != null)
				RequestStop();
		}

		/// <summary>
		/// Mirrors the forward step: the final acknowledgement leaves the run Paused, and a stored
		/// error triggers a stop.
		/// </summary>
		private void NodeLogic_SteppedBack(object sender, EventArgs e)
		{
			lock (propertiesLock)
			{
				--numPendingEvents;

				if (numPendingEvents > 0)
					return;
				
				executionState = ExecutionState.Paused;
			}

			if (NodeLogicSteppedBack != null)
				NodeLogicSteppedBack(this, null);
			if (errorString != null)
				RequestStop();
		}
		#endregion		--- Private methods ---
		#region			--- Public methods ---

		/// <summary>
		/// The protocol receives the same container, so both talk to one UI object; the setter does
		/// not touch nodes already added.
		/// </summary>
		public IUiContainer UiContainer
		{
			get { return uiContainer; }
			set 
			{
				uiContainer = value;

				if (protocol != null)
					protocol.UiContainer = value;
			}
		}

		public NodeLibrary NodeLibrary
		{
			get { return nodeLibrary; }
		}

		/// <summary>
		/// Builds a node from the library entry with this key and connects it as a producer of the
		/// node at receiverNodeIndex. Only the tab index is checked here; receiverNodeIndex is
		/// passed to the protocol as given.
		/// </summary>
		public void ConnectNodeAtIndexToKeyedProducer(int receiverNodeIndex, string libraryNodeKey, int tabPageIndex)
		{
			if (tabPageIndex < 0)
				throw PDebug.Ex(this, "Invalid tab page index");

			///////////////////////////
			// create node

			string		nodeId;
			Node		node;

			// create the node id, then create the node using both the library key and new node id.
			nodeId		= protocol.NodeList.GenerateNodeId(libraryNodeKey);

			// The new id comes from the key and the protocol's current nodes, and the library
			// entry with that key serves as the template.
			node = Node.CreateFromLibraryWithId(nodeLibrary.NodeList.GetNodeByKey(libraryNodeKey), nodeId);

			// Logic creation locks the settings object, which serializes it with any other code
			// that locks the same object.
			lock (protocol.settings)
			{
				node.NodeLogic  = BaseNodeLogic.CreateNodeLogic(nodeLibrary.Name, node, protocol);
			}

			// Every node reports errors here, whatever its type.
			node.NodeLogic.Error			+= new BaseNodeLogic.ErrorEventHandler(NodeLogic_Error);

			///////////////////////////////
			// Hook up events
			if (node.NodeLogic is BaseAsyncProducerNode)
			{
				// The count must track the subscriptions exactly; an extra or missing increment
				// makes later countdowns end early or never end.
				++numAsyncProducers;

				BaseAsyncProducerNode	asyncProducerNode = node.NodeLogic as BaseAsyncProducerNode;

				asyncProducerNode.Stopped		+= new EventHandler(NodeLogic_Stopped);
				asyncProducerNode.Exited		+= new EventHandler(NodeLogic_Exited);
				asyncProducerNode.Paused		+= new EventHandler(NodeLogic_Paused);
				asyncProducerNode.Started		+= new EventHandler(NodeLogic_Started);
                asyncProducerNode.SteppedFwd	+= new EventHandler(NodeLogic_SteppedFwd);
				asyncProducerNode.SteppedBack	+= new EventHandler(NodeLogic_SteppedBack);
			}

			//////////////////////////////
			// Add node
			protocol.ConnectNodeAtIndexToProducer(receiverNodeIndex, node);

			//////////////////////////////
			// Set layout
			node.SetNodeLayoutInfo(true, 20, 20, 10, 10, tabPageIndex);

			// uiContainer is used without a null check, so UiContainer must be assigned before any
			// node is added; the returned handle is then bound to the logic.
			object nodeUi = uiContainer.AddNode(nodeLibrary.Name, node, true);
			node.NodeLogic.SetNodeUiInterface(nodeUi);		// UI after node, so we can bind them

            FireProtocolChanged();

		}

		/// <summary>
		/// Raised after each add, connect, delete and rename, but not after a load or reset.
		/// </summary>
		private void FireProtocolChanged()
		{
			if (ProtocolChanged != null)
				ProtocolChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Like the producer variant, but the new node receives from the node at producerNodeIndex,
		/// and its position is returned through receiverIndex.
		/// </summary>
		public void ConnectNodeAtIndexToKeyedReceiver(int producerNodeIndex, string libraryNodeKey, int tabPageIndex,
			                                      out int receiverIndex)
		{
			// Stays 0 on the early returns below, which add nothing and raise no event.
			receiverIndex = 0;

			if (tabPageIndex < 0)
			{
				throw PDebug.Ex(this, "Invalid tab page index");
			}

			// An index past the last node, for example 5 when Length is 5, returns without adding
			// a node.
			if (producerNodeIndex > protocol.Length - 1)
				return;

			// Does this producer already have a receiver attached?
			if (protocol.ProducerAtIndexHasKeyedExclusiveReceiver(producerNodeIndex, libraryNodeKey))
				return;

			///////////////////////////
			// create node

			string		nodeId;
			Node		node;

			// create the node id, then create the node using both the library key and new node id.
			nodeId		= protocol.NodeList.GenerateNodeId(libraryNodeKey);

			node = Node.CreateFromLibraryWithId(nodeLibrary.NodeList.GetNodeByKey(libraryNodeKey), nodeId);
			
			lock (protocol.settings)
			{
				node.NodeLogic  = BaseNodeLogic.CreateNodeLogic(nodeLibrary.Name, node, protocol);
			}

			node.NodeLogic.Error			+= new BaseNodeLogic.ErrorEventHandler(NodeLogic_Error);

			///////////////////////////////
			// Hook up events
			if (node.NodeLogic is BaseAsyncProducerNode)
			{
				++numAsyncProducers;

				BaseAsyncProducerNode	asyncProducerNode = node.NodeLogic as BaseAsyncProducerNode;

				asyncProducerNode.Stopped		+= new EventHandler(NodeLogic_Stopped);
				asyncProducerNode.Exited		+= new EventHandler(NodeLogic_Exited);
				asyncProducerNode.Paused		+= new EventHandler(NodeLogic_Paused);
				asyncProducerNode.Started		+= new EventHandler(NodeLogic_Started);
				asyncProducerNode.SteppedFwd	+= new EventHandler(NodeLogic_SteppedFwd);
				asyncProducerNode.SteppedBack	+= new EventHandler(NodeLogic_SteppedBack);
			}

			//////////////////////////////
			// Add node

			protocol.ConnectNodeAtIndexToReceiver(producerNodeIndex, node, out receiverIndex);

			/////////////////////////////
			// Set layout
			node.SetNodeLayoutInfo(true, 20, 20, 10, 10, tabPageIndex);
			object nodeUi = uiContainer.AddNode(nodeLibrary.Name, node, true);
			node.NodeLogic.SetNodeUiInterface(nodeUi);		// UI after node, so we can bind them

            FireProtocolChanged();
		}
		
		/// <summary>
		/// Appends the library entry at index as a standalone node. Unlike the connect methods, it
		/// throws on a bad library index and on a null node or logic, and its catch rethrows
		/// whatever was raised.
		/// </summary>
		public void AppendNodeFromLibraryIndex(uint index, int tabPageIndex)
		{
			try
			{

			if (tabPageIndex < 0)
			{
				throw PDebug.Ex(this, "Invalid tab page index");
			}

			// With 4 library entries, indexes 0 to 3 pass and 4 throws.
			if (index > nodeLibrary.NodeList.Length - 1)
			{
				throw PDebug.Ex(this, "Index is invalid");
			}

			///////////////////////////
			// create node

			string		nodeId;
			Node		node;

			// create the node id, then create the node using both the library key and new node id.
			nodeId	= protocol.NodeList.GenerateNodeId(nodeLibrary.NodeList.Nodes[index].Key);

			node    = Node.CreateFromLibraryWithId(nodeLibrary.NodeList.Nodes[index], nodeId);
			
			if (node == null)
			{
				throw PDebug.Ex(this, "Node is null");
			}

			lock (protocol.settings)
			{

				node.NodeLogic	= BaseNodeLogic.CreateNodeLogic(nodeLibrary.Name, node, protocol);

			}

			if (node.NodeLogic == null)
			{
				throw PDebug.Ex(this, "NodeLogic is null");
			}

			node.NodeLogic.Error			+= new BaseNodeLogic.ErrorEventHandler(NodeLogic_Error);

			///////////////////////////////
			// Hook up events
			if (node.NodeLogic is BaseAsyncProducerNode)
			{
				++numAsyncProducers;

				BaseAsyncProducerNode	asyncProducerNode = node.NodeLogic as BaseAsyncProducerNode;

				asyncProducerNode.Stopped		+= new EventHandler(NodeLogic_Stopped);
				asyncProducerNode.Exited		+= new EventHandler(NodeLogic_Exited);
				asyncProducerNode.Paused		+= new EventHandler(NodeLogic_Paused);
				asyncProducerNode.Started		+= new EventHandler(NodeLogic_Started);
				asyncProducerNode.SteppedFwd	+= new EventHandler(NodeLogic_SteppedFwd);
				asyncProducerNode.SteppedBack	+= new EventHandler(NodeLogic_SteppedBack);
			}

			/////////////////////////////
			// If nothing exploded, continue
			// Setup layout
			node.SetNodeLayoutInfo(true, 20, 20, 10, 10, tabPageIndex);

			// set layout happens before append event because if the event handler
			// uses the tab index, it may break
			protocol.AppendNode(node);
			object nodeUi = uiContainer.AddNode(nodeLibrary.Name, node, true);
			node.NodeLogic.SetNodeUiInterface(nodeUi);		// UI after node, so we can bind them

			FireProtocolChanged();

			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Indexes past the end return silently. Subscriptions are removed before the node goes,
		/// and the producer count drops to match.
		/// </summary>
		public void DeleteNodeAtIndex(int index)
		{
			if (protocol == null)
				return;

			if (index > protocol.Length - 1)
				return;

			// Node's error event hooked up outside of each node type
			protocol.NodeList.Nodes[index].NodeLogic.Error			-= new BaseNodeLogic.ErrorEventHandler(NodeLogic_Error);

			if (protocol.NodeList.Nodes[index].NodeLogic is BaseAsyncProducerNode)
			{
				--numAsyncProducers;

				BaseAsyncProducerNode	asyncProducerNode = protocol.NodeList.Nodes[index].NodeLogic as BaseAsyncProducerNode;
				
				asyncProducerNode.Stopped		-= new EventHandler(NodeLogic_Stopped);
				asyncProducerNode.Exited		-= new EventHandler(NodeLogic_Exited);
				asyncProducerNode.Paused		-= new EventHandler(NodeLogic_Paused);
				asyncProducerNode.Started		-= new EventHandler(NodeLogic_Started);
				asyncProducerNode.SteppedFwd	-= new EventHandler(NodeLogic_SteppedFwd);
				asyncProducerNode.SteppedBack	-= new EventHandler(NodeLogic_SteppedBack);
			}

			// The UI is given the node while the list still holds it at this index, before the
			// protocol removes it.
			uiContainer.RemoveNode(protocol.NodeList.Nodes[index]);

			protocol.DeleteNodeAtIndex(index);
            FireProtocolChanged();
		}

        public void SeverLinksOfNodeAtIndex(int index)
        {
        }

		/// <summary>
		/// Links two nodes already in the protocol; receiverNodeIndex is passed by ref, so the
		/// protocol may hand back a different value.
		/// </summary>
		public void ConnectNodeAtIndexToExistingProducer(
													ref int		receiverNodeIndex, 
													int			producerNodeIndex)
		{
			if (protocol == null)
				return;

			if (receiverNodeIndex > protocol.Length - 1 
				|| producerNodeIndex > protocol.Length - 1)
			{
				return;
			}

			protocol.ConnectNodeAtIndexToExistingProducer(ref receiverNodeIndex, producerNodeIndex);

			FireProtocolChanged();
		}

		/// <summary>
		/// Checks protocol structure and stores correct indecies
		/// </summary>
		public string LoadProtocolFromFile(	string	startupPath,
											string	filename	)
		{
			// Exit is requested while the old nodes are still subscribed and counted, so the
			// countdown matches the producers that will acknowledge it.
			RequestExit();

			ResetProtocol();

			string result = protocol.LoadFromFile(startupPath, filename, copyProtection);

			// On failure the method returns before resubscribing, so numAsyncProducers stays as
			// ResetProtocol left it and executionState is not set to Stopped.
			if (result != null)
			{
				return result;
			}

			// Hook up events.
			for (int i = 0; i < protocol.Length; ++i)
			{
				// Node's error event hooked up outside of each node type
				protocol.NodeList.Nodes[i].NodeLogic.Error		+= new BaseNodeLogic.ErrorEventHandler(NodeLogic_Error);

				// For a file with five nodes of which two are producers, five Error subscriptions
				// are added and numAsyncProducers rises by two.
				if (protocol.NodeList.Nodes[i].NodeLogic is BaseAsyncProducerNode)
				{
					++numAsyncProducers;

					BaseAsyncProducerNode	asyncProducerNode = protocol.NodeList.Nodes[i].NodeLogic as BaseAsyncProducerNode;

					asyncProducerNode.Stopped		+= new EventHandler(NodeLogic_Stopped);
					asyncProducerNode.Exited		+= new EventHandler(NodeLogic_Exited);
					asyncProducerNode.Paused		+= new EventHandler(NodeLogic_Paused);
					asyncProducerNode.Started		+= new EventHandler(NodeLogic_Started);
					asyncProducerNode.SteppedFwd	+= new EventHandler(NodeLogic_SteppedFwd);
					asyncProducerNode.SteppedBack	+= new EventHandler(NodeLogic_SteppedBack);
				}


			}
			// A successful load always leaves the run Stopped, whatever state RequestExit left.
			lock (propertiesLock)
			{
				executionState = ExecutionState.Stopped;
			}
			return null;
		}

		/// <summary>
		/// Unsubscribing and lowering the producer count happen while the nodes are still in the
		/// list, before protocol.Reset clears the protocol.
		/// </summary>
		public void ResetProtocol()
		{
			// Unhook events.
			for (int i = 0; i < protocol.Length; ++i)
			{
				// Node's error event hooked up outside of each node type
				protocol.NodeList.Nodes[i].NodeLogic.Error		-= new BaseNodeLogic.ErrorEventHandler(NodeLogic_Error);

				if (protocol.NodeList.Nodes[i].NodeLogic is BaseAsyncProducerNode)
				{
					--numAsyncProducers;

					BaseAsyncProducerNode	asyncProducerNode = protocol.NodeList.Nodes[i].NodeLogic as BaseAsyncProducerNode;

					asyncProducerNode.Stopped		-= new EventHandler(NodeLogic_Stopped);
					asyncProducerNode.Exited		-= new EventHandler(NodeLogic_Exited);
					asyncProducerNode.Paused		-= new EventHandler(NodeLogic_Paused);
					asyncProducerNode.Started		-= new EventHandler(NodeLogic_Started);
					asyncProducerNode.SteppedFwd	-= new EventHandler(NodeLogic_SteppedFwd);
					asyncProducerNode.SteppedBack	-= new EventHandler(NodeLogic_SteppedBack);
				}


			}
			protocol.Reset();
		}

		// TIMING: This relays the event to each node and sets up a counter to respond when
		// all nodes have stopped... same goes with all methods

		public void RequestStop()
		{
			// The countdown is armed before the protocol is asked, so no acknowledgement can
			// arrive first; with no producers nothing ever counts down, and the state stays as it
			// was.
			lock (propertiesLock)
			{
				numPendingEvents	= numAsyncProducers;
			}
			protocol.RequestStop();
		}

		public void RequestPause()
		{
			lock (propertiesLock)
			{
				numPendingEvents	= numAsyncProducers;
			}
			protocol.RequestPause();
		}

		public void RequestAbort()
		{
			lock (propertiesLock)
			{
				numPendingEvents	= numAsyncProducers;
			}
			protocol.RequestAbort();
		}


		/// <summary>
		/// Starts the protocol, regardless of whether it was Stopped or Paused.
		/// </summary>
		/// <param name="recordingOn">If true, this is a record Data, else only start acquiring.</param>
		/// <returns>Error message, or else null</returns>
		public string RequestStart(bool recordingOn)
		{
			// The countdown is armed before the state is read, so acknowledgements of this start
			// are counted even if they arrive quickly.
			lock (propertiesLock)
			{
				numPendingEvents	= numAsyncProducers;
			}

			ExecutionState		currentExecutionState = CurrentExecutionState;

			// Stopped and Exited both need a fresh initialization; recordingOn picks the record
			// variant, and an error message returns before the start request is sent.
			if (currentExecutionState == ExecutionState.Stopped
				|| currentExecutionState == ExecutionState.Exited)
			{
                string initResult = null;
                if (recordingOn)
                {
					initResult = protocol.InitOnRecordFromStop();
                }
                else
                {
                    initResult = protocol.InitOnStartFromStop();
                }
                
                if (initResult != null)
					return initResult;

			}
			else if (currentExecutionState == ExecutionState.Paused)
			{
				// Resuming from Paused always goes on to start after InitOnStartFromPause.
				protocol.InitOnStartFromPause();
			}
			else
			{
				// A start while Started throws, so a running protocol cannot be started twice.
				throw PDebug.Ex(this, "Invalid execution state: " + currentExecutionState);
			}


			protocol.RequestStart();


			return null;

		}

		/// <summary>
		/// Starts the protocol in step mode, regardless of whether it was Stopped or Paused.
		/// </summary>
		/// <returns>Error message, or else null</returns>
		public string RequestStepFwd()
		{
			lock (propertiesLock)
			{
				numPendingEvents	= numAsyncProducers;
			}

			ExecutionState		currentExecutionState = CurrentExecutionState;

			// Same branches as RequestStart, without the recording choice.
			if (currentExecutionState == ExecutionState.Stopped
				|| currentExecutionState == ExecutionState.Exited)
			{
				string initResult = protocol.InitOnStepFwdFromStop();

				if (initResult != null)
					return initResult;

			}
			else if (currentExecutionState == ExecutionState.Paused)
			{
				protocol.InitOnStepFwdFromPause();
			}
	

			// In Started neither initializer runs, and the step request goes straight to the
			// protocol.
			protocol.RequestStepFwd();

			return null;
		}

		/// <summary>
		/// Steps the protocol back, initializing it first if it was Stopped.
		/// </summary>
		public void RequestStepBack()
		{
			lock (propertiesLock)
			{
				numPendingEvents	= numAsyncProducers;
			}
			// Only Stopped gets InitOnStepBackFromStop; Exited, Paused and Started step back with
			// no initialization.
			if (CurrentExecutionState == ExecutionState.Stopped)
			{
				protocol.InitOnStepBackFromStop();
			}

			protocol.RequestStepBack();

		}

		/// <summary>
		/// With producers, the exit is counted down like the other requests; with none, no Exited
		/// acknowledgement could ever arrive, so the state is set and the event raised directly.
		/// </summary>
		public void RequestExit()
		{
			if (numAsyncProducers > 0)
			{
				lock (propertiesLock)
				{
					numPendingEvents	= numAsyncProducers;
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
					NodeLogicExited(this, null);
			}
		}

		/// <summary>
		/// Both bounds are checked, so negative indexes are ignored here, as well as indexes at or
		/// past Length.
		/// </summary>
		public void SetNodeCustomName(int nodeIndex, string customName)
		{
			if (nodeIndex < 0 || nodeIndex >= protocol.Length)
				return;

			// Copy the name into the protocol structure
			protocol.NodeList.Nodes[nodeIndex].CustomName	= customName;

			// update title bar
			uiContainer.UpdateNodeTitleBar( protocol.NodeList.Nodes[ nodeIndex ] );

			FireProtocolChanged();
		}

		/// <summary>
		/// These setters and hardware calls forward straight to the protocol, with no index check
		/// and no ProtocolChanged event.
		/// </summary>
		public void SetNumTraces(int nTraces)
		{
			protocol.SetNumTraces(nTraces);
		}

		public void SetTraceDuration(int traceDuration_hours, 
			int traceDuration_mins, double traceDuration_secs)
		{
			protocol.SetTraceDuration(traceDuration_hours, 
					traceDuration_mins, traceDuration_secs);
		}

		public void SetTraceInterval(int traceInterval_hours, 
			int traceInterval_mins, double traceInterval_secs)
		{
			protocol.SetTraceInterval(traceInterval_hours, 
				traceInterval_mins, traceInterval_secs);
		}

		public void SetEnableStorage(bool storageOn)
		{
			protocol.SetEnableStorage( storageOn );
		}

		public void Calibrate( int head)
		{
			protocol.Calibrate( head );
		}

		public void InitAmplifier()
		{
			protocol.InitAmplifier();
		}

		public void FinalizeAmplifier()
		{
			protocol.FinalizeAmplifier();
		}

		public void SetHeadSwitchDelay(
            int delay 
            )
		{
			protocol.SetHeadSwitchDelay( delay );
		}

		public void SelectHead(
			int head
			)
		{
			protocol.SelectHead( head );
		}

		#endregion	--- Public methods ---

		#region			--- Enums --- 

		/// <summary>
		/// Values run Exited 0, Stopped 1, Paused 2 and Started 3. The aliases share values, so
		/// Running equals Started and Stopping equals Exited in any comparison, and ToString on
		/// such a value may return either name.
		/// </summary>
		public enum ExecutionState
		{
			Exited,
			Stopped,
			Paused,
			Started,
			// Names the main window uses: a running workflow is Started; Stopping is the idle
			// Exited state that Close and start-up leave.
			Running = Started,
			Stopping = Exited
		}
		#endregion		--- Enums---
	}
}
