/*
 * Holds a workflow as an ordered list of nodes plus a list of producer-to-receiver links, and
 * keeps both in step with each node's logic object and with the UI container. The connect methods
 * add a link, mark the producer's product as used and the receiver's prerequisite as met, place
 * nodes so producers sit before their receivers, and then wire the receiver's logic to the
 * producer's logic; deletion undoes these marks. The Init methods reach every node in list order,
 * while the Request methods reach only asynchronous producers. SaveToFile writes settings, library
 * name, layout, nodes, links and phase markers as XML, and LoadFromFile reads them back with a
 * flag-driven streaming parse. The UI container must be set before saving, or before loading any
 * node.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Mobius.Logic.Tools;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// Workflow definition
    /// </summary>
    public class Protocol
    {
        #region member variables
        /// <summary>
        /// Written only through the UiContainer setter. Reset clears it when it is set, but
        /// SaveToFile and the node and layout branches of LoadFromFile use it directly.
        /// </summary>
        private IUiContainer uiContainer;
        /// <summary>
        /// Supplies node templates by key and the library name that node logic is created with;
        /// LoadFromFile reloads it from disk when the file's library_name element closes.
        /// </summary>
        private NodeLibrary nodeLibrary;
        /// <summary>
        /// Order matters: the connect methods insert or move nodes so that each producer comes
        /// before its receivers, and the Init methods walk this order. Reset and a load replace the
        /// instance rather than clearing it.
        /// </summary>
        private NodeList nodeList = new NodeList();
        /// <summary>
        /// Each link holds the producer node, the receiver node and a datatype. The index queries
        /// search this list and match ends by node Id, not by list position.
        /// </summary>
        private LinkList linkList = new LinkList();

        /// <summary>
        /// Replaced with a fresh instance at the start of every load. Save and load lock on it
        /// while reading or writing it, and its BaseDirectory is set to the folder of the file
        /// after each save or load.
        /// </summary>
        public ProtocolSettings settings = new ProtocolSettings();
        #endregion
        #region constructor

        /// <summary>
        /// Protocol constructor that sets the node
        /// library used to create a workflow made
        /// of nodes from that library.
        /// </summary>
        /// <param name="nodeLibrary">
        /// NodeLibrary for this protocol.
        /// </param>
        public Protocol(NodeLibrary nodeLibrary)
        {
            // Rejected early because the library's Name and NodeList are used by saving, loading
            // and node creation, with no later null checks.
            if (nodeLibrary == null)
                throw PDebug.Ex("Protocol", "nodeLibrary is null");

            this.nodeLibrary = nodeLibrary;
        }
        #endregion
        #region properties
        /// <summary>
        /// Check if the protocol has a node that can be
        /// stepped forwards/backwards.
        /// </summary>
        public bool HasSteppableProducer
        {
            // Only a node whose key is exactly "replay_data" counts as steppable; the logic type
            // is not checked here.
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
        /// Uses the same type test that the Request methods use to decide which nodes get start,
        /// stop, pause and step signals.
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

        public bool HasProducerAtEndOfReplay
        {
            // Only the first "replay_data" node is consulted. Its logic is cast directly, so a
            // node with that key must carry a ReplayRawDataNode, or the cast throws. False when no
            // such node exists.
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

        public bool HasProducerAtStartOfReplay
        {
            // Mirrors HasProducerAtEndOfReplay but reads StartOfReplay from the first
            // "replay_data" node.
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

        /// <summary>
        /// Get index for a node with the requested HashKey
        /// </summary>
        /// <param name="targetHashKey"></param>
        /// <returns>
        /// Returns the index for the first found node in this protocol
        /// with the requested hashkey.
        /// If a node was not found, returns -1.
        /// </returns>
        public int IndexFromHashKey(int targetHashKey)
        {
            // Compares against each node's GetHashCode, so the key must come from calling
            // GetHashCode on a node of this list; only the first match is returned.
            for (int i = 0; i < nodeList.Length; i++)
            {
                if (nodeList.Nodes[i].GetHashCode() == targetHashKey)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Check if protocol has all prerequisites made.
        /// </summary>
        public bool IsRunnable
        {
            get
            {
                // An empty protocol is never runnable, even though it has no unmet prerequisites.
                if (Length == 0)
                    return false;

                // One node with any unmet prerequisite blocks the whole protocol.
                if (HasUnsatisfiedNodes)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Write-only. It must be set before SaveToFile, or before LoadFromFile reaches a node,
        /// layout or node end tag, because those paths use it.
        /// </summary>
        public IUiContainer UiContainer
        {
            set
            {
                uiContainer = value;
            }
        }

        /// <summary>
        /// -1 means no selection. The setter silently ignores out-of-range values, so -1 cannot be
        /// set back through the property. Nothing in this class changes it when nodes are inserted,
        /// moved or deleted.
        /// </summary>
        private int selectedNodeIndex = -1;
        public int SelectedNodeIndex
        {
            get
            {
                return selectedNodeIndex;
            }
            set
            {
                // Example: with 3 nodes, 2 is stored, while 3 or -1 leave the previous value in
                // place.
                if (value >= 0 &&
                    value < Length)
                    selectedNodeIndex = value;
            }
        }

        public bool HasUnsatisfiedNodes
        {
            get
            {
                // Stops at the first node that still needs a prerequisite, so the cost depends on
                // how early such a node appears.
                for (int i = 0; i < nodeList.Length; i++)
                {
                    if (nodeList.Nodes[i].HasUnmetPrereqs)
                        return true;
                }
                return false;
            }
        }

        public string NodeLibraryName
        {
            get
            {
                return nodeLibrary.Name;
            }
        }

        public NodeList NodeList
        {
            get
            {
                // Returns the live list, not a copy. Reset and LoadFromFile replace the field, so
                // a reference taken earlier goes stale after either one.
                return nodeList;
            }
        }

        /// <summary>
        /// Number of nodes in this protocol.
        /// </summary>
        public int Length
        {
            get
            {
                // The null guard lets Length be used safely as the bound in every loop; the field
                // is always assigned here, so the else branch does not run in this class.
                if (nodeList != null)
                    return nodeList.Length;
                else
                    return 0;
            }
        }
        #endregion
        #region methods
        /// <summary>
        /// Start one or more nodes of logic that
        /// are asynchronous producers in this protocol.
        /// </summary>
        public void RequestStart()
        {
            // Only asynchronous producers are asked to start; other nodes get no call from this
            // method.
            for (int i = 0; i < nodeList.Length; i++)
            {
                if (nodeList.Nodes[i].NodeLogic is BaseAsyncProducerNode)
                    ((BaseAsyncProducerNode)nodeList.Nodes[i].NodeLogic).RequestStart();
            }
        }

        /// <summary>
        /// Initialize all nodes of logic in this protocol
        /// when starting from pause.
        /// </summary>
        public void InitOnStartFromPause()
        {
            // Every node is called in list order, which puts producers ahead of the receivers they
            // feed.
            for (int i = 0; i < nodeList.Length; i++)
            {
                nodeList.Nodes[i].NodeLogic.InitOnStartFromPause();
            }
        }

        /// <summary>
        /// Initialize all nodes of logic in this protocol
        /// when starting from stop.
        /// Returns the first error string, or null.
        /// </summary>
        public string InitOnStartFromStop()
        {
            // Stops at the first non-null error, so later nodes are left uninitialised. Example:
            // with three nodes where the second returns "x", the third is never called and "x" is
            // returned.
            for (int i = 0; i < nodeList.Length; i++)
            {
                string s = nodeList.Nodes[i].NodeLogic.InitOnStartFromStop();
                if (s != null)
                    return s;
            }
            return null;
        }

        /// <summary>
        /// Initialize all nodes of logic in this protocol
        /// when recording from stop.
        /// Returns the first error string, or null.
        /// </summary>
        public string InitOnRecordFromStop()
        {
            // Same first-error rule as InitOnStartFromStop, applied to the record-from-stop hook.
            for (int i = 0; i < nodeList.Length; i++)
            {
                string s = nodeList.Nodes[i].NodeLogic.InitOnRecordFromStop();
                if (s != null)
                    return s;
            }
            return null;
        }

        /// <summary>
        /// Same first-error rule: the first node returning a message ends the loop and that message
        /// is returned; null means every node succeeded.
        /// </summary>
        public string InitOnStepFwdFromStop()
        {
            for (int i = 0; i < nodeList.Length; i++)
            {
                string s = nodeList.Nodes[i].NodeLogic.InitOnStepFwdFromStop();
                if (s != null)
                    return s;
            }
            return null;
        }

        /// <summary>
        /// Unlike the from-stop variants, the node hooks called here return nothing, so every node
        /// is always reached.
        /// </summary>
        public void InitOnStepFwdFromPause()
        {
            for (int i = 0; i < nodeList.Length; i++)
            {
                nodeList.Nodes[i].NodeLogic.InitOnStepFwdFromPause();
            }
        }

        /// <summary>
        /// Called on every node in list order, with no error result collected.
        /// </summary>
        public void InitOnStepBackFromStop()
        {
            for (int i = 0; i < nodeList.Length; i++)
            {
                nodeList.Nodes[i].NodeLogic.InitOnStepBackFromStop();
            }
        }

        /// <summary>
        /// Abort one or more nodes of logic that
        /// are asynchronous producers in this protocol.
        /// </summary>
        public void RequestAbort()
        {
            // Only asynchronous producers receive the abort; the same filter is used by the stop,
            // pause, step and exit requests below.
            for (int i = 0; i < nodeList.Length; i++)
            {
                if (nodeList.Nodes[i].NodeLogic is BaseAsyncProducerNode)
                    ((BaseAsyncProducerNode)nodeList.Nodes[i].NodeLogic).RequestAbort();
            }
        }

        /// <summary>
        /// Stop one or more nodes of logic that
        /// are asynchronous producers in this protocol.
        /// </summary>
        public void RequestStop()
        {
            // Signals only asynchronous producers, in list order.
            for (int i = 0; i < nodeList.Length; i++)
            {
                if (nodeList.Nodes[i].NodeLogic is BaseAsyncProducerNode)
                    ((BaseAsyncProducerNode)nodeList.Nodes[i].NodeLogic).RequestStop();
            }
        }

        /// <summary>
        /// Pause one or more nodes of logic that
        /// are asynchronous producers in this protocol.
        /// </summary>
        public void RequestPause()
        {
            // Pause is sent only to asynchronous producers; other nodes get no call.
            for (int i = 0; i < nodeList.Length; i++)
            {
                if (nodeList.Nodes[i].NodeLogic is BaseAsyncProducerNode)
                    ((BaseAsyncProducerNode)nodeList.Nodes[i].NodeLogic).RequestPause();
            }
        }

        /// <summary>
        /// Step forward is sent only to asynchronous producers; HasSteppableProducer is the check
        /// for whether one of them is a replay node.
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
        /// Step back is sent only to asynchronous producers.
        /// </summary>
        public void RequestStepBack()
        {
            for (int i = 0; i < nodeList.Length; i++)
            {
                if (nodeList.Nodes[i].NodeLogic is BaseAsyncProducerNode)
                    ((BaseAsyncProducerNode)nodeList.Nodes[i].NodeLogic).RequestStepBack();
            }
        }

        public void RequestExit()
        {
            // Exit is sent only to asynchronous producers, in list order.
            for (int i = 0; i < nodeList.Length; i++)
            {
                if (nodeList.Nodes[i].NodeLogic is BaseAsyncProducerNode)
                    ((BaseAsyncProducerNode)nodeList.Nodes[i].NodeLogic).RequestExit();
            }
        }

        /// <summary>
        /// Resets the protocol to an empty list of nodes and links.
        /// </summary>
        public void Reset()
        {
            // Fresh instances are created, so anyone holding the old NodeList keeps its old
            // content. Settings, the node library and the phase markers are not touched.
            nodeList = new NodeList();
            linkList = new LinkList();
            // The container may still be unset here, so the call is guarded.
            if (uiContainer != null)
                uiContainer.Clear();
        }

        /// <summary>
        /// Request indicies to producer nodes of a
        /// requested node.
        /// </summary>
        /// <param name="index">
        /// Index of node to find indices for providers node.
        /// </param>
        /// <returns>
        /// Array of providers node indices.
        /// Returns null if specified index was not valid.
        /// </returns>
        public int[] GetProviderIndicesOfIndex(int index)
        {
            // Returns null both for an index past the end and for a node with no providers, so
            // callers cannot tell the two apart from the result.
            if (index > Length - 1)
                return null;

            // Starts as null and grows by one slot per matching link, so the result has one entry
            // per incoming link. A producer linked twice appears twice.
            int[] rval = null;
            Node node = nodeList.Nodes[index];

            // Example: with nodes [A, B, C] and links A to C and B to C, index 2 yields [0, 1] in
            // link order.
            for (int i = 0; i < linkList.Length; i++)
            {
                Link l = linkList.Links[i];
                string datatype = l.DataType;
                if (l.ReceiverNode.Id == node.Id)
                {
                    int j = 0;
                    // Linear search for the producer's position by Id. If no node matches, j is
                    // left at nodeList.Length.
                    for (; j < nodeList.Length; j++)
                    {
                        if (l.ProducerNode.Id == nodeList.Nodes[j].Id)
                            break;
                    }
                    System.Array.Resize<int>(ref rval, (rval == null ? 0 : rval.Length) + 1);
                    rval[rval.Length - 1] = j;
                }
            }
            return rval;
        }

        /// <summary>
        /// Request indices to receiver nodes of a
        /// requested node.
        /// </summary>
        /// <param name="index">
        /// Index of node to find indices for receiver node.
        /// </param>
        /// <returns>
        /// Array of receiver node indices.
        /// Returns null if specified index was not valid.
        /// </returns>
        public int[] GetReceiverIndicesOfIndex(int index)
        {
            // Same null rule as GetProviderIndicesOfIndex: an index past the end and a node with
            // no receivers both give null.
            if (index > Length - 1)
                return null;

            int[] rval = null;
            Node node = nodeList.Nodes[index];

            // Example: with nodes [P, X, Y] and links P to X and P to Y, index 0 yields [1, 2].
            // ConnectNodeAtIndexToReceiver uses the largest entry to decide where a new receiver
            // goes.
            for (int i = 0; i < linkList.Length; i++)
            {
                Link l = linkList.Links[i];
                string datatype = l.DataType;
                if (l.ProducerNode.Id == node.Id)
                {
                    int j = 0;
                    // Finds the receiver's current position by Id; if none matches, j ends at
                    // nodeList.Length.
                    for (; j < nodeList.Length; j++)
                    {
                        if (l.ReceiverNode.Id == nodeList.Nodes[j].Id)
                            break;
                    }
                    Array.Resize<int>(ref rval, (rval == null ? 0 : rval.Length) + 1);
                    rval[rval.Length - 1] = j;
                }
            }
            return rval;
        }

        /// <summary>
        /// Append a node to the protocol.
        /// </summary>
        /// <param name="node">
        /// Node to append to the protocol.
        /// </param>
        public void AppendNode(Node node)
        {
            // Only adds the node at the end. No links, prerequisites or logic connections are
            // made, so the caller must connect it separately.
            nodeList.Append(node);
        }

        /// <summary>
        /// Delete a node in this protocol at the specified
        /// index.
        /// </summary>
        /// <param name="index">
        /// Index of node in the protocol.
        /// </param>
        public void DeleteNodeAtIndex(int index)
        {
            // Deleting from an empty protocol or past the end is silently ignored.
            if (Length == 0)
                return;

            if (index > Length - 1)
                return;

            Node node = nodeList.Nodes[index];

            // First pass restores the state at the other end of every link that touches the node.
            // Its receivers get that datatype marked unmet again, and the producers feeding it get
            // their product marked unused while this node's logic is disconnected from theirs.
            for (int i = 0; i < linkList.Length; i++)
            {
                Link l = linkList.Links[i];
                string datatype = l.DataType;
                if (l.ProducerNode.Id == node.Id)
                {
                    l.ReceiverNode.MarkPrereqAsUnmet(datatype);
                }
                if (l.ReceiverNode.Id == node.Id)
                {
                    l.ProducerNode.MarkProductAsUnused(datatype);
                    // The node being removed must be a consumer when it has incoming links,
                    // otherwise an exception is thrown.
                    if (node.NodeLogic is BaseConsumerNode)
                    {
                        ((BaseConsumerNode)node.NodeLogic).DisconnectFromProducer(l.ProducerNode.NodeLogic);
                    }
                    else
                    {
                        throw PDebug.Ex(this, "Node is not of type BaseConsumerNode");
                    }
                }
            }

            // The links are filtered into a new list instead of being removed in place, so the
            // first loop's indices stay valid.
            LinkList newLinkList = new LinkList();

            for (int i = 0; i < linkList.Length; i++)
            {
                Link l = linkList.Links[i];
                if (l.ProducerNode.Id == node.Id)
                    continue;

                if (l.ReceiverNode.Id == node.Id)
                    continue;

                newLinkList.Append(l);
            }

            linkList = newLinkList;

            // The node is removed last, after both link passes have used its Id.
            nodeList.DeleteAtIndex(index);
        }

        /// <summary>
        /// Moves producers of the node at receiverIndex in front of it whenever a producer sits
        /// later in the list, so list order respects data flow.
        /// </summary>
        private void RearangeProducers(int receiverIndex)
        {
            if (Length == 0)
                return;

            // The node at receiverIndex is read again on every call, including recursive ones, so
            // each call works on whatever the previous move left at that position.
            Node receiverNode = nodeList.GetNodeFromIndex(receiverIndex);

            // Swap nodes requiring providers if the 
            // providing node's index is greater than
            // those of the receiver for the provider.
            //
            if (receiverNode == null)
                return;

            for (int i = 0; i < linkList.Length; i++)
            {
                Link l = linkList.Links[i];
                if (l.ReceiverNode.Id == receiverNode.Id)
                {
                    // The producer's position is found by node identity in the current list, since
                    // earlier moves in this loop may have shifted it.
                    int producerIndex = nodeList.GetIndexOfNode(l.ProducerNode);
                    if (producerIndex > receiverIndex)
                    {
                        // After a move, the recursive call checks the node now at receiverIndex so
                        // its own producers are pulled forward too; the loop then continues with
                        // the original receiverNode over the remaining links.
                        nodeList.Move(producerIndex, receiverIndex);
                        RearangeProducers(receiverIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Links two nodes that are already in the list. receiverIndex is passed by ref because
        /// rearranging producers can change where the receiver ends up.
        /// </summary>
        public void ConnectNodeAtIndexToExistingProducer(ref int receiverIndex, int producerIndex)
        {
            if (Length == 0)
                return;

            // Both indices must refer to existing nodes; out-of-range values make the call a
            // no-op.
            if (receiverIndex < 0 ||
                producerIndex < 0 ||
                receiverIndex > Length - 1 ||
                producerIndex > Length - 1)
                return;

            // A node is never linked to itself.
            if (producerIndex == receiverIndex)
                return;

            Node producerNode = nodeList.GetNodeFromIndex(producerIndex);
            if (producerNode == null)
                return;

            // A producer offers a single product; if it is not available, no link is made.
            if (!producerNode.HasAvailableProduct)
                return;

            string datatype = producerNode.Product.Datatype;

            Node receiverNode = nodeList.GetNodeFromIndex(receiverIndex);
            if (receiverNode == null)
                return;

            // The receiver must still have an unmet prerequisite of exactly the producer's
            // datatype, so once that prerequisite is met a second producer of the same type is
            // refused.
            if (!receiverNode.HasUnmetPrereqDatatype(datatype))
                return;

            // The link is appended before rearranging because RearangeProducers finds producers by
            // walking the link list.
            linkList.Append(new Link(producerNode, receiverNode, datatype));

            RearangeProducers(receiverIndex);
            // Example: with nodes [R, P], receiverIndex 0 and producerIndex 1, the link is added,
            // P is moved forward because 1 > 0, and receiverIndex is updated to R's new position.
            receiverIndex = nodeList.GetIndexOfNode(receiverNode);

            // The marks are made after reordering; they depend on node identity, not on position.
            producerNode.MarkProductAsUsed();
            receiverNode.MarkPrereqAsMet(datatype, producerNode.Id);

            // The logic-level wiring is done last. A receiver whose logic is not a consumer throws
            // after the link and marks are already in place.
            if (receiverNode.NodeLogic is BaseConsumerNode)
            {
                ((BaseConsumerNode)receiverNode.NodeLogic).ConnectToProducer(producerNode.NodeLogic);
            }
            else
            {
                throw PDebug.Ex(this, "Receiver node is not of type BaseConsumerNode");
            }

        }

        /// <summary>
        /// Connect producer node to the node at the specified
        /// index in this protocol.  The requested node will
        /// be placed before the node at the spcified index.
        /// </summary>
        /// <param name="receiverIndex">
        /// Index of node to make connection to.
        /// Valid indices references an existing node.
        /// If the specified index is greater than the
        /// last index, no connection is made.
        /// </param>
        /// <param name="producerNode">
        /// Node to connect.
        /// </param>
        public void ConnectNodeAtIndexToProducer(int receiverIndex, Node producerNode)
        {
            // Inserts a new producer node directly in front of an existing receiver. Only the
            // upper bound of receiverIndex is checked.
            if (Length == 0)
                return;

            if (receiverIndex > Length - 1)
                return;

            // A producer without an available product cannot be connected.
            if (!producerNode.HasAvailableProduct)
                return;

            Node receiverNode = nodeList.Nodes[receiverIndex];

            string datatype = producerNode.Product.Datatype;

            // The receiver must have an unmet prerequisite of the producer's datatype, otherwise
            // nothing changes.
            if (!receiverNode.HasUnmetPrereqDatatype(datatype))
                return;

            // Marks are set before the insert because both are keyed by the producer's Id, not by
            // position.
            producerNode.MarkProductAsUsed();
            receiverNode.MarkPrereqAsMet(datatype, producerNode.Id);
            // Insertion at receiverIndex shifts the receiver one place later. Example: [A, B] with
            // receiverIndex 1 becomes [A, P, B].
            nodeList.InsertAtIndex(receiverIndex, producerNode);
            linkList.Append(new Link(producerNode, receiverNode, datatype));

            // Receiver logic must be a consumer; otherwise an exception is thrown after the node
            // and link were already added.
            if (receiverNode.NodeLogic is BaseConsumerNode)
            {
                ((BaseConsumerNode)receiverNode.NodeLogic).ConnectToProducer(producerNode.NodeLogic);
            }
            else
            {
                throw PDebug.Ex(this, "Receiver node is not of type BaseConsumerNode");
            }
        }

        /// <summary>
        /// Connect receiver to node at the specified index in 
        /// this protocol.  The requested node will be placed
        /// after the last receiver of the producer node.
        /// </summary>
        /// <param name="producerIndex">
        /// Index of producer node in node list to receive requested node.
        /// Notice that this should always reference an existing node index.
        /// If it is not a valid index no connection will be made.
        /// </param>
        /// <param name="receiverNode">
        /// Node to connect as receiver of producer node in node list.
        /// </param>
        /// <param name="receiverIndex">
        /// Index into node list of added receiver node.
        /// If a connection could not be made, this index
        /// will be zero.
        /// </param>
        public void ConnectNodeAtIndexToReceiver(int producerIndex, Node receiverNode, out int receiverIndex)
        {
            // Set to 0 first so every early return reports 0. A successful call always reports at
            // least 1, because the new node goes after the producer, so 0 always means no
            // connection.
            receiverIndex = 0;
            if (Length == 0)
                return;

            // producerIndex must refer to an existing node; only the upper bound is checked.
            if (producerIndex > Length - 1)
                return;

            Node producerNode = nodeList.Nodes[producerIndex];

            if (!producerNode.HasAvailableProduct)
                return;

            string datatype = producerNode.Product.Datatype;

            // receiverNode is new here; it must have an unmet prerequisite of the producer's
            // datatype.
            if (!receiverNode.HasUnmetPrereqDatatype(datatype))
                return;

            // Refuses a second receiver of the same key when the producer already feeds one
            // through an exclusive prerequisite.
            if (ProducerAtIndexHasKeyedExclusiveReceiver(producerIndex, receiverNode.Key))
                return;

            producerNode.MarkProductAsUsed();
            receiverNode.MarkPrereqAsMet(datatype, producerNode.Id);

            // The new receiver goes after the producer and after the producer's last existing
            // receiver, so receivers keep the order in which they were added.
            int insertIndex = producerIndex;

            // Queried before the new link is appended, so the new node is not counted among the
            // receivers.
            int[] rcvrIds = GetReceiverIndicesOfIndex(producerIndex);

            if (rcvrIds != null)
            {
                // Example: a producer at 2 with receivers at 3 and 5 gives insertIndex 5, so the
                // node lands at 6 and receiverIndex reports 6.
                for (int i = 0; i < rcvrIds.Length; i++)
                {
                    if (rcvrIds[i] > insertIndex)
                        insertIndex = rcvrIds[i];
                }
            }

            // Inserted after insertIndex, which keeps the producer ahead of the new receiver.
            nodeList.InsertAfterIndex(insertIndex, receiverNode);
            linkList.Append(new Link(producerNode, receiverNode, datatype));

            if (receiverNode.NodeLogic is BaseConsumerNode)
            {
                ((BaseConsumerNode)receiverNode.NodeLogic).ConnectToProducer(producerNode.NodeLogic);
            }
            else
            {
                throw PDebug.Ex(this, "Receiver node is not of type BaseConsumerNode");
            }

            // The out value is only set to a real position after the link and logic wiring
            // succeed.
            receiverIndex = insertIndex + 1;
        }

        /// <summary>
        /// True if this producer already feeds a receiver with the given key through a prerequisite
        /// that accepts the link's datatype and is marked as an exclusive receiver.
        /// </summary>
        public bool ProducerAtIndexHasKeyedExclusiveReceiver(int producerNodeIndex, string receiverKey)
        {
            // An index past the end returns false, which by itself does not block a connection.
            if (producerNodeIndex > Length - 1)
                return false;

            Node producerNode = nodeList.Nodes[producerNodeIndex];

            for (int i = 0; i < linkList.Length; i++)
            {
                Link l = linkList.Links[i];
                // Only links that leave this producer are examined; receivers are compared by key,
                // so any node created from the same library template matches.
                if (l.ProducerNode.Id == producerNode.Id)
                {
                    Node receiverNode = l.ReceiverNode;
                    if (receiverNode.Key == receiverKey)
                    {
                        // Each prerequisite of the matching receiver is checked against the link's
                        // datatype; only a prerequisite that both accepts it and is exclusive
                        // returns true.
                        for (int j = 0; j < receiverNode.Prereqs.Length; j++)
                        {
                            if (receiverNode.Prereqs[j].HasDatatype(l.DataType))
                            {
                                if (receiverNode.Prereqs[j].IsExclusiveReceiver)
                                    return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Print the protocol on console.
        /// </summary>
        public void PrintOnConsole()
        {
            // Prints a header, then either "Empty" or the node list's own dump; links are not
            // printed.
            Console.WriteLine("\n===== Protocol ============================================");

            if (Length == 0)
            {
                Console.WriteLine("\nEmpty");
                return;
            }

            nodeList.PrintOnConsole();
        }

        public void SaveToFile(string filename)
        {
            // Null or empty names are ignored without an error.
            if (string.IsNullOrEmpty(filename))
                return;

            // FileMode.Create truncates any existing file, and FileShare.None keeps other readers
            // out while writing.
            using (FileStream fs = File.Open(filename, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                // The writer is not disposed separately, so the Flush at the end is what pushes
                // its buffered text into the stream before the file closes.
                StreamWriter sw = new StreamWriter(fs);
                // Line endings are a single newline. Each literal below also ends in its own "\n",
                // which adds blank lines between sections.
                sw.NewLine = "\n";
                sw.WriteLine("<?xml version=\"1.0\"?>\n");
                sw.WriteLine("<protocol>\n");
                lock (settings)
                {
                    settings.SaveToStream(sw);
                }
                // The library name is written before the nodes because LoadFromFile loads the
                // library when this element closes and creates nodes from it afterwards.
                sw.WriteLine("    <library_name>" + StringAids.CleanXmlString(nodeLibrary.Name) + "</library_name>\n");
                // uiContainer must be set, since it is used here without a check.
                uiContainer.SaveToStream(sw);
                // Nodes are written before links because loading looks up link ends among the
                // nodes read so far.
                nodeList.SaveToStream(sw);
                linkList.SaveToStream(sw);
                // Phase markers come after the settings, which LoadFromFile needs because it reads
                // markers only when the settings already read report the expected file format.
                foreach (PhaseMarkers.PhaseMarker p in phaseMarkers.List)
                    p.SaveToStream(sw);
                sw.WriteLine("\n</protocol>");
                sw.Flush();
            }

            // BaseDirectory is updated after the file is written, so the settings stored in the
            // file keep the value from before this save.
            string baseDirectory;

            lock (settings)
            {
                FileInfo fileInfo = new FileInfo(filename);
                baseDirectory = fileInfo.DirectoryName;
                settings.BaseDirectory = baseDirectory;
            }
        }

        /// <summary>
        /// Same format as the public SaveToFile, but it writes the given lists instead of the
        /// protocol's own. It still writes this protocol's settings, layout and phase markers, and
        /// updates this protocol's BaseDirectory.
        /// </summary>
        private void SaveToFile(string filename, NodeList nodeList, LinkList linkList)
        {
            if (filename == null)
                return;

            using (FileStream fs = File.Open(filename, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                // As in the public overload, the writer is flushed explicitly before the stream
                // closes.
                StreamWriter sw = new StreamWriter(fs);
                sw.NewLine = "\n";
                sw.WriteLine("<?xml version=\"1.0\"?>\n");
                sw.WriteLine("<protocol>\n");
                lock (settings)
                {
                    settings.SaveToStream(sw);
                }
                sw.WriteLine("    <library_name>" + StringAids.CleanXmlString(nodeLibrary.Name) + "</library_name>\n");
                uiContainer.SaveToStream(sw);
                nodeList.SaveToStream(sw);
                linkList.SaveToStream(sw);
                foreach (PhaseMarkers.PhaseMarker p in phaseMarkers.List)
                    p.SaveToStream(sw);
                sw.WriteLine("\n</protocol>");
                sw.Flush();
            }

            string baseDirectory;

            lock (settings)
            {
                FileInfo fileInfo = new FileInfo(filename);
                baseDirectory = fileInfo.DirectoryName;
                settings.BaseDirectory = baseDirectory;
            }
        }

        /// <summary>
        /// Writes a copy of the workflow in which the acquisition node is swapped for a replay node
        /// that reads dataFilename over its full range. The live node and link lists are left as
        /// they are.
        /// </summary>
        public void SaveAnalysisWorkflow(string dataFilename, bool[] activeChannels_cpy, int numTraces, double durationTotalMilliseconds, string targetFilename)
        {
            // The changes below are made on the clones, so the running protocol keeps its
            // acquisition node.
            NodeList nl = (NodeList)nodeList.Clone();
            LinkList ll = (LinkList)linkList.Clone();

            // first replace the acquire nodes
            Node acqNode = nl.GetNodeByKey("acquire_med64_data_w_stim");
            if (acqNode == null)
                acqNode = nodeList.GetNodeByKey("acquire_med64_data");
            if (acqNode == null)
                acqNode = nodeList.GetNodeByKey("acquire_med64r2_data_w_stim");

            // With no acquisition node, the method returns without writing any file and without
            // reporting an error.
            if (acqNode == null)
                return;

            // The index is taken before deletion so the replay node can go back into the same slot
            // and keep the producer-before-receiver order.
            int ndx = nl.GetIndexOfNode(acqNode);
            nl.DeleteAtIndex(ndx);
            // The replay node reuses the acquisition node's prerequisites, product and layout, so
            // the datatypes carried by existing links still fit. It gets a fresh Id from the
            // cloned list.
            Node repNode = new Node("replay_data", "file reader", "Replay raw data file", string.Empty,
                acqNode.Prereqs, acqNode.Product, string.Empty, acqNode.LayoutInfo, new ReplayRawDataNode(new Node(), this),
                nl.GenerateNodeId("replay_data"));
            (repNode.NodeLogic as ReplayRawDataNode).settings.Filename = dataFilename;
            (repNode.NodeLogic as ReplayRawDataNode).settings.ActiveChannels_cpy = activeChannels_cpy;
            (repNode.NodeLogic as ReplayRawDataNode).settings.TraceFrom = 0;
            (repNode.NodeLogic as ReplayRawDataNode).settings.TraceTo = numTraces - 1;
            (repNode.NodeLogic as ReplayRawDataNode).settings.TimeFrom_ms = 0;
            (repNode.NodeLogic as ReplayRawDataNode).settings.TimeTo_ms = durationTotalMilliseconds;
            (repNode.NodeLogic as ReplayRawDataNode).settings.Delay_ms = 0;
            nl.InsertAtIndex(ndx, repNode);
            // Links that referred to the acquisition node are redirected to the replay node.
            ll.FindAndReplaceNodes(acqNode, repNode);
            SaveToFile(targetFilename, nl, ll);
        }
        /// <summary>
        /// Returns null on success or a message for the user. Any exception from parsing, library
        /// loading or linking is caught below, and the protocol is reset.
        /// </summary>
        public string LoadFromFile(string startupPath, string filename, CopyProtection copyProtection)
        {
            try
            {
                // A missing file is reported without touching the current protocol.
                if (!File.Exists(filename))
                {
                    return "Unable to find the file named: " + filename;
                }
                FileStream fs;
                try
                {
                    // Any failure to open, such as the file being in use, is reported as a
                    // message; the current workflow is still unchanged.
                    fs = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.None);
                }
                catch
                {
                    return "Unable to open file named: " + filename;
                }

                // Settings are replaced before parsing. The nodes and links are cleared later, by
                // Reset, when the root element is seen.
                settings = new ProtocolSettings();
                using (fs)
                {
                    XmlTextReader reader = new XmlTextReader(fs);
                    // Stops the reader from resolving external references such as DTDs, so only
                    // the file's own content is parsed.
                    reader.XmlResolver = null;
                    // These accumulators are filled from text nodes and used when the matching end
                    // tag arrives.
                    string libraryName = null;
                    string id = null;
                    string key = null;
                    string customName = null;
                    string producerId = null;
                    string receiverId = null;
                    string dataType = null;
                    Node node = null;
                    // -1 and null mark a phase-marker field that has not been read yet for the
                    // current marker.
                    double timeStamp_secs = -1;
                    int blockNumber = -1;
                    int traceNumber = -1;
                    string phaseName = null;

                    // Each flag is set by its opening tag and cleared by its closing tag; text is
                    // routed by which flags are set, so nesting is checked only loosely.
                    bool search_protocol = false;
                    bool search_libraryName = false;
                    bool search_node = false;
                    bool search_key = false;
                    bool search_id = false;
                    bool search_customName = false;
                    bool search_linkList = false;
                    bool search_link = false;
                    bool search_producerId = false;
                    bool search_receiverId = false;
                    bool search_datatype = false;
                    bool search_phase_marker = false;
                    bool search_timeStamp_secs = false;
                    bool search_blockNumber = false;
                    bool search_traceNumber = false;
                    bool search_phaseName = false;

                    // The first element must be the protocol root, otherwise the file is rejected
                    // before anything is reset.
                    bool foundProtocol = false;
                    // Existing phase markers are cleared only once, on the first marker value
                    // read.
                    bool first_phase = true;

                    while (reader.Read())
                    {
                        // Whitespace, comments and the XML declaration have other node types and
                        // are skipped.
                        if (reader.NodeType == XmlNodeType.Element ||
                            reader.NodeType == XmlNodeType.EndElement ||
                            reader.NodeType == XmlNodeType.Text)
                        {
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                // The protocol root clears the current nodes and links before any
                                // content is read. Settings were already replaced above, but phase
                                // markers are kept.
                                if (!foundProtocol)
                                {
                                    if (reader.Name != "protocol")
                                    {
                                        fs.Close();
                                        return "Invalid protocol file";
                                    }
                                    else
                                    {
                                        Reset();
                                        foundProtocol = true;
                                    }
                                }
                                // start of unconditional tags
                                if (reader.Name == "protocol")
                                {
                                    search_protocol = true;
                                }
                                else if (reader.Name == "protocol_settings")
                                {
                                    // Protocol settings are read only inside the root element, and
                                    // the reading itself is delegated to the settings object.
                                    if (search_protocol)
                                    {
                                        lock (settings)
                                        {
                                            settings.ReadFromXml(reader);
                                        }
                                    }
                                }
                                else if (reader.Name == "node_settings")
                                {
                                    // Node settings go to the node created when its id element
                                    // closed, so inside a node, key and id must come before
                                    // node_settings.
                                    if (search_protocol)
                                    {
                                        if (search_node)
                                        {
                                            if (node != null)
                                            {
                                                if (node.NodeLogic != null)
                                                {
                                                    node.NodeLogic.ReadSettingsFromXml(reader);
                                                }
                                            }
                                        }
                                    }
                                }
                                else if (reader.Name == "layout_container")
                                {
                                    // Layout is read only inside the root and is delegated to the
                                    // UI container, which must be set by then.
                                    if (search_protocol)
                                        uiContainer.ReadFromXml(reader);
                                }
                                else if (reader.Name == "library_name")
                                {
                                    search_libraryName = true;
                                }
                                else if (reader.Name == "node_list")
                                {
                                }
                                else if (reader.Name == "node")
                                {
                                    // Opening a node only sets the flag; the node object is
                                    // created later, at the end of its id element.
                                    search_node = true;
                                }
                                else if (reader.Name == "key")
                                {
                                    search_key = true;
                                }
                                else if (reader.Name == "id")
                                {
                                    search_id = true;
                                }
                                else if (reader.Name == "custom_name")
                                {
                                    search_customName = true;
                                }
                                else if (reader.Name == "node_layout_info")
                                {
                                    // A new layout object replaces the one copied from the library
                                    // template, and it is filled from this element.
                                    if (search_protocol)
                                    {
                                        if (search_node)
                                        {
                                            if (node != null)
                                            {
                                                node.LayoutInfo = new NodeLayoutInfo();
                                                node.LayoutInfo.ReadFromXml(reader);
                                            }
                                        }
                                    }
                                }
                                else if (reader.Name == "link_list")
                                {
                                    search_linkList = true;
                                }
                                else if (reader.Name == "link")
                                {
                                    // Opening a link clears the previous link's ids and datatype
                                    // so stale values cannot carry over.
                                    if (search_protocol)
                                    {
                                        if (search_linkList)
                                        {
                                            producerId = null;
                                            receiverId = null;
                                            dataType = null;
                                        }
                                    }
                                    search_link = true;
                                }
                                else if (reader.Name == "producer_id")
                                {
                                    search_producerId = true;
                                }
                                else if (reader.Name == "receiver_id")
                                {
                                    search_receiverId = true;
                                }
                                else if (reader.Name == "datatype")
                                {
                                    search_datatype = true;
                                }
                                else if (reader.Name == "phase_marker")
                                {
                                    search_phase_marker = true;
                                }
                                else if (reader.Name == "timeStamp_secs")
                                {
                                    search_timeStamp_secs = true;
                                }
                                else if (reader.Name == "blockNumber")
                                {
                                    search_blockNumber = true;
                                }
                                else if (reader.Name == "traceNumber")
                                {
                                    search_traceNumber = true;
                                }
                                else if (reader.Name == "phaseName")
                                {
                                    search_phaseName = true;
                                }
                                else
                                {
                                    // Unknown tags are logged and skipped; they do not fail the
                                    // load.
                                    PDebug.Err("Protocol", "Unknown tag: " + reader.Name);
                                }
                                // end of unconditional tags
                            }
                            else if (reader.NodeType == XmlNodeType.EndElement)
                            {
                                // start of unconditional tags
                                if (reader.Name == "protocol")
                                {
                                    search_protocol = false;
                                }
                                else
                                    if (reader.Name == "library_name")
                                {
                                    search_libraryName = false;
                                    // startupPath is joined by plain concatenation, so it must
                                    // already end with a separator.
                                    string librariesFolder = startupPath + "mobius_files\\libraries\\";
                                    string libraryFile = librariesFolder + libraryName + "\\main.xml";
                                    // Library names that resolve outside the libraries folder are
                                    // rejected. Example: a name of "..\x" resolves to
                                    // mobius_files\x\main.xml, which is outside, so the load stops
                                    // with "Invalid protocol file".
                                    if (!IsInsideFolder(librariesFolder, libraryFile))
                                    {
                                        Reset();
                                        fs.Close();
                                        return "Invalid protocol file";
                                    }
                                    // A failed library load resets the protocol and reports the
                                    // same generic message as an invalid file.
                                    string err = nodeLibrary.LoadFromFile(libraryFile);
                                    if (err != null)
                                    {
                                        Reset();
                                        fs.Close();
                                        return "Invalid protocol file";
                                    }
                                }
                                else if (reader.Name == "node_list")
                                {
                                }
                                else if (reader.Name == "key")
                                {
                                    // Closing key only clears the flag; the key value is kept for
                                    // the id end tag, which creates the node.
                                    search_key = false;
                                }
                                else if (reader.Name == "id")
                                {
                                    // The node is created when id closes, from the library
                                    // template for the key read earlier and with the file's id, so
                                    // saved links can refer to it.
                                    if (search_protocol)
                                    {
                                        if (search_node)
                                        {
                                            if (search_id)
                                            {
                                                if (key != null)
                                                {
                                                    // Requires that the key appear before the id inside
                                                    // the node; otherwise key is still null and no node
                                                    // is created here.
                                                    node = Node.CreateFromLibraryWithId(nodeLibrary.NodeList.GetNodeByKey(key), id);
                                                    lock (settings)
                                                    {
                                                        // Node logic is created from the library name and
                                                        // the node, with this protocol passed in, while
                                                        // holding the settings lock.
                                                        node.NodeLogic = BaseNodeLogic.CreateNodeLogic(nodeLibrary.Name, node, this);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    search_id = false;
                                }
                                else if (reader.Name == "custom_name")
                                {
                                    if (search_protocol)
                                    {
                                        if (search_node)
                                        {
                                            if (search_customName)
                                            {
                                                if (node != null)
                                                {
                                                    // The custom name captured from the text node is
                                                    // applied when its element closes.
                                                    node.CustomName = customName;
                                                }
                                            }
                                        }
                                    }
                                    search_customName = false;
                                }
                                else if (reader.Name == "node")
                                {
                                    if (search_protocol)
                                    {
                                        if (search_node)
                                        {
                                            // A UI container is required to load nodes; its
                                            // absence ends the load through the outer handler.
                                            if (uiContainer == null)
                                            {
                                                throw PDebug.Ex(this, "uiContainer is null");
                                            }

                                            // Each node gets its UI before it joins the list, and
                                            // the node's settings are pushed into that UI before
                                            // the logic is given its UI interface.
                                            INodeUi nodeUi = (INodeUi)uiContainer.AddNode(this.nodeLibrary.Name, node, false);
                                            nodeUi.SetSettings();

                                            node.NodeLogic.SetNodeUiInterface(nodeUi);

                                            // Nodes are appended in file order, which keeps the
                                            // producer-before-receiver order they were saved with.
                                            nodeList.Append(node);

                                            // Clearing these lets the next node start fresh; id is
                                            // only overwritten by the next id text.
                                            node = null;
                                            key = null;
                                            customName = null;
                                        }
                                    }
                                    search_node = false;
                                }
                                else if (reader.Name == "link_list")
                                {
                                    search_linkList = false;
                                }
                                else if (reader.Name == "link")
                                {
                                    if (search_protocol)
                                    {
                                        if (search_linkList)
                                        {
                                            if (search_link)
                                            {
                                                Node producerNode = null;
                                                Node receiverNode = null;
                                                try
                                                {
                                                    // Link ends are looked up among the nodes read so
                                                    // far, so links must come after the nodes they refer
                                                    // to.
                                                    producerNode = nodeList.GetNodeById(producerId);
                                                    receiverNode = nodeList.GetNodeById(receiverId);

                                                    // A link naming an Id that is not in the list aborts
                                                    // the whole load; the outer handler resets the
                                                    // protocol and returns the message.
                                                    if (producerNode == null)
                                                        throw new Exception("Problem link in workflow file = " + producerId);
                                                    if (receiverNode == null)
                                                        throw new Exception("Problem link in workflow file = " + receiverId);

                                                    // The same marks as the connect methods are set, but
                                                    // logic wiring is left to ConnectNodeLogics after
                                                    // the whole file has been read.
                                                    producerNode.MarkProductAsUsed();
                                                    receiverNode.MarkPrereqAsMet(dataType, producerNode.Id);

                                                    linkList.Append(new Link(producerNode, receiverNode, dataType));
                                                }
                                                catch (Exception ex)
                                                {
                                                    // The failure is rethrown with the same message so
                                                    // it reaches the outer handler.
                                                    throw new Exception(ex.Message);
                                                }
                                            }
                                        }
                                    }
                                    search_link = false;
                                }
                                else if (reader.Name == "producer_id")
                                {
                                    search_producerId = false;
                                }
                                else if (reader.Name == "receiver_id")
                                {
                                    search_receiverId = false;
                                }
                                else if (reader.Name == "datatype")
                                {
                                    search_datatype = false;
                                }
                                else if (reader.Name == "phase_marker")
                                {
                                    search_phase_marker = false;
                                }
                                else if (reader.Name == "timeStamp_secs")
                                {
                                    search_timeStamp_secs = false;
                                }
                                else if (reader.Name == "blockNumber")
                                {
                                    search_blockNumber = false;
                                }
                                else if (reader.Name == "traceNumber")
                                {
                                    search_traceNumber = false;
                                }
                                else if (reader.Name == "phaseName")
                                {
                                    search_phaseName = false;
                                }
                                else
                                {
                                    PDebug.Err("Protocol", "Unknown tag: " + reader.Name);
                                }
                                // end of unconditional tags
                            }
                            else if (reader.NodeType == XmlNodeType.Text)
                            {
                                // Text is stored only inside the root element, and only into the
                                // field whose flag is currently set.
                                if (search_protocol)
                                {
                                    if (search_libraryName)
                                    {
                                        libraryName = reader.Value;
                                    }
                                }
                                if (search_protocol)
                                {
                                    if (search_node)
                                    {
                                        if (search_key)
                                        {
                                            // Each node key is checked against copy protection as
                                            // soon as it is read; copyProtection must not be null.
                                            key = reader.Value;
                                            if (!copyProtection.HasValidKey(key))
                                            {
                                                // An unlicensed node abandons the whole load and
                                                // clears the protocol, rather than loading the other
                                                // nodes.
                                                Reset();
                                                fs.Close();
                                                return "The protocol file contains the unlicensed node: " + key;
                                            }
                                        }
                                    }
                                }
                                if (search_protocol)
                                {
                                    if (search_node)
                                    {
                                        if (search_id)
                                        {
                                            id = reader.Value;
                                        }
                                    }
                                }
                                if (search_protocol)
                                {
                                    if (search_node)
                                    {
                                        if (search_customName)
                                        {
                                            customName = reader.Value;
                                        }
                                    }
                                }
                                if (search_protocol)
                                {
                                    if (search_linkList)
                                    {
                                        if (search_link)
                                        {
                                            if (search_producerId)
                                            {
                                                producerId = reader.Value;
                                            }
                                        }
                                    }
                                }
                                if (search_protocol)
                                {
                                    if (search_linkList)
                                    {
                                        if (search_link)
                                        {
                                            if (search_receiverId)
                                            {
                                                receiverId = reader.Value;
                                            }
                                        }
                                    }
                                }
                                if (search_protocol)
                                {
                                    if (search_linkList)
                                    {
                                        if (search_link)
                                        {
                                            if (search_datatype)
                                            {
                                                dataType = reader.Value;
                                            }
                                        }
                                    }
                                }
                                // Phase markers are read only when the file's settings report the
                                // one format this code accepts, and those settings must come
                                // before the markers in the file.
                                if (search_phase_marker && settings.WorkflowFileFormatInFile == "20080422")
                                {
                                    // Because clearing happens on the first marker value, a file
                                    // without markers leaves the current markers in place.
                                    if (first_phase)
                                    {
                                        phaseMarkers.DeleteAllMarkers();
                                        first_phase = false;
                                    }
                                    // Numbers are parsed with Convert, which uses the current
                                    // culture's number format.
                                    if (search_timeStamp_secs)
                                        timeStamp_secs = Convert.ToDouble(reader.Value);
                                    if (search_blockNumber)
                                        blockNumber = Convert.ToInt32(reader.Value);
                                    if (search_traceNumber)
                                        traceNumber = Convert.ToInt32(reader.Value);
                                    if (search_phaseName)
                                        phaseName = reader.Value;
                                    // A marker is appended once time, block and name have all been
                                    // seen. traceNumber is not required and is not reset, so a
                                    // marker without its own traceNumber takes the previous
                                    // marker's value, or -1 for the first.
                                    if ((timeStamp_secs >= 0) && blockNumber >= 0 && phaseName != null)
                                    {
                                        phaseMarkers.Append(new PhaseMarkers.PhaseMarker(timeStamp_secs, blockNumber, traceNumber, phaseName));
                                        timeStamp_secs = -1;
                                        blockNumber = -1;
                                        phaseName = null;
                                    }
                                }
                            }
                        }
                    }
                }

                // Logic wiring is done only after all nodes and links exist, so no producer is
                // missing when a receiver connects.
                ConnectNodeLogics();

                string baseDirectory;

                // BaseDirectory is set to the loaded file's folder, overriding any value read from
                // the file's settings.
                lock (settings)
                {
                    FileInfo fileInfo = new FileInfo(filename);
                    baseDirectory = fileInfo.DirectoryName;
                    settings.BaseDirectory = baseDirectory;
                }
            }
            catch (Exception ex)
            {
                // The error is logged with its stack trace, and the partial workflow is cleared so
                // no half-loaded protocol remains.
                PDebug.Tag(this, "Failed to load workflow file: " + ex.Message + " : " + ex.StackTrace);
                Reset();
                // The returned text includes the stack trace; settings already read from the file
                // remain in place.
                return "Failed to load workflow file!\n" + ex.Message + "\nStack Trace: " + ex.StackTrace;
            }

            return null;
        }

        private static bool IsInsideFolder(string baseFolder, string path)
        {
            // Full paths resolve "." and ".." segments, so the test compares the real target
            // rather than the raw text.
            string fullBase = Path.GetFullPath(baseFolder);
            // A trailing separator is added so that a sibling folder whose name starts the same,
            // such as "libraries2", does not pass as inside "libraries".
            if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
                fullBase += Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            // Ordinal case-insensitive comparison matches how Windows compares paths.
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Connects each receiver's logic to its producer's logic in link order. A receiver that is
        /// not a consumer throws, which LoadFromFile reports as a failed load.
        /// </summary>
        private void ConnectNodeLogics()
        {
            for (int i = 0; i < linkList.Length; i++)
            {
                Link l = linkList.Links[i];
                if (l.ReceiverNode.NodeLogic is BaseConsumerNode)
                {
                    ((BaseConsumerNode)l.ReceiverNode.NodeLogic).ConnectToProducer(l.ProducerNode.NodeLogic);
                }
                else
                {
                    throw PDebug.Ex(this, "Receiver node is not of type BaseConsumerNode");
                }
            }
        }

        /// <summary>
        /// After a tab page is removed, nodes on later pages move down by one. Example: with index
        /// 2, pages 3 and 4 become 2 and 3, and page 2 is left as it is.
        /// </summary>
        public void DecrementTabIndexAfter(int index)
        {
            // A negative index throws instead of being ignored.
            if (index < 0)
                throw PDebug.Ex(this, "Invalid index: " + index);

            for (int i = 0; i < nodeList.Length; i++)
            {
                // Every node must have LayoutInfo here, since it is read without a check.
                int tpi = nodeList.Nodes[i].LayoutInfo.TabPageIndex;
                if (tpi > index)
                {
                    nodeList.Nodes[i].LayoutInfo.TabPageIndex =
                        tpi - 1;
                }
            }
        }
        #endregion
        #region phase marking support

        /// <summary>
        /// Phase markers survive Reset. They are written by SaveToFile and replaced by LoadFromFile
        /// only when the file contains markers.
        /// </summary>
        private PhaseMarkers phaseMarkers = new PhaseMarkers();
        public PhaseMarkers PhaseMarkersList
        {
            get { return phaseMarkers; }
        }
        /// <summary>
        /// After the markers change, every node redraws and is told its downstream target is dirty.
        /// </summary>
        public void DeleteAllPhases()
        {
            phaseMarkers.DeleteAllMarkers();
            UpdateDisplays();
            UpdateDownstreamTargets(true);
        }

        /// <summary>
        /// Removes one marker, the last according to PhaseMarkers, then refreshes displays and
        /// dirties downstream targets the same way DeleteAllPhases does.
        /// </summary>
        public void DeleteLastPhase()
        {
            phaseMarkers.DeleteLastMarker();
            UpdateDisplays();
            UpdateDownstreamTargets(true);
        }

        /// <summary>
        /// Passes the phase name to every node's logic and redraws each node straight away; this
        /// method does not add anything to phaseMarkers.
        /// </summary>
        public void MarkPhase(string s)
        {
            for (int i = 0; i < nodeList.Length; i++)
            {
                nodeList.Nodes[i].NodeLogic.MarkPhase(s);
                nodeList.Nodes[i].NodeLogic.UpdateDisplay();
            }
        }

        public void UpdateDisplays()
        {
            // Redraws every node in list order.
            for (int i = 0; i < nodeList.Length; i++)
            {
                nodeList.Nodes[i].NodeLogic.UpdateDisplay();
            }
        }

        /// <summary>
        /// The flag is passed unchanged to every node; both delete methods pass true.
        /// </summary>
        public void UpdateDownstreamTargets(bool dirty)
        {
            for (int i = 0; i < nodeList.Length; i++)
            {
                nodeList.Nodes[i].NodeLogic.UpdateDownstreamTarget(dirty);
            }
        }
        #endregion
    }
}
