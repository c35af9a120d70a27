/*
 * Holds a micrograph file name, a rotation count and an aspect ratio lock for a display node, and
 * writes them to or reads them from a node_settings XML block. GetSnapshot, SaveToStream and
 * ReadFromXml each lock the instance, so a copy, a save or a load never sees a half-updated set of
 * the three values; the property setters take no lock.
 */
using System;
using System.IO;
using System.Security;
using System.Xml;

namespace ZenbeLor.Mobius.Logic
{
    public class DisplayMicrographSettings : BaseNodeSettings_old
    {
        private string micrographFile;
        private int rotationCount;
        private bool aspectRatioLock;

        public string MicrographFile
        {
            get { return micrographFile; }
            set { micrographFile = value; }         
        }

        public int RotationCount
        {
            get { return rotationCount; }
            set { rotationCount = value; }
        }

        // You own copyable node settings need to override this or settings won't work
        public override object GetSnapshot()
        {
            // The copy is flagged as a snapshot so holders can tell it apart from live settings.
            // The three values are read together under the lock.
            DisplayMicrographSettings tempSettings = new DisplayMicrographSettings();
            tempSettings.isSnapshot = true;

            lock (this)
            {
                tempSettings.MicrographFile = micrographFile;
                tempSettings.RotationCount = rotationCount;
                tempSettings.AspectRatioLock = aspectRatioLock;
            }

            return tempSettings;
        }

        public bool AspectRatioLock
        {
            get { return aspectRatioLock; }
            set { aspectRatioLock = value; }
        }

        // You own copyable node settings need to override this to work with the NodeProperties menu
        public override void SaveToStream(StreamWriter sw)
        {
            // The file name is escaped because it may contain XML special characters such as & or
            // <; the integer and the bool need no escaping. The bool is written as True or False,
            // which Convert.ToBoolean reads back.
            sw.WriteLine("            <node_settings>");

            lock (this)
            {
                sw.WriteLine("                <micrographFile>" + SecurityElement.Escape(micrographFile) + "</micrographFile>");
                sw.WriteLine("                <rotationCount>" + rotationCount + "</rotationCount>");
                sw.WriteLine("                <aspectLock>" + aspectRatioLock + "</aspectLock>");
            }

            sw.WriteLine("            </node_settings>");
        }

        // You own copyable node settings need to override this to work with the NodeProperties menu
        public override void ReadFromXml(XmlTextReader tr)
        {
            // Expects the reader to be inside node_settings. The flags record which child element
            // is open, so the next Text node's value goes into the matching temporary. Reading
            // stops at the node_settings end tag or at the end of input.
            bool filenameFlag = false;
            bool countFlag = false;
            bool aspectFlag = false;

            // Defaults for missing elements are no file, no rotation and aspect ratio locked. All
            // three fields are overwritten at the end, so a missing element resets its field to
            // these values instead of keeping the old one.
            string tempFilename = null;
            int tempRotationCount = 0;
            bool tempAspectRatioLock = true;

            while (tr.Read())
            {
                if (tr.NodeType == XmlNodeType.Element ||
                    tr.NodeType == XmlNodeType.EndElement ||
                    tr.NodeType == XmlNodeType.Text)
                {

                    if (tr.NodeType == XmlNodeType.Element)
                    {
                        if (tr.Name == "micrographFile")
                        {
                            filenameFlag = true;
                            continue;
                        }
                        else if (tr.Name == "rotationCount")
                        {
                            countFlag = true;
                            continue;
                        }
                        else if (tr.Name == "aspectLock")
                        {
                            aspectFlag = true;
                            continue;
                        }
                    }
                    
                    if (tr.NodeType == XmlNodeType.EndElement)
                    {
                        if (tr.Name == "micrographFile")
                        {
                            filenameFlag = false;
                            continue;
                        }
                        else if (tr.Name == "rotationCount")
                        {
                            countFlag = false;
                            continue;
                        }
                        else if (tr.Name =="aspectLock")
                        {
                            aspectFlag = false;
                            continue;
                        }
                        else  if (tr.Name == "node_settings")
                        {
                            break;
                        }
                    }

                    if (tr.NodeType == XmlNodeType.Text)
                    {
                        if (filenameFlag)
                        {
                            tempFilename = tr.Value;
                        }

                        if (countFlag)
                        {
                            // Convert throws FormatException on text that is not a number or a
                            // boolean. That exception leaves before the commit below, so the
                            // current settings stay unchanged.
                            tempRotationCount = Convert.ToInt32(tr.Value);
                        }

                        if (aspectFlag)
                        {
                            tempAspectRatioLock = Convert.ToBoolean(tr.Value);
                        }
                    }
                }
            }

            // All three values are committed in one locked step, so a concurrent GetSnapshot sees
            // either the whole old set or the whole new one.
            lock (this)
            {
                micrographFile = tempFilename;
                rotationCount = tempRotationCount;
                aspectRatioLock = tempAspectRatioLock;
            }
        }

    }
}
