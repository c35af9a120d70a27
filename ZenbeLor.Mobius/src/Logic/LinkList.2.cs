using System;

namespace ZenbeLor.Mobius.Logic {
 public class LinkList : ICloneable {

    //
    // LinkList is an object that maintains the list of ProcessingNetwork Links (or Connections) between
    // ProcessingNodes. Each Link in this list represents a connection between a specific Producer node
    // (e.g. 'Amplifier') and a specific Receiver node (e.g. 'Graphic Display'). In other words, 
    // consider a chain of nodes in a ProcessingNetwork as follows:
    // 
    // Amplifier > Filter Spike Data > Extract Spikes > Graphic Display
    // 
    // In this example, the links in the LinkList reflect which nodes are connected through each link.
    // Since we have 4 nodes in our sample chain, the LinkList will house 3 links. The first link
    // would indicate:
    //
    // Producer Node: "Amplifier", Receiver Node: "Filter Spike Data", 
    //
    // This means that the first connection (link #0) in the LinkList involves the Amplifier
    // node Producing data that its attached Receiver node, Filter Spike Data, consumes. 
    //
    // Each node in a ProcessingNetwork must possess a unique identifier to facilitate
    // the construction of the LinkList and its Links. At run time, when the data is ready
    // to proceed to the next node in the network, each receiver node must be able to
    // reference the producer node, from whom it receives the data.
    //

    private Link[] links;

    #region ICloneable implementation

    public object Clone() {
       // Deep Copy.

       LinkList linkListCopy = new LinkList();

       if( links != null ) {
          linkListCopy.links = new Link[ links.Length ];
          for( int i = 0; i < links.Length; i++ )
             linkListCopy.links[ i ] = (Link)links[ i ].Clone();
       }
       else {
          linkListCopy.links = new Link[ 0 ];
       }

       return linkListCopy;
    }

    #endregion

    #region ReplaceNodes methods

    /// <summary>
    /// Replaces the original ProcessingNode with a new one in every link that
    /// uses it as its Producer or Receiver node.
    /// </summary>
    public void FindAndReplaceNodes(Node target, Node replacement) {
       if( links == null ) return;
 
       for( int i = 0; i < links.Length; i++ ) {
          if( links[ i ].ProducerNode.Id == target.Id )
             links[ i ].ProducerNode = replacement;

          if( links[ i ].ReceiverNode.Id == target.Id )
             links[ i ].ReceiverNode = replacement;
       }
    }

    #endregion

    public void SaveToStream( System.IO.StreamWriter sw ) {
       if( sw == null ) return;

       sw.WriteLine( "    <link_list>" );

       // The link list, which identifies connections (deltas) between nodes, will
       // be 0-length if the node chain is not connected yet. 
       if( links != null ) {
          for( uint i = 0; i < links.Length; i++ ) {
             sw.WriteLine( "        <link>" );
             sw.WriteLine( "            <producer_id>" + links[ i ].ProducerNode.Id + "</producer_id>" );
             sw.WriteLine( "            <receiver_id>" + links[ i ].ReceiverNode.Id + "</receiver_id>" );
             sw.WriteLine( "            <datatype>" + links[ i ].DataType + "</datatype>" );
             sw.WriteLine( "        </link>" );
          }
       }

       sw.WriteLine( "    </link_list>\n" );
    }

    #region Access Properties

    public Link[] Links {
       get { return links; }
    }

    #endregion

    #region Methods for modifying the link list

    #region Append method

    public void Append( Link link ) {
       if( link == null ) return;

       Array.Resize<Link>( ref links, ( links == null ? 0 : links.Length ) + 1 );
       links[ links.Length - 1 ] = link;
    }

    #endregion
   
    #region Length property

    public int Length {
       get { return ( links != null ) ? links.Length : 0; }
    }

    #endregion

    #region InsertAtIndex method
    /// <summary>
    /// Inserts the Link into the list at the indicated index, which should already
    /// exist in the LinkList. To insert at the head or tail of the list, use Append
    /// or similar anchoring method.
    /// </summary>

    public void InsertAtIndex( uint index, Link link ) {
       if( link == null ) return;
       if( Length == 0 ) return;
       if( index > ( Length - 1 ) ) return;

       Link[] newLinks = new Link[ Length + 1 ];

       uint j = 0;

       for( uint i = 0; i < index; i++ )
          newLinks[ j++ ] = links[ i ];
       
       newLinks[ j++ ] = link;
       
       for( uint i = index; i < Length; i++ )
          newLinks[ j++ ] = links[ i ];
       
       links = newLinks;
    }
    #endregion

    #region InsertAfterIndex method

    /// <summary>
    /// Inserts a link into the list, following the link at the specified index.
    /// </summary>
    public void InsertAfterIndex( uint index, Link link ) {
       if( link == null ) return;
       if( Length == 0 ) return;
       if( index > ( Length - 1 ) ) return;

       Link[] newLinks = new Link[ Length + 1 ];

       uint j = 0;

       for( uint i = 0; i <= index; i++ )
          newLinks[ j++ ] = links[ i ];

       newLinks[ j++ ] = link;

       for( uint i = index + 1; i < Length; i++ )
          newLinks[ j++ ] = links[ i ];

       links = newLinks;
    }

    #endregion

    #region DeleteAtIndex method
    /// <summary>
    /// Deletes a Link from the list at the specified index.
    /// </summary>

    public void DeleteAtIndex( uint index ) {
       if( Length == 0 ) return;
       if( index > ( Length - 1 ) ) return;

       Link[] newLinks = new Link[ Length - 1 ];

       uint j = 0;

       for( uint i = 0; i < index; i++ )
          newLinks[ j++ ] = links[ i ];

       for( uint i = index + 1; i < Length; i++ )
          newLinks[ j++ ] = links[ i ];

       links = newLinks;
    }
    #endregion

    #endregion
   
    #region Debugging

    public void PrintOnConsole() {
       System.Console.WriteLine( "\n===== LinkList =====" );

       if( Length <= 0 ) { System.Console.WriteLine( "\nEmpty" ); return; }

       for( int i = 0; i < links.Length; i++ ) {
          System.Console.WriteLine( "\n--- Link: {0} ---", i );
          links[ i ].PrintOnConsole();
       }
    }
    #endregion

    // end of class
 }

}
