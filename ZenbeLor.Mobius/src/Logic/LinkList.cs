/*
 * Holds the links between nodes in an array that is replaced whenever a link is appended, inserted
 * or deleted. Each link names a producer node, a receiver node and a datatype. Clone copies every
 * link, and FindAndReplaceNodes repoints links from one node to another by comparing IDs.
 * SaveToStream writes each link as a producer ID, a receiver ID and a datatype inside a link_list
 * element. Indexes here are unsigned, so a negative position cannot be passed at all.
 */
using System;
using System.IO;

namespace ZenbeLor.Mobius.Logic
{
    [Serializable()]
    public class LinkList : ICloneable
    {
        //-----Member variables-----

        Link[] links;


        //-----Methods-----

        /// <summary>
        /// Make a copy of the link list
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            LinkList linkList = new LinkList();

            // Copy the members
            if (links != null)
            {
                // Each Link is cloned so the copy can be repointed without touching this list. A
                // null source gives an empty array rather than null, unlike NodeList.Clone.
                linkList.links = new Link[links.Length];
                for (int ii = 0; ii < links.Length; ii++)
                    linkList.links[ii] = (Link)links[ii].Clone();
            }
            else
            {
                linkList.links = new Link[0];
            }


            return linkList;
        }


        //-----Methods-----

        /// <summary>
        /// Find and replace one node with another (replacement)
        /// </summary>
        /// <param name="target"></param>
        /// <param name="replacement"></param>
        public void FindAndReplaceNodes(Node target, Node replacement)
        {
            if (links == null)
                return;

            // Find and replace
            for (int ii = 0; ii < links.Length; ii++)
            {
                // Matching is by ID, so target may be a different object that carries the same ID,
                // and a link from target to itself has both ends replaced. target and both nodes
                // of every link must be non-null.
                if (links[ii].ProducerNode.Id == target.Id)
                    links[ii].ProducerNode = replacement;

                if (links[ii].ReceiverNode.Id == target.Id)
                    links[ii].ReceiverNode = replacement;
            }
        }


        /// <summary>
        /// Save all the links as XML
        /// </summary>
        /// <param name="sw"></param>		
        public void SaveToStream(StreamWriter sw)
        {
            if (sw == null)
                return;

            sw.WriteLine("    <link_list>");
            if (links != null)
                for (uint i = 0; i < links.Length; i++)
                {
                    sw.WriteLine("        <link>");
                    // Only the IDs of the two nodes are written, not any of their other data.
                    sw.WriteLine("            <producer_id>" + links[i].ProducerNode.Id + "</producer_id>");
                    sw.WriteLine("            <receiver_id>" + links[i].ReceiverNode.Id + "</receiver_id>");
                    sw.WriteLine("            <datatype>" + links[i].DataType + "</datatype>");
                    sw.WriteLine("        </link>");
                }
            sw.WriteLine("    </link_list>\n");
        }

        //-----Properties-----

        /// <summary>
        /// Read-only.
        /// </summary>
        public Link[] Links
        {
            get
            {
                // Returns the internal array, which is null before the first append.
                return links;
            }
        }


        //-----Methods-----

        /// <summary>
        /// Append to the end of the list.
        /// This allocates more memory each time.
        /// </summary>
        /// <param name="link"></param>
        public void Append(Link link)
        {
            if (link == null)
                return;

            // When links is null, Array.Resize creates a one-element array; otherwise every append
            // copies the whole array.
            Array.Resize<Link>(ref links, (links == null ? 0 : links.Length) + 1);

            links[links.Length - 1] = link;
        }

        public int Length
        {
            get
            {
                // This variable may be null on startup
                if (links != null)
                    return links.Length;

                return 0;
            }
        }

        /// <summary>
        /// Insert a new link in the array
        /// </summary>
        public void InsertAtIndex(uint index, Link link)
        {
            if (link == null)
                return;
            if (this.Length == 0)	// No links to insert into
                return;
            // Length is checked for zero first, so Length - 1 is never -1 here. The index must
            // name an existing link.
            if (index > this.Length - 1)		// Out of range
                return;

            Link[] newList = new Link[this.Length + 1];

            uint ii = 0;
            // Example: [L0,L1] with index 0 and link X becomes [X,L0,L1].
            for (uint j = 0; j < index; j++)
                newList[ii++] = links[j];
            newList[ii++] = link;
            for (uint j = index; j < this.Length; j++)
                newList[ii++] = links[j];

            links = newList;
        }

        /// <summary>
        /// Insert a new link in the array
        /// </summary>
        public void InsertAfterIndex(uint index, Link link)
        {
            if (link == null)
                return;
            if (this.Length == 0)	// No links to insert into
                return;
            if (index > this.Length - 1)		// Out of range
                return;

            Link[] newList = new Link[this.Length + 1];

            uint ii = 0;
            // Example: [L0,L1] with index 1 and link X becomes [L0,L1,X].
            for (uint j = 0; j <= index; j++)
                newList[ii++] = links[j];
            newList[ii++] = link;
            for (uint j = index + 1; j < this.Length; j++)
                newList[ii++] = links[j];

            links = newList;
        }

        /// <summary>
        /// Delete a link in the array
        /// </summary>
        public void DeleteAtIndex(uint index)
        {
            if (this.Length == 0)	// No links to delete
                return;
            if (index > this.Length - 1)		// Out of range
                return;

            // Deleting the only link leaves an empty array, and Length then reads zero.
            Link[] newList = new Link[this.Length - 1];

            uint ii = 0;
            for (uint j = 0; j < index; j++)
                newList[ii++] = links[j];
            for (uint j = index + 1; j < this.Length; j++)
                newList[ii++] = links[j];

            links = newList;
        }

        /// <summary>
        /// Print out the link list on the console
        /// </summary>
        public void PrintOnConsole()
        {
            Console.WriteLine("\n===== LinkList =====");

            if (this.Length == 0)
            {
                Console.WriteLine("\nEmpty");
                return;
            }

            for (int ii = 0; ii < links.Length; ii++)
            {
                Console.WriteLine("\n--- Link: {0} ---", ii);
                links[ii].PrintOnConsole();
            }
        }


    }
}
