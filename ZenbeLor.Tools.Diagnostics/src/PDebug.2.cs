/*
 * Console logging helpers for tests and diagnostics. Each logging method reads the calling
 * method's name from the stack frame one level up, prints a tagged line to standard output and
 * flushes it. The assertion helpers print an error and then call NUnit's Assert.Fail, which throws
 * AssertionException. Ex logs through TagOut and returns a new Exception, leaving it to the caller
 * to throw. A nested NUnit fixture runs the assertion and tagging paths.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace ZenbeLor.Tools.Diagnostics
{
	public class PDebug
	{
		public static void AssertNull( string error )
		{
			// A null argument counts as passing; any non-null text is printed as the error and
			// fails the test.
			if( error == null ) return;
			System.Console.WriteLine( "\n[ERROR] " + error );
			System.Console.Out.Flush();

			NUnit.Framework.Assert.Fail();
		}

		public static void AssertNotNull( string error )
		{
			// Here the check is reversed: non-null passes. On null the printed line ends at
			// "[ERROR] ", because concatenating null adds nothing.
			if( error != null ) return;
			System.Console.WriteLine( "\n[ERROR] " + error );
			System.Console.Out.Flush();

			NUnit.Framework.Assert.Fail();
		}

		public static void Warn( string className, string message )
		{
			// A null message prints nothing, and the stack is not inspected.
			if( message == null ) return;

            // Frame 1 is the caller of Warn, not Warn itself.
            StackFrame frame = new System.Diagnostics.StackFrame( 1, true );
            string m = frame.GetMethod().ToString();
            // MethodBase.ToString gives the return type, a space, then the signature. For example,
            // "Void Tag()" becomes "Tag()" after this split and "Tag" after the next one.
            m = m.Split( ' ' )[ 1 ];
            m = m.Split( '(' )[ 0 ];

            Console.WriteLine( "### WARNING ### [{0}.{1}] {2}", className, m, message );
			Console.Out.Flush();
		}

        public static void Err( string className, string message )
        {
            if (message == null) return;

            StackFrame frame = new System.Diagnostics.StackFrame(1, true);
            string m = frame.GetMethod().ToString();
            m = m.Split(' ')[1];
            m = m.Split('(')[0];

            Console.WriteLine("*** ERROR *** [{0}.{1}] {2}", className, m, message);
            Console.Out.Flush();
        }

		public static System.Exception Ex( object sourceClass, string message )
		{

            StackFrame frame = new System.Diagnostics.StackFrame( 1, true );
            string m = frame.GetMethod().ToString();
            m = m.Split( ' ' )[ 1 ];
            m = m.Split( '(' )[ 0 ];

    		TagOut( sourceClass.GetType().ToString(), m, "EXCEPTION: " + message );
		
			// The exception is only built and returned here, not thrown.
			return ( new Exception( message ) );
		}

		public static System.Exception Ex( string sourceClass, string message )
		{
            StackFrame frame = new System.Diagnostics.StackFrame( 1, true );
            string m = frame.GetMethod().ToString();
            m = m.Split( ' ' )[ 1 ];
            m = m.Split( '(' )[ 0 ];

			TagOut( sourceClass, m, "EXCEPTION: " + message );
		
			return ( new Exception( message ) );
		}

		private static void TagOut( string className, string methodName, string message )
		{
			string logTitle = string.Format( "[{0}.{1}]", className, methodName );

            StringBuilder spaces = new StringBuilder();
            // Messages shorter than 100 characters are padded with underscores so the title starts
            // at column 100. A 10-character message gets 90 underscores; a message of 100 or more
            // characters gets none. For Ex, the "EXCEPTION: " prefix counts toward the length.
            int padding = 100 - message.Length;

			if( padding > 0 )
			{
				for( int x = 0; x < padding; x++ )
				{
					spaces.Append( '_' );
				}
			}

            Console.WriteLine( "{0}{1}{2}", message, spaces, logTitle );
			Console.Out.Flush();
		}

		public static void Tag( string message )
		{
            StackFrame frame = new System.Diagnostics.StackFrame( 1, true );
            string m = frame.GetMethod().ToString();
            m = m.Split( ' ' )[ 1 ];
            m = m.Split( '(' )[ 0 ];

			// With no class given, "???" stands in the title.
			TagOut( "???", m, message );
		}

		public static void Tag( string className, string message )
		{
			StackFrame frame = new System.Diagnostics.StackFrame( 1, true );
            string m = frame.GetMethod().ToString();
            m = m.Split( ' ' )[ 1 ];
            m = m.Split( '(' )[ 0 ];

			TagOut( className, m, message );
		}

		public static void Tag( object sourceClass, string message )
		{
			StackFrame frame = new System.Diagnostics.StackFrame( 1, true );
            string m = frame.GetMethod().ToString();
            m = m.Split( ' ' )[ 1 ];
            m = m.Split( '(' )[ 0 ];

			// The runtime type's full name is used, so a null sourceClass throws before anything
			// is printed.
			TagOut( sourceClass.GetType().ToString(), m, message );
		}

		public static void Tag( string className, string message, bool verbose )
		{
			// When verbose is false, nothing is printed. This overload writes directly instead of
			// through TagOut, so it adds no underscore padding.
			if( !verbose ) return;
			System.Diagnostics.StackFrame frame = new System.Diagnostics.StackFrame( 1, true );
            string m = frame.GetMethod().ToString();
            m = m.Split( ' ' )[ 1 ];
            m = m.Split( '(' )[ 0 ];

            Console.WriteLine( "[{0}.{1}] {2}", className, m, message );
			Console.Out.Flush();
		}

		#region Test

		[NUnit.Framework.TestFixture]
		public class TestFixture
		{
			[NUnit.Framework.Test]
			public void AssertNull()
			{
				PDebug.AssertNull( null );
			}
			
			/// <summary>
			/// ExpectedException passes this test only if AssertNull lets Assert.Fail's
			/// AssertionException escape.
			/// </summary>
			[NUnit.Framework.Test]
			[NUnit.Framework.ExpectedException( typeof( NUnit.Framework.AssertionException ) )]
			public void AssertNull_Exception()
			{
				PDebug.AssertNull( "This string is not null" );
			}
			
			[NUnit.Framework.Test]
			public void AssertNotNull()
			{
				PDebug.AssertNotNull( "This string is not null" );
			}
			
			[NUnit.Framework.ExpectedException( typeof( NUnit.Framework.AssertionException ) )]
			[NUnit.Framework.Test]
			public void AssertNotNull_Exception()
			{
				PDebug.AssertNotNull( null );
			}
			
			[NUnit.Framework.Test]
			public void Tag()
			{
				PDebug.Tag( "Hi There" );
				PDebug.Tag( "Debug", "Hi There" );
				// Passing this selects the object overload, which logs the nested fixture's full
				// type name.
				PDebug.Tag( this, "Hi There" );
			}
		}

		#endregion
	}
}
