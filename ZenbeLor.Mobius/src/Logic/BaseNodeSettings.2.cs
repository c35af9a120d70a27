using System;
using System.IO;

namespace ZenbeLor.Mobius.Logic {
   /// <summary>
   /// Base class from which all Node Settings objects derive.
   /// </summary>
   public abstract class BaseNodeSettings : ICloneable {
      #region Public Methods

      #region ICloneable implementation

      public abstract object Clone();

      #endregion
      
      /// <summary>
      /// Save the contents of the node settings to the file.
      /// </summary>
      public abstract void SaveToStream(StreamWriter sw);
      
      /// <summary>
      /// Load the contents of the node settings from the file.
      /// </summary>
      public abstract void ReadFromXml(System.Xml.XmlTextReader tr);
      #endregion
   } // end of class   
} // end of namespace
