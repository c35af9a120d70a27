// NodeLayoutInfo.cs
// ============================================================================

using System.Xml.Serialization;
using System.Xml;
using System;
using System.IO;

namespace ZenbeLor.Mobius.Logic {

  /// <summary>Layout information for GUI.</summary>
  public class NodeLayoutInfo {

    /// <summary>
    /// Set only by the constructors; SaveToStream does not write it and ReadFromXml does not read
    /// it, so a layout loaded from XML keeps its constructor's value, true by default.
    /// </summary>
    private readonly bool resizable = true;

    // x, y coord of upper left of window
    // for mdi.. store along with the protocol
    public int X = 10;
    /// <summary>
    /// X, Y, Height and Width default to 10, 10, 200 and 200 and are overwritten by the full
    /// constructor or by ReadFromXml.
    /// </summary>
    public int Y = 10;

    public int Height = 200;
    public int Width = 200;

    // defines the tab page that contains the node, only used on windows gui
    private int tabPageIndex = -1; // invalid until acutal entry in the GUImode table

    #region Constructors

    public NodeLayoutInfo(bool resizable,
      int xLocation,
      int yLocation,
      int height,
      int width,
      int tabPageIndex) {

      this.resizable = resizable;

      X = xLocation;
      Y = yLocation;

      Height = height;
      Width = width;
      this.tabPageIndex = tabPageIndex;
    }

    public NodeLayoutInfo() {
    }

    public NodeLayoutInfo(NodeLayoutInfo nli) {
      // A null source leaves every default in place: resizable true, position 10,10, size 200 by
      // 200 and tab page index -1.
      if (nli == null) {
        return;
      }

      this.resizable = nli.resizable;

      this.X = nli.X;
      this.Y = nli.Y;

      this.Height = nli.Height;
      this.Width = nli.Width;

      this.tabPageIndex = nli.tabPageIndex;
    }

    #endregion

    #region Public Properties

    public int TabPageIndex {
      get { return tabPageIndex; }
      set { tabPageIndex = value; }
    }

    public bool IsResizable {
      get { return resizable; }
    }
    #endregion
    
    public void SaveToStream(StreamWriter sw) {
      // Writes exactly the five child elements that ReadFromXml recognises; each integer is
      // written with its default ToString.
      sw.WriteLine("            <node_layout_info>");
      sw.WriteLine("                <x>" + X + "</x>");
      sw.WriteLine("                <y>" + Y + "</y>");
      sw.WriteLine("                <height>" + Height + "</height>");
      sw.WriteLine("                <width>" + Width + "</width>");
      sw.WriteLine("                <tab_page_index>" + tabPageIndex + "</tab_page_index>");
      sw.WriteLine("            </node_layout_info>");
    }

    public void ReadFromXml(XmlTextReader tr) {
      // Each flag is true between an element's start and end tags, so the text node in between is
      // stored in the matching field.
      bool inX = false, inY = false, inHeight = false, inWidth = false, inTabPageIndex = false;

      // Reads until </node_layout_info> or the end of the input. Unknown elements are ignored, and
      // a missing element leaves its field at its current value.
      while (tr.Read()) {
        if (tr.NodeType == XmlNodeType.Element || tr.NodeType == XmlNodeType.EndElement || tr.NodeType == XmlNodeType.Text) {
          if (tr.NodeType == XmlNodeType.Element) {
            if (tr.Name == "x") {
              inX = true;
            }
            else if (tr.Name == "y") {
              inY = true;
            }
            else if (tr.Name == "height") {
              inHeight = true;
            }
            else if (tr.Name == "width") {
              inWidth = true;
            }
            else if (tr.Name == "tab_page_index") {
              inTabPageIndex = true;
            }
          }
          if (tr.NodeType == XmlNodeType.EndElement) {
            if (tr.Name == "x") {
              inX = false;
            }
            else if (tr.Name == "y") {
              inY = false;
            }
            else if (tr.Name == "height") {
              inHeight = false;
            }
            else if (tr.Name == "width") {
              inWidth = false;
            }
            else if (tr.Name == "tab_page_index") {
              inTabPageIndex = false;
            }
            else if (tr.Name == "node_layout_info") {
              return; // Done with this layout info
            }
          }
          if (tr.NodeType == XmlNodeType.Text) {
            if (inHeight) {
              // Convert.ToInt32 throws FormatException on text that is not an integer, such as
              // "12.5".
              Height = Convert.ToInt32(tr.Value);
            }
            if (inWidth) {
              Width = Convert.ToInt32(tr.Value);
            }
            if (inX) {
              X = Convert.ToInt32(tr.Value);
            }
            if (inY) {
              Y = Convert.ToInt32(tr.Value);
            }
            if (inTabPageIndex) {
              tabPageIndex = Convert.ToInt32(tr.Value);
            }            
          }
        }
      }
    }
  }
}
