/*
 * NUnit tests that build small NodeList instances, insert nodes before or after a given index,
 * delete one by index, and print the list after each change. No test asserts anything, so each
 * passes unless a call throws, and results are checked by reading the console output. Each test
 * builds its own list.
 */
using NUnit.Framework;
using ZenbeLor.Mobius.Logic;

namespace ZenbeLor.Mobius.Logic
{
    [TestFixture] 
    public class TestFixture_NodeList
    {
        /// <summary>
        /// Only the two InsertAtIndex tests use this, so one Node object goes into the same list
        /// several times.
        /// </summary>
        private Node node = new Node("cat", "Blue cat", "hola", null, null, null, "pirinola");

        [Test]
        public void InsertAtIndex_atTop()
        {
            NodeList nl = new NodeList();
            nl.Append(node);

            for (int i = 0; i < 4; i++)
            {
                nl.InsertAtIndex(0, node);
                nl.PrintOnConsole();
            }

        }

        [Test]
        public void InsertAtIndex_atBottom()
        {
            NodeList nl = new NodeList();
            nl.Append(node);

            for (int i = 0; i < 4; i++)
            {
                // The index is Length - 1, with 0 used when Length is 0.
                nl.InsertAtIndex(nl.Length == 0 ? 0 : nl.Length - 1, node); 
                nl.PrintOnConsole();
            }

        }

        [Test]
        public void InsertAfterIndex_atTop()
        {
            NodeList nl = new NodeList();
            nl.Append(node);
            nl.PrintOnConsole();

            for (int i = 0; i < 4; i++)
            {
                Node test = new Node("cat" + i, string.Format("name {0}", i));
                nl.InsertAfterIndex(0, test);
                nl.PrintOnConsole();
            }

        }

        [Test]
        public void InsertAfterIndex_atBottom()
        {
            NodeList nl = new NodeList();
            nl.Append(node);
            nl.PrintOnConsole();

            for (int i = 0; i < 4; i++)
            {
                Node test = new Node("cat" + i, string.Format("name {0}", i));
                // Length - 1 is recomputed each pass, so each new node goes after whatever is last
                // at that moment.
                nl.InsertAfterIndex(nl.Length - 1, test); 
                nl.PrintOnConsole();
            }

        }

        [Test]
        public void DeleteNode()
        {
            NodeList nl = new NodeList();
            // First add
            Node test = new Node("cat", string.Format("First added"));
            nl.Append(test);

            // now insertAfterIndex 
            test = new Node("cat", string.Format("Second added"));
            nl.InsertAfterIndex((nl.Length - 1), test);

            test = new Node("cat", string.Format("Third added"));
            nl.InsertAfterIndex((nl.Length - 1), test);

            nl.PrintOnConsole();

            // The printouts before and after this call show which of the three nodes index 1
            // removed.
            nl.DeleteAtIndex(1);
            nl.PrintOnConsole();
        }
    }
}
