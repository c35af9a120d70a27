using System.IO;
using System.Xml;


namespace ZenbeLor.Mobius.Logic
{
	/// <summary>
	/// Summary description for BaseNodeState.
	/// </summary>
	public abstract class BaseNodeState
	{
		/// <summary>
		/// Saves to a stream as xml
		/// </summary>
		/// <param name="sw"></param>
		public abstract void SaveToStream(StreamWriter sw);

		/// <summary>
		/// Reads from a stream as xml
		/// </summary>
		/// <param name="tr"></param>
		public abstract void ReadFromXml(XmlTextReader tr);
	}
}
