/*
 * NUnit tests that load one node library from an XML file during fixture setup and then query its
 * node list, printing the results to the console. The setup asserts that LoadFromFile returns
 * null, and every test shares that one loaded library. The tests make no assertions of their own.
 */
#region .Net Namespaces
using System;
#endregion

#region .Net Framework Namespaces
using ZenbeLor.Mobius.Logic;
using NUnit.Framework; 
#endregion

namespace ZenbeLor.Mobius.Logic
{
	[TestFixture]
	public class TestFixture_NodeLibrary
	{
		/// <summary>
		/// This instance is shared by every test and filled once by the fixture setup.
		/// </summary>
		private NodeLibrary lib = new NodeLibrary();
		
		[TestFixtureSetUp]
		public void ReadFromFile()
		{
			Assert.IsNull (lib.LoadFromFile("mobius_files\\libraries\\electrophysiology\\main.xml"));
			NodeList nodeList = lib.NodeList;
			nodeList.PrintOnConsole();
		}
		
		/// <summary>
		/// Its body is empty, so it passes whenever the fixture setup succeeded.
		/// </summary>
		[Test]
		public void JustReadFromFile()
		{
		}

		[Test]
		public void NodesMatchingPrereq()
		{
			string spike_data = "spike_data";
			NodeList nodeList = lib.NodeList.GetNodesMatchingPrereqDatatype(spike_data);
			Console.WriteLine ("\n>>>> Nodes matching prerequisite: {0} <<<<", spike_data);
			nodeList.PrintOnConsole();
		}

		[Test]
		public void NodesMatchingProduct()
		{
			string med64 = "med64_data";
			NodeList nodeList = lib.NodeList.GetNodesMatchingProductDatatype(med64);
			Console.WriteLine ("\n>>>> Nodes matching product: {0} <<<<", med64);
			nodeList.PrintOnConsole();
		}

		[Test]
		public void NodeProducts()
		{
			Console.WriteLine ("\n>>>> Products of node 0 <<<<\n");
			// This reads only the first node, and a null product prints nothing.
			Product product = lib.NodeList.Nodes[0].Product;
			if (product != null) {
				Console.WriteLine ("product: {0}", product.Datatype);
			}
		}
		
		[Test]
		public void NodePrereqs()
		{
			Console.WriteLine ("\n>>>> Prereqs of node 0 <<<<\n");
			Prereq[] prereqs = lib.NodeList.Nodes[0].Prereqs;
			if (prereqs != null) {
				for (int p = 0; p < prereqs.Length; p++) {
					// This prints one line per datatype, tagged with the index of its prereq.
					for (int d = 0; d < prereqs[p].Datatypes.Length; d++)
						Console.WriteLine ("prereq[{0}]: {1}", p, prereqs[p].Datatypes[d]);
				}
			}
		}
	}
}
