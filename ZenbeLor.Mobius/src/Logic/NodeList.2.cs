using System;

using ZenbeLor.Mobius.Logic.Tools;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
	/// <summary>
	/// <p>Arrays in C# cannot be resized.  This class encapsulates a Node[] array, allowing
	/// the search and resizing of the array.</p>
	/// </summary>
	public class NodeList : ICloneable {
		private Node[] nodes = null;

		/// <summary>
		/// Empty NodeList.
		/// </summary>
		public NodeList()
		{
		}

		#region ICloneable methods
		/// <summary>
		/// Clone this list, including all cloneable members.
		/// </summary>
		/// <returns>new object reference.</returns>
		public object Clone() {
			NodeList newList = new NodeList();
			if (this.nodes != null) newList.nodes = new Node[this.nodes.Length];
            for(int i=0; i < newList.Length;i++) {
                newList.nodes[i] = (Node) this.nodes[i].Clone();
            }
			return newList;
		}
		#endregion

		/// <summary>
		/// Generates a standard node id based on the node's key.
		/// </summary>
		/// <param name="key"><see cref="ZenbeLor.Mobius.Logic.Node.Key" /></param>
		/// <returns>A unique node id string in the form: '{key}_{int}'</returns>
		public string GenerateNodeId(string key) {
			if (string.IsNullOrEmpty(key))
				throw PDebug.Ex(this, "'key' string is null or empty");
			string nodeId = key + "_" + (this.LargestIdOfNodesWithMatchingKey(key) + 1);
			return nodeId;
		}

		/// <summary>
		/// Determine the largest trailing node ID of nodes already loaded.  This functionality
		/// is used when a child form of <see cref="ZenbeLor.Mobius.App.LogicDesigner" /> is not loaded
		/// from file, allowing the new node to have a unique ID.  
		/// <i>In addition, the caller is required to rename the input form from matching output forms:
		/// <br /><code>
		///		id: (e.g.) StartAmplitude_5      key: (e.g.) StartAmplitude
		///	-> (NEW) id: (e.g.) StartAmpltude_9  key: (e.g.) StartAmplitudeInput
		///	 </code>
		///	 </i>
		/// </summary>
		/// <param name="key">Node key, the portion of the node name prior to any trailing '_number' string.
		///		The key, when combined with this method provides a node id name of the form Key + '_' + n, where
		///		n is an index of the key, incremented beyond any currently used values.</param>
		/// <returns>0 for no matches.</returns>
		public int LargestIdOfNodesWithMatchingKey(string key) {
			int largestId = 0;
			if (string.IsNullOrEmpty(key))
				throw PDebug.Ex(this, "'key' string is null or empty");
			for(int i = 0; i < this.Length; i++){
				if (this.nodes[i].Key == key) {
					// Determine numeric ID, and update largest:
					string id = this.nodes[i].Id;
					string[] tokens = id.Split('_');
					int num = Convert.ToInt32(tokens[tokens.Length - 1]);
					if (num > largestId)
						largestId = num;
				}
			}
			return largestId;
		}

		/// <summary>
		/// Return the zero-based index associated with a node in this list.
		/// </summary>
		/// <param name="node">the node to look for.</param>
		/// <returns>if node is not found -1, otherwise the zero-based index.</returns>
		public int GetIndexOfNode(Node node) {
			if (this.nodes == null) return -1;
			for (int i=0; i < this.nodes.Length; i++) {
				if (nodes[i].Id == node.Id) return i;
			}
			return -1;
		}

		/// <summary>
		/// Return an node reference from a given index.
		/// </summary>
		/// <param name="index">zero-based array index.</param>
		/// <returns>A reference to the node of the array in the given index.</returns>
		public Node GetNodeFromIndex(int index) {
			if ((this.nodes == null) || (index < 0) || (index > this.nodes.Length - 1)) return null;
			return this.nodes[index];
		}

		/// <summary>
		/// Save this array of nodes to a stream.  Each node will be saved in its entirety, after the
		/// primary attributes have been saved in the form of:<code>
		/// &lt;node&gt;
		///		&lt;key&gt;[node.Key]&gt;/key&gt;
	    ///		&lt;id&gt;[node.Id]&gt;/id&gt;
        ///		&lt;custom_name&gt;[node.CustomName]&gt;/custom_name&gt;
        ///     &lt;layout_info&gt;
        ///             ...see the LayoutInfo class for what's saved here...
		///     &lt;/layout_info&gt;
		///     ... Saved here are the node-specific logic settings, such as node
		///         tolerance, number of compensation points, startup conditions,
		///         etc.  There is no standard method for saving this information, since
		///         the information differs with each node.  The information saved
		///         here likely was used to create a node's instance of INodeLogic.
		///         Typically there will be a collection of sourceForm specific properties.
		///     &lt;node_name&gt;
		///     &lt;/node_name&gt;
		/// &lt;/node&gt;
		/// </code>
		/// </summary>
		/// <param name="sw">the file stream to write to in the previously described xml format.</param>
		public void SaveToStream(System.IO.StreamWriter sw) {
			if (sw == null) return;
			sw.WriteLine("    <node_list>");
			if (this.nodes != null) {
            for(int i=0; i < this.nodes.Length; i++) {
					sw.WriteLine("        <node>");
					sw.WriteLine("            <{0}>{1}</{0}>", "key", this.nodes[i].Key);
					sw.WriteLine("            <{0}>{1}</{0}>", "id", this.nodes[i].Id);
					sw.WriteLine("            <{0}>{1}</{0}>", "custom_name", StringAids.CleanXmlString(this.nodes[i].CustomName));
					// The following object has its own external representation for XML output:
					this.nodes[i].LayoutInfo.SaveToStream(sw);
					// Save node-specific settings:
                    this.nodes[i].NodeLogic.SaveSettingsToStream(sw);
					sw.WriteLine("        </node>");
				}
			}
			sw.WriteLine("    </node_list>\n");
		}

		#region Properties
		/// <summary>
		/// Array of references to the nodes in this list.
		/// </summary>
		public Node[] Nodes {
			get { return this.nodes; }
		}
		#endregion
		#region Searching
		/// <summary>
		/// Append a reference to a node to the end of its array.
		/// </summary>
		/// <param name="node">The node to 'append' to this list.</param>
		public void Append(Node node) {
			if (node == null) return;
			Array.Resize(ref nodes, ((this.nodes == null) ? 0 : this.nodes.Length) + 1);
			nodes[nodes.Length-1] = node;
		}
		/// <summary>
		/// Get a reference to a node object.
		/// </summary>
		/// <param name="key">The key of the node to search for.</param>
		/// <returns>null if node is not found, otherwise object reference.</returns>
		public Node GetNodeByKey(string key) {
			if ((key == null) || (key == "")) return null;
			for(int i = 0; i < this.Length; i++){
				if (this.nodes[i].Key == key) return this.nodes[i];
			}
			return null;
		}
		/// <summary>
		/// Get a reference to a node object.
		/// </summary>
		/// <param name="id">The id of the node to search for.</param>
		/// <returns>null if node is not found, otherwise object reference.</returns>
		public Node GetNodeById(string id) {
			if ((id == null) || (id == "")) return null;
			for(int i = 0; i < this.Length; i++){
				if (this.nodes[i].Id == id) return this.nodes[i];
			}
			return null;
		}
		/// <summary>
		/// Search for all nodes with nodes having matching keys.
		/// </summary>
		/// <param name="key">Node key, the portion of the node name prior to any trailing '_number' string.
		///		The key, when combined with this method provides a node id name of the form Key + '_' + n, where
		///		n is an index of the key.</param>
		/// <returns>-1 for a null key or an empty string.  0 for no matches.
		///			Positive number of nodes with matching keys otherwise.</returns>
		public int NumNodesWithMatchingKey(string key) {
			if ((key == null) || (key == "")) return -1;
			int num = 0;
			for(int i = 0; i < this.Length; i++){
				if (this.nodes[i].Key == key) num++;
			}
			return num;
		}
		public int Length {
			get {
				if (this.nodes != null) return this.nodes.Length;
				return 0;	
			}
		}
		#endregion
		#region Moving-Around
		/// <summary>
		/// Move an item in this list from a given index to a new location in the list.
		/// </summary>
		/// <param name="fromIndex">Zero-based index to a node within this list.</param>
		/// <param name="toIndex">Zero-based index to a node within this list at which to insert what
		/// is found at fromIndex.</param>
		public void Move(int fromIndex, int toIndex) {
			if ((fromIndex < 0) || (toIndex < 0) || (fromIndex > this.Length - 1) || (toIndex > this.Length - 1)) return;
			this.InsertAtIndex(toIndex, nodes[fromIndex]);
			this.DeleteAtIndex((fromIndex > toIndex) ? fromIndex+1 : fromIndex);
		}
		public void InsertAtIndex(int index, Node node) {
			if (node == null) return;
			if (this.Length == 0) return;
			if ((index < 0) || (index > this.Length - 1)) return;
			Node[] tempNodes = new Node[this.Length + 1];
			uint iNode = 0;
			for(int i = 0; i < index; i++) {
				tempNodes[iNode++] = this.nodes[i];
			}
			tempNodes[iNode++] = node;
			for(int i = index; i < this.Length; i++) {
				tempNodes[iNode++] = this.nodes[i];
			}
			this.nodes = tempNodes;
		}
		public void InsertAfterIndex(int index, Node node) {
			if (node == null) return;
			if (this.Length == 0) return;
			if ((index < 0) || (index > this.Length - 1)) return;
			Node[] tempNodes = new Node[this.Length + 1];
			uint iNode = 0;
			for(uint i = 0; i <= index; i++) {
				tempNodes[iNode++] = this.nodes[i];
			}
			tempNodes[iNode++] = node;
			for(int i = index+1; i < this.Length; i++) {
				tempNodes[iNode++] = this.nodes[i];
			}
			this.nodes = tempNodes;
		}
		public void DeleteAtIndex(int index) {
			if (this.Length == 0) return;
			if ((index < 0) || (index > this.Length - 1)) return;
			Node[] tempNodes = new Node[this.Length - 1];
			uint iNode = 0;
			for(uint i=0; i < index; i++) {
				tempNodes[iNode++] = this.nodes[i];
			}
			for(int i = index+1; i < this.Length; i++) {
				tempNodes[iNode++] = this.nodes[i];
			}
			this.nodes = tempNodes;
		}
		#endregion
		#region Filtering
		/// <summary>
		/// Search the nodes in this list for ones having a prerequisite datatype that matches
		/// a given datatype identifier, then create/return a list of such nodes.
		/// </summary>
		/// <param name="datatype">Datatype identifier to match.</param>
		/// <returns>null on error, otherwise an object reference even if no nodes are found.  Test the
		/// resultant list object to see if it has any length.</returns>
		public NodeList GetNodesMatchingPrereqDatatype(string datatype) {
			if (datatype == null) return null;
			NodeList list = new NodeList();
			for(int i = 0; i < this.Length; i++) {
				if (this.nodes[i].HasPrereqDatatype(datatype)) list.Append(this.nodes[i]);
			}
			return list;
		}
		/// <summary>
		/// Search the nodes in this list for ones having a product datatype that matches
		/// a given datatype identifier, then create/return a list of such nodes.
		/// </summary>
		/// <param name="datatype">Datatype identifier to match.</param>
		/// <returns>null on error, otherwise an object reference even if no nodes are found.  Test the
		/// resultant list object to see if it has any length.</returns>
		public NodeList GetNodesMatchingProductDatatype(string datatype) {
			if (datatype == null) return null;
			NodeList list = new NodeList();
			for(int i = 0; i < this.Length; i++) {
				if (this.nodes[i].HasProductDatatype(datatype)) list.Append(this.nodes[i]);
			}
			return list;
		}
		/// <summary>
		/// Search the nodes in this list for ones having a product datatype that matches,
		/// any of a given set of datatypes, then create/return a list of such nodes.
		/// </summary>
		/// <param name="datatypes">Set of datatypes to match.</param>
		/// <returns>null on error, otherwise an object reference even if no nodes are found.  Test the
		/// resultant list object to see if it has any length.</returns>
		public NodeList GetNodesMatchingProductDatatype(string[] datatypes) {
			if ((datatypes == null) || (datatypes.Length == 0)) return null;
			NodeList list = new NodeList();
			for(int i = 0; i < this.Length; i++) {
				for(int j = 0; j < datatypes.Length; j++) {
					if (this.nodes[i].HasProductDatatype(datatypes[j])) { list.Append(this.nodes[i]); break; }
				}
			}
			return list;
		}
		#endregion
		#region Miscellaneous
		/// <summary>
		/// Print a debug representation of the content of this list into the stdout console display.
		/// </summary>
		/// <remarks>
		/// Normally used only if 'Main()' is debugging ZenbeLor.Mobius.Wizard, but probably has other
		/// uses.
		/// </remarks>
		public void PrintOnConsole() {
			Console.WriteLine("\n===== NodeList =====");
			if (this.Length == 0) {
				Console.WriteLine("\nEmpty");
				return;
			}
            for(int i=0; i < this.nodes.Length; i++) {
				Console.WriteLine("\n##### Node: {0} ######################", i);
				nodes[i].PrintOnConsole();
			}
		}
		#endregion
		/// <summary>
		/// Reverse map a unique id number into an (array) index.
		/// </summary>
		/// <param name="id">Id number to look for.</param>
		/// <returns>Index value, or -1 to indicate not found.</returns>
		public int GetIndexFromId(string id) {
			if ((this.nodes == null) || (this.Length == 0)) return -1;
			for(int i=0; i < nodes.Length; i++) {
				if (this.nodes[i].Id == id) return i;
			}
			return -1;
		}
	}
}
