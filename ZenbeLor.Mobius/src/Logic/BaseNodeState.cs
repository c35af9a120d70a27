/*
 * Declares the abstract save and load pair for node running-state objects: subclasses write
 * themselves to a StreamWriter and read themselves back from an XmlTextReader, with no shared
 * fields or default logic.
 */
using System.IO;
using System.Xml;
using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Tools.Common;
using ZenbeLor.Tools.String;

namespace ZenbeLor.Mobius.Logic
{
	/// <summary>
	/// Base class for all node running-state (non-metadata) state data structures.
	/// </summary>
	public abstract class BaseNodeState
	{
		//----------------------------------------------------------------------------
		//				  S A V I N G
		//----------------------------------------------------------------------------
		public abstract void SaveToStream(StreamWriter sw) ;
		public abstract void ReadFromXml(XmlTextReader tr);

	}
}
