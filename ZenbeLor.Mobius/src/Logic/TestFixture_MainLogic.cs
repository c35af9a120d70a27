/*
 * NUnit test that builds the main logic with no copy protection object, checks that loading the
 * main node library returns null, then prints the node list.
 */
using NUnit.Framework;

using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Mobius.Logic.Tools;

namespace ZenbeLor.Mobius.Logic
{
	/// <summary>
	/// Summary description for TestFixture_MainLogic.
	/// </summary>
	[TestFixture]
	public class TestFixture_MainLogic
	{
		[Test]
		public void Constructor()
		{
			MainLogic ml = new MainLogic((CopyProtection)null);
			// The relative path makes this test depend on the working directory.
			Assert.IsNull(ml.NodeLibrary.LoadFromFile(@"mobius_files\libraries\electrophysiology\main.xml"));
			ml.NodeLibrary.NodeList.PrintOnConsole();
		}

		public TestFixture_MainLogic()
		{
		}
	}
}
