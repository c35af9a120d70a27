/*
 * Loads a library of node descriptions from an XML file by streaming through it once with an
 * XmlTextReader and a set of flags that record which elements are open. Library-level text sets
 * the library name and builds a global list of datatype names. Node-level text fills per-node
 * locals that become Prereq, Product and Node objects as their end tags arrive. A finished node is
 * appended to the node list only if the CopyProtection object accepts its key. Keys, Names and
 * Length read from that list, so LoadFromFile must run first or they report no nodes.
 */
using System;
using System.Xml;
using System.IO;

using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Mobius.Logic.Tools;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// Descriptive class for library of ARM nodes.
    /// </summary>
    public class NodeLibrary
    {
        public NodeLibrary()
        {
        }

        /// <summary>
        /// Stores the key checker that LoadFromFile consults for each node it completes.
        /// </summary>
        public NodeLibrary(CopyProtection copyProtection)
        {
            this.copyProtection = copyProtection;
        }

        #region Accessors

        /// <summary>
        /// Unique identifier keys for library nodes.
        /// </summary>
        public string[] Keys
        {
            get 
            { 
                // With no loaded nodes this returns null rather than an empty array, so callers
                // must check for null; Names behaves the same way.
                if (nodeList == null || nodeList.Length == 0) { return null; }

                string[] keys = new string[nodeList.Length];
                for (uint i = 0; i < nodeList.Length; i++)
                {
                    keys[i] = nodeList.Nodes[i].Key;
                }
                return keys;
            }
        }

        /// <summary>
        /// Client displayable names of library nodes.
        /// </summary>
        public string[] Names
        {
            get
            {
                if (nodeList == null || nodeList.Length == 0) { return null; }

                string[] names = new string[nodeList.Length];
                for (uint i = 0; i < nodeList.Length; i++)
                {
                    names[i] = nodeList.Nodes[i].Name;
                }
                return names;
            }
        }

        /// <summary>
        /// Client displayable name of library.
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Number of nodes in the library.
        /// </summary>
        public int Length
        {
            // Unlike Keys and Names, this reports 0 rather than null when nothing has been loaded.
            get { return nodeList == null ? 0 : nodeList.Length;}
        }

        /// <summary>
        /// List of node objects in the library.
        /// </summary>
        public NodeList NodeList
        {
            get { return nodeList; }
        }

        #endregion Accessors

        #region Public methods

        /// <summary>
        /// Load library from XML library file.
        /// </summary>
        /// <param name="filename">absolute path name of library file.</param>
        public string LoadFromFile(string filename)
        {
            // Returns null on success and a message string for a missing file or a wrong root
            // element; a datatype missing from the global list throws instead, after the finally
            // block has closed the reader.
            if (!File.Exists(filename))
            {
                string message = "Unable to find file named: " + filename;
                PDebug.Tag(this, message);
                return message;
            }

            XmlTextReader reader = new XmlTextReader(filename);
            // With no resolver, the reader does not fetch external resources such as DTDs or
            // entities that the file refers to.
            reader.XmlResolver = null;

            //Node properties.
            string category = null, title = null;
            Prereq[] prereqs = null;
            Product product = null;
            string description = null, hashKey = null;

            bool optional = false;
            bool exclusiveReceiver = false;

            bool isMulticaster = false;

            //Prereq properties
            string[] prereqTypes = null;

            //Global datatypes list
            string[] prereqTypesLibrary = null;

            // These flags track open elements by name only, not by depth: a flag is set on the
            // element's start tag and cleared on its end tag, and text is routed by which
            // combination of flags is set.
            bool isLibraryElement = false;
            bool isNodeElement = false;
            bool isCategorySubelement = false;
            bool isTitleSubelement = false;
            bool isPrereqSubelement = false;
            bool isDatatypeSubelement = false;
            bool isDescriptionSubelement = false;
            bool isKeySubelement = false;

            bool isProductSubelement = false;
            string datatype = null;

            bool isRootElement = false;

            try
            {
            while (reader.Read())
            {
                // Whitespace, comments, declarations and other node types are skipped.
                if ((reader.NodeType == XmlNodeType.Element) ||
                    (reader.NodeType == XmlNodeType.EndElement) ||
                    (reader.NodeType == XmlNodeType.Text))
                {
                    //Get element data.
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        // Only the first start tag is checked. It must be "library"; otherwise the
                        // method returns and the nodeList and name from any earlier load are left
                        // as they were.
                        if (!isRootElement)
                        {
                            if (reader.Name != "library")
                            {
                                reader.Close();
                                string message = "Invalid library file";
                                PDebug.Tag(this, message);
                                return message;
                            }

                            // A successful root check replaces the list from an earlier load, so
                            // after two calls only the second file's nodes remain.
                            nodeList = new NodeList();
                            this.name = null;
                            isRootElement = true;
                        }

                        // After the root check, the same start tag falls through these name tests,
                        // so the root "library" element also sets isLibraryElement below.
                        if (reader.Name == "category")
                        {
                            isCategorySubelement = true;
                            continue;
                        }
                        if (reader.Name == "name")
                        {
                            isTitleSubelement = true;
                            continue;
                        }
                        if (reader.Name == "datatype")
                        {
                            isDatatypeSubelement = true;
                            continue;
                        }
                        if (reader.Name == "description")
                        {
                            isDescriptionSubelement = true;
                            continue;
                        }
                        if (reader.Name == "key")
                        {
                            isKeySubelement = true;
                            continue;
                        }
                        if (reader.Name == "library")
                        {
                            isLibraryElement = true;
                            continue;
                        }
                        if (reader.Name == "prereq")
                        {
                            isPrereqSubelement = true;
                            if (isLibraryElement && isNodeElement)
                            {
                                // Attribute values must be exactly "true" (case-sensitive); a
                                // missing attribute or any other value gives false. They are read
                                // only inside a node and keep their values until the next prereq
                                // inside a node overwrites them.
                                optional = reader.HasAttributes ? (reader["optional"] == "true" ? true : false) : false;
                                exclusiveReceiver = reader.HasAttributes ? (reader["exclusive_receiver"] == "true" ? true : false) : false;
                            }
                            continue;
                        }
                        if (reader.Name == "product")
                        {
                            isProductSubelement = true;
                            if (isLibraryElement && isNodeElement)
                            {
                                isMulticaster = reader.HasAttributes ? (reader["multicaster"] == "true" ? true : false) : false;
                            }
                            continue;
                        }
                        // Per-node values are cleared when the node starts, so nothing from the
                        // previous node carries into this one.
                        if (reader.Name == "node")
                        {
                            isNodeElement = true;
                            category = null;
                            title = null;
                            prereqs = null;
                            product = null;
                            description = null;
                            hashKey = null;
                            continue;
                        }
                    }

                    //Handle closing of element.
                    if (reader.NodeType == XmlNodeType.EndElement)
                    {
                        if (reader.Name == "category") { isCategorySubelement = false; }
                        else if (reader.Name == "name") { isTitleSubelement = false; }
                        else if (reader.Name == "datatype") { isDatatypeSubelement = false; }
                        else if (reader.Name == "description") { isDescriptionSubelement = false; }
                        else if (reader.Name == "key") { isKeySubelement = false; }
                        else if (reader.Name == "library") { isLibraryElement = false; }
                        else if (reader.Name == "prereq")
                        {
                            // Array.Resize allocates a new array when prereqs is null, so the
                            // first prereq gives length 1, the second length 2, and so on. The
                            // prereqTypes gathered from nested datatype text go into the new
                            // Prereq and are then cleared for the next one.
                            Array.Resize(ref prereqs, (prereqs == null ? 0 : prereqs.Length) + 1);
                            prereqs[prereqs.Length - 1] = new Prereq(optional, exclusiveReceiver, prereqTypes);
                            prereqTypes = null;
                            isPrereqSubelement = false;
                        }
                        else if (reader.Name == "product")
                        {
                            // datatype holds the text of the product's nested datatype element, or
                            // null if there was none; it is cleared so the next product starts
                            // empty.
                            product = new Product(datatype, isMulticaster);
                            datatype = null;
                            isProductSubelement = false;
                        }
                        else if (reader.Name == "node")
                        {
                            isNodeElement = false;

                            // A node whose key the CopyProtection object rejects is dropped
                            // without any message; accepted nodes keep their file order in
                            // nodeList.
                            if (copyProtection.HasValidKey(hashKey))
                            {
                                Node node = new Node(hashKey, category, title, null, prereqs, product, 
                                    description, null, null, null);
                                nodeList.Append(node);
                            }
                            // Clearing here, as well as at the node's start, keeps this node's
                            // prereqs out of the next node.
                            prereqs = null;
                        }
                        else 
                        {
                            // Any other closing tag is logged, and parsing continues.
                            PDebug.Err("NodeLibrary", "Unknown tag: " + reader.Name);
                        }
                    }
                    else if (reader.NodeType == XmlNodeType.Text)
                    {
                        // The name element serves as both library name and node title: outside a
                        // node its text sets the library name, and inside a node the title branch
                        // below takes it.
                        if (isLibraryElement && !isNodeElement
                            && !isDatatypeSubelement && isTitleSubelement != false)
                        {
                            name = reader.Value;
                            continue;
                        }
                        if (isLibraryElement && isNodeElement != false && isCategorySubelement != false)
                        {
                            category = reader.Value;
                            continue;
                        }
                        if (isLibraryElement && isNodeElement != false && isTitleSubelement != false)
                        {
                            title = reader.Value;
                            continue;
                        }
                        if (isLibraryElement && isNodeElement != false && isDescriptionSubelement != false)
                        {
                            description = reader.Value;
                            continue;
                        }
                        if (isLibraryElement && isNodeElement != false && isKeySubelement != false)
                        {
                            hashKey = reader.Value;
                            continue;
                        }

                        // Text inside both a datatype and a key element, outside any node, is
                        // appended to the global datatype list. Because the file is read in one
                        // pass, these entries must come before any node that uses them.
                        if (isLibraryElement && !isNodeElement
                            && isDatatypeSubelement != false && isKeySubelement != false)
                        {
                            Array.Resize(ref prereqTypesLibrary, (prereqTypesLibrary == null ? 0 : prereqTypesLibrary.Length) + 1);
                            prereqTypesLibrary[prereqTypesLibrary.Length - 1] = reader.Value;
                            continue;
                        }

                        if (isLibraryElement && isNodeElement != false
                            && isPrereqSubelement != false && isDatatypeSubelement != false)
                        {
                            string prereqDatatype = reader.Value;
                            // A prereq datatype that is not yet in the global list aborts the load
                            // with an exception. The match is exact and case-sensitive: with a
                            // global list of "A" and "B", prereq text "b" throws.
                            if (!IsInStringArray(prereqTypesLibrary, prereqDatatype))
                            {
                                throw PDebug.Ex(this, @"prereq datatype '" + prereqDatatype + "' is not in global datatypes list");
                            }
                            Array.Resize(ref prereqTypes, (prereqTypes == null ? 0 : prereqTypes.Length) + 1);
                            prereqTypes[prereqTypes.Length - 1] = prereqDatatype;
                            continue;
                        }


                        // Text that matched none of the branches above is kept only when library,
                        // node, product and datatype elements are all open; any other stray text
                        // is ignored.
                        if (isLibraryElement)
                        {
                            if (isNodeElement)
                            {
                                if (isProductSubelement)
                                {
                                    if (isDatatypeSubelement)
                                    {
                                        // Product datatypes are checked against the same global
                                        // list as prereq datatypes, with the same ordering
                                        // requirement.
                                        string productDatatype = reader.Value;
                                        if (!IsInStringArray(prereqTypesLibrary, productDatatype))
                                        {
                                            throw PDebug.Ex(this, @"product datatype '" + productDatatype + "' is not in global datatypes list");
                                        }
                                        datatype = productDatatype;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            }
            finally
            {
                reader.Close();
            }
            return null;
        }


        /// <summary>
        /// Returns false for a null or empty array, so any lookup made before the global list has
        /// entries fails.
        /// </summary>
        private bool IsInStringArray(string[] stringArray, string probe)
        {
            if (stringArray == null || stringArray.Length == 0) { return false; }

            for (int i = 0; i < stringArray.Length; i++)
            {
                if (stringArray[i] == probe) { return true; }
            }
            return false;
        }

        #endregion Public methods

        #region Private members
 
        /// <summary>
        /// Stays null until LoadFromFile passes its root check.
        /// </summary>
        private NodeList nodeList;
        private string name;
        private CopyProtection copyProtection;
        #endregion Private members
    }
}
