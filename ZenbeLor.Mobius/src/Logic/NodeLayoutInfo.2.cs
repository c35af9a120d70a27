/*
 * Holds a node's on-screen position, size, tab page index and resizable flag, starting from 10,
 * 10, 200 by 200 and a tab index of -1. SaveToStream writes the numeric values as indented XML
 * elements inside a node_layout_info element, and ReadFromXml reads the same elements back until
 * that element's closing tag. The resizable flag is neither written nor read, so a reloaded layout
 * keeps whatever value its constructor gave it. Position and size are public fields that any
 * caller can change at any time.
 */
using System;
using System.IO;
using System.Xml;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// Contains the layout for this node in its containing window in the upper half of the 
    /// screen. This should be stored with settings so that each time a *.sav experiment
    /// config file is loaded, the nodes revert to the saved layout.
    /// NOTE: This class is not thread-safe.
    /// </summary>
    //++++++++++++++++++++++++++++++++++++++++++++++++++
    //
    //++++++++++++++++++++++++++++++++++++++++++++++++++
    public class NodeLayoutInfo
    {
        /// <summary>
        /// Readonly, so it can change only in a constructor; nothing else can make a node resizable
        /// or fixed after creation.
        /// </summary>
        readonly bool resizable = true;

        public int X = 10;
        public int Y = 10;

        public int Height = 200;

        public int Width = 200;

        /// <summary>
        /// Stays at -1 until a constructor, TabPageIndex or ReadFromXml sets it.
        /// </summary>
        int tabPageIndex = -1;

        //++++++++++++++++++++++++++++++++++++++++++++++++++
        //
        //++++++++++++++++++++++++++++++++++++++++++++++++++

        /// CONSTRUCTORS
        public NodeLayoutInfo(bool resizable, int xLocation, int yLocation, int height, int width, int tabPageIndex)
        {
            // Note the parameter order: height comes before width, so callers swapping them get a
            // transposed size without any error.
            this.resizable = resizable;
            this.X = xLocation;
            this.Y = yLocation;
            this.Height = height;
            this.Width = width;
            this.tabPageIndex = tabPageIndex;
        }

        public NodeLayoutInfo()
        {
        }
        
        public NodeLayoutInfo(NodeLayoutInfo nli)
        {
            // A null source leaves every default in place: resizable, 10, 10, 200, 200 and -1.
            if (nli == null) return;
            resizable = nli.resizable;
            X = nli.X;
            Y = nli.Y;
            Height = nli.Height;
            Width = nli.Width;
            tabPageIndex = nli.tabPageIndex;
        }

        
        /// Index of tab page in the container window.
        public int TabPageIndex { get { return tabPageIndex; } set { tabPageIndex = value; } }

        public bool IsResizable { get { return resizable; } }

        //+++++++++++++++++++++++++++++++++++++++++++++++++++

        #region XML_RW
        /// <summary>
        /// Save all of these settings to a stream. Presently uses XML to structure the document
        /// </summary>
        /// <param name="sw"></param>
        public void SaveToStream(StreamWriter sw)
        {
            // Only integers go between the tags, so nothing needs XML escaping; the caller must
            // write whatever encloses this block so that it forms a valid document.
            sw.WriteLine("            <node_layout_info>");

            sw.WriteLine("                <x>" + X + "</x>");
            sw.WriteLine("                <y>" + Y + "</y>");
            sw.WriteLine("                <height>" + Height + "</height>");
            sw.WriteLine("                <width>" + Width + "</width>");
            sw.WriteLine("                <tab_page_index>" + tabPageIndex + "</tab_page_index>");

            sw.WriteLine("            </node_layout_info>");
        }

        /// <summary>
        /// Read the settings relating to these items from the stream passed in.
        /// </summary>
        /// <param name="tr"></param>
        public void ReadFromXml(XmlTextReader tr)
        {            
            // Each flag is set on its element's start tag and cleared on its end tag, so a text
            // node is assigned only to the element it sits inside.
            bool readX = false;
            bool readY = false;
            bool readHeight = false;
            bool readWidth = false;
            bool readTabPageIndex = false;

            while (tr.Read())
            {
                // Whitespace, comments and other node types are skipped, as is text inside
                // elements this method does not know.
                if (tr.NodeType == XmlNodeType.Element || tr.NodeType == XmlNodeType.EndElement || tr.NodeType == XmlNodeType.Text)
                {
                    if (tr.NodeType == XmlNodeType.Element)
                    {
                        if (tr.Name == "x")
                        {
                            readX = true;
                        }
                        else if (tr.Name == "y")
                        {
                            readY = true;
                        }
                        else if (tr.Name == "height")
                        {
                            readHeight = true;
                        }
                        else if (tr.Name == "width")
                        {
                            readWidth = true;
                        }
                        else if (tr.Name == "tab_page_index")
                        {
                            readTabPageIndex = true;
                        }
                    }
                    if (tr.NodeType == XmlNodeType.EndElement)
                    {
                        if (tr.Name == "x")
                        {
                            readX = false;
                        }
                        else if (tr.Name == "y")
                        {
                            readY = false;
                        }
                        else if (tr.Name == "height")
                        {
                            readHeight = false;
                        }
                        else if (tr.Name == "width")
                        {
                            readWidth = false;
                        }
                        else if (tr.Name == "tab_page_index")
                        {
                            readTabPageIndex = false;
                        }
                        else if (tr.Name == "node_layout_info")
                        {
                            // Returning here leaves the reader just past this node's block so the
                            // caller can go on reading; without this closing tag the loop reads to
                            // the end of the input.
                            return;
                        }
                    }
                    if (tr.NodeType == XmlNodeType.Text)
                    {
                        if (readHeight)
                        {
                            // For example, <width>350</width> sets readWidth, the text "350" sets
                            // Width to 350, and the end tag clears the flag. Non-numeric text or a
                            // value beyond the int range makes Convert.ToInt32 throw, keeping any
                            // fields already read; elements that are absent keep their current
                            // values.
                            Height = Convert.ToInt32(tr.Value);
                        }
                        if (readWidth)
                        {
                            Width = Convert.ToInt32(tr.Value);
                        }
                        if (readX)
                        {
                            X = Convert.ToInt32(tr.Value);
                        }
                        if (readY)
                        {
                            Y = Convert.ToInt32(tr.Value);
                        }
                        if (readTabPageIndex)
                        {
                            tabPageIndex = Convert.ToInt32(tr.Value);
                        }                    
                    }
                }
            }
        }

        #endregion

    }
}
