/*
 * Holds the settings for online spike clustering: a cluster limit fixed at construction, a maximum
 * distance, a channel, whether centroids are frozen, a centroids file name with its enable switch,
 * and a minimum spike count. They round-trip through a flat node_settings XML block. SaveToStream
 * writes one element per field except the cluster limit. ReadFromXml walks the reader's tokens,
 * marks which element is open, and parses the text that follows it, stopping when node_settings
 * closes. Clone copies every field into a new instance built with the same cluster limit.
 */
using System;
using System.Drawing.Design;
using System.IO;
using System.Windows.Forms.Design;
using System.Xml;

namespace ZenbeLor.Mobius.Logic
{
    public class ClusterSpikesOnlineSettings : BaseNodeSettings
    {
        /// <summary>
        /// Set only by the constructor and never written to or read from XML, so it survives only
        /// through Clone.
        /// </summary>
        private readonly int  maxClusters;
        
        private          double maxDistance = 30;
		/// <summary>
		/// Zero-based in memory but one-based in the XML file.
		/// </summary>
		private          int    channel;
		private          bool   freezeCentroids = false;
		private          string filename;
		private          bool   filenameEnabled = false;
		private          int    minNumSpikes    = 5;
		
		#region constructors
		/// <summary>
		/// Leaves maxClusters at 0.
		/// </summary>
		public ClusterSpikesOnlineSettings() 	{}
        
        public ClusterSpikesOnlineSettings( int maxClusters)
            : base()
        {
		
			this.maxClusters    = maxClusters;
        }
		#endregion constructors
        
        #region properties
        public int MaxClusters
		{
            get{ return this.maxClusters; }
        }
        
        public double MaxDistance
        {
            get{ return this.maxDistance; }
            set{ this.maxDistance = value; }
        }
        
        public bool FreezeCentroids
        {
            get{ return this.freezeCentroids; }
            set{ this.freezeCentroids = value; }
        }
        
		public int Channel
        {
            get{ return this.channel; }
            set{ this.channel = value; }
        }
		
		public string CentroidsFilename
        {
            get{ return this.filename; }
            set{ this.filename = value; }
        }
        
		public bool FilenameEnabled
        {
            get{ return this.filenameEnabled; }
            set{ this.filenameEnabled = value; }
        }
		
		public int MinNumSpikes
		{
			get{ return this.minNumSpikes; }
			set{ this.minNumSpikes = value; }
		}
		#endregion properties
		
        public override void ReadFromXml( XmlTextReader tr)
        {
        	bool readingMaxDist         = false;
        	bool readingFreezeCentroids = false;
			bool readingChannel         = false;
			bool readingFilename        = false;
			bool readingFilenameEnabled = false;
			bool readingMinNumSpikes    = false;
        	
        	// Each start tag sets its flag and the matching end tag clears it, so a text token is
        	// parsed into whichever field is open. Unknown elements are ignored, and an empty
        	// element yields no text, so its field keeps its current value. Reading stops at the
        	// node_settings end tag or at the end of the stream.
        	while( tr.Read())
            {
				const String NODE_SETTINGS_CLOSE_TAG = "node_settings";
				const String MAX_DIST_TAG            = "max_dist";
				const String FREEZE_CENTROIDS_TAG    = "freeze_centroids";
				const String CHANNEL_TAG             = "channel";
				const String FILENAME_TAG            = "filename";
				const String FILENAME_ENABLED_TAG    = "filename_enabled";
				const String MIN_NUM_SPIKES_TAG      = "min_num_spikes";
				
				switch( tr.NodeType)
                {
					case XmlNodeType.Element:
					{
                		if( tr.Name == MAX_DIST_TAG)
                        {
                			readingMaxDist = true;
                			continue;
                		}
                		
						if( tr.Name == FREEZE_CENTROIDS_TAG)
                        {
                			readingFreezeCentroids = true;
                			continue;
                		}
                		
                		if( tr.Name == CHANNEL_TAG)
                        {
                			readingChannel = true;
                			continue;
                		}
                		
						if( tr.Name == FILENAME_TAG)
                        {
                			readingFilename = true;
                			continue;
                		}
						
						if( tr.Name == FILENAME_ENABLED_TAG)
                        {
                			readingFilenameEnabled = true;
                			continue;
                		}
						
						if( tr.Name == MIN_NUM_SPIKES_TAG)
                        {
                			readingMinNumSpikes = true;
                			continue;
                		}
					}break;
					case XmlNodeType.EndElement:
					{
                		if( tr.Name == MAX_DIST_TAG)
						{
							readingMaxDist = false;
							continue;
						}
						
						if( tr.Name == FREEZE_CENTROIDS_TAG)
						{
							readingFreezeCentroids = false;
							continue;
						}
						
						if( tr.Name == CHANNEL_TAG)
						{
							readingChannel = false;
							continue;
						}
						
						if( tr.Name == FILENAME_TAG)
						{
							readingFilename = false;
							continue;
						}

						if( tr.Name == FILENAME_ENABLED_TAG)
						{
							readingFilenameEnabled = false;
							continue;
						}
						if( tr.Name == MIN_NUM_SPIKES_TAG)
						{
							readingMinNumSpikes = false;
							continue;
						}
						if( tr.Name == NODE_SETTINGS_CLOSE_TAG)
						{
							return;
						}
					}break;
					case XmlNodeType.Text:
						if(readingMaxDist)
							this.maxDistance = Convert.ToDouble( tr.Value);
						
						if(readingFreezeCentroids){
							// Only the exact text "true" sets the flag; anything else, including
							// "True", clears it.
							if( tr.Value == "true"){
								this.freezeCentroids = true;
							}else{
								this.freezeCentroids = false;
							}
						}
						
						if( readingChannel){
							// Converts from the file's one-based numbering; e.g. "3" becomes
							// channel 2.
							this.channel = Convert.ToInt32( tr.Value) - 1;
						}
						if( readingFilename){
							this.filename = tr.Value;
						}
						if( readingFilenameEnabled){
							if( tr.Value == "true")
								this.filenameEnabled = true;
							else
								this.filenameEnabled = false;
						}
						if( readingMinNumSpikes){
							this.minNumSpikes = Convert.ToInt32( tr.Value);
						}
					break;
				}
			}
		}
		
		public override void SaveToStream( StreamWriter sw)
		{
			sw.WriteLine( @"            <node_settings>");
			sw.WriteLine( @"                <max_dist>" + this.maxDistance + @"</max_dist>");
			sw.WriteLine( @"                <freeze_centroids>" + (this.freezeCentroids?"true":"false") + @"</freeze_centroids>");
			// Written one-based to mirror the subtraction in ReadFromXml.
			sw.WriteLine( @"                <channel>" + (this.channel+1) + @"</channel>");
			// A null filename concatenates as an empty element, which reads back as no text and
			// leaves the field unchanged.
			sw.WriteLine( @"                <filename>"
						+ System.Security.SecurityElement.Escape( this.filename)
						+ @"</filename>");
			// The format overload writes an element of the form
			// <filename_enabled>true</filename_enabled>.
			sw.WriteLine( @"                <{0}>{1}</{0}>",
						"filename_enabled",
						this.filenameEnabled ? "true" : "false");
			sw.WriteLine( @"                <min_num_spikes>"
						+ this.minNumSpikes
						+ @"</min_num_spikes>");
			sw.WriteLine(@"            </node_settings>");
		}
		
        public override object Clone()
        {
			// Built through the int constructor because maxClusters is readonly and cannot be
			// assigned after construction.
			ClusterSpikesOnlineSettings settings = new ClusterSpikesOnlineSettings( maxClusters);
			
			settings.maxDistance      = this.maxDistance;
			settings.freezeCentroids  = this.freezeCentroids;
			settings.channel          = this.channel;
			settings.filename         = this.filename;
			settings.filenameEnabled  = this.filenameEnabled;
			settings.minNumSpikes     = this.minNumSpikes;
			
			return settings;
        }
    }
}
