using System.IO;
using System.Xml;

namespace ZenbeLor.Mobius.Logic
{
    public abstract class BaseNodeSettings_old
    {
        protected bool isSnapshot = false;
            
        // Your own copyable node settings need to override this in order work with the NodeProperties menu
        public abstract object GetSnapshot();

        // Your own copyable node settings need to override this in order work with the NodeProperties menu
        public abstract void SaveToStream(StreamWriter sw);

        // Your own copyable node settings need to override this in order work with the NodeProperties menu
        public abstract void ReadFromXml(XmlTextReader tr);

        public bool IsSnapshot
        {
            get { return isSnapshot; }
        }
    }
}
