/*
 * Describes one node by its key, id, category, names, prerequisite array and optional product,
 * together with layout info and a logic object. Library nodes come from the full constructor.
 * Instance nodes come from CreateFromLibraryWithId, which copies a library node and then gives the
 * copy an id. The full constructor, the copy constructor and Clone each build new Prereq, Product
 * and NodeLayoutInfo objects, but they share nodeLogic by reference. Prerequisite queries scan the
 * array in order and treat a null array as having no prerequisites. MarkPrereqAsMet and
 * MarkPrereqAsUnmet change only the first matching entry.
 */
using System;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// Support cloning, which creates a new instance of a class with the same value as an existing instance. (MSDN)
    /// </summary>
    public class Node : ICloneable
    {
        /// <summary>
        /// Each alias shares the value of its base state, so ManualMode == Switching == Selected is
        /// true. A switch statement cannot list an alias and its base as separate case labels,
        /// because the compiler rejects duplicate case values.
        /// </summary>
        public enum State
        {
            Selected = 0,
            Producer,
            Receiver,
            None,
            // Names the main window and the node GUIs use for the same states.
            ManualMode = Selected,
            Switching = Selected,
            FollowingSwitch = Producer,
            PrecedingSwitch = Receiver,
            Inactive = None
        };

        private string category;

        private string name;

        private string customName;

        private string description;

        private string key;

        private string id;

        private Prereq[] prereqs;

        private Product product;

        private NodeLayoutInfo layoutInfo;

        private BaseNodeLogic nodeLogic;          

        public Node()
        { }

        //create LIBRARY (NOT INSTANCE) node
        public Node(string key, string category, string name, string customName, Prereq[] prereqs,
            Product product, string description, NodeLayoutInfo nli, BaseNodeLogic nodeLogic, string id)
        {
            // The key is the only argument that is checked, and a null or empty key throws
            // whatever PDebug.Ex returns. A null id, name or description is accepted as is.
            if ((key == null) || (key.Length == 0))
                throw PDebug.Ex("Node", "The 'key' string can't be null or empty");

            this.key = key;
            this.id = id;
            this.category = category;
            this.name = name;
            this.customName = customName;

            // A null array is kept as null, and every prerequisite query then answers as if the
            // node had none. Each entry is rebuilt as a new Prereq from the caller's entry, so
            // this node does not hold the caller's Prereq objects.
            if (prereqs == null)
                this.prereqs = null; // No prereqs
            else
            {
                this.prereqs = new Prereq[prereqs.Length];
                for (int i = 0; (i < prereqs.Length); ++i)
                    this.prereqs[i] = new Prereq(prereqs[i]);
            }

            if (product != null)
                this.product = new Product(product);
            else
                this.product = null;

            this.description = description;
            this.layoutInfo = (nli == null) ? null : new NodeLayoutInfo(nli);
            // The logic object is stored by reference, so the copy constructor, Clone and
            // CreateFromLibraryWithId all pass on this same object.
            this.nodeLogic = nodeLogic;
        }

        //copy constructor
        public Node(Node n)
        {
            if (n == null)
                throw PDebug.Ex("Node", "Copy constructor received null object");

            this.key = n.key;
            // The id is cleared here; CreateFromLibraryWithId assigns the instance id right after
            // this constructor runs.
            this.id = null;
            this.category = n.category;
            this.name = n.name;

            if (n.prereqs == null)
                this.prereqs = null; // No prereqs
            else
            {
                this.prereqs = new Prereq[n.prereqs.Length];

                for (int i = 0; (i < n.prereqs.Length); ++i)
                    this.prereqs[i] = new Prereq(n.prereqs[i]);
            }

            if (n.product == null)
                this.product = null; // No product
            else
                this.product = new Product(n.product);

            this.description = n.description;
            this.layoutInfo = (n.layoutInfo == null) ? null : new NodeLayoutInfo(n.layoutInfo);
            this.nodeLogic = n.nodeLogic;
        }

        public object Clone()
        {
            // Unlike the copy constructor, Clone keeps both the id and the custom name.
            Node newNode = new Node();
            newNode.key = this.key;
            newNode.id = Id;
            newNode.category = this.category;
            newNode.name = this.name;
            newNode.customName = this.customName;

            if (this.prereqs == null)
                newNode.prereqs = null; // No prereqs
            else
            {
                newNode.prereqs = new Prereq[this.prereqs.Length];
                for (int i = 0; (i < this.prereqs.Length); ++i)
                    newNode.prereqs[i] = new Prereq(this.prereqs[i]);
            }

            if (this.product == null)
                newNode.product = null; // No product
            else
                newNode.product = new Product(this.product);

            newNode.description = this.description;
            newNode.layoutInfo = (this.layoutInfo == null) ? null : new NodeLayoutInfo(this.layoutInfo);
            newNode.nodeLogic = this.nodeLogic;

            return newNode;
        }

        //create INSTANCE node
        public static Node CreateFromLibraryWithId(Node libraryNode, string id)
        {
            // A null libraryNode makes the copy constructor throw before any id is assigned.
            Node instanceNode = new Node(libraryNode);
            instanceNode.id = id;

            return instanceNode;
        }

        public void SetNodeLayoutInfo(bool isResizable, int xLocation, int yLocation, int height, int width, int tabPageIndex)
        {
            layoutInfo = new NodeLayoutInfo(isResizable, xLocation, yLocation, height, width, tabPageIndex);
        }

        public NodeLayoutInfo LayoutInfo
        {
            get { return layoutInfo; }
            set { layoutInfo = value; }
        }


        /// <summary>
        /// Returns true at the first unmet entry, whether it is optional or required.
        /// </summary>
        public bool HasUnmetPrereqs
        {
            get
            {
                if (prereqs == null)
                    return false;

                for (int i = 0; (i < prereqs.Length); ++i)
                    if (!prereqs[i].IsMet)
                        return true;

                return false;
            }
        }

        /// <summary>
        /// Optional entries are skipped. For example, a node whose only unmet prerequisite is
        /// optional gives true from HasUnmetPrereqs and false here.
        /// </summary>
        public bool HasUnmetRequiredPrereqs
        {
            get
            {
                if (prereqs == null)
                    return false;

                for (int i = 0; (i < prereqs.Length); ++i)
                    if (!prereqs[i].IsMet && !prereqs[i].IsOptional)
                        return true;

                return false;
            }
        }

        public void MarkProductAsUsed()
        {
            if (product == null)
                return;

            product.MarkUsed();
        }

        public void MarkProductAsUnused(string productName)
        {
            if (product == null)
                return;

            product.MarkUnused();
        }

        public string Category
        {
            get { return category; }
        }

        public string Name
        {
            get { return name; }
        }

        public string CustomName
        {
            get { return customName; }
            set { customName = value; }
        }

        /// <summary>
        /// A name of "Filter" with custom name "A" gives "Filter - A"; a null or empty custom name
        /// gives just "Filter".
        /// </summary>
        public string FullName
        {
            get
            {
                if (String.IsNullOrEmpty(customName))
                    return name;
                return String.Format("{0} - {1}", name, customName);
            }
        }

        /// <summary>
        /// Returns the stored array itself, so a caller who changes its entries changes this node's
        /// prerequisites.
        /// </summary>
        public Prereq[] Prereqs
        {
            get { return prereqs; }
        }

        public Product Product
        {
            get { return product; }
        }

        public string Description
        {
            get { return description; }
        }

        public string Key
        {
            get { return key; }
        }

        public string Id
        {
            get { return id; }
        }

        /// <summary>
        /// Returns null rather than an empty array when there are no prerequisites or all of them
        /// are met. Array.Resize creates the array on the first match and grows it by one for each
        /// further match. For example, three prerequisites with the second and third unmet give a
        /// two-element array in their original order.
        /// </summary>
        public Prereq[] UnmetPrereqs
        {
            get
            {
                Prereq[] unmet = null;

                if (prereqs == null)
                    return unmet;

                for (int i = 0; (i < prereqs.Length); ++i)
                    if (!prereqs[i].IsMet)
                    {
                        Array.Resize(ref unmet, ((unmet == null) ? 0 : unmet.Length) + 1);
                        unmet[unmet.Length - 1] = prereqs[i];
                    }

                return unmet;
            }
        }

        /// <summary>
        /// Gathers results the same way as UnmetPrereqs but leaves out optional entries, so it can
        /// return null even while optional prerequisites are unmet.
        /// </summary>
        public Prereq[] UnmetRequiredPrereqs
        {
            get
            {
                Prereq[] unmet = null;

                if (prereqs == null)
                    return unmet;

                for (int i = 0; (i < prereqs.Length); ++i)
                    if (!prereqs[i].IsMet && !prereqs[i].IsOptional)
                    {
                        Array.Resize(ref unmet, ((unmet == null) ? 0 : unmet.Length) + 1);
                        unmet[unmet.Length - 1] = prereqs[i];
                    }

                return unmet;
            }
        }

        /// <summary>
        /// Met entries with a matching datatype are passed over. The result is true only if some
        /// entry of that datatype is still unmet.
        /// </summary>
        public bool HasUnmetPrereqDatatype(string datatype)
        {
            if (prereqs == null)
                return false;

            for (int i = 0; (i < prereqs.Length); ++i)
                if (prereqs[i].HasDatatype(datatype))
                    if (!prereqs[i].IsMet)
                        return true;
            return false;
        }

        /// <summary>
        /// Both conditions must hold: the datatype must match by ordinal string equality and the
        /// product must be available. A matching product that is unavailable gives false.
        /// </summary>
        public bool HasAvailableProductDatatype(string productDatatype)
        {
            if (product == null)
                return false;

            if (product.Datatype == productDatatype)
                if(product.IsAvailable)
                    return true;

            return false;
        }

        public bool HasAvailableProduct
        {
            get
            {
                if (product == null)
                    return false;

                if (product.IsAvailable)
                    return true;

                return false;
            }
        }

        public bool HasProduct
        {
            get
            {
                return (product != null);
            }
        }

        public bool HasPrereqDatatype(string datatype)
        {
            if (prereqs == null)
                return false;

            for (int i = 0; (i < prereqs.Length); ++i)
                if (prereqs[i].HasDatatype(datatype))
                    return true;
            return false;
        }

        public bool HasProductDatatype(string datatype)
        {
            if (product == null)
                return false;

            if (product.Datatype == datatype)
                return true;

            return false;
        }

        /// <summary>
        /// Marks only the first unmet entry of the datatype and then stops. A node with two
        /// prerequisites of the same datatype therefore needs two calls, one per producer, to have
        /// both met. If no entry matches, nothing changes.
        /// </summary>
        public void MarkPrereqAsMet(string datatype, string producerNodeId)
        {
            if (prereqs == null)
                return;

            for (int i = 0; (i < prereqs.Length); ++i)
                if (prereqs[i].HasDatatype(datatype))
                    if (!prereqs[i].IsMet)
                    {
                        prereqs[i].MarkAsMet(producerNodeId);
                        return;
                    }
        }

        /// <summary>
        /// Mirrors MarkPrereqAsMet: only the first met entry of the datatype is cleared, so each
        /// removed producer unmarks one entry.
        /// </summary>
        public void MarkPrereqAsUnmet(string datatype)
        {
            if (prereqs == null)
                return;

            for (int i = 0; (i < prereqs.Length); ++i)
                if (prereqs[i].HasDatatype(datatype))
                    if (prereqs[i].IsMet)
                    {
                        prereqs[i].MarkAsUnmet();
                        return;
                    }
        }

        /// <summary>
        /// Fields that are null are not printed. Each prerequisite is printed under its array
        /// index, followed by the product if there is one.
        /// </summary>
        public void PrintOnConsole()
        {
            if (key != null)
                Console.WriteLine("\nKey: {0}", key);
            if (name != null)
                Console.WriteLine("Name: {0}", name);
            if (category != null)
                Console.WriteLine("Category: {0}", category);
            if (description != null)
                Console.WriteLine("Description: {0}", description);

            if (prereqs != null)
                for (int i = 0; (i < prereqs.Length); ++i)
                {
                    Console.WriteLine("\n___ Prereqs[{0}] ___", i);
                    prereqs[i].PrintOnConsole();
                }

            if (product != null)
            {
                Console.WriteLine("\n___ Product ___");
                product.PrintOnConsole();
            }
        }

        public BaseNodeLogic NodeLogic
        {
            get { return nodeLogic; }
            set { nodeLogic = value; }
        }
    }
}
