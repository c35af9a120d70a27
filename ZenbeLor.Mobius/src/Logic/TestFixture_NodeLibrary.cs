/*
 * Loads the electrophysiology node library once for the whole fixture and prints it. The tests
 * then query that shared library by prerequisite or product data type, and print the product and
 * prerequisites of the first node. Each test only prints, so it passes unless a call throws or the
 * load assertion fails.
 */
using System;
using NUnit.Framework;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic 
{
	[TestFixture]
	public class TestFixture_NodeLibrary
	{
		NodeLibrary lib = new NodeLibrary();

		[TestFixtureSetUp]
		public void ReadFromFile()
		{
			// The relative path is resolved against the test process's working directory. The
			// assertion requires LoadFromFile to return null, so any non-null return fails the
			// setup for every test.
			Assert.IsNull(lib.LoadFromFile("mobius_files\\libraries\\electrophysiology\\main.xml"));

			NodeList list = lib.NodeList;
			list.PrintOnConsole();
		}

		/// <summary>
		/// Has no body, so it passes whenever the fixture setup succeeded.
		/// </summary>
		[Test]
		public void JustReadFromFile()
		{
		}

		[Test]
		public void NodesMatchingPrereq()
		{
			string matchingPrereq = "spike_data";

			NodeList matchingNodes = lib.NodeList.GetNodesMatchingPrereqDatatype(matchingPrereq);

			Console.WriteLine("\n>>>> Nodes matching prerequisite: {0} <<<<", matchingPrereq);
			matchingNodes.PrintOnConsole();
		}

		[Test]
		public void NodesMatchingProduct()
		{
			string matchingProduct = "med64_data";

			NodeList matchingNodes = lib.NodeList.GetNodesMatchingProductDatatype(matchingProduct);

			Console.WriteLine("\n>>>> Nodes matching product: {0} <<<<", matchingProduct);
			matchingNodes.PrintOnConsole();
		}

		[Test]
		public void NodeProducts()
		{
			Console.WriteLine("\n>>>> Products of node 0 <<<<\n");

			// Indexing node 0 requires the loaded list to hold at least one node.
			Product product = lib.NodeList.Nodes[0].Product;
			if (product != null)
			{
				Console.WriteLine("product: {0}", product.Datatype);
			}
		}

		[Test]
		public void NodePrereqs()
		{
			Console.WriteLine("\n>>>> Prereqs of node 0 <<<<\n");

			Prereq[] prereqs = lib.NodeList.Nodes[0].Prereqs;
			if (prereqs != null)
			{
				for (int i = 0; i < prereqs.Length; i++)
				{
					for (int j = 0; j < prereqs[i].Datatypes.Length; j++)
					{
						Console.WriteLine("prereq[{0}]: {1}", i, prereqs[i].Datatypes[j]);
					}
				}
			}
		}
	}
}
