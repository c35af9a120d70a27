/*
 * Holds the micrograph view's settings (image file, quarter turns, aspect lock). The node takes no
 * data; it only saves its settings to the protocol and reads them back, under ssLock.
 */
using System.IO;
using System.Xml;

namespace ZenbeLor.Mobius.Logic
{
    public class DisplayMicrographNode : BaseConsumerNode
    {
        public DisplayMicrographSettings settings = new DisplayMicrographSettings();
        public object ssLock = new object();

        public DisplayMicrographNode(Node node, Protocol protocol)
            : base(node, protocol)
        {
        }

        /// <summary>
        /// The protocol's settings; the GUI opens its file dialog in their BaseDirectory.
        /// </summary>
        public ProtocolSettings ProtocolSettings
        {
            get { return protocol.settings; }
        }

        public override void SaveSettingsToStream(StreamWriter sw)
        {
            lock (ssLock)
            {
                settings.SaveToStream(sw);
            }
        }

        public override void ReadSettingsFromXml(XmlTextReader tr)
        {
            lock (ssLock)
            {
                settings.ReadFromXml(tr);
            }
        }
    }
}
