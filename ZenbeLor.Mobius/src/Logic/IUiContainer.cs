using System;
using System.Xml;
using System.IO;
namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// Interface for classes that "host" plug-ins/nodes.  These classes manipulates the management 
    /// of the node in the user interface.
    /// </summary>
    /// <remarks>
    /// Instances of this interface are used by the Logic layer ProtocolManager class to update nodes in the
    /// user interface.
    /// </remarks>
    /// <seealso cref="ProtocolManager"/>
    public interface IUiContainer
	{
        #region IUiContainer Members

        /// <summary>
        /// Entry point for the logic layer to add nodes that are loaded by the protocol.
        /// </summary>
        /// <param name="libraryName">Unused. The name of the plug-in library file to load for this node.</param>
        /// <param name="node">The node that is wrapper for a specific Type.</param>
        /// <param name="isNewNode">Whether this node is new (uses the node type's default settings),
        /// or an existing node.</param>
		object AddNode(string libraryName, Node node, bool isNewNode);

        /// <summary>
        /// Remove node.  PTB-31 use Node instead of string param.
        /// </summary>
        /// <param name="node">The node to remove.</param>
		void RemoveNode(Node node);

        /// <summary>
        /// Update the title bar.  PTB-23: Use Node instead of string param.
        /// </summary>
        /// <param name="node">The node whose title bar is to be updated.</param>
		void UpdateNodeTitleBar(Node node);

        /// <summary>
        /// Clear all nodes and connections.  Called by ImportFile() to clear everything before 
        /// loading a new protocol.
        /// </summary>
		void Clear();

        /// <summary>
		/// Save the layout to a stream.
        /// </summary>
        /// <param name="sw">The destination stream.</param>
        void SaveToStream(StreamWriter sw);

		/// <summary>
        /// Reads the layout from the xml protocol file.
        /// </summary>
        /// <param name="tr">The location to read from.</param>
        void ReadFromXml(XmlTextReader tr);

        #endregion
    }
}
