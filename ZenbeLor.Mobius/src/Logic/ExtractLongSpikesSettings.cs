/*
 * Holds spike extraction settings for 64 channels: positive and negative thresholds in millivolts,
 * pre and post window lengths in milliseconds, two per-channel flag arrays and one spike limit
 * value in hertz. The constructor fills every channel with defaults, and the getters and setters
 * read or change single entries. SaveToStream writes a node_settings XML fragment that ReadFromXml
 * parses back into the same fields. ReadFromXml replaces five of the six arrays with zeroed ones
 * before parsing, so any values missing from the XML become zero or false instead of the
 * constructor defaults. Clone returns an instance whose arrays are separate from this one's.
 */
using System.IO;
using System.Xml;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
    public class ExtractLongSpikesSettings : BaseNodeSettings
    {
        /// <summary>
        /// Fixed channel count; the constructor and ReadFromXml size every array to it, and Clone
        /// copies into arrays of this size.
        /// </summary>
        private const int nChannels = 64;

        public double[] posThresholds_mV { get; set; }
        /// <summary>
        /// Returns the same array instance as posThresholds_mV, so writes through it change the
        /// stored thresholds directly and skip the sign forcing in SetPosThreshold_mV.
        /// </summary>
        public double[] PosThresholds_mV_ref { get { return posThresholds_mV; } }

        public double[] negThresholds_mV { get; set; }
        /// <summary>
        /// Same live array as negThresholds_mV; writes through it are not forced non-positive.
        /// </summary>
        public double[] NegThresholds_mV_ref { get { return negThresholds_mV; } }

        /// <summary>
        /// SetPre_ms and SetPost_ms write one value into every entry, so these windows only differ
        /// per channel after loading XML that lists different values.
        /// </summary>
        private double[] pre_ms;
        private double[] post_ms;

        /// <summary>
        /// checkedChannels is what SaveToStream writes and ReadFromXml reads as enabled_channels;
        /// enabledChannels is never saved or loaded, and ReadFromXml leaves it as it was.
        /// </summary>
        private bool[] checkedChannels;
        private bool[] enabledChannels;

        private int channelSpikeLimit_Hz = 100;

        /// <summary>
        /// Defaults per channel: thresholds of +0.03 and -0.03 mV, a 1.0 ms pre window, a 2.5 ms
        /// post window, and both flags set.
        /// </summary>
        public ExtractLongSpikesSettings()
        {
            posThresholds_mV = new double[nChannels];
            negThresholds_mV = new double[nChannels];
            pre_ms = new double[nChannels];
            post_ms = new double[nChannels];
            checkedChannels = new bool[nChannels];
            enabledChannels = new bool[nChannels];

            for (int i = 0; i < nChannels; ++i)
            {
                posThresholds_mV[i] = 0.03;
                negThresholds_mV[i] = -0.03;
                pre_ms[i] = 1.0;
                post_ms[i] = 2.5;
                checkedChannels[i] = true;
                enabledChannels[i] = true;
            }
        }

        public int ChannelSpikeLimit_Hz
        {
            get { return channelSpikeLimit_Hz; }
            set { channelSpikeLimit_Hz = value; }
        }

        /// <summary>
        /// Each array is written as its values, each followed by a space, so 64 entries give 64
        /// tokens and a trailing space inside the element; ReadFromXml relies on its index guard to
        /// skip the empty piece this leaves.
        /// </summary>
        public override void SaveToStream(StreamWriter sw)
        {
            sw.WriteLine("            <node_settings>");

            string option = "channelSpikeLimit_Hz";
            sw.WriteLine(string.Format("                <{0}>{1}</{0}>", option, channelSpikeLimit_Hz));

            sw.Write("                <posThresholds_mV>");
            for (int i = 0; i < posThresholds_mV.Length; ++i)
            {
                sw.Write(posThresholds_mV[i] + " ");
            }
            sw.WriteLine("</posThresholds_mV>");

            sw.Write("                <negThresholds_mV>");
            for (int i = 0; i < negThresholds_mV.Length; ++i)
            {
                sw.Write(negThresholds_mV[i] + " ");
            }
            sw.WriteLine("</negThresholds_mV>");

            sw.Write("                <pre_ms>");
            for (int i = 0; i < pre_ms.Length; ++i)
            {
                sw.Write(pre_ms[i] + " ");
            }
            sw.WriteLine("</pre_ms>");

            sw.Write("                <post_ms>");
            for (int i = 0; i < post_ms.Length; ++i)
            {
                sw.Write(post_ms[i] + " ");
            }
            sw.WriteLine("</post_ms>");

            // The enabled_channels element carries checkedChannels, not enabledChannels.
            sw.Write("                <enabled_channels>");
            for (int i = 0; i < checkedChannels.Length; ++i)
            {
                sw.Write(checkedChannels[i] + " ");
            }
            sw.WriteLine("</enabled_channels>");

            sw.WriteLine("            </node_settings>");
        }

        /// <summary>
        /// Tracks which element is open with one flag per element, sets it on the start tag and
        /// clears it on the end tag, and routes each text node to the array or value of the open
        /// element. It returns at the node_settings end tag; without one it reads until the reader
        /// runs out.
        /// </summary>
        public override void ReadFromXml(XmlTextReader tr)
        {
            bool posOption = false;
            bool negOption = false;
            bool preOption = false;
            bool postOption = false;
            bool enabledChannelsOption = false;
            bool channelSpikeLimitOption = false;

            // Fresh zeroed arrays, so a file that omits an element leaves that array at 0.0 or
            // false for every channel.
            posThresholds_mV = new double[nChannels];
            negThresholds_mV = new double[nChannels];
            pre_ms = new double[nChannels];
            post_ms = new double[nChannels];
            checkedChannels = new bool[nChannels];

            while (tr.Read())
            {
                if (tr.NodeType == XmlNodeType.Element || tr.NodeType == XmlNodeType.EndElement ||
                    tr.NodeType == XmlNodeType.Text)
                {
                    if (tr.NodeType == XmlNodeType.Element)
                    {
                        if (tr.Name == "posThresholds_mV")
                        {
                            posOption = true;
                        }
                        else if (tr.Name == "negThresholds_mV")
                        {
                            negOption = true;
                        }
                        else if (tr.Name == "pre_ms")
                        {
                            preOption = true;
                        }
                        else if (tr.Name == "post_ms")
                        {
                            postOption = true;
                        }
                        else if (tr.Name == "channelSpikeLimit_Hz")
                        {
                            channelSpikeLimitOption = true;
                        }
                        else if (tr.Name == "enabled_channels")
                        {
                            enabledChannelsOption = true;
                        }
                    }
                    else if (tr.NodeType == XmlNodeType.EndElement)
                    {
                        if (tr.Name == "posThresholds_mV")
                        {
                            posOption = false;
                        }
                        else if (tr.Name == "negThresholds_mV")
                        {
                            negOption = false;
                        }
                        else if (tr.Name == "pre_ms")
                        {
                            preOption = false;
                        }
                        else if (tr.Name == "post_ms")
                        {
                            postOption = false;
                        }
                        else if (tr.Name == "channelSpikeLimit_Hz")
                        {
                            channelSpikeLimitOption = false;
                        }
                        else if (tr.Name == "enabled_channels")
                        {
                            enabledChannelsOption = false;
                        }
                        else if (tr.Name == "node_settings")
                        {
                            return;
                        }
                    }
                    else if (tr.NodeType == XmlNodeType.Text)
                    {
                        // Kept outside the else-if chain because the spike limit is a single
                        // value; Convert.ToInt32 throws if the text is not an integer.
                        if (channelSpikeLimitOption)
                        {
                            channelSpikeLimit_Hz = System.Convert.ToInt32(tr.Value);
                        }
                        if (posOption)
                        {
                            // With 64 values and the trailing space from SaveToStream, Split gives
                            // 65 pieces; the last, empty piece falls at index 64, which the guard
                            // skips, and so does any value past the 64th.
                            string[] doubles = tr.Value.Split(' ');
                            int idx = 0;
                            foreach (string d in doubles)
                            {
                                if (idx < posThresholds_mV.Length)
                                {
                                    posThresholds_mV[idx] = System.Convert.ToDouble(d);
                                }

                                ++idx;
                            }
                        }
                        else if (negOption)
                        {
                            string[] doubles = tr.Value.Split(' ');
                            int idx = 0;
                            foreach (string d in doubles)
                            {
                                if (idx < negThresholds_mV.Length)
                                {
                                    negThresholds_mV[idx] = System.Convert.ToDouble(d);
                                }

                                ++idx;
                            }
                        }
                        else if (preOption)
                        {
                            string[] doubles = tr.Value.Split(' ');
                            int idx = 0;
                            foreach (string d in doubles)
                            {
                                if (idx < pre_ms.Length)
                                {
                                    pre_ms[idx] = System.Convert.ToDouble(d);
                                }

                                ++idx;
                            }
                        }
                        else if (postOption)
                        {
                            string[] doubles = tr.Value.Split(' ');
                            int idx = 0;
                            foreach (string d in doubles)
                            {
                                if (idx < post_ms.Length)
                                {
                                    post_ms[idx] = System.Convert.ToDouble(d);
                                }

                                ++idx;
                            }
                        }
                        else if (enabledChannelsOption)
                        {
                            // Convert.ToBoolean parses the True and False tokens that SaveToStream
                            // writes for each flag.
                            string[] bools = tr.Value.Split(' ');
                            int idx = 0;
                            foreach (string b in bools)
                            {
                                if (idx < checkedChannels.Length)
                                {
                                    checkedChannels[idx] = System.Convert.ToBoolean(b);
                                }

                                ++idx;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Throws the exception that PDebug.Ex builds when channel is below zero or above
        /// nChannels, or when val is NaN; setters call it before storing anything.
        /// </summary>
        private void ValidateSetArguments(int channel, double val)
        {
            if (channel < 0 || channel > nChannels)
            {
                throw PDebug.Ex(this, "channel is invalid: " + channel);
            }
            else if (double.IsNaN(val))
            {
                throw PDebug.Ex(this, "value is NaN");
            }
        }

        /// <summary>
        /// The getters do no checking, so an index outside 0 to 63 throws IndexOutOfRangeException
        /// from the array access.
        /// </summary>
        public double GetPosThreshold_mV(int channel)
        {
            return posThresholds_mV[channel];
        }

        public bool GetCheckedChannelState(int channel)
        {
            return checkedChannels[channel];
        }

        /// <summary>
        /// Unlike the threshold setters, the flag setters skip ValidateSetArguments and depend only
        /// on the array bounds.
        /// </summary>
        public void SetCheckedChannelState(int channel, bool value)
        {
            checkedChannels[channel] = value;
        }

        public bool GetEnabledChannelState(int channel)
        {
            return enabledChannels[channel];
        }

        public void SetEnabledChannelState(int channel, bool value)
        {
            enabledChannels[channel] = value;
        }



        /// <summary>
        /// The sign is forced before validation, so -0.05 is stored as 0.05; NaN fails both
        /// comparisons, stays NaN and is then rejected.
        /// </summary>
        public void SetPosThreshold_mV(int channel, double val)
        {
            val = (val >= 0) ? val : -val; // Force non-negative
            ValidateSetArguments(channel, val);

            posThresholds_mV[channel] = val;            
        }

        public double GetNegThreshold_mV(int channel)
        {
            return negThresholds_mV[channel];
        }

        /// <summary>
        /// Mirror of SetPosThreshold_mV: 0.05 is stored as -0.05, while -0.05 and 0 pass through
        /// unchanged.
        /// </summary>
        public void SetNegThreshold_mV(int channel, double val)
        {
            val = (val <= 0) ? val : -val; // Force non-positive
            ValidateSetArguments(channel, val);

            negThresholds_mV[channel] = val;  
        }

        public double GetPre_ms(int channel)
        {
            return pre_ms[channel];
        }

        /// <summary>
        /// Scans from index 0 upward and keeps the largest value, so windows of 1.0, 3.0 and 2.0
        /// give 3.0; index 0 must exist, which the fixed array size ensures.
        /// </summary>
        public double GetMaxPre_ms()
        {
            double max = pre_ms[0];
            for (int i = 1; i < pre_ms.Length; ++i)
            {
                if (pre_ms[i] > max)
                {
                    max = pre_ms[i];
                }
            }
            return max;
        }

        /// <summary>
        /// The channel argument is only validated; val is then written into every channel's pre
        /// window.
        /// </summary>
        public void SetPre_ms(int channel, double val)
        {
            ValidateSetArguments(channel, val);
            for (int i = 0; i < pre_ms.Length; ++i)
            {
                pre_ms[i] = val;
            }
        }

        public double GetPost_ms(int channel)
        {
            return post_ms[channel];
        }

        /// <summary>
        /// Same linear scan as GetMaxPre_ms, applied to the post windows.
        /// </summary>
        public double GetMaxPost_ms()
        {
            double max = post_ms[0];
            for (int i = 1; i < post_ms.Length; ++i)
            {
                if (post_ms[i] > max)
                {
                    max = post_ms[i];
                }
            }
            return max;
        }

        /// <summary>
        /// As with SetPre_ms, one validated value replaces the post window of every channel.
        /// </summary>
        public void SetPost_ms(int channel, double val)
        {
            ValidateSetArguments(channel, val);
            for (int i = 0; i < post_ms.Length; ++i)
            {
                post_ms[i] = val;
            }
        }

        /// <summary>
        /// The new instance starts with constructor defaults, and every array is then overwritten
        /// element by element, so the clone and the original share no arrays. CopyTo throws if a
        /// source array was replaced through a property setter with one longer than nChannels.
        /// </summary>
        public override object Clone()
        {
            ExtractLongSpikesSettings clone = new ExtractLongSpikesSettings();

            posThresholds_mV.CopyTo(clone.posThresholds_mV, 0);
            negThresholds_mV.CopyTo(clone.negThresholds_mV, 0);
            pre_ms.CopyTo(clone.pre_ms, 0);
            post_ms.CopyTo(clone.post_ms, 0);
            checkedChannels.CopyTo(clone.checkedChannels, 0);
            enabledChannels.CopyTo(clone.enabledChannels, 0);
            clone.channelSpikeLimit_Hz = channelSpikeLimit_Hz;

            return clone;
        }
    }
}
