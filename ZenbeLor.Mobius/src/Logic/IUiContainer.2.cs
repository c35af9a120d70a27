using System.Xml;

namespace ZenbeLor.Mobius.Logic
{
   /// <summary>
   /// Provies the interface by which the logic layer directs Nodes to be created, cleared, or destructed.
   /// Contains serialization methods for saving and reading layouts.
   /// This interface is implemented by the Nodes.AcqSetupUi class, but is called from
   /// the Logic.Controller class.
   /// </summary>
   public interface IUiContainer
   {
      
      object AddNode(string libraryName, Node node, bool isNewNode);
      
      void RemoveNode(Node node);
      
      void UpdateNodeTitleBar(Node node);
      void Clear();
      
      void SaveToStream(System.IO.StreamWriter sw);
      
      void ReadFromXml(XmlTextReader tr);
   }
}
