/*
 * Holds the settings of an online spike-clustering node and moves them to and from XML.
 * SaveToStream writes a node_settings block with one child element per setting, and ReadFromXml
 * consumes such a block from a reader, returning at its closing tag. The two methods must agree on
 * element names and on the channel offset for values to round-trip. MaxClusters is fixed at
 * construction, the other values are mutable fields with defaults, and Clone copies them all into
 * a new instance.
 */
using System;
using System.IO;
using System.Security;
using System.Xml;

namespace ZenbeLor.Mobius.Logic
{
	public class ClusterSpikesOnlineSettings : BaseNodeSettings
	{
		#region Constructors (1) 

		/// <summary>
		/// Chains to the other constructor, so an instance made this way has MaxClusters of 0.
		/// </summary>
		public ClusterSpikesOnlineSettings()
			: this(0)
		{
		}

		/// <summary>
		/// MaxClusters can only be set here because its field is readonly, so Clone uses this
		/// constructor to carry it over.
		/// </summary>
		public ClusterSpikesOnlineSettings(int maxClusters)
		{
			this.maxClusters = maxClusters;
		}

		#endregion Constructors 

		#region Public Methods (7) 

		public int MaxClusters
		{
			get
			{
				return maxClusters;
			}
		}

		public double MaxDistance
		{
			get
			{
				return maxDistance;
			}
			set
			{
				maxDistance = value;
			}
		}

		/// <summary>
		/// The default of 30 stays in place when the XML has no max_dist element.
		/// </summary>
		private double maxDistance = 30;

		public bool FreezeCentroids
		{
			get
			{
				return freezeCentroids;
			}
			set
			{
				freezeCentroids = value;
			}
		}

		public int Channel
		{
			get
			{
				return channel;
			}
			set
			{
				channel = value;
			}
		}

		public string CentroidsFilename
		{
			get
			{
				return filename;
			}
			set
			{
				filename = value;
			}
		}

		public bool FilenameEnabled
		{
			get
			{
				return filenameEnabled;
			}
			set
			{
				filenameEnabled = value;
			}
		}

		public int MinNumSpikes
		{
			get
			{
				return minNumSpikes;
			}
			set
			{
				minNumSpikes = value;
			}
		}

		private int minNumSpikes = 5;//defaults to 5.

		public override void ReadFromXml(XmlTextReader tr)
		{
			// Each flag is true only between the opening and closing tag of its element, so a Text
			// node goes to the setting whose element is open. Elements not named here are ignored,
			// and any setting whose element is absent keeps its current value.
			bool reading_maxDistance = false;
			bool reading_startFreeze = false;
			bool reading_channel = false;
			bool reading_filename = false;
			bool reading_filenameEnabled = false;
			bool reading_minNumSpikes = false;

			// Reading stops at the closing node_settings tag, or when the reader has no more
			// nodes.
			while (tr.Read())
			{
				switch (tr.NodeType)
				{
					case XmlNodeType.Element:
						if (tr.Name == "max_dist")
						{
							reading_maxDistance = true;
						}
						else if (tr.Name == "freeze_centroids")
						{
							reading_startFreeze = true;
						}
						else if (tr.Name == "channel")
						{
							reading_channel = true;
						}
						else if (tr.Name == "filename")
						{
							reading_filename = true;
						}
						else if (tr.Name == "filename_enabled")
						{
							reading_filenameEnabled = true;
						}
						else if (tr.Name == "min_num_spikes")
						{
							reading_minNumSpikes = true;
						}
						break;
					case XmlNodeType.EndElement:
						if (tr.Name == "max_dist")
						{
							reading_maxDistance = false;
						}
						else if (tr.Name == "freeze_centroids")
						{
							reading_startFreeze = false;
						}
						else if (tr.Name == "channel")
						{
							reading_channel = false;
						}
						else if (tr.Name == "filename")
						{
							reading_filename = false;
						}
						else if (tr.Name == "filename_enabled")
						{
							reading_filenameEnabled = false;
						}
						else if (tr.Name == "min_num_spikes")
						{
							reading_minNumSpikes = false;
						}
						else if (tr.Name == "node_settings")
						{
							return;
						}
						break;
					case XmlNodeType.Text:
						if (reading_maxDistance)
						{
							maxDistance = System.Convert.ToDouble(tr.Value);
						}
						if (reading_startFreeze)
						{
							// Only the exact text "true" sets the flag; "True" or "1" read as
							// false.
							freezeCentroids = (tr.Value == "true");
						}
						// Example: <channel>3</channel> stores 2, and SaveToStream writes it back
						// as 3; a stored -1 is written as 0.
						if (reading_channel)
						{
							//Subtract one because channel is unselectable (-1) until after line is specified.
							channel = Convert.ToInt32(tr.Value) - 1;
						}
						if (reading_filename)
						{
							// The reader hands back the text with entities expanded, which undoes
							// the escaping applied on save.
							filename = tr.Value;
						}
						if (reading_filenameEnabled)
						{
							filenameEnabled = (tr.Value == "true");
						}
						if (reading_minNumSpikes)
						{
							minNumSpikes = Convert.ToInt32(tr.Value);
						}
						break;
				}
			}
		}

		public override void SaveToStream(System.IO.StreamWriter sw)
		{
			//Assumes that the class has already written the xml node header info (tabs and <name>).
			sw.WriteLine("            <node_settings>");
			// The number is formatted with the current culture.
			sw.WriteLine("                <max_dist>{0}</max_dist>", maxDistance);
			sw.WriteLine("                <freeze_centroids>{0}</freeze_centroids>", freezeCentroids ? "true" : "false");
			//Add one because channel is unselectable (-1) until after line is specified.
			sw.WriteLine("                <channel>{0}</channel>", channel + 1);
			// Escaping turns characters such as < and & into entities, so a filename containing
			// them still gives well-formed XML.
			sw.WriteLine("                <filename>{0}</filename>", SecurityElement.Escape(filename));
			sw.WriteLine("                <{0}>{1}</{0}>", "filename_enabled", filenameEnabled ? "true" : "false");
			sw.WriteLine("                <min_num_spikes>{0}</min_num_spikes>", minNumSpikes);
			sw.WriteLine("            </node_settings>");
		}

		#endregion Public Methods 

		#region Public Overriden Methods (1) 

		public override object Clone()
		{

			// maxClusters goes through the constructor because it is readonly; the remaining
			// fields are assigned one by one, and the filename string is shared rather than
			// duplicated.
			ClusterSpikesOnlineSettings newSettings = new ClusterSpikesOnlineSettings(this.maxClusters);

			newSettings.maxDistance = this.maxDistance;
			newSettings.freezeCentroids = this.freezeCentroids;
			newSettings.channel = this.channel;
			newSettings.filename = this.filename;
			newSettings.filenameEnabled = this.filenameEnabled;
			newSettings.minNumSpikes = this.minNumSpikes;

			return newSettings;
		}

		#endregion Public Overriden Methods 

		#region Private Fields (3) 

		private readonly int maxClusters;

		private int channel;
		private bool freezeCentroids = false;
		private string filename;
		private bool filenameEnabled;

		#endregion Private Fields 
	}
}
