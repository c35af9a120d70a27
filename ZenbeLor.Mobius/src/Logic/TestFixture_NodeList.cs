/*
 * Exercises NodeList insertion and deletion at the head and tail of a short list, printing the
 * list after each step. The tests pass as long as the calls complete without throwing.
 */
using NUnit.Framework;

using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Mobius.Logic.Tools;
using ZenbeLor.Tools.Math;


namespace ZenbeLor.Mobius.Logic
{
   	[TestFixture]
	public class TestFixture_NodeList
	{

		/// <summary>
		/// Shared by the tests; InsertAtIndex_atTop and InsertAtIndex_atBottom add this same
		/// instance repeatedly.
		/// </summary>
		Node    node   =  new Node("cat", "Blue cat", "hola", null, null, null, "pirinola",null, null, null);
        
		[Test]
		public void InsertAtIndex_atTop()
		{
		    NodeList nl   =  new NodeList();
			nl.Append(node);

			for(int i = 0; i<4; i++)
			{
				nl.InsertAtIndex(0, node);
				nl.PrintOnConsole();
			}
		}
		[Test]
		public void InsertAtIndex_atBottom()
		{
		    NodeList nl   =  new NodeList();
			nl.Append(node);

			for(int i = 0; i<4; i++)
			{
				// After the initial Append, Length is at least 1, so this always targets the last
				// index.
				nl.InsertAtIndex(nl.Length == 0 ? 0 : nl.Length-1, node);
				nl.PrintOnConsole();
			}
		}

		[Test]
		public void InsertAfterIndex_atTop()
		{
		    NodeList nl   =  new NodeList();
			nl.Append(node);
			nl.PrintOnConsole();
			for(int i = 0; i<4; i++)
			{
				// Each pass creates a distinct node with a numbered name, so the printed order
				// shows where it landed.
				Node node1   =  new Node("cat" + i, string.Format("name {0}", i), null, null, null, null, null,null, null, null);
				nl.InsertAfterIndex(0, node1);
				nl.PrintOnConsole();
			}
		}
		[Test]
		public void InsertAfterIndex_atBottom()
		{
		    NodeList nl   =  new NodeList();
			nl.Append(node);
			nl.PrintOnConsole();
			for(int i = 0; i<4; i++)
			{
				Node node1   =  new Node("cat" + i, string.Format("name {0}", i), null, null, null, null, null,null, null, null);
				nl.InsertAfterIndex(nl.Length-1, node1);
				nl.PrintOnConsole();
			}
		}
		[Test]
		public void DeleteNode()
		{
		    NodeList nl   =  new NodeList();

			Node node1   =  new Node("cat", string.Format("First added"), null, null, null, null, null,null, null, null);
			nl.Append(node1);

			node1   =  new Node("cat", string.Format("Second added"), null, null, null, null, null,null, null, null);
			nl.InsertAfterIndex(nl.Length-1, node1);

			node1   =  new Node("cat", string.Format("Third added"), null, null, null, null, null,null, null, null);
			nl.InsertAfterIndex(nl.Length-1, node1);

			nl.PrintOnConsole();
			// Index 1 names the middle one of the three nodes added above.
			nl.DeleteAtIndex(1);
			nl.PrintOnConsole();
		}


	}

}
