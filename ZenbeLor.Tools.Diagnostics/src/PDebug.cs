/*
 * Static console helpers for debugging. Each logging method builds a StackFrame one level up to
 * find the method that called it, cuts that method's signature text down to its bare name, and
 * writes a line tagged with a class name and that method name. It flushes the console after every
 * write. The Tag overloads that take no verbose flag, and Ex, go through the private TagOut, which
 * pads the message with underscores before the tag; Warn, Err and the verbose Tag format their own
 * lines. AssertNull and AssertNotNull print an error and then call Assert.Fail, which throws
 * NUnit's AssertionException. The nested fixture expects that exception.
 */
using System;
using System.Text;
using System.Diagnostics;

namespace ZenbeLor.Tools.Diagnostics
{
	using NUnit.Framework;

	/// <summary>
	/// Provides static methods to assist in debugging, such as : AssertNull, AssertNotNull.
	/// </summary>
	public class PDebug
	{
		/// <summary>
		/// Throws an exception of (string != null).
		/// </summary>
		/// <param name="error">The string to test for null</param>
		public static void AssertNull( String error )
		{
			if ( error == null )
				return;

			Console.WriteLine( "\n[ERROR] " + error );
			Console.Out.Flush();
			// Assert.Fail throws, so control never returns to the caller; the exception-expecting
			// tests depend on this.
			Assert.Fail();
		}

		/// <summary>
		/// Throws an exception of (string == null).
		/// </summary>
		/// <param name="error">The string to test for not null</param>
		public static void AssertNotNull( String error )
		{
			if ( error != null )
				return;

			// Here error is always null, and concatenating null adds nothing, so only "[ERROR] "
			// is printed.
			Console.WriteLine( "\n[ERROR] " + error );
			Console.Out.Flush();
			Assert.Fail();
		}

	    /// <summary>
		/// Writes "### WARNING ### [Class.Method] Message" to the Console.
		/// </summary>
		/// <param name="className">Class name to write out</param>
		/// <param name="message">Message to output</param>
		public static void Warn( String className, String message )
		{
			// A null message skips all output, including the stack walk.
			if ( message == null )
				return;

			// Depth 1 is the method that called Warn; depth 0 would name Warn itself.
			StackFrame frame = new StackFrame( 1, true );
			String name = frame.GetMethod().ToString();

			// MethodBase.ToString gives text such as "Void Run(System.String)". Splitting on the
			// space yields "Run(System.String)", and splitting that on '(' below yields "Run".
			name = name.Split( new Char[] {' '} )[1];
			name = name.Split( new Char[] {'('} )[0];

			Console.WriteLine( "### WARNING ### [{0}.{1}] {2}", className, name, message );
			Console.Out.Flush();
		}

		/// <summary>
		/// Writes "*** ERROR *** [Class.Method] Message" to the Console.
		/// </summary>
		/// <param name="className">Class name to write out</param>
		/// <param name="message">Message to output</param>
		public static void Err( String className, String message )
		{
			if ( message == null )
				return;

			StackFrame frame = new StackFrame( 1, true );
			String name = frame.GetMethod().ToString();

			name = name.Split( new Char[] {' '} )[1];
            name = name.Split( new Char[] {'('})[0];

			Console.WriteLine( "*** ERROR *** [{0}.{1}] {2}", className, name, message );
			Console.Out.Flush();
		}

		/// <summary>
		/// Writes the exception message to the screen, wraps it with [ClassName.WhereExceptionWasCreated]
		/// and then creates an exception with the modified message.
		/// </summary>
		/// <param name="sourceClass">This class (to obtain the type)</param>
		/// <param name="message">Detailed exception message</param>
		/// <returns>New Exception() with message passed in</returns>
		public static Exception Ex( object sourceClass, String message )
		{
			// Unlike Warn and Err, there is no null check on message; "EXCEPTION: " + null prints
			// just the prefix. A null sourceClass throws at GetType.
			StackFrame frame = new StackFrame( 1, true );
			String name = frame.GetMethod().ToString();

			name = name.Split( new Char[] {' '} )[1];
			name = name.Split( new Char[] {'('} )[0];

			TagOut( sourceClass.GetType().ToString(), name, "EXCEPTION: " + message );

			// The exception is returned, not thrown, so the caller writes "throw PDebug.Ex(this,
			// ...)".
			return new Exception( message );
		}

		private static void TagOut( String className, String methodName, String message )
		{
			String tag = String.Format( "[{0}.{1}]", className, methodName );
			StringBuilder fluff = new StringBuilder();

			// For example, a 30-character message gets 70 underscores, which puts the tag at
			// column 100. A message of 100 or more characters gets no padding, and the tag follows
			// it directly. A null message throws here at Length.
			int padLength = 100 - message.Length;
			if ( padLength > 0 )
			{
				for ( int i = 0; i < padLength; i++ )
					fluff.Append( '_' );
			}

			Console.WriteLine( "{0}{1}{2}", message, fluff, tag );
			Console.Out.Flush();
		}

		/// <summary>
		/// Writes a message to the Console, prefixed with the class/method that calls this method.
		/// </summary>
		/// <param name="message">The message that should be output.</param>
		public static void Tag( String message )
		{
			StackFrame frame = new StackFrame( 1, true );
			String name = frame.GetMethod().ToString();

			name = name.Split( new Char[] {' '} )[1];
			name = name.Split( new Char[] {'('} )[0];

			// No class is known in this overload, so the literal "???" fills the class slot.
			TagOut( "???", name, message );
		}

		/// <summary>
		/// Writes a message to the Console, prefic with the String passed, plus the class/method
		/// of the calling class.
		/// </summary>
		/// <param name="className">Name to use for the class prefix</param>
		/// <param name="message">The message that should be output.</param>
		public static void Tag( String className, String message )
		{
			StackFrame frame = new StackFrame( 1, true );
			String name = frame.GetMethod().ToString();

			name = name.Split( new Char[] {' '} )[1];
			name = name.Split( new Char[] {'('} )[0];

			TagOut( className, name, message );
		}

		/// <summary>
		/// Writes a message to the Console, prefixed with the class/method that calls this nmethod.
		/// </summary>
		/// <param name="message">The message that should be output.</param>
		public static void Tag( Object sourceClass, String message )
		{
			StackFrame frame = new StackFrame( 1, true );
			String name = frame.GetMethod().ToString();

			name = name.Split( new Char[] {' '} )[1];
			name = name.Split( new Char[] {'('} )[0];

			// GetType().ToString() gives the full type name; for the nested fixture that is
			// "ZenbeLor.Tools.Diagnostics.PDebug+TestFixture".
			TagOut( sourceClass.GetType().ToString(), name, message );
		}

		/// <summary>
		/// Writes a message to the Console, prefixed with the class/method that calls this method, if and only
		/// if the 'verbose' flag == true.
		/// </summary>
		/// <param name="message">The message that should be output.</param>
		/// <param name="verbose">if false, nothing is output.</param>
		public static void Tag( String className, String message, bool verbose )
		{
			// Returns before the stack walk when verbose is false. This overload writes without
			// TagOut's padding.
			if ( verbose == false )
				return;

			StackFrame frame = new StackFrame( 1, true );
			String name = frame.GetMethod().ToString();

			name = name.Split( new Char[] {' '} )[1];
			name = name.Split( new Char[] {'('} )[0];

			Console.WriteLine( "[{0}.{1}] {2}", className, name, message );
			Console.Out.Flush();
		}

		[TestFixture]
		public class TestFixture
		{
			[Test]
				public void AssertNull()
			{
				PDebug.AssertNull( null );
			}

			[Test]
				[ExpectedException( typeof( NUnit.Framework.AssertionException ) )]
				public void AssertNull_Exception()
			{
				PDebug.AssertNull( "This string is not null" );
			}

			[Test]
				public void AssertNotNull()
			{
				PDebug.AssertNotNull( "This string is not null" );
			}

			[Test]
				[ExpectedException( typeof( NUnit.Framework.AssertionException ) )]
				public void AssertNotNull_Exception()
			{
				PDebug.AssertNotNull( null );
			}

			[Test]
				public void Tag()
			{
				// This test only checks that no overload throws; the console output is not
				// verified.
				PDebug.Tag( "Hi There" );
				PDebug.Tag( "Debug", "Hi There" );
				PDebug.Tag( this, "Hi There" );
			}
		}
	}
}
