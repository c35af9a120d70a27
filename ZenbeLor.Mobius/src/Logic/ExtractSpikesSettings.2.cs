/*
 * Holds spike-extraction settings for 64 channels (a positive and a negative threshold in
 * millivolts, and a pre and post window in milliseconds for each channel), plus a disable flag and
 * a spike cap, and moves them to and from XML text. SaveToStream writes a <node_settings> block
 * with each array as space-separated numbers. ReadFromXml parses that block back from a reader
 * already inside it and stops at </node_settings>. Per-channel setters first check the channel and
 * reject NaN, while the getters and _ref properties read the arrays directly. Clone copies every
 * array and both scalars into a fresh instance.
 */
using System;
using System.Xml;
using System.IO;

namespace ZenbeLor.Mobius.Logic
{
	public class ExtractSpikesSettings : BaseNodeSettings
	{
        /// <summary>
        /// Sets the length of all four per-channel arrays; the constructor, ReadFromXml and
        /// ValidateSetArguments all depend on it, and Clone relies on every array having this
        /// length for CopyTo to fit.
        /// </summary>
        private const int nChannels= 64;
        
        double[] posThresholds_mV;
		public bool DisableExtraction
		{
			get { return disableExtraction; }
			set { disableExtraction= value; }
		}

        public int MaxSpikes
        {
            get { return maxSpikes; }
            set { maxSpikes = value; }
        }

        private int maxSpikes = 100;


        double[] negThresholds_mV;
        double[] pre_ms;
        double[] post_ms;

        private bool disableExtraction = false;

        /// <summary>
        /// Every channel starts with thresholds of +0.5 and -0.5 mV, a 1.0 ms pre window and a 2.5
        /// ms post window.
        /// </summary>
        public ExtractSpikesSettings()
            : base()
		{
            posThresholds_mV = new double[nChannels];
            negThresholds_mV = new double[nChannels];
            pre_ms = new double[nChannels];
            post_ms = new double[nChannels];

            for (int i = 0; i < nChannels; i++) 
            {
                posThresholds_mV[i] = 0.5;
                negThresholds_mV[i] = -0.5;
                pre_ms[i] = 1.0;
                post_ms[i] = 2.5;
            }
		}

        /// <summary>
        /// Each array value is followed by a space, so 64 values leave a trailing space before the
        /// closing tag; ReadFromXml's bounds check skips the empty entry this produces. Booleans
        /// come out as True or False from bool.ToString, which Convert.ToBoolean accepts when
        /// reading.
        /// </summary>
        public override void SaveToStream(StreamWriter sw)
        {
            sw.WriteLine(@"            <node_settings>");
            
            string tag= "disable";
            sw.WriteLine(String.Format(@"                <{0}>{1}</{0}>", tag, disableExtraction));

            sw.WriteLine(@"                <maxSpikes>" + maxSpikes + "</maxSpikes>");
            
            sw.Write(@"                <posThresholds_mV>");
            for (int i = 0; i < posThresholds_mV.Length; i++)
            {
                sw.Write(posThresholds_mV[i] + " ");
            }
            sw.WriteLine(@"</posThresholds_mV>");

            sw.Write(@"                <negThresholds_mV>");
            for (int i = 0; i < negThresholds_mV.Length; i++)
            {
                sw.Write(negThresholds_mV[i] + " ");
            }
            sw.WriteLine(@"</negThresholds_mV>");

            sw.Write(@"                <pre_ms>");
            for (int i = 0; i < pre_ms.Length; i++)
            {
                sw.Write(pre_ms[i] + " ");
            }
            sw.WriteLine(@"</pre_ms>");

            sw.Write(@"                <post_ms>");
            for (int i = 0; i < post_ms.Length; i++)
            {
                sw.Write(post_ms[i] + " ");
            }
            sw.WriteLine(@"</post_ms>");

            sw.WriteLine(@"            </node_settings>");
        }

        /// <summary>
        /// Expects the reader to be inside &lt;node_settings&gt;; one flag per child tag records
        /// which element is open, and text nodes are assigned to the matching field. The arrays are
        /// first replaced with zero-filled ones, so a missing or short list leaves zeros for those
        /// channels, not the earlier values or the constructor defaults. disableExtraction and
        /// maxSpikes keep their current values if their tags are absent.
        /// </summary>
        public override void ReadFromXml(XmlTextReader tr)
        {
            bool inPosThresholdTag= false;
            bool inNegThresholdTag = false;
            bool inPreMsTag = false;
            bool inPostMsTag = false;

            posThresholds_mV = new double[nChannels];
            negThresholds_mV = new double[nChannels];
            pre_ms = new double[nChannels];
            post_ms = new double[nChannels];

            bool inMaxSpikesTag = false;
            bool inDisableExtractionTag= false;

            // If the input ends before </node_settings>, Read returns false and the loop ends,
            // keeping whatever was already parsed.
            while (tr.Read())
            {
                if (tr.NodeType == XmlNodeType.Element 
                    || tr.NodeType == XmlNodeType.EndElement 
                    || tr.NodeType == XmlNodeType.Text)
                {
                    if (tr.NodeType == XmlNodeType.Element)
                    {
                        if (tr.Name == "maxSpikes")
                        {
                            inMaxSpikesTag = true;
                            continue; 
                        }

                        if (tr.Name == "posThresholds_mV")
                        {
                            inPosThresholdTag = true;
                            continue;
                        }

                        if (tr.Name == "negThresholds_mV")
                        {
                            inNegThresholdTag = true;
                            continue;
                        }

                        if (tr.Name == "pre_ms")
                        {
                            inPreMsTag = true;
                            continue;
                        }

                        if (tr.Name == "post_ms")
                        {
                            inPostMsTag = true;
                            continue;
                        }
                        if (tr.Name == "disable")
                        {
                            inDisableExtractionTag = true;
                            continue;
                        }
                    }
                    else if (tr.NodeType == XmlNodeType.EndElement)
                    {
                        if (tr.Name == "maxSpikes")
                        {
                            inMaxSpikesTag = false;
                            continue;
                        }

                        if (tr.Name == "posThresholds_mV")
                        {
                            inPosThresholdTag = false;
                            continue;
                        }

                        if (tr.Name == "negThresholds_mV")
                        {
                            inNegThresholdTag = false;
                            continue;
                        }

                        if (tr.Name == "pre_ms")
                        {
                            inPreMsTag = false;
                            continue;
                        }

                        if (tr.Name == "post_ms")
                        {
                            inPostMsTag = false;
                            continue;
                        }

                        if (tr.Name == "disable")
                        {
                            inDisableExtractionTag = false;
                            continue;
                        }

                        // Returning here leaves the reader just past this block, so the caller can
                        // go on reading the rest of the document.
                        if (tr.Name == "node_settings")
                        {
                            return;
                        }
                    }
                    else if (tr.NodeType == XmlNodeType.Text)
                    {
                        if (inDisableExtractionTag)
                        {
                            disableExtraction = Convert.ToBoolean(tr.Value);
                        }
                        if (inMaxSpikesTag)
                        {
                            maxSpikes = Convert.ToInt32(tr.Value);
                        }
                        if (inPosThresholdTag)
                        {
                            string[] resArr= tr.Value.Split(new char[] { ' ' });
                            int i = 0;
                            foreach (string res in resArr)
                            {
                                if (i < posThresholds_mV.Length)
                                {
                                    posThresholds_mV[i ] = Convert.ToDouble(res);
                                }
                                ++i;
                            }
                        }
                        else if (inNegThresholdTag)
                        {
                            string[] resArr = tr.Value.Split(new char[] { ' ' });
                            int i = 0;
                            foreach (string res in resArr)
                            {
                                if (i < negThresholds_mV.Length)
                                {
                                    negThresholds_mV[i] = Convert.ToDouble(res);
                                }
                                ++i;
                            }
                        }
                        else if (inPreMsTag)
                        {
                            string[] resArr = tr.Value.Split(new char[] { ' ' });
                            int i = 0;
                            foreach (string res in resArr)
                            {
                                if (i < pre_ms.Length)
                                {
                                    pre_ms[i] = Convert.ToDouble(res);
                                }
                                ++i;
                            }
                        }
                        else if (inPostMsTag)
                        {
                            string[] resArr = tr.Value.Split(new char[] { ' ' });
                            int i = 0;
                            foreach (string res in resArr)
                            {
                                if (i < post_ms.Length)
                                {
                                    post_ms[i] = Convert.ToDouble(res);
                                }
                                ++i;
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Shared guard for every per-channel setter: the channel must be in 0..63 and the value
        /// must not be NaN, while infinities pass. A failure throws the exception returned by
        /// PDebug.Ex.
        /// </summary>
        private void ValidateSetArguments(int channel, double val)
        {
            if (channel < 0 || channel >= nChannels)
            {
                throw ZenbeLor.Tools.Diagnostics.PDebug.Ex(this, "channel is invalid: " + channel);
            }

            if (double.IsNaN(val))
            {
                throw ZenbeLor.Tools.Diagnostics.PDebug.Ex(this, "value is NaN");
            }
        }


        /// <summary>
        /// There is no channel check here, so an index outside 0..63 makes the array access throw
        /// IndexOutOfRangeException; the other getters behave the same.
        /// </summary>
        public double GetPosThreshold_mV(int channel)
        {
            return posThresholds_mV[channel];
        }

        /// <summary>
        /// The stored positive threshold is never negative: a value of -0.3 is saved as 0.3.
        /// </summary>
        public void SetPosThreshold_mV(int channel, double val)
        {
            ValidateSetArguments(channel, val);
            posThresholds_mV[channel] = Math.Abs(val);
        }

        public double GetNegThreshold_mV(int channel)
        {
            return negThresholds_mV[channel];
        }

        /// <summary>
        /// Unlike SetPosThreshold_mV, the sign is kept as given, so passing 0.3 stores +0.3.
        /// </summary>
        public void SetNegThreshold_mV(int channel, double val)
        {
            ValidateSetArguments(channel, val);
            negThresholds_mV[channel] = val;
        }

        public double GetPre_ms(int channel)
        {
            return pre_ms[channel];
        }

        public void SetPre_ms(int channel, double val)
        {
            ValidateSetArguments(channel, val);
            pre_ms[channel] = val;
        }

        public double GetPost_ms(int channel)
        {
            return post_ms[channel];
        }

        public void SetPost_ms(int channel, double val)
        {
            ValidateSetArguments(channel, val);
            post_ms[channel] = val;
        }

        /// <summary>
        /// Returns the live array, not a copy; writes through it bypass ValidateSetArguments and
        /// the Math.Abs in SetPosThreshold_mV, and ReadFromXml later swaps in a new array that an
        /// older reference won't see.
        /// </summary>
        public double[] PosThresholds_mV_ref
        {
            get { return posThresholds_mV; }
        }

        public double[] NegThresholds_mV_ref
        {
            get { return negThresholds_mV; }
        }

        #region ICloneable Members

        /// <summary>
        /// The new instance starts with the constructor defaults, then gets element-wise copies of
        /// the four arrays, so later edits to one object's arrays do not reach the other.
        /// </summary>
        public override object Clone()
        {
            ExtractSpikesSettings clone = new ExtractSpikesSettings();
            posThresholds_mV.CopyTo(clone.posThresholds_mV, 0);
            negThresholds_mV.CopyTo(clone.negThresholds_mV, 0);
            pre_ms.CopyTo(clone.pre_ms, 0);
            post_ms.CopyTo(clone.post_ms, 0);
            clone.maxSpikes = maxSpikes;
            clone.disableExtraction = disableExtraction;
        
            return clone;
        }
        #endregion
	}
}
