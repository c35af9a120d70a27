using System;
using System.Collections.Generic;
using System.IO;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
    public class ExtractSpikesAdvancedSettings
        : BaseNodeSettings
    {
        #region CONSTANTS
        private const int nChannels = 64;
        #endregion

        #region DATA MEMBERS

        /** thresholds_mV stores the thresholds in mV which are used for
         * triggering the start of a spike when SpikeExtractionMode::mode ==
         * CR::SpikeExtractionModeEnum.Threshold */
        protected double[] posThresholds_mV;
        protected double[] negThresholds_mV;

        /** pre_ms stores how long to save data before spike is detected;
         * post_ms defines how long should data collection last; these settings
         * make sense only when extraction mode is threshold, as opposed to peak/valley */
        protected double[] pre_ms;
        protected double[] post_ms;

        /** Disables spike detection, so that it behaves as if all spikes are being extracted.
         * Use this option for calibration and any other control tests. */
        protected bool disableExtraction;
        public bool DisableExtraction { get { return disableExtraction; } set { disableExtraction = value; } }
        #endregion

        /// <summary>
        /// ctor - default constructor for settings object
        /// </summary>
        public ExtractSpikesAdvancedSettings()
        {
            // Default values should be such that everything works at the program start
            posThresholds_mV = new double[nChannels];
            negThresholds_mV = new double[nChannels];
            pre_ms = new double[nChannels];
            post_ms = new double[nChannels];
            for (int i = 0; i < nChannels; i++)
            {
                // Sensible default values
                posThresholds_mV[i] =  1.0;
                negThresholds_mV[i] = -1.0;
                pre_ms[i]  =  50;
                post_ms[i] = 350;
            }
        }
        #region PUBLIC METHODS

        public override void SaveToStream(StreamWriter sw)
        {
            sw.WriteLine("            <node_settings>");

            string nodeName = "disable";
            sw.WriteLine(string.Format("                <{0}>{1}</{0}>", nodeName, this.disableExtraction));
            
            // Write out the positive thresholds
            sw.Write("                <posThresholds_mV>");
            for (int i = 0; i < posThresholds_mV.Length; i++)
                sw.Write((posThresholds_mV[i]).ToString() + " ");
            sw.WriteLine("</posThresholds_mV>");

            // Write out the negative thresholds
            sw.Write("                <negThresholds_mV>");
            for (int i = 0; i < negThresholds_mV.Length; i++)
                sw.Write((negThresholds_mV[i]).ToString() + " ");
            sw.WriteLine("</negThresholds_mV>");

            // Write out the pre_ms array
            sw.Write("                <pre_ms>");
            for (int i = 0; i < pre_ms.Length; i++)
                sw.Write((pre_ms[i]).ToString() + " ");
            sw.WriteLine("</pre_ms>");

            // Write out the post_ms arrar
            sw.Write("                <post_ms>");
            for (int i = 0; i < post_ms.Length; i++)
                sw.Write((post_ms[i]).ToString() + " ");
            sw.WriteLine("</post_ms>");

            SaveExtraValues(sw);
            sw.WriteLine("            </node_settings>");
        }

        public override void ReadFromXml(System.Xml.XmlTextReader tr)
        {
            bool posFlag = false;
            bool negFlag = false;
            bool preFlag = false;
            bool postFlag = false;
            bool disableFlag = false;
            // Clear out all the values and start sucking in data.
            this.posThresholds_mV = new double[nChannels];
            this.negThresholds_mV = new double[nChannels];
            this.pre_ms = new double[nChannels];
            this.post_ms = new double[nChannels];

            while (tr.Read())
            {
                if (tr.NodeType == System.Xml.XmlNodeType.Element || tr.NodeType == System.Xml.XmlNodeType.EndElement
                    || tr.NodeType == System.Xml.XmlNodeType.Text )
                {
                    if (tr.NodeType == System.Xml.XmlNodeType.Element)
                    {
                        if (tr.Name == "posThresholds_mV") posFlag = true;
                        else if (tr.Name == "negThresholds_mV") negFlag = true;
                        else if (tr.Name == "pre_ms") preFlag = true;
                        else if (tr.Name == "post_ms") postFlag = true;
                        else if (tr.Name == "disable") disableFlag = true;
                        else ReadExtraValue(tr);
                        continue;
                    }

                    if (tr.NodeType == System.Xml.XmlNodeType.EndElement)
                    {
                        if (tr.Name == "posThresholds_mV") posFlag = false;
                        else if (tr.Name == "negThresholds_mV") negFlag = false;
                        else if (tr.Name == "pre_ms") preFlag = false;
                        else if (tr.Name == "post_ms") postFlag = false;
                        else if (tr.Name == "disable") disableFlag = false;
                        else if (tr.Name == "node_settings") break;
                    }


                    if (tr.NodeType == System.Xml.XmlNodeType.Text)
                    {
                        if (disableFlag)
                        {
                            disableExtraction = Convert.ToBoolean(tr.Value);
                        }

                        if (posFlag)
                        {
                            string valStr = tr.Value;

                            // Go through the array of values
                            string[] values = valStr.Split(' ');
                            int outer = 0;
                            foreach (string numStr in values)
                                if (outer < posThresholds_mV.Length)
                                    posThresholds_mV[outer++] = Convert.ToDouble(numStr);
                        }
                        else if (negFlag)
                        {
                            string valStr = tr.Value;

                            // Go through the array of values
                            string[] values = valStr.Split(' ');
                            int outer = 0;
                            foreach (string numStr in values)
                                if (outer < negThresholds_mV.Length)
                                    negThresholds_mV[outer++] = Convert.ToDouble(numStr);
                        }
                        else if (preFlag)
                        {
                            string valStr = tr.Value;

                            // Go through the array of values
                            string[] values = valStr.Split(' ');
                            int outer = 0;
                            foreach (string numStr in values)
                                if (outer < pre_ms.Length)
                                    pre_ms[outer++] = Convert.ToDouble(numStr);
                        }
                        else if (postFlag)
                        {
                            string valStr = tr.Value;

                            // Go through the array of values
                            string[] values = valStr.Split(' ');
                            int outer = 0;
                            foreach (string numStr in values)
                                if (outer < post_ms.Length)
                                    post_ms[outer++] = Convert.ToDouble(numStr);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lets a derived settings class write its own values inside node_settings.
        /// </summary>
        protected virtual void SaveExtraValues(StreamWriter sw) { }

        /// <summary>
        /// Lets a derived settings class read an element this class does not know.
        /// </summary>
        protected virtual void ReadExtraValue(System.Xml.XmlTextReader tr) { }

        /// <summary>
        /// Throw an exception if the channel/value fed to a 'set' method is bogus
        /// </summary>
        private void ValidateSetArguments(int channel, double val)
        {
            if (channel < 0 || channel >= nChannels)
                throw PDebug.Ex(this, "channel is invalid: " + channel);

            if (double.IsNaN(val)) throw PDebug.Ex(this, "value is NaN");
        }

        #region POSITIVE THRESHOLD

        /// <summary>
        /// Get the positive threshold value for a channel.
        /// </summary>
        /// <param name="channel">Channel ID, 0 is the first channel</param>
        /// <returns>this.posThresholds_mV[channel]</returns>
        public double GetPosThreshold_mV(int channel)
        {
            return this.posThresholds_mV[channel];
        }

        /// <summary>
        /// Set the positive threshold value for a channel.
        /// </summary>
        /// <param name="channel">0 is the first channel</param>
        /// <param name="val">must not be NaN; negative values are made positive</param>
        public void SetPosThreshold_mV(int channel, double val)
        {
            val = val >= 0 ? val : -val; // Just to make things easier
            ValidateSetArguments(channel, val);
            this.posThresholds_mV[channel] = val;
        }
        #endregion

        #region NEGATIVE THRESHOLD

        public double GetNegThreshold_mV(int channel)
        {
            return this.negThresholds_mV[channel];
        }

        public void SetNegThreshold_mV(int channel, double val)
        {
            val = val <= 0 ? val : -val; // Just to make things easier
            ValidateSetArguments(channel, val);
            this.negThresholds_mV[channel] = val;
        }
        #endregion

        #region PRE
        public double GetPre_ms(int channel)
        {
            return this.pre_ms[channel];
        }

        /// <summary>
        /// Returns the longest 'pre' time across all channels.
        /// </summary>
        public double GetMaxPre_ms()
        {
            double max = this.pre_ms[0];
            for (int i = 1; i < pre_ms.Length; i++)
                if (this.pre_ms[i] > max) max = this.pre_ms[i]; 
            return max;
        }

        public void SetPre_ms(int channel, double val)
        {
            ValidateSetArguments(channel, val);
            // This is a 'hack' of sorts, but it will work fine.
            for (int i = 0; i < pre_ms.Length; i++)
                pre_ms[i] = val;
        }
        #endregion

        #region POST

        public double GetPost_ms(int channel)
        {
            return this.post_ms[channel];
        }

        /// <summary>
        /// Returns the longest 'post' time across all channels.
        /// </summary>
        public double GetMaxPost_ms()
        {
            double max = this.post_ms[0];
            for (int i = 1; i < post_ms.Length; i++)
                if (this.post_ms[i] > max) max = this.post_ms[i];
            return max;
        }

        public void SetPost_ms(int channel, double val)
        {
            ValidateSetArguments(channel, val);
            // This is a 'hack' of sorts, but it will work fine.
            for (int i = 0; i < post_ms.Length; i++)
                post_ms[i] = val;
        }
        #endregion

        /// <summary>
        /// Nasty hack method in order to grease up the receiving function ExtractSpikes retrieval
        /// of the individual threshold values from the UI
        /// </summary>
        public double[] PosThresholds_mV_ref {
            get { return this.posThresholds_mV; }
        }

        /// <summary>
        /// Nasty hack method in order to grease up the receiving function ExtractSpikes retrieval
        /// of the individual threshold values from the UI
        /// </summary>
        public double[] NegThresholds_mV_ref {
            get { return this.negThresholds_mV; }
        }

        public override object Clone()
        {
            ExtractSpikesAdvancedSettings esas = new ExtractSpikesAdvancedSettings();
            this.posThresholds_mV.CopyTo(esas.posThresholds_mV, 0);
            this.negThresholds_mV.CopyTo(esas.negThresholds_mV, 0);
            this.pre_ms.CopyTo(esas.pre_ms, 0);
            this.post_ms.CopyTo(esas.post_ms, 0);
            esas.disableExtraction = this.disableExtraction;
            return esas;
        }
        #endregion
    }
}
