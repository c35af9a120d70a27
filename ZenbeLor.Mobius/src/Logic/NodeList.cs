/*
 * Holds the workflow's nodes in an array that is replaced by a new, resized array on every append,
 * insert, delete or move. Because of this, indexes shift after each change and only IDs stay
 * stable. Lookups scan the array in order by key, ID or datatype. The filtered lookups return new
 * NodeLists that share the same Node objects, while Clone makes deep copies. New IDs are the key,
 * an underscore and a number one above the highest number already used with that key. SaveToStream
 * writes each node as a node element and hands layout and logic settings to those objects' own
 * writers.
 */
using System;
using System.IO;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// A collection of Node objects
    /// </summary>
    [Serializable()]
    public class NodeList : ICloneable
    {
        //-----Member variables-----

        Node[] nodes;


        //-----Methods-----

        /// <summary>
        /// Constructor
        /// </summary>
        public NodeList()
        {
        }

        /// <summary>
        /// Make a copy of the node list
        /// N.B. This function copies the Node objects into the new Nodelist.
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // Makes a deep copy: every Node is cloned, so edits to the copy never reach this
            // list's nodes. An empty source leaves the copy's array null.
            NodeList nodeList = new NodeList();

            // Copy the members
            // Note we need to create new Node objects in a new array
            if (nodes != null)
            {
                // The array is assigned before the loop because the loop bound reads
                // nodeList.Length, which is zero while the array is null.
                nodeList.nodes = new Node[nodes.Length];
                for (int ii = 0; ii < nodeList.Length; ii++)
                    nodeList.nodes[ii] = (Node)nodes[ii].Clone();
            }

            return nodeList;
        }

        /// <summary>
        /// Returns a Node ID string that is unique
        /// </summary>
        /// <param name="key">This should be one of the Nodelogic keys</param>
        /// <returns></returns>
        public string GenerateNodeId(string key)
        {
            // Example: with nodes "Filter_1" and "Filter_3" of key "Filter", the largest number is
            // 3 and the result is "Filter_4"; with no such nodes it is "Filter_1". Numbers freed
            // by deleted nodes are not reused unless they were the highest.
            if (String.IsNullOrEmpty(key))
                throw PDebug.Ex(this, "'key' string is null or empty");
     
            return key + "_" + (LargestIdOfNodesWithMatchingKey(key) + 1);
        }

        /// <summary>
        /// Returns the largest ID number of all the nodes with matching keys
        /// </summary>
        /// <param name="key">This should be one of the Nodelogic keys</param>
        /// <returns></returns>
        public int LargestIdOfNodesWithMatchingKey(string key)
        {
            // Starts at zero so that a key with no matching nodes yields 0.
            int returnVal = 0;

            if (String.IsNullOrEmpty(key))
                throw PDebug.Ex(this, "'key' string is null or empty");

            for (int ii = 0; ii < this.Length; ii++)
                if (nodes[ii].Key == key)
                {
                    // Find the largest ID  
                    string[] idArray = nodes[ii].Id.Split('_');
                    // Only the text after the last underscore is parsed, so underscores inside the
                    // key do not matter; for example "Spike_Sort_12" gives 12. Convert.ToInt32
                    // throws if that text is not an integer.
                    int tempId = Convert.ToInt32(idArray[idArray.Length - 1]);
                    if (tempId > returnVal) returnVal = tempId;
                }

            return returnVal;
        }

        /// <summary>
        /// Returns the index of the matching node.
        /// The IDs are compared.
        /// 
        /// Returns -1 when not found
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public int GetIndexOfNode(Node node)
        {
            // Compares by ID rather than by reference, so a clone of a listed node finds the
            // original's index. The node argument itself must not be null.
            if (nodes == null)
                return -1;

            for (int i=0; i< nodes.Length; i++)
                if (nodes[i].Id == node.Id)
                    return i;

            return -1;
        }

        /// <summary>
        /// Returns null if the an invalid index is provided
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public Node GetNodeFromIndex(int index)
        {
            // The index must lie in 0..Length-1. Any other index, or an unallocated array, gives
            // null instead of an exception.
            if (nodes == null || index < 0 || index > nodes.Length-1)
                return null;

            return nodes[index];    
        }

       

        /// <summary>
        /// Save all the nodes as XML
        /// </summary>
        /// <param name="sw"></param>
        public void SaveToStream(StreamWriter sw)
        {
            if (sw == null)
                return;

            // The elements are written in the order key, id, custom_name, layout, then logic
            // settings. Only custom_name goes through CleanXmlString; key and id are written as
            // they are.
            sw.WriteLine("    <node_list>");            

            // A null array still writes an empty node_list element.
            if (nodes != null)
                for (uint i = 0; i < nodes.Length; i++)
                {
                    sw.WriteLine("        <node>");
                    sw.WriteLine("            <{0}>{1}</{0}>", "key", nodes[i].Key);
                    sw.WriteLine("            <{0}>{1}</{0}>", "id", nodes[i].Id);
                    sw.WriteLine("            <{0}>{1}</{0}>", "custom_name",
                        Tools.StringAids.CleanXmlString( nodes[i].CustomName));
                    
                    // LayoutInfo and NodeLogic must be non-null for every node, as both are
                    // dereferenced here.
                    nodes[i].LayoutInfo.SaveToStream(sw);

                    // NB. This will call SaveSettingsToStream() in the inherited classes

                    nodes[i].NodeLogic.SaveSettingsToStream(sw);

                    sw.WriteLine("        </node>");
                }

            sw.WriteLine("    </node_list>\n");
        }

        //-----Properties-----

        /// <summary>
        /// Read only
        /// </summary>
        public Node[] Nodes
        {
            get
            {
                // Returns the internal array itself, or null when nothing was ever added, so
                // writes into its elements change this list.
                return nodes;
            }
        }

        //-----Methods-----

        /// <summary>
        /// Append to the end of the list.
        /// This allocates more memory each time.
        /// </summary>
        /// <param name="node"></param>
        public void Append(Node node)
        {            
            // Null nodes are dropped without notice, so this path never puts a null entry into the
            // array.
            if (node == null)
                return;

            // When nodes is null, Array.Resize creates a one-element array; otherwise it copies
            // the old elements into a larger array, so every append costs a full copy.
            Array.Resize<Node>(ref nodes, (nodes == null ? 0 : nodes.Length) + 1);

            nodes[nodes.Length - 1] = node;
        }

        /// <summary>
        /// Returns a null reference if not found.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public Node GetNodeByKey(string key)
        {
            // Returns the first node in array order whose key matches, since several nodes may
            // share a key.
            if (key == null || key == "")
                return null;

            for (int i = 0; i < this.Length; i++)
                if (nodes[i].Key == key)
                    return nodes[i];
            
            return null;
        }

        /// <summary>
        /// Returns a null reference if not found.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Node GetNodeById(string id)
        {
            if (id == null || id == "")
                return null;

            for (int i = 0; i < this.Length; i++)
                if (nodes[i].Id == id)
                    return nodes[i];           
            
            return null;
        }

        /// <summary>
        /// This counts all the nodes with the same Key.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public int NumNodesWithMatchingKey(string key)
        {
            // -1 marks an invalid key and is distinct from 0, which means no node matched.
            if (key == null || key == "")
                return -1;

            int count = 0;

            for (int i = 0; i < this.Length; i++)
                if (nodes[i].Key == key)
                    count++;

            return count;
        }

        /// <summary>
        /// If not array has been allocated, this returns zero
        /// </summary>
        public int Length
        {
            // Callers use Length rather than nodes.Length so that an unallocated array reads as
            // zero.
            get
            {
                // This variable may be null on startup
                if (nodes != null)
                    return nodes.Length;

                return 0;
            }
        }

        /// <summary>
        /// Move a node from one index to another
        /// </summary>
        /// <param name="fromIndex"></param>
        /// <param name="toIndex"></param>
        public void Move(int fromIndex, int toIndex)
        {
            // Both indexes must name existing positions; otherwise nothing moves.
            if (fromIndex < 0 || toIndex < 0
                || fromIndex > this.Length - 1 || toIndex > this.Length - 1)
                return;

            // First insert then delete

            if (fromIndex < toIndex)
                InsertAfterIndex(toIndex, nodes[fromIndex]);
            else
                InsertAtIndex(toIndex, nodes[fromIndex]);

            // Inserting first shifts every element at or after toIndex up by one, so a source that
            // lay after the target is now at fromIndex + 1. Example: moving [A,B,C] from 2 to 0
            // inserts C to give [C,A,B,C], then deletes index 3 to give [C,A,B].
            DeleteAtIndex((fromIndex > toIndex) ? fromIndex + 1 : fromIndex);
        }

        /// <summary>
        /// Insert a new node in the array
        /// </summary>
        public void InsertAtIndex(int index, Node node)
        {
            // Places the node before the element now at index. An empty list is rejected, so the
            // first node must come through Append.
            if (node == null)
                return;
            if (this.Length == 0)   // No nodes to insert into
                return;
            if (index < 0 || index > this.Length - 1)   // Out of range
                return;

            // ii walks the new array while j walks the old one, so the old elements after the
            // inserted node land one slot higher. Example: [A,B,C] with index 1 and node X becomes
            // [A,X,B,C].
            Node[] newList = new Node[this.Length + 1];

            uint ii = 0;
            for (int j = 0; j < index; j++)
                newList[ii++] = nodes[j];
            newList[ii++] = node;
            for (int j = index; j < this.Length; j++)
                newList[ii++] = nodes[j];
                            
            nodes = newList;
        }

        /// <summary>
        /// Insert a new node in the array
        /// </summary>
        public void InsertAfterIndex(int index, Node node)
        {
            if (node == null)
                return;
            if (this.Length == 0)   // No nodes to insert into
                return;
            if (index < 0 || index > this.Length - 1)   // Out of range
                return;

            // Example: [A,B,C] with index 1 and node X becomes [A,B,X,C]. An index of Length-1
            // adds the node at the end.
            Node[] newList = new Node[this.Length + 1];

            uint ii = 0;
            for (uint j = 0; j <= index; j++)
                newList[ii++] = nodes[j];
            newList[ii++] = node;
            for (int j = index + 1; j < this.Length; j++)
                newList[ii++] = nodes[j];
               
            nodes = newList;
        }

        /// <summary>
        /// Delete a node in the array
        /// </summary>
        public void DeleteAtIndex(int index)
        {
            if (this.Length == 0)   // No nodes to delete
                return;
            if (index < 0 || index > this.Length - 1)  // Out of range
                return;

            // Deleting the only node leaves an empty array rather than null, and Length then reads
            // zero.
            Node[] newList = new Node[this.Length - 1];

            uint ii = 0;
            for (uint j = 0; j < index; j++)
                newList[ii++] = nodes[j];
            for (int j = index + 1; j < this.Length; j++)
                newList[ii++] = nodes[j];

            nodes = newList;
        }

       

        /// <summary>
        /// This will find the matches for a given prerequisite.
        /// 
        /// Returns null if datatype is null
        /// </summary>
        /// <param name="datatype"></param>
        /// <returns></returns>
        public NodeList GetNodesMatchingPrereqDatatype(String datatype)
        {
            if (datatype == null)
                return null;

            // The result shares this list's Node objects rather than copies. When nothing matches,
            // the result is an empty NodeList, not null.
            NodeList newList = new NodeList();

            for (int i = 0; i < this.Length; i++)
                if (nodes[i].HasPrereqDatatype(datatype))
                    newList.Append(nodes[i]);

            return newList;
        }

        /// <summary>
        /// This will find the matches for a given product data. 
        /// 
        /// Returns null if datatype is null
        /// </summary>
        /// <param name="datatype"></param>
        /// <returns></returns>
        public NodeList GetNodesMatchingProductDatatype(string datatype)
        {
            if (datatype == null)
                return null;

            NodeList newList = new NodeList();

            for (int i = 0; i < this.Length; i++)
                if (nodes[i].HasProductDatatype(datatype))
                    newList.Append(nodes[i]);

            return newList;
        }

        /// <summary>
        /// 
        /// Returns null if datatypes is null or empty
        /// </summary>
        /// <param name="datatypes"></param>
        /// <returns></returns>
        public NodeList GetNodesMatchingProductDatatype(string[] datatypes)
        {
            // A null or empty datatypes array returns null, whereas finding no matches returns an
            // empty list.
            if (datatypes == null || datatypes.Length == 0)
                return null;

            NodeList newList = new NodeList();

            // Compare each node in the list with the datatype requirements
            for (int i = 0; i < this.Length; i++)
                for (int j = 0; j < datatypes.Length; j++)
                    if (nodes[i].HasProductDatatype(datatypes[j]))
                    {
                        newList.Append(nodes[i]);
                        break;
                    }

            return newList;
        }

        /// <summary>
        /// Print out the node list on the console
        /// </summary>
        public void PrintOnConsole()
        {
            Console.WriteLine("\n===== NodeList =====");

            if (this.Length == 0)
            {
                Console.WriteLine("\nEmpty");
                return;
            }

            for (int ii = 0; ii < nodes.Length; ii++)
            {
                Console.WriteLine("\n##### Node: {0} ######################", ii);
                nodes[ii].PrintOnConsole();
            }
        }

        // The returned value is not guaranteed to be an index of Nodes[].
        // If the nodes are re-arranged after GetIndexFromId() is called, then GetIndexFromId() will
        // return a value that is probably wrong. The method is intended for quick searches in the short term for the purposes of
        // having immediate index numbers, not as a permanent searching mechanism.
        public int GetIndexFromId(string id)
        {
            int ii = 0;

            // Verify the array exists and that there is something to search
            if (nodes == null || this.Length == 0)
                return -1;

            for (ii = 0; ii < nodes.Length; ii++)
                if (nodes[ii].Id == id)
                    break;

            // When the loop ends without a match, ii equals nodes.Length; that is how a failed
            // search is detected here.
            if (ii >= nodes.Length) // search failed
                return -1;

            return ii;
        }


    }
}
