/*
 * Holds per-channel spike detection settings for 64 channels (positive and negative thresholds in
 * mV, pre and post window lengths in ms), plus a spike limit and an extraction switch, and writes
 * them to and reads them from an XML fragment. The constructor gives every channel a default. The
 * setters check the channel index and reject NaN, while the getters index the arrays directly.
 * SaveToStream writes a node_settings element whose child elements hold space-separated values.
 * ReadFromXml reads up to the closing node_settings tag and fills the arrays from those elements
 * in whatever order they appear.
 */
namespace ZenbeLor.Mobius.Logic
{
    using System;
    using System.IO;
    using System.Xml;
    using ZenbeLor.Tools.Diagnostics;

    /// <summary>
    /// Spike extraction settings.
    /// </summary>
    public class ExtractSpikesSettings : BaseNodeSettings
    {
        /// <summary>
        /// Sets the length of every per-channel array. Every allocation here uses it, so the arrays
        /// are always 64 long and the CopyTo calls in Clone always fit.
        /// </summary>
        private const int nChannels = 64;

        /// <summary>
        /// Threshold to detect spikes on the positive side of 0V.
        /// </summary>
        private double[] posThresholds_mV;

        /// <summary>
        /// Negative spike detection threshold.
        /// </summary>
        private double[] negThresholds_mV;

        /// <summary>
        /// Size of pre-region.
        /// </summary>
        private double[] pre_ms;

        /// <summary>
        /// Size of post-region.
        /// </summary>
        private double[] post_ms;

        /// <summary>
        /// Give us an option to disable extraction at application level.
        /// </summary>
        private bool disableExtraction;
        /// <summary>
        /// Neither SaveToStream nor ReadFromXml touches this flag, so it exists only in memory, and
        /// a newly constructed or cloned instance has it false.
        /// </summary>
        public bool DisableExtraction
        {
            get { return this.disableExtraction; }
            set { this.disableExtraction = value; }
        }

        /// <summary>
        /// Maximum spike count.
        /// </summary>
        public int MaxSpikes
        {
            get { return maxSpikes; }
            set { maxSpikes = value; }
        }
        /// <summary>
        /// The default of 100 holds until the setter or a maxSpikes element read by ReadFromXml
        /// replaces it.
        /// </summary>
        private int maxSpikes = 100;


        /// <summary>
        /// Every channel starts with thresholds of +0.5 mV and -0.5 mV, a 1 ms pre-region and a 2.5
        /// ms post-region.
        /// </summary>
        public ExtractSpikesSettings()
        {
            posThresholds_mV = new double[nChannels];
            negThresholds_mV = new double[nChannels];

            pre_ms = new double[nChannels];
            post_ms = new double[nChannels];

            for (int i = 0; i < nChannels; i++)
            {
                posThresholds_mV[i] = 0.5;
                negThresholds_mV[i] = -0.5;
                pre_ms[i] = 1;
                post_ms[i] = 2.5;
            }
        }

        public override void SaveToStream(StreamWriter sw)
        {
            sw.WriteLine("            <node_settings>");
            sw.WriteLine("                <maxSpikes>" + maxSpikes + "</maxSpikes>");

            sw.Write("                <posThresholds_mV>");
            for (int i = 0; i < posThresholds_mV.Length; i++)
            {
                sw.Write(posThresholds_mV[i] + " ");
            }
            sw.WriteLine("</posThresholds_mV>");

            sw.Write("                <negThresholds_mV>");
            for (int i = 0; i < negThresholds_mV.Length; i++)
            {
                sw.Write(negThresholds_mV[i] + " ");
            }
            sw.WriteLine("</negThresholds_mV>");

            sw.Write("                <pre_ms>");
            for (int i = 0; i < pre_ms.Length; i++)
            {
                sw.Write(pre_ms[i] + " ");
            }
            sw.WriteLine("</pre_ms>");

            sw.Write("                <post_ms>");
            for (int i = 0; i < post_ms.Length; i++)
            {
                sw.Write(post_ms[i] + " ");
            }
            sw.WriteLine("</post_ms>");

            sw.WriteLine("            </node_settings>");
        }

        /// <summary>
        /// Reads forward until the end tag of node_settings and returns with the reader on that
        /// tag; unknown elements are passed over. A flag per known element marks that the next text
        /// node belongs to it. The four arrays are first replaced with zero-filled ones, so a
        /// channel missing from the file ends at 0 rather than at the constructor defaults, and
        /// arrays handed out earlier by the _ref properties are no longer this instance's.
        /// </summary>
        public override void ReadFromXml(XmlTextReader tr)
        {
            bool isInsideThresholdPos = false;
            bool isInsideThresholdNeg = false;
            bool isInsidePre = false;
            bool isInsidePost = false;
            bool isInsideMaxSpikes = false;

            posThresholds_mV = new double[nChannels];
            negThresholds_mV = new double[nChannels];

            pre_ms = new double[nChannels];
            post_ms = new double[nChannels];

            while (tr.Read())
            {
                // Only start tags, end tags and text drive the flags; attributes, whitespace and
                // other node kinds are skipped.
                if (tr.NodeType == XmlNodeType.Element || tr.NodeType == XmlNodeType.EndElement || tr.NodeType == XmlNodeType.Text)
                {
                    if (tr.NodeType == XmlNodeType.Element)
                    {
                        if (tr.Name == "maxSpikes")
                        {
                            isInsideMaxSpikes = true;
                            continue;
                        }

                        if (tr.Name == "posThresholds_mV")
                        {
                            isInsideThresholdPos = true;
                            continue;
                        }

                        if (tr.Name == "negThresholds_mV")
                        {
                            isInsideThresholdNeg = true;
                            continue;
                        }

                        if (tr.Name == "pre_ms")
                        {
                            isInsidePre = true;
                            continue;
                        }

                        if (tr.Name == "post_ms")
                        {
                            isInsidePost = true;
                            continue;
                        }
                    }

                    if (tr.NodeType == XmlNodeType.EndElement)
                    {
                        if (tr.Name == "maxSpikes")
                        {
                            isInsideMaxSpikes = false;
                            continue;
                        }

                        if (tr.Name == "posThresholds_mV")
                        {
                            isInsideThresholdPos = false;
                            continue;
                        }

                        if (tr.Name == "negThresholds_mV")
                        {
                            isInsideThresholdNeg = false;
                            continue;
                        }

                        if (tr.Name == "pre_ms")
                        {
                            isInsidePre = false;
                            continue;
                        }

                        if (tr.Name == "post_ms")
                        {
                            isInsidePost = false;
                            continue;
                        }

                        if (tr.Name == "node_settings")
                        {
                            return;
                        }
                    }

                    if (tr.NodeType == XmlNodeType.Text)
                    {
                        if (isInsideMaxSpikes)
                        {
                            // Convert.ToInt32 throws on text that is not an integer, which ends
                            // the read partway through, with the arrays already reset.
                            maxSpikes = Convert.ToInt32(tr.Value);
                        }

                        if (isInsideThresholdPos)
                        {
                            string[] vals = tr.Value.Split(' ');

                            int i = 0;
                            foreach (string s in vals)
                            {
                                if (i < posThresholds_mV.Length)
                                {
                                    posThresholds_mV[i] = Convert.ToDouble(s);
                                }
                                i++;
                            }
                            continue;
                        }

                        if (isInsideThresholdNeg)
                        {
                            // Parsed the same way as the positive thresholds: extra tokens are
                            // ignored and missing channels stay 0.
                            string[] vals = tr.Value.Split(' ');

                            int i = 0;
                            foreach (string s in vals)
                            {
                                if (i < negThresholds_mV.Length)
                                {
                                    negThresholds_mV[i] = Convert.ToDouble(s);
                                }
                                i++;
                            }
                            continue;
                        }

                        if (isInsidePre)
                        {
                            // Same token handling as above, filling the pre-region lengths in ms.
                            string[] vals = tr.Value.Split(' ');

                            int i = 0;
                            foreach (string s in vals)
                            {
                                if (i < pre_ms.Length)
                                {
                                    pre_ms[i] = Convert.ToDouble(s);
                                }
                                i++;
                            }
                            continue;
                        }

                        if (isInsidePost)
                        {
                            // Same token handling again, for the post-region lengths in ms.
                            string[] vals = tr.Value.Split(' ');

                            int i = 0;
                            foreach (string s in vals)
                            {
                                if (i < post_ms.Length)
                                {
                                    post_ms[i] = Convert.ToDouble(s);
                                }
                                i++;
                            }
                            continue;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// All four setters share this check: the channel must be 0 to 63 and the value must not be
        /// NaN. Infinities and any other magnitude pass. The exception thrown is the one PDebug.Ex
        /// returns.
        /// </summary>
        private void ValidateSetArguments(int channel, double val)
        {
            if (channel < 0 || channel >= nChannels)
            {
                throw PDebug.Ex(this, "channel is invalid: " + channel);
            }

            if (double.IsNaN(val))
            {
                throw PDebug.Ex(this, "value is NaN");
            }
        }

        /// <summary>
        /// The getters do not validate, so a channel outside 0 to 63 throws
        /// IndexOutOfRangeException from the array access.
        /// </summary>
        public double GetPosThreshold_mV(int channel)
        {
            return this.posThresholds_mV[channel];
        }

        public void SetPosThreshold_mV(int channel, double val)
        {
            ValidateSetArguments(channel, val);
            // Stored as a magnitude, so -0.8 becomes 0.8 and this setter never stores a negative
            // positive threshold.
            this.posThresholds_mV[channel] = Math.Abs(val);
        }

        public double GetNegThreshold_mV(int channel)
        {
            return this.negThresholds_mV[channel];
        }

        public void SetNegThreshold_mV(int channel, double val)
        {
            ValidateSetArguments(channel, val);
            // Stored as given, with no sign change, so passing 0.8 here keeps +0.8.
            this.negThresholds_mV[channel] = val;
        }

        public double GetPre_ms(int channel)
        {
            return this.pre_ms[channel];
        }

        public void SetPre_ms(int channel, double val)
        {
            ValidateSetArguments(channel, val);
            // No lower bound is applied, so zero or a negative length is stored as is.
            this.pre_ms[channel] = val;
        }

        public double GetPost_ms(int channel)
        {
            return this.post_ms[channel];
        }

        public void SetPost_ms(int channel, double val)
        {
            ValidateSetArguments(channel, val);
            this.post_ms[channel] = val;
        }

        /// <summary>
        /// Returns the live array, not a copy: writing into it changes this instance's thresholds
        /// with no validation.
        /// </summary>
        public double[] PosThresholds_mV_ref
        {
            get { return posThresholds_mV; }
        }

        public double[] NegThresholds_mV_ref
        {
            get { return negThresholds_mV; } 
        }

        /// <summary>
        /// The copy comes from the constructor, so its arrays already have length 64 for CopyTo to
        /// fill, and they are separate arrays from this instance's. MaxSpikes is copied, while
        /// DisableExtraction on the copy is the constructor value, false.
        /// </summary>
        public override object Clone()
        {
            ExtractSpikesSettings nss = new ExtractSpikesSettings();

            this.posThresholds_mV.CopyTo(nss.posThresholds_mV, 0);
            this.negThresholds_mV.CopyTo(nss.negThresholds_mV, 0);
            this.pre_ms.CopyTo(nss.pre_ms, 0);
            this.post_ms.CopyTo(nss.post_ms, 0);
            nss.maxSpikes = this.maxSpikes;

            return nss;
        }
    }
}
