using System;
using System.Xml;
using System.IO;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
    using NoStimAcquireMed64Data;

    /// <summary>
    /// Encapsulates the user-selectable settings for the DisplayRawDataNode.
    /// </summary>
    public class DisplayRawDataSettings : BaseNodeSettings_old
    {
        private int channel = 1; // 1-based, as the GUI shows and checks it
        private int traceDuration_ms = 500;

        // Yaxis limits - doubles
        private double yMinAxis_uV = -10.0;
        private double yMaxAxis_uV = 10.0; 
        private double xMinAxis_ms = 0;
        private double xMaxAxis_ms = 100.0;

        private bool[] activeChannels_cpy = null;

        // Provide access to the x-min boundaries for the axis
        public double XMinAxisOffset_s
        {
            get	{ return(xMinAxis_ms/1000.0); }
            set	{ xMinAxis_ms = value * 1000.0; }
        }

        // Provide access to the x-max boundaries for the axis
        public double XMaxAxisOffset_s
        {
            get	{ return(xMaxAxis_ms/1000.0); }
            set	{ xMaxAxis_ms = value * 1000.0; }
        }

        // Provide access to the y-min boundaries for the axis
        public double YMinAxis_uV
        {
            get	{ return(yMinAxis_uV); }
            set	{ yMinAxis_uV = value; }
        }
       
        // Provide access to the y-max boundaries for the axis
        public double YMaxAxis_uV
        {
            get	{ return(yMaxAxis_uV); }
            set	{ yMaxAxis_uV = value; }
        }

        // ActiveChannels_cpy
        // Purpose:  Access to the currently "Active" DisplayRawData channels + their copy.
        public bool[] ActiveChannels_cpy
        {
            get { return(this.activeChannels_cpy); }
            set { this.activeChannels_cpy = value; }
        }

        // Functions
        #region Properties + Functionality
        // GetSnapshot
        // Purpose:  Uses settings mirroring in a thread-safe way to take "snapshot" settings for
        //           processing in the DisplayRawDataNode.  This allows the Node to work without
        //           locking up the GUI while it uses settings.  No setters are valid for these
        //           snapshots.
        public override object GetSnapshot()
        {
            DisplayRawDataSettings snapshot = new DisplayRawDataSettings();
            snapshot.isSnapshot = true;	// don't lock on getters!

            lock(this)
            {
                snapshot.channel = this.channel;
                snapshot.traceDuration_ms = this.traceDuration_ms;
            }

            return(snapshot);
        }

        // Channel
        // Purpose:  Manage access to this property.  Not valid for snapshot versions
        public int Channel 
        {
            get
            {
                if (this.isSnapshot)
                {
                    return(this.channel);
                }
                else
                {
                    lock(this)
                    {
                        return(this.channel);
                    }
                }
            }
            set
            {
                if (this.isSnapshot)
                {
                    throw(PDebug.Ex(this,"Operation not valid when argument is 'snapshot' settings"));
                }
                else
                {
                    lock(this)
                    {
                        this.channel = value;
                    }
                }
            }
        }

        // TraceDuration_ms
        // Purpose:  Manage access to this property.  Not valid for snapshot versions
        public int TraceDuration_ms 
        {
            get
            {
                if (this.isSnapshot)
                {
                    return(this.traceDuration_ms);
                }
                else
                {
                    lock(this)
                    {
                        return(this.traceDuration_ms);
                    }
                }
            }
            set
            {
                if (this.isSnapshot)
                {
                    throw(PDebug.Ex(this,"Operation not valid when argument is 'snapshot' settings"));
                }
                else
                {
                    lock(this)
                    {
                        this.traceDuration_ms = value;
                    }
                }
            }
        }

        #endregion
        #region XML Serialization
        // SaveToStream
        // Purpose:  Saves this object to an XML stream.
        public override void SaveToStream(StreamWriter sw)
        {
            sw.WriteLine("            <node_settings>");
            lock(this)
            {
                sw.WriteLine("                <channel>"+this.channel+"</channel>");
                sw.WriteLine("                <trace_duration_ms>"+this.traceDuration_ms+"</trace_duration_ms>");
                sw.WriteLine("                <yMinAxis>"+this.yMinAxis_uV+"</yMinAxis>");
                sw.WriteLine("                <yMaxAxis>"+this.yMaxAxis_uV+"</yMaxAxis>");
                sw.WriteLine("                <xMinAxis>"+this.xMinAxis_ms+"</xMinAxis>");
                sw.WriteLine("                <xMaxAxis>"+this.xMaxAxis_ms+"</xMaxAxis>");
            }
            sw.WriteLine("            </node_settings>");
        }

        // ReadFromXml
        // Purpose:  Reads an object from an open XmlTextReader stream.
        // Notes:    On entry state is at the START_ELEMENT of the object it is assigned to read.  On exit
        //           the state is at the matching END_ELEMENT.
        public override void ReadFromXml(XmlTextReader tr)
        {
            bool readingChannel = false;
            bool readingTraceDuration = false;

            bool readingYMin = false;
            bool readingYMax = false;
            bool readingXMin = false;
            bool readingXMax = false;

            int tmpChan = -1;
            int tmpTrace = -1;

            while(tr.Read())
            {
                // Elements, end elements & text nodes only
                if (tr.NodeType != XmlNodeType.Element && tr.NodeType != XmlNodeType.EndElement && tr.NodeType != XmlNodeType.Text)
                    continue;

                // Start element detected
                if (tr.NodeType == XmlNodeType.Element)
                {
                    if (tr.Name == "channel") readingChannel = true;
                    else if (tr.Name == "trace_duration_ms") readingTraceDuration = true;
                    else if (tr.Name == "yMinAxis") readingYMin = true;
                    else if (tr.Name == "yMaxAxis") readingYMax = true;
                    else if (tr.Name == "xMinAxis") readingXMin = true;
                    else if (tr.Name == "xMaxAxis") readingXMax = true;
                    continue;
                }

                // End element detected
                if (tr.NodeType == XmlNodeType.EndElement)
                {
                    if (tr.Name == "channel") readingChannel = false;
                    else if (tr.Name == "trace_duration_ms") readingTraceDuration = false;
                    else if (tr.Name == "yMinAxis") readingYMin = false;
                    else if (tr.Name == "yMaxAxis") readingYMax = false;
                    else if (tr.Name == "xMinAxis") readingXMin = false;
                    else if (tr.Name == "xMaxAxis") readingXMax = false;
                    else if (tr.Name == "node_settings") break;
                    continue;
                }

                // Text element detected
                if (tr.NodeType == XmlNodeType.Text)
                {
                    if (readingChannel)
                        tmpChan = Convert.ToInt32(tr.Value);
                    if (readingTraceDuration)
                        tmpTrace = Convert.ToInt32(tr.Value);
                    if (readingYMin)
                        this.yMinAxis_uV = Convert.ToDouble(tr.Value);
                    if (readingYMax)
                        this.yMaxAxis_uV = Convert.ToDouble(tr.Value);
                    if (readingXMin)
                        this.xMinAxis_ms = Convert.ToDouble(tr.Value);
                    if (readingXMax)
                        this.xMaxAxis_ms = Convert.ToDouble(tr.Value);
                }
            }

            lock(this)
            {
                this.channel = tmpChan;
                this.traceDuration_ms = tmpTrace;
            }   
        }
        #endregion
    }
}
