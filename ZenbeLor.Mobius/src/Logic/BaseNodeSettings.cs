/*
 * Abstract base for a node's settings: every subclass supplies a clone, writes itself to a stream
 * and reads itself back from XML.
 */
using System;
using System.IO;
using System.Xml;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// Base class for node settings
    /// </summary>
    public abstract class BaseNodeSettings : ICloneable
    {
        /// <summary>
        /// Element that encloses a node's settings in the workflow file.
        /// </summary>
        protected const string NodeSettingsTag = "node_settings";

        #region ICloneable
        abstract public object Clone();
        #endregion


        abstract public void SaveToStream(StreamWriter sw);
        abstract public void ReadFromXml(XmlTextReader tr);


    }
}
