/*
 * Checks that PDebug.Ex gives an exception carrying the caller's message whether the caller passes
 * itself or a name, and that AssertNull and AssertNotNull pass on the expected value but throw
 * NUnit's AssertionException otherwise.
 */
using System;
using NUnit.Framework;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Tests.Libraries
{
	[TestFixture]
	public class DiagnosticsTests
	{
		[Test]
		public void Ex_ReturnsExceptionWithCallersMessage()
		{
			Exception fromObject = PDebug.Ex( this, "bad value" );
			Exception fromName = PDebug.Ex( "Caller", "other value" );
			Assert.AreEqual( "bad value", fromObject.Message );
			Assert.AreEqual( "other value", fromName.Message );
		}

		[Test]
		public void Asserts_ThrowOnlyWhenTheConditionFails()
		{
			PDebug.AssertNull( null );
			PDebug.AssertNotNull( "set" );
			// Any non-null object, such as this string, makes AssertNull fail.
			Assert.Throws<AssertionException>( delegate { PDebug.AssertNull( "error text" ); } );
			Assert.Throws<AssertionException>( delegate { PDebug.AssertNotNull( null ); } );
		}
	}
}
