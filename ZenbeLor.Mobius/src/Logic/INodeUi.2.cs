namespace ZenbeLor.Mobius.Logic
{
   /// <summary>
   /// Provides a connection point between a Node and its UI. Nodes have their own threads and call these methods to update and close phase markers.
   /// </summary>
   public interface INodeUi
   {
      void UpdateDisplay(); // Commands node UI object to 'pull' AcquireData shared object data. Method will put appropriate data in displayData and peaksData.
      void SetSettings(); // Commands node UI object to set AcquireData.settings.nodeName data for the UI object. Called from within UpdateDisplay() method.
      void ResetDisplay(); // Clears plot data for display and resets displays.

      void WarningMessageBox(string message);
      void InformationMessageBox(string message);
      bool YesNoMessageBox(string message);
      void ShowProgressMessageBox(string message);
      void CloseProgressMessageBox();
      void OpenAutoPauseDialog();
   }
}
