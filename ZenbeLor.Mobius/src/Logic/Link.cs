/*
 * Connects a producer node to a receiver node for one named data type. The two node ends can be
 * changed after construction, but the data type cannot. Clone makes a new Link that points at the
 * same two Node objects.
 */
using System;
using System.Xml.Serialization;

using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic {
  // ========================================================================
  // Class: Link
  public class Link : ICloneable {

      public object Clone() {
          // Only the references are copied, so the clone and the original share the same producer
          // and receiver nodes.
          return new Link(producerNode, receiverNode, dataType);
      }

      public string DataType {
          get { return dataType; }
      }

      public Node ProducerNode {
          get { return producerNode; }
          // A link can be moved to other nodes through these setters; the data type stays fixed.
          set { producerNode = value; }
      }

      public Node ReceiverNode {
          get { return receiverNode; }
          set { receiverNode = value; }
      }

    private Node producerNode = null;
    private Node receiverNode = null;
    private string dataType = null;

    public Link(Node   producerNode, 
                Node   receiverNode, 
                string dataType) {
      this.producerNode = producerNode;
      this.receiverNode = receiverNode;
      this.dataType     = dataType;
    }

    // ----------------------------------------------------------------------
    // Method: PrintOnConsole
    public void PrintOnConsole() {
      PDebug.Tag(this, "Not implemented");
    }

  }
}
