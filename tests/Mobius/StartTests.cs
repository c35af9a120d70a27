/*
 * Checks that the main window is visible at start and copy protection reports being within demo
 * time.
 */
using NUnit.Framework;

namespace ZenbeLor.Tests.Mobius
{
	[TestFixture]
	public class StartTests
	{
		[Test]
		public void Start_OpensTheMainWindowBehindTheDemoCheck()
		{
			Assert.IsTrue( ProgramHarness.Window.Visible );
			Assert.IsTrue( ProgramHarness.Logic.CopyProtection.WithinDemoTime );
		}
	}
}
