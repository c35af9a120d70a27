/*
 * Sets the contract for processing-node settings: produce a read-only snapshot copy, write the
 * settings as XML text to a stream, and read them back from an XML reader.
 */
using System.Xml;
using System.IO;
using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Mobius;

namespace ZenbeLor.Mobius.Logic
{
	/// <summary>
	/// Settings base-class for data processing nodes.
	/// </summary>
	public abstract class BaseNodeSettings_old
	{
		/// <summary>
		/// Derived classes set this on the copy GetSnapshot returns; IsSnapshot exposes it
		/// read-only.
		/// </summary>
		protected bool isSnapshot;


		/// <summary>
		/// Generate a read-only snapshot of the current settings.
		/// </summary>
		public abstract object GetSnapshot();

		/// <summary>
		/// Write the settings to the supplied XML stream.
		/// </summary>
		public abstract void SaveToStream(StreamWriter sw);

		/// <summary>
		/// Read the settings from the supplied XML stream.
		/// </summary>
		public abstract void ReadFromXml(XmlTextReader tr);

		/// <summary>
		/// Was this object created by GetSnapshot?
		/// </summary>
		public bool IsSnapshot
		{
			get { return isSnapshot; }
		}
	} // class BaseNodeSettings_old
} // namespace ZenbeLor.Mobius.Logic
