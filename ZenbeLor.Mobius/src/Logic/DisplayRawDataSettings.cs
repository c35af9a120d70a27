/*
 * Holds the raw-data display's channel and trace duration and guards both with a lock on the
 * instance. GetSnapshot copies them into a flagged instance whose getters skip locking and whose
 * setters throw, so a reader gets values that stay fixed. SaveToStream writes a node_settings XML
 * fragment, and ReadFromXml parses the same element names back.
 */
using System;
using System.IO;
using System.Xml;
using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Mobius;

namespace ZenbeLor.Mobius.Logic
{
	/// <summary>
	/// Settings for raw data display
	/// </summary>
	public class DisplayRawDataSettings : BaseNodeSettings_old
	{
		private bool[] activeChannels_cpy; // All of the active channels

		public bool[] ActiveChannels_cpy
		{
			get { return activeChannels_cpy; }
			set { activeChannels_cpy = value; }
		}

		public override object GetSnapshot()
		{
			DisplayRawDataSettings newSettings = new DisplayRawDataSettings();
			newSettings.isSnapshot = true;

			// Both fields are copied under one lock, so the snapshot holds a channel and a
			// duration taken at the same moment.
			lock (this)
			{
				newSettings.channel = channel;
				newSettings.traceDuration_ms = traceDuration_ms;
			}

			return newSettings;
		}

		public int Channel
		{
			get
			{
				// A snapshot can't change after GetSnapshot returns, because its setters throw, so
				// reading it needs no lock.
				if (isSnapshot) return channel;
				lock (this) { return channel; }
			}
			set
			{
				if (isSnapshot) throw PDebug.Ex(this,
					"Operation not valid when argument is 'snapshot' settings");
				lock (this) { channel = value; }
			}
		}

		private int channel;

		/// <summary>
		/// This default holds until a setter or ReadFromXml replaces it.
		/// </summary>
		private int traceDuration_ms = 500;

		public int TraceDuration_ms
		{
			get
			{
				if (isSnapshot) return traceDuration_ms;
				lock (this) { return traceDuration_ms; }
			}
			set
			{
				if (isSnapshot) throw PDebug.Ex(this,
					"Operation not valid when argument is 'snapshot' settings");
				lock (this) { traceDuration_ms = value; }
			}
		}

		public override void SaveToStream(StreamWriter sw)
		{
			sw.WriteLine("            <node_settings>");
			lock (this)
			{
				sw.WriteLine("                <channel>" + channel + "</channel>");
				sw.WriteLine("                <trace_duration_ms>" + traceDuration_ms +
					"</trace_duration_ms>");
			}
			sw.WriteLine("            </node_settings>");
		}

		public override void ReadFromXml(XmlTextReader tr)
		{
			bool rdChannel = false;
			bool rdDuration = false;

			int newChannel = -1;
			int newDuration = -1;

			// Reading stops at the closing node_settings tag, which leaves the reader just past
			// this node's block. Text is converted only while inside a channel or
			// trace_duration_ms element, and Convert.ToInt32 throws on non-numeric text.
			while (tr.Read())
			{
				if (tr.NodeType == XmlNodeType.Element || tr.NodeType == XmlNodeType.EndElement ||
					tr.NodeType == XmlNodeType.Text)
				{
					if (tr.NodeType == XmlNodeType.Element)
					{
						if (tr.Name == "channel") { rdChannel = true; continue; }
						if (tr.Name == "trace_duration_ms") { rdDuration = true; continue; }
					}

					if (tr.NodeType == XmlNodeType.EndElement)
					{
						if (tr.Name == "channel") { rdChannel = false; continue; }
						if (tr.Name == "trace_duration_ms") { rdDuration = false; continue; }
						if (tr.Name == "node_settings") break;
					}

					if (tr.NodeType == XmlNodeType.Text)
					{
						if (rdChannel) newChannel = Convert.ToInt32(tr.Value);
						if (rdDuration) newDuration = Convert.ToInt32(tr.Value);
					}
				}
			}

			// Both values are committed together under one lock. An element missing from the XML
			// leaves its field at -1.
			lock (this)
			{
				channel = newChannel;
				traceDuration_ms = newDuration;
			}
		}
	} // class DisplayRawDataSettings
} // namespace ZenbeLor.Mobius.Logic
