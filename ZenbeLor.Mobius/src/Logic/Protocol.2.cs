#region File Header...
//-----------------------------------------------------------------------------
// Description:
// This code implements the logic for building a protocol.
//
// This is a standalone libary which other projects can use to implement the underlying
// logic while on they implement their own user interfaces to this class.
//
//------------------------------------------------------------------------------
#endregion

#region Using Directives...
using System;
using System.Collections.Generic;


using System.IO;

using System.Diagnostics;

using System.Windows.Forms;

using System.Xml;

using ZenbeLor.Tools.Diagnostics;

using ZenbeLor.Mobius.Logic.Tools;
#endregion

namespace ZenbeLor.Mobius.Logic
{
	/// <summary>
	/// This class models a protocol which is defined as a linked list of 
	/// nodes and which represents a data-flow oriented application built from
	/// a library of building blocks.  Each building block is represented by a 
	/// node in this class.  A node is a self-contained unit of logic which is
	/// defined in a Node class and its corresponding NodeLogic class.  Each node 
	/// has a control interface in the GUI called an INodeUi which allows the user
	/// a mechanism to control the underlying logic
	/// by the selection and setting of arguments.
	/// </summary>
	public class Protocol
	{		
		#region Fields...
		private IUiContainer uiContainer = null;

		private NodeLibrary nodeLibrary = null;

		private bool doNotVerifyHash = false;
		private bool doNotSaveHash = false;
		        
        private NodeList nodeList = new NodeList();
		private LinkList linkList = new LinkList();
        public ProtocolSettings settings = new ProtocolSettings();
		private int selectedNodeIndex = -1;
		private PhaseMarkers phaseMarkers = new PhaseMarkers();
        #endregion

        #region Constructors...
        public Protocol(NodeLibrary nodeLibrary)
		{
			if (nodeLibrary == null)
				throw PDebug.Ex("Protocol", "nodeLibrary is null");

			this.nodeLibrary = nodeLibrary;
		}

		/// <summary>
		/// Overloaded constructor for the Protocol class.
		/// </summary>
		/// <param name="nodeLibrary">A pointer to a NodeLibrary object.</param>
		/// <param name="verifyHash">Flag to indictae if we should check the library check sum.</param>
		/// <param name="saveHash">Flag to indictae if we should save the library check sum.</param>
		public Protocol(NodeLibrary nodeLibrary, bool verifyHash, bool saveHash)
		{
			if (nodeLibrary == null)
				throw PDebug.Ex("Protocol", "nodeLibrary is null");

			this.nodeLibrary = nodeLibrary;
			this.doNotVerifyHash = verifyHash;
			this.doNotSaveHash = saveHash;
		} 
		#endregion

		#region Properties...
		/// <summary>
		/// True if the user has indicated a desire to not verify the check sum of a library. In other words,
		/// this property is an override the library check sum verification.
		/// </summary>
		public bool  DoNotVerifyHash
		{
			get {return doNotVerifyHash;}
			set {doNotVerifyHash = value;}
		}

		/// <summary>
		/// True if the user has indictaed a desire to not save the library check sum.
		/// </summary>
		public bool  DoNotSaveHash
		{
			get {return doNotSaveHash;}
			set {doNotSaveHash = value;}
		}

		/// <summary>
		/// Returns a list of the phase markers held in this protocol.
		/// </summary>
		public PhaseMarkers PhaseMarkersList
		{
		    get {return phaseMarkers;}
		}

		/// <summary>
		/// Returns true if one of the nodes in this protocol is a file reader (r/o) which can be 
		/// single-stepped forward or backward.  (This property is used where individual logic
		/// needs to act differently when run interactively versus a recording ro replay.)
		/// </summary>
		public bool HasSteppableProducer
		{
			get	
			{
				for (int i = 0; i < nodeList.Length; i++)
				{
					if (nodeList.GetNodeFromIndex(i).Key == "replay_data")
						return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Returns true if this protocol contains any producers.
		/// </summary>
		public bool HasProducer
		{
			get	
			{
				for (int i = 0; i < nodeList.Length; i++)
				{
					if (nodeList.GetNodeFromIndex(i).NodeLogic is BaseAsyncProducerNode)
						return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Returns true if at the end of a replay of data from file.
		/// </summary>
		public bool HasProducerAtEndOfReplay
		{
			get	
			{
				for (int i = 0; i < nodeList.Length; i++)
				{
					if (nodeList.GetNodeFromIndex(i).Key == "replay_data")
						return ((ReplayRawDataNode)nodeList.GetNodeFromIndex(i).NodeLogic).EndOfReplay;
				}
				return false;
			}
		}

		/// <summary>
		/// Returns true if at the start of a replay of data from file.
		/// </summary>
		public bool HasProducerAtStartOfReplay
		{
			get	
			{
				for (int i = 0; i < nodeList.Length; i++)
				{
					if (nodeList.GetNodeFromIndex(i).Key == "replay_data")
						return ((ReplayRawDataNode)nodeList.GetNodeFromIndex(i).NodeLogic).StartOfReplay;
				}
				return false;
			}
		}
		#endregion

		#region Public index/key/hash key based methods...

		/// <summary>
		/// Returns the index of the node in this protocol with a given target hash key.
		/// </summary>
		/// <param name="targetHashKey">The hash key which to search for.</param>
		/// <returns>The index of the node with the given hash key.  Returns -1 if no node has the target hash key.</returns>
		public int IndexFromHashKey(int targetHashKey)
		{
			for (int i = 0; i < nodeList.Length; i++)
			{
				if (nodeList.Nodes[i].GetHashCode() == targetHashKey)
					return i;
			}
			return -1;
		}
		#endregion

		#region Public Properties and methods...
		/// <summary>
		/// Returns true if this protocol has at least one node that is not the root node and all requirements are met 
		/// for each node, i.e. no unsatisfied nodes.
		/// </summary>
		public bool IsRunnable
		{
			get
			{
				if (this.Length == 0)
					return false;

				if (HasUnsatisfiedNodes)
					return false;

				return true; // OK to go, i.e. run
			}
		}

		/// <summary>
		/// Sets the container for the UI interfaces of the 
		/// logic nodes.  When a node logic is constructed a reference to
		/// specific INodeUi interface is provided and the node can hand-off
		/// the ui interface to the container.  The node can then call
		/// methods in the interface directly.  Typically these methods 
		/// are designed to update the display of the interface when the 
		/// underlying node logic changes, e.g. reports status or error messages.
		/// Conversely, when the user changes something in the interface
		/// the INodeUi object's methods can 
		/// similarly call methods in a corresponding NodeLogic object.
		/// </summary>
		public IUiContainer UiContainer
		{
		    set {uiContainer = value;}
		}

		/// <summary>
		/// Returns or sets the index of the node that was last selected.  
		/// Here selected refers to a node whose interface appears active, e.g.
		/// the thinckness of the border around a node's GroupBox widgets changes.
		/// </summary>
		public int SelectedNodeIndex
		{
		    get {return selectedNodeIndex;}
			set
			{
				if (value >= 0 || value < this.Length) // -1 means no node is selected
					selectedNodeIndex = value;
			}
		}
		#endregion
	
		#region Private Properties and methods...
		/// <summary>
		/// Returns true if there is at least one node in the nodeList whose
		/// HasUnmetPrereqs returns true.
		/// </summary>
		public bool HasUnsatisfiedNodes
		{
			get
			{
				for (int i = 0; i < nodeList.Length; i++)
				{
					if (nodeList.Nodes[i].HasUnmetPrereqs == true)
						return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Returns the name of the library in which this protocol was built.
		/// </summary>
		public string NodeLibraryName
		{
			get	{return nodeLibrary.Name;}
		}
		#endregion

		#region Public Properties...
		/// <summary>
		/// Returns the internal node list.
		/// </summary>
		public NodeList NodeList
		{
			get {return nodeList;}
		}

		/// <summary>
		/// Returns the length of the list, i.e. number of nodes.
		/// </summary>
		public int Length
		{
			get
			{
				if (nodeList != null)	
					return nodeList.Length;
				else
					return 0;
			}
		}
		#endregion

		#region Methods for common node actions...
		/// <summary>
		/// Method to request a producer begin acquisition.
		/// Unlike the other start methods in this class, RequestStart
		/// only applies to producers since they accpet triggers.  Once
		/// a producer starts producing then any homes for the data produced
		/// must monitor the producer's state to determine when they can start.
		/// </summary>
		public void RequestStart()
		{
			for (int i = 0; i < nodeList.Length; i++)
			{
				if (nodeList.Nodes[i].NodeLogic is BaseAsyncProducerNode)
					((BaseAsyncProducerNode)nodeList.Nodes[i].NodeLogic).RequestStart();
			}
		}

		/// <summary>
		/// Calls the desired method in every node in the nodeList.
		/// </summary>
		public void InitOnStartFromPause()
		{
			for (int i = 0; i < nodeList.Length; i++)
				nodeList.Nodes[i].NodeLogic.InitOnStartFromPause();
		}

		/// <summary>
		/// Calls the desired method in every node in the nodeList.
		/// </summary>
		public string InitOnStartFromStop()
		{
			for (int i = 0; i < nodeList.Length; i++)
			{
			    string retVal = nodeList.Nodes[i].NodeLogic.InitOnStartFromStop();
			    if (retVal != null)
			        return retVal;
			}
			return null;
		}

		/// <summary>
		/// Calls the desired method in every node in the nodeList.
		/// </summary>
		public string InitOnRecordFromStop()
		{
			for (int i = 0; i < nodeList.Length; i++)
			{
			    string retVal = nodeList.Nodes[i].NodeLogic.InitOnRecordFromStop();
			    if (retVal != null)
			        return retVal;
			}
			return null;
		}

		/// <summary>
		/// Calls the desired method in every node in the nodeList.
		/// </summary>
		public string InitOnStepFwdFromStop()
		{
			for (int i = 0; i < nodeList.Length; i++)
			{
			    string retVal = nodeList.Nodes[i].NodeLogic.InitOnStepFwdFromStop();
			    if (retVal != null)
			        return retVal;
			}
			return null;
		}

		/// <summary>
		/// Calls the desired method in every node in the nodeList.
		/// </summary>
		public void InitOnStepFwdFromPause()
		{
			for (int i = 0; i < nodeList.Length; i++)
				nodeList.Nodes[i].NodeLogic.InitOnStepFwdFromPause();
		}

		/// <summary>
		/// Calls the desired method in every node in the nodeList.
		/// </summary>
		public void InitOnStepBackFromStop()
		{
			for (int i = 0; i < nodeList.Length; i++)
				nodeList.Nodes[i].NodeLogic.InitOnStepBackFromStop();
		}
		
		/// <summary>
		/// Method to request a producer abort acquisition.
		/// Each producer type may handle this differently.
		/// </summary>
		public void RequestAbort()
		{
			for (int i = 0; i < nodeList.Length; i++)
			{
				if (nodeList.Nodes[i].NodeLogic is BaseAsyncProducerNode)
					((BaseAsyncProducerNode)nodeList.Nodes[i].NodeLogic).RequestAbort();
			}
		}

		/// <summary>
		/// Method to request a producer stop acquisition.
		/// Each producer type may handle this differently.
		/// </summary>
		public void RequestStop()
		{
			for (int i = 0; i < nodeList.Length; i++)
			{
				if (nodeList.Nodes[i].NodeLogic is BaseAsyncProducerNode)
					((BaseAsyncProducerNode)nodeList.Nodes[i].NodeLogic).RequestStop();
			}
		}

		/// <summary>
		/// Method to request a producer pause acquisition.
		/// Each producer type may handle this differently.
		/// </summary>
		public void RequestPause()
		{
			for (int i = 0; i < nodeList.Length; i++)
			{
				if (nodeList.Nodes[i].NodeLogic is BaseAsyncProducerNode)
					((BaseAsyncProducerNode)nodeList.Nodes[i].NodeLogic).RequestPause();
			}
		}

		/// <summary>
		/// Method to request a producer to single step forward.
		/// </summary>
		public void RequestStepFwd()
		{
			for (int i = 0; i < nodeList.Length; i++)
			{
				if (nodeList.Nodes[i].NodeLogic is BaseAsyncProducerNode)
					((BaseAsyncProducerNode)nodeList.Nodes[i].NodeLogic).RequestStepFwd();
			}
		}

		/// <summary>
		/// Method to request a producer single step backwards.
		/// </summary>
		public void RequestStepBack()
		{
			for (int i = 0; i < nodeList.Length; i++)
			{
				if (nodeList.Nodes[i].NodeLogic is BaseAsyncProducerNode)
					((BaseAsyncProducerNode)nodeList.Nodes[i].NodeLogic).RequestStepBack();
			}
		}

		/// <summary>
		/// Method to request a producer to stop acquisition so that we can close an acquisition thread.
		/// Each producer type may handle this differently.
		/// </summary>
		public void RequestExit()
		{
			for (int i = 0; i < nodeList.Length; i++)
			{
				if (nodeList.Nodes[i].NodeLogic is BaseAsyncProducerNode)
					((BaseAsyncProducerNode)nodeList.Nodes[i].NodeLogic).RequestExit();
			}
		}
		#endregion

		#region Methods for managing the list...
		/// <summary>
		/// Sets the node list to an empty node list and the link list to an empty link list.
		/// </summary>
		public void Reset() 
		{
			nodeList = new NodeList();
			linkList = new LinkList();
			if (uiContainer != null)
			    uiContainer.Clear();
		}

		/// <summary>
		/// This function returns the set of indices corresponding to producer nodes which
		/// provide input to the node at the target index (receiver node at target index).
		/// </summary>
		/// <param name="index">Specifies the target index (receiver index).</param>
		/// <returns>Array of integers specifying indices of producers.</returns>
		public int [] GetProviderIndicesOfIndex(int index)
		{
		    if (index > this.Length - 1)
		        return null;
		    int[] retval = null;
		    Node target = nodeList.Nodes[index];
		    for (int i = 0; i < linkList.Length; i ++)
		    {
		        Link link = linkList.Links[i];
		        string dataType = link.DataType;
		        if (link.ReceiverNode.Id == target.Id)
		        {
		            // Found a producer for the target node.
		            int retIdx;
		            for (retIdx = 0; retIdx < nodeList.Length; retIdx ++)
		            {
		                if (link.ProducerNode.Id == nodeList.Nodes[retIdx].Id)
		                    break;
		            }
		            Array.Resize<int>(ref retval, (retval == null ? 0 : retval.Length) + 1);
		            retval[retval.Length - 1] = retIdx;
		        }
		    }
		    return retval;
		}

		/// <summary>
		/// This function returns the set of indices corresponding to home nodes which take the
		/// node at the target index (producer node at target index) as an input.
		/// </summary>
		/// <param name="index">Specifies the target index (producer index).</param>
		/// <returns>Array of integers specifying indices of receivers.</returns>
		public int [] GetReceiverIndicesOfIndex(int index)
		{
		    if (index > this.Length - 1)
		        return null;
		    int[] retval = null;
		    Node target = nodeList.Nodes[index];
		    for (int i = 0; i < linkList.Length; i ++)
		    {
		        Link link = linkList.Links[i];
		        string dataType = link.DataType;
		        if (link.ProducerNode.Id == target.Id)
		        {
		            // Found a node for which target is a producer.
		            int retIdx;
		            for (retIdx = 0; retIdx < nodeList.Length; retIdx ++)
		            {
		                if (link.ReceiverNode.Id == nodeList.Nodes[retIdx].Id)
		                    break;
		            }
		            Array.Resize<int>(ref retval, (retval == null ? 0 : retval.Length) + 1);
		            retval[retval.Length - 1] = retIdx;
		        }
		    }
		    return retval;
		}
		
		/// <summary>
		/// Appends the specified node to the end of the protocol.  This method simply
		/// calls the same method in the underlying NodeList object.
		/// </summary>
		/// <param name="node">Pointer to a Node object to append.</param>
		public void AppendNode(Node node) 
		{
			nodeList.Append(node);
		}

		/// <summary>
		/// Deletes a node at the specified index from the protocol.
		/// </summary>
		public void DeleteNodeAtIndex(int index)
		{
			if (this.Length == 0)
				return;

			if (index > this.Length - 1)
				return;

			Node nodeToDelete = this.nodeList.Nodes[index];

			// Check the linkList to find any links to the node
			// which is to be deleted and clean-up those links in
			// the linkList, in the prereqs of the receiver, and
			// detach the deleted node from its receivers and give
			// that node back it's product.  In other words, undo the
			// connect operation for the node to be deleted.

			for (int i = 0; i < this.linkList.Length; i ++)
			{
				Link link = this.linkList.Links[i];

				string dataType = link.DataType;

				if (link.ProducerNode.Id == nodeToDelete.Id)
				{
					// Found a node for which nodeToDelete is a producer.
					link.ReceiverNode.MarkPrereqAsUnmet(dataType);
				}

				if (link.ReceiverNode.Id == nodeToDelete.Id)
				{
					// Found a node for which nodeToDelete is a receiver.
					link.ProducerNode.MarkProductAsUnused(dataType);

					if (nodeToDelete.NodeLogic is BaseConsumerNode)
						((BaseConsumerNode)nodeToDelete.NodeLogic).DisconnectFromProducer(link.ProducerNode.NodeLogic);
					else
						throw PDebug.Ex(this, "Node is not of type BaseConsumerNode"); 
				}
			}
			// Remove all links to and from nodeToDelete.
			LinkList newList = new LinkList();
			
			for (int i = 0; i < linkList.Length; i ++)
			{
			    Link link = linkList.Links[i];
				if (link.ProducerNode.Id != nodeToDelete.Id && link.ReceiverNode.Id != nodeToDelete.Id)
				    newList.Append(link);
			}
			linkList = newList;
			
			// Remove nodeToDelete from the node list.
			nodeList.DeleteAtIndex(index);
		}

		/// <summary>
		/// Rearanges all producers in order such as insert them in order before the receiver node.
		/// </summary>
		/// <param name="receiverIndex">An integer index of the receiver node in the protocol node list.</param>
		private void RearangeProducers(int receiverIndex)
		{
			if (this.Length == 0)
				return;

			Node nodeTarget = this.nodeList.GetNodeFromIndex(receiverIndex);
			if (nodeTarget == null)
				return;

			for (int i = 0; i < this.linkList.Length; i ++)
			{
				Link link = this.linkList.Links[i];

				if (link.ReceiverNode.Id == nodeTarget.Id)
				{
					// Found a node for which nodeTarget is a receiver.
					int producerIndex = this.nodeList.GetIndexOfNode(link.ProducerNode);
					if (producerIndex > receiverIndex)
					{
						nodeList.Move(producerIndex, receiverIndex);
						RearangeProducers(receiverIndex);
					}
				}
			}
		}

		/// <summary>
		/// This method connects a receiver node (a node whose prereqs include at least one
		/// available datatype) to a producer node (identified by its index).  The method will
		/// verify that the specified producer does have an available product which matches one
		/// of the datatypes of the receiver node.  If verification is successful then the connection
		/// is made and all relevant links and linkage information updated.
		/// </summary>
		/// <param name="receiverIndex">Index of a receiver node in the protocol node list.</param>
		/// <param name="producerIndex">Index of a producer node in the protocol node list.</param> 
		public void ConnectNodeAtIndexToExistingProducer(ref int receiverIndex, int producerIndex)     
		{
			if (this.Length == 0)
				return;

			if (receiverIndex < 0 || producerIndex < 0 || receiverIndex > this.Length - 1 || producerIndex > this.Length - 1)
				return;

			if (producerIndex == receiverIndex) // Cannot link node to itself.
				return;

			Node producerNode = this.nodeList.GetNodeFromIndex(producerIndex);

			if (producerNode == null || producerNode.HasAvailableProduct == false)
				return;

			string dataType = producerNode.Product.Datatype;

			Node receiverNode = this.nodeList.GetNodeFromIndex(receiverIndex);

			if (receiverNode == null)
				return;

			// Find out whether the receiver is still looking for the specific dataType of the producer node.

			if (receiverNode.HasUnmetPrereqDatatype(dataType) == false)
				return;  // Cannot link because receiver is no longer looking for the product of producer

			// Receiver and target pass all the tests for connecting together.

			// Add link to the linkList.
			this.linkList.Append(new Link(producerNode, receiverNode, dataType));

			// Rearange producers so that they are properly ordered before the receiver.
			RearangeProducers(receiverIndex);

			// When done rearranging, the receiver index may shift.
			receiverIndex = this.nodeList.GetIndexOfNode(receiverNode);

			// Update product of producer node.
			producerNode.MarkProductAsUsed();

			// Update prereqs of receiver node.
			receiverNode.MarkPrereqAsMet(dataType, producerNode.Id);

			if (receiverNode.NodeLogic is BaseConsumerNode)
				((BaseConsumerNode)receiverNode.NodeLogic).ConnectToProducer(producerNode.NodeLogic);
			else
				throw PDebug.Ex(this, "Receiver node is not of type BaseConsumerNode"); 
		}

		/// <summary>
		/// This function connects an existing producer node specified by producerNode to a receiver
		/// node specified by receiverIndex.  If verification of this connection passes then the node list
		/// and link list are updated accordingly.
		/// </summary>
		/// <param name="receiverIndex">Index of existing receiver node.</param> (Where we want to send the Producer.)
		/// <param name="producerNode">Node that has a product that the receiver needs.</param>
		public void ConnectNodeAtIndexToProducer(int receiverIndex, Node producerNode)     
		{
			if (this.Length == 0)
				return;

			if (receiverIndex > this.Length - 1)
				return;

			if (producerNode.HasAvailableProduct == false)
				return;

			Node receiverNode = this.nodeList.Nodes[receiverIndex];

			string dataType = producerNode.Product.Datatype;

			if (receiverNode.HasUnmetPrereqDatatype(dataType) == false)
				return;

			// Update product of producer node.
			producerNode.MarkProductAsUsed();

			// Update prereqs of receiver node.
			receiverNode.MarkPrereqAsMet(dataType, producerNode.Id);

			// Add producer node to the node list.
			nodeList.InsertAtIndex(receiverIndex, producerNode);

			// Add link to the linkList.
			linkList.Append(new Link(producerNode, receiverNode, dataType));

			if (receiverNode.NodeLogic is BaseConsumerNode)
				((BaseConsumerNode)receiverNode.NodeLogic).ConnectToProducer(producerNode.NodeLogic);
			else
				throw PDebug.Ex(this, "Receiver node is not of type BaseConsumerNode"); 
		}

		/// <summary>
		/// This method connects a new receiver node at a specified index to an existing producer,
		/// i.e. producer node at a given index.  The new receiver node is inserted in the node list
		/// after the requested producer index.  Note, all building block receivers must be processed
		/// after all producers in a manner which respects the priority scheme used by m.o.b.i.u.s.
		/// This method updates the list and link list if the sanity checks pass.
		/// </summary>
		/// <param name="producerIndex"></param>  (i.e. producer index)
		/// <param name="receiverNode"></param>  (i.e. pointer to a node of receiver)
		/// <param name="receiverIndex">Index at which the receiver node was inserted.</param>
		public void ConnectNodeAtIndexToReceiver(int producerIndex, Node  receiverNode, out int receiverIndex)
		{
			receiverIndex = 0;
			if (this.Length == 0)
				return;

			if (producerIndex > this.Length - 1)
				return;

			Node producerNode = this.nodeList.Nodes[producerIndex];

			if (producerNode.HasAvailableProduct == false)
				return;

			string dataType = producerNode.Product.Datatype;

			if (receiverNode.HasUnmetPrereqDatatype(dataType) == false)
				return;
            
			if (ProducerAtIndexHasKeyedExclusiveReceiver(producerIndex, receiverNode.Key) == true)
				return;

			// Update product of producer node.
			producerNode.MarkProductAsUsed();

			// Update prereqs of receiver node.
			receiverNode.MarkPrereqAsMet(dataType, producerNode.Id);

			// Calculate last producer index in case of multiple receivers
			// to that producer.

			int actualProducerIndex = producerIndex;

			int[] receiverPos = GetReceiverIndicesOfIndex(producerIndex);

			if (receiverPos != null)
			{
				for (int i = 0; i < receiverPos.Length; i ++)
				{
					if (receiverPos[i] > actualProducerIndex)
						actualProducerIndex = receiverPos[i];
				}
			}

			// Add receiver node to the node list.
			nodeList.InsertAfterIndex(actualProducerIndex, receiverNode);

			// Add link to the linkList.
			linkList.Append(new Link(producerNode, receiverNode, dataType));

			if (receiverNode.NodeLogic is BaseConsumerNode)
				((BaseConsumerNode)receiverNode.NodeLogic).ConnectToProducer(producerNode.NodeLogic);
			else
				throw PDebug.Ex(this, "Receiver node is not of type BaseConsumerNode"); 

			receiverIndex = actualProducerIndex + 1;
		}

		/// <summary>
		/// This method determines whether the specified producer node has an exclusive
		/// keyed receiver attached to it.
		/// </summary>
		public bool ProducerAtIndexHasKeyedExclusiveReceiver(int producerNodeIndex, string receiverKey)
		{
			if (producerNodeIndex > this.Length - 1)
				return false;

			Node producerNode = this.nodeList.Nodes[producerNodeIndex];

			for (int i = 0; i < linkList.Length; i ++)
			{
				Link link = linkList.Links[i];

				if (link.ProducerNode.Id == producerNode.Id)
				{
					Node receiver = link.ReceiverNode;
					if (receiver.Key == receiverKey)
					{
						// Look for exclusive prereq
						for (int j = 0; j < receiver.Prereqs.Length; j ++)
						{
							if (receiver.Prereqs[j].HasDatatype(link.DataType) && receiver.Prereqs[j].IsExclusiveReceiver)
								return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Prints the node or link list on the console.
		/// </summary>
		public void PrintOnConsole() 
		{
			System.Console.WriteLine("\n===== Protocol ============================================");
			if (this.Length == 0)
			{
				System.Console.WriteLine("\nEmpty");
				return;
			}
			this.nodeList.PrintOnConsole();
		}
		#endregion

		#region Methods for saving/loading to/from file...
		/// <summary>
		/// Saves the protocol to a specified file in XML format.
		/// </summary>
		/// <param name="filename"></param>
		public void SaveToFile(string filename)
		{
			if (string.IsNullOrEmpty(filename)) 
				return;

			using (System.IO.FileStream fs = System.IO.File.Open(filename, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None))
			{
				StreamWriter sw = new StreamWriter(fs);
				sw.NewLine = "\n";

				sw.WriteLine("<?xml version=\"1.0\"?>\n");

				sw.WriteLine("<protocol>\n");

				lock(settings)
				{
				    settings.SaveToStream(sw);
				}
  
				sw.WriteLine("    <library_name>" + 
					ZenbeLor.Mobius.Logic.Tools.StringAids.CleanXmlString(this.nodeLibrary.Name) + "</library_name>\n");

				this.uiContainer.SaveToStream(sw);
                nodeList.SaveToStream(sw);
                linkList.SaveToStream(sw);
				// Save phase markers at end of protocol.
				foreach (PhaseMarkers.PhaseMarker phaseMarker in phaseMarkers.List)
				{
					phaseMarker.SaveToStream(sw);
				}
				
    			sw.WriteLine("\n</protocol>");
		        sw.Flush();
			}
			
			// Set the base directory 
			
			lock(settings)
			{
                settings.BaseDirectory = new FileInfo(filename).DirectoryName;
			}
		}

		private void SaveToFile(string filename, NodeList nodeList, LinkList linkList)
		{
			if (filename == null)
				return;

			using (System.IO.FileStream fs = System.IO.File.Open(filename, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None))
			{
				StreamWriter sw = new StreamWriter(fs);
				sw.NewLine = "\n";

				sw.WriteLine("<?xml version=\"1.0\"?>\n");

				sw.WriteLine("<protocol>\n");

				lock(settings)
				{
				    settings.SaveToStream(sw);
				}
  
				sw.WriteLine("    <library_name>" + 
					ZenbeLor.Mobius.Logic.Tools.StringAids.CleanXmlString(this.nodeLibrary.Name) + "</library_name>\n");

				this.uiContainer.SaveToStream(sw);
                nodeList.SaveToStream(sw);
                linkList.SaveToStream(sw);
				// Save phase markers at end of protocol.
				foreach (PhaseMarkers.PhaseMarker phaseMarker in phaseMarkers.List)
				{
					phaseMarker.SaveToStream(sw);
				}
				
    			sw.WriteLine("\n</protocol>");
		        sw.Flush();
			}
			
			// Set the base directory 
			
			lock(settings)
			{
                settings.BaseDirectory = new FileInfo(filename).DirectoryName;
			}
		}

		public void SaveAnalysisWorkflow (string dataFilename, bool [] activeChannels_cpy, int numTraces, double durationTotalMilliseconds, string targetFilename)
		{
			NodeList cpy_nodeList = (NodeList)this.nodeList.Clone();
			LinkList cpy_linkList = (LinkList)this.linkList.Clone();

			Node acquire = cpy_nodeList.GetNodeByKey("acquire_med64_data_w_stim");
			if (acquire == null)
			acquire = this.nodeList.GetNodeByKey("acquire_med64_data");
			if (acquire == null)
			acquire = this.nodeList.GetNodeByKey("acquire_med64r2_data_w_stim");
			if (acquire == null)
			acquire = this.nodeList.GetNodeByKey("acquire_med64r2_data");
			if (acquire == null)
			acquire = this.nodeList.GetNodeByKey("acquire_med64r2_w_pacing");
			if (acquire == null)
			acquire = this.nodeList.GetNodeByKey("acquire_med64r3_data_w_stim");
			if (acquire == null)
				return;

			int acquire_index = cpy_nodeList.GetIndexOfNode(acquire);

			Node replay = new Node("replay_data", "file reader", "Replay raw data file", "",  acquire.Prereqs, acquire.Product, "", acquire.LayoutInfo, new ReplayRawDataNode(new Node(), this), cpy_nodeList.GenerateNodeId("replay_data"));
			(replay.NodeLogic as ReplayRawDataNode).settings.Filename = dataFilename;
			(replay.NodeLogic as ReplayRawDataNode).settings.ActiveChannels_cpy = activeChannels_cpy;
			(replay.NodeLogic as ReplayRawDataNode).settings.TraceFrom = 0;
			(replay.NodeLogic as ReplayRawDataNode).settings.TraceTo = numTraces - 1;
			(replay.NodeLogic as ReplayRawDataNode).settings.TimeFrom_ms = 0;
			(replay.NodeLogic as ReplayRawDataNode).settings.TimeTo_ms = durationTotalMilliseconds;
			(replay.NodeLogic as ReplayRawDataNode).settings.Delay_ms =  0;

			cpy_nodeList.InsertAtIndex(acquire_index, replay);
			cpy_nodeList.DeleteAtIndex(acquire_index + 1); // after the insert: an emptied list takes no insert
			cpy_linkList.FindAndReplaceNodes(acquire, replay);

			SaveToFile(targetFilename, cpy_nodeList, cpy_linkList);
		}
		#endregion

		#region Methods for loading from file...
		/// <summary>
		/// Loads a protocol from a specified file in XML format.  As in its corresponding save operation,
		/// the underlying file read is performed node by node and link by link.
		/// </summary>
		/// <param name="startupPath">This is a path to the startup folder.  The workflow file has a relative library reference which we need to find it.  Top path + relative path now known.</param>
		/// <param name="filename">The name of the workflow file.</param>
		/// <param name="copyProtection">Class to check whether each node key in the file is licensed.</param>
		/// <returns>A string on error or null on success.</returns>
		public string LoadFromFile(string startupPath, string filename, CopyProtection copyProtection)
		{
			try
			{
				// Make sure that a file with the specified filename
				// exists, if not return an error status.
				if (System.IO.File.Exists(filename) == false)
				{
					return "Unable to find the file named: " + filename;
				}

				// Attempt to open the requested file, return an 
				// error status on failure.
				System.IO.FileStream fs = null;

				try
				{ 
					fs = System.IO.File.Open(filename,System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None);
				}
				catch
				{
					return "Unable to open file named: " + filename;
				}

				// Create a new protocol settings for this workflow.
				settings = new ProtocolSettings();
					                
				using (fs) 
				{
					// Create an XML text reader for the file.
					XmlTextReader xtr = new XmlTextReader(fs);
					xtr.XmlResolver = null;

					// The loop uses these variables to store/recall 
					// parameters for nodes and links and related tags.
					string key = null;
					string id = null;
					string custom_name = null;
					string libraryName = null;
					string producer_id = null;
					string receiver_id = null;
					string datatype = null;
					
					Node node = null;					

					// For loading phase markers...
					double timeStamp_secs = -1;
					int blockNumber = -1;
					int traceNumber = -1;
					string phaseName = null;
					
					bool inProtocol = false; 
					bool inLibraryName = false;
					bool protocolTagFound = false;
					bool inNode = false;
					bool inKey = false;
					bool inId = false;
					bool inCustomName = false;

					bool inLinkList = false;
					bool inLink = false;
					bool inProducerId = false;
					bool inReceiverId = false;
					bool inDataType = false;

					bool inPhaseMarker = false;
					bool inTimeStamp = false;
					bool inBlockNumber = false;
					bool inTraceNumber = false;
					bool inPhaseName = false;

					bool deletePhaseMarkersList = true;
					// Read through the file...
					while (xtr.Read())
					{
						// XmlNodeType.Element is used for open tags.
						// XmlNodeType.Text is used for actual data.
						// XmlNodeType.EndElement is the closing tag.  It is 
						// included in this test to force actions on the 
						// closing tag for some of the elements (which is 
						// a bad practice).

						if (xtr.NodeType == System.Xml.XmlNodeType.Element || xtr.NodeType == System.Xml.XmlNodeType.EndElement
							|| xtr.NodeType == System.Xml.XmlNodeType.Text)
						{
							if (xtr.NodeType == System.Xml.XmlNodeType.Element)
							{
								if (protocolTagFound == false)
								{
									if (xtr.Name != "protocol")
									{
										fs.Close();
										return "Invalid protocol file name: " + xtr.Name;
									}
									this.Reset();
									protocolTagFound = true; // Mark that we have passed the element check.
								}
								if (xtr.Name == "protocol")
								{
									inProtocol = true;
								}
								else if (xtr.Name == "protocol_settings")
								{
									if (inProtocol == true)
									{
									    lock(settings)
									    { 
											settings.ReadFromXml(xtr);
									    }
									}
								}
								else if (xtr.Name == "node_settings")
								{
									if (inProtocol == true)
									{
										if (inNode == true)
										{
											if (node != null && node.NodeLogic != null)
											{
												node.NodeLogic.ReadSettingsFromXml(xtr);
											}
										}
									}
								}
								else if (xtr.Name == "layout_container")
								{
									if (inProtocol == true)
									{
										this.uiContainer.ReadFromXml(xtr);
									}
								}
								else if (xtr.Name == "library_name")
								{
									inLibraryName = true;
								}
								else if (xtr.Name == "node_list")
								{
								}
								else if (xtr.Name == "node")
								{
									inNode = true;
								}
								else if (xtr.Name == "key" )
								{
									inKey= true;
								}
								else if (xtr.Name == "id" )
								{
									inId= true;
								}
								else if (xtr.Name == "custom_name")
								{
									inCustomName = true; 
								}
								else if (xtr.Name == "node_layout_info")
								{
									if (inProtocol == true)
									{
										if (inNode == true && node != null)
										{
											node.LayoutInfo = new NodeLayoutInfo();
											node.LayoutInfo.ReadFromXml(xtr);
										}
									}
								}
								else if (xtr.Name == "link_list")
								{
									inLinkList = true;
								}
								else if (xtr.Name == "link")
								{
									if (inProtocol == true)
									{
										if (inLinkList == true)
										{
											producer_id = null;
											receiver_id = null;
											datatype = null;
										}
									}
									inLink = true;
								}
								else if (xtr.Name == "producer_id")
								{
									inProducerId = true;
								}
								else if (xtr.Name == "receiver_id")
								{
									inReceiverId = true;
								}
								else if (xtr.Name == "datatype")
								{
									inDataType = true; 
								}

								// Phase Marker...
								else if (xtr.Name == "phase_marker")
								{ 
									inPhaseMarker = true;
								}
								else if (xtr.Name == "timeStamp_secs")
								{
									inTimeStamp = true;
								}
								else if (xtr.Name == "blockNumber")
								{
									inBlockNumber = true;
								}
								else if (xtr.Name == "traceNumber")
								{
									inTraceNumber = true;
								}
								else if (xtr.Name == "phaseName")
								{
									inPhaseName = true;
								}
								// End Phase Marker...

								else // The element is not recognized, i.e. informational purposes only...
								{
									PDebug.Err("Protocol", "Unknown tag: " + xtr.Name);
								}
							}

							else if (xtr.NodeType == System.Xml.XmlNodeType.EndElement)
							{
								if (xtr.Name == "protocol" )
								{
									inProtocol = false;
								}
								else if (xtr.Name == "library_name" )
								{
									inLibraryName = false; 
									string loadErrMsg = this.nodeLibrary.LoadFromFile((startupPath + "mobius_files\\libraries\\" + libraryName + "\\main.xml").Replace('\\', Path.DirectorySeparatorChar));
									if (loadErrMsg != null)
									{
										this.Reset();
										fs.Close();
										return "Invalid protocol file: " + loadErrMsg;
									}				
								}
								else if (xtr.Name == "node_list")
								{
								}
								else if (xtr.Name == "key" )
								{
									inKey = false;
								}
								else if (xtr.Name == "id" )
								{
									if (inProtocol == true)
									{
										if (inNode == true)
										{
											if (inId == true)
											{
												if (key != null)
												{
													node = Node.CreateFromLibraryWithId(nodeLibrary.NodeList.GetNodeByKey(key), id);
													
													lock(settings)
												    {
														node.NodeLogic = BaseNodeLogic.CreateNodeLogic(nodeLibrary.Name, node, this);
													}
												}
											}
										}
									}
									inId = false;
								}
								else if (xtr.Name == "custom_name")
								{
									if (inProtocol == true)
									{
										if (inNode == true)
										{
											if (inCustomName == true )
											{ 
												if ( node != null)
												{
													node.CustomName = custom_name;
												}
											}
										}
									}
									inCustomName = false; 
								}
								else if (xtr.Name == "node" )
								{
									if (inProtocol == true)
									{
										if (inNode == true)
										{
											if (this.uiContainer == null)
											{
												throw PDebug.Ex(this, "uiContainer is null");
											}
											
											object ctrl = this.uiContainer.AddNode(nodeLibrary.Name, node, false);
											((INodeUi)ctrl).SetSettings();
											node.NodeLogic.SetNodeUiInterface(ctrl);
											nodeList.Append(node);
											node = null;
											key = null;
											custom_name = null;
										}
									}
									inNode = false;
								}
								else if (xtr.Name == "link_list" )
								{
									inLinkList = false;
								}
								else if (xtr.Name == "link" )
								{
									// We have both producer node id and receiver node id and dataType, so make link here...
									if (inProtocol == true)
									{
										if (inLinkList == true)
										{
											if (inLink == true)
											{
												Node producerNode = null;
												Node receiverNode = null;
												try
												{
												    producerNode = this.nodeList.GetNodeById(producer_id);
												    receiverNode = this.nodeList.GetNodeById(receiver_id);
												    if (producerNode == null)
												        throw new Exception("Problem link in workflow file = " + producer_id);
												    if (receiverNode == null)
												        throw new Exception("Problem link in workflow file = " + receiver_id);
												    producerNode.MarkProductAsUsed();
												    receiverNode.MarkPrereqAsMet(datatype, producerNode.Id);		
												    linkList.Append(new Link(producerNode, receiverNode, datatype));
												}
												catch (Exception ex)
												{
												    throw new Exception(ex.Message);
												}
											}
										}
									}
									inLink = false;
								}
								else if (xtr.Name == "producer_id" )
								{
									inProducerId = false;
								}
								else if (xtr.Name == "receiver_id" )
								{
									inReceiverId = false;
								}
								else if (xtr.Name == "datatype" )
								{
									inDataType = false;
								}

								// Phase Markers...
								else if (xtr.Name == "phase_marker" )
								{
									inPhaseMarker = false;
								}
								else if (xtr.Name == "timeStamp_secs" )
								{
									inTimeStamp = false;
								}
								else if (xtr.Name == "blockNumber" )
								{
									inBlockNumber = false;
								}
								else if (xtr.Name == "traceNumber" )
								{
									inTraceNumber = false;
								}
								else if (xtr.Name == "phaseName" )
								{
									inPhaseName = false;
								}
								// End Phase Markers...
								
								else // The element is either not of interest or contains no data, e.g. an empty node.
								{
									PDebug.Err("Protocol", "Unknown tag: " + xtr.Name);
								}
							}

							else if (xtr.NodeType == System.Xml.XmlNodeType.Text)
							{
								if (inProtocol == true && inLibraryName == true)
								{
									libraryName = xtr.Value;
								}
								if (inProtocol == true && inNode == true && inKey == true)
								{
									key = xtr.Value;
									// Detect errors caused by copying an unlicensed workflow file
									if (!copyProtection.HasValidKey(key))
									{
										Reset();
										fs.Close();
										return "The protocol file contains the unlicensed node: " + key;
									}
								}
								if (inProtocol == true && inNode == true && inId == true)
								{
									id = xtr.Value;
								}
								if (inProtocol == true && inNode == true && inCustomName == true)
								{
									custom_name = xtr.Value;
								}
								if (inProtocol == true && inLinkList == true && inLink == true)
								{
									if (inProducerId == true)
									{
										producer_id = xtr.Value;
									}
								}
								if (inProtocol == true && inLinkList == true && inLink == true)
								{
									if (inReceiverId == true)
									{
										receiver_id = xtr.Value;
									}
								}
								if (inProtocol == true && inLinkList == true && inLink == true)
								{
									if (inDataType == true)
									{
										datatype = xtr.Value;
									}
								}

								// Phase Markers...
								if (inPhaseMarker == true && settings.WorkflowFileFormatInFile == "20080422")
								{
									if (deletePhaseMarkersList == true)
									{
										phaseMarkers.DeleteAllMarkers();
										deletePhaseMarkersList = false;
									}
									if (inTimeStamp == true)
									{
										timeStamp_secs = Convert.ToDouble(xtr.Value);
									}
									if (inBlockNumber == true)
									{
										blockNumber = Convert.ToInt32(xtr.Value);
									}
									if (inTraceNumber == true)
									{
										traceNumber = Convert.ToInt32(xtr.Value);
									}
									if (inPhaseName == true)
									{
										phaseName = xtr.Value;
									}
									if (timeStamp_secs >= 0 && blockNumber >= 0 && phaseName != null)
									{
										phaseMarkers.Append(new PhaseMarkers.PhaseMarker(timeStamp_secs, blockNumber, traceNumber, phaseName));

										timeStamp_secs = -1;
										blockNumber = -1;
										phaseName = null;
									}
								}
								// End Phase Markers...
							}									
						}
					}
				}
                ConnectNodeLogics();
                lock(settings)
			    {
                    settings.BaseDirectory = new FileInfo(filename).DirectoryName;
			    }
			}
			catch (Exception e)
			{
				string msg = "In Protocol.cs: Failed to load workflow file!\n";
				msg += "Exception: " + e.Message + "\n";
				if (e.InnerException != null)
				   msg += "Inner exception: " + e.InnerException.Message + "\n";
                msg += "Stack Trace: " + e.StackTrace;
				PDebug.Tag(this, msg);
				this.Reset();
				return msg;
			}
			return null; // No error status...
		}
		#endregion

		#region Methods for manipulating nodes...
		/// <summary>
		/// Cycles through the linkList and establishes links between node logic objects.
		/// </summary>
		private void ConnectNodeLogics() 
		{
			for (int i = 0; i < linkList.Length; i ++)
			{
				Link link = linkList.Links[i];
                
				if (link.ReceiverNode.NodeLogic is BaseConsumerNode)
					((BaseConsumerNode)link.ReceiverNode.NodeLogic).ConnectToProducer(link.ProducerNode.NodeLogic);
				else
					throw PDebug.Ex(this, "Receiver node is not of type BaseConsumerNode"); 
			}
		}

		/// <summary>
		/// Decrements tabPageIndex of every node whose tab page comes after the specified index.
		/// </summary>
		public void DecrementTabIndexAfter(int index)
		{
			if (index < 0)
				throw PDebug.Ex(this, "Invalid index: " + index);

			for (int i = 0; i < this.nodeList.Length; i ++)
			{
				int tabIndex = this.nodeList.Nodes[i].LayoutInfo.TabPageIndex;
				if (tabIndex > index)
				{
					this.nodeList.Nodes[i].LayoutInfo.TabPageIndex = tabIndex - 1;
				}
			}
		}
		#endregion
		
		#region Methods for data acquisition...
		/// <summary>
		/// Deletes all markers from marker list.
		/// </summary>
		public void DeleteAllPhases()
		{
		    phaseMarkers.DeleteAllMarkers();
		    UpdateDisplays();
		    UpdateDownstreamTargets(true);
		}
		
		/// <summary>
		/// Deletes the last marker from the marker list.
		/// </summary>
		public void DeleteLastPhase()
		{
		    phaseMarkers.DeleteLastMarker();
		    UpdateDisplays();
		    UpdateDownstreamTargets(true);
		}

		public void MarkPhase(string s)
		{
			// Iterate through the node list and call mark phase in every node in the nodeList.
			for (int i = 0; i < nodeList.Length; i++)
			{
				nodeList.Nodes[i].NodeLogic.MarkPhase(s);
				nodeList.Nodes[i].NodeLogic.UpdateDisplay(); // Show new phase name in plot.
			}
		}

		/// <summary>
		/// Calls the same method in every node in the node list.
		/// This is used when homes need to remark displays, etc after plots are moved, i.e. tabs are changed, etc.
		/// </summary>
		public void UpdateDisplays()
		{
	        for (int i = 0; i < nodeList.Length; i++)
				nodeList.Nodes[i].NodeLogic.UpdateDisplay();
		}

		/// <summary>
		/// Calls the same method in every node in the nodeList.
		/// </summary>
		public void UpdateDownstreamTargets(bool dirty)
		{
			for (int i = 0; i < nodeList.Length; i++)
				nodeList.Nodes[i].NodeLogic.UpdateDownstreamTarget(dirty);
		}

		/// <summary>
		/// Passes the number of traces to each producer node.
		/// </summary>
		public void SetNumTraces(int nTraces)
		{
			for (int i = 0; i < nodeList.Length; i++)
			{
				if (nodeList.Nodes[i].NodeLogic is BaseAsyncProducerNode)
					((BaseAsyncProducerNode)nodeList.Nodes[i].NodeLogic).SetNumTraces(nTraces);
			}
		}

		/// <summary>
		/// Passes duration to node if a requested.
		/// </summary>
		public void SetTraceDuration(int traceDuration_hours, int traceDuration_mins, double traceDuration_secs)
		{
			for (int i = 0; i < nodeList.Length; i++)
			{
				if (nodeList.Nodes[i].NodeLogic is BaseAsyncProducerNode)
					((BaseAsyncProducerNode)nodeList.Nodes[i].NodeLogic).SetTraceDuration(traceDuration_hours, traceDuration_mins, traceDuration_secs);
			}
		}

		/// <summary>
		/// Passes the trace interval to each producer node.
		/// </summary>
		public void SetTraceInterval(int traceInterval_hours, int traceInterval_mins, double traceInterval_secs)
		{
			for (int i = 0; i < nodeList.Length; i++)
			{
				if (nodeList.Nodes[i].NodeLogic is BaseAsyncProducerNode)
					((BaseAsyncProducerNode)nodeList.Nodes[i].NodeLogic).SetTraceInterval(traceInterval_hours, traceInterval_mins, traceInterval_secs);
			}
		}

		/// <summary>
		/// Passes the head switch delay to each producer node.
		/// </summary>
		public void SetHeadSwitchDelay(int delay)
		{
			for (int i = 0; i < nodeList.Length; i++)
			{
				if (nodeList.Nodes[i].NodeLogic is BaseAsyncProducerNode)
					((BaseAsyncProducerNode)nodeList.Nodes[i].NodeLogic).SetHeadSwitchDelay(delay);
			}
		}

		/// <summary>
		/// Passes request to turn storage on/off on to node if requested.
		/// </summary>
		public void SetEnableStorage(bool storageOn)
		{
			for (int i = 0; i < nodeList.Length; i++)
			{
				if (nodeList.Nodes[i].NodeLogic is BaseAsyncProducerNode)
					((BaseAsyncProducerNode)nodeList.Nodes[i].NodeLogic).SetEnableStorage(storageOn);
			}
		}

		public void SelectHead(int head)
		{
			for (int i = 0; i < nodeList.Length; i++)
			{
				if (nodeList.Nodes[i].NodeLogic is BaseAsyncProducerNode)
					((BaseAsyncProducerNode)nodeList.Nodes[i].NodeLogic).SelectHead(head);
			}
		}

		public void Calibrate(int head)
		{
			for (int i = 0; i < nodeList.Length; i++)
			{
				if (nodeList.Nodes[i].NodeLogic is BaseAsyncProducerNode)
					((BaseAsyncProducerNode)nodeList.Nodes[i].NodeLogic).Calibrate(head);
			}
		}

		public void InitAmplifier()
		{
			for (int i = 0; i < nodeList.Length; i++)
			{
				if (nodeList.Nodes[i].NodeLogic is BaseAsyncProducerNode)
					((BaseAsyncProducerNode)nodeList.Nodes[i].NodeLogic).InitAmplifier();
			}
		}

		public void FinalizeAmplifier()
		{
			for (int i = 0; i < nodeList.Length; i++)
			{
				if (nodeList.Nodes[i].NodeLogic is BaseAsyncProducerNode)
					((BaseAsyncProducerNode)nodeList.Nodes[i].NodeLogic).FinalizeAmplifier();
			}
		}
		#endregion
	}
}
