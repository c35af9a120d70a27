/*
 * Adds one selected channel index to the advanced extractor's per-channel settings and carries it
 * through XML and cloning. SaveExtraValues writes it as an extra element, and ReadExtraValue picks
 * that element back up. Clone copies it together with the threshold and window arrays and the
 * disable flag.
 */
using System;
using System.IO;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// Settings of the single-channel long-spike extractor: the per-channel thresholds and
    /// windows of the advanced extractor plus the one channel that is searched.
    /// </summary>
    public class ExtractLongSpikesSingleChannelSettings
        : ExtractSpikesAdvancedSettings
    {
        private int selectedChannel;
        public int SelectedChannel { get { return selectedChannel; } set { selectedChannel = value; } }

        protected override void SaveExtraValues(StreamWriter sw)
        {
            // Writes an indented selected_channel element. ReadExtraValue matches the same name,
            // so both strings must change together.
            sw.WriteLine(string.Format("                <{0}>{1}</{0}>", "selected_channel", this.selectedChannel));
        }

        protected override void ReadExtraValue(System.Xml.XmlTextReader tr)
        {
            if (tr.Name == "selected_channel")
                selectedChannel = Convert.ToInt32(tr.ReadString());
        }

        public override object Clone()
        {
            ExtractLongSpikesSingleChannelSettings s = new ExtractLongSpikesSingleChannelSettings();
            // CopyTo writes into the arrays the new instance already holds, so each must be at
            // least as long as its source or CopyTo throws.
            this.posThresholds_mV.CopyTo(s.posThresholds_mV, 0);
            this.negThresholds_mV.CopyTo(s.negThresholds_mV, 0);
            this.pre_ms.CopyTo(s.pre_ms, 0);
            this.post_ms.CopyTo(s.post_ms, 0);
            s.disableExtraction = this.disableExtraction;
            s.selectedChannel = this.selectedChannel;
            return s;
        }
    }
}
