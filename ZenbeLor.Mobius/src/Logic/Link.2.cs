using System;
using ZenbeLor.Tools.Diagnostics;


namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// Represents a connection between two nodes. At these nodes, 
    /// data may only pass in one direction along this link. 
    /// Maintains information on its producer and receiver nodes,
    /// the type of data passing across
    /// (But does not perform the actual passing across; this job
    /// is done by each node)
    /// </summary>
    //++++++++++++++++++++++++++++++++++++++++++++++++++
    //
    //++++++++++++++++++++++++++++++++++++++++++++++++++
    public class Link : ICloneable
    {

        private Node producerNode;

        private Node receiverNode;


        private string dataType;
        /// <summary>
        /// STRING: description of the type of data that's going to be exchanged with this link
        /// This is how linked nodes must decide if they are able to be linked or not. For example,
        /// an output node that produces short-int voltages cannot be linked into the
        /// results-storage node that accepts floats as its input, while the
        /// averaging output node can.
        /// </summary>
        public string DataType
        {
            get { return dataType; }
        }


        public object Clone()
        {
            Link nLink = new Link(producerNode, receiverNode, dataType);
            return nLink;
        }

        //++++++++++++++++++++++++++++++++
        //
        //++++++++++++++++++++++++++++++++
        #region Properties

        //+++++++++++++++++++++++++++++++++
        /// <summary>
        /// This is the producer node passing
        /// this link to the receiver node
        /// </summary>
        public Node ProducerNode
        {
            get { return producerNode; }
            set { producerNode = value; }
        }


        //+++++++++++++++++++++++++++++++++
        /// <summary>
        /// This is the receiver node accepting
        /// this link from producer node
        /// </summary>
        public Node ReceiverNode
        {
            get { return receiverNode; }
            set { receiverNode = value; }
        }

        #endregion


        /// <summary>
        /// Class constructor.
        /// Creates a link between two nodes and
        /// identifies the datatype passing through
        /// this link
        /// </summary>
        //++++++++++++++++++++++++++++++++++++++++
        //
        //++++++++++++++++++++++++++++++++++++++++
        public Link(Node producerNode, Node receiverNode, string dataType)
        {
            this.producerNode = producerNode;
            this.receiverNode = receiverNode;
            this.dataType = dataType;
        }


        /// <summary>
        /// 
        /// </summary>
        public void PrintOnConsole()
        {
            PDebug.Tag(this, "Not implemented");
            return;
        }

    }

}
