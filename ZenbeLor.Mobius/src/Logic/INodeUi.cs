namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// Interface with functions required to manipulate a node's user interface/
    /// </summary>
    public interface INodeUi
	{
        #region INodeUi Members

        /// <summary>
        /// Update display with settings or new information.
        /// </summary>
        void UpdateDisplay();

        /// <summary>
        /// Set the settings.
        /// </summary>
        void SetSettings();
        
        /// <summary>
        /// Resets the display for a new test run.
        /// </summary>
        void ResetDisplay();

        /// <summary>
        /// Warning message.
        /// </summary>
        /// <param name="message">The message.</param>
        void WarningMessageBox(string message);

        /// <summary>
        /// Information message.
        /// </summary>
        /// <param name="message">The message.</param>
        void InformationMessageBox(string message);

        /// <summary>
        /// Yes no message.
        /// </summary>
        /// <param name="message">The message.</param>
        bool YesNoMessageBox(string message);

        /// <summary>
        /// Show progress message.
        /// </summary>
        /// <param name="message">The message.</param>
        void ShowProgressMessageBox(string message);

        /// <summary>
        /// Close progress message.
        /// </summary>
        void CloseProgressMessageBox();        

        #endregion
    }
}
